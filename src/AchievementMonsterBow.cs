/*
 * Unlocks when a required monster kills a hero who holds a required weapon, once that monster has
 * been present long enough while it was the only non-fodder monster player. Player-assignment
 * callbacks collect matching monsters and record whether the hero's weapon qualifies. Update
 * prunes dead or excluded monsters and advances the encounter timer. The hero's death callback
 * then checks the timer and whether the killer is one of the tracked monsters.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AchievementMonsterBow : AchievementGenericBase<AchievementDataMonsterBow>
{
    /// <summary>
    /// Counts seconds while tracked monsters exist and exactly one monster player is not in fodder.
    /// It is reset to zero once no tracked monster remains.
    /// </summary>
    private float m_encounterTimer;
    private bool m_heroHasWeapon;
    private List<Player> m_monsters = new List<Player>();

    public override void Update()
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (!m_heroHasWeapon)
            return;

        // Iterating backwards keeps RemoveAt from skipping the element after each removal.
        for (int i = m_monsters.Count - 1; i >= 0; --i)
        {
            Player monster = m_monsters[i];

            if (monster == null || GetPlayerAchievementsDisabled(monster.GetPlayerData()) || !monster.GetPlayerData().IsAlive)
                m_monsters.RemoveAt(i);
        }

        if (m_monsters.Count > 0)
        {
            // The timer stops growing once it reaches the requirement; for example, with 1.0 s
            // required and 0.4 s frames it ends at 1.2 s. OnHeroDie only checks that it was
            // reached.
            if (m_encounterTimer < m_data.m_requiredEncounterTime)
            {
                //Only count this one player
                int numMonsterPlayers = 0;

                SystemPlayers.GetActivePlayers().ForEach(item =>
                {
                    if (item.IsMonster && !item.IsInhabitingFodder)
                        ++numMonsterPlayers;
                });

                // With two or more non-fodder monster players the timer pauses instead of
                // resetting.
                if (numMonsterPlayers == 1)
                    m_encounterTimer += Time.deltaTime;
            }
        }
        else
        {
            if (m_encounterTimer > 0f)
                m_encounterTimer = 0f;
        }
    }

    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackPlayerAssignedToObject += new System.Action<PlayerData, GameObject>(CallbackPlayerAssignedToObject);
        }
    }

    private void CallbackPlayerAssignedToObject(PlayerData playerData, GameObject obj)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (playerData.IsHero)
        {
            Player playerComponent = obj.GetComponent<Player>();
            
            if (playerComponent != null)
            {
                // The weapon flag is recomputed whenever the hero or a required monster gets an
                // object, so it reflects the hero's weapon data at the latest assignment.
                m_heroHasWeapon = CheckHeroWeaponRequirement(playerData);
                playerComponent.CallbackOnDie += OnHeroDie;
            }
        }
        else
        {
            if (GetPlayerAchievementsDisabled(playerData))
                return;

            string sourceName = StripClone(obj.name);

            if (System.Array.Exists(m_data.m_monsterRequired, item => item.name == sourceName))
            {
                Player playerComponent = obj.GetComponent<Player>();
                
                if (playerComponent == null)
                    return;

                m_heroHasWeapon = CheckHeroWeaponRequirement(SystemLevel.GetHeroPlayerData());
                m_monsters.Add(playerComponent);
            }
        }
    }

    private void OnHeroDie(Player player, DamageInfo damageInfo)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (damageInfo == null || damageInfo.m_source == null || damageInfo.m_source.m_sourcePlayer == null)
            return;

        PlayerData heroPlayerData = player.GetPlayerData();

        if (heroPlayerData == null)
            return;

        if (!m_heroHasWeapon)
            return;

        PlayerData sourcePlayerData = damageInfo.m_source.m_sourcePlayer;

        if (m_encounterTimer >= m_data.m_requiredEncounterTime && m_monsters.Exists(item => item.GetPlayerData() == sourcePlayerData))
            Unlock();
    }

    private bool CheckHeroWeaponRequirement(PlayerData heroPlayerData)
    {
        if (m_data.m_weaponRequired.Length > 0 && heroPlayerData != null)
        {
            Weapon heroWeapon = heroPlayerData.GameData.GetWeaponData().m_weapon;
            string heroWeaponCombo = heroPlayerData.GameData.GetWeaponData().m_combo != null ? heroPlayerData.GameData.GetWeaponData().m_combo.m_name : string.Empty;

            // An empty combo in a requirement accepts any combo. An empty requirement list or a
            // null hero gives false, and the achievement then cannot unlock.
            return System.Array.Exists(m_data.m_weaponRequired, item => item.m_weapon == heroWeapon && (string.IsNullOrEmpty(item.m_combo) || item.m_combo == heroWeaponCombo));
        }

        return false;
    }
}
