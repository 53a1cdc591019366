// The start: the tutorial's prefab (Constants.m_prefabSystemTutorial): its hand-built map in the "Crypt" environment,
// its three sequences, its message GUI; and the in-game tips (Constants.m_tutorialData).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class TutorialContent
{
    // Called at the end of MatchContent.FillConstants: the environments, players and powerups exist by then.
    public static void FillConstants(Constants constants)
    {
        constants.m_prefabSystemTutorial = SystemTutorialPrefab(constants);
        // A hero's weapon strikes in a combo, resting after its last hit: the red shadow the tutorial shows.
        // Its strikes also smash scenery (the damagable props' layer).
        foreach (GameObject weapon in MatchPlayers.s_weapons)
        {
            weapon.GetComponent<Weapon>().m_attackOrderType = Attacks.eAttackOrderType.Combo;
            foreach (DamageEffectData damage in weapon.GetComponent<Weapon>().m_attackDamageEffects)
            {
                damage.m_object.GetComponent<DamageEffect>().m_contactData[0].m_layerMask |= 1 << (int)eLayers.eDamagableProp;
            }
        }
        constants.m_tutorialData.m_toolTipPrefabs = new GameObject[] { ToolTip("ToolTipSpecial", "Press [B] for SPECIAL MOVE") };
        // The tip shows once a monster's special has been charged and unused for 20 s all told.
        constants.m_tutorialData.m_toolTipSpecialUnusedTime = 20f;
    }

    static SystemTutorial SystemTutorialPrefab(Constants constants)
    {
        GameObject go = Build.Prefab("SystemTutorial");
        SystemTutorial tutorial = Build.Add<SystemTutorial>(go);
        Environment crypt = Array.Find(constants.m_environments, env => env.GetDisplayName() == "Crypt");
        Build.Set(tutorial, "m_environment", crypt);
        Build.Set(tutorial, "m_map", Map());
        Build.Set(tutorial, "m_sequenceFirstLevel", FirstLevel(constants));
        Build.Set(tutorial, "m_sequenceEvolveMenu", Build.Add<TutorialSequenceBase>(Build.Prefab("TutorialSequenceEvolveMenu")));
        Build.Set(tutorial, "m_sequenceSecondLevel", Build.Add<TutorialSequenceBase>(Build.Prefab("TutorialSequenceSecondLevel")));
        TutorialGuiManager gui = Build.Get<TutorialGuiManager>(tutorial, "m_tutorialGui");
        Build.Set(gui, "m_prefabMessageBox", MessageBox("GuiTutorialMessageBox", 0));
        Build.Set(gui, "m_prefabMessageBoxTop", MessageBox("GuiTutorialMessageBoxTop", 70));
        GameObject bars = Build.Prefab("TutorialBlackBars");
        Build.Sprite(bars);
        Build.Set(gui, "m_prefabBlackBars", bars);
        return tutorial;
    }

    // The map: a chain of rooms, each leading on through its right door (BigFightIntro down its tunnel),
    // named as the sequence asks for them, with the traps, scenery, pentagrams, portal and stairs it uses.
    static Array Map()
    {
        object[][] rooms =
        {
            // name, half width, half height, door to the next room
            new object[] { "QuestionMark1", 64f, 40f, 1 },
            new object[] { "QuestionMark2", 110f, 50f, 1 },
            new object[] { "QuestionMark3", 64f, 40f, 1 },
            new object[] { "FightBlobs", 64f, 40f, 1 },
            new object[] { "Crystals", 64f, 40f, 1 },
            new object[] { "PreMagic", 48f, 24f, 1 },
            new object[] { "Magic", 64f, 40f, 1 },
            new object[] { "BigFightIntro", 90f, 45f, 3 },
            new object[] { "BigFight", 64f, 40f, 1 },
            new object[] { "Trap", 64f, 40f, 1 },
            new object[] { "Blobs", 64f, 40f, 1 },
            new object[] { "Spawners", 64f, 40f, 1 },
            new object[] { "RegainHumanity", 64f, 40f, 1 },
            new object[] { "PortalIntro", 130f, 40f, 1 },
            new object[] { "PortalV2", 64f, 40f, 1 },
            new object[] { "Stairs", 80f, 40f, -1 },
        };
        Type nodeType = typeof(SystemTutorial).GetNestedType("MapNode", BindingFlags.NonPublic);
        Type linkType = typeof(SystemTutorial).GetNestedType("MapLink", BindingFlags.NonPublic);
        Array map = Array.CreateInstance(nodeType, rooms.Length);
        for (int i = 0; i < rooms.Length; ++i)
        {
            string name = (string)rooms[i][0];
            object node = Build.Fill(Activator.CreateInstance(nodeType, true));
            Build.Set(node, "m_name", name);
            Build.Set(node, "m_room", Room(name, (float)rooms[i][1], (float)rooms[i][2]));
            Build.Set(node, "m_isPortalRoom", name == "PortalV2");
            Array links = Array.CreateInstance(linkType, (int)rooms[i][3] >= 0 ? 1 : 0);
            if (links.Length > 0)
            {
                object link = Build.Fill(Activator.CreateInstance(linkType, true));
                Build.Set(link, "m_doorId", (int)rooms[i][3]);
                Build.Set(link, "m_nodeName", (string)rooms[(i + 1) % rooms.Length][0]);
                links.SetValue(link, 0);
            }
            Build.Set(node, "m_links", links);
            map.SetValue(node, i);
        }
        return map;
    }

    // A room as the match's are made: floor, bounds, camera rect, a door in the middle of each side, walls with gaps at the doors.
    public static Room Room(string name, float w, float h)
    {
        GameObject go = Build.Prefab("RoomTutorial" + name);
        Build.Sprite(go);
        GameObject bounds = Build.Child(go, "RoomBounds");
        bounds.layer = (int)eLayers.eRoomBounds;
        CollisionShape2D shape = Build.Add<CollisionShape2D>(bounds);
        shape.m_points = new List<Vector2> { new Vector2(-w, -h), new Vector2(-w, h), new Vector2(w, h), new Vector2(w, -h) };
        // The trigger that tells which room the hero is in stops short of the walls, so only a hero through the doorway is in the next room.
        MatchContent.Box(bounds, w * 2 - 12, h * 2 - 12, true, -1, 400);
        Room room = Build.Add<Room>(go);
        room.m_cameraBounds = new Rect(-w, -h, w * 2, h * 2);
        room.m_maxLargeProps = new MinMaxRange(0);
        room.m_maxSmallProps = new MinMaxRange(0);
        room.m_maxDecalProps = new MinMaxRange(0);
        MatchRooms.DoorsAndWalls(room, go, w, h);

        switch (name)
        {
            case "Trap":
                Trap(go, "TrapFlameColumn", 0, 20);
                break;
            case "Blobs":
                for (int i = 0; i < 5; ++i)
                {
                    Hitable(go, "PropUrn", -40 + i * 20, 20);
                }
                break;
            case "Spawners":
            case "RegainHumanity":
                Spawner(go, -40, 0);
                Spawner(go, 40, 0);
                break;
            case "Stairs":
                GameObject stairs = Build.Child(go, "Stairs", w - 20, 0);
                Build.Sprite(stairs);
                Build.Add<exSpriteAnimation>(stairs);
                MatchContent.Box(stairs, 10, 10, true, -1, 400);
                Build.Add<Stairs>(stairs).m_heroAnimation = Build.Clip("TutorialStairsHero", 3);
                MatchContent.States(stairs, "Closed", "Opening>Opened", "Opened", "Closing>Closed");
                break;
        }
        return room;
    }

    // The trap a spirit possesses, as the environment's traps are made.
    static void Trap(GameObject room, string name, float x, float y)
    {
        GameObject go = Build.Child(room, name, x, y);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 12, 12, true, (int)eLayers.eProp, 400);
        // Its states by the names PropTrap looks up; its action strikes once, as the sword does.
        AnimStateMachine states = MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Action>Active", "Deactivate>Inactive", "Despawn", "Disabled");
        AttackData attack = Build.Fill(new AttackData());
        attack.m_animationFront = states.m_states[3].m_animation;
        Build.AnimAttack(attack.m_animationFront, 0);
        attack.m_cooldown = 0.4f;
        PropTrap trap = Build.Add<PropTrap>(go);
        Build.Set(trap, "m_attacks", new List<AttackData> { attack });
        Build.Set(trap, "m_attackDamageEffects", new List<DamageEffectData>(MatchPlayers.s_weapons[0].GetComponent<Weapon>().m_attackDamageEffects));
        Build.Set(trap, "m_sharedData", MatchRooms.TrapData(go, name));
        Build.Add<BotTrap>(go).enabled = false;
    }

    // Scenery the hero smashes: it leaves everlasting ectoplasm in the room.
    static GameObject s_ectoplasm;

    static void Hitable(GameObject room, string name, float x, float y)
    {
        GameObject go = Build.Child(room, name, x, y);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 8, 8, false, (int)eLayers.eDamagableProp, 400);
        MatchContent.Kinematic(go);
        MatchContent.States(go, "Idle", "Death>Dead", "Dead");
        Build.Set(Build.Add<Health>(go), "m_healthMax", 1f);
        PropHitable hitable = Build.Add<PropHitable>(go);
        Build.Set(hitable, "m_spawnOnDeath", Ectoplasm());
        Build.Set(hitable, "m_destroyWhenDead", true);
        Build.Set(hitable, "m_shouldBotHeroTarget", true);
    }

    static GameObject Ectoplasm()
    {
        if (s_ectoplasm == null)
        {
            s_ectoplasm = MatchPlayers.Pickup("EctoplasmPickupFromProp_everlasting", "MsgCollectEctoplasm", 1, true);
        }
        return s_ectoplasm;
    }

    // A pentagram as the level's own spawner prefab is made.
    static void Spawner(GameObject room, float x, float y)
    {
        GameObject go = Build.Child(room, "PropSpawner", x, y);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.Box(go, 12, 12, true, (int)eLayers.eProp, 400);
        MatchContent.States(go, "Inactive", "Activate>Active", "Active", "Deactivate>Inactive", "Action>Used", "Used", "Suck>Action");
        Build.Set(Build.Add<PropSpawner>(go), "m_spawnEffectSprite", Build.Sprite(Build.Child(go, "SpawnEffect")));
    }

    // The first level's sequence with what its hero and ghost steps use.
    static TutorialSequence FirstLevel(Constants constants)
    {
        GameObject go = Build.Prefab("TutorialSequenceFirstLevel");
        TutorialSequence sequence = Build.Add<TutorialSequence>(go);
        // The tutorial deity's own monsters: the archer rests after each shot (the red shadow a monster shows) and lasts a few blows,
        // the brute's blows are light (each wins a fraction of gold, so the favour tally moves).
        GameObject[] monsters = MatchPlayers.StartingMonsters("Deity Tutorial");
        Build.Get<List<AttackData>>(monsters[1].GetComponent<Player>(), "m_attacks")[0].m_cooldown = 1.2f;
        Build.Set(monsters[1].GetComponent<Health>(), "m_healthMax", 6f);
        Build.Set(Build.Get<List<DamageEffectData>>(monsters[2].GetComponent<Player>(), "m_attackDamageEffects")[0].m_object.GetComponent<DamageEffect>(), "m_damage", 0.5f);
        GameObject[] others = MatchPlayers.StartingMonsters("Deity Two");
        Build.Set(sequence, "m_prefabBlob", monsters[0]);
        Build.Set(sequence, "m_prefabFinalBlob", monsters[0]);
        Build.Set(sequence, "m_prefabBlobRound2", monsters[0]);
        Build.Set(sequence, "m_prefabBigMonster1", others[0]);
        Build.Set(sequence, "m_prefabBigMonster2", others[1]);
        Build.Set(sequence, "m_prefabBigMonster3", others[2]);
        Powerup spell = Spell("PowerupSpellTutorial");
        Build.Set(sequence, "m_spell", spell);
        Build.Set(sequence, "m_spellTutorialVersion", spell);
        Build.Set(sequence, "m_pickupXPTut", MatchPlayers.s_pickupXP);

        Deity deity = Build.Fill(new Deity());
        Build.Set(deity, "m_name", "Deity One");
        Build.Set(deity, "m_text", "Deity One");
        Build.Set(deity, "m_portrait", Build.Clip("PortraitTutorial"));
        Build.Set(deity, "m_startingMonsters", monsters);
        Build.Set(sequence, "m_tutorialDeity", new Deity[] { deity });
        Build.Set(sequence, "m_otherPlayerDeities", new string[] { "Deity Two", "Deity One", "Deity Two" });
        Weapon sword = MatchPlayers.s_weapons[0].GetComponent<Weapon>();
        Build.Set(sequence, "m_otherPlayerWeapons", new Weapon[] { sword, sword, sword });
        Build.Set(sequence, "m_otherPlayerWeaponCombos", new string[] { "Slash", "Lunge", "Slash" });

        foreach (string anim in new string[] { "m_animHeroFirstDeath", "m_heroRunAnimSlowDramatic", "m_heroIdleAnimSlowDramatic",
            "m_heroRunAnimEmptyHanded", "m_heroIdleAnimEmptyHanded", "m_heroIdleAnimDrawSword",
            "m_iconAttack", "m_iconMagic", "m_iconDoors", "m_iconBlob", "m_iconWrath", "m_iconLevel10", "m_iconXP" })
        {
            Build.Set(sequence, anim, Build.Clip("Tutorial" + anim.Substring(2), 2));
        }
        foreach (string effect in new string[] { "m_attachedWrathFeedback", "m_attachedWrathFeedbackP2", "m_attachedWrathFeedbackP3",
            "m_questionMark", "m_questionMarkNoFlash", "m_letterboxTop", "m_letterboxBottom", "m_redShadow", "m_swirl",
            "m_darkBehindPlayer", "m_spawner", "m_darkenBehindHUD", "m_levelUpFeedback", "m_levelUpFeedbackP2",
            "m_levelUpFeedbackP3", "m_follower" })
        {
            Build.Set(sequence, effect, MatchContent.Effect("Tutorial" + effect.Substring(2)));
        }
        GameObject pointer = MatchContent.Effect("TutorialHUDPointer");
        Build.Child(pointer, "MessagePos", 0, 20);
        Build.Set(sequence, "m_HUDPointer", pointer);

        DamageEffectData vignette = Build.Fill(new DamageEffectData());
        vignette.m_object = MatchContent.Effect("TutorialVignette");
        Build.Set(sequence, "m_attachedVignetteEffect", vignette);
        Status preventAttack = Build.Add<Status>(Build.Prefab("StatusPreventAttack"));
        preventAttack.m_class = "PreventAttack";
        Build.Set(sequence, "m_statusPreventAttack", preventAttack);

        AudioCue[] lines = new AudioCue[9];
        for (int i = 0; i < lines.Length; ++i)
        {
            lines[i] = Build.Cue("TutorialDialog" + i, AudioCue.eAudioType.Sound, 2f);
        }
        Build.Set(sequence, "m_audioDialogLine", lines);
        foreach (string music in new string[] { "m_audioMusicTutorial", "m_audioMusicUnwinnableFight", "m_audioMusicDeath", "m_audioMusicGhost", "m_audioMusicBecomeHero" })
        {
            Build.Set(sequence, music, Build.Cue("Tutorial" + music.Substring(2), AudioCue.eAudioType.Music, 30f));
        }
        return sequence;
    }

    // The spell the hero is given: a special move that recharges (the swirl), hitting as the sword does.
    static Powerup Spell(string name)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        MatchContent.States(go, "Idle", "Ready", "Activate>Active", "Active>Idle");
        Powerup powerup = Build.Add<Powerup>(go);
        powerup.m_displayName = powerup.m_displayNameHud = "Spell";
        powerup.m_powerupType = ePurchasableType.Spell;
        Build.Set(powerup, "m_stackType", Powerup.eStackType.Swap);
        Build.Set(powerup, "m_guiIcon", Build.Clip(name + "Icon"));
        Build.Set(powerup, "m_animPurchasableBubble", Build.Clip(name + "Bubble"));
        Build.Set(powerup, "m_specialAttack", MatchPlayers.Attack(name + "Cast", 0.4f));
        Build.Set(powerup, "m_specialAttackChargeTime", 3f);
        Build.Set(powerup, "m_specialAttackDamageEffects", new List<DamageEffectData>(MatchPlayers.s_weapons[0].GetComponent<Weapon>().m_attackDamageEffects));
        return powerup;
    }

    // The message box: a backdrop holding the text, an image beside it, an OK button and an arrow at each corner.
    static GuiTutorialMessageBox MessageBox(string name, float y)
    {
        GameObject go = Build.Prefab(name);
        ScreenAlign align = Build.Add<ScreenAlign>(go);
        align.m_horizontal = ScreenAlign.eAlignHorizontal.Centre;
        align.m_vertical = ScreenAlign.eAlignVertical.Middle;
        align.m_offset = new Vector2(0, y);
        GuiTutorialMessageBox box = Build.Add<GuiTutorialMessageBox>(go);
        GameObject text = Build.Child(go, "Text", 0, 0);
        Build.Set(box, "m_textMessage", Build.GuiText(text, string.Empty));
        GameObject backdrop = Build.Child(go, "Box", 0, 0);
        // A 1x1 backdrop that GUIContainAll stretches round the text.
        exSprite backdropSprite = Build.Sprite(backdrop);
        backdropSprite.width = 1;
        backdropSprite.height = 1;
        GUIContainAll contain = Build.Add<GUIContainAll>(backdrop);
        Build.Set(contain, "m_containX", new GameObject[] { text });
        Build.Set(contain, "m_containY", new GameObject[] { text });
        Build.Set(contain, "m_padding", new Vector2(4, 4));
        Build.Set(box, "m_box", contain);
        GameObject button = Build.Child(go, "Button", 0, -14, false);
        Build.Set(box, "m_button", button);
        Build.Set(box, "m_textButton", Build.GuiText(Build.Child(button, "Text"), string.Empty));
        GameObject image = Build.Child(go, "Image", -20, 0, false);
        Build.Sprite(image);
        Build.Set(box, "m_image", Build.Add<exSpriteAnimation>(image));
        GameObject[] arrows = new GameObject[4];
        for (int i = 0; i < arrows.Length; ++i)
        {
            arrows[i] = Build.Child(go, "Arrow" + (GuiTutorialMessageBox.eAlign)i, 0, 0, false);
            Build.Sprite(arrows[i]);
            ObjectAlign arrowAlign = Build.Add<ObjectAlign>(arrows[i]);
            Build.Set(arrowAlign, "m_target", backdrop);
            Build.Set(arrowAlign, "m_anchor", new Vector2(i % 2 == 0 ? -1 : 1, i < 2 ? 1 : -1));
        }
        Build.Set(box, "m_arrows", arrows);
        return box;
    }

    // A tip that floats over a player.
    static GameObject ToolTip(string name, string text)
    {
        GameObject go = Build.Prefab(name);
        Build.Text(Build.Child(go, "Text", 0, 16), text);
        return go;
    }
}
