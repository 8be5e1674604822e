/*
 * Enabled actions sit in one static list that the frame loop updates once per frame, turning the
 * held keys into values and callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// Stand-in for the Unity Input System package's InputAction. Each frame an enabled action reads the keys held
// through its bindings: a button fires started and performed on press and canceled on release; a value fires
// started and performed when it leaves zero, performed when it changes and canceled when it returns to zero.
namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
    }

    public class InputAction
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();
        private readonly InputActionType type;
        private readonly List<string> bindings = new List<string>();
        // Parts of a 2D vector composite: Up, Down, Left, Right to their binding paths.
        private readonly Dictionary<string, string> parts = new Dictionary<string, string>();
        private object value;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.type = type;
            if (binding != null)
            {
                bindings.Add(binding);
            }
            value = Zero;
        }

        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        public void Enable()
        {
            if (!enabledActions.Contains(this))
            {
                enabledActions.Add(this);
            }
        }

        /// <summary>
        /// Disable drops the value to zero without raising canceled, unlike the Input System, which
        /// cancels an action that is in progress when it is disabled.
        /// </summary>
        public void Disable()
        {
            enabledActions.Remove(this);
            value = Zero;
        }

        internal static void UpdateEnabled()
        {
            foreach (InputAction action in enabledActions.ToList())
            {
                action.Update();
            }
        }

        private object Zero => type == InputActionType.Value ? Vector2.zero : 0f;

        private static float Held(string path) =>
            path != null && path.StartsWith("<Keyboard>/") && Input.held.Contains(path.Substring("<Keyboard>/".Length)) ? 1f : 0f;

        private float Part(string part) => Held(parts.GetValueOrDefault(part));

        private void Update()
        {
            // A Value action reads only its composite parts, and only keyboard paths count, so a
            // mouse binding such as Look's stays zero here, unlike the Input System.
            object now = type == InputActionType.Button
                ? bindings.Max(Held)
                : new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down")).normalized;
            bool wasActuated = !value.Equals(Zero), isActuated = !now.Equals(Zero), changed = !now.Equals(value);
            value = now;
            if (isActuated && !wasActuated)
            {
                started?.Invoke(new CallbackContext(this, true));
                performed?.Invoke(new CallbackContext(this, false));
            }
            else if (isActuated && changed)
            {
                performed?.Invoke(new CallbackContext(this, false));
            }
            else if (!isActuated && wasActuated)
            {
                canceled?.Invoke(new CallbackContext(this, false));
            }
        }

        public struct CallbackContext
        {
            private readonly InputAction action;

            internal CallbackContext(InputAction action, bool started)
            {
                this.action = action;
                this.started = started;
            }

            public bool started { get; }
            public T ReadValue<T>() where T : struct => (T)action.value;
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action)
            {
                this.action = action;
            }

            public CompositeSyntax With(string name, string binding)
            {
                action.parts[name] = binding;
                return this;
            }
        }
    }
}
