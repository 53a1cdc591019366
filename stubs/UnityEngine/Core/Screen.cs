// Stand-in for the Unity engine: Screen, Resolution, Display, Cursor, SleepTimeout, SystemInfo, QualitySettings (values held, nothing shown).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static int s_width = 1920;
        static int s_height = 1080;
        static bool s_fullScreen = true;

        internal static void Reset()
        {
            s_width = 1920;
            s_height = 1080;
            s_fullScreen = true;
            sleepTimeout = 0;
        }

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static bool fullScreen
        {
            get { return s_fullScreen; }
            set { s_fullScreen = value; }
        }

        public static int sleepTimeout { get; set; }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[]
                {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 }
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display[] displays = new Display[] { new Display() };

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects
        {
            get { return true; }
        }
    }

    public static class QualitySettings
    {
        static int s_level;

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = index;
        }
    }
}
