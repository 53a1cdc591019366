using System.Collections;
using UnityEngine;


public class MenuJoinPlayer : MonoBehaviour
{
	[SerializeField]
	int m_playerId;
	
	[SerializeField]
	AnimStateMachine m_background;
	
	[SerializeField]
	MenuTextMenu m_nameMenu;
	
	[SerializeField]
	MenuTextMenu m_charMenu;
	
	[SerializeField]
	GameObject m_playerName;
	
	[SerializeField]
	OverlayText m_textName;
	
	[SerializeField]
	TextMesh m_playerPlatformName;
	
	[SerializeField] float m_textNameCharSpace = 20;
	
	[SerializeField]
	GameObject m_prefabEffectCharSelect;
	
	OverlayText[] m_nameTextChars = new OverlayText[3];
	exSpriteFont m_nameCharFlashing;
	
	[SerializeField]
	MenuDeitySelectPlayer m_deitySelect;
	[SerializeField] float m_deitySelectNameY = 23;
	
	[SerializeField]
	MenuJoinOptions m_options;
	
	[SerializeField]
	exSpriteAnimation m_inputDiagram;
	
	[SerializeField]
	MenuBossStreak m_menuBossStreak;
	
	[SerializeField]
	GameObject m_botInfoContainer;
	
	[SerializeField]
	GUIText m_botInfoTextDifficulty;
	
	[SerializeField]
	GUIText m_botInfoTextPlayers;
	
	[SerializeField]
	GUIText m_botInfoTextDescription;
	
	bool m_showBotInfo;
	bool m_showBotExtraInfo;
	
	static readonly string[] BOTINFO_PLAYERNUMS = new string[] { "-2P-", "-3P-", "-4P-" };
	static readonly string[] BOTINFO_DESC = new string[] { "A slower pace to learn the ropes", "Moderate pace and mildy frantic", "Wildest pace and most chaotic" };
	
	
	MenuStateMachine m_states;
	
	PlayerData m_data;
	
	string m_name = string.Empty;
	
	int m_numPlayersCached = -1;
	
	bool m_seenOptions = false;
	
	bool m_showBackground = false;
	
	
	
	
	
	public bool GetJoined()
	{
		return m_states.GetState() > m_states.GetStateId("WaitForJoin");
	}
	
	public bool GetReady()
	{
		return m_states.GetStateName() == "Ready" || m_states.GetStateName() == "Finished";
	}
	
	public bool GetSeenOptions()
	{
		return m_seenOptions;
	}
	
	public void OnSaveAndFinish()
	{
		m_states.SetState("Finished");
	}
	
	public void OnBotInfoChanged(bool showBotInfo, bool showBotExtraInfo)
	{
		m_showBotInfo = showBotInfo;
		m_showBotExtraInfo = showBotExtraInfo;
		
		UpdateShowBotInfo();
	}
	
	
	
