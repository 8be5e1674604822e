/*
 * Drives a player character on top of KinematicCharacterMotor: the motor calls the
 * ICharacterController callbacks each step, SetInputs turns raw input into a camera-relative move
 * vector and request flags, and UpdateRotation, UpdateVelocity and AfterCharacterUpdate turn those
 * into facing, velocity and state changes. A two-level state machine holds a top state (Default or
 * Sliding) and, inside Default, a substate (None, Boosting, Jetpacking, Slipping). Every change
 * goes through TransitionToState or TransitionToDefaultSubstate, so the exit and enter hooks
 * always run in order. Update drains energy per rendered frame while boosting or jetpacking, and
 * AfterCharacterUpdate ends those substates when energy reaches minEnergy. Start must run first
 * because it registers this component with the motor.
 */
using UnityEngine;
using KinematicCharacterController;

/// <summary>
/// Top-level movement modes; while Sliding is active its branches replace Default's rotation and
/// velocity logic entirely.
/// </summary>
public enum CharacterState
{
    Default,
    Sliding,
}

/// <summary>
/// Only meaningful inside Default; leaving or re-entering Default always forces the substate back
/// to None.
/// </summary>
public enum CharacterDefaultSubstate
{
    None,
    Boosting,
    Jetpacking,
    Slipping,
}

/// <summary>
/// One frame of input, taken by ref in SetInputs; the two axes are combined there and clamped to
/// length 1.
/// </summary>
public struct PlayerCharacterInputs
{
    public float moveAxisForward;
    public float moveAxisRight;
    public Quaternion cameraRotation;
    public bool jumpDown;
    public bool slideDown;
    public bool resetDown;
    public bool boostDown;
    public bool jetpackDown;
}

public class CharacterController : MonoBehaviour, ICharacterController
{
    [Header("References")]
    [SerializeField] private Transform pivot;
    [SerializeField] private ParticleSystem slideParticles;
    [SerializeField] private ParticleSystem jetpackParticles;
    [SerializeField] private GameObject slideJumpParticles;
    [SerializeField] private Animator anim;

    [Header("Stable Movement")]
    [SerializeField] private float currentMaxMoveSpeed;
    [SerializeField] private float maxStableMoveSpeed = 10f;
    /// <summary>
    /// Used as 1 - exp(-k * dt) smoothing; for example 15 at dt 0.02 closes about 26% of the gap to
    /// the target velocity per step.
    /// </summary>
    [SerializeField] private float stableMovementSharpness = 15f;
    [SerializeField] private float orientationSharpness = 10f;
    [SerializeField] private float defaultDrag = 0.1f;

    [Header("Air Movement")]
    [SerializeField] private float maxAirMoveSpeed = 10f;
    [SerializeField] private float airAccelerationSpeed = 5f;
    [SerializeField] private float jumpSpeed = 10f;

    [Header("Jumping")]
    [SerializeField] private bool allowJumpingWhenSlipping = false;
    /// <summary>
    /// At 0 a jump request is dropped in the same step's AfterCharacterUpdate if UpdateVelocity
    /// could not use it, because the timer has already advanced past 0.
    /// </summary>
    [SerializeField] private float jumpPreGroundingGraceTime = 0f;
    /// <summary>
    /// Jump window after last standing on jumpable ground; at 0 only the step that still reports
    /// ground qualifies.
    /// </summary>
    [SerializeField] private float jumpPostGroundingGraceTime = 0f;
    bool jumpRequested = false;
    bool jumpConsumed = false;
    bool jumpedThisFrame = false;
    /// <summary>
    /// Starts at infinity so no request is ever treated as recent before the first jump press.
    /// </summary>
    float timeSinceJumpRequested = Mathf.Infinity;
    /// <summary>
    /// Reset to 0 in AfterCharacterUpdate whenever jumpable ground is found, and grows by deltaTime
    /// while airborne.
    /// </summary>
    float timeSinceLastAbleToJump = 0f;

    [Header("Sliding")]
    [SerializeField] private float speedNeededToSlide = 10f;
    [SerializeField] private float slideInitialBoost = 5f;
    [SerializeField] private float slideSpeedMultiplier = 2f;
    [SerializeField] private float playerInfluenceFactor = 0.5f;
    [SerializeField] private float slidingDrag = 0.5f;
    [SerializeField] private float slideAlignSpeed = 20f;
    /// <summary>
    /// Seconds that must pass in Default before another slide; the timer starts infinite so the
    /// first slide is allowed at once, and it only advances in Default's AfterCharacterUpdate.
    /// </summary>
    float slideCooldownDuration = 1f;
    float timeSinceLastSlide = Mathf.Infinity;

