/*
 * Pickup collectors expose their player data and accept attached effect objects.
 */
using UnityEngine;

public interface IPickupCollector
{
	PlayerData	GetPlayerData();

	void AttachEffect( GameObject effect );
}
