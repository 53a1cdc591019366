/*
 * Sets this sprite's x and y scale so it covers the combined renderer bounds of its listed objects
 * plus padding, also in edit mode. Awake stores the inverse sprite size. Update, which OnEnable
 * and ForceUpdate also call, rebuilds the bounds every time it runs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GUIContainAll : MonoBehaviour
{
    [SerializeField] GameObject[] m_containX = null;
    [SerializeField] GameObject[] m_containY = null;
    
    [SerializeField] Vector2 m_padding = Vector2.zero;
    
    Transform m_transform;
    Vector2 m_spriteSizeInverted = Vector2.one;
    
    public Vector2 GetPadding()
    {
        return m_padding;    
    }
    
    public void SetPadding(Vector2 padding)
    {
        m_padding = padding;
    }
    
    /// <summary>
    /// Runs Awake first if it has not run yet, so this can be called before the component's own
    /// Awake.
    /// </summary>
    public void ForceUpdate()
    {
        if(m_transform == null)
        {
            Awake();
        }
        
        Update();
    }    
    
    void Awake()
    {
        m_transform = this.transform;
        
        exSprite sprite = GetComponent(typeof(exSprite)) as exSprite;
        
        Vector2 spriteSize = Vector2.one;
        
        if (sprite)
        {
            spriteSize = new Vector2(sprite.width, sprite.height);
        }
        
        // Unlike GUIContain, the sprite's own scale is not included here.
        m_spriteSizeInverted.x = 1.0f / spriteSize.x;
        m_spriteSizeInverted.y = 1.0f / spriteSize.y;
    }

    void OnEnable()
    {
        Update();
    }
    
    void Update()
    {
        Vector2 scale = m_transform.localScale;
        
        // The bounds start as a point at this object's position, so the size includes the distance
        // from it to the farthest renderer edge; e.g. renderers spanning x 2 to 6 with the object
        // at 0 give width 6.
        Bounds bounds = new Bounds(m_transform.position, Vector3.zero);
        
        // An empty list leaves that axis's scale unchanged. Null and inactive objects and objects
        // without a Renderer are skipped.
        if (m_containX.Length > 0)
        {
            for(int i = 0; i < m_containX.Length; i++)
            {
                GameObject go = m_containX[i];
                
                if(go && go.activeInHierarchy && go.GetComponent<Renderer>() != null)
                {
                    bounds.Encapsulate(go.GetComponent<Renderer>().bounds);
                }
            }
            
            // Example: width 6, padding 2 and sprite width 10 give an x scale of 0.8.
            scale.x = (bounds.size.x + m_padding.x) * m_spriteSizeInverted.x;
        }
    
        if (m_containY.Length > 0)
        {
            for(int i = 0; i < m_containY.Length; i++)
            {
                GameObject go = m_containY[i];
                
                if(go && go.activeInHierarchy && go.GetComponent<Renderer>() != null)
                {
                    // The same bounds are extended here, so the y size also includes the objects
                    // listed for x.
                    bounds.Encapsulate(go.GetComponent<Renderer>().bounds);
                }
            }
            
            scale.y = (bounds.size.y + m_padding.y) * m_spriteSizeInverted.y;
        }
        
        m_transform.localScale = scale.WithZ(1f);
    }
}
