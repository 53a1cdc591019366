/*
 * Shows one monster portrait as a menu entry. It is either a plain choice with a star when the
 * player can afford an unlocked evolution, or a purchasable entry with a price and a lock. Each
 * state change (initialise, enable, select, deselect, action) restarts the optional flash effect
 * with the matching colour and size from the base item. SetMonsterPurchasable sets m_purchasable
 * and m_canAfford, which SetEnabled and OnAction later read. On Start the item and its price
 * object are moved under a new container, and OnDestroy removes that container again.
 */
using System.Collections;
using UnityEngine;

public class MenuItemMonster : MenuTextMenuItem
{
	// values
	[SerializeField]
	private exSprite			m_image;

	[SerializeField]
	private exSprite			m_background;

	[SerializeField]
	private MenuFlashEffect 	m_flashEffect;
	
	[SerializeField]
	private GameObject			m_lock;

	[SerializeField]
	private TextMesh			m_star;
	
	[SerializeField]
	private GameObject			m_price;

	[SerializeField]
	private TextMesh			m_priceText;

	[SerializeField]
	private Color				m_disabledTint = Color.black;

	[SerializeField]
	private Color				m_priceTextColorCantAfford = Color.red;

	[SerializeField]
	private Color				m_actionColorCantAfford = Color.red;

