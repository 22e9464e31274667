// Stand-in for Unity's Input System: actions, PlayerInput, devices and on-screen controls (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        public readonly string name;

        public InputAction(string name) { this.name = name; }

        public event Action<CallbackContext> started, performed, canceled;
        public bool enabled { get; private set; }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>Host: the action goes through a phase with a value read from a device; only an enabled action reports it.</summary>
        public void Trigger(InputActionPhase phase, object value, InputDevice device)
        {
            if (!enabled) return;
            var context = new CallbackContext(phase, value, device);
            (phase == InputActionPhase.Started ? started : phase == InputActionPhase.Performed ? performed : canceled)?.Invoke(context);
        }

        public readonly struct CallbackContext
        {
            readonly object value;

            internal CallbackContext(InputActionPhase phase, object value, InputControl control)
            {
                this.phase = phase;
                this.value = value;
                this.control = control;
            }

            public InputActionPhase phase { get; }
            public InputControl control { get; }
            /// <summary>
            /// A value that is not a T gives default here, where Unity throws an
            /// InvalidOperationException for a type that does not match the control.
            /// </summary>
            public T ReadValue<T>() where T : struct => value is T v ? v : default;
        }
    }

    public class InputActionReference
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }

    public class PlayerInput : MonoBehaviour
    {
        /// <summary>Host: the player's actions, enabled while this component is.</summary>
        public List<InputAction> actions = new List<InputAction>();

        public string currentControlScheme { get; private set; }
        public event Action<PlayerInput> onControlsChanged;

        void OnEnable() => actions.ForEach(a => a.Enable());
        void OnDisable() => actions.ForEach(a => a.Disable());

        public void SwitchCurrentControlScheme(string controlScheme)
        {
            currentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
        }
    }

    public class InputControl
    {
        public InputDevice device { get; internal set; }
    }

    public class ButtonControl : InputControl
    {
        /// <summary>Host sets it while the button is held.</summary>
        public bool isPressed { get; set; }
    }

    public class Vector2Control : InputControl
    {
        /// <summary>Host: where the control points now.</summary>
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class TouchControl : InputControl
    {
        public bool isInProgress { get; set; }
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class InputDevice : InputControl
    {
        public InputDevice() { device = this; }
    }

    public class Keyboard : InputDevice { public static Keyboard current { get; internal set; } }
    public class Gamepad : InputDevice { public static Gamepad current { get; internal set; } }
    public class Joystick : InputDevice { public static Joystick current { get; internal set; } }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; }
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class Touchscreen : Pointer
    {
        public static Touchscreen current { get; internal set; }
        public TouchControl primaryTouch { get; } = new TouchControl();
    }

    /// <summary>Host: devices are added as they are plugged in or first used.</summary>
    public static class InputSystem
    {
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            switch ((object)device)
            {
                case Keyboard k: Keyboard.current = k; break;
                case Mouse m: Mouse.current = m; break;
                case Touchscreen t: Touchscreen.current = t; break;
                case Gamepad g: Gamepad.current = g; break;
                case Joystick j: Joystick.current = j; break;
            }
            return device;
        }

        internal static void Forget()
        {
            Keyboard.current = null; Mouse.current = null; Touchscreen.current = null; Gamepad.current = null; Joystick.current = null;
        }
    }
}

namespace UnityEngine.InputSystem.OnScreen
{
    /// <summary>
    /// Both classes are empty here. Unity's OnScreenStick turns pointer drags into stick values on
    /// a virtual device, and Unity's OnScreenButton does the same for button presses.
    /// </summary>
    public class OnScreenStick : MonoBehaviour { }
    public class OnScreenButton : MonoBehaviour { }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Empty here. Unity's module turns pointer, navigation and submit actions into UI events.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour { }
}
