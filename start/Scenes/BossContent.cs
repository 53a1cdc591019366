// The start: the bosses: Constants.m_bosses and each boss prefab with what its class reads (parts, doors, bots, minions), their
// entry and boss rooms; the portal room's portal; the boss encounter's data (SystemLevel.m_bossEncounter).
using System.Collections.Generic;
using UnityEngine;

public static class BossContent
{
    // Called at the end of MatchContent.FillConstants, once the environments exist.
    public static void FillConstants(Constants constants)
    {
        constants.m_bossKillerNames = "Boss Slayer\nBoss Breaker\nBoss Hunter\nBoss Bane\nBoss Nemesis\nBoss Killer Supreme";
        constants.m_bossKillerFinalNameLevel = 10;
        s_environment = constants.m_environments[0];
        s_doorSeal = null;
        StoreContent.FillUpgrades(constants);
        foreach (Environment environment in constants.m_environments)
        {
            Portal(environment.GetRoomPortal().gameObject);
        }
        constants.m_bosses = new Boss[] { BuriedStatue(), TentacleBlob(), Hydra(), InhabitableBody(), Decomposing() };
    }

    // Called from MatchContent.SystemLevelPrefab: the hero's portal animations, the boss name texts, the victory effect.
    public static void FillEncounter(BossEncounter encounter)
    {
        Build.Set(encounter, "m_playerActivatePortalAnim", Build.Clip("PlayerActivatePortal", 4));
        Build.Set(encounter, "m_playerEnterPortalAnim", Build.Clip("PlayerEnterPortal", 4));
        Build.Set(encounter, "m_playerTeleportedAnim", Build.Clip("PlayerTeleported", 4));
        Build.Set(encounter, "m_playerExitPortalAnim", Build.Clip("PlayerExitPortal", 4));
        Build.Set(encounter, "m_playerDeathAnims", new exSpriteAnimClip[] { Build.Clip("PlayerBossDeath1", 4), Build.Clip("PlayerBossDeath2", 4), Build.Clip("PlayerBossDeath3", 4) });
        Build.Set(encounter, "m_playerEnterPortalOffset", new Vector2(0, -8));
        Build.Set(encounter, "m_playerExitPortalOffset", new Vector2(0, -16));
        // The boss texts stand where the GUI camera looks (SceneGame's CameraGUI, around 0, 0).
        Build.Set(encounter, "m_bossTextPrefab", BossText("BossNameText", string.Empty, 30));
        Build.Set(encounter, "m_bossAttemptTextPrefab", BossText("BossLastAttemptText", "LAST ATTEMPT", 20));
        Build.Set(encounter, "m_bossTextOffset", new Vector2(0, 30));
        GameObject victory = MatchContent.Effect("EffectBossKilled");
        Build.Text(Build.Child(victory, "Text"), "VICTORY");
        Build.Set(encounter, "m_bossKilledEffectPrefab", Build.Add<Effect>(victory));
    }

    static TextMesh BossText(string name, string text, float y)
    {
        GameObject go = Build.Prefab(name);
        go.transform.position = new Vector3(0, y, 0);
        return Build.Text(go, text);
    }

