// Stand-in for the InControl plug-in: PlayerAction, an action a binding source is bound to, read through the device it listens to.
namespace InControl
{
    public class PlayerAction
    {
        public PlayerAction()
        {
            Device = InputDevice.Null;
        }

        public InputDevice Device { get; set; }
    }
}
