/*
 * Sets up a player's hero sprite on the evolve menu. It loads idle and run clips from the equipped
 * weapon and applies that player's material, tint and weapon colour swaps once.
 */
using UnityEngine;

public class MenuEvolveHero : MonoBehaviour {
	private PlayerData m_data = null;

	private exSpriteAnimation m_anim = null;
	/// <summary>
	/// Makes sure repeated Initialise calls apply the material, tint and colour swap only once.
	/// </summary>
	private bool materialSet = false;

	// Use this for initialization
	void Start () {
		if (m_anim == null) {
			m_anim = GetComponent<exSpriteAnimation>();
		}
		
		m_anim.Play("Idle");
	}
	
	public void Initialise(int playerId) {
		// Get player data.
		m_data = SystemPlayers.GetPlayer(playerId);

		if (m_anim == null) {
			m_anim = GetComponent<exSpriteAnimation>();
		}

		WeaponData weaponData = m_data.GameData.GetWeaponData();

		if (weaponData != null) {
			m_anim.AddAnimation("Idle", weaponData.GetAnimationIdle());
			m_anim.AddAnimation("Run", weaponData.GetAnimationRun());
			m_anim.Play("Idle");
		}

		if (GetComponent<Renderer>() != null && !materialSet) {
			materialSet = true;
			GetComponent<Renderer>().material = m_data.Setup.m_heroMaterial;

			// The tint is reapplied because the material was just replaced.
			GetComponent<ColorTinterBase>().ReapplyTint();

			ColorSwapper colSwap = new ColorSwapper(gameObject);
			// weaponData may be null here, as in the animation setup above.
			if (weaponData != null) {
				weaponData.ApplyColorSwap(colSwap);
			}

			colSwap.Apply();
		}
	}

	public void Run() {
		m_anim.Play("Run");
	}

	public void AnimSound() {
	}
}
