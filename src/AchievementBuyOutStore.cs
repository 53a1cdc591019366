/*
 * Unlocks when one human player buys a set number of items in a row from the power-up room's
 * purchasable props. Each level start resets the streak and, once the map is built, hooks every
 * prop's purchase callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementDataBuyOutStore : AchievementData
{
    [Header("Achievement Specific Data")]
    public int m_numItemsInStoreToBuy = 10;
}

[Serializable]
public class AchievementBuyOutStore : AchievementGenericBase<AchievementDataBuyOutStore>
{
    PlayerData m_purchasingHero = null;
    int numPurchased = 0;

    public override void OnSystemLevelStart()
    {
        Singleton<SystemLevel>.Get.CallbackOnMapBuildingComplete += CallbackOnMapBuildingComplete;
        m_purchasingHero = null;
        numPurchased = 0;
    }
    
    private void CallbackOnMapBuildingComplete()
    {
        List<PropPurchasable> purchasableProps = SystemLevel.MapGenerator.GetPowerupRoomData().GetPurchasableProps();

        foreach (PropPurchasable purchasableProp in purchasableProps)
        {
            purchasableProp.CallbackOnPurchase += CallbackOnPurchase;
        }
    }

    private void CallbackOnPurchase(Player player, IPurchasable purchasable)
    {
        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(player.GetPlayerData()))
        {
            return;
        }

        // A purchase by another player restarts the streak for that player, e.g. with 10 required,
        // nine buys followed by someone else's buy leave the count at 1.
        if (m_purchasingHero != player.GetPlayerData())
        {
            m_purchasingHero = player.GetPlayerData();
            numPurchased = 0;
        }

        ++numPurchased;
        
        if (numPurchased >= m_data.m_numItemsInStoreToBuy)
        {
            Unlock();
        }
    }
}
