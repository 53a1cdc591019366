using System.Text;
using UnityEngine;

/// <summary>
/// Breaks text into lines no wider than a given width for a TextMesh, at spaces where it can. Width is
/// in the mesh's local units; with no glyph metrics to hand, every character is taken to be half as
/// wide as a line is high (characterSize * fontSize / 10, font size 13 when unset). Rich-text tags
/// take no room and existing line breaks are kept.
/// </summary>
public class TextWrapper
{
    private TextMesh m_mesh;

    public TextWrapper(TextMesh mesh)
    {
        m_mesh = mesh;
    }

    // Interface
    public string WrapText(string text, float width)
    {
        if (string.IsNullOrEmpty(text) || width <= 0f)
        {
            return text;
        }

        int maxChars = Mathf.Max(1, Mathf.FloorToInt(width / GetCharacterWidth()));
        StringBuilder result = new StringBuilder(text.Length + 8);
        string[] lines = text.Split('\n');
        for (int l = 0; l < lines.Length; ++l)
        {
            if (l > 0)
            {
                result.Append('\n');
            }
            WrapLine(lines[l], maxChars, result);
        }
        return result.ToString();
    }

    // Local
    private float GetCharacterWidth()
    {
        float fontSize = (m_mesh != null && m_mesh.fontSize > 0) ? m_mesh.fontSize : 13f;
        float characterSize = m_mesh != null ? m_mesh.characterSize : 1f;
        return Mathf.Max(0.0001f, characterSize * fontSize / 10f * 0.5f);
    }

    private static void WrapLine(string line, int maxChars, StringBuilder result)
    {
        int lineLength = 0;
        string[] words = line.Split(' ');
        for (int w = 0; w < words.Length; ++w)
        {
            string word = words[w];
            int wordLength = VisibleLength(word);
            if (w > 0)
            {
                if (lineLength > 0 && lineLength + 1 + wordLength > maxChars)
                {
                    result.Append('\n');
                    lineLength = 0;
                }
                else
                {
                    result.Append(' ');
                    lineLength++;
                }
            }
            result.Append(word);
            lineLength += wordLength;
        }
    }

    private static int VisibleLength(string word)
    {
        int length = 0;
        bool inTag = false;
        foreach (char c in word)
        {
            if (c == '<')
            {
                inTag = true;
            }
            else if (c == '>' && inTag)
            {
                inTag = false;
            }
            else if (!inTag)
            {
                length++;
            }
        }
        return length;
    }
}
