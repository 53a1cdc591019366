/*
 * Pause menu that is cloned from a prefab through CreateInstance, which pauses the game and
 * configures the clone before its Start runs. Start wires the state machine callbacks and a
 * menu-loaded callback that decides which items (tips, options, drop in, drop out) are visible.
 * The Msg handlers resume, open sub-states, quit through a confirmation prompt, or drop players in
 * and out. Dismiss hides the popup and restores the level's Pause GUI, and OnDestroy unpauses the
 * game. When opened on tips, UpdateState pushes straight to Tips, and returning from Tips closes
 * the menu.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MenuPause : MonoBehaviour
{
    private enum eMenuItems
    {
        Resume= 0,
        Tips,
        Options,
        DropIn,
        DropOut,
        Quit,
    }

    [SerializeField]  private MenuTextMenu m_menu;
    [SerializeField]  private MenuTextMenu m_menuOptions;
    [SerializeField]  private MenuStateMachine m_tips;

    [SerializeField]  private GameObject m_background;

    private MenuStateMachine m_state;
    
    private bool m_startOnTips = false;
    private bool m_forceDropInHidden = false; 

    private int m_playerId = -1; // required for keeping track of the drop in and out to menu.field. -1 means not inited yet. 
    
    /// <summary>
    /// Returns the clone, not this object. Initialise runs on the clone immediately, before Unity
    /// calls its Start, so Start sees the player id and flags.
    /// </summary>
    public GameObject CreateInstance(int playerId, bool startOnTips, bool forceDropInHidden)
    {
        GameObject instance = GameObject.Instantiate(gameObject) as GameObject;
        MenuPause pause = instance.GetComponent<MenuPause>();
        pause.Initialise(playerId, startOnTips, forceDropInHidden);
        return instance;
    }
    
    /// <summary>
    /// On XBOne and PS4 the id stays at -1, which OnMenuLoaded and MsgDropOut handle as a menu with
    /// no owning player.
    /// </summary>
    private void Initialise( int playerId, bool startOnTips, bool forceDropInHidden)
    {
        //drop in code is onlt supported for PC - so ignore it here
        if(Constants.Platform != ePlatform.XBOne && Constants.Platform != ePlatform.PS4)
        {
            m_playerId = playerId;
        }

        m_tips.SetPlayerId(m_playerId);
        
        SystemTime.PauseGame();
        m_startOnTips = startOnTips;
        m_forceDropInHidden = forceDropInHidden;
    }
    
    void Start()
    {
        if( m_menu )
        {
            m_menu.SetPlayerId(m_playerId);
            m_menu.RegisterInitCallback(OnMenuLoaded);
        }

        if( m_menuOptions )
        {
            m_menuOptions.SetPlayerId(m_playerId);
        }

        m_state = GetComponent<MenuStateMachine>();
        m_state.SetDelegateOnEnterState( new MenuStateMachine.DelegateOnEnterState(OnEnterState) );
        m_state.SetDelegateUpdateState( new MenuStateMachine.DelegateUpdateState(UpdateState) );        
                
        if (SystemLevel.HasInstance())
        {
            SystemLevel.GetGUI().Hide("Pause", false);
        }

        // Points every exSprite, including those on inactive children, at the level's GUI camera.
        exSprite[] sprites = GetComponentsInChildren<exSprite>(true);
        foreach (exSprite sprite in sprites)
        {
            sprite.renderCamera = SystemLevel.GetCameraGUI();
        }
    }

    /// <summary>
    /// Only matters for menus opened on tips: the first return from Tips to Pause clears the flag
    /// and closes the whole menu instead of showing the pause list.
    /// </summary>
    private void OnEnterState(int _oldStateId, string _oldStateName)
    {
        if( m_startOnTips )
        {
            if( m_state.GetStateName() == "Pause")
            { 
                if( _oldStateName == "Tips" )
                {
                    m_startOnTips = false;
                    Dismiss();
                }
            }
        }
    }

    /// <summary>
    /// While the flag is set, each update selects item 1 (Tips) and queues the Tips state;
    /// OnEnterState clears the flag.
    /// </summary>
    void UpdateState( int _stateId, string _stateName )
    {
        if( m_startOnTips )
        {
            m_menu.SetSelectedItem(1);
            m_state.QueueState("Tips");
        }
    }

    private void MsgResume()
    {
        Dismiss();
    }

    private void MsgOptions()
    {
        m_state.SetState("Options");
    }
    
    private void MsgTips()
    {
        m_state.SetState("Tips");
    }
  
    private void MsgQuit()
    {
        // The menu is hidden while the prompt is up. Cancel reactivates it, and Quit starts the
        // save-and-quit.
        gameObject.SetActive(false);
        if( SystemTutorial.GetActive() )
        {
            Singleton<SystemMenu>.Get.ShowPrompt("_Exit the tutorial?_", 
                                                     "To play the tutorial again, select 'Replay Tutorial' from the options menu. \n\n Are you sure you want to quit?",
                                                     "Quit", MsgQuitConfirmed, "Cancel", MsgQuitCancelled, m_playerId);
        }
        else
        {
            Singleton<SystemMenu>.Get.ShowPrompt("_End the game?_", 
                                                     "All progress will be lost, are you sure you want to quit?",
                                                     "Quit", MsgQuitConfirmed, "Cancel", MsgQuitCancelled, m_playerId);
        }

    }
    
    private void MsgQuitConfirmed()
    {
        m_menu.SetActive(false);
        // Reactivated because Unity cannot start a coroutine on an inactive GameObject; the menu
        // list itself stays hidden.
        gameObject.SetActive(true);
        StartCoroutine(SaveAndQuit());  
    }
    
    private void MsgQuitCancelled()
    {
        gameObject.SetActive(true);
    }

    private void MsgDropIn()
    {
        // Uses the controller that last acted on item 3 (DropIn). A negative id means nobody
        // joined and the menu stays open. The prompt numbers players from 1, so id 0 shows as P1.
        eController drop_in_controller = m_menu.GetItemLastActionController(3); 
        int new_player_id = Singleton<SystemPlayers>.Get.DropIn(drop_in_controller);
        if( new_player_id >= 0 )
        {
            Dismiss();
            Singleton<SystemPlayers>.Get.SetDropInPlayerName(new_player_id); 
            PlayerData player_data = SystemPlayers.GetPlayer(new_player_id);
            string str = "_P" + (new_player_id+1) + "_'" + player_data.Name.ToUpper() + "'_DROPPED_IN_";
            string str2 = "Joined as Player " +(new_player_id+1)+  " with alias: '" + player_data.Name + "'\n\nHero level: " + player_data.Level + "\nWorships: " + player_data.GameData.GetDeity().GetName() + "\n(" + player_data.GameData.GetDeity().GetText() + ")";
            Singleton<SystemMenu>.Get.ShowPrompt(str, str2, "OK", null, null, null, new_player_id);
        }
    }

    private void MsgDropOut()
    {
        int view_id = -1 ;
        // A menu owned by a valid player drops that player; otherwise the controller that last
        // acted on item 4 (DropOut) decides. A negative result leaves the menu open.
        if(SystemPlayers.GetPlayerIdValid(m_playerId))
        {
            view_id = Singleton<SystemPlayers>.Get.DropOut(m_playerId);// if we are dropping out from a pause menu, we have a valid player id we can use
        }
        else
        {
            eController drop_out_controller = m_menu.GetItemLastActionController(4);
            view_id = Singleton<SystemPlayers>.Get.DropOut(drop_out_controller);
        }
        if(view_id >= 0)
        {
            PlayerData player_data = SystemPlayers.GetPlayer(view_id);
            Dismiss();
            string str = "_P" + (view_id+1) + "_'" + player_data.Name.ToUpper() + "'_DROPPED_OUT_";
            string str2 = "Player "+(view_id+1)+" (" + player_data.Name + ") will be replaced with a bot.";
            
            Singleton<SystemMenu>.Get.ShowPrompt( str, str2, "OK" );
        }
    }

    private void Dismiss()
    {
        Singleton<SystemMenu>.Get.HideModalPopup(gameObject);
        if (SystemLevel.HasInstance())
        {
            SystemLevel.GetGUI().Show("Pause");
        }
    }

    private void OnDestroy()
    {
        // Skipped during shutdown. Otherwise, if SystemTime still exists, destroying the menu
        // undoes the PauseGame call made in Initialise.
        if(SystemMain.GetShutdownInProgress())
        {
            return;
        }
        if( Singleton<SystemTime>.HasInstance() )
        {   
            SystemTime.UnPauseGame();
        }
    }

    private void OnMenuLoaded()
    {
        bool visible = true;
        // Options (item 2) is hidden only when cabinet mode is on and the cabinet settings hide
        // that menu.
        m_menu.SetItemVisible( 2, !SystemInput.GetCabinetMode() || !SystemMenu.GetCabinetModeMenuHide() );

        bool drop_in_visible = false;
        bool drop_out_visible = false;
        if(Constants.Platform != ePlatform.XBOne && Constants.Platform != ePlatform.PS4) 
        {
            // Drop in needs a free player slot and no tutorial, challenge, boss or hero battle. It
            // is shown only when this menu has no owner or its owner is not human.
            if( SystemPlayers.GetNumHumanPlayers() < SystemPlayers.GetMaxPlayers() && !SystemTutorial.GetActive() && !SystemMenu.GetChallengeMode() && !SystemLevel.GetBossEncounterActive() && !SystemLevel.GetHeroBattleActive() && !m_forceDropInHidden )
            {
                drop_in_visible = m_playerId < 0 || !SystemPlayers.GetPlayer(m_playerId).IsHuman; // we already have a player...
            }
        
            if( SystemPlayers.GetNumHumanPlayers() >= 1 && !SystemMenu.GetChallengeMode() && !SystemTutorial.GetActive() )
            {
                // visible is always true, so the last clause reduces to an unowned menu in cabinet
                // mode.
                drop_out_visible = ( m_playerId >= 0 && SystemPlayers.GetPlayer(m_playerId).IsHuman ) || ( m_playerId < 0 && SystemInput.GetSharedKeyboard() ) || ( m_playerId < 0 && SystemInput.GetCabinetMode() == visible );
            }
        }

        m_menu.SetItemVisible( 3, drop_in_visible );
        m_menu.SetItemVisible( 4, drop_out_visible );
        m_menu.SetItemVisible( 1, !SystemTutorial.GetActive() );
        
        // Resizes the background to the approximate list height after the visibility changes
        // above.
        m_background.GetComponent<GUIContain>().ContainY(m_menu.GetHeightApprox());
    }
    
    private IEnumerator SaveAndQuit()
    {
        // Waits for the level save and quit to finish before removing this popup.
        yield return SystemMain.SaveAndQuitLevel();

        Singleton<SystemMenu>.Get.HideModalPopup(gameObject);
    }
}
