/*
 * Turns Input System callbacks into stored values and, once per frame, packs them into a
 * PlayerCharacterInputs struct for the serialized CharacterController's SetInputs. OnEnable
 * subscribes the handlers and OnDisable removes them, so the properties change only while the
 * component is enabled. Each Update first turns the held jump and slide keys into one-frame
 * pulses, then sends those pulses with the move vector, the main camera's rotation and the held
 * reset, boost and jetpack levels.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CharacterInput : MonoBehaviour
{
    private InputActions input;
    private Camera mainCamera;
    /// <summary>
    /// Must be assigned in the inspector, because HandleCharacterInput calls SetInputs on it every
    /// frame and a null reference would throw there.
    /// </summary>
    [SerializeField] private CharacterController character;
    
    /// <summary>
    /// True while the move vector is non-zero; it is written in SetMove but never read in this
    /// class.
    /// </summary>
    public bool moveIsPressed;
    
    
    public bool SlideIsPressed { get; private set; }
    public bool ResetIsPressed { get; private set; }
    public bool BoostIsPressed { get; private set; }
    public bool JetpackIsPressed { get; private set; }
    /// <summary>
    /// jumpFlag is the pulse sent as jumpDown, and canJump re-arms it only after the key has been
    /// released.
    /// </summary>
    [SerializeField] private bool jumpFlag;
    [SerializeField] private bool canJump = true;

    private bool slideFlag;
    private bool canSlide = true;
    
    
    public Vector2 moveInput { get; private set; }
    public Vector2 lookInput { get; private set; }
    public bool JumpIsPressed { get; private set; }

    private void Start()
    {
        // Cached once, and Camera.main is null when no camera is tagged MainCamera, which would
        // make every later Update throw.
        mainCamera = Camera.main;
    }

    private void Update()
    {
        // The edge detection runs before the struct is built, so a press reaches SetInputs on the
        // same frame it is first seen.
        HandleJumpInput();
        HandleSlideInput();
        HandleCharacterInput();
    }

    private void HandleCharacterInput()
    {
        // Reset, boost and jetpack go through as held levels, true on every frame the key is down,
        // while jump and slide are true for one frame per press.
        PlayerCharacterInputs characterInput = new PlayerCharacterInputs
        {
            moveAxisForward = moveInput.y,
            moveAxisRight = moveInput.x,
            cameraRotation = mainCamera.transform.rotation,
            jumpDown = jumpFlag,
            slideDown = slideFlag,
            resetDown = ResetIsPressed,
            boostDown = BoostIsPressed,
            jetpackDown = JetpackIsPressed
        };
        character.SetInputs(ref characterInput);
    }

    private void HandleJumpInput()
    {
        // Example while space is held: on frame 1 the flag is true and the trigger disarms; on
        // frame 2 the else branch clears the flag; on the first frame after release the trigger
        // re-arms; the next press pulses again.
        if (canJump && JumpIsPressed)
        {
            canJump = false;
            jumpFlag = true;
        }
        else if(canJump == false)
        {
            // The flag is cleared on every disarmed frame, so a pulse never lasts more than the
            // frame it was raised in.
            jumpFlag = false;
            if (JumpIsPressed == false)
            {
                canJump = true;
            }
        }
        
    }
    /// <summary>
    /// Slide uses the same arm, pulse and re-arm cycle as jump, so holding the key gives exactly
    /// one slideDown.
    /// </summary>
    private void HandleSlideInput()
    {
        if (canSlide && SlideIsPressed)
        {
            canSlide = false;
            slideFlag = true;
        }
        else if (canSlide == false)
        {
            slideFlag = false;
            if (SlideIsPressed == false)
            {
                canSlide = true;
            }
        }
    }

    private void OnEnable()
    {
        // The actions object is created only once and reused across disable and enable cycles, so
        // OnDisable unsubscribes from the same instance it subscribed to.
        input ??= new InputActions();
        input.Character.Enable();
        
        //Inputy z "New Input System"
        input.Character.Move.performed += SetMove;
        input.Character.Move.canceled += SetMove;
        
        input.Character.Look.performed += SetLook;
        input.Character.Look.canceled += SetLook;

        // Buttons listen to started and canceled, and each setter stores ctx.started, so the
        // property is true from press to release.
        input.Character.Jump.started += SetJump;
        input.Character.Jump.canceled += SetJump;
        
        input.Character.Slide.started += SetSlide;
        input.Character.Slide.canceled += SetSlide;
        
        input.Character.Reset.started += SetReset;
        input.Character.Reset.canceled += SetReset;
        
        input.Character.Boost.started += SetBoost;
        input.Character.Boost.canceled += SetBoost;
        
        input.Character.Jetpack.started += SetJetpack;
        input.Character.Jetpack.canceled += SetJetpack;

    }

    /// <summary>
    /// Unity calls OnDisable only after OnEnable, so the actions object is already created here.
    /// </summary>
    private void OnDisable()
    {
        //Inputy z "New Input System"
        input.Character.Move.performed -= SetMove;
        input.Character.Move.canceled -= SetMove;
        
        input.Character.Look.performed -= SetLook;
        input.Character.Look.canceled -= SetLook;
        
        input.Character.Jump.started -= SetJump;
        input.Character.Jump.canceled -= SetJump;
        
        input.Character.Slide.started -= SetSlide;
        input.Character.Slide.canceled -= SetSlide;
        
        input.Character.Reset.started -= SetReset;
        input.Character.Reset.canceled -= SetReset;
        
        input.Character.Boost.started -= SetBoost;
        input.Character.Boost.canceled -= SetBoost;
        
        input.Character.Jetpack.started -= SetJetpack;
        input.Character.Jetpack.canceled -= SetJetpack;
        
        input.Character.Disable();

    }

    private void SetMove(InputAction.CallbackContext ctx)
    {
        moveInput = ctx.ReadValue<Vector2>();
        // The exact comparison means any tiny non-zero stick value still counts as pressed.
        moveIsPressed = moveInput != Vector2.zero;
    }

    private void SetLook(InputAction.CallbackContext ctx)
    {
        lookInput = ctx.ReadValue<Vector2>();
    }
    
    private void SetJump(InputAction.CallbackContext ctx)
    {
        JumpIsPressed = ctx.started;
    }
    
    private void SetSlide(InputAction.CallbackContext ctx)
    {
        SlideIsPressed = ctx.started;
    }
    
    private void SetReset(InputAction.CallbackContext ctx)
    {
        ResetIsPressed = ctx.started;
    }

    private void SetBoost(InputAction.CallbackContext ctx)
    {
        BoostIsPressed = ctx.started;
    }
    
    private void SetJetpack (InputAction.CallbackContext ctx)
    {
        JetpackIsPressed = ctx.started;
    }
    
}
