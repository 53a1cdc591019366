using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The start's first scene and SceneMenuMain: splash, title, the main menu's screens, Quit, the primary user's save.
public class MenuTests
{
    static MenuStateMachine MainStates()
    {
        return Object.FindObjectOfType<MenuMain>().GetComponent<MenuStateMachine>();
    }

    // A returning user: one who has had the tutorial, which a new user's first press at the title starts.
    internal static string ReturningUser()
    {
        string dir = Path.Combine(Path.GetTempPath(), "menu-test-" + System.Guid.NewGuid());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "User0.saveData"), "tute.enabled\t0\n");
        return dir;
    }

    // Boots, skips the splash and the logo, presses Action at the title and waits for the main menu.
    internal static void ReachMenu(string dataDir)
    {
        GameRun.Boot(dataDir);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 40);
        Assert.Contains("PRESS START", GameRun.Screen());
        GameRun.Press(KeyCode.X, 60);
        Assert.Equal("MenuLoop", MainStates().GetStateName());
    }

    internal static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            GameRun.Press(key, 20);
        }
    }

    [Fact]
    public void TheMainMenuOpensEachScreenAndComesBack()
    {
        ReachMenu(ReturningUser());
        Assert.Contains("> Start", GameRun.Screen());

        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(40);
        Assert.Equal("Library", MainStates().GetStateName());
        Assert.Matches("Monsters(.|\n)*Weapons(.|\n)*Items(.|\n)*Objects(.|\n)*Achievements", GameRun.Screen());
        GameRun.Press(KeyCode.Z, 40);
        Assert.Equal("MenuLoop", MainStates().GetStateName());

        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(40);
        Assert.Equal("Options", MainStates().GetStateName());
        Assert.Contains("< SOUND: 100 >", GameRun.Screen());
        GameRun.Press(KeyCode.Z, 40);
        Assert.Equal("MenuLoop", MainStates().GetStateName());

        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(10);
        Transform scroll = Build.Get<GameObject>(Object.FindObjectOfType<MenuCredits>(), "m_scrollContainer").transform;
        float y = scroll.position.y;
        GameRun.Frames(60);
        Assert.True(scroll.position.y > y + 20f);
        Assert.Contains("CREDITS", GameRun.Screen());
        GameRun.Press(KeyCode.Z, 40);
        Assert.Equal("MenuLoop", MainStates().GetStateName());

        Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.X);
        GameRun.Frames(40);
        Assert.Equal(4, Regex.Matches(GameRun.Screen(), "Press to join").Count);
        Assert.Equal("Idle", Object.FindObjectOfType<MenuJoin>().GetComponent<MenuStateMachine>().GetStateName());
        // Any key joins keyboard 1; its Z then leaves the slot, and with no one joined the screen goes back.
        GameRun.Press(KeyCode.Z, 40);
        Assert.NotNull(SystemPlayers.GetPlayerWithController(eController.Keyboard1));
        GameRun.Press(KeyCode.Z, 40);
        Assert.Equal("MenuLoop", MainStates().GetStateName());
        Assert.Contains("> Start", GameRun.Screen());
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        ReachMenu(ReturningUser());
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Assert.Contains("> Quit", GameRun.Screen());
        GameStart.Press(KeyCode.X);
        Assert.True(GameStart.Step(120) < 120);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void ASecondBootLoadsThePrimaryUsersSave()
    {
        string dir = ReturningUser();
        ReachMenu(dir);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(40);
        // Options: Back, SOUND, MUSIC, Game Tips.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Assert.Contains("> Game Tips: ON", GameRun.Screen());
        Keys(KeyCode.X);
        Assert.False(SystemMenu.GetTuteTipsEnabled());
        // Leaving the options saves.
        GameRun.Press(KeyCode.Z, 40);
        Assert.Contains("menu.tute\t0", File.ReadAllText(Path.Combine(dir, "User0.saveData")));

        ReachMenu(dir);
        Assert.False(SystemMenu.GetTuteTipsEnabled());
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(40);
        Assert.Contains("Game Tips: OFF", GameRun.Screen());
        Assert.DoesNotContain("Old Version", GameRun.Log.ToString());
    }

    // A returning user with the profiles BOB (a boss streak of 6) and ANN, and keyboard 2 bound (A D W S, F action, G back)
    // as Options > Keyboards saves it.
    static string JoinUser()
    {
        string dir = ReturningUser();
        File.AppendAllText(Path.Combine(dir, "User0.saveData"), "players.profiles\t2\nplayers.profiles[0]\tBOB\nplayers.profiles[1]\tANN\n" +
            "players.p0.l.KillsBoss\t6\ninput.ver\t2\ninput.bind\t1\ninput.bind.0.name\tk2\ninput.bind.0.id\t1\ninput.bind.0.bind\t7\n" +
            "input.bind.0.bind[0]\t97\ninput.bind.0.bind[1]\t100\ninput.bind.0.bind[2]\t119\ninput.bind.0.bind[3]\t115\n" +
            "input.bind.0.bind[4]\t102\ninput.bind.0.bind[5]\t103\ninput.bind.0.bind[6]\t-2147483648\ninput.sharekbd\t1\n");
        return dir;
    }

    // The main menu's Start: the join screen.
    static void Join(string dataDir)
    {
        ReachMenu(dataDir);
        GameRun.Press(KeyCode.X, 60);
    }

    static MenuStateMachine Slot(int playerId)
    {
        return System.Array.Find(Object.FindObjectsOfType<MenuJoinPlayer>(), slot => Build.Get<int>(slot, "m_playerId") == playerId).GetComponent<MenuStateMachine>();
    }

    [Fact]
    public void ASecondKeyboardLeavesItsSlotWithItsBackKeyWhileTheFirstStays()
    {
        Join(JoinUser());
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.F, 60);
        Assert.Equal("NameSelect", Slot(1).GetStateName());
        GameRun.Press(KeyCode.G, 60);
        Assert.Null(SystemPlayers.GetPlayerWithController(eController.Keyboard2));
        Assert.Equal("WaitForJoin", Slot(1).GetStateName());
        Assert.Equal("NameSelect", Slot(0).GetStateName());
        Assert.Equal("Idle", Object.FindObjectOfType<MenuJoin>().GetComponent<MenuStateMachine>().GetStateName());
        Assert.Null(Object.FindObjectOfType<MenuMain>());
    }

    [Fact]
    public void ReadyIsUndoneWithZAndTheLastToLeaveReturnsToAMenuWhoseStartShowsTheSlotsAgain()
    {
        Join(JoinUser());
        // Join, BOB, Ready, a random deity: READY, with the two bots that were asked for.
        Keys(KeyCode.X, KeyCode.X, KeyCode.X, KeyCode.X);
        GameRun.Frames(20);
        Assert.Equal("Ready", Slot(0).GetStateName());
        Assert.True(SystemPlayers.GetPlayer(1).IsBot);
        GameRun.Press(KeyCode.Z, 30);
        Assert.Equal("DeitySelect", Slot(0).GetStateName());
        Assert.False(SystemPlayers.GetPlayer(1).IsActive);
        Assert.Equal("Idle", Object.FindObjectOfType<MenuJoin>().GetComponent<MenuStateMachine>().GetStateName());

        // Back out: the options, the names, the slot; then the main menu, whose Start shows the four slots again.
        GameRun.Press(KeyCode.Z, 30);
        Assert.Equal("Options", Slot(0).GetStateName());
        GameRun.Press(KeyCode.Z, 30);
        Assert.Equal("NameSelect", Slot(0).GetStateName());
        GameRun.Press(KeyCode.Z, 60);
        Assert.Equal("MenuLoop", MainStates().GetStateName());
        GameRun.Press(KeyCode.X, 60);
        Assert.Equal(4, Regex.Matches(GameRun.Screen(), "Press to join").Count);
        // The slot left keeps none of BOB's letters.
        Assert.DoesNotContain(Object.FindObjectsOfType<MenuJoinPlayer>(), slot => Build.Get<GameObject>(slot, "m_playerName").activeInHierarchy);
    }

    [Fact]
    public void AReturningProfilesBossStreakIsShownInItsSlot()
    {
        Join(JoinUser());
        GameRun.Press(KeyCode.X, 60);
        MenuBossStreak streak = Object.FindObjectOfType<MenuBossStreak>();
        Assert.True(streak.gameObject.activeInHierarchy);
        Assert.Equal("6", Build.Get<TextMesh>(streak, "m_text").text);
        Assert.Contains("6", GameRun.Screen());
    }

    [Fact]
    public void TheTrialDeityIsChosenThroughTrialsWithAWayBackAndNeverByChance()
    {
        Join(JoinUser());
        // Join, BOB, Ready: the deities; right to Trials, its menu, back with Z, then in again to choose.
        Keys(KeyCode.X, KeyCode.X, KeyCode.X, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.X);
        Assert.Equal("DeityTrialSelect", Slot(0).GetStateName());
        Assert.Contains("Deity Trial", GameRun.Screen());
        GameRun.Press(KeyCode.Z, 20);
        Assert.Equal("DeitySelect", Slot(0).GetStateName());
        Assert.Contains("No-one", GameRun.Screen());
        Keys(KeyCode.X, KeyCode.X);
        GameRun.Frames(20);
        Assert.Equal("Ready", Slot(0).GetStateName());
        Assert.True(SystemPlayers.GetPlayer(0).GetDeity().GetIsTrial());
        Assert.DoesNotContain("has no receiver", GameRun.Log.ToString());
        for (int i = 0; i < 50; ++i)
        {
            Assert.False(SystemDeity.GetDeity(SystemDeity.GetRandomUnlockedDeityId()).GetIsTrial());
        }
    }

    // The game's rule: a new user's first press at the title starts the tutorial, not the menu.
    [Fact]
    public void ANewUsersFirstPressAtTheTitleDoesNotOpenTheMenu()
    {
        GameRun.Boot();
        GameRun.Frames(260);
        Assert.Equal("TitleLoop", MainStates().GetStateName());
        GameRun.Press(KeyCode.X, 60);
        Assert.True(SystemTutorial.GetShouldStartTutorial() || SystemTutorial.GetActive());
        Assert.DoesNotContain("Quit", GameRun.Screen());
    }
}
