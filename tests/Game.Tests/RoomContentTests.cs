using System.Collections.Generic;
using UnityEngine;
using Xunit;

// What a level's rooms and monsters hold beyond the plain ones: door locks, the fodder spawner, the crosshair trap, the first
// deity's poison patch, shield and thieving blows; the store the hero's bot leaves. Each after level 1's hero battle.
public class RoomContentTests
{
    static Room StartLevel()
    {
        MatchTests.StartMatch();
        MatchTests.Until(() => SystemLevel.GetHeroBattleActive(), 300);
        MatchTests.Until(() => !SystemLevel.GetHeroBattleActive() && SystemLevel.GetHeroObject() != null, 2600);
        return SystemLevel.GetCurrentRoom();
    }

    static Player Ghost()
    {
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            if (!player.IsHero && player.GameObject != null && player.GameObject.GetComponent<Ghost>() != null)
            {
                return player.GameObject.GetComponent<Player>();
            }
        }
        return null;
    }

    static GameObject Spawn(GameObject prefab, Vector2 position, GameObject owner)
    {
        GameObject go = ExtentionsMethodsPool.Spawn(prefab, (Vector3)position);
        go.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(go, owner, owner.GetComponent<Player>().GetPlayerData()), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    static GameObject Effect(GameObject monster, int id)
    {
        return Build.Get<List<DamageEffectData>>(monster.GetComponent<Player>(), "m_attackDamageEffects")[id].m_object;
    }

    // The environment's lock encounter places its locks in a room and shuts its doors; the lever is pulled, the crystal
    // broken by the hero's blows, the plate stood on, and the doors open.
    [Fact]
    public void EachDoorLockHoldsTheRoomUntilOpenedItsWay()
    {
        Room room = StartLevel();
        GameObject hero = SystemLevel.GetHeroObject();
        DoorLockEncounter encounter = Constants.Get.m_environments[0].GetLocks().m_items[0].m_object.GetComponent<DoorLockEncounter>();
        SpawnGroup locks = Build.Get<SpawnGroup>(encounter, "m_smashableLockPrefabs");
        foreach (SpawnItem item in locks.m_items)
        {
            Assert.NotNull(room.SpawnInRoom(item.m_object));
        }
        GameRun.Frames(5);
        Assert.True(room.GetDoorsLocked());

        PropDoorLockActionable lever = room.GetComponentInChildren<PropDoorLockActionable>();
        PropDoorLockBreakable crystal = room.GetComponentInChildren<PropDoorLockBreakable>();
        PropDoorLockPlate plate = room.GetComponentInChildren<PropDoorLockPlate>();
        for (int i = 0; i < 60 && lever.GetComponent<AnimStateMachine>().GetStateName() != "Active"; ++i)
        {
            GameRun.Frames(1);
        }
        Assert.True(lever.GetComponent<PropActionable>().OnAction(hero.GetComponent<Player>(), false));
        GameRun.Frames(10);
        Assert.False(lever.GetLocked());

        for (int i = 0; i < 40 && crystal.GetLocked(); ++i)
        {
            DamageInfo blow = new DamageInfo(1, 0f, 0f, Vector2.right, new DamageSource(hero, hero, SystemLevel.GetHeroPlayerData()));
            blow.m_victim = crystal.gameObject;
            crystal.GetComponent<Health>().Damage(blow, false);
            GameRun.Frames(5);
        }
        Assert.False(crystal.GetLocked());

        Assert.True(plate.GetLocked());
        hero.transform.position = plate.transform.position;
        GameRun.Frames(3);
        Assert.False(plate.GetLocked());
        Assert.False(room.GetDoorsLocked());
    }

    // In reach of the lever, the hero has its prompt over it: PULL.
    [Fact]
    public void TheHeroAtTheLeverSeesPull()
    {
        Room room = StartLevel();
        GameObject hero = SystemLevel.GetHeroObject();
        hero.GetComponent<BotHero>().enabled = false;
        DoorLockEncounter encounter = Constants.Get.m_environments[0].GetLocks().m_items[0].m_object.GetComponent<DoorLockEncounter>();
        GameObject lever = room.SpawnInRoom(Build.Get<SpawnGroup>(encounter, "m_smashableLockPrefabs").m_items[0].m_object);
        // The lever turns on in its own time; the hero is held at it.
        for (int i = 0; i < 60 && !GameRun.Screen().Contains("PULL"); ++i)
        {
            hero.transform.position = lever.transform.position;
            GameRun.Frames(1);
        }
        Assert.Contains("PULL", GameRun.Screen());
    }

    // A ghost at a fodder spawner summons a fodder monster of its own.
    [Fact]
    public void AGhostSummonsAMonsterAtAFodderSpawner()
    {
        Room room = StartLevel();
        Player ghost = Ghost();
        PropFodderSpawner spawner = room.SpawnInRoom(Constants.Get.m_environments[0].GetPropsLarge().m_items[1].m_object).GetComponent<PropFodderSpawner>();
        GameRun.Frames(1);
        int monsters = Object.FindObjectsOfType<PlayerAI>().Length;
        for (int i = 0; i < 10 && !spawner.OnAction(ghost, false); ++i)
        {
            GameRun.Frames(1);
        }
        GameRun.Frames(2);
        Assert.Equal(monsters + 1, Object.FindObjectsOfType<PlayerAI>().Length);
    }

    // A ghost's bot in a crosshair trap moves the crosshair to the hero and fires: the shot strikes the hero.
    [Fact]
    public void AGhostAimsACrosshairTrapAndFiresIt()
    {
        Room room = StartLevel();
        Player ghost = Ghost();
        // The hero's bot stays where it is, in the trap's room.
        SystemLevel.GetHeroObject().GetComponent<BotHero>().enabled = false;
        Health hero = SystemLevel.GetHeroObject().GetComponent<Health>();
        float health = hero.GetHealthCurrent();
        PropTrapAimCrosshair trap = room.SpawnInRoom(Constants.Get.m_environments[0].GetTraps().m_items[1].m_object).GetComponent<PropTrapAimCrosshair>();
        GameRun.Frames(1);
        MatchTests.Until(() => trap.OnAction(ghost, false), 120);
        Assert.True(trap.GetInhabited());
        Vector2 aim = trap.GetAttackSpawnNode(-1);
        for (int i = 0; i < 600 && !trap.GetAttacking(); ++i)
        {
            GameRun.Frames(1);
        }
        Assert.True(trap.GetAttacking());
        Assert.NotEqual(aim, trap.GetAttackSpawnNode(-1));
        MatchTests.Until(() => hero.GetHealthCurrent() < health, 600);
        Assert.True(hero.GetHealthCurrent() < health);

        // The ghost leaves for a second trap; the first, disabled after that, leaves it there.
        trap.DisableAction();
        PropTrap other = room.SpawnInRoom(Constants.Get.m_environments[0].GetTraps().m_items[1].m_object).GetComponent<PropTrap>();
        GameRun.Frames(1);
        MatchTests.Until(() => other.OnAction(ghost, false), 120);
        Assert.True(ghost.IsInProp());
        trap.DisableAction();
        Assert.True(ghost.IsInProp());
    }

    // The archer's special leaves a patch of poison: the hero standing in it is poisoned.
    [Fact]
    public void TheHeroStandingInAPoisonPatchIsPoisoned()
    {
        StartLevel();
        GameObject hero = SystemLevel.GetHeroObject();
        GameObject archer = MatchPlayers.StartingMonsters("Deity One")[1];
        GameObject patch = Spawn(Effect(archer, 1), hero.transform.position, Ghost().gameObject);
        Assert.NotNull(patch.GetComponent<StatusZone>());
        GameRun.Frames(3);
        Assert.True(hero.GetComponent<Player>().GetStatusManager().GetHasStatusWithClass("Poisoned"));
    }

    // The brute's shield stops a blow aimed through it: the body behind it takes no damage.
    [Fact]
    public void AShieldStopsABlow()
    {
        StartLevel();
        GameObject hero = SystemLevel.GetHeroObject();
        Player ghost = Ghost();
        Vector2 at = SystemLevel.GetCurrentRoom().transform.position;
        // The hero's bot stays still, and the shielded body too.
        hero.GetComponent<BotHero>().enabled = false;
        GameObject brute = MatchPlayers.StartingMonsters("Deity One")[2];
        GameObject target = ExtentionsMethodsPool.Spawn(brute, (Vector3)at);
        target.GetComponent<Player>().InitAsAI(ghost.gameObject);
        GameRun.Frames(40);
        target.GetComponent<Rigidbody>().isKinematic = true;
        target.transform.position = at;
        Spawn(Effect(brute, 1), at - Vector2.right * 6, target);
        // The hero strikes from beyond the shield; its blow lands past it, as a real blow does.
        hero.transform.position = at - Vector2.right * 12;
        DamageEffect blow = Spawn(Effect(hero, 0), at - Vector2.right * 3, hero).GetComponent<DamageEffect>();
        blow.AnimDamageOn();
        float health = target.GetComponent<Health>().GetHealthCurrent();
        GameRun.Frames(3);
        Assert.Equal(health, target.GetComponent<Health>().GetHealthCurrent());
    }

    // The grunt's blow knocks gold out of the hero: it loses gold and the gold lies on the floor.
    [Fact]
    public void AGruntsBlowKnocksGoldOutOfTheHero()
    {
        StartLevel();
        GameObject hero = SystemLevel.GetHeroObject();
        PlayerData heroData = SystemLevel.GetHeroPlayerData();
        heroData.OnGoldCollected(10);
        float gold = heroData.Gold;
        GameObject grunt = MatchPlayers.StartingMonsters("Deity One")[0];
        Spawn(Effect(grunt, 0), hero.transform.position, Ghost().gameObject).GetComponent<DamageEffect>().AnimDamageOn();
        GameRun.Frames(3);
        Assert.True(heroData.Gold < gold);
        Assert.NotEmpty(System.Array.FindAll(Object.FindObjectsOfType<Pickup>(), p => p.name.StartsWith("PickupGoldDropped")));
    }

    // The hero's bot in the store buys what it can afford and leaves.
    [Fact]
    public void TheHerosBotLeavesTheStore()
    {
        Room room = StartLevel();
        SystemLevel.GetHeroPlayerData().OnGoldCollected(45);
        Room store = room.FindPowerupRoom();
        SystemLevel.GetHeroObject().transform.position = store.transform.position;
        Singleton<SystemLevel>.Get.OnTeleportToRoom(store);
        GameRun.Frames(30);
        Assert.Same(store, SystemLevel.GetCurrentRoom());
        MatchTests.Until(() => SystemLevel.GetCurrentRoom() != store, 3000);
        Assert.NotSame(store, SystemLevel.GetCurrentRoom());
    }
}
