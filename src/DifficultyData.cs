/*
 * Holds one difficulty level's tuning for bot behaviour as serializable fields that can be edited
 * in the inspector. The Header attributes group them into targeting, attacks, retreat and idle,
 * damage avoidance, exploration, ghost, boss and trap settings. Most of the values are MinMaxRange
 * timings. The only calculation is GetSpecialDelayTime, which scales the special-attack delay
 * range by a charge time, caps it at m_specialDelayMax and then picks a random delay within the
 * result.
 */
using System;
using UnityEngine;

[Serializable]
public class DifficultyData
{
    public string m_displayName;

    [Header("Targeting")]
    public MinMaxRange m_targetChangeTime = new MinMaxRange(2.0f, 4.0f);
    public float m_targetAngleErrorMax = 10.0f;
    /// <summary>
    /// Sampled by callers that are not in these files. It is created empty, so it has no keys until
    /// it is edited in the inspector.
    /// </summary>
    public AnimationCurve m_targetAngleErrorCurve = new AnimationCurve();

    public MinMaxRange m_targetErrorUpdateFrequency = new MinMaxRange(0.01f, 0.5f);

    public float m_followVelTightness = 2.0f;
    public float m_followPosTightness = 20.0f;

    [Header("Attack")]
    public MinMaxRange m_attackDelayMult = new MinMaxRange(0);

    [Header("Special Attack")]
    public MinMaxRange m_specialDelayMult = new MinMaxRange(0); //relative to special charge amount
    public float m_specialDelayMax;

    [Header("Retreat/Idle")]
    public float m_rangeRetreatMax = 1000.0f;
    public MinMaxRange m_retreatTargetUpdateTime = new MinMaxRange(0.1f);
    public MinMaxRange m_idleTargetUpdateTime = new MinMaxRange(0.5f, 1.0f);
    public float m_retreatRunAngleRange;
    public float m_idleRunAngleRange = 20.0f;

    [Header("Agressive/Defensiveness")]
    public float m_heroAgressiveTimeMult = 1.0f;
    public float m_heroDefensiveTimeMult = 1.0f;
    public float m_monsterAgressiveTimeMult = 1.0f;
    public float m_monsterDefensiveTimeMult = 1.0f;

    [Header("Damage Avoidance")]
    public MinMaxRange m_damageAvoidOnTime = new MinMaxRange(0);
    public MinMaxRange m_damageAvoidOffTime = new MinMaxRange(0);
    public MinMaxRange m_noticeDamageEffectTime = new MinMaxRange(0.1f, 0.2f);

    [Header("Hero Exploration")]
    public MinMaxRange m_heroEnterNewRoomThinkTime = new MinMaxRange(0.7f, 1.25f);
    public MinMaxRange m_heroEnterOldRoomThinkTime = new MinMaxRange(0.3f, 0.75f);

    [Header("Hero battle")]
    [Tooltip("After hero battle starts, bots will wait this long before moving or attacking")]
    public MinMaxRange m_heroBattleMoveDelay = new MinMaxRange(0.05f, 0.5f);

    [Header("Ghost")]
    public MinMaxRange m_ghostNewTargetSelectDelay = new MinMaxRange(0.5f, 1.25f);
    public MinMaxRange m_ghostSeePowerupDelay = new MinMaxRange(1.0f, 3.0f);
    public float m_spawnBlobChanceMultiplier = 1.0f;

    [Header("Boss Hydra")]
    public MinMaxRange m_bossHydraSeePropTime = new MinMaxRange(1.0f, 2.0f);

    [Header("Traps enter/exit")]
    [Tooltip("Time after hero is out of range before exiting trap to find a better one")]
    public MinMaxRange m_exitTrapWhenHeroOutOfRange = new MinMaxRange(1.0f, 2.0f);
    [Tooltip("Min trap cooldown before bot will decide to exit")]
    public MinMaxRange m_exitTrapWhenCooldown = new MinMaxRange(0.7f);
    [Tooltip("Chance to exit trap if cooldown condition is met")]
    public float m_exitTrapAfterAttackChance = 0.75f;
    [Tooltip("How long after attacking before bot will exit")]
    public MinMaxRange m_exitTrapAfterAttackWait = new MinMaxRange(0.4f, 0.7f);

    [Header("Trap attack")]
    [Tooltip("Time to wait after trap is ready before using it (multiplied by total attack time)")]
    public MinMaxRange m_trapDelayMult = new MinMaxRange(0);
    [Tooltip("Time to wait after trap is ready before using it (max seconds to wait)")]
    public float m_trapDelayMax;
    [Tooltip("How often to press the button when trying to enter trap")]
    public MinMaxRange m_buttonPressTimer = new MinMaxRange(0.125f, 0.5f);
    [Tooltip("How long to wait to attack when hero in range of crosshair")]
    public MinMaxRange m_trapCrosshairAttackDelay = new MinMaxRange(0.1f, 0.5f);

    /// <summary>
    /// Multiplies both ends of m_specialDelayMult by the charge time, then limits the upper end to
    /// m_specialDelayMax. For example, a multiplier range of 0.5 to 1.0, a charge time of 4 and a
    /// cap of 3 give min 2 and max min(4, 3) = 3, so the result is a random value between 2 and 3.
    /// </summary>
    public float GetSpecialDelayTime(float specialChargeTime)
    {
        float min = m_specialDelayMult.m_min * specialChargeTime;
        // If the range has no max, the upper end falls back to the scaled min. The result is then
        // the scaled min, or the cap if the cap is smaller.
        float max = Mathf.Min(m_specialDelayMult.m_hasMax ? (m_specialDelayMult.m_max * specialChargeTime) : min, m_specialDelayMax);
        // When min is not below max, max is returned directly instead of sampling. This is also
        // how the cap wins over a larger min. With m_specialDelayMax left at its default of 0 and
        // a non-negative min, the result is 0.
        return min >= max ? max : UnityEngine.Random.Range(min, max);
    }
}
