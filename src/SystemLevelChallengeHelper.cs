/*
 * Runs a challenge level in which a monster player (player one) faces repeated spawns of a hero
 * player (player two). OnSystemLevelStart stores the hero prefab and the GUI, then starts a
 * coroutine on SystemLevel that builds the room, sets up both players, spawns the monster and
 * finally spawns the hero away from it. Each hero death levels the hero up through
 * UpgradeHeroLevel and respawns it. The monster's death sets m_challengeOver, which makes pending
 * hero-death coroutines bail out, and ends the challenge with a pass or fail from the hero's level
 * against a target score. OnSystemLevelStart must run first, because every later coroutine uses
 * the stored m_gui and m_prefabHero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*============================================================================*/
/*                                   Code                                     */
/*============================================================================*/
/** 
 * @ingroup Systems
 * @brief Helper class to Level System for Challenges
 */
[System.Serializable]
public class SystemLevelChallengeHelper
{
    /*============================================================================*/
    /*                                   Interface                                */
    /*============================================================================*/
    /* For Challenge Levels */
    public interface IOwner
    {
        /// <summary>
        /// Implemented by whatever must receive the hero's PlayerData when a challenge starts.
        /// </summary>
        void ChallengeSetHeroPlayerData(PlayerData data);
    }

    /*============================================================================*/
    /*                                   Private/Protected                        */
    /*============================================================================*/
    // A LevelWeapon is a weapon with an optional combo name
    [System.Serializable]
    private class LevelWeapon
    {
        public Weapon m_weapon;
        public string m_comboName;

        public LevelWeapon()
        {
        }

        /// <summary>
        /// Returns the combo name when one is set, otherwise the weapon's name, or null when there
        /// is neither a combo name nor a weapon.
        /// </summary>
        public override string ToString()
        {
            return (string.IsNullOrEmpty(m_comboName) ?
                (m_weapon != null ? m_weapon.m_weaponName : null) : m_comboName);
        }
    }

    /*============================================================================*/
    /*                                   Serialize Fields                         */
    /*============================================================================*/
    [SerializeField]
    private Environment m_environment;
    [SerializeField]
    private Room m_room;
    /// <summary>
    /// The random weapon shop in UpgradeHeroLevel matches these by m_weaponName, not by reference.
    /// </summary>
    [SerializeField]
    private List<Weapon> m_notAllowedWeapons = new List<Weapon>();

    /// <summary>
    /// Indexed by hero level minus one. When this array is non-empty, level-ups use only it and the
    /// random weapon shop is skipped, even for levels past its end.
    /// </summary>
    [SerializeField]
    private LevelWeapon[] m_levelWeapons;
    /// <summary>
    /// Also indexed by hero level minus one; a null entry or a level past the end gives no powerup.
    /// </summary>
    [SerializeField]
    private Powerup[] m_levelPowerups;
    /// <summary>
    /// Granted on a level-up only when m_levelWeapons is empty, just before the shop looks for a
    /// better weapon.
    /// </summary>
    [SerializeField]
    private float m_goldForWeaponsPerLevel = 20;

    [SerializeField]
    private exSpriteAnimClip m_heroSpawnAnim;
    [SerializeField]
    private exSpriteAnimClip m_heroDeathAnim;

    [SerializeField]
    private GameObject m_effectGuiBloodSplash;
    [SerializeField]
    private AudioCue m_soundMonsterKilled;

    [SerializeField]
    private GameObject m_prefabChallengeHud;

    // logic
    private GameObject m_prefabHero;
    private GUIGame m_gui;
    /// <summary>
    /// Set once the monster dies and reset at level start; the hero-death coroutines check it after
    /// their waits to abandon a respawn.
    /// </summary>
    private bool m_challengeOver;
    /// <summary>
    /// Stays null when the debug flag hides the HUD; it is despawned at challenge end.
    /// </summary>
    private GameObject m_challengeHud;

    /*============================================================================*/
    /*                                   Public Methods                           */
    /*============================================================================*/


