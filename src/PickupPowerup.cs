/*
 * A powerup pickup with a price in favour. Collection needs the collector's favour to cover
 * m_favourRequired times SystemBalance.PowerupCostMultiplier, so 15 with a multiplier of 2 needs
 * 30. Collect spends that amount before the base collection runs. The collider stays off for the
 * first 2 s, and the price label shows only while the sprite's alpha is above 0.9.
 */
using UnityEngine;

public class PickupPowerup : Pickup
{
	[SerializeField]
	private float m_favourRequired = 15.0f;

	private EffectText m_priceText;
	private exSprite m_sprite;
	private float m_timer;

	private void Start()
	{
		GetComponent< Collider >().enabled = false;

		if ( m_favourRequired > 0.0f )
		{
			// The price label is parented to the pickup, 5 units below it and 50 units nearer in
			// z.
			GameObject priceTextObj = Singleton< Constants >.Get.m_prefabEffectTextPickupCost.gameObject.Spawn( transform.position + new Vector3( 0.0f, -5.0f, -50.0f ), Quaternion.identity, transform ); 
			m_priceText = priceTextObj.GetComponent< EffectText >();
			m_priceText.SetText( "f" + m_favourRequired );
		}

		m_sprite = GetComponent< exSprite >();
	}

	private void Update()
	{
		m_timer += Time.deltaTime;

		if ( m_timer > 2.0f )
		{
			GetComponent< Collider >().enabled = true;
		}

		if ( m_priceText != null && m_sprite != null && GetComponent< Renderer >().material != null )
		{
			bool spriteVisible = m_sprite.color.a > 0.9f;

			if ( m_priceText.gameObject.activeSelf != spriteVisible )
			{
				m_priceText.gameObject.SetActive( spriteVisible );
			}
		}
	}

	public override bool CanCollect( GameObject obj, IPickupCollector collector )
	{
		// Having no player data rules the collector out before the price check.
		if ( collector.GetPlayerData() == null )
		{
			return false;
		}

		if ( m_favourRequired * SystemBalance.PowerupCostMultiplier > collector.GetPlayerData().GameData.Favour )
		{
			return false;
		}

		return base.CanCollect( obj, collector );
	}

	public override bool Collect( GameObject obj, IPickupCollector actioner )
	{
		if ( actioner.GetPlayerData() != null )
		{
			actioner.GetPlayerData().SpendFavour( m_favourRequired * SystemBalance.PowerupCostMultiplier );
		}

		return base.Collect( obj, actioner );
	}
}
