/*
 * Damage effect data that adds where a powerup's effect spawns and how it is oriented, facing the
 * player by default.
 */
using UnityEngine;

[System.Serializable]
public class DamageEffectDataPowerup : DamageEffectData
{
	public Powerup.eEffectSpawnPosition		m_effectSpawnFrom;
	public Powerup.eEffectSpawnOrientation	m_effectSpawnOrientation	= Powerup.eEffectSpawnOrientation.ePlayer;
}
