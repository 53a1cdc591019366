// The start: the first scene (build index 0): SystemMain with its systems, and the splash that loads SceneMenuMain.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class SceneSplash
{
    public const string NAME = "SceneSplash";

    public static void Build_()
    {
        GameObject camera = Build.Root("CameraSplash");
        camera.tag = "MainCamera";
        Camera cam = camera.AddComponent<Camera>();
        cam.orthographicSize = 90;
        camera.transform.position = new Vector3(0, 0, -100);
        Build.Activate(camera);

        GameObject main = Build.Root("SystemMain");
        SystemMain systemMain = Build.Add<SystemMain>(main);
        Build.Set(systemMain, "m_gameSceneNames", new string[] { "SceneGame" });
        Build.Set(systemMain, "m_noMusicSceneNames", new string[] { NAME });
        Build.Set(systemMain, "m_systemGame", MatchContent.SystemLevelPrefab());
        Build.Set(systemMain, "m_prefabSystemInput", Build.Add<SystemInput>(Build.Prefab("SystemInput")));
        Build.Set(systemMain, "m_prefabSystemInputCab", Build.Add<SystemInputCab>(Build.Prefab("SystemInputCab")));
        Build.Set(systemMain, "m_systems", Systems());

        GameObject splash = Build.Root("MenuSplash");
        MenuSplash menuSplash = Build.Add<MenuSplash>(splash);
        GameObject cover = Build.Child(splash, "Cover", 0, 0);
        Build.Sprite(cover);
        Build.Set(menuSplash, "m_toFade", cover);
        Build.Set(menuSplash, "m_nextScene", "SceneMenuMain");

        // SystemMain first: its Awake makes the systems, which the splash uses.
        Build.Activate(main);
        Build.Activate(splash);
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

    static T System<T>() where T : Component
    {
        return Build.Add<T>(Build.Prefab(typeof(T).Name));
    }

    static Constants MakeConstants()
    {
        Constants constants = System<Constants>();
        constants.m_environments = new Environment[] { Build.Add<Environment>(Build.Prefab("EnvironmentCrypt")) };
        Build.Set(constants.m_environments[0], "m_displayName", "Crypt");
        constants.m_bosses = new Boss[] { Build.Add<Boss>(Build.Prefab("Boss")) };
        constants.m_textSpriteMaterial = new Material();
        GameObject pixel = Build.Prefab("PixelSprite");
        Build.Sprite(pixel);
        constants.m_prefabPixelSprite = pixel;
        constants.m_materialHeroPaletteClip = new Material();
        constants.m_materialPaletteClip = new Material();
        constants.m_materialTintedClip = new Material();
        MatchContent.FillConstants(constants);
        return constants;
    }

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
            setup = Build.Fill(Activator.CreateInstance(type, true));
        }
        // Blank materials where the setup names one; prefabs and colours keep their defaults.
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.FieldType == typeof(Material) && field.GetValue(setup) == null)
            {
                field.SetValue(setup, new Material());
            }
        }
        return (PlayerSetup)setup;
    }

    static SystemDebug MakeDebug()
    {
        SystemDebug debug = System<SystemDebug>();
        GameObject menu = Build.Prefab("MenuDebug");
        MenuDebug menuDebug = Build.Add<MenuDebug>(menu);
        Build.Menu(menu, menu, Build.ItemPrefab("MenuItemDebug"), 10);
        Build.Set(debug, "m_prefabDebugMenu", menuDebug);
        return debug;
    }

    static SystemMenu MakeMenu()
    {
        SystemMenu menu = System<SystemMenu>();
        MenuTextMenuItem item = Build.ItemPrefab("MenuItemPopup");

        GameObject prompt = Build.Prefab("MenuPrompt");
        MenuPrompt menuPrompt = Build.Add<MenuPrompt>(prompt);
        Build.Set(menuPrompt, "m_textTitle", Build.GuiText(Build.Child(prompt, "Title", 0, 30), string.Empty));
        Build.Set(menuPrompt, "m_textText", Build.GuiText(Build.Child(prompt, "Text", 0, 10), string.Empty));
        GameObject promptMenu = Build.Child(prompt, "Menu", 0, -20);
        Build.Set(menuPrompt, "m_menu", Build.Menu(promptMenu, prompt, item, 10));
        GameObject background = Build.Child(prompt, "Background");
        Build.Sprite(background);
        Build.Set(menuPrompt, "m_background", background);
        Build.Set(menu, "m_prefabMenuPrompt", menuPrompt);

        GameObject pause = Build.Prefab("MenuPause");
        MenuPause menuPause = Build.Add<MenuPause>(pause);
        GameObject pauseMenu = Build.Child(pause, "Menu", 0, 20);
        Build.Set(menuPause, "m_menu", Build.Menu(pauseMenu, pause, item, 10));
        GameObject pauseOptions = Build.Child(pause, "Options", 0, 20, false);
        Build.Set(menuPause, "m_menuOptions", Build.Menu(pauseOptions, pause, item, 10));
        GameObject tips = Build.Child(pause, "Tips", 0, 0, false);
        Build.Set(menuPause, "m_tips", Build.Add<MenuStateMachine>(tips));
        GameObject pauseBackground = Build.Child(pause, "Background");
        Build.Sprite(pauseBackground);
        Build.Set(menuPause, "m_background", pauseBackground);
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
        fade.color = Color.black.WithAlpha(0.0f);
        Build.Set(menu, "m_prefabEffectMenuFadeOut", fadeOut);
        return menu;
    }

    static SystemBot MakeBot()
    {
        SystemBot bot = System<SystemBot>();
        string[] names = { "Easy", "Normal", "Hard" };
        DifficultyData[] data = new DifficultyData[names.Length];
        for (int i = 0; i < names.Length; ++i)
        {
            data[i] = Build.Fill(new DifficultyData());
            data[i].m_displayName = names[i];
        }
        Build.Set(bot, "m_data", data);
        GameObject safeArea = Build.Prefab("SafeAreaCollider");
        SphereCollider collider = safeArea.AddComponent<SphereCollider>();
        collider.isTrigger = true;
        Build.Add<TriggerCallback>(safeArea);
        Build.Set(bot, "m_safeAreaColliderPrefab", safeArea);
        return bot;
    }

    static SystemBalance MakeBalance()
    {
        SystemBalance balance = System<SystemBalance>();
        SystemBalance.BalanceData[] data = new SystemBalance.BalanceData[3];
        for (int i = 0; i < data.Length; ++i)
        {
            data[i] = Build.Fill(new SystemBalance.BalanceData());
        }
        Build.Set(balance, "m_balance", data);
        return balance;
    }

    static SystemUnlocks MakeUnlocks()
    {
        return System<SystemUnlocks>();
    }

    static GameObject s_monster;
    static GameObject s_monsterSecond;

    // A monster in its plainest form: a sprite with the Player script.
    static GameObject Monster(string name)
    {
        GameObject monster = Build.Prefab(name);
        Build.Sprite(monster);
        Build.Add<Player>(monster);
        return monster;
    }

    static SystemDeity MakeDeity()
    {
        s_monster = Monster("MonsterGrunt");
        s_monsterSecond = Monster("MonsterBrute");

        SystemDeity deity = System<SystemDeity>();
        Build.Set(deity, "m_prefab", Build.Prefab("Deity"));
        List<Deity> deities = new List<Deity>();
        deities.Add(MakeDeityData("Deity One", false, s_monster));
        deities.Add(MakeDeityData("Deity Two", false, s_monsterSecond));
        deities.Add(MakeDeityData("Deity Trial", true, s_monster));
        Build.Set(deity, "m_deities", deities);
        Build.Set(deity, "m_defaultDeity", deities[0]);
        return deity;
    }

    static Deity MakeDeityData(string name, bool trial, GameObject monster)
    {
        Deity deity = Build.Fill(new Deity());
        Build.Set(deity, "m_name", name);
        Build.Set(deity, "m_text", name);
        Build.Set(deity, "m_isTrial", trial);
        Build.Set(deity, "m_portrait", Build.Clip("Portrait" + name.Replace(" ", "")));
        Build.Set(deity, "m_startingMonsters", new GameObject[] { monster });
        return deity;
    }

    static SystemLibrary MakeLibrary()
    {
        SystemLibrary library = System<SystemLibrary>();

        library.m_monsters = new List<SystemLibrary.LibraryEntryMonster>();
        foreach (GameObject monster in new GameObject[] { s_monster, s_monsterSecond })
        {
            SystemLibrary.LibraryEntryMonster entry = Build.Fill(new SystemLibrary.LibraryEntryMonster());
            entry.m_prefab = monster;
            entry.m_name = monster.name.Substring("Monster".Length);
            entry.m_description = "A monster.";
            entry.m_startFound = monster == s_monster;
            entry.m_targetScore = 10;
            library.m_monsters.Add(entry);
        }

        GameObject weapon = Build.Prefab("WeaponSword");
        Build.Sprite(weapon);
        Build.Add<Weapon>(weapon);
        library.m_weapons = new List<SystemLibrary.LibraryEntry> { Entry(weapon, "Sword", "A sword.", true) };

        GameObject item = Build.Prefab("PowerupPotion");
        Build.Sprite(item);
        Build.Add<Powerup>(item);
        library.m_items = new List<SystemLibrary.LibraryEntry> { Entry(item, "Potion", "A potion.", false) };

        GameObject prop = Build.Prefab("PropBarrel");
        Build.Sprite(prop);
        Build.Add<exSpriteAnimation>(prop);
        library.m_props = new List<SystemLibrary.LibraryEntry> { Entry(prop, "Barrel", "A barrel.", false) };
        return library;
    }

    static SystemLibrary.LibraryEntry Entry(GameObject prefab, string name, string description, bool startFound)
    {
        SystemLibrary.LibraryEntry entry = Build.Fill(new SystemLibrary.LibraryEntry());
        entry.m_prefab = prefab;
        entry.m_name = name;
        entry.m_description = description;
        entry.m_startFound = startFound;
        return entry;
    }

    // An AchievementData of each kind in the game, each on its own object.
    static SystemAchievements MakeAchievements()
    {
        SystemAchievements achievements = System<SystemAchievements>();
        List<AchievementData> data = new List<AchievementData>();
        List<Type> types = new List<Type>();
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
            string kind = type.Name.Substring("AchievementData".Length);
            AchievementData achievement = (AchievementData)Build.Add(Build.Prefab("Achievement" + kind), type);
            achievement.m_name = kind;
            achievement.m_displayName = kind;
            achievement.m_description = kind;
            achievement.m_iconLocked = Build.Clip("AchievementLocked");
            achievement.m_iconUnlocked = Build.Clip("AchievementUnlocked" + kind);
            data.Add(achievement);
        }
        Build.Set(achievements, "m_achievementData", data);
        return achievements;
    }
}
