/*
 * Holds one player slot's identity and role: controller or bot assignment, hero or monster state,
 * and the linked game object. It routes input queries to the bot when one exists and to
 * SystemInput otherwise. Currency, stats and lifecycle events are mostly forwarded to
 * PlayerGameData, with optional callbacks raised around some of them. A slot is built first, then
 * activated by AssignController or AssignBot, which also ensure a deity. It is then linked to
 * objects through OnGameObjectAssigned and advanced by Update, which does nothing while the slot
 * is inactive.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    Profile m_profile = null;
    PlayerSetup m_setup = null;
    PlayerGameData m_gameData = null;
    PlayerBotData m_botData = null;
    bool m_active = false;
    bool m_isHero = false;
    bool m_inhabitingFodder = false;
    bool m_bossOnly = false;
    GameObject m_playerObject = null;
    bool m_alive = false;
    PlayerTuteManager m_tuteManager = new PlayerTuteManager();

    /// <summary>
    /// Each callback is optional and invoked only when non-null; the gold callbacks are passed into
    /// PlayerGameData, not invoked here.
    /// </summary>
    public System.Action<PlayerData> CallbackOnBecomeHero = null;
    public System.Action<PlayerData, float> CallbackOnSpendGold = null;
    public System.Action<PlayerData, DamageSource, float> CallbackOnLoseGold = null;
    public System.Action<PlayerData, PlayerData, bool> CallbackOnKilledMonster = null;
    public System.Action<PlayerData, GameObject> CallbackPlayerAssignedToObject = null;
    public System.Action<PlayerData> CallbackOnBossEncounterStarted = null;
    public System.Action<PlayerData> CallbackOnKillBoss = null;

    public Profile Profile
    {
        get { return m_profile; }
    }
	
	string m_name = string.Empty;
	int m_playerId = -1;
	eController m_controllerId = eController.None;
	eController m_droppedOutControllerId = eController.None;
	
	#region Getters
	
	public string Name
	{ get { return m_name; } }

    public PlayerSetup Setup
    { get { return m_setup; } }
	
	public PlayerGameData GameData
	{ get { return m_gameData; } }

    public PlayerBotData BotData
    { get { return m_botData; } }

    public bool IsActive
	{ get { return m_active; } }
	
	public bool IsHero
	{ get { return m_isHero; } }

	/// <summary>
	/// Only m_alive and m_isHero decide this, so an inactive slot can still count as a monster.
	/// </summary>
	public bool IsMonster
	{ get { return !m_isHero && m_alive; } }

    public bool IsBot
    { get { return m_botData != null; } }

    public bool IsBossOnlyBot
    { get { return m_bossOnly; } }

	/// <summary>
	/// An inactive slot is never human; IsBot only checks for bot data and ignores activity.
	/// </summary>
	public bool IsHuman
	{ get { return m_active && m_botData == null; } }
	
	public GameObject GameObject
	{ get { return m_playerObject; } }

	public bool IsAlive
	{ get { return m_alive; } }

	/// <summary>
	/// Boss-only bots are active but excluded here.
	/// </summary>
	public bool IsActiveNonTemporary
	{ get { return m_active && !m_bossOnly; } }

	public bool IsInhabitingFodder
	{ get { return m_inhabitingFodder; } }
	
	public int Id
	{ get { return m_playerId; } }
	
	public eController ControllerId
	{ get { return m_controllerId; } }
	
	public eController DroppedOutControllerId
	{ get { return m_droppedOutControllerId; } }
	
	#endregion
	
	#region PlayerInput
	
	/// <summary>
	/// Bot data takes precedence, so a slot with both a controller and a bot reads only the bot.
	/// </summary>
	public Vector2 GetInputMove()
	{
        if (m_botData != null)
            return m_botData.GetInputMove();
		return SystemInput.InputAxes(m_controllerId);
	}
	
	public bool GetInputDownAction()
	{
        if (m_botData != null)
            return m_botData.GetInputDownAction();
		return SystemInput.InputDown(eInput.Action, m_controllerId);
	}

	public bool GetInputDownBack()
	{
        if (m_botData != null)
            return m_botData.GetInputDownBack();
		return SystemInput.InputDown(eInput.Alt, m_controllerId);
	}

	public bool GetInputDownStart()
	{
        if (m_botData != null)
            return m_botData.GetInputDownStart();
		return SystemInput.InputDown(eInput.Start, m_controllerId);
	}
	
	public bool GetInputUpAction()
	{
        if (m_botData != null)
            return m_botData.GetInputUpAction();
		return SystemInput.InputUp(eInput.Action, m_controllerId);
	}

	public bool GetInputUpBack()
	{
        if (m_botData != null)
            return m_botData.GetInputUpBack();
		return SystemInput.InputUp(eInput.Alt, m_controllerId);
	}

	public bool GetInputUpStart()
	{
        if (m_botData != null)
            return m_botData.GetInputUpStart();
		return SystemInput.InputUp(eInput.Start, m_controllerId);
	}

	public bool GetInputAction()
	{
        if (m_botData != null)
            return m_botData.GetInputAction();
		return SystemInput.InputState(eInput.Action, m_controllerId);
	}

	/// <summary>
	/// The bot's GetInputAlt and the eInput.Alt input serve as "back".
	/// </summary>
	public bool GetInputBack()
	{
        if (m_botData != null)
            return m_botData.GetInputAlt();
		return SystemInput.InputState(eInput.Alt, m_controllerId);
	}

	public bool GetInputStart()
	{
        if (m_botData != null)
            return m_botData.GetInputStart();
		return SystemInput.InputState(eInput.Start, m_controllerId);
	}
	
	#endregion



    public void SetPlayerSetup(PlayerSetup setup)
    {
        m_setup = setup;
    }

    public void SetProfile(Profile profile)
    {
        m_profile = profile;
        // GameData is created in the constructor, so it is never null here.
        GameData.SetProfile(profile);
    }

	public void SetName(string name)
	{
		m_name = name;
    }

    public Deity GetDeity()
    {
        return GameData.GetDeity();
    }

    /// <summary>
    /// Clears all powerups before granting the starting powerup, then debug powerups in debug
    /// builds, then the deity's own, so earlier grants are dropped. The deity's powerups pass true
    /// as the third argument; the others pass false.
    /// </summary>
    public void SetDeity(Deity deity)
    {
        GameData.SetDeity(deity, m_playerObject == null || !m_isHero);
        GameData.ClearPowerups();
        Powerup.Collect(Singleton<Constants>.Get.m_startingPowerup, this, false, false);
        if (Debug.isDebugBuild) {
            foreach (Powerup powerup in Singleton<SystemDebug>.Get.m_powerupStartList) {
                Powerup.Collect(powerup, this, false, false);
            }
        }
        foreach (Powerup powerup in deity.GetStartingPowerups()) {
            Powerup.Collect(powerup, this, true, false);
        }
    }

    #region Initialisation 

    /// <summary>
    /// Uses the debug weapon override when debugging is enabled and an override exists; otherwise
    /// it uses the Weapon component of the starting-weapon spawn item. The slot stays inactive
    /// until an Assign call.
    /// </summary>
    public PlayerData(int playerId, PlayerSetup setup, int numPlayerMonsters)
	{
		m_playerId = playerId;
		
		m_active = false;
		m_isHero = false;
        m_alive = false;
        m_inhabitingFodder = false;
		
		m_controllerId = eController.None;
		m_droppedOutControllerId = eController.None;
        m_setup = setup;
		
		m_name = string.Empty;

        m_gameData = new PlayerGameData(playerId, numPlayerMonsters);
        m_tuteManager.Initialise(this);
        WeaponData weaponData = new WeaponData();
        if (SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_weaponOverride != null) {
            weaponData.Init(Singleton<SystemDebug>.Get.m_weaponOverride, Singleton<SystemDebug>.Get.m_weaponCombo); 
        } else {
            weaponData.Init(
				Singleton<Constants>.Get.m_startingWeapons.GetSpawnItem().m_object.GetComponent<Weapon>()); 
        }
        m_gameData.SetWeaponData(weaponData);

        Powerup.Collect(Singleton<Constants>.Get.m_startingPowerup, this, false, false);
    }
	
	/// <summary>
	/// A negative id is only logged, not rejected, and is still stored. DroppedOutControllerId
	/// keeps this value after Unassign clears ControllerId.
	/// </summary>
	public void AssignController(eController controllerId)
	{
		if (controllerId < 0 && SystemDebug.ErrorsEnabled) {
            Debug.LogError(("Tried to assign invalid controllerId to player " + m_playerId));
        }
		
		m_controllerId = controllerId;
		m_droppedOutControllerId = controllerId;

		OnAssigned();
	}

    /// <summary>
    /// Each call replaces any earlier bot data with a fresh instance.
    /// </summary>
    public void AssignBot()
    {
        m_botData = new PlayerBotData();
        OnAssigned();
    }

    public void AssignBotBossOnly()
    {
        // The flag is set before AssignBot so it is in place when OnAssigned runs.
        m_bossOnly = true;
        AssignBot();
    }
    
    /// <summary>
    /// Gives the slot a bot without activating it or setting a default deity.
    /// </summary>
    public void DebugSetBot()
    {
        m_botData = new PlayerBotData();
    }

    void OnAssigned()
    {
		m_active = true;
        // The default is applied only when no deity is set, so reassigning keeps a chosen deity.
        if (GameData.GetDeity() == null)
        {
            SetDeity(SystemDeity.GetDefaultDeity());
        }
    }
	
	/// <summary>
	/// Leaves the game object, hero and alive flags, and game data untouched.
	/// </summary>
	public void Unassign()
	{
		m_active = false;
		m_controllerId = eController.None;
        m_botData = null;
        m_bossOnly = false;
    }

#endregion

    public void OnLevelComplete()
    {
        m_gameData.OnLevelComplete();
    }

    public void OnLevelStart()
    {
        m_gameData.OnLevelStart();
    }

    public void OnGameComplete(bool won)
    {
        // A non-hero's win is forced to false; a hero keeps the passed value.
        won &= IsHero;  // only heroes are victorious
        m_gameData.OnGameComplete(won);
    }

    public void OnKilledBoss() {
        if (CallbackOnKillBoss != null) {
            CallbackOnKillBoss(this);
        }
    }

    public void OnEncounterEnded()
    {
        m_gameData.OnEncounterEnded();
        
        if (GameObject != null) {
            GameObject.SendMessage("OnEncounterEnded");
        }
    }

    public void OnHeroChange()
    {
        m_gameData.OnHeroChange();
    }

    /// <summary>
    /// Fields are set before PlayerGameData is told, hero handling runs next, and the generic
    /// assignment callback fires last, after CallbackOnBecomeHero.
    /// </summary>
    public void OnGameObjectAssigned(GameObject obj, bool isHero, bool isAlive, bool inhabiting = false)
    {
        m_playerObject = obj;

        m_isHero = isHero;
        m_alive = isAlive;
        m_inhabitingFodder = inhabiting;
        m_gameData.OnPlayerDataAssigned(m_playerObject, m_isHero, m_alive, inhabiting);
        if (isHero) {
            m_gameData.OnBecomeHero();
            if (CallbackOnBecomeHero != null)
            {
                CallbackOnBecomeHero(this);
            }
        }

        if (CallbackPlayerAssignedToObject != null) {
            CallbackPlayerAssignedToObject(this, obj);
        }
    }

    /// <summary>
    /// Only the reference is cleared; Update later marks a live non-hero as dead.
    /// </summary>
    public void OnGameObjectUnassigned()
    {
        m_playerObject = null;
    }

    public void OnPlayerDied()
    {
        // PlayerGameData receives the hero and fodder flags as they were before death, so they
        // must be read before being cleared below.
        m_gameData.OnPlayerDied(m_isHero, m_inhabitingFodder);
        m_alive = false;
        m_isHero = false;
        m_inhabitingFodder = false;
    }

    /// <summary>
    /// A null opponent is ignored; DamageInfo is not used.
    /// </summary>
    public void OnAttackFirstHit(PlayerData other, DamageInfo damage)
	{
		if (other != null)
		{
			m_gameData.OnAttackFirstHit(m_isHero, other.IsHero);
		}
    }

    public void OnDamagedPlayer(PlayerData other, float damage)
    {
        if (other != null)
		{
            m_gameData.OnDamagedPlayer(m_isHero, other.IsHero, damage);
        }
    }

    public void OnKilledPlayer(PlayerData other, bool isFodder)
	{
		if (other != null)
		{
            // other.IsHero is read as it stands; if the victim's OnPlayerDied already ran, it
            // reads false and CallbackOnKilledMonster fires.
            m_gameData.OnKilledPlayer(m_isHero, other.IsHero, isFodder);

            if (!other.IsHero && CallbackOnKilledMonster != null)
            {
                CallbackOnKilledMonster(this, other, isFodder);
            }
		}
	}

	public void Update()
	{
		if (m_active)
		{
            if (m_botData != null)
            {
                m_botData.Update();
            }

            // A destroyed object makes a non-hero dead here; a hero's alive flag is not changed by
            // this check.
            if (m_playerObject == null && m_alive && !m_isHero)
            {
                m_alive = false;
                m_inhabitingFodder = false;
                
                if (Debug.isDebugBuild) {
                    Debug.Log("Player marked as not alive");
                }
            }

            GameData.Update(m_alive, m_isHero);
            m_tuteManager.Update();
		}
	}

    public PlayerStats StatsGame
    {
        get { return m_gameData.StatsGame; }
    }

    public PlayerStats StatsLevelMax
    {
        get { return m_gameData.StatsLevelMax; }
    }

    public PlayerStats StatsLifeMax
    {
        get { return m_gameData.StatsLifeMax; }
    }

    public PlayerStats StatsLevel
    {
        get { return m_gameData.StatsLevel; }
    }

    public PlayerStats StatsLife
    {
        get { return m_gameData.StatsLife; }
    }
    
    public float FavourEarned
    {
        get { return m_gameData.FavourEarned; }
    }

    public float Favour
    {
        get { return m_gameData.Favour; }
    }

    public float Vitae
    {
        get { return m_gameData.Vitae; }
    }

    public float Gold
    {
        get { return m_gameData.Gold; }
    }

    public float Ectoplasm
    {
        get { return m_gameData.Ectoplasm; }
    }

    public float XP
    {
        get { return m_gameData.XP; }
    }

    public float XPRequired
    {
        get { return m_gameData.XPRequired; }
    }

    public float Level
    {
        get { return m_gameData.Level; }
    }

    public int BossAttempts
    {
        get { return m_gameData.BossAttempts; }
    }

    public int GetGoldForFavour()
    {
        return m_gameData.GetGoldForFavour();
    }

    public int ConvertFavourToGold()
    {
        return m_gameData.ConvertFavourToGold();
    }


    public void OnFavourCollected(float amount)
    {
        m_gameData.OnFavourCollected(amount);
    }

    public bool SpendFavour(float amount)
    {
        return m_gameData.SpendFavour(amount);
    }

    public void OnVitaeCollected(float amount)
    {
        m_gameData.OnVitaeCollected(amount);
    }

    public bool SpendVitae(float amount)
    {
        return m_gameData.SpendVitae(amount);
    }

    public void OnGoldCollected(float amount)
    {
        m_gameData.OnGoldCollected(amount);
    }

    /// <summary>
    /// Success depends on PlayerGameData, which receives the callback to raise.
    /// </summary>
    public bool SpendGold(float amount)
    {
        return m_gameData.SpendGold(amount, CallbackOnSpendGold);
    }

    public bool LoseGold(float amount, DamageSource source=null)
    {
        return m_gameData.LoseGold(amount, source, CallbackOnLoseGold);
    }

    public void OnEctoplasmCollected(float amount)
    {
        m_gameData.OnEctoplasmCollected(amount);
    }

    public bool SpendEctoplasm(float amount)
    {
        return m_gameData.SpendEctoplasm(amount);
    }

    public bool CanSpawnFodder()
    {
        // Boss-only bots never spawn fodder, whatever the game data allows.
        return m_gameData.CanSpawnFodder() && !IsBossOnlyBot;
    }

    public void OnFodderSpawned()
    {
        m_gameData.OnFodderSpawned();
    }

    public int GetFodderAvailable()
    {
        return m_gameData.GetFodderAvailable();
    }

    public void OnBossEncounterStarted()
    {
        m_gameData.OnBossEncounterStarted();
        if (CallbackOnBossEncounterStarted != null) {
            CallbackOnBossEncounterStarted(this);
        }
    }

    public void OnSpawnXP(int amount)
    {

    }

    public void OnCollectXP(float xp)
    {
        m_gameData.OnCollectXP(xp);
    }

    public void OnSpecialAttack()
    {
        m_tuteManager.OnSpecialUsed();
    }
	
	#region Fodder

	public GameObject GetFodderPrefab()
	{
        // Needs a deity and a setup; OnAssigned ensures the deity, while the setup comes from the
        // constructor or SetPlayerSetup.
        return GetDeity().GetUseLargeFodder() ? Setup.m_fodderLarge : Setup.m_fodder;
    }

	#endregion
}
