using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The front end: the library, achievements, credits, the intro animatic and the debug mode, each from the start.
public class FrontEndTests
{
    static readonly KeyCode[] DEBUG_CODE = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow,
                                             KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A, KeyCode.Return };

    static MenuStateMachine MainStates()
    {
        return Object.FindObjectOfType<MenuMain>().GetComponent<MenuStateMachine>();
    }

    // A user who has had the tutorial (a new user's first press at the title starts it).
    static string ReturningUser()
    {
        string dir = Path.Combine(Path.GetTempPath(), "front-test-" + System.Guid.NewGuid());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "User0.saveData"), "tute.enabled\t0\n");
        return dir;
    }

    static void ReachTitle(string dataDir)
    {
        GameRun.Boot(dataDir);
        GameRun.Frames(40);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 40);
    }

    static void ReachMenu(string dataDir)
    {
        ReachTitle(dataDir);
        GameRun.Press(KeyCode.X, 60);
        Assert.Equal("MenuLoop", MainStates().GetStateName());
    }

    static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            GameRun.Press(key, 20);
        }
    }

    // Tab held while the code is typed, one key every few frames.
    static void EnterDebugCode()
    {
        GameStart.Press(KeyCode.Tab, 5 * DEBUG_CODE.Length + 5);
        GameRun.Frames(2);
        foreach (KeyCode key in DEBUG_CODE)
        {
            GameRun.Press(key, 5);
        }
        GameRun.Frames(10);
    }

    // Runs frames until the screen shows text, at most frames of them.
    static void WaitFor(string text, int frames)
    {
        for (int i = 0; i < frames && !GameRun.Screen().Contains(text); i += 5)
        {
            GameRun.Frames(5);
        }
        Assert.Contains(text, GameRun.Screen());
    }

    static void TabWith(KeyCode key)
    {
        GameStart.Press(KeyCode.Tab, 6);
        GameRun.Frames(2);
        GameRun.Press(key, 20);
    }

    [Fact]
    public void AnEntryFoundShowsAsFoundItsNewMarkClearsOnceSeenAndBothAreSaved()
    {
        string dir = ReturningUser();
        ReachMenu(dir);
        // A human player finds the axe, as Player does when a weapon is picked up.
        Singleton<SystemPlayers>.Get.AssignPlayer(0, eController.Keyboard1);
        SystemLibrary.LibraryEntry axe = SystemLibrary.GetWeapons()[1];
        SystemLibrary.OnEntryFound(SystemPlayers.GetPlayer(0), MatchPlayers.s_weapons[1]);
        Assert.True(axe.IsFound());
        Assert.True(axe.IsNew());

        // Library, Weapons: its category and the axe are marked new until the axe is seen.
        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(20);
        Keys(KeyCode.DownArrow);
        Assert.Contains("Weapons found: 2/2", GameRun.Screen());
        Keys(KeyCode.X);
        Assert.Contains("NEW", GameRun.Screen());
        Keys(KeyCode.DownArrow);
        Assert.Contains("> 02 Axe", GameRun.Screen());
        Assert.False(axe.IsNew());
        // Back to the categories, back to the menu: leaving the library saves.
        GameRun.Press(KeyCode.Z, 30);
        GameRun.Press(KeyCode.Z, 40);
        Assert.Equal("MenuLoop", MainStates().GetStateName());

        ReachMenu(dir);
        axe = SystemLibrary.GetWeapons()[1];
        Assert.True(axe.IsFound());
        Assert.False(axe.IsNew());
        Assert.False(SystemLibrary.GetWeapons()[0].IsNew());
    }

    [Fact]
    public void AnAchievementUnlockedIsKeptInTheSaveAndListedInTheLibraryAfterARestart()
    {
        string dir = ReturningUser();
        ReachTitle(dir);
        EnterDebugCode();
        Assert.True(SystemDebug.Enabled);
        // In the credits (where Action only speeds the scroll, so answering the popup does nothing else there):
        // finding every weapon (SystemMain's Tab + Ctrl + V) completes the weapons vault achievement, with its popup.
        GameRun.Frames(30);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameStart.Press(KeyCode.LeftControl, 8);
        TabWith(KeyCode.V);
        Assert.True(SystemAchievements.GetUnlocked("VaultWeapons"));
        Assert.False(SystemAchievements.GetUnlocked("Vault"));
        Assert.Contains("ACHIEVEMENT_UNLOCKED", GameRun.Screen());
        Assert.Contains("VaultWeapons", GameRun.Screen());
        GameRun.Press(KeyCode.X, 20);
        Assert.DoesNotContain("ACHIEVEMENT_UNLOCKED", GameRun.Screen());
        // Leave the credits; Library and back: the save.
        GameRun.Press(KeyCode.Z, 30);
        Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.X);
        GameRun.Frames(20);
        GameRun.Press(KeyCode.Z, 40);
        Assert.Contains("Ach.ul[0]\tVaultWeapons", File.ReadAllText(Path.Combine(dir, "User0.saveData")));

        ReachMenu(dir);
        Assert.False(SystemDebug.Enabled);
        Assert.True(SystemAchievements.GetUnlocked("VaultWeapons"));
        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(20);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Assert.Contains("Achievements: 1/26", GameRun.Screen());
        Keys(KeyCode.X);
        Assert.Equal(26, Object.FindObjectsOfType<MenuItemLibraryAchievement>().Length);
        // They are in name order, six a row: VaultWeapons is the 24th, the one found.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Keys(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow);
        Assert.Contains("VaultWeapons", GameRun.Screen());
        Assert.Contains("100%", GameRun.Screen());
        var listed = Build.Get<System.Collections.Generic.List<SystemLibrary.LibraryEntry>>(Object.FindObjectOfType<MenuLibrary>(), "m_achievementList");
        Assert.Equal("VaultWeapons", Assert.Single(listed, entry => entry.IsFound()).m_name);
    }

    [Fact]
    public void CreditsScrollFasterWhileActionIsHeldAndEndBackAtTheMenu()
    {
        ReachMenu(ReturningUser());
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(10);
        Transform scroll = Build.Get<GameObject>(Object.FindObjectOfType<MenuCredits>(), "m_scrollContainer").transform;
        float y = scroll.position.y;
        GameRun.Frames(30);
        float slow = scroll.position.y - y;
        y = scroll.position.y;
        GameRun.Press(KeyCode.X, 30, 30);
        float fast = scroll.position.y - y;
        Assert.True(slow > 10f);
        Assert.True(fast > 2.5f * slow);
        Assert.Contains("CREDITS", GameRun.Screen());

        // Held to the end, then their wait: back at the menu.
        GameRun.Press(KeyCode.X, 330, 330);
        Assert.Equal("MenuLoop", MainStates().GetStateName());
        Assert.Contains("> Credits", GameRun.Screen());
    }

    [Fact]
    public void TheDebugCodeEntersDebugModeAndTabBackQuoteShowsItsMenu()
    {
        ReachTitle(ReturningUser());
        Assert.False(SystemDebug.Enabled);
        EnterDebugCode();
        Assert.True(SystemDebug.Enabled);
        GameRun.Frames(30);
        Assert.Equal("MenuLoop", MainStates().GetStateName());

        TabWith(KeyCode.BackQuote);
        Assert.NotNull(Object.FindObjectOfType<MenuDebug>());
        Assert.Matches("> RESUME(.|\n)*Toggle Single Boss Attempt(.|\n)*Soak Test", GameRun.Screen());
        Assert.True(SystemTime.Paused);
        Keys(KeyCode.DownArrow);
        Assert.Contains("> Toggle Single Boss Attempt", GameRun.Screen());
        Keys(KeyCode.X);
        Assert.Contains("Boss attempts allowed set to 1", GameRun.Log.ToString());
        Assert.Null(Object.FindObjectOfType<MenuDebug>());
        Assert.False(SystemTime.Paused);

        // SystemMenu's and SystemBot's Tab keys.
        TabWith(KeyCode.M);
        Assert.Contains("This is a test prompt", GameRun.Screen());
        GameRun.Press(KeyCode.X, 20);
        Assert.DoesNotContain("This is a test prompt", GameRun.Screen());
        TabWith(KeyCode.Period);
        Assert.Contains("Bot Difficulty: Normal", GameRun.Log.ToString());
    }

    // SystemLevel's and SystemBot's Tab keys, in a match joined from the menu after the debug code at the title.
    [Fact]
    public void InDebugModeTheMatchTakesSystemLevelsAndSystemBotsTabKeys()
    {
        string dir = ReturningUser();
        File.AppendAllText(Path.Combine(dir, "User0.saveData"), "menu.tute\t0\n");
        ReachTitle(dir);
        EnterDebugCode();
        for (int i = 0; i < 14 && SceneManager.GetActiveScene().name != "SceneGame"; ++i)
        {
            GameRun.Press(KeyCode.X, 60);
        }
        Assert.Equal("SceneGame", SceneManager.GetActiveScene().name);
        GameRun.Frames(200);

        float gold = SystemPlayers.GetPlayer(2).StatsLife.GetStat(PlayerStats.eStat.GoldEarned);
        TabWith(KeyCode.G);
        Assert.Equal(gold + 10, SystemPlayers.GetPlayer(2).StatsLife.GetStat(PlayerStats.eStat.GoldEarned));
        Assert.Equal(SystemBot.eDifficulty.Easy, Singleton<SystemBot>.Get.GetDifficulty());
        TabWith(KeyCode.Period);
        Assert.Equal(SystemBot.eDifficulty.Normal, Singleton<SystemBot>.Get.GetDifficulty());
        Assert.Contains("Bot Difficulty: Normal", GameRun.Log.ToString());
        // Tab + Shift + R ends the level: the results.
        GameStart.Press(KeyCode.LeftShift, 10);
        TabWith(KeyCode.R);
        GameRun.Frames(120);
        Assert.Equal("SceneMenuEvolve", SceneManager.GetActiveScene().name);
    }

    // SystemDebug's rule: a wrong key while Tab is held keeps the code's progress; letting go of Tab starts it again.
    [Fact]
    public void LettingGoOfTabRestartsTheDebugCode()
    {
        ReachTitle(ReturningUser());
        GameStart.Press(KeyCode.Tab, 40);
        GameRun.Frames(2);
        for (int i = 0; i < 5; ++i)
        {
            GameRun.Press(DEBUG_CODE[i], 5);
        }
        GameRun.Press(KeyCode.X, 5);
        GameRun.Frames(20);
        // Tab released: the rest of the code alone does nothing.
        GameStart.Press(KeyCode.Tab, 40);
        GameRun.Frames(2);
        for (int i = 5; i < DEBUG_CODE.Length; ++i)
        {
            GameRun.Press(DEBUG_CODE[i], 3);
        }
        Assert.False(SystemDebug.Enabled);
    }

    // MenuJoin's rule: with game tips on and the tutorial not done, the animatic plays before the first match.
    [Fact]
    public void TheIntroAnimaticPlaysBetweenTheJoinScreenAndTheFirstMatch()
    {
        ReachMenu(ReturningUser());
        Assert.True(SystemMenu.GetTuteTipsEnabled());
        Assert.False(SystemTutorial.GetTutorialCompleted());
        // Start; join with Action, a new name, the options' Ready, the controls, a random deity.
        for (int i = 0; i < 10 && SceneManager.GetActiveScene().name == SceneMenuMain.NAME; ++i)
        {
            GameRun.Press(KeyCode.X, 60);
        }
        Assert.Equal(SceneMenuIntroAnimatic.NAME, SceneManager.GetActiveScene().name);
        WaitFor("Long ago, the gods made a game of mortals.", 60);
        // Action skips a slide; a slide left alone holds for its time.
        GameRun.Press(KeyCode.X, 40);
        Assert.Contains("Each sent its monsters into the dungeon.", GameRun.Screen());
        WaitFor("One hero must slay the boss below.", 240);
        for (int i = 0; i < 50 && SceneManager.GetActiveScene().name == SceneMenuIntroAnimatic.NAME; ++i)
        {
            GameRun.Frames(5);
        }
        Assert.Equal("SceneGame", SceneManager.GetActiveScene().name);
    }

    // The title left alone: after its delay bots play a match on Hard in attract mode; its time ends it, and any button ends the next one.
    [Fact]
    public void AttractModeStartsAfterTheTitlesDelayAndItsTimeOrAButtonEndsIt()
    {
        ReachTitle(ReturningUser());
        Assert.Equal("TitleLoop", MainStates().GetStateName());
        for (int i = 0; i < 80 && SceneManager.GetActiveScene().name != "SceneGame"; ++i)
        {
            GameRun.Frames(10);
        }
        Assert.Equal("SceneGame", SceneManager.GetActiveScene().name);
        Assert.True(SystemMenu.GetAttractMode());
        Assert.Equal(SystemBot.eDifficulty.Hard, Singleton<SystemBot>.Get.GetDifficulty());
        Assert.Equal(Constants.MAX_PLAYERS, SystemPlayers.GetNumActivePlayers());
        Assert.Equal(0, SystemPlayers.GetNumHumanPlayers());
        Assert.Null(SystemMenu.Get.ShowPauseIfPossible(-1));
        for (int i = 0; i < 100 && SceneManager.GetActiveScene().name == "SceneGame"; ++i)
        {
            GameRun.Frames(10);
        }
        Assert.Equal(SceneMenuMain.NAME, SceneManager.GetActiveScene().name);
        Assert.False(SystemMenu.GetAttractMode());
        Assert.NotEqual(SystemBot.eDifficulty.Hard, Singleton<SystemBot>.Get.GetDifficulty());
        Assert.Equal(0, SystemPlayers.GetNumActivePlayers());

        WaitFor("PRESS START", 200);
        for (int i = 0; i < 80 && !SystemMenu.GetAttractMode(); ++i)
        {
            GameRun.Frames(10);
        }
        GameRun.Frames(60);
        Assert.Equal("SceneGame", SceneManager.GetActiveScene().name);
        GameRun.Press(KeyCode.X, 40);
        Assert.Equal(SceneMenuMain.NAME, SceneManager.GetActiveScene().name);
        Assert.False(SystemMenu.GetAttractMode());
        WaitFor("PRESS START", 200);
    }

    // A returning user who has played a game (the bots hold back in a first game's hero battle) starts a match from the join screen.
    static string JoinMatch(string extraSave = "")
    {
        string dir = ReturningUser();
        File.AppendAllText(Path.Combine(dir, "User0.saveData"), "menu.tute\t0\n" + extraSave);
        ReachMenu(dir);
        for (int i = 0; i < 12 && SceneManager.GetActiveScene().name != "SceneGame"; ++i)
        {
            GameRun.Press(KeyCode.X, 60);
        }
        Assert.Equal("SceneGame", SceneManager.GetActiveScene().name);
        GameRun.Frames(200);
        return dir;
    }

    [Fact]
    public void ThePauseMenuResumesShowsTipsAndOptionsAndQuitsAfterItsConfirmationWithASave()
    {
        string dir = JoinMatch();
        GameRun.Press(KeyCode.Escape, 20);
        Assert.True(SystemTime.Paused);
        Assert.Matches("> Resume(.|\n)*Tips(.|\n)*Options(.|\n)*Drop Out(.|\n)*Quit", GameRun.Screen());
        GameRun.Press(KeyCode.X, 20);
        Assert.Null(Object.FindObjectOfType<MenuPause>());
        Assert.False(SystemTime.Paused);

        // Tips, back; Options: the sound one step down, back.
        GameRun.Press(KeyCode.Escape, 20);
        Keys(KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("Tip: a monster that dies", GameRun.Screen());
        Keys(KeyCode.Z, KeyCode.DownArrow, KeyCode.X);
        Assert.NotNull(Object.FindObjectOfType<MenuOptions>());
        Assert.Contains("< SCREENSHAKE: 80 >", GameRun.Screen());
        Assert.DoesNotContain("Keyboards", GameRun.Screen());
        Keys(KeyCode.DownArrow, KeyCode.LeftArrow);
        Assert.Equal(0.95f, SystemAudio.GetVolume(AudioCue.eAudioType.Sound), 3);
        Keys(KeyCode.Z);
        Assert.Matches("Options(.|\n)*Drop Out", GameRun.Screen());

        // Quit asks first; Cancel comes back to the pause menu.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("_END_THE_GAME?_", GameRun.Screen());
        Keys(KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("> Quit", GameRun.Screen());
        Assert.DoesNotContain("_END_THE_GAME?_", GameRun.Screen());
        // Quit, Quit: the autosave indicator while the users are saved, then the main menu.
        Keys(KeyCode.X);
        GameStart.Press(KeyCode.X);
        GameRun.Frames(1);
        Assert.NotNull(Object.FindObjectOfType<MenuAutoSave>());
        for (int i = 0; i < 20 && SceneManager.GetActiveScene().name == "SceneGame"; ++i)
        {
            GameRun.Frames(5);
        }
        Assert.Equal(SceneMenuMain.NAME, SceneManager.GetActiveScene().name);
        Assert.False(SystemTime.Paused);
        string save = File.ReadAllText(Path.Combine(dir, "User0.saveData"));
        Assert.Matches("players.p0.s.TimeTotal\t[1-9]", save);
        WaitFor("PRESS START", 200);
    }

    [Fact]
    public void APlayerDropsOutToABotAndDropsInAgainAfterTheHeroBattle()
    {
        JoinMatch("unlock.numGames\t1\n");
        GameRun.Press(KeyCode.Escape, 20);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("_P1_'AAA'_DROPPED_OUT_", GameRun.Screen());
        Assert.True(SystemPlayers.GetPlayer(0).IsBot);
        // Its body, standing as it was left in the hero battle's pose, is the bot's now.
        Assert.True(SystemPlayers.GetPlayer(0).GameObject.GetComponent<Bot>().enabled);
        Assert.Null(SystemPlayers.GetPlayerWithController(eController.Keyboard1));
        GameRun.Press(KeyCode.X, 20);
        Assert.False(SystemTime.Paused);

        // Drop In is offered once the hero battle is over; the keyboard takes back its slot.
        for (int i = 0; i < 300 && SystemLevel.GetHeroBattleActive(); ++i)
        {
            GameRun.Frames(10);
        }
        Assert.False(SystemLevel.GetHeroBattleActive());
        GameRun.Press(KeyCode.Escape, 20);
        Assert.Matches("Options(.|\n)*Drop In(.|\n)*Quit", GameRun.Screen());
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X);
        Assert.Contains("_P1_'AAA'_DROPPED_IN_", GameRun.Screen());
        Assert.Equal(0, SystemPlayers.GetPlayerWithController(eController.Keyboard1).Id);
        Assert.True(SystemPlayers.GetPlayer(0).IsHuman);
        Assert.False(SystemPlayers.GetPlayer(0).GameObject.GetComponent<Bot>().enabled);
        GameRun.Press(KeyCode.X, 20);
        Assert.False(SystemTime.Paused);
    }

    // Earned in play: a human who never leaves the hero battle's pose while the bots fell each other wins it (IntroNoMove);
    // quitting saves it, and after a restart the library's achievements list it. (Seed 7: the two bots fall together.)
    [Fact]
    public void AnAchievementEarnedInPlayIsListedInTheLibraryAfterARestart()
    {
        string dir = ReturningUser();
        File.AppendAllText(Path.Combine(dir, "User0.saveData"), "menu.tute\t0\nunlock.numGames\t1\n");
        GameRun.Boot(dir, 7);
        GameRun.Frames(40);
        for (int i = 0; i < 14 && SceneManager.GetActiveScene().name != "SceneGame"; ++i)
        {
            GameRun.Press(KeyCode.X, 60);
        }
        for (int i = 0; i < 300 && SystemLevel.GetHeroBattleActive(); ++i)
        {
            GameRun.Frames(10);
        }
        Assert.Equal(0, SystemLevel.GetHeroPlayerData().Id);
        Assert.True(SystemAchievements.GetUnlocked("IntroNoMove"));
        Assert.Contains("Achievement Unlocked IntroNoMove", GameRun.Log.ToString());

        // Pause, Quit, Quit: saved, the main menu.
        GameRun.Press(KeyCode.Escape, 20);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.X, KeyCode.X);
        GameRun.Frames(60);
        Assert.Equal(SceneMenuMain.NAME, SceneManager.GetActiveScene().name);
        Assert.Contains("Ach.ul[0]\tIntroNoMove", File.ReadAllText(Path.Combine(dir, "User0.saveData")));

        ReachMenu(dir);
        Assert.True(SystemAchievements.GetUnlocked("IntroNoMove"));
        Keys(KeyCode.DownArrow, KeyCode.X);
        GameRun.Frames(20);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Assert.Contains("Achievements: 1/26", GameRun.Screen());
        Keys(KeyCode.X);
        var listed = Build.Get<System.Collections.Generic.List<SystemLibrary.LibraryEntry>>(Object.FindObjectOfType<MenuLibrary>(), "m_achievementList");
        Assert.Equal("IntroNoMove", Assert.Single(listed, entry => entry.IsFound()).m_name);
    }

    // SetDropInPlayerName's rule: a second keyboard dropping in mid-match takes its user's most recent profile that no one
    // else plays under; keyboard 1 plays as BOB, so it is ANN.
    [Fact]
    public void ASecondKeyboardDroppingInMidMatchTakesAProfileNotInPlay()
    {
        JoinMatch("players.profiles\t2\nplayers.profiles[0]\tBOB\nplayers.profiles[1]\tANN\n");
        Assert.Equal("BOB", SystemPlayers.GetPlayer(0).Name);
        int playerId = Singleton<SystemPlayers>.Get.DropIn(eController.Keyboard2);
        Singleton<SystemPlayers>.Get.SetDropInPlayerName(playerId);
        PlayerData player = SystemPlayers.GetPlayer(playerId);
        Assert.True(player.IsHuman);
        Assert.Equal("ANN", player.Name);
        Assert.Equal("ANN", player.Profile.m_name);
        Assert.Equal("BOB", SystemPlayers.GetPlayer(0).Profile.m_name);
    }

    // The bots' difficulty (AI on the join screen): in the hero battle Hard bots see an attack's damage within a fifth of a
    // second (DamageEffect.IsVisibleToBot), Easy bots only after half a second, if it lasts that long.
    [Fact]
    public void EasyBotsSeeAnAttacksDamageLaterThanHardBots()
    {
        foreach (SystemBot.eDifficulty difficulty in new SystemBot.eDifficulty[] { SystemBot.eDifficulty.Easy, SystemBot.eDifficulty.Hard })
        {
            GameRun.Boot();
            for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != SceneMenuMain.NAME; ++i)
            {
                GameRun.Frames(10);
            }
            GameRun.StartFourBotMatch();
            Singleton<SystemBot>.Get.SetDifficulty(difficulty);
            for (int i = 0; i < 100 && !SystemLevel.GetHeroBattleActive(); ++i)
            {
                GameRun.Frames(10);
            }
            // The frame each damage effect was first seen unseen by the bots, and the fewest frames until one was seen.
            var unseen = new System.Collections.Generic.Dictionary<DamageEffect, int>();
            int fewest = int.MaxValue;
            for (int frame = 0; frame < 900; ++frame)
            {
                GameRun.Frames(1);
                foreach (DamageEffect effect in Object.FindObjectsOfType<DamageEffect>())
                {
                    if (!effect.IsVisibleToBot())
                    {
                        unseen.TryAdd(effect, frame);
                    }
                    else if (unseen.ContainsKey(effect))
                    {
                        fewest = Mathf.Min(fewest, frame - unseen[effect]);
                    }
                }
            }
            Assert.NotEmpty(unseen);
            Assert.True(difficulty == SystemBot.eDifficulty.Easy ? fewest >= 30 : fewest <= 12);
        }
    }
}
