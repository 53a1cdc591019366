// The start: what a room may hold beyond its traps and plain props: the door locks an encounter places, the ghosts'
// fodder spawner, a floor of its own type.
using UnityEngine;

public static class RoomContent
{
    // The locks group's encounter: locks of any kind, in any order, that hold the room's doors shut until each is opened.
    public static GameObject Encounter(string name)
    {
        GameObject go = Build.Prefab("DoorLocks" + name);
        DoorLockEncounterUnordered encounter = Build.Add<DoorLockEncounterUnordered>(go);
        Build.Set(encounter, "m_smashableLockPrefabs", MatchContent.Group("DoorLockProps" + name, Lever(name), Breakable(name), Plate(name)));
        return go;
    }

    // A lever the hero pulls once (PropActionable); used up, the lock opens.
    static GameObject Lever(string name)
    {
        GameObject go = Lock("DoorLockLever" + name, 10, 10, true, (int)eLayers.eProp);
        MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Action>Depleted", "Deactivate>Inactive", "Disabled", "Depleted");
        PropActionable lever = Build.Add<PropActionable>(go);
        Build.Set(lever, "m_actionText", "PULL");
        Build.Set(lever, "m_timesUsable", 1);
        // It is for the locked room: it stays usable while the doors are shut, and the hero's bot pulls it.
        Build.Set(lever, "m_disabledDuringEncounter", false);
        Build.Set(lever, "m_botTargetChance", 1f);
        Build.Set(Build.Add<PropDoorLockActionable>(go), "m_botAction", PropDoorLock.eBotAction.Action);
        return go;
    }

    // A crystal only the hero's blows can break (PropHitable takes its collision away when it dies).
    static GameObject Breakable(string name)
    {
        GameObject go = Lock("DoorLockCrystal" + name, 8, 8, true, (int)eLayers.eDamagableProp);
        MatchContent.States(go, "Idle", "Death>Dead", "Dead");
        MatchContent.Kinematic(go);
        Health health = Build.Add<Health>(go);
        Build.Set(health, "m_healthMax", 3f);
        Build.Set(health, "m_allowedDamageSource", eAllowedDamageSource.Hero);
        Build.Set(Build.Add<PropHitable>(go), "m_collisionOffWhenDead", true);
        Build.Set(Build.Add<PropDoorLockBreakable>(go), "m_botAction", PropDoorLock.eBotAction.Attack);
        return go;
    }

    // A pressure plate the hero steps on.
    static GameObject Plate(string name)
    {
        GameObject go = Lock("DoorLockPlate" + name, 12, 12, true, (int)eLayers.eZone);
        MatchContent.States(go, "Idle", "Activate>Active", "Active");
        Build.Set(Build.Add<PropDoorLockPlate>(go), "m_botAction", PropDoorLock.eBotAction.WalkOver);
        return go;
    }

    // A lock's body, which keeps no one from the doors: one of each kind a room, its spawn bounds its box.
    static GameObject Lock(string name, float w, float h, bool trigger, int layer)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, w, h, trigger, layer, 400);
        SpawnConstraints constraints = Build.Add<SpawnConstraints>(go);
        Build.Set(constraints, "m_bounds", new Rect(-w / 2, -h / 2, w, h));
        Build.Set(constraints, "m_maxDuplicates", 1);
        return go;
    }

    // Where a ghost summons a fodder monster of its own, a few times a room.
    public static GameObject FodderSpawner(string name)
    {
        GameObject go = Build.Prefab("PropFodderSpawner" + name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 12, 12, true, (int)eLayers.eProp, 400);
        MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Deactivate>Inactive", "Action>Inactive");
        Build.Set(Build.Add<PropFodderSpawner>(go), "m_enemyPrefab", MatchPlayers.s_fodder);
        Build.Set(Build.Add<SpawnConstraints>(go), "m_maxDuplicates", 1);
        return go;
    }

    // A patch of floor of its own type (FloorZone); no Prop, so no one takes it for something to use.
    public static GameObject Floor(string name, FloorZone.eType type)
    {
        GameObject go = Build.Prefab("Floor" + name);
        Build.Sprite(go);
        MatchContent.Box(go, 16, 10, true, (int)eLayers.eZones, 400);
        Build.Add<FloorZone>(go).m_type = type;
        Build.Set(Build.Add<SpawnConstraints>(go), "m_bounds", new Rect(-8, -5, 16, 10));
        return go;
    }
}
