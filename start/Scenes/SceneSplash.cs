// The start: the first scene (build index 0): SystemMain with its systems, and the splash that loads SceneMenuMain.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the first scene entirely in code. Build_ creates a camera, a SystemMain whose serialized
/// fields are filled with prefabs built here, and a MenuSplash that fades a cover and moves on. The
/// Make helpers run in the order Systems() lists them and share two static fields, s_level and
/// s_constants, so later builders read what earlier ones produced.
/// </summary>
public static class SceneSplash
{
    public const string NAME = "SceneSplash";

    /// <summary>
    /// Entry point. s_level is assigned before Systems() runs because MakeLibrary reads its statue
    /// group, and the camera, SystemMain and splash are activated only after each is fully set up.
    /// </summary>
    public static void Build_()
    {
        GameObject camera = Build.Root("CameraSplash");
        camera.tag = "MainCamera";
        Camera cam = camera.AddComponent<Camera>();
        // Orthographic size is half the visible height in world units. The camera stands back on
        // the negative z axis, so it looks along +z at sprites placed at z = 0.
        cam.orthographicSize = 90;
        camera.transform.position = new Vector3(0, 0, -100);
        Build.Activate(camera);

        GameObject main = Build.Root("SystemMain");
        SystemMain systemMain = Build.Add<SystemMain>(main);
        Build.Set(systemMain, "m_gameSceneNames", new string[] { "SceneGame" });
        // The splash scene's own name is listed here, so no music plays while it is showing.
        Build.Set(systemMain, "m_noMusicSceneNames", new string[] { NAME });
        s_level = MatchContent.SystemLevelPrefab();
        Build.Set(systemMain, "m_systemGame", s_level);
        // Both input prefabs go through Vibrations, so they carry the same two vibration entries.
        // SystemInputCab is passed as a SystemInput here.
        Build.Set(systemMain, "m_prefabSystemInput", Vibrations(Build.Add<SystemInput>(Build.Prefab("SystemInput"))));
        Build.Set(systemMain, "m_prefabSystemInputCab", Vibrations(Build.Add<SystemInputCab>(Build.Prefab("SystemInputCab"))));
        Build.Set(systemMain, "m_systems", Systems());

        GameObject splash = Build.Root("MenuSplash");
        MenuSplash menuSplash = Build.Add<MenuSplash>(splash);
        // The cover is a sprite child at the splash's origin. MenuSplash fades it through m_toFade
        // and then loads the scene named in m_nextScene.
        GameObject cover = Build.Child(splash, "Cover", 0, 0);
        Build.Sprite(cover);
        Build.Set(menuSplash, "m_toFade", cover);
        Build.Set(menuSplash, "m_nextScene", "SceneMenuMain");

        // SystemMain first: its Awake makes the systems, which the splash uses.
        Build.Activate(main);
        Build.Activate(splash);
    }

    // The vibrations the game asks for by name: a human hit, and a human hitting.
    static SystemInput Vibrations(SystemInput input)
    {
        VibrationType takeDamage = new VibrationType { m_id = "TakeDamage", m_duration = 0.2f, m_largeMotorStrength = 0.8f, m_smallMotorStrength = 0.4f };
        VibrationType dealDamage = new VibrationType { m_id = "DealDamage", m_duration = 0.1f, m_largeMotorStrength = 0.3f, m_smallMotorStrength = 0.6f };
        Build.Set(input, "m_vibrationTypesData", new VibrationType[] { takeDamage, dealDamage });
        return input;
    }

    // The systems in the order their Awake needs: Constants first, then those others register with.
    static List<Component> Systems()
    {
        List<Component> systems = new List<Component>();
        systems.Add(MakeConstants());
        systems.Add(MakeColours());
        systems.Add(System<SystemSave>());
        systems.Add(System<SystemUsers>());
        systems.Add(System<SystemTime>());
        systems.Add(System<SystemPool>());
        systems.Add(MakePlayers());
        systems.Add(System<SystemGame>());
        systems.Add(MakeDebug());
        systems.Add(MakeMenu());
        systems.Add(MakeBot());
        systems.Add(MakeBalance());
        systems.Add(MakeUnlocks());
        systems.Add(MakeDeity());
        systems.Add(MakeLibrary());
        systems.Add(MakeAchievements());
        systems.Add(System<SystemPS4>());
        systems.Add(System<SystemXboxOne>());
        return systems;
    }

