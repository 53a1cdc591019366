// The start: the renderer's stand-in: the active scene's name and its visible texts (in the main camera's view), top to bottom.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class TextScreen
{
    struct Line
    {
        public float m_x;
        public float m_y;
        public string m_text;
    }

    public static string Render()
    {
        List<Line> lines = new List<Line>();
        Camera[] cameras = Object.FindObjectsOfType<Camera>();
        foreach (TextMesh mesh in Object.FindObjectsOfType<TextMesh>())
        {
            Add(lines, cameras, mesh, mesh.text);
        }
        foreach (exSpriteFont font in Object.FindObjectsOfType<exSpriteFont>())
        {
            Add(lines, cameras, font, font.text);
        }
        // Top to bottom, then left to right.
        lines.Sort((a, b) => a.m_y != b.m_y ? b.m_y.CompareTo(a.m_y) : a.m_x.CompareTo(b.m_x));

        StringBuilder sb = new StringBuilder();
        sb.Append("-- screen ").Append(SceneManager.GetActiveScene().name).Append(" (frame ").Append(Time.frameCount).Append(") --\n");
        foreach (Line line in lines)
        {
            sb.Append("  ").Append(line.m_text.Replace("\n", " / ")).Append('\n');
        }
        return sb.ToString();
    }

    static void Add(List<Line> lines, Camera[] cameras, Component text, string value)
    {
        if (string.IsNullOrEmpty(value) || !text.gameObject.activeInHierarchy)
        {
            return;
        }
        Renderer renderer = text.GetComponent<Renderer>();
        if (renderer != null && !renderer.enabled)
        {
            return;
        }
        // Outside every camera's view (the main camera's, the GUI camera's) nothing is drawn.
        Vector3 position = text.transform.position;
        if (cameras.Length > 0 && !System.Array.Exists(cameras, camera => InView(camera, position)))
        {
            return;
        }
        // The selected entry of a menu is drawn in its selected colour: marked here with "> ".
        MenuTextMenuItem item = text.GetComponent<MenuTextMenuItem>();
        if (item != null && Build.Get<bool>(item, "m_selected"))
        {
            value = "> " + value;
        }
        lines.Add(new Line { m_x = position.x, m_y = position.y, m_text = value });
    }

    static bool InView(Camera camera, Vector3 position)
    {
        Vector3 view = camera.WorldToViewportPoint(position);
        return camera.isActiveAndEnabled && view.x >= 0f && view.x <= 1f && view.y >= 0f && view.y <= 1f;
    }
}
