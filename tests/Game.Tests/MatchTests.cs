using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A match as the game plays it after the join screen: four bots on Easy, SystemMain.StartNewGame.
public class MatchTests
{
    // Boots to the main menu, then does what the join screen does when it finishes.
    static void StartMatch()
    {
        GameRun.Boot();
        for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "SceneMenuMain"; ++i)
        {
            GameRun.Frames(10);
        }
        GameRun.Frames(30);
        Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            Singleton<SystemBot>.Get.IncrementNumBots();
            Singleton<SystemPlayers>.Get.AssignBot(i);
        }
        Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
        SystemMain.StartNewGame();
    }

    static int Heroes()
    {
        int heroes = 0;
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            heroes += SystemPlayers.GetPlayer(i).IsHero ? 1 : 0;
        }
        return heroes;
    }

    // Runs frames (at most frames of them) until done says so.
    static void Until(System.Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i += 10)
        {
            GameRun.Frames(10);
        }
    }

    [Fact]
    public void TheLevelOneHeroBattleLeavesOneHeroAndTheOthersGhosts()
    {
        StartMatch();
        GameRun.Frames(20);
        Assert.Equal("SceneGame", SceneManager.GetActiveScene().name);
        Assert.Contains("Level 1", GameRun.Screen());
        Assert.True(SystemLevel.MapGenerator.GetNumRooms() > 3);
        Until(() => SystemLevel.GetHeroBattleActive(), 200);
        Assert.Equal(Constants.MAX_PLAYERS, Heroes());

        Until(() => !SystemLevel.GetHeroBattleActive(), 2400);
        Assert.Equal(1, Heroes());
        GameObject hero = SystemLevel.GetHeroObject();
        Assert.NotNull(hero);
        Assert.True(hero.GetComponent<Health>().IsAlive());
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            Assert.True(player.IsHero || player.GameObject.GetComponent<Ghost>() != null);
        }
        Assert.DoesNotContain("Exception", GameRun.Log.ToString());
    }

    [Fact]
    public void ProbeTmp()
    {
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "m2-" + System.Guid.NewGuid());
        System.IO.Directory.CreateDirectory(dir);
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "User0.saveData"), "tute.enabled\t0\n");
        GameRun.Boot(dir);
        var keys = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string[]>>();
        foreach (string l in System.IO.File.ReadAllLines("/tmp/match2-keys3.txt"))
        {
            string[] p = l.Split(' ');
            int f0 = int.Parse(p[0]);
            if (!keys.ContainsKey(f0)) keys[f0] = new System.Collections.Generic.List<string[]>();
            keys[f0].Add(p);
        }
        string o = "";
        for (int f = 0; f < 3600; ++f)
        {
            if (keys.ContainsKey(f + 1)) foreach (string[] p in keys[f + 1]) GameStart.Press((KeyCode)System.Enum.Parse(typeof(KeyCode), p[1]), p.Length > 2 ? int.Parse(p[2]) : 1);
            GameRun.Frames(1);
            if (f > 1812 && f < 1840 && SystemPlayers.GetPlayer(0).GameObject != null)
            {
                o += f + " dmg:";
                foreach (DamageEffect d in Object.FindObjectsOfType<DamageEffect>()) o += d.name + d.transform.position + " scale" + d.transform.lossyScale + " layer" + d.gameObject.layer + " col" + d.GetComponent<Collider>().enabled + ";";
                PlayerData h = SystemPlayers.GetPlayer(0);
                o += " hero:" + h.GameObject.transform.position + " st:" + h.GameObject.GetComponent<Player>().GetState() + " scale" + h.GameObject.transform.localScale + "\n";
            }
            if (f % 60 == 0 && SceneManager.GetActiveScene().name == "SceneGame")
            {
                o += f;
                for (int i = 0; i < 4; ++i) { PlayerData pd = SystemPlayers.GetPlayer(i); o += " | " + i + (pd.IsHero ? "H" : "") + (pd.GameObject == null ? "-" : pd.GameObject.name + pd.GameObject.transform.position + pd.GameObject.GetComponent<Player>().GetState() + " hp" + pd.GameObject.GetComponent<Health>().GetHealthCurrent()); }
                o += "\n";
            }
        }
        System.IO.File.WriteAllText("/tmp/match2-texts.txt", o + GameRun.Log.ToString());
    }
}
