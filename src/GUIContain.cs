/*
 * Stretches this sprite so it keeps its starting size plus the renderer width of m_containX and
 * the renderer height of m_containY. Start records the starting size and the inverse sprite size.
 * Update adds the contained sizes each frame and divides the result back into a scale.
 */
using UnityEngine;

public class GUIContain : MonoBehaviour
{
    [SerializeField] GameObject m_containX = null;
    [SerializeField] GameObject m_containY = null;
    Transform m_transform;
    
    Vector2 m_initialScale = Vector2.one;
    Vector2 m_spriteSizeInverted = Vector2.one;
    Vector2 m_pixelSize = Vector2.one;
    
    public void ContainX(GameObject obj)
    {
        m_containX = obj;
    }
    
    public void ContainY(GameObject obj)
    {
        m_containY = obj;
    }

    public void ContainX(float width)
    {
        // Start replaces m_pixelSize, so added width lasts only when this is called after Start.
        m_pixelSize += new Vector2(width, 0);
    }
    
    public void ContainY(float height)
    {
        m_pixelSize.y += height;
    }

    void Start()
    {
        m_transform = this.transform;
        
        exSprite sprite = GetComponent(typeof(exSprite)) as exSprite;
        
        Vector2 spriteSize = Vector2.one;
        
        if (sprite)
        {
            spriteSize = new Vector2(sprite.width, sprite.height);
            spriteSize.Scale(sprite.scale);
        }
    
        m_initialScale = m_transform.localScale;
        m_pixelSize = spriteSize;
    
        // Example: a 10x10 sprite at scale 1 with local scale (2,1) gives a size of (20,10).
        m_pixelSize.Scale(m_initialScale);
        
        m_spriteSizeInverted.x = 1.0f / spriteSize.x;
        m_spriteSizeInverted.y = 1.0f / spriteSize.y;
    }
    
    void Update()
    {
        Vector2 containScale = Vector2.zero;
        if (m_containX && m_containX.GetComponent<Renderer>() != null)
        {
            containScale.x = m_containX.GetComponent<Renderer>().bounds.size.x;
        }

        if (m_containY && m_containY.GetComponent<Renderer>() != null)
        {
            containScale.y = m_containY.GetComponent<Renderer>().bounds.size.y;
        }
    
        // Continuing the example, a contained renderer 30 wide gives an x scale of (20 + 30) / 10
        // = 5; an axis with nothing contained returns to its starting scale.
        Vector2 scale = m_pixelSize + containScale;
        scale.Scale(m_spriteSizeInverted);
    
        m_transform.localScale = scale.WithZ(1f);
    }
}