    /// <summary>
    /// Makes a prefab named after the type and adds that component to it. For example,
    /// System&lt;SystemSave&gt;() adds a SystemSave to a prefab named "SystemSave".
    /// </summary>
    static T System<T>() where T : Component
    {
        return Build.Add<T>(Build.Prefab(typeof(T).Name));
    }

    /// <summary>
    /// Besides filling Constants, this stores it in s_constants for the builders that follow.
    /// </summary>
    static Constants MakeConstants()
    {
        Constants constants = System<Constants>();
        s_constants = constants;
        // The version (m_versionString) the title shows: "v1.0.0 (Release)".
        object version = Build.Get<object>(constants, "m_versionDefault");
        Build.Set(version, "m_majorVersion", 1);
        Build.Set(version, "m_releaseName", "Release");
        constants.m_textSpriteMaterial = new Material();
        GameObject pixel = Build.Prefab("PixelSprite");
        Build.Sprite(pixel);
        constants.m_prefabPixelSprite = pixel;
        constants.m_materialHeroPaletteClip = new Material();
        constants.m_materialPaletteClip = new Material();
        constants.m_materialTintedClip = new Material();
        // A hero stat for each eHeroStatTypes, in its order, on its PlayerStats stat; each point from the start multiplies what the
        // stat rules by its step (vitality health, strength damage, dexterity speed, wisdom spell damage, charisma prices).
        PlayerModifier.eType[] rules = { PlayerModifier.eType.HeroHealth, PlayerModifier.eType.HeroDamage, PlayerModifier.eType.HeroSpeed,
                                         PlayerModifier.eType.PowerupDamage, PlayerModifier.eType.PurchasableCost };
        // rules and steps are indexed by the eHeroStatTypes value. The loop runs
        // eHeroStatTypes.Count times, so that enum may have at most five members before the
        // indexing throws. The negative charisma step makes the multiplier lower a cost instead of
        // raising it.
        float[] steps = { 0.1f, 0.1f, 0.1f, 0.1f, -0.03f };
        constants.m_heroStats = new Constants.HeroStatData[(int)eHeroStatTypes.Count];
        for (int i = 0; i < constants.m_heroStats.Length; ++i)
        {
            Constants.HeroStatData stat = Build.Fill(new Constants.HeroStatData());
            stat.m_stat = (eHeroStatTypes)i;
            stat.m_name = stat.m_stat.ToString();
            // Each stat name needs a matching PlayerStats.eStat member with a "Hero" prefix;
            // Enum.Parse throws ArgumentException if it is missing. A stat named Vitality, for
            // example, needs HeroVitality. The icon clip follows the same naming, as
            // "HeroStatVitality".
            stat.m_playerStat = (PlayerStats.eStat)Enum.Parse(typeof(PlayerStats.eStat), "Hero" + stat.m_name);
            stat.m_icon = Build.Clip("HeroStat" + stat.m_name);
            PlayerModifier modifier = new PlayerModifier();
            modifier.m_modify = rules[i];
            modifier.m_type = ValueModifier.eModifierType.Multiply;
            modifier.m_value = steps[i];
            stat.m_modifiers = new PlayerModifier[] { modifier };
            constants.m_heroStats[i] = stat;
        }
        // Runs last, so MatchContent can overwrite or extend anything set above, including the
        // hero stats.
        MatchContent.FillConstants(constants);
        return constants;
    }

    /// <summary>
    /// Gives every eColour name a preset, matched by position. The value array has ten entries, and
    /// i % values.Length wraps around when there are more names than that. With twelve names, for
    /// example, the eleventh reuses the transparent black and the twelfth the dark grey.
    /// </summary>
    static Colours MakeColours()
    {
        Colours colours = System<Colours>();
        Color[] values = { new Color(0f, 0f, 0f, 0f), new Color(0.2f, 0.2f, 0.2f), new Color(0.5f, 0f, 0f), Color.green, Color.grey,
                           new Color(0.6f, 0.4f, 0.2f), Color.red, Color.yellow, Color.white, Color.white };
        string[] names = Enum.GetNames(typeof(eColour));
        ColourPreset[] presets = new ColourPreset[names.Length];
        for (int i = 0; i < names.Length; ++i)
        {
            presets[i] = new ColourPreset();
            presets[i].m_name = names[i];
            presets[i].m_colour = values[i % values.Length];
        }
        Build.Set(colours, "m_colours", presets);
        return colours;
    }

