// Stand-in for Unity's Input System package, UnityEngine.InputSystem (not rebuilt): no devices are
// read. A host builds InputAction.CallbackContext values to drive the handlers, sets
// PlayerInput.currentControlScheme and Mouse.current's position, and reads the gamepad's motor speeds.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputControl
    {
        public string name { get; set; }
    }

    public class InputDevice : InputControl { }

    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object value;

            public CallbackContext(InputActionPhase phase, object value, InputControl control = null)
            {
                this.phase = phase;
                this.value = value;
                this.control = control;
            }

            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            /// <summary>
            /// A value of another type gives default here, while the Input System throws for a type
            /// that does not match the control.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; set; }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// This is never null here, while in the Input System it is null when no mouse is
        /// connected.
        /// </summary>
        public static Mouse current { get; } = new Mouse { name = "Mouse" };
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new Gamepad { name = "Gamepad" };

        // Kept for a host to read.
        public float lowFrequencyMotorSpeed, highFrequencyMotorSpeed;

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl
    {
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }
}
