// Stand-in for the InControl plug-in: BindingListenOptions, what a binding listener may bind.
namespace InControl
{
    public class BindingListenOptions
    {
        public bool IncludeKeys = true;
        public bool IncludeModifiersAsFirstClassKeys = false;
    }
}
