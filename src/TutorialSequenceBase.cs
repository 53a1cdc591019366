/*
 * Base MonoBehaviour for tutorial scripts. Initialise must be called with the SystemTutorial
 * before any helper that uses m_manager, such as GetGui or the bot commands. Subclasses override
 * CoroutineSequence and register their steps with AddSequence, and GetSequenceIndex looks steps up
 * by method name. Other helpers spawn enemies into m_enemies, switch the hero between
 * near-invulnerable and normal health using modifiers keyed "TUTE", disable room traps and
 * spawners, and fade using the level's flicker transition.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public partial class TutorialSequenceBase : MonoBehaviour
{
	protected SystemTutorial m_manager;
	
	protected PlayerData m_playerData;
	protected Player m_player;

	protected List<Player> m_enemies = new List<Player>();

	/// <summary>
	/// Steps are kept in order, and their Method.Name is what GetSequenceIndex matches on.
	/// </summary>
	protected List<Func<IEnumerator>> m_sequences = new List<Func<IEnumerator>>();

	public void Initialise(SystemTutorial manager)
	{
		m_manager = manager;
	}

	public virtual void OnLevelStartSequenceComplete()
	{
		// Intentionally left blank.
	}

	public virtual IEnumerator CoroutineSequence()
	{
		// Intentionally left blank.
		yield break;
	}

	protected TutorialGuiManager GetGui()
	{
		return m_manager.GetTutorialGui();
	}

	protected Coroutine FadeIn()
	{
		return StartCoroutine(CoroutineFadeIn());
	}

	protected Coroutine FadeOut()
	{
		return StartCoroutine(CoroutineFadeOut());
	}

	protected Room CurrentRoom
	{
		get
		{
			return SystemLevel.GetCurrentRoom();
		}
	}

	protected Coroutine WaitUntilEnemiesDead()
	{
		return StartCoroutine(CoroutineWaitUntilEnemiesDead());
	}

	protected Player SpawnFodder(GameObject prefab)
	{
		// The enemy spawns at a random point in the current room (CalcRandomPointInRoom is given
		// 10). It is set up with InitAsAI(null) and recorded in m_enemies.
		var player = ExtentionsMethodsPool.Spawn(prefab, CurrentRoom.CalcRandomPointInRoom(10));
		var newEnemy = player.GetComponent<Player>();
		newEnemy.InitAsAI(null);
		m_enemies.Add(newEnemy);
		
		return newEnemy;
	}
	
	protected void SpawnEnemy(GameObject prefab, int playerId = 1)
	{
		// A bot is assigned to playerId first. Then the first child PropSpawner whose CanSpawn is
		// true is used. Only the fallback direct spawn is added to m_enemies; an enemy made by a
		// spawner is not.
		Singleton<SystemPlayers>.Get.AssignBot(playerId);

		var spawners = CurrentRoom.GetComponentsInChildren<PropSpawner>();
		var spawner = Array.Find(spawners, item => item.CanSpawn());

		if (spawner != null)
		{
			spawner.CustomSpawn(SystemPlayers.GetPlayer(playerId), prefab);
		}
		else
		{
			var player = ExtentionsMethodsPool.Spawn(prefab, CurrentRoom.CalcRandomPointInRoom(10));
			var aiPlayer = player.GetComponent<Player>();
			aiPlayer.InitAsPlayer(SystemPlayers.GetPlayer(playerId));
			m_enemies.Add(aiPlayer);
		}
	}
	
	protected void DisableHeroDamagable()
	{
		var heroPlayerData = SystemLevel.GetHeroPlayerData();
		var hero = heroPlayerData.GameObject.GetComponent<Player>();
		// Freezes the hero's GUI health bar and adds a HeroHealth Set modifier of 10000 at maximum
		// priority under "TUTE". It then calls ChangeHealth(Single.MaxValue) and hides the bar.
		// EnableHeroDamagable reverses these steps using the same key.
		m_manager.GetGUI().FreezeHealthBar(heroPlayerData.Id);

		var heroMod = new PlayerModifier();
		heroMod.m_modify = PlayerModifier.eType.HeroHealth;
		heroMod.m_type = ValueModifier.eModifierType.Set;
		heroMod.m_priority = Single.MaxValue;
		heroMod.m_value = 10000;
		
		var heroGameData = heroPlayerData.GameData;
		heroGameData.AddSpecialModifier("TUTE", heroMod);
		
		hero.GetHealthComponent().ChangeHealth(Single.MaxValue);
		hero.GetGUIHealthBar().SetForceHidden(true);
	}
	
	protected void EnableHeroDamagable(float maxHealth = -1, float healthRemaining = -1)
	{
		var heroPlayerData = SystemLevel.GetHeroPlayerData();
		var hero = heroPlayerData.GameObject.GetComponent<Player>();

		// The -1 defaults skip the optional steps. A positive maxHealth sets max health through a
		// Set stack, Heal(10000) is applied next, and a positive healthRemaining then sets health
		// with ChangeHealth. Example: EnableHeroDamagable(100, 40) sets the max to 100, heals,
		// then calls ChangeHealth(40).
		heroPlayerData.GameData.RemoveModifiers("TUTE");

		if (maxHealth > 0)
		{
			var healthStack = new ValueModifierStack();
			healthStack.Add("TUTE", ValueModifier.eModifierType.Set, maxHealth, Single.MaxValue);
			hero.GetHealthComponent().ModifyHealthMax(healthStack);
		}

		hero.GetHealthComponent().Heal(10000);

		if (healthRemaining > 0)
		{
			hero.GetHealthComponent().ChangeHealth(healthRemaining);
		}

		hero.GetGUIHealthBar().SetForceHidden(false);
		m_manager.GetGUI().UnfreezeHealthBar(heroPlayerData.Id);
	}

	protected bool GetHeroDamagable()
	{
		var heroPlayerData = SystemLevel.GetHeroPlayerData();
		var hero = heroPlayerData.GameObject.GetComponent<Player>();
		// Returns true when the hero has no Player component or when its max health is below 1000.
		return (hero == null || hero.GetHealthComponent().GetHealthMax() < 1000);
	}

	protected void AddSequence(Func<IEnumerator> sequenceCoroutine)
	{
		m_sequences.Add(sequenceCoroutine);
	}

	protected int GetSequenceIndex(Func<IEnumerator> func)
	{
		// FindIndex returns -1 when nothing matches, and Mathf.Max clamps that to 0, so an unknown
		// name yields the first step. Matching uses only the method name, so same-named methods
		// from different classes count as equal.
		return Mathf.Max(0, m_sequences.FindIndex(item => item.Method.Name == func.Method.Name));
	}

	protected int GetSequenceIndex(string funcName)
	{
		return Mathf.Max(0, m_sequences.FindIndex(item => item.Method.Name == funcName));
	}

	protected void DisableTrapsAndSpawners()
	{
		// Uses up every PropSpawner and forces every PropTrap found among the current room's
		// children into its disabled state.
		var spawners = CurrentRoom.GetComponentsInChildren<PropSpawner>();
		foreach (var spawner in spawners)
		{
			spawner.CustomUseUp();
		}
		
		var traps = CurrentRoom.GetComponentsInChildren<PropTrap>();
		foreach (var trap in traps)
		{
			trap.ForceDisabledState();	
		}
	}
	
	IEnumerator CoroutineFadeIn()
	{
		// Starts the level's flicker spawn and polls each frame, without ignoring pause, until the
		// transition flag clears. CoroutineFadeOut does the same with FlickerDespawn.
		Singleton<SystemLevel>.Get.FlickerSpawn();
		while (Singleton<SystemLevel>.Get.GetFlickerTransitioning())
		{
			yield return Wait.ForEndOfFrame(false);
		}
	}

	IEnumerator CoroutineFadeOut()
	{
		Singleton<SystemLevel>.Get.FlickerDespawn();
		while (Singleton<SystemLevel>.Get.GetFlickerTransitioning())
		{
			yield return Wait.ForEndOfFrame(false);
		}
	}

	IEnumerator CoroutineWaitUntilEnemiesDead()
	{
		// Get all monsters that exist in the level.
		var monsters = Singleton<SystemLevel>.Get.GetMonstersSpawned();
		
		// Wait until there arn't any monsters alive.
		while (monsters.Find(monster => (monster != null && monster.GetComponent<Health>().IsAlive())) != null)
		{
			yield return Wait.ForEndOfFrame(false);
		}

		// Reset the m_enemies list, they were destroyed by the level.
		m_enemies.Clear();
	}}
