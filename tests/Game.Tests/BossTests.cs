using System.Collections.Generic;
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
        // The game's end is saved for the signed-in player: the boss kill is in the user's save.
        Assert.Contains("KillsBoss\t1", System.IO.File.ReadAllText(System.IO.Path.Combine(GameRun.DataDir, "User0.saveData")));
        Assert.Contains("AMULET UNLOCKED", GameRun.Screen());
        for (int i = 0; i < 5 && Scene() == "SceneMenuUnlock"; ++i)
        {
            GameRun.Press(KeyCode.Return, 60);
        }
        Assert.Equal("SceneMenuMain", Scene());
    }

    // A four-bot match, then the encounter with the boss of type T picked as the debug test boss (SystemDebug.m_testBoss) and
    // started by its key, Tab+B; runs until the hero stands in the entry room beside the boss room.
    static Boss Fight<T>(int seed = 1) where T : Boss
    {
        Match(seed);
        Singleton<SystemDebug>.Get.m_testBoss = System.Array.Find(Singleton<Constants>.Get.m_bosses, b => b is T);
        TabWith(KeyCode.B);
        for (int i = 0; i < 60 && SystemLevel.GetBossEncounter().GetBoss() == null; ++i)
        {
            GameRun.Frames(10);
        }
        GameRun.Frames(60);
        Assert.IsType<T>(SystemLevel.GetBossEncounter().GetBoss());
        return SystemLevel.GetBossEncounter().GetBoss();
    }

    // Boots, enters the debug code at the title, starts a four-bot match and runs it past the level 1 hero battle.
    static void Match(int seed = 1)
    {
        GameRun.Boot(null, seed);
        for (int i = 0; i < 60 && Scene() != "SceneMenuMain"; ++i)
        {
            GameRun.Frames(10);
        }
        GameRun.Frames(30);
        GameStart.Press(KeyCode.Tab, 70);
        GameRun.Frames(2);
        foreach (KeyCode key in new KeyCode[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow,
            KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A, KeyCode.Return })
        {
            GameRun.Press(key, 5);
        }
        GameRun.Frames(20);
        Assert.True(SystemDebug.Enabled);
        GameRun.StartFourBotMatch();
        for (int i = 0; i < 30 && !SystemLevel.GetHeroBattleActive(); ++i)
        {
            GameRun.Frames(10);
        }
        for (int i = 0; i < 300 && SystemLevel.GetHeroBattleActive(); ++i)
        {
            GameRun.Frames(10);
        }
    }

    // Tab held with a key, as the debug keys are pressed.
    static void TabWith(KeyCode key)
    {
        GameStart.Press(KeyCode.Tab, 6);
        GameRun.Frames(2);
        GameRun.Press(key, 20);
    }

    // The keyboard takes the hero's place, as a player dropping in takes a bot's (SystemPlayers.DropIn): X is now its blow.
    static void KeyboardHero()
    {
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        hero.Unassign();
        hero.AssignController(eController.Keyboard1);
        hero.GameObject.SendMessage("OnBotControlledChange");
    }

    // The hero stands beside the target (to its left, or below it facing up), turns to it and swings (X), as often as it takes
    // (at most tries) until done.
    static bool Strike(GameObject target, System.Func<bool> done, int tries = 30, bool below = false)
    {
        for (int i = 0; i < tries && !done() && target != null && target.activeInHierarchy; ++i)
        {
            SystemLevel.GetHeroObject().transform.position = target.transform.position + (below ? new Vector3(0, -13, 0) : new Vector3(-13, 0, 0));
            GameRun.Press(below ? KeyCode.UpArrow : KeyCode.RightArrow, 1);
            GameRun.Press(KeyCode.X, 25);
        }
        return done();
    }

    // Runs until the end scene loads (at most frames frames).
    static void UntilScene(string name, int frames)
    {
        for (int i = 0; i < frames && Scene() != name; i += 10)
        {
            GameRun.Frames(10);
        }
    }

    [Fact]
    public void TentacleBlobsBrainKilledWinsTheGame()
    {
        Boss boss = Fight<BossTentacleBlob>();
        // The entry room's door, bombs dropping before it.
        BossDestructableDoor door = Object.FindObjectOfType<BossDestructableDoor>();
        Assert.NotNull(door);
        Assert.False(door.GetCanGoThrough());
        // The first bomb drops after the door's initial delay (m_initialBombDelay, 4 s); it may be gone a few frames later (shot by
        // the hero, or despawned once the hero has left the room), so each frame is looked at.
        for (int i = 0; i < 600 && Object.FindObjectOfType<BossTentacleBlobBomb>() == null; ++i)
        {
            GameRun.Frames(1);
        }
        Assert.NotNull(Object.FindObjectOfType<BossTentacleBlobBomb>());
        // The hero waits by the door: the bombs come to it, and one going off beside the door blows it open.
        KeyboardHero();
        for (int i = 0; i < 900 && !door.GetCanGoThrough(); ++i)
        {
            SystemLevel.GetHeroObject().transform.position = door.transform.position + new Vector3(0, 12, 0);
            GameRun.Frames(1);
        }
        Assert.True(door.GetCanGoThrough());
        // In the blob's room the hero strikes a bomb from below: the shot rolls up into the blob's mouth, which opens it.
        EnterBossRoom();
        for (int i = 0; i < 900 && !boss.GetVulnerable(); ++i)
        {
            GameRun.Frames(1);
            BossTentacleBlobBomb bomb = System.Array.Find(Object.FindObjectsOfType<BossTentacleBlobBomb>(), b => (b.transform.position - boss.transform.position).magnitude < 60);
            if (bomb != null)
            {
                Strike(bomb.gameObject, boss.GetVulnerable, 3, true);
            }
        }
        Assert.True(boss.GetVulnerable());
        // Its brain bared, the hero's blows from below kill it.
        Health brain = boss.transform.Find("BlobBrain").GetComponent<Health>();
        Assert.True(Strike(brain.gameObject, () => !brain.IsAlive(), 30, true));
        UntilScene("SceneMenuWin", 1200);
        Assert.Equal("SceneMenuWin", Scene());
        Assert.DoesNotContain("at Boss", GameRun.Log.ToString());
        // The win screen names the hero with its boss-killer title.
        GameRun.Frames(60);
        string win = GameRun.Screen();
        Assert.Contains(SystemPlayers.GetHeroPlayerData().Name, win);
        Assert.Contains("HAS SLAIN THE BOSS", win);
        Assert.Contains("BOSS SLAYER", win);
    }

    [Fact]
    public void InhabitableBodyIsPossessedDamagedAndLaidOpenBySwitches()
    {
        Boss boss = Fight<BossInhabitableBody>();
        // A ghost possesses the body: its player now drives it.
        PlayerData ghost = null;
        for (int i = 0; i < Constants.MAX_PLAYERS && ghost == null; ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            ghost = player.GameObject != null && player.GameObject.GetComponent<Ghost>() != null ? player : null;
        }
        Assert.NotNull(ghost);
        Assert.True(boss.GetComponent<PropFodder>().OnAction(ghost.GameObject.GetComponent<Player>(), false));
        Assert.Same(ghost, Build.Get<PlayerData>(boss, "m_playerData"));
        Health health = boss.GetComponent<Health>();
        KeyboardHero();
        Assert.True(Strike(boss.gameObject, () => health.GetHealthCurrent() < health.GetHealthMax(), 5));
        // In its room switches spawn; three struck down lay the body open.
        EnterBossRoom();
        int smashed = 0;
        for (int i = 0; i < 300 && smashed < 3; ++i)
        {
            foreach (BossHydraPropSmashable sw in Object.FindObjectsOfType<BossHydraPropSmashable>())
            {
                Health switchHealth = sw.GetComponent<Health>();
                if (switchHealth.IsAlive() && Strike(sw.gameObject, () => !switchHealth.IsAlive(), 5))
                {
                    ++smashed;
                }
            }
            GameRun.Frames(10);
        }
        Assert.Equal(3, smashed);
        Assert.True(Build.Get<bool>(health, "m_vulnerable"));
        Assert.DoesNotContain("at Boss", GameRun.Log.ToString());
    }

    // The hero steps into the boss room, as the door from the entry room leads.
    static void EnterBossRoom()
    {
        Room room = Build.Get<Room>(SystemLevel.GetBossEncounter(), "m_bossRoom");
        SystemLevel.GetHeroObject().transform.position = room.transform.position;
        SystemLevel.Get.OnTeleportToRoom(room);
        GameRun.Frames(10);
        Assert.True(SystemLevel.Get.GetInBossRoom(), SystemLevel.GetCurrentRoom().name + " / " + room.name + " active:" + SystemLevel.GetBossEncounter().GetActive() + " hero:" + SystemLevel.GetHeroObject().transform.position + " room:" + room.transform.position);
    }

    [Fact]
    public void BuriedStatuesShamanThenWeakPointKilledByTheHerosBlowsWinsTheGame()
    {
        Boss boss = Fight<BossBuriedStatue>();
        EnterBossRoom();
        KeyboardHero();
        // The shaman shows (or hides first, then shows elsewhere); the hero's blows kill it, which lays the head open.
        BossBuriedStatue statue = (BossBuriedStatue)boss;
        for (int i = 0; i < 120 && !statue.GetVulnerable(); ++i)
        {
            BossBuriedStatueShaman shaman = boss.GetComponentInChildren<BossBuriedStatueShaman>();
            if (statue.GetBotHasTarget() && shaman != null)
            {
                Strike(shaman.gameObject, statue.GetVulnerable, 4);
            }
            GameRun.Frames(10);
        }
        Assert.True(statue.GetVulnerable());
        // Its weak point comes out; the hero's blows kill it.
        GameObject weak = boss.transform.Find("StatueWeakPoint").gameObject;
        for (int i = 0; i < 30 && !weak.activeSelf; ++i)
        {
            GameRun.Frames(2);
        }
        Assert.True(Strike(weak, () => !weak.GetComponent<Health>().IsAlive()));
        UntilScene("SceneMenuWin", 1200);
        Assert.Equal("SceneMenuWin", Scene());
        Assert.DoesNotContain("at Boss", GameRun.Log.ToString());
    }

    [Fact]
    public void HydraLosesItsHeadsAndTheHeadMonstersKilledWinTheGame()
    {
        // Seed 2: on seed 1 the heads' fire, its course changed since the heads' spring angle is reset, smashes the switch first.
        Boss boss = Fight<BossHydra>(2);
        EnterBossRoom();
        // Its bots, for ghosts that bots play: the body's and each head's.
        Assert.Equal(4, SystemBot.GetBossBots().Length);
        // A bot's ghost goes into a head, and the head breathes fire at the hero.
        for (int i = 0; i < 120 && Object.FindObjectOfType<BossHydraDFXProjectile>() == null; ++i)
        {
            GameRun.Frames(5);
        }
        Assert.Contains(boss.GetComponentsInChildren<PropTrap>(), head => head.GetInhabited());
        Assert.NotNull(Object.FindObjectOfType<BossHydraDFXProjectile>());
        // A switch spawns in the room (after 5 to 10 s); the hero's blows break it.
        BossHydraPropSmashable smashable = null;
        for (int i = 0; i < 150 && smashable == null; ++i)
        {
            GameRun.Frames(10);
            smashable = Object.FindObjectOfType<BossHydraPropSmashable>();
        }
        Assert.NotNull(smashable);
        KeyboardHero();
        Assert.True(Strike(smashable.gameObject, () => Build.Get<int>(boss, "m_switchesTriggered") == 1, 5));
        // The hero's blows fell the body (its heads come off as head monsters), then kill the head monsters.
        Health body = boss.GetComponent<Health>();
        Assert.True(Strike(boss.gameObject, () => !body.IsAlive(), 60));
        GameRun.Frames(60);
        Assert.Equal(3, Build.Get<int>(boss, "m_headMonstersCreated"));
        foreach (BossHydraHeadMonster monster in Object.FindObjectsOfType<BossHydraHeadMonster>())
        {
            Health health = monster.GetComponent<Health>();
            Assert.True(Strike(monster.gameObject, () => !health.IsAlive(), 10));
        }
        UntilScene("SceneMenuWin", 1200);
        // Each dead head monster's ghost comes back once.
        Assert.DoesNotContain("NullReferenceException", GameRun.Log.ToString());
        Assert.Equal("SceneMenuWin", Scene());
        Assert.DoesNotContain("at Boss", GameRun.Log.ToString());
    }

    // The hero comes into the hydra's room from the entry room and, once the entry room's walls (which stand inside the boss
    // room's edge) are gone after 4 s away, walks against the side it came in by, beside the doorway, where the entry room's
    // bounds begin, and is knocked back into it from a step away: the seal keeps it in the boss room's bounds alone, and the
    // fight goes on.
    [Fact]
    public void TheBossRoomsSealKeepsTheHeroOutOfTheEntryRoomsBounds()
    {
        Fight<BossHydra>();
        KeyboardHero();
        Room bossRoom = Build.Get<Room>(SystemLevel.GetBossEncounter(), "m_bossRoom");
        Vector3 back = (SystemLevel.GetCurrentRoom().transform.position - bossRoom.transform.position).normalized;
        bool across = Mathf.Abs(back.x) > Mathf.Abs(back.y);
        KeyCode[] keys = across ? new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow } : new KeyCode[] { KeyCode.DownArrow, KeyCode.UpArrow };
        int outward = (across ? back.x : back.y) > 0 ? 1 : 0;
        Player hero = SystemLevel.GetHeroObject().GetComponent<Player>();
        hero.transform.position = Vector3.Lerp(bossRoom.transform.position, SystemLevel.GetCurrentRoom().transform.position, 0.55f).WithZ(hero.transform.position.z);
        for (int i = 0; i < 60 && !SystemLevel.Get.GetInBossRoom(); ++i)
        {
            GameRun.Press(keys[1 - outward], 1, 2);
        }
        GameRun.Frames(260);
        GameRun.Press(across ? KeyCode.DownArrow : KeyCode.LeftArrow, 20, 10);
        GameRun.Press(keys[outward], 30, 60);
        hero.transform.position -= back;
        hero.KnockbackPush(back, 1);
        GameRun.Frames(30);
        Assert.Equal(bossRoom, SystemLevel.GetCurrentRoom());
        Assert.True(SystemLevel.Get.GetInBossRoom());
        Assert.DoesNotContain("Exited boss room", GameRun.Log.ToString());
    }

    // In a development build the statue's own debug key, Tab+K, kills its weak point: the game is won.
    [Fact]
    public void InADevelopmentBuildTabKKillsTheStatue()
    {
        Fight<BossBuriedStatue>();
        EnterBossRoom();
        TabWith(KeyCode.K);
        GameRun.Frames(30);
        Assert.NotEqual("SceneMenuWin", Scene());
        Engine.DevelopmentBuild = true;
        TabWith(KeyCode.K);
        UntilScene("SceneMenuWin", 1200);
        Assert.Equal("SceneMenuWin", Scene());
    }

    // Favour and gold come (Tab+F, Tab+G); Tab+S takes the hero to the store; a spell and an artifact there are bought with Action.
    [Fact]
    public void TheHeroBuysFromTheStoreWithGold()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        // Tab+F: favour, turned to gold at once; Tab+G: gold.
        float gold0 = hero.GameData.Gold;
        TabWith(KeyCode.F);
        Assert.Equal(gold0 + Mathf.FloorToInt(10 * SystemBalance.GoldPerFavour), hero.GameData.Gold);
        for (int i = 0; i < 4; ++i)
        {
            TabWith(KeyCode.G);
        }
        Assert.True(hero.GameData.Gold >= 40);
        TabWith(KeyCode.S);
        Room store = SystemLevel.GetCurrentRoom();
        Assert.NotNull(store.GetComponent<RoomPowerup>());
        GameRun.Frames(30);
        PropPurchasable[] items = store.GetComponentsInChildren<PropPurchasable>();
        Assert.NotEmpty(items);
        // A spell takes the place of the hero's own; an artifact is added to what the hero carries.
        PropPurchasable spellItem = System.Array.Find(items, p => p.GetPurchasableType() == ePurchasableType.Spell && p.GetCanPurchase());
        Powerup spell = spellItem.GetPowerup();
        Assert.NotEqual(spell.m_displayName, hero.GameData.GetPowerupSwappablePrefab().m_displayName);
        Buy(spellItem);
        Assert.Equal(spell.m_displayName, hero.GameData.GetPowerupSwappablePrefab().m_displayName);
        // The spell's own attack is now the hero's special: the keyboard hero's special (Z) strikes the spell's bolt.
        Player player = SystemLevel.GetHeroObject().GetComponent<Player>();
        Assert.Equal("PowerupSpellCast", player.GetAttackComponent().GetSpecialAttackData().m_animationFront.name);
        KeyboardHero();
        player.transform.position = SystemLevel.GetCurrentRoom().transform.position;
        for (int i = 0; i < 600 && !player.GetSpecialReady(); ++i)
        {
            GameRun.Frames(1);
        }
        GameRun.Press(KeyCode.Z, 5);
        GameObject bolt = null;
        for (int i = 0; i < 30 && bolt == null; ++i)
        {
            GameRun.Frames(1);
            bolt = System.Array.Find(Object.FindObjectsOfType<DamageEffect>(), d => d.name.StartsWith("PowerupSpellBolt"))?.gameObject;
        }
        Assert.NotNull(bolt);
        for (int i = 0; i < 5; ++i)
        {
            TabWith(KeyCode.G);
        }
        PropPurchasable artifactItem = System.Array.Find(items, p => p.GetPurchasableType() == ePurchasableType.Artifact && p.GetCanPurchase());
        Powerup artifact = artifactItem.GetPowerup();
        int count = hero.GameData.GetPowerupCount();
        Health health = SystemLevel.GetHeroObject().GetComponent<Health>();
        float healthMax = health.GetHealthMax();
        Buy(artifactItem);
        Assert.Equal(count + 1, hero.GameData.GetPowerupCount());
        Assert.Contains(hero.GameData.GetPowerups(), p => p.m_displayName == artifact.m_displayName);
        // The artifact adds 2 to the hero's health (as the next frame's health takes its modifiers).
        GameRun.Frames(1);
        Assert.Equal(healthMax + 2, health.GetHealthMax());
        // Its token, ready, strikes a spark beside the hero when the hero hits an enemy.
        GameRun.Frames(30);
        hero.GameData.MessagePowerups("OnHitEnemy");
        GameRun.Frames(2);
        Assert.Contains(Object.FindObjectsOfType<DamageEffect>(), d => d.name.StartsWith("PowerupArtifactSpark"));
    }

    // In the store with no gold, an item's box says only that the gold is short; its buy label is hidden with its container.
    [Fact]
    public void TheStoreShowsOnlyNotEnoughGoldWhenGoldIsShort()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        hero.OnGoldCollected(100);
        TabWith(KeyCode.S);
        SystemLevel.GetHeroObject().GetComponent<BotHero>().enabled = false;
        PropPurchasable item = System.Array.Find(SystemLevel.GetCurrentRoom().GetComponentsInChildren<PropPurchasable>(), p => p.GetPurchasableType() == ePurchasableType.Spell);
        StandAt(item.transform.position, () => Build.Get<bool>(item, "m_active"));
        Assert.Contains("BUY SPELL", GameRun.Screen());
        // Away, the gold gone, and back.
        StandAt(SystemLevel.GetCurrentRoom().transform.position, () => !Build.Get<bool>(item, "m_active"));
        hero.GameData.LoseGold(hero.GameData.Gold);
        GameRun.Frames(2);
        StandAt(item.transform.position, () => Build.Get<bool>(item, "m_active"));
        string screen = GameRun.Screen();
        Assert.Contains("NOT ENOUGH GOLD", screen);
        Assert.DoesNotContain("BUY", screen);
    }

    static void StandAt(Vector3 position, System.Func<bool> done)
    {
        for (int i = 0; i < 60 && !done(); ++i)
        {
            SystemLevel.GetHeroObject().transform.position = position;
            GameRun.Frames(1);
        }
        GameRun.Frames(2);
    }

    // A potion raises the hero's strength by 2, and with it the hero's damage; the store's stats box shows the raise.
    [Fact]
    public void APotionRaisesTheHerosStrengthAndDamage()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        float strength = hero.StatsGame.GetStat(PlayerStats.eStat.HeroStrength);
        Powerup.Collect(MatchPlayers.s_powerups[2], hero);
        Assert.Equal(strength + 2, hero.StatsGame.GetStat(PlayerStats.eStat.HeroStrength));
        Assert.True(hero.GameData.Modify(PlayerModifier.eType.HeroDamage) > 1);
        GUIStoreStatsDisplay stats = Object.FindObjectOfType<GUIGame>().GetComponentInChildren<GUIStoreStatsDisplay>(true);
        Assert.True(stats.Show(MatchPlayers.s_powerups[2]));
        Assert.Equal("+2 Strength", Build.Get<TextMesh>(stats, "m_textUp").text);
    }

    // The store's trade, bought, takes another player's gold for the hero and is used up.
    [Fact]
    public void TheTradeTakesAnotherPlayersGold()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        PowerupTrade trade = null;
        foreach (SpawnItem item in Build.Get<SpawnGroup>(Build.Get<PowerupRoomManager>(Build.Get<MapGenerator>(Singleton<SystemLevel>.Get, "m_mapGenerator"), "m_powerupRoomData"), "m_potions").m_items)
        {
            trade = trade ?? item.m_object.GetComponent<PowerupTrade>();
        }
        Assert.NotNull(trade);
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            SystemPlayers.GetPlayer(i).OnGoldCollected(10 * (i + 1));
        }
        float total = 0;
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            total += SystemPlayers.GetPlayer(i).Gold;
        }
        float gold = hero.Gold;
        Powerup.Collect(trade, hero);
        Assert.True(hero.Gold > gold);
        Assert.Equal(total, hero.Gold + System.Linq.Enumerable.Sum(System.Linq.Enumerable.Range(0, Constants.MAX_PLAYERS), i => SystemPlayers.GetPlayer(i) == hero ? 0 : SystemPlayers.GetPlayer(i).Gold));
        Assert.Contains(System.Linq.Enumerable.Range(0, Constants.MAX_PLAYERS), i => SystemPlayers.GetPlayer(i) != hero && SystemPlayers.GetPlayer(i).Gold == 0);
        Assert.DoesNotContain(trade, hero.GameData.GetPowerups());
    }

    // The hero's weapon strikes its combo's attacks in their order, named as its combo, with a description ending in one period.
    [Fact]
    public void TheHerosWeaponStrikesItsCombosAttacksInOrder()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        WeaponData weapon = hero.GameData.GetWeaponData();
        Assert.False(string.IsNullOrEmpty(weapon.m_combo.m_name));
        Assert.DoesNotContain("..", weapon.GetDescription());
        System.Collections.Generic.List<AttackData> combo = weapon.m_weapon.m_attacks.FindAll(a => ((1 << weapon.m_weapon.m_attacks.IndexOf(a)) & weapon.m_combo.m_attacks) != 0);
        // The hero's bot stands still until the last chain has lapsed; then the chain is struck from its start, and starts again.
        Player player = SystemLevel.GetHeroObject().GetComponent<Player>();
        player.GetComponent<BotHero>().enabled = false;
        GameRun.Frames(120);
        Attacks attacks = player.GetAttackComponent();
        System.Collections.Generic.List<AttackData> struck = new System.Collections.Generic.List<AttackData>();
        for (int i = 0; i <= combo.Count; ++i)
        {
            int id = attacks.GetNextAttackId(i > 0);
            struck.Add(Build.Get<Attacks.PlayerAttacksData>(attacks, "m_data").m_attacks[id]);
            attacks.OnEnterAttackState(id);
        }
        combo.Add(combo[0]);
        Assert.Equal(combo, struck);
    }

    // The hero steps up to a purchasable (its bubble and price show), then presses Action: its cost is paid in gold.
    static void Buy(PropPurchasable item)
    {
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        for (int i = 0; i < 60 && !Build.Get<bool>(item, "m_active"); ++i)
        {
            SystemLevel.GetHeroObject().transform.position = item.transform.position;
            GameRun.Frames(1);
        }
        float gold = hero.GameData.Gold;
        float cost = item.GetCost();
        Assert.True(item.OnAction(SystemLevel.GetHeroObject().GetComponent<Player>(), false));
        Assert.Equal(gold - cost, hero.GameData.Gold);
    }

    // Tab+X gives the hero XP until a level comes, and the level's upgrade raises a hero stat.
    [Fact]
    public void TheHeroLevelsUpOnXP()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        float level = hero.GameData.Level;
        bool statRaised = false;
        hero.GameData.CallbackOnHeroStatChange += (player, stat, value) => statRaised = true;
        for (int i = 0; i < 20 && hero.GameData.Level == level; ++i)
        {
            TabWith(KeyCode.X);
        }
        Assert.Equal(level + 1, hero.GameData.Level);
        Assert.True(statRaised);
        // The raised stat changes what it rules (the level's upgrade: strength, the hero's damage).
        Assert.True(hero.GameData.Modify(PlayerModifier.eType.HeroDamage) > 1);
    }

    // On the last attempt the hydra kills the hero, a head struck off: the boss is unleashed (SceneMenuBoss) as it was, the parts
    // that lived shown (MenuBossHydraParts: the body, the heads left on it, the head monsters); then the lose screen.
    [Fact]
    public void HeroKilledOnTheLastAttemptLosesTheGame()
    {
        Boss boss = Fight<BossHydra>();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        hero.GameData.DebugIncrementLifeStat(PlayerStats.eStat.BossAttempts, SystemMenu.GetBossAttemptsAllowed() - SystemPlayers.GetTotalBossAttempts());
        EnterBossRoom();
        // A switch stands in the room when the hero falls: it takes its HeroLose state.
        for (int i = 0; i < 150 && Object.FindObjectOfType<BossHydraPropSmashable>() == null; ++i)
        {
            GameRun.Frames(10);
        }
        KeyboardHero();
        Assert.True(Strike(boss.gameObject, () => Build.Get<int>(boss, "m_headMonstersCreated") > 0, 60));
        Assert.NotNull(Object.FindObjectOfType<BossHydraPropSmashable>());
        Health health = SystemLevel.GetHeroObject().GetComponent<Health>();
        health.Damage(new DamageInfo(100, 0f, 0f, Vector2.right, new DamageSource(boss.gameObject, boss.gameObject, null)) { m_victim = health.gameObject }, true);
        Assert.False(health.IsAlive());
        // What lives as the hero falls: the body, the heads on it, the head monsters.
        bool body = boss.GetComponent<Health>().IsAlive();
        List<PropTrap> heads = Build.Get<List<PropTrap>>(boss, "m_parts");
        GameObject[] monsters = Build.Get<GameObject[]>(boss, "m_headMonsters");
        bool[] on = heads.ConvertAll(head => head.enabled).ToArray();
        bool[] off = System.Array.ConvertAll(monsters, monster => monster != null);
        Assert.Contains(false, on);
        UntilScene("SceneMenuBoss", 1800);
        Assert.Equal("SceneMenuBoss", Scene());
        Assert.DoesNotContain("invalid state name: HeroLose", GameRun.Log.ToString());
        GameRun.Frames(90);
        string screen = GameRun.Screen();
        Assert.Contains("THE BOSS IS UNLEASHED", screen);
        Assert.Equal(body, screen.Contains("HYDRA BODY"));
        for (int i = 0; i < 3; ++i)
        {
            string head = "ABC".Substring(i, 1);
            Assert.Equal(on[i], screen.Contains("  HEAD " + head + "\n"));
            Assert.Equal(off[i], screen.Contains("HEAD MONSTER " + head));
        }
        GameRun.Press(KeyCode.Return, 60);
        Assert.Equal("SceneMenuLose", Scene());
        Assert.Contains("THE MONSTERS WIN", GameRun.Screen());
    }

    // At hero level 10 the portal room's portal opens; the hero's Action in it starts the encounter with the boss CalcNextBoss picks.
    [Fact]
    public void ThePortalOpensAtLevelTenAndStartsTheBossFight()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        PropPortal portal = Object.FindObjectOfType<PropPortal>();
        Assert.NotNull(portal);
        AnimStateMachine states = portal.GetComponent<AnimStateMachine>();
        for (int i = 0; i < 10; ++i)
        {
            GameRun.Frames(2);
            SystemLevel.GetHeroObject().transform.position = portal.transform.position;
        }
        Assert.StartsWith("Inactive", states.GetStateName());
        for (int i = 0; i < 200 && hero.Level < 10; ++i)
        {
            hero.OnCollectXP(1);
        }
        Assert.True(hero.Level >= 10);
        for (int i = 0; i < 60 && states.GetStateName() != "ActiveInRange"; ++i)
        {
            SystemLevel.GetHeroObject().transform.position = portal.transform.position;
            GameRun.Frames(1);
        }
        Assert.Equal("ActiveInRange", states.GetStateName());
        // In range, the open portal shows its text and the hero's stats (GUIHeroStats).
        for (int i = 0; i < 5; ++i)
        {
            SystemLevel.GetHeroObject().transform.position = portal.transform.position;
            GameRun.Frames(1);
        }
        Assert.True(portal.transform.Find("TextActive").gameObject.activeSelf);
        Assert.NotNull(Object.FindObjectOfType<GUIHeroStats>());
        Assert.True(portal.OnAction(SystemLevel.GetHeroObject().GetComponent<Player>(), false));
        for (int i = 0; i < 60 && SystemLevel.GetBossEncounter().GetBoss() == null; ++i)
        {
            GameRun.Frames(10);
        }
        Assert.True(SystemLevel.GetBossEncounterActive());
        Assert.NotNull(SystemLevel.GetBossEncounter().GetBoss());
        Assert.Equal(1, SystemPlayers.GetTotalBossAttempts());
    }

    // Tab+W hands the hero each combo of each weapon in turn (SystemDebug's weapon list), named in the log; its special charges.
    [Fact]
    public void TheWeaponKeyGivesTheHeroEachWeaponComboAndItsSpecialCharges()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        Weapon weapon = Singleton<SystemDebug>.Get.m_weaponList[0];
        TabWith(KeyCode.W);
        Assert.Same(weapon.m_combos[0], hero.GameData.GetWeaponData().m_combo);
        TabWith(KeyCode.W);
        Assert.Same(weapon.m_combos[1], hero.GameData.GetWeaponData().m_combo);
        Assert.Contains("Weapon: ", GameRun.Log.ToString());
        // Its special charges over the special's time.
        Player player = SystemLevel.GetHeroObject().GetComponent<Player>();
        Assert.Same(weapon.m_specialAttacks[0], hero.GameData.GetWeaponData().m_specialAttack);
        Assert.Equal(weapon.m_specialAttacks[0].m_chargeTime, player.GetSpecialChargeTime());
        float charge = player.GetSpecialChargeTimer();
        GameRun.Frames(30);
        Assert.True(player.GetSpecialChargeTimer() > charge);
    }

    // The hero's kills in quick succession show the kill-streak title.
    [Fact]
    public void HeroKillsInARowShowAKillStreak()
    {
        Match();
        for (int i = 0; i < 400 && !GameRun.Screen().Contains("Streak"); ++i)
        {
            GameRun.Frames(10);
        }
        Assert.Matches("[0-9]+x Streak", GameRun.Screen());
    }

    // Tab+W steps the hero through the debug weapons to the Axe; its blows carry its status: the monster hit is poisoned and
    // loses health as the poison ticks.
    [Fact]
    public void TheHerosWeaponPoisonsTheMonsterItHits()
    {
        Match();
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        for (int i = 0; i < 6 && hero.GameData.GetWeaponData().m_weapon.m_weaponName != "Axe"; ++i)
        {
            TabWith(KeyCode.W);
        }
        WeaponData axe = hero.GameData.GetWeaponData();
        Assert.Equal("Axe", axe.m_weapon.m_weaponName);
        Assert.NotNull(axe.m_status);
        Assert.Equal("Poisoned", axe.m_status.m_class);
        // Tab+M turns the first player who is not the hero into the next debug monster, until it is the brute (the same keys
        // show the menu's test prompt, closed with Return).
        GameObject monster = null;
        for (int i = 0; i < 6 && monster == null; ++i)
        {
            TabWith(KeyCode.M);
            for (int j = 0; j < 5 && SystemTime.Paused; ++j)
            {
                GameRun.Press(KeyCode.Return, 10);
            }
            monster = System.Array.Find(Object.FindObjectsOfType<Player>(), p => p.name.StartsWith("DeityOneBrute") && p.GetComponent<Health>().IsAlive())?.gameObject;
        }
        Assert.NotNull(monster);
        // The hero's bot stands still, so that its own blows do not kill the monster first.
        GameObject heroObject = SystemLevel.GetHeroObject();
        heroObject.GetComponent<BotHero>().enabled = false;
        GameRun.Frames(40);
        Health health = monster.GetComponent<Health>();
        DamageInfo info = new DamageInfo(0.5f, 0f, 0f, Vector2.right, new DamageSource(heroObject, heroObject, hero));
        info.m_victim = monster;
        info.m_status = axe.m_status;
        Assert.True(health.Damage(info, true));
        GameRun.Frames(2);
        Assert.True(monster.GetComponent<Player>().GetStatusManager().GetHasStatusWithClass("Poisoned"));
        // A status that the next hit takes off is not taken off by the hit that brings it.
        Status fragile = Object.Instantiate(axe.m_status);
        fragile.m_class = "Fragile";
        fragile.m_removeOnDamaged = true;
        DamageInfo touch = new DamageInfo(0f, 0f, 0f, Vector2.right, new DamageSource(heroObject, heroObject, hero));
        touch.m_victim = monster;
        touch.m_status = fragile;
        Assert.True(health.Damage(touch, true));
        Assert.True(monster.GetComponent<Player>().GetStatusManager().GetHasStatusWithClass("Fragile"));
        float before = health.GetHealthCurrent();
        GameRun.Frames(150);
        Assert.True(health.GetHealthCurrent() < before);
    }
}