    //////////////////////////////////////////
    // SystemLevel Handlers
    /**
     * @brief callback from SystemLevel when OnLevelStart is executed
     * @param prefabHero
     * @param gui
     * @param camera
     * */
    public void OnSystemLevelStart(GameObject prefabHero, GUIGame gui, CameraMain camera)
    {
        m_prefabHero = prefabHero;
        m_gui = gui;

        // A plain serializable class cannot start coroutines itself, so they run on SystemLevel's
        // MonoBehaviour.
        SystemLevel.Get.StartCoroutine(CoroutineLevelStartSequence(gui, camera));
    }

    /**
     * @brief OnGameQuit
     * */
    public void OnGameQuit()
    {
        // Quitting reports the challenge as failed, with the hero's level rounded down; e.g. a
        // level of 3.7 reports 3.
        var heroPlayerData = SystemPlayers.GetPlayer(PlayerNumber.TWO);

        // challenge complete fail
        SystemMenu.OnChallengeComplete(Mathf.FloorToInt(heroPlayerData.GameData.Level), false);
    }

    /**
     * @brief Coroutine of level start
     * */
    private IEnumerator CoroutineLevelStartSequence(GUIGame m_gui, CameraMain camera)
    {
        // Reset so a new challenge accepts hero deaths again after an earlier one ended.
        m_challengeOver = false;
        SystemPlayers.Get.OnGameStart();

        // room
        var challengeRoomObj = ExtentionsMethodsPool.Spawn(m_room.gameObject, new Vector3(0, 0, 100));
        var rootRoom = challengeRoomObj.GetComponent<Room>();

        // prepare players
        SystemPlayers.Instance.OnLevelStart();
        // Throughout this helper, player two is the hero and player one the monster.
        var heroPlayerData = SystemPlayers.GetPlayer(PlayerNumber.TWO);

        // set my hero
        SystemLevel.Get.ChallengeSetHeroPlayerData(heroPlayerData);

        // reset name and deity
        heroPlayerData.SetName(string.Empty);
        heroPlayerData.SetDeity(SystemDeity.GetDefaultDeity());

        // set bot difficulty
        SystemBot.Get.SetDifficulty(SystemBot.eDifficulty.Normal);

        // increment challenge stats data
        heroPlayerData.GameData.IncrementHeroStat(eHeroStatTypes.Vitality, -5);
        // The hero starts five points lower in vitality, strength and dexterity; each level-up in
        // UpgradeHeroLevel adds one back to each.
        heroPlayerData.GameData.IncrementHeroStat(eHeroStatTypes.Strength, -5);
        heroPlayerData.GameData.IncrementHeroStat(eHeroStatTypes.Dexterity, -5);

        // get monster player
        var monsterPlayerData = SystemPlayers.GetPlayer(PlayerNumber.ONE);

        // Large, small and decal props each spawn a random count drawn from the room's range and
        // rounded to an int, before the walls are built and the room is marked as entered and
        // occupied.
        rootRoom.SpawnProps(m_environment.GetPropsLarge(), Mathf.RoundToInt(rootRoom.m_maxLargeProps.GetRandom()));
        rootRoom.SpawnProps(m_environment.GetPropsSmall(), Mathf.RoundToInt(rootRoom.m_maxSmallProps.GetRandom()));
        rootRoom.SpawnProps(m_environment.GetPropsDecal(), Mathf.RoundToInt(rootRoom.m_maxDecalProps.GetRandom()));
        rootRoom.BuildWalls();
        rootRoom.OnEnteredFirstTime();
        rootRoom.SetPlayerInRoom(true);

        // first time entering
        m_gui.ShowHeroStats();
        SystemLevel.Get.OnTeleportToRoom(rootRoom);

        /*//////////////
         *   MONSTER START*
         *   //////////////*/

        // quick way
        Player monsterPlayer = null;
        // The cast through Vector2 drops z, so the monster is placed at z = 0 although the room
        // was spawned at z = 100.
        Vector3 playerSpawnPos = rootRoom.CalcRandomPointInRoom(10);

        var monsterGameObject = ExtentionsMethodsPool.Spawn(SystemMenu.GetChallengeModeMonster().gameObject, (Vector3)(Vector2)playerSpawnPos);
        monsterPlayer = monsterGameObject.GetComponent<Player>();
        monsterPlayer.InitAsPlayer(monsterPlayerData);
        // The monster stays in a cutscene until EndCutscene is called after the hero has spawned.
        monsterGameObject.GetComponent<Player>().StartCutscene(false, false);

        /*//////////////
         *   MONSTER END *
         *   //////////////*/

        // start
        m_gui.Hide("CHALLENGE", false);
        yield return Wait.ForEndOfFrame();

        // wait for start
        SystemLevel.Get.FlickerSpawn();
        m_gui.ShowChallengeStart();
        // An unscaled wait, so the two-second intro is not stretched by any active slow motion.
        yield return Wait.ForTimeUnscaled(2);

        // HUD
        if (!SystemDebug.Get.m_challengeModeHidePassedFeature)
        {
            m_challengeHud = ExtentionsMethodsPool.Spawn(m_prefabChallengeHud);
        }

        // Blocks until the challenge start GUI reports itself inactive; there is no timeout.
        while (m_gui.GetChallengeGUIActive())
        {
            yield return Wait.ForEndOfFrame();
        }
        yield return Wait.ForTimeUnscaled(0.25f);

        /*//////////////
         *   HERO START*
         *   //////////////*/

        // quick way
        Player heroPlayer = null;
        // Draws new points until the hero is at least 50 units from the monster in x and y,
        // comparing squared lengths against 2500; retries pass 5 instead of 10.
        Vector3 playerTwoSpawnPos = rootRoom.CalcRandomPointInRoom(10);

        // distance near player one
        while (((Vector2)playerTwoSpawnPos - (Vector2)monsterPlayer.transform.position).sqrMagnitude < (50 * 50))
        {
            playerTwoSpawnPos = rootRoom.CalcRandomPointInRoom(5);
        }

        // spawn "hero"
        var heroGameObject = ExtentionsMethodsPool.Spawn(m_prefabHero, (Vector3)(Vector2)playerTwoSpawnPos, Quaternion.identity);
        heroPlayer = heroGameObject.GetComponent<Player>();
        heroPlayer.SetSpawnAnimation(m_heroSpawnAnim);
        heroPlayer.SetDeathAnimation(m_heroDeathAnim);
        heroPlayer.InitAsPlayer(heroPlayerData);
        heroPlayer.GetComponent<Health>().StartInvincibility("ChalSpawn", 1);
        // The monster is released only after the hero has been spawned and initialised with
        // heroPlayerData.
        monsterPlayer.EndCutscene();

        // end
        m_gui.Show("CHALLENGE");

        // active hero
        m_gui.HideHeroStats();
        m_gui.ShowHeroStats();

        // hide
        m_gui.HideChallengeGUI();

        /*//////////////
         *   HERO END *
         *   //////////////*/
    }

