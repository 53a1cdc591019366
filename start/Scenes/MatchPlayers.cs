/*
 * Builds the bodies and collectables of a match and keeps them in statics, so MatchContent and
 * MatchRooms link the same prefabs. Make must run first on each boot. It clears the cached hero,
 * the monster sets and MatchRooms' teleporter, then builds pickups, weapons, powerups, the shadow,
 * the ghost and fodder in that order; the order matters because Body reads s_shadow. Hero and
 * StartingMonsters build on first call and cache their result, StartingMonsters once per deity
 * name. Body, Attack and Damage form the shared recipe, which Weapon and Powerup reuse for their
 * attacks and blows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The match's bodies and things to collect: hero, ghost, fodder, each deity's monsters, weapons, powerups, pickups.
public static class MatchPlayers
{
    /// <summary>
    /// s_weapons[0] is the sword used as the starting weapon; s_powerups holds, in order, the
    /// spark, spell, potion and artifact.
    /// </summary>
    public static GameObject s_pickupGold, s_pickupXP, s_pickupHealth, s_pickupEcto, s_fodder;
    public static GameObject[] s_weapons;
    public static Powerup[] s_powerups;
    static GameObject s_hero, s_ghost, s_fodderLarge;
    static PlayerShadow s_shadow;
    /// <summary>
    /// Starting monsters, cached by deity name and emptied by Make.
    /// </summary>
    static Dictionary<string, GameObject[]> s_monsters = new Dictionary<string, GameObject[]>();

    // Made once per boot, before the systems that name them.
    public static void Make()
    {
        // The hero is only cleared here: Hero rebuilds it on its next call, so the new hero uses
        // the shadow made below.
        s_hero = null;
        s_monsters.Clear();
        MatchRooms.Reset();
        // The value becomes the pickup's message float, so gold sends 5 and the others send 1;
        // only ectoplasm is ghost-only.
        s_pickupGold = Pickup("PickupGold", "MsgCollectGold", 5, false);
        s_pickupXP = Pickup("PickupXP", "MsgCollectXP", 1, false);
        s_pickupHealth = Pickup("PickupHealth", "MsgCollectHealth", 1, false);
        s_pickupEcto = Pickup("PickupEctoplasm", "MsgCollectEctoplasm", 1, true);
        // Placed: it stays where the ghost pickup manager puts it, among the ghosts' pickups.
        Build.Set(s_pickupEcto.GetComponent<Pickup>(), "m_isPlaced", true);
        // The sword costs 0 and the axe 40. Only the axe carries poison, with its status chance
        // set to 1.
        s_weapons = new GameObject[] { Weapon("WeaponSword", 0), Weapon("WeaponAxe", 40) };
        s_weapons[1].GetComponent<Weapon>().m_status.Add(StatusContent.Poison());
        s_weapons[1].GetComponent<Weapon>().m_chanceOfStatus = 1;
        // The order is relied on elsewhere: index 0 is the free starting spark, then spell 30,
        // potion 20 and artifact 50; MatchContent picks store groups by these indexes.
        s_powerups = new Powerup[] { Powerup("PowerupSpark", 0, ePurchasableType.Spell), Powerup("PowerupSpell", 30, ePurchasableType.Spell),
            Powerup("PowerupPotion", 20, ePurchasableType.Potion), Powerup("PowerupArtifact", 50, ePurchasableType.Artifact) };
        FillPowerups();
        // The shadow is built before any Body, because every non-ghost body links s_shadow and
        // would get null before this line.
        s_shadow = Build.Add<PlayerShadow>(MatchContent.Effect("PlayerShadow"));
        foreach (string anim in new string[] { "Default", "Cooldown", "Special", "CooldownSpecial" })
        {
            Build.Set(s_shadow, "m_anim" + anim, Build.Clip("PlayerShadow" + anim));
        }
        // The ghost sits on the ghost layer, gets a disabled BotGhost, and has no attacks, damage
        // or shadow.
        s_ghost = Body("Ghost", false, true, typeof(BotGhost), 1);
        Build.Add<Ghost>(s_ghost);
        s_fodder = Body("Fodder", false, false, null, 1);
        s_fodderLarge = Body("FodderLarge", false, false, null, 2);
    }

    /// <summary>
    /// Built on first call with 15 health and BotHero; later calls return the same prefab until
    /// Make clears it.
    /// </summary>
    public static GameObject Hero()
    {
        if (s_hero == null)
        {
            s_hero = Body("Hero", true, false, typeof(BotHero), 15);
        }
        return s_hero;
    }

    // Each slot's parts: its ghost and fodder, indicators and effects.
    public static void FillSetup(PlayerSetup setup, int slot)
    {
        // Every slot shares the ghost and fodder prefabs. Indicators and effects are new for each
        // call and named with the slot number, so slot 2 gets "Indicator2".
        setup.m_ghost = s_ghost;
        setup.m_fodder = s_fodder;
        setup.m_fodderLarge = s_fodderLarge;
        setup.m_indicator = MatchContent.Effect("Indicator" + slot);
        setup.m_ghostFodderIndicator = MatchContent.Effect("GhostFodderIndicator" + slot);
        Build.Fill(Build.Add<FamiliarMotion>(setup.m_ghostFodderIndicator));
        setup.m_ghostFodderIndicatorSpawnEffect = MatchContent.Effect("GhostFodderIndicatorSpawn" + slot);
        setup.m_ghostInhabitingEffect = MatchContent.Effect("GhostInhabiting" + slot);
        setup.m_propSpawnEffect = MatchContent.Effect("PropSpawnEffect" + slot);
        setup.m_heroSpawnEffect = MatchContent.Effect("HeroSpawnEffect" + slot);
        setup.m_ascendEffect = MatchContent.Effect("AscendEffect" + slot);
        Color[] colours = { Color.red, Color.blue, Color.green, Color.yellow };
        // The colours cycle by slot modulo 4, so slot 5 gets blue again, and one colour serves the
        // GUI, the results and the special-shadow effect.
        setup.m_colourGUI = setup.m_colourLevelResults = setup.m_colorSpecialShadowEffect = colours[slot % colours.Length];
    }

    // A deity's three starting monsters, each evolving into a stronger one.
    public static GameObject[] StartingMonsters(string deity)
    {
        GameObject[] monsters;
        // The same deity string returns the same array until Make clears the cache.
        if (!s_monsters.TryGetValue(deity, out monsters))
        {
            // Spaces are removed for prefab names: "Deity One" gives "DeityOneGrunt", which
            // evolves into "DeityOneGruntElder".
            string prefix = deity.Replace(" ", "");
            monsters = new GameObject[3];
            string[] kinds = { "Grunt", "Archer", "Brute" };
            for (int i = 0; i < monsters.Length; ++i)
            {
                // The evolved form, with 4 health, is built first so that the base form (2 health)
                // can link its Player in m_evolveTo.
                GameObject evolved = Body(prefix + kinds[i] + "Elder", false, false, typeof(BotMonster), 4);
                monsters[i] = Body(prefix + kinds[i], false, false, typeof(BotMonster), 2);
                Build.Set(monsters[i].GetComponent<Player>(), "m_evolveTo", new Player[] { evolved.GetComponent<Player>() });
                // Only the deity named exactly "Deity One" arms both forms of each kind.
                if (deity == "Deity One")
                {
                    StatusContent.Arm(kinds[i], monsters[i]);
                    StatusContent.Arm(kinds[i], evolved);
                }
            }
            s_monsters[deity] = monsters;
        }
        return monsters;
    }

    // A body the Player script drives: sprite, animation, rigidbody, collider, health, movement, one attack.
    static GameObject Body(string name, bool hero, bool ghost, Type bot, float health)
    {
        // Ghosts go on the ghost layer and all other bodies on the damagable-player layer, so the
        // ignore rules from RegisterScenes apply to them.
        GameObject go = Build.Prefab(name);
        go.layer = ghost ? (int)eLayers.ePlayerGhost : (int)eLayers.eDamagablePlayer;
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        go.AddComponent<Animation>();
        // The rigidbody has no gravity and is not made kinematic, unlike pickups; the 8 by 8 box
        // is solid.
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        MatchContent.Box(go, 8, 8, false);
        Build.Add<DepthHandler>(go);
        Build.Set(Build.Add<Health>(go), "m_healthMax", health);
        Build.Add<PlayerMovement>(go);
        // PlayerAI goes only on bodies that are neither hero nor ghost, which here means fodder
        // and monsters.
        if (!hero && !ghost)
        {
            Build.Add<PlayerAI>(go);
        }
        // The bot comes before Player: its presses are read by Player the same frame, before SystemPlayers clears them.
        if (bot != null)
        {
            Build.Add(go, bot);
            ((Behaviour)go.GetComponent(bot)).enabled = false;
        }
        Player player = Build.Add<Player>(go);
        Build.Set(player, "m_isHero", hero);
        Build.Set(player, "m_isGhost", ghost);
        // Six clips per body, each named after the body plus the animation, such as "HeroRun".
        foreach (string anim in new string[] { "Spawn", "Idle", "Run", "Dead", "Knockback", "Statue" })
        {
            Build.Set(player, "m_animation" + anim, Build.Clip(name + anim, 2));
        }
        Build.Set(player, "m_portraitAnim", Build.Clip(name + "Portrait"));
        // Every non-ghost body gets one attack, one damage effect of 1, the shared shadow and a
        // special attack.
        if (!ghost)
        {
            Build.Set(player, "m_attacks", new List<AttackData> { Attack(name + "Attack") });
            Build.Set(player, "m_attackDamageEffects", new List<DamageEffectData> { Damage(name + "Damage", 1) });
            Build.Set(player, "m_shadowPrefab", s_shadow);
            Build.Set(player, "m_hasSpecialAttack", true);
            Build.Set(player, "m_specialAttack", Attack(name + "Special"));
        }
        return go;
    }

    // A body's attack: a bot strikes from 4 to 16 away.
    static AttackData Attack(string name)
    {
        // This overload fixes the cooldown at 0.4; the bot attacks when its target is between 4
        // (inner) and 16 (outer).
        AttackData attack = Attack(name, 0.4f);
        attack.m_botData.m_rangeOuter = 16;
        attack.m_botData.m_rangeInner = 4;
        return attack;
    }

    // An attack whose clip calls AnimAttack(0) as it starts.
    public static AttackData Attack(string name, float cooldown)
    {
        // Each attack gets its own BotAttackData, so changing one attack's ranges leaves the
        // others alone.
        AttackData attack = Build.Fill(new AttackData());
        attack.m_animationFront = Build.Clip(name, 3);
        Build.AnimAttack(attack.m_animationFront, 0.05f);
        attack.m_botData = Build.Fill(new BotAttackData());
        attack.m_cooldown = cooldown;
        return attack;
    }

    // A damage box in front of the attacker, gone when its clip ends.
    public static DamageEffectData Damage(string name, float damage)
    {
        return Damage(name, damage, new DamageEffectData());
    }

    // The same, into the data given (a powerup's DamageEffectDataPowerup).
    public static T Damage<T>(string name, float damage, T data) where T : DamageEffectData
    {
        // The blow sits on the damage layer with a 12 by 12 trigger box, and its clip has 2 passed
        // to Build.Clip.
        GameObject go = Build.Animated(name, (int)eLayers.eDamage, Build.Clip(name, 2));
        MatchContent.Box(go, 12, 12, true);
        Build.Add<Effect>(go);
        DamageEffect effect = Build.Add<DamageEffect>(go);
        Build.Set(effect, "m_damage", damage);
        ContactData contact = Build.Fill(new ContactData());
        // One bit per layer, ORed together, so the contact mask selects damagable players and
        // damagable props.
        contact.m_layerMask = 1 << (int)eLayers.eDamagablePlayer | 1 << (int)eLayers.eDamagableProp;
        effect.m_contactData.Add(contact);
        // Build.Fill runs on the data passed in before its object and offset are set, so those two
        // assignments are the final values.
        Build.Fill(data);
        data.m_object = go;
        data.m_offsetX = new MinMaxRange(6);
        return data;
    }

    public static GameObject Pickup(string name, string message, float value, bool ghostOnly)
    {
        // On the zone layer with a 6 by 6 trigger and a kinematic body.
        GameObject go = Build.Prefab(name);
        go.layer = (int)eLayers.eZone;
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 6, 6, true);
        MatchContent.Kinematic(go);
        Pickup pickup = Build.Add<Pickup>(go);
        Build.Set(pickup, "m_message", message);
        MsgParams msg = new MsgParams();
        msg.m_float = value;
        Build.Set(pickup, "m_messageParams", msg);
        // ghostOnly splits the collectors: when it is false, heroes and monsters can collect the
        // pickup; when it is true, only ghosts can.
        Build.Set(pickup, "m_canHeroCollect", !ghostOnly);
        Build.Set(pickup, "m_canMonsterCollect", !ghostOnly);
        Build.Set(pickup, "m_canGhostCollect", ghostOnly);
        Build.Add<SpawnConstraints>(go);
        return go;
    }

    static GameObject Weapon(string name, int cost)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Weapon weapon = Build.Add<Weapon>(go);
        // The name drops the "Weapon" prefix, so "WeaponSword" gives "Sword", with the description
        // "A sword".
        weapon.m_weaponName = name.Substring("Weapon".Length);
        weapon.m_weaponDescription = "A " + weapon.m_weaponName.ToLower();
        weapon.m_cost = cost;
        weapon.m_attackSpeed = 1;
        weapon.m_comboResetTime = 1;
        // Attacks spawn from a node at (6, 0) relative to the weapon.
        weapon.m_attackSpawnNode = Vector2.right * 6;
        weapon.m_animationIdle = Build.Clip(name + "Idle", 2);
        weapon.m_animationRun = Build.Clip(name + "Run", 2);
        weapon.m_animationIdleMagic = weapon.m_animationIdle;
        weapon.m_animationRunMagic = weapon.m_animationRun;
        weapon.m_animationPurchasableBubble = Build.Clip(name + "Bubble");
        weapon.m_attacks = new List<AttackData> { Attack(name + "Swing"), Attack(name + "Thrust") };
        weapon.m_attackDamageEffects = new List<DamageEffectData> { Damage(name + "Damage", 2) };
        // Its combos in place of the constructor's unnamed one, each a chain of the attacks it names, struck in turn.
        weapon.m_combos.Clear();
        string[] comboNames = { "Slash", "Lunge" };
        string[] comboDescriptions = { "Slashes", "Lunges" };
        // Slash ORs the Anim_A and Anim_B flags into one int; Lunge uses Anim_B alone.
        int[] comboAttacks = { (int)(Combo.eComboIds.Anim_A | Combo.eComboIds.Anim_B), (int)Combo.eComboIds.Anim_B };
        for (int i = 0; i < comboNames.Length; ++i)
        {
            Combo combo = Build.Fill(new Combo());
            combo.m_name = comboNames[i];
            combo.m_description = comboDescriptions[i];
            combo.m_attacks = comboAttacks[i];
            combo.m_animationIdle = weapon.m_animationIdle;
            combo.m_animationRun = weapon.m_animationRun;
            weapon.m_combos.Add(combo);
        }
        // One special attack, Whirl, with a charge time of 3 and its own attack, named after the
        // weapon plus "Whirl".
        SpecialAttackData special = Build.Fill(new SpecialAttackData());
        special.m_name = "Whirl";
        special.m_chargeTime = 3;
        special.m_attackData = Attack(name + "Whirl");
        weapon.m_specialAttacks.Add(special);
        weapon.m_damageMultRange = new MinMaxRange(1);
        weapon.m_speedMultRange = new MinMaxRange(1);
        return go;
    }

    // Spells swap for one another; potions and artifacts stack. A Powerup, or the subclass given.
    public static Powerup Powerup(string name, float cost, ePurchasableType type, Type kind = null)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.States(go, "Idle", "Ready", "Activate>Active", "Active>Idle");
        // kind defaults to Powerup; any type passed must be Powerup or a subclass for the cast to
        // hold.
        Powerup powerup = (Powerup)Build.Add(go, kind ?? typeof(Powerup));
        // Display and HUD names drop "Powerup", so "PowerupPotion" shows as "Potion".
        powerup.m_displayName = powerup.m_displayNameHud = name.Substring("Powerup".Length);
        powerup.m_cost = cost;
        powerup.m_powerupType = type;
        // Spells swap and every other kind stacks. global:: reaches the Powerup type, because
        // inside this class the name Powerup also means the method.
        Build.Set(powerup, "m_stackType", type == ePurchasableType.Spell ? global::Powerup.eStackType.Swap : global::Powerup.eStackType.Stack);
        Build.Set(powerup, "m_guiIcon", Build.Clip(name + "Icon"));
        Build.Set(powerup, "m_animPurchasableBubble", Build.Clip(name + "Bubble"));
        return powerup;
    }

    // What the bought powerups do, as their descriptions say (the spark, the starting spell, is left as it was). The spell's own
    // attack takes the hero's special (Powerup.Collect); the potion raises a hero stat (shown in the store); the artifact adds to the
    // hero's health, and its token strikes a spark beside the hero at each enemy hit (its effect on activation).
    static void FillPowerups()
    {
        s_powerups[0].m_description = "A spark.";

        // Relies on Make's order: indexes 1, 2 and 3 hold the spell, potion and artifact.
        Powerup spell = s_powerups[1];
        spell.m_description = "Casts a bolt as the hero's special.";
        Build.Set(spell, "m_specialAttack", Attack("PowerupSpellCast", 0.4f));
        Build.Set(spell, "m_specialAttackDamageEffects", new List<DamageEffectData> { Damage("PowerupSpellBolt", 4) });

        Powerup potion = s_powerups[2];
        potion.m_description = "Raises the hero's strength by 2.";
        HeroStatModifier strength = new HeroStatModifier();
        strength.m_type = eHeroStatTypes.Strength;
        strength.m_amount = 2;
        potion.GetHeroStatModifiers().Add(strength);

        Powerup artifact = s_powerups[3];
        artifact.m_description = "Adds 2 to the hero's health and strikes a spark at each enemy hit.";
        PlayerModifier health = new PlayerModifier();
        health.m_modify = PlayerModifier.eType.HeroHealth;
        health.m_type = ValueModifier.eModifierType.Add;
        health.m_value = 2;
        // The artifact's own modifier list is fetched and added to, giving +2 hero health.
        Build.Get<List<PlayerModifier>>(artifact, "m_modifiers").Add(health);
        Build.Set(artifact, "m_activateOn", global::Powerup.eActivateOn.HitEnemy);
        Build.Set(artifact, "m_effectSpawnOnActivate", true);
        // The spark is built as a DamageEffectDataPowerup so that it can spawn from the player's
        // position.
        DamageEffectDataPowerup spark = Damage("PowerupArtifactSpark", 1, new DamageEffectDataPowerup());
        spark.m_effectSpawnFrom = global::Powerup.eEffectSpawnPosition.ePlayer;
        Build.Get<List<DamageEffectDataPowerup>>(artifact, "m_effects").Add(spark);
    }
}
