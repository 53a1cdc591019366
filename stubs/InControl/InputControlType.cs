// Stand-in for the InControl plug-in: InputControlType, the names of a pad's controls (those the game uses; None is 0).
namespace InControl
{
    public enum InputControlType
    {
        None = 0,
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        LeftStickButton,
        RightStickButton,
        Action1,
        Action2,
        Action4,
        LeftBumper,
        RightBumper,
        LeftTrigger,
        RightTrigger,
        Command,
        TouchPadButton,
    }
}
