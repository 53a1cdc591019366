using UnityEngine;

public class MenuWinTextFlash : MonoBehaviour
{
	public float m_flashTime = 1.0f;

	bool m_on = true;
	float m_timer;

	// Use this for initialization
	void Start ()
	{
		m_timer = m_flashTime;
	}
	
	// Update is called once per frame
	void Update ()
	{
		m_timer -= Time.deltaTime;
		// Visibility toggles each time the timer runs out, giving equal on and off phases of
		// m_flashTime.
		if ( m_timer < 0.0f )
		{
			m_timer = m_flashTime;
			m_on = !m_on;
			gameObject.GetComponent<Renderer>().enabled = m_on;
		}
	}
}
