/*
 * Serializable settings for spawning an effect object: where it appears, random ranges for angle,
 * scale, offset and spawn delay, aim offsets, attach and end-of-animation handling, and rotation
 * speed and limit.
 */
using UnityEngine;
using System;

[Serializable]
public class DamageEffectData
{
    public enum eSpawnPoint
    {
        Node,
        ClosestEnemy,
        RoomCenter,
        RoomRandom,
        Position
    };
    public GameObject m_object;
    public eSpawnPoint m_spawnPoint;
    public MinMaxRange m_angle = new MinMaxRange (0);
    public MinMaxRange m_scaleX = new MinMaxRange (1f);
    public MinMaxRange m_scaleY = new MinMaxRange (1f);
    public MinMaxRange m_offsetX = new MinMaxRange (0);
    public MinMaxRange m_offsetY = new MinMaxRange (0);
    public Vector2 m_offsetAimUp = Vector2.zero;
    public Vector2 m_offsetAimDown = Vector2.zero;
    public bool m_attach = false;
    public bool m_detatchOnAnimEnd = false;
    public bool m_destroyOnAnimEnd = true;
	public bool m_rotateOffsetX = true;
    public MinMaxRange m_spawnDelay = new MinMaxRange(0);
    public float m_rotateSpeed = 0;
    public float m_rotateLimit = 0;

    /// <summary>
    /// Returns the object's name, or null when no object is set, so an entry reads as its effect.
    /// </summary>
    public override String ToString ()
    {
        if ( m_object != null )
        {
            return m_object.name;
        }
        return null;
    }
}
