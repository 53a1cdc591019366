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

    // Escape, then the pause menu's last entry, Quit, and the prompt's Quit: saves and loads the main menu.
    static void QuitFromPause()
    {
        GameRun.Press(KeyCode.Escape, 30);
        GameRun.Press(KeyCode.UpArrow, 10);
        GameRun.Press(KeyCode.X, 30);
        GameRun.Press(KeyCode.X, 120);
    }

    [Fact(Skip = "being finished")]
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

    [Fact(Skip = "being finished")]
    public void ChallengeScoreIsKeptInTheLibrary()
    {
        PressStartAtTitle();
        string dataDir = GameRun.DataDir;
        QuitFromPause();
        // Main menu: Library, its Monsters, the first monster's challenge.
        GameRun.Press(KeyCode.DownArrow, 20);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        GameRun.Press(KeyCode.X, 60);
        Assert.Equal("SceneGame", Scene());
        Assert.True(SystemMenu.GetChallengeMode());
        for (int i = 0; i < 20 && Scene() == "SceneGame"; ++i)
        {
            GameRun.Frames(600);
        }
        Assert.Equal("SceneMenuMain", Scene());
        GameObject monster = SystemLibrary.GetMonsters()[0].m_prefab;
        int score = SystemLibrary.GetMonsterEntry(monster).GetHighScore();
        Assert.True(score > 0);

        PressStartAtTitle(dataDir);
        Assert.Equal(score, SystemLibrary.GetMonsterEntry(monster).GetHighScore());
    }
}
