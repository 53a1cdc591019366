/*
 * Base class for boss bots; by default it never inhabits and reports its own position.
 */
using UnityEngine;

public class BotBoss : Bot 
{
	public virtual bool GetShouldInhabit(PlayerData data) { return false; }
	public virtual Vector2 GetInhabitPos() { return transform.position; }
}