	/// <summary>
	/// Stays true unless SetMonsterPurchasable finds the cost too high or the monster locked;
	/// OnAction then flashes the can't-afford colour.
	/// </summary>
	private bool				m_canAfford = true;
	/// <summary>
	/// Only ever set, never cleared; while false, SetEnabled keeps both the price and the lock
	/// hidden.
	/// </summary>
	private bool				m_purchasable;

	
	public override void Initialise(GameObject messageObject, MenuTextMenuItemData data, int playerId)
	{
		base.Initialise( messageObject, data, playerId );
		
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColor, m_textSize );
        }
	}

	/// <summary>
	/// Centres the hit area on the background renderer's world bounds, with the extents divided by
	/// this item's local scale; e.g. extents of 2 at scale 2 give a half size of 1. Without a
	/// background or its renderer the area is an empty rect.
	/// </summary>
	public override Rect GetHotspot()
	{
		if (m_background != null && m_background.GetComponent<Renderer>() != null)
		{
			var extents = new Vector2( m_background.GetComponent<Renderer>().bounds.extents.x / transform.localScale.x, m_background.GetComponent<Renderer>().bounds.extents.y / transform.localScale.y );
			return Rect.MinMaxRect( m_background.GetComponent<Renderer>().bounds.center.x - extents.x,
								    m_background.GetComponent<Renderer>().bounds.center.y - extents.y,
								    m_background.GetComponent<Renderer>().bounds.center.x + extents.x,
								    m_background.GetComponent<Renderer>().bounds.center.y + extents.y );
		}
		else
		{
			return new Rect( 0, 0, 0, 0 );
		}
	}


	// setters
	public void SetMonster( Player player, PlayerData playerData )
	{
		SetMonster(player);

		if (player != null)
		{
			bool canEvolve = false;
			// The star shows if at least one evolve target costs no more than the player's vitae
			// and is unlocked; the loop stops at the first match.
			foreach (var evolve in player.GetEvolveTo())
			{
				if (playerData.GameData.Vitae >= evolve.GetEvolveCost( playerData.GameData, player.gameObject ) && SystemUnlocks.GetUnlocked( evolve.gameObject ))
				{
					canEvolve = true;
					break;
				}
			}

			if (m_star != null)
			{
				m_star.gameObject.SetActive( canEvolve );
				m_star.color = playerData.Setup.m_colourLevelResults;
			}
		}
	}

	public void SetMonsterPurchasable( Player player, PlayerData playerData, PlayerMonsterData fromMonsterData )
	{
		// Set before SetMonster and SetEnabled run, so SetEnabled shows either the price or the
		// lock instead of hiding both.
		m_purchasable = true;

		SetMonster(player);

		if (player != null)
		{
			// The cost is for evolving from the given monster's prefab and is shown rounded down,
			// e.g. 12.7 shows as 12.
			float cost = player.GetEvolveCost( playerData.GameData, fromMonsterData.GetPrefab() );
			m_priceText.text = Mathf.FloorToInt( cost ).ToString();

			bool locked = SystemUnlocks.GetLocked( player.gameObject );
			m_canAfford = playerData.GameData.Vitae >= cost && !locked;
			m_priceText.color = m_canAfford ? playerData.Setup.m_colourLevelResults : m_priceTextColorCantAfford;

			if (m_star != null)
			{
				m_star.gameObject.SetActive( m_canAfford );
				m_star.color = playerData.Setup.m_colourLevelResults;
			}

			// SetMonster hid both price and lock; this call shows the price when unlocked or the
			// lock when locked.
			SetEnabled( !locked );
		}
	}

	private void SetMonster( Player player )
	{
		if (player != null)
		{
			player.SetupPortrait( m_image, false );

			// Registers the portrait's plane with its clipping component and applies the player's
			// palette to the portrait through the clip shader.
			var clipper = m_image.GetComponent<exClipping>();
			clipper.AddPlane( m_image.GetComponent<exPlane>() );

			Utils.SetPalettedClipShader( player.GetComponent<Renderer>(), m_image.GetComponent<Renderer>() );

			m_price.SetActive( false );
			m_lock.SetActive( false );
		}
	}


	// MenuItem implementation
	public override void SetEnabled( bool enabled )
	{
		base.SetEnabled(enabled);

		m_lock.SetActive( m_purchasable && !enabled );
		m_price.SetActive( m_purchasable && enabled );

		if (m_flashEffect != null)
		{
			if (enabled)
			{
				m_flashEffect.EndFlash();
				m_flashEffect.StartFlash( m_textColor, m_textSize );

				m_image.GetComponent<ColorTinterBase>().RemoveTint( m_disabledTint );
			}
			else
			{
				m_flashEffect.EndFlash();
				m_flashEffect.StartFlash( m_textColorDisabled, m_textSize );

				m_image.GetComponent<ColorTinter>().AddTint( m_disabledTint );
			}
		}
	}

	public override void OnSelect(bool instant)
	{
		base.OnSelect(instant);
        
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorSelected, m_textSizeSelected );
        }
	}

	public override void OnDeselect()
    {
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColor, m_textSize );
        }

        base.OnDeselect();
    }

	public override void OnAction( eController controllerId )
	{
        base.OnAction(controllerId);

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			// Purchasable entries the player can't afford flash the can't-afford colour; every
			// other case flashes the normal action colour.
			m_flashEffect.StartFlash( m_canAfford || !m_purchasable ? m_textColorAction : m_actionColorCantAfford, m_textSizeSelected );
		}

		StartCoroutine( CoroutineOnAction() );
	}


	// monobehaviour
	private void Start()
    {
		// create an empty container to selection animation
		var itemObject = new GameObject("Item");
		// The container takes this item's old parent so it sits where the item was; the price and
		// the item are then moved under it so the selection animation moves both together.
		itemObject.transform.parent = transform.parent;

		// attach price and item
		m_price.transform.parent = itemObject.transform;

		// reparent
		transform.parent = itemObject.transform;

		base.Start();
	}

	private void Update()
	{
		base.Update();
	}

	private void OnDestroy()
	{
		// During shutdown the container is left alone; otherwise the container holding the price
		// is destroyed along with this item.
		if (SystemMain.GetShutdownInProgress())
			return;

		Destroy(m_price.transform.parent.gameObject);
	}


	// coroutines
    private IEnumerator CoroutineOnAction()
    {
        // After the action wait time the flash returns to the selected look, since the item is
        // still the selected one.
        yield return Wait.WaitForTime( this, m_actionWaitTime, false );

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorSelected, m_textSizeSelected );
		}
	}
}
