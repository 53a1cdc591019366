/*
 * Serializable settings for how a contact behaves: which layers it hits, whether it is destroyed
 * on hit, what it spawns and in which direction, and which animations play on contact.
 */
using UnityEngine;

[System.Serializable]
public class ContactData
{
    public enum eSpawnDirection
    {
        eBackwards,
        eForwards,
        eContactToAttacker,
        eReceiverToContact,
        eEffectToReceiver,
        eEffectToReceiverCenter,
        eAttackerToReciever,
        eReceiverToEffect,
    }

    /// <summary>
    /// -1 sets every bit, so all layers are hit by default.
    /// </summary>
    public LayerMask m_layerMask = -1;

    public bool m_destroyOnHit;

    public GameObject m_spawnOnHit;

    public eSpawnDirection m_spawnDirection;

    public eSpawnDirection m_knockbackDirection;

    public bool m_spawnAtMiddle = true;

    public bool m_hitCorpses = true;

    public bool m_hitFriendly = true;

    public exSpriteAnimClip m_animOnContact;

    public exSpriteAnimClip m_animOnContactVictim;

    public Collider m_collider;

    public ContactData()
    {
        m_layerMask = -1;
        m_destroyOnHit = false;
        m_spawnOnHit = null;
        m_spawnDirection = eSpawnDirection.eBackwards;
        m_knockbackDirection = eSpawnDirection.eBackwards;
    }
}
