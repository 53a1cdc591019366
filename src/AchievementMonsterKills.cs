/*
 * Counts hero kills of monsters, with fodder kills included only when configured, and unlocks once
 * the count reaches the configured total. Each player's kill callback increments the counter,
 * marks the achievement dirty for saving, and runs Check, which consults ShouldUnlock. The count
 * is persisted through Sync under the given prefix, so it carries across saves.
 */
using UnityEngine;

[System.Serializable]
public class AchievementMonsterKills : AchievementGenericBase<AchievementDataMonsterKills>
{
    private int m_monsterKills;

    protected override bool ShouldUnlock()
    {
        return m_monsterKills >= m_data.m_totalMonsterKillsRequired;
    }

    public override float GetProgress()
    {
        // For example, 3 kills of 5 gives 0.6. The value exceeds 1 once kills pass the total.
        return (float)(m_monsterKills) / (float)(m_data.m_totalMonsterKillsRequired);
    }

    protected override void Sync(SaveHelper save, string prefix)
    {
        save.Sync(prefix + 'K', ref m_monsterKills);
    }

    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackOnKilledMonster += new System.Action<PlayerData, PlayerData, bool>(OnKilledMonster);
        }
    }

    [System.Diagnostics.Conditional("UNITY_XBOXONE")]
    private void SendMonstersKilledEvent(int playerId)
    {
        UserData user = Singleton<SystemUsers>.Get.GetUserByPlayerId(playerId);

        if (user)
            Debug.LogFormat("[User {0}] MonstersKilled: {1}", string.IsNullOrEmpty(user.GetPlatformUid()) ? "Primary" : user.GetPlatformUid(), m_monsterKills);
    }

    private void OnKilledMonster(PlayerData playerData, PlayerData killedPlayeData, bool isFodder)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        if (!playerData.IsHero)
            return;

        if (isFodder && !m_data.m_includeFodder)
            return;

        ++m_monsterKills;
        // Marking dirty before Check means the new count is saved even when this kill does not
        // unlock.
        SetDirty();
        Check();
    }
}
