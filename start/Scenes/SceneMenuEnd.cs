// The start: the end of a game: SceneMenuWin and SceneMenuLose (MenuWin, the hero won or lost), SceneMenuBoss (MenuBoss, the boss
// unleashed) and SceneMenuUnlock (MenuUnlock, what SystemUnlocks picked).
using System.Collections.Generic;
using UnityEngine;

public static class SceneMenuEnd
{
    /// <summary>
    /// These four names are handed to Engine.RegisterScene in Register, each together with the
    /// method that builds that screen; win and lose share BuildGameOver and differ only in the flag
    /// and title they pass.
    /// </summary>
    public const string NAME_WIN = "SceneMenuWin";
    public const string NAME_LOSE = "SceneMenuLose";
    public const string NAME_BOSS = "SceneMenuBoss";
    public const string NAME_UNLOCK = "SceneMenuUnlock";

    /// <summary>
    /// Each call here only pairs a name with a builder passed as a delegate, so no screen is built
    /// while registering.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(NAME_WIN, BuildWin);
        Engine.RegisterScene(NAME_BOSS, BuildBoss);
        Engine.RegisterScene(NAME_LOSE, BuildLose);
        Engine.RegisterScene(NAME_UNLOCK, BuildUnlock);
    }

    public static void BuildWin()
    {
        BuildGameOver(true, "THE HERO IS VICTORIOUS");
    }

    public static void BuildLose()
    {
        BuildGameOver(false, "THE MONSTERS WIN");
    }

    // MenuWin: the players ranked (hero first), the hero's name, the win text, the boss-killer title and streak, the ghosts.
    static void BuildGameOver(bool heroWon, string title)
    {
        Camera();

        // MenuWin and the MenuStateMachine sit on the same root, and the states added at the end
        // of this method go into that machine.
        GameObject root = Build.Root("MenuWin");
        MenuWin menu = Build.Add<MenuWin>(root);
        MenuStateMachine states = Build.Add<MenuStateMachine>(root);
        Build.Set(menu, "m_heroWon", heroWon);

        // Content is created with the trailing false and is listed in the Intro state's m_turnOn,
        // so the results appear through that state rather than at once.
        GameObject content = Build.Child(root, "Content", 0, 0, false);
        Build.Text(Build.Child(content, "Title", 0, 80), title);
        GameObject heroName = Build.Child(content, "HeroName", 0, 66);
        OverlayText overlay = Build.Add<OverlayText>(heroName);
        // The hero name is an OverlayText whose m_overlayMesh is a blank text on the same object;
        // MenuWin is given the OverlayText, not the mesh.
        Build.Set(overlay, "m_overlayMesh", Build.Text(heroName, string.Empty));
        Build.Set(menu, "m_heroNameText", overlay);
        // When heroWon is false, WinText is still built but left empty, so every row below keeps
        // its place.
        Build.Set(menu, "m_winText", Build.Text(Build.Child(content, "WinText", 0, 56), heroWon ? "HAS SLAIN THE BOSS" : string.Empty));
        Build.Set(menu, "m_bossKillerText", Build.Text(Build.Child(content, "BossKiller", 0, 46), string.Empty));

        // The streak row holds an icon at its centre and a count 8 units to its right; both go to
        // MenuBossStreak, which MenuWin keeps as m_bossStreak.
        GameObject streak = Build.Child(content, "BossStreak", 0, 36);
        MenuBossStreak bossStreak = Build.Add<MenuBossStreak>(streak);
        GameObject icon = Build.Child(streak, "Icon", 0, 0, false);
        Build.Sprite(icon);
        Build.Set(bossStreak, "m_icon", icon);
        Build.Set(bossStreak, "m_text", Build.Text(Build.Child(streak, "Count", 8, 0, false), string.Empty));
        Build.Set(menu, "m_bossStreak", bossStreak);

        GameObject hero = Build.Child(content, "Hero", 0, 20);
        Build.Sprite(hero);
        Build.Set(menu, "m_heroSprite", Build.Add<exSpriteAnimation>(hero));
        // Three ghost sprites stand in a row 30 apart at y 10: i = 0, 1, 2 gives x = -30, 0 and
        // 30. The count is fixed at three, while each clip array set below has MAX_PLAYERS
        // entries.
        exSpriteAnimation[] ghosts = new exSpriteAnimation[3];
        for (int i = 0; i < ghosts.Length; ++i)
        {
            GameObject ghost = Build.Child(content, "Ghost" + (i + 1), -30 + 30 * i, 10);
            Build.Sprite(ghost);
            ghosts[i] = Build.Add<exSpriteAnimation>(ghost);
        }
        Build.Set(menu, "m_ghostSprites", ghosts);
        // There is one clip array for each place. GhostClips names the clips in each array by
        // place and player, so the first array runs GhostWin1stP1, GhostWin1stP2 and on up to
        // MAX_PLAYERS.
        Build.Set(menu, "m_ghostAnims1st", GhostClips("GhostWin1st"));
        Build.Set(menu, "m_ghostAnims2nd", GhostClips("GhostWin2nd"));
        Build.Set(menu, "m_ghostAnims3rd", GhostClips("GhostWin3rd"));

        // A score line for each place: place, name and XP.
        System.Type dataType = typeof(MenuWin).GetNestedType("GameOverPlayerData", System.Reflection.BindingFlags.NonPublic);
        // GameOverPlayerData is a non-public nested type of MenuWin, so it is looked up by
        // reflection and created with CreateInstance(type, true), which allows a non-public
        // constructor. The rows are added to the list MenuWin already holds in
        // m_gameOverPlayerData; no new list is assigned.
        System.Collections.IList scores = Build.Get<System.Collections.IList>(menu, "m_gameOverPlayerData");
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            // Rows go down 12 apart from y -10: place 1 is at -10, place 2 at -22 and place 3 at
            // -34. Number starts as the place (i + 1), while NumberExt, Name and XP start blank.
            GameObject score = Build.Child(content, "Score" + (i + 1), 0, -10 - 12 * i);
            Build.Add<MenuPlayerNumber>(score);
            object data = Build.Fill(System.Activator.CreateInstance(dataType, true));
            Build.Set(data, "m_scoreObject", score);
            Build.Set(data, "m_textNumber", Build.Text(Build.Child(score, "Number", -60, 0), (i + 1).ToString()));
            Build.Set(data, "m_textNumberExt", Build.Text(Build.Child(score, "NumberExt", -52, 0), string.Empty));
            Build.Set(data, "m_textName", Build.Text(Build.Child(score, "Name", -30, 0), string.Empty));
            Build.Set(data, "m_textXP", Build.Text(Build.Child(score, "XP", 40, 0), string.Empty));
            scores.Add(data);
        }

        // States in the order built: Intro turns the content on with a 0.5 s transition, then
        // Content, then the wait and outro from AwaitPress, then Finished.
        MenuState s;
        s = Build.State(states, "Intro");
        s.m_turnOn.Add(content);
        s.m_transitionOnTime = 0.5f;
        Build.State(states, "Content");
        AwaitPress(states, root, content, "WaitForInput", "Outro");
        Build.State(states, "Finished");

        // The root is activated only after every component, child and state has been added.
        Build.Activate(root);
    }

    static exSpriteAnimClip[] GhostClips(string name)
    {
        // Each clip is named from the base name, then P, then the 1-based player number.
        exSpriteAnimClip[] clips = new exSpriteAnimClip[Constants.MAX_PLAYERS];
        for (int i = 0; i < clips.Length; ++i)
        {
            clips[i] = Build.Clip(name + "P" + (i + 1), 4);
        }
        return clips;
    }

    // MenuBoss: the boss is unleashed on the world; then the lose screen.
    public static void BuildBoss()
    {
        // Like every end screen, this one activates its own menu camera before it builds its root.
        Camera();

        GameObject root = Build.Root("MenuBoss");
        MenuStateMachine states = Build.Add<MenuStateMachine>(root);
        Build.Add<MenuBoss>(root);
        GameObject content = Build.Child(root, "Content", 0, 0, false);
        Build.Text(Build.Child(content, "Title", 0, 40), "THE BOSS IS UNLEASHED");
        Build.Text(Build.Child(content, "Text", 0, 20), "THE HERO HAS FALLEN");
        GameObject boss = Build.Child(content, "Boss", 0, -10);
        Build.Sprite(boss);
        Build.Add<exSpriteAnimation>(boss);
        // The hydra as it won (MenuBossHydraParts reads the boss status mask BossHydra wrote): the body, or (a blank) where it fell;
        // each head on its neck, and each head come off as a head monster that lives.
        MenuBossHydraParts parts = Build.Add<MenuBossHydraParts>(boss);
        // Every part field takes a one-element GameObject array. Body and BodyOff share the
        // position (0, -10), so whichever one is shown fills the same spot.
        Build.Set(parts, "m_body", new GameObject[] { Build.Text(Build.Child(boss, "Body", 0, -10), "HYDRA BODY").gameObject });
        GameObject bodyOff = Build.Child(boss, "BodyOff", 0, -10);
        Build.Sprite(bodyOff);
        Build.Set(parts, "m_bodyOff", new GameObject[] { bodyOff });
        // For heads A, B and C, i gives x = -30, 0 and 30. Each head's on-neck text sits at y 4
        // and its head-monster text at y -24, and the letter is appended to the field names,
        // giving m_headOnA through m_headOffC.
        string[] heads = { "A", "B", "C" };
        for (int i = 0; i < heads.Length; ++i)
        {
            Build.Set(parts, "m_headOn" + heads[i], new GameObject[] { Build.Text(Build.Child(boss, "HeadOn" + heads[i], -30 + 30 * i, 4), "HEAD " + heads[i]).gameObject });
            Build.Set(parts, "m_headOff" + heads[i], new GameObject[] { Build.Text(Build.Child(boss, "HeadOff" + heads[i], -30 + 30 * i, -24), "HEAD MONSTER " + heads[i]).gameObject });
        }
        // Here Intro takes 1.0 s rather than the win screen's 0.5 s, and no Content state stands
        // between Intro and the wait.
        MenuState s = Build.State(states, "Intro");
        s.m_turnOn.Add(content);
        s.m_transitionOnTime = 1.0f;
        AwaitPress(states, root, content, "WaitForInput", "Outro");
        Build.State(states, "Finished");

        Build.Activate(root);
    }

    // MenuUnlock: each unlock in turn (its icon and text), then the main menu.
    public static void BuildUnlock()
    {
        Camera();

        GameObject root = Build.Root("MenuUnlock");
        MenuStateMachine states = Build.Add<MenuStateMachine>(root);
        MenuUnlock menu = Build.Add<MenuUnlock>(root);
        GameObject content = Build.Child(root, "Content", 0, 0, false);
        Build.Text(Build.Child(content, "Title", 0, 60), "UNLOCKED");
        GameObject icon = Build.Child(content, "Icon", 0, 20);
        Build.Sprite(icon);
        Build.Set(menu, "m_icon", Build.Add<exSpriteAnimation>(icon));
        // These fields store Build.Sprite's result directly: IconMonster at x 20, IconMonsterFrom
        // at x -20 and Arrow between them at 0, all on the icon's row at y 20.
        Build.Set(menu, "m_iconMonster", Build.Sprite(Build.Child(content, "IconMonster", 20, 20)));
        Build.Set(menu, "m_iconMonsterFrom", Build.Sprite(Build.Child(content, "IconMonsterFrom", -20, 20)));
        Build.Set(menu, "m_monsterArrow", Build.Sprite(Build.Child(content, "Arrow", 0, 20)));
        GameObject text = Build.Child(content, "Text", 0, -10);
        // m_text is given the TextMesh component on the object that Build.GuiText returns.
        Build.Set(menu, "m_text", Build.GuiText(text, string.Empty).GetComponent<TextMesh>());
        MenuState s;
        // Intro lasts 0.25 s and turns nothing on. UnlockIn then shows the content over 0.5 s,
        // followed by UnlockWait and UnlockOut from AwaitPress, and UnlockFinished and Finished
        // close the list.
        s = Build.State(states, "Intro");
        s.m_transitionOnTime = 0.25f;
        s = Build.State(states, "UnlockIn");
        s.m_turnOn.Add(content);
        s.m_transitionOnTime = 0.5f;
        AwaitPress(states, root, content, "UnlockWait", "UnlockOut");
        Build.State(states, "UnlockFinished");
        Build.State(states, "Finished");

        Build.Activate(root);
    }

    static void Camera()
    {
        Build.Activate(Build.CameraMenu());
    }

    // The "PRESS START" prompt: state wait shows it until a press, then state outro takes it and the content away.
    static void AwaitPress(MenuStateMachine states, GameObject root, GameObject content, string wait, string outro)
    {
        // The prompt is a child of root rather than of content, so the outro must list both
        // objects to hide them. The state names are passed in, so the unlock screen gets
        // UnlockWait and UnlockOut where the other screens get WaitForInput and Outro.
        GameObject prompt = Build.Child(root, "PressStart", 0, -70, false);
        Build.Text(prompt, "PRESS START");
        MenuState s = Build.State(states, wait);
        s.m_turnOn.Add(prompt);
        s.m_transitionOnInput = true;
        s = Build.State(states, outro);
        s.m_turnOff.AddRange(new GameObject[] { content, prompt });
        s.m_transitionOnTime = 0.25f;
    }
}
