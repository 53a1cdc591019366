/*
 * Reads arcade-cabinet input for four players from per-player bindings to keyboard keys or gamepad
 * controls, and feeds it into the base input state each frame. Player 0 can also fall back to
 * fixed default keys. UpdateInternal reads every binding through GetInputBind and
 * GetInputBindAxis, then passes buttons and a dead-zoned direction to UpdateSingleInput. Bindings
 * are captured by calling StartBinding once and then UpdateBinding every frame; each stage stores
 * an input once it has been held for BIND_TIME. The m_cabBinding table is created in Start and
 * persisted through Sync.
 */
using UnityEngine;
using System;
using InControl;
using ExtensionMethods;

public class SystemInputCab : SystemInput
{
	/// <summary>
	/// The order in which UpdateBinding prompts for inputs, one stage per entry.
	/// </summary>
	private static readonly eInput[] INPUT_BIND_ORDER_CAB = 
	{ 
		eInput.Left,
		eInput.Right,
		eInput.Up,
		eInput.Down,
		eInput.Action,
		eInput.Alt,
		eInput.Start,
	};
	
	/// <summary>
	/// Prompt labels with extra line breaks for narrow layouts. Both label arrays are indexed by
	/// the eInput value of the current stage, not by the stage number.
	/// </summary>
	protected static readonly string[] INPUT_BIND_STRINGS_NARROW_CAB =
	{ 
		"left",
		"right",
		"up",
		"down",
		"button A\n(attack\n/accept)",
		"button B\n(special\n/back)",
		"pause",
	};
	
	protected static readonly string[] INPUT_BIND_STRINGS_CAB =
	{ 
		"left",
		"right",
		"up",
		"down",
		"button A\n(attack/accept)",
		"button B\n(special/back)",
		"pause",
	};

	/// <summary>
	/// Seconds that UpdateBinding reports "OK" after a stage is stored, before it prompts for the
	/// next input.
	/// </summary>
	private static readonly float BIND_PAUSE_TIME = 0.5f;

	/// <summary>
	/// Save keys are built as prefix + player + "." + input, followed by the controller or input
	/// suffix.
	/// </summary>
	private static readonly string SAVE_INPUT_CAB = "input.cab.";
	private static readonly string SAVE_INPUT_CAB_CONTROLLER = "c";
	private static readonly string SAVE_INPUT_CAB_INPUT = "i";
	
	private static readonly string SAVE_INPUT_CAB_ANGLE_SMOOTHING = "input.cab.as";

	public static bool GetAssignmentInputDown(int playerId)
	{
		return InputDown( eInput.Action, playerId);
	}
	
	override protected bool GetCabinetModeImpl()
	{
		return true;
	}
	
