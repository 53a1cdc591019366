/*
 * Menu item that turns horizontal input into actions by appending "Left" or "Right" to its
 * original message before calling the base OnAction. For the mouse, OnMouseOver stores the cursor
 * offset and OnAction picks a side from it. For keyboards and controllers, Update polls Left and
 * Right while the item is selected. At the end of each Update the mouse-over flag is cleared, so
 * OnAction uses an offset only if the mouse reported over the item since the last Update.
 */
using UnityEngine;

public class MenuItemHList : MenuTextMenuItem
{
	[SerializeField]
	private		bool m_leftRightOnly = true;
	[SerializeField]
	private		float m_mouseDeadZone = 10;

	private		bool	m_mouseOver			= false;
	/// <summary>
	/// Snapshot of m_message taken in Initialise. Suffixes are always added to this copy, so they
	/// never stack into "LeftLeft".
	/// </summary>
	private		string	m_originalMessage	= string.Empty;

	private		Vector2	m_mouseOffset		= Vector2.zero;

	public override void Initialise( GameObject messageObject, MenuTextMenuItemData data, int playerId )
	{
		base.Initialise( messageObject, data, playerId );
		m_originalMessage = m_message;
	}

	public override void OnAction( eController controllerId )
	{
		// Do here for mouse only
		if ( m_mouseOver )
		{
			// With a dead zone of 10, an x offset of -15 gives Left and 15 gives Right. An offset
			// of 4 counts as the centre and sends the plain message only when m_leftRightOnly is
			// false.
			if ( m_mouseOffset.x < -m_mouseDeadZone )
			{
				m_message = m_originalMessage + "Left";
				base.OnAction( controllerId );
			}
			else if ( m_mouseOffset.x > m_mouseDeadZone )
			{
				m_message = m_originalMessage + "Right";
				base.OnAction( controllerId );
			}
			else if ( !m_leftRightOnly )
			{
				m_message = m_originalMessage;
				base.OnAction( controllerId );
			}
		}
		else if ( !m_leftRightOnly )
		{
			m_message = m_originalMessage;
			base.OnAction( controllerId );
		}
	}

	public override void OnMouseOver( Vector2 offset )
	{
		base.OnMouseOver( offset );
		m_mouseOver = true;
		m_mouseOffset = offset;
	}

	private void Update()
	{
		base.Update();

		// Do here for controller and keyboard
		if ( m_selected )
		{
			eController controllerId;
			bool left = false;
			bool right = false;
			// For a valid human player only that player's input counts. Otherwise Left and Right
			// from any controller are accepted, and the out parameter reports which controller it
			// came from.
			if ( SystemPlayers.GetPlayerIdValid( m_playerId ) && SystemPlayers.GetPlayer(m_playerId).IsHuman)
			{
				left = SystemInput.InputDown( eInput.Left, m_playerId );
				right = SystemInput.InputDown( eInput.Right, m_playerId );
				controllerId = SystemPlayers.GetPlayer( m_playerId ).ControllerId;
			}
			else
			{
				left = SystemInput.InputDown( eInput.Left, out controllerId );
				right = SystemInput.InputDown( eInput.Right, out controllerId );
			}
			if ( left )
			{
				m_message = m_originalMessage + "Left";
				base.OnAction( controllerId );
			}
			else if ( right )
			{
				m_message = m_originalMessage + "Right";
				base.OnAction( controllerId );
			}
		}

		// Reset here
		m_mouseOver = false;
	}
}
