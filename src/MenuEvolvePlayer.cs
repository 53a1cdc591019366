/*
 * Runs one player's panel on the evolve screen between levels. It shows level, wrath and kill
 * skulls, animates the results tally, hosts the monster menu, and drives that menu on its own when
 * the player is a bot. Awake hooks the MenuStateMachine callbacks that Initialise and every later
 * state change depend on. Initialise seeds the shown values from the stats as they were before the
 * last level, so the tally can count up to the game totals. ResultsTally raises the podium one
 * level at a time while the skulls animate. Bot targets are chosen at init and again after each
 * evolve action, and BotUpdate steps the menus toward them on a randomised timer.
 */
using ex2D;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuEvolvePlayer : MonoBehaviour
{
    [SerializeField]
    OverlayText m_name;
    [SerializeField]
    AnimStateMachine m_background;
    [SerializeField]
    AudioCue m_soundLevelUp;
    [SerializeField]
    AudioCue m_soundSkulls;

    [SerializeField]
    MenuEvolveHero m_hero;
    [SerializeField]
    OverlayText m_textLevel;
    [SerializeField]
    MenuFlashEffect m_textLevelFlash;
    [SerializeField]
    GameObject m_textLevelShadow;

    [SerializeField]
    GameObject m_containerWrath;
    [SerializeField]
    TextMesh m_textWrath;
    [SerializeField]
    MenuFlashEffect m_textWrathFlash;

    [SerializeField]
    Transform m_podium;
    [SerializeField]
    exClipping m_podiumClipper;
    [SerializeField]
    exPlane m_podiumSprite;
    [SerializeField]
    exSpriteAnimation m_skulls;
    [SerializeField]
    AnimationCurve m_skullKillCurve;

    [SerializeField]
    GameObject m_godRays;

    [SerializeField]
    Color[] m_flashPlayerColour;

    [SerializeField]
    exSpriteAnimClip[] m_levelUpBackgroundAnims;

    [SerializeField]
    GameObject m_barOutName;
    [SerializeField]
    GameObject m_barOutHero;
    [SerializeField]
    GameObject m_barOutPodiumContainer;
    [SerializeField]
    Transform m_barOutPodium;

    [SerializeField, Header("Menu")]
    MenuButtonMenu m_menu;
    [SerializeField]
    TextMesh m_textMenuDescription;

    [SerializeField, Header("Evolve")]
    MenuEvolvePlayerEvolve m_evolve;

    [SerializeField, Header("Results")]
    float m_timeBetweenLevels = 0.7f;
    [SerializeField]
    float m_soundSkullsRepeatTime = 0.3f;
    [SerializeField]
    float m_podiumHeightMin = -39;
    [SerializeField]
    float m_podiumHeightMax = 2;

    [SerializeField, Header("Ready")]
    exSpriteAnimClip[] m_readyBackgroundAnims;
    [SerializeField]
    float m_readySyncTime = 0.56f;

    [SerializeField, Header("Bots")]
    MinMaxRange m_botSelectionTime = new MinMaxRange(0.2f, 0.5f);
    [SerializeField]
    int m_botButtonReady = 13;

    /// <summary>
    /// Button ids in m_menu. Monster buttons sit at 1 + 3 * index (1, 4, 7), which matches
    /// InitMonsterButtons, the divide by 3 in EvolveIn and the bot targets.
    /// </summary>
    enum eMenu {
        Monster1 = 1,
        Monster2 = 4,
        Monster3 = 7,
        Ready = 10,
    }

    int m_playerId;
    PlayerData m_playerData;
    float m_levelCurr;
    float m_wrathCurr;
    /// <summary>
    /// Divisor in IncrementWrath, set through SetNumberOtherPlayerLevelUps.
    /// </summary>
    float m_numOtherPlayerLevelUps = 0;
    GameObject m_owner;
    MenuStateMachine m_states;
    bool m_debug;
    bool m_botReady;
    /// <summary>
    /// -1 means no target; BotSelectNextUpgrade sets this and the upgrade id together.
    /// </summary>
    int m_botSelectedMonsterId = -1;
    int m_botSelectedUpgradeId = -1;
    float m_botSelectionTimer = 0;

    void Awake( )
    {
        // State callbacks route every enter, update and exit of the MenuStateMachine into this
        // class. The menu stays inactive until the Menu state turns it on.
        m_states = GetComponent<MenuStateMachine>();
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateOnExitState(OnExitState);
        m_states.SetDelegateUpdateState(OnUpdateState);

        m_menu.RegisterInitCallback(OnMenuInitialised);
        m_menu.RegisterSelectionChangeCallback(OnMenuSelectionChange);

        m_menu.SetActive(false);
    }

    void Start()
    {
        m_podiumClipper.AddPlane(m_podiumSprite);
        m_godRays.SetActive(false);
    }

    public void Initialise(GameObject owner, int playerId, bool debug, bool debugSkipResults)
    {
        m_owner = owner;
        m_debug = debug;

        m_playerId = playerId;
        m_playerData = SystemPlayers.GetPlayer(m_playerId);
        // The name text is only overwritten when the player has a non-empty name.
        if (m_name && m_playerData.Name != string.Empty)
        {
            m_name.SetText(m_playerData.Name);
        }

        // Players who are not active get no setup at all unless debug is on.
        if (m_playerData.IsActive || m_debug)
        {
            m_states.SetPlayerId(m_playerId);
            // These arrays are indexed by player id, so each needs an entry for every id in use.
            m_background.SetStateAnim("ResultsFlash", m_levelUpBackgroundAnims[m_playerId]);
            m_background.SetStateAnim("ReadyIn", m_readyBackgroundAnims[m_playerId]);

            if (m_debug)
            {
                // Generate debug data
                float deathsLevel = Random.Range(1, 11);
                // With int arguments Random.Range excludes the upper bound, so deathsLevel is 1 to
                // 10 and levelsGained is 0 to 4.
                float levelsGained = Random.Range(0, 5);

                m_playerData.StatsLevel.SetStat(PlayerStats.eStat.Level, levelsGained);
                // The game total is old plus gained, so GetStatOld(Level) gives back deathsLevel.
                // For example, 3 and 2 store a game level of 5 and a last-level value of 2, which
                // makes the old level 3.
                m_playerData.StatsGame.SetStat(PlayerStats.eStat.Level, deathsLevel + levelsGained);
                m_playerData.StatsLevel.SetStat(PlayerStats.eStat.KillsMonster, deathsLevel * 2);
                m_playerData.StatsGame.SetStat(PlayerStats.eStat.KillsMonster, (deathsLevel + levelsGained) * 2);

                m_playerData.StatsLevel.SetStat(PlayerStats.eStat.XPEarned, levelsGained);
                m_playerData.StatsGame.SetStat(PlayerStats.eStat.XPEarned, deathsLevel + levelsGained);

                // Indexed by playerId, so debug data only covers ids 0 to 3.
                float[] vitaeGainedLevel = new float[] { 45, 40, 35, 30 };
                m_playerData.StatsLevel.SetStat(PlayerStats.eStat.VitaeSpent, 0);
                m_playerData.StatsLevel.SetStat(PlayerStats.eStat.VitaeEarned, vitaeGainedLevel[playerId]);
                m_playerData.StatsGame.SetStat(PlayerStats.eStat.VitaeSpent, 0);
                m_playerData.StatsGame.SetStat(PlayerStats.eStat.VitaeEarned, 100 + vitaeGainedLevel[playerId]);
            }

            // The shown values start at the pre-level stats; the tally then raises the level and
            // IncrementWrath adds the new vitae.
            m_levelCurr = GetStatOld(PlayerStats.eStat.Level);
            if (m_debug && debugSkipResults)
            {
                m_wrathCurr = m_playerData.Vitae;
            }
            else
            {
                // Starting wrath is the vitae earned before the last level minus everything spent
                // so far. With 100 earned before the level and nothing spent, it starts at 100.
                m_wrathCurr = GetStatOld(PlayerStats.eStat.VitaeEarned) - GetStatTotal(PlayerStats.eStat.VitaeSpent);
            }
            m_textLevel.SetText(Mathf.FloorToInt(m_levelCurr).ToString());
            m_textWrath.text = Mathf.FloorToInt(m_wrathCurr).ToString();
            SetSkullsFrame(GetStatOld(PlayerStats.eStat.KillsMonster));
            SetPodiumHeight(m_levelCurr);

            m_hero.Initialise(m_playerId);

            if (m_menu)
            {
                m_menu.SetOwner(gameObject);
                m_menu.SetPlayerId(m_playerId);
            }

            if (m_evolve != null)
            {
                m_evolve.Initialise(gameObject, m_playerId);
            }

            // Init bot
            BotInit();

            // White level number if max level
            int intLevel = Mathf.FloorToInt(m_levelCurr);
            // Uses the white level-10 colour at once when the level is above 10 and the tally has
            // nothing left to add.
            if (intLevel > 10 && intLevel >= Mathf.FloorToInt(GetStatTotal(PlayerStats.eStat.Level)))
            {
                EnableLevel10NumberColour();
            }
        }
    }

    public void SetNumberOtherPlayerLevelUps(float numOtherPlayerLevelUps)
    {
        m_numOtherPlayerLevelUps = numOtherPlayerLevelUps;
    }

    public void EnableGodRays()
    {
        m_godRays.SetActive(true);
    }

    /// <summary>
    /// Runs once m_menu has built its buttons. It fills the monster buttons, shows the description
    /// and sends MsgSpawnEffect to each wrath child and each menu button.
    /// </summary>
    void OnMenuInitialised()
    {
        InitMonsterButtons();
        UpdateMenuDescriptionText();

        m_textMenuDescription.gameObject.SetActive(true);

        for (int i = 0; i < m_containerWrath.transform.childCount; i++)
        {
            m_containerWrath.transform.GetChild(i).SendMessage("MsgSpawnEffect");
        }

        m_menu.MessageButtons("MsgSpawnEffect");
    }

    void OnMenuSelectionChange()
    {
        StartCoroutine(CoroutineOnMenuSelectionChange());
    }

    /// <summary>
    /// Hides the description for 0.15 s after each selection change to give a blink. The text
    /// itself is refreshed every frame in the Menu state.
    /// </summary>
    IEnumerator CoroutineOnMenuSelectionChange()
    {
        m_textMenuDescription.gameObject.SetActive(false);
        yield return Wait.WaitForTime(this, 0.15f);
        m_textMenuDescription.gameObject.SetActive(true);
    }

    public void SetState(string stateName)
    {
        m_states.SetState(stateName);
    }

    public string GetStateName()
    {
        return m_states.GetStateName();
    }

    public PlayerData GetPlayerData()
    {
        return m_playerData;
    }

    /// <summary>
    /// Each call adds an equal share of the vitae earned last level. With 40 earned and 4 other
    /// level-ups, each call adds 10, so after 4 calls the full 40 has been added.
    /// </summary>
    public void IncrementWrath()
    {
        if (SystemDebug.ErrorsEnabled && m_numOtherPlayerLevelUps <= 0)
        {
            Debug.LogError("m_numOtherPlayerLevelUps == 0)");
        }
        m_wrathCurr += GetStatLastLevel(PlayerStats.eStat.VitaeEarned) / m_numOtherPlayerLevelUps;
        m_textWrath.text = Mathf.FloorToInt(m_wrathCurr).ToString();
        m_textWrathFlash.Flash(m_flashPlayerColour[m_playerId]);
    }

    /// <summary>
    /// Replaces the tallied value with the player's real vitae, read after an evolve has spent
    /// some.
    /// </summary>
    void UpdateWrathText()
    {
        m_wrathCurr = m_playerData.GameData.Vitae;
        m_textWrath.text = Mathf.FloorToInt(m_wrathCurr).ToString();
    }

    void Update()
    {
        BotUpdate();
    }

    void OnEnterState(int oldStateId, string oldState)
    {
        // Called on entry, so the current state name is the state being entered.
        switch (m_states.GetStateName())
        {
            case "ResultsTally":
                StartCoroutine(CoroutineResultsTally());
                break;
            case "ResultsOut":
                StartCoroutine(CoroutineResultsOut());
                break;
            case "MenuIn":
                StartCoroutine(CoroutineMenuIn());
                break;
            case "Menu":
                m_menu.SetActive(true);
                InitMonsterButtons();
                UpdateMenuDescriptionText();
                break;
            case "EvolveIn":
                {
                    // Maps a button id to a monster index: (1-1)/3 = 0, (4-1)/3 = 1, (7-1)/3 = 2.
                    int monsterId = (m_menu.GetSelectedId() - 1) / 3;
                    m_evolve.OnShow(monsterId);
                }
                break;
            case "EvolveAction":
                m_evolve.OnEvolve();
                break;
            case "EvolveOut":
            case "EvolveOutFast":
                UpdateWrathText();
                break;
            case "ReadyIn":
                break;
        }
    }

    void InitMonsterButtons()
    {
        for (int i = 0; i < 3; i++)
        {
            // Button ids 1, 4 and 7; any button that is missing is skipped.
            MenuButton button = m_menu.GetButton(((i * 3) + 1));
            if (button != null)
            {
                button.GetComponent<MenuButtonEvolveMonster>().SetMonsterData(m_playerData, i);
            }
        }
    }

    void OnUpdateState(int stateID, string state)
    {
        switch (state)
        {
            case "Menu":
                // Show description of selected monster or upgrade
                UpdateMenuDescriptionText();

                // Back input is ignored for mouse players and while the menu is running an action.
                // The first press jumps to Ready and a second press while on Ready actions it.
                if (m_playerData != null && m_playerData.GetInputDownBack() && m_playerData.ControllerId != eController.Mouse && !m_menu.GetActioning())
                {
                    if (m_menu.GetSelectedId() == (int)eMenu.Ready)
                    {
                        m_menu.ActionSelected();
                    }
                    else
                    {
                        m_menu.SetSelectedItem((int)eMenu.Ready, true);
                    }
                }
                break;
            case "EvolveAction":
                // Polled each frame; the state only moves on to Evolve once the evolve animation
                // reports it has finished.
                if (!m_evolve.GetEvolveInProgress())
                {
                    m_states.QueueState("Evolve");
                }
                break;
            case "ReadyInWait":
                if (SystemTime.TimePassed(m_readySyncTime))
                {
                    m_states.QueueState("Ready");
                }
                break;
            default:
                break;
        }
    }

    void OnExitState(int newStateId, string newState)
    {
        // Leaving EvolveAction chooses the bot's next target, since an evolve has just been done.
        switch (m_states.GetStateName())
        {
            case "EvolveAction":
                BotSelectNextUpgrade();
                break;
        }
    }

    /// <summary>
    /// Value before the last level: the game total minus the last level's share.
    /// </summary>
    float GetStatOld(PlayerStats.eStat stat)
    {
        return (m_playerData.StatsGame.GetStat(stat) - m_playerData.StatsLevel.GetStat(stat));
    }

    float GetStatTotal(PlayerStats.eStat stat)
    {
        return (m_playerData.StatsGame.GetStat(stat));
    }

    float GetStatLastLevel(PlayerStats.eStat stat)
    {
        return (m_playerData.StatsLevel.GetStat(stat));
    }

    /// <summary>
    /// The curve maps a kill count to a skull frame index, rounded down.
    /// </summary>
    int GetSkulls(float kills)
    {
        return Mathf.FloorToInt(m_skullKillCurve.Evaluate(kills));
    }

    void SetSkullsFrame(float kills)
    {
        m_skulls.SetFrame(m_skulls.defaultAnimation.name, GetSkulls(kills));
    }

    void SetPodiumHeight(float level)
    {
        // Lerp uses a tenth of the floored level. Level 0 gives m_podiumHeightMin (-39), level 5
        // gives -18.5, and level 10 gives m_podiumHeightMax (2). Mathf.Lerp clamps its factor, so
        // levels above 10 stay at the maximum.
        m_podium.localPosition = new Vector3(m_podium.localPosition.x, Mathf.Lerp(m_podiumHeightMin, m_podiumHeightMax, Mathf.Floor(level) * 0.1f), m_podium.localPosition.z);
    }

    /// <summary>
    /// The skull animation runs alongside this coroutine. After half an interval, one level is
    /// added each m_timeBetweenLevels. With an old level of 3 and a total of 5, levels 4 and 5 land
    /// at about 0.35 s and 1.05 s, and ResultsWait follows at about 1.75 s.
    /// </summary>
    IEnumerator CoroutineResultsTally()
    {
        StartCoroutine(CoroutineUpdateSkulls());
        yield return Wait.WaitForTime(this, m_timeBetweenLevels * 0.5f);
        int currLevel = Mathf.FloorToInt(GetStatOld(PlayerStats.eStat.Level));
        while (currLevel < Mathf.FloorToInt(GetStatTotal(PlayerStats.eStat.Level)))
        {
            currLevel++;
            StartCoroutine(CoroutineIncreaseLevelPodium(currLevel));
            yield return Wait.WaitForTime(this, m_timeBetweenLevels);
        }
        m_states.SetState("ResultsWait");
    }

    IEnumerator CoroutineUpdateSkulls()
    {
        // Runs as long as the level steps, but at least one interval even when no level was
        // gained. Two levels take 1.4 s with the default 0.7.
        float totalTime = m_timeBetweenLevels * Mathf.Max(1, GetStatTotal(PlayerStats.eStat.Level) - GetStatOld(PlayerStats.eStat.Level));

        float startKills = GetStatOld(PlayerStats.eStat.KillsMonster);
        float endKills = GetStatTotal(PlayerStats.eStat.KillsMonster);

        float currTime = 0;
        while (currTime < totalTime)
        {
            SetSkullsFrame(Mathf.Lerp(startKills, endKills, currTime / totalTime));
            currTime += Time.deltaTime;

            // The skull sound repeats each time SystemTime.TimePassed reports that the repeat time
            // has passed.
            if (m_soundSkulls != null && SystemTime.TimePassed(m_soundSkullsRepeatTime))
            {
                m_soundSkulls.Play();
            }

            // One step per frame. The loop ends before the factor reaches 1, so the final
            // SetSkullsFrame after it makes sure the end frame is shown.
            yield return new WaitForEndOfFrame();
        }

        SetSkullsFrame(endKills);
    }

    /// <summary>
    /// A squash and stretch bounce for one level. The podium jumps 0.5 up, is set to the new
    /// height, then jumps again, while the hero is squashed, stretched and restored. It takes 0.21
    /// s of waits, which is shorter than the default 0.7 s between levels.
    /// </summary>
    IEnumerator CoroutineIncreaseLevelPodium(int level)
    {
        Transform heroTransform = m_hero.transform;

        m_background.QueueState("ResultsFlash");
        if (m_soundLevelUp != null)
        {
            m_soundLevelUp.Play();
        }

        m_podium.Translate(Vector3.up * 0.5f);

        heroTransform.localScale = new Vector3(1.2f, 0.9f, 1.0f);
        yield return Wait.WaitForTime(this, 0.07f);
        SetPodiumHeight(level);
        m_podium.Translate(Vector3.up * 0.5f);

        heroTransform.localScale = new Vector3(1.2f, 0.9f, 1.0f);

        m_hero.GetComponent<ColorTinterBase>().StartFlash(new ColorTinterBase.FlashTintData
        {
            m_colour = m_flashPlayerColour[m_playerId], 
            m_duration = 0.21f,
            m_rate = 0.14f
        });

        m_textLevel.SetText(level.ToString());
        // Below 10 the number flashes in the player's colour. At 10 and above it takes the
        // level-10 colour and flashes toward white.
        if(level < 10)
        {
            m_textLevelFlash.Flash(m_flashPlayerColour[m_playerId], 1.1f);
        }
        else
        {
            EnableLevel10NumberColour();

            // Flash toward white
            m_textLevelFlash.Flash(Color.white, 0.9f);
        }

        // The owner gets MsgOnAddLevel once for each level gained, with this panel as the
        // argument.
        m_owner.SendMessage("MsgOnAddLevel", this);

        yield return Wait.WaitForTime(this, 0.07f);
        heroTransform.localScale = new Vector3(0.93f, 1.02f, 1.0f);
        yield return Wait.WaitForTime(this, 0.07f);
        SetPodiumHeight(level);
        yield return Wait.WaitForTime(this, 0.07f);
        heroTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Bar transition out. The podium bar is scaled to the podium's height above its minimum and
    /// shown for 0.1 s. The name and wrath are then hidden, and the name and hero bars flash for
    /// 0.07 s.
    /// </summary>
    IEnumerator CoroutineResultsOut()
    {
        m_name.SetTemporaryColour(Color.white);
        m_name.transform.localScale = new Vector3(0.8f, 1.2f, 1.0f);

        float podiumheight = m_podium.localPosition.y - m_podiumHeightMin;
        m_barOutPodium.localScale = new Vector3(m_barOutPodium.localScale.x, podiumheight, 1.0f);
        m_barOutPodiumContainer.SetActive(true);
        m_barOutName.SetActive(false);
        m_barOutHero.SetActive(false);

        yield return Wait.WaitForTime(this, 0.1f);

        m_barOutPodium.gameObject.SetActive(false);

        m_name.UpdateColours();
        m_name.transform.localScale = Vector3.one;
        m_name.gameObject.SetActive(false);

        m_containerWrath.SetActive(false);

        m_barOutName.SetActive(true);
        m_barOutHero.SetActive(true);
        // Lines the bar up with the hero's x and y while keeping the bar's own depth.
        m_barOutHero.transform.position = m_hero.transform.position.WithZ(m_barOutHero.transform.position.z);
        m_barOutPodiumContainer.SetActive(false);
        yield return Wait.WaitForTime(this, 0.07f);
        m_barOutName.SetActive(false);
        m_barOutHero.SetActive(false);
    }

    IEnumerator CoroutineMenuIn()
    {
        // Do bar effect again when menu IN transition complete
        yield return Wait.WaitForTime(this, 0.07f);
        // Together with the wait above, 0.23 s passes before the name bar shows for 0.05 s.
        yield return Wait.WaitForTime(this, 0.06f);
        yield return Wait.WaitForTime(this, 0.05f);
        yield return Wait.WaitForTime(this, 0.05f);

        m_barOutName.SetActive(true);

        yield return Wait.WaitForTime(this, 0.05f);

        m_barOutName.SetActive(false);
        m_name.gameObject.SetActive(true);

        m_name.SetTemporaryColour(Color.white);
        m_name.transform.localScale = new Vector3(0.8f, 1.2f, 1.0f);

        // Scale in selected button
        m_menu.GetSelectedButton().GetComponent<MenuButtonEvolve>().PlaySpawnAnim();

        yield return Wait.WaitForTime(this, 0.05f);

        m_name.UpdateColours();
        m_name.transform.localScale = Vector3.one;
    }

    void UpdateMenuDescriptionText()
    {
        // Guard against no selected button.
        if(m_menu.GetSelectedButton() != null)
        {
            m_textMenuDescription.text = m_menu.GetSelectedButton().GetComponent<MenuButtonEvolve>().GetDisplayText();
        }
    }

    /// <summary>
    /// Used when the level reaches 10 or more. It re-enables and forces the level's colour
    /// controller and turns on the shadow with its own forced colour.
    /// </summary>
    void EnableLevel10NumberColour()
    {
        // Turn level colour text back on, if it was turned off
        MenuPlayerColour colourController = m_textLevel.GetComponent<MenuPlayerColour>();
        colourController.enabled = true;
        colourController.ForceSet();

        // Change level text shadow colour. Should only be for level 10
        m_textLevelShadow.SetActive(true);
        m_textLevelShadow.GetComponent<MenuPlayerColour>().ForceSet();
    }

    // Messages

    void MsgOnReady()
    {
        // Handled by name as a Unity message; it moves straight to MenuToReady.
        m_states.SetState("MenuToReady");
    }

    void MsgOnSelectMonster()
    {
        m_states.SetState("MenuToEvolve");
    }

    // Bot Functions

    void BotSelectNextUpgrade()
    {
        m_botSelectedMonsterId = -1;
        m_botSelectedUpgradeId = -1;
        m_botReady = false;
        int monsterId = Random.Range(0, 3);
        for (int monsterIter = 0; monsterIter < 3 && (m_botSelectedMonsterId < 0 && m_botSelectedUpgradeId < 0); monsterIter++)
        {
            PlayerMonsterData monsterData = m_playerData.GameData.GetMonsterData()[monsterId];
            if (monsterData != null)
            {
                // A random start upgrade, so bots do not always pick the first affordable one.
                int upgradeId = Random.Range(0, monsterData.GetEvolvedPrefabs().Length);
                for (int upgradeIter = 0; upgradeIter < monsterData.GetEvolvedPrefabs().Length && (m_botSelectedMonsterId < 0 && m_botSelectedUpgradeId < 0); upgradeIter++)
                {
                    Player upgradeIterator = monsterData.GetEvolvedPrefabs()[upgradeId];
                    if (m_playerData.GameData.Vitae >= upgradeIterator.GetEvolveCost(m_playerData.GameData, monsterData.GetPrefab()) && SystemUnlocks.GetUnlocked(upgradeIterator.gameObject))
                    {
                        // Circular evolutions are accepted only 2% of the times they are reached.
                        if (!upgradeIterator.GetIsEvolveCircular(monsterData.GetPrefab()) || Random.value < 0.02f)
                        {
                            m_botSelectedMonsterId = monsterId;
                            m_botSelectedUpgradeId = upgradeId;
                        }
                    }

                    upgradeId++;
                    if (upgradeId >= monsterData.GetEvolvedPrefabs().Length)
                    {
                        upgradeId = 0;
                    }
                }
            }

            monsterId++;
            if (monsterId >= 3)
            {
                monsterId = 0;
            }
        }

        // Mark the bot as ready if they didn't select a new upgrade
        m_botReady = m_botSelectedMonsterId < 0 || m_botSelectedUpgradeId < 0;
    }

    void BotInit()
    {
        BotSelectNextUpgrade();
    }

    /// <summary>
    /// Does nothing for human players. In Menu the bot heads for Ready or for its chosen monster's
    /// button. In Evolve it backs out through button 2 of the evolve menu when the selected monster
    /// is not its target, and otherwise heads for the upgrade.
    /// </summary>
    void BotUpdate()
    {
        if (!m_playerData.IsBot)
        {
            return;
        }

        if (m_states.GetStateName() == "Menu")
        {
            if (m_botReady)
            {
                // navigate to ready and right if not. Action if so
                BotNavigateAndAction(m_menu, m_botButtonReady);
            }
            else if (m_botSelectedMonsterId >= 0)
            {
                BotNavigateAndAction(m_menu, 1 + m_botSelectedMonsterId * 3);
            }
        }
        else if (m_states.GetStateName() == "Evolve")
        {
            if (m_menu.GetSelectedId() != (1 + m_botSelectedMonsterId * 3))
            {
                // Back out if selected the wrong monster or we haven't found a monster with an upgrade
                BotNavigateAndAction(m_evolve.GetMenu(), 2);
            }
            else
            {
                BotNavigateAndAction(m_evolve.GetMenu(), m_botSelectedUpgradeId);
            }
        }
        else
        {
            // Outside Menu and Evolve the timer is reset to the current selection time minus 0.5
            // to 0.7 s, so the bot's first step in a menu comes 0.5 to 0.7 s after entering.
            m_botSelectionTimer = m_botSelectionTime;
            m_botSelectionTimer -= Random.Range(0.5f, 0.7f);
        }
    }

    /// <summary>
    /// Time adds up until it passes the randomised threshold. A new threshold is then drawn, the
    /// timer is reset and one navigation step is taken. The selection is only actioned once
    /// NavigateTo returns true, and the result of that action is returned.
    /// </summary>
    bool BotNavigateAndAction(MenuButtonMenu menu, int target)
    {
        m_botSelectionTimer += Time.deltaTime;
        if (m_botSelectionTimer > m_botSelectionTime)
        {
            m_botSelectionTime.Randomise();
            m_botSelectionTimer = 0;
            if (menu.NavigateTo(target))
            {
                return menu.ActionSelected();
            }
        }

        return false;
    }
}
