// The start: SceneMenuMain: the menu camera, the title and main menu (MenuMain), its library, options and credits screens, the join screen, the primary user panel and the loading dialog.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Build_ makes the camera, the roots and the main state machine. Each Make helper returns one
/// screen or one part of a screen, and the main states show, hide or start those parts by holding
/// direct references to them.
/// </summary>
public static class SceneMenuMain
{
    public const string NAME = "SceneMenuMain";
    // The player name with an easter egg (Options > Easter Eggs): its own deity at the join screen.
    public const string EASTER_EGG_PLAYER = "EGG";

    /// <summary>
    /// Item prefabs shared with the helpers. They are set at the start of Build_ and read directly
    /// by MakeBindings, MakeJoinOptions and MakeJoinPlayer, so those helpers must run after the
    /// assignments. Each call to Build_ replaces whatever an earlier call left here.
    /// </summary>
    static MenuTextMenuItem s_item;
    static MenuTextMenuItem s_itemHList;

    public static void Build_()
    {
        // ItemPrefab gets no type for the plain text item and MenuItemHList for the horizontal
        // list. The menus below use these two unless they are given their own item prefab or an
        // item's data names another one.
        s_item = Build.ItemPrefab("MenuItemText");
        s_itemHList = Build.ItemPrefab("MenuItemHList", typeof(MenuItemHList));

        GameObject camera = Build.CameraMenu();

        GameObject main = Build.Root("MenuMain");
        MenuMain menuMain = Build.Add<MenuMain>(main);
        MenuStateMachine states = Build.Add<MenuStateMachine>(main);

        // Cyleria, title and prompt are built with the false flag. Each of them is shown only by a
        // main state's m_turnOn list.
        GameObject cyleria = Build.Child(main, "Cyleria", 0, 0, false);
        Build.GuiText(cyleria, "CYLERIA");
        GameObject title = Build.Child(main, "Title", 0, 50, false);
        Build.Sprite(title);
        // The build number is a child of the title, offset from it, so it is deactivated whenever
        // the title is.
        GameObject buildNumber = Build.Child(title, "BuildNumber", 100, -110);
        Build.Text(buildNumber, string.Empty);
        Build.Add<MenuBuildNumber>(buildNumber);
        GameObject prompt = Build.Child(main, "PressStart", 0, -40, false);
        Build.GuiText(prompt, "PRESS START");

        GameObject textMenu = Build.Child(main, "TextMenu", 0, 10, false);
        // The Library entry gets its own prefab, cast to MenuItemLibrary because ItemPrefab was
        // asked for that type. Its data points at this prefab, so it differs from the s_item
        // entries around it.
        MenuItemLibrary libraryItem = (MenuItemLibrary)Build.ItemPrefab("MenuItemLibrary", typeof(MenuItemLibrary));
        MenuTextMenuItemData libraryData = Build.Item("Library", "MsgLibrary");
        libraryData.m_prefabMenuItem = libraryItem;
        MenuTextMenu menu = Build.Menu(textMenu, main, s_item, 12,
            Build.Item("Start", "MsgStart"), libraryData, Build.Item("Options", "MsgOptions"),
            Build.Item("Credits", "MsgCredits"), Build.Item("Quit", "MsgQuit"));
        // The NEW mark is a child of the library item prefab, so every copy made from the prefab
        // carries one. It is handed to MenuItemLibrary as m_new.
        GameObject newMarker = Build.Child(libraryItem.gameObject, "New", 30, 0, false);
        Build.GuiText(newMarker, "NEW");
        Build.Set(libraryItem, "m_new", newMarker);

        // These screens must exist before the states below are filled, because the states list
        // them in m_turnOn, m_turnOff or actions. MakeJoin builds its own root rather than a child
        // of main.
        GameObject library = MakeLibrary(main);
        GameObject options = MakeOptions(main);
        GameObject credits = MakeCredits(main);
        GameObject join = MakeJoin(main);

        // The primary user panel is a separate root at (-120, 80), not under main, so deactivating
        // main does not deactivate it.
        GameObject primaryUser = Build.Root("MenuPrimaryUser", -120, 80);
        MenuPrimaryUser menuPrimaryUser = Build.Add<MenuPrimaryUser>(primaryUser);
        GameObject panel = Build.Child(primaryUser, "Panel", 0, 0, false);
        Build.Set(menuPrimaryUser, "m_panel", panel);
        Build.Set(menuPrimaryUser, "m_userNameText", Build.Text(Build.Child(panel, "UserName"), string.Empty));
        GameObject changeProfile = Build.Child(panel, "ChangeProfile", 0, -10);
        Build.GuiText(changeProfile, "Change Profile");
        Build.Set(menuPrimaryUser, "m_changeProfile", changeProfile);
        GameObject backDrop = Build.Child(panel, "BackDrop");
        Build.Sprite(backDrop);
        Build.Set(menuPrimaryUser, "m_backDrop", backDrop.transform);

        // LoadingDialog is its own root holding only a text. MenuMain receives it as
        // m_loadingDialog, and it is not among the objects activated at the end of Build_.
        GameObject loading = Build.Root("LoadingDialog", 0, -60);
        Build.GuiText(loading, "Loading...");

        Build.Set(menuMain, "m_menuMain", menu);
        Build.Set(menuMain, "m_menuPrimaryUser", menuPrimaryUser);
        Build.Set(menuMain, "m_loadingDialog", loading);

        // Cyleria shows the name for 1.5 seconds or until input, and TitleIntro shows the title
        // for 0.5 seconds. TitleLoop, TitleLoad, MenuLoop and the screen states set no timer,
        // input or next state here.
        MenuState s;
        s = Build.State(states, "Cyleria");
        s.m_turnOn.Add(cyleria);
        // Cyleria hides every other main part, the library, options and credits screens included,
        // so only the name is shown.
        s.m_turnOff.AddRange(new GameObject[] { title, prompt, textMenu, library, options, credits });
        s.m_transitionOnTime = 1.5f;
        s.m_transitionOnInput = true;
        s = Build.State(states, "TitleIntro");
        s.m_turnOn.Add(title);
        s.m_turnOff.Add(cyleria);
        s.m_transitionOnTime = 0.5f;
        s = Build.State(states, "TitleLoop");
        s.m_turnOn.AddRange(new GameObject[] { title, prompt });
        s.m_turnOff.AddRange(new GameObject[] { cyleria, textMenu });
        // TitleLoad hides only the prompt and leaves the title as TitleLoop left it.
        s = Build.State(states, "TitleLoad");
        s.m_turnOff.Add(prompt);
        s = Build.State(states, "MenuIntro");
        s.m_turnOn.AddRange(new GameObject[] { title, textMenu });
        s.m_turnOff.AddRange(new GameObject[] { cyleria, prompt, library, options, credits });
        s.m_transitionOnTime = 0.25f;
        // A sub-screen's Back state restarts main at MenuLoop. That screen's own Back state does
        // not hide it, so this turnOff list is what removes the screen being left.
        s = Build.State(states, "MenuLoop");
        s.m_turnOn.AddRange(new GameObject[] { title, textMenu });
        s.m_turnOff.AddRange(new GameObject[] { library, options, credits });
        // Outro hides the text menu and title for 0.25 seconds, then moves to Finished by
        // m_nextState.
        s = Build.State(states, "Outro");
        s.m_turnOff.AddRange(new GameObject[] { textMenu, title });
        s.m_transitionOnTime = 0.25f;
        s.m_nextState = "Finished";
        // Library and Options hide the text menu and title and start the sub-screen's own machine.
        // The name passed to Build.Action is a state built in that screen's machine: Start in
        // MakeLibrary, Options in MakeOptions.
        s = Build.State(states, "Library");
        s.m_turnOff.AddRange(new GameObject[] { textMenu, title });
        s.m_actions.Add(Build.Action(library, true, "Start"));
        s = Build.State(states, "Options");
        s.m_turnOff.AddRange(new GameObject[] { textMenu, title });
        s.m_actions.Add(Build.Action(options, true, "Options"));
        // Credits only turns the credits screen on and starts no machine, since MakeCredits adds
        // no MenuStateMachine. MenuCredits holds main as m_prevMenu instead.
        s = Build.State(states, "Credits");
        s.m_turnOff.AddRange(new GameObject[] { textMenu, title });
        s.m_turnOn.Add(credits);
        // The tutorial states only hide title parts or the text menu, and set no timer or next
        // state.
        s = Build.State(states, "TitleToTutorial");
        s.m_turnOff.AddRange(new GameObject[] { title, prompt });
        s = Build.State(states, "MenuToTutorial");
        s.m_turnOff.Add(textMenu);
        s = Build.State(states, "Finished");
        s.m_actions.Add(Build.Action(join, true));
        s.m_actions.Add(Build.Action(main, false));

        // Neither the join root nor the loading root is passed to Activate. The join root is
        // switched on only through the Finished state's action.
        Build.Activate(camera);
        Build.Activate(primaryUser);
        Build.Activate(main);
    }

