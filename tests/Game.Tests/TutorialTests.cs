using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TutorialTests
{
    static string Scene()
    {
        return SceneManager.GetActiveScene().name;
    }

    // From the title of a new data folder: Start.
    static void PressStartAtTitle(string dataDir = null)
    {
        GameRun.Boot(dataDir);
        GameRun.Frames(200);
        GameRun.Press(KeyCode.Return, 200);
    }

    [Fact]
    public void FirstRunStartEntersTheTutorial()
    {
        PressStartAtTitle();
        Assert.Equal("SceneGame", Scene());
        Assert.True(SystemTutorial.GetActive());
        Assert.False(Singleton<SystemUnlocks>.Get.GetStartTutorialHACK());
        Assert.NotNull(Singleton<SystemTutorial>.Get.GetRoom("Stairs"));
        Assert.Equal("QuestionMark1", Singleton<SystemTutorial>.Get.GetCurrentRoomNodeName());
    }

    // A map whose later rooms are not reached through links from the first: every room is still built into the map.
    [Fact]
    public void ATutorialMapInTwoPartsHoldsAllItsRooms()
    {
        GameRun.Boot(null);
        GameRun.Frames(200);
        System.Array map = Build.Get<System.Array>(Constants.Get.m_prefabSystemTutorial, "m_map");
        object bigFight = null;
        foreach (object node in map)
        {
            bigFight = Build.Get<string>(node, "m_name") == "BigFight" ? node : bigFight;
        }
        System.Array links = Build.Get<System.Array>(bigFight, "m_links");
        Build.Set(bigFight, "m_links", System.Array.CreateInstance(links.GetType().GetElementType(), 0));
        GameRun.Press(KeyCode.Return, 200);
        Assert.True(SystemTutorial.GetActive());
        Assert.Equal(map.Length, SystemLevel.MapGenerator.GetNumRooms());
    }

    // Escape, then the pause menu's third entry, Quit, and the prompt's Quit: saves and loads the main menu.
    static void QuitFromPause()
    {
        GameRun.Press(KeyCode.Escape, 30);
        GameRun.Press(KeyCode.DownArrow, 10);
        GameRun.Press(KeyCode.DownArrow, 10);
        GameRun.Press(KeyCode.X, 30);
        GameRun.Press(KeyCode.X, 120);
    }

    [Fact]
    public void TutorialLeftFromPauseIsSavedSoTheNextRunStartsAtTheJoinScreen()
    {
        PressStartAtTitle();
        string dataDir = GameRun.DataDir;
        QuitFromPause();
        Assert.Equal("SceneMenuMain", Scene());
        Assert.False(SystemTutorial.GetActive());

        PressStartAtTitle(dataDir);
        Assert.Equal("SceneMenuMain", Scene());
        Assert.False(SystemTutorial.GetActive());
        GameRun.Press(KeyCode.X, 120);
        Assert.NotNull(Object.FindObjectOfType<MenuJoin>());
    }

    [Fact]
    public void ChallengeScoreIsKeptInTheLibrary()
    {
        PressStartAtTitle();
        string dataDir = GameRun.DataDir;
        QuitFromPause();
        // Title, then the main menu: Library, its Monsters, the first monster's challenge.
        GameRun.Press(KeyCode.X, 100);
        GameRun.Press(KeyCode.DownArrow, 20);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        Assert.Equal("SceneGame", Scene());
        Assert.True(SystemMenu.GetChallengeMode());
        // The challenge's hero is weakened: its -5 vitality, strength and dexterity halve its health, damage and speed.
        PlayerData hero = SystemPlayers.GetPlayer(PlayerNumber.TWO);
        Assert.Equal(0.5f, hero.GameData.Modify(PlayerModifier.eType.HeroHealth), 3);
        Assert.Equal(0.5f, hero.GameData.Modify(PlayerModifier.eType.HeroDamage), 3);
        Assert.Equal(0.5f, hero.GameData.Modify(PlayerModifier.eType.HeroSpeed), 3);
        for (int i = 0; i < 20 && Scene() == "SceneGame"; ++i)
        {
            GameRun.Frames(100);
        }
        GameRun.Frames(60);
        Assert.Contains("Best score: ", GameRun.Screen());
        Assert.Equal("SceneMenuMain", Scene());
        GameObject monster = SystemLibrary.GetMonsters()[0].m_prefab;
        int score = SystemLibrary.GetMonsterEntry(monster).GetHighScore();
        Assert.True(score > 0);

        // After a restart: the library's first monster shows it.
        PressStartAtTitle(dataDir);
        monster = SystemLibrary.GetMonsters()[0].m_prefab;
        Assert.Equal(score, SystemLibrary.GetMonsterEntry(monster).GetHighScore());
        GameRun.Press(KeyCode.DownArrow, 20);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        Assert.Contains("Best score: " + score, GameRun.Screen());
    }

    static string KeysFile([CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "TutorialKeys.txt");
    }

    // The key script plays the tutorial from a new data folder to its end: Start, the first level (hero, ghost,
    // hero again), the evolve menu, the second level; then the game is back at the main menu and the save says completed.
    // On the way its monsters never use their special: once it has been charged and unused long enough, the special-move
    // tip shows. It is run by the start itself in a process of its own, so its frames replay exactly; the next run reads the save.
    [Fact]
    public void PlayingTheTutorialToItsEndSavesItCompleted()
    {
        string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid());
        System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet");
        foreach (string arg in new string[] { typeof(GameStart).Assembly.Location, "--keys", KeysFile(), "--frames", "18300", "--data", dataDir, "--screen", "30" })
        {
            start.ArgumentList.Add(arg);
        }
        start.RedirectStandardOutput = true;
        string output;
        using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
        {
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }
        string scenes = string.Join("\n", System.Array.FindAll(output.Replace("\r", "").Split('\n'), line => line.StartsWith("== scene")));
        Assert.Contains("== scene SceneMenuEvolve ==\n== scene SceneGame ==\n== scene SceneMenuMain ==", scenes);
        Assert.Contains("Press [B] for SPECIAL MOVE", output);

        PressStartAtTitle(dataDir);
        Assert.True(SystemTutorial.GetTutorialCompleted());
        GameRun.Press(KeyCode.X, 120);
        Assert.Equal("SceneMenuMain", Scene());
        Assert.False(SystemTutorial.GetActive());
        Assert.NotNull(Object.FindObjectOfType<MenuJoin>());
    }
}
