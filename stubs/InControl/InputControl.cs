// Stand-in for the InControl plug-in: InputControl, one button or axis of a pad, with this and the last update's value and its dead zones.
using System;

namespace InControl
{
    public class InputControl
    {
        public static readonly InputControl Null = new InputControl("None", InputControlType.None);

        public InputControl(string handle, InputControlType target)
        {
            Handle = handle;
            Target = target;
            LowerDeadZone = 0f;
            UpperDeadZone = 1f;
        }

        public string Handle { get; private set; }
        public InputControlType Target { get; private set; }
        public float LowerDeadZone { get; set; }
        public float UpperDeadZone { get; set; }
        public float Value { get; private set; }
        public float LastValue { get; private set; }

        public bool IsPressed
        {
            get { return Math.Abs(Value) >= 0.5f; }
        }

        public bool State
        {
            get { return IsPressed; }
        }

        public bool WasPressed
        {
            get { return IsPressed && Math.Abs(LastValue) < 0.5f; }
        }

        // One update (a frame) of the control: the raw value mapped through the dead zones becomes Value; the old Value becomes LastValue.
        public void UpdateWithValue(float raw)
        {
            float size = Math.Abs(raw);
            float mapped = size <= LowerDeadZone ? 0f : Math.Min(1f, (size - LowerDeadZone) / Math.Max(UpperDeadZone - LowerDeadZone, 1e-6f));
            LastValue = Value;
            Value = Math.Sign(raw) * mapped;
        }
    }
}