    /*========== Challenge Stuff ==============*/
    /**
     * @brief OnChallengeHeroKilled
     * */
    public void OnChallengeHeroKilled()
    {
        // Ignored once the monster has died, so no level-up or respawn follows the end of the
        // challenge.
        if (!m_challengeOver)
        {
            SystemLevel.Get.StartCoroutine(CoroutineOnChallengeHeroKilled());
        }
    }

    /**
     * @brief CoroutineOnChallengeHeroKilled
     * */
    private IEnumerator CoroutineOnChallengeHeroKilled()
    {
        var monsterPlayerData = SystemPlayers.GetPlayer(PlayerNumber.ONE);
        var monsterHealth = monsterPlayerData.GameObject.GetComponent<Health>();
        // The monster heals by half its maximum health on every hero kill; e.g. a maximum of 100
        // heals 50.
        monsterHealth.Heal(monsterHealth.GetHealthMax() * 0.5f);
        // Slow motion lengthens this scaled wait, so m_challengeOver is checked again afterwards
        // in case the monster died meanwhile.
        yield return Wait.ForTime(2);

        if (m_challengeOver)
        {
            yield break;
        }

        // get hero player
        var heroPlayerData = SystemPlayers.GetPlayer(PlayerNumber.TWO);

        // level up player
        bool wepUp;
        bool spellUp;
        bool vitUp;
        bool strUp;
        bool agiUp;
        string newArtifactName;
        // Leveling happens before the GUI is shown, so the score recorded below already uses the
        // new level.
        UpgradeHeroLevel(heroPlayerData, out wepUp, out spellUp, out vitUp, out strUp, out agiUp, out newArtifactName);

        // stop stuffs
        m_gui.Hide("CHALLENGE", false);
        // Every exit from here on ends the CHALLENGEHERO slow motion, either on cancel or after
        // the ramp at the end.
        SystemTime.SlowMoBegin("CHALLENGEHERO", 0.3f);
        yield return Wait.ForEndOfFrame();
        // If ForTime counts scaled time, multiplying by the time scale makes this about 0.3 real
        // seconds; e.g. at scale 0.3 it waits 0.09 scaled seconds.
        yield return Wait.ForTime(0.3f * SystemTime.GetTimeScale());
        if (m_challengeOver)
        {
            SystemTime.SlowMoEnd("CHALLENGEHERO");
            yield break;
        }

        // record + show LVLUP
        SystemLibrary.SetChallengeScore(SystemMenu.GetChallengeModeMonster().gameObject, Mathf.RoundToInt(heroPlayerData.Level));
        m_gui.ShowChallengeLevel(newArtifactName);
        // Slowed further to 0.1 while the level-up GUI is showing.
        SystemTime.SlowMoBegin("CHALLENGEHERO", 0.1f);
        yield return Wait.ForEndOfFrame();

        // wait until gui stop showing
        while (m_gui.GetChallengeGUIActive())
        {
            yield return Wait.ForEndOfFrame();
            // Checked every frame, so a monster kill during the level-up GUI cancels the respawn
            // and ends the slow motion.
            if (m_challengeOver)
            {
                // cancel!
                SystemTime.SlowMoEnd("CHALLENGEHERO");
                yield break;
            }
        }
        yield return Wait.ForTimeUnscaled(0.15f);

        /*//////////////
         *   HERO START*
         *   //////////////*/

        // quick way
        Player heroPlayer = null;
        // Uses the current room instead of a stored one, and skips the distance check when the
        // monster object is gone.
        Vector3 playerSpawnPos = SystemLevel.GetCurrentRoom().CalcRandomPointInRoom(10);

        // distance near player one
        if (monsterPlayerData != null && monsterPlayerData.GameObject != null)
        {
            Vector3 monsterPos = monsterPlayerData.GameObject.transform.position;
            while (((Vector2)playerSpawnPos - (Vector2)monsterPos).sqrMagnitude < (50 * 50))
            {
                playerSpawnPos = SystemLevel.GetCurrentRoom().CalcRandomPointInRoom(5);
            }
        }

        // spawn "hero"
        var heroGameObject = ExtentionsMethodsPool.Spawn(m_prefabHero, (Vector3)(Vector2)playerSpawnPos, Quaternion.identity);
        heroPlayer = heroGameObject.GetComponent<Player>();
        heroPlayer.SetSpawnAnimation(m_heroSpawnAnim);
        heroPlayer.SetDeathAnimation(m_heroDeathAnim);
        heroPlayer.InitAsPlayer(heroPlayerData);
        heroPlayer.GetComponent<Health>().StartInvincibility("ChalSpawn", 1);

        // adjust timer
        float wait = 0;
        // Ramps slow-motion speed from 0.3 up to 1 over half a real second, since wait grows by
        // deltaTime divided by the time scale; e.g. at scale 0.5 a 0.01 scaled frame counts as
        // 0.02, and at wait 0.25 the speed requested is 0.65.
        while (wait < 0.5f)
        {
            yield return Wait.ForEndOfFrame();
            SystemTime.SlowMoBegin("CHALLENGEHERO", Mathf.Lerp(0.3f, 1, wait / 0.5f));
            wait += Time.deltaTime / SystemTime.GetTimeScale();
        }
        // Ends slow motion after the ramp, then waits a frame before the challenge GUI is shown
        // again.
        SystemTime.SlowMoEnd("CHALLENGEHERO");
        yield return Wait.ForEndOfFrame();

        // end
        m_gui.Show("CHALLENGE");
        yield break;
    }

