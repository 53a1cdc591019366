// Stand-in for the Unity engine: UnityEngine.Time, driven by the loop (a frame is a fixed 1/60 s of unscaled time).
namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameLength = 1.0 / 60.0;

        internal static double s_time;
        internal static double s_unscaledTime;
        internal static double s_fixedTime;
        internal static double s_levelLoadTime;
        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static bool s_inFixedStep;
        internal static int s_frameCount;
        internal static float s_timeScale = 1f;
        internal static float s_fixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            s_time = 0;
            s_unscaledTime = 0;
            s_fixedTime = 0;
            s_levelLoadTime = 0;
            s_deltaTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_inFixedStep = false;
            s_frameCount = 0;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
        }

        public static float time
        {
            get { return (float)(s_inFixedStep ? s_fixedTime : s_time); }
        }

        public static float deltaTime
        {
            get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; }
        }

        public static float smoothDeltaTime
        {
            // Returns the last frame's delta unsmoothed; Unity gives a smoothed average of recent
            // deltas.
            get { return s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)s_unscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            // Advances only with the loop's frames in this stub, not with wall-clock time as in
            // Unity, so it stays the same within a frame.
            get { return (float)s_unscaledTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(s_time - s_levelLoadTime); }
        }

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = value; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value; }
        }

        public static int frameCount
        {
            get { return s_frameCount; }
        }
    }
}
