/*
 * Runs the cabinet-mode options page, where toggle rows flip global input and menu settings and
 * Keys rows start a binding session. A Keys row switches the menu state machine to "Bind", and the
 * binding callback queues "Options" again. InitMenuText rebuilds the labels from the current
 * settings. It runs on enable, one frame after Start, through the menu's init callback, after each
 * toggle and after each binding. With cabinet mode off, every row from index 2 up is hidden.
 */
using System.Collections;

using UnityEngine;

public class MenuCabinet : MonoBehaviour
{
	[SerializeField]
	private	MenuTextMenu			m_menuOptions			= null;
	[SerializeField]
	private MenuInputBinding		m_menuInputBind			= null;

	private MenuStateMachine	m_state				= null;

	/// <summary>
	/// Row indices of the options menu. Count bounds the visibility loop in InitMenuText, so any
	/// row added before Count is hidden while cabinet mode is off.
	/// </summary>
	private enum eMenuItems
	{
		Back,

		Mode,
		Aim,
		Menu,
		Bind,
		Keys1,
		Keys2,
		Keys3,
		Keys4,

		Count
	}
	
	private IEnumerator Start()
	{
		m_state = GetComponent<MenuStateMachine>();
		m_state.SetDelegateOnEnterState( OnEnterState );
		m_state.SetDelegateUpdateState( UpdateState );

		// The labels are refreshed once more after the first frame ends, in addition to the
		// refresh in OnEnable.
		yield return new WaitForEndOfFrame();
		InitMenuText();
	}

	private void OnEnable()
	{
		InitMenuText();

		// The menu calls InitMenuText back when it re-initialises. OnDisable drops the callback by
		// owner.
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

	private void MsgMode()
	{
		SystemInput.SetCabinetMode( !SystemInput.GetCabinetMode() );

		InitMenuText();
	}
	
	private void MsgMenu()
	{
		SystemMenu.SetCabinetModeMenuHide( !SystemMenu.GetCabinetModeMenuHide() );
		InitMenuText();
	}

	private void MsgAim()
	{
		SystemInput.SetAngleSmoothingEnabled( eController.None, !SystemInput.GetAngleSmoothingEnabled( eController.None ) );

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
		// The Keys rows bind the cabinet's player slots 1 to 4.
		m_menuInputBind.StartBinding( i, ActionOnBindingComplete );
		m_state.QueueState( "Bind" );
	}

	/// <summary>
	/// Binding callback: queues the return to "Options" and refreshes the labels so they show the
	/// new state.
	/// </summary>
	private void ActionOnBindingComplete()
	{
		m_state.QueueState( "Options" );
		InitMenuText();
	}

	/// <summary>
	/// Row 1 always shows the mode. For example, with cabinet mode off, rows 2 to 8 are hidden and
	/// the texts of rows 2 and 3 are left as they were.
	/// </summary>
	private void InitMenuText()
	{
		bool cabinetMode = SystemInput.GetCabinetMode();
		m_menuOptions.SetItemString( 1, "Cabinet Mode: " + ( cabinetMode ? "ON" : "OFF" ) );

		for ( int i = 2; i < (int)eMenuItems.Count; ++i )
			m_menuOptions.SetItemVisible( i, cabinetMode );

		if ( cabinetMode )
		{
			m_menuOptions.SetItemString( 2, "Sticks: " + ( SystemInput.GetAngleSmoothingEnabled( eController.None ) ? "8-way" : "Analog" ) );
			m_menuOptions.SetItemString( 3, SystemMenu.GetCabinetModeMenuHide() ? "Menu: Esc Only" : "Menu: Normal" );
		}
	}
}