    /// <summary>
    /// Builds the library: a category list, three entry grids and shared detail widgets, all wired
    /// into MenuLibrary by field name. Its states are later reached by index in build order.
    /// </summary>
    static GameObject MakeLibrary(GameObject main)
    {
        GameObject go = Build.Child(main, "MenuLibrary", 0, 0, false);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        MenuLibrary library = Build.Add<MenuLibrary>(go);

        // Stamp clips follow the names order, so index 0 is StampMonsters and index 4 is
        // StampAchievements. The array length of 5 must match the five names.
        exSpriteAnimClip[] stamps = new exSpriteAnimClip[5];
        string[] names = { "Monsters", "Weapons", "Items", "Objects", "Achievements" };
        for (int i = 0; i < stamps.Length; ++i)
        {
            stamps[i] = Build.Clip("Stamp" + names[i]);
        }
        Build.Set(library, "m_categoryStampAnimations", stamps);
        Build.Set(library, "m_stringMonstersCategorySummary", "Monsters found: {0}/{1}\nChallenges passed: {2}");
        // The NoPass template differs from the one above only in its second line, which shows a
        // score instead of passed challenges.
        Build.Set(library, "m_stringMonstersCategorySummaryNoPass", "Monsters found: {0}/{1}\nChallenge score: {2}");
        Build.Set(library, "m_stringWeaponsCategorySummary", "Weapons found: {0}/{1}");
        Build.Set(library, "m_stringItemsCategorySummary", "Items found: {0}/{1}");
        Build.Set(library, "m_stringObjectsCategorySummary", "Objects found: {0}/{1}");
        Build.Set(library, "m_stringAchievementsCategorySummary", "Achievements: {0}/{1}");
        Build.Set(library, "m_stringHeroChallenge", "Last score: {0}\nBest score: {1}");
        Build.Set(library, "m_stringHeroChallengeNotAttempted", "Challenge not attempted");

        MenuItemLibrary categoryItem = NewMarked("MenuItemLibraryCategory");
        GameObject categories = Build.Child(go, "Categories", -100, 60);
        // One entry per category plus Back. With five names the array holds six entries, with Back
        // last at index 5.
        MenuTextMenuItemData[] categoryData = new MenuTextMenuItemData[names.Length + 1];
        for (int i = 0; i < names.Length; ++i)
        {
            categoryData[i] = Build.Item(names[i], "MsgCategory" + names[i]);
        }
        categoryData[names.Length] = Build.Item("Back", "MsgBack");
        MenuTextMenu menuCategories = Build.Menu(categories, go, categoryItem, 12, categoryData);
        Build.Set(library, "m_menuCategories", menuCategories);

        // Items, Monsters and Achievements all sit at (20, 60). Category hides all three, and each
        // entry state turns on just one.
        GameObject items = Build.Child(go, "Items", 20, 60);
        MenuTextMenu menuItems = Build.Menu(items, go, NewMarked("MenuItemLibraryEntry"), 10);
        Build.Set(library, "m_menuItems", menuItems);
        // Undiscovered entries use a separate MenuItemLibrary prefab that lacks the NEW mark
        // NewMarked adds.
        Build.Set(library, "m_prefabItemUndiscovered", Build.ItemPrefab("MenuItemLibraryUndiscovered", typeof(MenuItemLibrary)));

        // The monster entry prefab is a clipped, tinted image over a background. Its NEW and
        // PASSED marks are built with the false flag and handed over as m_new and
        // m_challengePassed.
        GameObject monsterItem = Build.Prefab("MenuItemLibraryMonster");
        Build.Text(monsterItem, string.Empty);
        MenuItemLibraryMonster monster = Build.Add<MenuItemLibraryMonster>(monsterItem);
        GameObject image = Build.Child(monsterItem, "Image");
        Build.Sprite(image);
        Build.Add<exClipping>(image);
        Build.Add<ColorTinter>(image);
        Build.Set(monster, "m_image", image.GetComponent<exSprite>());
        GameObject background = Build.Child(monsterItem, "Background");
        Build.Set(monster, "m_background", Build.Sprite(background));
        GameObject monsterNew = Build.Child(monsterItem, "New", 10, 10, false);
        Build.GuiText(monsterNew, "NEW");
        Build.Set(monster, "m_new", monsterNew);
        GameObject passed = Build.Child(monsterItem, "Passed", 0, -10, false);
        Build.GuiText(passed, "PASSED");
        Build.Set(monster, "m_challengePassed", passed);
        GameObject monsters = Build.Child(go, "Monsters", 20, 60);
        // A four-column grid. The 24 passed to Menu matches the m_columnSpacing of 24 set next,
        // just as the achievements grid pairs 20 with 20.
        MenuTextMenu menuMonsters = Build.Menu(monsters, go, monster, 24);
        Build.Set(menuMonsters, "m_columns", 4);
        Build.Set(menuMonsters, "m_columnSpacing", 24f);
        Build.Set(library, "m_menuItemsMonster", menuMonsters);

        GameObject achievementItem = Build.Prefab("MenuItemLibraryAchievement");
        Build.Text(achievementItem, string.Empty);
        MenuItemLibraryAchievement achievement = Build.Add<MenuItemLibraryAchievement>(achievementItem);
        GameObject icon = Build.Child(achievementItem, "Icon");
        Build.Sprite(icon);
        Build.Set(achievement, "m_image", Build.Add<exSpriteAnimation>(icon));
        GameObject achievements = Build.Child(go, "Achievements", 20, 60);
        MenuTextMenu menuAchievements = Build.Menu(achievements, go, achievement, 20);
        Build.Set(menuAchievements, "m_columns", 6);
        Build.Set(menuAchievements, "m_columnSpacing", 20f);
        Build.Set(library, "m_menuItemsAchievements", menuAchievements);

        GameObject portrait = Build.Child(go, "Portrait", 80, 20);
        Build.Sprite(portrait);
        Build.Add<MenuDisabledAnimTags>(portrait);
        Build.Set(library, "m_portrait", Build.Add<exSpriteAnimation>(portrait));
        // Three description texts overlap at (80, -20) and the achievement title sits at (80, 0).
        // The Category state turns all five off.
        Build.Set(library, "m_textDescription", Build.GuiText(Build.Child(go, "Description", 80, -20), string.Empty));
        Build.Set(library, "m_textDescriptionMonster", Build.GuiText(Build.Child(go, "DescriptionMonster", 80, -20), string.Empty));
        Build.Set(library, "m_textDescriptionMonsterPassed", Build.GuiText(Build.Child(go, "DescriptionMonsterPassed", 80, -20), string.Empty));
        Build.Set(library, "m_textTitleAchievement", Build.GuiText(Build.Child(go, "TitleAchievement", 80, 0), string.Empty));
        Build.Set(library, "m_textDescriptionAchievement", Build.GuiText(Build.Child(go, "DescriptionAchievement", 80, -20), string.Empty));
        // The button hints and the category summary are not in Category's turnOff loop, so no
        // library state hides them.
        Build.Set(library, "m_textButtonA", Build.Text(Build.Child(go, "ButtonA", -40, -80), string.Empty));
        Build.Set(library, "m_textButtonB", Build.Text(Build.Child(go, "ButtonB", 40, -80), string.Empty));
        Build.Set(library, "m_textCategorySummary", Build.GuiText(Build.Child(go, "CategorySummary", 60, 0), string.Empty));
        GameObject stamp = Build.Child(go, "Stamp", 60, 40);
        Build.Sprite(stamp);
        Build.Add<MenuFlashEffect>(stamp);
        Build.Set(library, "m_spriteStamp", Build.Add<exSpriteAnimation>(stamp));
        // The progress text is a child of the bar, 10 below it, so it moves and is deactivated
        // with the bar.
        GameObject bar = Build.Child(go, "ProgressBar", 80, -50);
        GUIBar guiBar = Build.Add<GUIBar>(bar);
        GameObject barFront = Build.Child(bar, "Front");
        Build.Set(guiBar, "m_spriteFront", Build.Sprite(barFront));
        Build.Set(library, "m_progressBar", guiBar);
        Build.Set(library, "m_textProgress", Build.GuiText(Build.Child(bar, "Progress", 0, -10), string.Empty));

        MenuState s;
        // Start has no lists of its own. The main Library state's action starts the machine here.
        s = Build.State(states, "Start");
        s = Build.State(states, "Category");
        s.m_turnOn.Add(categories);
        // The lists, and an entry's texts, which MenuLibrary turns on for a list's selected entry.
        s.m_turnOff.AddRange(new GameObject[] { items, monsters, achievements });
        // Reads back the texts set above by building each field name as m_text plus the suffix, so
        // Description gives m_textDescription. Renaming one of those fields without changing this
        // list breaks the lookup.
        foreach (string text in new string[] { "Description", "DescriptionMonster", "DescriptionMonsterPassed", "TitleAchievement", "DescriptionAchievement" })
        {
            s.m_turnOff.Add(Build.Get<GUIText>(library, "m_text" + text).gameObject);
        }
        // Back input on the category list goes to this machine's Back state, which restarts main
        // at MenuLoop.
        s.m_backTransitionOnInput = true;
        s.m_backState = "Back";
        foreach (string name in new string[] { "Item", "Monster", "Achievements" })
        {
            s = Build.State(states, name);
            s.m_backTransitionOnInput = true;
            s.m_backState = "Category";
        }
        // These indices depend on build order: Start is 0, Category 1, Item 2, Monster 3 and
        // Achievements 4. A state added before them would shift which list each one shows.
        states.m_states[2].m_turnOn.Add(items);
        states.m_states[3].m_turnOn.Add(monsters);
        states.m_states[4].m_turnOn.Add(achievements);
        s = Build.State(states, "Back");
        s.m_actions.Add(Build.Action(main, true, "MenuLoop"));
        return go;
    }

