/*
 * Unlocks when a hero kills one of the configured monster prefabs, optionally requiring a given
 * hero weapon and combo and a given damage-effect source. When a non-fodder monster player is
 * assigned an object whose name matches a listed prefab, the death callback of its Player
 * component is hooked. The death handler then filters on the killer, the weapon and the damage
 * effect in turn.
 */
using UnityEngine;

[System.Serializable]
public class AchievementMonsterWep : AchievementGenericBase<AchievementDataMonsterWep>
{
    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackPlayerAssignedToObject += new System.Action<PlayerData, GameObject>(CallbackPlayerAssignedToObject);
        }
    }

    private void CallbackPlayerAssignedToObject(PlayerData playerData, GameObject obj)
    {
        // Fodder-inhabiting monsters never get a death hook, so killing fodder cannot count.
        if (!playerData.IsMonster || playerData.IsInhabitingFodder)
            return;

        Player playerComponent = obj.GetComponent<Player>();
        
        if (playerComponent == null)
            return;

        // The instance name is compared with prefab names after StripClone.
        string sourceName = StripClone(obj.name);

        if (!System.Array.Exists(m_data.m_monsterToKill, item => item.name == sourceName))
            return;

        playerComponent.CallbackOnDie += CallbackOnDie;
    }

    private void CallbackOnDie(Player player, DamageInfo damageInfo)
    {
        if (damageInfo == null || damageInfo.m_source == null || damageInfo.m_source.m_sourcePlayer == null)
            return;

        PlayerData heroPlayerData = damageInfo.m_source.m_sourcePlayer;

        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(heroPlayerData))
            return;

        if (!heroPlayerData.IsHero)
            return;

        //Hero weapon
        if (m_data.m_withWeapon.Length > 0)
        {
            // When a weapon filter is set, missing weapon data or a missing weapon rejects the
            // kill. An empty combo entry accepts any combo.
            if (heroPlayerData.GameData.GetWeaponData() == null)
                return;

            Weapon heroWeapon = heroPlayerData.GameData.GetWeaponData().m_weapon;
            if (heroWeapon == null)
                return;
            
            string heroWeaponCombo = heroPlayerData.GameData.GetWeaponData().m_combo != null ? heroPlayerData.GameData.GetWeaponData().m_combo.m_name : string.Empty;

            if (!System.Array.Exists(m_data.m_withWeapon, item => item.m_weapon == heroWeapon && (string.IsNullOrEmpty(item.m_combo) || item.m_combo == heroWeaponCombo)))
                return;
        }

        //Damage effect
        if (m_data.m_withDamageEffect.Length > 0)
        {
            // When an effect filter is set, the damage source object's name must match a listed
            // effect after StripClone.
            if (damageInfo.m_source.m_source == null)
                return;

            string sourceName = StripClone(damageInfo.m_source.m_source.name);

            if (!System.Array.Exists(m_data.m_withDamageEffect, item => item.name == sourceName))
                return;
        }

        Unlock();
    }
}
