/*
 * A library menu entry for one monster. SetMonster copies the player's portrait into the image,
 * then shows the found, new and challenge-passed markers from the library entry. m_found is set
 * only there and drives the rest: found monsters flash in the normal or selected colours as
 * selection changes and accept actions, while unfound ones flash in the disabled colour, carry
 * m_disabledTint and ignore actions.
 */
using System;
using UnityEngine;

public class MenuItemLibraryMonster : MenuTextMenuItem
{
  [SerializeField] exSprite m_image;
  [SerializeField] exSprite m_background;
  [SerializeField] Color m_disabledTint = Color.black;
  [SerializeField] MenuFlashEffect m_flashEffect;
  [SerializeField] GameObject m_new;
  [SerializeField] GameObject m_challengePassed;

  bool m_found;

  protected override bool GetUseSimpleSpawnAnim()
  {
    return true;
  }

  public override void Initialise(GameObject messageObject, MenuTextMenuItemData data, int playerId)
  {
    base.Initialise(messageObject, data, playerId);

    // Both sprites are forced back to fully opaque on every Initialise.
    m_image.color = m_image.color.WithAlpha(1.0f);
    m_background.color = m_background.color.WithAlpha(1.0f);

    if (m_flashEffect != null)
    {
      m_flashEffect.EndFlash();
      // The flash is ended and restarted, so each item begins in its default colour and size
      // before library data arrives.
      m_flashEffect.StartFlash(m_textColor, m_textSize);
    }
  }

  public override Rect GetHotspot()
  {
    //hotspot is top part in local space
    if (m_background != null)
    {
      Renderer rend = m_background.GetComponent<Renderer>();
      if (rend != null)
      {
        // World extents are scaled down by this item's local scale around the world centre; with
        // no background or renderer the rect is all zero.
        Vector2 extents = new Vector2(rend.bounds.extents.x / transform.localScale.x, rend.bounds.extents.y / transform.localScale.y);
        return Rect.MinMaxRect((rend.bounds.center.x - extents.x), (rend.bounds.center.y - extents.y), (rend.bounds.center.x + extents.x), (rend.bounds.center.y + extents.y));
      }
    }

    return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
  }

  public void SetMonster(Player player, SystemLibrary.LibraryEntryMonster libraryEntry)
  {
    SetMonster(player);

    m_found = libraryEntry.IsFound(string.Empty);

    //new
    if (m_new != null)
    {
      m_new.gameObject.SetActive(libraryEntry.IsNew(string.Empty));
    }

    if (m_challengePassed != null && !Singleton<SystemDebug>.Get.m_challengeModeHidePassedFeature)
    {
      // The marker shows only for found monsters whose high score reaches the target: 500 against
      // a target of 500 shows it, 499 does not. A debug flag can hide it.
      m_challengePassed.gameObject.SetActive(m_found && libraryEntry.GetHighScore(string.Empty) >= libraryEntry.m_targetScore);
    }

    if (m_flashEffect != null)
    {
      if (m_found)
      {
        m_flashEffect.EndFlash();
        m_flashEffect.StartFlash(m_textColor, m_textSize);
        m_image.GetComponent<ColorTinterBase>().RemoveTint(m_disabledTint);
      }
      else
      {
        m_flashEffect.EndFlash();
        m_flashEffect.StartFlash(m_textColorDisabled, m_textSize);
        m_image.GetComponent<ColorTinterBase>().AddTint(m_disabledTint);
      }
    }
  }

  void SetMonster(Player player)
  {
    // Portrait setup runs only when a player is given, but the child renderers are hidden either
    // way.
    if (player != null)
    {
      player.SetupPortrait(m_image);
      exClipping imageClipping = m_image.GetComponent<exClipping>();
      imageClipping.AddPlane(m_image.GetComponent<exPlane>());
      Utils.SetPalettedClipShader(player.GetComponent<Renderer>(), m_image.GetComponent<Renderer>());
    }

    //hide the renderer, as we animate the sprite
    //not really animating anymore since we only use 1 frame
    Array.ForEach(GetComponentsInChildren<Renderer>(false), item => {item.enabled = false; });
  }

  public override void OnSelect(bool instant)
  {
    base.OnSelect(instant);

    // Only found monsters get the selected highlight, so unfound entries keep their disabled
    // flash.
    if (m_flashEffect != null && m_found)
    {
      m_flashEffect.EndFlash();
      m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
    }
  }

  public override void OnDeselect()
  {
    // The flash is reset before the base deselect runs, the reverse of the order in OnSelect.
    if (m_flashEffect != null && m_found)
    {
      m_flashEffect.EndFlash();
      m_flashEffect.StartFlash(m_textColor, m_textSize);
    }

    base.OnDeselect();
  }

  public override void OnAction(eController controllerId)
  {
    // Unfound monsters swallow the action. Found ones pass it to the base and then hide both the
    // image and background renderers.
    if (m_found)
    {
      base.OnAction(controllerId);

      m_image.GetComponent<Renderer>().enabled = false;
      m_background.GetComponent<Renderer>().enabled = false;
    }
  }

  void Update()
  {
    base.Update();
  }
}
