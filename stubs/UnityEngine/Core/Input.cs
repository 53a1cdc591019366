// Stand-in for the Unity engine: UnityEngine.Input, fed by Engine.PressKey (no axes configured; the mouse does not move).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> s_pending = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> s_remaining = new Dictionary<KeyCode, int>();
        static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_prevHeld = new HashSet<KeyCode>();

        internal static void Reset()
        {
            s_pending.Clear();
            s_remaining.Clear();
            s_held.Clear();
            s_prevHeld.Clear();
        }

        // Held from the next frame on for that many frames.
        internal static void Press(KeyCode key, int frames)
        {
            int current;
            s_pending.TryGetValue(key, out current);
            s_pending[key] = System.Math.Max(current, frames);
        }

        // Called by the loop at the start of each frame.
        internal static void BeginFrame()
        {
            foreach (KeyValuePair<KeyCode, int> p in s_pending)
            {
                int current;
                s_remaining.TryGetValue(p.Key, out current);
                s_remaining[p.Key] = System.Math.Max(current, p.Value);
            }
            s_pending.Clear();
            HashSet<KeyCode> swap = s_prevHeld;
            s_prevHeld = s_held;
            s_held = swap;
            s_held.Clear();
            foreach (KeyCode key in new List<KeyCode>(s_remaining.Keys))
            {
                s_held.Add(key);
                if (--s_remaining[key] <= 0)
                {
                    s_remaining.Remove(key);
                }
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_held.Contains(key) && !s_prevHeld.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !s_held.Contains(key) && s_prevHeld.Contains(key);
        }

        public static bool anyKey
        {
            get { return s_held.Count > 0; }
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode key in s_held)
                {
                    if (!s_prevHeld.Contains(key))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Every axis name gives 0 in this stub, as no axes are set up; Unity reads the axes
        /// configured in its Input Manager and gives their current value.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// Always the origin in this stub; Unity gives the pointer's current position in screen
        /// pixels.
        /// </summary>
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }
    }
}
