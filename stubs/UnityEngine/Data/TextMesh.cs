// Stand-in for the Unity engine: TextMesh and Font (the text and its look are kept; the start's text screen prints the text).
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Font : Object
    {
        public Material material { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;

        // Local box of the text centred on the object, for Renderer.bounds: a line is characterSize * fontSize / 10
        // high (font size 13 when 0) and a character half as wide; rich-text tags take no room.
        internal Bounds LocalBounds()
        {
            string plain = Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty);
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Mathf.Max(longest, line.Length);
            }
            float lineHeight = characterSize * (fontSize > 0 ? fontSize : 13) / 10f;
            return new Bounds(Vector3.zero, new Vector3(longest * lineHeight * 0.5f, lines.Length * lineHeight, 0f));
        }
    }
}
