using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tints the object's sprite. The sprite keeps its own colour (the base, whose alpha other code may
/// fade); each tint blends its colour over that by the tint's alpha, in the order added, and a flash
/// blends its colour on and off over the result. Timed tints drop out when their time is up.
/// Subclasses add their standing tint in ReapplyTint and OnSpawn.
/// </summary>
public class ColorTinterBase : MonoBehaviour
{
    public class FlashTintData
    {
        public Color m_colour = Color.white;
        public float m_duration = 0.3f;
        public float m_rate = 0.15f;
    }

    class Tint
    {
        public Color m_colour;
        public float m_timeLeft;
        public bool m_timed;
    }

    public static readonly Color COLOR_NOALPHA = new Color(1f, 1f, 1f, 0f);

    List<Tint> m_tints = new List<Tint>();
    FlashTintData m_flash = null;
    float m_flashTime = 0f;
    exSprite m_sprite = null;
    Color m_baseColour = Color.white;
    Color m_appliedColour = Color.white;
    bool m_applied = false;

    // Interface
    /// <summary>
    /// A colour already standing is not added twice.
    /// </summary>
    public void AddTint(Color colour)
    {
        if (!m_tints.Exists(item => !item.m_timed && item.m_colour == colour))
        {
            m_tints.Add(new Tint { m_colour = colour });
        }
        UpdateTint(false);
    }

    /// <summary>
    /// Adding a timed colour that is already running restarts it if the new time is longer.
    /// </summary>
    public void AddTint(Color colour, float duration)
    {
        Tint running = m_tints.Find(item => item.m_timed && item.m_colour == colour);
        if (running != null)
        {
            running.m_timeLeft = Mathf.Max(running.m_timeLeft, duration);
        }
        else
        {
            m_tints.Add(new Tint { m_colour = colour, m_timeLeft = duration, m_timed = true });
        }
        UpdateTint(false);
    }

    /// <summary>
    /// Removes the tint of exactly this colour.
    /// </summary>
    public void RemoveTint(Color colour)
    {
        int index = m_tints.FindLastIndex(item => item.m_colour == colour);
        if (index >= 0)
        {
            m_tints.RemoveAt(index);
        }
        UpdateTint(false);
    }

    /// <summary>
    /// Drops every tint and any flash, showing the sprite's own colour.
    /// </summary>
    public void Clear()
    {
        m_tints.Clear();
        m_flash = null;
        UpdateTint(true);
    }

    public void StartFlash(FlashTintData data)
    {
        m_flash = data;
        m_flashTime = 0f;
        UpdateTint(false);
    }

    /// <summary>
    /// Called after other code has set the sprite's colour, for example to fade its alpha. That
    /// colour becomes the base the tints are blended over.
    /// </summary>
    public void OnSpriteColorChange()
    {
        if (!CheckMaterialProperty())
        {
            return;
        }

        Color current = m_sprite.color;
        if (m_applied && current.r == m_appliedColour.r && current.g == m_appliedColour.g && current.b == m_appliedColour.b)
        {
            // Only the alpha was changed over the tinted colour.
            m_baseColour.a = current.a;
        }
        else
        {
            m_baseColour = current;
        }
        UpdateTint(true);
    }

    /// <summary>
    /// Drops the standing tints, keeping timed ones and any flash, and redraws; subclasses then add
    /// their own tint again. Used after the sprite or its material has been replaced.
    /// </summary>
    public virtual void ReapplyTint()
    {
        m_tints.RemoveAll(item => !item.m_timed);
        m_sprite = null;
        m_applied = false;
        if (CheckMaterialProperty())
        {
            m_baseColour = m_sprite.color;
        }
        UpdateTint(true);
    }

    // Unity
    void Start()
    {
        OnSpawn();
    }

    void Update()
    {
        bool changed = false;
        for (int i = m_tints.Count - 1; i >= 0; --i)
        {
            Tint tint = m_tints[i];
            if (tint.m_timed)
            {
                tint.m_timeLeft -= Time.deltaTime;
                if (tint.m_timeLeft <= 0f)
                {
                    m_tints.RemoveAt(i);
                    changed = true;
                }
            }
        }

        if (m_flash != null)
        {
            m_flashTime += Time.deltaTime;
            if (m_flashTime >= m_flash.m_duration)
            {
                m_flash = null;
            }
            changed = true;
        }

        if (changed)
        {
            UpdateTint(false);
        }
    }

    // Pool message: a despawned object comes back with no tints.
    void Recycle(GameObject prefab)
    {
        m_tints.Clear();
        m_flash = null;
        UpdateTint(true);
    }

    // Local
    protected virtual void OnSpawn()
    {
        if (CheckMaterialProperty() && !m_applied)
        {
            m_baseColour = m_sprite.color;
        }
        UpdateTint(true);
    }

    /// <summary>
    /// True when there is a sprite to tint; the sprite is looked up the first time.
    /// </summary>
    protected bool CheckMaterialProperty()
    {
        if (m_sprite == null)
        {
            m_sprite = GetComponent<exSprite>();
            if (m_sprite != null && !m_applied)
            {
                m_baseColour = m_sprite.color;
            }
        }
        return m_sprite != null;
    }

    /// <summary>
    /// Writes the tinted colour to the sprite when it differs from what was last written, or always
    /// when forced.
    /// </summary>
    protected void UpdateTint(bool force)
    {
        if (!CheckMaterialProperty())
        {
            return;
        }

        Color colour = m_baseColour;
        foreach (Tint tint in m_tints)
        {
            colour = Blend(colour, tint.m_colour);
        }

        // The flash is on for the first m_rate seconds of every 2 * m_rate.
        if (m_flash != null && (m_flash.m_rate <= 0f || Mathf.Repeat(m_flashTime, m_flash.m_rate * 2f) < m_flash.m_rate))
        {
            colour = Blend(colour, m_flash.m_colour);
        }

        if (force || !m_applied || colour != m_appliedColour)
        {
            m_sprite.color = colour;
            m_appliedColour = colour;
            m_applied = true;
        }
    }

    static Color Blend(Color under, Color tint)
    {
        return new Color(
            Mathf.Lerp(under.r, tint.r, tint.a),
            Mathf.Lerp(under.g, tint.g, tint.a),
            Mathf.Lerp(under.b, tint.b, tint.a),
            under.a);
    }
}
