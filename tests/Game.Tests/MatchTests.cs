using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A match as the game plays it after the join screen: four bots on Easy, SystemMain.StartNewGame.
public class MatchTests
{
    // Boots to the main menu, then does what the join screen does when it finishes.
    internal static void StartMatch(int seed = 1)
    {
        GameRun.Boot(null, seed);
        for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "SceneMenuMain"; ++i)
        {
            GameRun.Frames(10);
        }
        GameRun.Frames(30);
        GameRun.StartFourBotMatch();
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
    internal static void Until(System.Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i += 10)
        {
            GameRun.Frames(10);
        }
    }

    // Runs until a ghost has spawned as a monster (at most 4000 frames): the last such player, or null.
    static PlayerData UntilAMonster()
    {
        PlayerData monster = null;
        for (int i = 0; i < 4000 && monster == null; i += 10)
        {
            GameRun.Frames(10);
            for (int id = 0; id < Constants.MAX_PLAYERS; ++id)
            {
                PlayerData player = SystemPlayers.GetPlayer(id);
                if (!player.IsHero && player.IsAlive && player.GameObject != null && player.GameObject.GetComponent<Ghost>() == null)
                {
                    monster = player;
                }
            }
        }
        return monster;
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
        // Each hero's name is typed out under its spotlight.
        string name = SystemPlayers.GetPlayer(Constants.MAX_PLAYERS - 1).Name;
        Until(() => GameRun.Screen().Contains(name), 600);
        Assert.Contains(name, GameRun.Screen());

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

    // Every hero falls in the hero battle, the last after the battle is already won: its death still completes.
    [Fact]
    public void TheLastHeroFallingInTheHeroBattleStillDies()
    {
        StartMatch();
        Until(() => SystemLevel.GetHeroBattleActive(), 200);
        Player last = null;
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            last = SystemPlayers.GetPlayer(i).GameObject.GetComponent<Player>();
            last.GetHealthComponent().Suicide();
        }
        GameRun.Frames(2);
        Assert.Equal(Player.ePlayerState.Dead, last.GetState());
        Assert.DoesNotContain("Exception", GameRun.Log.ToString());
    }

    // After the battle the hero bot goes through the doors to other rooms, and the camera follows it there.
    [Fact]
    public void TheHeroLeavesTheFirstRoomAndTheCameraFollows()
    {
        StartMatch();
        Until(() => SystemLevel.GetHeroBattleActive(), 300);
        Until(() => !SystemLevel.GetHeroBattleActive(), 2400);
        Vector2 start = SystemLevel.GetHeroObject().transform.position;
        Vector2 camera = Camera.main.transform.position;
        Until(() => ((Vector2)SystemLevel.GetHeroObject().transform.position - start).magnitude > 70f, 3000);
        GameRun.Frames(120);
        Vector2 hero = SystemLevel.GetHeroObject().transform.position;
        Assert.True((hero - start).magnitude > 70f);
        Assert.True((hero - (Vector2)Camera.main.transform.position).magnitude < 90f);
        Assert.True(((Vector2)Camera.main.transform.position - camera).magnitude > 40f);
    }

    // In level play the ghosts go through spawners and come back as their deity's monsters, and the hero collects gold.
    [Fact]
    public void GhostsSpawnAsMonstersThroughSpawnersAndTheHeroCollectsGold()
    {
        StartMatch();
        GameRun.Frames(20);
        PlayerData monster = UntilAMonster();
        Assert.NotNull(monster);
        Assert.StartsWith("Deity", monster.GameObject.name);
        Assert.True(SystemPlayers.GetHeroPlayerData().GameData.Gold > 0);
        Assert.DoesNotContain("Exception", GameRun.Log.ToString());
    }

    // A monster that kills the hero becomes the hero, with the balance's health; where the hero fell a store teleporter rises,
    // which takes the new hero to the store for its price in gold.
    [Fact]
    public void TheHerosKillerBecomesTheHeroAndTheStoreTeleporterTakesItToTheStoreForGold()
    {
        StartMatch();
        GameRun.Frames(20);
        PlayerData killer = UntilAMonster();
        Assert.NotNull(killer);
        Health hero = SystemLevel.GetHeroObject().GetComponent<Health>();
        for (int i = 0; i < 60 && hero.IsAlive(); ++i)
        {
            DamageInfo blow = new DamageInfo(100, 0f, 0f, Vector2.right, new DamageSource(killer.GameObject, killer.GameObject, killer));
            blow.m_victim = hero.gameObject;
            hero.Damage(blow, true);
            GameRun.Frames(5);
        }
        Until(() => SystemLevel.GetHeroPlayerData() == killer && SystemLevel.GetHeroObject() != null && Object.FindObjectOfType<PropStoreTeleporter>() != null, 1200);
        Assert.Same(killer, SystemLevel.GetHeroPlayerData());
        Assert.Equal(SystemBalance.HeroHealth, SystemLevel.GetHeroObject().GetComponent<Health>().GetHealthMax());
        PropStoreTeleporter teleporter = Object.FindObjectOfType<PropStoreTeleporter>();
        Assert.NotNull(teleporter);
        killer.OnGoldCollected(40);
        float gold = killer.Gold;
        Player heroBody = SystemLevel.GetHeroObject().GetComponent<Player>();
        for (int i = 0; i < 60 && teleporter.GetComponent<AnimStateMachine>().GetStateName() != "ActiveInRange"; ++i)
        {
            SystemLevel.GetHeroObject().transform.position = teleporter.transform.position;
            GameRun.Frames(1);
        }
        Assert.True(teleporter.OnAction(heroBody, false));
        Until(() => SystemLevel.GetCurrentRoom().GetComponent<RoomPowerup>() != null, 300);
        Assert.NotNull(SystemLevel.GetCurrentRoom().GetComponent<RoomPowerup>());
        Assert.Equal(gold - Build.Get<float>(teleporter, "m_cost"), killer.Gold);
    }

    // The bots play level 1 out: the hero reaching the stairs loads the evolve screen.
    [Fact]
    public void TheHeroReachingTheStairsLoadsTheEvolveScreen()
    {
        StartMatch();
        GameRun.Frames(20);
        for (int i = 0; i < 7000 && SceneManager.GetActiveScene().name == SceneGame.NAME; i += 10)
        {
            GameRun.Frames(10);
        }
        Assert.Equal(SceneMenuEvolve.NAME, SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Exception", GameRun.Log.ToString());
    }

    // The evolve screen tallies the results, each bot evolves a monster it can afford and readies, and the next level starts.
    [Fact]
    public void OnTheEvolveScreenBotsEvolveAMonsterAndTheNextLevelStarts()
    {
        StartMatch();
        GameRun.Frames(20);
        PlayerMonsterData monster = SystemPlayers.GetPlayer(0).GameData.GetMonsterData()[0];
        GameObject before = monster.GetPrefab();
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            SystemPlayers.GetPlayer(i).OnVitaeCollected(500);
        }
        Singleton<SystemPlayers>.Get.OnLevelComplete();
        SystemMain.LoadLevel(SceneMenuEvolve.NAME);
        GameRun.Frames(5);
        Assert.Equal(SceneMenuEvolve.NAME, SceneManager.GetActiveScene().name);
        Until(() => SceneManager.GetActiveScene().name != SceneMenuEvolve.NAME, 3000);
        Assert.NotEqual(before, monster.GetPrefab());
        Assert.Equal(SceneGame.NAME, SceneManager.GetActiveScene().name);
        GameRun.Frames(20);
        Assert.Contains("Level 2", GameRun.Screen());
        Assert.DoesNotContain("Exception", GameRun.Log.ToString());
        Assert.DoesNotContain("no receiver", GameRun.Log.ToString());
    }

    // A room the hero enters with monsters alive shuts its doors; when they are dead the doors open again.
    [Fact]
    public void DoorsShutWhileTheRoomsMonstersLiveAndOpenWhenTheyDie()
    {
        StartMatch();
        Until(() => !SystemLevel.GetHeroBattleActive() && SystemLevel.GetHeroObject() != null, 2600);
        Door shut = null;
        Until(() => (shut = System.Array.Find(Object.FindObjectsOfType<Door>(), d => !d.GetOpen())) != null && SystemLevel.GetEnemiesAlive() > 0, 3000);
        Assert.NotNull(shut);
        Assert.False(shut.GetOpen());
        Until(() => shut.GetOpen(), 2000);
        Assert.True(shut.GetOpen());
        Assert.Equal(0, SystemLevel.GetEnemiesAlive());
    }

    // The strongest shake (the hydra's and the body's falls) has no entry of its own in the camera's four intensities: it
    // shakes as the hardest one.
    [Fact]
    public void TheMegaShakeShakesTheCameraAsTheHardestOne()
    {
        StartMatch();
        GameRun.Frames(20);
        SystemLevel.GetCamera().Shake(1f, CameraMain.eShake.Mega);
        Assert.Equal(5.0f, Build.Get<float>(SystemLevel.GetCamera(), "m_shakeIntensity"));
    }

    // Ghosts collect ectoplasm, and a ghost bot possesses one of the room's traps and fires it at the hero.
    [Fact]
    public void AGhostCollectsEctoplasmAndPossessesATrapAndFiresIt()
    {
        // Seed 2: with each room's trap count kept, no ghost on seed 1 possesses a trap before the first level ends.
        StartMatch(2);
        GameRun.Frames(20);
        PropTrap fired = null;
        float ectoplasm = 0;
        for (int i = 0; i < 4300 && (fired == null || ectoplasm == 0) && SceneManager.GetActiveScene().name == SceneGame.NAME; i += 2)
        {
            GameRun.Frames(2);
            fired = fired ?? System.Array.Find(Object.FindObjectsOfType<PropTrap>(), t => t.GetInhabited() && t.GetAttacking());
            ectoplasm = 0;
            for (int id = 0; id < Constants.MAX_PLAYERS; ++id)
            {
                ectoplasm += SystemPlayers.GetPlayer(id).GameData.StatsGame.GetStat(PlayerStats.eStat.EctoplasmEarned);
            }
        }
        Assert.NotNull(fired);
        Assert.True(ectoplasm > 0);
    }
}
