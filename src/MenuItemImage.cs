/*
 * A menu item drawn as a sprite animation whose colour and size are pulsed by an optional
 * MenuFlashEffect. It uses normal or disabled settings on initialise and SetEnabled, normal after
 * deselect, and selected while highlighted. On confirm it uses action settings, then returns to
 * selected once m_actionWaitTime has passed. Each change ends the running flash before starting
 * the next. The mouse hotspot comes from a serialized rectangle or, failing that, from the
 * renderer's bounds.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuItemImage : MenuTextMenuItem
{
    [SerializeField]
    private Rect m_mouseRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    private exSpriteAnimation m_animComponent;
    private MenuFlashEffect m_flashEffect;

    protected override bool GetUseSimpleSpawnAnim()
    {
        return true;
    }

    public override void Initialise(GameObject messageObject, MenuTextMenuItemData data, int playerId)
    {
        base.Initialise(messageObject, data, playerId);
        // Components are looked up, and the flash started, only on the first Initialise that finds
        // the sprite animation; later calls leave the running flash alone.
        if (m_animComponent == null)
        {
            m_animComponent = GetComponent<exSpriteAnimation>();
            m_flashEffect = GetComponent<MenuFlashEffect>();
            if (m_flashEffect != null)
            {
                m_flashEffect.EndFlash();
                if (GetEnabled())
                {
                    m_flashEffect.StartFlash(m_textColor, m_textSize);
                }
                else
                {
                    m_flashEffect.StartFlash(m_textColorDisabled, m_textSize);
                }
            }
        }
    }

    /// <summary>
    /// Needs Initialise to have run first, since it uses the cached animation component; the clip
    /// is registered and played under the name ItemAnim.
    /// </summary>
    public void SetAnim(exSpriteAnimClip anim)
    {
        if (anim != null)
        {
            m_animComponent.AddAnimation("ItemAnim", anim);
            m_animComponent.Play("ItemAnim");
        }

        // Afterwards, every active renderer on this object and its children is switched off,
        // whether or not a clip was given.
        Array.ForEach(GetComponentsInChildren<Renderer>(false), item => item.enabled = false);
    }

    public override void SetEnabled(bool enable)
    {
        base.SetEnabled(enable);

        if (m_flashEffect != null)
        {
            m_flashEffect.EndFlash();
            if (GetEnabled())
            {
                m_flashEffect.StartFlash(m_textColor, m_textSize);
            }
            else
            {
                m_flashEffect.StartFlash(m_textColorDisabled, m_textSize);
            }
        }
    }

    public override void OnSelect(bool instant)
    {
        base.OnSelect(instant);

        if (m_flashEffect != null)
        {
            m_flashEffect.EndFlash();
            m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
        }
    }

    public override void OnDeselect()
    {
        if (m_flashEffect != null)
        {
            m_flashEffect.EndFlash();
            m_flashEffect.StartFlash(m_textColor, m_textSize);
        }

        base.OnDeselect();
    }

    public override void OnAction(eController controllerId)
    {
        if (m_flashEffect != null)
        {
            m_flashEffect.EndFlash();
            m_flashEffect.StartFlash(m_textColorAction, m_textSizeSelected);
        }

        StartCoroutine(CoroutineOnAction());

        base.OnAction( controllerId );
    }

    IEnumerator CoroutineOnAction()
    {
        yield return Wait.WaitForTime(this, m_actionWaitTime);

        if (m_flashEffect != null)
        {
            m_flashEffect.EndFlash();
            m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
        }
    }

    public override Rect GetHotspot()
    {
        if (m_mouseRect.width != 0 && m_mouseRect.height != 0)
        {
            // Offsets the local rectangle by the object's position; for example, (-1, -1, 2, 2) at
            // position (5, 3) gives xMin 4, yMin 2 and a size of 2 by 2.
            return new Rect(m_mouseRect.xMin + transform.position.x, m_mouseRect.yMin + transform.position.y, m_mouseRect.width, m_mouseRect.height);
        }

        if (GetComponent<Renderer>() != null)
        {
            // Bounds extents are divided by local scale, so with extents (4, 2), scale (2, 2) and
            // centre (10, 5), the hotspot runs from (8, 4) to (12, 6).
            Vector2 halfExtentsInWorld = new Vector2(GetComponent<Renderer>().bounds.extents.x / transform.localScale.x, GetComponent<Renderer>().bounds.extents.y / transform.localScale.y);
            return Rect.MinMaxRect(GetComponent<Renderer>().bounds.center.x - halfExtentsInWorld.x, GetComponent<Renderer>().bounds.center.y - halfExtentsInWorld.y, GetComponent<Renderer>().bounds.center.x + halfExtentsInWorld.x, GetComponent<Renderer>().bounds.center.y + halfExtentsInWorld.y);
        }
        // Without a renderer, the hotspot is an empty rectangle at the origin.
        return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    }
}
