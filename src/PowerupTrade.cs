/*
 * Implements a one-shot powerup that, when collected, moves gold, weapons or artifacts between two
 * players chosen by configurable rules. OnCollectPrefab removes the powerup from the collector and
 * resolves the receiving player before the giving one. It runs the configured action only when
 * both players exist and differ, then grants the optional follow-up powerup and spawns a success
 * or failure effect. GetPlayer picks targets from the active players in SystemPlayers, and
 * SwapWeapon exchanges weapons, going through the live Player component for the hero.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerupTrade : Powerup {
	enum eAction {
		StealGold,
		SwapGold,

		SwapWeapon,
		StealRandomArtifact,
		SwapAll
	}

	enum eTargetPlayer {
		None,
		You,
		Random,
		RandomOther,
		Leader,
		Loser,
		Richest,
		Poorest
	}

	[Header( "Trade specific Powerup Data" )]
	[SerializeField] 			eTargetPlayer					m_takeFrom					= eTargetPlayer.None;
	[SerializeField] 			eTargetPlayer					m_giveTo					= eTargetPlayer.None;

	[SerializeField]			eAction							m_action					= eAction.StealGold;

	[Tooltip( "If player should be awarded with powerup for using this powerup, since this one will be removed once purchased" )]
	[SerializeField]			Powerup							m_alsoCollect				= null;

	[SerializeField]			DamageEffectData				m_effectOnSuccess			= null;
	[SerializeField]			DamageEffectData				m_effectOnFail				= null;

	protected override void OnCollectPrefab( PlayerData playerData, Player player, Powerup instance ) {
		bool success = false;

		// remove self first
		playerData.GameData.RemovePowerupPrefab( this );

		// get targets
		PlayerData giveTo = GetPlayer( m_giveTo, playerData );
		// Resolved after giveTo so that Random and RandomOther can exclude the receiver; the other
		// modes ignore the exclusion and may return the same player, which the check below turns
		// into a no-op.
		PlayerData takeFrom = GetPlayer( m_takeFrom, playerData, giveTo );

		// do actual trade
		if ( takeFrom != null && giveTo != null && takeFrom != giveTo ) {
			switch ( m_action ) {
				case eAction.StealGold:
					// Takes the whole balance, and success reflects whether anything was taken, so
					// stealing from a player with 0 gold counts as a failure.
					float stealAmount = takeFrom.Gold;
					takeFrom.GameData.LoseGold( stealAmount );
					giveTo.GameData.OnGoldCollected( stealAmount );
					success = stealAmount > 0.0f;
					break;

				case eAction.SwapGold:
					// Both balances are read before either changes, so balances of 50 and 20
					// become 20 and 50; success depends only on takeFrom having had gold.
					float amount = takeFrom.Gold;
					float otherAmount = giveTo.Gold;

					takeFrom.GameData.LoseGold( amount );
					giveTo.GameData.LoseGold( otherAmount );

					takeFrom.GameData.OnGoldCollected( otherAmount );
					giveTo.GameData.OnGoldCollected( amount );
					success = amount > 0.0f;
					break;

				case eAction.SwapWeapon:
					SwapWeapon( takeFrom, giveTo );
					success = true;
					break;

				case eAction.StealRandomArtifact:
					List<Powerup> artifacts = takeFrom.GameData.GetPowerups().FindAll( pup => pup.GetPurchasableType() == ePurchasableType.Artifact );
					if ( artifacts.Count > 0 ) {
						// Random.Range with int bounds excludes the upper bound, so any index from
						// 0 to Count-1 can be picked.
						Powerup artifact = artifacts[Random.Range( 0, artifacts.Count )];

						takeFrom.GameData.RemovePowerupPrefab( artifact );
						Powerup.Collect( artifact, giveTo, false, false );

						success = artifact != null;
					}
					break;

				case eAction.SwapAll:
					// swap weapon and artifacts
					SwapWeapon( takeFrom, giveTo );

					// Snapshots of both holdings are taken before any removal, so each loop walks
					// the original contents and neither side gets back what it just gave.
					List<Powerup> first = new List<Powerup>( takeFrom.GameData.GetPowerups() );
					List<Powerup> second = new List<Powerup>( giveTo.GameData.GetPowerups() );

					// remove all first
					foreach ( Powerup pup in first ) {
						takeFrom.GameData.RemovePowerupPrefab( pup );
					}
					foreach ( Powerup pup in second ) {
						giveTo.GameData.RemovePowerupPrefab( pup );
					}

					// then collect to ignore one-time-use items
					foreach ( Powerup pup in first ) {
						Powerup.Collect( pup, giveTo, false, false );
					}
					foreach ( Powerup pup in second ) {
						Powerup.Collect( pup, takeFrom, false, false );
					}

					success = true;
					break;
			}
		}

		// Granted to the collector whether or not the trade succeeded.
		if ( m_alsoCollect != null ) {
			Powerup.Collect( m_alsoCollect, playerData, false, false );
		}

		// When no Player instance is passed in, no effect is spawned.
		if ( player != null ) {
			DamageEffectData effect = success ? m_effectOnSuccess : m_effectOnFail;
			if ( effect != null ) {
				player.SpawnEffect( effect );
			}
		}
	}

	/// <summary>
	/// Returns null for None or when no active player qualifies; excluding is honoured only by
	/// Random and RandomOther, and Random may still return self.
	/// </summary>
	PlayerData GetPlayer( eTargetPlayer target, PlayerData self, PlayerData excluding = null ) {
		PlayerData player = null;

		switch ( target ) {
			case eTargetPlayer.You:
				player = self;
				break;

			case eTargetPlayer.Random:
				List<PlayerData> randomPlayers = new List<PlayerData>();
				for ( int p = 0; p < SystemPlayers.GetMaxPlayers(); ++p ) {
					PlayerData data = SystemPlayers.GetPlayer( p );
					if ( data.IsActive && data != excluding ) {
						randomPlayers.Add( data );
					}
				}
				if ( randomPlayers.Count > 0 ) {
					player = randomPlayers[Random.Range( 0, randomPlayers.Count )];
				}
				break;

			case eTargetPlayer.RandomOther:
				List<PlayerData> randomOtherPlayers = new List<PlayerData>();
				for ( int p = 0; p < SystemPlayers.GetMaxPlayers(); ++p ) {
					PlayerData data = SystemPlayers.GetPlayer( p );
					if ( data.IsActive && data != self && data != excluding ) {
						randomOtherPlayers.Add( data );
					}
				}
				if ( randomOtherPlayers.Count > 0 ) {
					player = randomOtherPlayers[Random.Range( 0, randomOtherPlayers.Count )];
				}
				break;

			case eTargetPlayer.Leader:
				float highestXP = -1.0f;
				for ( int p = 0; p < SystemPlayers.GetMaxPlayers(); ++p ) {
					PlayerData data = SystemPlayers.GetPlayer( p );
					if ( data.IsActive ) {
						// The player == null test makes the first active player the starting
						// candidate regardless of the -1 seed, and the strict comparison keeps the
						// earliest index on ties, so XP values 10, 30, 30 pick index 1.
						if ( player == null || highestXP < data.GameData.XPEarned ) {
							player = data;
							highestXP = data.GameData.XPEarned;
						}
					}
				}
				break;

			case eTargetPlayer.Loser:
				float lowestXP = -1.0f;
				for ( int p = 0; p < SystemPlayers.GetMaxPlayers(); ++p ) {
					PlayerData data = SystemPlayers.GetPlayer( p );
					if ( data.IsActive ) {
						// Same scan as Leader with the comparison reversed; ties again keep the
						// lowest index.
						if ( player == null || lowestXP > data.GameData.XPEarned ) {
							player = data;
							lowestXP = data.GameData.XPEarned;
						}
					}
				}
				break;

			case eTargetPlayer.Richest:
				float mostGold = -1.0f;
				for ( int p = 0; p < SystemPlayers.GetMaxPlayers(); ++p ) {
					PlayerData data = SystemPlayers.GetPlayer( p );
					if ( data.IsActive ) {
						// Same scan over Gold instead of XP; ties keep the lowest index.
						if ( player == null || mostGold < data.GameData.Gold ) {
							player = data;
							mostGold = data.GameData.Gold;
						}
					}
				}
				break;

			case eTargetPlayer.Poorest:
				float leastGold = -1.0f;
				for ( int p = 0; p < SystemPlayers.GetMaxPlayers(); ++p ) {
					PlayerData data = SystemPlayers.GetPlayer( p );
					if ( data.IsActive ) {
						// Lowest gold wins, with the first active player as the starting
						// candidate.
						if ( player == null || leastGold > data.GameData.Gold ) {
							player = data;
							leastGold = data.GameData.Gold;
						}
					}
				}
				break;
		}

		return player;
	}

	void SwapWeapon( PlayerData fromPlayer, PlayerData toPlayer ) {
		// Both weapons are read before either is assigned, so each player receives the other's
		// original weapon.
		WeaponData tmp = fromPlayer.GameData.GetWeaponData();
		WeaponData tmp2 = toPlayer.GameData.GetWeaponData();

		// if moving weapon to other player, change weapon on player
		if ( toPlayer == SystemLevel.GetHeroPlayerData() && toPlayer.GameObject != null ) {
			toPlayer.GameObject.GetComponent<Player>().ChangeWeapon( tmp );
		} else {
			toPlayer.GameData.SetWeaponData( tmp );
		}

		if ( fromPlayer == SystemLevel.GetHeroPlayerData() && fromPlayer.GameObject != null ) {
			fromPlayer.GameObject.GetComponent<Player>().ChangeWeapon( tmp2 );
		} else {
			fromPlayer.GameData.SetWeaponData( tmp2 );
		}
	}
}
