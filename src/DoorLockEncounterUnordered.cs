/*
 * Spawns smashable lock props in a room and returns true only when at least one was placed, which
 * signals that enemies should follow.
 */
using UnityEngine;

public class DoorLockEncounterUnordered : DoorLockEncounter
{
    [SerializeField]
    SpawnGroup              m_smashableLockPrefabs;

    [Tooltip("Added to the number of props that will spawn accourding to the rooms 'max crystals'")]
    [SerializeField]
    int                     m_lockCountAdditonal = 0;
    
    public override bool SpawnEncounter(Room room)
    {
        // spawn a "lock" that the player must smash, then spawn the enemies
        bool spawnEncounterAfterClosed = false;

        // Example: additional 1, max crystals 3 and a random 4.6 that rounds to 5 give 1 + min(3,
        // 5) = 4 locks.
        int lockCount = m_lockCountAdditonal + Mathf.Min(room.m_maxCrystals, Mathf.RoundToInt(SystemBalance.LocksPerRoom.GetRandom()));

        if (room.SpawnProps(m_smashableLockPrefabs, lockCount) > 0)
        {
            spawnEncounterAfterClosed = true;
        }

        return spawnEncounterAfterClosed;
    }
}
