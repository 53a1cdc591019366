/*
 * A shop prop that sells a weapon or a powerup to the hero. The public SetPurchasable overloads
 * store the item and set its type and button text. The private overload then refreshes the cached
 * affordability, the can't-afford object, the tint and the sprite. Each frame, OnPlayerCanAction
 * sets m_actionPossible, and Update uses it to activate or deactivate the bubble and info box,
 * re-checks GetCanPurchase, and clears the flag. OnAction works only while the prop is active: it
 * checks the deity restriction and ownership, spends GetCost gold, hands the item to the player,
 * despawns the prop and then invokes CallbackOnPurchase.
 */
using UnityEngine;
using System;
using System.Text;
using Random = UnityEngine.Random;

public class PropPurchasable : Prop
{
	private static readonly bool ALLOW_SWAP = false;

	[SerializeField] GameObject m_indicator;
	[SerializeField] GameObject m_cantAfford;
	[SerializeField] Animation m_bubbleAnim;
	[SerializeField] AudioCue m_soundPurchase;
	[SerializeField] AudioCue m_soundPurchaseCantAfford;

	exSprite m_sprite;
	ColorTinterBase m_tint;
	[SerializeField] Color m_cantAffordTint = Color.white.WithAlpha( 0f );

	bool m_actionPossible;
	string m_buyText = "BUY";

	IPurchasable m_purchasable;
	WeaponData m_weaponData;
	Powerup m_powerup;
	
	bool m_active;

	bool m_canBuyCached;

	ePurchasableType m_purchasableType = ePurchasableType.Weapon;
	
	public Action<Player,IPurchasable> CallbackOnPurchase;
	bool m_swapped = false;

	// basic GetPurchasable for abstract interfaces
	public ePurchasableType GetPurchasableType() {
		return m_purchasableType;
	}

	public WeaponData GetWeaponData() {
		return m_weaponData;
	}

	public Powerup GetPowerup() {
		return m_powerup;
	}

	public void SetPurchasable( WeaponData purchasable ) {
		m_weaponData = purchasable;
		SetPurchasable( (IPurchasable)purchasable );
		m_buyText = "TRADE WEAPON";
		m_purchasableType = ePurchasableType.Weapon;
	}
	public void SetPurchasable( Powerup purchasable, ePurchasableType type ) {
		m_powerup = purchasable;
		SetPurchasable( (IPurchasable)purchasable );
		m_purchasableType = type;
		if ( type == ePurchasableType.Potion ) {
			m_buyText = "BUY POTION";
		}
		if ( type == ePurchasableType.Artifact ) {
			m_buyText = "BUY ARTIFACT";
		}
		if ( type == ePurchasableType.Spell ) {
			m_buyText = "BUY SPELL";
		}
	}
	// If prop can't use generic Powerup, use this variant (weapons for instance)
	// or if you'd like to customize the purchase text
	void SetPurchasable( IPurchasable purchasable ) {
		if ( m_sprite == null ) {
			m_sprite = gameObject.GetComponent<exSprite>();
		}
		if ( m_tint == null ) {
			m_tint = gameObject.GetComponent<ColorTinterBase>();
		}
		m_purchasable = purchasable;
		// Affordability is cached here and kept current by Update, so GetActionText and the info
		// box read a stored value instead of recomputing it.
		m_canBuyCached = GetCanPurchase();
		if ( m_cantAfford != null ) {
			m_cantAfford.SetActive( !m_canBuyCached );
		}
		if ( m_canBuyCached ) {
			m_tint.RemoveTint( m_cantAffordTint );
		} else {
			m_tint.AddTint( m_cantAffordTint );
		}
		// The sprite is switched to the atlas entry whose name matches the item's purchasable
		// animation. Nothing changes if there is no animation or no atlas.
		if ( purchasable.GetPurchasableAnim() != null && m_sprite.atlas != null ) {
			m_sprite.SetSprite( m_sprite.atlas, m_sprite.atlas.GetIndexByName( purchasable.GetPurchasableAnim().name ), true );
		}

	}

	public float GetBaseCost() {
		// After m_swapped is set, both the base cost and the final cost report 0.
		if ( m_purchasable == null || m_swapped ) {
			return 0f;
		}
		return m_purchasable.GetBaseCost();
	}

