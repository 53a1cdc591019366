/*
 * Fills a powerup room with purchasable props. For each spell, artifact, potion and weapon
 * position exposed by the room's RoomPowerup, it spawns a PropPurchasable prefab and assigns it an
 * item drawn from the matching SpawnGroup. Spell and weapon draws are retried to avoid repeated
 * display names within the room. Weapons are also filtered to a price window built from the active
 * players' gold and current weapons. Every spawned prop is appended to a list that
 * GetPurchasableProps shares. After filling, the room is flagged, decorated with treasure props,
 * connected and walled.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PowerupRoomManager
{
    [SerializeField]
    SpawnGroup          m_weapons;

    [SerializeField]
    SpawnGroup          m_spells;

    [SerializeField]
    SpawnGroup          m_potions;

    [SerializeField]
    SpawnGroup          m_artifacts;

    [SerializeField]
    PropPurchasable     m_prefabPropPurchasable;

    [SerializeField]
    SpawnGroup          m_prefabTreasureProps;

    [SerializeField]
    int                 m_minDepth = 3;

    [SerializeField]
    int                 m_minRoomsFromStart = 3;

    [SerializeField]
    float               m_nextBestWeaponPriceMult = 1.1f;

    [SerializeField]
    float               m_highestMinWeaponCost = 150;

    [SerializeField]
    float               m_minWeaponPriceRangeMin = 25;

    [SerializeField]
    float               m_minWeaponPriceRangeMult = 0.6f;

    /// <summary>
    /// Grows with every prop spawned by SpawnPowerupRoom across all calls; no code in this class
    /// removes entries.
    /// </summary>
    List<PropPurchasable> m_purchasableProps = new List<PropPurchasable>();

    public int GetMinDepth()
    {
        return m_minDepth;
    }

    public int GetMinRoomsFromStart()
    {
        return m_minRoomsFromStart;
    }

    /// <summary>
    /// Rounds the cost difference, so costs closer than 0.5 compare as equal; a negative result
    /// means first is cheaper.
    /// </summary>
    int PowerupCompare(Powerup first, Powerup second)
    {
        return Mathf.RoundToInt(first.GetBaseCost() - second.GetBaseCost());
    }

    int WeaponCompare(WeaponData first, WeaponData second)
    {
        return Mathf.RoundToInt(first.GetBaseCost() - second.GetBaseCost());
    }

    public SpawnGroup GetWeaponsGroup()
    {
        return m_weapons;
    }

    public SpawnGroup GetSpellsGroup()
    {
        return m_spells;
    }

    public SpawnGroup GetPotionsGroup()
    {
        return m_potions;
    }

    public SpawnGroup GetArtifactsGroup()
    {
        return m_artifacts;
    }

    public List<PropPurchasable> GetPurchasableProps()
    {
        return m_purchasableProps;
    }

    /// <summary>
    /// Returns false and logs only when room is null; otherwise the room must carry a RoomPowerup
    /// component, since its position arrays are read directly.
    /// </summary>
    public bool SpawnPowerupRoom(Room room)
    {
        if (room != null)
        {
            RoomPowerup roomPowerup = room.GetComponent<RoomPowerup>();

            GameObject[] positions = null;
            SpawnGroup sgroup = null;

            // Spells

            sgroup = m_spells;
            positions = roomPowerup.GetSpellPositions();
            List<string> powerupNames = new List<string>();

            for (int i = 0; i < positions.Length; i++)
            {
                bool continueLoop = true;
                // Allows at most 20 draws to find a spell whose display name is not yet used in
                // this room; if all 20 collide, the last drawn duplicate is kept.
                int iters = 20;
                Powerup potion;
                do
                {
                    continueLoop = true;
                    potion = sgroup.GetObject().GetComponent<Powerup>();

                    foreach (string name in powerupNames)
                    {
                        if (name == potion.GetDisplayName())
                        {
                            continueLoop = false;
                            break;
                        }
                    }
                    iters--;
                }
                while (!continueLoop && iters > 0);

                // The name is recorded before spawning, so it still blocks later draws even if
                // SpawnInRoom returns null for this position.
                powerupNames.Add(potion.GetDisplayName());
                
                GameObject prop = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)positions[i].transform.position);
                if (prop != null)
                {
                    PropPurchasable prP = prop.GetComponent<PropPurchasable>();
                    m_purchasableProps.Add(prP);
                    prP.SetPurchasable(potion, ePurchasableType.Spell);
                }
            }

            // Artifacts

            sgroup = m_artifacts;
            positions = roomPowerup.GetArtifactPositions();

            for (int i = 0; i < positions.Length; i++)
            {
                GameObject prop = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)positions[i].transform.position);
                if (prop != null)
                {
                    PropPurchasable prP = prop.GetComponent<PropPurchasable>();
                    m_purchasableProps.Add(prP);
                    // Artifacts and potions get a single unfiltered draw each, so repeats are
                    // possible.
                    prP.SetPurchasable(sgroup.GetObject().GetComponent<Powerup>(), ePurchasableType.Artifact);
                }
            }

            // Potions

            sgroup = m_potions;
            positions = roomPowerup.GetPotionPositions();

            for (int i = 0; i < positions.Length; i++)
            {
                GameObject prop = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)positions[i].transform.position);
                if (prop != null)
                {
                    PropPurchasable prP = prop.GetComponent<PropPurchasable>();
                    m_purchasableProps.Add(prP);
                    prP.SetPurchasable(sgroup.GetObject().GetComponent<Powerup>(), ePurchasableType.Potion);
                }
            }

            // Weapons
            
            sgroup = m_weapons;
            positions = roomPowerup.GetWeaponPositions();

            // Starting at the extremes lets the loop below pull minPrice down to the lowest and
            // maxPrice up to the highest per-player bound; with no active players both start at 0.
            float minPrice = float.MaxValue;
            float maxPrice = float.MinValue;
            if (SystemPlayers.GetNumActivePlayers() < 1)
            {
                minPrice = 0;
                maxPrice = 0;
            }

            // Scans four fixed player slots and skips the inactive ones.
            for (int i = 0; i < 4; ++i)
            {
                PlayerData player = SystemPlayers.GetPlayer(i);
                if (player.IsActive)
                {
                    // Spending power is gold plus favour gold plus the trade-in value of the
                    // current weapon. For example, gold 100, favour 0, weapon cost 60, trade
                    // minimum 20 and multiplier 0.5 give 100 + (60 - 20) * 0.5 = 120.
                    float playerGold = player.GameData.Gold + player.GetGoldForFavour() + (player.GameData.GetWeaponData().GetBaseCost() - Constants.Get.m_weaponTradeMin) * Constants.Get.m_weaponTradeMultiplier;

                    // Both bounds are at least the next-best price, the current cost × 1.1 by
                    // default. Continuing the example, that is 66, so min = max(66, 60) = 66 and
                    // max = max(66, 120) = 120.
                    float tempMinPrice = Mathf.Max(player.GameData.GetWeaponData().GetBaseCost() * m_nextBestWeaponPriceMult, (playerGold * 0.5f));
                    float tempMaxPrice = Mathf.Max(player.GameData.GetWeaponData().GetBaseCost() * m_nextBestWeaponPriceMult, playerGold);

                    if (tempMinPrice < minPrice)
                        minPrice = tempMinPrice;
                    if (tempMaxPrice > maxPrice)
                        maxPrice = tempMaxPrice;
                }
            }

            // Caps the lower bound, 150 by default, so rich players can still be offered cheaper
            // weapons.
            if (minPrice > m_highestMinWeaponCost)
                minPrice = m_highestMinWeaponCost;

            // Forces the window to be at least max(25, 0.6 × minPrice) wide. With minPrice 66 the
            // width is 39.6, so a maxPrice of 80 would be raised to 105.6, while 120 stays as it
            // is.
            float minWeaponPriceRange = Mathf.Max(m_minWeaponPriceRangeMin, minPrice * m_minWeaponPriceRangeMult);
            
            if (maxPrice < minPrice + minWeaponPriceRange)
                maxPrice = minPrice + minWeaponPriceRange;

            List<string> weaponNames = new List<string>();

            for (int i = 0; i < positions.Length; i++)
            {
                GameObject go = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)positions[i].transform.position);
                if (go != null)
                {
                    WeaponData weapon = new WeaponData();
                    weapon.Init(sgroup.GetObject().GetComponent<Weapon>());

                    // Allows up to 30 redraws until the weapon's cost lies in [minPrice, maxPrice]
                    // and its name is unused; if none qualifies, the last draw is sold anyway.
                    int itersLeft = 30;

                    bool nameDoesNotExist = !weaponNames.Exists((name) =>
                    {
                        return (name == weapon.GetDisplayName());
                    });

                    while (itersLeft > 0 && (weapon.GetBaseCost() < minPrice || weapon.GetBaseCost() > maxPrice || !nameDoesNotExist))
                    {
                        itersLeft--;
                        weapon = new WeaponData();
                        weapon.Init(sgroup.GetObject().GetComponent<Weapon>());
                        nameDoesNotExist = !weaponNames.Exists((name) =>
                        {
                            return (name == weapon.GetDisplayName());
                        });
                    }

                    PropPurchasable prP = go.GetComponent<PropPurchasable>();
                    m_purchasableProps.Add(prP);
                    prP.SetPurchasable(weapon);

                    // Names are recorded only for weapons that actually spawned.
                    weaponNames.Add(weapon.GetDisplayName());
                }
            }

            room.m_hasContent = true;
            room.m_isPowerupRoom = true;

            // The treasure prop count is the sum of two random draws from the room's small and
            // large limits, rounded to an int.
            room.SpawnProps(m_prefabTreasureProps, Mathf.RoundToInt(room.m_maxSmallProps.GetRandom() + room.m_maxLargeProps.GetRandom()));
            room.OnRoomConnected();
            room.BuildWalls();
            return true;
        }
        else
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("Failed to spawn powerup room!");
            }
            return false;
        }
    }
}