    // A boss's common data: its name, its rooms (the first two of the first environment's rooms) and where it stands.
    static T Boss<T>(string name, string displayName) where T : Boss
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        T boss = Build.Add<T>(go);
        Build.Set(boss, "m_displayName", displayName);
        List<SpawnItem> rooms = Build.Get<SpawnGroup>(s_environment, "m_roomGroup2p").m_items;
        Build.Set(boss, "m_entryRoom", rooms[0].m_object.GetComponent<Room>());
        Build.Set(boss, "m_bossRoom", rooms[1 % rooms.Count].m_object.GetComponent<Room>());
        Build.Set(boss, "m_minPlayersRequired", 1);
        Build.Set(boss, "m_heroWinPauseTime", 1f);
        Build.Set(boss, "m_heroWinRunAroundTime", 1f);
        Build.Set(boss, "m_roomDoorSealPrefab", DoorSeal());
        // Placed in its room as props are: the room keeps its place among the props' rects.
        Build.Add<SpawnConstraints>(go);
        return boss;
    }

    static Environment s_environment;
    static GameObject s_doorSeal;
    static DamageEffectData s_hydraFire;

    // BossDoor: the seal that shuts the boss room behind the hero; it never lets anyone through.
    static GameObject DoorSeal()
    {
        if (s_doorSeal == null)
        {
            s_doorSeal = Build.Prefab("BossDoorSeal");
            // A door at each side's doorway: the hero may have come in by any of them. And one along each whole side, its inner
            // face a hair (0.001) inside the room's edge, where the neighbouring rooms' bounds begin: a body pressed against the
            // side, at the doorway or the walls beside it, stays in the boss room's bounds alone.
            float[][] doors = { new float[] { 0, -40, 16, 8 }, new float[] { 0, 40, 16, 8 }, new float[] { -64, 0, 8, 20 }, new float[] { 64, 0, 8, 20 },
                                new float[] { 0, -43.999f, 128, 8 }, new float[] { 0, 43.999f, 128, 8 }, new float[] { -67.999f, 0, 8, 80 }, new float[] { 67.999f, 0, 8, 80 } };
            foreach (float[] at in doors)
            {
                GameObject door = Build.Child(s_doorSeal, "Door", at[0], at[1]);
                Build.Sprite(door);
                MatchContent.Box(door, at[2], at[3], false, 9, 400);
                Build.Add<BossDoor>(door);
            }
        }
        return s_doorSeal;
    }

    // Decomposing: a state machine that spawns, idles and waits; it is attacked only while the hero is in its room.
    static Boss Decomposing()
    {
        BossDecomposing boss = Boss<BossDecomposing>("BossDecomposing", "- The Decomposing -");
        MenuStateMachine states = Build.Add<MenuStateMachine>(boss.gameObject);
        Build.State(states, "Wait");
        MenuState spawn = Build.State(states, "Spawn");
        spawn.m_transitionOnTime = 1f;
        spawn.m_nextState = "Idle";
        Build.State(states, "Idle");
        Build.State(states, "Dead");
        Build.State(states, "Win");
        return boss;
    }

    // A part of a boss: a child with a sprite and its animation.
    static GameObject Part(GameObject parent, string name, float x, float y)
    {
        GameObject go = Build.Child(parent, name, x, y);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        return go;
    }

    // A part that has health: hits reach the boss through OnDamaged/OnKilled. Its body lets a blow's damage effect (which has
    // none) touch it.
    static Health Hitable(GameObject go, float health, params string[] states)
    {
        MatchContent.Box(go, 16, 16, false, (int)eLayers.eDamagablePlayer, 400);
        MatchContent.Kinematic(go);
        go.AddComponent<Animation>();
        Build.Add<ColorTinter>(go);
        MatchContent.States(go, states);
        Health hp = Build.Add<Health>(go);
        Build.Set(hp, "m_healthMax", health);
        Build.Add<PropHitable>(go);
        Build.Add<EffectSpawner>(go);
        return hp;
    }

    // A trap a ghost may inhabit, in the boss's body.
    static PropTrap Trap(GameObject parent, string name, float x, float y, params string[] extra)
    {
        return Trap(parent, name, x, y, typeof(BotTrap), extra);
    }

    // The trap's bot drives it when a bot's ghost is inside.
    static PropTrap Trap(GameObject parent, string name, float x, float y, System.Type bot, params string[] extra)
    {
        GameObject go = Part(parent, name, x, y);
        // The bot comes first, enabled as a prefab's is: it starts, then waits disabled until a bot's ghost is inside;
        // its presses are read by the trap's states the same frame.
        Build.Add(go, bot);
        MatchContent.Box(go, 12, 12, true, (int)eLayers.eProp, 400);
        AnimStateMachine states = MatchContent.States(go, "Spawn>Inactive", "Inactive", "Activate>Active", "Active", "Action>Active", "Deactivate>Inactive", "Despawn", "Disabled");
        MatchContent.States(go, extra);
        Build.Add<ColorTinter>(go);
        PropTrap trap = Build.Add<PropTrap>(go);
        // Its action strikes once where it aims, as a level trap's does.
        AttackData strike = MatchPlayers.Attack(name + "Strike", 1f);
        states.m_states.Find(a => a.m_name == "Action").m_animation = strike.m_animationFront;
        Build.Set(trap, "m_attacks", new List<AttackData> { strike });
        Build.Set(trap, "m_attackDamageEffects", new List<DamageEffectData> { MatchPlayers.Damage(name + "Damage", 1) });
        Build.Set(trap, "m_sharedData", MatchRooms.TrapData(go, name));
        return trap;
    }

    // A boss's menu states: each "A>B:t" goes on to B after t seconds.
    static MenuStateMachine States(GameObject go, params string[] states)
    {
        MenuStateMachine machine = Build.Add<MenuStateMachine>(go);
        foreach (string text in states)
        {
            string[] parts = text.Split('>', ':');
            MenuState state = Build.State(machine, parts[0]);
            if (parts.Length > 2)
            {
                state.m_nextState = parts[1];
                state.m_transitionOnTime = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        return machine;
    }

    // A body an AI drives: a bomb, a head monster.
    static GameObject Minion(string name, System.Type ai, float health)
    {
        GameObject go = Build.Prefab(name);
        go.layer = (int)eLayers.eDamagablePlayer;
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        go.AddComponent<Animation>();
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        MatchContent.Box(go, 8, 8, false);
        Build.Set(Build.Add<Health>(go), "m_healthMax", health);
        Build.Add<PlayerMovement>(go);
        Build.Add(go, ai);
        Player player = Build.Add<Player>(go);
        foreach (string anim in new string[] { "Spawn", "Idle", "Run", "Dead", "Knockback", "Statue" })
        {
            Build.Set(player, "m_animation" + anim, Build.Clip(name + anim, 2));
        }
        Build.Set(player, "m_portraitAnim", Build.Clip(name + "Portrait"));
        AttackData attack = Build.Fill(new AttackData());
        attack.m_animationFront = Build.Clip(name + "Attack", 3);
        attack.m_botData = Build.Fill(new BotAttackData());
        Build.Set(player, "m_attacks", new List<AttackData> { attack });
        return go;
    }

    // TentacleBlob: bombs drop in; a bomb hit into its mouth bares the brain (the weak point) to the hero's blows.
    static Boss TentacleBlob()
    {
        BossTentacleBlob boss = Boss<BossTentacleBlob>("BossTentacleBlob", "- The Tentacle Blob -");
        GameObject go = boss.gameObject;
        States(go, "Wait", "OnEnterRoom>Spawn:0.5", "Spawn>Idle:1", "Idle", "Vulnerable>VulnerableOut:4", "VulnerableOut>Idle:0.5", "Death>Dead:1", "Dead", "Win");
        GameObject mouth = Build.Child(go, "Mouth", 0, -10);
        MatchContent.Box(mouth, 16, 6, false, (int)eLayers.eProp, 400);
        Build.Set(boss, "m_mouthCollision", Build.Add<TriggerCallback>(mouth));
        Build.Set(boss, "m_eye", Trap(go, "BlobEye", 0, 16, typeof(BotBossKourokBeam), "ActivateWon>ActiveWon", "ActiveWon"));
        Build.Set(boss, "m_tentacleL", Trap(go, "BlobTentacleL", -30, 0));
        Build.Set(boss, "m_tentacleR", Trap(go, "BlobTentacleR", 30, 0));
        GameObject brain = Part(go, "BlobBrain", 0, 4);
        Health health = Hitable(brain, 6, "Idle", "VulnerableLoop", "VulnDmgOn>VulnerableLoop", "Damage1>VulnerableLoop", "Damage2>VulnerableLoop", "Damage3>VulnerableLoop");
        Build.Set(boss, "m_weakPoint", brain.GetComponent<PropHitable>());
        // Opened, the blob lays its brain bare; closing again, it covers it.
        MenuStateMachine machine = go.GetComponent<MenuStateMachine>();
        machine.m_states.Find(a => a.m_name == "Vulnerable").m_actions.Add(Build.Action(brain, true, "VulnDmgOn"));
        machine.m_states.Find(a => a.m_name == "VulnerableOut").m_actions.Add(Build.Action(brain, true, "Idle"));
        GameObject head = Build.Child(go, "Head", 0, 10);
        MatchContent.Box(head, 40, 20, false, (int)eLayers.eProp, 400);
        Build.Set(boss, "m_headCollision", head);
        Build.Set(boss, "m_spawnBombTime", new MinMaxRange(3, 5));
        // It sits high in its room; bombs drop below it, where the hero can get under them and strike them up into its mouth.
        Build.Set(boss, "m_bossPosition", new Vector2(0, 15));
        Build.Set(boss, "m_spawnBombZone", new Rect(-40, -37, 80, 15));
        GameObject bomb = Bomb();
        Build.Set(boss, "m_prefabBomber", bomb);

        // Its entry room's door: bombs drop before it until one blows it open.
        GameObject door = Build.Prefab("BossDestructableDoor");
        Build.Sprite(door);
        Build.Add<exSpriteAnimation>(door);
        MatchContent.Box(door, 20, 10, false, 9, 400);
        Build.Set(Build.Add<Health>(door), "m_healthMax", 1f);
        GameObject doorHead = Build.Child(door, "HeadCollision", 0, 0);
        MatchContent.Box(doorHead, 20, 10, false, (int)eLayers.eDamagablePlayer, 400);
        MatchContent.Kinematic(doorHead);
        Build.Set(Build.Add<Health>(doorHead), "m_healthMax", 100f);
        BossDestructableDoor destructable = Build.Add<BossDestructableDoor>(door);
        Build.Set(destructable, "m_prefabBomber", bomb);
        Build.Set(destructable, "m_spawnBombTime", new MinMaxRange(3, 5));
        Build.Set(destructable, "m_spawnBombZone", new Rect(-30, 10, 60, 20));
        Build.Set(destructable, "m_headCollision", doorHead);
        Build.Add<SpawnConstraints>(door);
        Build.Set(boss, "m_entryRoomProps", MatchContent.Group("BlobEntryRoomProps", door));
        return boss;
    }

    // InhabitableBody: a body a ghost possesses (PropFodder) and drives (BotBossInhabitableBody for bots), with parts that
    // strike; switches that spawn in the room lay it open.
    static Boss InhabitableBody()
    {
        BossInhabitableBody boss = Boss<BossInhabitableBody>("BossInhabitableBody", "- The Inhabitable Body -");
        GameObject go = boss.gameObject;
        Build.Add<BotBossInhabitableBody>(go);
        go.layer = (int)eLayers.eDamagablePlayer;
        go.AddComponent<Animation>();
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        MatchContent.Box(go, 24, 24, false);
        Build.Set(Build.Add<Health>(go), "m_healthMax", 20f);
        Build.Add<PlayerMovement>(go);
        Build.Add<ColorTinter>(go);
        MatchContent.States(go, "Idle", "Run", "Attack>Idle", "Dead", "Cutscene");
        PropTrapData data = MatchRooms.TrapData(go, "Body");
        Build.Set(Build.Add<PropFodder>(go), "m_sharedData", data);
        Build.Set(boss, "m_parts", new List<PropTrap> { Trap(go, "BodyArmL", -16, 0), Trap(go, "BodyArmR", 16, 0) });
        Build.Set(boss, "m_switchPrefab", Switch("BossBodySwitch"));
        Build.Set(boss, "m_bossPosition", new Vector2(0, 10));
        return boss;
    }

    // A clip event: the clip calls method on its object when it reaches time.
    static void Event(AnimStateMachine machine, string state, string method, int frames = 1)
    {
        AnimState found = machine.m_states.Find(a => a.m_name == state);
        found.m_animation = Build.Clip(machine.name + state, frames);
        if (method != null)
        {
            exSpriteAnimClip.EventInfo info = new exSpriteAnimClip.EventInfo();
            info.time = found.m_animation.length * 0.5f;
            info.methodName = method;
            found.m_animation.eventInfos.Add(info);
        }
    }

    // BuriedStatue: a shaman shows at one spot after another; killed, it lays the statue's head open and the weak point
    // comes out; below half health a blocker trap rises.
    static Boss BuriedStatue()
    {
        BossBuriedStatue boss = Boss<BossBuriedStatue>("BossBuriedStatue", "- The Buried Statue -");
        GameObject go = boss.gameObject;
        States(go, "Wait", "Spawn>Idle:1", "Idle", "Hit", "Vulnerable", "Death>Dead:1", "Dead", "Win");
        GameObject head = Part(go, "StatueHead", 0, 10);
        AnimStateMachine headStates = MatchContent.States(head, "Idle", "VulnerableIntro>Vulnerable", "Vulnerable>VulnerableOutro", "VulnerableOutro>Idle");
        Event(headStates, "VulnerableIntro", "AnimWeakPointOn");
        Event(headStates, "Vulnerable", null, 60);
        Event(headStates, "VulnerableOutro", "AnimWeakPointOff");
        Build.Set(boss, "m_head", Build.Add<BossBuriedStatueHead>(head));
        GameObject weak = Part(go, "StatueWeakPoint", 0, 4);
        Hitable(weak, 6, "Idle");
        Build.Set(boss, "m_weakPoint", weak);
        // Its parts: the head trap first, the centre trap sixth (as the bots read them), fists and blocker traps between.
        string[] partStates = { "Vulnerable", "Win", "Death" };
        // The fists' and blockers' bots are the statue's own (BotTrapBossStatue): they hop to a trap near the shaman.
        System.Type bot = typeof(BotTrapBossStatue);
        PropTrap blocker = Trap(go, "StatueBlockerL", -12, -20, bot, partStates);
        Build.Add<BossBuriedStatueBlockerTrap>(blocker.gameObject);
        PropTrap blockerR = Trap(go, "StatueBlockerR", 12, -20, bot, partStates);
        Build.Add<BossBuriedStatueBlockerTrap>(blockerR.gameObject);
        Build.Set(boss, "m_parts", new List<PropTrap> { Trap(go, "StatueHeadTrap", 0, 20, partStates), Trap(go, "StatueFistL", -24, 0, bot, partStates),
            Trap(go, "StatueFistR", 24, 0, bot, partStates), blocker, blockerR, Trap(go, "StatueCentre", 0, -4, partStates) });
        object stage = Build.Fill(System.Activator.CreateInstance(typeof(BossBuriedStatue).GetNestedType("HealthStage", System.Reflection.BindingFlags.NonPublic), true));
        Build.Set(stage, "m_enableParts", new List<GameObject> { blocker.gameObject });
        System.Collections.IList stages = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(stage.GetType()));
        stages.Add(stage);
        Build.Set(boss, "m_healthStages", stages);
        BossBuriedStatue.WeakPointSpawnPoint[] points = new BossBuriedStatue.WeakPointSpawnPoint[2];
        for (int i = 0; i < points.Length; ++i)
        {
            points[i] = Build.Fill(new BossBuriedStatue.WeakPointSpawnPoint());
            points[i].m_spawnPos = new Vector2(-30 + 60 * i, -10);
            points[i].m_botPos = new Vector2(-30 + 60 * i, -20);
        }
        Build.Set(boss, "m_shamanSpawnPoints", points);
        Build.Set(boss, "m_shamanSpawnDelay", new MinMaxRange(2, 3));
        Build.Set(boss, "m_shamanSpawnCutsceneHeroAnim", Build.Clip("HeroShamanCutscene", 2));
        Build.Set(boss, "m_healthBar", MatchParts.Fill(Build.Add<GUIHealthBar>(Build.Child(go, "HealthBar", 0, 30))));
        GameObject shaman = Build.Prefab("BossStatueShaman");
        Build.Sprite(shaman);
        Build.Add<exSpriteAnimation>(shaman);
        Hitable(shaman, 2, "Spawn>Idle", "Idle", "Hit>Idle", "Despawn>Despawned", "DespawnFirstTime>Despawned", "Despawned", "Death>Dead", "Dead");
        Build.Add<BossBuriedStatueShaman>(shaman);
        Build.Set(boss, "m_shamanPrefab", shaman);
        return boss;
    }

    // A ghost-inhabitable body: what PropFodder reads.
    static PropFodder Fodder(GameObject go, string name)
    {
        PropTrapData data = MatchRooms.TrapData(go, name);
        PropFodder fodder = Build.Add<PropFodder>(go);
        Build.Set(fodder, "m_sharedData", data);
        return fodder;
    }

    // Hydra: a body ghosts steer through its three heads; at each health stage a head comes off as a head monster, the
    // last when the body dies; the three head monsters killed end it. Its room holds smashable props and plates.
    static Boss Hydra()
    {
        BossHydra boss = Boss<BossHydra>("BossHydra", "- The Hydra -");
        GameObject go = boss.gameObject;
        // Its bots come before what reads their presses (see Trap).
        Build.Add<BotBossHydra>(go);
        go.layer = (int)eLayers.eDamagablePlayer;
        go.AddComponent<Animation>();
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        MatchContent.Box(go, 30, 20, false);
        Build.Set(Build.Add<Health>(go), "m_healthMax", 30f);
        Build.Add<PlayerMovement>(go);
        Build.Add<EffectSpawner>(go);
        Build.Add<ColorTinter>(go);
        go.GetComponent<exSpriteAnimation>().animations.AddRange(new exSpriteAnimClip[] { Build.Clip("Hydra_Body_Run2", 2), Build.Clip("Hydra_Body_RunBack2", 2) });
        AnimStateMachine bodyStates = MatchContent.States(go, "Wait", "Spawn>Idle", "Idle", "Run", "RunBack", "Cutscene", "LoseHead>Idle", "Death>Dead", "Dead", "Win");
        // The body falls for longer than a head takes to come off.
        Event(bodyStates, "Death", null, 10);
        // It rises for longer than the hero takes to stop at the door (CoroutineHeroEnterSequence's quarter second).
        Event(bodyStates, "Spawn", null, 10);
        Build.Set(boss, "m_loseHeadHealthRatio1", 0.66f);
        Build.Set(boss, "m_loseHeadHealthRatio2", 0.33f);
        s_hydraFire = HydraFire();
        List<PropTrap> heads = new List<PropTrap>();
        for (int i = 0; i < 3; ++i)
        {
            GameObject neck = Build.Child(go, "Neck" + i, -16 + 16 * i, 16);
            GameObject head = Part(neck, "HydraHead" + i, 0, 0);
            Build.Add<BotBossHydraHead>(head);
            head.transform.parent = neck.transform;
            MatchContent.Box(head, 12, 12, true, (int)eLayers.eProp, 400);
            AnimStateMachine states = MatchContent.States(head, "Spawn>Inactive", "Inactive", "Activate>Active", "Active", "Action>Active", "Deactivate>Inactive", "Despawn", "Disabled",
                "EndCooldown>Active", "Roar>Inactive", "LoseHeadThis>Lost", "LoseHeadOther>Inactive", "LoseHeadDead>Lost", "Lost");
            Event(states, "LoseHeadThis", "AnimSpawnHead", 2);
            Event(states, "LoseHeadDead", "AnimSpawnHead", 2);
            states.m_states.Find(a => a.m_name == "LoseHeadThis").m_transitionOnFinish = true;
            states.m_states.Find(a => a.m_name == "LoseHeadDead").m_transitionOnFinish = true;
            PropTrap trap = Build.Add<PropTrap>(head);
            Build.Set(trap, "m_sharedData", MatchRooms.TrapData(head, "HydraHead"));
            // Its action state plays the breath, whose clip starts the attack (as a level trap's does).
            AttackData breath = MatchPlayers.Attack("HydraHeadBreath" + i, 1f);
            states.m_states.Find(a => a.m_name == "Action").m_animation = breath.m_animationFront;
            Build.Set(trap, "m_attacks", new List<AttackData> { breath });
            Build.Set(trap, "m_attackDamageEffects", new List<DamageEffectData> { s_hydraFire });
            BossHydraHead hydraHead = Build.Add<BossHydraHead>(head);
            foreach (string anim in new string[] { "DefaultActive", "DefaultCooldown", "EndCooldown" })
            {
                Build.Set(hydraHead, "m_" + char.ToLower(anim[0]) + anim.Substring(1) + "Anim", Build.Clip("HydraHead" + anim));
                Build.Set(hydraHead, "m_" + char.ToLower(anim[0]) + anim.Substring(1) + "AnimFlipped", Build.Clip("HydraHead" + anim + "Flipped"));
            }
            Build.Set(hydraHead, "m_springOffset", new Vector2(0, 8));
            // What comes off: the head monster, a body the head's ghost goes on driving.
            GameObject monster = Minion("BossHydraHeadMonster" + i, typeof(PlayerAI), 3);
            Fodder(monster, "HydraHeadMonster");
            // Killed, it leaves its ghost to the fodder's release the next frame (which cancels a delayed spawn), not two ghosts.
            Build.Set(monster.GetComponent<Player>(), "m_delayGhostSpawnOnDeath", true);
            Build.Set(Build.Add<BossHydraHeadMonster>(monster), "m_headNumber", i);
            Build.Set(hydraHead, "m_loseHeadEffectPrefab", monster);
            heads.Add(trap);
        }
        Build.Set(boss, "m_parts", heads);
        Fodder(go, "HydraBody");
        Build.Set(boss, "m_flashOnHit", new ColorTinter[] { go.GetComponent<ColorTinter>() });

        // Its switches: smashable props that spawn about the room; the room's plates.
        Build.Set(boss, "m_switchPrefab", Switch("BossHydraSmashable"));
        Build.Set(boss, "m_switchSpawnOffsets", new List<Vector2> { new Vector2(-40, -20), new Vector2(40, -20) });
        GameObject plate = MatchRooms.Prop("HydraPlate", false);
        Build.Add<BossHydraPropPlate>(plate);
        SpawnGroup props = MatchContent.Group("HydraRoomProps", plate);
        props.m_numToSpawn = new MinMaxRange(2);
        Build.Set(boss, "m_bossRoomProps", props);
        return boss;
    }

    // The blob's bomb: a body that walks to the mouth (or the door) and bursts, its burst named as the boss looks for it.
    static GameObject Bomb()
    {
        // Struck, it rolls away rather than dying (a killing hit would only despawn it): it outlasts the hero's blows.
        GameObject bomb = Minion("BossBlobBomb", typeof(BossTentacleBlobBomb), 100);
        Build.Set(bomb.GetComponent<BossTentacleBlobBomb>(), "m_explodeTime", new MinMaxRange(4, 6));
        // The mouth, from the room's centre: the blob's place (0, 15) and its mouth below it (0, -10).
        Build.Set(bomb.GetComponent<BossTentacleBlobBomb>(), "m_bossMouthRoomOffset", new Vector2(0, 5));
        Build.Set(bomb.GetComponent<BossTentacleBlobBomb>(), "m_hitEffect", BombShot());
        Player player = bomb.GetComponent<Player>();
        AttackData burst = Build.Get<List<AttackData>>(player, "m_attacks")[0];
        Build.AnimAttack(burst.m_animationFront, 0.05f);
        GameObject explosion = Build.Animated("Effect_BombExplosionBoss", (int)eLayers.eDamage, Build.Clip("BombExplosion", 3));
        MatchContent.Box(explosion, 30, 30, true);
        Build.Add<Effect>(explosion);
        DamageEffect effect = Build.Add<DamageEffect>(explosion);
        Build.Set(effect, "m_damage", 1f);
        ContactData contact = Build.Fill(new ContactData());
        contact.m_layerMask = 1 << (int)eLayers.eDamagablePlayer;
        effect.m_contactData.Add(contact);
        DamageEffectData data = Build.Fill(new DamageEffectData());
        data.m_object = explosion;
        Build.Set(player, "m_attackDamageEffects", new List<DamageEffectData> { data });
        return bomb;
    }

    // What a hero's hit makes of a bomb: a rolling bomb that goes on the way it was struck; in the blob's mouth it opens it.
    static GameObject BombShot()
    {
        GameObject go = Build.Animated("BossBlobBombShot", (int)eLayers.eProp, Build.Clip("BombShot", 10));
        MatchContent.Box(go, 6, 6, false, (int)eLayers.eProp, 400);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        Build.Add<Effect>(go);
        Build.Set(Build.Add<ParticleMotion>(go), "m_speed", new MinMaxRange(100));
        // Its splash, shown while it rolls through water.
        GameObject roll = Build.Child(go, "Roll", 0, 0);
        Build.Set(Build.Add<BossTentacleBlobBombRoll>(roll), "m_sprite", Build.Sprite(roll));
        return go;
    }

    // The portal room's portal (PropPortal): stones that melt, a text in range, the portal itself and the triforce of attempts.
    // It opens once the hero reaches level 10; Action in it starts the boss encounter.
    static void Portal(GameObject room)
    {
        GameObject go = Part(room, "PropPortal", 0, 0);
        MatchContent.Box(go, 16, 16, true, (int)eLayers.eProp, 400);
        MatchContent.States(go, "Inactive", "InactiveInRange", "Active", "ActiveInRange", "Action>OpenPortal", "OpenPortal", "TeleportBack>Disabled", "Disabled", "DestroyPortal");
        PropPortal portal = Build.Add<PropPortal>(go);
        Build.Add<SpawnConstraints>(go);
        exSpriteAnimation[] stones = new exSpriteAnimation[6];
        for (int i = 0; i < stones.Length; ++i)
        {
            stones[i] = Part(go, "Stone" + i, -25 + 10 * i, -12).GetComponent<exSpriteAnimation>();
            stones[i].animations.AddRange(new exSpriteAnimClip[] { Build.Clip("StoneLit"), Build.Clip("StoneDark"), Build.Clip("StoneMelt", 3) });
        }
        Build.Set(portal, "m_stones", stones);
        Build.Set(portal, "m_textInactiveInRange", Build.Text(Build.Child(go, "TextInactive", 0, 20), "REACH LEVEL 10").gameObject);
        Build.Set(portal, "m_textActiveInRange", Build.Text(Build.Child(go, "TextActive", 0, 20), "ENTER THE PORTAL").gameObject);
        GameObject gate = Part(go, "Portal", 0, 4);
        Build.Set(portal, "m_portal", MatchContent.States(gate, "Inactive", "Activate>Active", "Active", "Deactivate>Inactive", "DeactivateFinal>Inactive"));
        List<string> triforce = new List<string> { "Inactive", "Depleted" };
        for (int i = 0; i <= 3; ++i)
        {
            triforce.AddRange(new string[] { "Inactive" + i, "Active" + i, "Action" + i });
        }
        Build.Set(portal, "m_triforce", MatchContent.States(Part(go, "Triforce", 0, 12), triforce.ToArray()));
    }

    // The hydra's fire: a projectile that flies on (ParticleMotion) and burns what it touches.
    static DamageEffectData HydraFire()
    {
        GameObject go = Build.Animated("DFX_HydraFire", (int)eLayers.eDamage, Build.Clip("HydraFire", 10));
        MatchContent.Box(go, 8, 8, true);
        MatchContent.Kinematic(go);
        Build.Add<Effect>(go);
        Build.Set(Build.Add<ParticleMotion>(go), "m_speed", new MinMaxRange(80));
        DamageEffect effect = Build.Add<DamageEffect>(go);
        Build.Set(effect, "m_damage", 1f);
        ContactData contact = Build.Fill(new ContactData());
        contact.m_layerMask = 1 << (int)eLayers.eDamagablePlayer;
        effect.m_contactData.Add(contact);
        Build.Add<BossHydraDFXProjectile>(go);
        DamageEffectData data = Build.Fill(new DamageEffectData());
        data.m_object = go;
        return data;
    }

    // A switch: a smashable prop that spawns in the boss room; smashed, it tells the boss (MsgOnSwitch).
    static GameObject Switch(string name)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        Hitable(go, 1, "Idle", "Action>Idle", "Death>Dead", "Dead", "Despawn>Despawned", "Despawned", "HeroWin", "HeroLose");
        Build.Add<BossHydraPropSmashable>(go);
        Build.Add<SpawnConstraints>(go);
        return go;
    }
}
