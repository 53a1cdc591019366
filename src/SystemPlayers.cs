using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The four player slots. Each slot's PlayerData is driven by a controller or by a bot once
/// assigned; SystemPlayers assigns and frees the slots, passes the game's lifecycle events to the
/// players, tracks the hero, and keeps each user's named profiles and saves them.
/// Assignment listeners (one set, replaced by each RegisterCallbacks) hear of each slot assigned,
/// freed or moved; change listeners hear of any change of who plays.
/// </summary>
public class SystemPlayers : Singleton<SystemPlayers>, ISaveable
{
    public static readonly int PLAYER_1 = 0;
    public static readonly int PLAYER_2 = 1;
    public static readonly int PLAYER_3 = 2;
    public static readonly int PLAYER_4 = 3;

    static readonly string SAVE_STR_PROFILES = "players.profiles";
    static readonly string SAVE_STR_PROFILE = "players.p";

    [SerializeField] PlayerSetup[] m_playerSetups = new PlayerSetup[4];
    [SerializeField] int m_numPlayerMonsters = 3;

    List<PlayerData> m_players = null;
    int m_heroPlayerId = 0;
    BitMask m_bossStatusMask = new BitMask();
    float m_topKillStreak = 0f;
    string m_topKillStreakOwner = string.Empty;
    bool m_attractMode = false;

    // Each user's profiles by user uid, the most recently played first.
    Dictionary<string, List<Profile>> m_profiles = new Dictionary<string, List<Profile>>();

    System.Action<int> m_onPlayerAssigned = null;
    System.Action<int> m_onPlayerUnassigned = null;
    System.Action<int, int> m_onPlayerReassigned = null;
    List<System.Action> m_onAssignmentChange = new List<System.Action>();

    // Interface
    public static int GetMaxPlayers()
    {
        return Constants.MAX_PLAYERS;
    }

    public static bool GetPlayerIdValid(int playerId)
    {
        return playerId >= 0 && playerId < GetMaxPlayers();
    }

    /// <summary>
    /// Null for an id outside the slots.
    /// </summary>
    public static PlayerData GetPlayer(int playerId)
    {
        if (m_instance == null || !GetPlayerIdValid(playerId))
        {
            return null;
        }
        return m_instance.GetPlayerList()[playerId];
    }

    /// <summary>
    /// Every slot, active or not.
    /// </summary>
    public static List<PlayerData> GetPlayers()
    {
        return m_instance.GetPlayerList();
    }

    public static List<PlayerData> GetActivePlayers()
    {
        return m_instance.GetPlayerList().FindAll(player => player.IsActive);
    }

    /// <summary>
    /// Humans and bots, but not the bots that stand in only for a boss fight.
    /// </summary>
    public static int GetNumActivePlayers()
    {
        return m_instance.GetPlayerList().FindAll(player => player.IsActiveNonTemporary).Count;
    }

    public static int GetNumHumanPlayers()
    {
        return m_instance.GetPlayerList().FindAll(player => player.IsHuman).Count;
    }

    /// <summary>
    /// Active players who are neither the hero nor alive as a monster.
    /// </summary>
    public static int GetNumGhosts()
    {
        return m_instance.GetPlayerList().FindAll(player => player.IsActive && !player.IsHero && !player.IsAlive).Count;
    }

    /// <summary>
    /// The player who last became the hero while still the hero; otherwise any current hero;
    /// otherwise the last hero (slot 0 before anyone has been hero). Never null once the system
    /// exists.
    /// </summary>
    public static PlayerData GetHeroPlayerData()
    {
        if (m_instance == null)
        {
            return null;
        }

        List<PlayerData> players = m_instance.GetPlayerList();
        PlayerData hero = players[m_instance.m_heroPlayerId];
        if (hero.IsHero)
        {
            return hero;
        }
        PlayerData other = players.Find(player => player.IsHero);
        return other != null ? other : hero;
    }

    /// <summary>
    /// The active player driven by controller, or null.
    /// </summary>
    public static PlayerData GetPlayerWithController(eController controller)
    {
        if (m_instance == null || controller == eController.None)
        {
            return null;
        }
        return m_instance.GetPlayerList().Find(player => player.IsActive && player.ControllerId == controller);
    }

