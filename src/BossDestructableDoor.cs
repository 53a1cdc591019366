/*
 * Boss door that can be passed only once it has been destroyed while the player is in its room.
 * While the door is in the current room and still standing, it spawns a bomber prefab at random
 * intervals at a random point in a rectangle around itself. The door is destroyed only when a bomb
 * explosion damages its head collider within a set radius of the door.
 */
using UnityEngine;

public class BossDestructableDoor : BossDoor 
{
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// private variables
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	[SerializeField] private GameObject m_prefabBomber;
	[SerializeField] private MinMaxRange m_spawnBombTime;
	[SerializeField] private float m_initialBombDelay = 4f;
	[SerializeField] private float m_bombHitRadius = 25f;
	/// <summary>
	/// Offsets from the door position: this default gives x from -50 to 50 and y from 50 to 150.
	/// </summary>
	[SerializeField] private Rect m_spawnBombZone = new Rect(-50f, 50f, 100f, 100f);
	[SerializeField] private GameObject m_headCollision;
	private float m_spawnBombTimer;
	private bool m_inRoom;
	private bool m_killed;
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// public functions
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	public override bool GetCanGoThrough()
	{
		// Both flags are required, so a destroyed door still blocks while the player is outside
		// its room.
		return m_inRoom && m_killed;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// MonoBehaviour functions
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	// Use this for initialization
	void Start () 
	{
		m_spawnBombTimer = m_initialBombDelay;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Re-evaluated every frame so that the spawn timer pauses whenever the player leaves the
		// room.
		if(!m_inRoom)
		{
			if(SystemLevel.GetInCurrentRoom(transform))
			{
				m_inRoom = true;
			}
		}
		else
		{
			if(!SystemLevel.GetInCurrentRoom(transform))
			{
				m_inRoom = false;
			}
		}
		
		if(!m_killed && m_inRoom)
		{
			m_spawnBombTimer -= Time.deltaTime;
			
			if(m_spawnBombTimer <= 0)
			{
				// Only the first bomb uses m_initialBombDelay; every later interval is drawn from
				// m_spawnBombTime.
				m_spawnBombTimer = m_spawnBombTime.GetRandom();
				
				Vector2 spawnPosition;
				spawnPosition = (Vector2)transform.position + new Vector2(Random.Range(m_spawnBombZone.xMin, m_spawnBombZone.xMax),
																		Random.Range(m_spawnBombZone.yMin, m_spawnBombZone.yMax));
				
				m_prefabBomber.gameObject.Spawn(spawnPosition, Quaternion.identity);
			}
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// events
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	void OnDamaged(DamageInfo info)
	{
		if(info.m_victim == m_headCollision && info.m_source.m_source.name == BossTentacleBlob.STR_BOMB_EXPLOSION)
		{
			// Compares squared distances; with the default radius of 25, the explosion must lie
			// less than 625 in squared distance from the door.
			if(((Vector2)info.m_source.m_source.transform.position - (Vector2)transform.position).sqrMagnitude
				< m_bombHitRadius * m_bombHitRadius)
			{
				// Redirects the hit onto the door itself with 1000 damage and no owning player,
				// applied through its own Health.
				info.m_victim = gameObject;
				info.m_source.m_sourceOwnerPlayer = null;
				info.m_amount = 1000;
				
				GetComponent<Health>().Damage(info, true);
				// Disables collisions on the head so that later explosions do not register on it.
				m_headCollision.GetComponent<Rigidbody>().detectCollisions = false;
				
				m_killed = true;
			}
		}
	}
}
