/*
 * Stairs toggle between open and closed, switching the arrow, the animation state and the z depth,
 * which is 80 when open and 90 when closed. Only open stairs react to the hero.
 */
using UnityEngine;

public class Stairs : MonoBehaviour 
{
    public AudioCue             m_stairsSound;
    public exSpriteAnimClip     m_heroAnimation = null;
    public Vector2              m_heroSnapOffset = Vector2.zero;
    public GameObject           m_goArrow;

    bool m_open = true;
    /// <summary>
    /// The m_open guard makes repeated Close or Open calls do nothing, so the animation state is
    /// not restarted.
    /// </summary>
    public void Close( )
    {
        if ( m_open )
        {
            if (m_goArrow != null)
            {
                m_goArrow.SetActive(false);
            }
            GetComponent<AnimStateMachine>( ).SetState( "Closing" );
            m_open = false;

            transform.position = ((Vector2)transform.position).WithZ(90f);
        }
    }

    public void Open( )
    {
        if ( !m_open )
        {
            if (m_goArrow != null)
                m_goArrow.SetActive(true);

            GetComponent<AnimStateMachine>( ).SetState( "Opening" );
            m_open = true;

            transform.position = ((Vector2)transform.position).WithZ(80f);
        }
    }

	void Start () 
    {
	}

	void Update () 
    {
	}
    void OnTriggerEnter( Collider other )
    {
        // Compares transform roots, so any collider in the hero's hierarchy triggers the stairs.
        // The sound plays only when OnStairsReached returns true.
        if ( m_open && SystemLevel.GetHeroObject( ) != null )
        {
            if ( other.transform.root == SystemLevel.GetHeroObject( ).transform.root )
            {
                // Hero walked up the stairs. Goto next level.
                if ( Singleton<SystemLevel>.Instance.OnStairsReached( gameObject, m_heroAnimation, m_heroSnapOffset ) )
                {
                    if ( m_stairsSound )
                        SystemAudio.Play( m_stairsSound, transform );
                }
            }
        }
    }
}
