// Stand-in for the ex2D plug-in: exSprite, a sprite from an atlas (holds its image, size, colour and flip; draws nothing).
using UnityEngine;

public class exSprite : exPlane
{
    public exAtlas atlas;
    public int index = -1;
    public Color color = Color.white;
    public Vector2 scale = Vector2.one;
    public Vector2 shear = Vector2.zero;
    public bool customSize;
    public bool useTextureOffset;
    public Camera renderCamera;
    [SerializeField] bool m_isHFlipped;

    public bool isHFlipped
    {
        get { return m_isHFlipped; }
    }

    public MeshFilter meshFilter
    {
        get { return GetComponent<MeshFilter>(); }
    }

    // The sprite's rectangle in its own space: size times scale, placed by the anchor, moved by the offset.
    public Rect boundingRect
    {
        get
        {
            float w = width * scale.x;
            float h = height * scale.y;
            int column = (int)anchor % 3;
            int row = (int)anchor / 3;
            float x = column == 0 ? 0f : (column == 1 ? -w * 0.5f : -w);
            float y = row == 0 ? -h : (row == 1 ? -h * 0.5f : 0f);
            return new Rect(x + offset.x, y + offset.y, w, h);
        }
    }

    public void HFlip()
    {
        m_isHFlipped = !m_isHFlipped;
    }

    // Shows the atlas' element at index; unless the size is custom, the sprite takes the element's size.
    // The third argument is accepted as the callers pass it; nothing here depends on it.
    public void SetSprite(exAtlas newAtlas, int newIndex, bool checkSize = true)
    {
        atlas = newAtlas;
        index = newIndex;
        if (!customSize && atlas != null && atlas.elements != null && index >= 0 && index < atlas.elements.Length && atlas.elements[index] != null)
        {
            width = atlas.elements[index].trimRect.width;
            height = atlas.elements[index].trimRect.height;
        }
    }

    public void UpdateMesh(Mesh mesh)
    {
    }
}
