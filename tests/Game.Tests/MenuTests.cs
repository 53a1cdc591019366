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