	void OnEnable()
	{
		// don't change the state if it is just unpausing and waiting to resume
		if( SystemTime.Unpausing )
		{
			return;
		}
		
		this.GetComponent<MenuStateMachine>().TraverseToState("Intro");
		
		m_seenOptions = false;
	}
	
	
	void Awake()
	{
		m_data = SystemPlayers.GetPlayer(m_playerId);
		m_nameMenu.SetPlayerId(m_playerId);
		m_charMenu.SetPlayerId(m_playerId);
		m_deitySelect.SetPlayerId(m_playerId);
		m_options.SetPlayerId(m_playerId);
		
		m_states = this.GetComponent<MenuStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateUpdateState(OnUpdateState);
		m_states.SetDelegateOnExitState(OnExitState);
		m_states.SetPlayerId(m_playerId);
		
		// make name text
		if (m_textName)
		{
			// instantiate
			for (int i = 0; i < 3; ++i)
			{
				GameObject text = (GameObject)GameObject.Instantiate(m_textName.gameObject, m_textName.transform.position, Quaternion.identity);
				m_nameTextChars[i] = text.GetComponent<OverlayText>();
				m_nameTextChars[i].GetComponent<MenuSpawnEffect>().HideAllRenderers();
				text.transform.parent = m_playerName.transform;
			}
			
			// place start pos
			m_nameTextChars[0].transform.Translate(new Vector3(-m_textNameCharSpace, 0f, 0f));
			m_nameTextChars[2].transform.Translate(new Vector3(m_textNameCharSpace, 0f, 0f));
			m_textName.gameObject.SetActive(false);
			
			
			// make flashing character
			GameObject text2 = (GameObject)GameObject.Instantiate(m_textName.gameObject, m_textName.transform.position, Quaternion.identity);
			GameObject.Destroy(text2.transform.GetChild(0).gameObject);
			text2.AddComponent<Flash>().SetFlashTime(new MinMaxRange(0.2f), new MinMaxRange(0.2f));
			m_nameCharFlashing = text2.GetComponent<exSpriteFont>();
			
			OverlayText.OverlayColours colour = m_textName.GetOverlayColours();
			m_nameCharFlashing.topColor = colour.m_backTop;
			m_nameCharFlashing.botColor = colour.m_backBottom;
			m_nameCharFlashing.useShadow = false;
			
			m_nameCharFlashing.gameObject.SetActive(false);
		}
	}
	
	void Start()
	{
		for( int i = 0; i < this.transform.childCount; ++i )
		{
			this.transform.GetChild(i).gameObject.SetActive(false);
		}
	}
	
	
	void Update()
	{
		if( m_states.GetState() <= m_states.GetStateId("NameSelect") )
		{
			if( m_nameMenu.GetSelectedId() > 0 )
			{
				SetName(m_nameMenu.GetSelectedString());
			}
			else
			{
				SetName("NEW");
			}
		}
		
		if( m_showBackground )
		{
			m_background.gameObject.SetActive(true);
			if( m_background.GetStateName() == "Despawn" )
			{
				m_background.SetState("Spawn");
			}
		}
		else
		{
			// only trigger despawn if we are not already despawning, we don't want to restart the despawn timing
			if( m_background.GetStateName() != "Despawn" )
			{
				m_background.SetState("Despawn");
			}
		}
	}
	
	
	
