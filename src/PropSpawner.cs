/*
 * Lets a dead non-hero player come back as a monster at this spawner, once. OnAction checks the
 * player through GetCanAction, then TrySpawnMonster starts a coroutine. The coroutine despawns the
 * player's object and flashes a four-frame roulette of the player's monster sprites. If the player
 * is still dead and bodiless at the end, it marks the spawner used and has SystemLevel spawn the
 * chosen monster. CustomSpawn runs the same coroutine with a fixed monster and no player object.
 * The AnimStateMachine is driven by one-update flags that UpdateState reads and clears.
 */
using UnityEngine;
using System.Collections;

public class PropSpawner : Prop {

	// Variables
	[SerializeField]
	private exSprite m_spawnEffectSprite;

	private bool m_used = false;

	// States
	private AnimStateMachine m_states;

	/// <summary>
	/// m_actionPossible and m_sucking are one-update flags: OnPlayerCanAction and OnSuckGhost set
	/// them, and UpdateState reads and then clears them. m_spawning blocks new actions while the
	/// roulette runs.
	/// </summary>
	private bool m_actionPossible = false;
	private bool m_spawning = false;
	private bool m_sucking = false;

	public bool Used {
		get {
			return m_used;
		}
	}

	public void Initialise() {
		m_used = false;
	}

	public void OnSuckGhost() {
		m_sucking = true;
	}

	public bool CanSpawn() {
		return !m_used;
	}

	public override bool GetPlayScaleBounceOnAction() { return false; }

	public override bool GetCanAction(PlayerData actioner, bool altButton = false) {
		if (m_spawning) { return false; }
		if (altButton) { return false; }
		if (!gameObject.activeInHierarchy) { return false; }
		if (actioner.IsAlive) { return false; }
		if (m_used) { return false; }
		if (!IsCurrentRoom()) { return false; }

		return true;
	}

	public override bool OnPlayerCanAction(PlayerData actioner, bool altButton) {
		if (GetCanAction(actioner, altButton)) {
			m_actionPossible = true; return true;
		}
		return false;
	}

	public override bool OnAction(Player actioner, bool altButton) {
		if (m_spawning) { return false; }

		bool activated = false;
		if (OnPlayerCanAction(actioner.GetPlayerData(), altButton)) {
			activated = TrySpawnMonster(actioner);
		}

		return activated;
	}

    public void CustomSpawn(PlayerData playerData, GameObject monster) {
        StartCoroutine(CoroutineSpawnMonsterFromSpawner(null, playerData, monster));
    }

    public void CustomUseUp() {
        if (m_used) { return; }

        m_used = true;
        m_states.QueueState("Deplete");
    }

