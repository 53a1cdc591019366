/*
 * Tracks one player's progress through a game: currencies, XP and levels, hero stats, stat
 * modifiers, weapon, deity, monster roster and powerups. Every stat change goes through
 * IncrementLifeStat. It writes the same delta into the life, level and game stat sets and, once a
 * profile is attached, into the profile's totals. Balances such as Gold or Favour are worked out
 * on read as earned minus spent. Gameplay events (hits, kills, deaths, level and game boundaries)
 * arrive through the On* methods, which turn them into stat increments, favour, XP and powerup
 * removal. Modifiers live in per-type stacks keyed by a source string, so a weapon, deity or
 * powerup prefab is replaced by removing its string and adding again, and the assigned player
 * object is messaged on each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PlayerGameData
{
    /// <summary>
    /// Null until SetProfile is called; while null, increments reach only the life, level and game
    /// sets.
    /// </summary>
    private Profile m_profile;

    /// <summary>
    /// Running totals for the whole game; every balance and hero stat property reads from this set.
    /// </summary>
    private PlayerStats m_statsGame = new PlayerStats();
    /// <summary>
    /// Per-stat maxima of m_statsLevel, merged in on each OnLevelComplete.
    /// </summary>
    private PlayerStats m_statsLevelMax = new PlayerStats();
    /// <summary>
    /// Per-stat maxima of m_statsLife, merged in on death and on level completion.
    /// </summary>
    private PlayerStats m_statsLifeMax = new PlayerStats();
    /// <summary>
    /// Totals since the last OnLevelStart.
    /// </summary>
    private PlayerStats m_statsLevel = new PlayerStats();
    /// <summary>
    /// Totals since the last death; reset in OnPlayerDied after being merged into m_statsLifeMax.
    /// </summary>
    private PlayerStats m_statsLife = new PlayerStats();

    /// <summary>
    /// Used to look up this player's PlayerData in SystemPlayers when a callback needs it.
    /// </summary>
    private int m_ownerPlayerId = -1;
    /// <summary>
    /// Yields monster slot indices in shuffled order; FindMonsterToSpawn reads the current value
    /// and then advances it.
    /// </summary>
    private ShuffledIndex m_shuffledMonsterId;

    private int m_numPlayerMonsters = 3;

    /// <summary>
    /// One stack per PlayerModifier.eType, indexed by the enum value cast to int; each is created
    /// in the constructor.
    /// </summary>
    private ValueModifierStack[] m_modifiers = new ValueModifierStack[(int)PlayerModifier.eType.Count];

    /// <summary>
    /// Powerups the player owns, kept across bodies; m_powerups holds the instances spawned from
    /// them on the current player object.
    /// </summary>
    private List<Powerup> m_powerupPrefabs = new List<Powerup>();
    private List<Powerup> m_powerups = new List<Powerup>();
    /// <summary>
    /// The single swappable powerup is tracked apart from the lists, and its instance is spawned
    /// only for a hero.
    /// </summary>
    private Powerup m_powerupSwappablePrefab = null;
    private Powerup m_powerupSwappable = null;

    private PlayerMonsterData[] m_monsterData;
    /// <summary>
    /// Index into m_monsterData of the monster being played, or -1 when there is none.
    /// </summary>
    private int m_currMonster = -1;

    private WeaponData m_weapon;

    private Deity m_deity;

    /// <summary>
    /// Player object that receives MSG_ONMODIFIER whenever a modifier stack changes; set in
    /// OnPlayerDataAssigned.
    /// </summary>
    private GameObject m_modifierObserver;

    public Action<PlayerData, eHeroStatTypes, int> CallbackOnHeroStatChange;

    private static readonly string MSG_ONMODIFIER = "MsgOnModifier";
    private static readonly string STR_WEAPONMODIFIER = "WEP";

    /// <summary>
    /// Priority bands passed to the modifier stacks: base modifiers at -2000, hero stat and level
    /// modifiers at -1000, and special modifiers at 1000 plus their own priority.
    /// </summary>
    private static readonly float PRIORITY_BASE = -2000;
    private static readonly float PRIORITY_STAT = -1000;
    private static readonly float PRIORITY_MIN_SPECIAL = 1000;

    public PlayerGameData(int playerId, int numplayerMonsters)
    {
        m_ownerPlayerId = playerId;
        m_numPlayerMonsters = numplayerMonsters;

        // Monster slots are allocated but left null here; SetStartingMonsters fills them.
        m_monsterData = new PlayerMonsterData[m_numPlayerMonsters];
        for (int i = 0; i < (int)PlayerModifier.eType.Count; i++)
        {
            m_modifiers[i] = new ValueModifierStack();
        }

        m_shuffledMonsterId = new ShuffledIndex(m_numPlayerMonsters);

        // A new game starts at level 1 before any XP is collected.
        m_statsGame.IncrementStat(PlayerStats.eStat.Level, 1);

        // Each hero stat begins at its configured starting value, written only into the game set
        // and not into the life or level sets.
        for(int iStat=0; iStat<(int)eHeroStatTypes.Count; ++iStat) 
        {
            var stat = Constants.Get.m_heroStats[iStat];
            m_statsGame.IncrementStat(stat.m_playerStat, stat.m_starting);
        }
    }

    public void SetProfile(Profile profile)
    {
        m_profile = profile;
    }

    /// <summary>
    /// Alive time goes to TimeHero or TimeMonster, while TimeTotal keeps adding the frame time even
    /// while dead.
    /// </summary>
    public void Update(bool isAlive, bool isHero)
    {
        // stats
        if (isAlive)
        {
            var stat = isHero ? PlayerStats.eStat.TimeHero : PlayerStats.eStat.TimeMonster;
            IncrementLifeStat(stat, Time.deltaTime);
        }
        IncrementLifeStat(PlayerStats.eStat.TimeTotal, Time.deltaTime);
    }

    public void OnEncounterEnded()
    {
        // Walks backwards because RemovePowerupPrefab deletes entries from m_powerupPrefabs during
        // the loop.
        for (int i = m_powerupPrefabs.Count - 1; i >= 0; --i)
        {
            var prefab = m_powerupPrefabs[i];
            if (prefab.GetRemoveOnEncounterEnd())
            {
                RemovePowerupPrefab(prefab);
            }
        }
    }

    public void OnBecomeHero()
    {
        // Iterates backwards for the same reason as OnEncounterEnded, dropping powerups flagged to
        // go when the player becomes the hero.
        for (int i = m_powerupPrefabs.Count - 1; i >= 0; --i)
        {
            var prefab = m_powerupPrefabs[i];
            if (prefab.GetRemoveOnBecomeHero())
            {
                RemovePowerupPrefab(prefab);
            }
        }
    }

    public void OnPlayerDied(bool isHero, bool inhabitingFodder)
    {
        // Only a monster has a current monster slot; clearing it also strips the "MonsterLevel"
        // modifiers.
        if (!isHero)
        {
            ClearCurrentMonster();
        }

        // Powerups receive OnDeath with the fodder flag before any are removed, so death-removed
        // powerups still see the message.
        MessagePowerups("OnDeath", inhabitingFodder);

        // remove death powerups only when didn't die to fodder
        if(!inhabitingFodder)
        {
            for (int i = m_powerupPrefabs.Count - 1; i >= 0; --i)
            {
                var prefab = m_powerupPrefabs[i];
                if (prefab.GetRemoveOnDeath())
                {
                    RemovePowerupPrefab(prefab);
                }
            }
        }

        // The death is counted before the life stats are merged into m_statsLifeMax and reset, so
        // the merged life record includes it.
        var stat = isHero ? PlayerStats.eStat.DeathsHero : PlayerStats.eStat.DeathsMonster;
        IncrementLifeStat(stat, 1);

        m_statsLifeMax.MaxStats(m_statsLife);
        m_statsLife.Reset();
    }

    public void OnGameStart()
    {
        IncrementLifeStat(PlayerStats.eStat.GamesStarted, 1);
    }

    public void OnLevelStart()
    {
        m_statsLevel.Reset();
    }

    public void OnLevelComplete()
    {
        // Life stats are merged here without being reset; the profile's best-game record is
        // skipped when no profile is attached.
        m_statsLifeMax.MaxStats(m_statsLife);
        m_statsLevelMax.MaxStats(m_statsLevel);

        if (m_profile != null)
        {
            m_profile.m_statsGameMax.MaxStats(m_statsGame);
        }
    }

    public void OnGameComplete(bool won)
    {
        // A win counts as a boss kill, then the game totals are merged into the profile's per-stat
        // best.
        if (won)
        {
            IncrementLifeStat(PlayerStats.eStat.KillsBoss, 1);
        }
        IncrementLifeStat(PlayerStats.eStat.GamesCompleted, 1);

        if (m_profile != null)
        {
            m_profile.m_statsGameMax.MaxStats(m_statsGame);
        }
    }

    public void OnPlayerDataAssigned(GameObject player, bool isHero, bool isAlive, bool inhabiting)
    {
        // The observer is set before powerups spawn so modifier changes made during spawning reach
        // the new object.
        m_modifierObserver = player;
        InstantiatePowerups(player, isHero, isAlive, inhabiting);
    }

    public void OnHeroChange()
    {
    }

    public void OnAttackFirstHit(bool isHero, bool otherIsHero)
    {
        // Hitting a hero records HitsHero and earns FavourPerHit; hitting anything else records
        // HitsMonster with no favour. Powerups get OnHitEnemy only when the attacker is the hero.
        var stat = PlayerStats.eStat.HitsHero;
        if (!otherIsHero)
        {
            stat = PlayerStats.eStat.HitsMonster;
        }
        else
        {
            OnFavourCollected(SystemBalance.FavourPerHit);
        }
        IncrementLifeStat(stat, 1);

        if (isHero)
        {
            MessagePowerups("OnHitEnemy");
        }
    }

    public void OnDamagedPlayer(bool hero, bool otherIsHero, float damage)
    {
        var stat = PlayerStats.eStat.DamageHero;
        if (!otherIsHero)
        {
            stat = PlayerStats.eStat.DamageMonster;
        }
        else
        {
            // Damage scales the favour; for example 12 damage to a hero earns 12 × FavourPerDamage
            // favour, and the same 12 goes into DamageHero.
            OnFavourCollected(SystemBalance.FavourPerDamage * damage);
        }
        IncrementLifeStat(stat, damage);
    }

    public void OnKilledPlayer(bool hero, bool otherIsHero, bool isFodder)
    {
        var stat = PlayerStats.eStat.KillsHero;

        // Check if this is the heroBattle
        if (SystemLevel.GetHeroBattleActive())
        {
            OnFavourCollected(SystemBalance.FavourPerHeroBattleKill);
        }
        else
        {
            if (!otherIsHero)
            {
                // A non-fodder monster kill is counted as KillsMonster.
                if (!isFodder)
                {
                    stat = PlayerStats.eStat.KillsMonster;
                }
                OnCollectXP(SystemBalance.XPPerMonsterKilled);
            }
            else
            {
                OnFavourCollected(SystemBalance.FavourPerKill);
                OnCollectXP(SystemBalance.XPPerHeroKilled);
            }
            IncrementLifeStat(stat, 1);
        }
    }

    // PlayerStats

    public PlayerStats StatsGame
    {
        get { return m_statsGame; }
    }

    public PlayerStats StatsLevelMax
    {
        get { return m_statsLevelMax; }
    }

    public PlayerStats StatsLifeMax
    {
        get { return m_statsLifeMax; }
    }

    public PlayerStats StatsLevel
    {
        get { return m_statsLevel; }
    }

    public PlayerStats StatsLife
    {
        get { return m_statsLife; }
    }

    // FAVOUR

    public float FavourEarned
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.FavourEarned);
        }
    }

    public float Favour
    {
        get
        {
            // Favour is earned minus spent and, unlike Vitae and Gold, is not floored.
            return m_statsGame.GetStat(PlayerStats.eStat.FavourEarned) -
                m_statsGame.GetStat(PlayerStats.eStat.FavourSpent);
        }
    }

    // VITAE

    public float Vitae
    {
        get
        {
            // Floored so fractional vitae never counts toward spending; for example earned 7.6 and
            // spent 3 gives 4.
            return Mathf.Floor(m_statsGame.GetStat(PlayerStats.eStat.VitaeEarned) -
                m_statsGame.GetStat(PlayerStats.eStat.VitaeSpent));
        }
    }

    // GOLD

    public float Gold
    {
        get
        {
            return Mathf.Floor(m_statsGame.GetStat(PlayerStats.eStat.GoldEarned) -
                m_statsGame.GetStat(PlayerStats.eStat.GoldSpent));
        }
    }

    // ECTOPLASM

    public float Ectoplasm
    {
        get
        {
            // Boss encounters use a separate earned/spent pool; the HasInstance check covers the
            // case where no SystemLevel exists.
            if (Singleton<SystemLevel>.HasInstance() && SystemLevel.GetBossEncounterActive())
            {
                return m_statsGame.GetStat(PlayerStats.eStat.EctoplasmEarnedBoss) -
                    m_statsGame.GetStat(PlayerStats.eStat.EctoplasmSpentBoss);
            }

            return m_statsGame.GetStat(PlayerStats.eStat.EctoplasmEarned) -
                m_statsGame.GetStat(PlayerStats.eStat.EctoplasmSpent);
        }
    }

    // XP

    public float XP
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.XPEarned) -
                m_statsGame.GetStat(PlayerStats.eStat.XPSpent);
        }
    }

    public float XPEarned
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.XPEarned);
        }
    }

    public float XPRequired
    {
        get
        {
            // Cost of the next level, taken from the XP curve at the current level plus one; at
            // level 3 the curve is evaluated at 4.
            return SystemBalance.XPCurve.Evaluate(m_statsGame.GetStat(PlayerStats.eStat.Level)+1);
        }
    }

    public float Level
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.Level);
        }
    }

    public int BossAttempts
    {
        get
        {
            // Floored so fractional increments never count as an extra attempt.
            return (Mathf.FloorToInt(m_statsGame.GetStat(PlayerStats.eStat.BossAttempts)));
        }
    }

    // HERO

    // HERO VITALITY
    public float HeroVitality
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.HeroVitality);
        }
    }

    // HERO STRENGTH
    public float HeroStrength
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.HeroStrength);
        }
    }

    // HERO DEXTERITY
    public float HeroDexterity
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.HeroDexterity);
        }
    }

    // HERO CHARISMA
    public float HeroCharisma
    {
        get
        {
            return m_statsGame.GetStat(PlayerStats.eStat.HeroCharisma);
        }
    }


    public int GetGoldForFavour()
    {
        // Previews ConvertFavourToGold without spending any favour.
        return Mathf.FloorToInt(Favour * SystemBalance.GoldPerFavour);
    }

    public int ConvertFavourToGold()
    {
        // Converts the whole favour balance into whole gold and spends only the favour those
        // pieces cost; for example Favour 3.7 at 2 gold per favour gives 7 gold. The caller must
        // book the gold itself.
        var gold = Mathf.FloorToInt(Favour * SystemBalance.GoldPerFavour);
        IncrementLifeStat(PlayerStats.eStat.FavourSpent, gold / SystemBalance.GoldPerFavour);
        return gold;
    }

    // Favour Management

    public void OnFavourCollected(float amount)
    {
        IncrementLifeStat(PlayerStats.eStat.FavourEarned, amount);
        // Earning favour at once turns the balance into gold through ConvertFavourToGold, and that
        // gold is booked as GoldEarned.
        IncrementLifeStat(PlayerStats.eStat.GoldEarned, ConvertFavourToGold());
    }

    public bool SpendFavour(float amount)
    {
        // A short balance returns false and leaves the stats untouched; unlike vitae and gold, the
        // amount is not floored.
        if (amount > Favour)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.FavourSpent, amount);
        return true;
    }

    // Vitae Management

    public void OnOtherPlayerLeveledUp()
    {
        // The reward for another player's level-up is scaled by the vitae multiplier before the
        // VitaePerLevel modifier is applied.
        OnVitaeCollected(SystemBalance.VitaePerLevel * SystemBalance.VitaeMultiplier);
    }

    public void OnVitaeCollected(float amount)
    {
        // Every vitae gain passes through the VitaePerLevel modifier stack.
        IncrementLifeStat(PlayerStats.eStat.VitaeEarned, Modify(PlayerModifier.eType.VitaePerLevel, amount));
    }

    public bool CanAffordVitae(float amount)
    {
        // Floors the price to match SpendVitae; for example 4.9 is checked as 4.
        return Mathf.Floor(amount) <= Vitae;
    }

    public bool SpendVitae(float amount)
    {
        amount = Mathf.Floor(amount);
        if (amount > Vitae)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.VitaeSpent, amount);
        return true;
    }

    // Gold Management

    public void OnGoldCollected(float amount)
    {
        IncrementLifeStat(PlayerStats.eStat.GoldEarned, amount);
    }

    public bool SpendGold(float amount, Action <PlayerData, float> CallbackOnSpendGold = null)
    {
        // The price is floored, and the optional callback runs only on success, receiving this
        // player's PlayerData and the floored amount.
        amount = Mathf.Floor(amount);
        if (amount > Gold)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.GoldSpent, amount);

        if (CallbackOnSpendGold != null)
        {
            CallbackOnSpendGold(SystemPlayers.GetPlayer(m_ownerPlayerId), amount);
        }

        return true;
    }

    /// <summary>
    /// Works like SpendGold and is also booked as GoldSpent, but its callback also receives the
    /// damage source.
    /// </summary>
    public bool LoseGold(float amount, DamageSource source = null, Action<PlayerData, DamageSource, float> CallbackOnLoseGold = null)
    {
        amount = Mathf.Floor(amount);

        if (amount > Gold)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.GoldSpent, amount);

        if (CallbackOnLoseGold != null)
        {
            CallbackOnLoseGold(SystemPlayers.GetPlayer(m_ownerPlayerId), source, amount);
        }

        return true;
    }

    // Ectoplasm Management

    public void OnEctoplasmCollected(float amount)
    {
        // The pickup is scaled by the per-pickup balance value and the EctoplasmPerPickup modifier
        // before the cap applies.
        amount = Modify(PlayerModifier.eType.EctoplasmPerPickup, SystemBalance.EctoplasmPerPickup * amount);
        
        float max = Modify(PlayerModifier.eType.EctoplasmMax, SystemBalance.EctoplasmMax);
        float newAmount = Ectoplasm + amount;

        // Trims the gain so the balance reaches the cap exactly; with max 10, balance 8 and gain
        // 5, the new amount is 13, so only 2 is added. If the balance is already above max, amount
        // turns negative and nothing is added.
        if (newAmount > max)
        {
            amount -= (newAmount - max);
        }

        if (amount > 0)
        {
            // Gains go to the boss pool during a boss encounter, the same pool the Ectoplasm
            // property reads.
            IncrementLifeStat((Singleton<SystemLevel>.HasInstance() && SystemLevel.GetBossEncounterActive()) ? PlayerStats.eStat.EctoplasmEarnedBoss : PlayerStats.eStat.EctoplasmEarned, amount);
        }
    }

    public bool SpendEctoplasm(float amount)
    {
        if(amount > Ectoplasm)
        {
            return false;
        }

        IncrementLifeStat((Singleton<SystemLevel>.HasInstance() && SystemLevel.GetBossEncounterActive()) ? PlayerStats.eStat.EctoplasmSpentBoss : PlayerStats.eStat.EctoplasmSpent, amount);

        return true;
    }

    public bool CanSpawnFodder()
    {
        // Each fodder costs EctoplasmFodderCost; GetFodderAvailable floors balance divided by
        // cost, so 25 at cost 10 gives 2.
        return Ectoplasm >= SystemBalance.EctoplasmFodderCost;
    }

    public void OnFodderSpawned()
    {
        // Callers check CanSpawnFodder first; with a short balance SpendEctoplasm changes nothing.
        SpendEctoplasm(SystemBalance.EctoplasmFodderCost);
    }

    public int GetFodderAvailable()
    {
        return Mathf.FloorToInt(Ectoplasm / SystemBalance.EctoplasmFodderCost);
    }

    public void OnBossEncounterStarted()
    {
        IncrementLifeStat(PlayerStats.eStat.BossAttempts, 1);
    }

    public bool CanIncrementHeroStat(eHeroStatTypes type, int amount)
    {
        var settings = Constants.Get.m_heroStats[(int)type];
        // Rounds the current value and rejects only a step further past a bound. At max 10, +1 is
        // refused while -1 is allowed, and an amount of 0 is always allowed.
        var current = Mathf.RoundToInt(m_statsGame.GetStat(settings.m_playerStat));

        if( current <= settings.m_min && amount < 0 ||
            current >= settings.m_max && amount > 0 )
        {
            return false;
        }

        return true;
    }

    public bool IncrementHeroStat(eHeroStatTypes type, int amount)
    {
        var settings = Constants.Get.m_heroStats[(int)type];

        // Floors the current value and clamps the target into min..max; with max 10, current 9 and
        // +3, the target is 10, so only +1 is recorded.
        var current = Mathf.FloorToInt(m_statsGame.GetStat(settings.m_playerStat));
        var newValue = Mathf.Clamp(current + amount, settings.m_min, settings.m_max);

        if( newValue != current )
        {
            IncrementLifeStat(settings.m_playerStat, newValue - current);

            // Remove and add new modifiers if we changed the stat
            RemoveModifiers(settings.m_name);

            foreach(var baseModifier in settings.m_modifiers)
            {
                // Modifiers are rebuilt from the distance to the starting value, not from this
                // change: newValue 8, starting 5 and m_value 0.1 give 0.3 for additive types.
                var value = (newValue - settings.m_starting) * baseModifier.m_value;

                if (baseModifier.m_type == ValueModifier.eModifierType.Multiply)
                {
                    // Multiply modifiers are offset from 1, so the example gives 1.3 and a stat at
                    // its starting value gives ×1.
                    value += 1;
                }

                AddStatModifier(settings.m_name, new PlayerModifier() {
                    m_modify = baseModifier.m_modify,
                    m_value = value,
                    m_type = baseModifier.m_type } );
            }

            if (CallbackOnHeroStatChange != null)
            {
                // Reports the clamped new value, not the requested amount.
                CallbackOnHeroStatChange(SystemPlayers.GetPlayer(m_ownerPlayerId), type, newValue);
            }

            return true; 
        }

        // Reached when clamping leaves the value unchanged; no modifiers or callback are touched.
        return false;
    }

    // XP

    public void OnSpawnXP(int amount)
    {
    }

    public void OnCollectXP(float xp)
    {
        // Zero or negative XP is ignored.
        if (xp <= 0)
            return;

        IncrementLifeStat(PlayerStats.eStat.XPEarned, xp);

        // At most one level per call even if the XP covers several; TutorialSetLevel calls
        // repeatedly to climb further.
        if (XP >= XPRequired)
        {
            // The cost is read before Level rises, so it is the cost of the level being gained.
            IncrementLifeStat(PlayerStats.eStat.XPSpent, XPRequired);
            IncrementLifeStat(PlayerStats.eStat.Level, 1);

            // Upgrade table index for the new level; an index outside the table skips the
            // upgrades.
            int itype = (int)SystemBalance.GetUpgradeType(Level);
            if (Constants.Get.m_heroUpgradeTypes.IsIndexValid(itype))
            {
                Constants.HeroUpgradeType upgrade = Constants.Get.m_heroUpgradeTypes[itype];

                // Add Modifiers 
                foreach (var modifier in upgrade.m_modifiers)
                {
                    // All level upgrades share the "HeroLevel" source and are added rather than
                    // replaced, so each level's upgrade stacks on earlier ones.
                    AddStatModifier("HeroLevel", modifier);
                }

                foreach (var heroStatModifier in upgrade.m_heroStatUpgrades)
                {
                    // Hero stat upgrades go through IncrementHeroStat and are clamped to each
                    // stat's bounds.
                    IncrementHeroStat(heroStatModifier.m_type, heroStatModifier.m_amount);
                }
            }

            // Favour - at level 10 start receiving extra favour
            if (Level > 10)
            {
                // Level has already risen by this point, so extra favour begins with the step to
                // level 11.
                OnFavourCollected(SystemBalance.FavourPerExtraLevel);
            }
           
            // other players get vitae
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                var player = SystemPlayers.GetPlayer(i);
                // Every other active player gains vitae; this instance is skipped by reference
                // comparison.
                if (player.GameData != this && player.IsActive)
                {
                    player.GameData.OnOtherPlayerLeveledUp();
                }
            }
        }
    }

    // tutorial stuff below

    public void TutorialResetLevel()
    {
        // Overwrites values in every set, including the profile's when present, unlike the
        // delta-based IncrementLifeStat.
        TutorialSetStat(PlayerStats.eStat.VitaeEarned, 0);
        TutorialSetStat(PlayerStats.eStat.Level, 0);
        // Level is zeroed everywhere, then only the game set is put back to 1, the same starting
        // level the constructor gives.
        m_statsGame.SetStat(PlayerStats.eStat.Level, 1);
        TutorialSetStat(PlayerStats.eStat.XPEarned, 0);
        TutorialSetStat(PlayerStats.eStat.XPSpent, 0);
    }

    public void TutorialSetLevel(int level)
    {
        while (Level < level)
        {
            // Each pass collects just enough XP for one level; the 0.01 floor keeps the amount
            // positive so OnCollectXP never skips a pass.
            OnCollectXP(Mathf.Max(XPRequired - XP, 0.01f));
        }
    }

    private void TutorialSetStat(PlayerStats.eStat stat, float amount)
    {
        m_statsLife.SetStat(stat, amount);
        m_statsLevel.SetStat(stat, amount);
        m_statsGame.SetStat(stat, amount);
        if (m_profile != null)
        {
            m_profile.m_stats.SetStat(stat, amount);
            m_profile.m_statsSinceLoss.SetStat(stat, amount);
        }
    }

    // Helper Functions

    public void DebugIncrementLifeStat(PlayerStats.eStat stat, float amount)
    {
        IncrementLifeStat(stat, amount);
    }

    private void IncrementLifeStat(PlayerStats.eStat stat, float amount)
    {
        // Single path for stat changes: the same delta goes to the life, level and game totals,
        // and to the profile's overall and since-loss totals when a profile is attached. Max sets
        // are not touched here; they are merged at death and at level or game boundaries.
        m_statsLife.IncrementStat(stat, amount);
        m_statsLevel.IncrementStat(stat, amount);
        m_statsGame.IncrementStat(stat, amount);
        if (m_profile != null)
        {
            m_profile.m_stats.IncrementStat(stat, amount);
            m_profile.m_statsSinceLoss.IncrementStat(stat, amount);
        }
    }

    // WEAPON

    public WeaponData GetWeaponData()
    {
        return m_weapon;
    }

    public void SetWeaponData(WeaponData data)
    {
        m_weapon = data;

        // Clears every modifier under the "WEP" source first so switching weapons does not stack
        // old bonuses.
        RemoveModifiers(STR_WEAPONMODIFIER);
        AddBaseModifier(STR_WEAPONMODIFIER, new PlayerModifier() 
        { 
            m_modify = PlayerModifier.eType.HeroDamage,
            m_value = data.m_damageMult,
            m_type = ValueModifier.eModifierType.Multiply,
            m_priority = 0f
        } );
        // Cooldown uses the reciprocal of the speed multiplier, so speed 2 gives a cooldown factor
        // of 0.5.
        AddBaseModifier(STR_WEAPONMODIFIER, new PlayerModifier() 
        { 
            m_modify = PlayerModifier.eType.HeroAttackCooldown,
            m_value = 1f / data.m_speedMult,
            m_type = ValueModifier.eModifierType.Multiply,
            m_priority = 0f
        } );

        // The weapon's own modifiers go in as special modifiers; null entries are skipped.
        foreach(var mod in data.m_weapon.m_modifiers)
        {
            if (mod != null)
            {
                AddSpecialModifier(STR_WEAPONMODIFIER, mod);
            }
        }
    }

    // MODIFIERS

    public ValueModifierStack GetModifier(PlayerModifier.eType modifier)
    {
        return m_modifiers[(int)modifier];
    }

    public float Modify(PlayerModifier.eType modifier, float baseValue = 1.0f)
    {
        // With the default base of 1, the result is the stack's overall factor for that type.
        return m_modifiers[(int)modifier].Modify(baseValue);
    }

    public void AddBaseModifier(string source, PlayerModifier modifier)
    {
        // Base modifiers are always added as Multiply at PRIORITY_BASE, whatever type and priority
        // the passed modifier carries.
        m_modifiers[(int)modifier.m_modify].Add(source, ValueModifier.eModifierType.Multiply, modifier.m_value, PRIORITY_BASE);
        if (m_modifierObserver != null)
        {
            m_modifierObserver.SendMessage(MSG_ONMODIFIER, modifier.m_modify);
        }
    }

    public void AddStatModifier(string source, PlayerModifier modifier)
    {
        m_modifiers[(int)modifier.m_modify].Add(source, modifier.m_type, modifier.m_value, PRIORITY_STAT);
        if (m_modifierObserver != null)
        {
            m_modifierObserver.SendMessage(MSG_ONMODIFIER, modifier.m_modify);
        }
    }

    public void AddSpecialModifier(string source, PlayerModifier modifier)
    {
        // Special modifiers keep their own type and offset their priority from
        // PRIORITY_MIN_SPECIAL, so priority 5 becomes 1005.
        m_modifiers[(int)modifier.m_modify].Add(source, modifier.m_type, modifier.m_value, PRIORITY_MIN_SPECIAL + modifier.m_priority);
        if (m_modifierObserver != null)
        {
            m_modifierObserver.SendMessage(MSG_ONMODIFIER, modifier.m_modify);
        }
    }
    
    public void RemoveModifiers(string source)
    {
        // Removes this source from every stack. When an observer is set, each stack's size is
        // compared before and after, and only stacks that shrank are reported.
        int count = 0;
        for (int i = 0; i < m_modifiers.Length; ++i)
        {
            var mod = m_modifiers[i];
            if (m_modifierObserver != null)
            {
                count = mod.Count();
            }
            mod.Remove(source);
            if (m_modifierObserver != null && mod.Count() < count)
            {
                m_modifierObserver.SendMessage(MSG_ONMODIFIER, (PlayerModifier.eType) i, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public string DebugGetModifiersString()
    {
        string str = string.Empty;

        // Lists only non-empty stacks, each with its entries and the factor it gives when applied
        // to 1.
        for (int i = 0; i < m_modifiers.Length; ++i)
        {
            var mod = m_modifiers[i];
            if (mod.Count() > 0)
            {
                str += "   " + ((PlayerModifier.eType)(i)).ToString() + ":\n" +
                        mod.DebugGetString("      ");
                str += "    Total=" + mod.Modify(1) + "\n";
            }
        }
        return str;
    }

    // MONSTERS

    public PlayerMonsterData[] GetMonsterData()
    {
        return m_monsterData;
    }

    public PlayerMonsterData GetMonsterDataCurrent()
    {
        // Null while no monster is current.
        if (m_currMonster < 0) return null;

        return m_monsterData[m_currMonster];
    }

    public void SetStartingMonsters(GameObject[] monsters)
    {
        // Rebuilds the roster from the given prefabs with one initialised slot per entry; the
        // array length becomes the monster count.
        m_numPlayerMonsters = monsters.Length;

        m_monsterData = new PlayerMonsterData[m_numPlayerMonsters];
        for (int i=0; i < m_numPlayerMonsters; ++i) 
        {
            m_monsterData[i] = new PlayerMonsterData();
            m_monsterData[i].Initialise( monsters[i] );
        }
    }

    public void ClearCurrentMonster()
    {
        SetCurrentMonster(-1);
    }

    private void SetCurrentMonster(int id)
    {
        // Every change, including clearing, strips "MonsterLevel" modifiers first; an id at or
        // past the roster size becomes -1.
        RemoveModifiers("MonsterLevel");

        if (id >= m_numPlayerMonsters)
        {
            m_currMonster = -1;
            return;
        }
        
        m_currMonster = id;
    }

    public GameObject FindMonsterToSpawn()
    {
        // The slot is read before the shuffle advances, so the next call starts from a different
        // slot.
        int startId = (int)m_shuffledMonsterId;
        m_shuffledMonsterId.Next();

        // find a suitable monster
        if (m_monsterData[startId].GetPrefab() != null)
        {
            // If the drawn slot has a prefab it becomes current; otherwise the call ends with null
            // and no other slot is tried.
            SetCurrentMonster(startId);
            return m_monsterData[startId].GetPrefab();
        }

        // no unlocked monsters!
        m_currMonster = -1;
        return null;
    }
    
    public void OverrideMonsterToSpawnId(int id)
    {
        // Advances the shuffle until its current slot equals id, so the next FindMonsterToSpawn
        // returns that slot.
        while ((int)m_shuffledMonsterId != id )
        {
            m_shuffledMonsterId.Next();
        }
    }

    public bool EvolveRandomMonster()
    {
        int monsterId = -1;
        int evolveId = -1;

        // Makes up to three random tries over slots 0 to 2. Within a slot it scans the evolutions
        // from a random start, wrapping round, and stops at the first one that is unlocked and
        // affordable with current vitae.
        for (int i =0; i<3 && (monsterId < 0 && evolveId < 0); i++)
        {
            int monsterStart = UnityEngine.Random.Range(0, 3);
            var data = GetMonsterData()[monsterStart];
            if (data != null)
            {
                int evolveStart = UnityEngine.Random.Range(0, data.GetEvolvedPrefabs().Length);
                for (int j = 0; j < data.GetEvolvedPrefabs().Length && (monsterId < 0 && evolveId < 0); j++)
                {
                    var evolve = data.GetEvolvedPrefabs()[evolveStart];
                    if (Vitae >= evolve.GetEvolveCost(this, data.GetPrefab()) && 
                        SystemUnlocks.GetUnlocked(evolve.gameObject))
                    {
                        monsterId = monsterStart;
                        evolveId = evolveStart;
                    }

                    evolveStart++;
                    if (evolveStart >= data.GetEvolvedPrefabs().Length)
                    {
                        evolveStart = 0;
                    }
                }

                monsterStart++;
                if (monsterStart >= 3)
                {
                    monsterStart = 0;
                }
            }
        }
        
        // The chosen pair is re-read and its index checked before any vitae is spent.
        if (monsterId >= 0 && evolveId >= 0)
        {
            var monster = GetMonsterData()[monsterId];
            if (monster != null && monster.GetEvolvedPrefabs().IsIndexValid(evolveId))
            {
                // cost determined by current monster, not evolved monster
                var evolve = monster.GetEvolvedPrefabs()[evolveId];
                // The monster evolves only when the spend succeeds; otherwise the method falls
                // through and returns false.
                if ( SpendVitae( evolve.GetEvolveCost(this, monster.GetPrefab()) ) )
                {
                    monster.Evolve(evolveId);
                    return true;
                }
            }
        }

        return false;
    }

    // POWERUPS 

    public void InstantiatePowerups(GameObject playerObject, bool isHero, bool isAlive, bool inhabiting)
    {
        // cleanup instantiated powerups
        foreach(var powerup in m_powerups)
        {
            // Instances from the previous body are despawned first, along with the swappable; null
            // entries are skipped.
            if (powerup != null)
            {
                powerup.gameObject.Despawn();
            }
        }
        m_powerups.Clear();

        if (m_powerupSwappable != null)
        {
            m_powerupSwappable.gameObject.Despawn();
        }
        m_powerupSwappable = null;

        // remove powerups
        for (int i = m_powerupPrefabs.Count - 1; i >= 0 ; --i)
        {
            var powerup = m_powerupPrefabs[i];
            // Prefabs flagged to go when their instance is destroyed lose ownership here;
            // iteration runs backwards because the list shrinks.
            if (powerup.GetRemoveOnInstanceDestroyed())
            {
                m_powerupPrefabs.Remove(powerup);
            }
        }

        // instantiate powerups
        if (playerObject != null && isAlive && !inhabiting)
        {
            // Instances are spawned only for a live player object that is not inhabiting, and only
            // for prefabs whose hero or monster requirement matches.
            for (int i = 0; i < m_powerupPrefabs.Count; ++i)
            {
                var prefab = m_powerupPrefabs[i];
                // isAlive is already true inside this block, so the last argument equals !isHero.
                if (Powerup.GetHeroMonsterRequirementsMet(prefab, isHero, !isHero && isAlive))
                {
                    GameObject powerup = prefab.gameObject.Spawn();
                    if (powerup != null)
                    {
                        var powerupComp = powerup.GetComponent<Powerup>();
                        if (powerupComp != null)
                        {
                            // Only spawned objects that carry a Powerup component are tracked.
                            m_powerups.Add(powerupComp);
                            powerupComp.Initialise(playerObject, prefab);
                        }
                    }
                }
            }

            // swappable
            if (m_powerupSwappablePrefab != null && isHero)
            {
                // The swappable is spawned only for a hero.
                GameObject powerup = m_powerupSwappablePrefab.gameObject.Spawn();
                var powerupComp = powerup.GetComponent<Powerup>();
                if (powerupComp != null)
                {
                    m_powerupSwappable = powerupComp;
                    powerupComp.Initialise(playerObject, m_powerupSwappablePrefab);
                }
            }
        }
    }

    public int GetPowerupCount()
    {
        return m_powerupPrefabs.Count;
    }

    public List<Powerup> GetPowerups()
    {
        // Returns the owned prefab list itself, not the spawned instances.
        return m_powerupPrefabs;
    }

    public bool HasPowerup(Powerup prefab)
    {
        return m_powerupPrefabs.Contains(prefab);
    }

    public Powerup GetPowerupSwappablePrefab()
    {
        return m_powerupSwappablePrefab;
    }

    public Powerup GetPowerupSwappable()
    {
        return m_powerupSwappable;
    }

    public void AddPowerup(Powerup prefab, Powerup instance)
    {
        // Records an instance spawned elsewhere together with its prefab; nothing is spawned or
        // despawned here.
        m_powerupPrefabs.Add(prefab);
        m_powerups.Add(instance);
    }

    public void AddPowerupSwappable(Powerup prefab, Powerup instance)
    {
        m_powerupSwappablePrefab = prefab;
        m_powerupSwappable = instance;
    }

    public void RemovePowerup(Powerup instance)
    {
        if (instance != null)
        {
            // Removal by instance removes its whole prefab, so every instance from that prefab
            // goes too.
            RemovePowerupPrefab(instance.GetPrefab());
        }
        else
        {
            Debug.LogWarning("Failed to remove null powerup");
        }
    }

    public void RemovePowerupPrefab(Powerup prefab)
    {
        if (prefab != null)
        {
            // find powerups and remove

            m_powerupPrefabs.Remove(prefab);
            // Modifiers keyed by the prefab's name are removed together with it.
            RemoveModifiers(prefab.name);

            if (m_powerupSwappablePrefab == prefab)
            {
                m_powerupSwappablePrefab = null;
                if (m_powerupSwappable != null && m_powerupSwappable.gameObject != null)
                {
                    m_powerupSwappable.gameObject.Despawn();
                }
                m_powerupSwappable = null;
            }

            // Walks backwards so RemoveAt does not shift entries still to be visited; null entries
            // are dropped along the way.
            for (int i = m_powerups.Count-1; i >= 0; --i)
            {
                if (i >= m_powerups.Count)
                {
                    --i;
                    continue; // already went threw this, its just been despawned.
                }
                var powerup = m_powerups[i];
                if (powerup == null)
                {
                    m_powerups.RemoveAt(i);
                }
                else if (powerup.GetPrefab() == prefab)
                {
                    m_powerups.RemoveAt(i);
                    var powerupObj = powerup.gameObject;
                    if (powerupObj != null)
                    {
                        powerupObj.Despawn();
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("Failed ro remove null powerup prefab");
        }
    }

    public void ClearPowerups()
    {
        // Strips each owned powerup's modifiers and forgets all powerups, but despawns nothing.
        foreach (var powerup in m_powerupPrefabs)
        {
            RemoveModifiers(powerup.name);
        }

        m_powerupPrefabs.Clear();
        m_powerups.Clear();
        m_powerupSwappablePrefab = null;
        m_powerupSwappable = null;
    }

    public void MessagePowerups(string message)
    {
        // Sends to every live instance and to the swappable; objects without a matching method are
        // ignored.
        foreach (var powerup in m_powerups)
        {
            if (powerup != null)
            {
                powerup.transform.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }

        if (m_powerupSwappable != null)
        {
            m_powerupSwappable.transform.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void MessagePowerups(string message, System.Object value)
    {
        // Same as the one-argument overload, passing value to each receiver.
        foreach (var powerup in m_powerups)
        {
            if (powerup != null)
            {
                powerup.transform.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        if (m_powerupSwappable != null)
        {
            m_powerupSwappable.transform.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }
    }

    // DIETY

    public Deity GetDeity()
    {
        return m_deity;
    }

    public void SetDeity(Deity deity, bool onInit)
    {
        m_deity = deity;

        // Any deity change replaces the monster roster.
        SetStartingMonsters(deity.GetStartingMonsters());

        if (onInit)
        {
            WeaponData data = new WeaponData();
            // On init the weapon comes from the deity, or from the starting weapon table when the
            // deity has none.
            data.Init(deity.GetStartingWeapon() ?? Constants.Get.m_startingWeapons.GetSpawnItem().m_object.GetComponent<Weapon>());
            SetWeaponData(data);
        }

        // Deity modifiers are replaced as a whole under the "deity" source and go in as base
        // multipliers.
        RemoveModifiers("deity");
        foreach (var mod in deity.GetModifiers())
        {
            AddBaseModifier("deity", mod);
        }

        foreach(var heroStat in deity.GetHeroStatModifiers())
        {
            var settings = Constants.Get.m_heroStats[(int)heroStat.m_type];
            var current = Mathf.FloorToInt(m_statsGame.GetStat(settings.m_playerStat));
            // Moves each listed stat to its starting value plus the deity amount, whatever it held
            // before; with starting 5, current 8 and amount 1, the increment is -2, giving 6.
            IncrementHeroStat(heroStat.m_type, (settings.m_starting - current) + heroStat.m_amount);
        }

        // Cancels the game's GoldEarned by adding its negative through IncrementLifeStat, so the
        // same negative delta also lands in the life, level and profile sets. Starting gold and
        // any positive deity bonus are then added.
        IncrementLifeStat(PlayerStats.eStat.GoldEarned, -m_statsGame.GetStat(PlayerStats.eStat.GoldEarned));
        IncrementLifeStat(PlayerStats.eStat.GoldEarned, SystemBalance.GoldStarting);
        if (deity.GetStartingGold() > 0)
        {
            IncrementLifeStat(PlayerStats.eStat.GoldEarned, deity.GetStartingGold());
        }
    }
}
