// The start: status effects that weapons give: the poison the Axe's blows carry; what the first deity's monsters bring to a
// fight: the grunt's blows knock gold out of the hero, the archer's special leaves a poison patch, the brute's raises a shield.
using System.Collections.Generic;
using UnityEngine;

public static class StatusContent
{
    // "Poisoned": three seconds, one damage a second, a green tint; it adds nothing to the weapon's cost.
    public static Status Poison()
    {
        GameObject go = Build.Prefab("StatusPoisoned");
        Status status = Build.Add<Status>(go);
        status.m_class = "Poisoned";
        status.m_description = "Poisoned: loses health over time";
        status.m_duration = 3;
        status.m_damage = 1;
        status.m_damageRate = 1;
        status.m_tintColour = Color.green;
        status.m_weaponCost = 0;
        return status;
    }

    // A monster of a kind, given what that kind brings (Deity One's; the other deities' stay plain).
    public static void Arm(string kind, GameObject monster)
    {
        Player player = monster.GetComponent<Player>();
        List<DamageEffectData> effects = Build.Get<List<DamageEffectData>>(player, "m_attackDamageEffects");
        exSpriteAnimClip special = Build.Get<AttackData>(player, "m_specialAttack").m_animationFront;
        if (kind == "Grunt")
        {
            Build.Set(effects[0].m_object.GetComponent<DamageEffect>(), "m_status", Thieving());
        }
        else if (kind == "Archer")
        {
            DamageEffectData patch = Build.Fill(new DamageEffectData());
            patch.m_object = Patch(monster.name + "Patch");
            effects.Add(patch);
            special.eventInfos[0].intParam = 1;
        }
        else if (kind == "Brute")
        {
            DamageEffectData shield = Build.Fill(new DamageEffectData());
            shield.m_object = Shield(monster.name + "Shield");
            shield.m_attach = true;
            shield.m_offsetX = new MinMaxRange(6);
            effects.Add(shield);
            special.eventInfos[0].intParam = 1;
            // Held up for a little over a second.
            foreach (exSpriteAnimClip.FrameInfo frame in special.frameInfos)
            {
                frame.length = 0.4f;
            }
        }
    }

    // "Thieving": its victim drops one to three gold, picked up one at a time; it never stays.
    static Status Thieving()
    {
        GameObject go = Build.Prefab("StatusThieving");
        StatusThieving status = Build.Add<StatusThieving>(go);
        status.m_class = "Thieving";
        Build.Set(status, "m_prefabGoldPickup", MatchPlayers.Pickup("PickupGoldDropped", "MsgCollectGold", 1, false));
        Build.Set(status, "m_goldToDrop", new MinMaxRange(1, 3));
        return status;
    }

    // A patch of poison left on the floor for four seconds: a body standing in it is poisoned while it stays.
    static GameObject Patch(string name)
    {
        GameObject go = Build.Prefab(name);
        go.layer = (int)eLayers.eZone;
        Build.Sprite(go);
        MatchContent.Box(go, 16, 12, true);
        StatusZone zone = Build.Add<StatusZone>(go);
        Build.Set(zone, "m_status", Poison());
        Build.Set(zone, "m_layerMask", (LayerMask)(1 << (int)eLayers.eDamagablePlayer));
        return MatchRooms.Timed(go, 4);
    }

    // A shield held in front: a damagable body's layer, so blows meet it; its DamageEffect carries the holder's side.
    static GameObject Shield(string name)
    {
        GameObject go = Build.Prefab(name);
        go.layer = (int)eLayers.eDamagablePlayer;
        Build.Sprite(go);
        MatchContent.Box(go, 6, 16, true);
        MatchContent.Kinematic(go);
        Build.Add<DamageEffect>(go);
        // It stops a blow when it stands between its holder and the striker, wherever the blow itself lands.
        Build.Set(Build.Add<DamageNullifier>(go), "m_blockFromAttackerPos", true);
        return go;
    }
}
