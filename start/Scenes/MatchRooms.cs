/*
 * Builds each environment prefab and everything it links: rooms with doors and walls, a store room
 * with shelf spots, doors, stairs, traps, signs, props and the hero battle scene. Environment is
 * the main entry, called once per environment by MatchContent.FillConstants; it uses the private
 * builders here and RoomContent's helpers. Room geometry works from a half size: a room spans −w
 * to w by −h to h, and walls sit just outside that box, with gaps at the middle of each side for
 * doors. The store teleporter prefab is cached across environments until Reset, which
 * MatchPlayers.Make calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The match's places: environments with their rooms, doors, stairs, traps, locks and props; the hero battle's scene.
public static class MatchRooms
{
    /// <summary>
    /// So a full room is 128 by 80 across.
    /// </summary>
    const float W = 64f, H = 40f;   // a room's half size

    public static Environment Environment(string name, int index)
    {
        Environment env = Build.Add<Environment>(Build.Prefab("Environment" + name));
        Build.Set(env, "m_displayName", name);
        AudioCue music = ScriptableObject.CreateInstance<AudioCue>();
        music.name = "Music" + name;
        Build.Set(env, "m_music", Build.Fill(music));
        // The hall and chamber are full-size rooms, and the corridor is a smaller one.
        SpawnGroup rooms = MatchContent.Group("Rooms" + name, Room(name + "Hall", false), Room(name + "Chamber", false), Room(name + "Corridor", true));
        Build.Set(env, "m_roomGroupStarting", MatchContent.Group("RoomsStarting" + name, Room(name + "Start", false)));
        Build.Set(env, "m_roomGroupHeroBattle", MatchContent.Group("RoomsHeroBattle" + name, Room(name + "Arena", false)));
        // The same three-room group serves 2, 3 and 4 players.
        Build.Set(env, "m_roomGroup2p", rooms);
        Build.Set(env, "m_roomGroup3p", rooms);
        Build.Set(env, "m_roomGroup4p", rooms);
        GameObject store = Room(name + "Store", false);
        RoomPowerup shelves = Build.Add<RoomPowerup>(store);
        string[] kinds = { "Weapon", "Spell", "Artifact", "Potion" };
        for (int column = 0; column < kinds.Length; ++column)
        {
            string kind = kinds[column];
            // Two of a kind a column, one above the other; a column for each kind, each buy zone clear of the others.
            GameObject[] spots = new GameObject[2];
            for (int i = 0; i < spots.Length; ++i)
            {
                // Column x is column × 32 − 48, so weapons sit at −48, spells −16, artifacts 16
                // and potions 48; the two rows are at y 22 and −16, 38 apart.
                spots[i] = Build.Child(store, kind + i, column * 32 - 48, 22 - i * 38);
            }
            // The field name is built from the kind: "Weapon" sets m_weaponPositions and
            // "Artifact" sets m_artifactPositions.
            Build.Set(shelves, "m_" + kind.ToLower() + "Positions", spots);
        }
        // The store is itself built by Room, so it carries a Room component for this lookup.
        Build.Set(env, "m_roomStore", store.GetComponent<Room>());
        Build.Set(env, "m_roomPortal", Room(name + "Portal", false).GetComponent<Room>());
        // Two side doors built separately under the same name, then one top door and one bottom
        // door.
        Build.Set(env, "m_doors", new GameObject[] { Door(name + "DoorSide"), Door(name + "DoorSide"), Door(name + "DoorTop"), Door(name + "DoorBottom") });
        Build.Set(env, "m_stairs", Stairs(name));
        Build.Set(env, "m_traps", MatchContent.Group("Traps" + name, Trap(name + "TrapSpikes", typeof(PropTrap), typeof(BotTrap)),
            Trap(name + "TrapCrosshair", typeof(PropTrapAimCrosshair), typeof(BotTrapAimCrosshair))));
        Build.Set(env, "m_locks", MatchContent.Group("Locks" + name, RoomContent.Encounter(name)));
        Build.Set(env, "m_propsDecal", MatchContent.Group("PropsDecal" + name, Prop(name + "Blood", false), RoomContent.Floor(name + "Puddle", FloorZone.eType.Water)));
        Build.Set(env, "m_propsSmall", MatchContent.Group("PropsSmall" + name, Prop(name + "Bones", false)));
        Build.Set(env, "m_propsLarge", MatchContent.Group("PropsLarge" + name, Prop(name + "Crate", true), RoomContent.FodderSpawner(name)));
        Build.Set(env, "m_propsFeature", MatchContent.Group("PropsFeature" + name, Prop(name + "Books", true)));
        // StoreTeleporter returns the cached prefab, so every environment and Constants share one
        // teleporter until Reset.
        Build.Set(env, "m_storeTeleporter", StoreTeleporter());
        Build.Set(env, "m_signTips", Sign(name));
        // Three floor names for each environment, such as "The Crypt Gate".
        Build.Set(env, "m_floorNames", new string[] { "The " + name + " Gate", "The " + name + " Deeps", "The " + name + " Halls" });
        return env;
    }

    // A room: its floor sprite, bounds, camera rect, a door each way and walls around with gaps at the doors.
    static GameObject Room(string name, bool corridor)
    {
        // Corridors use 0.75 W by 0.6 H, a half size of 48 by 24 (96 by 48 across), against 128 by
        // 80 for other rooms.
        float w = corridor ? W * 0.75f : W, h = corridor ? H * 0.6f : H;
        GameObject go = Build.Prefab("Room" + name);
        Build.Sprite(go);
        GameObject bounds = Build.Child(go, "RoomBounds");
        bounds.layer = (int)eLayers.eRoomBounds;
        // The bounds are given twice: a polygon through the four corners and a trigger box of the
        // same size, 400 deep.
        CollisionShape2D shape = Build.Add<CollisionShape2D>(bounds);
        shape.m_points = new List<Vector2> { new Vector2(-w, -h), new Vector2(-w, h), new Vector2(w, h), new Vector2(w, -h) };
        BoxCollider box = MatchContent.Box(bounds, w * 2, h * 2, true, -1, 400);
        Room room = Build.Add<Room>(go);
        // The Rect starts at the bottom-left corner and spans the full size, so a full room gives
        // (−64, −40, 128, 80).
        room.m_cameraBounds = new Rect(-w, -h, w * 2, h * 2);
        room.m_corridor = corridor;
        DoorsAndWalls(room, go, w, h);
        return go;
    }

    // A door in the middle of each side, and the walls beside the doorways.
    public static void DoorsAndWalls(Room room, GameObject go, float w, float h)
    {
        // One door at the midpoint of each side, in the order left, right, up, down.
        room.m_doors = new List<DoorData>();
        AddDoor(room, DoorData.eDirection.Left, new Vector2(-w, 0));
        AddDoor(room, DoorData.eDirection.Right, new Vector2(w, 0));
        AddDoor(room, DoorData.eDirection.Up, new Vector2(0, h));
        AddDoor(room, DoorData.eDirection.Down, new Vector2(0, -h));
        room.m_wallContainer = Build.Child(go, "Walls");
        room.m_topWallContainer = Build.Child(go, "TopWalls");
        // gapSide and gapTop are the doorway widths and t is the wall thickness. Each side gets
        // two segments of (length − gap) / 2: for a 64 by 40 room, side segments are (80 − 20) / 2
        // = 30 long and top segments (128 − 16) / 2 = 56.
        float gapSide = 20, gapTop = 16, t = 6;
        float side = (h * 2 - gapSide) / 2, top = (w * 2 - gapTop) / 2;
        // Side walls are centred half a thickness outside x = ±w, and each reaches from a corner
        // inward; for h 40 the upper one spans y 10 to 40, leaving a 20 gap around y 0.
        Wall(room.m_wallContainer, -w - t / 2, h - side / 2, t, side, 9);
        Wall(room.m_wallContainer, -w - t / 2, -h + side / 2, t, side, 9);
        Wall(room.m_wallContainer, w + t / 2, h - side / 2, t, side, 9);
        Wall(room.m_wallContainer, w + t / 2, -h + side / 2, t, side, 9);
        // The top and bottom segments follow the same pattern: for w 64 the left one is centred at
        // −36 and spans −64 to −8, leaving a 16 gap around x 0. The two top segments use layer 24,
        // and every other wall uses 9.
        Wall(room.m_wallContainer, -w + top / 2, h + t / 2, top, t, 24);
        Wall(room.m_wallContainer, w - top / 2, h + t / 2, top, t, 24);
        Wall(room.m_wallContainer, -w + top / 2, -h - t / 2, top, t, 9);
        Wall(room.m_wallContainer, w - top / 2, -h - t / 2, top, t, 9);
    }

    static void AddDoor(Room room, DoorData.eDirection direction, Vector2 position)
    {
        DoorData door = Build.Fill(new DoorData());
        door.m_direction = direction;
        door.m_position = position;
        room.m_doors.Add(door);
    }

    // Rooms sit at z 100 and bodies at 0: walls reach down to the bodies.
    static void Wall(GameObject parent, float x, float y, float w, float h, int layer)
    {
        GameObject wall = Build.Child(parent, "Wall", x, y);
        // A layer is always passed here, so Box sets it on the wall, and the 400 depth lets the
        // box span that z distance.
        MatchContent.Box(wall, w, h, false, layer, 400);
    }

    static GameObject Door(string name)
    {
        // A solid 16 by 20 box on the same layer as the side walls.
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 16, 20, false, 9, 400);
        // MatchParts.Fill gives each of Door's empty serialized fields a child part.
        Door door = MatchParts.Fill(Build.Add<Door>(go));
        foreach (string kind in new string[] { "", "Flip", "Store", "StoreFlip" })
        {
            foreach (string state in new string[] { "Close", "Closed", "Open", "Opened" })
            {
                // Sixteen clips, four variants by four states; for example, field
                // m_animStoreFlipOpened gets the door's name plus "StoreFlipOpened".
                Build.Set(door, "m_anim" + kind + state, Build.Clip(name + kind + state));
            }
        }
        // The machine's states use the plain names; Close plays into Closed and Open into Opened.
        MatchContent.States(go, "Close>Closed", "Closed", "Open>Opened", "Opened");
        return go;
    }

    static GameObject Stairs(string name)
    {
        GameObject go = Build.Prefab(name + "Stairs");
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 10, 10, true, -1, 400);
        Stairs stairs = Build.Add<Stairs>(go);
        stairs.m_heroAnimation = Build.Clip(name + "StairsHero", 3);
        // Closing plays into Closed and Opening into Opened, and the spawn bounds are a 16 by 16
        // square centred on the stairs.
        MatchContent.States(go, "Opened", "Closing>Closed", "Closed", "Opening>Opened");
        Build.Set(Build.Add<SpawnConstraints>(go), "m_bounds", new Rect(-8, -8, 16, 16));
        return go;
    }

    public static GameObject PropSpawner()
    {
        GameObject go = Build.Prefab("PropSpawner");
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 12, 12, true, (int)eLayers.eProp, 400);
        // Activate plays into Active, Deactivate into Inactive, and Suck into Action, which plays
        // into Used.
        MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Deactivate>Inactive", "Action>Used", "Used", "Suck>Action");
        Build.Set(Build.Add<PropSpawner>(go), "m_spawnEffectSprite", Build.Sprite(Build.Child(go, "SpawnEffect")));
        Build.Set(Build.Add<SpawnConstraints>(go), "m_bounds", new Rect(-8, -8, 16, 16));
        return go;
    }

    public static GameObject Statue()
    {
        GameObject go = Build.Prefab("PropMonsterStatue");
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 10, 10, true, (int)eLayers.eProp, 400);
        PropMonsterStatue statue = Build.Add<PropMonsterStatue>(go);
        Build.Set(statue, "m_prefabActionableIndicator", MatchContent.Effect("StatueIndicator"));
        // The monsters come from StartingMonsters, cached under "Statue"; because that name is not
        // "Deity One", they are not armed.
        Build.Set(statue, "m_prefabMonsterGroup", MatchContent.Group("StatueMonsters", MatchPlayers.StartingMonsters("Statue")));
        Build.Add<SpawnConstraints>(go);
        return go;
    }

    // A prop that stands in the room: large ones block, small ones lie on the floor.
    public static GameObject Prop(string name, bool solid)
    {
        GameObject go = Build.Prefab("Prop" + name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        // Only solid props get a collider, 8 by 8 on the prop layer; the rest have none.
        if (solid)
        {
            MatchContent.Box(go, 8, 8, false, (int)eLayers.eProp, 400);
        }
        Build.Add<Prop>(go);
        Build.Add<SpawnConstraints>(go);
        return go;
    }

    // A trap aimed by turning (PropTrap) or with a crosshair moved over the room (PropTrapAimCrosshair), with its bot.
    static GameObject Trap(string name, Type trapType, Type botType)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 12, 12, true, (int)eLayers.eProp, 400);
        // The bot comes first: its presses are read by the trap's states the same frame.
        ((Behaviour)Build.Add(go, botType)).enabled = false;
        // Its states by the names PropTrap looks up; its action strikes once where it aims.
        AnimStateMachine states = MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Action>Active", "Deactivate>Inactive", "Despawn", "Disabled");
        AttackData attack = Build.Fill(new AttackData());
        // The attack reuses the clip of state index 3, "Action>Active", and AnimAttack at time 0
        // fires as that clip starts; reordering the states above would change which clip this
        // picks.
        attack.m_animationFront = states.m_states[3].m_animation;
        Build.AnimAttack(attack.m_animationFront, 0);
        attack.m_cooldown = 1f;
        PropTrap trap = (PropTrap)Build.Add(go, trapType);
        // Only traps whose type is PropTrapPlayerColour, or derives from it, get a default
        // material and four player materials.
        if (trap is PropTrapPlayerColour)
        {
            // A material for each player who may take it, and the one it shows when free.
            Build.Set(trap, "m_materialDefault", new Material());
            Build.Set(trap, "m_materialPlayers", new Material[] { new Material(), new Material(), new Material(), new Material() });
        }
        Build.Set(trap, "m_attacks", new List<AttackData> { attack });
        // Its blow has a DepthHandler, so that it lands at the bodies' depth (Attacks spawns such effects at z 0), not the trap's.
        DamageEffectData damage = MatchPlayers.Damage(name + "Damage", 1);
        Build.Add<DepthHandler>(damage.m_object);
        Build.Set(trap, "m_attackDamageEffects", new List<DamageEffectData> { damage });
        // TrapData adds PropTrapData to the trap's own object, with an indicator effect and a
        // direction effect.
        Build.Set(trap, "m_sharedData", TrapData(go, name));
        Build.Add<SpawnConstraints>(go);
        return go;
    }

    // What a possessable prop shares: its indicators, that it can be possessed and where it aims.
    public static PropTrapData TrapData(GameObject go, string name)
    {
        PropTrapData data = Build.Add<PropTrapData>(go);
        data.m_actionableIndicator = MatchContent.Effect(name + "Indicator");
        data.m_directionIndicator = MatchContent.Effect(name + "Direction");
        return data;
    }

    static GameObject s_teleporter;

    /// <summary>
    /// Clears the cached teleporter, so the next StoreTeleporter call builds a new one.
    /// </summary>
    public static void Reset()
    {
        s_teleporter = null;
    }

    public static GameObject StoreTeleporter()
    {
        // Built on the first call after Reset, then returned unchanged to every later caller.
        if (s_teleporter == null)
        {
            s_teleporter = Build.Prefab("PropStoreTeleporter");
            Build.Sprite(s_teleporter);
            Build.Add<exSpriteAnimation>(s_teleporter);
            MatchContent.Box(s_teleporter, 10, 10, true, (int)eLayers.eProp, 400);
            // The states PropStoreTeleporter moves between, in range of the hero or not, shut while the room's doors are locked.
            MatchContent.States(s_teleporter, "Inactive", "InactiveInRange", "Activate>Active", "Active", "ActiveInRange", "Action>Inactive", "Deactivate>Inactive", "Disabled");
            Build.Add<PropStoreTeleporter>(s_teleporter);
            Build.Add<SpawnConstraints>(s_teleporter);
        }
        return s_teleporter;
    }

    static GameObject Sign(string name)
    {
        GameObject go = Build.Prefab("PropSign" + name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 10, 10, true, (int)eLayers.eProp, 400);
        MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Deactivate>Inactive");
        Build.Add<PropSign>(go);
        Build.Add<SpawnConstraints>(go);
        return go;
    }

    public static PropPurchasable Purchasable()
    {
        GameObject go = Build.Prefab("PropPurchasable");
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        // Its buying area reaches down to where a buyer stands, below the item.
        MatchContent.Box(go, 16, 28, true, (int)eLayers.eProp, 400);
        Build.Add<ColorTinter>(go);
        PropPurchasable prop = Build.Add<PropPurchasable>(go);
        Build.Set(prop, "m_indicator", MatchContent.Effect("PurchasableIndicator"));
        Build.Set(prop, "m_cantAfford", MatchContent.Effect("PurchasableCantAfford"));
        // The bubble child has a sprite and its own Animation component, which is linked as
        // m_bubbleAnim.
        GameObject bubble = Build.Child(go, "Bubble");
        Build.Sprite(bubble);
        Build.Set(prop, "m_bubbleAnim", bubble.AddComponent<Animation>());
        return prop;
    }

    static GameObject Pose(string name, bool primary)
    {
        GameObject pose = Build.Prefab(name);
        HeroBattlePose battlePose = Build.Add<HeroBattlePose>(pose);
        battlePose.m_primary = primary;
        battlePose.m_animations = new List<exSpriteAnimClip> { Build.Clip(name + "A"), Build.Clip(name + "B") };
        battlePose.m_unityAnimation = Build.AnimClip(name);
        // Each Rect starts at its bottom-left corner. Left spans x −50 to −40 and right x 40 to
        // 50, both at y −10 to 10; top spans y 20 to 30 and bottom y −30 to −20, both at x −10 to
        // 10.
        battlePose.m_spawnAreaLeft = new Rect(-50, -10, 10, 20);
        battlePose.m_spawnAreaRight = new Rect(40, -10, 10, 20);
        battlePose.m_spawnAreaTop = new Rect(-10, 20, 20, 10);
        battlePose.m_spawnAreaBottom = new Rect(-10, -30, 20, 10);
        return pose;
    }

    // The level 1 hero battle: one scene with a primary pose and one other pose per player
    // (only the first hero may take the primary one).
    public static void FillHeroBattle(HeroBattleManager battle)
    {
        Build.Set(battle, "m_enabled", true);
        GameObject scene = Build.Prefab("HeroBattleScene");
        HeroBattleScene battleScene = Build.Add<HeroBattleScene>(scene);
        // MAX_PLAYERS + 1 poses: pose 0 is the primary one and the rest give one per player, so
        // four players would make five poses.
        GameObject[] poses = new GameObject[Constants.MAX_PLAYERS + 1];
        for (int i = 0; i < poses.Length; ++i)
        {
            poses[i] = Pose("HeroBattlePose" + i, i == 0);
        }
        battleScene.m_poses = MatchContent.Group("HeroBattlePoses", poses);
        // The scene's four prop groups are created with no items.
        battleScene.m_propsDecal = MatchContent.Group("HeroBattleDecal");
        battleScene.m_propsSmall = MatchContent.Group("HeroBattleSmall");
        battleScene.m_propsLarge = MatchContent.Group("HeroBattleLarge");
        battleScene.m_propsFeature = MatchContent.Group("HeroBattleFeature");
        Build.Set(battle, "m_heroBattleScenes", MatchContent.Group("HeroBattleScenes", scene));
        Build.Set(battle, "m_prefabSpotlight", MatchContent.Effect("HeroBattleSpotlight", "In>Idle", "Idle", "Out>Hidden", "Hidden"));
        // The flash and the fight text are removed after 0.5 and 1.5 rather than at the end of
        // their animations.
        Build.Set(battle, "m_prefabFlashFadeIn", Timed(MatchContent.Effect("HeroBattleFlash"), 0.5f));
        GameObject fight = Build.Prefab("HeroBattleFight");
        Build.Text(fight, "FIGHT!");
        Timed(fight, 1.5f);
        Build.Set(battle, "m_prefabFight", fight);
        GameObject nameText = Build.Prefab("HeroBattleNameText");
        Build.GuiText(nameText, string.Empty);
        Build.Add<HeroBattleNameText>(nameText);
        Build.Set(battle, "m_prefabNameText", nameText);
        Status winner = Build.Add<Status>(Build.Prefab("StatusHeroBattleWinner"));
        Build.Set(battle, "m_winnerStatus", winner);
        HeroBattleNarration narration = Build.Add<HeroBattleNarration>(Build.Prefab("HeroBattleNarration"));
        HeroBattleNarrationLine line = Build.Fill(new HeroBattleNarrationLine());
        // The narration line's clip is made in code, with a length of 8.
        line.m_clip = Clip("HeroBattleIntro", 8);
        narration.GetLines().Add(line);
        Build.Set(battle, "m_narration", narration);
        Build.Set(battle, "m_narrationOutro", new AudioClip[] { Clip("HeroBattleOutro", 2) });
    }

    static AudioClip Clip(string name, float length)
    {
        AudioClip clip = new AudioClip();
        clip.name = name;
        clip.length = length;
        return clip;
    }

    // An effect gone after its time.
    public static GameObject Timed(GameObject go, float time)
    {
        // With destroy-on-animation-end turned off, the effect's life comes from the time given,
        // not from its clip.
        Effect effect = Build.Add<Effect>(go);
        Build.Set(effect, "m_destroyOnAnimEnd", false);
        Build.Set(effect, "m_destroyAfterTime", time);
        return go;
    }
}
