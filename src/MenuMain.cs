/*
 * Drives the main menu through a MenuStateMachine: title screen, primary-user capture, save
 * loading, and then the menu, the tutorial or the outro. Start registers the state delegates and
 * may jump to "Library" or traverse to "Cyleria". In the title states, a press of Action, Start or
 * Alt from any controller except the mouse, or Escape, claims the primary user for that
 * controller. That press runs CoroutineLoadGamePrimaryUser, which loads the save if needed and
 * then goes to the menu or the tutorial. In cabinet mode with the menu hidden, it queues "Outro"
 * instead. TitleLoop also counts toward attract mode.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class MenuMain : MonoBehaviour
{
	[SerializeField]
	private MenuTextMenu	m_menuMain				= null;
	[SerializeField]
	private MenuPrimaryUser	m_menuPrimaryUser		= null;
	[SerializeField]
	private float			m_attractModeDelay		= 10.0f;
    [SerializeField]
    private GameObject m_loadingDialog = null;

	private MenuStateMachine	m_states				= null;
	private float				m_attractModeTimer		= 0.0f;
	/// <summary>
	/// Cleared by Escape during TitleIntro or TitleLoop and set again only in OnEnable's cabinet
	/// branch. While false, a fresh load goes to the menu instead of straight to "Outro".
	/// </summary>
	private bool				m_cabinetSkipMenu		= true;

    private void OnEnable()
	{
		m_states = GetComponent<MenuStateMachine>();

        // Returning from a pause leaves the current state untouched.
        if ( SystemTime.Unpausing )
			return;

		// When re-enabled after finishing, the menu restarts at the title if cabinet mode hides
		// the menu, and at the menu intro otherwise.
		if ( m_states.GetStateName() == "Finished" )
		{
			if ( SystemInput.GetCabinetMode() && SystemMenu.GetCabinetModeMenuHide() )
			{
				m_cabinetSkipMenu = true;
				m_states.SetState( "TitleIntro" );
			}
			else
			{
				m_states.SetState( "MenuIntro" );
			}
		}
    }

    private void Start()
	{
		m_states = GetComponent<MenuStateMachine>();

		m_states.SetDelegateOnEnterState( OnEnterState );
		m_states.SetDelegateUpdateState( OnUpdateState );
		m_states.SetDelegateOnExitState( OnExitState );

	    // The library skip takes priority over the splash-screen check. Otherwise the state
	    // machine stays in its initial state.
	    if ( SystemMenu.GetShouldMainMenuSkipToLibrary() )
	    {
	        m_states.SetState("Library");
        }
		else if ( SystemMenu.GetSeenSplashScreens() )
		{
			m_states.TraverseToState("Cyleria");
		}

	    m_menuMain.RegisterInitCallback( UpdateLibraryItem );
	}

	private void OnDestroy()
	{
		if ( m_menuMain != null )
			m_menuMain.UnregisterInitCallback( this );
	}

    private void Update()
	{
		if ( Singleton<SystemUsers>.Get.IsPlatformSigningIn() || m_menuPrimaryUser.gameObject.activeInHierarchy )
			return;
	}

    private void MsgStart()
	{
		// From the menu the tutorial uses the shorter music stop and fade (fromTitle false).
		if ( SystemTutorial.GetShouldStartTutorial() )
			StartTutorialGame( false );
		else
			m_states.SetState( "Outro" );
	}

	private void MsgLibrary()
	{
		m_states.SetState( "Library" );
	}

	private void MsgOptions()
	{
		m_states.SetState( "Options" );
	}

	private void MsgCredits()
	{
		m_states.SetState( "Credits" );
	}

    private void MsgQuit()
	{
		Application.Quit();
	}

	private void OnEnterState( int oldStateId, string oldState )
	{
        switch ( m_states.GetStateName() )
        {
        case "Cyleria":
            SystemMenu.OnSeenSplashScreens();
            break;
        case "TitleLoop":
			// Entering TitleLoop restarts the attract-mode countdown and hides any loading dialog
			// shown by TitleLoad.
			m_attractModeTimer = 0.0f;
			m_loadingDialog.gameObject.SetActive(false);
			break;
        case "TitleLoad":
            if (Constants.Platform == ePlatform.XBOne || Constants.Platform == ePlatform.PS4)
                m_loadingDialog.gameObject.SetActive(true);

            UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();
			if ( primaryUser )
				Singleton<SystemUsers>.Get.SetPresence( primaryUser.GetUid(), "MENUS" );
			break;

		case "MenuIntro":
			UpdateLibraryItem();
			break;

		case "MenuLoop":
			UpdateLibraryItem();
			break;
        }
    }

	private void OnUpdateState( int stateId, string state )
	{
        switch ( state )
        {
		case "TitleIntro":
            if ( Input.GetKeyDown(KeyCode.Escape) )
				m_cabinetSkipMenu = false;
			
			CheckPrimaryUserButtonPress();
			break;
        
		case "TitleLoop":
            if ( Input.GetKeyDown(KeyCode.Escape) )
				m_cabinetSkipMenu = false;
			
			CheckPrimaryUserButtonPress();

			// The timer is still zero only on the first update after entering TitleLoop. So a soak
			// test can start at most once per entry, when Random.value is above 0.25.
			if ( m_attractModeTimer <= 0.0f && SystemDebug.GetSoakTest() && Random.value > 0.25f )
			{
				StartCoroutine( CoroutineStartSoakTest() );
			}

			m_attractModeTimer += Time.deltaTime;

            // With a delay of 10, attract mode starts once about 10 seconds have passed in
            // TitleLoop without a press. Users are reset first.
            if ( m_attractModeTimer > m_attractModeDelay )
			{
                Singleton<SystemUsers>.Get.Reset();

				SystemMenu.StartAttractMode();
			}
			break;
        }
    }
    
    private void OnExitState( int newStateId, string newState )
	{

    }

    private void UpdateLibraryItem()
	{
		MenuItemLibrary menu = GetComponentInChildren<MenuItemLibrary>();
		if ( menu != null )
		{
			SystemLibrary.UpdateHasNewEntries();
			menu.SetNew( SystemLibrary.HasNewEntries( string.Empty ) );
		}
	}

	/// <summary>
	/// Each later InputDown runs only if the earlier ones found nothing, so id keeps the controller
	/// of the first match. Mouse presses are discarded. Escape counts as a press from Keyboard1.
	/// </summary>
	private bool CheckPrimaryUserButtonPress()
	{
		eController id = eController.None;

		bool anyButtonPressed = SystemInput.InputDown( eInput.Action, out id );
		anyButtonPressed = anyButtonPressed ? anyButtonPressed : SystemInput.InputDown( eInput.Start, out id );
		anyButtonPressed = anyButtonPressed ? anyButtonPressed : SystemInput.InputDown( eInput.Alt, out id );
		anyButtonPressed = ( anyButtonPressed && ( id == eController.Mouse ) ) ? false : anyButtonPressed;

		if ( !anyButtonPressed && Input.GetKeyDown( KeyCode.Escape ) )
		{
			anyButtonPressed = true;
			id = eController.Keyboard1;
		}
		
		if ( anyButtonPressed )
		{
            UserData user = Singleton<SystemUsers>.Get.GetPrimaryUser();
			// An existing primary user is reused, but its controller is replaced by the one just
			// pressed.
			if ( !user )
			{
                user = Singleton<SystemUsers>.Get.AddUser( id );
				user.SetPrimaryUser( true );
			}
			user.SetAssignedControllerId( id );

			StartCoroutine( CoroutineLoadGamePrimaryUser() );
			return true;
		}
		return false;
	}
	
	private void OnPrimaryUserSignedIn( SystemUsers.PlatformSignInResult result, string userId )
	{
		// Both success results go on to loading. Any other result returns to TitleLoop if that
		// state exists.
		if ( result == SystemUsers.PlatformSignInResult.SuccessChanged || result == SystemUsers.PlatformSignInResult.SuccessUnchanged )
		{
			StartCoroutine( CoroutineLoadGamePrimaryUser() );
		}
		else
		{
            m_states.SetStateIfFound( "TitleLoop" );
		}
    }

	private void OnPrimaryUserChanged( SystemUsers.PlatformSignInResult result, string userId )
	{
		// Only a changed user reloads the menu scene. An unchanged success does nothing.
		if ( result == SystemUsers.PlatformSignInResult.SuccessChanged )
		{
            SceneManager.LoadScene( "SceneMenuMain" );
        }
    }

	private IEnumerator CoroutineLoadGamePrimaryUser()
	{
		bool progressToNextState = true;

		UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();

		// A user that is already loaded skips TitleLoad and the save load and goes straight to
		// TitleLoop.
		if ( primaryUser.GetState() == UserData.State.NotLoaded )
		{
            m_states.SetStateIfFound( "TitleLoad" );

			yield return Singleton<SystemSave>.Get.Load( primaryUser );
			yield return Singleton<SystemMain>.Get.CheckCabinetMode();

            // Cabinet mode with the menu hidden, and no Escape on the title, skips the menu and
            // queues "Outro".
            if ( SystemInput.GetCabinetMode() && SystemMenu.GetCabinetModeMenuHide() && m_cabinetSkipMenu )
			{
                m_states.QueueState( "Outro" );
				progressToNextState = false;
			}
		}

        if ( progressToNextState )
        {
            m_states.SetStateIfFound("TitleLoop");

            if (SystemTutorial.GetShouldStartTutorial())
            {
                StartTutorialGame(true);
            }
            else
            {
                m_states.SetStateIfFound("MenuIntro");
            }
        }
    }

	/// <summary>
	/// Gives the primary user's controller a player named "PLR" and confirms the players. The
	/// tutorial starts even when there is no user and an error is logged. The title path stops the
	/// music over 2 s with a 1 s fade. The menu path uses 1.5 s and 0.5 s.
	/// </summary>
	private void StartTutorialGame( bool fromTitle )
	{
		UserData user = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if ( user != null && user.GetAssignedControllerId() != eController.None )
		{
			int playerId = Singleton<SystemPlayers>.Get.AssignPlayer( user.GetAssignedControllerId() );
			SystemPlayers.GetPlayer( playerId ).SetName( "PLR" );
			Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
		}
		else
		{
			Debug.LogError( "Tried to launch tutorial with no primary user" );
		}
		SystemTutorial.StartTutorial();

		if ( fromTitle )
		{
			m_states.SetStateIfFound( "TitleToTutorial" );
			SystemAudio.StopMusic( 2.0f );
			SystemMenu.FadeOutAndLoadGameScene( 1.0f );
		}
		else
		{
			m_states.SetStateIfFound( "MenuToTutorial" );
			SystemAudio.StopMusic( 1.5f );
			SystemMenu.FadeOutAndLoadGameScene( 0.5f );
		}
	}

	/// <summary>
	/// Builds a primary user with no controller if none exists, loads its save if needed, and then
	/// acts as if Start were chosen. If the tutorial is due and the user's controller is None,
	/// StartTutorialGame logs its error.
	/// </summary>
	private IEnumerator CoroutineStartSoakTest()
	{
		UserData user = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if ( !user )
		{
			user = Singleton<SystemUsers>.Get.AddUser( eController.None );
			user.SetPrimaryUser( true );
		}
	
		if ( user.GetState() == UserData.State.NotLoaded )
			yield return Singleton<SystemSave>.Get.Load( user );
		
		MsgStart();
	}
}
