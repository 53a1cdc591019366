// Stand-in for the XInputDotNetPure plug-in's namespace and for the ExtensionMethods namespace, both beside InControl's input: src only names them in `using` lines.
namespace XInputDotNetPure
{
    internal static class NamespaceMarker
    {
    }
}

namespace ExtensionMethods
{
    internal static class NamespaceMarker
    {
    }
}
