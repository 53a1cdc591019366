/*
 * Drives one menu button that shows a monster's portrait and whether it can evolve. SetMonsterData
 * binds the player and monster, and UpdateMonster then redraws the portrait and recomputes two
 * flags, m_canAfford and m_isUpgradePeak. UpdateMonster also runs on select, deselect and enable.
 * The flags control both the upgrades icon and the text that GetDisplayText returns.
 */
using UnityEngine;

public class MenuButtonEvolveMonster : MenuButtonEvolve {
	[SerializeField]
	private exSprite m_monsterSprite = null;

	[SerializeField]
	private exSpriteAnimation m_monsterAnim = null;

	[SerializeField]
	private exSpriteAnimation m_iconUpgradesAvailable = null;

	[SerializeField]
	private string m_iconUpgradesAvailableSelectedAnimName = "UpgradesAvailable";

	[SerializeField]
	private string m_iconUpgradesAvailableUnselectedAnimName = "UpgradesAvailableUnselected";

	private int m_monsterId = -1;

	private bool m_canAfford = false;
	private bool m_isUpgradePeak = false;

	private PlayerData m_playerData = null;
	private PlayerMonsterData m_monsterData = null;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SetMonsterData(PlayerData playerData, int monsterId) {
		m_playerData = playerData;
		m_monsterId = monsterId;

		// The id indexes the player's monster list directly, so it must be a valid position in
		// that list.
		m_monsterData = m_playerData.GameData.GetMonsterData()[m_monsterId];

		UpdateMonster();
	}

	/// <summary>
	/// Peak is checked first, so a monster with no evolution shows the peak text whatever its
	/// affordability.
	/// </summary>
	public override string GetDisplayText() {
		if (m_isUpgradePeak) {
			return "PEAK LEVEL\nREACHED";
		}

		if (!m_canAfford) {
			return "NOT ENOUGH\nWRATH";
		}

		return base.GetDisplayText();
	}

	public void UpdateMonster() {
		// Does nothing until SetMonsterData has supplied both, for example when OnEnable fires on
		// a fresh button.
		if (m_playerData == null || m_monsterData == null)
			return;

		// Get monster data.
		Player playerMonster = m_monsterData.GetPrefab().GetComponent<Player>();

		if (playerMonster != null) {
			// Selected buttons show the running portrait animation, while unselected ones stop it
			// and use a still portrait.
			if (m_selected) {
				playerMonster.SetupPortraitAnimRun(m_monsterSprite, m_monsterAnim, true);
			}
			else {
				m_monsterAnim.GetComponent<MenuDisabledAnimTags>().StopAnim();
				playerMonster.SetupPortrait(m_monsterSprite, true);
			}

			exClipping clipping = m_monsterSprite.GetComponent<exClipping>();
			clipping.AddPlane(m_monsterSprite.GetComponent<exPlane>());

			Utils.SetPalettedClipShader(playerMonster.GetComponent<Renderer>(), m_monsterSprite.GetComponent<Renderer>());

			// Show icon if there are possible upgrades available.
			m_canAfford = false;

			foreach (Player current in playerMonster.GetEvolveTo()) {
				float cost = current.GetEvolveCost(m_playerData.GameData, playerMonster.gameObject);

				// One unlocked target that costs no more than the current Vitae is enough; with
				// Vitae 50 and costs 80 then 40, the second target sets the flag.
				if (m_playerData.GameData.Vitae >= cost && SystemUnlocks.GetUnlocked(current.gameObject)) {
					m_canAfford = true;
					break;
				}
			}
		}

		if (m_monsterData != null) {
			m_isUpgradePeak = !m_monsterData.GetHasEvolution();
		}

		if (m_iconUpgradesAvailable != null) {
			// The icon appears only for a monster that still has an evolution and can afford one.
			m_iconUpgradesAvailable.gameObject.SetActive(!m_isUpgradePeak && m_canAfford);

			m_iconUpgradesAvailable.Play(m_selected ? m_iconUpgradesAvailableSelectedAnimName : m_iconUpgradesAvailableUnselectedAnimName);
		}
	}

	public override void OnSelect(bool instant) {
		base.OnSelect(instant);

		// Reset monster sprite.
		UpdateMonster();
	}

	public override void OnSelect(bool instant, Vector2 direction) {
		base.OnSelect(instant, direction);

		UpdateMonster();
	}

	public override void OnDeselect() {
		base.OnDeselect();

		// Reset monster sprite.
		UpdateMonster();
	}

	protected void OnEnable() {
		base.OnEnable();
		UpdateMonster();
	}
}