	private void Start() {
		m_states = GetComponent<AnimStateMachine>();

		m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);
	}

	private void UpdateState(int stateId, string stateName) {
		switch (stateName) {
			case "Inactive":
				if (m_sucking)		{ m_states.SetState("Suck"); }
				else if (m_actionPossible) { m_states.SetState("Activate"); }
				break;
			case "Active":
				if (m_sucking) { m_states.SetState("Suck"); }
				if (!m_actionPossible) { m_states.SetState("Deactivate"); }
				break;
			case "Suck":
				if (!m_sucking) { m_states.SetState("Inactive"); }
				break;
		}

		m_sucking = false;
		m_actionPossible = false;
	}

	private void OnEnterState(int oldStateId, string oldStateName) {
		// A re-entry into the same state is ignored. Entering Inactive after use leads on to
		// Deplete, and reaching Finished hides the whole spawner.
		if (oldStateId == m_states.GetState()) { return; }

		if (m_states.GetStateName() == "Inactive") {
			if (m_used) {
				m_states.QueueState("Deplete");
			}
		}

		else if (m_states.GetStateName() == "Finished") {
			gameObject.SetActive(false);
		}
	}

	private void OnExitState(int newStateId, string newStateName) {

	}

	private bool TrySpawnMonster(Player player) {
		PlayerData data = player.GetPlayerData();
		if (data.IsHero || data.IsAlive) { return false; }

		m_spawning = true;

		StartCoroutine(CoroutineSpawnMonsterFromSpawner(player, data, null));
		return true;
	}

	private bool CanStillSpawn(PlayerData data) {
		// Rechecked after every roulette frame. The player must still be an active, dead player
		// with no game object, or the spawn is dropped.
		if (data == null) { return false; }
		if (data.IsAlive) { return false; }
		if (!data.IsActive) { return false; }
		if (data.GameObject != null) { return false; }
		return true;
	}

	private IEnumerator CoroutineSpawnMonsterFromSpawner(Player player, PlayerData data, GameObject monsterOverride) {
		m_spawning = true;
		bool flip = false;
		Vector3 position = transform.position.WithZ(0);

		if (player != null) {
			player.transform.position = position;
			// The facing of the despawned player's sprite is kept for the effect and the new
			// monster. Without a player, as in CustomSpawn, flip stays false.
			flip = player.transform.localScale.x < 0;
			ExtentionsMethodsPool.Despawn(player.gameObject);
		}

		PlayerMonsterData[] monsterData = data.GameData.GetMonsterData();
		GameObject monsterPrefab = data.GameData.FindMonsterToSpawn();

		PlayerMonsterData originalMonsterData = null;

		// With an override, slot 0 of the monster data is swapped for an entry built from the
		// override prefab, so the roulette below shows it and lands on it. The real entry is put
		// back after the loop.
		if (monsterOverride != null) {
			originalMonsterData = monsterData[0];
			monsterPrefab = monsterOverride;
			monsterData[0] = new PlayerMonsterData();
			monsterData[0].Initialise(monsterOverride);
		}

		if (monsterPrefab == null) {
			m_spawning = false;
			yield break;
		}

		const int rouletteCount = 4;

		int monsterSpriteId = 0;
		// Finds the chosen prefab among the three slots. If none match, the search stops at 3,
		// which the step below turns into 0, giving frames 0,1,2,0 that end on slot 0.
		while (monsterSpriteId < 3 && monsterData[monsterSpriteId].GetPrefab() != monsterPrefab) {
			monsterSpriteId++;
		}
	
		// Starts three steps back so the last of the four frames lands on the chosen monster. Found
		// at 0: 0-3=-3, then +3 gives 0, frames 0,1,2,0, so it ends on slot 0.
		monsterSpriteId -= (rouletteCount - 1);

		while (monsterSpriteId < 0) {
			monsterSpriteId += 3;
		}
		for (int i = 0; i < rouletteCount; i++) {
			exSprite monsterSprite = monsterData[monsterSpriteId % 3].GetPrefab().GetComponent<exSprite>();
		
			m_spawnEffectSprite.transform.position = position;
			m_spawnEffectSprite.transform.localScale = Vector3.one.WithX(flip ? -1 : 1);
		
			m_spawnEffectSprite.SetSprite(monsterSprite.atlas, monsterSprite.index);
			m_spawnEffectSprite.GetComponent<Renderer>().material = monsterSprite.GetComponent<Renderer>().sharedMaterial;
			m_spawnEffectSprite.offset = monsterSprite.offset;

			m_spawnEffectSprite.gameObject.SetActive(true);

			monsterSpriteId++;

			// Frame waits ease from 0.08 toward 0.1 seconds as i goes from 0 to 3, slowing the
			// roulette down.
			yield return Wait.WaitForTime(this, Mathf.Lerp(0.08f, 0.1f, Utils.EaseCubic(i / (float)rouletteCount)));

			if (!CanStillSpawn(data)) { break; }
		}

		if (monsterOverride != null) {
			monsterData[0] = originalMonsterData;
		}

		m_spawnEffectSprite.gameObject.SetActive(false);

		if (!CanStillSpawn(data)) {
			m_spawning = false;
			yield break;
		}

		// Setting m_used here makes CanSpawn and GetCanAction refuse every later request.
		m_used = true;

		ExtentionsMethodsPool.Spawn(data.Setup.m_propSpawnEffect, (Vector3)(Vector2)transform.position);
		m_states.SetState("Action");

		Singleton<SystemLevel>.Get.SpawnMonster(data, monsterPrefab, position, flip);
	}
}
