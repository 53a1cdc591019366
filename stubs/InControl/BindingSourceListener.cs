// Stand-in for the InControl plug-in: BindingSourceListener, what listens for a new binding (src/InControl/KeyBindingSourceListener.cs implements it).
namespace InControl
{
    public interface BindingSourceListener
    {
        void Reset();
        BindingSource Listen(BindingListenOptions listenOptions, InputDevice device);
    }
}
