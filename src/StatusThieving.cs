/*
 * Thieving acts only as a one-off hook: on add it takes a random whole amount of gold, at most
 * what the player holds, spawns one gold pickup per unit at the player, and always refuses to
 * become an active status.
 */
using UnityEngine;

public class StatusThieving : Status
{
    [SerializeField] private GameObject m_prefabGoldPickup;

    [Header("Theiving Data")]
    [SerializeField] private MinMaxRange m_goldToDrop = new MinMaxRange(1f);

    public override bool OnAdd(GameObject gameObject, PlayerData playerData, DamageSource source)
    {
        if (playerData != null && playerData.GameObject != null && m_prefabGoldPickup != null)
        {
            // A roll of 3.7 with 10 gold loses 3; with 2 gold it loses 2.
            float goldLost = Mathf.Min(m_goldToDrop.GetRandom(), playerData.GameData.Gold);
            goldLost = Mathf.Floor(goldLost);

            playerData.LoseGold(goldLost, source);

            for (int i = 0; i < goldLost; ++i)
            {
                m_prefabGoldPickup.Spawn(playerData.GameObject.transform.position);
            }
        }

        // Always false, so the manager never stores this status, and its duration, tint and
        // effects have no effect.
        return false;
    }
}