    // A library entry with its "NEW" mark beside it.
    static MenuItemLibrary NewMarked(string name)
    {
        MenuItemLibrary item = (MenuItemLibrary)Build.ItemPrefab(name, typeof(MenuItemLibrary));
        // The mark here sits at x 40, while the main Library entry's mark uses 30.
        GameObject mark = Build.Child(item.gameObject, "New", 40, 0, false);
        Build.GuiText(mark, "NEW");
        Build.Set(item, "m_new", mark);
        return item;
    }

    /// <summary>
    /// Builds the options screen. It holds prefabs for MenuOptions to spawn rather than built
    /// lists, three working states, and a Back state that restarts main at MenuLoop.
    /// </summary>
    static GameObject MakeOptions(GameObject main)
    {
        GameObject go = Build.Child(main, "MenuOptions", 0, 0, false);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        MenuOptions options = Build.Add<MenuOptions>(go);
        Build.Set(options, "m_menuOffset", new Vector2(0, 80));

        Build.Set(options, "m_prefabMenuOptions", OptionsList("MenuOptionsList", s_item, s_itemHList));
        // The keyboard and cabinet pages share MakeBindings, and only the component type and item
        // names differ. The cabinet adds Mode, Aim and Menu before the bind title.
        Build.Set(options, "m_prefabMenuKeyboard", MakeBindings("MenuKeyboards", typeof(MenuKeyboards),
            new string[] { "Back", "Reset", "- Bind -", "Keys1", "Keys2", "Keys3", "Keys4" }));
        Build.Set(options, "m_prefabMenuCabinet", MakeBindings("MenuCabinet", typeof(MenuCabinet),
            new string[] { "Back", "Mode", "Aim", "Menu", "- Bind -", "Keys1", "Keys2", "Keys3", "Keys4" }));
        GameObject safeZone = Build.Prefab("EffectSafeZone");
        Build.Sprite(safeZone);
        Build.Set(options, "m_prefabSafeZoneEffect", safeZone);

        MenuState s;
        // Only Options reacts to back input. Keyboard and Cabinet set no back state here.
        s = Build.State(states, "Options");
        s.m_backTransitionOnInput = true;
        s.m_backState = "Back";
        Build.State(states, "Keyboard");
        Build.State(states, "Cabinet");
        s = Build.State(states, "Back");
        s.m_actions.Add(Build.Action(main, true, "MenuLoop"));
        return go;
    }

