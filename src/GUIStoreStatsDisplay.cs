/*
 * Lists a purchasable's hero stat modifiers using one up slot and one down slot, and hides itself
 * when there are none.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIStoreStatsDisplay : MonoBehaviour
{
	/// <summary>
	/// Each modifier overwrites the slot for its sign, so only the last positive and the last
	/// non-positive modifier stay visible. Zero goes to the down slot with no sign: 2 reads "+2",
	/// -1 reads "-1". Returns whether anything is shown.
	/// </summary>
	public bool Show(IPurchasable purchasable)
	{
		bool showing = false;
		List<HeroStatModifier> heroStats = purchasable.GetHeroStatModifiers();
		if (heroStats != null)
		{
			// This display should only be used for heroes
			for (int i = 0; i < heroStats.Count; i++)
			{
				HeroStatModifier modifier = heroStats[i];
				exSpriteAnimation icon = modifier.m_amount > 0 ? m_iconUp : m_iconDown;
				TextMesh text = modifier.m_amount > 0 ? m_textUp : m_textDown;
				string prefix = modifier.m_amount > 0 ? "+" : string.Empty;

				Constants.HeroStatData heroStatData = Singleton<Constants>.Get.m_heroStats[(int)modifier.m_type];

				text.gameObject.SetActive(true);
				icon.gameObject.SetActive(true);

				text.text = prefix + modifier.m_amount + " " + heroStatData.m_name;

				// A clip is added once per icon name and reused on later calls.
				if (icon.GetAnimation(heroStatData.m_icon.name) == null)
				{
					icon.AddAnimation(heroStatData.m_icon);
				}
				icon.Play(heroStatData.m_icon.name);

				showing = true;
			}
		}
		gameObject.SetActive(showing);
		return showing;
	}

	// Prefab
	[SerializeField] exSpriteAnimation m_iconUp;
	[SerializeField] exSpriteAnimation m_iconDown;
	
	[SerializeField] TextMesh m_textUp;
	[SerializeField] TextMesh m_textDown;
}
