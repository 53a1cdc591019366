/*
 * Contract for anything that reports whether a door is locked.
 */
using UnityEngine;

public interface IDoorLock
{
	bool GetLocked();
}
