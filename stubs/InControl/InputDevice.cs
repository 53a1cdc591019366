// Stand-in for the InControl plug-in: InputDevice, a pad with the controls it has (their values set by whoever attached it); vibrating holds the motors' strengths.
using System.Collections.Generic;

namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None") { IsKnown = false };

        readonly Dictionary<InputControlType, InputControl> m_controls = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name)
        {
            Name = name;
            Meta = name;
            IsKnown = true;
        }

        public string Name { get; set; }
        public string Meta { get; set; }
        public bool IsKnown { get; set; }

        public InputControl Action1
        {
            get { return GetControl(InputControlType.Action1); }
        }

        public InputControl Action2
        {
            get { return GetControl(InputControlType.Action2); }
        }

        public InputControl Action4
        {
            get { return GetControl(InputControlType.Action4); }
        }

        // The left stick's four directions as one vector.
        public TwoAxisInputControl Direction
        {
            // Built anew on each read from the four stick controls' current values, so unlike
            // InControl's Direction it keeps no last value or pressed state. A pad without stick
            // controls reads (0, 0) through InputControl.Null.
            get
            {
                return new TwoAxisInputControl(
                    GetControl(InputControlType.LeftStickRight).Value - GetControl(InputControlType.LeftStickLeft).Value,
                    GetControl(InputControlType.LeftStickUp).Value - GetControl(InputControlType.LeftStickDown).Value);
            }
        }

        // True when a control other than the stick's directions went down since its last value.
        public bool AnyButtonWasPressed
        {
            get
            {
                foreach (KeyValuePair<InputControlType, InputControl> pair in m_controls)
                {
                    bool stick = pair.Key == InputControlType.LeftStickUp || pair.Key == InputControlType.LeftStickDown
                        || pair.Key == InputControlType.LeftStickLeft || pair.Key == InputControlType.LeftStickRight;
                    if (!stick && pair.Value.WasPressed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public InputControl AddControl(InputControlType target, string handle)
        {
            InputControl control = new InputControl(handle, target);
            m_controls[target] = control;
            return control;
        }

        public InputControl GetControl(InputControlType target)
        {
            InputControl control;
            return m_controls.TryGetValue(target, out control) ? control : InputControl.Null;
        }

        public bool HasControl(InputControlType target)
        {
            return m_controls.ContainsKey(target);
        }

        // The motors' strengths last set; nothing shakes.
        public float LeftMotor { get; private set; }
        public float RightMotor { get; private set; }

        public void Vibrate(float leftMotor, float rightMotor)
        {
            LeftMotor = leftMotor;
            RightMotor = rightMotor;
        }
    }
}
