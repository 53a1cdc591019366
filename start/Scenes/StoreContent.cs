// The start: what the store and the unlocks add to the match's content: an artifact that is locked until a game's end unlocks it,
// a trade; the hero stat each level's upgrade raises.
using System;
using UnityEngine;

public static class StoreContent
{
    static Powerup s_amulet;

    // Called from MatchContent.SystemLevelPrefab with the map's PowerupRoomManager: the store's artifacts gain the amulet.
    public static void FillStore(PowerupRoomManager store)
    {
        GameObject go = Build.Prefab("PowerupAmulet");
        Build.Sprite(go);
        s_amulet = Build.Add<Powerup>(go);
        s_amulet.m_displayName = s_amulet.m_displayNameHud = "Amulet";
        s_amulet.m_description = "An amulet: raises the hero's wisdom by 2.";
        HeroStatModifier wisdom = new HeroStatModifier();
        wisdom.m_type = eHeroStatTypes.Wisdom;
        wisdom.m_amount = 2;
        s_amulet.GetHeroStatModifiers().Add(wisdom);
        s_amulet.m_powerupType = ePurchasableType.Artifact;
        s_amulet.m_cost = 40;
        Build.Set(s_amulet, "m_guiIcon", Build.Clip("PowerupAmuletIcon"));
        SpawnItem item = Build.Fill(new SpawnItem());
        item.m_object = go;
        Build.Get<SpawnGroup>(store, "m_artifacts").m_items.Add(item);

        // The trade, on the potions' shelf: the buyer takes another player's gold (PowerupTrade, used up once bought), with an
        // effect on the buyer for its success or failure.
        Powerup trade = MatchPlayers.Powerup("PowerupTrade", 25, ePurchasableType.Potion, typeof(PowerupTrade));
        trade.m_description = "Takes all of another player's gold.";
        Build.Set(trade, "m_takeFrom", Enum.Parse(Build.Get<object>(trade, "m_takeFrom").GetType(), "RandomOther"));
        Build.Set(trade, "m_giveTo", Enum.Parse(Build.Get<object>(trade, "m_giveTo").GetType(), "You"));
        Build.Set(trade, "m_action", Enum.Parse(Build.Get<object>(trade, "m_action").GetType(), "StealGold"));
        Build.Get<DamageEffectData>(trade, "m_effectOnSuccess").m_object = MatchContent.Effect("PowerupTradeSuccess");
        Build.Get<DamageEffectData>(trade, "m_effectOnFail").m_object = MatchContent.Effect("PowerupTradeFail");
        SpawnItem tradeItem = Build.Fill(new SpawnItem());
        tradeItem.m_object = trade.gameObject;
        Build.Get<SpawnGroup>(store, "m_potions").m_items.Add(tradeItem);
    }

    // Called from the first scene's SystemUnlocks builder: what a game's end may unlock.
    public static SystemUnlocks FillUnlocks(SystemUnlocks unlocks)
    {
        if (s_amulet != null)
        {
            SystemUnlocks.Unlock unlock = Build.Fill(new SystemUnlocks.Unlock());
            unlock.m_prefab = s_amulet.gameObject;
            unlock.m_description = "Amulet";
            unlocks.m_unlockables.Add(unlock);
        }
        return unlocks;
    }

    // Called from BossContent.FillConstants, once the match's hero upgrade types exist: each level's upgrade raises its own hero
    // stat by one (what GUIHeroStats shows).
    public static void FillUpgrades(Constants constants)
    {
        foreach (Constants.HeroUpgradeType upgrade in constants.m_heroUpgradeTypes)
        {
            HeroStatModifier stat = new HeroStatModifier();
            stat.m_type = (eHeroStatTypes)(int)upgrade.m_stat;
            stat.m_amount = 1;
            upgrade.m_heroStatUpgrades = new HeroStatModifier[] { stat };
        }
    }
}
