/*
 * Builds the match's content in code and hands it to the engine. RegisterScenes registers two
 * scenes and sets which physics layers ignore each other. FillBalance and FillConstants fill the
 * objects passed to them, and SystemLevelPrefab assembles the SystemLevel prefab.
 * SystemLevelPrefab calls MatchPlayers.Make before anything else, so the shared bodies, pickups,
 * weapons and powerups it and FillConstants read from MatchPlayers' statics exist. The small
 * helpers (Effect, States, Group, Box, Kinematic) are also used by MatchPlayers and MatchRooms.
 * MatchParts walks a component's fields by reflection and gives each empty serialized one a child
 * object of the matching type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// What a match needs: the content of Constants for play, and SystemLevel's prefab (SystemMain.m_systemGame).
public static class MatchContent
{
    // The project's layer collision matrix (eLayers): what the game's layers skip.
    public static void RegisterScenes()
    {
        // Each scene is registered under its NAME constant together with its Build_ method, before
        // any collision rules are set.
        Engine.RegisterScene(SceneGame.NAME, SceneGame.Build_);
        Engine.RegisterScene(SceneMenuEvolve.NAME, SceneMenuEvolve.Build_);
        // The four player-body layers. The double loop makes every pair among them skip
        // collisions, including each layer with itself, so bodies pass through one another; 4
        // layers give 16 calls, and mirrored pairs just set the same symmetric entry again.
        int[] bodies = { (int)eLayers.eDamagablePlayer, (int)eLayers.ePlayerDodge, (int)eLayers.ePlayerDead, (int)eLayers.ePlayerGhost };
        foreach (int a in bodies)
        {
            foreach (int b in bodies)
            {
                Physics.IgnoreLayerCollision(a, b);
            }
        }
        // Ghosts fly over walls and props; the dead touch nothing that hurts.
        Physics.IgnoreLayerCollision((int)eLayers.ePlayerGhost, (int)eLayers.eWall);
        Physics.IgnoreLayerCollision((int)eLayers.ePlayerGhost, (int)eLayers.eWallBase);
        Physics.IgnoreLayerCollision((int)eLayers.ePlayerGhost, (int)eLayers.eDamage);
        Physics.IgnoreLayerCollision((int)eLayers.ePlayerDead, (int)eLayers.eDamage);
        // A dodging body also ignores the damage layer, so blows pass through it while it is on
        // that layer.
        Physics.IgnoreLayerCollision((int)eLayers.ePlayerDodge, (int)eLayers.eDamage);
    }

    // A balance's XP to reach each level: positive at every level (the XP bar divides by it).
    public static void FillBalance(SystemBalance.BalanceData data)
    {
        // Two linear keys: level 1 needs 2 XP and level 20 needs 20, so level 10 needs about 2 + 9
        // × 18 / 19 ≈ 10.5, and every value between the keys stays positive.
        data.m_xpCurve = AnimationCurve.Linear(1, 2, 20, 20);
        // Each level up grants the next upgrade in turn.
        data.m_heroLevelUpgrades = new eHeroUpgradeType[20];
        for (int i = 0; i < data.m_heroLevelUpgrades.Length; ++i)
        {
            // The cast gives values 0 to 4 in turn, so slot 5 maps back to 0; the 20 slots hold
            // each of those five values four times.
            data.m_heroLevelUpgrades[i] = (eHeroUpgradeType)(i % 5);
        }
    }

    // Called by the first scene's Constants builder, after the front end's own fields are set.
    public static void FillConstants(Constants constants)
    {
        // Two environments, each built with its own rooms, doors, stairs, traps, locks and props.
        constants.m_environments = new Environment[] { MatchRooms.Environment("Crypt", 0), MatchRooms.Environment("Sewer", 1) };
        constants.m_spawnGroupContainer = Build.Prefab("SpawnGroupContainer");
        constants.m_prefabDespawnEffect = Effect("EffectDespawn");
        constants.m_prefabDoorLockBarrierFront = Effect("DoorLockBarrierFront", "Lock", "Unlock");
        constants.m_prefabDoorLockBarrierSide = Effect("DoorLockBarrierSide", "Lock", "Unlock");
        // Built after the environments above, so StoreTeleporter returns the prefab they already
        // cached, and this field shares that object with them.
        constants.m_prefabStoreTeleporter = MatchRooms.StoreTeleporter();
        // Blood pools and smears are each a spawn group holding one effect as its only item.
        constants.m_prefabBloodPools = Group("BloodPools", Effect("BloodPool"));
        constants.m_prefabBloodSmears = Group("BloodSmears", Effect("BloodSmear"));
        constants.m_ghostSuckEffect = Effect("GhostSuck");
        constants.m_attackCooldownEffect = Effect("AttackCooldown");
        constants.m_prefabAttackDirectionIndicator = Effect("AttackDirection");
        constants.m_prefabTrapExtraDamageIndicator = Effect("TrapExtraDamage");
        constants.m_heroLevelUpEffects = new GameObject[] { Effect("HeroLevelUp") };
        constants.m_heroGrabDeathAnim = Build.Clip("HeroGrabDeath");
        constants.m_heroBattleDeathAnim = Build.Clip("HeroBattleDeath");
        constants.m_heroBattleLastDeathAnim = Build.Clip("HeroBattleLastDeath");
        constants.m_unityAnimAttackPrevented = Build.AnimClip("AttackPrevented");
        constants.m_statusLowHealth = Status("StatusLowHealth", "Bleeding");
        constants.m_statusHealthy = Status("StatusHealthy", "Healthy");
        constants.m_prefabEffectTextPickupCost = TextEffect("EffectTextPickupCost");
        // Read from MatchPlayers' statics, which MatchPlayers.Make fills; Make must have run
        // (SystemLevelPrefab calls it), or this and the starting weapon and powerup below are
        // null.
        constants.m_pickupXP = MatchPlayers.s_pickupXP;
        constants.m_guiHealthBar = Bar<GUIHealthBar>("GUIHealthBar");
        constants.m_guiHealthBarHero = Bar<GUIHealthBar>("GUIHealthBarHero");
        constants.m_guiXPBar = Bar<GUIXPBar>("GUIXPBar");
        constants.m_guiEctoplasmBar = Bar<GUIEctoplasmBar>("GUIEctoplasmBar");
        // The indicator starts as a plain effect, gets GUIActionIndicator, and MatchParts.Fill
        // then gives each of its empty serialized fields a child part.
        constants.m_guiActionIndicator = MatchParts.Fill(Build.Add<GUIActionIndicator>(Effect("GUIActionIndicator")));
        // Only the sword (s_weapons[0]) starts in the group, and the spark (s_powerups[0]) is the
        // starting powerup.
        constants.m_startingWeapons = Group("StartingWeapons", MatchPlayers.s_weapons[0]);
        constants.m_startingPowerup = MatchPlayers.s_powerups[0];
        constants.m_weaponNamesSlow = new string[] { "Heavy" };
        constants.m_weaponNamesFast = new string[] { "Quick" };
        constants.m_weaponNamesWeak = new string[] { "Blunt" };
        constants.m_weaponNamesStrong = new string[] { "Keen" };
        constants.m_weaponMagicDescription = new string[] { "Magic" };
        // A weapon traded in is worth half its cost above the least trade (10): the store offers weapons a hero's gold can reach.
        constants.m_weaponTradeMultiplier = 0.5f;
        List<Constants.HeroUpgradeType> upgrades = new List<Constants.HeroUpgradeType>();
        // One upgrade type per enum value, named after it and shown with an effect prefab named
        // "Upgrade" plus the value's name, so a value X gets effect "UpgradeX".
        foreach (eHeroUpgradeType type in Enum.GetValues(typeof(eHeroUpgradeType)))
        {
            Constants.HeroUpgradeType upgrade = Build.Fill(new Constants.HeroUpgradeType());
            upgrade.m_name = type.ToString();
            upgrade.m_stat = type;
            upgrade.m_effect = Effect("Upgrade" + type);
            upgrades.Add(upgrade);
        }
        constants.m_heroUpgradeTypes = upgrades.ToArray();
        // Boss and tutorial content fill the same Constants last, so for any field they also set,
        // their value replaces the one set above.
        BossContent.FillConstants(constants);
        TutorialContent.FillConstants(constants);
    }

    /// <summary>
    /// Builds one SystemLevel prefab: first its own fields, then the managers it already holds,
    /// which are fetched with Build.Get and filled in place. Calling it again runs Make again and
    /// builds a new set of shared prefabs, while prefabs from the first call keep the old ones.
    /// </summary>
    public static SystemLevel SystemLevelPrefab()
    {
        // Scene 0 asks for this first: the match's prefabs are made here, once a boot.
        MatchPlayers.Make();
        GameObject go = Build.Prefab("SystemLevel");
        SystemLevel level = Build.Add<SystemLevel>(go);
        // Knockback strength goes from 1 at time 0 to 0 at time 1. The keys have flat tangents, so
        // the curve eases in and out and passes 0.5 at the midpoint.
        AnimationCurve knockback = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        Build.Set(level, "m_knockbackCurve", knockback);
        Build.Set(level, "m_spawnAnimation", Build.AnimClip("Spawn"));
        Build.Set(level, "m_prefabHero", MatchPlayers.Hero());
        Build.Set(level, "m_prefabPropSpawner", MatchRooms.PropSpawner());
        Build.Set(level, "m_prefabStatues", Group("Statues", MatchRooms.Statue()));
        GameObject pickups = Group("PickupsBalanced", MatchPlayers.s_pickupGold, MatchPlayers.s_pickupHealth).gameObject;
        // The same gold-and-health group is listed three times, so each of the three slots spawns
        // from the same items.
        Build.Set(level, "m_prefabPickupsBalanced", new SpawnGroup[] { pickups.GetComponent<SpawnGroup>(), pickups.GetComponent<SpawnGroup>(), pickups.GetComponent<SpawnGroup>() });
        Build.Set(level, "m_flickerEffect", Flicker());
        Build.Set(level, "m_prefabTextEffectPickup", TextEffect("EffectTextPickup").gameObject);
        Build.Set(level, "m_prefabLevelTitle", LevelTitle());

        // The map generator and its store data are read from the new level, not created, and the
        // lines below fill them in place.
        MapGenerator map = Build.Get<MapGenerator>(level, "m_mapGenerator");
        PowerupRoomManager store = Build.Get<PowerupRoomManager>(map, "m_powerupRoomData");
        // The store sells every weapon and one powerup per kind: index 1 is the spell, 2 the
        // potion and 3 the artifact, so the spark at index 0 is never stocked.
        Build.Set(store, "m_weapons", Group("StoreWeapons", MatchPlayers.s_weapons));
        Build.Set(store, "m_spells", Group("StoreSpells", MatchPlayers.s_powerups[1].gameObject));
        Build.Set(store, "m_potions", Group("StorePotions", MatchPlayers.s_powerups[2].gameObject));
        Build.Set(store, "m_artifacts", Group("StoreArtifacts", MatchPlayers.s_powerups[3].gameObject));
        // StoreContent fills the store after its four stock groups are set and before the
        // purchasable prop is linked.
        StoreContent.FillStore(store);
        Build.Set(store, "m_prefabPropPurchasable", MatchRooms.Purchasable());
        Build.Set(store, "m_prefabTreasureProps", Group("TreasureProps", MatchRooms.Prop("PropTreasure", false)));

        BossContent.FillEncounter(Build.Get<BossEncounter>(level, "m_bossEncounter"));
        HeroBattleManager battle = Build.Get<HeroBattleManager>(level, "m_heroBattleManager");
        MatchRooms.FillHeroBattle(battle);

        GhostPickupManager ghostPickups = Build.Get<GhostPickupManager>(level, "m_ghostPickupManager");
        Build.Set(ghostPickups, "m_prefabPickup", Group("GhostPickups", MatchPlayers.s_pickupEcto));

        SystemLevel.ArrowData arrows = Build.Get<SystemLevel.ArrowData>(level, "m_arrowData");
        arrows.m_prefabGoArrow = Effect("GoArrow");
        arrows.m_prefabGoArrowStairs = Effect("GoArrowStairs");
        arrows.m_prefabGoArrowPowerups = Effect("GoArrowPowerups");
        arrows.m_prefabGoArrowPortal = Effect("GoArrowPortal");
        arrows.m_prefabGoArrowHelpingHand = Effect("GoArrowHelpingHand");
        // Challenge content fills the level last, after every manager above.
        ChallengeContent.Fill(level);
        return level;
    }

    // Helpers: the plainest prefabs of each kind.
    public static GameObject Effect(string name, params string[] states)
    {
        // Every effect gets a sprite and an exSpriteAnimation. An AnimStateMachine is added only
        // when states are passed, as in Effect("DoorLockBarrierFront", "Lock", "Unlock").
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        if (states.Length > 0)
        {
            States(go, states);
        }
        return go;
    }

    // An AnimStateMachine with a blank clip per state; "A>B" goes on to B when A's clip ends.
    public static AnimStateMachine States(GameObject go, params string[] states)
    {
        AnimStateMachine machine = go.GetComponent<AnimStateMachine>() ?? Build.Add<AnimStateMachine>(go);
        foreach (string text in states)
        {
            string[] parts = text.Split('>');
            AnimState state = Build.Fill(new AnimState());
            state.m_name = parts[0];
            // Each state's clip is named after the object plus the part before '>'. For example,
            // "Close>Closed" on an object named CryptDoorSide gives state Close with clip
            // "CryptDoorSideClose", which moves to Closed when it ends; any text after a second
            // '>' is ignored.
            state.m_animation = Build.Clip(go.name + parts[0]);
            if (parts.Length > 1)
            {
                state.m_transitionOnFinish = true;
                state.m_nextState = parts[1];
            }
            machine.m_states.Add(state);
        }
        return machine;
    }

    /// <summary>
    /// Each object becomes one SpawnItem, in order. Duplicates give duplicate items, and passing no
    /// objects gives an empty group, as the hero battle's prop groups do.
    /// </summary>
    public static SpawnGroup Group(string name, params GameObject[] objects)
    {
        SpawnGroup group = Build.Add<SpawnGroup>(Build.Prefab(name));
        foreach (GameObject obj in objects)
        {
            SpawnItem item = Build.Fill(new SpawnItem());
            item.m_object = obj;
            group.m_items.Add(item);
        }
        return group;
    }

    // A body that moves only as its scripts move it, with no gravity: triggers without a body of their own (blows) meet it.
    public static void Kinematic(GameObject go)
    {
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.isKinematic = true;
    }

    /// <summary>
    /// The box is w by h in x and y, with depth along z (40 by default, 400 for room pieces). The
    /// layer changes only when a value of 0 or more is passed, so the default −1 keeps the object's
    /// layer.
    /// </summary>
    public static BoxCollider Box(GameObject go, float w, float h, bool trigger, int layer = -1, float depth = 40f)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(w, h, depth);
        box.isTrigger = trigger;
        if (layer >= 0)
        {
            go.layer = layer;
        }
        return box;
    }

    /// <summary>
    /// A status prefab whose m_class holds the class name passed in, such as "Bleeding" for low
    /// health.
    /// </summary>
    static Status Status(string name, string statusClass)
    {
        Status status = Build.Add<Status>(Build.Prefab(name));
        Build.Set(status, "m_class", statusClass);
        return status;
    }

    /// <summary>
    /// The text starts empty, and EffectText is added after the text component exists.
    /// </summary>
    static EffectText TextEffect(string name)
    {
        GameObject go = Build.Prefab(name);
        Build.Text(go, string.Empty);
        return Build.Add<EffectText>(go);
    }

    /// <summary>
    /// Works for any component type, such as GUIXPBar; MatchParts.Fill gives each of its empty
    /// serialized fields a child part.
    /// </summary>
    static T Bar<T>(string name) where T : Component
    {
        GameObject go = Build.Prefab(name);
        return MatchParts.Fill(Build.Add<T>(go));
    }

    static GameObject Flicker()
    {
        GameObject go = Build.Prefab("EffectFlicker");
        Build.Sprite(go);
        exSpriteAnimation anim = Build.Add<exSpriteAnimation>(go);
        // The spawn flicker shows the GUI as it ends.
        exSpriteAnimClip spawn = Build.Clip("ScreenFlickerSpawn", 3);
        // The event fires at time equal to the spawn clip's length, its last moment, and names
        // OnSpawnComplete.
        exSpriteAnimClip.EventInfo done = new exSpriteAnimClip.EventInfo();
        done.time = spawn.length;
        done.methodName = "OnSpawnComplete";
        spawn.eventInfos.Add(done);
        exSpriteAnimClip loop = Build.Clip("ScreenFlickerLoop", 2);
        loop.wrapMode = exSpriteAnimClip.WrapMode.Loop;
        // The clips are stored in the order spawn, despawn, loop, and only the loop clip wraps.
        anim.animations.AddRange(new exSpriteAnimClip[] { spawn, Build.Clip("ScreenFlickerDespawn", 3), loop });
        Build.Add<EffectFlicker>(go);
        return go;
    }

    /// <summary>
    /// Two empty text children, Level 10 above the centre and Floor 10 below it.
    /// </summary>
    static LevelTitle LevelTitle()
    {
        GameObject go = Build.Prefab("LevelTitle");
        LevelTitle title = Build.Add<LevelTitle>(go);
        Build.Set(title, "m_textLevel", Build.Text(Build.Child(go, "Level", 0, 10), string.Empty));
        Build.Set(title, "m_textFloor", Build.Text(Build.Child(go, "Floor", 0, -10), string.Empty));
        Build.Set(title, "m_stringPlayerText", new string[] { "Who will be the hero?" });
        return title;
    }
}

// The parts a GUI prefab links to: each empty serialized field of a part's type gets a child holding it.
public static class MatchParts
{
    /// <summary>
    /// Works in two passes over the owner's own fields and inherited ones, up to MonoBehaviour. The
    /// first pass gives empty curves two keys, and gives each null serialized field a child from
    /// Part. Each part made moves the next one 4 lower, so the third sits at y −8. The second pass
    /// moves each m_textX label under its m_containerX object. depth counts nested bar fills, and
    /// Part stops nesting at 2.
    /// </summary>
    public static T Fill<T>(T owner, int depth = 0) where T : Component
    {
        // Each part a little below the one before, so texts keep their order on screen.
        int parts = 0;
        for (System.Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (System.Reflection.FieldInfo field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // A curve with no keys gets two keys at value 0, spanning time 0 to 0.5.
                if (field.FieldType == typeof(AnimationCurve) && field.GetValue(owner) is AnimationCurve curve && curve.length == 0)
                {
                    field.SetValue(owner, new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0)));
                    continue;
                }
                // Public fields, and non-public ones marked SerializeField, are treated as
                // serialized.
                bool serialized = field.IsPublic || System.Reflection.CustomAttributeExtensions.GetCustomAttribute<SerializeField>(field) != null;
                // Fields that already hold a value are skipped, so a second Fill on the same
                // component adds no new children for them. Value-type fields are never null, so
                // they are skipped too, and m_prefab fields stay empty.
                if (!serialized || field.GetValue(owner) != null || field.Name.StartsWith("m_prefab"))
                {
                    continue;
                }
                // The name drops its first two characters, so m_textBuy makes a child "textBuy"; y
                // is 0, −4, −8 and so on, by the number of parts made so far.
                object part = Part(owner.gameObject, field.Name.Substring(2), field.FieldType, depth, -4 * parts);
                if (part != null)
                {
                    // Only a part that was made advances the offset; fields of types Part does not
                    // handle stay null.
                    ++parts;
                    field.SetValue(owner, part);
                }
            }
        }
        // A text named after a container (m_textBuy, m_containerBuy) sits inside it, shown and hidden with it.
        for (System.Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (System.Reflection.FieldInfo field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // For m_containerBuy the partner field is m_textBuy, looked up on the type being
                // walked.
                System.Reflection.FieldInfo text = field.Name.StartsWith("m_container") ? t.GetField("m_text" + field.Name.Substring("m_container".Length), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public) : null;
                if (text != null && field.GetValue(owner) is GameObject container && text.GetValue(owner) is Component label)
                {
                    // With false, the label keeps its local position, so its offset from the owner
                    // becomes its offset inside the container.
                    label.transform.SetParent(container.transform, false);
                }
            }
        }
        return owner;
    }

    /// <summary>
    /// Returns the new child's object or component for the field's type, or null for any type not
    /// listed here, such as string. Every child is placed at x 0 and the given y.
    /// </summary>
    static object Part(GameObject owner, string name, System.Type type, int depth, float y)
    {
        // A bar or a flashing container: a child holding it, its own parts filled in turn.
        if ((type == typeof(GUIBar) || type == typeof(MenuFlashEffect) || type == typeof(GUIStoreStatsDisplay)) && depth < 2)
        {
            GameObject go = Build.Child(owner, name, 0, y);
            if (typeof(GUIBar).IsAssignableFrom(type))
            {
                Build.Sprite(go);
            }
            // The part's own empty fields are filled one level deeper; the cast to MonoBehaviour
            // lets Fill's type parameter be inferred.
            return Fill((MonoBehaviour)Build.Add(go, type), depth + 1);
        }
        if (type == typeof(GameObject) || type == typeof(Transform))
        {
            GameObject go = Build.Child(owner, name, 0, y);
            // A Transform field gets the child's transform, and a GameObject field gets the child
            // itself.
            return type == typeof(GameObject) ? (object)go : go.transform;
        }
        if (type == typeof(exSprite))
        {
            return Build.Sprite(Build.Child(owner, name, 0, y));
        }
        if (type == typeof(GUIText))
        {
            return Build.GuiText(Build.Child(owner, name, 0, y), string.Empty);
        }
        if (type == typeof(exSpriteAnimation))
        {
            GameObject go = Build.Child(owner, name, 0, y);
            Build.Sprite(go);
            return Build.Add<exSpriteAnimation>(go);
        }
        if (type == typeof(TextMesh))
        {
            return Build.Text(Build.Child(owner, name, 0, y), string.Empty);
        }
        if (type == typeof(exSpriteFont))
        {
            return Build.SpriteFont(Build.Child(owner, name, 0, y), string.Empty);
        }
        if (type == typeof(GameObject[]))
        {
            // An array field gets three children, named with 0, 1 and 2 appended, all at the same
            // y.
            return new GameObject[] { Build.Child(owner, name + "0", 0, y), Build.Child(owner, name + "1", 0, y), Build.Child(owner, name + "2", 0, y) };
        }
        return null;
    }
}
