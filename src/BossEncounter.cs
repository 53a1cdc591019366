/*
 * Runs one boss fight as a chain of coroutines hosted on the SystemLevel singleton, because this
 * plain class cannot run coroutines itself. Start picks the boss prefab and launches the portal
 * sequence, which animates the hero into the portal and calls BeginEncounter to build an entry
 * room and a boss room at a distant world offset. It then teleports the hero there and replaces
 * missing players with ghosts and boss-only bots. Update must be driven from outside; it watches
 * for the current room becoming the boss room and tells the boss when the hero enters or leaves.
 * OnHeroKilled and OnBossKilled branch into a respawn sequence, a final-defeat sequence or a
 * victory sequence; the last two end by saving all users and loading a scene. The kill handlers
 * and effect coroutines read m_boss and m_bossRoom, so they expect BeginEncounter to have run
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Not a MonoBehaviour, so Unity never calls its Update on its own, and its serialized settings are
/// edited inside whatever component holds an instance.
/// </summary>
[Serializable]
public class BossEncounter
{
    /// <summary>
    /// Clips are added to the hero's exSpriteAnimation just before each is played by name, so they
    /// need not already be on the hero prefab.
    /// </summary>
    [SerializeField] private exSpriteAnimClip m_playerActivatePortalAnim = null;
    [SerializeField] private exSpriteAnimClip m_playerEnterPortalAnim = null;
    [SerializeField] private exSpriteAnimClip m_playerTeleportedAnim = null;

    /// <summary>
    /// Indexed by how many attempts have been used, after adjusting for a lowered attempt limit.
    /// The death sequences play the last non-null entry among the first N, and they stop scanning
    /// at the first null entry.
    /// </summary>
    [SerializeField] private exSpriteAnimClip[] m_playerDeathAnims = null;

    [SerializeField] private exSpriteAnimClip m_playerExitPortalAnim = null;

    /// <summary>
    /// Added to the portal position when the hero is placed in front of it. Its X is negated when
    /// the hero starts at or to the right of the portal, so the hero stands on the side they came
    /// from.
    /// </summary>
    [SerializeField] private Vector2 m_playerEnterPortalOffset = Vector2.zero;
    /// <summary>
    /// Added unmirrored when the hero respawns. After two frames its X is negated if the spawned
    /// hero faces left.
    /// </summary>
    [SerializeField] private Vector2 m_playerExitPortalOffset = Vector2.zero;

    [SerializeField] private TextMesh m_bossTextPrefab = null;
    [SerializeField] private TextMesh m_bossAttemptTextPrefab = null;
    /// <summary>
    /// Used only as the absolute spawn position of the boss-killed effect.
    /// </summary>
    [SerializeField] private Vector2 m_bossTextOffset = Vector2.zero;

    /// <summary>
    /// The entry room spawns at this XY with Z set to 100, and the hero is moved to this value plus
    /// the boss's player entry offset. For example, (500,500) plus (2,1) puts the hero at
    /// (502,501).
    /// </summary>
    [SerializeField] private Vector2 m_worldOffset = new Vector2(500, 500);

    [SerializeField] private Effect m_bossKilledEffectPrefab = null;

    /// <summary>
    /// The hero's position just before the teleport; it is the respawn point when there is no
    /// portal.
    /// </summary>
    private Vector2 m_teleportPosition = Vector2.zero;

    /// <summary>
    /// Set true only after the portal sequence has moved the hero into the encounter. Cleared at
    /// the end of a non-final death sequence; the victory path leaves it set.
    /// </summary>
    private bool m_encounterActive = false;

    /// <summary>
    /// Prefab chosen in Start; its display name, room prefabs and props drive BeginEncounter, and
    /// its scene name is loaded on defeat.
    /// </summary>
    private Boss m_prefabBoss = null;

    /// <summary>
    /// Room the hero was in when Start ran; a non-final death teleports the hero back to it.
    /// </summary>
    private Room m_teleportRoom = null;

    private Room m_bossRoom = null;

    /// <summary>
    /// True once Update has seen the hero arrive in the boss room and has called OnEnterBossRoom.
    /// </summary>
    private bool m_inBossRoom = false;

    /// <summary>
    /// Set by OnHeroKilled and cleared only when a later portal sequence starts a new encounter. It
    /// blocks the victory path and the boss-exit notification.
    /// </summary>
    private bool m_heroKilled = false;

    /// <summary>
    /// Guards OnBossKilled so the victory sequence starts at most once.
    /// </summary>
    private bool m_bossKilled = false;

    /// <summary>
    /// A null portal switches the portal sequence into its fast mode, which skips every timed wait
    /// and portal message.
    /// </summary>
    private GameObject m_portal = null;

    private Boss m_boss = null;

    /// <summary>
    /// Encounter rooms are added each time BeginEncounter runs and are despawned when the hero dies
    /// without losing the game.
    /// </summary>
    private List<GameObject> m_destroyOnEncounterEnd = new List<GameObject>();

    /// <summary>
    /// Invoked at the end of BeginEncounter, after the hero is teleported and the other players are
    /// swapped for ghosts.
    /// </summary>
    public Action CallbackOnBossEncounterStart = null;
    /// <summary>
    /// Invoked from Update in the same frame that m_boss.OnEnterBossRoom is called.
    /// </summary>
    public Action CallbackOnBossRoomEntered = null;

    public Boss GetBoss() { return m_boss; }

    public bool GetInBossRoom() { return m_inBossRoom; }

    /// <summary>
    /// Null portal and null boss: fast sequence, with the boss picked from the active player count.
    /// </summary>
    public void Start(Room currentRoom) { Start(currentRoom, null, null); }

    public void Start(Room currentRoom, GameObject portal) { Start(currentRoom, portal, null); }

    /// <summary>
    /// The boss prefab is fixed here, before the coroutine starts, because BeginEncounter and the
    /// text display read it later.
    /// </summary>
    public void Start(Room currentRoom, GameObject portal, Boss boss)
    {
        m_prefabBoss = boss;
        if (m_prefabBoss == null)
        {
            // With no boss given, SystemGame chooses one from the number of active players.
            m_prefabBoss = SystemGame.CalcNextBoss(SystemPlayers.GetNumActivePlayers());
        }

        // Resets every player's boss status by assigning a fresh BitMask before the encounter
        // starts.
        SystemPlayers.SetBossStatusMask(new BitMask());

        m_teleportRoom = currentRoom;
        // Started on SystemLevel; the coroutine runs synchronously up to its first yield, so the
        // hero receives MsgEnterPortal during this call.
        Singleton<SystemLevel>.Get.StartCoroutine(CoroutinePortalSequence(portal));
    }

    /// <summary>
    /// Returns at once until the portal sequence has set the encounter active, and also whenever
    /// there is no current room.
    /// </summary>
    public void Update()
    {
        if (GetActive() == false || SystemLevel.GetCurrentRoom() == null) { return; }

        // Once we get to the room, call OnEnterBossRoom
        if (m_inBossRoom == false)
        {
            if (SystemLevel.GetCurrentRoom() == m_bossRoom)
            {
                // Bosses that want to wait stay dormant until the whole boss room is in view;
                // others wake as soon as the room becomes current.
                if (m_boss.GetWaitUntilFullyInRoom() == false ||
                    m_bossRoom.IsFullyInRoom() == true)
                {
                    m_inBossRoom = true;
                    m_boss.OnEnterBossRoom();

                    if (CallbackOnBossRoomEntered != null) { CallbackOnBossRoomEntered(); }
                }
            }
        }
        else if (SystemLevel.GetCurrentRoom() != m_bossRoom)
        {
            // Don't call if hero's dead already
            if (m_boss != null && m_heroKilled == false)
            {
                // Skipped after a hero death because the death sequences have already handled the
                // boss, and a respawn teleports the hero out of the room.
                m_boss.OnExitBossRoom();
            }

            m_inBossRoom = false;

            // The "boss" flicker focus is cleared only on a voluntary exit; after a death the
            // death sequence takes over the screen.
            if (m_heroKilled == false) { Singleton<SystemLevel>.Get.ClearFlickerFocusPoint("boss"); }
        }
    }

    /// <summary>
    /// Stays true after a failed attempt, because m_heroKilled is not cleared when the respawn
    /// sequence ends the encounter.
    /// </summary>
    public bool GetEncounterAttempted() { return m_encounterActive || m_heroKilled; }

    public bool GetActive() { return m_encounterActive; }

    /// <summary>
    /// Requires m_boss, so it must not be called before BeginEncounter has run.
    /// </summary>
    public void OnHeroKilled(Player killed, DamageInfo damage)
    {
        m_boss.OnHeroKilled(killed, damage);

        m_heroKilled = true;

        // Show all players
        Singleton<SystemPlayers>.Get.OnEncounterEnded();

        // Reaching the allowed count ends the game. For example, with 3 attempts allowed and 3
        // used the final sequence runs; with 2 used the hero respawns at the portal.
        if (SystemPlayers.GetTotalBossAttempts() >= SystemMenu.GetBossAttemptsAllowed())
        {
            Singleton<SystemLevel>.Get.StartCoroutine(CoroutineHeroKilledFinalSequence(killed, damage));
        }
        else
        {
            Singleton<SystemLevel>.Get.StartCoroutine(CoroutineHeroKilledSequence(killed, damage));
        }
    }

    public void OnBossKilled()
    {
        // A boss death after the hero has died is ignored, so a mutual kill counts as a loss.
        if (m_bossKilled == false && m_heroKilled == false)
        {
            // Make hero invincible
            if (SystemLevel.GetHeroObject() != null)
            {
                // Keeps the hero from dying to leftover damage while the victory sequence plays.
                SystemLevel.GetHeroObject().GetComponent<Health>().StartInvincibility("bossdead");
            }

            Singleton<SystemLevel>.Get.StartCoroutine(CoroutineBossKilledSequence());

            m_bossKilled = true;
        }
    }

    /// <summary>
    /// If hero data or the hero object is missing, nothing runs and the encounter is never set
    /// active.
    /// </summary>
    private IEnumerator CoroutinePortalSequence(GameObject portal)
    {
        if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroObject() != null)
        {
            m_portal = portal;
            // With no portal, the hero is neither moved nor timed through the portal animations;
            // only the clip plays and the encounter is built at once.
            bool debugFastSequence = m_portal == null;

            // Hero
            GameObject hero = SystemLevel.GetHeroObject();
            exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();

            // Delegate
            SystemLevel.GetHeroPlayerData().OnBossEncounterStarted();

            // Determine if we are still allowed another boss attempt or we have lost
            int bossAttemptsRemaining = SystemMenu.GetBossAttemptsAllowed() - SystemPlayers.GetTotalBossAttempts();

            SystemLevel.GetGUI().ShowHeroStats();

            // Play "StartTeleport" animation (MsgEnterPortal message will disable rendering)
            SystemLevel.GetHeroObject().SendMessage("MsgEnterPortal", SendMessageOptions.RequireReceiver);

            if (debugFastSequence == false)
            {
                // Reposition hero (but keep Z the same)
                Vector3 heroScaleX = (hero.transform.position.x < m_portal.transform.position.x) ? Vector3.one : new Vector3(-1, 1, 1);
                Vector3 offsetFlipped = m_playerEnterPortalOffset;
                offsetFlipped.Scale(heroScaleX);

                hero.transform.position = m_portal.transform.position + offsetFlipped;
                hero.transform.localScale = heroScaleX;
            }

            // "PlayerActivatePortal" anim
            heroAnim.AddAnimation(m_playerActivatePortalAnim);
            heroAnim.Play(m_playerActivatePortalAnim.name);

            // Wait
            if (debugFastSequence == false)
            {
                // These waits, and the ones below, give the activate and enter animations time to
                // play before the next step.
                yield return Wait.ForTime(0.8f);

                // Begin portal animation
                m_portal.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "OpenPortal");
                m_portal.SendMessage("MsgMeltStones");
            }

            // Stop music
            SystemAudio.StopMusic(1.0f);

            if (debugFastSequence == false)
            {
                // Wait
                yield return Wait.ForTime(1.7f);

                // "PlayerEnterPortal" animation
                heroAnim.AddAnimation(m_playerEnterPortalAnim);
                heroAnim.Play(m_playerEnterPortalAnim.name);

                // Delay
                yield return Wait.ForTime(1.2f);

                // Remove the portal if this is our last attempt
                if (bossAttemptsRemaining == 0)
                {
                    m_portal.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "DestroyPortal");
                    yield return Wait.ForTime(3.0f);
                }

                // Flicker completely
                Singleton<SystemLevel>.Get.FlickerDespawn();

                // Out of sight after a short delay
                yield return Wait.ForTime(1.0f);
            }

            // Enable active boss encounter flag
            m_encounterActive = true;
            // Set before BeginEncounter so that Update starts tracking the boss room in the same
            // frame the hero is teleported.
            m_heroKilled = false;

            // Construct everything
            BeginEncounter();

            // Reposition flicker focus
            Singleton<SystemLevel>.Get.FlickerReposition();

            // Delay before flickering back in
            yield return Wait.ForEndOfFrame();

            // Reposition flicker focus
            Singleton<SystemLevel>.Get.FlickerReposition();

            // Show boss name
            GameObject bossTextObj = null;
            GameObject bossText2Obj = null;
            if (m_bossTextPrefab != null)
            {
                bossTextObj = m_bossTextPrefab.gameObject.Spawn();
                // The name comes from the prefab, because the spawned boss is only reached through
                // m_boss.
                bossTextObj.GetComponent<TextMesh>().text = m_prefabBoss.GetDisplayName();
            }

            // Wait extra frame before playing music (important for title screen flicker)
            if (debugFastSequence == false)
            {
                yield return Wait.ForTime(0.05f);
            }

            // Play boss music
            SystemMain.PlayMusic(Singleton<Constants>.Get.m_musicBossLeadIn, 0.1f);

            if (debugFastSequence == false)
            {
                // Teleport effect
                yield return Wait.ForTime(0.3f);

                Singleton<SystemLevel>.Get.FlickerSpawn();

                // Wait for flicker to fade in
                yield return Wait.ForTime(0.45f);
            }

            // "PlayerTeleported" animation
            heroAnim.AddAnimation(m_playerTeleportedAnim);
            heroAnim.Play(m_playerTeleportedAnim.name);

            if (debugFastSequence == false)
            {

                // Delay
                yield return Wait.ForTime(1.0f);
            }

            if (bossTextObj != null) { bossTextObj.Despawn(); }

            if (debugFastSequence == false)
            {
                yield return Wait.ForTime(1.0f);

                // Show attempt left text
                if (m_bossAttemptTextPrefab != null && bossAttemptsRemaining == 0)
                {
                    bossText2Obj = m_bossAttemptTextPrefab.gameObject.Spawn();
                }

                // Wait for anim to stop
                do { yield return Wait.ForEndOfFrame(); } while (heroAnim.IsPlaying(m_playerTeleportedAnim.name));
            }

            // Show graphics
            SystemLevel.GetHeroObject().SendMessage("MsgExitPortal", SendMessageOptions.RequireReceiver);

            // Assign bots to inactive players and spawn ghosts
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
            {
                PlayerData playerData = SystemPlayers.GetPlayer(i);

                if (playerData.IsActive == false)
                {
                    Singleton<SystemPlayers>.Get.AssignBotBossOnly(i);

                    // Spawn ghost (based off last local position)
                    Singleton<SystemLevel>.Get.SpawnGhost(playerData, null, 0);
                }
            }

            // Delay
            yield return Wait.ForTime(3.5f);

            // Despawn second boss text
            if (bossText2Obj != null) { bossText2Obj.Despawn(); }
        }
    }

    /// <summary>
    /// Builds both rooms near m_worldOffset, disconnected from the level. Precondition: the boss
    /// prefab's entry room must have a door from which MapGenerator can attach the boss room.
    /// </summary>
    private void BeginEncounter()
    {
        // Boss entry room
        Room bossEntryRoom = null;
        GameObject bossEntryRoomObject = m_prefabBoss.GetEntryRoomPrefab().gameObject.Spawn(m_worldOffset.WithZ(100));
        bossEntryRoom = bossEntryRoomObject.GetComponent<Room>();

        // Boss room
        m_bossRoom = null;

        // Tries each entry-room door in order and keeps the first boss room that MapGenerator
        // manages to place.
        foreach (DoorData doorEntry in bossEntryRoom.m_doors)
        {
            m_bossRoom = SystemLevel.MapGenerator.SpawnFromDoor(m_prefabBoss.GetBossRoomPrefab(), bossEntryRoom, doorEntry);

            if (m_bossRoom != null)
                break;

        }



        // Walls are built while the door data is still set, and the door objects are despawned
        // just after.
        bossEntryRoom.BuildWalls();
        m_bossRoom.BuildWalls();

        m_destroyOnEncounterEnd.Add(bossEntryRoom.gameObject);
        m_destroyOnEncounterEnd.Add(m_bossRoom.gameObject);

        // Despawn doors
        foreach (DoorData doorEntry in bossEntryRoom.m_doors)
        {
            if (doorEntry.m_doorObject != null) doorEntry.m_doorObject.gameObject.Despawn();
            doorEntry.m_doorObject = null;
        }

        foreach (DoorData doorEntry in m_bossRoom.m_doors)
        {
            if (doorEntry.m_doorObject != null) doorEntry.m_doorObject.gameObject.Despawn();
            doorEntry.m_doorObject = null;
        }

        // Spawn boss in boss room
        GameObject bossObject = m_bossRoom.SpawnInRoom(m_prefabBoss.gameObject, (Vector2)m_bossRoom.transform.position + m_prefabBoss.GetBossPosition());

        // Spawn boss room props
        if (m_prefabBoss.GetBossRoomProps() != null)
        {
            m_bossRoom.SpawnProps(m_prefabBoss.GetBossRoomProps(), m_prefabBoss.GetBossRoomProps().GetNumToSpawn());
        }

        // Both rooms are marked as having content once their props are placed.
        m_bossRoom.m_hasContent = true;

        // Place props in entry room
        if (m_prefabBoss.GetEntryRoomProps() != null)
        {
            bossEntryRoom.SpawnProps(m_prefabBoss.GetEntryRoomProps(), m_prefabBoss.GetEntryRoomProps().GetNumToSpawn());
        }

        bossEntryRoom.m_hasContent = true;

        // Assign boss
        m_boss = bossObject.GetComponent<Boss>();

        // Teleport hero
        m_teleportPosition = (Vector2)SystemLevel.GetHeroObject().transform.position;
        SystemLevel.GetHeroObject().transform.position = (m_worldOffset + m_prefabBoss.GetPlayerEntryRoomOffset());

        // On teleport
        Singleton<SystemLevel>.Get.OnTeleportToRoom(bossEntryRoom);

        // Remove all non-hero players (which we will have to respawn later)
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
        {
            PlayerData pd = SystemPlayers.GetPlayer(i);

            if (pd.IsHero == false && pd.GameObject != null)
            {
                pd.GameObject.Despawn();
                Singleton<SystemLevel>.Get.SpawnGhost(pd, null, 0);
            }
        }

        // Delegate
        if (CallbackOnBossEncounterStart != null) { CallbackOnBossEncounterStart(); }
    }

    /// <summary>
    /// Defeat path with no attempts left; it ends by loading the boss's unleashed scene through
    /// SaveAndQuit(false).
    /// </summary>
    private IEnumerator CoroutineHeroKilledFinalSequence(Player hero, DamageInfo damage)
    {
        PlayerData heroPlayerData = hero.GetPlayerData();
        // Captured before the first yield, so it reflects the attempt count at the moment of
        // death.
        int bossAttempts = SystemPlayers.GetTotalBossAttempts();

        yield return Wait.ForEndOfFrame();

        // Show boss win effect
        Singleton<SystemLevel>.Get.StartCoroutine(CoroutineSpawnBossWinEffect());

        // Stop music
        SystemAudio.StopMusic(0.1f);

        // Disable GUI
        SystemLevel.GetGUI().Hide("Boss");

        // Hide - but don't destroy - the players who did get killed
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
        {
            PlayerData playerData = SystemPlayers.GetPlayer(i);

            // Dead non-hero players are hidden, but their data stays so the end screen can still
            // use it.
            if (playerData.IsAlive == false && playerData.GameObject != null && playerData != heroPlayerData)
            {
                playerData.GameObject.Despawn();
            }
        }

        // Unassign boss only bots
        Singleton<SystemPlayers>.Get.UnassignBossOnlyBots();

        // Play hero death anim
        hero.SendMessage("MsgEnterPortal", SendMessageOptions.RequireReceiver);
        exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();
        exSpriteAnimClip heroDeathAnimClip = null;

        // Special case: If the boss difficulty was decreased, we need to increase it by how much it was decremented
        bossAttempts = bossAttempts + (Constants.BOSS_ATTEMPTS_ALLOWED - SystemMenu.GetBossAttemptsAllowed());

        // Find death message with hero's current number of attempts
        for (int i = 0; i < bossAttempts && i < m_playerDeathAnims.Length && m_playerDeathAnims[i] != null; i++)
        {
            heroDeathAnimClip = m_playerDeathAnims[i];
        }

        if (heroDeathAnimClip != null)
        {
            heroAnim.AddAnimation(heroDeathAnimClip);
            heroAnim.Play(heroDeathAnimClip.name);
        }

        // Wait for hero death anim to complete
        do { yield return Wait.ForEndOfFrame(); } while (heroAnim.IsPlaying(heroDeathAnimClip.name));

        // Delay
        yield return Wait.ForTime(5.8f);

        // Play game over music
        SystemMain.PlayMusic(Singleton<Constants>.Get.m_musicLose, 0.0f);

        yield return Wait.ForEndOfFrame();

        // Save and quit
        yield return SaveAndQuit(false);
    }

    /// <summary>
    /// Defeat path with attempts left; it respawns a fresh hero at the portal and tears down the
    /// encounter rooms.
    /// </summary>
    private IEnumerator CoroutineHeroKilledSequence(Player hero, DamageInfo damage)
    {
        yield return Wait.ForEndOfFrame();

        PlayerData heroPD = hero.GetPlayerData();
        int dif = SystemPlayers.GetTotalBossAttempts();

        // Disable GUI
        SystemLevel.GetGUI().Hide("Boss");

        // Hide the players who did get killed
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
        {
            PlayerData playerData = SystemPlayers.GetPlayer(i);

            if (playerData.IsAlive == false && playerData.GameObject != null && playerData != heroPD)
            {
                playerData.GameObject.Despawn();
            }
        }

        // Unassign boss only bots
        Singleton<SystemPlayers>.Get.UnassignBossOnlyBots();

        // Play hero death anim
        hero.SendMessage("MsgEnterPortal", SendMessageOptions.RequireReceiver);
        exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();

        // Play hero death anim
        exSpriteAnimClip heroDeathAnim = null;

        // Special case: If the boss difficulty was decreased, we need to increase it by how much it was decremented
        dif = dif + (Constants.BOSS_ATTEMPTS_ALLOWED - SystemMenu.GetBossAttemptsAllowed());

        // Death messages
        for (int i = 0; i < dif && i < m_playerDeathAnims.Length && m_playerDeathAnims[i] != null; i++)
        {
            heroDeathAnim = m_playerDeathAnims[i];
        }

        // Play first death message immediately
        if (heroDeathAnim != null)
        {
            heroAnim.AddAnimation(heroDeathAnim);
            heroAnim.Play(heroDeathAnim.name);
        }

        // Stop music
        SystemAudio.StopMusic(3.0f);


        // Wait for anim to stop
        do { yield return Wait.ForEndOfFrame(); } while (heroAnim != null && heroDeathAnim != null && heroAnim.IsPlaying(heroDeathAnim.name));

        // Delay
        yield return Wait.ForTime(0.25f);

        // Spawn hero
        if (heroPD == null && SystemDebug.ErrorsEnabled)
        {
            Debug.LogError("Can't create hero again - Hero player data is null");
        }

        // Falls back to the pre-teleport position, and the portal position plus the exit offset
        // replaces it when a portal exists.
        Vector3 heroPos = (Vector3)m_teleportPosition;

        if (m_portal != null)
        {
            Vector3 offsetFlipped = m_playerExitPortalOffset;
            heroPos = m_portal.transform.position + offsetFlipped;
        }

        // Spawn hero
        GameObject heroObj = ExtentionsMethodsPool.SpawnBegin(SystemLevel.GetPrefabHero(), heroPos, Quaternion.identity);
        heroObj.GetComponent<Player>().InitAsPlayer(heroPD);

        // Show GUI
        SystemLevel.GetGUI().Show("BossPermanant");
        // Hero stats stay hidden unless the death happened inside the boss room.
        if (m_inBossRoom == false) { SystemLevel.GetGUI().HideHeroStats(); }

        // On teleport
        Singleton<SystemLevel>.Get.OnTeleportToRoom(m_teleportRoom);

        // Hide hero and play the portal's teleport back animation
        heroObj.GetComponent<Renderer>().enabled = false;
        if (m_portal != null)
        {
            m_portal.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "TeleportBack");
        }

        // Despawn things
        foreach (GameObject obj in m_destroyOnEncounterEnd)
        {
            obj.Despawn();
        }

        // Wait for spawncalls (StartLocation components) to finish
        yield return Wait.ForEndOfFrame();

        // Continue creating the hero
        heroObj.SendMessage("MsgEnterPortal", SendMessageOptions.RequireReceiver);
        ExtentionsMethodsPool.SpawnFinalize(heroObj);

        // Re-enable renderer (delayed a bit)
        yield return Wait.ForTime(0.25f);
        heroObj.GetComponent<Renderer>().enabled = true;



        // Play "PlayerExitPort" animation
        heroAnim = heroObj.GetComponent<exSpriteAnimation>();
        heroAnim.AddAnimation(m_playerExitPortalAnim);
        heroAnim.Play(m_playerExitPortalAnim.name);

        // Wait a couple ticks
        yield return Wait.ForEndOfFrame();
        yield return Wait.ForEndOfFrame();

        // Fix position if the hero is flipped
        if (heroObj.transform.localScale.x < 0 && m_portal != null)
        {
            Vector3 offsetFlipped = m_playerExitPortalOffset;
            offsetFlipped.x = -offsetFlipped.x;
            heroObj.transform.position = m_portal.transform.position + offsetFlipped;
        }

        // Wait for spawn animation to complete
        do { yield return Wait.ForEndOfFrame(); } while (heroAnim.IsPlaying(m_playerExitPortalAnim.name));

        // Enable input
        heroObj.SendMessage("MsgExitPortal", SendMessageOptions.RequireReceiver);

        // Set health
        heroObj.GetComponent<Health>().ChangeHealth(2);
        heroObj.SendMessage("MsgShowHealth", true, SendMessageOptions.DontRequireReceiver);

        // Reactivate GUI
        SystemLevel.GetGUI().Show("Boss");
        SystemLevel.GetGUI().HideHeroStats();



        // Unset enter portal flag
        if (m_portal != null)
        {
            m_portal.SendMessage("MsgSetState", "Disabled");
        }

        // Fade music back in
        SystemMain.PlayMusic(Singleton<Constants>.Get.m_musicLevel10, 0.2f);

        // Disable active boss encounter flag
        m_encounterActive = false;
    }

    private IEnumerator CoroutineBossKilledSequence()
    {
        // A hero death that comes first wins over the boss death.
        if (m_heroKilled == true) { yield break; }

        // Missing boss or hero data ends the game as a win instead of continuing the normal
        // victory flow.
        if (m_boss == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError((m_prefabBoss != null) ? "Boss null when killed: " + m_prefabBoss.name : "Boss null when killed, null prefab");
            }

            // Fail-safe
            yield return SaveAndQuit(true);
        }

        // Get hero
        GameObject hero = SystemLevel.GetHeroObject();

        if (hero == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("Hero null when boss killed");
            }

            // Fail-safe
            yield return SaveAndQuit(true);
        }

        // Delegate
        Singleton<SystemPlayers>.Get.OnBossKilled();

        // Show hero win effect
        Singleton<SystemLevel>.Get.StartCoroutine(CoroutineSpawnHeroWinEffect());

        // Stop music
        SystemAudio.StopMusic(0.1f);

        // Disable GUI
        SystemLevel.GetGUI().Hide("Boss");

        // Hide other players
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
        {
            PlayerData playerData = SystemPlayers.GetPlayer(i);

            // Dead boss-only bots are despawned. Dead real players are frozen, their sprite is
            // hidden and they are moved 1000 units down, so their objects survive for later use.
            if (playerData.IsAlive == false && playerData.GameObject != null)
            {
                if (playerData.IsBossOnlyBot == true)
                {
                    playerData.GameObject.Despawn();
                }
                else
                {
                    playerData.GameObject.GetComponent<Player>().StartCutscene(false, false);
                    playerData.GameObject.GetComponent<exSprite>().enabled = false;
                    playerData.GameObject.transform.position = playerData.GameObject.transform.position + new Vector3(0, -1000, 0);
                }
            }
        }

        // Unassign boss only bots
        Singleton<SystemPlayers>.Get.UnassignBossOnlyBots();

        // Delay
        yield return Wait.ForTime(0.15f);

        // Stop animation and freeze player
        hero.GetComponent<Player>().StartCutscene(false, false);
        // The hero is frozen mid-pose for the boss's pause time, then released so they can run
        // around during the win time.
        hero.GetComponent<exSpriteAnimation>().Pause();

        // Delay
        yield return Wait.ForTime(m_boss.GetHeroWinPauseTime());

        // Resume animation
        if (hero != null) { hero.GetComponent<Player>().EndCutscene(); }

        // "Victory" message
        if (m_bossKilledEffectPrefab != null)
        {
            // The effect spawns at m_bossTextOffset as an absolute position, not relative to the
            // boss room.
            m_bossKilledEffectPrefab.gameObject.Spawn((Vector3)m_bossTextOffset, Quaternion.identity);
        }

        // Delay
        yield return Wait.ForTime(m_boss.GetHeroWinRunAroundTime());

        // Set to base music
        SystemMain.PlayMusicTitle();

        // Play "win" music
        SystemMain.PlayMusic(Singleton<Constants>.Get.m_musicWin, 0.0f);

        // Save and quit
        yield return SaveAndQuit(true);
    }

    /// <summary>
    /// Started without being awaited, so the effect appears on its own timer while the victory
    /// sequence continues.
    /// </summary>
    private IEnumerator CoroutineSpawnHeroWinEffect()
    {
        yield return Wait.WaitForTime(Singleton<SystemLevel>.Get, m_boss.GetHeroWinEffectDelay());

        // Spawned at the boss room's position with Z forced to 0, and skipped if the boss has no
        // effect or there is no boss room.
        if (m_boss.GetHeroWinEffect() != null && m_bossRoom != null)
        {
            m_boss.GetHeroWinEffect().Spawn(m_bossRoom.transform.position.WithZ(0));
        }
    }

    /// <summary>
    /// The defeat counterpart, timed by the boss's own delay and also spawned at the boss room with
    /// Z 0.
    /// </summary>
    private IEnumerator CoroutineSpawnBossWinEffect()
    {
        yield return Wait.WaitForTime(Singleton<SystemLevel>.Get, m_boss.GetBossWinEffectDelay());

        if (m_boss.GetBossWinEffect() != null && m_bossRoom != null)
        {
            m_boss.GetBossWinEffect().Spawn(m_bossRoom.transform.position.WithZ(0));
        }
    }

    /// Save and quit
    private Coroutine SaveAndQuit(bool won)
    {
        // Returns the Coroutine so callers can yield on it and wait for saving and the scene load.
        return Singleton<SystemLevel>.Get.StartCoroutine(CoroutineSaveAndQuit(won));
    }

    /// <summary>
    /// Order matters: the completion notice goes out first, every user is saved, and only then is
    /// the next scene loaded.
    /// </summary>
    private IEnumerator CoroutineSaveAndQuit(bool won)
    {
        // Let system main know the game has finished
        SystemMain.OnGameCompleted(won);

        // Save all users
        yield return Singleton<SystemSave>.Get.SaveAllUsers();

        // Quit
        SystemMain.LoadLevel(won ? "SceneMenuWin" : m_prefabBoss.GetBossUnleashedSceneName());
    }
}
