/*
 * Reports this head monster's creation and death to the current boss by message, and plays a roar
 * clip as a cutscene on request.
 */
using UnityEngine;

public class BossHydraHeadMonster : MonoBehaviour {
	[SerializeField] private int m_headNumber;
	[SerializeField] private exSpriteAnimClip m_roarAnim;

	private bool m_sentKilledMessage = false;

	public int GetHeadNumber() {
		return m_headNumber;
	}

	void Start() {
		if (SystemLevel.GetBossEncounterActive() &&
			SystemLevel.GetBossEncounter().GetBoss() != null) {
			// Sent only while a boss encounter with a live boss exists.
			SystemLevel.GetBossEncounter().GetBoss().SendMessage(
				"MsgHydraHeadCreated",
				this);
		}
	}

	void OnKilled(DamageInfo info) {
		if (SystemLevel.GetBossEncounterActive() &&
			SystemLevel.GetBossEncounter().GetBoss() != null &&
			!m_sentKilledMessage) {
			// m_sentKilledMessage makes OnKilled and OnDestroy report the death at most once
			// between them.
			SystemLevel.GetBossEncounter().GetBoss().SendMessage(
				"MsgHydraHeadKilled",
				this);
			m_sentKilledMessage = true;
		}
	}

	void OnDestroy() {
		// Skipped while a deload is in progress.
		if (!SystemMain.GetDeloadInProgress() &&
			SystemLevel.GetBossEncounterActive() &&
			SystemLevel.GetBossEncounter().GetBoss() != null &&
			!m_sentKilledMessage) {
			SystemLevel.GetBossEncounter().GetBoss().SendMessage(
				"MsgHydraHeadKilled",
				this);
			m_sentKilledMessage = true;
		}
	}

	void MsgRoar() {
		if (m_roarAnim != null) {
			Player player = GetComponent<Player>();
			player.StartCutscene(m_roarAnim, false, 0f);
		}
	}
}
