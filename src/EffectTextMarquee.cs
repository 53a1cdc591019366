/*
 * Scrolls this object horizontally across the GUI camera's view. It starts m_width beyond the edge
 * opposite its direction of travel, moving at m_centerSpeed near the centre and up to m_edgeSpeed
 * toward the edges. Edge positions are measured once in Start.
 */
using UnityEngine;

public class EffectTextMarquee : MonoBehaviour
{
	private Camera m_camera;
	private float m_center;
	private float m_left;
	private float m_right;

	[SerializeField] private float m_centerSpeed = 20.0f;
	[SerializeField] private float m_edgeSpeed = 100.0f;
	[SerializeField] private float m_width = 240.0f;

	private Camera GetGUICamera()
	{
		if (m_camera == null)
		{
			// The GUI camera is taken to be the first camera placed below z -500, falling back to
			// the first camera found; the result is cached.
			Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];

			foreach (Camera camera in cameras)
			{
				if (camera.transform.position.z < -500)
				{
					m_camera = camera;
					break;
				}
			}

			if (m_camera == null && cameras.Length > 0)
			{
				m_camera = cameras[0];
			}
		}

		return m_camera;
	}

	// Use this for initialization
	void Start()
	{
		if (GetGUICamera() == null)
		{
			return;
		}

		m_center = m_camera.ViewportToWorldPoint(Vector3.right * 0.5f).x;
		m_left = m_camera.ViewportToWorldPoint(Vector3.zero).x;
		m_right = m_camera.ViewportToWorldPoint(Vector3.one).x;

		// A positive speed moves right, so the object starts off the left edge, and otherwise off
		// the right.
		transform.position = new Vector3(m_centerSpeed > 0 ? m_left - m_width : m_right + m_width, transform.position.y, transform.position.z);
	}

	// Update is called once per frame
	void Update()
	{
		if (!GetGUICamera()) return;

		// Runs from 0 at the centre to 1 at m_width past the right edge; with centre 0, right 160
		// and width 240, x 200 gives 0.5, so the default speeds give 60.
		float middleness = Mathf.Abs(transform.position.x - m_center) / ((m_right + m_width) - m_center);

		float velocity = Mathf.Lerp(m_centerSpeed, m_edgeSpeed, middleness);

		transform.position += Vector3.right * velocity * Time.smoothDeltaTime;
	}
}