	void OnEnterState(int oldStateId, string oldState)
	{
		switch( m_states.GetStateName() )
		{
		case "WaitForJoin":
			if( m_data.IsActive )
			{
				if( m_data.IsBot )
				{
					m_states.SetStateIfFound("JoinTransition");
				}
				else
				{
					// check platform logic
					PlatformSignInPlayer();
				}
			}
			break;
			
		case "JoinTransition":
			ShowBackground();
			
			if( m_data.IsBot )
			{
				m_deitySelect.ResetMenu();
				m_states.QueueState("DeitySelect");
			}
			else	// is player
			{
				m_nameMenu.Clear();
				// add new name
				m_nameMenu.AddItem(new MenuTextMenuItemData() { m_enabled = true, m_message = "MsgNewName", m_text = "-NEW-" } );
				
				// add existing names:
				string[] names = Singleton<SystemPlayers>.Get.GetProfileNamesOrdered(m_playerId, m_data.ControllerId);
				int numNames = (names != null) ? names.Length : 0;
				for( int i = 0; i < numNames; ++i )
				{
					m_nameMenu.AddItem(new MenuTextMenuItemData() { m_enabled = true, m_message = "MsgNameSelect", m_text = names[i] } );
				}
				m_nameMenu.SetSelectedItem( (numNames > 0) ? 1 : 0 );
			}
			
			// if the joining controller has key clashes, then go to binding
			if( Singleton<SystemInput>.Get.GetControllerRequiresBinding(m_playerId) )
			{
				m_options.ForceRedefine();
				m_states.QueueState("Options");
			}
			break;
			
		case "NewName1":
			{
				// on char select state to start
				m_charMenu.SelectFirstEnabledItem();
				
				// blank name
				m_nameTextChars[0].gameObject.SetActive(false);
				m_nameTextChars[1].gameObject.SetActive(false);
				m_nameTextChars[2].gameObject.SetActive(false);
				
				m_nameCharFlashing.gameObject.SetActive(true);
			}
			break;
			
		case "NewName2":
			{
				for( int i = 1; i < 3; ++i )
				{
					m_nameTextChars[i].gameObject.SetActive(false);
				}
			}
			break;
			
		case "NewName3":
			{
				m_nameTextChars[2].gameObject.SetActive(false);
			}
			break;
			
		case "NameSelect":
			{
#if !DISABLE_PLATFORM
				UserData user = Singleton<SystemUsers>.Get.GetUserByPlayerId(m_playerId);
				if( user != null )
				{
					string platformUid = user.GetPlatformUid();
					if( !string.IsNullOrEmpty(platformUid) )
					{
						// gamercard stuff
						string tag = user.GetPlatformDisplayName();
						int tagMax = 16;
						if( tag.Length > tagMax )
						{
							tag = tag.Substring(0, tagMax) + "...";
						}
						m_playerPlatformName.text = tag;
						m_playerPlatformName.gameObject.SetActive(true);
					}
					else
					{
						m_playerPlatformName.gameObject.SetActive(false);
					}
				}
				else
#endif	// !DISABLE_PLATFORM
				{
					m_playerPlatformName.gameObject.SetActive(false);
				}
				
				
				m_playerName.transform.localPosition = new Vector3(m_playerName.transform.localPosition.x, 0f, m_playerName.transform.localPosition.z);
				
				if( SystemPlayers.GetPlayer(m_playerId).IsActive )
				{
					string[] names = Singleton<SystemPlayers>.Get.GetProfileNamesOrdered(m_playerId, m_data.ControllerId);
					int numNames = (names != null) ? names.Length : 0;
					
					// go to new name?
					if( numNames < 1 || (SystemInput.GetCabinetMode() && SystemMenu.GetCabinetModeMenuHide()) )
					{
						// if this is the first new name entry, don't send an extra message to the main menu, just return to start of new name
						if( oldState == "NewName1" )
						{
							m_states.QueueState("Unjoin");
						}
						else
						{
							m_states.QueueState("NewName1");
						}
					}
					else
					{
						if( oldState == "JoinTransition" )
						{
							for( int i = 0; i < 3; ++i )
							{
								m_nameTextChars[i].GetComponent<MenuSpawnEffect>().HideAllRenderers();
								m_nameTextChars[i].SendMessage("MsgPlaySpawnEffect");
							}
						}
					}
				}
				
				m_seenOptions = false;
				
			}
			break;
			
		case "InputDiagram":
			{
				m_playerName.transform.localPosition = new Vector3(m_playerName.transform.localPosition.x, m_deitySelectNameY, m_playerName.transform.localPosition.z);
				
				if( m_data != null )
				{
					if( SystemInput.GetCabinetMode() )
					{
						m_inputDiagram.Play("InputDiagramCab");
					}
					else if( SystemInput.IsKeyboard(m_data.ControllerId) )
					{
						m_inputDiagram.Play("InputDiagramKeyboard");
						// auto skip this screen if it is a shared keyboard
						if( SystemInput.GetSharedKeyboard() )
						{
							MsgInputDiagramOk();
						}
					}
					else if( m_data.ControllerId == eController.Mouse )
					{
						m_inputDiagram.Play("InputDiagramMouse");
					}
					else if( Constants.Platform == ePlatform.XBOne )
					{
						m_inputDiagram.Play("InputDiagramControllerXbone");
					}
					else if( Constants.Platform == ePlatform.PS4 )
					{
						m_inputDiagram.Play("InputDiagramControllerPS4");
					}
					else
					{
						m_inputDiagram.Play("InputDiagramController");
					}
				}
			}
			break;
			
		case "DeitySelect":
			{
				if( m_data.IsBot )
				{
					SetName(Constants.BOT_NAMES[m_data.Id]);
				}
				
				m_playerName.transform.localPosition = new Vector3(m_playerName.transform.localPosition.x, m_deitySelectNameY, m_playerName.transform.localPosition.z);
				
				if( oldState != "ReadyDeactivate" && oldState != "DeityTrialSelect" )
				{
					m_deitySelect.ResetMenu();
				}
			}
			break;
			
		case "Options":
			{
				m_playerName.transform.localPosition = new Vector3(m_playerName.transform.localPosition.x, 0f, m_playerName.transform.localPosition.z);
				m_options.ResetMenu();
				
				m_seenOptions = true;
			}
			break;
			
		case "Unjoin":
			{
				SystemPlayers.Instance.UnassignPlayer(m_playerId);
				m_seenOptions = false;
				HideBackground();
			}
			break;
		}
	}
	
