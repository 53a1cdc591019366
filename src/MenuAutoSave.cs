/*
 * Shows a saving indicator that destroys itself once SetComplete(true) has been called and more
 * than m_minimumVisibleDuration seconds have passed. CreateInstance clones this prefab and
 * initialises the clone. On platforms other than XBOne and PS4 the dialog is hidden and the
 * duration is set to zero, so completion removes the clone on the next Update.
 */
using UnityEngine;

public class MenuAutoSave : MonoBehaviour
{
	[SerializeField]
	private Transform m_savingDialog;

	[SerializeField]
	private float m_minimumVisibleDuration = 2.0f;

	private float m_timeVisible = 0.0f;
	private bool m_complete = false;

	public MenuAutoSave CreateInstance()
	{
		MenuAutoSave instance = Instantiate( this ) as MenuAutoSave;

		instance.Initialise ();

		return instance;
	}

	public void SetComplete( bool complete )
	{
		m_complete = complete;
		if( complete == false )
		{
			// Marking the save incomplete again restarts the count of visible time.
			m_timeVisible = 0.0f;
		}
	}

	private void Initialise()
	{
		if( Constants.Platform != ePlatform.XBOne && Constants.Platform != ePlatform.PS4 )
		{
			m_savingDialog.gameObject.SetActive( false );
			m_minimumVisibleDuration = 0.0f;
		}

		// Camera is orthographic so Z value shouldn't affect size or depth, but we need it to be in front
		transform.position = transform.position.WithZ(  SystemMenu.GetCamera().transform.position.z + SystemMenu.GetCamera().nearClipPlane + 10.0f );
	}

	void Update()
	{
		m_timeVisible += Time.deltaTime;

		if( m_complete && m_timeVisible > m_minimumVisibleDuration )
		{
			Destroy( gameObject );
		}
	}
}
