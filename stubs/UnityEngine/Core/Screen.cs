// Stand-in for the Unity engine: Screen, Resolution, Display, Cursor, SleepTimeout, SystemInfo, QualitySettings (values held; the screen mode, monitor and quality level kept in the PlayerPrefs as the player does; nothing shown).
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
        static bool s_loaded;

        internal static void Reset()
        {
            s_loaded = false;
            sleepTimeout = 0;
        }

        // As the player does, the window's size and mode and the chosen monitor are kept in the
        // PlayerPrefs: read at the start (written there the first time), and written when changed.
        static void Load()
        {
            if (s_loaded)
            {
                return;
            }
            s_loaded = true;
            s_width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
            s_height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
            s_fullScreen = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 1) != 0;
            if (!PlayerPrefs.HasKey("UnitySelectMonitor"))
            {
                PlayerPrefs.SetInt("UnitySelectMonitor", 0);
            }
            Store();
        }

        static void Store()
        {
            PlayerPrefs.SetInt("Screenmanager Resolution Width", s_width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", s_height);
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", s_fullScreen ? 1 : 0);
        }

        public static int width
        {
            get { Load(); return s_width; }
        }

        public static int height
        {
            get { Load(); return s_height; }
        }

        public static bool fullScreen
        {
            get { Load(); return s_fullScreen; }
            set { Load(); s_fullScreen = value; Store(); }
        }

        public static int sleepTimeout { get; set; }

        public static Resolution currentResolution
        {
            // Gives the window's size even when windowed; Unity gives the desktop's resolution in
            // windowed mode.
            get { Load(); return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                // A fixed list in this stub; Unity lists the modes the monitor supports.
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
            Load();
            // The new size shows in width and height at once in this stub; in Unity the switch
            // happens only when the frame ends.
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
            Store();
        }
    }

    public class Display
    {
        // Two monitors are attached.
        public static Display[] displays = new Display[] { new Display(), new Display() };

        public int systemWidth
        {
            // Fixed in this stub for both monitors; Unity gives each monitor's native resolution.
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
        static int s_level = -1;

        internal static void Reset()
        {
            s_level = -1;
        }

        // As the player does, the level is kept in the PlayerPrefs.
        public static int GetQualityLevel()
        {
            if (s_level < 0)
            {
                s_level = PlayerPrefs.GetInt("UnityGraphicsQuality", 0);
            }
            return s_level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = index;
            PlayerPrefs.SetInt("UnityGraphicsQuality", index);
        }
    }
}
