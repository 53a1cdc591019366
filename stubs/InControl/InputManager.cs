// Stand-in for the InControl plug-in: InputManager, the list of attached pads. No pad is attached here; a caller (a test) may attach one.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    public class InputManager
    {
        static readonly List<InputDevice> s_devices = new List<InputDevice>();
        static readonly ReadOnlyCollection<InputDevice> s_readOnlyDevices = s_devices.AsReadOnly();

        public static ReadOnlyCollection<InputDevice> Devices
        {
            get { return s_readOnlyDevices; }
        }

        public static void AttachDevice(InputDevice device)
        {
            if (!s_devices.Contains(device))
            {
                s_devices.Add(device);
            }
        }

        public static void DetachDevice(InputDevice device)
        {
            s_devices.Remove(device);
        }
    }
}
