/*
 * Scrolls a credits container upward, faster while Action is held, and stops it at m_finalHeight.
 * Once it has rested there for m_endWaitTime seconds, or when Alt or Start is pressed, it sets the
 * previous menu's state machine to MenuLoop and deactivates itself.
 */
using UnityEngine;

public class MenuCredits : MonoBehaviour
{
	[SerializeField]
	private GameObject m_scrollContainer;
	[SerializeField]
	private GameObject m_prevMenu;
	[SerializeField]
	private float m_scrollSpeed = 1.0f;
	[SerializeField]
	private float m_scrollSpeedFast = 2.0f;
	[SerializeField]
	private float m_finalHeight = 445.0f;
	[SerializeField]
	private float m_endWaitTime = 5.0f;

	private Camera m_camera;
	private Bounds m_bounds = new Bounds(Vector3.zero,Vector3.one);

	private float m_endTimer = 0.0f;
	private bool m_boundsSet = false;

	void OnEnable()
	{
		m_camera = (Camera)FindObjectOfType(typeof(Camera));

		// When the object is enabled again during an unpause, the scroll position and timer are
		// kept, so the credits carry on where they stopped.
		if( SystemTime.Unpausing )
		{
			return;
		}

		{
			Vector3 p = m_scrollContainer.transform.position;
			// Moves the container to the world y of the bottom pixel edge of the camera, so
			// scrolling starts from the bottom of the screen.
			p.y = m_camera.ScreenToWorldPoint( new Vector2(0.0f, m_camera.pixelRect.yMin) ).y;
			m_scrollContainer.transform.position = p;
		}

		m_endTimer = 0.0f;
	}

	void Update()
	{
		if( m_boundsSet == false )
		{
			MeshFilter[] mfs = m_scrollContainer.GetComponentsInChildren<MeshFilter>();
			foreach( MeshFilter mf in mfs )
			{
				m_bounds.Encapsulate(mf.mesh.bounds);
			}
			MeshRenderer[] mrs = m_scrollContainer.GetComponentsInChildren<MeshRenderer>();
			foreach( MeshRenderer mr in mrs )
			{
				m_bounds.Encapsulate(mr.bounds);
			}

			m_boundsSet = true;
		}

		float scrollSpeed = m_scrollSpeed;

		if( SystemInput.InputState( eInput.Action ) )
			scrollSpeed = m_scrollSpeedFast;

		float y = ( m_scrollContainer.transform.position.y + scrollSpeed * Time.deltaTime );

		if( y >= m_finalHeight )
		{
			y = m_finalHeight;
			// The end timer only advances while the container is held at the final height.
			m_endTimer += Time.deltaTime;
		}

		// x is forced to 0 each frame, while z is kept as it was.
		m_scrollContainer.transform.position = new Vector3(
			0.0f,
			y,
			m_scrollContainer.transform.position.z );


		if( m_endTimer >= m_endWaitTime || SystemInput.InputDown(eInput.Alt) || SystemInput.InputDown(eInput.Start) )
		{
			m_endTimer = 0.0f;

			if( m_prevMenu != null )
			{
				m_prevMenu.GetComponent<MenuStateMachine>().SetState( "MenuLoop" );
			}

			gameObject.SetActive(false);
		}
	}
}
