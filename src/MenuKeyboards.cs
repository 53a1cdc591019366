/*
 * Runs the keyboards options page, where each of four Keys rows binds or clears one of the
 * consecutive controllers Keyboard1 to Keyboard4, and Reset clears all four. Binding is handed to
 * MenuInputBinding and the state machine is queued to "Bind". The completion callback queues
 * "Options" and refreshes the labels. InitMenuText labels each row "Bind Keys n" or "Reset Keys n"
 * depending on whether that keyboard has a binding. It runs on enable, one frame after Start,
 * through the menu's init callback and after every change.
 */
using System.Collections;

using UnityEngine;

public class MenuKeyboards : MonoBehaviour
{
	[SerializeField]
	private	MenuTextMenu			m_menuOptions			= null;
	[SerializeField]
	private MenuInputBinding		m_menuInputBind			= null;

	private MenuStateMachine	m_state				= null;

	/// <summary>
	/// Keys1 to Keys4 are consecutive, so Keys1 + i addresses the row for keyboard i.
	/// </summary>
	private enum eMenuItems
	{
		Back,

		Reset,
		Bind,

		Keys1,
		Keys2,
		Keys3,
		Keys4
	}
	
	private IEnumerator Start()
	{
		m_state = GetComponent<MenuStateMachine>();
		m_state.SetDelegateOnEnterState( OnEnterState );
		m_state.SetDelegateUpdateState( UpdateState );

		yield return new WaitForEndOfFrame();
		InitMenuText();
	}

	private void OnEnable()
	{
		InitMenuText();

		m_menuOptions.RegisterInitCallback( InitMenuText );
	}

	private void OnDisable()
	{
		m_menuOptions.UnregisterInitCallback( this );
	}

	private void Update()
	{ }

	private void OnEnterState( int oldStateId, string oldStateName )
	{ }

	private void UpdateState( int stateId, string stateName )
	{ }

	private void MsgBack()
	{
		m_state.SetState( "Back" );
	}

	private void MsgReset()
	{
		Singleton<SystemInput>.Get.ResetBindings( eController.Keyboard1 );
		Singleton<SystemInput>.Get.ResetBindings( eController.Keyboard2 );
		Singleton<SystemInput>.Get.ResetBindings( eController.Keyboard3 );
		Singleton<SystemInput>.Get.ResetBindings( eController.Keyboard4 );
		
		InitMenuText();
	}

	private void MsgKeys1()
	{
		OnKeysSelected( 0 );
	}

	private void MsgKeys2()
	{
		OnKeysSelected( 1 );
	}

	private void MsgKeys3()
	{
		OnKeysSelected( 2 );
	}

	private void MsgKeys4()
	{
		OnKeysSelected( 3 );
	}

	private void OnKeysSelected( int i )
	{
		// Relies on Keyboard1 to Keyboard4 being consecutive in eController. For example, i = 2
		// gives Keyboard1 + 2, the third keyboard.
		eController id = (eController)( (int)eController.Keyboard1 + i );
			
		// A row whose keyboard already has a binding works as a reset. It clears the binding and
		// relabels the row at once, staying in the current state.
		if ( Singleton<SystemInput>.Get.GetControllerHasBinding( id ) )
		{
			Singleton<SystemInput>.Get.ResetBindings( id );
			InitMenuText();
		}
		else
		{
			m_menuInputBind.StartBinding( id, ActionOnBindingComplete );
			m_state.QueueState( "Bind" );
		}
	}

	private void ActionOnBindingComplete()
	{
		m_state.QueueState( "Options" );
		InitMenuText();
	}

	private void InitMenuText()
	{
		for ( int i = 0; i < 4; ++i )
			SetItemTextKeys( i );
	}

	private void SetItemTextKeys( int i )
	{
		// The label number is 1-based: i = 0 writes "Keys 1" on row Keys1, which is index 3.
		if ( Singleton<SystemInput>.Get.GetControllerHasBinding( (eController)( (int)eController.Keyboard1 + i ) ) )
			m_menuOptions.SetItemString( (int)eMenuItems.Keys1 + i, "Reset Keys " + ( i + 1 ) );
		else
			m_menuOptions.SetItemString( (int)eMenuItems.Keys1 + i, "Bind Keys " + ( i + 1 ) );
	}
}
