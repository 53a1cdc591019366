/*
 * Plays the scripted tutorial level as a chain of coroutine steps that run strictly one after
 * another. CoroutineSequence first prepares the four players' data, then builds the ordered list
 * of steps and yields on each in turn, so each step only begins once the previous one has
 * returned. The steps share the current controlled Player, the hero's player data, the manager,
 * the spawned letterbox bars and a few effect instances, and many of them reassign the Player as
 * the hero dies, becomes a ghost, possesses monsters and takes a hero body back. A debug start
 * index can skip ahead: a spawn routine builds the state that phase needs, and each later step's
 * debug branch teleports once and then clears the index. Small helpers start parallel coroutines
 * for letterbox bars, sound fades, depth overrides, timed monster waves and door unlocking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tutorial steps and their scene references. Every step is a private coroutine. Steps wait on room
/// names, player positions, health, cooldown shadows and favour, then drive GUI messages, camera
/// zooms, slow motion keyed by strings, and bot commands. Each slow-motion, zoom or GUI key that is
/// started has to be stopped with the same string.
/// </summary>
public class TutorialSequence : TutorialSequenceBase
{
	/// <summary>
	/// Used directly as the world position for the hero spawn, both in SequenceHeroSpawn and in the
	/// debug hero spawn.
	/// </summary>
	[SerializeField]
	private Vector2 m_heroSpawnOffset = Vector2.zero;
	[SerializeField]
	private GameObject m_prefabBlob;
	[SerializeField]
	private GameObject m_prefabFinalBlob;
	[SerializeField]
	private GameObject m_prefabBlobRound2;
	[SerializeField]
	private Powerup m_spell;

	[SerializeField]
	private Powerup m_spellTutorialVersion;
	[SerializeField]
	private GameObject m_prefabBigMonster1;
	[SerializeField]
	private GameObject m_prefabBigMonster2;
	[SerializeField]
	private GameObject m_prefabBigMonster3;
	[SerializeField]
	private GameObject m_pickupXPTut;
	[SerializeField]
	private exSpriteAnimClip m_animHeroFirstDeath;

	/// <summary>
	/// Only element 0 is read, and it becomes the deity of the hero's player data in
	/// DoInitialSetup.
	/// </summary>
	[SerializeField]
	private Deity[] m_tutorialDeity;

	/// <summary>
	/// Looked up by name for players 1 to 3 at index player minus one, so it needs at least three
	/// entries. The two arrays below use the same indexing and have the same requirement.
	/// </summary>
	[SerializeField]
	private string[] m_otherPlayerDeities;

	[SerializeField]
	private Weapon[] m_otherPlayerWeapons;

	[SerializeField]
	private string[] m_otherPlayerWeaponCombos;

	/// <summary>
	/// Health handed to EnableHeroDamagable when the ghost is allowed to kill the bot hero and take
	/// its humanity in SequenceRegainHumanity.
	/// </summary>
	[SerializeField]
	private float m_enemyHeroHealth = 5f;

	[SerializeField]
	private exSpriteAnimClip m_heroRunAnimSlowDramatic;
	[SerializeField]
	private exSpriteAnimClip m_heroIdleAnimSlowDramatic;
	[SerializeField]
	private exSpriteAnimClip m_heroRunAnimEmptyHanded;
	[SerializeField]
	private exSpriteAnimClip m_heroIdleAnimEmptyHanded;
	[SerializeField]
	private exSpriteAnimClip m_heroIdleAnimDrawSword;

	[SerializeField]
	private DamageEffectData m_attachedVignetteEffect;
	[SerializeField]
	private GameObject m_attachedWrathFeedback;
	[SerializeField]
	private GameObject m_attachedWrathFeedbackP2;
	[SerializeField]
	private GameObject m_attachedWrathFeedbackP3;

	/// <summary>
	/// Indexed directly by the steps with indices 0 through 8, so it needs at least nine entries or
	/// PlayDialog gets an out-of-range index.
	/// </summary>
	[SerializeField]
	private AudioCue[] m_audioDialogLine;
	[SerializeField]
	private GameObject m_questionMark;
	[SerializeField]
	private GameObject m_questionMarkNoFlash;
	[SerializeField]
	private GameObject m_letterboxTop;
	[SerializeField]
	private GameObject m_letterboxBottom;
	[SerializeField]
	private GameObject m_redShadow;
	[SerializeField]
	private GameObject m_swirl;
	[SerializeField]
	private GameObject m_darkBehindPlayer;
	[SerializeField]
	private GameObject m_spawner;
	[SerializeField]
	private GameObject m_HUDPointer;
	[SerializeField]
	private GameObject m_darkenBehindHUD;
	[SerializeField]
	private GameObject m_levelUpFeedback;
	[SerializeField]
	private GameObject m_levelUpFeedbackP2;
	[SerializeField]
	private GameObject m_levelUpFeedbackP3;
	[SerializeField]
	private GameObject m_follower;
	/// <summary>
	/// Added in SequenceHeroSpawn under the key "DISABLE ATTACK" and removed under that same key at
	/// the end of the sword-drawing cutscene. Until then the hero cannot attack.
	/// </summary>
	[SerializeField]
	private Status m_statusPreventAttack;
	[SerializeField]
	private exSpriteAnimClip m_iconAttack;
	[SerializeField]
	private exSpriteAnimClip m_iconMagic;
	[SerializeField]
	private exSpriteAnimClip m_iconDoors;
	[SerializeField]
	private exSpriteAnimClip m_iconBlob;
	[SerializeField]
	private exSpriteAnimClip m_iconWrath;
	[SerializeField]
	private exSpriteAnimClip m_iconLevel10;
	[SerializeField]
	private exSpriteAnimClip m_iconXP;

	[SerializeField]
	private AudioCue m_audioMusicTutorial;
	[SerializeField]
	private AudioCue m_audioMusicUnwinnableFight;
	[SerializeField]
	private AudioCue m_audioMusicDeath;
	[SerializeField]
	private AudioCue m_audioMusicGhost;
	[SerializeField]
	private AudioCue m_audioMusicBecomeHero;

	/// <summary>
	/// A value above zero means a debug run has started mid-tutorial. The first step with a debug
	/// branch that sees it does its teleport and setup, then sets it back to zero so later steps
	/// run normally.
	/// </summary>
	private int m_debugStartAtSequence = 0; // ignore this! use m_startAtTutorialSequence in Debug prefab

	/// <summary>
	/// Set by looking up the child PropTrap named "TrapFlameColumn" in the trap room. It is then
	/// polled for possession and attack state while the player learns to use traps.
	/// </summary>
	private PropTrap m_trap;
	/// <summary>
	/// Spawned on the hero in SequenceHeroSpawn and despawned either when the sword is drawn or by
	/// the debug branches that skip past that moment.
	/// </summary>
	private GameObject m_vignetteEffectInstance;
	/// <summary>
	/// Holds only the most recently spawned question mark. Each room step despawns it before
	/// spawning the next one.
	/// </summary>
	private GameObject m_questionMarkInstance;
	/// <summary>
	/// Null means no letterbox bars exist. CoroutineBlackBars spawns both bars together when they
	/// are first needed, and nulls both after despawning them at size zero.
	/// </summary>
	private GameObject m_letterboxTopInstance;
	private GameObject m_letterboxBottomInstance;

	/// <summary>
	/// Entry point. Setup runs before anything else, so every step can rely on player data and
	/// deities already being set. The for loop yields on StartCoroutine for each list entry, which
	/// keeps the steps sequential. Any helper a step starts with its own StartCoroutine keeps
	/// running in parallel after that step returns.
	/// </summary>
	public override IEnumerator CoroutineSequence()
	{
		DoInitialSetup();

		// define sequence
		m_sequences = new List<Func<IEnumerator>>()
		{
			SequenceHeroSpawn,
			SequenceMoveAndQuestionMarks,
			SequenceQuestionMarkCorridor,
			SequenceLittleDrawSwordCorridor,
			SequenceFirstBattle,
			SequenceDoors,
			SequenceCrystals,
			SequenceMagic,
			SequenceBigFightIntro,
			SequenceUnwinnableBattle,
			SequenceBecomeGhost,
			SequenceGhostMeetHero,
			SequenceGhostTraps,
			SequenceGhostBlobs,
			SequenceGhostMonsterBattlePentagrams,
			SequenceGhostMonsterBattleArcher,
			SequenceGhostMonsterBattleRat,
			SequenceRegainHumanity,
			SequencePortalIntro,
			SequencePortal,
			SequenceMeetGhosts,
			SequenceStairs,
		};

		// debug start in middle of one of the sequences
		int firstSequence = 0;
		// Debug start. A zero index is first resolved from the debug settings by looking up the
		// named step. The resolved index then picks which spawn routine rebuilds the state. Steps
		// up to SequenceBecomeGhost need a live hero. Steps up to SequenceRegainHumanity need a
		// ghost with a bot hero. Later steps need a hero again. For example, starting at
		// SequenceGhostTraps falls in the middle band and spawns a ghost.
		if (SystemDebug.Enabled)
		{
			if (m_debugStartAtSequence == 0)
			{
				m_debugStartAtSequence = GetSequenceIndex(Singleton<SystemDebug>.Get.m_startAtTutorialSequence);
			}
			if (m_debugStartAtSequence > 0)
			{
				if (m_debugStartAtSequence <= GetSequenceIndex(SequenceBecomeGhost))
				{
					yield return StartCoroutine(SequenceDebugSpawnHero());
				}
				else if (m_debugStartAtSequence <= GetSequenceIndex(SequenceRegainHumanity))
				{
					yield return StartCoroutine(SequenceDebugSpawnGhost());
				}
				else
				{
					yield return StartCoroutine(SequenceDebugSpawnHero());
				}
			}
			// Used as the list index that the loop below starts from. It stays 0 when debug is off
			// or no start step was resolved.
			firstSequence = m_debugStartAtSequence;
		}

		// run through sequence
		for (int i = firstSequence; i < m_sequences.Count; ++i)
		{
			yield return StartCoroutine(m_sequences[i]());
		}
	}

	/// <summary>
	/// Gives the hero the first tutorial deity. For players 1 to 3 it sets a deity looked up by
	/// name, a fresh WeaponData built from that player's weapon and combo string, and the name
	/// "CPU". These players later become the bot hero and the extra ghosts. The XP bar is also
	/// hidden until the level-up lesson.
	/// </summary>
	private void DoInitialSetup()
	{
		// set up playerdata
		m_playerData = SystemLevel.GetHeroPlayerData();
		m_playerData.SetDeity(m_tutorialDeity[0]);
		for (int i = 1; i < 4; ++i)
		{
			PlayerData playerData = SystemPlayers.GetPlayer(i);
			playerData.SetDeity(SystemDeity.GetDeity(m_otherPlayerDeities[i - 1]));
			WeaponData weaponData = new WeaponData();
			weaponData.Init(m_otherPlayerWeapons[i - 1], m_otherPlayerWeaponCombos[i - 1], true);
			playerData.GameData.SetWeaponData(weaponData);
			playerData.SetName("CPU");
		}
		Singleton<SystemTutorial>.Get.SetShouldHideXPBar(true);
	}

	#region DEBUG

	/// <summary>
	/// Debug version of the opening spawn. Unlike SequenceHeroSpawn, it hands over the full spell
	/// right away and leaves attacks, damage and the health and level GUI as they are. A run that
	/// starts mid-hero phase can therefore fight at once.
	/// </summary>
	private IEnumerator SequenceDebugSpawnHero()
	{
		// spawn hero
		GameObject heroGameObject = m_manager.GetPrefabHero().Spawn(m_heroSpawnOffset, Quaternion.identity);
		m_player = heroGameObject.GetComponent<Player>();
		m_player.InitAsPlayer(m_playerData);
		if (Singleton<SystemDebug>.Get.m_debugTutorialMode)
		{
			SystemLevel.GetHeroPlayerData().AssignController(eController.Keyboard1);
		}
		Powerup.Collect(m_spell, m_playerData);

		// gui
		m_manager.GetGUI().OverrideNumPlayers(1);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Gold);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Streak);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Vitae);
		m_manager.GetGUI().Hide("TUTE", false);

		// music
		SystemMain.PlayMusic(m_audioMusicTutorial, 0);

		yield return FadeIn();
	}

	/// <summary>
	/// Debug version of the state left behind by SequenceBecomeGhost. Players 1 to 3 become bots,
	/// player 1 becomes the level's hero, and the human player is spawned as a ghost at a random
	/// point in the room. A bot hero driven by player 1's data is spawned as well, and m_player is
	/// set to the ghost.
	/// </summary>
	private IEnumerator SequenceDebugSpawnGhost()
	{
		// set up debug stuff
		if (Singleton<SystemDebug>.Get.m_debugTutorialMode)
		{
			SystemLevel.GetHeroPlayerData().AssignController(eController.Keyboard1);
		}
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Normal);
		Singleton<SystemPlayers>.Get.AssignBot(1);
		Singleton<SystemPlayers>.Get.AssignBot(2);
		Singleton<SystemPlayers>.Get.AssignBot(3);
		// This has to run before SpawnGhost so the level treats player 1, not the human player, as
		// the hero when the ghost and bot hero appear.
		Singleton<SystemLevel>.Get.TutorialSetHeroPlayerData(SystemPlayers.GetPlayer(1));
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		m_manager.SetGhostSpawningEnabled(true);

		// spawn ghost AND A BOT HERO!!
		Singleton<SystemLevel>.Get.SpawnGhost(m_playerData, CurrentRoom.CalcRandomPointInRoom(), 0);
		m_player = m_playerData.GameObject.GetComponent<Player>();
		GameObject heroGameObject = m_manager.GetPrefabHero().Spawn(CurrentRoom.CalcRandomPointInRoom(20f), Quaternion.identity);
		Player heroPlayer = heroGameObject.GetComponent<Player>();
		heroPlayer.InitAsPlayer(SystemPlayers.GetPlayer(1));

		// gui
		m_manager.GetGUI().OverrideNumPlayers(1);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Gold);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Streak);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Vitae);
		m_manager.GetGUI().Hide("TUTE", false);

		// music
		SystemMain.PlayMusic(m_audioMusicGhost, 0);

		yield return FadeIn();
	}

	#endregion

	#region HERO

	/// <summary>
	/// Opening step. It removes the default starting powerup, spawns the hero with slow dramatic
	/// animations and the no-attack status, makes it invulnerable, and hides gold, streak, vitae,
	/// health and level. It also attaches the vignette. The doors are locked with an override, so
	/// the hero stays in the first room until SequenceMoveAndQuestionMarks removes it.
	/// </summary>
	private IEnumerator SequenceHeroSpawn()
	{
		// don't give player spell just yet
		m_playerData.GameData.RemovePowerupPrefab(Singleton<Constants>.Get.m_startingPowerup);

		// spawn hero
		m_manager.OverrideHeroAnims(m_heroIdleAnimSlowDramatic, m_heroRunAnimSlowDramatic, null);
		GameObject heroGameObject = m_manager.GetPrefabHero().Spawn(m_heroSpawnOffset, Quaternion.identity);
		m_player = heroGameObject.GetComponent<Player>();
		m_player.InitAsPlayer(m_playerData);
		m_player.AddStatus(m_statusPreventAttack, "DISABLE ATTACK");

		// debug
		if (Singleton<SystemDebug>.Get.m_debugTutorialMode)
		{
			SystemLevel.GetHeroPlayerData().AssignController(eController.Keyboard1);
		}

		// make invincible
		DisableHeroDamagable();

		// set up gui
		m_manager.GetGUI().OverrideNumPlayers(1);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Gold);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Streak);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Vitae);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Health);
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.Level);

		// spawn vignette effect
		m_vignetteEffectInstance = m_player.SpawnEffect(m_attachedVignetteEffect);

		// fade in and start music halfway through fade
		SystemMain.PlayMusic(m_audioMusicTutorial, 0);
		m_manager.GetGUI().Hide("TUTE", false);
		CurrentRoom.CloseDoorsOverride(true);

		yield return Wait.ForTime(0.8f);
		yield return FadeIn();
	}

	/// <summary>
	/// Purely time-driven. It plays the first dialog line after 2.5 s. The top message is hidden
	/// 12.5 s later, and the first question mark appears at fixed world coordinates 3.3 s after
	/// that. The doors unlock 21.4 s after the step starts (2.5 + 12.5 + 3.3 + 1.8 + 1.3), together
	/// with the "follow question marks" hint.
	/// </summary>
	private IEnumerator SequenceMoveAndQuestionMarks()
	{
		yield return Wait.ForTime(2.5f);
		SystemTutorial.PlayDialog(m_audioDialogLine[0]);
		yield return Wait.ForTime(12.5f);
		GetGui().HideMessageTop();
		yield return Wait.ForTime(3.3f);
		m_questionMarkInstance = m_questionMark.Spawn(new Vector3(84f, -8f, -210f));
		yield return Wait.ForTime(1.8f);
		yield return Wait.ForTime(1.3f);
		GetGui().ShowMessageTop("Follow <color=#e41944>QUESTION MARKS</color> to find your way");
		CurrentRoom.RemoveCloseDoorsOverride();
	}

	/// <summary>
	/// Waits for the player to be fully inside the QuestionMark2 room, then swaps the flashing
	/// marker for a non-flashing one further along. The hint stays up until the player is more than
	/// 90 units right of and 36 units above the room's centre.
	/// </summary>
	private IEnumerator SequenceQuestionMarkCorridor()
	{
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "QuestionMark2"
			&& CurrentRoom.IsFullyInRoom());
		m_questionMarkInstance.Despawn();
		yield return Wait.ForTime(0.2f);
		// Passing the player here, where the opening spawn passed null, applies the empty-handed
		// idle and run clips to the hero that already exists.
		m_manager.OverrideHeroAnims(m_heroIdleAnimEmptyHanded, m_heroRunAnimEmptyHanded, m_player);
		yield return Wait.ForTime(0.1f);
		SystemTutorial.PlayDialog(m_audioDialogLine[1]);
		yield return Wait.ForTime(0.9f);
		m_questionMarkInstance = m_questionMarkNoFlash.Spawn(new Vector3(301f, 67f, -210f));
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "QuestionMark2"
			&& m_player.transform.position.x > CurrentRoom.transform.position.x + 90f && m_player.transform.position.y > CurrentRoom.transform.position.y + 36f);
		GetGui().HideMessageTop();
	}

	/// <summary>
	/// Sword-drawing cutscene in the QuestionMark3 room. It triggers once the player is less than 5
	/// units left of the room centre, or anywhere past it. It shows a wide 50-size zoom, and after
	/// 5.4 s a tight 28-size zoom 15 units above the player with full-height bars. After another
	/// 2.8 s the vignette is gone, control returns, and the attack-blocking status is removed.
	/// </summary>
	private IEnumerator SequenceLittleDrawSwordCorridor()
	{
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "QuestionMark3"
			&& CurrentRoom.IsFullyInRoom());
		m_questionMarkInstance.Despawn();
		yield return Wait.ForTime(0.2f);
		SystemTutorial.PlayDialog(m_audioDialogLine[2]);
		yield return Wait.ForTime(0.5f);
		GetGui().HideMessageTop();
		yield return Wait.ForTime(1.4f);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "QuestionMark3"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x - 5f);
		m_manager.OverrideHeroAnims(m_heroIdleAnimDrawSword, m_heroRunAnimEmptyHanded, null);
		SetBlackBars(0.65f, 0.2f);
		SystemLevel.GetCamera().ZoomStart("DRAW SWORD", new CameraMain.ZoomParams{
			m_transitionInTime = 0.2f,
			m_transitionOutTime = 0.9f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 10f),
			m_orthographicSize = 50f,
		});
		m_player.StartCutscene();
		yield return Wait.ForTime(5.4f);
		SetBlackBars(1f, 0.05f);
		// Uses the same "DRAW SWORD" key as the first zoom, so the single ZoomStop at the end of
		// the step ends the cutscene camera.
		SystemLevel.GetCamera().ZoomStart("DRAW SWORD", new CameraMain.ZoomParams{
			m_transitionInTime = 0.1f,
			m_transitionOutTime = 0.9f,
			m_position = (Vector2)m_player.transform.position + new Vector2(0f, 15f),
			m_orthographicSize = 28f,
		});
		yield return Wait.ForTime(0.2f);
		m_vignetteEffectInstance.Despawn();
		yield return Wait.ForTime(2.6f);
		m_player.EndCutscene();
		m_player.RemoveStatus("DISABLE ATTACK");
		// Null idle and run clips end the animation override that started with the slow dramatic
		// walk.
		m_manager.OverrideHeroAnims(null, null, m_player);
		yield return Wait.ForTime(0.4f);
		SystemLevel.GetCamera().ZoomStop("DRAW SWORD");
		SetBlackBarsOff(0.3f);
	}

	/// <summary>
	/// First fight. Three blobs appear at fixed offsets from the room centre, 0.43 s apart, while
	/// the player is frozen in a cutscene. The attack prompt then waits until the player has
	/// attacked and the cooldown shadow is showing, and after that the red-shadow lesson plays. The
	/// step returns when fewer than two monsters remain. The doors lesson therefore starts while at
	/// most one blob is still alive.
	/// </summary>
	private IEnumerator SequenceFirstBattle()
	{
		// super debug, for when m_startAtTutorialSequence = "Hero"
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_vignetteEffectInstance.Despawn();
			m_manager.TeleportToRoom("FightBlobs");
		}

		// spawn hero and some blobs
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "FightBlobs"
			&& CurrentRoom.IsFullyInRoom());
		// Locks the doors for the fight. They stay locked until SequenceDoors removes the override
		// after every enemy is dead.
		CurrentRoom.CloseDoorsOverride(false);
		yield return Wait.ForTime(1.3f);
		m_player.StartCutscene();
		SetBlackBars(0.7f, 0.2f);
		for (int i = 0; i < 3; ++i)
		{
			Player monster = SpawnFodder(m_prefabBlob);
			if (i == 0)
			{
				monster.transform.position = CurrentRoom.transform.position.WithZ(0f) + new Vector3(28f, 16f);
			}
			if (i == 1)
			{
				monster.transform.position = CurrentRoom.transform.position.WithZ(0f) + new Vector3(-34f, 10f);
			}
			if (i == 2)
			{
				monster.transform.position = CurrentRoom.transform.position.WithZ(0f) + new Vector3(-2f, -20f);
			}
			yield return Wait.ForTime(0.43f);
		}
		SetBlackBarsOff(0.1f);
		m_player.EndCutscene();
		yield return Wait.ForTime(0.3f);
		GetGui().ShowMessageWithOffset("<color=#e41944>ATTACK</color> by pressing [A]", new Vector2(0f, 43f), null, m_iconAttack, 21f);
		yield return Wait.ForTime(6f);

		// delay next dialog until player attacks
		yield return WaitUntil(() => m_player.GetAttackComponent().GetAttacking());

		// wait till cooldown starts
		yield return WaitUntil(() =>
		{
			// Looks up the shadow again each frame because the component sits on a child object
			// that may not be present yet. A missing shadow counts as the cooldown not showing.
			PlayerShadow shadow = m_playerData.GameObject.GetComponentInChildren<PlayerShadow>();
			return shadow != null && shadow.GetCooldownShadowOn();
		});
		yield return Wait.ForTime(0.5f);

		// wait till shadow is full colour again
		yield return WaitUntil(() =>
		{
			PlayerShadow shadow = m_playerData.GameObject.GetComponentInChildren<PlayerShadow>();
			return shadow != null && shadow.GetCooldownShadowOn();
		});
		// Clears any health-flash tint left on the hero, so the red shadow marker is not mixed up
		// with a damage flash.
		m_player.GetComponent<ColorTinterBase>().RemoveTint(Singleton<Constants>.Get.m_healthFlashColor);
		GetGui().HideMessage();

		// let player drag existing monsters higher up (otherwise blackbars are in the way)
		OverridePlayerZ(-20f);

		// "your shadow is now RED"
		GameObject redShadowInstance = m_redShadow.Spawn(m_player.transform.position + new Vector3(0f, 0.5f, 0.1f));
		yield return ShowMessage("You can't ATTACK\nwhen your shadow is <color=#e41944>RED</color>", m_player.gameObject.transform.position, 4f);
		yield return ShowMessage("It means your ATTACK\nis on <color=#e41944>COOLDOWN</color>", m_player.gameObject.transform.position, 4f);
		redShadowInstance.Despawn();
		OverridePlayerZEnd();
		GetGui().ShowMessageTop("You can't ATTACK when your shadow is <color=#e41944>RED</color>");

		// Ends once fewer than two monsters are left in the level's list. With the three blobs
		// above, this happens as soon as two have died.
		yield return WaitUntil(() => Singleton<SystemLevel>.Get.GetMonstersSpawned().Count < 2);
	}

	/// <summary>
	/// Shows the locked-door rule, waits until every enemy is dead, then unlocks. A short zoom
	/// centred 30 units right of and 10 units above the room frames the door as it opens, with the
	/// player frozen for about 0.9 s.
	/// </summary>
	private IEnumerator SequenceDoors()
	{
		// "watch to leave doors LOCKED until all monsters DEAD"
		yield return Wait.ForTime(0.7f);
		yield return ShowMessageWithOffset("Doors stay LOCKED until all monsters are <color=#e41944>DEAD</color>", new Vector2(0f, 40f), m_iconDoors, 15f);
		GetGui().ShowMessageTop("Doors stay LOCKED until all monsters are <color=#e41944>DEAD</color>");

		// wait for monsters dead
		yield return WaitUntilEnemiesDead();
		GetGui().HideMessageTop();

		// attack over, open door, zoom camera, keep moving
		CurrentRoom.RemoveCloseDoorsOverride();
		yield return Wait.ForTime(0.2f);
		m_player.StartCutscene();
		SetBlackBars(0.5f, 0.1f);
		SystemLevel.GetCamera().ZoomStart("DOOR OPEN", new CameraMain.ZoomParams{
			m_transitionInTime = 0.2f,
			m_transitionOutTime = 0.8f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(30f, 10f),
			m_orthographicSize = 40f,
		});
		yield return Wait.ForTime(0.9f);
		SetBlackBarsOff(0.4f);
		SystemLevel.GetCamera().ZoomStop("DOOR OPEN");
		m_player.EndCutscene();
		yield return Wait.ForTime(0.1f);
	}

	/// <summary>
	/// Shows the crystal hint once the player is fully inside the Crystals room. It keeps the hint
	/// up until the player is fully inside the PreMagic room.
	/// </summary>
	private IEnumerator SequenceCrystals()
	{
		// super debug, for when m_startAtTutorialSequence = "Hero"
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_vignetteEffectInstance.Despawn();
			m_manager.TeleportToRoom("Crystals");
		}

		// reveal crystals?
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "Crystals"
			&& CurrentRoom.IsFullyInRoom());
		yield return Wait.ForTime(0.4f);
		GetGui().ShowMessageWithOffset("<color=#e41944>CRYSTALS</color> can also block doors", new Vector2(0f, 43f));

		// delay next dialog until room change
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PreMagic"
			&& CurrentRoom.IsFullyInRoom());
		GetGui().HideMessage();
	}

	/// <summary>
	/// Special-move lesson. It locks the Magic room and hands over the tutorial version of the
	/// spell. It waits until the special has been used, meaning it is no longer ready, and then
	/// until it is ready again. The swirl lesson and a second wave of three blobs follow. Once they
	/// are dead the doors open. The step starts the "BIG FIGHT INTRO" slow motion, which the next
	/// step keeps adjusting and finally ends.
	/// </summary>
	private IEnumerator SequenceMagic()
	{
		// super debug, for when m_startAtTutorialSequence = "Magic"
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_vignetteEffectInstance.Despawn();
			m_manager.TeleportToRoom("Magic");
		}

		// spawn powerup and wait for cast
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "Magic"
			&& CurrentRoom.IsFullyInRoom());
		CurrentRoom.CloseDoorsOverride(false);
		yield return Wait.ForTime(0.1f);
		yield return Wait.ForTime(0.5f);
		GetGui().ShowMessageWithOffset("Press [B] for\n<color=#e41944>SPECIAL MOVE</color>", new Vector2(0f, 43f), null, m_iconMagic, 28f);
		Powerup.Collect(m_spellTutorialVersion, m_playerData);

		// delay next dialog until player has cast
		yield return Wait.ForTime(1.5f);
		// WaitWhile on readiness means this resumes on the first frame the special is not ready,
		// which is the first frame after a cast.
		yield return WaitWhile(() => m_player.GetSpecialReady());

		// wait till shadow colour cooldown stops
		GetGui().HideMessage();
		yield return Wait.ForTime(2f);
		yield return WaitUntil(() => m_player.GetSpecialReady());

		// let player drag existing monsters higher up (otherwise blackbars are in the way)
		yield return Wait.ForTime(0.25f);
		// Checked again after the 0.25 s pause, so the swirl lesson only starts while the special
		// is still ready.
		yield return WaitUntil(() => m_player.GetSpecialReady());
		OverridePlayerZ(-20f);

		// "your shadow is now SWIRL"
		GameObject swirlInstance = m_swirl.Spawn(m_player.transform.position + new Vector3(0f, 0f, 0f));
		yield return ShowMessage("The <color=#e41944>SWIRL</color> means\nSPECIAL MOVE has recharged", m_player.transform.position, 10f);
		swirlInstance.Despawn();
		OverridePlayerZEnd();
		GetGui().ShowMessageTop("<color=#e41944>SPECIAL MOVE</color> with [B]         Requires SWIRL");
		yield return Wait.ForTime(1f);

		// can wait for monsters to spawn, no need to delay
		for (int i = 0; i < 3; ++i)
		{
			Player monster = SpawnFodder(m_prefabBlobRound2);
			if (i == 0)
			{
				monster.transform.position = CurrentRoom.transform.position.WithZ(0f) + new Vector3(24f, 14f);
			}
			if (i == 1)
			{
				monster.transform.position = CurrentRoom.transform.position.WithZ(0f) + new Vector3(-28f, 10f);
			}
			if (i == 2)
			{
				monster.transform.position = CurrentRoom.transform.position.WithZ(0f) + new Vector3(-3f, -18f);
			}
			yield return Wait.ForTime(0.43f);
		}

		// wait for monsters dead, open door, move
		yield return WaitUntilEnemiesDead();
		CurrentRoom.RemoveCloseDoorsOverride();
		yield return Wait.ForTime(1f);
		GetGui().HideMessageTop();

		// "we are heroes now... I dont believe us..."
		SystemTime.SlowMoBegin("BIG FIGHT INTRO", 0.4f);
		SystemTutorial.PlayDialog(m_audioDialogLine[7]);
		yield return Wait.ForTime(0.4f);
		SystemTime.SlowMoBegin("BIG FIGHT INTRO", 0.7f);
	}

	/// <summary>
	/// Walk-through intro to the unwinnable fight, driven by how far the player has moved through
	/// the BigFightIntro room. The thresholds are x greater than room centre −58, +7, +12, +16, +67
	/// and +78, then y below centre −36 as the player drops down the tunnel. Each threshold shows,
	/// hides or swaps a caption. For example, a room centred at x=200 shows "...to CRAWL" once the
	/// player passes x=278.
	/// </summary>
	private IEnumerator SequenceBigFightIntro()
	{
		// super debug, for when m_startAtTutorialSequence = "Magic"
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_vignetteEffectInstance.Despawn();
			m_manager.TeleportToRoom("Magic");
		}
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom());

		// cut letterbox and show dialog for 1s
		yield return Wait.ForTime(0.2f);
		SystemTutorial.PlayDialog(m_audioDialogLine[8]);
		yield return Wait.ForTime(0.4f);
		SystemTime.SlowMoBegin("BIG FIGHT INTRO", 0.5f);

		// "I BELIEVE" close shot on hero
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x - 58f);
		GetGui().ShowMessageWithOffset("With those skills learned...", new Vector2(-49f, -13f));
		SystemTutorial.PlayDialog(m_audioDialogLine[3]);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x + 7f);
		GetGui().HideMessage();

		// med shot on hero
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x + 12f);
		GetGui().ShowMessageWithOffset("...it's time...", new Vector2(45f, 25f));
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x + 16f);

		// cut music in right before "to crawl" line
		SystemMain.PlayMusic(m_audioMusicUnwinnableFight, 2.2f);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x + 67f);
		GetGui().HideMessage();
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x + 78f);
		GetGui().ShowMessageWithOffset("...to <color=#e41944>CRAWL</color>", new Vector2(69f, -25f));

		// close on hero as they descend down tunnel
		SystemTime.SlowMoBegin("BIG FIGHT INTRO", 0.3f);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFightIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.y < CurrentRoom.transform.position.y - 36f);
		// At this near-freeze (0.05) the pauses below use unscaled time, so they last 0.02 s and
		// 0.5 s of real time whatever the slow-motion factor is.
		SystemTime.SlowMoBegin("BIG FIGHT INTRO", 0.05f);
		yield return Wait.ForTimeUnscaled(0.02f); // rather than relying on slow-mo precisely;
		GetGui().HideMessage();
		yield return Wait.ForTimeUnscaled(0.5f);

		// end slowmo here, not after player is in room, that way cluster bombs can be used with more precision
		SystemTime.SlowMoEnd("BIG FIGHT INTRO");
	}

	/// <summary>
	/// Starts the fight the hero is meant to lose. It locks the BigFight room, makes the hero
	/// damageable for the first time, shows health, sets the scripted first death animation and
	/// sets the bots to Hard. It then launches the monster-wave coroutine. The step returns without
	/// waiting for the death. SequenceBecomeGhost does that waiting while the waves keep spawning
	/// in parallel.
	/// </summary>
	private IEnumerator SequenceUnwinnableBattle()
	{
		// super debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("BigFight");
		}

		// wait for start
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "BigFight"
			&& CurrentRoom.IsFullyInRoom());
		SystemLevel.GetCamera().SetZoomIsCutscene(false);
		m_questionMarkInstance.Despawn();

		// close doors, start battle
		CurrentRoom.CloseDoorsOverride(false);
		yield return Wait.ForTime(0.5f);
		EnableHeroDamagable();
		m_manager.GetGUI().EnableGuiElement(GUIGame.eGuiElements.Health);
		m_player.SetDeathAnimation(m_animHeroFirstDeath);
		yield return Wait.ForTime(0.6f);
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Hard);
		SpawnMonstersToKillHero();
		yield return Wait.ForTime(0.9f);
		SystemTutorial.PlayDialog(m_audioDialogLine[4]);
	}

	/// <summary>
	/// Death and rebirth as a ghost. It waits until the hero is gone or dead, then plays the death
	/// music, a slow-motion "TUTE" zoom, a sound fade-out and a screen fade. After that it clears
	/// every monster, unlocks the doors, shows the "no escape" message and fades back in. Player 1
	/// becomes the level's hero, the human is respawned as a ghost where the hero died, and a bot
	/// hero appears 30 units above the room centre in Stationary mode.
	/// </summary>
	private IEnumerator SequenceBecomeGhost()
	{
		// wait for dead
		yield return WaitWhile(() => m_player != null && m_player.GetHealthComponent().IsAlive());
		GetGui().HideMessageTop();

		// fade out edges, start ghost music
		GetGui().ShowBlackBars();
		SystemMain.PlayMusic(m_audioMusicDeath, 0.1f);
		SetBlackBars(0.5f, 0.3f);
		yield return Wait.ForTime(0.5f);
		SystemMain.PlayMusic(m_audioMusicGhost, 3f);

		// start cutscene
		SystemTime.SlowMoBegin("TUTE", 0.3f);
		yield return Wait.ForTimeUnscaled(0.3f);
		SystemLevel.GetCamera().ZoomStart("TUTE", new CameraMain.ZoomParams{
			m_transitionInTime = 0.9f,
			m_transitionOutTime = 3f,
			m_position = (Vector2)m_player.transform.position + Vector2.up * 15,
			m_orthographicSize = 30f,
		});
		yield return Wait.ForTimeUnscaled(0.1f);
		SetBlackBars(1.2f, 0.75f);
		yield return Wait.ForTimeUnscaled(0.6f);

		// show dialog
		SystemTutorial.PlayDialog(m_audioDialogLine[5]);
		yield return Wait.ForTimeUnscaled(0.1f);
		// Runs in parallel and lowers the sound channel over 0.9 s. The multiplier is reset
		// further down with ClearVolumeMultiplier after all sounds are stopped.
		FadeOutSounds(0.9f);
		yield return Wait.ForTimeUnscaled(0.5f);
		yield return FadeOut();

		// remove all monsters
		foreach (GameObject monster in Singleton<SystemLevel>.Get.GetMonstersSpawned())
		{
			// Entries in the spawned-monster list can already be null, so those are skipped rather
			// than despawned.
			if (monster != null)
			{
				monster.Despawn();
			}
		}
		CurrentRoom.RemoveCloseDoorsOverride();
		yield return Wait.ForTimeUnscaled(0.4f);
		SystemTime.SlowMoEnd("TUTE");
		yield return Wait.ForTime(2f);

		// "far too late!", fade out and restore edges
		SystemAudio.StopAllSounds();
		SystemAudio.ClearVolumeMultiplier(AudioCue.eAudioType.Sound);
		GetGui().ShowMessage("But even DEATH is no escape <color=#e41944>DOWN HERE</color>");
		DisableTrapsAndSpawners();
		yield return Wait.ForTime(4.5f);
		GetGui().HideMessage();
		yield return FadeIn();

		// "get back in"
		SystemTutorial.PlayDialog(m_audioDialogLine[6]);
		yield return Wait.ForTime(2f);
		// Switches which player data the level treats as the hero before the ghost spawns.
		// Otherwise the human player would still count as the hero when SpawnGhost runs.
		Singleton<SystemLevel>.Get.TutorialSetHeroPlayerData(SystemPlayers.GetPlayer(1));
		SystemTime.SlowMoBegin("GHOST SPAWN", 0.8f);
		m_manager.SetGhostSpawningEnabled(true);
		Singleton<SystemLevel>.Get.SpawnGhost(m_playerData, m_player.transform.position, 0);
		// From here on m_player is the ghost's Player component. Every later step that moves,
		// zooms on or checks the player acts on the ghost until humanity is regained.
		m_player = m_playerData.GameObject.GetComponent<Player>();
		yield return Wait.ForTime(0.5f);
		SystemLevel.GetCamera().ZoomStop("TUTE");
		SystemLevel.GetCamera().SetZoomIsCutscene(true);
		SetBlackBars(0.5f, 0.4f);
		yield return Wait.ForTime(1.5f);
		SetBlackBarsOff(0.4f);
		SystemTime.SlowMoBegin("GHOST SPAWN", 0.6f);

		// hero appears
		yield return Wait.ForTime(0.5f);
		SystemTime.SlowMoBegin("GHOST SPAWN", 0.8f);
		yield return Wait.ForTime(6.6f);
		GameObject botHeroObject = m_manager.GetPrefabHero().Spawn(CurrentRoom.transform.position.WithZ(0f) + new Vector3(0f, 30f), Quaternion.identity);
		Player botHeroPlayer = botHeroObject.GetComponent<Player>();
		botHeroPlayer.InitAsPlayer(SystemPlayers.GetPlayer(1));
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Stationary);
		// Called after the bot hero exists, so the ghost's first encounter with it cannot turn
		// into a fight.
		DisableHeroDamagable();
		yield return Wait.ForTime(0.6f);
	}

	#endregion

	#region GHOST

	/// <summary>
	/// Introduces the bot hero to the ghost. The bots are set to Easy and Idle, two captions play,
	/// and the step waits for the hero to reach the Trap room. It then ends the "GHOST SPAWN" slow
	/// motion begun in SequenceBecomeGhost, or in this step's debug branch.
	/// </summary>
	private IEnumerator SequenceGhostMeetHero()
	{
		// super debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("BigFight");
			// Debug branch. It deactivates every PropSpawner in the room, so no monsters appear
			// while jumping straight to the ghost phase.
			foreach (PropSpawner propSpawner in CurrentRoom.GetComponentsInChildren<PropSpawner>())
			{
				propSpawner.gameObject.SetActive(false);
			}
			SystemTime.SlowMoBegin("GHOST SPAWN", 0.8f);
		}

		// make bot peace
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		yield return Wait.ForTime(0.4f);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);

		// show message
		yield return Wait.ForTime(0.7f);
		yield return ShowMessageWithOffset("Another hero disturbs your slumber!", new Vector2(0f, 35f));
		yield return Wait.ForTime(3.5f);
		yield return ShowMessageWithOffset("SPIRITS can not touch the <color=#e41944>LIVING</color>", new Vector2(0f, 35f));
		yield return Wait.ForTime(2.5f);
		yield return WaitWhileHeroMovesToRoom("Trap");
		SystemTime.SlowMoEnd("GHOST SPAWN");
	}

	/// <summary>
	/// Trap lesson. It needs a child PropTrap named "TrapFlameColumn" in the current room, because
	/// the lookup result is used without a null check. The trap is kept inactive until the two
	/// captions finish. The bot is switched to Default for 0.5 s and then back to Idle before the
	/// lesson starts.
	/// </summary>
	private IEnumerator SequenceGhostTraps()
	{
		// super debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("Trap");
			m_trap = System.Array.Find(CurrentRoom.GetComponentsInChildren<PropTrap>(), item => item.name == "TrapFlameColumn");
			m_trap.DisableAction();
			m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
			yield return Wait.ForTime(0.5f);
			m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
			DisableHeroDamagable();
		}

		// get trap
		m_trap = System.Array.Find(CurrentRoom.GetComponentsInChildren<PropTrap>(), item => item.name == "TrapFlameColumn");
		m_trap.DisableAction();
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
		yield return Wait.ForTime(0.5f);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		yield return Wait.ForTime(0.4f);
		yield return ShowMessage("But SPIRITS can\npossess <color=#e41944>TRAPS</color>", (Vector2)m_trap.transform.position + new Vector2(0f, 14f), 10f);
		yield return ShowMessage("And <color=#e41944>SCENERY</color>", (Vector2)CurrentRoom.transform.position + new Vector2(61f, -18f), 10f);
		m_trap.EnableAction();
		// Repeats the possess-then-attack prompts until the trap attacks. If the player leaves the
		// trap without attacking, the inner wait ends on the exit and the loop shows the hover
		// prompt again.
		while (!m_trap.GetAttacking())
		{
			// indicate to hover over trap
			GetGui().ShowMessageTop("Hover over the <color=#e41944>TRAP</color> and press [A]");

			// wait for possess
			yield return WaitWhile(() => !m_trap.GetInhabited());

			// indicate hover and attack available
			GetGui().ShowMessageTop("<color=#e41944>[A] to ATTACK</color>        [B] to EXIT");
			yield return WaitUntil(() => !m_trap.GetInhabited() || m_trap.GetAttacking());
		}
		GetGui().ShowMessageTop("[A] to ATTACK        <color=#e41944>[B] to EXIT</color>");

		// wait for player to exit trap
		yield return WaitWhile(() => m_trap.GetInhabited());

		GetGui().HideMessageTop();
		yield return Wait.ForTime(5f);

		// wait for hero to move to next room
		yield return WaitWhileHeroMovesToRoom("Blobs");
	}

	/// <summary>
	/// Scenery lesson. While the camera is zoomed and the player is frozen, the first four
	/// PropHitable children in array order have to be destroyed, so the room needs at least four.
	/// Ectoplasm, follower and slime captions follow. The step waits for the remaining props, for
	/// the slimes to spawn, and for the bot hero to kill them, and finally for the hero to reach
	/// the Spawners room.
	/// </summary>
	private IEnumerator SequenceGhostBlobs()
	{
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("Blobs");
			m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
			yield return Wait.ForTime(0.5f);
			m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
			DisableHeroDamagable();
		}

		Ghost ghostPlayer = m_player.GetComponent<Ghost>();
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		yield return Wait.ForTime(0.6f);
		m_player.StartCutscene();

		// zoom to see room, prepare to kill props
		SetBlackBars(0.8f, 0.15f);
		SystemLevel.GetCamera().ZoomStart("SMASH SCENERY", new CameraMain.ZoomParams{
			m_transitionInTime = 0.1f,
			m_transitionOutTime = 0.3f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 25f),
			m_orthographicSize = 50f,
		});
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Stationary);
		yield return Wait.ForTime(0.4f);
		int propsDestroyed = 0;
		PropHitable[] hitables = CurrentRoom.GetComponentsInChildren<PropHitable>();
		for (int i = 0; i < 4; ++i)
		{
			// WaitWhileHeroDestroysProp takes props strictly in array order. propsDestroyed is
			// both the count and the index of the next prop, and it carries on into the loops
			// further down.
			yield return WaitWhileHeroDestroysProp(hitables[propsDestroyed]);
			propsDestroyed++;
		}
		yield return Wait.ForTime(0.5f);

		// "killing scenery leaves you with ectoplasm, this is food for your FOLLOWERS, but not heroes..."
		Transform ectoplasm = CurrentRoom.transform.FindChild("EctoplasmPickupFromProp_everlasting(Clone)");
		yield return ShowMessage("Smashed scenery leaves <color=#e41944>ECTOPLASM</color>", ectoplasm.position + new Vector3(0f, 10f, 0f), 3f);
		yield return ShowMessageWithOffset("ECTOPLASM is fuel for SPIRITS to <color=#e41944>COLLECT</color>", new Vector2(0f, 40f));
		SystemLevel.GetCamera().ZoomStop("SMASH SCENERY");
		SetBlackBarsOff(0.3f);
		m_player.EndCutscene();
		// Keeps taking props one at a time until fodder is available or none are left. For
		// example, with six props and fodder first available after the fifth, this loop runs once
		// (count 4→5) and the loop at 903 destroys the sixth.
		while (propsDestroyed < hitables.Length && m_playerData.GetFodderAvailable() == 0)
		{
			yield return WaitWhileHeroDestroysProp(hitables[propsDestroyed]);
			propsDestroyed++;
		}
		yield return WaitUntil(() => m_playerData.GetFodderAvailable() > 0);
		yield return Wait.ForTime(0.15f);

		// fake a monster mode follower
		OverridePlayerZ(-110f);
		// Places the fake follower at the newest fodder indicator, or on the ghost when there is
		// none. The same choice is repeated for the caption position below.
		GameObject followerInstance = m_follower.Spawn(ghostPlayer.GetFodderIndicators().LastOrDefault() != null ? ghostPlayer.GetFodderIndicators().LastOrDefault().transform.position : ghostPlayer.transform.position);
		yield return ShowMessage("Collecting ectoplasm\ngives you <color=#e41944>FOLLOWERS</color>", (ghostPlayer.GetFodderIndicators().LastOrDefault() != null ? ghostPlayer.GetFodderIndicators().LastOrDefault().transform.position : ghostPlayer.transform.position) + new Vector3(0f, 3f, 0f), 9f);
		followerInstance.Despawn();
		OverridePlayerZEnd();
		yield return Wait.ForTime(1f);

		// "press B to grow into a blob"
		GetGui().ShowMessageWithOffset("Press [B] to grow a\nFOLLOWER into a <color=#e41944>SLIME</color>", new Vector2(0f, 43f), null, m_iconBlob, 13f);

		// wait for remaining props destroyed
		while (propsDestroyed < hitables.Length)
		{
			yield return WaitWhileHeroDestroysProp(hitables[propsDestroyed]);
			propsDestroyed++;
		}

		// wait for blobs to be spawned
		yield return WaitUntil(() => Singleton<SystemLevel>.Get.GetMonstersSpawned().Count > 0);
		GetGui().HideMessageTop();
		GetGui().HideMessage();
		yield return Wait.ForTime(0.8f);

		// "hero must defeat mosnters to continue, keep arguing, use the level exit to prevent room change too)"
		GetGui().ShowMessageTop("The hero must defeat your <color=#e41944>SLIMES</color> to continue");
		// The bot hero stays Idle for 5.5 s so the player can read the slime caption before the
		// hero fights back.
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		yield return Wait.ForTime(5.5f);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
		yield return WaitUntilEnemiesDead();
		yield return Wait.ForTime(0.2f);

		// wait for hero to move to next room
		GetGui().HideMessageTop();
		yield return Wait.ForTime(1.8f);
		GetGui().HideMessageTop();
		yield return WaitWhileHeroMovesToRoom("Spawners");
	}

	/// <summary>
	/// Pentagram lesson. It locks the room and registers every PropSpawner as an enemy spawner. The
	/// spawner colliders stay off during the zoomed cutscene and are switched back on at the end,
	/// so the ghost cannot use a pentagram before the lesson is over. Each pentagram is flagged
	/// with a "!" that flashes red, then white, and disappears, while a spawner effect appears
	/// beside it.
	/// </summary>
	private IEnumerator SequenceGhostMonsterBattlePentagrams()
	{
		// stop plot edits and wake enemy bot
		if (m_debugStartAtSequence > 0)
		{
			m_manager.TeleportToRoom("Spawners");
			DisableHeroDamagable();
			m_debugStartAtSequence = 0;
		}
		CurrentRoom.CloseDoorsOverride(false);
		foreach (PropSpawner propSpawner in CurrentRoom.GetComponentsInChildren<PropSpawner>())
		{
			CurrentRoom.AddEnemySpawner(propSpawner);
			propSpawner.GetComponent<Collider>().enabled = false;
		}
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		yield return Wait.ForTime(0.2f);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Stationary);
		yield return Wait.ForTime(0.3f);

		// play dialog and zoom on pentagrams
		m_player = m_playerData.GameObject.GetComponent<Player>();
		m_player.StartCutscene();
		DisablePlayerGhostFade();
		SetBlackBars(0.8f, 0.15f);
		SystemLevel.GetCamera().ZoomStart("PENTAGRAMS", new CameraMain.ZoomParams{
			m_transitionInTime = 0.1f,
			m_transitionOutTime = 0.3f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 12f),
			m_orthographicSize = 55f,
		});
		yield return Wait.ForTime(0.1f);
		yield return Wait.ForTime(1f, true);
		GetGui().ShowMessageWithOffset("<size=220><color=#e41944> ! </color></size>", new Vector2(-40f, -2f));
		m_spawner.Spawn(CurrentRoom.transform.position + new Vector3(-41.5f, -1.5f, 0f));
		yield return Wait.ForTime(0.1f, true);
		GetGui().ShowMessageWithOffset("<size=220> ! </size>", new Vector2(-40f, -2f));
		yield return Wait.ForTime(0.2f, true);
		GetGui().HideMessage();
		yield return Wait.ForTime(0.1f, true);
		GetGui().ShowMessageWithOffset("<size=220><color=#e41944> ! </color></size>", new Vector2(46f, 1f));
		m_spawner.Spawn(CurrentRoom.transform.position + new Vector3(44.5f, 1.5f, 0f));
		yield return Wait.ForTime(0.1f, true);
		GetGui().ShowMessageWithOffset("<size=220> ! </size>", new Vector2(46f, 1f));
		yield return Wait.ForTime(0.35f, true);
		GetGui().HideMessage();
		yield return Wait.ForTime(0.2f, true);
		yield return ShowMessageWithOffset("Use <color=#e41944>PENTAGRAMS</color> to summon MONSTERS", new Vector2(0f, 45f));
		SystemLevel.GetCamera().ZoomStop("PENTAGRAMS");
		SetBlackBarsOff(0.3f);
		m_player.EndCutscene();
		foreach (PropSpawner propSpawner in CurrentRoom.GetComponentsInChildren<PropSpawner>())
		{
			propSpawner.GetComponent<Collider>().enabled = true;
		}
	}

	// hero's wep, ranged OR magical OR trap, shadows make bad bots sit still randomly
	private IEnumerator SequenceGhostMonsterBattleArcher()
	{
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
		m_playerData.GameData.OverrideMonsterToSpawnId(1);

		yield return Wait.ForTime(0.5f);
		GetGui().ShowMessageTop("Hover over a <color=#e41944>PENTAGRAM</color> and press [A]");
		yield return WaitUntil(() => m_playerData.IsMonster && !m_playerData.IsInhabitingFodder);
		// Spends exactly the current ectoplasm total, which leaves zero, so the lesson's monster
		// is the only one paid for.
		m_playerData.GameData.SpendEctoplasm(m_playerData.GameData.Ectoplasm);
		m_player = m_playerData.GameObject.GetComponent<Player>();
		GetGui().HideMessage();
		yield return Wait.ForTime(1f);
		GetGui().ShowMessageTop("<color=#e41944>ATTACK</color> with [A]                <color=#e41944>SPECIAL MOVE</color> with [B]");
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);

		// wait for cooldown to finish
		yield return WaitUntil(() => m_player.GetAttackComponent().CanAttack(false));
		yield return WaitUntil(() =>
		{
			PlayerShadow shadow = m_playerData.GameObject.GetComponentInChildren<PlayerShadow>();
			return shadow != null && shadow.GetCooldownShadowOn();
		});
		yield return Wait.ForTime(0.6f);
		yield return WaitUntil(() =>
		{
			PlayerShadow shadow = m_playerData.GameObject.GetComponentInChildren<PlayerShadow>();
			return shadow != null && shadow.GetCooldownShadowOn();
		});
		yield return Wait.ForTime(0.1f);

		// "shadow is now red"
		OverridePlayerZ(-110f);
		GameObject redShadowInstance = m_redShadow.Spawn(m_player.transform.position + new Vector3(0f, 0.5f, 0.1f));
		yield return ShowMessage("MONSTERS can't attack\nwith <color=#e41944>RED SHADOW</color> either", m_player.gameObject.transform.position, 4f);
		redShadowInstance.Despawn();
		OverridePlayerZEnd();
		GetGui().ShowMessageTop("<color=#e41944>ATTACK</color> with [A]                <color=#e41944>SPECIAL MOVE</color> with [B]");

		// "bows need to be held down to aim" keep arguing
		yield return Wait.ForTime(6f);
		yield return ShowMessageWithOffset("Aim BOWS by <color=#e41944>HOLDING DOWN</color> the [A] button", new Vector2(0f, 45f));
		GetGui().HideMessage();
		GetGui().ShowMessageTop("Aim BOWS by <color=#e41944>HOLDING DOWN</color> the [A] button");
		yield return Wait.ForTime(3f);
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Normal);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
		yield return WaitUntil(() => !m_playerData.IsAlive);
		GetGui().HideMessageTop();
	}

	/// <summary>
	/// Second possession fight, with monster id 2. It waits for the player's first hit, detected as
	/// a change in Favour from a snapshot. It then points a HUD arrow at the gold display, waits
	/// for another Favour change and sets the bots to Normal. After the monster dies it explains
	/// the gold reward with the game paused, unlocks the doors and waits for the hero to reach the
	/// RegainHumanity room.
	/// </summary>
	private IEnumerator SequenceGhostMonsterBattleRat()
	{
		m_playerData.GameData.OverrideMonsterToSpawnId(2);
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		yield return Wait.ForTime(0.5f);
		GetGui().ShowMessageTop("Hover over a <color=#e41944>PENTAGRAM</color> and press [A]");
		DisablePlayerGhostFade();
		yield return WaitUntil(() => m_playerData.IsMonster && !m_playerData.IsInhabitingFodder);
		m_player = m_playerData.GameObject.GetComponent<Player>();
		GetGui().HideMessage();
		yield return Wait.ForTime(1f);
		GetGui().ShowMessageTop("<color=#e41944>ATTACK</color> with [A]                <color=#e41944>SPECIAL MOVE</color> with [B]");
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		float favour = m_playerData.Favour;
		// Compares against the snapshot taken above, so any change in Favour, up or down, ends the
		// wait.
		yield return WaitWhile(() => favour == m_playerData.Favour);
		yield return Wait.ForTime(0.1f);

		// "how much damage you do is tallied OVER HERE"
		m_manager.GetGUI().Show("TUTE");
		m_manager.GetGUI().EnableGuiElement(GUIGame.eGuiElements.Gold);
		// Waits a frame after showing the gold element, presumably so its on-screen position is
		// current before GetGoldTextPos is read for the arrow.
		yield return Wait.ForEndOfFrame();
		m_playerData.GameData.OnFavourCollected(10f); // shows tally timer
		Vector2 hudArrowPos = SystemLevel.GetGUI().GetGoldTextPos() + new Vector2(5f, 3f);
		GameObject hudPointerInstance = m_HUDPointer.Spawn(hudArrowPos);
		// The caption for all three gold messages is anchored at the pointer prefab's child
		// "MessagePos". The pointer is hidden, then shown again, and finally despawned, but this
		// position is read only once here.
		Vector2 hudBoxPos = (Vector2)hudPointerInstance.transform.FindChild("MessagePos").position;
		yield return ShowMessageWithOffset("DAMAGE you do to enemy heroes is tallied <color=#e41944>DOWN HERE</color>", hudBoxPos);
		hudPointerInstance.SetActive(false);

		// make hero fightable
		DisableHeroDamagable();
		favour = m_playerData.Favour;
		yield return WaitWhile(() => favour == m_playerData.Favour);
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Normal);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
		yield return WaitUntil(() => !m_playerData.IsAlive);
		GetGui().HideMessageTop();
		m_player = m_playerData.GameObject.GetComponent<Player>();

		// run to center
		Ghost ghost = m_playerData.GameObject.GetComponent<Ghost>();
		// The player's object may not be a ghost at this point, so the Ghost component is
		// optional.
		if (ghost != null)
		{
			ghost.SetSuckInEnabled(false);
		}
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Stationary);

		// "after a battle GODS reward you"
		yield return Wait.ForTime(1f);
		hudPointerInstance.SetActive(true);
		yield return ShowMessageWithOffset("After a fight, the GODS reward you with <color=#e41944>GOLD</color> for that DAMAGE", hudBoxPos);
		hudPointerInstance.Despawn();

		// "GOLD is for upgrading your own hero"
		GameObject darkenBehindHUDInstance = m_darkenBehindHUD.Spawn(m_player.transform.position);
		// The game is paused while the tally and the two gold captions run, and unpaused right
		// after the darkening overlay is removed.
		SystemTime.PauseGame();
		yield return Wait.ForTime(0.2f, true);
		m_manager.GetGUI().ForceFavourTally();
		yield return Wait.ForTime(4.8f, true);
		yield return ShowMessageWithOffset("<color=#e41944>GOLD</color> to upgrade your own HERO", hudBoxPos);
		yield return ShowMessageWithOffset("So each hit your MONSTERS land\nwins your HERO <color=#e41944>GOLD</color>", hudBoxPos);
		darkenBehindHUDInstance.Despawn();
		SystemTime.UnPauseGame();

		// wait for hero to move to next room
		yield return Wait.ForTime(0.5f);
		CurrentRoom.RemoveCloseDoorsOverride();
		yield return WaitWhileHeroMovesToRoom("RegainHumanity");
	}

	/// <summary>
	/// Humanity lesson. It locks the room, registers its spawners and sets monster id 0. Once the
	/// player has possessed that monster, the bot hero becomes damageable with m_enemyHeroHealth
	/// and humanity can be regained. The door unlocks in parallel once enemies are dead. When the
	/// player becomes the hero, the XP, level-up and wrath lessons play under pause before the
	/// doors open.
	/// </summary>
	private IEnumerator SequenceRegainHumanity()
	{
		// super debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("RegainHumanity");
			m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);
			yield return Wait.ForTime(0.5f);
			m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		}
		CurrentRoom.CloseDoorsOverride(false);
		foreach (PropSpawner propSpawner in CurrentRoom.GetComponentsInChildren<PropSpawner>())
		{
			CurrentRoom.AddEnemySpawner(propSpawner);
		}

		// dialog, explain respawning, possession
		m_manager.GetGUI().DisableGuiElement(GUIGame.eGuiElements.FavourTally);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
		m_playerData.GameData.OverrideMonsterToSpawnId(0);
		yield return Wait.ForTime(0.2f);
		yield return WaitUntil(() => m_playerData.IsMonster && !m_playerData.IsInhabitingFodder);
		m_player = m_playerData.GameObject.GetComponent<Player>();

		// allow ghost to take over hero
		EnableHeroDamagable(-1f, m_enemyHeroHealth);
		m_manager.SetHumanityRegainedEnabled(true);
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		// Runs in parallel. It unlocks the doors and sets the bot to Idle once every enemy is
		// dead, independently of the rest of this step.
		UnlockDoorWhenMonstersKilled();
		yield return WaitUntil(() => m_playerData.IsHero);

		// gain hero, move down to room, play dialog
		SystemTime.SlowMoBegin("EVOLVE", 0.7f);
		m_player = m_playerData.GameObject.GetComponent<Player>();
		// The player now controls the hero body, so it gets the tutorial spell again and the GUI
		// expands to two players with vitae shown.
		Powerup.Collect(m_spellTutorialVersion, m_playerData);
		SystemMain.PlayMusic(m_audioMusicBecomeHero, 0f);
		m_manager.GetGUI().OverrideNumPlayers(2);
		m_manager.GetGUI().EnableGuiElement(GUIGame.eGuiElements.Vitae);
		yield return Wait.ForTime(0.5f);
		SystemTime.SlowMoBegin("EVOLVE", 0.6f);
		yield return Wait.ForTime(1.2f);
		SystemTime.SlowMoEnd("EVOLVE");
		yield return ShowMessageWithOffset("When you kill a hero\n<color=#e41944>YOU TAKE THEIR HUMANITY</color>", new Vector2(0f, 40f));
		yield return ShowMessageWithOffset("Bringing your own hero\n<color=#e41944>BACK TO LIFE</color>", new Vector2(0f, 40f));

		// wait for hero to be killed, let the hero keep taking damage
		yield return WaitUntil(() => Singleton<SystemLevel>.Get.GetMonstersSpawned().Count > 0);
		// Only the first entry of the spawned-monster list is kept. The XP pickups below spawn at
		// its position even after it has died.
		Player monster = Singleton<SystemLevel>.Get.GetMonstersSpawned()[0].GetComponent<Player>();
		float heroHealth = m_player.GetHealthComponent().GetHealthCurrent();
		List<GameObject> monsters = Singleton<SystemLevel>.Get.GetMonstersSpawned();
		// Loops each frame until no monster in the list is both present and alive. While the hero
		// is damageable, its health is cached. Damage is switched off once health reaches 1 or
		// less, so the monsters cannot kill the new hero. For example, with 5 health, hits that
		// bring it down to 1 disable damage, and 1 is what gets restored afterwards.
		while (monsters.Find(item => item != null && item.GetComponent<Health>().IsAlive()) != null)
		{
			// cache health until hero is in danger
			if (GetHeroDamagable())
			{
				heroHealth = m_player.GetHealthComponent().GetHealthCurrent();
				if (heroHealth <= 1f)
				{
					DisableHeroDamagable();
				}
			}
			yield return Wait.ForEndOfFrame();
		}

		// stop all damage
		if (!GetHeroDamagable())
		{
			EnableHeroDamagable(-1f, heroHealth);
		}
		m_player.GetHealthComponent().StartInvincibility("TUTE");

		// move ghost to get out from meat zoom
		MoveGhostOffHero();

		// zoom onto hero
		SetBlackBars(0.75f, 0.1f);
		SystemLevel.GetCamera().ZoomStart("XP", new CameraMain.ZoomParams{
			m_transitionInTime = 0.1f,
			m_transitionOutTime = 0.2f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 60f,
		});

		// cheat some XP
		List<GameObject> xpPickups = new List<GameObject>();
		for (int i = 0; i < 8; i++)
		{
			// Spawns eight XP pickups at the first monster's position. Each gets a random
			// whole-degree rotation from 0 to 359, because Random.Range on ints excludes its upper
			// bound.
			xpPickups.Add(m_pickupXPTut.Spawn(monster.transform.position, Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0, 360))));
		}
		yield return Wait.ForTime(0.3f);
		m_player.StartCutscene();
		yield return Wait.ForTime(1.1f);

		// show XP gui, monster drops
		m_manager.GetGUI().EnableGuiElement(GUIGame.eGuiElements.Level);
		CurrentRoom.GetComponentsInChildren<Pickup>();
		// Picks the first pickup that still exists and has an enabled Pickup component. If none
		// qualifies, the XP caption is shown at the player instead.
		GameObject xpPickup = xpPickups.Find(item => item != null && item.GetComponent<Pickup>().enabled);
		yield return ShowMessage("Monsters drop\n<color=#e41944>XP</color>\nwhen KILLED", xpPickup == null ? m_player.transform.position : xpPickup.transform.position + new Vector3(0f, 2f), 2f);
		yield return Wait.ForTime(1.9f);
		SystemTime.PauseGame();
		yield return Wait.ForTime(0.4f, true);

		// prepare darkness behind hero for control, level up at end to demonstrate that dark side power
		// level up anim
		GameObject botHeroObject = SystemLevel.GetHeroObject();
		OverrideBotHeroZ(-20f);
		GameObject darkBehindBotHeroInstance = m_darkBehindPlayer.Spawn(botHeroObject.transform.position + new Vector3(0f, 0f, 1f));
		GameObject levelUpFeedbackInstance = m_levelUpFeedback.Spawn(botHeroObject.transform.position);
		m_playerData.GameData.TutorialSetLevel(2);
		yield return Wait.ForTime(0.8f, true);
		levelUpFeedbackInstance.Despawn();
		levelUpFeedbackInstance = m_levelUpFeedbackP2.Spawn(botHeroObject.transform.position);
		yield return ShowMessage("HEROES collect XP\nto <color=#e41944>LEVEL UP</color>", botHeroObject.transform.position + new Vector3(0f, 27f, 0f), 21f);
		levelUpFeedbackInstance.Despawn();
		levelUpFeedbackInstance = m_levelUpFeedbackP3.Spawn(botHeroObject.transform.position);
		yield return Wait.ForTime(0.1f, true);
		OverrideBotHeroZEnd();
		darkBehindBotHeroInstance.Despawn();

		// wrath anim
		GameObject ghost = GameObject.Find("Ghost");
		OverrideBotGhostZ(-110f);
		GameObject darkBehindPlayerInstance = m_darkBehindPlayer.Spawn(ghost.transform.position + new Vector3(0f, 0f, 1f));
		yield return Wait.ForTime(0.45f, true);
		GameObject wrathFeedbackInstance = m_attachedWrathFeedback.Spawn(ghost.transform.position + new Vector3(0f, 10f, 0f));
		yield return Wait.ForTime(0.7f, true);
		wrathFeedbackInstance.Despawn();
		wrathFeedbackInstance = m_attachedWrathFeedbackP2.Spawn(ghost.transform.position + new Vector3(0f, 10f, 0f));
		yield return ShowMessage("When heroes     \nlevel up, SPIRITS     \n<color=#e41944>GAIN WRATH</color>     ", ghost.transform.position + new Vector3(0f, 23f, 0f), 15f, m_iconWrath, 10f);
		yield return ShowMessage("WRATH is spent later, to <color=#e41944>UPGRADE</color> MONSTERS", ghost.transform.position + new Vector3(0f, 23f, 0f), 15f, null, 10f);
		darkBehindPlayerInstance.Despawn();
		OverrideBotGhostZEnd();
		wrathFeedbackInstance.Despawn();
		wrathFeedbackInstance = m_attachedWrathFeedbackP3.Spawn(ghost.transform.position + new Vector3(0f, 10f, 0f));

		// move on
		m_player.EndCutscene();
		SystemLevel.GetCamera().ZoomStop("XP");
		SetBlackBarsOff(0.2f);
		SystemTime.UnPauseGame();
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Default);

		// open doors
		CurrentRoom.RemoveCloseDoorsOverride();
	}

	/// <summary>
	/// Portal-room intro. Captions advance as the player passes x greater than room centre −16, +56
	/// and +120. At each caption the shared "PORTAL ROOM" slow motion gets slower (0.6, 0.55, 0.5),
	/// and SequencePortal keeps using that same key. The last check does not require the player to
	/// be fully in the room.
	/// </summary>
	private IEnumerator SequencePortalIntro()
	{
		// debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("RegainHumanity");
			SystemMain.PlayMusic(m_audioMusicBecomeHero, 0f);
			m_manager.SetGhostSpawningEnabled(true);
			Singleton<SystemPlayers>.Get.AssignBot(1);
			m_manager.GetGUI().OverrideNumPlayers(2);
		}

		// shadow pointer intro
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PortalIntro"
			&& CurrentRoom.IsFullyInRoom());
		yield return Wait.ForTime(0.5f);
		GetGui().ShowMessageWithOffset("Now you've taken...", new Vector2(-57f, 20f));
		SystemTime.SlowMoBegin("PORTAL ROOM", 0.6f);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PortalIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x - 16f);
		GetGui().ShowMessageWithOffset("...the HUMANITY...", new Vector2(0f, 40f));
		SystemTime.SlowMoBegin("PORTAL ROOM", 0.55f);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PortalIntro"
			&& CurrentRoom.IsFullyInRoom() && m_player.transform.position.x > CurrentRoom.transform.position.x + 56f);
		GetGui().ShowMessageWithOffset("...it's your chance...", new Vector2(50f, -10f));
		SystemTime.SlowMoBegin("PORTAL ROOM", 0.5f);
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PortalIntro"
			&& m_player.transform.position.x > CurrentRoom.transform.position.x + 120f);
		GetGui().HideMessage();
	}

	// leave door closed, walk down corridor to see and hear portal which you cannot open yet
	private IEnumerator SequencePortal()
	{
		// debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("PortalIntro");
			SystemMain.PlayMusic(m_audioMusicBecomeHero, 0f);
			m_manager.SetGhostSpawningEnabled(true);
			Singleton<SystemPlayers>.Get.AssignBot(1);
			m_manager.GetGUI().OverrideNumPlayers(2);
		}

		// wait till room
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PortalV2"
			&& CurrentRoom.IsFullyInRoom());

		// give longer for hero to fully fill room, also allows ghost to initialize and trample over any of our scripting
		yield return Wait.ForTime(0.2f);
		// Checks the room again after the pause, so the cutscene does not start if the player left
		// or was not yet fully inside.
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "PortalV2"
			&& CurrentRoom.IsFullyInRoom());

		// to portal
		SetBlackBars(1f, 0.4f);
		SystemTime.SlowMoBegin("PORTAL ROOM", 0.3f);
		SystemLevel.GetCamera().ZoomStart("PORTAL ROOM", new CameraMain.ZoomParams{
			m_transitionInTime = 0.4f,
			m_transitionOutTime = 0.5f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 65f,
		});
		yield return Wait.ForTime(0.22f);
		m_player.StartCutscene();
		yield return Wait.ForTime(0.08f);
		yield return Wait.ForTimeUnscaled(1.4f);
		GetGui().ShowMessageWithOffset("...to <color=#e41944>ESCAPE</color>", new Vector2(0f, 0f));
		yield return Wait.ForTimeUnscaled(0.5f);
		yield return ShowMessageWithOffset("...to <color=#e41944>ESCAPE</color>", new Vector2(0f, 0f));
		SetBlackBars(1.2f, 0.1f);
		SystemLevel.GetCamera().ZoomStart("PORTAL ROOM", new CameraMain.ZoomParams{
			m_transitionInTime = 0.2f,
			m_transitionOutTime = 0.5f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 62f,
		});
		yield return Wait.ForTime(0.15f);

		// "But these PORTAL ROOMS are your way out"
		yield return ShowMessageWithOffset("And these <color=#e41944>PORTAL ROOMS</color> are your way out", new Vector2(0f, 30f));
		SetBlackBars(1.4f, 0.15f);
		SystemLevel.GetCamera().ZoomStart("PORTAL ROOM", new CameraMain.ZoomParams{
			m_transitionInTime = 0.3f,
			m_transitionOutTime = 0.5f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 57f,
		});

		// "But you must be level 10 to open it, and you need XP to level up"
		yield return Wait.ForTime(0.2f);
		// The blank lines in the caption leave room for the level-10 icon passed alongside it.
		yield return ShowMessageWithOffset("But you must be\n\n\n\nto open THE PORTAL", new Vector2(0f, 2f), m_iconLevel10);
		SetBlackBars(1.7f, 0.2f);
		SystemLevel.GetCamera().ZoomStart("PORTAL ROOM", new CameraMain.ZoomParams{
			m_transitionInTime = 0.4f,
			m_transitionOutTime = 1f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 50f,
		});
		yield return Wait.ForTime(0.3f);
		yield return ShowMessageWithOffset("And you need    \n<color=#e41944>XP</color> to LEVEL UP    ", new Vector2(0f, 2f), m_iconXP, 8f);
		SystemTime.SlowMoEnd("PORTAL ROOM");
		SystemTime.SlowMoBegin("GHOST ROOM", 0.8f);
		SystemLevel.GetCamera().ZoomStop("PORTAL ROOM");
		SetBlackBarsOff(0.6f);
		yield return Wait.ForTime(0.5f);

		// end cutscene
		m_player.EndCutscene();
		m_manager.GetGUI().Show("PORTAL ROOM");
		yield return Wait.ForTime(1f);
		SystemTime.SlowMoEnd("PORTAL ROOM");
	}

	/// <summary>
	/// Extra-ghosts lesson in the Stairs room. It triggers once the player has walked 50 units
	/// right of where they were when fully inside the room. Players 2 and 3 become bots and are
	/// spawned as ghosts at fixed offsets left of the room centre. The levels of players 1 to 3 are
	/// reset and set to 1, 2 and 6, and the GUI expands to four players.
	/// </summary>
	private IEnumerator SequenceMeetGhosts()
	{
		// debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("PortalV2");
			m_manager.SetGhostSpawningEnabled(true);
			Singleton<SystemPlayers>.Get.AssignBot(1);
			m_manager.GetGUI().OverrideNumPlayers(2);
		}

		// wait until room
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "Stairs"
			&& CurrentRoom.IsFullyInRoom());

		// move player
		Vector3 playerStartPos = m_player.transform.position;
		// The threshold is fixed from the position at the moment the room was fully entered, so
		// walking back left delays the cutscene.
		float playerStopAtX = playerStartPos.x + 50f;
		yield return WaitUntil(() => m_player.transform.position.x > playerStopAtX);

		// setup cutscene
		SystemTime.SlowMoBegin("GHOST ROOM", 0.8f);
		m_manager.GetGUI().Hide("HANG ON TO HUMANITY", false);
		SetBlackBars(0.5f, 0.2f);
		SystemLevel.GetCamera().ZoomStart("HANG ON TO HUMANITY", new CameraMain.ZoomParams{
			m_transitionInTime = 0.3f,
			m_transitionOutTime = 0.5f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 60f,
		});
		m_player.StartCutscene();
		yield return Wait.ForTime(0.7f);

		// some are AS BAD AS YOU, beware
		yield return ShowMessageWithOffset("But beware, there are more lost souls down here", new Vector2(0f, 40f));
		SetBlackBars(1f, 0.4f);
		SystemLevel.GetCamera().ZoomStart("HANG ON TO HUMANITY", new CameraMain.ZoomParams{
			m_transitionInTime = 0.6f,
			m_transitionOutTime = 0.5f,
			m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 13f),
			m_orthographicSize = 40f,
		});
		yield return Wait.ForTime(0.7f);
		m_manager.SetGhostSpawningEnabled(true);

		// spawn friends and wait for friend dialog
		Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
		// Starts at 2, so only players 2 and 3 are assigned and spawned here. Player 1 is already
		// the bot hero.
		for (int i = 2; i < 4; ++i)
		{
			Singleton<SystemPlayers>.Get.AssignBot(i);
			if (i == 1)
			{
				Singleton<SystemLevel>.Get.SpawnGhost(SystemPlayers.GetPlayer(i), CurrentRoom.transform.position.WithZ(0f) + new Vector3(-60f, 0f, 0f), 0);
			}
			if (i == 2)
			{
				Singleton<SystemLevel>.Get.SpawnGhost(SystemPlayers.GetPlayer(i), CurrentRoom.transform.position.WithZ(0f) + new Vector3(-29f, 5f, 0f), 0);
			}
			if (i == 3)
			{
				Singleton<SystemLevel>.Get.SpawnGhost(SystemPlayers.GetPlayer(i), CurrentRoom.transform.position.WithZ(0f) + new Vector3(-45f, -11f, 0f), 0);
			}
			yield return Wait.ForTime(0.3f);
		}
		SystemPlayers.GetPlayer(1).GameData.TutorialResetLevel();
		SystemPlayers.GetPlayer(2).GameData.TutorialResetLevel();
		SystemPlayers.GetPlayer(3).GameData.TutorialResetLevel();
		SystemPlayers.GetPlayer(1).GameData.TutorialSetLevel(1);
		SystemPlayers.GetPlayer(2).GameData.TutorialSetLevel(2);
		SystemPlayers.GetPlayer(3).GameData.TutorialSetLevel(6);
		yield return Wait.ForTime(0.8f);
		yield return ShowMessageWithOffset("<color=#e41944>FRIENDS</color> may be brought to control those spectres", new Vector2(0f, 32f));

		// zoom out to show all screen, ghosts and gui are shown
		SystemTime.SlowMoBegin("GHOST ROOM", 0.6f);
		m_manager.GetGUI().OverrideNumPlayers(4);
		m_manager.GetGUI().Show("TUTE");
		SystemLevel.GetCamera().ZoomStop("HANG ON TO HUMANITY");
		SetBlackBarsOff(1f);
		yield return Wait.ForTime(1f);
		yield return ShowMessageWithOffset("but only one soul\n<color=#e41944>CAN ESCAPE</color>", new Vector2(0f, 32f));
		m_player.EndCutscene();
		SystemTime.SlowMoBegin("GHOST ROOM", 0.8f);
	}

	/// <summary>
	/// Final step. It waits until the player is fully in the Stairs room and opens the room's child
	/// Stairs component, which must exist because no null check is made.
	/// </summary>
	private IEnumerator SequenceStairs()
	{
		// debug
		if (m_debugStartAtSequence > 0)
		{
			m_debugStartAtSequence = 0;
			m_manager.TeleportToRoom("Stairs");
			m_manager.SetGhostSpawningEnabled(true);
			Singleton<SystemPlayers>.Get.AssignBot(1);
			Singleton<SystemPlayers>.Get.AssignBot(2);
			Singleton<SystemPlayers>.Get.AssignBot(3);
			m_manager.GetGUI().OverrideNumPlayers(4);
			// The debug branch resets all four players' levels and sets the three bots to 3, 1 and
			// 6. It also gives the full spell, because the earlier steps that grant spells were
			// skipped.
			SystemPlayers.GetPlayer(0).GameData.TutorialResetLevel();
			SystemPlayers.GetPlayer(1).GameData.TutorialResetLevel();
			SystemPlayers.GetPlayer(2).GameData.TutorialResetLevel();
			SystemPlayers.GetPlayer(3).GameData.TutorialResetLevel();
			SystemPlayers.GetPlayer(1).GameData.TutorialSetLevel(3);
			SystemPlayers.GetPlayer(2).GameData.TutorialSetLevel(1);
			SystemPlayers.GetPlayer(3).GameData.TutorialSetLevel(6);
			SystemMain.PlayMusic(m_audioMusicBecomeHero, 0f);
			Powerup.Collect(m_spell, m_playerData);
		}

		// wait until room
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == "Stairs"
			&& CurrentRoom.IsFullyInRoom());

		// open stairs
		Stairs stairs = CurrentRoom.GetComponentInChildren<Stairs>();
		stairs.Open();
	}

	#endregion

	#region HELPERS

	// starts a coroutine to change blackbar size over time
	private Coroutine SetBlackBarsOn(float time = 0)
	{
		return StartCoroutine(CoroutineBlackBars(1f, time));
	}

	// starts a coroutine to change blackbar size over time
	private Coroutine SetBlackBarsOff(float time = 0)
	{
		return StartCoroutine(CoroutineBlackBars(0f, time));
	}

	// starts a coroutine to change blackbar size over time
	private Coroutine SetBlackBars(float size, float time = 0)
	{
		return StartCoroutine(CoroutineBlackBars(size, time));
	}

	// lerps instance scale to size over time
	private IEnumerator CoroutineBlackBars(float size, float time)
	{
		// spawn bars
		if (m_letterboxTopInstance == null)
		{
			if (size == 0f)
			{
				yield break;
			}
			m_letterboxTopInstance = m_letterboxTop.Spawn(m_player.transform.position);
			m_letterboxBottomInstance = m_letterboxBottom.Spawn(m_player.transform.position);
			m_letterboxTopInstance.transform.localScale = m_letterboxTopInstance.transform.localScale.WithY(0f);
			m_letterboxBottomInstance.transform.localScale = m_letterboxBottomInstance.transform.localScale.WithY(0f);
		}

		// show/hide main gui
		if (size == 0f)
		{
			m_manager.GetGUI().Show("BLACKBARS");
		}
		else
		{
			m_manager.GetGUI().Hide("BLACKBARS", false);
		}

		// animate
		float yScale = m_letterboxTopInstance.transform.localScale.y;
		// Uses unscaled delta time, so the bars animate at the same real speed during slow motion.
		// Approximately stops the loop on floating-point closeness, and the exact size is then
		// written below.
		while (!Mathf.Approximately(yScale, size) && time > 0f)
		{
			yScale = Mathf.MoveTowards(yScale, size, SystemTime.GetUnscaledDeltaTime() / time);
			m_letterboxTopInstance.transform.localScale = m_letterboxTopInstance.transform.localScale.WithY(yScale);
			m_letterboxBottomInstance.transform.localScale = m_letterboxBottomInstance.transform.localScale.WithY(yScale);
			yield return Wait.ForEndOfFrame();
		}

		// ensure exact
		m_letterboxTopInstance.transform.localScale = m_letterboxTopInstance.transform.localScale.WithY(size);
		m_letterboxBottomInstance.transform.localScale = m_letterboxBottomInstance.transform.localScale.WithY(size);

		// despawn if 0
		if (size == 0f && m_letterboxTopInstance != null)
		{
			m_letterboxTopInstance.Despawn();
			m_letterboxBottomInstance.Despawn();
			m_letterboxTopInstance = null;
			m_letterboxBottomInstance = null;
		}
	}

	/// <summary>
	/// A single slot, so calls to OverridePlayerZ must not nest. A second override before the
	/// matching End would overwrite the first saved depth.
	/// </summary>
	private float m_savedPlayerZPosition;

	/// <summary>
	/// Returns without saving anything when there is no player. OverridePlayerZEnd has no such
	/// check and writes the saved depth back to whatever m_player is at that moment, so the pair
	/// must wrap one unchanged player.
	/// </summary>
	private void OverridePlayerZ(float depth = 0)
	{
		if (m_player == null)
		{
			return;
		}
		m_savedPlayerZPosition = m_player.transform.position.z;
		m_player.transform.position = new Vector3(m_player.transform.position.x, m_player.transform.position.y, depth);
	}

	private void OverridePlayerZEnd()
	{
		m_player.transform.position = new Vector3(m_player.transform.position.x, m_player.transform.position.y, m_savedPlayerZPosition);
	}

	private float m_savedBotHeroZPosition;

	/// <summary>
	/// Works on whatever object the level currently reports as the hero. The matching End call
	/// looks it up again and restores the saved depth, so the hero must not change in between.
	/// </summary>
	private void OverrideBotHeroZ(float depth = 0)
	{
		GameObject botHero = SystemLevel.GetHeroObject();
		m_savedBotHeroZPosition = botHero.transform.position.z;
		botHero.transform.position = new Vector3(botHero.transform.position.x, botHero.transform.position.y, depth);
	}

	private void OverrideBotHeroZEnd()
	{
		GameObject botHero = SystemLevel.GetHeroObject();
		botHero.transform.position = new Vector3(botHero.transform.position.x, botHero.transform.position.y, m_savedBotHeroZPosition);
	}

	private float m_savedBotGhostZPosition;

	/// <summary>
	/// Finds the ghost by exact object name each time. The override and its End must therefore find
	/// the same "Ghost" object for the saved depth to go back onto it.
	/// </summary>
	private void OverrideBotGhostZ(float depth = 0)
	{
		GameObject botGhost = GameObject.Find("Ghost");
		m_savedBotGhostZPosition = botGhost.transform.position.z;
		botGhost.transform.position = new Vector3(botGhost.transform.position.x, botGhost.transform.position.y, depth);
	}

	private void OverrideBotGhostZEnd()
	{
		GameObject botGhost = GameObject.Find("Ghost");
		botGhost.transform.position = new Vector3(botGhost.transform.position.x, botGhost.transform.position.y, m_savedBotGhostZPosition);
	}

	private Coroutine SpawnMonstersToKillHero()
	{
		return StartCoroutine(CoroutineSpawnMonstersToKillHero());
	}

	/// <summary>
	/// Timed waves for the unwinnable fight. Every spawn and wait is gated on the hero still
	/// existing and being alive. If the hero survives throughout, blobs spawn at 0 s, 0.3 s and 0.6
	/// s, the big monsters at 9 s, 13 s and 19 s, and a slow 28 s zoom-in starts at 23 s. Once the
	/// hero dies, each remaining step is skipped and the coroutine ends.
	/// </summary>
	private IEnumerator CoroutineSpawnMonstersToKillHero()
	{
		SpawnFodder(m_prefabFinalBlob);
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			yield return Wait.ForTime(0.3f);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			SpawnFodder(m_prefabFinalBlob);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			yield return Wait.ForTime(0.3f);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			SpawnFodder(m_prefabFinalBlob);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			yield return Wait.ForTime(8.4f);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			SpawnEnemy(m_prefabBigMonster1, 1);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			yield return Wait.ForTime(4f);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			SpawnEnemy(m_prefabBigMonster2, 2);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			yield return Wait.ForTime(6f);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			SpawnEnemy(m_prefabBigMonster3, 3);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			yield return Wait.ForTime(4f);
		}
		if (m_player != null && m_player.GetHealthComponent().IsAlive())
		{
			SystemLevel.GetCamera().ZoomStart("TUTE", new CameraMain.ZoomParams{
				m_transitionInTime = 28f,
				m_transitionOutTime = 10f,
				m_position = (Vector2)CurrentRoom.transform.position + new Vector2(0f, 12f),
				m_orthographicSize = 55f,
			});
		}
	}

	private Coroutine UnlockDoorWhenMonstersKilled()
	{
		return StartCoroutine(CoroutineUnlockDoorWhenMonstersKilled());
	}

	/// <summary>
	/// Parallel watcher started by SequenceRegainHumanity. It needs no other state and simply
	/// unlocks the doors and idles the bot once enemies are dead.
	/// </summary>
	private IEnumerator CoroutineUnlockDoorWhenMonstersKilled()
	{
		yield return WaitUntilEnemiesDead();
		CurrentRoom.RemoveCloseDoorsOverride();
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Idle);
	}

	private Coroutine FadeOutSounds(float time)
	{
		return StartCoroutine(CoroutineFadeOutSounds(time));
	}

	/// <summary>
	/// Lowers the sound channel multiplier from 1 each frame by Time.deltaTime divided by time.
	/// That is Unity's scaled delta, so under slow motion the fade takes longer in real time. The
	/// last value written can fall slightly below zero. The multiplier stays lowered until
	/// something clears it.
	/// </summary>
	private IEnumerator CoroutineFadeOutSounds(float time)
	{
		// music volume on sfx channel
		float volume = 1f;
		while (volume > 0f)
		{
			yield return Wait.ForEndOfFrame();
			volume -= Time.deltaTime / time;
			SystemAudio.SetVolumeMultiplier(AudioCue.eAudioType.Sound, volume);
		}
	}

	private Coroutine MoveGhostOffHero()
	{
		return StartCoroutine(CoroutineMoveGhostOffHero());
	}

	/// <summary>
	/// Pushes the ghost sideways, away from the hero, at 280 units per scaled second until it is 22
	/// units past the hero's x. For example, with the hero at x=100 and the ghost at 95, the target
	/// is 78 and the 17-unit move takes about 0.06 s.
	/// </summary>
	private IEnumerator CoroutineMoveGhostOffHero()
	{
		// knock ghost back a bit
		GameObject hero = SystemLevel.GetHeroObject();
		GameObject ghost = GameObject.Find("Ghost");
		float moveSpeed = 280f;
		float moveDistance = 22;
		float ghostXTarget = 0f;
		// Equal x counts as the ghost being on the left, so the ghost is pushed left.
		if (hero.transform.position.x >= ghost.transform.position.x)
		{
			ghostXTarget = hero.transform.position.x - moveDistance;
			while (ghost.transform.position.x > ghostXTarget)
			{
				yield return Wait.ForEndOfFrame();
				ghost.transform.position = new Vector3(ghost.transform.position.x - Time.deltaTime * moveSpeed, ghost.transform.position.y, ghost.transform.position.z);
			}
		}
		else
		{
			ghostXTarget = hero.transform.position.x + moveDistance;
			while (ghost.transform.position.x < ghostXTarget)
			{
				yield return Wait.ForEndOfFrame();
				ghost.transform.position = new Vector3(ghost.transform.position.x + Time.deltaTime * moveSpeed, ghost.transform.position.y, ghost.transform.position.z);
			}
		}
	}

	private Coroutine PlayDialogAfterTime(int id, float time)
	{
		return StartCoroutine(CoroutinePlayDialogAfterTime(id, time));
	}

	/// <summary>
	/// Plays the dialog line at the given index into m_audioDialogLine after waiting the given
	/// time. The id must be valid for that array.
	/// </summary>
	private IEnumerator CoroutinePlayDialogAfterTime(int id, float time)
	{
		yield return Wait.ForTime(time);
		SystemTutorial.PlayDialog(m_audioDialogLine[id]);
	}

	/// <summary>
	/// Does nothing when there is no current player or the player is not a ghost. Otherwise it
	/// turns off the ghost's suck-in and fade-on-hover, so the ghost stays put and visible during
	/// pentagram lessons.
	/// </summary>
	private void DisablePlayerGhostFade()
	{
		if (m_player == null)
		{
			return;
		}
		Ghost ghost = m_player.GetComponent<Ghost>();
		if (ghost != null)
		{
			ghost.SetSuckInEnabled(false);
			ghost.SetFadeOnHoverEnabled(false);
		}
	}

	#endregion
}