	public float GetCost() {
		float cost = 0f;
		if ( m_purchasable == null || m_swapped ) {
			return cost;
		}
		if ( SystemLevel.GetHeroPlayerData() != null ) {
			if (m_purchasableType == ePurchasableType.Weapon && Singleton<Constants>.Get.m_weaponTradeMultiplier > 0f)
			{
				//trade in weapon, lower the weapon price if the difference is high enough
				PlayerGameData heroGameData = SystemLevel.GetHeroPlayerData().GameData;
				// The weapon price is reduced by the value of the hero's current weapon. Example:
				// base 100, hero weapon base 60, m_weaponTradeMin 10, multiplier 0.5 gives 100 -
				// (60 - 10) * 0.5 = 75, which lies within [10, 100]. With a hero weapon base of
				// 300 the result would be -45, which is clamped up to 10.
				float modifyCost = Mathf.Clamp(m_purchasable.GetBaseCost() - (heroGameData.GetWeaponData().GetBaseCost() - Singleton<Constants>.Get.m_weaponTradeMin)*Singleton<Constants>.Get.m_weaponTradeMultiplier,  Singleton<Constants>.Get.m_weaponTradeMin,m_purchasable.GetBaseCost() );
				cost = heroGameData.Modify( PlayerModifier.eType.PurchasableCost, modifyCost );
			} else {
				cost = SystemLevel.GetHeroPlayerData().GameData.Modify( PlayerModifier.eType.PurchasableCost, m_purchasable.GetBaseCost() );
			}
		} else
		{
			cost = m_purchasable.GetBaseCost();
		}
		// Player modifiers can produce fractions, so the cost is floored. For example, 74.6
		// becomes 74, and gold is checked and spent against that value.
		return Mathf.Floor( cost );
	}

	public bool GetShouldBotPurchase() {
		if ( m_purchasable == null ) {
			return false;
		}
		return m_purchasable.GetShouldBotsPurchase();
	}

	public override string GetActionText() {
		// When the item can't be bought, no action text is shown at all.
		return m_canBuyCached ? m_buyText : string.Empty;
	}

	#region Action
	public override bool GetCanAction( PlayerData actioner, bool altButton ) {

		if ( m_purchasable == null || actioner == null ) {
			return false;
		}
		
		if ( !actioner.IsHero ) {
			return false;
		}

		if ( altButton ) {
			return false;
		}

		if ( !gameObject.activeInHierarchy ) {
			return false;
		}

		return true;
	}
	public override bool OnPlayerCanAction( PlayerData actioner, bool altButton ) {
		if ( !GetCanAction( actioner, altButton ) ) {
			return false;
		}

		// This only raises the in-range flag. Update turns it into Activate or Deactivate and then
		// clears it.
		m_actionPossible = true;

		return true;
	}

	public override bool OnAction( Player actioner, bool altButton ) {
		if ( !GetCanAction( actioner.GetPlayerData(), altButton ) ) {
			return false;
		}

		// m_active is set only by Activate in Update, so a purchase needs at least one earlier
		// frame in which the player was in range.
		if ( !m_active ) {
			return false;
		}

		var hud = SystemLevel.GetGUI();
		if ( hud ) {
			// Deity and ownership checks use the hero data from SystemLevel, while the gold is
			// spent from the actioner's data.
			if ( GetForbiddenOrOwned()) {
				SystemAudio.Play(m_soundPurchaseCantAfford);
				return false;
			}
			// If SpendGold returns false, the can't-afford sound plays and nothing is handed over.
			if( !actioner.GetPlayerData().SpendGold( GetCost() ) ) {
				SystemAudio.Play(m_soundPurchaseCantAfford);
				return false;
			}
			SystemAudio.Play( m_soundPurchase );
            if ( m_weaponData != null ) {

                // Note: as this change, this will automatically set [ this.m_weaponData ] to whichever WeaponData the Player had
                m_weaponData = actioner.ChangeWeapon( m_weaponData );
				if ( m_weaponData == null || !ALLOW_SWAP) { // we bought the item without exchange
					ExtentionsMethodsPool.Despawn( gameObject );
					hud.HideInfoBox();
				}
				else { // Old weapon has been returned by ChangeWeapon, "swap" purchasable for next customers
					m_swapped = true;
					SetPurchasable( m_weaponData );
					ShowInfoBox();
				}
            }
			else if ( m_powerup ) {
				m_powerup = Powerup.Collect( m_powerup , actioner.GetPlayerData() , false, false );
				if ( m_powerup == null || !ALLOW_SWAP ) { // returned Powerup is null, we bought the artifact / spell / potion without change
					ExtentionsMethodsPool.Despawn( gameObject );
					hud.HideInfoBox();
				}
				else { // Old Powerup has been returned by Collect/Swap, "swap" purchasable for next customers
					m_swapped = true;
					SetPurchasable( (IPurchasable)m_powerup );
					ShowInfoBox();
				}
            }
        }
		if ( CallbackOnPurchase != null ) {
			CallbackOnPurchase( actioner, m_purchasable );
		}
		return true;
	}

