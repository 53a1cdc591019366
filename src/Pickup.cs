/*
 * An item that collectors pick up by contact after a short delay, filtered by hero, monster and
 * ghost flags. With m_suckAccel above zero, contact first makes the item home in on the toucher,
 * and it only reports collectable within 5 units. Collect spawns effects, plays a sound, sends the
 * configured message to the collector and despawns. On spawn an unplaced item is parented to the
 * current room, and a coroutine may push it back inside that room.
 */
using UnityEngine;
using System.Collections;

public class Pickup : MonoBehaviour 
{
	/// <summary>
	/// The timer gate comes first, so no collector can take the item during its first
	/// m_timeBeforeCollecable seconds.
	/// </summary>
	public virtual bool CanCollect( GameObject obj, IPickupCollector collector )
	{
		if ( m_collectableTimer < m_timeBeforeCollecable )
		{
			return false;
		}

		if ( m_canHeroCollect && collector.GetPlayerData().IsHero )
		{
			return true;
		}

		if ( m_canMonsterCollect && collector.GetPlayerData().IsHero == false )
		{
			return true;
		}

		// A ghost collector must be dead and carry a Ghost component.
		if ( m_canGhostCollect && collector.GetPlayerData().IsAlive == false && obj.GetComponent< Ghost >() != null )
		{
			return true;
		}

		return false;
	}
	
