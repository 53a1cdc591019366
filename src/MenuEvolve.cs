/*
 * Runs the evolve menu screen by wiring OnEnterState, OnUpdateState and OnExitState into the
 * MenuStateMachine on the same object. Start prepares one MenuEvolvePlayer per active slot. The
 * screen then moves through the results and upgrade states, advancing only when every visible
 * player panel reports the matching state. Entering Finished loads the game scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuEvolve : MonoBehaviour {
	[SerializeField]
	private float m_cameraShakeIntensity = 1.0f;

	[SerializeField]
	private float m_cameraShakeFalloff = 1.0f;

	[SerializeField]
	private MenuEvolvePlayer[] m_players = null;

	[SerializeField]
	private float m_readyWaitTime;

	[SerializeField]
	private MenuCamera m_camera = null;

	[SerializeField]
	private bool m_debugSkipResults = false;
	
	private MenuStateMachine m_states = null;
	private float m_readyWaitTimer = 0;
	private bool m_debug = false;

	// Use this for initialization
	void Start () {
		m_states = GetComponent<MenuStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);
		m_states.SetDelegateUpdateState(OnUpdateState);

		// With no active players, the scene was opened on its own, so test players are assigned.
		if (SystemPlayers.GetNumActivePlayers() == 0) {
			m_debug = true;
			
			if (SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_debugTutorialMode && !SystemTutorial.GetActive()) {
				SystemTutorial.StartTutorial();
				Singleton<SystemTutorial>.Get.OnSceneLoaded(UnityEngine.SceneManagement.SceneManager.GetActiveScene(), LoadSceneMode.Single);
			}

			Singleton<SystemPlayers>.Get.UnassignAll();
			
			if (Random.value > 0.3f) {
				Singleton<SystemPlayers>.Get.AssignPlayer(3, eController.Mouse);
			}
			if (Random.value > 0.3f) {
				Singleton<SystemPlayers>.Get.AssignPlayer(2, eController.Controller2);
			}
			// The count checks fill slots 1 and 0 when fewer than two players are active, so a
			// debug run has at least two players.
			if (Random.value > 0.3f || SystemPlayers.GetNumActivePlayers() < 2) {
				Singleton<SystemPlayers>.Get.AssignPlayer(1, eController.Controller1);
			}
			if (Random.value > 0.3f || SystemPlayers.GetNumActivePlayers() < 2 || SystemTutorial.GetActive()) {
				Singleton<SystemPlayers>.Get.AssignPlayer(0, eController.Keyboard1);
			}

			for (int i=0; i<SystemPlayers.GetMaxPlayers(); i++) {
				PlayerData player = SystemPlayers.GetPlayer(i);

				// Only empty names are replaced, with a placeholder picked by slot index.
				if (player.Name.Length == 0) {
					string[] nameList = new string[] { "AAA", "BBB", "CCC", "DDD" };
					player.SetName(nameList[i]);
				}
			}
		}

		for (int i=0; i<SystemPlayers.GetMaxPlayers(); i++) {
			if (SystemPlayers.GetPlayer(i).IsActive) {
				m_players[i].Initialise(gameObject, i, m_debug, m_debugSkipResults);
			}
			else {
				m_players[i].gameObject.SetActive(false);
			}
		}

		// Each active player gets the sum of the Level stat of the other active players; with
		// levels 3, 5 and 2, the first player receives 7.
		for (int a = 0; a < SystemPlayers.GetMaxPlayers(); a++) {
			if (SystemPlayers.GetPlayer(a).IsActive) {
				float f = 0.0f;

				for (int b = 0; b < SystemPlayers.GetMaxPlayers(); b++) {
					if (a != b && SystemPlayers.GetPlayer(b).IsActive) {
						f += SystemPlayers.GetPlayer(b).GameData.StatsLevel.GetStat(PlayerStats.eStat.Level);
					}
				}

				m_players[a].SetNumberOtherPlayerLevelUps(f);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (SystemDebug.Enabled && Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.R)) {
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}
	}

	private void OnEnterState(int oldStateId, string oldState) {
		switch (m_states.GetStateName()) {
		case "Results":
			m_camera.Shake(m_cameraShakeIntensity, 0, m_cameraShakeFalloff);

			break;
		case "Finished":
			SystemMain.LoadLevel("SceneGame");

			break;
		}
	}

	private void OnUpdateState(int stateID, string state) {
		switch (state) {
		case "ResultsIn":
			// This debug option jumps straight past the results to the upgrade intro.
			if (m_debugSkipResults) {
				m_states.QueueState("UpgradeIn");
				SetPlayersState("ResultsOut");
			}

			break;
		case "Results":
			if (GetAllPlayersInState("ResultsWait")) {
				m_states.QueueState("ResultsWait");
			}

			break;
		case "Upgrade":
			if (GetAllPlayersInState("Ready")) {
				// The timer advances only while all panels stay Ready without a break; with
				// m_readyWaitTime at 2, the screen finishes once that lasts just over two seconds,
				// and any panel leaving Ready resets it to zero.
				m_readyWaitTimer += Time.deltaTime;
				if (m_readyWaitTimer > m_readyWaitTime) {
					SetPlayersState("Finished");
					m_states.QueueState("UpgradeOut");
				}
			}
			else {
				m_readyWaitTimer = 0;
			}

			break;
		case "ResultsWait":
			// Work out which player has the most earnings.
			int id = -1;
			// Starting below zero lets any non-negative XPEarned win, and the strict comparison
			// gives ties to the lower slot.
			float xp = -1;
			for (int i=0; i<SystemPlayers.GetMaxPlayers(); i++) {
				PlayerData playerData = SystemPlayers.GetPlayer(i);
				if (playerData.IsActive) {
					if (playerData.GameData.XPEarned > xp) {
						xp = playerData.GameData.XPEarned;
						id = i;
					}
				}
			}

			// This runs on every update while the state lasts.
			m_players[id].EnableGodRays();

			break;
		}
	}

	private void OnExitState(int newStateId, string newState) {
		switch (m_states.GetStateName()) {
		case "ResultsWait":
			// All players get the hell outta there!
			SetPlayersState("ResultsOut");

			break;
		}
	}

	private void SetPlayersState(string stateName) {
		foreach (MenuEvolvePlayer player in m_players) {
			if (player.gameObject.activeInHierarchy) {
				player.SetState(stateName);
			}
		}
	}

	/// <summary>
	/// Inactive panels are skipped, so with none active this returns true.
	/// </summary>
	private bool GetAllPlayersInState(string stateName) {
        foreach (MenuEvolvePlayer m_player in m_players)
        {
            if (m_player.gameObject.activeInHierarchy)
            {
                if (!(m_player.GetStateName() != stateName))
                {
                    continue;
                }
                return false;
            }
        }
        return true;
    }

	/// <summary>
	/// Every other visible panel, but not the one that levelled up, gains wrath.
	/// </summary>
	private void MsgOnAddLevel(MenuEvolvePlayer source) {
		foreach (MenuEvolvePlayer player in m_players) {
			if (player.gameObject.activeInHierarchy && player != source) {
				player.IncrementWrath();
			}
		}
	}
}
