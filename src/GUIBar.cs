/*
 * Draws a bar for a current value and a maximum value using exSprite graphics. The front sprites
 * show the current value and the back sprites show the maximum. SetMax and SetValue scale their
 * input by m_valueScale, clamp it at zero and pass it to UpdateBar. UpdateBar either stretches the
 * first sprite or tiles copies of it, one per unit. Newly shown tiles can spawn an effect and
 * flash a colour through a coroutine, and the front colour is restored when a flash ends or the
 * bar is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIBar : MonoBehaviour
{
    /// <summary>
    /// Stretch scales the first sprite along x. Tile shows one copy of the first sprite per whole
    /// unit of value and clones more as needed.
    /// </summary>
    public enum eType{
        Stretch,
        Tile
    }
    
    /// <summary>
    /// World width of one unit of value; both the stretch scale and the tile spacing use it.
    /// </summary>
    [SerializeField] float       m_unitWidth = 1.0f;
    [SerializeField] eType       m_typeFront;
    [SerializeField] exSprite    m_spriteFront;
    [SerializeField] eType       m_typeBack;
    [SerializeField] exSprite    m_spriteBack;
    [SerializeField] exSprite    m_spriteIndicator;
    
    /// <summary>
    /// Multiplier applied to incoming values in SetMax and SetValue; changing it affects only later
    /// calls.
    /// </summary>
    [SerializeField] float       m_valueScale = 1.0f;
    
    [SerializeField] float       m_flashTime;
    [SerializeField] Color       m_flashColor = Color.white;
    [SerializeField] GameObject  m_flashEffect = null;
    
    /// <summary>
    /// With m_extraSpaceAtIncrement on, each completed group of this many tiles adds
    /// m_extraSpacingWidth of gap; the integer division means it must not be zero.
    /// </summary>
    [SerializeField] int         m_extraSpacingIncrement = 5;
    [SerializeField] float       m_extraSpacingWidth = 1.0f;
    [SerializeField] bool        m_extraSpaceAtIncrement = false;
    
    float   m_current;
    float   m_max;
    bool    m_hasFlashed;
    /// <summary>
    /// Stays true until the first SetValue finishes, so tiles shown in Awake, in SetMax calls
    /// before that, and in the first SetValue neither flash nor spawn the effect.
    /// </summary>
    bool    m_firstUpdate = true;
    /// <summary>
    /// Colour of m_spriteFront captured in Awake; every flash cleanup restores all front sprites to
    /// it, and it stays black if no front sprite is assigned.
    /// </summary>
    Color   m_originalColor = Color.black;
    /// <summary>
    /// Element 0 is the assigned sprite and the template for clones; tile i is element i.
    /// </summary>
    List<exSprite>  m_spritesFront = new List<exSprite>();
    List<exSprite>  m_spritesBack = new List<exSprite>();
    
    public float GetValueScale()
    {
        return m_valueScale;
    }
    
    public void SetMax(float maxValue)
    {
        // Stored already scaled and never below zero; e.g. maxValue 10 with scale 0.5 gives 5.
        m_max = Mathf.Max(0.0f, maxValue * m_valueScale);
        UpdateBar(ref m_spritesBack, m_typeBack, m_max);
    }
    
    public void SetValue(float currentValue)
    {
        m_current = Mathf.Max(0.0f, currentValue * m_valueScale);
        UpdateBar(ref m_spritesFront, m_typeFront, m_current);
        
        if (m_spriteIndicator != null)
        {
            // For a non-zero m_max this reduces to m_current * m_unitWidth, placing the indicator
            // at the front bar's end in local space.
            m_spriteIndicator.transform.localPosition = Vector3.right * (
                (m_max * m_unitWidth) * (m_current)/m_max
                );
        }
        
        m_firstUpdate = false;
    }
    
    public void SetFrontColor(Color col)
    {
        // A flash that ends later resets these sprites to m_originalColor, replacing this colour.
        foreach(exSprite sprite in m_spritesFront)
        {
            sprite.color = col;
        }
    }
    
    public void SetValueScale(float scale)
    {
        m_valueScale = scale;
    }
    
    protected void Awake()
    {
        // The assigned sprites become element 0 of each list; UpdateBar does nothing for an empty
        // list.
        if(m_spriteFront != null)
        {
            m_spritesFront.Add(m_spriteFront);
            m_originalColor = m_spriteFront.color;
        }
        
        if(m_spriteBack != null)
        {
            m_spritesBack.Add(m_spriteBack);
        }
        
        // With zero values this leaves a stretch sprite at zero width and deactivates every tile,
        // the template included.
        UpdateBar(ref m_spritesFront, m_typeFront, m_current);
        UpdateBar(ref m_spritesBack, m_typeBack, m_max);
    }
    
    void Update()
    {
    }
    
    /// <summary>
    /// Stretch sets sprite 0's x scale to m_unitWidth * val / sprite width; e.g. unit 1, val 50 and
    /// width 100 give 0.5. Tile walks indices up to the larger of the list size and val. Indices at
    /// or past val are hidden, lower ones are shown, and sprite 0 is cloned when the list is too
    /// short.
    /// </summary>
    void UpdateBar(ref List<exSprite> sprites, eType type, float val)
    {
        if(sprites == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("Sprites list is null");
            }
            return;
        }
        
        if(sprites.Count > 0)
        {
            if(type == eType.Stretch)
            {
                sprites[0].scale = new Vector2(m_unitWidth * val / (sprites[0].width), sprites[0].scale.y);
            }
            else
            {
                // Tile i is shown when i < val, so a fractional value rounds up: val 2.5 shows
                // tiles 0, 1 and 2.
                for(int i = 0; i < sprites.Count || i < val; i++)
                {
                    if(i >= val)
                    {
                        sprites[i].gameObject.SetActive(false);
                    }
                    else 
                    {
                        bool alreadySpawned = true;
                        // Tiles are added one per iteration, so whenever this branch runs the list
                        // size equals i.
                        if(i >= sprites.Count)
                        {
                            int sizeBrick = sprites.Count;
                            
                            Vector3 offset = Vector3.zero;
                            if (m_extraSpaceAtIncrement)
                            {
                                // Example: unit width 1, increment 5, extra width 1 and i 7 give 7
                                // + 1 * (7 / 5) = 8, one gap for the completed group of five.
                                offset.x += sizeBrick * m_unitWidth + m_extraSpacingWidth * Mathf.FloorToInt((i / m_extraSpacingIncrement)); 
                            }
                            else
                            {
                                offset.x += sizeBrick * m_unitWidth; 
                            }
                            
                            // Clones keep the template's depth so they layer the same way.
                            offset.z = sprites[0].transform.localPosition.z;
                            
                            GameObject go = sprites[0].gameObject.SpawnBegin(Vector2.zero, sprites[0].transform.rotation);
                            go.transform.parent = this.transform;
                            go.transform.localScale = sprites[0].transform.localScale;
                            go.transform.localPosition = offset;
                            
                            exSprite sprite = go.GetComponent<exSprite>();
                            sprites.Add(sprite);
                            go.SpawnFinalize();
                            
                            alreadySpawned = false;
                        }
                        else
                        {
                            // An existing tile counts as spawned only if it is already active, so
                            // a hidden tile that reappears is treated like a new one and flashes.
                            alreadySpawned = sprites[i].gameObject.activeSelf;
                        }
                        
                        if(!alreadySpawned)
                        {
                            sprites[i].gameObject.SetActive(true);
                            
                            if(!m_firstUpdate)
                            {
                                if (m_flashEffect != null)
                                {
                                    // The effect is placed 0.1 units along negative z from the
                                    // tile.
                                    m_flashEffect.Spawn(sprites[i].transform.position + Vector3.back*0.1f, Quaternion.identity);
                                }    
                                
                                if (m_flashTime > 0)
                                {
                                    StartCoroutine(CoroutineFlash(sprites[i], m_flashColor, m_flashTime));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tints one tile and waits m_flashTime, then the cleanup resets every front sprite, not just
    /// this one.
    /// </summary>
    IEnumerator CoroutineFlash(exSprite sprite, Color col, float time)
    {
        m_hasFlashed = true;
        sprite.color = col;
        yield return Wait.WaitForTime(this, time, false);
        CleanupCoroutineFlash();
    }
    
    public float GetFlashTime()
    {
        return m_flashTime;
    }
    
    public Color GetFlashColor()
    {
        return m_flashColor;
    }
    
    /// <summary>
    /// Stopping the coroutines would leave tiles tinted, so the colour is restored here once any
    /// flash has run.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        if(m_hasFlashed)
        {
            CleanupCoroutineFlash();    
        }
    }
    
    void CleanupCoroutineFlash()
    {
        foreach(exSprite sprite in m_spritesFront)
        {
            sprite.color = m_originalColor;
        }
    }
}
