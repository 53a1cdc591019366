/*
 * A door between two rooms. It drives Close, Closed, Open and Opened states of an
 * AnimStateMachine, picking normal or store clips and mirrored or plain variants by facing and by
 * which room is current. It turns a box collider and an optional top collider on while closed or
 * blocked and off while open and unblocked. It reveals floor plates as rooms are seen and fades
 * them per room. Each frame it nudges a hero who pushes into the doorway sideways toward its
 * centre line. Awake must run before SetData, which then puts the door in its Opened state.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	// -----------------------------------
	// Enum
	// -----------------------------------

	public enum eDoorStyle
	{
		Normal = 0,
		Store,
	}

	// -----------------------------------
	// Inspector vars
	// -----------------------------------

	[SerializeField]
	private exSpriteAnimClip m_animClose;
	[SerializeField]
	private exSpriteAnimClip m_animClosed;
	[SerializeField]
	private exSpriteAnimClip m_animOpen;
	[SerializeField]
	private exSpriteAnimClip m_animOpened;

	[SerializeField]
	private exSpriteAnimClip m_animFlipClose;
	[SerializeField]
	private exSpriteAnimClip m_animFlipClosed;
	[SerializeField]
	private exSpriteAnimClip m_animFlipOpen;
	[SerializeField]
	private exSpriteAnimClip m_animFlipOpened;

	[SerializeField]
	private exSpriteAnimClip m_animStoreClose;
	[SerializeField]
	private exSpriteAnimClip m_animStoreClosed;
	[SerializeField]
	private exSpriteAnimClip m_animStoreOpen;
	[SerializeField]
	private exSpriteAnimClip m_animStoreOpened;

	[SerializeField]
	private exSpriteAnimClip m_animStoreFlipClose;
	[SerializeField]
	private exSpriteAnimClip m_animStoreFlipClosed;
	[SerializeField]
	private exSpriteAnimClip m_animStoreFlipOpen;
	[SerializeField]
	private exSpriteAnimClip m_animStoreFlipOpened;

	[SerializeField]
	private exSprite m_floorPiece;
	[SerializeField]
	private exSprite m_floorPiece2;
	[SerializeField]
	private Collider m_colliderTop;

	public AudioCue m_soundOpen;
	public AudioCue m_soundClose;

	// -----------------------------------
	// Member vars
	// -----------------------------------

	private exSprite m_spriteComponent;
	private BoxCollider m_collider;
	/// <summary>
	/// Starts true, so SetData shows the door opened and passable unless it is already blocked.
	/// </summary>
	private bool m_open = true;
	private Room m_room1;
	private Room m_room2;
	private eDoorStyle m_doorStyle;

	private AnimStateMachine m_states;
	/// <summary>
	/// State ids stay -1 if Awake finds no AnimStateMachine.
	/// </summary>
	private int m_stateClose = -1;
	private int m_stateClosed = -1;
	private int m_stateOpen = -1;
	private int m_stateOpened = -1;

	/// <summary>
	/// While set, the door stays solid even when open, so Open and Unblock leave the colliders on
	/// until the door is both open and unblocked.
	/// </summary>
	private bool m_blocked;

	private DoorData m_data;
	private static readonly string MSG_SUCKTODOOR = "MsgSuckToDoor";

	// -----------------------------------
	// Methods
	// -----------------------------------

	public bool GetOpen()
	{
		return m_open;
	}

	public bool GetBlocked()
	{
		return m_blocked;
	}

	public void SetData( DoorData data, Room fromRoom, Room toRoom )
	{
		m_data = data;

		m_room1 = fromRoom;
		m_room2 = toRoom;

		// Right and Down doors swap the plates so that m_floorPiece is the one on m_room1's side,
		// which OnRoomSeen and SetDoorAlpha rely on.
		bool directionFlip = ( m_data.m_direction == DoorData.eDirection.Right || m_data.m_direction == DoorData.eDirection.Down );

		if ( directionFlip )
		{
			Utils.Swap( ref m_floorPiece, ref m_floorPiece2 );
		}
	
		// A door leading into a powerup room uses the store clip set.
		if( toRoom.m_isPowerupRoom )
		{
			m_doorStyle = eDoorStyle.Store;
		}
	
		SetStateAnimations();

		if ( m_open )
		{
			m_states.SetState( m_stateOpened );

			if ( m_blocked == false )
			{
				m_collider.enabled = false;
				SetTopCollider( false );
			}
		}
	}

	/// <summary>
	/// Disabling always happens. Enabling only happens for an Up door seen from m_room1 or a Down
	/// door seen from m_room2; otherwise the top collider keeps its current state.
	/// </summary>
	private void SetTopCollider( bool enabled )
	{
		if ( m_colliderTop == null )
		{
			return;
		}

		if ( enabled == false )
		{
			m_colliderTop.enabled = false;
		}
		else
		{
			Room currentRoom = SystemLevel.GetCurrentRoom();

			if ( currentRoom != null )
			{
				if ( ( m_data.m_direction == DoorData.eDirection.Up && currentRoom == m_room1 ) || ( m_data.m_direction == DoorData.eDirection.Down && currentRoom == m_room2 ) )
				{
					m_colliderTop.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// The Open animation and sound only play on a closed-to-open change. A blocked door keeps its
	/// colliders on.
	/// </summary>
	public void Open()
	{
		if ( m_open == false )
		{
			m_states.SetState( m_stateOpen );

			if ( m_soundOpen != null )
			{
				m_soundOpen.Play();
			}
		}

		m_open = true;

		if ( m_blocked == false )
		{
			m_collider.enabled = false;
			SetTopCollider( false );
		}
	}

	/// <summary>
	/// Colliders go on first, even if already closed. Clips are chosen again so a normal door faces
	/// the current room. Instant jumps to Closed with no Close animation or sound.
	/// </summary>
	public void Close( bool instant = false )
	{
		m_collider.enabled = true;
		SetTopCollider( true );

		if ( m_open )
		{
			SetStateAnimations();

			m_states.SetState( instant ? m_stateClosed : m_stateClose );

			if ( m_soundClose != null && !instant )
			{
				m_soundClose.Play();
			}
		}
			
		m_open = false;
	}

	public void Block()
	{
		m_blocked = true;

		m_collider.enabled = true;
		SetTopCollider( true );
	}

	public void Unblock()
	{
		m_blocked = false;
		if ( m_open )
		{
			m_collider.enabled = false;
			SetTopCollider( false );
		}
	}

	/// <summary>
	/// The two flags act on their own: enemies closes an open door, and blockers blocks an
	/// unblocked one.
	/// </summary>
	public void Slam( bool enemies, bool blockers, bool instant = false )
	{
		if ( m_open && enemies )
		{
			this.Close( instant );
		}
		if ( m_blocked == false && blockers )
		{
			this.Block();
		}
	}

	/// <summary>
	/// Each plate appears once its room has been seen. Awake hid both, and nothing here hides them
	/// again.
	/// </summary>
	public void OnRoomSeen()
	{
		if ( m_room1 != null && m_room2 != null )
		{
			if ( m_room1.GetSeenRoom() )
			{
				m_floorPiece.gameObject.SetActive( true );
			}
			
			if ( m_room2.GetSeenRoom() )
			{
				m_floorPiece2.gameObject.SetActive( true );
			}
		}
	}

	/// <summary>
	/// The floor alpha only goes to the plate on the given room's side, while the door sprite takes
	/// doorAlpha for any room.
	/// </summary>
	public void SetDoorAlpha( Room room, float floorPlateAlpha, float doorAlpha )
	{
		if ( room == m_room1 )
		{
			m_floorPiece.color = m_floorPiece.color.WithAlpha( floorPlateAlpha );
		}
		if ( room == m_room2 )
		{
			m_floorPiece2.color = m_floorPiece2.color.WithAlpha( floorPlateAlpha );
		}

		m_spriteComponent.color = m_spriteComponent.color.WithAlpha( doorAlpha );
	}

	// -----------------------------------
	// MonoBehaviour Methods
	// -----------------------------------

	private void Awake()
	{
		m_spriteComponent = GetComponent< exSprite >();
		m_collider = GetComponent< BoxCollider >();

		SetTopCollider( false );

		m_states = GetComponent< AnimStateMachine >();
		if ( m_states != null )
		{
			m_stateClose = m_states.GetStateId( "Close" );	
			m_stateClosed = m_states.GetStateId( "Closed" );
			m_stateOpen = m_states.GetStateId( "Open" );	
			m_stateOpened = m_states.GetStateId( "Opened" );
		}

		m_floorPiece.gameObject.SetActive( false );
		m_floorPiece2.gameObject.SetActive( false );
	}

	/// <summary>
	/// This runs only for an open, unblocked door while the player is in one of its two rooms.
	/// </summary>
	private void Update()
	{
		if( m_open && !GetBlocked() )
		{
			if( SystemLevel.GetCurrentRoom() == m_room1 || SystemLevel.GetCurrentRoom() == m_room2 )
			{
				PlayerData heroData = SystemLevel.GetHeroPlayerData();
			
				if( heroData == null )
				{
					return;
				}

				GameObject heroObj = SystemLevel.GetHeroObject();

				if ( heroObj == null )
				{
					return;
				}

				Vector2 inputMove = heroData.GetInputMove();

				Vector2 heroToDoorDisplacement = (Vector2)( heroObj.transform.position - transform.position );
				
				// The input must lie mostly along the door axis, with |dot| above 0.5, and must
				// point from the hero toward the door, with dot above 0.1.
				if ( Mathf.Abs( Vector2.Dot( inputMove, m_data.GetDirectionVector() ) ) > 0.5f && Vector2.Dot( inputMove, -heroToDoorDisplacement ) > 0.1f )
				{
					Vector2 tangentDirection = Utils.GetVector2Tangent( m_data.GetDirectionVector() );

					// The hero must be within 40 units along the axis and 20 across it.
					if ( Mathf.Abs( Vector2.Dot( heroToDoorDisplacement, m_data.GetDirectionVector() ) ) < 40.0f && Mathf.Abs( Vector2.Dot( heroToDoorDisplacement, tangentDirection ) ) < 20.0f )
					{
						heroToDoorDisplacement.Normalize();

						// This projects the normalized hero-to-door vector onto the tangent. For a
						// (0,1) door with tangent ±(1,0), a hero at offset (6,-8) normalizes to
						// (0.6,-0.8). That gives a pull of (-0.6,0), scaled by 40 per second,
						// toward the centre line.
						Vector2 deltaPos = tangentDirection * ( Vector2.Dot( tangentDirection, -heroToDoorDisplacement ) );

						heroObj.SendMessage( MSG_SUCKTODOOR, deltaPos * Time.deltaTime * 40.0f );
					}
				}
			}
		}
	}

	/// <summary>
	/// Right and Down doors use the flip clips. A normal door inverts that when the player is in
	/// m_room2, so it is drawn from the viewer's side. Store doors ignore the current room.
	/// </summary>
	private void SetStateAnimations()
	{
		if ( m_states == null || m_data == null )
		{
			return;
		}

		bool directionFlip = ( m_data.m_direction == DoorData.eDirection.Right || m_data.m_direction == DoorData.eDirection.Down );

		if ( m_doorStyle == eDoorStyle.Normal )
		{
			if ( SystemLevel.GetCurrentRoom() == m_room2 )
			{
				directionFlip = !directionFlip;
			}

			m_states.SetStateAnim( m_stateClose,	directionFlip ? m_animFlipClose		: m_animClose );
			m_states.SetStateAnim( m_stateClosed,	directionFlip ? m_animFlipClosed	: m_animClosed );
			m_states.SetStateAnim( m_stateOpen,		directionFlip ? m_animFlipOpen		: m_animOpen );
			m_states.SetStateAnim( m_stateOpened,	directionFlip ? m_animFlipOpened 	: m_animOpened );
		}
		else if ( m_doorStyle == eDoorStyle.Store )
		{
			m_states.SetStateAnim( m_stateClose,	directionFlip ? m_animStoreFlipClose	: m_animStoreClose );
			m_states.SetStateAnim( m_stateClosed,	directionFlip ? m_animStoreFlipClosed	: m_animStoreClosed );
			m_states.SetStateAnim( m_stateOpen,		directionFlip ? m_animStoreFlipOpen		: m_animStoreOpen );
			m_states.SetStateAnim( m_stateOpened,	directionFlip ? m_animStoreFlipOpened 	: m_animStoreOpened );
		}
	}
}