	#endregion Action

	public bool GetCanPurchase() {
		var player = SystemLevel.GetHeroPlayerData();
		return player != null && player.GameData.Gold >= GetCost() && GetForbidden( player.GameData.GetDeity() ) == false && GetAlreadyOwned() == false;
	}
	public bool GetAlreadyOwned() {
		var player = SystemLevel.GetHeroPlayerData();
		// Only artifacts with NoStack count as owned. Because && short-circuits, m_powerup is read
		// only when the type is Artifact.
		return player != null && m_purchasableType == ePurchasableType.Artifact && m_powerup.GetStackType() == Powerup.eStackType.NoStack && player.GameData.HasPowerup( m_powerup );
	}

	public bool GetForbidden( Deity deity ) {
		// With no deity, nothing is forbidden. Types outside these four cases are also never
		// forbidden.
		if ( deity == null ) {
			return false;
		}

		bool forbidden = false;

		switch ( m_purchasableType ) {
			case ePurchasableType.Spell :
				forbidden = deity.GetSpellsForbidden();
				break;
			case ePurchasableType.Weapon :
				forbidden = deity.GetWeaponsForbidden();
				break;
			case ePurchasableType.Artifact :
				forbidden = deity.GetArtifactsForbidden();
				break;
			case ePurchasableType.Potion :
				forbidden = deity.GetPotionsForbidden();
				break;
			default :
				break;
		}
		return forbidden;
	}

    public bool GetForbiddenOrOwned() {
        Deity deity = SystemLevel.GetHeroPlayerData().GameData.GetDeity();

        return GetForbidden(deity) || GetAlreadyOwned();
    }
    #region Flow
    /// <summary>
    /// The indicator stays hidden until Activate shows it when the player first comes in range.
    /// </summary>
    void Start() {
		m_indicator.gameObject.SetActive( false ); //requires E to buy in range
	}

	void Update() {
		//the action requires the player to be near it, when they leave the in range
		//state should be left as well, keep it active if player is on it, when player leaves
		//it, it will handle leaving the in range state from there

		if ( m_active == false ) {
			//activate the in range-indicator
			if ( m_actionPossible ) {
				Activate();
			}
		}
		else {
			if ( m_actionPossible == false ) {
				//active, meaning player has left range
				Deactivate();
			}
		}
		// GetCanPurchase is re-checked every frame because the hero's gold and owned items change.
		// The tint and the can't-afford object are touched only when the result flips, so AddTint
		// and RemoveTint run once per change.
		if ( m_purchasable != null ) {
			if ( m_canBuyCached != GetCanPurchase() ) {
				m_canBuyCached = GetCanPurchase();
				if ( m_cantAfford != null ) {
					m_cantAfford.SetActive( !m_canBuyCached );
				}
				if ( m_canBuyCached ) {
					m_tint.RemoveTint( m_cantAffordTint );
				} else {
					m_tint.AddTint( m_cantAffordTint );
				}
			}
		}

		m_actionPossible = false;
	}
	#endregion

	void Activate() {
		m_active = true;
		if ( m_purchasable != null ) {
			ShowInfoBox();
		}

		m_indicator.gameObject.SetActive( true );
		m_bubbleAnim.Play( "BubbleActivate" );
	}

	void Deactivate() {
		m_active = false;

		m_bubbleAnim.Play( "BubbleDeactivate" );

		var hud = SystemLevel.GetGUI();
		if ( hud ) {
			hud.HideInfoBox();
		}
	}