    // SystemPlayers with a PlayerSetup for each slot, in whichever array or list field holds them.
    static SystemPlayers MakePlayers()
    {
        SystemPlayers players = System<SystemPlayers>();
        // Walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly lists
        // each field only at the class that declares it, so an inherited field is filled once.
        // Every matching field found gets its own freshly built set of Constants.MAX_PLAYERS
        // setups.
        for (Type t = players.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.FieldType == typeof(PlayerSetup[]))
                {
                    PlayerSetup[] setups = new PlayerSetup[Constants.MAX_PLAYERS];
                    for (int i = 0; i < setups.Length; ++i)
                    {
                        setups[i] = MakePlayerSetup(i);
                    }
                    field.SetValue(players, setups);
                }
                else if (field.FieldType == typeof(List<PlayerSetup>))
                {
                    List<PlayerSetup> setups = new List<PlayerSetup>();
                    for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
                    {
                        setups.Add(MakePlayerSetup(i));
                    }
                    field.SetValue(players, setups);
                }
            }
        }
        return players;
    }

    /// <summary>
    /// Builds the setup in whichever way PlayerSetup's kind allows: as a component on a numbered
    /// prefab, or by creating an instance directly. The slot is zero-based, so slot 0 uses the
    /// prefab "PlayerSetup1".
    /// </summary>
    static PlayerSetup MakePlayerSetup(int slot)
    {
        Type type = typeof(PlayerSetup);
        object setup;
        if (typeof(Component).IsAssignableFrom(type))
        {
            setup = Build.Add(Build.Prefab("PlayerSetup" + (slot + 1)), type);
        }
        else if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            setup = Build.Fill(Activator.CreateInstance(type));
        }
        else
        {
            // Passing true lets Activator use a non-public parameterless constructor.
            setup = Build.Fill(Activator.CreateInstance(type, true));
        }
        // Blank materials where the setup names one; prefabs and colours keep their defaults.
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // Only Material fields still null are filled. A material that Fill or the prefab
            // already set is left alone.
            if (field.FieldType == typeof(Material) && field.GetValue(setup) == null)
            {
                field.SetValue(setup, new Material());
            }
        }
        // MatchPlayers fills the slot-specific content after the blank materials, so its own
        // assignments are the ones that remain.
        MatchPlayers.FillSetup((PlayerSetup)setup, slot);
        return (PlayerSetup)setup;
    }

    static SystemDebug MakeDebug()
    {
        // Runs after MakeConstants because it reads s_constants.m_bosses. It also needs
        // MatchPlayers' weapon and powerup lists to be populated already.
        SystemDebug debug = System<SystemDebug>();
        GameObject menu = Build.Prefab("MenuDebug");
        MenuDebug menuDebug = Build.Add<MenuDebug>(menu);
        // A pausing popup, like the prompt: its entries don't wait on game time.
        MenuTextMenuItem item = Build.ItemPrefab("MenuItemDebug");
        Build.Set(item, "m_useSpawnEffect", false);
        Build.Set(item, "m_actionWaitTime", 0f);
        // A long list: it scrolls within the screen, ten rows at a time.
        Build.Set(Build.Menu(menu, menu, item, 10), "m_maxItems", 9);
        Build.Set(debug, "m_prefabDebugMenu", menuDebug);
        // What its keys spawn and swap, and the unlock popup as debug mode shows it.
        debug.m_testBoss = s_constants.m_bosses[0];
        debug.m_monsterList = new List<Player>();
        // Monsters() returns a new list on every call. Each prefab must carry a Player component,
        // or a null entry is added.
        foreach (GameObject monster in Monsters())
        {
            debug.m_monsterList.Add(monster.GetComponent<Player>());
        }
        debug.m_weaponList = new List<Weapon>();
        foreach (GameObject weapon in MatchPlayers.s_weapons)
        {
            debug.m_weaponList.Add(weapon.GetComponent<Weapon>());
        }
        // Copies the powerup list, so edits to the debug list do not change
        // MatchPlayers.s_powerups.
        debug.m_powerupList = new List<Powerup>(MatchPlayers.s_powerups);
        debug.m_achievementUnlockPopup = SystemDebug.eAchievementPopup.FirstTimeOnly;
        return debug;
    }

    static SystemMenu MakeMenu()
    {
        SystemMenu menu = System<SystemMenu>();
        // Popups pause the game: their entries spawn and act without waiting on game time.
        MenuTextMenuItem item = Build.ItemPrefab("MenuItemPopup");
        Build.Set(item, "m_useSpawnEffect", false);
        Build.Set(item, "m_actionWaitTime", 0f);

        GameObject prompt = Build.Prefab("MenuPrompt");
        MenuPrompt menuPrompt = Build.Add<MenuPrompt>(prompt);
        // Title and text start empty and are set per prompt. Title, text and menu sit one above
        // the other at y offsets 30, 10 and -20.
        Build.Set(menuPrompt, "m_textTitle", Build.GuiText(Build.Child(prompt, "Title", 0, 30), string.Empty));
        Build.Set(menuPrompt, "m_textText", Build.GuiText(Build.Child(prompt, "Text", 0, 10), string.Empty));
        GameObject promptMenu = Build.Child(prompt, "Menu", 0, -20);
        Build.Set(menuPrompt, "m_menu", Build.Menu(promptMenu, prompt, item, 10));
        GameObject background = Build.Child(prompt, "Background");
        Build.Sprite(background);
        Build.Set(menuPrompt, "m_background", background);
        Build.Set(menu, "m_prefabMenuPrompt", menuPrompt);

        // The pause menu: its entries in MenuPause's order, and its states: the list, the options, the tips.
        GameObject pause = Build.Prefab("MenuPause");
        MenuPause menuPause = Build.Add<MenuPause>(pause);
        MenuStateMachine pauseStates = Build.Add<MenuStateMachine>(pause);
        GameObject pauseMenu = Build.Child(pause, "Menu", 0, 20);
        // The entries are built in the order given here, and the existing comment requires that
        // order to match MenuPause's.
        Build.Set(menuPause, "m_menu", Build.Menu(pauseMenu, pause, item, 10, Build.Item("Resume", "MsgResume"), Build.Item("Tips", "MsgTips"),
            Build.Item("Options", "MsgOptions"), Build.Item("Drop In", "MsgDropIn"), Build.Item("Drop Out", "MsgDropOut"), Build.Item("Quit", "MsgQuit")));
        // Its Options page: MenuOptions with the main menu's list, on popup entries (it leaves out the keyboard and cabinet pages in a match).
        GameObject pauseOptions = Build.Child(pause, "Options", 0, 0, false);
        MenuStateMachine optionStates = Build.Add<MenuStateMachine>(pauseOptions);
        MenuOptions options = Build.Add<MenuOptions>(pauseOptions);
        // The options list is drawn 60 units up from the options object, and the horizontal-list
        // entries get the same popup settings as the plain item.
        Build.Set(options, "m_menuOffset", new Vector2(0, 60));
        MenuTextMenuItem itemHList = Build.ItemPrefab("MenuItemPopupHList", typeof(MenuItemHList));
        Build.Set(itemHList, "m_useSpawnEffect", false);
        Build.Set(itemHList, "m_actionWaitTime", 0f);
        Build.Set(options, "m_prefabMenuOptions", SceneMenuMain.OptionsList("MenuPauseOptionsList", item, itemHList));
        GameObject tips = Build.Child(pause, "Tips", 0, 0, false);
        MenuStateMachine tipStates = Build.Add<MenuStateMachine>(tips);
        Build.GuiText(Build.Child(tips, "Tip", 0, 0), "Tip: a monster that dies comes back as a ghost.");
        Build.State(tipStates, "Tip");
        Build.Set(menuPause, "m_tips", tipStates);
        GameObject pauseBackground = Build.Child(pause, "Background");
        Build.Sprite(pauseBackground);
        Build.Add<GUIContain>(pauseBackground);
        Build.Set(menuPause, "m_background", pauseBackground);
        // Three pause states: Pause shows the list and hides the options and tips. Options hides
        // the list and hands control to the options object's own state machine. Tips shows the tip
        // and goes back to Pause on input.
        MenuState state = Build.State(pauseStates, "Pause");
        state.m_turnOn.Add(pauseMenu);
        state.m_turnOff.AddRange(new GameObject[] { pauseOptions, tips });
        state = Build.State(pauseStates, "Options");
        state.m_turnOff.Add(pauseMenu);
        state.m_actions.Add(Build.Action(pauseOptions, true, "Options"));
        state = Build.State(pauseStates, "Tips");
        state.m_turnOn.Add(tips);
        state.m_turnOff.Add(pauseMenu);
        state.m_backTransitionOnInput = true;
        state.m_backState = "Pause";
        // In the options machine, backing out of Options goes to Back. Back's action switches the
        // pause object's machine to Pause, which brings back the pause list. Keyboard and Cabinet
        // are declared with no settings.
        state = Build.State(optionStates, "Options");
        state.m_backTransitionOnInput = true;
        state.m_backState = "Back";
        Build.State(optionStates, "Keyboard");
        Build.State(optionStates, "Cabinet");
        state = Build.State(optionStates, "Back");
        state.m_actions.Add(Build.Action(pause, true, "Pause"));
        Build.Set(menu, "m_prefabMenuPause", menuPause);

        Build.Set(menu, "m_prefabMenuControllerDisconnect", Build.Add<MenuControllerDisconnect>(Build.Prefab("MenuControllerDisconnect")));
        Build.Set(menu, "m_prefabMenuSignIn", Build.Add<MenuSignIn>(Build.Prefab("MenuSignIn")));

        GameObject autoSave = Build.Prefab("MenuAutoSave");
        MenuAutoSave menuAutoSave = Build.Add<MenuAutoSave>(autoSave);
        GameObject saving = Build.Child(autoSave, "SavingDialog");
        Build.GuiText(saving, "Saving...");
        Build.Set(menuAutoSave, "m_savingDialog", saving.transform);
        Build.Set(menu, "m_prefabMenuAutoSave", menuAutoSave);

        GameObject fadeOut = Build.Prefab("EffectMenuFadeOut");
        exSprite fade = Build.Sprite(fadeOut);
        // The fade prefab starts as fully transparent black, so nothing is covered until the
        // effect raises its alpha.
        fade.color = Color.black.WithAlpha(0.0f);
        Build.Set(menu, "m_prefabEffectMenuFadeOut", fadeOut);
        return menu;
    }

    static SystemBot MakeBot()
    {
        SystemBot bot = System<SystemBot>();
        // The three difficulties are indexed in this order, and slower covers only the first two.
        // Hard, at index 2, fails the i < slower.Length check and keeps the values Fill gives it.
        string[] names = { "Easy", "Normal", "Hard" };
        // Hard keeps DifficultyData's own values. Easy (2) and Normal (1) are slower by their factor: they wait longer before
        // a trap's attack, press its button and hold its crosshair on the hero longer, notice damage later and take longer to
        // see the hydra's props.
        float[] slower = { 2f, 1f };
        DifficultyData[] data = new DifficultyData[names.Length];
        for (int i = 0; i < names.Length; ++i)
        {
            data[i] = Build.Fill(new DifficultyData());
            data[i].m_displayName = names[i];
            if (i < slower.Length)
            {
                // Each range grows with k. Easy (k = 2) gets a trap delay multiplier of 0.5–1
                // times 2 = 1–2 and a maximum of 4. Its button press is 0.625–1.0, crosshair delay
                // 0.6–1.0, damage notice 0.5–0.6, and hydra prop time 3–4. Normal (k = 1) gets
                // 0.5–1, 2, 0.375–0.75, 0.35–0.75, 0.3–0.4 and 2–3.
                float k = slower[i];
                data[i].m_trapDelayMult = new MinMaxRange(0.5f * k, k);
                data[i].m_trapDelayMax = 2f * k;
                data[i].m_buttonPressTimer = new MinMaxRange(0.125f + 0.25f * k, 0.5f + 0.25f * k);
                data[i].m_trapCrosshairAttackDelay = new MinMaxRange(0.1f + 0.25f * k, 0.5f + 0.25f * k);
                data[i].m_noticeDamageEffectTime = new MinMaxRange(0.1f + 0.2f * k, 0.2f + 0.2f * k);
                data[i].m_bossHydraSeePropTime = new MinMaxRange(1f + k, 2f + k);
            }
        }
        Build.Set(bot, "m_data", data);
        GameObject safeArea = Build.Prefab("SafeAreaCollider");
        // A trigger sphere, so it reports overlaps without blocking movement. TriggerCallback is
        // added alongside it on the same prefab.
        SphereCollider collider = safeArea.AddComponent<SphereCollider>();
        collider.isTrigger = true;
        Build.Add<TriggerCallback>(safeArea);
        Build.Set(bot, "m_safeAreaColliderPrefab", safeArea);
        return bot;
    }

    static SystemBalance MakeBalance()
    {
        SystemBalance balance = System<SystemBalance>();
        // Three balance entries, each filled the same way by MatchContent.FillBalance.
        SystemBalance.BalanceData[] data = new SystemBalance.BalanceData[3];
        for (int i = 0; i < data.Length; ++i)
        {
            data[i] = Build.Fill(new SystemBalance.BalanceData());
            MatchContent.FillBalance(data[i]);
        }
        Build.Set(balance, "m_balance", data);
        return balance;
    }

    static SystemUnlocks MakeUnlocks()
    {
        return StoreContent.FillUnlocks(System<SystemUnlocks>());
    }

    /// <summary>
    /// Shared between builders. Build_ sets s_level before Systems() runs, and MakeConstants sets
    /// s_constants. Both keep their values between calls because the class is static.
    /// </summary>
    static SystemLevel s_level;
    static Constants s_constants;

    // The monsters a player can be: the two deities' starting monsters.
    static List<GameObject> Monsters()
    {
        // Deity One's monsters come first, then Deity Two's. MakeLibrary's first-three rule and
        // the monster indexes in FillAchievement both depend on that order.
        List<GameObject> monsters = new List<GameObject>(MatchPlayers.StartingMonsters("Deity One"));
        monsters.AddRange(MatchPlayers.StartingMonsters("Deity Two"));
        return monsters;
    }

    static SystemDeity MakeDeity()
    {
        SystemDeity deity = System<SystemDeity>();
        Build.Set(deity, "m_prefab", Build.Prefab("Deity"));
        List<Deity> deities = new List<Deity>();
        deities.Add(MakeDeityData("Deity One", false));
        deities.Add(MakeDeityData("Deity Two", false));
        deities.Add(MakeDeityData("Deity Trial", true));
        Build.Set(deity, "m_deities", deities);
        // The default deity is the first one, Deity One. Only the trial deity is both marked as a
        // trial and kept out of random choice.
        Build.Set(deity, "m_defaultDeity", deities[0]);
        // The easter egg's unlock, which the option locks and unlocks: SystemDeity's name and the player's (MenuDeitySelectPlayer).
        s_constants.m_easterEggPrefabs = new GameObject[] { Build.Prefab(deity.name + SceneMenuMain.EASTER_EGG_PLAYER) };
        return deity;
    }

    static Deity MakeDeityData(string name, bool trial)
    {
        // The display text repeats the name. The portrait clip drops spaces, so "Deity Two" uses
        // "PortraitDeityTwo".
        Deity deity = Build.Fill(new Deity());
        Build.Set(deity, "m_name", name);
        Build.Set(deity, "m_text", name);
        Build.Set(deity, "m_isTrial", trial);
        Build.Set(deity, "m_neverChooseRandomly", trial);
        Build.Set(deity, "m_portrait", Build.Clip("Portrait" + name.Replace(" ", "")));
        Build.Set(deity, "m_startingMonsters", MatchPlayers.StartingMonsters(name));
        return deity;
    }

    // The library's entries are the match's own prefabs, found by their names in play.
    static SystemLibrary MakeLibrary()
    {
        SystemLibrary library = System<SystemLibrary>();

        library.m_monsters = new List<SystemLibrary.LibraryEntryMonster>();
        List<GameObject> monsters = Monsters();
        for (int i = 0; i < monsters.Count; ++i)
        {
            SystemLibrary.LibraryEntryMonster entry = Build.Fill(new SystemLibrary.LibraryEntryMonster());
            entry.m_prefab = monsters[i];
            entry.m_name = monsters[i].name;
            entry.m_description = "A monster.";
            // Only the first three monsters in Monsters()' order start as found. Each monster
            // entry takes its display name from the prefab's name.
            entry.m_startFound = i < 3;
            entry.m_targetScore = 10;
            library.m_monsters.Add(entry);
        }

        // A weapon is found under its own name or with any of its combos.
        library.m_weapons = new List<SystemLibrary.LibraryEntry>();
        foreach (GameObject weapon in MatchPlayers.s_weapons)
        {
            // Passing null for the name and description gives empty strings through Entry. Only
            // the first weapon in s_weapons starts as found.
            SystemLibrary.LibraryEntry entry = Entry(weapon, null, null, weapon == MatchPlayers.s_weapons[0]);
            List<Combo> combos = weapon.GetComponent<Weapon>().m_combos;
            // One extra record per combo, each pointing back at the same weapon prefab and tagged
            // with the combo's name. A weapon with no combos gets an empty array.
            entry.m_otherPrefabs = new SystemLibrary.LibraryEntryAdditional[combos.Count];
            for (int i = 0; i < combos.Count; ++i)
            {
                entry.m_otherPrefabs[i] = new SystemLibrary.LibraryEntryAdditional();
                entry.m_otherPrefabs[i].m_prefab = weapon;
                entry.m_otherPrefabs[i].m_type = combos[i].m_name;
            }
            library.m_weapons.Add(entry);
        }

        library.m_items = new List<SystemLibrary.LibraryEntry>();
        foreach (Powerup powerup in MatchPlayers.s_powerups)
        {
            library.m_items.Add(Entry(powerup.gameObject, null, null, false));
        }

        // Objects: each environment's traps and the monster statue.
        library.m_props = new List<SystemLibrary.LibraryEntry>();
        // Traps are listed once per environment, so a trap that appears in two environments gets
        // two entries. Each is named after its object.
        foreach (Environment environment in s_constants.m_environments)
        {
            foreach (SpawnItem trap in environment.GetTraps().m_items)
            {
                library.m_props.Add(Entry(trap.m_object, trap.m_object.name, "A trap.", false));
            }
        }
        // Uses the first item of the level's statue group, so that group must have at least one
        // item.
        GameObject statue = Build.Get<SpawnGroup>(s_level, "m_prefabStatues").m_items[0].m_object;
        library.m_props.Add(Entry(statue, "Monster Statue", "A statue that wakes a monster.", false));
        return library;
    }

    static SystemLibrary.LibraryEntry Entry(GameObject prefab, string name, string description, bool startFound)
    {
        SystemLibrary.LibraryEntry entry = Build.Fill(new SystemLibrary.LibraryEntry());
        entry.m_prefab = prefab;
        // Turns null into an empty string, so library entries never carry a null name or
        // description.
        entry.m_name = name ?? string.Empty;
        entry.m_description = description ?? string.Empty;
        entry.m_startFound = startFound;
        return entry;
    }

    // An AchievementData of each kind in the game, each on its own object.
    static SystemAchievements MakeAchievements()
    {
        SystemAchievements achievements = System<SystemAchievements>();
        List<AchievementData> data = new List<AchievementData>();
        List<Type> types = new List<Type>();
        // Finds every concrete AchievementData subclass in that type's assembly, except the
        // template, so adding a subclass adds an achievement. The types are sorted by name because
        // GetTypes returns them in no fixed order.
        foreach (Type type in typeof(AchievementData).Assembly.GetTypes())
        {
            if (type.IsSubclassOf(typeof(AchievementData)) && !type.IsAbstract && type != typeof(AchievementDataTEMPLATE))
            {
                types.Add(type);
            }
        }
        types.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
        foreach (Type type in types)
        {
            // The kind is the type name with its first fifteen characters cut off, so each
            // subclass name must begin with "AchievementData". For example, AchievementDataGnome
            // becomes "Gnome", uses the prefab "AchievementGnome" and the icon
            // "AchievementUnlockedGnome".
            string kind = type.Name.Substring("AchievementData".Length);
            AchievementData achievement = (AchievementData)Build.Add(Build.Prefab("Achievement" + kind), type);
            achievement.m_name = kind;
            achievement.m_displayName = kind;
            achievement.m_description = kind;
            achievement.m_iconLocked = Build.Clip("AchievementLocked");
            achievement.m_iconUnlocked = Build.Clip("AchievementUnlocked" + kind);
            FillAchievement(achievement);
            data.Add(achievement);
        }
        Build.Set(achievements, "m_achievementData", data);
        return achievements;
    }

    // The match's monsters, weapons, powerups and boss where a kind names them.
    static void FillAchievement(AchievementData achievement)
    {
        // The sword and axe are the first two weapons and are read for every kind, so s_weapons
        // needs at least two entries. Only the matching case below uses them.
        List<GameObject> monsters = Monsters();
        Weapon sword = MatchPlayers.s_weapons[0].GetComponent<Weapon>();
        Weapon axe = MatchPlayers.s_weapons[1].GetComponent<Weapon>();
        // Those that count towards a goal show their progress in the library.
        achievement.m_displayProgress = achievement is AchievementDataVault || achievement is AchievementDataVaultWeapons
            || achievement is AchievementDataGoldSpent || achievement is AchievementDataMonsterKills;
        // Type patterns are tried in order and the first match wins, so a kind gets the settings
        // of the first case whose type it is.
        switch (achievement)
        {
            case AchievementDataMonsterKills monsterKills:
                // The progress bar's maximum is the kill count the achievement already requires.
                monsterKills.m_displayProgressMax = monsterKills.m_totalMonsterKillsRequired;
                break;
            case AchievementDataChallenge challenge:
                challenge.m_challengeCompletionRatioRequired = 1.0f;
                challenge.m_challengeCompletionCountRequired = 1;
                break;
            case AchievementDataChallengeMonster challengeMonster:
                challengeMonster.m_monsterToBeat = monsters[0];
                break;
            case AchievementDataMonsterWep monsterWep:
                monsterWep.m_monsterToKill = new GameObject[] { monsters[0] };
                monsterWep.m_withWeapon = new AchievementDataMonsterWep.WeaponDefinition[] { new AchievementDataMonsterWep.WeaponDefinition { m_weapon = sword } };
                break;
            case AchievementDataMonsterBow monsterBow:
                monsterBow.m_monsterRequired = new GameObject[] { monsters[1] };
                monsterBow.m_weaponRequired = new AchievementDataMonsterWep.WeaponDefinition[] { new AchievementDataMonsterWep.WeaponDefinition { m_weapon = axe } };
                break;
            case AchievementDataCrossbow crossbow:
                // Uses the DamageEffect on the first entry of the axe's attack damage effects.
                crossbow.m_withDamageEffect = new DamageEffect[] { axe.m_attackDamageEffects[0].m_object.GetComponent<DamageEffect>() };
                break;
            case AchievementDataGnome gnome:
                // The grunt, whose blows knock gold out (StatusContent).
                gnome.m_usingMonster = new GameObject[] { monsters[0] };
                break;
            case AchievementDataTombstone tombstone:
                // Tombstone and nausiated read powerups by position, so s_powerups needs at least
                // four entries.
                tombstone.m_tombstonePowerups = new Powerup[] { MatchPlayers.s_powerups[1], MatchPlayers.s_powerups[3] };
                break;
            case AchievementDataWinNausiated nausiated:
                nausiated.m_requiredPowerupPrefab = MatchPlayers.s_powerups[2];
                break;
            case AchievementDataKillBoss killBoss:
                // Reads the boss from s_constants, which MakeConstants set earlier in the
                // Systems() order.
                killBoss.m_bossToKill = s_constants.m_bosses[0];
                break;
            case AchievementDataDeityWin deityWin:
                deityWin.m_deityName = "Deity One";
                deityWin.m_taunt = false;
                break;
        }
    }
}
