/*
 * Scrolls text left forever by moving two copies placed one text width apart and jumping each one
 * ahead by two widths once it passes x = -80 minus that width.
 */
using UnityEngine;

public class MenuWinScrollText : MonoBehaviour {

	public float m_speed = 20.0f;
	public string m_text;
	TextMesh m_textMesh;
	float m_width;
	GameObject m_other;

	// Use this for initialization
	void Start ()
	{
		m_textMesh = GetComponent<TextMesh>();
		m_textMesh.text = m_text;
		m_width = GetComponent<Renderer>().bounds.max.x-GetComponent<Renderer>().bounds.min.x;
		// The component is switched off while cloning so the copy starts disabled, spawns no copy
		// of its own, and is moved only by this instance.
		if ( enabled )
		{
			enabled = false;
			m_other = Instantiate( gameObject, transform.position+new Vector3(m_width,0,0), transform.rotation ) as GameObject;
			enabled = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		transform.Translate( new Vector3( -m_speed*Time.smoothDeltaTime, 0.0f, 0.0f ) );
		m_other.transform.Translate( new Vector3( -m_speed*Time.smoothDeltaTime, 0.0f, 0.0f ) );

		if ( transform.position.x < -80.0f-m_width )
		{
			// Jumping by two widths places this copy just behind the other one, so the strip has
			// no gap.
			transform.Translate( new Vector3( m_width*2, 0.0f, 0.0f ) );
		}
		if ( m_other.transform.position.x < -80.0f-m_width )
		{
			m_other.transform.Translate( new Vector3( m_width*2, 0.0f, 0.0f ) );
		}
	}
}