    // The options list that MenuOptions spawns, in eMenuItems' order; the pause menu's Options page spawns it too.
    public static MenuTextMenu OptionsList(string name, MenuTextMenuItem item, MenuTextMenuItem itemHList)
    {
        // The list prefab gets no owner object, since it is spawned later. Titles such as "-
        // Display -" pass an empty message and false, and HList entries show their value between
        // the arrows.
        return Build.Menu(Build.Prefab(name), null, item, 8,
            Build.Item("Back", "MsgBack"),
            HList(itemHList, "< SOUND: 100 >", "MsgSound"),
            HList(itemHList, "< MUSIC: 100 >", "MsgMusic"),
            Build.Item("Game Tips: ON", "MsgTutorial"),
            Build.Item("Replay Tutorial: OFF", "MsgReplayTutorial"),
            Build.Item("Reset Controls", "MsgResetControls"),
            Build.Item("Keyboards", "MsgKeyboard"),
            Build.Item("Cabinet", "MsgCabinet"),
            Build.Item("- Display -", string.Empty, false),
            HList(itemHList, "< Display: Primary >", "MsgMonitor"),
            HList(itemHList, "< 1920 x 1080 >", "MsgRes"),
            Build.Item("Fullscreen: ON", "MsgFullscreen"),
            Build.Item("Apply", "MsgRes"),
            Build.Item("- Advanced -", string.Empty, false),
            Build.Item("VSync: ON", "MsgVSync"),
            HList(itemHList, "< TV SAFE ZONE: 0 >", "MsgSafeZone"),
            HList(itemHList, "< SCREENSHAKE: 80 >", "MsgScreenshake"),
            Build.Item("Reduced Flicker: OFF", "MsgFlicker"),
            Build.Item("Easter Eggs: ON", "MsgEasterEggs"),
            Build.Item("Run In Background: OFF", "MsgBackground"),
            Build.Item("Vibration", "MsgVibration"));
    }

    /// <summary>
    /// Makes a plain item's data and then points it at the horizontal list prefab, the same swap
    /// Build_ does for the Library entry.
    /// </summary>
    static MenuTextMenuItemData HList(MenuTextMenuItem itemHList, string text, string message)
    {
        MenuTextMenuItemData data = Build.Item(text, message);
        data.m_prefabMenuItem = itemHList;
        return data;
    }

