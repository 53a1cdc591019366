/*
 * Lets the hero pay gold to be carried from this room to a power-up room. Each update, the state
 * machine picks among Inactive, InactiveInRange, Active, ActiveInRange and Disabled. The choice
 * depends on locked doors, on whether the hero can afford the cost in the current room, and on
 * one-update flags raised by OnPlayerCanAction. An action taken in ActiveInRange runs
 * CoroutineGoToStore, which spends the gold, plays the exit animation, moves the hero, clears and
 * later respawns dead players, and finally despawns the teleporter. Entering and leaving the
 * in-range states starts and stops a gold flash on the GUI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PropStoreTeleporter : Prop {

	[SerializeField]
	private string m_actionText = "MAKE OFFERING";

	[SerializeField]
	private float m_cost = 15;

	[SerializeField]
	private exSpriteAnimClip m_playerExitToStoreAnim;

	[SerializeField]
	private exSpriteAnimClip m_playerEnterStoreAnim;

	private AnimStateMachine m_states;

	private bool m_actionPossible = false;
	/// <summary>
	/// Both flags are raised by OnPlayerCanAction and cleared at the end of UpdateState. m_inRange
	/// needs only a hero, while m_actionPossible also needs the hero to pass GetCanAction,
	/// affordability included.
	/// </summary>
	private bool m_inRange = false;

	/// <summary>
	/// Kept from the latest OnPlayerCanAction call, even when null, and used to pick whose gold
	/// flashes on the GUI.
	/// </summary>
	private PlayerData m_actionerData = null;

	private Room m_powerupRoom = null;

	public void DespawnIfNotInUse() {
		// While the teleport coroutine runs the state is Action, so the object is left for the
		// coroutine to despawn itself.
		if (m_states.GetStateName() != "Action") {
			ExtentionsMethodsPool.Despawn(gameObject);
		}
	}

	public override bool GetPlayScaleBounceOnAction() { return false; }

	public override bool GetCanAction(PlayerData actioner, bool altButton) {
		if (altButton) { return false; }
		if (actioner == null) { return false; }
		if (!actioner.IsHero) { return false; }
		if (!gameObject.activeInHierarchy) { return false; }
		if (m_states.GetStateName() == "Disabled") { return false; }
		if (m_powerupRoom == null) { return false; }
		if (!GetCanAfford(actioner)) { return false; }

		return true;
	}

	public override bool OnPlayerCanAction(PlayerData actioner, bool altButton) {
		if (actioner != null && actioner.IsHero) {
			m_inRange = true;
		}
		m_actionerData = actioner;

		if (!GetCanAction(actioner, altButton)) { return false; }

		m_actionPossible = true;
		return true;
	}

	public override bool OnAction(Player actioner, bool altButton) {
		if (OnPlayerCanAction(actioner.GetPlayerData(), altButton)) {
			// ActiveInRange is reached only after an update saw the action as possible, so a press
			// before that update does nothing.
			if (m_states.GetStateName() != "ActiveInRange") { return false; }

			StartCoroutine(CoroutineGoToStore(actioner));

			return true;
		}
		return false;
	}

	public override string GetActionText() {
		return m_actionText;
	}

	public void SetPowerupRoom(Room powerupRoom) {
		m_powerupRoom = powerupRoom;
	}

	private IEnumerator CoroutineGoToStore(Player hero) {
		if (m_powerupRoom == null || hero == null) {
			yield break;
		}

		// Pays m_cost, which Start floored. GetCanAction, called just before in OnAction, required
		// the hero's gold to be at least that amount.
		hero.GetPlayerData().SpendGold(m_cost);

		m_states.SetState("Action");

		exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();
		hero.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);

		if (m_playerExitToStoreAnim) {
			heroAnim.AddAnimation(m_playerExitToStoreAnim);
			heroAnim.Play(m_playerExitToStoreAnim.name);

			// Polls once per frame until the clip stops. The clip is added to the hero's animation
			// first so that Play can find it by name.
			do {
				yield return Wait.ForEndOfFrame();
			} while (heroAnim.IsPlaying(m_playerExitToStoreAnim.name));
		}

		yield return Wait.ForTime(0.25f);

		hero.transform.position = m_powerupRoom.transform.position;

		Singleton<SystemLevel>.Get.OnTeleportToRoom(m_powerupRoom);

		hero.gameObject.GetComponent<Renderer>().enabled = false;

		for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++) {
			PlayerData data = SystemPlayers.GetPlayer(i);

			// The current bodies of dead, active players are despawned here. After the hero
			// arrives, SpawnGhost recreates one for each dead, active player.
			if (data.IsActive && !data.IsAlive && data.GameObject != null) {
				ExtentionsMethodsPool.Despawn(data.GameObject);
			}
		}

		yield return Wait.ForTime(0.25f);

		hero.gameObject.GetComponent<Renderer>().enabled = true;

		if (m_playerEnterStoreAnim != null) {
			heroAnim.AddAnimation(m_playerEnterStoreAnim);
			heroAnim.Play(m_playerEnterStoreAnim.name);

			do {
				yield return Wait.ForEndOfFrame();
			} while (heroAnim.IsPlaying(m_playerEnterStoreAnim.name));
		}

		hero.SendMessage("MsgExitPortal", SendMessageOptions.DontRequireReceiver);

		for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++) {
			PlayerData data = SystemPlayers.GetPlayer(i);

			if (data.IsActive && !data.IsAlive) {
				Singleton<SystemLevel>.Get.SpawnGhost(data, null, 0);
			}
		}

		ExtentionsMethodsPool.Despawn(gameObject);
		yield break;
	}

	private void Start() {
		// Rounds the cost down, so 15.7 becomes 15 and the gold check compares against a whole
		// number.
		m_cost = Mathf.Floor(m_cost);

		m_states = GetComponent<AnimStateMachine>();

		m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);

		// A power-up room given through SetPowerupRoom before Start is kept; otherwise it is
		// looked up from this prop's room.
		if (GetRoom() != null && m_powerupRoom == null) {
			m_powerupRoom = GetRoom().FindPowerupRoom(null);
		}

		if (GetShouldBeDisabled()) {
			m_states.QueueState("Disabled");
		}

		else if (GetShouldBeActive()) {
			m_states.SetState("Activate");
		}

		else {
			m_states.SetState("Inactive");
		}
	}

	private void UpdateState(int stateId, string stateName) {
		switch (stateName) {
			case "Inactive":
				if (GetShouldBeDisabled()) { m_states.QueueState("Disabled"); }
				else if (GetShouldBeActive()) { m_states.QueueState("Activate"); }
				else if (m_inRange) { m_states.QueueState("InactiveInRange"); }
				break;

			case "InactiveInRange":
				if (GetShouldBeDisabled()) { m_states.QueueState("Disabled"); }
				else if (GetShouldBeActive()) { m_states.QueueState("Activate"); }
				else if (!m_inRange) { m_states.QueueState("Inactive"); }
				break;

			case "Active":
				if (GetShouldBeDisabled()) { m_states.QueueState("Disabled"); }
				else if (!GetShouldBeActive()) { m_states.QueueState("Deactivate"); }
				else if (m_actionPossible) { m_states.QueueState("ActiveInRange"); }
				break;

			case "ActiveInRange":
				if (GetShouldBeDisabled()) { m_states.QueueState("Disabled"); }
				else if (!GetShouldBeActive()) { m_states.QueueState("Deactivate"); }
				else if (!m_actionPossible) { m_states.QueueState("Active"); }
				break;

			case "Disabled":
				// Leaves Disabled only when the room's doors are unlocked, going straight to
				// Activate or Inactive.
				if (GetRoom() != null && !GetRoom().GetDoorsLocked()) {
					if (GetShouldBeActive()) { m_states.SetState("Activate"); }
					else { m_states.SetState("Inactive"); }
				}
				break;
		}

		m_actionPossible = false;
		m_inRange = false;
	}

	private void OnEnterState(int oldStateId, string oldStateName) {
		switch (m_states.GetStateName()) {
			case "Activate": break;

			case "InactiveInRange":
				if (m_actionerData != null) {
					SystemLevel.GetGUI().FlashGoldStart(m_actionerData.Id);
				}
				break;
			case "ActiveInRange":
				if (m_actionerData != null) {
					SystemLevel.GetGUI().FlashGoldStart(m_actionerData.Id);
				}
				break;
		}
	}

	private void OnExitState(int newStateId, string newStateName) {
		// Stops the gold flash that OnEnterState started for the two in-range states.
		switch (m_states.GetStateName()) {
			case "InactiveInRange":
				if (m_actionerData != null) {
					SystemLevel.GetGUI().FlashGoldStop(m_actionerData.Id);
				}
				break;
			case "ActiveInRange":
				if (m_actionerData != null) {
					SystemLevel.GetGUI().FlashGoldStop(m_actionerData.Id);
				}
				break;
		}
	}

	private bool GetCanAfford(PlayerData data) {
		return data.GameData.Gold >= m_cost;
	}

	private bool GetShouldBeActive() {
		PlayerData heroData = SystemLevel.GetHeroPlayerData();

		if (heroData != null) {
			return GetCanAfford(heroData) && IsCurrentRoom() && m_powerupRoom != null;
		}

		return false;
	}

	private bool GetShouldBeDisabled() {
		// Locked doors disable the teleporter except while the tutorial is active.
		return GetRoom() != null && GetRoom().GetDoorsLocked() && !SystemTutorial.GetActive();
	}
}
