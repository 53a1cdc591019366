/*
 * Serializable attack settings with no behaviour of their own: clips chosen per angle range,
 * sounds, cooldown, movement-input ratios and push timing, plus optional bot range and
 * line-of-sight settings.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class AttackDataAnimAngle
{
    public exSpriteAnimClip m_animation = null;
    public MinMaxRange m_angleRange = new MinMaxRange(60,120);
}

[Serializable]
public class BotAttackData
{
    public float m_rangeRetreat = 0;
    public float m_rangeInner = 0;
    public float m_rangeOuter = 0;
    public bool m_retreatWhileAttacking = false;
    public bool m_requireLineOfSight = false;
}

[Serializable]
public class AttackData
{
    public exSpriteAnimClip m_animationFront;
    /// <summary>
    /// Clips each paired with their own angle range, 60 to 120 by default, alongside the single
    /// m_animationFront clip.
    /// </summary>
    public List<AttackDataAnimAngle> m_animAngles = new List<AttackDataAnimAngle>();
    public AudioCue m_sound;
    public AudioCue m_soundContact;
    public float m_cooldown = 0.2f;
    public float m_moveInputRatioMin = 1.0f;
    public float m_moveInputRatioMax = 1.0f;
    public float m_pushTime = 0.4f;
    public float m_pushOnContact = 0.0f;
    public bool m_stopOnContact = false;
    public BotAttackData m_botData = null;
}