    // The keyboard and cabinet binding pages: an item list, the binding widget, and their states.
    static MenuStateMachine MakeBindings(string name, System.Type type, string[] items)
    {
        GameObject go = Build.Prefab(name);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        // The page component is added by the given type, so MenuKeyboards and MenuCabinet both
        // need the m_menuOptions and m_menuInputBind fields set by name below.
        Component page = Build.Add(go, type);
        GameObject list = Build.Child(go, "Menu");
        MenuTextMenuItemData[] data = new MenuTextMenuItemData[items.Length];
        for (int i = 0; i < items.Length; ++i)
        {
            // Items starting with "-" become titles, with an empty message and false as the last
            // argument. "Keys3" becomes the text "Bind Keys 3" with the message "MsgKeys3", while
            // "Back" stays "Back" with "MsgBack".
            bool title = items[i].StartsWith("-");
            string text = items[i].StartsWith("Keys") ? "Bind Keys " + items[i].Substring(4) : items[i];
            data[i] = Build.Item(text, title ? string.Empty : "Msg" + items[i], !title);
        }
        MenuTextMenu menu = Build.Menu(list, go, s_item, 10, data);
        GameObject binding = MakeInputBinding(go);
        Build.Set(page, "m_menuOptions", menu);
        Build.Set(page, "m_menuInputBind", binding.GetComponent<MenuInputBinding>());

        MenuState s;
        // Options shows the list and hides the binding widget, and Bind does the reverse. Only
        // Options takes back input.
        s = Build.State(states, "Options");
        s.m_turnOn.Add(list);
        s.m_turnOff.Add(binding);
        s.m_backTransitionOnInput = true;
        s.m_backState = "Back";
        s = Build.State(states, "Bind");
        s.m_turnOn.Add(binding);
        s.m_turnOff.Add(list);
        Build.State(states, "Back");
        return states;
    }

    // The binding widget (MenuInputBinding): the key or button to hold, and a bar that fills while it is held.
    static GameObject MakeInputBinding(GameObject parent)
    {
        // Used by both the binding pages and each join slot's options. The Hold text and the bar
        // are handed to MenuInputBinding by field name.
        GameObject binding = Build.Child(parent, "Binding", 0, -20, false);
        MenuInputBinding inputBinding = Build.Add<MenuInputBinding>(binding);
        Build.Set(inputBinding, "m_textHold", Build.Text(Build.Child(binding, "Hold"), string.Empty));
        GameObject bar = Build.Child(binding, "Bar", 0, -10);
        GUIBar guiBar = Build.Add<GUIBar>(bar);
        Build.Set(guiBar, "m_spriteFront", Build.Sprite(Build.Child(bar, "Front")));
        Build.Set(inputBinding, "m_barHold", guiBar);
        return binding;
    }

    // A join slot's own options (MenuJoinOptions): ready, bots, AI, controls (reset, redefine, aim) and back, and
    // their states; Forward and Back hand over to the slot's states and return to Options for its next visit.
    static MenuJoinOptions MakeJoinOptions(GameObject slot)
    {
        GameObject go = Build.Child(slot, "Options", 0, 0);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        MenuJoinOptions options = Build.Add<MenuJoinOptions>(go);
        // Four entries each, all the same prefab. m_menuItemPrefabsOk is given the same prefabs
        // array variable as m_menuItemPrefabs.
        MenuTextMenuItem[] prefabs = { s_item, s_item, s_item, s_item };
        MenuTextMenuItem[] prefabsHList = { s_itemHList, s_itemHList, s_itemHList, s_itemHList };
        Build.Set(options, "m_menuItemPrefabs", prefabs);
        Build.Set(options, "m_menuItemPrefabsHList", prefabsHList);
        Build.Set(options, "m_menuItemPrefabsOk", prefabs);
        GameObject menu = Build.Child(go, "Menu", 0, 0);
        Build.Set(options, "m_menuOptions", Build.Menu(menu, go, s_item, 10,
            Build.Item("Ready", "MsgReady"), Build.Item("Bots", "MsgBots"), Build.Item("AI", "MsgDifficulty"),
            Build.Item("Controls", "MsgControls"), Build.Item("Back", "MsgBack")));
        GameObject controls = Build.Child(go, "Controls", 0, 0, false);
        // The controls list has its own Back item, which sends MsgControlsBack rather than the
        // MsgBack of the list above.
        Build.Set(options, "m_menuControls", Build.Menu(controls, go, s_item, 10,
            Build.Item("Reset", "MsgControlsReset"), Build.Item("Redefine", "MsgControlsRedefine"),
            Build.Item("Aim:Normal", "MsgAim"), Build.Item("Back", "MsgControlsBack")));
        GameObject binding = MakeInputBinding(go);
        Build.Set(options, "m_menuInputBinding", binding.GetComponent<MenuInputBinding>());

        MenuState s;
        // Options and Controls each show their own list and hide the other two parts. Back input
        // in Controls returns to Options, while InputBinding takes no back input here.
        s = Build.State(states, "Options");
        s.m_turnOn.Add(menu);
        s.m_turnOff.AddRange(new GameObject[] { controls, binding });
        s.m_backTransitionOnInput = true;
        s.m_backState = "Back";
        s = Build.State(states, "Controls");
        s.m_turnOn.Add(controls);
        s.m_turnOff.AddRange(new GameObject[] { menu, binding });
        s.m_backTransitionOnInput = true;
        s.m_backState = "Options";
        s = Build.State(states, "InputBinding");
        s.m_turnOn.Add(binding);
        s.m_turnOff.AddRange(new GameObject[] { menu, controls });
        foreach (string name in new string[] { "Forward", "Back" })
        {
            s = Build.State(states, name);
            s.m_actions.Add(Build.Action(slot, true, name == "Forward" ? "InputDiagram" : "NameSelect"));
            // 0.01 seconds is just long enough to pass one step before m_nextState returns to
            // Options.
            s.m_transitionOnTime = 0.01f;
            s.m_nextState = "Options";
        }
        return options;
    }

    /// <summary>
    /// The credits are a column of texts, 12 units apart, inside a Scroll container handed to
    /// MenuCredits. Scroll speeds are 30 normally and 90 fast.
    /// </summary>
    static GameObject MakeCredits(GameObject main)
    {
        GameObject go = Build.Child(main, "MenuCredits", 0, 0, false);
        MenuCredits credits = Build.Add<MenuCredits>(go);
        GameObject container = Build.Child(go, "Scroll");
        string[] lines = { "CREDITS", "", "Design", "Programming", "Art", "Music and Sound", "", "Thanks for playing" };
        for (int i = 0; i < lines.Length; ++i)
        {
            if (lines[i].Length > 0)
            {
                Build.GuiText(Build.Child(container, "Line" + i, 0, -12 * i), lines[i]);
            }
        }
        Build.Set(credits, "m_scrollContainer", container);
        Build.Set(credits, "m_prevMenu", main);
        Build.Set(credits, "m_scrollSpeed", 30f);
        Build.Set(credits, "m_scrollSpeedFast", 90f);
        // They stop with the last line at the middle of the screen.
        Build.Set(credits, "m_finalHeight", 12f * (lines.Length - 1));
        Build.Set(credits, "m_endWaitTime", 2f);
        return go;
    }

