// Stand-in for the InControl plug-in: BindingSourceType, the kinds of binding source.
namespace InControl
{
    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
    }
}
