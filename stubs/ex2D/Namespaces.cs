// Stand-in for the ex2D plug-in's namespaces ex2D, ex2D.Detail and ex, and for MonoUtilities: src only names them in `using` lines.
namespace ex2D
{
    internal static class NamespaceMarker
    {
    }
}

namespace ex2D.Detail
{
    internal static class NamespaceMarker
    {
    }
}

namespace ex
{
    internal static class NamespaceMarker
    {
    }
}

namespace MonoUtilities
{
    internal static class NamespaceMarker
    {
    }
}
