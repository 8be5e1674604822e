/*
 * Builds the character's seven actions with their default bindings and switches them on or off as
 * a group. Move gets no single binding: the constructor fills a 2D vector composite from W, S, A
 * and D, so Move carries a direction while the other actions are buttons or a mouse delta.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// The "Character" action map, in the shape of the Input System's generated wrapper class.
public class InputActions
{
    public CharacterActions Character { get; } = new CharacterActions();

    public class CharacterActions
    {
        public InputAction Move { get; } = new InputAction("Move", InputActionType.Value);
        public InputAction Look { get; } = new InputAction("Look", InputActionType.Value, "<Mouse>/delta");
        public InputAction Jump { get; } = new InputAction("Jump", InputActionType.Button, "<Keyboard>/space");
        public InputAction Slide { get; } = new InputAction("Slide", InputActionType.Button, "<Keyboard>/leftCtrl");
        public InputAction Reset { get; } = new InputAction("Reset", InputActionType.Button, "<Keyboard>/r");
        public InputAction Boost { get; } = new InputAction("Boost", InputActionType.Button, "<Keyboard>/leftShift");
        public InputAction Jetpack { get; } = new InputAction("Jetpack", InputActionType.Button, "<Keyboard>/e");

        public CharacterActions()
        {
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
        }

        /// <summary>
        /// A new array is built on each read, and both Enable and Disable walk it, so an action
        /// property left out of it would never be switched on or off.
        /// </summary>
        private InputAction[] All => new[] { Move, Look, Jump, Slide, Reset, Boost, Jetpack };

        public void Enable()
        {
            foreach (InputAction action in All)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in All)
            {
                action.Disable();
            }
        }
    }
}
