/*
 * Drives the options screen: it spawns a text menu plus keyboard and cabinet sub-menus as
 * children, keeps each item's label in sync with audio, display and game settings, and changes
 * those settings when the Msg handlers run. A MenuStateMachine on the same object calls
 * OnEnterState to show one of the three menus for the Options, Keyboard and Cabinet states, and
 * calls UpdateState to return to Options once a sub-menu reaches its Back state. Display changes
 * are staged in fields (monitor, resolution index, fullscreen) and applied only by MsgRes.
 * InitMenuText is the shared refresh and runs from OnEnable, from Start and from a delayed Invoke
 * after a monitor switch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuOptions : MonoBehaviour  
{
    /// <summary>
    /// Offset from this transform at which all three spawned menus are placed; z is forced to 0
    /// when spawning.
    /// </summary>
    [SerializeField]  private Vector2 m_menuOffset = Vector2.zero;
    /// <summary>
    /// Prefabs spawned once by InitMenuText; the keyboard and cabinet ones are spawned only outside
    /// game levels.
    /// </summary>
    [SerializeField]  private MenuTextMenu m_prefabMenuOptions;
    [SerializeField]  private MenuStateMachine m_prefabMenuKeyboard;
    [SerializeField]  private MenuStateMachine m_prefabMenuCabinet;

    [SerializeField]  private GameObject m_prefabSafeZoneEffect;

    /// <summary>
    /// The numeric value of each entry is the item index passed to SetItemString. The raw numbers
    /// given to SetItemVisible use the same numbering: 4 ReplayTutorial, 5 ResetControls, 6
    /// Keyboard, 7 Cabinet and 17 Flicker.
    /// </summary>
    private enum eMenuItems
    {
        Back = 0,
        Sound,
        Music,
        Tutorial,
        ReplayTutorial,
        ResetControls,
        Keyboard,
        Cabinet,
        TitleRes,
        Monitor, 
        Resolution,
        Fullscreen,
        Apply,
        TitleAdvanced,
        Vsync,
        SafeZone,
        Screenshake,
        Flicker,
        EasterEggs,
        RunInBackground,
        Vibration = -1
    }

    private MenuStateMachine m_state;
    /// <summary>
    /// Index into Screen.resolutions that is selected in the menu; MsgResLeft and MsgResRight move
    /// it, and only MsgRes applies it.
    /// </summary>
    private int m_currentRes = 0;
    /// <summary>
    /// Staged fullscreen flag. MsgFullscreen toggles it and MsgRes passes it to
    /// Screen.SetResolution; on PC, InitMenuText reloads it from Screen.fullScreen.
    /// </summary>
    private bool m_fullScreen = true;
    /// <summary>
    /// Index into Display.displays, where 0 is labelled as the primary display; MsgRes stores it
    /// under PLAYERPREFS_MONITOR when the monitor changes.
    /// </summary>
    private int m_monitor = 0;

    /// <summary>
    /// Created from the prefab the first time the safe zone value is adjusted, then reused on later
    /// adjustments.
    /// </summary>
    private GameObject m_safeZoneEffect;
    static readonly string PLAYERPREFS_MONITOR = "UnitySelectMonitor";

    private MenuTextMenu m_menuOptions;
    private MenuStateMachine m_menuKeyboard;
    private MenuStateMachine m_menuCabinet;

    /// <summary>
    /// Registers the state callbacks, then waits for the end of the frame before refreshing. On the
    /// first enable OnEnable has already run InitMenuText, so the null checks there mean this call
    /// refreshes labels without spawning more menus.
    /// </summary>
    IEnumerator Start()
    {
        m_state = GetComponent<MenuStateMachine>();
        m_state.SetDelegateOnEnterState(new MenuStateMachine.DelegateOnEnterState(OnEnterState));
        m_state.SetDelegateUpdateState(new MenuStateMachine.DelegateUpdateState(UpdateState));

        yield return new WaitForEndOfFrame();
        
        InitMenuText();
    }

    private void OnEnable()
    {
        // Re-enabling while the game is coming out of pause leaves the labels and spawned menus as
        // they are.
        if( SystemTime.Unpausing )
        {
            return;
        }
        InitMenuText();
    }

    private void Update()
    {
        // In cabinet mode, Escape reapplies the same visibility rules as the end of InitMenuText;
        // because cabinet mode is on here, items 5 and 6 always end up hidden.
        if( SystemInput.GetCabinetMode() )
        {
            if( Input.GetKeyDown(KeyCode.Escape) )
            {
                m_menuOptions.SetItemVisible( 4, !SystemMain.GetIsGameLevel() );
                m_menuOptions.SetItemVisible( 5, !SystemMain.GetIsGameLevel() && !SystemInput.GetCabinetMode() );
                m_menuOptions.SetItemVisible( 6, !SystemMain.GetIsGameLevel() && !SystemInput.GetCabinetMode() );
                m_menuOptions.SetItemVisible( 7, !SystemMain.GetIsGameLevel() );
                m_menuOptions.SetItemVisible( 17, !SystemMain.GetIsGameLevel() );
            }
        }
    }

    /// <summary>
    /// Reads the new state name from m_state rather than using the old name passed in. Each
    /// sub-menu reference is null-checked because in game levels the keyboard and cabinet menus are
    /// never spawned.
    /// </summary>
    private void OnEnterState( int _oldStateId, string _oldStateName )
    {
        switch( m_state.GetStateName() )
        {
            case "Options":
                {
                    if( m_menuOptions != null )
                    {
                        m_menuOptions.gameObject.SetActive( true );
                    }
                    if( m_menuKeyboard != null )
                    {
                        m_menuKeyboard.gameObject.SetActive( false );
                    }
                    if( m_menuCabinet != null )
                    {
                        m_menuCabinet.gameObject.SetActive( false );
                    }
                    break;
                }
            case "Keyboard":
                {
                    if( m_menuOptions != null )
                    {
                        m_menuOptions.gameObject.SetActive( false );
                    }
                    if( m_menuKeyboard != null )
                    {
                        m_menuKeyboard.gameObject.SetActive( true );
                    }
                    if( m_menuCabinet != null )
                    {
                        m_menuCabinet.gameObject.SetActive( false );
                    }
                    break;
                }
            case "Cabinet":
                {
                    if( m_menuOptions != null )
                    {
                        m_menuOptions.gameObject.SetActive( false );
                    }
                    if( m_menuKeyboard != null )
                    {
                        m_menuKeyboard.gameObject.SetActive( false );
                    }
                    if( m_menuCabinet != null )
                    {
                        m_menuCabinet.gameObject.SetActive( true );
                    }
                    break;
                }
            // Entering Back makes SystemSave save all users, so leaving the screen through MsgBack
            // triggers the save.
            case "Back":
                {
                    Singleton<SystemSave>.Get.SaveAllUsers();
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Polled while a state is active. The sub-menu is reset to state 0 before returning to
    /// Options; if it stayed in Back, the next entry into Keyboard or Cabinet would bounce straight
    /// back to Options on the first update.
    /// </summary>
    private void UpdateState( int _stateId, string _stateName )
    {
        switch( _stateName )
        {
            case "Keyboard":
                {
                    if( m_menuKeyboard != null )
                    {
                        if( m_menuKeyboard.GetStateName() == "Back" )
                        {
                            m_menuKeyboard.SetState( 0 );
                            m_state.SetState( "Options" );
                        }
                    }
                    break;
                }
            case "Cabinet":
                {
                    if( m_menuCabinet != null )
                    {
                        if( m_menuCabinet.GetStateName() == "Back" )
                        {
                            m_menuCabinet.SetState( 0 );
                            m_state.SetState( "Options" );
                        }
                    }
                    break;
                }
            default:
                break;
        }
    }
    
    private void MsgSoundLeft()
    {
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Sound );
        // Volume moves in steps of 0.05 and is clamped to 0..1. For example, 0.97 + 0.05 = 1.02 is
        // stored as 1.0 and labelled 100.
        volume -= 0.05f;
        volume = Mathf.Clamp01( volume );
        SystemAudio.SetVolume( AudioCue.eAudioType.Sound, volume );
        SetItemTextSound();
    }
    
    private void MsgSoundRight()
    {
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Sound );
        volume += 0.05f;
        volume = Mathf.Clamp01( volume );
        SystemAudio.SetVolume( AudioCue.eAudioType.Sound, volume );
        SetItemTextSound();
    }
    
    private void MsgMusicLeft()
    {
        // Uses the same step and clamp as the sound handlers, applied to the music channel.
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Music );
        volume -= 0.05f;
        volume = Mathf.Clamp01( volume );
        SystemAudio.SetVolume( AudioCue.eAudioType.Music, volume );
        SetItemTextMusic();
    }
    
    private void MsgMusicRight()
    {
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Music );
        volume += 0.05f;
        volume = Mathf.Clamp01( volume );
        SystemAudio.SetVolume( AudioCue.eAudioType.Music, volume );
        SetItemTextMusic();
    }
  
    private void MsgSafeZoneLeft()
    {
        // The safe zone multiplier uses the same 0.05 step and 0..1 clamp as volume.
        float value = SystemMenu.GetSafeZoneMultiplier();
        value -= 0.05f;
        value = Mathf.Clamp01(value);
        SystemMenu.SetSafeZoneMultiplier(value);
        SetItemTextSafeZone();

        // The null check on m_safeZoneEffect stops later presses from spawning more copies of the
        // preview effect.
        if(m_safeZoneEffect == null && m_prefabSafeZoneEffect != null)
        {
            m_safeZoneEffect = Object.Instantiate(m_prefabSafeZoneEffect) as GameObject;
        }
    }
    
    private void MsgSafeZoneRight()
    {
        float value = SystemMenu.GetSafeZoneMultiplier();
        value += 0.05f;
        value = Mathf.Clamp01(value);
        SystemMenu.SetSafeZoneMultiplier(value);
        SetItemTextSafeZone();

        if(m_safeZoneEffect == null && m_prefabSafeZoneEffect != null)
        {
            m_safeZoneEffect = Object.Instantiate(m_prefabSafeZoneEffect) as GameObject;
        }
    }
    
    private void MsgScreenshakeLeft()
    {
        float value = SystemMenu.GetScreenshakeMultiplier();
        // Uses a coarser 0.1 step. For example, 0.05 - 0.1 = -0.05 clamps to 0 and is labelled 0.
        value -= 0.1f;
        value = Mathf.Clamp01(value);
        SystemMenu.SetScreenshakeMultiplier(value);
        SetItemTextScreenshake();
    }
    
    private void MsgScreenshakeRight()
    {
        float value = SystemMenu.GetScreenshakeMultiplier();
        value += 0.1f;
        value = Mathf.Clamp01(value);
        SystemMenu.SetScreenshakeMultiplier(value);
        SetItemTextScreenshake();
    }

    /// <summary>
    /// Entering Back triggers the save in OnEnterState.
    /// </summary>
    private void MsgBack()
    {
        m_state.SetState( "Back" );
    }
    
    /// <summary>
    /// Only flips the staged flag; the screen mode changes when MsgRes applies it. The label is
    /// refreshed at the end of the frame.
    /// </summary>
    private void MsgFullscreen()
    {
        m_fullScreen = !m_fullScreen;
        StartCoroutine(CoroutineFullscreenChange());
    }
    
    IEnumerator CoroutineFullscreenChange()
    {
        yield return new WaitForEndOfFrame();
        
        SetItemTextFullscreen();
    }

    private void MsgTutorial()
    {
        SystemMenu.ToggleTuteTipsEnabled();
        SetItemTextTutorial();
    }

    private void MsgReplayTutorial()
    {
        // The label reads SystemTutorial.GetShouldStartTutorial, so the text shows whatever state
        // this toggle leaves there.
        SystemMenu.ToggleReplayTutorial();
        SetItemTextReplayTutorial();
    }

    private void MsgBackground()
    {
        SystemMenu.ToggleRunInBackground();
        SetItemTextRunInBackground();
    }

    private void MsgVibration()
    {
        SystemInput.SetVibrationEnabled(!SystemInput.GetVibrationEnabled());
        SetItemTextVibration();
    }
    
    private void MsgResetControls()
    {
        // Resets bindings without refreshing any label.
        Singleton<SystemInput>.Get.ResetBindings();
    }

    private void MsgVSync()
    {
        // Flips between quality levels 0 and 1, and the label treats level 0 as VSync off and any
        // other level as on. For example, from level 3 the new level is 0 and the label becomes
        // OFF once the end-of-frame refresh runs.
        int qualityValue = QualitySettings.GetQualityLevel() == 0 ? 1 : 0 ;
        QualitySettings.SetQualityLevel( qualityValue, true );

        StartCoroutine(CoroutineQualityChange());
        
    }
    
    IEnumerator CoroutineQualityChange()
    {
        yield return new WaitForEndOfFrame();

        SetItemTextVSync();
    }
    
    private void MsgResLeft()
    {
        // Stops at index 0; the label is refreshed even when the index does not move.
        if( m_currentRes > 0 )
        {
            --m_currentRes;
        }
        OnResChange();
    }
    
    private void MsgResRight()
    {
        // The upper bound is the last resolution, so with 5 entries the index stops at 4.
        if( m_currentRes < Screen.resolutions.Length-1 )
        {
            ++m_currentRes;
        }
        OnResChange();
    }

    private void OnResChange()
    {
        SetItemTextResolution();
    }

  
    private void MsgMonitorLeft()
    {
        if( m_monitor > 0 )
        {
            --m_monitor;
        }
        SetItemTextMonitor();
    }
  
    private void MsgMonitorRight()
    {
        // Capped at the last display index; this only changes the staged index until MsgRes runs.
        int max_monitors = Display.displays.Length-1;
        if( m_monitor < max_monitors )
        {
            ++m_monitor;
        }
        SetItemTextMonitor();
    }
    
    /// <summary>
    /// Applies the staged display settings. A monitor change takes priority: the new index is
    /// saved, the resolution is reset for the current mode, the menu is refreshed after a delay,
    /// and the staged resolution index is not applied on this call. Otherwise the staged resolution
    /// and fullscreen flag are applied.
    /// </summary>
    private void MsgRes()
    {
        Resolution r;
        if( ExtentionMethods.IsIndexValid(Display.displays, m_monitor) )
        {
            Display d = Display.displays[m_monitor];
            // Using m_monitor as the default means that when nothing is stored the value reads as
            // unchanged, so the monitor branch is skipped.
            if( d != null && PlayerPrefs.GetInt(PLAYERPREFS_MONITOR, m_monitor) != m_monitor) 
            {
                PlayerPrefs.SetInt(PLAYERPREFS_MONITOR, m_monitor);
                if( Screen.fullScreen )
                {
                    // Changed monitors while in full screen - we need to set the resolution to be full screen again 
                    // but to the new width/height.
                    int width = d.systemWidth;
                    int height = d.systemHeight;
                    Screen.SetResolution( width, height, true );
                }
                else
                {
                    // switching to windowed mode - do nothing, resolution settings should work.
                    Screen.SetResolution( Screen.width, Screen.height, false );
                }
                Invoke("InitMenuText", 1.0f+0.01f);//1 second limit on setting resolution (yes its dumb, but it's the only way to get the call back...)
                return; // early out we are on different monitor - we've done all we need to do.
            }
        }

        // Reached when the monitor is unchanged. For example, an index of 2 applies
        // Screen.resolutions[2] with the staged fullscreen flag.
        if( ExtentionMethods.IsIndexValid(Screen.resolutions, m_currentRes) )
        {
            r = Screen.resolutions[ m_currentRes ];
            Screen.SetResolution( r.width, r.height, m_fullScreen );
        }
    }
    
    private void MsgKeyboard()
    {
        // Queued rather than set directly; OnEnterState shows the keyboard sub-menu when the state
        // is entered.
        m_state.QueueState( "Keyboard" );
    }

    private void MsgCabinet()
    {
        m_state.QueueState( "Cabinet" );
    }

    private void MsgFlicker()
    {
        SystemMenu.SetReducedFlicker( !SystemMenu.GetReducedFlicker() );
        SetItemTextFlicker();
    }

    private void MsgEasterEggs()
    {
        SystemMenu.SetEasterEggsEnabled( !SystemMenu.GetEasterEggsEnabled() );
        SetItemTextEasterEggs();
    }

    /// <summary>
    /// Spawns the menus once and refreshes every label from the current settings. Only the options
    /// menu gets this object's layer and owner; the sub-menus are spawned inactive and are shown by
    /// OnEnterState.
    /// </summary>
    private void InitMenuText()
    {
        if( m_menuOptions == null )
        {
            GameObject newGameObject = ExtentionsMethodsPool.Spawn(m_prefabMenuOptions.gameObject, transform.position + m_menuOffset.WithZ(0.0f), Quaternion.identity, transform);
            if(newGameObject != null)
            {
                newGameObject.layer = gameObject.layer; //need to set the layers of the child gui items for screen space camera (rendering) to pick them up.
                m_menuOptions = newGameObject.GetComponent<MenuTextMenu>();
                if(m_menuOptions)
                {
                    m_menuOptions.SetOwner(gameObject);//things like preferences/options are the same across players
                }
            }
        }
        
        // Not spawned in game levels, which is why OnEnterState and UpdateState null-check these
        // references.
        if( m_menuKeyboard == null && !SystemMain.GetIsGameLevel() )
        {
            GameObject newGameObject = ExtentionsMethodsPool.Spawn(m_prefabMenuKeyboard.gameObject, transform.position + m_menuOffset.WithZ(0.0f), Quaternion.identity, transform);
            if(newGameObject != null)
            {
                m_menuKeyboard = newGameObject.GetComponent<MenuStateMachine>();
                m_menuKeyboard.gameObject.SetActive(false);
            }
        }
        
        if( m_menuCabinet == null && !SystemMain.GetIsGameLevel() )
        {
            GameObject newGameObject = ExtentionsMethodsPool.Spawn(m_prefabMenuCabinet.gameObject, transform.position + m_menuOffset.WithZ(0.0f), Quaternion.identity, transform);
            if(newGameObject != null)
            {
                m_menuCabinet = newGameObject.GetComponent<MenuStateMachine>();
                m_menuCabinet.gameObject.SetActive(false);
            }
        }

        SetItemTextSound();
        SetItemTextMusic();
        SetItemTextSafeZone();
        SetItemTextScreenshake();
        SetItemTextTutorial();
        SetItemTextReplayTutorial();
        SetItemTextRunInBackground();
        SetItemTextKeyboardSharing();
        SetItemTextFlicker();
        SetItemTextEasterEggs();
        SetItemTextVibration();
        SetItemTextMonitor();
        // On PC only, the staged monitor, resolution and fullscreen values are reloaded from the
        // saved preference and the current screen, so the display labels start from the live
        // state.
        if( Constants.Platform == ePlatform.PC )
        {
            m_monitor = PlayerPrefs.GetInt( PLAYERPREFS_MONITOR, m_monitor);
            // The local named screenHeight holds Screen.width and screenWidth holds Screen.height,
            // so the loop compares width with width and height with height.
            float screenHeight = Screen.width;
            float screenWidth = Screen.height;
            // Defaults to the last entry when no listed resolution matches the current size. For
            // example, a 1280x720 window that is not in the list selects the last index.
            m_currentRes = Screen.resolutions.Length-1;
            for( int i = 0 ; i < Screen.resolutions.Length; ++i )
            {
                if( Screen.resolutions[ i ].width == screenHeight && Screen.resolutions[ i ].height == screenWidth )
                {
                    m_currentRes = i;
                    break;
                }
            }
            
            m_fullScreen = Screen.fullScreen;
            
            SetItemTextFullscreen();
            SetItemTextVSync();
            SetItemTextResolution();
        }
        
        // Replay tutorial, flicker and cabinet items are shown only outside game levels; reset
        // controls and keyboard also require cabinet mode to be off.
        m_menuOptions.SetItemVisible(4, !SystemMain.GetIsGameLevel());
        m_menuOptions.SetItemVisible(17, !SystemMain.GetIsGameLevel());
        m_menuOptions.SetItemVisible(5, !SystemMain.GetIsGameLevel() && !SystemInput.GetCabinetMode());
        m_menuOptions.SetItemVisible(6, !SystemMain.GetIsGameLevel() && !SystemInput.GetCabinetMode());
        m_menuOptions.SetItemVisible(7, !SystemMain.GetIsGameLevel());
    }
      
    private void SetItemTextSound()
    {
        // Values are shown as rounded percentages, so a volume of 0.449 is printed as 45.
        m_menuOptions.SetItemString( (int)eMenuItems.Sound, "< SOUND: " + Mathf.RoundToInt(SystemAudio.GetVolume( AudioCue.eAudioType.Sound )*100.0f) + " >" );
    }

    private void SetItemTextMusic()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Music, "< MUSIC: " + Mathf.RoundToInt(SystemAudio.GetVolume( AudioCue.eAudioType.Music )*100.0f) + " >" );
    }

    private void SetItemTextSafeZone()
    { 
        m_menuOptions.SetItemString( (int)eMenuItems.SafeZone, "< TV SAFE ZONE: " + Mathf.RoundToInt(SystemMenu.GetSafeZoneMultiplier()*100.0f) + " >" );
    }
    
    private void SetItemTextScreenshake()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Screenshake, "< SCREENSHAKE: " + Mathf.RoundToInt(SystemMenu.GetScreenshakeMultiplier()*100.0f) + " >" );
    }

    private void SetItemTextTutorial()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Tutorial, "Game Tips: " + (SystemMenu.GetTuteTipsEnabled() ? "ON" : "OFF") );
    }
      
    private void SetItemTextReplayTutorial()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.ReplayTutorial, "Replay Tutorial: " + (SystemTutorial.GetShouldStartTutorial() ? "ON" : "OFF") );
    }

    private void SetItemTextRunInBackground()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.RunInBackground, "Run In Background: " + (SystemMenu.GetRunInBackground() ? "ON" : "OFF") );
    }

    private void SetItemTextKeyboardSharing()
    {
    }
    
    private void SetItemTextVibration()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Vibration, "Vibration: " + (SystemInput.GetVibrationEnabled() ? "ON" : "OFF") );
    }

    private void SetItemTextVSync()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Vsync, "VSync: " + (QualitySettings.GetQualityLevel() == 0 ? "OFF" : "ON") );
    }
    
    private void SetItemTextFullscreen()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Fullscreen, "Fullscreen: " + (m_fullScreen ? "ON" : "OFF") );
    }
    
    private void SetItemTextResolution()
    {
        // Reads Screen.resolutions at the staged index, so the label shows the selection before
        // MsgRes applies it.
        Resolution r = Screen.resolutions[m_currentRes];
        
        m_menuOptions.SetItemString( (int)eMenuItems.Resolution, "< " + r.width + " x " + r.height + " >" );
    }
    
    private void SetItemTextMonitor()
    {
        // Index 0 is labelled Primary and any other display shows its index, so 2 gives "Secondary
        // 2".
        if( m_monitor == 0 )
        {
            m_menuOptions.SetItemString( (int)eMenuItems.Monitor, "< Display: Primary >" );
        }
        else
        {
            m_menuOptions.SetItemString( (int)eMenuItems.Monitor, "< Display: Secondary " + m_monitor + " >" );
        }
    }

    private void SetItemTextFlicker()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.Flicker, "Reduced Flicker: " + (SystemMenu.GetReducedFlicker() ? "ON" : "OFF") );
    }

    private void SetItemTextEasterEggs()
    {
        m_menuOptions.SetItemString( (int)eMenuItems.EasterEggs, "Easter Eggs: " + (SystemMenu.GetEasterEggsEnabled() ? "ON" : "OFF") );
    }
}