    /**
     * @brief Level up hero player data
     * @param PlayerData heroPlayerdata
     * @param out bool wepUp
     * @param out bool spellUp
     * @param out bool vitUp
     * @param out bool strUp
     * @param out bool agiUp
     * @param out string newArtifactName
     * */
    private void UpgradeHeroLevel(PlayerData heroPlayerData, out bool wepUp, out bool spellUp, out bool vitUp, out bool strUp, out bool agiUp, out string newArtifactName)
    {
        // Vitality, strength and agility flags are always true because every level-up adds one to
        // each; the weapon and spell flags start false and only the branches below set them.
        wepUp = false;
        spellUp = false;
        vitUp = true;
        strUp = true;
        agiUp = true;
        newArtifactName = null;

        // level up 
        heroPlayerData.GameData.DebugIncrementLifeStat(PlayerStats.eStat.Level, 1);
        heroPlayerData.GameData.IncrementHeroStat(eHeroStatTypes.Vitality, 1);
        heroPlayerData.GameData.IncrementHeroStat(eHeroStatTypes.Dexterity, 1);
        heroPlayerData.GameData.IncrementHeroStat(eHeroStatTypes.Strength, 1);

        // powerup
        var levelIndex = (Mathf.FloorToInt(heroPlayerData.Level) - 1);
        // The index is the hero's level rounded down minus one, e.g. level 3 uses index 2. A
        // powerup found there is collected: a spell sets spellUp, and anything else reports its
        // display name as the new artifact.
        if (m_levelPowerups.Length > 0 && m_levelPowerups.IsIndexValid(levelIndex) && m_levelPowerups[levelIndex] != null)
        {
            Powerup.Collect(m_levelPowerups[levelIndex], heroPlayerData, false, false);
            if (m_levelPowerups[levelIndex].GetPurchasableType() == ePurchasableType.Spell)
            {
                spellUp = true;
            }
            else
            {
                newArtifactName = m_levelPowerups[levelIndex].GetDisplayName();
            }
        }

        // weapon
        if (m_levelWeapons.Length > 0)
        {
            // hardcoded combo
            if (m_levelWeapons.IsIndexValid(levelIndex) && m_levelWeapons[levelIndex].m_weapon != null)
            {
                // A set weapon for this level is equipped with its combo name, through the live
                // Player when the hero is spawned and otherwise stored in the game data.
                var weapData = new WeaponData();
                weapData.Init(m_levelWeapons[levelIndex].m_weapon, m_levelWeapons[levelIndex].m_comboName, true);

                // if player, equip weapon
                if (heroPlayerData.GameObject != null && heroPlayerData.IsHero)
                {
                    var player = heroPlayerData.GameObject.GetComponent<Player>();
                    player.ChangeWeapon(weapData);
                }
                else
                {
                    heroPlayerData.GameData.SetWeaponData(weapData);
                }
                wepUp = true;
            }
        }
        // random weapon shop
        else
        {
            // boost it up kid
            heroPlayerData.GameData.OnGoldCollected(m_goldForWeaponsPerLevel);

            // find weapons
            var weaponCost = heroPlayerData.GameData.GetWeaponData().GetBaseCost();
            // maxCost starts at the current weapon's base cost; the budget goldCost adds the
            // hero's gold to it, so the old weapon's value counts toward the new one.
            var maxCost = weaponCost;
            var goldCost = weaponCost + heroPlayerData.GameData.Gold;
            // Twenty random draws from the weapons group. A candidate must be one bots may
            // purchase, cost more than the best so far, fit the budget and not share a name with a
            // disallowed weapon. Each match is equipped at once, so the last one equipped is the
            // most expensive found.
            for (int i = 0; i < 20; ++i)
            {
                var weaponObj = SystemLevel.GetWeaponsGroup().GetObject();
                if (weaponObj)
                {
                    var weap = weaponObj.GetComponent<Weapon>();
                    var weapData = new WeaponData();
                    weapData.Init(weap);
                    
                    // find the best weapon
                    if (weap != null)
                    {
                        if (weapData.GetShouldBotsPurchase()
                            && weapData.GetBaseCost() > maxCost
                            && weapData.GetBaseCost() <= goldCost
                            && m_notAllowedWeapons.Exists((item) => (item.m_weaponName == weap.m_weaponName)) == false)
                        {
                            // if player, equip weapon
                            if (heroPlayerData.GameObject != null && heroPlayerData.IsHero)
                            {
                                var player = heroPlayerData.GameObject.GetComponent<Player>();
                                player.ChangeWeapon(weapData);
                            }
                            else
                            {
                                heroPlayerData.GameData.SetWeaponData(weapData);
                            }
                            wepUp = true;
                            // Raising maxCost makes later draws need a higher cost. After the loop
                            // the hero pays only the difference, e.g. a current weapon of 30 and
                            // 50 gold let a 70 weapon be bought for 40 gold; nothing is paid when
                            // no weapon qualified.
                            maxCost = weapData.GetBaseCost();
                        }
                    }
                }
            }

            // buy the weapon
            heroPlayerData.GameData.LoseGold(maxCost - weaponCost, null, null);
        }
    }

