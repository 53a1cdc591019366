/*
 * Keeps the enabled, visible and selected state of a button that an outside menu drives. The
 * button plays sounds on select and action, and after an action it waits m_actionWaitTime before
 * sending m_message to the message object. Through the second Initialise overload, MenuButtonData
 * lets a menu override the message and the enabled and visible flags. Initialise must run before
 * an action, or the message object stays null and no message is sent.
 */
using UnityEngine;
using System.Collections;


[System.Serializable]
public class MenuButtonData
{
	public MenuButton 		m_prefab;
	public bool				m_enabled = false;
	public bool				m_visible = true;
	public string			m_message = string.Empty;
}

public class MenuButton : MonoBehaviour
{
	[SerializeField]
	protected AudioCue		m_soundOnSelect;
	[SerializeField]
	protected AudioCue		m_soundOnAction;

	[SerializeField]
	protected string 		m_message = string.Empty;
	[SerializeField]
	protected bool			m_enabled = true;
	[SerializeField]
	protected bool			m_visible = true;
	[SerializeField]
	protected float			m_actionWaitTime = 0.25f;

	protected bool			m_selected;
	protected GameObject	m_messageObject;

	private bool			m_actioning = false;
	private eController		m_actionedControllerId = eController.None;

	/// <summary>
	/// A hidden button counts as disabled whatever m_enabled says.
	/// </summary>
	public bool GetEnabled()
	{
		return m_enabled && m_visible;
	}

	public bool GetVisible()
	{
		return m_visible;
	}

	public eController GetLastActionController()
	{
		return m_actionedControllerId;
	}

	public virtual void Initialise(GameObject messageObject)
	{
		m_messageObject = messageObject;

		SetEnabled( m_enabled );
		SetVisible( m_visible );
	}

	public virtual void Initialise(GameObject messageObject, MenuButtonData data )
	{
		m_messageObject = messageObject;

		m_message = data.m_message;

		SetEnabled( data.m_enabled );
		SetVisible( data.m_visible );
	}

	public virtual void SetEnabled( bool enabled )
	{
		m_enabled = enabled;
	}

    public virtual void SetVisible( bool visible )
    {
        m_visible = visible;
    }

    public virtual void OnSelect(bool instant = false)
    {
		m_selected = true;

		if( instant == false && m_soundOnSelect )
		{
			m_soundOnSelect.Play ();
		}
    }

    public virtual void OnSelect(bool instant, Vector2 direction)
    {
		m_selected = true;

		if( instant == false && m_soundOnSelect )
		{
			m_soundOnSelect.Play ();
		}
    }

    public virtual void OnDeselect()
    {
		m_selected = false;
    }

    /// <summary>
    /// Does nothing unless the button is selected. It records the controller that triggered it so
    /// that GetLastActionController can return it.
    /// </summary>
    public virtual void OnAction(eController controllerId)
    {
		if( m_selected )
		{
			m_actionedControllerId = controllerId;
			
			if( m_soundOnAction != null )
			{
				m_soundOnAction.Play ();
			}

			m_actioning = true;
			StartCoroutine(CoroutineOnAction());
		}
    }

	public virtual void OnMouseOver( Vector2 offset )
	{

	}

	/// <summary>
	/// Uses the renderer's world-space bounds in x and y. Without a renderer it returns an empty
	/// rect at the origin.
	/// </summary>
	public virtual Rect GetHotspot()
	{
		if( GetComponent<Renderer>() != null )
		{
			return Rect.MinMaxRect(
				GetComponent<Renderer>().bounds.min.x,
				GetComponent<Renderer>().bounds.min.y,
				GetComponent<Renderer>().bounds.max.x,
				GetComponent<Renderer>().bounds.max.y );
		}
		else
		{
			return new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
		}
	}

	public virtual bool GetActioning()
	{
		return m_actioning;
	}

	/// <summary>
	/// GetActioning reports true during the wait, and the message is sent afterwards. With
	/// RequireReceiver, Unity logs an error if no script on the target has a method named
	/// m_message.
	/// </summary>
	private IEnumerator CoroutineOnAction()
	{
		m_actioning = true;

		yield return new WaitForSeconds(m_actionWaitTime);
		
		m_actioning = false;

		// Notify the respective scripts so they can activate etc.
		if( m_messageObject != null && !string.IsNullOrEmpty(m_message) )
		{
			m_messageObject.SendMessage(m_message, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// Clears the flag when the object is enabled again, because disabling it stops the coroutine
	/// and would otherwise leave the flag stuck at true.
	/// </summary>
	protected virtual void OnEnable()
	{
		m_actioning = false;
	}
}
