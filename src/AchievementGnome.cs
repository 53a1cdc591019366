/*
 * Adds up the gold human players knock out of others through one of the listed monsters, keeps the
 * running total in saves, and unlocks once it reaches the requirement. Each player's gold-loss
 * callback feeds the total, and the total is then re-checked.
 */
using UnityEngine;
using System;

public class AchievementDataGnome : AchievementData
{
    public GameObject[] m_usingMonster;
    [Header("Achievement Specific Data")]
    public int m_requiredGoldToKnockOut = 5;
}

[Serializable]
public class AchievementGnome : AchievementGenericBase<AchievementDataGnome>
{
    private float m_goldKnockedOut = 0.0f;

    protected override bool ShouldUnlock()
    {
        return m_goldKnockedOut >= m_data.m_requiredGoldToKnockOut;
    }

    public override float GetProgress()
    {
        // Float division, e.g. 2.5 of 5 gives 0.5.
        return m_goldKnockedOut / m_data.m_requiredGoldToKnockOut;
    }

    protected override void Sync(SaveHelper save, string prefix)
    {
        // The total is read or written under the key prefix plus "GKO".
        save.Sync(prefix + "GKO", ref m_goldKnockedOut);
    }

    public override void OnPlayersConfirmed()
    {
        foreach (var player in SystemPlayers.GetPlayers())
        {
            player.CallbackOnLoseGold += CallbackOnLoseGold;
        }
    }

    private void CallbackOnLoseGold( PlayerData player, DamageSource source, float amount)
    {
        if( GetMatchAchivementsDisabled(false))
        {
            return;
        }

        if( player == null || source == null || source.m_sourcePlayer == null || source.m_sourceOwner == null)
        {
            return;
        }

        if (GetPlayerAchievementsDisabled(source.m_sourcePlayer))
        {
            return;
        }

        // Credit is matched by the clone-stripped name of the damage source's owner against each
        // listed monster's name.
        var sourceName = StripClone(source.m_sourceOwner.name);

        if (!Array.Exists(m_data.m_usingMonster, (item) => item.name == sourceName))
        {
            return;
        }

        m_goldKnockedOut += amount;
        SetDirty();
        Check();
    }
}
