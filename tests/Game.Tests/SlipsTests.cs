using UnityEngine;
using Xunit;

// Small slips, each from the start: the evolve menu's select sound, the library's description after a list,
// the easter eggs option, the version on the title.
public class SlipsTests
{
    static bool SelectSoundPlaying()
    {
        return System.Array.Exists(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.clip != null && source.clip.name == "MenuSelect");
    }

    // The keyboard player alone, at the evolve screen after level 1: when its menu opens, the selection moves to its
    // first monster with the select sound (MenuButtonMenu.AddItem asks for it).
    [Fact]
    public void TheEvolveMenuOpensWithTheSelectSound()
    {
        MenuTests.ReachMenu(MenuTests.ReturningUser());
        Singleton<SystemPlayers>.Get.AssignPlayer(0, eController.Keyboard1);
        Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
        SystemMain.StartNewGame();
        GameRun.Frames(20);
        Singleton<SystemPlayers>.Get.OnLevelComplete();
        SystemMain.LoadLevel(SceneMenuEvolve.NAME);
        GameRun.Frames(5);
        MenuStateMachine states = Object.FindObjectOfType<MenuEvolvePlayer>().GetComponent<MenuStateMachine>();
        for (int i = 0; i < 300 && states.GetStateName() != "MenuIn"; i += 5)
        {
            Assert.False(SelectSoundPlaying());
            GameRun.Frames(5);
        }
        Assert.Equal("MenuIn", states.GetStateName());
        Assert.True(SelectSoundPlaying());
    }

    // Leaving the weapons list: the category summary, and no longer the sword's description below it.
    [Fact]
    public void LeavingALibraryListTurnsOffItsEntrysDescription()
    {
        MenuTests.ReachMenu(MenuTests.ReturningUser());
        MenuTests.Keys(KeyCode.DownArrow, KeyCode.X, KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("A sword.", GameRun.Screen());
        GameRun.Press(KeyCode.Z, 30);
        Assert.Contains("Weapons found: 1/2", GameRun.Screen());
        Assert.DoesNotContain("A sword.", GameRun.Screen());
    }

    // Options > Easter Eggs: the egg's unlock, and the deity a player named EGG sees at the join screen. The option is on
    // for a new user and is saved; the second boot loads it off.
    [Fact]
    public void EasterEggsOnAndOffChangeTheDeityOfAPlayerNamedEgg()
    {
        string dir = MenuTests.ReturningUser();
        MenuTests.ReachMenu(dir);
        Assert.False(SystemUnlocks.GetLocked(Singleton<SystemDeity>.Get.gameObject, SceneMenuMain.EASTER_EGG_PLAYER));
        Assert.Equal("The Egg", DeityOfEgg());
        // Back at the main menu: Options, down to Easter Eggs, Action, back (which saves).
        MenuTests.Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(40);
        for (int i = 0; i < 30 && !GameRun.Screen().Contains("> Easter Eggs"); ++i)
        {
            GameRun.Press(KeyCode.DownArrow, 10);
        }
        MenuTests.Keys(KeyCode.X);
        Assert.Contains("> Easter Eggs: OFF", GameRun.Screen());
        Assert.True(SystemUnlocks.GetLocked(Singleton<SystemDeity>.Get.gameObject, SceneMenuMain.EASTER_EGG_PLAYER));
        GameRun.Press(KeyCode.Z, 40);

        MenuTests.ReachMenu(dir);
        Assert.True(SystemUnlocks.GetLocked(Singleton<SystemDeity>.Get.gameObject, SceneMenuMain.EASTER_EGG_PLAYER));
        Assert.Equal("Deity One", DeityOfEgg());
    }

    // From the main menu: Start, the keyboard player joins as E, G, G (six letters a row), Ready, the controls, then the
    // first deity: the deity's name shown; Alt backs out (the deities, the options, the names: the slot left) to the main menu.
    static string DeityOfEgg()
    {
        MenuTests.Keys(KeyCode.UpArrow, KeyCode.UpArrow);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        MenuTests.Keys(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.X,
                       KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.X);
        GameRun.Press(KeyCode.X, 60);
        Assert.Equal(SceneMenuMain.EASTER_EGG_PLAYER, SystemPlayers.GetPlayer(0).Name);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.RightArrow, 30);
        string name = Build.Get<TextMesh>(Object.FindObjectOfType<MenuDeitySelectPlayer>(), "m_name").text;
        GameRun.Press(KeyCode.Z, 30);
        GameRun.Press(KeyCode.Z, 30);
        GameRun.Press(KeyCode.Z, 60);
        return name;
    }

    [Fact]
    public void TheTitleShowsTheVersion()
    {
        GameRun.Boot();
        GameRun.Frames(260);
        Assert.Contains("PRESS START", GameRun.Screen());
        Assert.Contains("v1.0.0 (Release)", GameRun.Screen());
    }
}
