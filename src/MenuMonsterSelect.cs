/*
 * Runs a menu where three monsters are picked one after another with a shared pointer. Start
 * spreads the unlocked monster prefabs evenly over the ring of slot sprites and leaves null gaps
 * between them. During each Select state the state machine calls UpdatePointer every frame; it
 * eases the pointer toward the nearest free slot, lets active players nudge it, and moves on once
 * the choice settles. Entering Selected gives the chosen prefabs to every active player, and
 * Finished loads the game scene.
 */
using System.Collections.Generic;

using UnityEngine;

public class MenuMonsterSelect : MonoBehaviour
{
	[SerializeField]
	private GameObject	m_pointer				= null;
	[SerializeField]
	private exSprite[]	m_monsters				= null;
	[SerializeField]
	private exSprite[]	m_monstersSelected		= null;
	[SerializeField]
	private GameObject[] m_arrows				= null;
	[SerializeField]
	private float		m_chooseTime			= 2.0f;
	[SerializeField]
	private float		m_playerInfluenceDist	= 10.0f;

	private MenuStateMachine	m_states				= null;
	private List<GameObject>	m_monsterObjs			= new List<GameObject>();
	/// <summary>
	/// Holds one entry per Select state; m_numMonstersSelected is the next index to fill.
	/// </summary>
	private GameObject[]		m_selectedMonsterObjs	= new GameObject[3];
	private int					m_numMonstersSelected	= 0;
	private Vector2				m_targetPos				= Vector2.zero;
	private int					m_numChoices			= 0;

	private void Start()
    {
		m_numChoices		= 5;
		m_states			= GetComponent<MenuStateMachine>();

		m_states.SetDelegateOnEnterState( OnEnterState );
		m_states.SetDelegateUpdateState( OnUpdateState );
		m_states.SetDelegateOnExitState( OnExitState );

		// Example: 10 slots over 5 choices gives 2.0, so numInChoice reaches 2 at i = 1, 3, 5, 7
		// and 9, and only those slots take the next library monster.
		float monstersPerChoice = (float)m_monsters.Length / (float)m_numChoices;
		float numInChoice = 0;
		int monstersObjectIndex = 0;

		for ( int i = 0; i < m_monsters.Length; ++i )
		{
			++numInChoice;

			if ( numInChoice >= monstersPerChoice )
			{
				numInChoice -= monstersPerChoice;
				
				GameObject monsterObj = SystemLibrary.GetMonsters()[monstersObjectIndex].m_prefab;
				if ( !SystemUnlocks.GetLocked( monsterObj ) )
				{
					m_monsterObjs.Add( monsterObj );

					exSprite sprite = monsterObj.GetComponent<exSprite>();
					m_monsters[i].SetSprite( sprite.atlas, sprite.index, false );
				}
				else
				{
					// A locked monster still uses up its library index, so its slot stays empty.
					m_monsterObjs.Add( null );
				}
				++monstersObjectIndex;
			}
			else
			{
				m_monsterObjs.Add( null );
			}
			// Keeps each slot's direction from the parent but places it 45 units out.
			m_monsters[i].transform.localPosition		= m_monsters[i].transform.localPosition.normalized * 45.0f;
		}
    }

    private void Update()
    {}

	private void OnEnterState( int oldStateId, string oldState )
	{
		switch ( m_states.GetStateName() )
		{
		case "Select1":
		case "Select2":
		case "Select3":
			ResetPointer();
			break;

		case "Selected":
			for ( int playerId = 0; playerId < SystemPlayers.GetMaxPlayers(); ++playerId )
			{
				PlayerData player = SystemPlayers.GetPlayer( playerId );
				if ( player.IsActive )
				{
					player.GameData.SetStartingMonsters( m_selectedMonsterObjs );
				}
			}
			break;

		case "Finished":
			SystemMain.LoadLevel( "SceneGame" );
			break;
		}
	}

	private void OnUpdateState( int stateId, string state )
	{
		switch ( m_states.GetStateName() )
		{
		case "Idle":
			// Do nothing keep looking for input
			break;

		case "Select1":
		case "Select2":
		case "Select3":
			if ( UpdatePointer() )
				m_states.SetState( m_states.GetState() + 1 );
			break;
		}
	}

	private void OnExitState( int newStateId, string newState )
	{
		if ( m_states.GetStateName() == "Intro" )
			m_pointer.GetComponent<SinMotion>().enabled = true;
	}

	private void ResetPointer()
	{
		m_targetPos = Vector2.zero;
	}

	private bool UpdatePointer()
	{
		// Compares squared distances, which finds the same nearest slot without a square root.
		float		closest		= float.MaxValue;
		int			current		= -1;
		
		for ( int i = 0; i < m_monsters.Length; ++i )
		{
			if ( m_monsterObjs[i] != null )
			{
				float temp	= ( m_monsters[i].transform.position - m_pointer.transform.position ).sqrMagnitude;
				if ( temp < closest )
				{
					closest = temp;
					current = i;
				}
			}
		}

		if ( current != -1 )
		{
			// With the default m_chooseTime of 2, this reaches 1 at three seconds into the state,
			// and from then on the target is the slot's full position.
			float	normalisedTimeInChoice = Utils.EaseCubic( ( m_states.GetStateTime() - 1 ) / m_chooseTime );

			// Calculate pointer position
			m_targetPos = m_monsters[current].transform.position * normalisedTimeInChoice;
			
			for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i )
			{
                PlayerData player = SystemPlayers.GetPlayer( i );
                // Stick input only counts before m_chooseTime and above a magnitude of 0.1;
                // otherwise that player's arrow is hidden.
                if ( player.IsActive && m_states.GetStateTime() < m_chooseTime )
				{
					Vector2 moveInfluence = player.GetInputMove();
					if ( Utils.NormalizeMag( ref moveInfluence ) > 0.1f )
					{
						m_arrows[i].SetActive( true );
						m_arrows[i].transform.localRotation = Utils.GetDirectionRotation( moveInfluence );
						m_targetPos += moveInfluence * m_playerInfluenceDist;
					}
					else
						m_arrows[i].SetActive( false );
				}
				else
					m_arrows[i].SetActive( false );
			}

			// Change in time brings pointer to per frame rate
			Vector2 pos = m_pointer.transform.position;
			// Closes a fraction 3 × deltaTime of the remaining gap each frame, which is about 5%
			// at 60 fps.
			pos			= pos + ( ( m_targetPos - (Vector2)m_pointer.transform.position ) * Time.deltaTime * 3 );
			m_pointer.transform.position = new Vector3( pos.x, pos.y, m_pointer.transform.position.z );

			// Choose monster
			if ( normalisedTimeInChoice >= 1.0f && m_states.GetStateTime() > m_chooseTime + 1.0f )
			{
				// if we arrive then monster will confirm
				m_monstersSelected[m_numMonstersSelected].SetSprite( m_monsters[current].atlas, m_monsters[current].index, false );
				m_selectedMonsterObjs[m_numMonstersSelected] = m_monsterObjs[current];
				// Nulling the slot makes later rounds skip it, so the same monster can't be picked
				// twice.
				m_monsterObjs[current] = null;
				++m_numMonstersSelected;

				return true;
			}

			return false;
		}
		else
		{
			// This is reached when no slot still holds a selectable monster.
			Debug.LogError( "BAD PROGRAMMING" );
			return false;
		}
	}
}
