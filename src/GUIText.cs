/*
 * Shows text on a TextMesh, turning bracketed tags such as [jump] into inline sprite quads and
 * optionally wrapping lines to a set width. SetText runs the text through ParseImages. ParseImages
 * trims the renderer back to its first material, and then EvaluateImageTagMatch adds one material
 * per distinct sprite texture, so each quad's material index points at a slot on the MeshRenderer.
 * Text set while the object is inactive is stored and reapplied from OnEnable, and the mesh
 * reference is fetched lazily by whichever method needs it first.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Globalization;

public class GUIText : MonoBehaviour
{
    [Serializable]
    public class PlatformSpriteData
    {
        /// <summary>
        /// All bits are set by default, so an entry matches every platform until narrowed in the
        /// inspector.
        /// </summary>
        [BitMaskAttribute(typeof(ePlatform))]
        public ePlatform m_platforms = (ePlatform)( ~0 );
        /// <summary>
        /// When false, the entry is passed over on PC while player 0 counts as using a keyboard,
        /// letting a later entry for the same tag supply that sprite.
        /// </summary>
        public bool m_includePCKeyboard = true;
        public Sprite m_sprite;
    }
    [SerializeField]
    float m_wrapWidth;

    [Serializable]
    public class TextSpriteData
    {
        public string m_tag = string.Empty;
        public PlatformSpriteData[] m_sprite = new PlatformSpriteData[]{ new PlatformSpriteData() };
        public float m_offsetY = 0;

        public override string ToString ()
        {
            return m_tag;
        }
    }

    /// <summary>
    /// Group 1 holds the tag name, so "[jump]" gives "jump"; empty brackets also match and give an
    /// empty tag.
    /// </summary>
    static readonly string REGEX_TAG = @"\[(\w*)\]";
    /// <summary>
    /// Material is a renderer slot index; x, y, width and height give the sprite rect as fractions
    /// of its texture.
    /// </summary>
    static readonly string TAG_QUAD = "<quad material={0} size={1} x={2} y={3} width={4} height={5} />";

    TextMesh m_mesh;
    TextWrapper m_textWrapper;

    bool m_setTextPending = false;
    string m_originalText;

    public float GetWrapWidth()
    {
        return m_wrapWidth;
    }
    public void SetWrapWidth(float width)
    {
        m_wrapWidth = width;
    }

    // Expects: "Some text"
    public void SetText( string text )
    {
        // The raw text is kept and OnEnable calls back in, so parsing only runs while the object
        // is active.
        if (!gameObject.activeInHierarchy) {
            m_originalText = text;
            m_setTextPending = true;
            return;
        }

        if (m_mesh == null)
        {
            m_mesh = GetComponent<TextMesh>();
        }

        text = ParseImages (text);

        m_originalText = text;

        if (m_mesh != null)
        {
            if( m_wrapWidth > 0 )
            {
                if( m_textWrapper == null )
                {
                    m_textWrapper = new TextWrapper( m_mesh );
                }
                text = m_textWrapper.WrapText( m_originalText, m_wrapWidth );
            }
            m_mesh.text = text;
        }
    }

    public void SetFontScale(float scale)
    {
        if (m_mesh == null)
        {
            m_mesh = GetComponentInChildren<TextMesh>();
        }

        if (m_mesh != null)
        {
            m_mesh.characterSize = scale;
        }
    }

    public void SetColour(Color colour)
    {
        if (m_mesh == null)
        {
            m_mesh = GetComponent<TextMesh>();
        }

        if (m_mesh != null)
        {
            m_mesh.color = colour;
        }
    }

    public Color GetColour()
    {
        if (m_mesh == null)
        {
            m_mesh = GetComponent<TextMesh>();
        }

        if (m_mesh != null)
        {
            return m_mesh.color;
        }

        return Color.white;
    }

    void OnEnable()
    {
        if (m_setTextPending) {
            SetText (m_originalText);
            m_setTextPending = false;
        }
    }

    void Start()
    {
        if (m_mesh == null)
        {
            m_mesh = GetComponent<TextMesh>();
        }

        if (m_mesh != null && m_mesh.font != null && m_mesh.font.material != null && m_mesh.font.material.mainTexture != null)
        {
            // Point filtering keeps the font texture's pixels sharp when scaled.
            m_mesh.font.material.mainTexture.filterMode = FilterMode.Point;
        }
    }

    string ParseImages (string text)
    {
        MeshRenderer mesh = GetComponent<MeshRenderer> ();
        // Slot 0 stays as the font material and the sprite materials from any earlier call are
        // destroyed, so slot indices are rebuilt for this text alone.
        if (mesh.materials.Length > 1) {
            for (int i = 1; i < mesh.materials.Length; ++i) {
                Destroy (mesh.materials [i]);
            }
            mesh.materials = new Material[]{ mesh.materials [0] };
        }
        return Regex.Replace (text, REGEX_TAG, EvaluateImageTagMatch);
    }

    string EvaluateImageTagMatch (Match match)
    {
        // Unknown tags, platform misses and missing sprites all yield an empty string, so "Press
        // [jump]" with no entry becomes "Press ".
        string textToReplace = string.Empty;

        if (match.Groups == null || match.Groups.Count < 2) {
            return textToReplace;
        }

        string tag = match.Groups [1].Value;

        TextSpriteData data = Array.Find (Singleton<Constants>.Get.m_textSprites, item => string.Equals (item.m_tag, tag, StringComparison.OrdinalIgnoreCase));
        if (data == null) {
            return textToReplace;
        }

        bool playerUsingKeyboard = false;
        if (Constants.Platform == ePlatform.PC) {
            PlayerData playerData = SystemPlayers.GetPlayer (0);
            // Player 0 counts as on a keyboard only when active with a controller id from 4 to 7;
            // off PC the flag stays false and the keyboard filter below never applies.
            playerUsingKeyboard = playerData != null && playerData.IsActive && (int)playerData.ControllerId >= 4 && (int)playerData.ControllerId <= 7;
        }

        PlatformSpriteData platformData = Array.Find (data.m_sprite, item => (item.m_platforms & Constants.Platform) != 0 && (!playerUsingKeyboard || item.m_includePCKeyboard));
        if (platformData == null || platformData.m_sprite == null) {
            return textToReplace;
        }

        Sprite sprite = platformData.m_sprite;

        Material newMaterial = null;
        MeshRenderer mesh = GetComponent<MeshRenderer> ();

        // Sprites on one texture share a slot; a new texture grows the array by one and fills the
        // last slot with a copy of the shared sprite material.
        int materialIndex = Array.FindIndex (mesh.materials, item => item.mainTexture == sprite.texture);
        if (materialIndex < 0) {
            materialIndex = mesh.materials.Length;
            Material[] newMaterials = new Material[materialIndex+1];
            Array.Copy (mesh.materials, newMaterials, materialIndex);
            newMaterial = Instantiate (Singleton<Constants>.Get.m_textSpriteMaterial);
            newMaterial.mainTexture = sprite.texture;
            newMaterials [materialIndex] = newMaterial;
            mesh.materials = newMaterials;
        }

        newMaterial = mesh.materials [materialIndex];
        newMaterial.SetFloat ("_OffsetY", data.m_offsetY);
        // InvariantCulture keeps a dot as the decimal separator. Example: font size 40 and a rect
        // at x 64 on a 256-wide texture give size=20 and x=0.25.
        textToReplace = string.Format (CultureInfo.InvariantCulture, TAG_QUAD, materialIndex, m_mesh.fontSize * 0.5f, sprite.textureRect.x / sprite.texture.width, sprite.textureRect.y / sprite.texture.height, sprite.textureRect.width / sprite.texture.width, sprite.textureRect.height / sprite.texture.height);

        return textToReplace;
    }
}
