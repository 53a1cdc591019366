/*
 * Unlocks when a single damage source object, such as one bolt, kills enough monsters. Each
 * spawned monster that has a Player component gets a death handler, and that handler credits kills
 * by human heroes to the object that dealt them.
 */
using UnityEngine;
using System;

public class AchievementDataCrossbow : AchievementData
{
    [Header("Achievement Specific Data")]
    public DamageEffect[] m_withDamageEffect;

    public int m_requiredKillsInSingleShot = 3;
}

[Serializable]
public class AchievementCrossbow : AchievementGenericBase<AchievementDataCrossbow>
{
    private GameObject m_crossbowBolt = null;
    private int m_numKills = 0;

    public override void OnSystemLevelStart()
    {
        Singleton<SystemLevel>.Get.CallbackOnSpawnMonster += CallbackOnSpawnMonster;
    }

    private void CallbackOnSpawnMonster(GameObject obj)
    {
        Player player = obj.GetComponent<Player>();
        if( player == null ) { return; }
        player.CallbackOnDie += CallbackOnDie;
    }

    private void CallbackOnDie(Player player, DamageInfo damageInfo)
    {
        if (damageInfo == null || damageInfo.m_source == null || damageInfo.m_source.m_sourcePlayer == null)
        {
            return;
        }

        PlayerData sourcePlayerData = damageInfo.m_source.m_sourcePlayer;

        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(sourcePlayerData) )
        {
            return;
        }

        if (!sourcePlayerData.IsHero)
        {
            return;
        }

        if (damageInfo.m_source.m_source == null)
        {
            return;
        }

        // A new source object restarts the count. When damage effects are listed, a source whose
        // clone-stripped name matches none of them is ignored and the current count is kept; an
        // empty list accepts any source.
        if (m_crossbowBolt != damageInfo.m_source.m_source)
        {
            if (m_data.m_withDamageEffect.Length > 0)
            {
                var sourceName = StripClone(damageInfo.m_source.m_source.name);
                if (!Array.Exists(m_data.m_withDamageEffect, (item) => item.name == sourceName))
                {
                    return;
                }
            }

            m_numKills = 0;
            m_crossbowBolt = damageInfo.m_source.m_source;
        }

        ++m_numKills;

        // With 3 required, three deaths in a row from the same object unlock it.
        if( m_numKills >= m_data.m_requiredKillsInSingleShot )
        {
            Unlock();
        }
    }
}
