/*
 * A sign that opens the tips menu for a non-bot hero who presses the main action button while the
 * sign is in its Active state. OnPlayerCanAction raises m_actionPossible, and each UpdateState
 * uses it to move the AnimStateMachine between Inactive and Active and then clears it. The action
 * text is shown only while that flag is up.
 */
using UnityEngine;

public class PropSign : Prop {

	private AnimStateMachine m_states;

	/// <summary>
	/// Raised by OnPlayerCanAction and cleared at the end of every UpdateState, so it stays true
	/// only while a qualifying player keeps asking between updates.
	/// </summary>
	private bool m_actionPossible = false;

	[SerializeField]
	private string m_actionText = "READ";

	public override bool GetCanAction(PlayerData actioner, bool altButton) {
		if (altButton) { return false; }
		if (!actioner.IsHero) { return false; }
		if (actioner.IsBot) { return false; }
		if (!gameObject.activeInHierarchy) { return false; }

		return true;
	}

	public override bool OnPlayerCanAction(PlayerData actioner, bool altButton) {
		if (GetCanAction(actioner, altButton)) {
			m_actionPossible = true;
			return true;
		}
		return false;
	}

	public override bool OnAction(Player actioner, bool altButton) {
		bool activated = false;

		if (OnPlayerCanAction(actioner.GetPlayerData(), altButton) && m_states.GetStateName() == "Active") {

			Singleton<SystemMenu>.Get.ShowTips(actioner.GetPlayerData().Id);
		}

		return activated;
	}

	public override string GetActionText() {
		return (m_actionPossible) ? m_actionText : string.Empty;
	}

	private void Start() {
		m_states = GetComponent<AnimStateMachine>();

        m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);
	}

    private void UpdateState(int stateId, string stateName) {
        switch (stateName) {
            // Inactive moves to Activate once a player has qualified since the last update, and
            // Active moves to Deactivate once none has.
            case "Inactive": if (m_actionPossible) { m_states.SetState("Activate"); } break;
            case "Active": if (!m_actionPossible) { m_states.SetState("Deactivate"); } break;
        }

		m_actionPossible = false;
	}

	private void OnEnterState(int oldStateId, string oldStateName) {

	}

	private void OnExitState(int newStateId, string newStateName) {

	}
}
