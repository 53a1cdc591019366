/*
 * Fills a store popup for one purchasable and shows it: title, cost, description, buy or no-buy
 * text, an animated portrait, and stat changes through GUIStoreStatsDisplay. Weapons get a
 * narrower description and a base-value line when the weapon trade multiplier is above zero.
 */
using UnityEngine;

public class GUIStore : MonoBehaviour 
{
	/// <summary>
	/// Each item's clip is added under this one name.
	/// </summary>
	static readonly string ANIM_NAME = "a";

	public void Show(IPurchasable purchasable, string description, int cost,
		bool canBuy, string buyText)
	{
		gameObject.SetActive(true);

		m_textTitle.text = purchasable.GetDisplayName();
		m_textCost.text = cost.ToString();
		if (purchasable.GetPurchasableType() == ePurchasableType.Weapon
			&& Singleton<Constants>.Get.m_weaponTradeMultiplier > 0f)
		{
			// Base cost floored, so 49.8 shows "(Value 49)".
			m_textBeforeTrade.text = "(Value " + Mathf.FloorToInt(purchasable.GetBaseCost()) + ")";
			m_textDescription.SetWrapWidth(m_descriptionWidthWeapon);
			m_textBeforeTrade.gameObject.SetActive(true);
		}
		else
		{
			m_textDescription.SetWrapWidth(m_descriptionWidth);
			m_textBeforeTrade.gameObject.SetActive(false);
		}
		m_textDescription.SetText(description);

		m_containerBuy.SetActive(canBuy);
		m_containerNoBuy.SetActive(!canBuy);
		// Only the text of the container that is shown gets set.
		if (canBuy)
		{
			m_textBuy.text = buyText;
		}
		else
		{
			m_textNoBuy.text = buyText;
		}

		if (purchasable.GetPurchasableAnim() != null)
		{
			if (m_portrait.animations.Count > 0)
			{
				// The first clip is removed before adding, so when one clip is added per call the
				// portrait keeps only the current item's animation.
				m_portrait.RemoveAnimation(m_portrait.animations[0]);
			}
			m_portrait.AddAnimation(ANIM_NAME, purchasable.GetPurchasableAnim());
			m_portrait.Play(ANIM_NAME);
			m_portrait.gameObject.SetActive(true);
		}
		else
		{
			m_portrait.gameObject.SetActive(false);
		}

		m_statsDisplay.Show(purchasable);
	}

	[SerializeField] TextMesh m_textTitle;
	[SerializeField] GUIText m_textDescription;
	[SerializeField] TextMesh m_textBuy;
	[SerializeField] TextMesh m_textNoBuy;
	[SerializeField] TextMesh m_textCost;
	[SerializeField] TextMesh m_textBeforeTrade;
	[SerializeField] GameObject m_containerBuy;
	[SerializeField] GameObject m_containerNoBuy;
	[SerializeField] exSpriteAnimation m_portrait;
	[SerializeField] GUIStoreStatsDisplay m_statsDisplay;
	[SerializeField] float m_descriptionWidth = 115;
	[SerializeField] float m_descriptionWidthWeapon = 80;
}
