// Stand-in for the Unity engine: the namespaces UnityEngine.UI and UnityEngine.Scripting (only named in `using` lines), and the crash reporter (records and sends nothing).
namespace UnityEngine.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Scripting
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string cloudProjectId, string appVersion = "", string userMetadata = "")
        {
        }
    }
}