	/// <summary>
	/// Only a player that is not human, outside challenge mode, can pause here, by pressing Action
	/// or Alt.
	/// </summary>
	override protected bool GetShouldPauseImpl(int playerId)
	{
		PlayerData player = SystemPlayers.GetPlayer(playerId);

		if (player != null &&
			player.IsHuman == false &&
			SystemMenu.GetChallengeMode() == false)
		{		
			if (InputDown(eInput.Action, playerId) ||
				InputDown(eInput.Alt, playerId))
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// m_inputDownPause is set in UpdateInternal when any player's Start binding or its default
	/// keys went down this frame.
	/// </summary>
	override protected bool GetShouldPauseImpl()
	{
		return
			Input.GetKeyDown(KeyCode.Escape) ||
			m_inputDownPause;
	}
	
	/// <summary>
	/// A single flag is shared by all controllers, so controllerId is ignored. Sync persists the
	/// flag.
	/// </summary>
	public override void SetAngleSmoothingEnabledImpl(eController controllerId, bool enabled)
	{
		m_angleSmoothingEnabled = enabled;
	}
	
	public override bool GetAngleSmoothingEnabledImpl(eController controllerId)
	{
		return m_angleSmoothingEnabled;
	}

	/// <summary>
	/// Capture state for UpdateBinding. m_bindInputPressed uses int.MinValue as "nothing held",
	/// because negative ids are valid and mark negative axis directions.
	/// </summary>
	private bool m_binding = false;
	private int m_bindingPlayer = 0;
	private int m_bindStageId = 0;
	private eController m_bindControllerPressed = eController.None;
	private int m_bindInputPressed = int.MinValue;
	private float m_bindInputTime = 0.0f;
	
	private bool m_angleSmoothingEnabled = false;
	private bool m_inputDownPause = false;
	private float m_bindPauseTimer = 0.0f;
	
	void Start()
	{
		SystemSave.RegisterSaveable(this);
		
		// Player slot i takes controller entry i, so players and the first controller entries
		// share their input state.
		m_sharedKeyboard = true;
		
		m_controllerInput = new ControllerInput[(int)eController.Count];
		
		for(int i = 0; i < (int)eController.Count; i++)
		{
			m_controllerInput[i] = new ControllerInput();
		}
		
		m_playerInput = new ControllerInput[SystemPlayers.GetMaxPlayers()];
		
		for(int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
		{
			m_playerInput[i] = m_controllerInput[i];
		}
		
		// One binding set for each of the four players, all starting unbound.
		for (int i=0; i < 4; ++i)
		{
			m_cabBinding[i] = new PlayerBindingCab();
		}
		
		ResetMouse();
	}
	
	public override bool GetControllerHasBinding( eController controllerType ) 
	{
		return false;
	}

	public override bool GetControllerRequiresBinding(int playerId)
	{
		return false;
	}
	
	public override bool GetControllerRequiresBinding( eController controllerType )
	{
		return false;
	}
	
	/// <summary>
	/// No bounds check is made here, so playerId must be 0 to 3.
	/// </summary>
	public override void ResetBindings( int playerId )
	{
		m_cabBinding[playerId] = new PlayerBindingCab();
	}
	
	public override void ResetBindings( eController controllerType )
	{
		// The controller's enum value is used as a player index, so values outside 0 to 3 are
		// ignored.
		if( m_cabBinding.IsIndexValid( (int)controllerType ) )
		{
			m_cabBinding[(int)controllerType] = new PlayerBindingCab();
		}	
	}
	
	/// <summary>
	/// Clears the player's existing bindings before capture, so inputs not yet captured read as
	/// unbound.
	/// </summary>
	public override void StartBinding(int playerId)
	{
		ResetBindings(playerId);
		
		m_binding = true;
		m_bindingPlayer = playerId;
		m_bindStageId = 0;
		m_bindControllerPressed = eController.None;
		m_bindInputPressed = int.MinValue;
		m_bindInputTime = 0.0f;
	}
	
	public override bool UpdateBinding(int playerId, bool narrow, out string buttonText, out float ratio)
	{
		//Pause between input changes for peace of visual mind.
		if (m_bindPauseTimer > 0.0f)
		{
			m_bindPauseTimer -= Time.deltaTime;
			buttonText = "OK";
			ratio = 1.0f;
			return true;
		}
				
		buttonText = string.Empty;
		ratio = 0.0f;
		
		if (m_cabBinding.IsIndexValid(playerId) == false)
			return false;
		
		buttonText = string.Empty;
		
		ratio = Mathf.Clamp01(m_bindInputTime / BIND_TIME);

		if (!m_binding)
			return false;
		
		eInput[] order = null;
		bool inputPressed = false;
		
		order = INPUT_BIND_ORDER_CAB;
		
		
		// All stages are done, so capture is over.
		if (m_bindStageId >= order.Length)
			return false;
		
		if (narrow)
		{
			buttonText = "Hold\n" + INPUT_BIND_STRINGS_NARROW_CAB[ (int)order[m_bindStageId] ];
		}
		else
		{
			buttonText = "Hold " + INPUT_BIND_STRINGS_CAB[ (int)order[m_bindStageId] ];
		}
		
		// Keys are scanned in KEYCODES_ARRAY order. The scan stops at the first code at or above
		// KEYCODE_MAX_VALID, so the array is expected to be sorted for that cutoff.
		if (Input.anyKey)
		{
			for (int keyid = 0; keyid < KEYCODES_ARRAY.Length; ++keyid)
			{
				int keycode = (int)KEYCODES_ARRAY[keyid];
				//Invalid keyboard stuffs
				if( keycode >= KEYCODE_MAX_VALID )
					break;
				
				if (Input.GetKey(KEYCODES_ARRAY[keyid]))
				{				
					
					// The same two codes that UpdateBindingInput rejects are skipped, so they can
					// never be bound.
					if (keycode == 27 || keycode == 13)
					{
						continue;
					}
					
					inputPressed = UpdateBindingInput(eController.Keyboard1, keycode);

					// A second, different key makes UpdateBindingInput fail. inputPressed then
					// stays false and the hold timer resets below, so only a single held key
					// counts.
					if (!inputPressed)
						break;
			
				}
			}
		}

		if (!inputPressed)
		{		
			// Devices are scanned in order, and the scan stops at the first missing index.
			for (int controllerid = 0; controllerid < 4; ++controllerid)
			{
				if (InputManager.Devices.IsIndexValid(controllerid) == false )
					break;
				
				eController controller = eController.Controller1 + (int)controllerid;

				InputDevice inputDevice = InputManager.Devices[controllerid];
				
				foreach (InputControlType value in ALL_INPUT_CONTROL_TYPES)
				{
					if (!inputDevice.HasControl(value))
						continue;
					
					float valueRaw = inputDevice.GetControl(value).Value;
					
					if (valueRaw > 0.65f || valueRaw < -0.65f)
					{
						// The control type is stored as type + 1, with the sign taken from the
						// axis direction, so type 0 can still carry a sign. For example, type 5
						// pushed negative gives -6, and GetInputBind decodes it with Abs(-6) - 1 =
						// 5.
						int bindValue = (int)value;
						
						bindValue += 1;
						
						if (valueRaw < 0.0f)
						{
							bindValue = -bindValue;
						}
						
						inputPressed = UpdateBindingInput(controller, bindValue);
						// Only the first control past the 0.65 threshold on each device is
						// considered.
						break;
					}
				}
			}
		}
		ratio = Mathf.Clamp01(m_bindInputTime / BIND_TIME);
		if (inputPressed)
		{						
			// The hold time grows only while the same controller and input stay pressed. Any gap
			// falls into the else branch and restarts the count.
			m_bindInputTime += Time.deltaTime;			
			if (m_bindInputTime >=  BIND_TIME)
			{
				// Stores the binding for m_bindingPlayer, the player given to StartBinding, not
				// for the playerId passed to this call.
				InputBindingCab bind = m_cabBinding[m_bindingPlayer].m_binding[(int)order[m_bindStageId]];
				bind.m_input = m_bindInputPressed;
				bind.m_controller = m_bindControllerPressed;
				
				m_bindStageId++;
				
				m_bindControllerPressed = eController.None;
				m_bindInputPressed = int.MinValue;
				m_bindInputTime = 0.0f;
				m_bindPauseTimer = BIND_PAUSE_TIME;
			}
		}
		else
		{
			m_bindInputTime = 0.0f;
			m_bindInputPressed = int.MinValue;
			m_bindControllerPressed = eController.None;
		}
		
		return true;
	}
	
	/// <summary>
	/// Accepts an input only when no other controller and no other input has been claimed during
	/// the current hold. Otherwise it returns false, and the caller treats that as not pressed.
	/// </summary>
	bool UpdateBindingInput(eController controller, int inputId)
	{
		//If any input has already been pressed in this update.
		if (m_bindControllerPressed != eController.None && m_bindControllerPressed != controller)
			return false;
		
		//If any input press has started
		if (m_bindInputPressed != int.MinValue && m_bindInputPressed != inputId)
			return false;
		
		//ignore escape and return
		if (IsKeyboard(controller) && (inputId == 27 || inputId == 13 ))
			return false;
		
		m_bindControllerPressed = controller;
		m_bindInputPressed = inputId;
		return true;
	}
	
	
	
	private bool IsInputBound(int playerId, eInput input)
	{
		InputBindingCab bind = m_cabBinding[playerId].m_binding[(int)input];
		
		return !(bind.m_controller == eController.None);
	}
	
	/// <summary>
	/// Returns true when the bound keyboard key or device control could be read. Device controls
	/// count as held at 0.5 or more in the bound direction. valueDown is true only on the frame the
	/// control crosses that threshold, using LastValue.
	/// </summary>
	private bool GetInputBind(int playerId, eInput input, out bool value, out bool valueDown,params KeyCode[] defaultKeys)
	{
		InputBindingCab bind = m_cabBinding[playerId].m_binding[(int)input];
		
		eController controller = bind.m_controller;
		int inputId = bind.m_input;
		
		bool invalid = false;
		
		value = false;
		valueDown = false;
		
		if (IsKeyboard(controller))
		{
			value = Input.GetKey((KeyCode)(inputId));	
			valueDown = Input.GetKeyDown((KeyCode)(inputId));
			invalid = true;
		}
		else
		{
			int deviceId = ToDeviceId(controller);
			
			if (InputManager.Devices.IsIndexValid(deviceId))
			{				
				InputDevice inputManager = InputManager.Devices[deviceId];
				
				if (inputManager != null)
				{
					InputControl control = inputManager.GetControl((InputControlType)(Mathf.Abs(inputId)-1));
					
					if (control != InputControl.Null)
					{
						invalid = true;						
						value = inputId > 0 ? (control.Value >= 0.5f) : (control.Value <= -0.5f);
						valueDown = (inputId > 0 ? (control.LastValue < 0.5f) : (control.LastValue > -0.5f)) && value;
					}
				}
			}
		}
			
		// Player 0 also reads the default keys, but only when the binding is not held and only for
		// keys that no player has bound to Keyboard1.
		if (playerId == 0 && value == false)
		{
			for (int i=0; i < defaultKeys.Length; ++i)
			{
				//If this key hasn't been bound to something else
				if (!IsKeyBound(defaultKeys[i]))
				{
					value |= Input.GetKey(defaultKeys[i]);
					valueDown |= Input.GetKeyDown(defaultKeys[i]);
				}
			}	
		}
		
		return invalid;
	}
	
	/// <summary>
	/// Produces a magnitude from 0 to 1 in the bound direction. For example, a binding of -6 with a
	/// control value of -0.8 gives 0.8, while a value of 0.3 is clamped to 0.
	/// </summary>
	private bool GetInputBindAxis(int playerId, eInput input, KeyCode defaultKey, out float result)
	{
		InputBindingCab bind = m_cabBinding[playerId].m_binding[(int)input];
		
		eController controller = bind.m_controller;
		int inputId = bind.m_input;
		
		bool invalid = false;
		
		result = 0.0f;
		if (IsKeyboard(controller))
		{
			result = (Input.GetKey((KeyCode)(inputId)) ? 1.0f : 0.0f);	
			invalid = true;
		}
		else
		{
			int deviceId = ToDeviceId(controller);
			
			if (InputManager.Devices.IsIndexValid(deviceId))
			{				
				InputDevice inputManager = InputManager.Devices[deviceId];
				
				if (inputManager != null)
				{
					InputControl control = inputManager.GetControl((InputControlType)(Mathf.Abs(inputId)-1));
					
					if (control != InputControl.Null)
					{
						invalid = true;
						result = Mathf.Abs ( inputId >= 0 ? 
						                    Mathf.Clamp(control.Value, 0.0f, 1.0f) : 
						                    Mathf.Clamp(control.Value, -1.0f, 0.0f) );
					}
				}
			}
		}
		
		if (playerId == 0)
		{
			// The default key only adds a value when the bound input gave exactly 0.
			if (result == 0.0f)
			{
				if (!IsKeyBound(defaultKey))
				{
					result += (Input.GetKey(defaultKey) ? 1.0f : 0.0f);	
				}
			}			
		}
		
		return invalid;
	}
	
	/// <summary>
	/// Checks the keyboard bindings of all four players and every input.
	/// </summary>
	private bool IsKeyBound(KeyCode code)
	{
		int keycode = (int)code;
		
		for (int playerid = 0; playerid < 4; ++playerid)
		{
			for (int input = 0; input < (int)eInput.Count; ++input)
			{			
				InputBindingCab bind = m_cabBinding[playerid].m_binding[input];
				
				if (bind.m_controller == eController.Keyboard1 && bind.m_input == keycode)
				{
					return true;	
				}
			}
		}
		
		return false;
	}
	
	protected override void UpdateInternal()
	{	
		UpdateMouseInput();
		
		// The shared per-frame sets are cleared first, so every frame starts from no input.
		m_input.Clear();
		m_inputDown.Clear();
		m_inputUp.Clear();
		
		m_inputDownPause = false;
		
		bool value = false;
		bool alt = false;
		bool value2 = false;
		bool cont = false;
		bool alt2 = false;
		bool pause2 = false;
				
		Vector2 dir = Vector2.zero;
	
		// m_playerInput must hold at least four entries, which depends on
		// SystemPlayers.GetMaxPlayers.
		for (int playerid = 0; playerid < 4; ++playerid)
		{
			ControllerInput input = m_playerInput[playerid];
			
			input.m_idleTime += Time.deltaTime;
			
			GetInputBind(playerid, eInput.Action, out value, out value2,
				KeyCode.Space,
				KeyCode.X);
			GetInputBind(playerid, eInput.Alt, out alt, out alt2,
				KeyCode.Z,
				KeyCode.Escape);
			GetInputBind(playerid, eInput.Start, out cont, out pause2,
				KeyCode.Return,
				KeyCode.Escape);
			// Start presses from any player are combined into the single pause flag.
			m_inputDownPause |= pause2;
						
			float dirL;
			float dirR;
			float dirU;
			float dirD;
			
			GetInputBindAxis(playerid, eInput.Left, KeyCode.LeftArrow, out dirL);
			GetInputBindAxis(playerid, eInput.Right, KeyCode.RightArrow, out dirR);
			GetInputBindAxis(playerid, eInput.Up, KeyCode.UpArrow, out dirU);
			GetInputBindAxis(playerid, eInput.Down, KeyCode.DownArrow, out dirD);
			
			// Opposite directions cancel out. For example, Right at 1 and Left at 0.3 give an x of
			// 0.7 before the dead zone is applied.
			dir = AdjustForDeadZone(new Vector2(dirR - dirL, dirU - dirD));

			UpdateSingleInput(ref input, value, alt, false, value2, alt2, false, dir.x, dir.y);
			
			// Down and up events from the first frame after a load are dropped, so a press carried
			// across the load does not trigger anything.
			if (m_firstFrameAfterLoad)
			{
				input.m_inputDown.Clear();
				input.m_inputUp.Clear();
			}
		
			m_controllerInput[playerid] = m_playerInput[playerid];
		}
		
		// The mouse keeps its own controller slot and is updated only while the cursor is active.
		ControllerInput mouseController = m_controllerInput[(int)eController.Mouse];

		if (m_mouseCursorActive)
		{			
			UpdateSingleInput(ref mouseController,
				Input.GetMouseButton(0), Input.GetMouseButton(1), Input.GetMouseButton(2), 
				Input.GetMouseButtonDown(0), Input.GetMouseButtonDown(1), Input.GetMouseButtonDown(2), 
				m_mouseDirection.x, m_mouseDirection.y);
		}
		
		if (m_firstFrameAfterLoad)
		{
			m_inputDown.Clear();
			m_inputUp.Clear();
			// The flag is cleared only after all players have been processed, so every player sees
			// the same first-frame state.
			m_firstFrameAfterLoad = false;
		}
	}
	
	override public void Sync(SaveHelper save)
	{
		if (!SyncVersion(save))
			return;

		// Angle smoothing is synced through a local copy, and the result is written back to the
		// field.
		bool enabled = m_angleSmoothingEnabled;
		
		save.Sync( SAVE_INPUT_CAB_ANGLE_SMOOTHING, ref enabled);
		
		m_angleSmoothingEnabled = enabled;
		/* Save Assignments */
		for (int playerid = 0; playerid < 4; ++playerid)
		{
			PlayerBindingCab bind = m_cabBinding[playerid];
			
			for (int i = 0; i < (int)eInput.Count; ++i)
			{
				// For example, player 1 and input 4 give the keys "input.cab.1.4c" and
				// "input.cab.1.4i".
				string path = SAVE_INPUT_CAB + playerid + "." + i;
				
				// The controller enum goes through an int local and is assigned back only when
				// loading. The input id is synced directly by reference.
				int controlerId = (int)bind.m_binding[i].m_controller;
				
				save.Sync(path+SAVE_INPUT_CAB_CONTROLLER, ref controlerId);
				
				save.Sync(path+SAVE_INPUT_CAB_INPUT, ref bind.m_binding[i].m_input);
				
				if (save.GetLoading())
				{
					bind.m_binding[i].m_controller =  (eController)controlerId;
				}
			}
		}	
	}
	
	/// <summary>
	/// A controller of None marks the input as unbound, which is the check IsInputBound makes.
	/// </summary>
	private class InputBindingCab
	{
		public eController m_controller = eController.None;
		public int m_input = INPUT_INVALID;
	}

	private class PlayerBindingCab
	{
		public InputBindingCab[] m_binding = new InputBindingCab[(int)eInput.Count];
		
		public PlayerBindingCab()
		{
			for (int i = 0; i < (int)eInput.Count; ++i)
			{
				m_binding[i] = new InputBindingCab();
			}
		}
	}
	
	/// <summary>
	/// Four player slots, fixed in size and filled in Start.
	/// </summary>
	private	PlayerBindingCab[] m_cabBinding = new PlayerBindingCab[4];
}
