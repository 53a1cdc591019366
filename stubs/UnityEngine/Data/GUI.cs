// Stand-in for the Unity engine: Graphics, Gizmos and the immediate-mode GUI (GUI, GUILayout, GUIStyle), which draw nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class GUI
    {
        public static Color color { get; set; }
        public static Color contentColor { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
        }

        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        /// <summary>
        /// Returns the given position unchanged, while Unity returns the position as the user has
        /// scrolled it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }
    }
}
