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
        // The second station's keys were loaded with the save: its action key joins the second slot.
        GameRun.Press(KeyCode.F, 30);
        Assert.Equal(1, SystemPlayers.GetPlayerWithController(eController.Controller2).Id);
    }

    // Title, menu, Start; keyboard 1 (or cabinet station 1) joins with Action and takes the first name; the slot's options.
    static void JoinSlot(string saved)
    {
        string dir = ReturningUser();
        File.AppendAllText(Path.Combine(dir, "User0.saveData"), "menu.tute\t0\n" + saved);
        GameRun.Boot(dir);
        GameRun.Frames(40);
        for (int i = 0; i < 8; ++i)
        {
            GameRun.Press(KeyCode.X, 60);
        }
        Assert.Contains("> Ready", GameRun.Screen());
    }

    static void StartMatch()
    {
        for (int i = 0; i < 6 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "SceneGame"; ++i)
        {
            GameRun.Press(KeyCode.X, 60);
        }
        Assert.Equal("SceneGame", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        GameRun.Frames(200);
    }

    // The join slot's Controls: Redefine takes new keys for the slot's keyboard; Reset puts back its defaults.
    [Fact]
    public void TheJoinSlotsControlsRedefineAndResetItsKeyboard()
    {
        JoinSlot(string.Empty);
        Down(3);
        Keys(KeyCode.X, KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("left", GameRun.Screen());
        Hold(KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.F, KeyCode.G);
        Assert.Contains("> Controls", GameRun.Screen());
        Assert.True(Singleton<SystemInput>.Get.GetControllerHasBinding(eController.Keyboard1));
        // The new keys move and act; the old action key does nothing.
        Keys(KeyCode.S);
        Assert.Contains("> Back", GameRun.Screen());
        Keys(KeyCode.W, KeyCode.X);
        Assert.Contains("> Controls", GameRun.Screen());
        Keys(KeyCode.F, KeyCode.W, KeyCode.F);
        Assert.False(Singleton<SystemInput>.Get.GetControllerHasBinding(eController.Keyboard1));
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(20);
        Assert.Contains("> Controls", GameRun.Screen());
        Assert.Contains("AI: Easy", GameRun.Screen());
    }

    // Cabinet mode kept in the save: station 1 joins the first slot, and Escape pauses the match.
    [Fact]
    public void InCabinetModeEscapePausesTheMatch()
    {
        JoinSlot("main.cab\t1\n");
        Assert.True(SystemInput.GetCabinetMode());
        Assert.Equal(0, SystemPlayers.GetPlayerWithController(eController.Controller1).Id);
        StartMatch();
        GameRun.Press(KeyCode.Escape, 20);
        Assert.NotNull(Object.FindObjectOfType<MenuPause>());
        Assert.True(SystemTime.Paused);
        Assert.Matches("> Resume(.|\n)*Drop Out(.|\n)*Quit", GameRun.Screen());
        GameRun.Press(KeyCode.X, 20);
        Assert.False(SystemTime.Paused);
    }

    // A pad's control pressed for a frame (InControl updates each control once a frame), then the frames after it.
    static void PadPress(InControl.InputControl control, int framesAfter = 20)
    {
        control.UpdateWithValue(1f);
        GameRun.Frames(1);
        control.UpdateWithValue(0f);
        GameRun.Frames(framesAfter);
    }

    // A pad plugged in (InControl's first device: Controller1): its action, start, alt and stick controls.
    static InControl.InputDevice Pad()
    {
        InControl.InputDevice pad = new InControl.InputDevice("Pad");
        foreach (InControl.InputControlType type in new InControl.InputControlType[] { InControl.InputControlType.Action1, InControl.InputControlType.Action2,
            InControl.InputControlType.Command, InControl.InputControlType.LeftStickUp, InControl.InputControlType.LeftStickDown,
            InControl.InputControlType.LeftStickLeft, InControl.InputControlType.LeftStickRight })
        {
            pad.AddControl(type, type.ToString());
        }
        InControl.InputManager.AttachDevice(pad);
        return pad;
    }

    // The splash skipped with the keyboard; the pad claims the title (its user is the primary one), opens Start, joins and takes the first name.
    static void PadJoin(string saved, InControl.InputDevice pad)
    {
        string dir = ReturningUser();
        File.AppendAllText(Path.Combine(dir, "User0.saveData"), "menu.tute\t0\n" + saved);
        GameRun.Boot(dir);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 40);
        for (int i = 0; i < 6; ++i)
        {
            PadPress(pad.Action1, 60);
        }
        Assert.Equal(0, SystemPlayers.GetPlayerWithController(eController.Controller1).Id);
        Assert.Contains("> Ready", GameRun.Screen());
    }

    // The join slot's Controls offer a pad Aim, which turns its aim smoothing on.
    [Fact]
    public void APadsJoinSlotTurnsOnAimSmoothing()
    {
        InControl.InputDevice pad = Pad();
        try
        {
            PadJoin(string.Empty, pad);
            InControl.InputControl down = pad.GetControl(InControl.InputControlType.LeftStickDown);
            for (int i = 0; i < 3; ++i)
            {
                PadPress(down);
            }
            PadPress(pad.Action1, 60);
            Assert.Matches("Reset(.|\n)*Redefine(.|\n)*Aim:Normal", GameRun.Screen());
            PadPress(down);
            PadPress(down);
            PadPress(pad.Action1);
            Assert.Contains("> Aim:Smooth", GameRun.Screen());
            Assert.True(SystemInput.GetAngleSmoothingEnabled(eController.Controller1));
        }
        finally
        {
            InControl.InputManager.DetachDevice(pad);
        }
    }

    // A pad's human who plays (walking mostly right, into the fight, swinging) is hit or hits: SystemInput's TakeDamage or DealDamage
    // vibration reaches the pad's motors.
    [Fact]
    public void APadsHumanInAMatchFeelsTheHitsThroughThePadsMotors()
    {
        InControl.InputDevice pad = Pad();
        try
        {
            PadJoin("unlock.numGames\t1\n", pad);
            for (int i = 0; i < 8 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "SceneGame"; ++i)
            {
                PadPress(pad.Action1, 60);
            }
            Assert.Equal("SceneGame", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            InControl.InputControl right = pad.GetControl(InControl.InputControlType.LeftStickRight);
            InControl.InputControl left = pad.GetControl(InControl.InputControlType.LeftStickLeft);
            for (int i = 0; i < 2400 && pad.RightMotor == 0f; ++i)
            {
                right.UpdateWithValue(i % 120 < 90 ? 1f : 0f);
                left.UpdateWithValue(i % 120 < 90 ? 0f : 1f);
                pad.Action1.UpdateWithValue(i % 20 == 0 ? 1f : 0f);
                GameRun.Frames(1);
            }
            Assert.True(pad.RightMotor == 0.8f && pad.LeftMotor == 0.4f || pad.RightMotor == 0.3f && pad.LeftMotor == 0.6f);
            Assert.DoesNotContain("Exception", GameRun.Log.ToString());
        }
        finally
        {
            InControl.InputManager.DetachDevice(pad);
        }
    }
}