	void OnUpdateState(int stateId, string state)
	{
		switch( m_states.GetStateName() )
		{
		case "WaitForJoin":
			if( SystemPlayers.GetPlayer(m_playerId).IsActive )
			{
				if( m_data.IsBot )
				{
					m_states.SetStateIfFound("JoinTransition");
				}
				else
				{
					// check platform logic
					PlatformSignInPlayer();
				}
			}
			break;
			
		case "NewName1":
			{
				// update text mesh
				string name = m_charMenu.GetSelectedString();
				SetName(name);
				m_nameCharFlashing.transform.position = m_nameTextChars[0].transform.position;
				m_nameCharFlashing.text = m_name[0].ToString();
			}
			break;
			
		case "NewName2":
			{
				// update text mesh
				string name = m_charMenu.GetSelectedString();
				SetName(m_name.Substring(0,1) + name);
				m_nameCharFlashing.transform.position = m_nameTextChars[1].transform.position;
				m_nameCharFlashing.text = m_name[1].ToString();
			}
			break;
			
		case "NewName3":
			{
				// update text mesh
				string name = m_charMenu.GetSelectedString();
				SetName(m_name.Substring(0,2) + name);
				m_nameCharFlashing.transform.position = m_nameTextChars[2].transform.position;
				m_nameCharFlashing.text = m_name[2].ToString();
			}
			break;
		}
	}
	
	void OnExitState(int newStateId, string newState)
	{
		if( m_states.GetStateName() == "NewName1" && newStateId < m_states.GetState() )
		{
			// name wasn't finished, unblank letters
			for( int i = 0; i < 3; ++i )
			{
				m_nameTextChars[i].gameObject.SetActive(true);
			}
			
			// hide flash letter
			m_nameCharFlashing.gameObject.SetActive(false);
		}
	}
	
	
	
	
	public void OnPlayerAssigned()
	{
		
	}
	
	public void OnPlayerUnassigned()
	{
		if( m_states.GetState() >= m_states.GetStateId("WaitForJoin") && m_states.GetStateName() != "Unjoin" )
		{
			m_states.SetState("Unjoin");
		}
	}
	
	public void OnPlayerReassigned(MenuJoinPlayer fromPlayer)
	{
		Debug.LogError("Reassigned, this shouldn't be being used");
	}
	
	
	
	
	
	void MsgNewName()
	{
		m_states.SetStateIfFound("NewName1");
	}
	
	void MsgNameSelect()
	{
		m_states.SetStateIfFound("Options");
	}
	
