/*
 * Runs the in-game HUD. Start spawns one GUIPlayer per player slot, and UpdatePlayerGuiPositions
 * lays the active ones out along the bottom border, or shows only the hero's GUIPlayer beside the
 * hero stats panel. Hide adds a named request to one of two sets and hides everything at once;
 * Show removes that name and restores the HUD only when both sets are empty and SystemMain's
 * hidden flag is off. Each frame Update follows that flag and the active player count, tracks the
 * hero's kill streak across locked-door encounters, and opens the stats panel once ShowHeroStats
 * has been counted. The store box and the stats panel use counters so that nested show and hide
 * calls balance, and the end-of-encounter banner is a coroutine that Hide and OnDisable can cut
 * short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIGame : MonoBehaviour
{
	[SerializeField]
	private GameObject m_bottomBorder;
    [SerializeField]
    private GameObject m_bottomBorder2p;
    [SerializeField]
    private GUIPlayer m_prefabGUIPlayer;
    [SerializeField]
    private GameObject m_prefabGUIChallengeStart;
    [SerializeField]
    private GameObject m_prefabGUIChallengeLevel;
    [SerializeField]
    private GameObject m_prefabGUIChallengeEnd;

    /// <summary>
    /// Indexed by player id, one entry per slot up to MAX_PLAYERS. It is filled in Start, so calls
    /// made before Start see null entries.
    /// </summary>
    private GUIPlayer[] m_players = new GUIPlayer[Constants.MAX_PLAYERS]; 
	/// <summary>
	/// Starts at -1 so the first Update with the HUD shown sees a change and lays out the players.
	/// It also picks which offset table UpdatePlayerGuiPositions uses.
	/// </summary>
	private int m_numActivePlayers = -1;
	
    [SerializeField]
    private GUIStore m_guiStore;
    [SerializeField]
    private GUIHeroStats m_guiHeroStats;
	
	private bool m_show;

    private GameObject m_activeGuiChallengeLevel;

    /// <summary>
    /// m_plrOffsetN[k] is the horizontal offset ratio of the k-th active player when N are active.
    /// For example, with 3 active the second active slot gets m_plrOffset3[1]. Any count other than
    /// 2, 3 or 4 falls back to m_plrOffset1.
    /// </summary>
    [SerializeField]
    private float[] m_plrOffset1 = new float[1];
    [SerializeField]
    private float[] m_plrOffset2 = new float[2];
    [SerializeField]
    private float[] m_plrOffset3 = new float[3];
    [SerializeField]
    private float[] m_plrOffset4 = new float[4];

    /// <summary>
    /// Base value returned by GetCurrentHeight; 4 is added while hero stats are counted, so 17
    /// becomes 21.
    /// </summary>
    [SerializeField]
	private float m_guiHeight = 17.0f;

    [SerializeField]
    private GameObject m_insertCoin;

    public void RefreshData()
    {
        // Indexes m_players directly, so this needs Start to have filled the array first.
        for (int id = 0; id < m_players.Length; ++id)
        {
            PlayerData playerData = SystemPlayers.GetPlayer(id);
            if (playerData.IsActiveNonTemporary)
            {
                m_players[id].RefreshAllData();
            }
        }
    }

    public float GetCurrentHeight()
    {
        // Only the global hidden flag or a zoom-style hide makes the height zero; a plain Hide
        // still reports the full height.
        if (SystemMain.GetGUIHidden() || m_guiHideWithZoomList.Count > 0)
        {
            return 0.0f;
        }

        if (m_showCountHeroStats > 0 && m_guiHeroStats != null)
        {
            return m_guiHeight + 4.0f;
        }

        return m_guiHeight;
    }

	/// <summary>
	/// Every slot gets a GUIPlayer whatever its state, so later layout only toggles them active.
	/// The HUD then starts hidden under the "Spawn" request.
	/// </summary>
	void Start ()
	{
        if (m_prefabGUIPlayer != null)
        {
            for (int i = 0; i < Constants.MAX_PLAYERS; i++)
            {
                GameObject guiPlayer = m_prefabGUIPlayer.gameObject.Spawn();
                m_players[i] = guiPlayer.GetComponent<GUIPlayer>();

                PlayerData p = SystemPlayers.GetPlayer(i);
                m_players[i].SetPlayer(i);
                // Inactive slots keep their object but start disabled; UpdatePlayerGuiPositions
                // turns them on later.
                m_players[i].gameObject.SetActive(p.IsActiveNonTemporary);

                // don't want transform being affected when pause menu moves in game gui around
                m_players[i].transform.parent = transform;
            }
        }

	    // The HUD stays hidden until some caller issues Show("Spawn"), since Show needs every hide
	    // name removed.
	    Hide("Spawn");
	    // The insert-coin prompt is shown only in attract mode.
	    m_insertCoin.SetActive(SystemMenu.GetAttractMode());
        m_killStreak.gameObject.SetActive(false);
	}
	
    // Have to update GUI posions when hero stats window is or isn't visible
    // since they affect where the GUI is drawn
    private void UpdatePlayerGuiPositions()
    {
        // Show lays the players out again when the HUD reappears.
        if (!m_show) return;
        // set positions of players
        // count number of since some may be in menu
        int numActive = 0;
        // Chosen by m_numActivePlayers and not by counting, so a count set through
        // OverrideNumPlayers drives the layout too.
        float[] offsets = m_plrOffset1;
        if (m_numActivePlayers == 2) offsets = m_plrOffset2;
        if (m_numActivePlayers == 3) offsets = m_plrOffset3;
        if (m_numActivePlayers == 4) offsets = m_plrOffset4;

        // Normal layout: slots are walked in id order, and the first m_numActivePlayers active
        // ones take offsets[0], offsets[1] and so on. Example: override 1 with players 0 and 1
        // both active puts slot 0 at m_plrOffset1[0] and hides slot 1.
        if(m_guiHeroStats.IsShown() == false)
        {
            for (int i = 0; i < Constants.MAX_PLAYERS; i++)
            {
                PlayerData p = SystemPlayers.GetPlayer(i);
                if (p.IsActiveNonTemporary && numActive < m_numActivePlayers)
                {
                    m_players[i].gameObject.SetActive(true);

                    ScreenAlign align = m_players[i].gameObject.GetComponent<ScreenAlign>();
                    align.m_horizontal = ScreenAlign.eAlignHorizontal.Left;
                    align.m_offsetRatio.x = offsets[numActive];
                    align.m_offset.y = 0;
                    align.ForceUpdate();

                    numActive++;

                    m_players[i].ShowStreak();
                }
                else
                {
                    m_players[i].gameObject.SetActive(false);
                }

                // Every slot, shown or not, receives the current element mask so it is up to date
                // when it is activated later.
                m_players[i].SetEnabledGuiElements(m_enabledGuiElements);
            }

            // set the border position
            ScreenAlign borderAlign = m_bottomBorder.GetComponent<ScreenAlign>();
            borderAlign.m_offset.y = 0;
            borderAlign.ForceUpdate();
        }
        // when stats shown move gui out of view
        // but use our left/right alignment 
        else
        {
            // Stats layout: only the GUIPlayer whose id matches the hero is kept. Horizontal
            // alignment is switched off so the x set on localPosition stays after ForceUpdate.
            for (int i = 0; i < m_players.Length; i++)
            {
                int playerId = m_players[i].GetPlayerId();
                if(playerId == SystemPlayers.GetHeroPlayerData().Id)
                {
                    m_players[i].gameObject.SetActive(true);

                    ScreenAlign align = m_players[i].gameObject.GetComponent<ScreenAlign>();
                    align.m_horizontal = ScreenAlign.eAlignHorizontal.None;
                    align.m_offset.y = m_guiHeroStats.GetPlayerGuiOffset().y;
                    Transform t = m_players[i].transform;
                    t.localPosition = new Vector3(m_guiHeroStats.GetPlayerGuiOffset().x, 0, t.localPosition.z);
            
                    // ForceUpdate runs before the panel is moved so that t.position already holds
                    // the new place when the stats panel is lined up under it.
                    align.ForceUpdate();

                    Transform stats = m_guiHeroStats.transform;
                    stats.position = new Vector3(t.position.x, stats.position.y, stats.position.z);

                    // During a boss encounter the streak display is hidden on the hero's
                    // GUIPlayer.
                    if (Singleton<SystemLevel>.HasInstance() && SystemLevel.GetBossEncounterActive())
                    {
                        m_players[i].HideStreak();
                    }
                }
                else
                {
                    m_players[i].gameObject.SetActive(false);
                }
            }

            // set the border position
            ScreenAlign borderAlign = m_bottomBorder.GetComponent<ScreenAlign>();
            // The border drops to the stats panel's background offset; the normal branch and
            // CleanUpCoroutineEndEncounter put it back to 0.
            borderAlign.m_offset.y = m_guiHeroStats.GetBackgroundGuiOffset();
            borderAlign.ForceUpdate();
        }
    }

    // Update is called once per frame
	private bool m_guiHidden;
	void Update () 
	{
        // Acts only when SystemMain's flag changes, so Hide("Main") or Show("Main") runs once per
        // switch and not every frame.
        if (m_guiHidden != SystemMain.GetGUIHidden())
        {
            // The flag is flipped before Show is called, because Show returns early while
            // m_guiHidden is still true.
            m_guiHidden = !m_guiHidden;
            if (m_guiHidden)
            {
                Hide("Main");
            }
            else
            {
                Show("Main");
            }
        }
        
        // don't show when not show
        if (!m_show) return;
        
        // see if number of active players has changed
        // add some delay in start menu so gui doesn't flicker into empty levels before players join
	    if (m_numActivePlayers != SystemPlayers.GetNumActivePlayers() &&
            m_prefabGUIPlayer != null)
        {
            // While an override is set and the count already equals it, real player count changes
            // are ignored. Example: override 1 with 2 players active keeps m_numActivePlayers at
            // 1.
            if (m_overrideNumPlayers < 0 || m_numActivePlayers != m_overrideNumPlayers)
            {
                m_numActivePlayers = SystemPlayers.GetNumActivePlayers();
                // With no active players the layout is left as it is, but the border is still
                // shown.
                if (m_numActivePlayers > 0) UpdatePlayerGuiPositions();
                if (m_bottomBorder != null) m_bottomBorder.SetActive(true);
                if (m_bottomBorder2p != null) m_bottomBorder2p.SetActive(false);
            }
        }

        UpdateKillStreak();

        // only show stats if gui is being show, ie not when pause menu is up
        if (m_showCountHeroStats > 0 && !m_guiHeroStats.IsShown() && !m_endEncounterActive)
        {
            m_guiHeroStats.Show(SystemLevel.GetHeroPlayerData());
            UpdatePlayerGuiPositions();
        }
    }

    /// <summary>
    /// Streak state: Pre becomes Mid while doors are locked, and Mid becomes Ended once they
    /// unlock. It returns to Pre only when the streak popup coroutine finishes or the cleanup runs;
    /// otherwise the next door lock makes it Mid again.
    /// </summary>
    private enum eEncounterState { ESPreEncounter, ESMidEncounter, ESEncounterEnded }
    private eEncounterState m_streakState = eEncounterState.ESPreEncounter;

    /// <summary>
    /// Reads the hero's KillsMonster life stat each frame. While no encounter has started, the
    /// baseline follows the stat so kills made before the doors lock don't count toward a
    /// milestone.
    /// </summary>
    void UpdateKillStreak()
    {
        // Exits quietly outside a level or before a hero exists.
        if (!Singleton<SystemLevel>.HasInstance() || SystemLevel.GetHeroPlayerData() == null)
            return;

        // If they don't have it active id rather reset everything then
        if (!m_enabledGuiElements.IsSet((int)eGuiElements.Streak))
            return;

        if (m_heroCurrentKillStreak != SystemLevel.GetHeroPlayerData().StatsLife.GetStat(PlayerStats.eStat.KillsMonster))
        {
            m_heroCurrentKillStreak = SystemLevel.GetHeroPlayerData().StatsLife.GetStat(PlayerStats.eStat.KillsMonster);

            if (m_streakState == eEncounterState.ESPreEncounter)
            {
                m_heroPreviousKillStreak = m_heroCurrentKillStreak;
            }

            //Update the top streak
            if (SystemPlayers.GetTopKillStreak() < m_heroCurrentKillStreak)
            {
                // Marks a new record only when the previous owner is a different, non-empty name,
                // so a first record or extending your own doesn't count.
                if (SystemLevel.GetHeroPlayerData().Name != SystemPlayers.GetTopKillStreakOwner() && SystemPlayers.GetTopKillStreakOwner() != string.Empty)
                    m_newTopKillStreakRecord = true;

                SystemPlayers.SetTopKillStreakOwner(SystemLevel.GetHeroPlayerData().Name);
                SystemPlayers.SetTopKillStreak(m_heroCurrentKillStreak);
            }
        }

        // Check crrent encounter state
        if (SystemLevel.GetDoorsLocked())
        {
            m_streakState = eEncounterState.ESMidEncounter;
        }
        else
        {
            // We've finished encounter and can move on to deciding if we should show or not
            if (m_streakState == eEncounterState.ESMidEncounter)
            {
                m_streakState = eEncounterState.ESEncounterEnded;
            }
        }

        // Runs every frame while the state is Ended. Because the baseline is set to the current
        // value at the end of each pass, a milestone fires once and not on later frames.
        if (m_streakState == eEncounterState.ESEncounterEnded)
        {
            bool hitMilestone = false;

            // See if we hit a milestone (we will only do this if count greater than 0 and if we have reset from previous run so it will start at 0)
            if ((m_heroCurrentKillStreak > 0 && m_heroPreviousKillStreak >= 0) || m_newTopKillStreakRecord == true)
            {
                //If the hero's score is below a significant point and their current kills is greater than it then we proced
                for (int x = 0; x < m_signficantKillStreaks.Length; ++x)
                {
                    // A milestone is crossed when the baseline is below a threshold and the
                    // current count has reached it. Example: baseline 4 and current 11 with
                    // thresholds 3, 5 and 10 hits at 5 and stops there.
                    if (m_heroPreviousKillStreak < m_signficantKillStreaks[x] && m_heroCurrentKillStreak >= m_signficantKillStreaks[x])
                    {
                        hitMilestone = true;
                        break;
                    }
                }
            }

            //Check if we match top streak
            if (m_newTopKillStreakRecord)
            {
                // Needs at least one entry in m_signficantKillStreaks. The record popup needs the
                // hero to still own the record and to be past the first milestone; otherwise the
                // flag is dropped.
                if (SystemLevel.GetHeroPlayerData().Name == SystemPlayers.GetTopKillStreakOwner() && m_heroCurrentKillStreak >= SystemPlayers.GetTopKillStreak() && m_heroCurrentKillStreak > m_signficantKillStreaks[0])
                {
                    ShowKillStreak();
                }
                else
                    m_newTopKillStreakRecord = false;

            }

            if (hitMilestone == true)
                ShowKillStreak();

            // Store the kill streak so we can tell if they got a milestone next encounter
            m_heroPreviousKillStreak = m_heroCurrentKillStreak;
        }
    }

    [Header("Kill Streaks")]
    [SerializeField]
    [Tooltip("Kill streak is shown when these milestones are passed")]
    private float[] m_signficantKillStreaks = new float[] { 3.0f, 5.0f, 10.0f, 15.0f, 20.0f };
	/// <summary>
	/// Starts at -1 so the first read of the stat always differs and gets stored.
	/// </summary>
	private float m_heroCurrentKillStreak = -1;
	private float m_heroPreviousKillStreak = -1;
    [SerializeField]
	private GameObject m_killStreak;
    [SerializeField]
	private GameObject m_streakTextBottom;

	/// <summary>
	/// Stopping coroutines would leave the popup and the banner frozen on screen, so both are reset
	/// here; this also returns the streak state to Pre.
	/// </summary>
	void OnDisable()
	{
		StopAllCoroutines();
		CleanUpKillStreakCoroutine();

        CleanUpCoroutineEndEncounter();
	}

	void ShowKillStreak()
	{
		// The extra bottom text appears only for a new record, and clearing the flag stops it from
		// showing again.
		if (m_newTopKillStreakRecord)
		{
			m_streakTextBottom.SetActive(true);
			m_newTopKillStreakRecord = false;
		}
			
		m_killStreak.GetComponent<TextMesh>().text = m_heroCurrentKillStreak.ToString() + "x Streak";
		m_killStreak.SetActive(true);
		
		StartCoroutine(CoroutineHideKillStreak());
	}
	
	private IEnumerator CoroutineHideKillStreak()
	{
		// Timeline: 1 second steady, 2 seconds flashing white, 1 second steady, then both texts
		// hide and the streak state goes back to Pre, 4 seconds in all on scaled time.
		yield return new WaitForSeconds(1);
		
		m_killStreak.GetComponent<MenuFlashEffect>().StartFlashRepeating(Color.white, 1.0f, 0.1f, 0.1f);
		yield return new WaitForSeconds(2);
		m_killStreak.GetComponent<MenuFlashEffect>().StopFlashRepeating();
		
		yield return new WaitForSeconds(1);
		
		m_killStreak.SetActive(false);
		m_streakTextBottom.SetActive(false);

		// Returning to Pre lets the baseline follow kills again until the next encounter starts.
		m_streakState = eEncounterState.ESPreEncounter;
	}
	
	private void CleanUpKillStreakCoroutine()
	{
		m_killStreak.GetComponent<MenuFlashEffect>().StopFlashRepeating();
		m_killStreak.SetActive(false);

		m_streakState = eEncounterState.ESPreEncounter;
	}

    // end encounter feature
    // show gui background
    // show 'you have finished the encounter', etc
    // show any reward you got
    [Header("End Encounter")]

    [SerializeField]
    private bool m_enableEndEncounter = false;
    [SerializeField]
    private GameObject m_prefabEndEncounter;
    [SerializeField]
    private float m_endEncounterBackgroundOffset;
    [SerializeField]
    private float m_endEncounterShowTime;
    [SerializeField]
    private float m_endEncounterDelayTime;
    [SerializeField]
    private MenuFlashEffect m_endEncounterContainer;
    private Color m_endEncounterFlashColour = Color.white;

    private bool m_endEncounterActive;
    private IEnumerator m_coroutineEndEncounter;

	private bool m_newTopKillStreakRecord = false;

    /// <summary>
    /// Ignored while the feature is off, while the banner is already running, or while hero stats
    /// are counted. The enumerator is kept so Hide can stop this exact run.
    /// </summary>
    public void OnEncounterEnded()
    {
        // only show stats if not currently showing stats
        if(m_enableEndEncounter &&
            m_endEncounterActive == false &&
            m_showCountHeroStats <= 0)
        {
            m_endEncounterActive = true;
            m_coroutineEndEncounter = CoroutineEndEncounter();
            StartCoroutine(m_coroutineEndEncounter);
        }
    }
    
    /// <summary>
    /// Order: spawn the reporting prefab, wait m_endEncounterDelayTime, lower the border, show the
    /// flashing wings, wait m_endEncounterShowTime, then clean up. While it runs,
    /// m_endEncounterActive keeps Update from opening hero stats.
    /// </summary>
    private IEnumerator CoroutineEndEncounter()
    {
        // flag as active so other gui element s don't try to show in the delay
        m_endEncounterActive = true;

        // spawn the prefab that will check if we did anything worth reporting
        if(m_enableEndEncounter && m_prefabEndEncounter != null)
        {
            // Spawned only when the feature is on and a prefab is set, at a fixed z of -800.
            m_prefabEndEncounter.Spawn(new Vector3(0, 0, -800));
        }

        // wait, to build tension
        yield return Wait.WaitForTime(this, m_endEncounterDelayTime);
        // move background down a litte to show the wings
        ScreenAlign borderAlign = m_bottomBorder.GetComponent<ScreenAlign>();
        borderAlign.m_offset.y = m_endEncounterBackgroundOffset;
        borderAlign.ForceUpdate();
        
        // show the wings
        if(m_endEncounterContainer)
        {
            m_endEncounterContainer.gameObject.SetActive(true);

            // start a flash card
            m_endEncounterContainer.StartFlashRepeating(m_endEncounterFlashColour, 1.0f, 0.15f, 0.15f, 0.6f);
        }
            
        // wait
        yield return Wait.WaitForTime(this, m_endEncounterShowTime);
        
        CleanUpCoroutineEndEncounter();
    }
    
    /// <summary>
    /// Shared by the coroutine's normal end, Hide and OnDisable. It clears the active flag, puts
    /// the border offset back to 0 and hides the wings.
    /// </summary>
    private void CleanUpCoroutineEndEncounter()
    {
        // restore border position
        m_endEncounterActive = false;
        ScreenAlign borderAlign = m_bottomBorder.GetComponent<ScreenAlign>();
        borderAlign.m_offset.y = 0;
        borderAlign.ForceUpdate();

        // hide the container
        if(m_endEncounterContainer)
        {
            m_endEncounterContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Values start at 1 and are used as bit indices into m_enabledGuiElements.
    /// </summary>
    public enum eGuiElements
    {
        Portrait = 1,
        Health,
        Level,
        Gold,
        Special,
        Streak,
        Vitae,
        Name,
        FavourTally
    }

    /// <summary>
    /// Built from -1. EnableGuiElement and DisableGuiElement set or clear the bit for an
    /// eGuiElements value, and every GUIPlayer then gets the updated mask.
    /// </summary>
    private BitMask m_enabledGuiElements = new BitMask(-1);

    public void Show(string source)
    {
        // The hide lists are sets, so any number of Hide calls with one name are undone by a
        // single Show with that name. Removing a name that was never added does nothing.
        m_guiHideList.Remove(source);
        m_guiHideWithZoomList.Remove(source);

        if (m_guiHideList.Count > 0 || m_guiHideWithZoomList.Count > 0)
        {
            return;
        }

        if (m_guiHidden)
        {
            return;
        }
        // Set before UpdatePlayerGuiPositions because that method returns early while m_show is
        // false.
        m_show = true;

        if (m_showCountHeroStats > 0)
        {
            m_guiHeroStats.gameObject.SetActive(true);
        }

        UpdatePlayerGuiPositions();

        for (int id = 0; id < m_players.Length; ++id)
        {
            PlayerData playerData = SystemPlayers.GetPlayer(id);
            if (playerData.IsActiveNonTemporary)
            {
                m_players[id].RefreshAllData();
            }
        }

        if(m_bottomBorder != null)
		{
			m_bottomBorder.SetActive(true);
		}
		
		if(m_bottomBorder2p != null)
		{
			m_bottomBorder2p.SetActive(false);
		}
		
		// make sure mouse hint isn't left over
		SystemInput.SetMouseIndicatorHidden(false);

        // The store box returns only if ShowStore calls still outweigh HideInfoBox calls.
        if (m_showCountInfoBox > 0)
        {
            m_guiStore.gameObject.SetActive(true);
        }

        if (m_activeGuiChallengeLevel != null)
        {
            m_activeGuiChallengeLevel.SendMessage("MsgSetVisible", true);
        }
    }

    private HashSet<string> m_guiHideList = new HashSet<string>();
    private HashSet<string> m_guiHideWithZoomList = new HashSet<string>();
    /// <summary>
    /// Hides at once no matter what other requests exist, and stops the end-of-encounter banner.
    /// The kill-streak popup is hidden, but its coroutine keeps running and will later deactivate
    /// it again.
    /// </summary>
    public void Hide(string source, bool zoomRoomsToMatch = false)
	{
        if (zoomRoomsToMatch)
        {
            m_guiHideWithZoomList.Add(source);
        }
        else
        {
            m_guiHideList.Add(source);
        }
        // With m_show false, Update skips its player count and kill-streak work until the HUD is
        // shown again.
        m_show = false;

        m_guiHeroStats.gameObject.SetActive(false);
        m_killStreak.SetActive(false);
        m_streakTextBottom.SetActive(false);
        if (m_endEncounterActive)
        {
            if (m_coroutineEndEncounter != null)
            {
                StopCoroutine(m_coroutineEndEncounter);
            }
            CleanUpCoroutineEndEncounter();
        }

        for (int i = 0; i < m_players.Length; ++i)
        {
            if (m_players[i] != null)
            {
                m_players[i].gameObject.SetActive(false);
            }
        }
        
        if(m_bottomBorder != null)
		{
			m_bottomBorder.SetActive(false);
		}
		
		if(m_bottomBorder2p != null)
		{
			m_bottomBorder2p.SetActive(false);
		}
		
		// make sure mouse hint isn't left over
		SystemInput.SetMouseIndicatorHidden(true);
		
        if (m_showCountInfoBox > 0)
        {
            m_guiStore.gameObject.SetActive(false);
        }

        if (m_activeGuiChallengeLevel != null)
        {
            m_activeGuiChallengeLevel.SendMessage("MsgSetVisible", false);
        }
	}

    /// <summary>
    /// Counts ShowStore calls so that only the matching last HideInfoBox closes the store.
    /// </summary>
    private int m_showCountInfoBox = 0;
    public void ShowStore(IPurchasable purchasable, string description, int cost, bool canBuy, string buyText)
    {
        m_showCountInfoBox++;

        // The appear sound plays only when the store is not already active, so nested calls stay
        // quiet.
        if (Constants.Get.m_soundGuiAppear != null && m_guiStore != null && !m_guiStore.gameObject.activeSelf)
        {
            Constants.Get.m_soundGuiAppear.Play();
        }

        m_guiStore.Show(purchasable, description, cost, canBuy, buyText);
        // The gold flash starts only on the first nesting level. Example: two ShowStore calls and
        // one HideInfoBox leave the count at 1, with the store open and the flash still on.
        if (m_showCountInfoBox == 1)
        {
            FlashGoldStart(SystemPlayers.GetHeroPlayerData().Id);
        }
    }

    public void HideInfoBox()
    {
        // The count is clamped at zero after a warning, so an extra HideInfoBox doesn't leave it
        // negative and block the next show.
        m_showCountInfoBox--;
        if (m_showCountInfoBox <= 0)
        {
            FlashGoldStop(SystemPlayers.GetHeroPlayerData().Id);
        }
        if (m_showCountInfoBox <= 0 && m_guiStore != null && m_guiStore.gameObject.activeSelf)
        {
            if (Constants.Get.m_soundGuiDisappear != null)
            {
                Constants.Get.m_soundGuiDisappear.Play();
            }

            m_guiStore.gameObject.SetActive(false);
        }

        if (m_showCountInfoBox < 0)
        {
            UnityEngine.Debug.LogWarning("Infobox count mismatch");
            m_showCountInfoBox = 0;
        }
    }

	private int m_showCountHeroStats = 0;
	public void ShowHeroStats()
	{
        // Only counts the request; Update opens the panel on a later frame when the HUD is shown.
        m_showCountHeroStats++;
    }

    public void HideHeroStats()
    {
        // The panel closes only when the count reaches zero. Players are then laid out again for
        // whichever branch now applies.
        m_showCountHeroStats--;
        if (m_showCountHeroStats <= 0)
        {
            m_guiHeroStats.gameObject.SetActive(false);
        }

        if (m_showCountHeroStats < 0)
        {
            UnityEngine.Debug.LogWarning("Gui hero stats count mismatch");
            m_showCountHeroStats = 0;
        }

        // reposition players after stats covered
        UpdatePlayerGuiPositions();
    }

    // moves the gui to make space for stats floating over
    // when chat window opens, etc
    public void RepositionHeroStats()
    {
        // only reposition if stats are already up
        if (m_showCountHeroStats > 0)
        {
            // Skipped when no stats are counted, to avoid a layout pass nobody asked for.
            UpdatePlayerGuiPositions();
        }
    }

    public void ShowChallengeStart()
    {
        ShowChallenge(m_prefabGUIChallengeStart);
    }

    public void ShowChallengeLevel(string newArtifact)
    {
        ShowChallenge(m_prefabGUIChallengeLevel, newArtifact);
    }

    public void ShowChallengeEnd(bool passed)
    {
        ShowChallenge(m_prefabGUIChallengeEnd, null, true, passed);
    }

    private void ShowChallenge(GameObject prefab, string newArtifact = null, bool challengeOver = false, bool challengePassed = false)
    {
        // Only one challenge GUI exists at a time; the old one is despawned before the new prefab
        // is spawned. The prefab must carry a GUIChallengeLevel.
        if (m_activeGuiChallengeLevel != null)
        {
            m_activeGuiChallengeLevel.Despawn();
        }

        m_activeGuiChallengeLevel = prefab.Spawn();
        GUIChallengeLevel guiChallengeLevel = m_activeGuiChallengeLevel.GetComponent<GUIChallengeLevel>();
        guiChallengeLevel.SetArtifactChanged(newArtifact);
        if (challengeOver)
        {
            guiChallengeLevel.ShowChallengeOver(challengePassed);
        }
        else
        {
            guiChallengeLevel.Show();
        }
    }

    public bool GetChallengeGUIActive()
    {
        // Stays true after HideChallengeGUI, because that call only sends MsgHide and keeps the
        // reference.
        return m_activeGuiChallengeLevel != null;
    }

    public void HideChallengeGUI()
    {
        if (m_activeGuiChallengeLevel != null)
        {
            m_activeGuiChallengeLevel.SendMessage("MsgHide");
        }
    }

    public void FlashGoldStart(int playerId)
    {
        // Ids outside m_players are ignored, so callers may pass any hero id.
        if (!m_players.IsIndexValid<GUIPlayer>(playerId))
        {
            return;
        }
        m_players[playerId].FlashGoldStart();
    }

    public void FlashGoldStop(int playerId)
    {
        if (!m_players.IsIndexValid<GUIPlayer>(playerId))
        {
            return;
        }
        m_players[playerId].FlashGoldStop();
    }

    public void FlashFavourStart(int playerId)
    {
        if (!m_players.IsIndexValid<GUIPlayer>(playerId))
        {
            return;
        }
        m_players[playerId].FlashFavourStart();
    }

    public void FlashFavourStop(int playerId)
    {
        if (!m_players.IsIndexValid<GUIPlayer>(playerId))
        {
            return;
        }
        m_players[playerId].FlashFavourStop();
    }

	private int m_overrideNumPlayers = -1;
    public void OverrideNumPlayers(int numPlayers)
    {
        m_overrideNumPlayers = numPlayers;
        // The count is set directly so the layout below uses it right away instead of waiting for
        // Update.
        m_numActivePlayers = numPlayers;
        UpdatePlayerGuiPositions();
    }

    public void OverrideNumPlayersReset()
    {
        // m_numActivePlayers keeps the overridden value; Update replaces it with the real count on
        // a later frame if the two differ.
        m_overrideNumPlayers = -1;
        UpdatePlayerGuiPositions();
    }

    public void FreezeHealthBar(int playerId)
    {
        // No range check here, so playerId must be a valid slot.
        m_players[playerId].FreezeHealthBar();
    }

    public void UnfreezeHealthBar(int playerId)
    {
        m_players[playerId].UnfreezeHealthBar();
    }

    // turn the gui elements on or off
    public void EnableGuiElement(eGuiElements element)
    {
        // Sets the element's bit and then pushes the whole mask to each GUIPlayer, including
        // inactive ones.
        m_enabledGuiElements.SetAt((int)element);

        // tell the gui players
        foreach (var p in m_players)
        {
            p.SetEnabledGuiElements(m_enabledGuiElements);
        }
    }

    public void DisableGuiElement(eGuiElements element)
    {
        m_enabledGuiElements.UnsetAt((int)element);

        // tell the gui players
        foreach (var p in m_players)
        {
            p.SetEnabledGuiElements(m_enabledGuiElements);
        }
    }

    public void ForceFavourTally()
    {
        foreach (var player in m_players)
        {
            // Only GUIPlayers that are active and enabled are asked to tally.
            if (player.isActiveAndEnabled)
            {
                player.ForceFavourTally();
            }
        }
    }

    public Vector2 GetGoldTextPos()
    {
        // Only slot 0 is used, and zero is returned before Start has spawned it.
        if (m_players[0] == null)
        {
            return Vector2.zero;
        }
        return m_players[0].GetGoldTextPos();
    }

#region Unity_midway_message
    /// <summary>
    /// Has no caller in this class; being private, it is reached by name through Unity messaging.
    /// </summary>
    private void MsgUpdateWrath() 
    {
        // update the line of hearts each time a heart is added / removed from player wrath data
        for (int i = 0; i < m_players.Length; ++i)
        {
            m_players[i].UpdateWrath();
        }
    }
#endregion
}