	public bool OnContactCanCollect( GameObject obj, IPickupCollector collector )
	{
		if ( m_collectOnContact && CanCollect( obj, collector ) )
		{
			if ( m_suckAccel > 0.0f )
			{
				// With SUCK_ONLY_IN_RANGE false, every qualifying contact makes the toucher the
				// homing target.
				if ( SUCK_ONLY_IN_RANGE == false || m_collectableTimer > m_suckStartTimeFinal )
				{
					m_suckTarget = obj;
				}

				// The limit of 25 squared is a radius of 5 units.
				if ( ( (Vector2)obj.transform.position - (Vector2)transform.position ).sqrMagnitude < SUCK_COLLECT_RADIUS_SQR )
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Effects spawn at the item on the z = 0 plane, and the attached one spawns at the collector.
	/// The message goes to the collector object.
	/// </summary>
	public virtual bool Collect( GameObject obj, IPickupCollector actioner )
	{
		if ( m_spawnOnCollect != null )
		{
			m_spawnOnCollect.Spawn( transform.position.WithZ( 0.0f ), Quaternion.identity );
		}

		if ( m_spawnAttachedOnCollect != null )
		{
			actioner.AttachEffect( m_spawnAttachedOnCollect.Spawn( (Vector3)(Vector2)obj.transform.position, Quaternion.identity ) );
		}

		if ( m_soundCollect != null )
		{
			SystemAudio.Play( m_soundCollect, transform );
		}

		if ( string.IsNullOrEmpty( m_message ) == false )
		{
			obj.SendMessage( m_message, m_messageParams );
		}

		gameObject.Despawn();

		return true;
	}

	private void Start()
	{
		this.OnSpawn();
	}

	/// <summary>
	/// These are the tuning values for homing: the collect radius squared, the random extra start
	/// delay, and the minimum speed as a fraction of m_suckAccel.
	/// </summary>
	private static readonly float SUCK_COLLECT_RADIUS_SQR	= 25.0f;
	private static readonly float SUCK_START_TIME_EXTRA		= 0.75f;
	private static readonly float SUCK_MIN_SPEED_MULT		= 0.15f;
	private static readonly bool SUCK_ONLY_IN_RANGE			= false;

	[SerializeField]
	private string m_message = string.Empty;
	[SerializeField]
	private MsgParams m_messageParams = new MsgParams();
	[SerializeField]
	private GameObject m_spawnOnCollect;
	[SerializeField]
	private GameObject m_spawnAttachedOnCollect;
	[SerializeField]
	private AudioCue m_soundCollect;
	[SerializeField]
	private float m_timeBeforeCollecable = 0.5f;
	[SerializeField]
	private bool m_collectOnContact = true;
	[SerializeField]
	private bool m_canHeroCollect = true;
	[SerializeField]
	private bool m_canMonsterCollect = true;
	[SerializeField]
	private bool m_canGhostCollect = true;
	[SerializeField]
	private bool m_isPlaced;
	[SerializeField]
	private float m_suckAccel;
	[SerializeField]
	private float m_suckStartTime;

	private float m_collectableTimer;
	private float m_suckSpeed;
	private float m_suckStartTimeFinal;
	private GameObject m_suckTarget;

	public string GetMessage()
	{
		return m_message;
	}

	/// <summary>
	/// Resets the collectable timer and parents an unplaced item to the current room, shifting it
	/// by its negative z. Only unplaced items that ghosts cannot collect get the room-boundary
	/// coroutine.
	/// </summary>
	private void OnSpawn()
	{
		m_collectableTimer = 0.0f;

		if ( m_isPlaced == false && SystemLevel.GetCurrentRoom() != null )
		{
			transform.parent = SystemLevel.GetCurrentRoom().transform;
			transform.Translate( 0.0f, 0.0f, -transform.position.z );
		}

		if ( m_isPlaced == false && m_canGhostCollect == false )
		{
			StartCoroutine( this.CoroutineCheckInsideRoom() );
		}

		// A random extra of up to 0.75 s staggers when nearby items start homing.
		m_suckStartTimeFinal = m_suckStartTime + ( UnityEngine.Random.value * SUCK_START_TIME_EXTRA );
	}

	/// <summary>
	/// Clears the timer, speed and target so the item can be reused. It turns the trail back on for
	/// homing items.
	/// </summary>
	private void Recycle( GameObject prefab )
	{
		m_collectableTimer = 0.0f;
		m_suckSpeed = 0.0f;
		m_suckTarget = null;

		if ( m_suckAccel > 0.0f )
		{
			ParticleMotion trail = GetComponent< ParticleMotion >();
			if ( null != trail )
			{
				trail.enabled = true;
			}
		}
	}

	/// <summary>
	/// Speed grows by m_suckAccel per second and is never below 15% of it. With accel 100 the first
	/// step moves at least 15 units per second, and the trail is switched off while that floor
	/// applies.
	/// </summary>
	private void Update()
	{
		m_collectableTimer += Time.deltaTime;

		if ( m_suckTarget != null && m_collectableTimer > m_suckStartTimeFinal )
		{
			m_suckSpeed += Time.deltaTime * m_suckAccel;
			if ( m_suckSpeed < m_suckAccel * SUCK_MIN_SPEED_MULT )
			{
				m_suckSpeed = m_suckAccel * SUCK_MIN_SPEED_MULT;

				ParticleMotion trail = GetComponent< ParticleMotion >();
				if ( null != trail )
				{
					trail.enabled = false;
				}
			}

			Vector2 displacement = (Vector2)m_suckTarget.transform.position - (Vector2)transform.position;
			float distance = Utils.NormalizeMag( ref displacement );

			// The step is capped at the remaining distance, so the item does not overshoot its
			// target.
			transform.Translate( displacement * Mathf.Min( distance, m_suckSpeed * Time.deltaTime ), Space.World );
		}
	}

	/// <summary>
	/// Every 0.3 to 0.5 s, an item that is not homing and sits outside its current room is stepped
	/// toward the room centre once per fixed update. Steps are 1, 2 and up to 10 units, so the
	/// first ten cover 55 units. The trail is cleared on each step.
	/// </summary>
	private IEnumerator CoroutineCheckInsideRoom()
	{
		while ( true )
		{
			yield return Wait.WaitForTime( this, UnityEngine.Random.Range( 0.3f, 0.5f ), false );

			if ( Singleton<SystemLevel>.HasInstance() && m_suckTarget == false )
			{
				Vector2 lastPos = transform.position;
				float pushSpeed = 1.0f;
				ParticleMotion trail = GetComponent< ParticleMotion >();
				while ( SystemLevel.GetCurrentRoom() != null && transform.parent == SystemLevel.GetCurrentRoom().transform && false == SystemLevel.GetInCurrentRoom( transform.position ) && m_suckTarget == null )
				{
					Vector2 toRoomCenter = (Vector2)SystemLevel.GetCurrentRoom().transform.position - lastPos;

					lastPos += toRoomCenter.normalized * pushSpeed;
					transform.position = lastPos.WithZ( transform.position.z );

					if ( trail != null )
					{
						trail.ClearTrail();
					}

					if ( pushSpeed < 10.0f )
					{
						++pushSpeed;
					}

					yield return Wait.WaitForFixedUpdate( this, false );
				}
			}
		}
	}
}
