/*
 * Provides a per-player options panel on the join screen, with an options menu and a controls
 * submenu whose items are addressed by enum index. The Msg methods switch the panel's
 * MenuStateMachine or change SystemBot and SystemInput settings. Entering InputBinding starts
 * MenuInputBinding. Its completion saves all users and returns to Options, or to Back when the
 * redefine was forced. Item labels and enabled states refresh through callbacks on SystemBot
 * changes and menu init.
 */
using UnityEngine;

public class MenuJoinOptions : MonoBehaviour
{
	[SerializeField] private MenuTextMenuItem[] m_menuItemPrefabs = new MenuTextMenuItem[4];
	[SerializeField] private MenuTextMenuItem[] m_menuItemPrefabsHList = new MenuTextMenuItem[4];
	[SerializeField] private MenuTextMenuItem[] m_menuItemPrefabsOk = new MenuTextMenuItem[4];
	[SerializeField] private MenuTextMenu m_menuOptions;
	[SerializeField] private MenuTextMenu m_menuControls;
	[SerializeField] private MenuInputBinding m_menuInputBinding;
	
	private MenuStateMachine m_states;
	private int m_playerId = -1;
	/// <summary>
	/// Remembers a forced redefine requested before Start. ForceRedefine can only queue the state
	/// once m_states exists, so Start calls it again.
	/// </summary>
	private bool m_forceRedefine;

	public void ForceRedefine()
	{
		m_forceRedefine = true;
		if (m_states != null)
			m_states.QueueState("InputBinding");
	}
	
	public void SetPlayerId(int playerId)
	{
		m_playerId = playerId;
		m_menuOptions.SetPlayerId(playerId);
		m_menuControls.SetPlayerId(playerId);
		// The prefab arrays are indexed by player id, so with their default size of 4 the id must
		// be 0 to 3.
		m_menuOptions.SetDefaultMenuItemPrefab(m_menuItemPrefabs[playerId]);
		m_menuControls.SetDefaultMenuItemPrefab(m_menuItemPrefabs[playerId]);
		m_menuOptions.SetItemPrefab((int)eMenuItems.Ready, m_menuItemPrefabsOk[playerId]);
		m_menuOptions.SetItemPrefab((int)eMenuItems.NumBots, m_menuItemPrefabsHList[playerId]);
		m_menuOptions.SetItemPrefab((int)eMenuItems.Difficulty, m_menuItemPrefabsHList[playerId]);

		// Before Start, m_states is null; Start passes m_playerId on instead.
		if(m_states != null)
			m_states.SetPlayerId(m_playerId);
	}

	public void ResetMenu()
	{
		m_menuOptions.SetSelectedItem((int)eMenuItems.Ready);
		m_menuControls.SetSelectedItem((int)eMenuItemsControls.Reset);
		UpdateItemText();
		UpdateItemTextControls();
	}

	/// <summary>
	/// Values are cast to int and used as item indices into m_menuOptions.
	/// </summary>
	private enum eMenuItems
	{
		Ready, NumBots, Difficulty, Controls, Back
	}

	private enum eMenuItemsControls
	{
		Reset,
		Redefine,
		Aim,
		Back
	}

	private void Start()
	{
		m_states = GetComponent<MenuStateMachine>();
		m_states.SetPlayerId(m_playerId);
		m_states.SetDelegateOnEnterState(OnEnterState);
		if (m_forceRedefine)
			ForceRedefine();
	}

	private void OnEnable()
	{
		Singleton<SystemBot>.Get.RegisterChangeCallback(UpdateItemText);
		m_menuOptions.RegisterInitCallback(UpdateItemText);
		m_menuControls.RegisterInitCallback(UpdateItemTextControls);
	}

	private void OnDisable()
	{
		// During shutdown the unregister calls are skipped.
		if (SystemMain.GetShutdownInProgress())
			return;

		Singleton<SystemBot>.Get.UnregisterChangeCallback(this);
		m_menuOptions.UnregisterInitCallback(this);
	}

	private void OnEnterState(int oldStateId, string oldStateName)
	{
		switch(m_states.GetStateName())
		{
		case "InputBinding":
			m_menuInputBinding.StartBinding(m_playerId, OnControlsRedefineComplete);
			break;
		}
	}
	
