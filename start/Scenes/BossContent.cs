// The start: the bosses: Constants.m_bosses and each boss prefab with what its class reads, their entry and boss rooms; the boss
// encounter's data (SystemLevel.m_bossEncounter).
using System.Collections.Generic;
using UnityEngine;

public static class BossContent
{
    // Called at the end of MatchContent.FillConstants, once the environments exist.
    public static void FillConstants(Constants constants)
    {
        constants.m_bossKillerNames = "Boss Slayer\nBoss Breaker\nBoss Hunter\nBoss Bane\nBoss Nemesis\nBoss Killer Supreme";
        constants.m_bossKillerFinalNameLevel = 10;
        s_environment = constants.m_environments[0];
        constants.m_bosses = new Boss[] { Decomposing() };
    }

    // Called from MatchContent.SystemLevelPrefab: the hero's portal animations, the boss name texts, the victory effect.
    public static void FillEncounter(BossEncounter encounter)
    {
        Build.Set(encounter, "m_playerActivatePortalAnim", Build.Clip("PlayerActivatePortal", 4));
        Build.Set(encounter, "m_playerEnterPortalAnim", Build.Clip("PlayerEnterPortal", 4));
        Build.Set(encounter, "m_playerTeleportedAnim", Build.Clip("PlayerTeleported", 4));
        Build.Set(encounter, "m_playerExitPortalAnim", Build.Clip("PlayerExitPortal", 4));
        Build.Set(encounter, "m_playerDeathAnims", new exSpriteAnimClip[] { Build.Clip("PlayerBossDeath1", 4), Build.Clip("PlayerBossDeath2", 4), Build.Clip("PlayerBossDeath3", 4) });
        Build.Set(encounter, "m_playerEnterPortalOffset", new Vector2(0, -8));
        Build.Set(encounter, "m_playerExitPortalOffset", new Vector2(0, -16));
        Build.Set(encounter, "m_bossTextPrefab", BossText("BossNameText", string.Empty));
        Build.Set(encounter, "m_bossAttemptTextPrefab", BossText("BossLastAttemptText", "LAST ATTEMPT"));
        GameObject victory = MatchContent.Effect("EffectBossKilled");
        Build.Text(Build.Child(victory, "Text"), "VICTORY");
        Build.Set(encounter, "m_bossKilledEffectPrefab", Build.Add<Effect>(victory));
    }

    static TextMesh BossText(string name, string text)
    {
        GameObject go = Build.Prefab(name);
        go.transform.position = new Vector3(0, 30, 0);
        return Build.Text(go, text);
    }

    // A boss's common data: its name, its rooms (the first two of the first environment's rooms) and where it stands.
    static T Boss<T>(string name, string displayName) where T : Boss
    {
        GameObject go = Build.Prefab(name);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        T boss = Build.Add<T>(go);
        Build.Set(boss, "m_displayName", displayName);
        List<SpawnItem> rooms = Build.Get<SpawnGroup>(s_environment, "m_roomGroup2p").m_items;
        Build.Set(boss, "m_entryRoom", rooms[0].m_object.GetComponent<Room>());
        Build.Set(boss, "m_bossRoom", rooms[1 % rooms.Count].m_object.GetComponent<Room>());
        Build.Set(boss, "m_minPlayersRequired", 1);
        Build.Set(boss, "m_heroWinPauseTime", 1f);
        Build.Set(boss, "m_heroWinRunAroundTime", 1f);
        return boss;
    }

    static Environment s_environment;

    // Decomposing: a state machine that spawns, idles and waits; it is attacked only while the hero is in its room.
    static Boss Decomposing()
    {
        BossDecomposing boss = Boss<BossDecomposing>("BossDecomposing", "- The Decomposing -");
        MenuStateMachine states = Build.Add<MenuStateMachine>(boss.gameObject);
        Build.State(states, "Wait");
        MenuState spawn = Build.State(states, "Spawn");
        spawn.m_transitionOnTime = 1f;
        spawn.m_nextState = "Idle";
        Build.State(states, "Idle");
        Build.State(states, "Dead");
        Build.State(states, "Win");
        return boss;
    }
}
