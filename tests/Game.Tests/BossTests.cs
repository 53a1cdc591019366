using UnityEngine;
using Xunit;

public class BossTests
{
    // A game at its end, as a match leaves it: the signed-in keyboard player is the hero, three bots, all confirmed.
    static PlayerData EndOfGame()
    {
        GameRun.Boot();
        GameRun.Frames(100);
        UserData user = Singleton<SystemUsers>.Get.AddUser(eController.Keyboard1);
        user.SetPrimaryUser(true);
        Singleton<SystemSave>.Get.Load(user);
        GameRun.Frames(30);
        SystemPlayers players = Singleton<SystemPlayers>.Get;
        players.AssignPlayer(0, eController.Keyboard1);
        SystemPlayers.GetPlayer(0).SetName("ANN");
        for (int i = 1; i < Constants.MAX_PLAYERS; ++i)
        {
            players.AssignBot(i);
        }
        players.OnPlayersConfirmed();
        players.OnGameStart();
        PlayerData hero = SystemPlayers.GetPlayer(0);
        hero.OnGameObjectAssigned(new GameObject("Hero"), true, true);
        return hero;
    }

    static string Scene()
    {
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }

    [Fact]
    public void BossKilledShowsWinThenUnlocksThenMainMenu()
    {
        EndOfGame();
        Singleton<SystemPlayers>.Get.OnBossKilled();
        SystemMain.OnGameCompleted(true);
        SystemMain.LoadLevel("SceneMenuWin");
        GameRun.Frames(60);
        string win = GameRun.Screen();
        Assert.Contains("THE HERO IS VICTORIOUS", win);
        Assert.Contains("ANN", win);
        Assert.Contains("BOSS SLAYER", win);
        Assert.Contains("PRESS START", win);
        Assert.True(SystemUnlocks.GetUnlocksPending());

        GameRun.Press(KeyCode.Return, 60);
        Assert.Equal("SceneMenuUnlock", Scene());
        Assert.Contains("AMULET UNLOCKED", GameRun.Screen());
        for (int i = 0; i < 5 && Scene() == "SceneMenuUnlock"; ++i)
        {
            GameRun.Press(KeyCode.Return, 60);
        }
        Assert.Equal("SceneMenuMain", Scene());
    }

    [Fact]
    public void BossAttemptsUsedUpShowBossThenLose()
    {
        PlayerData hero = EndOfGame();
        hero.GameData.DebugIncrementLifeStat(PlayerStats.eStat.BossAttempts, SystemMenu.GetBossAttemptsAllowed());
        SystemMain.OnGameCompleted(false);
        SystemMain.LoadLevel("SceneMenuBoss");
        GameRun.Frames(90);
        Assert.Contains("THE BOSS IS UNLEASHED", GameRun.Screen());

        GameRun.Press(KeyCode.Return, 60);
        Assert.Equal("SceneMenuLose", Scene());
        string lose = GameRun.Screen();
        Assert.Contains("THE MONSTERS WIN", lose);
        Assert.DoesNotContain("BOSS SLAYER", lose);
    }

    // What the portal does when the hero enters it: the encounter starts with the boss CalcNextBoss picks, in its rooms.
    [Fact]
    public void PortalStartsTheBossFightInItsRooms()
    {
        GameRun.Boot();
        for (int i = 0; i < 60 && Scene() != "SceneMenuMain"; ++i)
        {
            GameRun.Frames(10);
        }
        GameRun.Frames(30);
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            Singleton<SystemPlayers>.Get.AssignBot(i);
        }
        Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
        SystemMain.StartNewGame();
        for (int i = 0; i < 100 && SystemLevel.GetHeroObject() == null; ++i)
        {
            GameRun.Frames(10);
        }
        Assert.NotNull(SystemLevel.GetHeroObject());

        SystemLevel.Get.OnEnterPortal(null);
        GameRun.Frames(30);
        BossEncounter encounter = SystemLevel.GetBossEncounter();
        Assert.True(encounter.GetActive());
        Assert.IsType<BossDecomposing>(encounter.GetBoss());
        Assert.Equal(1, SystemPlayers.GetTotalBossAttempts());
    }
}
