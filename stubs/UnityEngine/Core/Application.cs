// Stand-in for the Unity engine: UnityEngine.Application (a standalone player; Quit ends the loop).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer here; Unity reports the platform actually running.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool runInBackground { get; set; }

        public static string persistentDataPath
        {
            get { return Engine.DataPath; }
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
