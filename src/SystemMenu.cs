/*
 * Keeps menu, accessibility and game-mode state in one scene-persistent singleton, exposed mostly
 * through static accessors that read m_instance, so Awake must have run before any of them is
 * called. Modal popups form a LIFO stack: showing one deactivates all earlier ones, and hiding one
 * reactivates the new top. Attract and challenge modes each cache the bot difficulty, force a
 * fixed level, fade out and load the game scene, then restore the cached level when they end.
 * Settings are written and read through Sync for the primary user only, and PostSync reapplies
 * easter-egg locks after a load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
// SystemMenu
//-----------------------------------------------------------------------------
public class SystemMenu : Singleton<SystemMenu>, ISaveable
{
	/// <summary>
	/// Each prefab below is turned into a live object through its CreateInstance method; all but
	/// the auto-save indicator are pushed onto the modal stack.
	/// </summary>
	[SerializeField] private MenuPrompt m_prefabMenuPrompt = null;
	[SerializeField] private MenuPause m_prefabMenuPause = null;
	[SerializeField] private MenuControllerDisconnect m_prefabMenuControllerDisconnect = null;
	[SerializeField] private MenuSignIn m_prefabMenuSignIn = null;
	[SerializeField] private MenuAutoSave m_prefabMenuAutoSave = null;
	/// <summary>
	/// If this is unset, CoroutineMenuFadeOut exits at once and its completion action never runs,
	/// so no scene load follows.
	/// </summary>
	[SerializeField] private GameObject m_prefabEffectMenuFadeOut = null;
	/// <summary>
	/// Seconds before Update ends attract mode; FlickerDespawn fires one second earlier, at 14 s
	/// with the default.
	/// </summary>
	[SerializeField] private float m_attractModeTime = 15.0f;

	private bool m_attractMode = false;
	private bool m_challengeMode = false;
	private bool m_wasChallengeMode = false;
	/// <summary>
	/// Set by StartChallengeMode and read by OnChallengeComplete to key the recorded score.
	/// </summary>
	private Player m_challengeModeMonster = null;
	private bool m_seenSplashScreens = false;
	private bool m_tuteTipsEnabled = true;
	private bool m_runInBackground = false;
	private bool m_cabinetModeMenuHide = false;
	private bool m_reducedFlicker = false;
	private bool m_easterEggsEnabled = true;
	private int m_bossAttemptsAllowed = Constants.BOSS_ATTEMPTS_ALLOWED;
	/// <summary>
	/// Default 0.8, but a loaded value outside 0..1 is reset to 1.0 in Sync, not to this default.
	/// </summary>
	private float m_screenshakeMultiplier = 0.8f;
	/// <summary>
	/// Bot difficulty from before attract mode (forced Hard) or challenge mode (forced Normal);
	/// both modes write and restore this one field.
	/// </summary>
	private SystemBot.eDifficulty m_botDifficultyCached;
	/// <summary>
	/// Guard for SaveAndLoadMainMenu, true while it waits for the save to finish.
	/// </summary>
	private bool m_loadMenuScenePostSave = false;
	/// <summary>
	/// Created on the first OnSaveAllStarted and reused for every later save.
	/// </summary>
	private MenuAutoSave m_menuAutoSave = null;

	// list of modal popups. LIFO stack
	private List<GameObject> m_modalPopups = new List<GameObject>();

	// attract mode
	private float m_attractModeTimer = 0.0f;

	// screen space delay
	[SerializeField] private float m_safeZoneMax = 0.1f; // 5%*2 for each side
	/// <summary>
	/// Fraction of m_safeZoneMax in use. Awake sets 0.66 on XBOne/PS4 and 1.0 on OUYA, and it stays
	/// 0 elsewhere unless a save overrides it.
	/// </summary>
	private float m_safeZoneMultiplier = 0.0f;
	/// <summary>
	/// Delay in seconds added for a position at the far right (X) or bottom (Y) of the viewport.
	/// </summary>
	private static readonly Vector2 SCREEN_SPACE_DELAY_MAX = new Vector2(0.2f, 0.5f); // respectively X, Y
	/// <summary>
	/// Running minimum of the viewport coordinates passed in since the last reset; starts at (1,1)
	/// so the first call sets it.
	/// </summary>
	private Vector2 m_screenSpaceDelayMin = Vector2.one;
	/// <summary>
	/// Set when a delayed wait finishes, so the next call starts a fresh minimum.
	/// </summary>
	private bool m_clearScreenSpaceDelay = false;

	//-----------------------------------------------------------------------------
	// strings
	//-----------------------------------------------------------------------------
	private static readonly string STR_SAVE_SAFEZONEMULT        = "menu.safe";
	/// <summary>
	/// These keys name the stored values, so renaming one stops existing saves from loading that
	/// setting.
	/// </summary>
	private static readonly string STR_SAVE_TUTETIPS            = "menu.tute";
	private static readonly string STR_SAVE_CAB_MODE_MENU_HIDE  = "menu.mh";
	private static readonly string STR_SAVE_REDUCED_FLICKER     = "menu.flkr";
	private static readonly string STR_SAVE_FUNNY_BUSINESS      = "menu.funny";
	private static readonly string STR_SAVE_BOSS_ATTEMPTS       = "menu.ba";
	private static readonly string STR_SAVE_SCREENSHAKE         = "menu.shake";


	//-----------------------------------------------------------------------------
	// public (internal) static functions
	//-----------------------------------------------------------------------------
	public static float GetSafeZoneRatio()
	{
		// Example: m_safeZoneMax 0.1 and multiplier 0.66 give a ratio of 0.066.
		return m_instance.m_safeZoneMax * m_instance.m_safeZoneMultiplier;
	}

	public static float GetSafeZoneMultiplier()
	{
		return m_instance.m_safeZoneMultiplier;
	}

	public static void SetSafeZoneMultiplier(float value)
	{
		// No range check here; only a loaded value is forced back into 0..1, by Sync.
		m_instance.m_safeZoneMultiplier = value;
	}

	public static float GetScreenshakeMultiplier()
	{
		return m_instance.m_screenshakeMultiplier;
	}

	public static void SetScreenshakeMultiplier(float value)
	{
		m_instance.m_screenshakeMultiplier = value;
	}

	public static void OnSeenSplashScreens()
	{
		m_instance.m_seenSplashScreens = true;
	}

	public static bool GetSeenSplashScreens()
	{
		return m_instance.m_seenSplashScreens;
	}

	public static bool GetTuteTipsEnabled()
	{
		return m_instance.m_tuteTipsEnabled;
	}

	public static void SetTuteTipsEnabled(bool enabled)
	{
		m_instance.m_tuteTipsEnabled = enabled;
	}

	public static bool ToggleTuteTipsEnabled()
	{
		// Returns the state after the flip.
		SetTuteTipsEnabled(!GetTuteTipsEnabled());
		return GetTuteTipsEnabled();
	}

	public static bool ToggleReplayTutorial()
	{
		// The flag lives in SystemUnlocks and is not among the values this class syncs.
		SystemUnlocks.Get.SetStartTutorialHACK(!SystemUnlocks.Get.GetStartTutorialHACK());
		return SystemUnlocks.Get.GetStartTutorialHACK();
	}

	public static bool GetRunInBackground()
	{
		return m_instance.m_runInBackground;
	}

	public static void SetRunInBackground(bool enabled)
	{
		m_instance.m_runInBackground = enabled;
		// Applied to Unity at once; this setting is not in Sync, so it is not saved here.
		Application.runInBackground = enabled;
	}

	public static bool ToggleRunInBackground()
	{
		SetRunInBackground(!GetRunInBackground());
		return GetRunInBackground();
	}

	public static bool GetCabinetModeMenuHide()
	{
		return m_instance.m_cabinetModeMenuHide;
	}

	public static void SetCabinetModeMenuHide(bool enabled)
	{
		m_instance.m_cabinetModeMenuHide = enabled;
	}

	public static bool GetReducedFlicker()
	{
		return m_instance.m_reducedFlicker;
	}

	public static void SetReducedFlicker(bool enabled)
	{
		m_instance.m_reducedFlicker = enabled;
	}

	public static bool GetEasterEggsEnabled()
	{
		return m_instance.m_easterEggsEnabled;
	}

	public static void SetEasterEggsEnabled(bool enabled)
	{
		m_instance.m_easterEggsEnabled = enabled;

		// Locks or unlocks every easter-egg prefab now; PostSync does the same from the loaded
		// flag after a load.
		for (int i = 0; i < Constants.Get.m_easterEggPrefabs.Length; ++i)
		{
			if (enabled)
			{
				SystemUnlocks.Get.UnlockCustom(Constants.Get.m_easterEggPrefabs[i]);
			}
			else
			{
				SystemUnlocks.Get.LockCustom(Constants.Get.m_easterEggPrefabs[i]);
			}
		}
	}

	public static int GetBossAttemptsAllowed()
	{
		return m_instance.m_bossAttemptsAllowed;
	}

	public static void SetBossAttemptsAllowed(int attemptsAllowed)
	{
		m_instance.m_bossAttemptsAllowed = attemptsAllowed;
	}

	public static Coroutine WaitForScreenScreenSpaceDelay(Vector2 position)
	{
		// Runs on the singleton so the wait outlives the caller; the returned Coroutine can be
		// yielded on.
		return m_instance.StartCoroutine(m_instance.CoroutineWaitForScreenScreenSpaceDelay(position));
	}

	/// <summary>
	/// Staggers items by screen position: the further right and lower an item is than the
	/// top-left-most item of the current batch, the longer it waits. Example: own viewport (0.5,
	/// 0.75 from top) and batch minimum (0.2, 0.1) give (0.1 + 0.375) - (0.04 + 0.05) = 0.385 s.
	/// The delay is never negative, because the minimum includes this item's own coordinates and
	/// Lerp clamps both.
	/// </summary>
	public IEnumerator CoroutineWaitForScreenScreenSpaceDelay(Vector2 position)
	{
		// first, if clear screen space delay timer is checked
		if (m_clearScreenSpaceDelay)
		{
			// Starts a new batch once a previous wait has finished.
			m_clearScreenSpaceDelay = false;
			m_screenSpaceDelayMin = Vector2.one;
		}

		// calculate screen space position
		Camera cam = Camera.main;
		if (SystemLevel.HasInstance())
		{
			cam = SystemLevel.GetCameraGUI();
		}
		Vector2 screenspace = cam.WorldToViewportPoint(position);
		// Viewport Y runs bottom to top; flipping makes it measure from the top.
		screenspace.y = 1.0f - screenspace.y;

		// calculate new minimum lengths
		m_screenSpaceDelayMin.x = Mathf.Min(screenspace.x, m_screenSpaceDelayMin.x);
		// Updated before waiting so every call started in the same few frames lowers the shared
		// minimum.
		m_screenSpaceDelayMin.y = Mathf.Min(screenspace.y, m_screenSpaceDelayMin.y);

		// wait a couple of frames for everything to settle down
		yield return Wait.ForEndOfFrame(true);
		// The two frames let other calls in the batch record their positions before this delay is
		// computed.
		yield return Wait.ForEndOfFrame(true);

		// calculate delay from screen space and subtract previously calculated delay
		float delay =	Mathf.Lerp(0.0f, SCREEN_SPACE_DELAY_MAX.x, screenspace.x) +
						Mathf.Lerp(0.0f, SCREEN_SPACE_DELAY_MAX.y, screenspace.y);
		delay -=	Mathf.Lerp(0.0f, SCREEN_SPACE_DELAY_MAX.x, m_screenSpaceDelayMin.x) +
					Mathf.Lerp(0.0f, SCREEN_SPACE_DELAY_MAX.y, m_screenSpaceDelayMin.y);
		
		yield return Wait.ForTime(delay, true);

		// The minimum is reset at the start of the next call rather than here, so coroutines still
		// waiting keep using the current batch minimum.
		m_clearScreenSpaceDelay = true;

		yield break;
	}

	public static Camera GetCamera()
	{
		return (SystemLevel.HasInstance()) ? SystemLevel.GetCameraGUI() : Camera.main;
	}

	public static void FadeOutAndLoadGameScene(float overTime = 0.2f)
	{
		MenuFadeOut(overTime, LoadGameScene);
	}

	static void LoadGameScene()
	{
		SystemMain.StartNewGame();
	}

	public static void MenuFadeOut(float time, System.Action actionOnComplete)
	{
		Instance.StartCoroutine(Instance.CoroutineMenuFadeOut(time, actionOnComplete));
	}

	/// <summary>
	/// Raises the spawned sprite's alpha from 0 to 1 over time seconds, then runs the action.
	/// Example: with time 0.2, alpha is 0.25 after 0.05 s. With time 0 the loop is skipped and
	/// alpha goes straight to 1.
	/// </summary>
	IEnumerator CoroutineMenuFadeOut(float time, System.Action actionOnComplete)
	{
		if (m_prefabEffectMenuFadeOut == null)
		{
			yield break;
		}

		GameObject obj = m_prefabEffectMenuFadeOut.Spawn();
		if (obj == null)
		{
			yield break;
		}

		exSprite sprite	 = obj.GetComponent<exSprite>();
		float timer		 = time;

		while (timer > 0.0f)
		{
			timer -= Time.deltaTime;
			sprite.color = sprite.color.WithAlpha(1.0f - timer / time);
			yield return Wait.ForEndOfFrame(false);
		}

		// On the last frame the timer can drop below zero and push alpha above 1; this pins it to
		// exactly 1.
		sprite.color = sprite.color.WithAlpha(1.0f);

		if (actionOnComplete != null)
		{
			actionOnComplete();
		}
	}

	//-----------------------------------------------------------------------------
	// Attract Mode
	//-----------------------------------------------------------------------------
	public static bool GetAttractMode()
	{
		return Instance.m_attractMode;
	}

	public static void StartAttractMode()
	{
		// Repeat calls while active do nothing, so the cached difficulty is not overwritten by
		// Hard.
		if (!Instance.m_attractMode)
		{
			Instance.m_attractModeTimer = 0.0f;
			Instance.m_attractMode = true;
			SystemMain.SetAttractMode(true);
			SystemUnlocks.SetAttractMode(true);
			SystemPlayers.Get.StartAttractMode();
			if (SystemBot.HasInstance())
			{
				Instance.m_botDifficultyCached = SystemBot.Get.GetDifficulty();
				SystemBot.Get.SetDifficulty(SystemBot.eDifficulty.Hard);
			}
			FadeOutAndLoadGameScene();
		}
	}

	public static void EndAttractMode()
	{
		// Has no active check; Update calls it on timeout or input, and it returns to the main
		// menu scene before clearing the flags.
		SystemMain.ResetNewGame();
		SystemMain.LoadLevel("SceneMenuMain");
		Instance.m_attractMode = false;
		SystemMain.SetAttractMode(false);
		SystemUnlocks.SetAttractMode(false);
		SystemPlayers.Get.EndAttractMode();
		if (SystemBot.HasInstance())
		{
			SystemBot.Get.SetDifficulty(Instance.m_botDifficultyCached);
		}
	}

	//-----------------------------------------------------------------------------
	// Challenge Mode
	//-----------------------------------------------------------------------------
	public static void StartChallengeMode(Player monster, eController controller)
	{
		// The previous difficulty is cached before forcing Normal; OnChallengeComplete restores
		// it.
		if (SystemBot.HasInstance())
		{
			Instance.m_botDifficultyCached = SystemBot.Get.GetDifficulty();
			SystemBot.Get.SetDifficulty(SystemBot.eDifficulty.Normal);
		}

		Instance.m_challengeMode = true;
		Instance.m_challengeModeMonster = monster;
		SystemPlayers.Get.AssignPlayer(controller);
		SystemPlayers.Get.AssignBot(1);
		MenuFadeOut(0.2f, LoadGameScene);
	}

	public static void OnChallengeComplete(int score, bool loadMenuScene)
	{
		// Needs a monster from StartChallengeMode or the debug fallback; with neither, the
		// .gameObject access fails.
		SystemLibrary.SetChallengeScore(GetChallengeModeMonster().gameObject, score);

		if (SystemBot.HasInstance())
		{
			SystemBot.Get.SetDifficulty(Instance.m_botDifficultyCached);
		}

		SystemPlayers.Get.UnassignAll();
		Instance.m_challengeMode = false;
		// Makes the main menu skip to the library until OnEnterLibrary clears it.
		Instance.m_wasChallengeMode = true;

		UserData userData = SystemUsers.Get.GetPrimaryUser();
		if (userData)
		{
			SystemUsers.Get.SetPresence(userData.GetUid(), "MENUS");
		}

		if (loadMenuScene)
		{
			Instance.StartCoroutine(Instance.SaveAndLoadMainMenu());
		}
	}

	public static bool GetChallengeMode()
	{
		if (SystemDebug.Enabled && SystemDebug.Get.m_debugChallengeMode)
		{
			// The debug override writes the field, so the mode stays on until OnChallengeComplete
			// clears it.
			Instance.m_challengeMode = true;
		}
		return Instance.m_challengeMode;
	}

	public static bool GetShouldMainMenuSkipToLibrary()
	{
		return Instance.m_wasChallengeMode;
	}

	public static void OnEnterLibrary()
	{
		Instance.m_wasChallengeMode = false;
	}

	public static Player GetChallengeModeMonster()
	{
		// The debug player is used only when no monster has been set.
		if (SystemDebug.Enabled && SystemDebug.Get.m_debugChallengeModePlayer != null && Instance.m_challengeModeMonster == null)
		{
			Instance.m_challengeModeMonster = SystemDebug.Get.m_debugChallengeModePlayer;
		}

		return Instance.m_challengeModeMonster;
	}

	//-----------------------------------------------------------------------------
	// Tutorial
	//-----------------------------------------------------------------------------
	public static void OnTutorialEnded(bool completed, bool loadMenuScene)
	{
		SystemUnlocks.Get.SetTutorialCompletedHACK(completed);

		if (loadMenuScene)
		{
			// With loadMenuScene false, no save or scene change happens here.
			m_instance.StartCoroutine(Instance.SaveAndLoadMainMenu());
		}
	}

	//-----------------------------------------------------------------------------
	// Public
	//-----------------------------------------------------------------------------
	public GameObject ShowControllerDisconnect(string reassignUserId)
	{
		return ShowModalPopup(m_prefabMenuControllerDisconnect.CreateInstance(reassignUserId));
	}

	public GameObject ShowSignIn(string userUid, MenuSignIn.OnComplete onCompleteCallback = null)
	{
		return ShowModalPopup(m_prefabMenuSignIn.CreateInstance(userUid, onCompleteCallback));
	}

	public GameObject ShowPause(int playerId, bool forceDropInHidden)
	{
		return ShowModalPopup(m_prefabMenuPause.CreateInstance(playerId, false, forceDropInHidden));
	}

	public GameObject ShowPauseIfPossible(int player, bool forceDropInHidden = false)
	{
		// Returns null in attract mode, while already paused, or outside a game level.
		if (GetAttractMode() == false &&
			SystemTime.Paused == false &&
			SystemMain.GetIsGameLevel())
		{
			return ShowPause(player, forceDropInHidden);
		}
		return null;
	}

	public GameObject ShowTips(int player)
	{
		if (GetAttractMode() == false &&
			SystemTime.Paused == false &&
			SystemMain.GetIsGameLevel())
		{
			ShowModalPopup(m_prefabMenuPause.CreateInstance(player, true, false));
		}
		// Returns null in both branches; a tips popup that is shown stays reachable through the
		// modal stack.
		return null;
	}

	public GameObject ShowPrompt(string title, string text, string actionText, System.Action actionAction = null, string altText = null, System.Action altAction = null, int playerId = -1, MenuPrompt promptPrefab = null)
	{
		// The title becomes a key: "Game Over" becomes "GAME_OVER".
		title = title.ToUpper().Replace(' ', '_');	// how we localize prompts
		if (promptPrefab == null)
		{
			promptPrefab = m_prefabMenuPrompt;
		}
		return ShowModalPopup(promptPrefab.CreateInstance(title, text, actionText, actionAction, altText, altAction, playerId));
	}

	public void OnSaveAllStarted()
	{
		if (!m_menuAutoSave)
		{
			m_menuAutoSave = m_prefabMenuAutoSave.CreateInstance();
		}
		else
		{
			// A reused indicator is reset to not-complete; OnSaveAllComplete sets it back.
			m_menuAutoSave.SetComplete(false);
		}
	}

	public void OnSaveAllComplete()
	{
		if (m_menuAutoSave)
		{
			m_menuAutoSave.SetComplete(true);
		}
	}

	public bool IsPaused()
	{
		// Same test as IsPopupActive: any popup on the stack counts as paused.
		return m_modalPopups.Count > 0;
	}

	public bool IsPopupActive()
	{
		return m_modalPopups.Count > 0;
	}

	public GameObject ShowModalPopup(GameObject popup)
	{
		if (Constants.Get.m_soundMenuAppear != null)
		{
			Constants.Get.m_soundMenuAppear.Play();
		}

		// Only the newest popup stays active; HideModalPopup reactivates the next one.
		foreach (GameObject obj in m_modalPopups)
		{
			obj.SetActive(false);
		}

		m_modalPopups.Add(popup);

		if (SystemLevel.HasInstance())
		{
			SystemLevel.GetGUI().Hide("Modal", false);
		}

		return popup;
	}

	public void HideModalPopup(GameObject popup)
	{
		if (Constants.Get.m_soundMenuDisappear != null)
		{
			Constants.Get.m_soundMenuDisappear.Play();
		}

		// Remove works at any stack position; a popup not in the list is still destroyed, and the
		// current top is reactivated anyway.
		m_modalPopups.Remove(popup);

		if (m_modalPopups.Count > 0)
		{
			m_modalPopups[m_modalPopups.Count - 1].SetActive(true);
		}

		Destroy(popup);

		if (SystemLevel.HasInstance())
		{
			SystemLevel.GetGUI().Show("Modal");
		}
	}

	//-----------------------------------------------------------------------------
	// Mono
	//-----------------------------------------------------------------------------
	void Awake()
	{
		// Sets m_instance, which every static accessor above dereferences.
		SetSingleton();
		// Persists across scene loads so settings and mode flags survive, while OnSceneLoaded
		// empties the popup stack on each load.
		DontDestroyOnLoad(this);

		SceneManager.sceneLoaded += OnSceneLoaded;

		if (Constants.Platform == ePlatform.XBOne ||
			Constants.Platform == ePlatform.PS4)
		{
			// Platform defaults only; a loaded save value replaces them in Sync.
			m_safeZoneMultiplier = 0.66f;
		}
		else if (Constants.Platform == ePlatform.OUYA)
		{
			m_safeZoneMultiplier = 1.0f;
		}

		// Registers for Sync and PostSync; OnDestroy unregisters unless shutdown is in progress.
		SystemSave.RegisterSaveable(this);

		// override for debugging
		if (SystemDebug.Enabled && SystemDebug.Get.m_debugTutorialMode)
		{
			SystemUnlocks.Get.SetStartTutorialHACK(true);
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

	void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
	{
		m_modalPopups.Clear();
	}

	void Update()
	{
		if (m_attractMode)
		{
			float lastTimer = m_attractModeTimer;
			m_attractModeTimer += Time.deltaTime;

			// Fires once, on the frame the timer crosses m_attractModeTime - 1; with 15 s, a step
			// from 13.98 to 14.01 triggers it.
			if (lastTimer < (m_attractModeTime - 1.0f) &&
				m_attractModeTimer >= (m_attractModeTime - 1.0f))
			{
				SystemLevel.Get.FlickerDespawn();
			}
			// Ends on timeout or on Action, Start or Alt input.
			if (m_attractModeTimer > m_attractModeTime || SystemInput.InputDown(eInput.Action) || SystemInput.InputDown(eInput.Start) || SystemInput.InputDown(eInput.Alt))
			{
				EndAttractMode();
			}
		}

		// Debug hotkey: holding Tab and pressing M shows a test prompt.
		if (SystemDebug.Enabled && Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.M))
		{
			ShowPrompt("Test", "This is a test prompt", "ok");
		}
	}

	/// <summary>
	/// Waits for all users to be saved before resetting and loading the main menu; a second call
	/// during the wait is rejected with a warning.
	/// </summary>
	IEnumerator SaveAndLoadMainMenu()
	{
		if (m_loadMenuScenePostSave)
		{
			Debug.LogWarning("Attempted to load a scene while already loading.");
			yield break;
		}
		m_loadMenuScenePostSave = true;

		yield return SystemSave.Get.SaveAllUsers();

		SystemMain.ResetNewGame();
		SystemMain.LoadLevel("SceneMenuMain");

		m_loadMenuScenePostSave = false;
	}

	//-----------------------------------------------------------------------------
	// ISaveable
	//-----------------------------------------------------------------------------
	public void Sync(SaveHelper save)
	{
		// Only the primary user's save holds these settings; other users' saves skip them.
		if (save.IsPrimaryUser())
		{
			save.Sync(STR_SAVE_SAFEZONEMULT, ref m_safeZoneMultiplier);
			save.Sync(STR_SAVE_TUTETIPS, ref m_tuteTipsEnabled);
			save.Sync(STR_SAVE_CAB_MODE_MENU_HIDE, ref m_cabinetModeMenuHide);
			save.Sync(STR_SAVE_REDUCED_FLICKER, ref m_reducedFlicker);
			save.Sync(STR_SAVE_FUNNY_BUSINESS, ref m_easterEggsEnabled);
			save.Sync(STR_SAVE_BOSS_ATTEMPTS, ref m_bossAttemptsAllowed);
			save.Sync(STR_SAVE_SCREENSHAKE, ref m_screenshakeMultiplier);

			if (save.GetLoading())
			{
				// Out-of-range loaded values fall back: the safe-zone multiplier to 0, screenshake
				// to 1.
				if (m_safeZoneMultiplier < 0.0f || m_safeZoneMultiplier > 1.0f)
				{
					m_safeZoneMultiplier = 0.0f;
				}

				if (m_screenshakeMultiplier < 0.0f || m_screenshakeMultiplier > 1.0f)
				{
					m_screenshakeMultiplier = 1.0f;
				}
			}
		}
	}

	public void PostSync(bool saved)
	{
		// add / remove properly without overriding the saved values
		if (!saved)
		{
			for (int i = 0; i < Constants.Get.m_easterEggPrefabs.Length; ++i)
			{
				if (m_easterEggsEnabled)
				{
					SystemUnlocks.Get.UnlockCustom(Constants.Get.m_easterEggPrefabs[i]);
				}
				else
				{
					SystemUnlocks.Get.LockCustom(Constants.Get.m_easterEggPrefabs[i]);
				}
			}
		}

		// override for debugging
		if (SystemDebug.Enabled && SystemDebug.Get.m_debugTutorialMode)
		{
			SystemUnlocks.Get.SetStartTutorialHACK(true);
		}
	}
}
