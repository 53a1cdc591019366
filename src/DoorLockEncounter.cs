/*
 * Default encounter: spawns nothing in the room and reports false.
 */
using UnityEngine;

public class DoorLockEncounter : MonoBehaviour
{
    public virtual bool SpawnEncounter(Room room) { return false; }
}