	void MsgCharSelect()
	{
		switch( m_states.GetStateName() )
		{
		case "NewName1":
			{
				if( m_prefabEffectCharSelect != null )
				{
					GameObject.Instantiate(m_prefabEffectCharSelect, m_nameTextChars[0].transform.position + Vector3.back, Quaternion.identity);
				}
				
				// make letter visible and turn on the effect
				m_nameTextChars[0].gameObject.SetActive(true);
				m_nameTextChars[0].GetComponent<MenuSpawnEffect>().HideAllRenderers();
				m_nameTextChars[0].SendMessage("MsgPlaySpawnEffect");
				m_nameTextChars[0].GetComponent<Animation>().Play();
				
				m_states.SetStateIfFound("NewName2");
			}
			break;
			
		case "NewName2":
			{
				if( m_prefabEffectCharSelect != null )
				{
					GameObject.Instantiate(m_prefabEffectCharSelect, m_nameTextChars[1].transform.position + Vector3.back, Quaternion.identity);
				}
				
				// make letter visible and turn on the effect
				m_nameTextChars[1].gameObject.SetActive(true);
				m_nameTextChars[1].GetComponent<MenuSpawnEffect>().HideAllRenderers();
				m_nameTextChars[1].SendMessage("MsgPlaySpawnEffect");
				m_nameTextChars[1].GetComponent<Animation>().Play();
				
				m_states.SetStateIfFound("NewName3");
			}
			break;
			
		case "NewName3":
			{
				if( m_prefabEffectCharSelect != null )
				{
					GameObject.Instantiate(m_prefabEffectCharSelect, m_nameTextChars[2].transform.position + Vector3.back, Quaternion.identity);
				}
				
				// add to profile list
				m_nameMenu.InsertItem(1, new MenuTextMenuItemData() { m_enabled = true, m_message = "MsgNameSelect", m_text = m_name });
				m_nameMenu.SetSelectedItem(1);
				
				
				// make letter visible and turn on the effect
				m_nameTextChars[2].gameObject.SetActive(true);
				m_nameTextChars[2].GetComponent<MenuSpawnEffect>().HideAllRenderers();
				m_nameTextChars[2].SendMessage("MsgPlaySpawnEffect");
				m_nameTextChars[2].GetComponent<Animation>().Play();
				
				m_states.SetStateIfFound("NewNameDone");
				
				// hide flash letter
				m_nameCharFlashing.gameObject.SetActive(false);
			}
			break;
		}
	}
	
	void SetName(string name)
	{
		if( name == m_name )
		{
			return;
		}
		
		m_name = name;
		m_data.SetName(name);
		
#if !DISABLE_PLATFORM
		UserData user = Singleton<SystemPlayers>.Get.GetUser(m_playerId);
		Profile profile = null;
		if( user )
		{
			profile = Singleton<SystemPlayers>.Get.FindProfile(user.GetUid(), name);
		}
		m_data.SetProfile(profile);
		if(profile != null)
		{
			m_menuBossStreak.SetStreak(Mathf.FloorToInt(profile.m_statsSinceLoss.GetStat(PlayerStats.eStat.KillsBoss)));
		}
		else
		{
			m_menuBossStreak.SetStreak(0);
		}
#endif	// !DISABLE_PLATFORM
		
		// refresh blank state position
		m_nameTextChars[0].transform.position = m_nameTextChars[1].transform.position + Vector3.left * m_textNameCharSpace;
		m_nameTextChars[2].transform.position = m_nameTextChars[1].transform.position + Vector3.right * m_textNameCharSpace;
		
		for( int i = 0; i < 3; ++i )
		{
			if( i < m_name.Length )
			{
				m_nameTextChars[i].SetText(m_name[i].ToString());
				
				// special offsetting for W and M chars to keep text nicely spaced
				bool isWM = m_name[i] == 'W' || m_name[i] == 'M';
				if( isWM )
				{
					// if we're the first or second char in sequence, shift the first char left
					if( i == 0 || i == 1 )
					{
						m_nameTextChars[0].transform.Translate(Vector3.left, Space.World);
					}
					
					// if we're the second or last char in sequence, shift the 3rd char right
					if( i == 1 || i == 2 )
					{
						m_nameTextChars[2].transform.Translate(Vector3.right, Space.World);
					}
				}
			}
			else
			{
				m_nameTextChars[i].SetText(string.Empty);
			}
		}
	}
	
	
	void MsgInputDiagramOk()
	{
		m_states.QueueState("DeitySelect");
	}
	
	
	