    /// <summary>
    /// Every player's boss attempts added up; only the hero of the moment makes an attempt.
    /// </summary>
    public static int GetTotalBossAttempts()
    {
        int attempts = 0;
        foreach (PlayerData player in m_instance.GetPlayerList())
        {
            attempts += player.BossAttempts;
        }
        return attempts;
    }

    public static BitMask GetBossStatusMask()
    {
        return m_instance.m_bossStatusMask;
    }

    public static void SetBossStatusMask(BitMask mask)
    {
        m_instance.m_bossStatusMask = mask;
    }

    /// <summary>
    /// The longest hero kill streak this session, and the name of who made it.
    /// </summary>
    public static float GetTopKillStreak()
    {
        return m_instance.m_topKillStreak;
    }

    public static void SetTopKillStreak(float killStreak)
    {
        m_instance.m_topKillStreak = killStreak;
    }

    public static string GetTopKillStreakOwner()
    {
        return m_instance.m_topKillStreakOwner;
    }

    public static void SetTopKillStreakOwner(string name)
    {
        m_instance.m_topKillStreakOwner = name;
    }

    /// <summary>
    /// The monster that evolves into monster, searching the evolutions from every deity's starting
    /// monsters outward; null when none does.
    /// </summary>
    public static Player CalculateEvolveParent(Player monster)
    {
        if (monster == null || !SystemDeity.HasInstance())
        {
            return null;
        }

        List<Player> open = new List<Player>();
        foreach (Deity deity in SystemDeity.GetDeities())
        {
            GameObject[] starting = deity != null ? deity.GetStartingMonsters() : null;
            if (starting == null)
            {
                continue;
            }
            foreach (GameObject prefab in starting)
            {
                Player player = prefab != null ? prefab.GetComponent<Player>() : null;
                if (player != null && !open.Contains(player))
                {
                    open.Add(player);
                }
            }
        }

        for (int i = 0; i < open.Count; ++i)
        {
            Player[] evolveTo = open[i].GetEvolveTo();
            if (evolveTo == null)
            {
                continue;
            }
            foreach (Player evolved in evolveTo)
            {
                if (evolved == null)
                {
                    continue;
                }
                if (evolved == monster)
                {
                    return open[i];
                }
                if (!open.Contains(evolved))
                {
                    open.Add(evolved);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The profile is kept, but its streak since the last loss starts again.
    /// </summary>
    public static void DeleteProfileNotReally(PlayerData player)
    {
        if (player != null && player.Profile != null)
        {
            player.Profile.m_statsSinceLoss.Reset();
        }
    }

    /// <summary>
    /// Puts controller in the first free slot, or returns the slot that already has it; -1 when
    /// every slot is taken. In cabinet mode each station has its fixed slot: SystemInputCab reads
    /// slot i from station i, which joins as Controller1 + i.
    /// </summary>
    public int AssignPlayer(eController controller)
    {
        PlayerData current = GetPlayerWithController(controller);
        if (current != null)
        {
            return current.Id;
        }

        PlayerData free = GetPlayerList().Find(player => !player.IsActive && (!SystemInput.GetCabinetMode() || player.Id == (int)controller));
        if (free == null)
        {
            return -1;
        }
        return AssignPlayer(free.Id, controller);
    }

    /// <summary>
    /// Puts controller in slot playerId. Whoever was in that slot is freed first; a controller
    /// already playing in another slot moves over.
    /// </summary>
    public int AssignPlayer(int playerId, eController controller)
    {
        if (!GetPlayerIdValid(playerId))
        {
            return -1;
        }

        PlayerData player = GetPlayerList()[playerId];
        PlayerData previous = GetPlayerWithController(controller);
        if (previous == player)
        {
            return playerId;
        }

        if (player.IsActive)
        {
            player.Unassign();
            CallOnPlayerUnassigned(playerId);
        }

        if (previous != null)
        {
            previous.Unassign();
            player.AssignController(controller);
            CallOnPlayerReassigned(previous.Id, playerId);
        }
        else
        {
            player.AssignController(controller);
            CallOnPlayerAssigned(playerId);
        }

        OnAssignmentChanged();
        return playerId;
    }

    /// <summary>
    /// A bot takes slot playerId; a human there is freed first. A slot already played by a bot is
    /// left as it is.
    /// </summary>
    public void AssignBot(int playerId)
    {
        if (!GetPlayerIdValid(playerId))
        {
            return;
        }

        PlayerData player = GetPlayerList()[playerId];
        if (player.IsActive && player.IsBot && !player.IsBossOnlyBot)
        {
            return;
        }

        if (player.IsActive)
        {
            player.Unassign();
            CallOnPlayerUnassigned(playerId);
        }

        player.AssignBot();
        CallOnPlayerAssigned(playerId);
        OnAssignmentChanged();
    }

    /// <summary>
    /// Fills an empty slot with a bot for the boss fight only. The encounter spawns its ghost
    /// itself, so the assignment listeners are not told.
    /// </summary>
    public void AssignBotBossOnly(int playerId)
    {
        if (!GetPlayerIdValid(playerId) || GetPlayerList()[playerId].IsActive)
        {
            return;
        }

        GetPlayerList()[playerId].AssignBotBossOnly();
        OnAssignmentChanged();
    }

    public void UnassignPlayer(int playerId)
    {
        if (!GetPlayerIdValid(playerId) || !GetPlayerList()[playerId].IsActive)
        {
            return;
        }

        GetPlayerList()[playerId].Unassign();
        CallOnPlayerUnassigned(playerId);
        OnAssignmentChanged();
    }

    public void UnassignAll()
    {
        for (int i = 0; i < GetMaxPlayers(); ++i)
        {
            UnassignPlayer(i);
        }
    }

    public void UnassignBossOnlyBots()
    {
        for (int i = 0; i < GetMaxPlayers(); ++i)
        {
            if (GetPlayerList()[i].IsBossOnlyBot)
            {
                UnassignPlayer(i);
            }
        }
    }

    /// <summary>
    /// Joins every free controller whose assignment input is down this frame. Without a shared
    /// keyboard the whole keyboard is Keyboard1.
    /// </summary>
    public void CheckAssignmentInput(bool allowMouse, bool allowAnyButton)
    {
        for (int i = 0; i < (int)eController.Count; ++i)
        {
            eController controller = (eController)i;
            if (GetPlayerWithController(controller) != null)
            {
                continue;
            }
            if (SystemInput.IsKeyboard(controller) && controller != eController.Keyboard1 && !SystemInput.GetSharedKeyboard())
            {
                continue;
            }
            if (SystemInput.GetAssignmentInputDown(controller, allowMouse, allowAnyButton))
            {
                AssignPlayer(controller);
            }
        }
    }

    /// <summary>
    /// Joins controller mid-game. It takes back the slot it dropped out of if a bot or nobody holds
    /// it, else the first slot played by a bot, else the first empty slot; the slot keeps its game.
    /// Returns the slot, or -1 when none could be taken.
    /// </summary>
    public int DropIn(eController controller)
    {
        if (controller == eController.None || GetPlayerWithController(controller) != null)
        {
            return -1;
        }

        List<PlayerData> players = GetPlayerList();
        int playerId = players.FindIndex(player => player.DroppedOutControllerId == controller && (!player.IsActive || (player.IsBot && !player.IsBossOnlyBot)));
        if (playerId < 0)
        {
            playerId = players.FindIndex(player => player.IsActive && player.IsBot && !player.IsBossOnlyBot);
        }
        if (playerId < 0)
        {
            playerId = players.FindIndex(player => !player.IsActive);
        }
        if (playerId < 0)
        {
            return -1;
        }

        players[playerId].Unassign();
        players[playerId].AssignController(controller);
        CallOnPlayerAssigned(playerId);
        // Its body, if it has one, stops or starts its bot.
        if (players[playerId].GameObject != null)
        {
            players[playerId].GameObject.SendMessage("OnBotControlledChange", SendMessageOptions.DontRequireReceiver);
        }
        OnAssignmentChanged();
        return playerId;
    }

    /// <summary>
    /// A bot takes over the human in slot playerId and carries on their game. Returns the slot, or
    /// -1 when it holds no human.
    /// </summary>
    public int DropOut(int playerId)
    {
        if (!GetPlayerIdValid(playerId) || !GetPlayerList()[playerId].IsHuman)
        {
            return -1;
        }

        PlayerData player = GetPlayerList()[playerId];
        player.Unassign();
        player.AssignBot();
        CallOnPlayerAssigned(playerId);
        if (player.GameObject != null)
        {
            player.GameObject.SendMessage("OnBotControlledChange", SendMessageOptions.DontRequireReceiver);
        }
        OnAssignmentChanged();
        return playerId;
    }

    public int DropOut(eController controller)
    {
        PlayerData player = GetPlayerWithController(controller);
        return player != null ? DropOut(player.Id) : -1;
    }

    /// <summary>
    /// Names a player who dropped in after their user's most recent profile that no other player
    /// plays under, when there is one. A bot's name is not kept.
    /// </summary>
    public void SetDropInPlayerName(int playerId)
    {
        PlayerData player = GetPlayer(playerId);
        if (player == null)
        {
            return;
        }

        string[] names = System.Array.FindAll(GetProfileNamesOrdered(playerId, player.ControllerId), name => !GetPlayerList().Exists(other => other != player && other.IsActive && other.Name == name));
        if (names.Length > 0)
        {
            UserData user = GetUser(playerId);
            player.SetName(names[0]);
            player.SetProfile(user ? FindProfile(user.GetUid(), names[0]) : null);
        }
        else if (player.Name.Length == 0 || System.Array.IndexOf(Constants.BOT_NAMES, player.Name) >= 0)
        {
            player.SetName("PL" + (playerId + 1));
        }
    }

    /// <summary>
    /// Replaces the assignment listeners: assigned(slot), unassigned(slot), reassigned(from, to).
    /// </summary>
    public void RegisterCallbacks(System.Action<int> onAssigned, System.Action<int> onUnassigned, System.Action<int, int> onReassigned)
    {
        m_onPlayerAssigned = onAssigned;
        m_onPlayerUnassigned = onUnassigned;
        m_onPlayerReassigned = onReassigned;
    }

    public void UnregisterCallbacks()
    {
        m_onPlayerAssigned = null;
        m_onPlayerUnassigned = null;
        m_onPlayerReassigned = null;
    }

    public void RegisterAssignmentChangeCallback(System.Action callback)
    {
        m_onAssignmentChange.Add(callback);
    }

    /// <summary>
    /// Removes every change listener that owner registered.
    /// </summary>
    public void UnregisterAssignmentChangeChangeCallback(Object owner)
    {
        m_onAssignmentChange.RemoveAll(callback => callback.Target == owner);
    }

    /// <summary>
    /// The user playing in slot playerId: the one holding its controller, else the primary user,
    /// who keeps the profiles of everyone playing on this machine.
    /// </summary>
    public UserData GetUser(int playerId)
    {
        if (!Singleton<SystemUsers>.HasInstance())
        {
            return null;
        }

        PlayerData player = GetPlayer(playerId);
        UserData user = null;
        if (player != null && player.ControllerId != eController.None)
        {
            user = Singleton<SystemUsers>.Get.GetUserByControllerId(player.ControllerId);
        }
        return user ? user : Singleton<SystemUsers>.Get.GetPrimaryUser();
    }

    /// <summary>
    /// The user's profile with exactly this name, or null.
    /// </summary>
    public Profile FindProfile(string userUid, string name)
    {
        List<Profile> profiles;
        if (string.IsNullOrEmpty(userUid) || string.IsNullOrEmpty(name) || !m_profiles.TryGetValue(userUid, out profiles))
        {
            return null;
        }
        return profiles.Find(profile => profile.m_name == name);
    }

    /// <summary>
    /// The names of the profiles a joining player may pick, the most recently played first.
    /// </summary>
    public string[] GetProfileNamesOrdered(int playerId, eController controller)
    {
        UserData user = null;
        if (Singleton<SystemUsers>.HasInstance() && controller != eController.None)
        {
            user = Singleton<SystemUsers>.Get.GetUserByControllerId(controller);
        }
        if (!user)
        {
            user = GetUser(playerId);
        }

        List<Profile> profiles;
        if (!user || !m_profiles.TryGetValue(user.GetUid(), out profiles))
        {
            return new string[0];
        }
        return profiles.ConvertAll(profile => profile.m_name).ToArray();
    }

    public float GetHeroInitialHealth()
    {
        return SystemBalance.HasInstance() ? SystemBalance.HeroHealth : 0f;
    }

    /// <summary>
    /// Joining is over: every human gets the profile of their name, made if new and moved to the
    /// front of their user's list, and the achievements start listening to the players.
    /// </summary>
    public void OnPlayersConfirmed()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (!player.IsHuman || player.Name.Length == 0)
            {
                continue;
            }

            UserData user = GetUser(player.Id);
            if (!user)
            {
                continue;
            }

            List<Profile> profiles = GetProfiles(user.GetUid());
            Profile profile = profiles.Find(item => item.m_name == player.Name);
            if (profile == null)
            {
                profile = new Profile(player.Name);
            }
            profiles.Remove(profile);
            profiles.Insert(0, profile);
            player.SetProfile(profile);
        }

        if (SystemBalance.HasInstance())
        {
            SystemBalance.OnActivePlayersChanged(GetNumActivePlayers());
        }
        SystemAchievements.OnPlayersConfirmed();
    }

    public void OnGameStart()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                player.GameData.OnGameStart();
            }
        }
    }

    public void OnLevelStart()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                player.OnLevelStart();
            }
        }
    }

    public void OnLevelComplete()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                player.OnLevelComplete();
            }
        }
    }

    public void OnGameComplete(bool won)
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                player.OnGameComplete(won);
            }
        }
    }

    public void OnEncounterEnded()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                player.OnEncounterEnded();
            }
        }
    }

    public void OnHeroChange()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                player.OnHeroChange();
            }
        }
    }

    /// <summary>
    /// The kill is the hero's.
    /// </summary>
    public void OnBossKilled()
    {
        PlayerData hero = GetHeroPlayerData();
        if (hero != null)
        {
            hero.OnKilledBoss();
        }
    }

    /// <summary>
    /// A new game: every slot starts over empty, with no game data.
    /// </summary>
    public void Reset()
    {
        m_players = null;
        m_heroPlayerId = 0;
        m_bossStatusMask = new BitMask();
        GetPlayerList();
        OnAssignmentChanged();
    }

    /// <summary>
    /// Bots with random deities play every slot.
    /// </summary>
    public void StartAttractMode()
    {
        m_attractMode = true;
        UnassignAll();
        for (int i = 0; i < GetMaxPlayers(); ++i)
        {
            Deity deity = SystemDeity.GetRandomUnlockedDeity();
            GetPlayerList()[i].SetDeity(deity != null ? deity : SystemDeity.GetDefaultDeity());
            AssignBot(i);
        }
    }

    public void EndAttractMode()
    {
        if (m_attractMode)
        {
            m_attractMode = false;
            UnassignAll();
        }
    }

    public void DebugPrintModifiers()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive)
            {
                Debug.Log("PLAYER " + player.Id + " - " + player.Name + " modifiers:\n" + player.GameData.DebugGetModifiersString());
            }
        }
    }

    /// <summary>
    /// The hero goes up a level and every monster player gets a level's vitae and evolves a
    /// monster if they can afford one.
    /// </summary>
    public void DebugSimulateLevelIncrease()
    {
        PlayerData hero = GetHeroPlayerData();
        hero.GameData.TutorialSetLevel(Mathf.RoundToInt(hero.Level) + 1);

        foreach (PlayerData player in GetPlayerList())
        {
            if (player.IsActive && player != hero)
            {
                player.OnVitaeCollected(SystemBalance.VitaePerLevel * SystemBalance.VitaeMultiplier);
                player.GameData.EvolveRandomMonster();
            }
        }
    }

    public void DebugSkipToLevel10()
    {
        GetHeroPlayerData().GameData.TutorialSetLevel(10);
    }

    // ISaveable
    /// <summary>
    /// Saves the user's profile names in order, then each profile's stats under its place in the
    /// list. Loading keeps the profile objects already in use for names that are still there.
    /// </summary>
    public void Sync(SaveHelper save)
    {
        UserData user = save.GetUserData();
        if (!user)
        {
            return;
        }

        List<Profile> profiles = GetProfiles(user.GetUid());
        string[] names = profiles.ConvertAll(profile => profile.m_name).ToArray();
        save.Sync(SAVE_STR_PROFILES, ref names);

        if (save.GetLoading())
        {
            List<Profile> loaded = new List<Profile>();
            foreach (string name in names)
            {
                Profile profile = profiles.Find(item => item.m_name == name);
                loaded.Add(profile != null ? profile : new Profile(name));
            }
            profiles.Clear();
            profiles.AddRange(loaded);
        }

        for (int i = 0; i < profiles.Count; ++i)
        {
            profiles[i].Sync(save, SAVE_STR_PROFILE + i + ".");
        }
    }

    public void PostSync(bool saved)
    {
    }

    // Unity
    void Awake()
    {
        SetSingleton();
        DontDestroyOnLoad(this);
        SystemSave.RegisterSaveable(this);
    }

    void Update()
    {
        foreach (PlayerData player in GetPlayerList())
        {
            player.Update();
        }
    }

    void OnDestroy()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        if (SystemSave.HasInstance())
        {
            SystemSave.UnregisterSaveable(this);
        }
    }

    // Local
    /// <summary>
    /// The slots are made on first use, since making a player reads Constants.
    /// </summary>
    List<PlayerData> GetPlayerList()
    {
        if (m_players == null)
        {
            m_players = new List<PlayerData>();
            for (int i = 0; i < GetMaxPlayers(); ++i)
            {
                PlayerSetup setup = m_playerSetups != null && i < m_playerSetups.Length ? m_playerSetups[i] : null;
                PlayerData player = new PlayerData(i, setup, m_numPlayerMonsters);
                player.CallbackOnBecomeHero += OnBecomeHero;
                m_players.Add(player);
            }
        }
        return m_players;
    }

    List<Profile> GetProfiles(string userUid)
    {
        List<Profile> profiles;
        if (!m_profiles.TryGetValue(userUid, out profiles))
        {
            profiles = new List<Profile>();
            m_profiles[userUid] = profiles;
        }
        return profiles;
    }

    void OnBecomeHero(PlayerData player)
    {
        m_heroPlayerId = player.Id;
    }

    void OnAssignmentChanged()
    {
        if (SystemBalance.HasInstance())
        {
            SystemBalance.OnActivePlayersChanged(GetNumActivePlayers());
        }

        // A listener may register or unregister while being told, so a copy is walked.
        foreach (System.Action callback in new List<System.Action>(m_onAssignmentChange))
        {
            if (GetListenerAlive(callback))
            {
                callback();
            }
        }
    }

    void CallOnPlayerAssigned(int playerId)
    {
        if (m_onPlayerAssigned != null && GetListenerAlive(m_onPlayerAssigned))
        {
            m_onPlayerAssigned(playerId);
        }
    }

    void CallOnPlayerUnassigned(int playerId)
    {
        if (m_onPlayerUnassigned != null && GetListenerAlive(m_onPlayerUnassigned))
        {
            m_onPlayerUnassigned(playerId);
        }
    }

    void CallOnPlayerReassigned(int playerId, int playerIdNew)
    {
        if (m_onPlayerReassigned != null && GetListenerAlive(m_onPlayerReassigned))
        {
            m_onPlayerReassigned(playerId, playerIdNew);
        }
    }

    /// <summary>
    /// A listener whose object has been destroyed, such as a menu from a scene since unloaded, is
    /// not called.
    /// </summary>
    static bool GetListenerAlive(System.Delegate callback)
    {
        Object owner = callback.Target as Object;
        return owner == null ? !(callback.Target is Object) : true;
    }
}
