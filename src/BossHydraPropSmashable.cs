/*
 * Start optionally spawns a child damage effect tied to the hero. A hit from anything under a
 * BossHydra can destroy the prop at once, and reaching the Despawned or Dead state despawns it.
 * OnDamaged, OnKilled and those states each run OnRemovedFromRoom, which drops the prop's rect
 * from its Room and tells the boss by message.
 */
using UnityEngine;

public class BossHydraPropSmashable : MonoBehaviour {
	[SerializeField] private DamageEffect m_prefabDragonDamageEffect;
	[SerializeField] private DamageEffect m_prefabKilledByDragonEffect;
	[SerializeField] private GameObject m_prefabSpawnOnAction;
	[SerializeField] private bool m_destroyOnDragonHit = true;

	private GameObject m_spawnDfx;
	private AnimStateMachine m_states;

	// Use this for initialization
	void Start () {
		if (m_prefabDragonDamageEffect != null) {
			m_spawnDfx = ExtentionsMethodsPool.Spawn(m_prefabDragonDamageEffect.gameObject,
					transform.position,
					Quaternion.identity,
					transform);

			// Gives the spawned effect a DamageSource built from this object and the hero.
			m_spawnDfx.SendMessage(Constants.MSG_SETSPAWNER,
					new DamageSource(gameObject,
							SystemLevel.GetHeroObject(),
							SystemLevel.GetHeroPlayerData(),
							-1,
							-1,
							null,
							false));
		}
		m_states = GetComponent<AnimStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
	}

	void OnDamaged(DamageInfo info) {
		// Only damage whose source owner has a BossHydra above it counts as a dragon hit; any
		// other damage does nothing here.
		if (m_destroyOnDragonHit &&
				info.m_source != null &&
				info.m_source.m_sourceOwner != null &&
				info.m_source.m_sourceOwner.GetComponentInParents<BossHydra>() != null) {
			if (m_prefabKilledByDragonEffect != null) {
				ExtentionsMethodsPool.Spawn(m_prefabKilledByDragonEffect.gameObject,
						transform.position);
			}
			if (SystemLevel.GetBossEncounter() != null &&
					SystemLevel.GetBossEncounter().GetBoss() != null) {
				SystemLevel.GetBossEncounter().GetBoss().SendMessage("MsgOnSwitchHydra", gameObject);
			}
			OnRemovedFromRoom();
			gameObject.Despawn();
		}
	}

	void OnKilled(DamageInfo info) {
		if (SystemLevel.GetBossEncounter() != null &&
				SystemLevel.GetBossEncounter().GetBoss() != null) {
			SystemLevel.GetBossEncounter().GetBoss().SendMessage("MsgOnSwitch", gameObject);
		}
		OnRemovedFromRoom();
	}

	void MsgDespawn() {
		// Props already dying or dead ignore despawn requests.
		if (m_states.GetStateName() != "Death" &&
				m_states.GetStateName() != "Dead") {
			m_states.SetState("Despawn");
		}
	}

	void OnRemovedFromRoom() {
		// Guards against a destroyed object, for which Unity's == null is true.
		if (gameObject == null) {
			return;
		}
		Room room = gameObject.GetComponentInParents<Room>();
		if (room != null) {
			room.RemovePropRect(gameObject);
		}

		if (SystemLevel.GetBossEncounter() != null &&
				SystemLevel.GetBossEncounter().GetBoss() != null) {
			SystemLevel.GetBossEncounter().GetBoss().SendMessage("MsgOnSwitchDestroyed", gameObject);
		}
	}

	void OnEnterState(int oldeStateId, string oldState) {
		if (m_states.GetStateName() == "Action" &&
				m_prefabSpawnOnAction != null) {
			ExtentionsMethodsPool.Spawn(m_prefabSpawnOnAction,
					transform.position,
					Quaternion.identity,
					transform.parent);
		}
		if (m_states.GetStateName() == "Despawned" ||
				m_states.GetStateName() == "Dead") {
			OnRemovedFromRoom();
			gameObject.Despawn();
		}
	}
}
