/*
 * Runs the level results screen through string-named states of a MenuStateMachine, driving one
 * results menu per player slot. After the intro the menus of active players are shown. In the
 * Level state the slots are worked through one at a time; then Upgrade and Ready alternate until
 * every shown menu reports Ready, and Finished loads the game scene. MsgOnAddLevel splits vitae so
 * that lower-level players get more. With no active players, the screen assigns four players and
 * test names so it can run on its own.
 */
using UnityEngine;

public class MenuLevelResults : MonoBehaviour
{
	// values
	[SerializeField]
	private bool		m_debugSkipToUpgrade = false;

	[SerializeField]
	private GameObject	m_textWorkInProgress;

	private MenuStateMachine	m_stateMachine;
	private bool				m_debug;
	private int					m_playerInProgess;

	[SerializeField]
    private MenuLevelResultsPlayer[] m_playerMenues;


	private void Start()
	{
        // The delegates are registered before anything else, since all screen logic runs through
        // them.
        m_stateMachine = GetComponent<MenuStateMachine>();
		m_stateMachine.SetDelegateOnEnterState( OnEnterState );
		m_stateMachine.SetDelegateOnExitState( OnExitState );
		m_stateMachine.SetDelegateUpdateState( OnUpdateState );

		// debug
		if (SystemPlayers.GetNumActivePlayers() == 0)
		{
			m_debug = true;
			Singleton<SystemPlayers>.Get.UnassignAll();

			Singleton<SystemPlayers>.Get.AssignPlayer( SystemPlayers.PLAYER_1, eController.Keyboard1 );
            Singleton<SystemPlayers>.Get.AssignPlayer(SystemPlayers.PLAYER_2, eController.Controller1);
            Singleton<SystemPlayers>.Get.AssignPlayer(SystemPlayers.PLAYER_3, eController.Controller2);
            Singleton<SystemPlayers>.Get.AssignPlayer(SystemPlayers.PLAYER_4, eController.Controller3);

			for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
			{
				var playerData = SystemPlayers.GetPlayer( i );
				if (playerData.Name.Length == 0)
				{
					var names = new string[] { "PL1", "PL2", "PL3", "PL4" };
					playerData.SetName( names[i] );
				}
			}
		}

		// initialise
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
        {
			// Menus are initialised only for active players (or for every slot in debug), yet
			// every menu is hidden here; IntroDone shows them.
			if (SystemPlayers.GetPlayer(i).IsActive || m_debug)
			{
				m_playerMenues[ i ].Initialise( gameObject, i, m_debug );
			}

			m_playerMenues[ i ].gameObject.SetActive( false );
		}

		// set text
		if (m_textWorkInProgress != null)
		{
            // The in-progress text shows only outside cabinet mode.
            m_textWorkInProgress.SetActive(!SystemInput.GetCabinetMode());
		}
	}

	private void Update()
	{
	}
    
	private void OnEnterState( int oldStateId, string oldState )
    {
		switch (m_stateMachine.GetStateName())
        {
		case "IntroDone":
			// show menues
	        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
	        {
				if (SystemPlayers.GetPlayer(i).IsActive || m_debug)
				{
					m_playerMenues[ i ].gameObject.SetActive( true );
				}
			}

			// debug skip
			if (m_debugSkipToUpgrade)
			{
		        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
		        {
					m_playerMenues[i].AddVitae( 10.0f );
				}

				// Debug shortcut: gives each menu 10 vitae and jumps straight to LevelDone.
				m_stateMachine.SetState( "LevelDone" );
			}
			break;

		case "Level":
			m_playerInProgess = 0;
			if (SystemPlayers.GetPlayer( m_playerInProgess ).IsActive || !m_debug)
			{
				m_playerMenues[m_playerInProgess].SetState( "NameFlash" );
			}
			break;

		case "UpgradeIntro":
			// start all upgrading
	        foreach (var playerMenu in m_playerMenues)
	        {
				if (playerMenu.gameObject.activeInHierarchy)
				{
					playerMenu.SetState("UpgradeIntro");
				}
			}
			break;

		case "Upgrade":
			// start all upgrading
			if (oldState != "Ready")
			{
		        foreach (var playerMenu in m_playerMenues)
		        {
					if (playerMenu.gameObject.activeInHierarchy)
					{
						playerMenu.SetState("Upgrade");
					}
				}
			}
			break;

		case "Finished":
			SystemMain.LoadLevel("SceneGame");
			break;
		}
	}

    private void OnExitState(int oldStateId, string oldState)
    {
    }