    [Header("Slide Jump")]
    [SerializeField] private float slideSpeedHorizontalBoost = 5f;
    [SerializeField] private float slideJumpSpeed = 10f;
    /// <summary>
    /// Requested is set by jump input while Sliding; consumed marks that the slide jump happened
    /// and makes AfterCharacterUpdate return to Default. Both are cleared on leaving Sliding.
    /// </summary>
    bool slideJumpRequested = false;
    bool slideJumpConsumed = false;

    [Header("Boost & Jetpack")]
    [SerializeField] private float maxBoostMoveSpeed = 15f;
    [SerializeField] private float boostingEnergyLoss = 30f;
    [SerializeField] private float jetpackSpeed = 10f;
    [SerializeField] private float jetpackEnergyLoss = 50f;
    [HideInInspector] public float maxEnergy = 100f;
    /// <summary>
    /// Has no initializer, so it starts at 0; energy is clamped to it and boost or jetpack cannot
    /// start at or below it.
    /// </summary>
    [HideInInspector] public float minEnergy;
    public float currentEnergy = 100f;

    [Header("Misc")]
    [SerializeField] private Vector3 gravity = new Vector3(0, -30f, 0);
    public KinematicCharacterMotor motor;
    /// <summary>
    /// Active drag, swapped by the state enter hooks (defaultDrag or slidingDrag); it scales
    /// velocity by 1 / (1 + drag * dt), so 0.5 at dt 0.02 keeps about 99% per step.
    /// </summary>
    float drag = 0.1f;
    /// <summary>
    /// World-space move direction on the character plane, length 0 to 1, written by SetInputs and
    /// read by the rotation and velocity callbacks.
    /// </summary>
    Vector3 moveInputVector;
    /// <summary>
    /// Impulses gathered by AddVelocity; added once at the end of UpdateVelocity and then cleared.
    /// </summary>
    Vector3 internalVelocityAdd = Vector3.zero;

    public CharacterState currentCharacterState { get; private set; }
    public CharacterDefaultSubstate currentCharacterDefaultSubstate { get; private set; }

    private void Start()
    {
        // Assign "this" to the motor.
        motor = GetComponent<KinematicCharacterMotor>();
        motor.CharacterController = this;
        // Transition to default state.
        TransitionToState(CharacterState.Default);
        // The properties start at Default and None, so these calls exit and re-enter the same
        // states; that runs the enter hooks, which set drag and currentMaxMoveSpeed to their
        // starting values.
        TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
    }

    private void Update()
    {
        // Drains per rendered frame with Time.deltaTime rather than per motor step; at 50 per
        // second a full 100 lasts 2 seconds of jetpacking.
        if (currentCharacterDefaultSubstate == CharacterDefaultSubstate.Jetpacking)
        {
            currentEnergy -= jetpackEnergyLoss * Time.deltaTime;
        }

        if (currentCharacterDefaultSubstate == CharacterDefaultSubstate.Boosting)
        {
            currentEnergy -= boostingEnergyLoss * Time.deltaTime;
        }

        // Keeps energy from dropping below the floor; AfterCharacterUpdate applies the same clamp.
        if (currentEnergy < minEnergy)
        {
            currentEnergy = minEnergy;
        }

    }

    #region State Transition
    /// <summary>
    /// Transition from one state to another.
    /// </summary>
    /// <param name="newState">State to transition to.</param>
    public void TransitionToState(CharacterState newState)
    {
        // The old state is kept so the exit hook runs while the property still holds it, then the
        // enter hook receives it as fromState. Transitions to the current state are not filtered
        // out, so both hooks run again.
        CharacterState tempInitialState = currentCharacterState;
        print("Transitioning from " + tempInitialState.ToString() + " to " + newState.ToString());
        OnStateExit(tempInitialState, newState);
        currentCharacterState = newState;
        OnStateEnter(newState, tempInitialState);
    }

    public void OnStateEnter(CharacterState state, CharacterState fromState)
    {
        switch (state)
        {
            case CharacterState.Default:
                // Entering Default always starts in None at stable speed, even when arriving from
                // Sliding.
                if (currentCharacterDefaultSubstate != CharacterDefaultSubstate.None)
                {
                    TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
                }
                drag = defaultDrag;
                break;
            case CharacterState.Sliding:
                // Slide boost
                var slideBoost = Mathf.InverseLerp(speedNeededToSlide, maxBoostMoveSpeed, motor.Velocity.magnitude);
                slideBoost = slideInitialBoost + (slideBoost * slideInitialBoost);
                // Goes through AddVelocity because this runs from SetInputs, outside the velocity
                // step; the impulse lands at the end of the next UpdateVelocity.
                AddVelocity(motor.Velocity.normalized * slideBoost);

                drag = slidingDrag;
                slideParticles.Play();
                anim.SetBool("IsSliding", true);
                break;
        }
    }

