/*
 * A library menu entry that shows an achievement icon. SetAchievement plays the locked or unlocked
 * animation, the icon's renderer bounds give the touch hotspot, and action input is ignored.
 */
using System;
using UnityEngine;

public class MenuItemLibraryAchievement : MenuTextMenuItem
{
  [SerializeField] exSpriteAnimation m_image;

  protected override bool GetUseSimpleSpawnAnim()
  {
    return true;
  }

  public override void Initialise(GameObject messageObject, MenuTextMenuItemData data, int playerId)
  {
    base.Initialise(messageObject, data, playerId);
  }

  public override Rect GetHotspot()
  {
    //hotspot is top part in local space
    Renderer rend = m_image.GetComponent<Renderer>();
    if (rend != null)
    {
      // World extents are divided by this item's local scale, while the centre stays in world
      // units; with no renderer the hotspot is an empty rect.
      Vector2 extents = new Vector2(rend.bounds.extents.x / transform.localScale.x, rend.bounds.extents.y / transform.localScale.y);
      return Rect.MinMaxRect((rend.bounds.center.x - extents.x), (rend.bounds.center.y - extents.y), (rend.bounds.center.x + extents.x), (rend.bounds.center.y + extents.y));
    }

    return new Rect();
  }

  public void SetAchievement(AchievementData achievement, bool unlocked)
  {
    m_image.Play(unlocked ? achievement.m_iconUnlocked : achievement.m_iconLocked);

    // Every active child renderer, the icon's included, is switched off once the animation is
    // chosen.
    Array.ForEach(GetComponentsInChildren<Renderer>(false), item => {item.enabled = false; });
  }

  public override void OnSelect(bool instant)
  {
    base.OnSelect(instant);
  }

  public override void OnDeselect()
  {
    base.OnDeselect();
  }

  public override void OnAction(eController controllerId)
  {
  }
}