    private void OnUpdateState( int stateID, string state )
    {
        switch (state)
        {
		case "Level":
			bool startNextLevel = false;
			// Skips slots that are inactive outside debug or whose menu reached LevelDone, and
			// starts NameFlash only when the index moved. E.g. with slot 0 done and slot 1
			// inactive, the index goes from 0 to 2 and slot 2 starts. Past slot 3 the whole screen
			// moves to LevelDone.
			while ((m_playerInProgess < 4 && 
					((!SystemPlayers.GetPlayer( m_playerInProgess ).IsActive && !m_debug) ||
					m_playerMenues[m_playerInProgess].GetStateName() == "LevelDone" )))
			{
				m_playerInProgess++;
				startNextLevel = true;
			}

			if (m_playerInProgess < 4)
			{
				if (startNextLevel)
				{
					m_playerMenues[m_playerInProgess].SetState( "NameFlash" );
				}
			}
			else
			{
				m_stateMachine.SetState( "LevelDone" );
			}
			break;

		case "Upgrade":
			// if all other have finished, finish
			if (GetAllReady())
			{
				m_stateMachine.SetState( "Ready" );
			}
			break;

		case "Ready":
			// someone can stop us from progressing
			if (!GetAllReady())
			{
				// Any menu leaving Ready sends the screen back to Upgrade without restarting the
				// player menus.
				m_stateMachine.SetState( "Upgrade" );
			}
			break;
		}
	}

    /// <summary>
    /// Only menus active in the hierarchy count, so with none shown the result is true.
    /// </summary>
    private bool GetAllReady()
    {
		// if all other have finished, finish
		bool ready = true;
        foreach (var otherplayerMenu in m_playerMenues)
        {
			if (otherplayerMenu.gameObject.activeInHierarchy)
			{
				if (otherplayerMenu.GetStateName() != "Ready")
				{
					ready = false;
					break;
				}
			}
		}

		return ready;
	}

	/// <summary>
	/// Levels are capped at 10, and a missing player data counts as level 1. vitaeMult grows with
	/// the gap between the highest and lowest level, and each menu's weight runs from 1 at the
	/// lowest level to 1 - vitaeMult at the highest. The weights are then scaled so their average
	/// is 1. E.g. with a ratio of 0.9 and levels 2 and 8: gap 6, vitaeMult 0.6, weights 1.0 and
	/// 0.4, total 1.4, scaled by 2/1.4 to about 1.43 and 0.57.
	/// </summary>
	private void MsgOnAddLevel()
	{
		// get the range of players levels
		float levelMax = 0.0f;
		float levelMin = 99.0f;
        foreach (var level in m_playerMenues)
        {
			if (level.gameObject.activeInHierarchy)
			{
				float lvl = level.GetPlayerData() != null ? level.GetPlayerData().Level : 1.0f;
				if (lvl > levelMax)
				{
					levelMax = lvl;
				}
				if (lvl < levelMin)
				{
					levelMin = lvl;
				}
			}
		}

		levelMax = Mathf.Min( 10.0f, levelMax );
		levelMin = Mathf.Min( 10.0f, levelMin );
		float levelDistance = levelMax - levelMin;

		// modify the vitae depending on levels
        float vitaeMult = SystemBalance.VitaeRubberBandedRatio * (levelDistance / 9.0f);
		float vitaeTotal = 0.0f;
		float vitaeTotalCount = 0.0f;
        foreach (var level in m_playerMenues)
        {
			if (level.gameObject.activeInHierarchy)
			{
				// Menus still in Level count toward the level range but get no vitae and stay out
				// of the average.
				if (level.GetStateName() != "Level")
				{
					float playerLevel = Mathf.Min( 10.0f, level.GetPlayerData() != null ? level.GetPlayerData().Level : 1.0f );
					float levelRatio = levelDistance > 0.0f ? (playerLevel - levelMin) / levelDistance : 1.0f;
					float vitaeLevelMult = (1.0f - vitaeMult) + (vitaeMult * (1.0f - levelRatio));

					vitaeTotal += vitaeLevelMult;
					vitaeTotalCount++;
				}
			}
		}

        foreach (var level in m_playerMenues)
        {
			if (level.gameObject.activeInHierarchy)
			{
				if (level.GetStateName() != "Level")
				{
					float playerLevel = Mathf.Min(10.0f, level.GetPlayerData() != null ? level.GetPlayerData().Level : 1.0f);
					float levelRatio = levelDistance > 0.0f ? (playerLevel - levelMin) / levelDistance : 1.0f;
					float vitaeLevelMult = (1.0f - vitaeMult) + (vitaeMult * (1.0f - levelRatio));

					vitaeLevelMult *= (vitaeTotalCount / vitaeTotal);

					level.AddVitae( vitaeLevelMult * SystemBalance.VitaePerLevel * SystemBalance.VitaeMultiplier );
				}
			}
		}
    }
}