    public void OnStateExit(CharacterState state, CharacterState toState)
    {
        switch (state)
        {
            case CharacterState.Default:
                // Clears Boosting or Jetpacking before Sliding takes over, so jetpack particles
                // stop and the boosted max speed is reset.
                if (currentCharacterDefaultSubstate != CharacterDefaultSubstate.None)
                {
                    TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
                }
                break;
            case CharacterState.Sliding:
                // Resets the slide-jump flags so the next slide starts fresh; the SlideJump
                // animator flag is cleared separately in OnLanded.
                slideJumpRequested = false;
                slideJumpConsumed = false;
                slideParticles.Stop();
                anim.SetBool("IsSliding", false);
                break;
        }
    }

    /// <summary>
    /// Transitions from one sub-state to another.
    /// </summary>
    /// <param name="newState">Substate to transition to.</param>
    public void TransitionToDefaultSubstate(CharacterDefaultSubstate newState)
    {
        // Exit runs before the assignment and enter runs after it, so both hooks can switch on
        // currentCharacterDefaultSubstate and still see the right value; calling either hook
        // outside this method would break that.
        CharacterDefaultSubstate tempInitialState = currentCharacterDefaultSubstate;
        print("Transitioning from " + tempInitialState.ToString() + " to " + newState.ToString());
        OnDefaultSubstateExit(tempInitialState, newState);
        currentCharacterDefaultSubstate = newState;
        OnDefaultSubstateEnter(newState, tempInitialState);
    }

    public void OnDefaultSubstateEnter(CharacterDefaultSubstate state, CharacterDefaultSubstate fromState)
    {
        // The field already holds the new substate here, so this is the same as switching on the
        // state parameter.
        switch (currentCharacterDefaultSubstate)
        {
            case CharacterDefaultSubstate.None:
                // Slipping and Jetpacking do not set currentMaxMoveSpeed; they keep the value left
                // by the previous substate's exit.
                currentMaxMoveSpeed = maxStableMoveSpeed;
                break;
            case CharacterDefaultSubstate.Boosting:
                currentMaxMoveSpeed = maxBoostMoveSpeed;
                break;
            case CharacterDefaultSubstate.Jetpacking:
                jetpackParticles.Play();
                break;
        }
    }

    public void OnDefaultSubstateExit(CharacterDefaultSubstate state, CharacterDefaultSubstate toState)
    {
        // The field still holds the old substate here, so this switch picks the substate being
        // left.
        switch (currentCharacterDefaultSubstate)
        {
            case CharacterDefaultSubstate.Boosting:
                currentMaxMoveSpeed = maxStableMoveSpeed;
                break;
            case CharacterDefaultSubstate.Jetpacking:
                jetpackParticles.Stop();
                break;
        }
    }
    #endregion