	private void MsgReady()
	{
		m_states.SetState("Forward");
	}

	private void MsgBots()
	{
		Singleton<SystemBot>.Get.ToggleNumBots();
	}

	private void MsgBotsLeft()
	{
		Singleton<SystemBot>.Get.DecrementNumBots();
	}

	private void MsgBotsRight()
	{
		Singleton<SystemBot>.Get.IncrementNumBots();
	}

	private void MsgDifficulty()
	{
		Singleton<SystemBot>.Get.ToggleDifficulty();
	}

	private void MsgDifficultyLeft()
	{
		Singleton<SystemBot>.Get.DecrementDifficulty();
	}

	private void MsgDifficultyRight()
	{
		Singleton<SystemBot>.Get.IncrementDifficulty();
	}

	private void MsgControls()
	{
		m_states.SetState("Controls");
	}

	private void MsgBack()
	{
		m_states.SetState("Back");
	}

	private void MsgControlsReset()
	{
		Singleton<SystemInput>.Get.ResetBindings(m_playerId);
		Singleton<SystemSave>.Get.SaveAllUsers();
	}

	private void MsgControlsRedefine()
	{
		m_states.SetState("InputBinding");
	}

	private void MsgControlsBack()
	{
		m_states.SetState("Options");
		UpdateItemText();
		UpdateItemTextControls();
	}

	private void MsgAim()
	{
		PlayerData player = SystemPlayers.GetPlayer(m_playerId);
		if (player != null)
		{
			// Smoothing is stored per controller id, so the toggle affects that controller rather
			// than the player slot.
			SystemInput.SetAngleSmoothingEnabled(player.ControllerId, !SystemInput.GetAngleSmoothingEnabled(player.ControllerId));
		
			UpdateItemTextControls();
		}
	}

	private void UpdateItemText()
	{
		m_menuOptions.SetItemString((int)eMenuItems.NumBots, "Bots: " + Singleton<SystemBot>.Get.GetNumBots());
		m_menuOptions.SetItemString((int)eMenuItems.Difficulty, "AI: " + SystemBot.Data.m_displayName);

		PlayerData player = SystemPlayers.GetPlayer(m_playerId);
		if (player != null)
		{
			// On XBOne and PS4, keyboards also lose the Controls item, while mouse users lose it
			// on every platform. Cabinet mode below is applied last and overrides both.
			if (Constants.Platform == ePlatform.XBOne || Constants.Platform == ePlatform.PS4)
				m_menuOptions.SetItemEnabled((int)eMenuItems.Controls, player.ControllerId != eController.Mouse && !SystemInput.IsKeyboard(player.ControllerId));
			else
				m_menuOptions.SetItemEnabled((int)eMenuItems.Controls, player.ControllerId != eController.Mouse);
		}

		if (SystemInput.GetCabinetMode())
			m_menuOptions.SetItemEnabled((int)eMenuItems.Controls, false);
	}

	private void UpdateItemTextControls()
	{
		PlayerData player = SystemPlayers.GetPlayer(m_playerId);
		if (player != null)
		{
			// Reset is shown for any non-keyboard device, and among keyboards only for Keyboard1.
			m_menuControls.SetItemVisible((int)eMenuItemsControls.Reset, !SystemInput.IsKeyboard(player.ControllerId) || player.ControllerId == eController.Keyboard1);
			if (SystemInput.IsController(player.ControllerId))
			{
				m_menuControls.SetItemVisible((int)eMenuItemsControls.Aim, true);
				m_menuControls.SetItemString((int)eMenuItemsControls.Aim , SystemInput.GetAngleSmoothingEnabled(player.ControllerId) ? "Aim:Smooth" : "Aim:Normal");
			}
			else
			{
				m_menuControls.SetItemVisible((int)eMenuItemsControls.Aim, false);
			}
		}
	}

	private void OnControlsRedefineComplete()
	{
		Singleton<SystemSave>.Get.SaveAllUsers();

		// A forced redefine exits to Back and clears the flag so later redefines return to
		// Options.
		if (m_forceRedefine)
		{
			m_states.SetState("Back");
			m_forceRedefine = false;
		}
		else
		{
			m_states.SetState("Options");
		}
	}
}