    static GameObject MakeJoin(GameObject main)
    {
        // MenuJoin gets its own root rather than a child of main, so deactivating main in Finished
        // does not deactivate it.
        GameObject go = Build.Root("MenuJoin");
        MenuJoin join = Build.Add<MenuJoin>(go);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        // Four slots, built for ids 0 to 3, stored in m_players in id order.
        MenuJoinPlayer[] players = new MenuJoinPlayer[4];
        for (int i = 0; i < players.Length; ++i)
        {
            players[i] = MakeJoinPlayer(go, i);
        }
        Build.Set(join, "m_players", players);

        // MenuJoin.OnEnable sets state 0 and hides the slots, which Intro then shows; Idle goes back to the main menu
        // only through BackToMain, which MenuJoin queues once everyone who joined has left.
        MenuState s;
        // Start waits 0.01 seconds, Intro 0.25 and Ready 1 second. Idle, Save and Finished set no
        // timer.
        s = Build.State(states, "Start");
        s.m_transitionOnTime = 0.01f;
        s = Build.State(states, "Intro");
        s.m_transitionOnTime = 0.25f;
        Build.State(states, "Idle");
        s = Build.State(states, "Ready");
        s.m_transitionOnTime = 1.0f;
        Build.State(states, "Save");
        Build.State(states, "Finished");
        s = Build.State(states, "BackToMain");
        s.m_actions.Add(Build.Action(main, true));
        s.m_actions.Add(Build.Action(go, false));
        return go;
    }