	void ShowInfoBox() {
		// When this flag is set, the failure message reads ALREADY OWNED instead of NOT ENOUGH
		// GOLD.
		bool alreadyOwnedArtifact = false;
		var hud = SystemLevel.GetGUI();
		if ( hud == null ) {
			return;
		}
		if ( m_purchasable == null ) {
			return;
		}

		//buy text
		var playerGameData = SystemLevel.GetHeroPlayerData().GameData;
		var description = m_purchasable.GetDescription();

		// A spell's description names the powerup it would replace, taken from
		// GetPowerupSwappable.
		if ( m_purchasableType == ePurchasableType.Spell ) {
			if ( playerGameData.GetPowerupSwappable() != null ) {
				description += "\n\nReplaces " + playerGameData.GetPowerupSwappable().GetDisplayName();
			}
		}
		else if ( GetAlreadyOwned() ) {
			description += "\n\nYou already own this artifact.";
			alreadyOwnedArtifact = true;
		}
		else if ( m_purchasableType == ePurchasableType.Weapon ) {
			var str = new StringBuilder();
			str.Append( description );
			var prev = SystemPlayers.GetHeroPlayerData().GameData.GetWeaponData();

			bool trade = Singleton<Constants>.Get.m_weaponTradeMultiplier > 0f;

			if (trade) {
				str.Append("\n\nTrade ");
				str.Append(prev.GetDisplayName());
				str.Append(" ");
			}
			else {
				str.Append("\n\nReplaces ");
				str.Append(prev.GetDisplayName());
			}
			// Each comparison result maps to a tag: below -1 gives a red "--", -1 gives a red "-",
			// 0 gives "=", 1 gives a green "+", and anything above 1 gives a green "++". For
			// example, a damage result of 2 appends a green "++DAMAGE".
			int val = m_weaponData.CompareWeaponValue(prev);
			if (val < -1) {
				str.Append("<color=#b6442e>--VALUE</color> ");
			} else if (val == -1) {
				str.Append("<color=#b6442e>-VALUE</color> ");
			} else if (val == 0) {
				str.Append("=VALUE ");
			} else if (val == 1) {
				str.Append("<color=#7fa135>+VALUE</color> ");
			} else {
				str.Append("<color=#7fa135>++VALUE</color> ");
			}
			val = m_weaponData.CompareWeaponDamage( prev );
			if ( val < -1 ) {
				str.Append( "<color=#b6442e>--DAMAGE</color> " );
			}
			else if ( val == -1 ) {
				str.Append( "<color=#b6442e>-DAMAGE</color> " );
			}
			else if ( val == 0 ) {
				str.Append( "=DAMAGE " );
			}
			else if ( val == 1 ) {
				str.Append( "<color=#7fa135>+DAMAGE</color> " );
			}
			else {
				str.Append( "<color=#7fa135>++DAMAGE</color> " );
			}
			val = m_weaponData.CompareWeaponSpeed( prev );
			if ( val < -1 ) {
				str.Append( "<color=#b6442e>--SPEED</color> " );
			} else if ( val == -1 ) {
				str.Append( "<color=#b6442e>-SPEED</color> " );
			} else if ( val == 0 ) {
				str.Append( "=SPEED " );
			} else if ( val == 1 ) {
				str.Append( "<color=#7fa135>+SPEED</color> " );
			} else {
				str.Append( "<color=#7fa135>++SPEED</color> " );
			}
			val = m_weaponData.CompareWeaponRange( prev );
			if ( val < -1 ) {
				str.Append( "<color=#b6442e>--RANGE</color> " );
			} else if ( val == -1 ) {
				str.Append( "<color=#b6442e>-RANGE</color> " );
			} else if ( val == 0 ) {
				str.Append( "=RANGE " );
			} else if ( val == 1 ) {
				str.Append( "<color=#7fa135>+RANGE</color> " );
			} else {
				str.Append( "<color=#7fa135>++RANGE</color> " );
			}
			
			description = str.ToString();
		}
		bool isForbidden = GetForbidden( playerGameData.GetDeity() );
		// When the item can't be bought, the message shows the first reason that applies:
		// FORBIDDEN, then ALREADY OWNED, then NOT ENOUGH GOLD.
		var realMsg = isForbidden ? "FORBIDDEN" : (alreadyOwnedArtifact ? "ALREADY OWNED" : "NOT ENOUGH GOLD");
			
		// The price shown is GetCost floored to an int, which matches the amount OnAction spends.
		hud.ShowStore( m_purchasable, description, Mathf.FloorToInt( GetCost() ), m_canBuyCached, m_canBuyCached ? m_buyText : realMsg );
	}
}