    /**
     * @brief OnChallengeMonsterKilled
     * */
    public void OnChallengeMonsterKilled()
    {
        // Set before the coroutine starts, so hero-death coroutines already running stop at their
        // next check.
        m_challengeOver = true;
        SystemLevel.Get.StartCoroutine(CoroutineOnChallengeMonsterKilled());
    }

    /**
     * @brief CoroutineOnChallengeMonsterKilled
     * */
    private IEnumerator CoroutineOnChallengeMonsterKilled()
    {
        // stop GUI
        m_gui.Hide("CHALLENGE", false);

        // done
        SystemAudio.Play(m_soundMonsterKilled);

        // tint screen
        if (m_effectGuiBloodSplash != null)
        {
            ExtentionsMethodsPool.Spawn(m_effectGuiBloodSplash);
        }

        SystemTime.SlowMoBegin("CHALLENGEEND", 0.3f);
        yield return Wait.ForEndOfFrame();
        
        // Unscaled waits keep the 0.3 slow motion from stretching the end sequence.
        yield return Wait.ForTimeUnscaled(1);

        // get hero player
        var heroPlayerData = SystemPlayers.GetPlayer(PlayerNumber.TWO);
        if (heroPlayerData.GameObject != null)
        {
            // Puts the current hero in a cutscene only if it is still spawned.
            heroPlayerData.GameObject.GetComponent<Player>().StartCutscene(true, false);
        }

        if (m_challengeHud != null)
        {
            ExtentionsMethodsPool.Despawn(m_challengeHud);
        }

        // The pass or fail shown comes from GetChallengePassed, using the hero's level at this
        // moment.
        m_gui.ShowChallengeEnd(GetChallengePassed());

        yield return Wait.ForTimeUnscaled(1);

        SystemTime.SlowMoEnd("CHALLENGEEND");
        yield return Wait.ForEndOfFrame();

        while (m_gui.GetChallengeGUIActive())
        {
            yield return Wait.ForEndOfFrame();
        }

        // Uses the same time-scale pattern as the hero-death wait, then reports completion as true
        // along with the hero's level rounded down.
        yield return Wait.ForTime(0.5f * SystemTime.GetTimeScale());

        // complete
        SystemMenu.OnChallengeComplete(Mathf.FloorToInt(heroPlayerData.GameData.Level), true);
    }

    /**
     * @brief GetChallengePass
     * */
    private bool GetChallengePassed()
    {
        // pass?
        var monsterEntry = SystemLibrary.GetMonsterEntry(SystemMenu.GetChallengeModeMonster().gameObject);
        // Passed when the hero's level reaches the target score of the monster's library entry;
        // e.g. level 5 against a target of 5 passes.
        return (SystemPlayers.GetHeroPlayerData().GameData.Level >= monsterEntry.m_targetScore);
    }

    /*============================================================================*/
}
