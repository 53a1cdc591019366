/*
 * Builds the end-of-game results screen in Start: players are sorted with the hero first, then by
 * XP, and placed into up to four score slots, with ghost sprites, place labels and the hero's win
 * text chosen by whether the hero won. When the scene runs with no active players it makes up
 * random players so that it can be viewed alone. After that, the attached state machine drives the
 * flow: it waits for saving to finish, waits for input, then loads the unlock or main menu scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MenuWin : MonoBehaviour
{
	/// <summary>
	/// Marks which of the four score slots are used for 2, 3 or 4 players; -1 hides a slot, and the
	/// other values only mark it as used, since slots fill from the sorted list in order.
	/// </summary>
	private static readonly int[] PLAYER_INDEX_2 = { 0, -1, 1, -1 };
	private static readonly int[] PLAYER_INDEX_3 = { 0, 1, -1, 2 };
	private static readonly int[] PLAYER_INDEX_4 = { 0, 1, 2, 3 };

	private static readonly string[] PLACE_NUMS = { "1", "2", "3", "4" };
	private static readonly string[] PLACE_EXTS = { "ST", "ND", "RD", "TH" };

	[System.Serializable]
	private class GameOverPlayerData
	{
		public GameObject m_scoreObject;
		public TextMesh m_textName;
		public TextMesh m_textNumber;
		public TextMesh m_textNumberExt;
		public TextMesh m_textXP;
	}

	[SerializeField]
	private List<GameOverPlayerData> m_gameOverPlayerData;

	[SerializeField]
	private bool m_heroWon = true;
	[SerializeField]
	private OverlayText m_heroNameText;
	[SerializeField]
	private TextMesh m_winText;
	[SerializeField]
	private TextMesh m_bossKillerText;
	[SerializeField]
	private MenuBossStreak m_bossStreak;

	[SerializeField]
	private exSpriteAnimation m_heroSprite;
	[SerializeField]
	private exSpriteAnimation[] m_ghostSprites;

	[SerializeField]
	private exSpriteAnimClip[] m_ghostAnims1st;

	[SerializeField]
	private exSpriteAnimClip[] m_ghostAnims2nd;

	[SerializeField]
	private exSpriteAnimClip[] m_ghostAnims3rd;

	private MenuStateMachine m_stateMachine;
	private bool m_debug;
	private PlayerData m_heroPlayerData;

	private void Start()
	{
		// The ghosts and unlock handling are used only when the hero did not win.
		bool hasUnlocks = m_heroWon == false;

		m_heroPlayerData = SystemPlayers.GetHeroPlayerData();

		m_stateMachine = GetComponent<MenuStateMachine>();
		m_stateMachine.SetDelegateOnEnterState(OnEnterState);
		m_stateMachine.SetDelegateUpdateState(OnUpdateState);

		m_debug = SystemPlayers.GetNumActivePlayers() == 0;

		if (m_debug) // If we're running this scene NOT from the menu, then assign fake data
		{
			Singleton<SystemPlayers>.Get.UnassignAll();

			if (UnityEngine.Random.value < 0.75f)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer(0, eController.Keyboard1);
			}

			if (UnityEngine.Random.value < 0.75f)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer(1, eController.Controller1);
			}

			// Slots 2 and 3 are forced when too few players were picked, so debug runs always have
			// at least two players.
			if (UnityEngine.Random.value < 0.75f || SystemPlayers.GetNumActivePlayers() < 1)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer(2, eController.Controller2);
			}

			if (UnityEngine.Random.value < 0.75f || SystemPlayers.GetNumActivePlayers() < 2)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer(3, eController.Controller3);
			}

			for (int jp = 0; jp < SystemPlayers.GetMaxPlayers(); ++jp)
			{
				PlayerData debugp = SystemPlayers.GetPlayer(jp);
				if (debugp.Name.Length == 0)
				{
					string[] debugNames = { "AAA", "BBB", "CCC", "DDD" };
					debugp.SetName(debugNames[jp]);
				}

				// Random.Range with int bounds excludes the upper bound, so each debug player gets
				// 5 to 199 XP.
				debugp.GameData.DebugIncrementLifeStat(PlayerStats.eStat.XPEarned, UnityEngine.Random.Range(5, 200));
			}
		}

		if (!m_debug)
		{
			Singleton<SystemMain>.Get.LogStats();
		}

		int numPlayers = SystemPlayers.GetNumActivePlayers();
		int[] playerIndex = numPlayers == 4 ? PLAYER_INDEX_4 : (numPlayers == 3 ? PLAYER_INDEX_3 : PLAYER_INDEX_2);

		List<PlayerData> players = new List<PlayerData>(SystemPlayers.GetMaxPlayers());
		for (int playerId = 0; playerId < SystemPlayers.GetMaxPlayers(); ++playerId)
		{
			if (SystemPlayers.GetPlayer(playerId).IsActiveNonTemporary)
			{
				players.Add(SystemPlayers.GetPlayer(playerId));
			}
		}

		// After sorting, index 0 is the hero and the rest run from highest to lowest XP.
		players.Sort(PlayerDataCompare);

		if (hasUnlocks) // Remove the ghosts
		{
			for (int ghostId = 0; ghostId < 3; ++ghostId)
			{
				if (m_ghostSprites.IsIndexValid(ghostId))
				{
					m_ghostSprites[ghostId].gameObject.SetActive(false);
				}
			}
		}

		int targetPlayer = 0;
		for (int i = 0; i < 4; ++i)
		{
			// A slot is hidden when its mapping is -1 or the sorted players have run out, e.g.
			// with one player only slot 0 shows.
			if (targetPlayer >= players.Count || playerIndex[i] == -1)
			{
				m_gameOverPlayerData[i].m_scoreObject.SetActive(false);
			}
			else
			{
				m_gameOverPlayerData[i].m_scoreObject.SetActive(true);

				PlayerData player = players[targetPlayer];
				if (player.Name == string.Empty)
				{
					player.SetName("MAN");
				}

				MenuPlayerNumber menuPlayerNumber = m_gameOverPlayerData[i].m_scoreObject.GetComponent<MenuPlayerNumber>();
				if (menuPlayerNumber != null)
				{
					menuPlayerNumber.SetPlayerNumber(player.Id);
				}

				if (m_gameOverPlayerData[i].m_textName != null)
				{
					m_gameOverPlayerData[i].m_textName.text = player.Name;
				}

				if (targetPlayer > 0)
				{
					// The hero in entry 0 never gets an XP value; the others show XP divided by
					// the XP per pickup, rounded down.
					m_gameOverPlayerData[i].m_textXP.text = Mathf.FloorToInt(player.GameData.XPEarned / SystemBalance.XPPerPickup).ToString();
				}

				// When the hero wins, the others are ranked from 2nd onward by sorted position.
				if (m_heroWon && targetPlayer > 0)
				{
					m_gameOverPlayerData[i].m_textNumber.text = PLACE_NUMS[targetPlayer];
					m_gameOverPlayerData[i].m_textNumberExt.text = PLACE_EXTS[targetPlayer];
				}
				else if (hasUnlocks)
				{
					// When the hero lost, the hero takes last place and everyone else moves up
					// one, e.g. with three players the hero shows 3RD, then 1ST and 2ND.
					int prevPrayerIndex = targetPlayer - 1;
					if (prevPrayerIndex < 0)
					{
						prevPrayerIndex = players.Count - 1;
					}

					m_gameOverPlayerData[i].m_textNumber.text = PLACE_NUMS[prevPrayerIndex];
					m_gameOverPlayerData[i].m_textNumberExt.text = PLACE_EXTS[prevPrayerIndex];
				}

				// Ghost n-1 belongs to sorted player n; its clip comes from the table for that
				// rank, indexed by the player's Id.
				if (hasUnlocks && m_ghostSprites.IsIndexValid(targetPlayer - 1))
				{
					exSpriteAnimation ghostSprite = m_ghostSprites[targetPlayer - 1];
					ghostSprite.gameObject.SetActive(true);
					exSpriteAnimClip[] anims = null;

					if (targetPlayer == 1)
					{
						anims = m_ghostAnims1st;
					}
					else if (targetPlayer == 2)
					{
						anims = m_ghostAnims2nd;
					}
					else if (targetPlayer == 3)
					{
						anims = m_ghostAnims3rd;
					}

					if (anims != null)
					{
						exSpriteAnimClip anim = anims[players[targetPlayer].Id];
						ghostSprite.AddAnimation(anim);
						ghostSprite.Play(anim.name);
					}
				}

				targetPlayer++;
			}
		}

		if (m_heroNameText != null)
		{
			m_heroNameText.SetText(SystemPlayers.GetHeroPlayerData().Name);
			m_heroNameText.UpdateColours();
		}

		if (m_heroWon)
		{
			Deity deity = m_heroPlayerData.GameData.GetDeity();
			exSpriteAnimClip heroAnim = deity.GetWinHeroAnimation();
			if (heroAnim != null)
			{
				m_heroSprite.AddAnimation(heroAnim);
				m_heroSprite.Play(heroAnim.name);
			}

			if (!string.IsNullOrEmpty(deity.GetWinHeroText()))
			{
				m_winText.text = deity.GetWinHeroText();
			}

			// The streak defaults to 1 when the hero has no profile.
			int bossStreak = 1;
			Profile heroProfile = m_heroPlayerData.Profile;
			if (heroProfile != null)
			{
				bossStreak = Mathf.FloorToInt(heroProfile.m_statsSinceLoss.GetStat(PlayerStats.eStat.KillsBoss));
			}
			m_bossStreak.SetStreak(bossStreak);

			string[] bossNames = Singleton<Constants>.Get.m_bossKillerNames.Split('\n');
			// The last line of the name list is kept for the final level: lower streaks clamp to
			// the other lines, e.g. five lines and a streak of 7 give index 3.
			int bossNameIndex = Mathf.Clamp(bossStreak - 1, 0, bossNames.Length - 2);

			if (bossStreak >= Singleton<Constants>.Get.m_bossKillerFinalNameLevel)
			{
				bossNameIndex = bossNames.Length - 1;
			}

			m_bossKillerText.text = bossNames[bossNameIndex].ToUpper();

			if (m_heroSprite != null && m_heroSprite.GetComponent<Renderer>() != null && m_heroSprite.GetComponent<Renderer>().material != null)
			{
				m_heroSprite.GetComponent<Renderer>().material = m_heroPlayerData.Setup.m_heroMaterial;
			}
		}

		if (hasUnlocks)
		{
			SystemPlayers.DeleteProfileNotReally(m_heroPlayerData);
		}

		// Save everything!
		Singleton<SystemSave>.Get.SaveAllUsers();
	}

	/// <summary>
	/// Reference checks put the hero before everyone; others sort by game XP, highest first, using
	/// the floored difference.
	/// </summary>
	private int PlayerDataCompare(PlayerData first, PlayerData second)
	{
		if (System.Object.ReferenceEquals(first, second))
		{
			return 0;
		}
		else if (System.Object.ReferenceEquals(first, m_heroPlayerData))
		{
			return -10000;
		}
		else if (System.Object.ReferenceEquals(second, m_heroPlayerData))
		{
			return 10000;
		}
		else
		{
			return Mathf.FloorToInt(second.StatsGame.GetStat(PlayerStats.eStat.XPEarned) - first.StatsGame.GetStat(PlayerStats.eStat.XPEarned));
		}
	}

	private void OnEnterState(int oldStateId, string oldState)
	{
		// On reaching Finished, pending unlocks send the player to the unlock scene; otherwise the
		// game state is reset before returning to the main menu.
		if (m_stateMachine.GetStateName() == "Finished")
		{
			if (SystemUnlocks.GetUnlocksPending())
			{
				SystemMain.LoadLevel("SceneMenuUnlock");
			}
			else
			{
				SystemMain.ResetNewGame();
				SystemMain.LoadLevel("SceneMenuMain");
			}
		}

		// Auto-progress past wait screen if Soak Testing!
		if (SystemDebug.GetSoakTest() && m_stateMachine.GetStateName() == "WaitForInput")
		{
			m_stateMachine.QueueState("Outro");
		}
	}

	private void OnUpdateState(int stateID, string state)
	{
		// If saving has finished and we've spent
		// enough time on this screen, move on.
		if (m_stateMachine.GetStateName() == "Content" &&
			m_stateMachine.GetStateTime() > 0.1f &&
			!Singleton<SystemSave>.Get.IsProcessing())
		{
			// Moves on only after at least 0.1 s in Content and once the save started by Start has
			// finished.
			m_stateMachine.QueueState("WaitForInput");
		}
	}
}
