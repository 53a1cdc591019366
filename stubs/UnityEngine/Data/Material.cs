// Stand-in for the Unity engine: Material and Shader (named property values kept for readers; nothing is shaded).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Always true in this stub, while in Unity it depends on the graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Always makes a new shader with the given name, so two calls never give the same object,
        /// while Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_floats = new Dictionary<string, float>();
        // Texture properties and their names, index for index.
        List<string> m_textureNames = new List<string>();
        List<Texture> m_textures = new List<Texture>();

        // Instance id of the Renderer for which this material is its own copy (Renderer.material), 0 for a shared one.
        internal int m_instanceOf;

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_textureNames = new List<string>(source.m_textureNames);
            m_textures = new List<Texture>(source.m_textures);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Color GetColor(string name)
        {
            Color value;
            return m_colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public Texture GetTexture(string name)
        {
            int i = m_textureNames.IndexOf(name);
            return i >= 0 ? m_textures[i] : null;
        }

        public void SetTexture(string name, Texture value)
        {
            int i = m_textureNames.IndexOf(name);
            if (i < 0)
            {
                m_textureNames.Add(name);
                m_textures.Add(value);
            }
            else
            {
                m_textures[i] = value;
            }
        }
    }
}