	void PlatformSignInPlayer()
	{
		UserData user = Singleton<SystemUsers>.Get.GetUserByPlayerId(m_playerId);
		bool isOnline = false;
		
		if( isOnline )
		{
			if( !Singleton<SystemUsers>.Get.IsPlatformSigningIn() )
			{
				m_states.SetStateIfFound("SigningIn");
				
				Singleton<SystemMenu>.Get.ShowSignIn(user.GetUid(), OnPlayerPlatformSignedIn);
			}
		}
		else	// offline
		{
			JoinOrLoad();
		}
	}
	
	void OnPlayerPlatformSignedIn(SystemUsers.PlatformSignInResult result, string userId)
	{
		if( result == SystemUsers.PlatformSignInResult.SuccessChanged || result == SystemUsers.PlatformSignInResult.SuccessUnchanged )
		{
			JoinOrLoad();
		}
		else
		{
			// signin failed, unassign player and wait for join again
			Singleton<SystemPlayers>.Get.UnassignPlayer(m_playerId);
			m_states.SetStateIfFound("WaitForJoin");
		}
	}
	
	
	void JoinOrLoad()
	{
		bool LOAD_UNITY_CLOUD_SAVE = false;
		
		// load game states need to be setup properly before we want to trigger a load in online mode
		UserData user = Singleton<SystemUsers>.Get.GetUserByPlayerId(m_playerId);
		if( !LOAD_UNITY_CLOUD_SAVE || user.GetState() == UserData.State.Active )
		{
			m_states.SetStateIfFound("JoinTransition");
		}
		else
		{
			StartCoroutine(CoroutineLoadGame());
		}
		if( user )
		{
			Singleton<SystemUsers>.Get.SetPresence(user.GetUid(), PlatformPresence.MENUS);
		}
	}
	
	
	
	void UpdateShowBotInfo()
	{
		if( m_showBotInfo )
		{
			ShowBackground();
		}
		else
		{
			if( !SystemPlayers.GetPlayer(m_playerId).IsActive )
			{
				HideBackground();
			}
		}
		
		if( m_showBotInfo && ((m_background.GetStateName() == "Idle") || (m_background.GetStateName() == "Spawn" && m_background.GetStateTime() > 0.5f)) )
		{
			if( !m_botInfoContainer.activeSelf )
			{
				m_botInfoContainer.SetActive(true);
			}
			
			m_botInfoTextDifficulty.SetText( Singleton<SystemBot>.Get.GetDifficulty().ToString() );
			
			m_botInfoTextPlayers.gameObject.SetActive(m_showBotExtraInfo);
			m_botInfoTextDescription.gameObject.SetActive(m_showBotExtraInfo);
			if( m_showBotExtraInfo )
			{
				int numPlayers = Mathf.Clamp(SystemPlayers.GetNumActivePlayers() + Singleton<SystemBot>.Get.GetNumBots(), 2, 4);
				if( m_numPlayersCached != numPlayers )
				{
					m_numPlayersCached = numPlayers;
					m_botInfoTextPlayers.SetText(BOTINFO_PLAYERNUMS[numPlayers - 2]);
					m_botInfoTextDescription.SetText(BOTINFO_DESC[numPlayers - 2]);
				}
			}
		}
		else
		{
			if( m_botInfoContainer.activeSelf && m_botInfoContainer.activeSelf )
			{
				m_botInfoContainer.SetActive(false);
			}
		}
		
	}
	
	
	IEnumerator CoroutineLoadGame()
	{
		m_states.SetStateIfFound("Loading");
		
		UserData userData = Singleton<SystemUsers>.Get.GetUserByPlayerId(m_playerId);
		yield return Singleton<SystemSave>.Get.Load(userData);
		
		m_states.SetStateIfFound("JoinTransition");
	}
	
	
	void ShowBackground()
	{
		m_showBackground = true;
	}
	
	void HideBackground()
	{
		m_showBackground = false;
	}
}
