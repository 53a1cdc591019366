/*
 * Times the spawning of pickups at random spots around the camera and outside the current room,
 * choosing the spawn interval range by how idle the hero and the ghosts are. Initialise must run
 * first to create the container that spawned pickups live under. OnEnterRoom sets the room and
 * counts its statues and traps. Update is called by whatever owns this plain class and advances
 * the timers and spawns. Pause and Resume keep a set of named sources, and spawning stops while
 * any source is present.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GhostPickupManager {
    [SerializeField]
    SpawnGroup m_prefabPickup;

    [SerializeField]
    MinMaxRange m_spawnRateHeroIdle = new MinMaxRange(1.0f, 3.0f);

    [SerializeField]
    MinMaxRange m_spawnRateGhostIdle = new MinMaxRange(2.5f, 5.0f);

    [SerializeField]
    MinMaxRange m_spawnRateBusy = new MinMaxRange(10.0f, 20.0f);

    [SerializeField]
    MinMaxRange m_spawnRateBoss = new MinMaxRange(5.0f, 10.0f);

    [SerializeField]
    float m_heroIdleTriggerDelay = 3.0f;

    [SerializeField]
    float m_ghostIdleTriggerDelay = 3.0f;

    // Private
    HashSet<string> m_pauseSources = new HashSet<string>();
    /// <summary>
    /// Parent of the spawned pickups; GetGhostPickups reads its children, so spawns must stay under
    /// it.
    /// </summary>
    Transform m_pickupContainer;
    float m_spawnTimer = 0.0f;
    float m_heroIdleTimer = 0.0f;
    float m_ghostIdleTimer = 0.0f;
    Room m_room;
    /// <summary>
    /// Statue and trap props in the current room, subtracted from the ghost count in Update.
    /// </summary>
    int m_roomNumInhabitables = 0;
    
    // Called from SystemSpawn.CreateGroups
    public void Initialise(GameObject owner) {
        GameObject container = new GameObject("GhostPickups");
        m_pickupContainer = container.transform;
        m_pickupContainer.parent = owner.transform;
    }

    // Called from SystemRoom when hero enters new room
    public void OnEnterRoom(Room room) {
        m_room = room;
		m_roomNumInhabitables = 0;
        m_roomNumInhabitables += room.transform.GetComponentsInChildren<PropMonsterStatue>().Length;
        // Traps are counted even when inactive (the true argument), while statues are counted only
        // when active.
        m_roomNumInhabitables += room.transform.GetComponentsInChildren<BotTrap>(true).Length;
    }
    
    // Called from GUIEctoplasmBar
    // Used to instant collect stuff in boss rooms when players are away
    public Pickup[] GetGhostPickups() {
        return m_pickupContainer.GetComponentsInChildren<Pickup>();
    }

    /// <summary>
    /// Because this is a set, pausing twice from one source needs only one Resume, but each
    /// distinct source needs its own.
    /// </summary>
    public void Pause(string source) {
        m_pauseSources.Add(source);
    }

    public void Resume(string source) {
        m_pauseSources.Remove(source);
    }

    public void Update() {
        // Bail outs
        if( m_room == null || SystemMenu.GetChallengeMode() || m_pauseSources.Count > 0 || SystemTutorial.GetAllowSpawnEctoplasm() == false ) {
            return;
        }

        // Get relevant range
        MinMaxRange spawnRange = m_spawnRateBusy;

        // Determine how idle the environment is
        bool heroIdle = false;
        // The hero idle timer only builds up while the doors are open and no boss fight runs; any
        // other frame resets it to zero.
        if( m_room.GetDoorsLocked() == false && SystemLevel.GetBossEncounterActive() == false ) {
            m_heroIdleTimer += Time.deltaTime;
            if( m_heroIdleTimer >= m_heroIdleTriggerDelay ) {             
                heroIdle = true;
                spawnRange = m_spawnRateHeroIdle;
            }
        }
        else {
            m_heroIdleTimer = 0.0f;
        }

        // Dampen spawn rate if players are busy
        if( heroIdle == false ) {
            // Ghosts left over after unspawned enemies and inhabitable props are taken off count
            // as idle. For example, 3 ghosts minus 1 unspawned enemy minus 1 statue leaves 1, so
            // the ghost idle timer runs.
            int numGhosts = SystemPlayers.GetNumGhosts();
            numGhosts -= m_room.GetNumUnspawnedEnemies();
            numGhosts -= m_roomNumInhabitables;

            if( numGhosts > 0 ) {
                m_ghostIdleTimer += Time.deltaTime;
                if( m_ghostIdleTimer >= m_ghostIdleTriggerDelay ) {
                    spawnRange = m_spawnRateGhostIdle;
                }
            }
            else {
                m_ghostIdleTimer = 0.0f;
            }
        }

        // Always limit spawn rate during last boss room
        if( SystemLevel.GetBossEncounterActive() ) {
            // Overrides both idle ranges whenever a boss encounter is active.
            spawnRange = m_spawnRateBoss;
        }

        // Update pickup spawning
        m_spawnTimer += Time.deltaTime;
        // The timer is not reset unless a spawn succeeds, so a rejected position is retried on the
        // next frame.
        if( m_spawnTimer > (float)spawnRange ) {

            // Spawn a pickup at a random point on screen
            // Ensures they don't spawn in the screen walls
            bool spawned = false;
            // Offset from the camera position to the viewport point at the horizontal constraint
            // and the smaller vertical constraint. Scaling it by a random -1 to 1 on each axis
            // below spreads spawns in a box mirrored about the camera.
            Vector2 pos = (Vector2)SystemLevel.GetCamera().GetComponent<Camera>().ViewportToWorldPoint(new Vector3(PlayerMovement.GHOST_CONSTRAINT_HORIZ, Mathf.Min(PlayerMovement.GHOST_CONSTRAINT_TOP, PlayerMovement.GHOST_CONSTRAINT_BOTTOM), 0)) - (Vector2)SystemLevel.GetCamera().transform.position;

            pos.Scale(new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)));
            pos += (Vector2)SystemLevel.GetCamera().transform.position;

            // Only points outside the room's area are used.
            if( m_room != null && m_room.IsPointInRoom(pos) == false ) {
                // Spawn
                GameObject go = m_prefabPickup.gameObject.Spawn(pos, Quaternion.identity, m_pickupContainer);
                // Reparents explicitly after spawning, so the pickup sits under the container that
                // GetGhostPickups searches.
                go.transform.parent = m_pickupContainer;
                spawned = true;
            }

            // Randomise timer again
            if( spawned ) {
                m_spawnTimer = 0.0f;
                // The three idle and busy ranges are re-rolled together so the next interval is
                // fresh whichever range is picked; the boss range is not re-rolled.
                m_spawnRateBusy.Randomise();
                m_spawnRateGhostIdle.Randomise();
                m_spawnRateHeroIdle.Randomise();
            }
        }
    }

    Vector2 NegX(Vector2 val) {
        return new Vector2(-val.x, val.y);
    }

    Vector2 NegY(Vector2 val) {
        return new Vector2(val.x, -val.y);
    }
}
