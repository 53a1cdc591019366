using System.IO;
using UnityEngine;
using Xunit;

// The options screen, the keyboards and cabinet pages, the join slot's controls, and what of them a second boot keeps.
public class OptionsTests
{
    // A returning user: one who has had the tutorial, which a new user's first press at the title starts.
    static string ReturningUser()
    {
        string dir = Path.Combine(Path.GetTempPath(), "options-test-" + System.Guid.NewGuid());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "User0.saveData"), "tute.enabled\t0\n");
        return dir;
    }

    static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            GameRun.Press(key, 20);
        }
    }

    static void Down(int times)
    {
        for (int i = 0; i < times; ++i)
        {
            GameRun.Press(KeyCode.DownArrow, 10);
        }
    }

    // Boots, skips the splash, presses Action at the title and opens Options (the menu's third entry).
    static void OpenOptions(string dir)
    {
        GameRun.Boot(dir);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 40);
        GameRun.Press(KeyCode.X, 60);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(40);
        Assert.Contains("> Back", GameRun.Screen());
    }

    // Holds each key long enough for the binding widget to take it (the cabinet's shows "OK" for half a second after each).
    static void Hold(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            GameRun.Press(key, 80, 40);
        }
    }

    static MenuStateMachine States<T>(int index = 0) where T : Component
    {
        return Object.FindObjectsOfType<T>()[index].GetComponent<MenuStateMachine>();
    }

    [Fact]
    public void OptionsAreChangedAndKeptAcrossAReboot()
    {
        string dir = ReturningUser();
        OpenOptions(dir);
        Keys(KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.X);
        // Display: the second monitor, applied; Apply is the fourth entry down.
        Down(5);
        Keys(KeyCode.RightArrow);
        Down(3);
        Keys(KeyCode.X);
        GameRun.Frames(70);
        // Resolution: one down, fullscreen off, applied; Right at the largest is refused.
        Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.RightArrow);
        Assert.Contains("> < 1920 x 1080 >", GameRun.Screen());
        Keys(KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.X, KeyCode.DownArrow, KeyCode.X);
        Down(1);
        Keys(KeyCode.X, KeyCode.DownArrow, KeyCode.RightArrow);
        // The first change of the TV safe zone shows its effect.
        Assert.NotNull(GameObject.Find("EffectSafeZone(Clone)"));
        Keys(KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.X, KeyCode.DownArrow, KeyCode.X, KeyCode.DownArrow, KeyCode.X, KeyCode.DownArrow, KeyCode.X);
        string changed = GameRun.Screen();
        Assert.False(SystemInput.GetVibrationEnabled());
        GameRun.Press(KeyCode.Z, 40);

        OpenOptions(dir);
        string kept = GameRun.Screen();
        foreach (string text in new string[] { "< SOUND: 95 >", "< MUSIC: 90 >", "Game Tips: OFF", "< Display: Secondary 1 >", "< 1600 x 900 >",
                                               "Fullscreen: OFF", "VSync: ON", "< TV SAFE ZONE: 5 >", "< SCREENSHAKE: 70 >", "Reduced Flicker: ON", "Easter Eggs: OFF" })
        {
            Assert.Contains(text, changed);
            Assert.Contains(text, kept);
        }
        Assert.False(SystemInput.GetVibrationEnabled());
        // Run in background is not among what the game saves.
        Assert.Contains("Run In Background: ON", changed);
        Assert.Contains("Run In Background: OFF", kept);
    }

    [Fact]
    public void AKeyboardBoundInOptionsMovesAPlayerInTheJoinScreen()
    {
        OpenOptions(ReturningUser());
        // Keyboards, then its Bind Keys 2: held keys become left, right, up, down, action and alt.
        Down(6);
        Keys(KeyCode.X);
        GameRun.Frames(30);
        Down(3);
        Keys(KeyCode.X);
        Hold(KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.F, KeyCode.G);
        GameRun.Frames(30);
        Assert.Contains("> Reset Keys 2", GameRun.Screen());
        Assert.True(Singleton<SystemInput>.Get.GetControllerHasBinding(eController.Keyboard2));

        // Back to the main menu, then Start: keyboard 2 joins with its action key and moves down the letters.
        GameRun.Press(KeyCode.Z, 40);
        GameRun.Press(KeyCode.Z, 40);
        Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.X);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.F, 60);
        PlayerData player = SystemPlayers.GetPlayerWithController(eController.Keyboard2);
        Assert.NotNull(player);
        Assert.Contains("> A", GameRun.Screen());
        GameRun.Press(KeyCode.S, 20);
        Assert.Contains("> G", GameRun.Screen());
        Assert.Null(SystemPlayers.GetPlayerWithController(eController.Keyboard1));
    }

    [Fact]
    public void CabinetModeIsKeptAcrossARebootWithItsFixedSlots()
    {
        string dir = ReturningUser();
        OpenOptions(dir);
        Down(7);
        Keys(KeyCode.X);
        GameRun.Frames(30);
        // Cabinet mode on: SystemMain swaps in SystemInputCab; then 8-way aim, Escape-only menu.
        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(30);
        Assert.True(SystemInput.GetCabinetMode());
        Assert.IsType<SystemInputCab>(Singleton<SystemInput>.Get);
        Keys(KeyCode.DownArrow, KeyCode.X, KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("Sticks: 8-way", GameRun.Screen());
        Assert.Contains("Menu: Esc Only", GameRun.Screen());
        // Bind Keys 2: the second station's keys (left, right, up, down, action, alt, pause).
        Down(2);
        Keys(KeyCode.X);
        Hold(KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.F, KeyCode.G, KeyCode.H);
        GameRun.Frames(60);
        GameRun.Press(KeyCode.Z, 40);
        GameRun.Press(KeyCode.Z, 40);
        Assert.Contains("main.cab\t1", File.ReadAllText(Path.Combine(dir, "User0.saveData")));
        // The join screen: the second station joins the second slot.
        Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.X);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.F, 30);
        Assert.Equal(1, SystemPlayers.GetPlayerWithController(eController.Controller2).Id);
        Assert.False(SystemPlayers.GetPlayer(0).IsActive);

        // A second boot comes up in cabinet mode; with the menu on Escape only, Action at the title goes to the join screen.
        GameRun.Boot(dir);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 40);
        GameRun.Press(KeyCode.X, 90);
        Assert.True(SystemInput.GetCabinetMode());
        Assert.Equal("Idle", States<MenuJoin>().GetStateName());
        GameRun.Press(KeyCode.X, 30);
        Assert.Equal(0, SystemPlayers.GetPlayerWithController(eController.Controller1).Id);
    }
}
