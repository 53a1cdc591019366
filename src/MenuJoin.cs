/*
 * Runs the player join screen through a MenuStateMachine. Idle polls for join input until the
 * ready rule holds. Ready fills empty slots with bots and drops back to Idle if anyone unreadies.
 * Save saves all users, then Finished sets presence and loads the next scene. Four MenuJoinPlayer
 * slots mirror SystemPlayers through assign, unassign and reassign callbacks registered in Start.
 * Each frame, Update tells every slot whether to show a bot marker, using the bot count held by
 * SystemBot.
 */
using UnityEngine;
using System.Collections;

public class MenuJoin : MonoBehaviour
{
	[SerializeField] private MenuJoinPlayer[] m_players;
	private MenuStateMachine m_states;
	/// <summary>
	/// Becomes true once someone joins while Idle. Only after that does an empty screen queue
	/// BackToMain, so arriving with nobody joined does not leave at once.
	/// </summary>
	private bool m_havePlayersJoinedEver;
	
	private void OnEnable()
	{
		// When unpausing, the current state and slot visibility are kept. Otherwise the screen
		// resets to state 0 and slots stay hidden until Intro shows them.
		if (SystemTime.Unpausing)
			return;

		GetComponent<MenuStateMachine>().SetState(0);
		foreach(MenuJoinPlayer player in m_players)
		{
			player.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		m_states = GetComponent<MenuStateMachine>();		
		m_states.SetDelegateOnEnterState(OnEnterState);		
		m_states.SetDelegateUpdateState(OnUpdateState);
		m_states.SetDelegateOnExitState(OnExitState);		

		Singleton<SystemPlayers>.Get.RegisterCallbacks(OnPlayerAssigned, OnPlayerUnassigned, OnPlayerReassigned);
	}

	private void Update()
	{
		bool playersSeenOptions = GetAnyPlayersSeenOptions();
		int numBots = Singleton<SystemBot>.Get.GetNumBots();
		int botsLeft = numBots;
		// Four slots are assumed here and below, so m_players needs at least four entries.
		for (int i = 0; i < 4; ++i)
		{
			bool showRemove = false;
			bool showFirst = false;
			// Markers go, in index order, on the first numBots slots that are empty or bot-held.
			// The slot using the last bot also gets showFirst; with 2 bots and slots 1 and 3 free,
			// slot 3 is the one with showFirst. Markers appear only after some player has seen
			// options and before everyone is ready.
			if (playersSeenOptions && !GetAllPlayersReady())
			{
				PlayerData player = SystemPlayers.GetPlayer(i);
				if (!player.IsActive || player.IsBot)
				{
					if(botsLeft > 0)
					{
						botsLeft--;
						showRemove = true;
						if(botsLeft <= 0)
							showFirst = true;
					}
				}
			}
			m_players[i].OnBotInfoChanged(showRemove, showFirst);	
		}
	}

	private void OnEnterState(int oldStateId, string oldState)
	{
		switch(m_states.GetStateName())
		{
		case "Intro":

			foreach(MenuJoinPlayer player in m_players)
			{
				player.gameObject.SetActive(true);
			}
			break;
		case "Ready":
			int botsLeft = Singleton<SystemBot>.Get.GetNumBots();
			// If there are fewer free slots than bots, the extra bots are not placed.
			for(int i=0; i<4 && botsLeft>0; ++i)
			{
				if (!SystemPlayers.GetPlayer(i).IsActive)
				{
					Singleton<SystemPlayers>.Get.AssignBot(i);
					botsLeft--;
				}
			}
			break;
		case "Save":
			foreach(MenuJoinPlayer player in m_players)
			{
				player.OnSaveAndFinish();
			}
			
			// The coroutine moves to Finished only after saving completes.
			StartCoroutine(SaveAndFinish());			
			break;
		case "Finished":

			// Set presence based on number of players
			int numHuman = SystemPlayers.GetNumHumanPlayers();
			System.Collections.Generic.List<UserData> users = Singleton<SystemUsers>.Get.GetUsers();
			
			foreach(UserData user in users)
			{
				if(numHuman > 1)
					Singleton<SystemUsers>.Get.SetPresence(user.GetUid(), "INGAME_MULTI");
				else
					Singleton<SystemUsers>.Get.SetPresence(user.GetUid(), "INGAME_1P");
			}

			// Depending on tutorial tips play the intro animatic
			if(SystemMenu.GetTuteTipsEnabled())
			{
				// With tutorial tips on, the intro animatic plays for multiplayer or while the
				// tutorial is incomplete; otherwise the game scene fades in directly.
				if(numHuman > 1)
				{
					SystemMain.LoadLevel("SceneMenuIntroAnimatic");	
				}
				else if( !SystemTutorial.GetTutorialCompleted())
				{
					SystemMain.LoadLevel("SceneMenuIntroAnimatic");	
				}
				else
				{
					SystemMenu.FadeOutAndLoadGameScene(0.2f);
				}
			}
			else
			{
				SystemMenu.FadeOutAndLoadGameScene(0.2f);
			}
			break;
		}

		// Soak tests randomise difficulty on every state entry; Random.Range with ints excludes 3,
		// so 0 to 2. On Idle, each slot gets a bot with 75% chance, but slots 2 and 3 are forced
		// if fewer than 1 or 2 players are active.
		if (SystemDebug.GetSoakTest())
		{
			Singleton<SystemBot>.Get.SetDifficulty((SystemBot.eDifficulty)Random.Range(0, 3)); 
			if (m_states.GetStateName() == "Idle")
			{
				if (Random.value < 0.75f)
					Singleton<SystemPlayers>.Get.AssignBot(0);

				if (Random.value < 0.75f)
					Singleton<SystemPlayers>.Get.AssignBot(1);

				if (Random.value < 0.75f || SystemPlayers.GetNumActivePlayers() < 1)
					Singleton<SystemPlayers>.Get.AssignBot(2);

				if (Random.value < 0.75f || SystemPlayers.GetNumActivePlayers() < 2)
					Singleton<SystemPlayers>.Get.AssignBot(3);
			}
		}
	}

	private void OnExitState(int newStateId, string newState)
	{
		switch(m_states.GetStateName())
		{
		case "Ready":
			// Joining is now disabled
			if (newState == "Save" || newState == "Finished")
				Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
			break;
		}
	}	

	/// <summary>
	/// Every joined slot must be ready, unless it is a bot. The result is true with at least two
	/// joined slots, or one plus a nonzero bot count. So one ready human with 0 bots gives false.
	/// </summary>
	private bool GetAllPlayersReady()
	{
		int readyCount = 0;
		for (int i = 0; i < 4; ++i)
		{
			MenuJoinPlayer player = m_players[i];
			if (player.GetJoined())
			{
				readyCount++;
				if (!player.GetReady() && !SystemPlayers.GetPlayer(i).IsBot)
					return false;
			}
		}

		return readyCount > 1 || (readyCount > 0 && Singleton<SystemBot>.Get.GetNumBots() > 0);
	}

	private bool GetAnyPlayersJoined()
	{
		foreach(MenuJoinPlayer player in m_players)
		{
			if (player.GetJoined())
				return true;
		}
		
		return false;
	}

	private bool GetAnyPlayersSeenOptions()
	{
		foreach (MenuJoinPlayer player in m_players)
		{
			if (player.GetSeenOptions())
				return true;
		}

		return false;
	}

	private void OnUpdateState(int stateId, string state)
	{
		switch(m_states.GetStateName())
		{
		case "Idle":
			Singleton<SystemPlayers>.Get.CheckAssignmentInput(true, true);
			
			if (GetAllPlayersReady())
			{
				m_states.QueueState("Ready");
			}
			else if (!GetAnyPlayersJoined())
			{
				if (m_havePlayersJoinedEver)
				{
					m_states.QueueState("BackToMain");
					m_havePlayersJoinedEver = false;
				}
			}
			else
			{
				m_havePlayersJoinedEver = true;
			}

			break;
		case "Ready":
			Singleton<SystemPlayers>.Get.CheckAssignmentInput(true, true);
			
			// If a player unreadies or leaves, remove the bots and go back to idle
			if (!GetAllPlayersReady())
			{
				for(int i=0; i<4; ++i)
				{
					if (SystemPlayers.GetPlayer(i).IsBot)
						Singleton<SystemPlayers>.Get.UnassignPlayer(i);
				}
				m_states.SetState("Idle");
			}

			break;
		}
	}

	IEnumerator SaveAndFinish()
	{
		Singleton<SystemUnlocks>.Get.SetStartTutorialHACK(false);
		
		// Waits on whatever SaveAllUsers returns before switching to Finished.
		yield return Singleton<SystemSave>.Get.SaveAllUsers();
		
		m_states.SetState("Finished");
	}

	public void OnPlayerAssigned(int playerId)
	{
		// Callbacks return early while this menu is inactive in the hierarchy.
		if (!gameObject.activeInHierarchy)
			return;

		// Bots are only allowed once everyone is ready, so unassign them otherwise
		if(SystemPlayers.GetPlayer(playerId).IsBot && !GetAllPlayersReady() && m_states.GetStateName() != "Ready" && m_states.GetStateName() != "Save")
		{
			// The slot is not told about this bot, since it is unassigned straight away.
			SystemPlayers.GetPlayer(playerId).Unassign();
		}
		else
		{
			m_players[playerId].OnPlayerAssigned();
		}
	}

	public void OnPlayerUnassigned(int playerId)
	{
		if (!gameObject.activeInHierarchy)
			return;

		m_players[playerId].OnPlayerUnassigned();
	}

	public void OnPlayerReassigned(int playerId, int playerIdNew)
	{
		if (!gameObject.activeInHierarchy)
			return;

		// The new slot receives the old slot's component so it can take over from it.
		m_players[playerIdNew].OnPlayerReassigned(m_players[playerId]);
	}
}