    // Functions from ICharacterController.
    #region KinematicCharacterController Functions
    /// <summary>
    /// Handles character inputs (movement, substate-transitions, etc.)
    /// </summary>
    /// <param name="inputs">Struct containing player inputs.</param>
    public void SetInputs(ref PlayerCharacterInputs inputs)
    {
        // Clamp input
        Vector3 moveInputVectorUnrotated = new Vector3(inputs.moveAxisRight, 0f, inputs.moveAxisForward);
        // Keeps diagonal input from being faster: (1, 1) has length 1.414 and is scaled down to
        // length 1.
        Vector3 moveInputVectorTemp = Vector3.ClampMagnitude(moveInputVectorUnrotated, 1f);


        // Respawn
        if (inputs.resetDown == true)
            motor.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

        // Calculate camera direction and rotation on the character plane.
        Vector3 cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.cameraRotation * Vector3.forward, motor.CharacterUp).normalized;
        // When the camera looks straight along CharacterUp its forward vector projects to zero, so
        // the camera's up vector is used as the planar facing instead; this avoids a zero
        // direction in LookRotation.
        if (cameraPlanarDirection.sqrMagnitude == 0f)
        {
            cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.cameraRotation * Vector3.up, motor.CharacterUp).normalized;
        }
        // Quaternion copies rotations.
        Quaternion cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, motor.CharacterUp);


        // Switch-state for input translation.
        switch (currentCharacterState)
        {
            case CharacterState.Default:
                // Rotate the moveInput vector into world space.
                moveInputVector = cameraPlanarRotation * moveInputVectorTemp;
                if (inputs.jumpDown)
                {
                    // Restarts the pre-grounding grace timer; UpdateVelocity consumes the request
                    // or AfterCharacterUpdate expires it.
                    timeSinceJumpRequested = 0f;
                    jumpRequested = true;
                }
                break;
            case CharacterState.Sliding:
                moveInputVector = cameraPlanarRotation * moveInputVectorTemp;
                if (inputs.jumpDown)
                {
                    // Slide jumps have no grace timer; the request stays set until a slide jump
                    // fires on stable ground or the slide ends.
                    slideJumpRequested = true;
                }
                break;
        }






        // Calculates if character is sliding and what state to use.
        float steepness = Vector3.Angle(motor.Velocity, motor.CharacterUp) - 90f;
        // Allows slides on level ground, downhill, or climbing no steeper than 15 degrees.
        bool slopeCheck = steepness >= -15f;
        // A slide needs the slide input, at least speedNeededToSlide speed, stable ground and an
        // elapsed cooldown; at zero speed the speed test already fails.
        bool slideCheck = inputs.slideDown && motor.Velocity.magnitude >= speedNeededToSlide && motor.GroundingStatus.IsStableOnGround && timeSinceLastSlide >= slideCooldownDuration;

        if (slideCheck && slopeCheck)
        {
            // The hooks run immediately: Default's exit resets the substate and Sliding's enter
            // queues the boost, and the Default-only checks below then skip.
            TransitionToState(CharacterState.Sliding);
            timeSinceLastSlide = 0f;
        }


        // Check if boosting is true and not energy-draining Jetpack-Boost, and whether the character is on ground and has enough energy, and whether the character is moving (inputs-wise).
        if (currentCharacterState == CharacterState.Default && currentCharacterDefaultSubstate != CharacterDefaultSubstate.Boosting && inputs.boostDown && motor.GroundingStatus.IsStableOnGround && currentEnergy > minEnergy && moveInputVector.magnitude > 0)
        {
            TransitionToDefaultSubstate(CharacterDefaultSubstate.Boosting);
        }

        else if (inputs.boostDown == false && currentCharacterDefaultSubstate == CharacterDefaultSubstate.Boosting || currentCharacterDefaultSubstate == CharacterDefaultSubstate.Boosting && moveInputVector.magnitude == 0)
        {
            TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
        }



        // The jetpack can only start when no ground at all is found; releasing the input ends it
        // here, while touching ground or running out of energy ends it in AfterCharacterUpdate.
        if (currentCharacterState == CharacterState.Default && currentCharacterDefaultSubstate != CharacterDefaultSubstate.Jetpacking && inputs.jetpackDown && motor.GroundingStatus.FoundAnyGround == false && currentEnergy > minEnergy)
        {
            TransitionToDefaultSubstate(CharacterDefaultSubstate.Jetpacking);
        }
        else if (inputs.jetpackDown == false && currentCharacterDefaultSubstate == CharacterDefaultSubstate.Jetpacking)
        {
            TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
        }
    }

    public void BeforeCharacterUpdate(float deltaTime)
    {

    }

    public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
    {
        switch (currentCharacterState)
        {
            case CharacterState.Default:
                {
                    // Without move input the character keeps its current facing.
                    if (moveInputVector != Vector3.zero && orientationSharpness > 0f)
                    {
                        if (motor.GroundingStatus.IsStableOnGround)
                        {
                            // Smoothly interpolate from current to target look direction.
                            Vector3 smoothedLookInputDirection = Vector3.Slerp(motor.CharacterForward, moveInputVector, 1 - Mathf.Exp(-orientationSharpness * deltaTime)).normalized;
                            // Set the current rotation to the look direction.
                            currentRotation = Quaternion.LookRotation(smoothedLookInputDirection, motor.CharacterUp);
                        }
                        // When player isn't grounded, allow character orientation to remain in the air.
                        else
                        {
                            // In the air the character turns toward its horizontal velocity, not
                            // toward the input; the result is normalized after the Slerp, so a
                            // shortened horizontal vector still gives a unit direction.
                            Vector3 motorVelocity = new Vector3(motor.Velocity.normalized.x, 0f, motor.Velocity.normalized.z);
                            Vector3 smoothedLookInputDirection = Vector3.Slerp(motor.CharacterForward, motorVelocity, 1 - Mathf.Exp(-orientationSharpness * deltaTime)).normalized;
                            currentRotation = Quaternion.LookRotation(smoothedLookInputDirection, motor.CharacterUp);
                        }
                    }

                    // Resets the rotation of the character's mesh
                    pivot.rotation = Quaternion.identity;

                    break;
                }
            case CharacterState.Sliding:
                {
                    // With no ground contact while sliding, neither the pivot tilt nor the facing
                    // changes.
                    if (motor.GroundingStatus.FoundAnyGround)
                    {
                        // Slerp-based rotation, allows for non-90-degree ground alignments.
                        Vector3 newVelocityUpDirection = Vector3.Lerp(pivot.transform.up, motor.GroundingStatus.GroundNormal, deltaTime * slideAlignSpeed);

                        // FromToRotation turns the pivot's up toward the blended normal and is
                        // applied on top of the current rotation, so the pivot tilts without
                        // losing its heading.
                        Quaternion skewQuaternion = Quaternion.FromToRotation(pivot.transform.up, newVelocityUpDirection) * pivot.transform.rotation;
                        pivot.rotation = Quaternion.Slerp(pivot.transform.rotation, skewQuaternion, deltaTime * slideAlignSpeed);

                        // While sliding, facing follows the horizontal velocity, not the input.
                        Vector3 motorVelocity = new Vector3(motor.Velocity.normalized.x, 0f, motor.Velocity.normalized.z);
                        Vector3 smoothedLookInputDirection = Vector3.Slerp(motor.CharacterForward, motorVelocity, 1 - Mathf.Exp(-orientationSharpness * deltaTime)).normalized;
                        currentRotation = Quaternion.LookRotation(smoothedLookInputDirection, motor.CharacterUp);
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Handles all internal velocity-updates and interactions, propegating these values to the Kinematic Controller.
    /// </summary>
    /// <param name="currentVelocity">Current character velocity.</param>
    /// <param name="deltaTime">Time per frame.</param>
    /// <returns>None</returns>
    public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
    {
        switch (currentCharacterState)
        {
            case CharacterState.Default:
                {
                    Vector3 finalTargetMove = Vector3.zero; // Target velocity for the character.

                    // Ground Movement.
                    if (motor.GroundingStatus.IsStableOnGround)
                    {
                        // Turns velocity to lie along the ground while keeping its speed, so
                        // moving onto a slope neither loses speed into the surface nor lifts off
                        // it.
                        currentVelocity = motor.GetDirectionTangentToSurface(currentVelocity, motor.GroundingStatus.GroundNormal) * currentVelocity.magnitude;

                        Vector3 inputRight = Vector3.Cross(moveInputVector, motor.CharacterUp);
                        // Crossing the ground normal with the input's right vector gives the input
                        // direction lying in the ground plane; scaling by input magnitude makes
                        // full forward on flat ground target currentMaxMoveSpeed (10, or 15 while
                        // boosting).
                        Vector3 projectOnSurfaceMovement = Vector3.Cross(motor.GroundingStatus.GroundNormal, inputRight).normalized * moveInputVector.magnitude;
                        finalTargetMove = projectOnSurfaceMovement * currentMaxMoveSpeed;

                        // Adds extra sideways velocity for boosting when on inclines.
                        if (Vector3.Angle(motor.GroundingStatus.GroundNormal, motor.CharacterUp) != 0)
                        {
                            // For some fucking reason -1 represents towards the left, fucking unity. 
                            float inclineInfluence = (Vector3.Angle(projectOnSurfaceMovement, motor.CharacterUp) - 90) / 90;
                            // Scales the target by (1 + inclineInfluence); at stable speed 10, 30
                            // degrees uphill targets about 6.7 and downhill about 13.3.
                            finalTargetMove += projectOnSurfaceMovement * currentMaxMoveSpeed * inclineInfluence;
                        }

                        // A single exponential blend handles both speeding up and slowing down;
                        // with no input the target is zero and the character glides to a stop.
                        currentVelocity = Vector3.Lerp(currentVelocity, finalTargetMove, 1 - Mathf.Exp(-stableMovementSharpness * deltaTime));
                    }
                    // Air Movement
                    else
                    {
                        // Air control only acts with input; otherwise only jetpack, gravity and
                        // drag change velocity.
                        if (moveInputVector.sqrMagnitude > 0)
                        {
                            // Calculate movement velocity.
                            finalTargetMove = moveInputVector * maxAirMoveSpeed;

                            // Handle slope physics.
                            if (motor.GroundingStatus.FoundAnyGround)
                            {
                                // For steep contact this builds the horizontal direction of the
                                // ground normal; removing the target's part along it stops air
                                // input from pushing into or away from the steep surface, while
                                // motion along it is kept.
                                Vector3 ledgeGroundNormal = Vector3.Cross(Vector3.Cross(motor.CharacterUp, motor.GroundingStatus.GroundNormal), motor.CharacterUp).normalized;
                                finalTargetMove = Vector3.ProjectOnPlane(finalTargetMove, ledgeGroundNormal);
                            }

                            // Apply velocity change to rigidbody.
                            Vector3 velocityChange = Vector3.ProjectOnPlane(finalTargetMove - currentVelocity, gravity);
                            currentVelocity += velocityChange * airAccelerationSpeed * deltaTime;
                        }

                        // Adds jetpack-velocity upwards.
                        if (currentCharacterDefaultSubstate == CharacterDefaultSubstate.Jetpacking)
                        {
                            // An upward acceleration of jetpackSpeed per second; with the defaults
                            // (10 against gravity 30) the net is still 20 downward, so the jetpack
                            // slows a fall rather than lifting.
                            currentVelocity += motor.CharacterUp * jetpackSpeed * deltaTime;
                        }

                        // Add gravity to rigidbody.
                        currentVelocity += gravity * deltaTime;

                        // Drag processing.
                        currentVelocity *= (1f / (1f + (drag * deltaTime)));
                    }



                    // Jump handling
                    {
                        // Cleared every step so AfterCharacterUpdate knows whether this step's
                        // jump should keep jumpConsumed set.
                        jumpedThisFrame = false;
                        timeSinceJumpRequested += deltaTime;
                        if (jumpRequested)
                        {
                            // Handles repeated jumping.
                            if (!jumpConsumed && ((allowJumpingWhenSlipping ? motor.GroundingStatus.FoundAnyGround : motor.GroundingStatus.IsStableOnGround) || timeSinceLastAbleToJump <= jumpPostGroundingGraceTime))
                            {
                                // Call function to jump.
                                // If the player is on the ground or is midair, use CharacterUp to jump. If the player is on the wall, jump off from the wall.
                                Vector3 jumpDirection = motor.CharacterUp;
                                // On steep ground the jump pushes along the surface normal, away
                                // from the slope.
                                if (motor.GroundingStatus.FoundAnyGround && !motor.GroundingStatus.IsStableOnGround)
                                    jumpDirection = motor.GroundingStatus.GroundNormal;

                                // Makes the character skip the grounding stabilization step so it can jump freely
                                motor.ForceUnground();

                                // Adds the jump to the current velocity, make sure the jump also has normal velocity (if the player is going upwards).
                                Vector3 jumpVelocity = jumpDirection * jumpSpeed;
                                Vector3 projectedJumpVelocity = Vector3.Project(currentVelocity, motor.CharacterUp);
                                // Cancels the current velocity along up so jump height does not
                                // depend on vertical speed: falling at -8 with jumpSpeed 10 adds
                                // 18 and ends at +10 rather than +2.
                                jumpVelocity -= projectedJumpVelocity;
                                currentVelocity += jumpVelocity;

                                // Sets states for jump-chaining
                                jumpRequested = false;
                                // Stays set until AfterCharacterUpdate finds jumpable ground on a
                                // later step, which blocks repeated jumps in mid-air.
                                jumpConsumed = true;
                                jumpedThisFrame = true;
                            }
                        }
                    }
                    break;
                }
            case CharacterState.Sliding:
                {
                    Vector3 finalTargetMove = Vector3.zero;

                    // When the player is sliding on ground.
                    if (motor.GroundingStatus.FoundAnyGround)
                    {
                        currentVelocity = motor.GetDirectionTangentToSurface(currentVelocity, motor.GroundingStatus.GroundNormal) * currentVelocity.magnitude;

                        // Finds the directional vector for sliding and normalizes it so it exists only from 0 --> 1 in magnitude.
                        Vector3 slideDirection = -Vector3.Cross(Vector3.Cross(motor.GroundingStatus.GroundNormal, Vector3.up), motor.GroundingStatus.GroundNormal).normalized;

                        // Finds the character angle relative from the ground.
                        float characterAngleToSurface = Vector3.Angle(motor.GroundingStatus.GroundNormal, motor.CharacterUp);
                        float baseInfluence = 0.5f;
                        // Maps the ground angle 0..90 to 0..1, times slideSpeedMultiplier, plus
                        // 0.5; with the defaults a 30 degree slope gives 1/3 * 2 + 0.5 = 1.17.
                        float finalInfluence = Mathf.InverseLerp(0f, 90f, characterAngleToSurface) * slideSpeedMultiplier + baseInfluence;

                        // Final movement formula to influence sliding speed.
                        finalTargetMove = currentVelocity + (slideDirection * finalInfluence);

                        // Player input change on sliding speed.
                        Vector3 inputRight = Vector3.Cross(moveInputVector, motor.CharacterUp);
                        Vector3 projectOnSurfaceMovement = Vector3.Cross(motor.GroundingStatus.GroundNormal, inputRight).normalized * moveInputVector.magnitude;
                        Vector3 currentVelocityXZ = new Vector3(currentVelocity.x, 0f, currentVelocity.z);
                        Vector3 targetPlayerMove = new Vector3(projectOnSurfaceMovement.x, 0f, projectOnSurfaceMovement.z);

                        // Calculate angle between currentVelocityXZ and playerMovementXZ
                        float angleBetweenVectors = Vector3.Angle(currentVelocityXZ.normalized, targetPlayerMove.normalized);

                        // Steering only applies when the input is between 30 and 130 degrees off
                        // the travel direction; input close to forward or close to backward does
                        // not steer.
                        if (moveInputVector.sqrMagnitude != 0 && angleBetweenVectors > 30.0f && angleBetweenVectors < 130.0f)
                        {
                            // Calculate cross product of velocity and player movement vectors
                            float directionFactor = Vector3.Dot(Vector3.Cross(currentVelocity, projectOnSurfaceMovement), motor.CharacterUp);
                            Vector3 directionVector = Vector3.zero;

                            if (directionFactor > 0.0f)
                            {
                                directionVector = Vector3.Cross(motor.CharacterUp, currentVelocity).normalized;
                            }
                            else if (directionFactor < 0.0f)
                            {
                                directionVector = Vector3.Cross(currentVelocity, motor.CharacterUp).normalized;
                            }

                            // Add velocity to influence sliding speed.
                            finalTargetMove += directionVector * moveInputVector.magnitude * playerInfluenceFactor;
                        }
                        // Uses the same sharpness as ground movement for the slide blend.
                        currentVelocity = Vector3.Lerp(currentVelocity, finalTargetMove, 1 - Mathf.Exp(-stableMovementSharpness * deltaTime));
                    }

                    // Slidejump handling
                    if (slideJumpRequested && !slideJumpConsumed && motor.GroundingStatus.IsStableOnGround)
                    {
                        // Calculate jump direction before ungrounding.
                        Vector3 jumpDirection = motor.CharacterUp;

                        // Makes the character skip the grounding stabilization step so it can jump freely
                        motor.ForceUnground();

                        // Add to the return position matrix
                        Vector3 jumpVelocity = jumpDirection * slideJumpSpeed;
                        Vector3 projectedJumpVelocity = Vector3.Project(currentVelocity, motor.CharacterUp);
                        // Same vertical cancel as a normal jump, so the slide jump always ends
                        // with slideJumpSpeed upward.
                        jumpVelocity -= projectedJumpVelocity;

                        // Calculate the length of the delta-velocity vector
                        float deltaVelocityLength = Mathf.Clamp(currentVelocity.magnitude, maxStableMoveSpeed, 30f) * 0.5f;

                        // Normalize and scale the delta-velocity vector to match the length
                        Vector3 deltaVelocity = Vector3.ProjectOnPlane(currentVelocity, motor.CharacterUp).normalized * slideSpeedHorizontalBoost
                            + Vector3.ProjectOnPlane(currentVelocity, motor.CharacterUp).normalized * deltaVelocityLength;

                        // Add horizontal velocity boost to int. velocity matrix
                        currentVelocity += deltaVelocity;
                        currentVelocity += jumpVelocity;

                        // Set states for jump-sliding.
                        slideJumpRequested = false;
                        // Setting consumed makes this step's AfterCharacterUpdate return the
                        // character to Default.
                        slideJumpConsumed = true;

                        // Spawning vfx
                        Vector3 effectPosition = new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z);
                        // The effect object is destroyed one second after it spawns.
                        Destroy(Instantiate(slideJumpParticles, effectPosition, Quaternion.identity), 1);
                        // This animator flag stays set until OnLanded clears it on stable ground.
                        anim.SetBool("SlideJump", true);
                    }
                    else
                    {
                        // Add gravity to rigidbody.
                        currentVelocity += gravity * deltaTime;

                        // Drag processing.
                        currentVelocity *= (1f / (1f + (drag * deltaTime)));
                    }

                    break;
                }
        }


        // Impulses are added after the state logic and outside the exponential blend, so they are
        // not smoothed away on the step they land.
        if (internalVelocityAdd.sqrMagnitude > 0f)
        {
            currentVelocity += internalVelocityAdd;
            internalVelocityAdd = Vector3.zero;
        }
    }

    public void AfterCharacterUpdate(float deltaTime)
    {
        // Runs in every state, before the per-state handling.
        anim.SetBool("IsGrounded", motor.GroundingStatus.FoundAnyGround);

        switch (currentCharacterState)
        {
            case CharacterState.Default:
                {
                    // Handle jump-related values
                    {
                        // Handle jumping pre-ground grace period
                        if (jumpRequested && (timeSinceJumpRequested > jumpPreGroundingGraceTime))
                        {
                            jumpRequested = false;
                        }

                        // The same ground test the jump uses; being on it re-arms jumping and
                        // restarts the post-grounding timer.
                        if (allowJumpingWhenSlipping ? motor.GroundingStatus.FoundAnyGround : motor.GroundingStatus.IsStableOnGround)
                        {
                            // If we're on a ground surface, reset jumping values
                            if (!jumpedThisFrame)
                            {
                                // Skipped on the step that performed a jump, so a jump cannot
                                // re-arm itself while ground is still being reported.
                                jumpConsumed = false;
                            }
                            timeSinceLastAbleToJump = 0f;
                        }
                        else
                        {
                            // Keep track of time since we were last able to jump (for grace period)
                            timeSinceLastAbleToJump += deltaTime;
                        }
                    }

                    // Timings
                    {
                        // The slide cooldown only counts while in Default, so the full second runs
                        // after a slide ends.
                        timeSinceLastSlide += deltaTime;
                        anim.SetFloat("Speed", motor.Velocity.magnitude);
                    }

                    // Energystates
                    {
                        // Update may have pushed energy below the floor since the last clamp.
                        if (currentEnergy < minEnergy)
                        {
                            currentEnergy = minEnergy;
                        }

                        switch (currentCharacterDefaultSubstate)
                        {
                            case CharacterDefaultSubstate.Boosting:
                                // Boosting ends when the character leaves stable ground or the
                                // energy is used up.
                                if (motor.GroundingStatus.IsStableOnGround == false || currentEnergy <= minEnergy)
                                {
                                    TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
                                }
                                break;

                            case CharacterDefaultSubstate.Jetpacking:
                                // Jetpacking ends on any ground contact or when the energy is used
                                // up.
                                if (motor.GroundingStatus.FoundAnyGround || currentEnergy <= minEnergy)
                                {
                                    TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
                                }
                                break;
                        }
                    }


                    // Detect steep angles
                    {
                        // On unstable ground this runs every step and re-enters Slipping each
                        // time; Slipping has no hooks, so only the log line repeats. Boosting and
                        // Jetpacking have already ended above by this point.
                        if (motor.GroundingStatus.IsStableOnGround == false && motor.GroundingStatus.FoundAnyGround)
                        {
                            TransitionToDefaultSubstate(CharacterDefaultSubstate.Slipping);
                        }
                        // Transitions back to state if a character slidejumps without being on stable ground or goes on stable ground while slipping.
                        else if (currentCharacterDefaultSubstate == CharacterDefaultSubstate.Slipping && motor.GroundingStatus.IsStableOnGround || currentCharacterDefaultSubstate == CharacterDefaultSubstate.Slipping && !motor.GroundingStatus.FoundAnyGround)
                        {
                            TransitionToDefaultSubstate(CharacterDefaultSubstate.None);
                        }
                    }
                    break;
                }


            case CharacterState.Sliding:
                {
                    // Transitions back into default state if character has slowed down from sliding and if a slide-jump has been performed.
                    if (motor.Velocity.magnitude < maxStableMoveSpeed || slideJumpConsumed == true)
                    {
                        TransitionToState(CharacterState.Default);
                    }
                    break;
                }
        }
    }

    public bool IsColliderValidForCollisions(Collider coll)
    {
        // Every collider is accepted for collision.
        return true;
    }

    /// <summary>
    /// Empty hooks required by the interface; the hit stability report is left as the motor
    /// computed it.
    /// </summary>
    public void OnDiscreteCollisionDetected(Collider hitCollider) { }

    public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport) { }

    public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport) { }

    public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
    {

    }

    /// <summary>
    /// Several calls in one step add up; the total is applied once at the end of the next
    /// UpdateVelocity.
    /// </summary>
    public void AddVelocity(Vector3 velocity)
    {
        internalVelocityAdd += velocity;
    }
    #endregion

    /// <summary>
    /// Compares this step's stable grounding with the previous step's to find the landing and
    /// leaving edges.
    /// </summary>
    public void PostGroundingUpdate(float deltaTime)
    {
        // Handle landing and leaving ground
        if (motor.GroundingStatus.IsStableOnGround && !motor.LastGroundingStatus.IsStableOnGround)
        {
            OnLanded();
        }
        else if (!motor.GroundingStatus.IsStableOnGround && motor.LastGroundingStatus.IsStableOnGround)
        {
            OnLeaveStableGround();
        }
    }

    private void OnLanded()
    {
        // Landing on stable ground ends the slide-jump animation.
        anim.SetBool("SlideJump", false);
    }

    private void OnLeaveStableGround()
    {

    }

    #region Energy Functions
    public float GetCurrentEnergy()
    {
        return currentEnergy;
    }

    public void SetCurrentEnergy(float value)
    {
        // Not clamped here: a value above maxEnergy stays until drained, and one below minEnergy
        // is clamped by the next Update.
        currentEnergy = value;
    }
    #endregion


    /// <summary>
    /// On-screen debug readout of state, substate, ground contact, speed and energy.
    /// </summary>
    private void OnGUI()
    {
        GUI.color = Color.black;
        // Changes the shared GUI skin, so every label drawn with the default skin uses this size.
        GUI.skin.label.fontSize = 20;

        string grounded = "";
        // Checked in order of priority: stable ground, then steep contact, then airborne.
        if (motor.GroundingStatus.IsStableOnGround)
        {
            grounded = "Stable";
        }
        else if (motor.GroundingStatus.FoundAnyGround)
        {
            grounded = "Steep";
        }
        else if (!motor.GroundingStatus.FoundAnyGround)
        {
            grounded = "In air";
        }
        else
        {
            grounded = "???";
        }


        GUI.Label(new Rect(10, 30, 500, 100), "State: " + currentCharacterState.ToString());
        if (currentCharacterState == CharacterState.Default)
        {
            GUI.Label(new Rect(10, 60, 500, 100), "Substate: " + currentCharacterDefaultSubstate.ToString());
        }
        GUI.Label(new Rect(10, 90, 500, 100), "Ground: " + grounded);
        // Rounds to one decimal place: 12.34 becomes 123.4, then 123, then 12.3.
        GUI.Label(new Rect(10, 120, 500, 100), "Speed: " + (Mathf.Round(motor.Velocity.magnitude * 10) * 0.1f).ToString());
        GUI.Label(new Rect(10, 150, 500, 100), "Energy: " + Mathf.Round(currentEnergy).ToString());
    }
}