    static MenuJoinPlayer MakeJoinPlayer(GameObject join, int id)
    {
        // Slots are spaced 80 apart from x = -120, so ids 0 to 3 sit at -120, -40, 40 and 120.
        GameObject go = Build.Child(join, "MenuJoinPlayer" + (id + 1), -120 + 80 * id, 0);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        MenuJoinPlayer player = Build.Add<MenuJoinPlayer>(go);
        Build.Set(player, "m_playerId", id);

        GameObject background = Build.Child(go, "Background");
        Build.Sprite(background);
        Build.Add<exSpriteAnimation>(background);
        AnimStateMachine anim = Build.Add<AnimStateMachine>(background);
        List<AnimState> animStates = Build.Get<List<AnimState>>(anim, "m_states");
        // Animation states in the order Despawn, Spawn, Idle, each using the clip JoinBackground
        // plus its name.
        foreach (string name in new string[] { "Despawn", "Spawn", "Idle" })
        {
            AnimState state = Build.Fill(new AnimState());
            state.m_name = name;
            state.m_animation = Build.Clip("JoinBackground" + name);
            animStates.Add(state);
        }
        // Index 1 is Spawn, by the loop order above. It moves on to Idle when its clip finishes.
        animStates[1].m_transitionOnFinish = true;
        animStates[1].m_nextState = "Idle";
        Build.Set(player, "m_background", anim);

        GameObject pressJoin = Build.Child(go, "PressToJoin", 0, 0);
        Build.GuiText(pressJoin, "Press to join");

        GameObject nameMenu = Build.Child(go, "NameMenu", 0, 20);
        // The name menu is built with no items here.
        Build.Set(player, "m_nameMenu", Build.Menu(nameMenu, go, s_item, 10));
        GameObject charMenu = Build.Child(go, "CharMenu", 0, -10);
        List<MenuTextMenuItemData> chars = new List<MenuTextMenuItemData>();
        // 26 letters, A to Z, all sending MsgCharSelect. In six columns they fill four rows of six
        // and two more in a fifth row.
        for (char c = 'A'; c <= 'Z'; ++c)
        {
            chars.Add(Build.Item(c.ToString(), "MsgCharSelect"));
        }
        MenuTextMenu menuChars = Build.Menu(charMenu, go, s_item, 8, chars.ToArray());
        Build.Set(menuChars, "m_columns", 6);
        Build.Set(menuChars, "m_columnSpacing", 8f);
        Build.Set(player, "m_charMenu", menuChars);

        GameObject playerName = Build.Child(go, "PlayerName", 0, 40);
        Build.Set(player, "m_playerName", playerName);
        GameObject textName = Build.Child(playerName, "Char");
        // The name is an OverlayText: a sprite font, a child Overlay font, one default colour
        // entry, a spawn effect and the NameChar animation clip.
        OverlayText overlay = Build.Add<OverlayText>(textName);
        Build.SpriteFont(textName, string.Empty);
        Build.Add<MenuSpawnEffect>(textName);
        Build.Add<Animation>(textName).clip = Build.AnimClip("NameChar");
        GameObject overlayFront = Build.Child(textName, "Overlay");
        Build.Set(overlay, "m_overlay", Build.SpriteFont(overlayFront, string.Empty));
        Build.Set(overlay, "m_colours", new OverlayText.OverlayColours[] { new OverlayText.OverlayColours() });
        Build.Set(player, "m_textName", overlay);
        Build.Set(player, "m_playerPlatformName", Build.Text(Build.Child(go, "PlatformName", 0, 50), string.Empty));

        GameObject deity = Build.Child(go, "DeitySelect", 0, 0);
        MenuDeitySelectPlayer deitySelect = Build.Add<MenuDeitySelectPlayer>(deity);
        GameObject deityPortrait = Build.Child(deity, "Portrait", 0, 10);
        Build.Sprite(deityPortrait);
        Build.Set(deitySelect, "m_portrait", Build.Add<exSpriteAnimation>(deityPortrait));
        // The Glitch component is added to the portrait but left disabled.
        Build.Add<Glitch>(deityPortrait).enabled = false;
        Build.Add<MenuSpawnEffect>(deityPortrait);
        Build.Set(deitySelect, "m_name", Build.Text(Build.Child(deity, "Name", 0, -10), string.Empty));
        Build.Set(deitySelect, "m_text", Build.GuiText(Build.Child(deity, "Text", 0, -20), string.Empty));
        Build.Set(deitySelect, "m_textFlavour", Build.GuiText(Build.Child(deity, "Flavour", 0, -30), string.Empty));
        exSprite[] deityMonsters = new exSprite[3];
        for (int i = 0; i < deityMonsters.Length; ++i)
        {
            // Three monster sprites at x -12, 0 and 12, 30 above the deity widget, each clipped.
            deityMonsters[i] = Build.Sprite(Build.Child(deity, "Monster" + (i + 1), -12 + 12 * i, 30));
            Build.Add<exClipping>(deityMonsters[i].gameObject);
        }
        Build.Set(deitySelect, "m_monsters", deityMonsters);
        // Three item prefabs: normal, locked and trial. The normal one also serves as the item for
        // both the deity menu and the trials menu.
        MenuItemImage imageItem = MakeImageItem("MenuItemDeity");
        Build.Set(deitySelect, "m_prefabMenuItem", imageItem);
        Build.Set(deitySelect, "m_prefabMenuItemLocked", MakeImageItem("MenuItemDeityLocked"));
        Build.Set(deitySelect, "m_prefabMenuItemTrial", MakeImageItem("MenuItemDeityTrial"));
        GameObject deityMenu = Build.Child(deity, "Menu", -20, -45);
        MenuTextMenu menuDeities = Build.Menu(deityMenu, deity, imageItem, 10);
        Build.Set(menuDeities, "m_columns", 6);
        Build.Set(menuDeities, "m_columnSpacing", 10f);
        Build.Set(deitySelect, "m_menu", menuDeities);
        // The trials menu shares the deity menu's position (-20, -45) and is built with the false
        // flag. DeitySelect and DeityTrialSelect swap which of the two is shown.
        GameObject trialsMenu = Build.Child(deity, "MenuTrials", -20, -45, false);
        Build.Set(deitySelect, "m_menuTrials", Build.Menu(trialsMenu, deity, imageItem, 10));
        foreach (string clip in new string[] { "m_deityPortraitRandom", "m_deityPortraitDefault", "m_deityPortraitLocked", "m_deityPortraitTrialsMenu", "m_animPortraitTrials" })
        {
            // Each field name also names its clip once the leading m_ is cut, so
            // m_animPortraitTrials loads animPortraitTrials.
            Build.Set(deitySelect, clip, Build.Clip(clip.Substring(2)));
        }
        GameObject arrowL = Build.Child(deity, "ArrowL", -30, 10);
        Build.Sprite(arrowL);
        GameObject arrowR = Build.Child(deity, "ArrowR", 30, 10);
        Build.Sprite(arrowR);
        Build.Set(deitySelect, "m_arrowL", arrowL);
        Build.Set(deitySelect, "m_arrowR", arrowR);
        // The override list is reached as a non-generic IList because its element type is a
        // non-public nested type this class cannot name.
        Build.Get<System.Collections.IList>(deitySelect, "m_deityOverrides").Add(EasterEgg());
        Build.Set(player, "m_deitySelect", deitySelect);

        MenuJoinOptions options = MakeJoinOptions(go);
        GameObject optionsGo = options.gameObject;
        Build.Set(player, "m_options", options);

        GameObject diagram = Build.Child(go, "InputDiagram", 0, 0);
        Build.Sprite(diagram);
        exSpriteAnimation diagramAnim = Build.Add<exSpriteAnimation>(diagram);
        foreach (string clip in new string[] { "InputDiagramCab", "InputDiagramKeyboard", "InputDiagramMouse", "InputDiagramControllerXbone", "InputDiagramControllerPS4", "InputDiagramController" })
        {
            // One clip per input kind, added in a fixed order: cabinet, keyboard, mouse, then
            // three controller kinds.
            diagramAnim.animations.Add(Build.Clip(clip));
        }
        Build.Set(player, "m_inputDiagram", diagramAnim);

        GameObject streak = Build.Child(go, "BossStreak", 0, -60);
        MenuBossStreak bossStreak = Build.Add<MenuBossStreak>(streak);
        GameObject streakIcon = Build.Child(streak, "Icon");
        Build.Sprite(streakIcon);
        Build.Set(bossStreak, "m_icon", streakIcon);
        Build.Set(bossStreak, "m_text", Build.Text(Build.Child(streak, "Text", 10, 0), string.Empty));
        Build.Set(player, "m_menuBossStreak", bossStreak);

        // The bot info texts stack at 0, -10 and -20 inside their container, which is handed over
        // as m_botInfoContainer.
        GameObject botInfo = Build.Child(go, "BotInfo", 0, -30);
        Build.Set(player, "m_botInfoContainer", botInfo);
        Build.Set(player, "m_botInfoTextDifficulty", Build.GuiText(Build.Child(botInfo, "Difficulty", 0, 0), string.Empty));
        Build.Set(player, "m_botInfoTextPlayers", Build.GuiText(Build.Child(botInfo, "Players", 0, -10), string.Empty));
        Build.Set(player, "m_botInfoTextDescription", Build.GuiText(Build.Child(botInfo, "Description", 0, -20), string.Empty));

        GameObject ready = Build.Child(go, "ReadyText", 0, -45);
        Build.GuiText(ready, "READY");

        // The slot's states; MenuJoinPlayer.Start turns every part off, and each state turns on its own.
        string[] names = { "Intro", "WaitForJoin", "SigningIn", "Loading", "JoinTransition", "NameSelect", "NewName1", "NewName2", "NewName3",
                           "NewNameDone", "Options", "InputDiagram", "DeitySelect", "DeityTrialSelect", "DeitySelected", "Ready", "ReadyDeactivate", "Finished", "Unjoin" };
        // Keyed by name so the lines below can adjust each state. States are still added to the
        // machine in the order of names.
        Dictionary<string, MenuState> s = new Dictionary<string, MenuState>();
        foreach (string name in names)
        {
            s[name] = Build.State(states, name);
            // Every state first hides all seven slot parts. Where a state shows a part, the lines
            // below move it from turnOff to turnOn, so no state lists that part in both.
            s[name].m_turnOff.AddRange(new GameObject[] { pressJoin, nameMenu, charMenu, deity, optionsGo, diagram, ready });
            // The slot's name and the boss streak of the profile named (MenuJoinPlayer.SetName) show from joining on.
            (System.Array.IndexOf(new string[] { "Intro", "WaitForJoin", "SigningIn", "Loading", "Unjoin" }, name) >= 0 ? s[name].m_turnOff : s[name].m_turnOn).AddRange(new GameObject[] { streak, playerName });
        }
        // Intro leaves after 0.1 seconds. Of the seven parts, WaitForJoin shows only the join
        // prompt.
        s["Intro"].m_transitionOnTime = 0.1f;
        s["WaitForJoin"].m_turnOff.Remove(pressJoin);
        s["WaitForJoin"].m_turnOn.Add(pressJoin);
        s["JoinTransition"].m_transitionOnTime = 0.25f;
        s["JoinTransition"].m_turnOn.Add(playerName);
        // NameSelect shows the name menu, and back input there goes to Unjoin.
        s["NameSelect"].m_turnOff.Remove(nameMenu);
        s["NameSelect"].m_turnOn.AddRange(new GameObject[] { nameMenu, playerName });
        s["NameSelect"].m_backTransitionOnInput = true;
        s["NameSelect"].m_backState = "Unjoin";
        // The three NewName steps all show the letter grid and return to NameSelect on back input.
        foreach (string name in new string[] { "NewName1", "NewName2", "NewName3" })
        {
            s[name].m_turnOff.Remove(charMenu);
            s[name].m_turnOn.Add(charMenu);
            s[name].m_backTransitionOnInput = true;
            s[name].m_backState = "NameSelect";
        }
        // NewNameDone passes to Options after 0.1 seconds.
        s["NewNameDone"].m_transitionOnTime = 0.1f;
        s["NewNameDone"].m_nextState = "Options";
        s["Options"].m_turnOff.Remove(optionsGo);
        s["Options"].m_turnOn.Add(optionsGo);
        // InputDiagram shows the diagram and advances to DeitySelect on input.
        s["InputDiagram"].m_turnOff.Remove(diagram);
        s["InputDiagram"].m_turnOn.Add(diagram);
        s["InputDiagram"].m_transitionOnInput = true;
        s["InputDiagram"].m_nextState = "DeitySelect";
        // deityMenu and trialsMenu are children of deity and are not in the shared turnOff list,
        // so each deity state names them itself.
        s["DeitySelect"].m_turnOff.Remove(deity);
        s["DeitySelect"].m_turnOn.AddRange(new GameObject[] { deity, deityMenu });
        s["DeitySelect"].m_turnOff.Add(trialsMenu);
        s["DeitySelect"].m_backTransitionOnInput = true;
        s["DeitySelect"].m_backState = "Options";
        // Trials: the trial deities' menu in place of the deities' (MenuDeitySelectPlayer reads the one that is on).
        s["DeityTrialSelect"].m_turnOff.Remove(deity);
        s["DeityTrialSelect"].m_turnOn.AddRange(new GameObject[] { deity, trialsMenu });
        s["DeityTrialSelect"].m_turnOff.Add(deityMenu);
        s["DeityTrialSelect"].m_backTransitionOnInput = true;
        s["DeityTrialSelect"].m_backState = "DeitySelect";
        // MenuDeitySelectPlayer queues DeitySelected once a deity is chosen.
        s["DeitySelected"].m_turnOff.Remove(deity);
        s["DeitySelected"].m_turnOn.Add(deity);
        s["DeitySelected"].m_transitionOnTime = 0.1f;
        s["DeitySelected"].m_nextState = "Ready";
        // Ready shows READY. Back input goes to ReadyDeactivate, which returns to DeitySelect
        // after 0.1 seconds.
        s["Ready"].m_turnOff.Remove(ready);
        s["Ready"].m_turnOn.Add(ready);
        s["Ready"].m_backTransitionOnInput = true;
        s["Ready"].m_backState = "ReadyDeactivate";
        s["ReadyDeactivate"].m_transitionOnTime = 0.1f;
        s["ReadyDeactivate"].m_nextState = "DeitySelect";
        s["Finished"].m_turnOff.Remove(ready);
        s["Finished"].m_turnOn.Add(ready);
        // Unjoin returns the slot to WaitForJoin after 0.1 seconds. As one of the five excluded
        // states, it hides the name and the streak.
        s["Unjoin"].m_transitionOnTime = 0.1f;
        s["Unjoin"].m_nextState = "WaitForJoin";
        return player;
    }

    // The easter egg's deity override (MenuDeitySelectPlayer.DeityOverride): the deity a player named EASTER_EGG_PLAYER sees.
    static object EasterEgg()
    {
        // The nested type is found through NonPublic reflection. If it were renamed, GetNestedType
        // would return null and CreateInstance would throw, stopping the build.
        object egg = System.Activator.CreateInstance(typeof(MenuDeitySelectPlayer).GetNestedType("DeityOverride", System.Reflection.BindingFlags.NonPublic));
        // The fields are set by name. m_playerName takes the constant so the join check and this
        // override use one value.
        Build.Set(egg, "m_playerName", EASTER_EGG_PLAYER);
        Build.Set(egg, "m_deityName", "The Egg");
        Build.Set(egg, "m_deityText", "It hatched you");
        Build.Set(egg, "m_deityPortrait", Build.Clip("PortraitEgg"));
        return egg;
    }

    /// <summary>
    /// A deity item prefab: a sprite, an animation for its image, and the MenuItemImage component,
    /// which is returned.
    /// </summary>
    static MenuItemImage MakeImageItem(string name)
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        return Build.Add<MenuItemImage>(go);
    }
}
