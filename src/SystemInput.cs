/*
 * Collects each frame's input from four keyboard slots, InControl gamepads and a virtual mouse
 * into per-controller bit masks and axes, and serves it through static queries by input, player or
 * controller. Each Update runs UpdateInternal: it updates the mouse and vibration first, then
 * rebuilds every controller's ControllerInput through UpdateSingleInput, which ORs each one into
 * the combined masks, and last points each player slot at its controller's ControllerInput. Custom
 * bindings are ControllerBinding entries keyed by device id and name. StartBinding and then
 * repeated UpdateBinding calls fill one, a single held input at a time, and Sync saves and
 * restores them before reattaching them to the connected controllers. Vibration requests are timed
 * entries, and each frame the strongest active entry for each controller is sent to its device.
 * The static accessors read the singleton, and the per-controller arrays exist only after Start
 * has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using InControl;

/// <summary>
/// Singleton component that survives scene loads and registers with SystemSave in Start, so Sync is
/// called on every save and load.
/// </summary>
public class SystemInput : Singleton<SystemInput>, ISaveable
{
	/// <summary>
	/// Written into saves as input.ver; a load is refused when the stored version is below
	/// SAVE_VERSION_REQUIRED.
	/// </summary>
	protected static readonly int SAVE_VERSION = 2;
	protected static readonly int SAVE_VERSION_REQUIRED = 2;
	
	[SerializeField]
    private GameObject m_prefabMouseCursor;
	[SerializeField]
    private GameObject m_prefabMouseDirectionIndicator;
	/// <summary>
	/// Lower and upper stick thresholds. AdjustForDeadZone maps magnitudes between them onto 0..1,
	/// and GetAssignmentInputDown copies the same pair onto the left-stick controls of a pad when
	/// it claims a slot.
	/// </summary>
	[SerializeField]
	private float m_deadZoneLower = 0.2f;
	[SerializeField]
	private float m_deadZoneUpper = 0.9f;
	/// <summary>
	/// Named vibration presets, looked up by m_id in PerformVibration; the duration and both motor
	/// strengths come from the matching entry.
	/// </summary>
	[SerializeField]
	private VibrationType[] m_vibrationTypesData;
	
	// Input Properties
	protected class ControllerInput
	{
		/// <summary>
		/// Per-controller frame state. m_axes is the stick vector clamped to unit length, m_input
		/// holds inputs held this frame, m_inputDown holds inputs counted as newly pressed
		/// (directions include auto-repeat), and m_inputUp holds inputs released since last frame.
		/// </summary>
		public Vector2 m_axes = Vector2.zero;
		public BitMask m_input = new BitMask(0);
		public BitMask m_inputDown = new BitMask(0);
        public BitMask m_inputUp = new BitMask(0);
		/// <summary>
		/// Auto-repeat state for directions: m_changeTimer counts down to the next repeated Down,
		/// and m_changeTime is the next interval, which shrinks after each repeat.
		/// </summary>
		public float m_changeTimer;
		public float m_changeTime;
		/// <summary>
		/// Binding used by this controller, or null for default mappings; when set, it is one of
		/// the objects kept in m_controllerBindings.
		/// </summary>
		public ControllerBinding m_controllerBinding;
		/// <summary>
		/// Binding-mode state driven by StartBinding and UpdateBinding: the stage of the bind order
		/// being captured, the candidate input id (int.MinValue when there is none) and how long
		/// that candidate has been held.
		/// </summary>
		public bool m_binding;
		public int m_bindStageId;
		public int m_bindInputPressed = int.MinValue;
		public float m_bindInputTime;
		/// <summary>
		/// Seconds since any input was held. UpdateSingleInput and OnLevelLoad reset it, and
		/// GetIdleTime reads it.
		/// </summary>
		public float m_idleTime;
	}
	
	// Binding of a single input device
	protected class ControllerBinding
	{
		/// <summary>
		/// Identifies a device. The name is a keyboard slot name or the InControl Meta string, and
		/// the id is the keyboard slot index or the device index; GetControllerBinding reuses an
		/// entry only when both match.
		/// </summary>
		public string m_controllerName;
		public int m_controllerId;
		/// <summary>
		/// Saved with the binding and read for pads by GetAngleSmoothingEnabledImpl.
		/// </summary>
		public bool m_angleSmoothing;
		/// <summary>
		/// One slot for each bindable eInput value, Left through Start. Keyboards store a KeyCode
		/// value; pads store the InputControlType plus one, negated for the negative direction;
		/// INPUT_INVALID means unbound.
		/// </summary>
		public int[] m_binding = Utils.CreateFilledArray<int>(7, INPUT_INVALID);
	}
	
	/// <summary>
	/// Indexed by player id. Each slot refers to the same ControllerInput object as the controller
	/// that player uses, or to the shared NULL_CONTROLLER_INPUT, so queries by player and by
	/// controller see the same state.
	/// </summary>
	protected ControllerInput[] m_playerInput;
	/// <summary>
	/// Indexed by eController value, with one ControllerInput per controller, created in Start.
	/// </summary>
	protected ControllerInput[] m_controllerInput;
	/// <summary>
	/// Union of every controller updated this frame. UpdateInternal clears these before reading any
	/// controller, and UpdateSingleInput ORs each controller into them.
	/// </summary>
	protected BitMask m_input = new BitMask(0);
	protected BitMask m_inputDown = new BitMask(0);
	protected BitMask m_inputUp = new BitMask(0);
	/// <summary>
	/// When true, keyboard slots 2 to 4 read their bound keys from the one physical keyboard; when
	/// false, only Keyboard1 is read.
	/// </summary>
	protected bool m_sharedKeyboard;
	/// <summary>
	/// Starts true and is set again by OnLevelLoad, so the first update after a load discards all
	/// Down and Up events.
	/// </summary>
	protected bool m_firstFrameAfterLoad = true;
	
	// Mouse Properties
	[SerializeField]
	private MinMaxRange m_mouseDeadZone = new MinMaxRange(8.0f, 20.0f);
	/// <summary>
	/// Distance range over which the direction arrow fades in. Below m_min the arrow is hidden and
	/// the direction is zeroed.
	/// </summary>
	[SerializeField]
	private MinMaxRange m_mouseArrowFadeRadius = new MinMaxRange(8.0f, 20.0f);
	/// <summary>
	/// m_mouseDeadZone above is the distance range from the player's aim point: below its minimum
	/// the mouse gives no movement, and above it the speed factor starts at m_mouseMinRunSpeed and
	/// rises toward 1.
	/// </summary>
	[SerializeField]
	private float m_mouseMinRunSpeed = 0.2f;
	/// <summary>
	/// Multiplier on raw mouse axis deltas. At the default of 20, an axis value of 0.5 moves the
	/// virtual cursor 10 pixels.
	/// </summary>
	[SerializeField]
	private float m_mouseSensitivity = 20.0f;
	/// <summary>
	/// Fraction of screen width, normalised to a 1080 reference, treated as the edge band in which
	/// the mouse forces far-distance movement.
	/// </summary>
	[SerializeField]
	private float m_mouseEdgeScreenWidthMult = 0.015f;
	
	/// <summary>
	/// True while the mouse has been used within MOUSE_IDLE_TIME. Mouse buttons and direction reach
	/// the Mouse controller only while this is true.
	/// </summary>
	protected bool m_mouseCursorActive;
	/// <summary>
	/// m_mousePositionRaw is a virtual cursor in screen pixels, built from axis deltas because the
	/// OS cursor is locked; m_mousePosition is that point in menu-camera world space.
	/// </summary>
	protected Vector2 m_mousePosition = Vector2.zero;
	protected Vector2 m_mousePositionRaw = Vector2.zero;
	/// <summary>
	/// Unit direction from the player's aim point to the cursor, scaled by the dead-zone speed
	/// factor; it becomes the Mouse controller's axes.
	/// </summary>
	protected Vector2 m_mouseDirection = Vector2.zero;
	private float m_mouseDistFromPlayer;
	/// <summary>
	/// Starts at the idle limit, so the cursor stays hidden until the mouse moves.
	/// </summary>
	private float m_mouseIdleTime = MOUSE_IDLE_TIME;
	private GameObject m_mouseCursor;
	private exSprite m_mouseDirectionIndicator;
	private bool m_hideMouseDirectionIndicator;
	private Camera m_cameraGame;
	private Camera m_cameraMenu;
	
	// Input Bindings
	private List<ControllerBinding> m_controllerBindings = new List<ControllerBinding>();
	
	// Vibration
	[Header("Vibration")]
	[SerializeField,BitMask(typeof(ePlatform))]
	private int m_defaultVibrationEnabledPlatforms = -1;
	
	/// <summary>
	/// Set in Awake from m_defaultVibrationEnabledPlatforms, whose default of -1 has every platform
	/// bit set; saved and loaded as input.vib.
	/// </summary>
	private bool m_vibrationEnabled;
	/// <summary>
	/// Timed vibration requests. UpdateVibration ages and prunes them and drives each controller
	/// with the strongest active entry.
	/// </summary>
	private List<ControllerVibration> m_activeControllerVibrations = new List<ControllerVibration>();
	
	
	
	/// <summary>
	/// Returns false before the singleton exists.
	/// </summary>
	public static bool GetMouseActive()
	{
		return (m_instance != null) ? m_instance.m_mouseCursorActive : false;
	}
	
	public static void SetMouseIndicatorHidden(bool hide)
	{
		if (Singleton<SystemInput>.HasInstance())
		{
			m_instance.m_hideMouseDirectionIndicator = hide;
		}
	}
	
	public static void SetSharedKeyboard(bool sharedKeyboard)
	{
		if (Singleton<SystemInput>.HasInstance())
		{
			m_instance.m_sharedKeyboard = sharedKeyboard;
		}
	}
	
	public static bool GetSharedKeyboard()
	{
		return Singleton<SystemInput>.HasInstance() ? m_instance.m_sharedKeyboard : false;
	}
	
	/// <summary>
	/// Cabinet mode is stored by SystemMain, but reading it goes through the virtual
	/// GetCabinetModeImpl, which returns false in this class.
	/// </summary>
	public static void SetCabinetMode(bool cabinetMode)
	{
		SystemMain.SetCabinetMode(cabinetMode);
	}
	
	public static bool GetCabinetMode()
	{
		return Singleton<SystemInput>.HasInstance() ? m_instance.GetCabinetModeImpl() : false;
	}
	
	/// <summary>
	/// Relies on Keyboard1 to Keyboard4 being consecutive eController values; IsController relies
	/// on the same for Controller1 to Controller4.
	/// </summary>
	public static bool IsKeyboard(eController controllerType)
	{
		return (controllerType >= eController.Keyboard1 && controllerType <= eController.Keyboard4);
	}

    public static bool IsController(eController controllerType)
    {
        return (controllerType >= eController.Controller1 && controllerType <= eController.Controller4);
    }
	
	/// <summary>
	/// A non-negative playerId restricts the test to an active player driven by the mouse; a
	/// negative id tests the cursor for anyone. The rect is compared with the world-space cursor
	/// position, not with screen pixels.
	/// </summary>
	public static bool GetMouseOver(Rect rect, int playerId)
	{	
		if (playerId >= 0)
		{
			PlayerData player = SystemPlayers.GetPlayer(playerId);
			if (player == null || !player.IsActive || player.ControllerId != eController.Mouse)
			{
				return false;
			}
		}
		return rect.Contains(m_instance.m_mousePosition);
	}

    // Returns the mouse position
    public static Vector2 GetMousePos()
    {
        // World position from the menu camera, not screen pixels.
        return m_instance.m_mousePosition;
    }
	
	public static bool InputDown(eInput input)
    {
        return m_instance.m_inputDown.IsSet((int)input);
    }
	
	/// <summary>
	/// Also reports which controller produced the press: the first in eController order whose own
	/// Down mask has the bit, or None when nothing was pressed.
	/// </summary>
	public static bool InputDown(eInput input, out eController controllerId)
	{
		if (m_instance.m_inputDown.IsSet((int)input))
		{
            for (int i = 0; i < m_instance.m_controllerInput.Length; ++i)
			{
                if (m_instance.m_controllerInput[i].m_inputDown.IsSet((int)input))
                {
                    controllerId = (eController)i;
                    return true;
                }
			}
		}
		controllerId = eController.None;
		return false;
	}
	
	/// <summary>
	/// Falls back to the combined mask when playerId is out of range, whereas the eController
	/// overload returns false instead.
	/// </summary>
	public static bool InputDown(eInput input, int playerId)
    {
        if (m_instance.m_playerInput.IsIndexValid(playerId))
        {
            return m_instance.m_playerInput[playerId].m_inputDown.IsSet((int)input);
        }
        else
        {
            return m_instance.m_inputDown.IsSet((int)input);
        }
    }
	
	public static bool InputDown(eInput input, eController controllerId)
    {
        if (m_instance.m_controllerInput.IsIndexValid((int)controllerId))
        {
            return m_instance.m_controllerInput[(int)controllerId].m_inputDown.IsSet((int)input);
        }
        else
        {
            return false;
        }
    }
	
	/// <summary>
	/// Seconds since the controller last held any input; 0 for an out-of-range controller.
	/// </summary>
	public static float GetIdleTime(eController controllerType)
	{
		if (m_instance.m_controllerInput.IsIndexValid((int)controllerType))
		{
			return m_instance.m_controllerInput[(int)controllerType].m_idleTime;
		}
		return 0.0f;
	}

    /// <summary>
    /// Decides whether a controller is trying to claim a player slot. The mouse counts on PC or in
    /// the editor when allowMouse is set and any of the three buttons was pressed. With
    /// allowAnyButton set, keyboards and pads accept any key or button; in every other case Start
    /// or Action on that controller counts.
    /// </summary>
    public static bool GetAssignmentInputDown(eController controllerId, bool allowMouse, bool allowAnyButton)
    {
        // Mouse
        if (controllerId == eController.Mouse)
        {
            return (allowMouse && (Constants.Platform == ePlatform.PC || Application.isEditor)) ? (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) : false;
        }

        // Any buttons wash pressed
        if (allowAnyButton)
        {
            // Keyboard
            if (IsKeyboard(controllerId))
            {
                // On a shared keyboard every slot sees the same keys, so only that slot's Action
                // or Alt counts. Otherwise any held key code below KEYCODE_MAX_VALID counts, which
                // leaves out mouse and joystick codes.
                if (Input.anyKeyDown)
                {
                    if (SystemInput.GetSharedKeyboard())
                    {
                        return InputDown(eInput.Action, controllerId) || InputDown(eInput.Alt, controllerId);
                    }
                    else
                    {
                        // Enum.GetValues returns the KeyCode values in ascending order, so the
                        // loop can stop at the first mouse or joystick code.
                        for (int i = 0; i < KEYCODES_ARRAY.Length && (int)(KEYCODES_ARRAY[i]) < KEYCODE_MAX_VALID; ++i)
                        {
                            if (Input.GetKey(KEYCODES_ARRAY[i]))
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            // InControl Controller
            else
            {
                // Keyboards and the mouse convert to INPUT_INVALID, which fails the range test
                // below.
                int deviceId = ToInControlDeviceId(controllerId);
                if (deviceId >= 0 && deviceId < InputManager.Devices.Count)
                {
                    InputDevice device = InputManager.Devices[deviceId];
                    if (GetAnyButtonWasPressed(device))
                	{
						// Fix threshold for stick direction inputs so small amounts of rumble
						// don't trigger registration
						InControl.InputControl control = device.GetControl(InControl.InputControlType.LeftStickUp);
						// GetControl returns InputControl.Null for a control the device lacks, so
						// each direction is checked before its dead zones are set. The new
						// thresholds stay on the device after this call.
						if (control != InputControl.Null)
						{
							control.LowerDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneLower;
							control.UpperDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneUpper;
						}
						control = device.GetControl(InControl.InputControlType.LeftStickDown);
						if (control != InputControl.Null)
						{
							control.LowerDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneLower;
							control.UpperDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneUpper;
						}
						control = device.GetControl(InControl.InputControlType.LeftStickLeft);
						if (control != InputControl.Null)
						{
							control.LowerDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneLower;
							control.UpperDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneUpper;
						}
						control = device.GetControl(InControl.InputControlType.LeftStickRight);
						if (control != InputControl.Null)
						{
							control.LowerDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneLower;
							control.UpperDeadZone = Singleton<SystemInput>.m_instance.m_deadZoneUpper;
						}
                        // Any press claims the device, whichever button it was.
                        return true;	            		
	            	}
                }
            }
        }

		// Controller Shortcut Check
        if (InputDown(eInput.Start, controllerId) || InputDown(eInput.Action, controllerId))
        {
            return true;
        }

		// Nothing so far
        return false;
    }
	
	/// <summary>
	/// Both pause queries return false before the singleton exists; the logic is in the virtual
	/// Impl methods.
	/// </summary>
	public static bool GetShouldPause(int playerId)
	{
		return Singleton<SystemInput>.HasInstance() ? m_instance.GetShouldPauseImpl(playerId) : false;
	}
	
	public static bool GetShouldPause()
	{
		return Singleton<SystemInput>.HasInstance() ? m_instance.GetShouldPauseImpl() : false;
	}
	
	public static bool GetShouldInsertCoin()
	{
		return Singleton<SystemInput>.HasInstance() ? m_instance.GetShouldInsertCoinImpl() : false;
	}

    /// <summary>
    /// Any Action, Alt or Start press from any controller counts.
    /// </summary>
    protected virtual bool GetShouldInsertCoinImpl()
    {
        return (InputDown(eInput.Action) || InputDown(eInput.Alt) || InputDown(eInput.Start));
    }
	
	/// <summary>
	/// Start from the player's controller always pauses. On PC or in the editor, Escape also
	/// pauses, but only when the keyboard is not shared and the player is the one holding
	/// Keyboard1.
	/// </summary>
	protected virtual bool GetShouldPauseImpl(int playerId)
	{
		if (InputDown(eInput.Start, playerId))
		{
			return true;
		}
		
		if (Constants.Platform == ePlatform.PC || Application.isEditor)
		{
			if (GetSharedKeyboard() || SystemPlayers.GetPlayer(playerId) != SystemPlayers.GetPlayerWithController(eController.Keyboard1))
			{
				return false;
			}
			
			return Input.GetKeyDown(KeyCode.Escape);
		}
		
		return false;
	}
	
	/// <summary>
	/// Start from any controller, plus Escape on PC or in the editor.
	/// </summary>
	protected virtual bool GetShouldPauseImpl()
	{
		bool result = InputDown(eInput.Start);
		
		if (Constants.Platform == ePlatform.PC || Application.isEditor)
		{
			result |= Input.GetKeyDown(KeyCode.Escape);
		}
		
		return result;
	}
    
    /// <summary>
    /// Held state. The player and controller overloads below fall back to this combined mask when
    /// the index is out of range.
    /// </summary>
    public static bool InputState(eInput input)
    {
        return m_instance.m_input.IsSet((int)input);
    }
	
	public static bool InputState(eInput input, int playerId)
    {
		if (m_instance.m_playerInput.IsIndexValid(playerId))
		{
		    return m_instance.m_playerInput[playerId].m_input.IsSet((int)input);
		}
		else
		{
		    return m_instance.m_input.IsSet((int)input);
		}
    }
	
	public static bool InputState(eInput input, eController controllerId)
    {
		if (m_instance.m_controllerInput.IsIndexValid((int)controllerId))
        {
            return m_instance.m_controllerInput[(int)controllerId].m_input.IsSet((int)input);
        }
        else
        {
            return m_instance.m_input.IsSet((int)input);
        }
    }
    
    /// <summary>
    /// Set only on the frame an input stops being held; see UpdateSingleInput.
    /// </summary>
    public static bool InputUp(eInput input)
    {
        return m_instance.m_inputUp.IsSet((int)input);
    }
	
	public static bool InputUp(eInput input, int playerId)
    {
        if (m_instance.m_playerInput.IsIndexValid(playerId))
        {
            return m_instance.m_playerInput[playerId].m_inputUp.IsSet((int)input);
        }
        else
        {
		    return m_instance.m_inputUp.IsSet((int)input);
        }
    }
	
	/// <summary>
	/// Returns false for an out-of-range controller, unlike the player overload.
	/// </summary>
	public static bool InputUp(eInput input, eController controllerId)
    {
        if (m_instance.m_controllerInput.IsIndexValid((int)controllerId))
        {
            return m_instance.m_controllerInput[(int)controllerId].m_inputUp.IsSet((int)input);
        }
        else
        {
		    return false;
        }
    }
    
	/// <summary>
	/// Logs a warning and returns zero; the player and controller overloads return real axes.
	/// </summary>
	public static Vector2 InputAxes()
    {
        Debug.LogWarning("InputAxes Not implemented");
        return Vector2.zero;
    }
	
	/// <summary>
	/// Returns the player's controller axes, already clamped to unit length. Logs an error and
	/// returns zero for an invalid player id.
	/// </summary>
	public static Vector2 InputAxes(int playerId)
    {
		if (m_instance.m_playerInput.IsIndexValid(playerId))
		{
        	return m_instance.m_playerInput[playerId].m_axes;
		}
		Debug.LogError("InputAxes() called with invalid player Id");
		return Vector2.zero;
	}
	
	public static Vector2 InputAxes(eController controllerId)
    {
        if (m_instance.m_controllerInput.IsIndexValid((int)controllerId))
        {
            return m_instance.m_controllerInput[(int)controllerId].m_axes;
        }
        return Vector2.zero;
    }
	
	public static void SetVibrationEnabled(bool enabled)
	{
		m_instance.m_vibrationEnabled = enabled;
	}
	
	public static bool GetVibrationEnabled()
	{
		return m_instance.m_vibrationEnabled;
	}
	
	/// <summary>
	/// Looks up the preset by id and queues one timed vibration for each controller, or only for
	/// targetController when it is not None; an unknown id queues nothing.
	/// AddActiveControllerVibration then skips controllers that no user holds and adds nothing
	/// while vibration is disabled.
	/// </summary>
	public static void PerformVibration(string id, eController targetController = eController.None)
	{
		// Find the matching vibration type data
		VibrationType vibrationType = Array.Find(m_instance.m_vibrationTypesData, (VibrationType x) => { return x.m_id == id; });
		
		// Add it if we have it
		if (vibrationType != null)
		{
			// Get the target controllers
			for (int controllerId = 0; controllerId < (int)eController.Count; ++controllerId)
			{
				eController currController = (eController)controllerId;
				if (targetController == eController.None || currController == targetController)
				{
					AddActiveControllerVibration(currController, vibrationType.m_duration, vibrationType.m_largeMotorStrength, vibrationType.m_smallMotorStrength);
				}
			}
		}
	}
	
	/// <summary>
	/// Same as PerformVibration, except that the preset's strengths are used with the caller's
	/// duration in place of the preset's own.
	/// </summary>
	public static void PerformVibrationWithDuration(string id, float duration, eController targetController = eController.None)
	{
		// Find the matching vibration type data
		VibrationType vibrationType = Array.Find(m_instance.m_vibrationTypesData, (VibrationType x) => { return x.m_id == id; });
		
		// Add it if we have it
		if (vibrationType != null)
		{
			// Get the target controllers
			for (int controllerId = 0; controllerId < (int)eController.Count; ++controllerId)
			{
				eController currController = (eController)controllerId;
				if (targetController == eController.None || currController == targetController)
				{
					AddActiveControllerVibration(currController, duration, vibrationType.m_largeMotorStrength, vibrationType.m_smallMotorStrength);
				}
			}
		}
	}
	
	// Sets all vibration amounts immediately - Do not use from outside the system.  Use PerformVibration and forget about it
	public static void Vibrate(eController controllerId, float largeMotorStrength, float smallMotorStrength)
	{
		// Convert the controller ID
		int inputSystemId = ToInControlDeviceId(controllerId);
		
		// Check if the input system ID is valid	
		if (!InputManager.Devices.IsIndexValid(inputSystemId))
		{
			// Keyboards and the mouse convert to INPUT_INVALID and end here, as do pad indices
			// with no connected device.
			return;
		}
			
		// Vibrate the controller
		InputManager.Devices[inputSystemId].Vibrate(smallMotorStrength, largeMotorStrength);
	}
	
	// Returns the overall vibration being applied to the specified controller
	public static void GetVibrationAmounts(eController controllerId, ref float largeMotorStrength, ref float smallMotorStrength)
	{
		// Leaves the caller's values untouched when there is no instance.
		if (m_instance == null)
		{
			return;
		}
		
		// Get the target controllers
		foreach (ControllerVibration vibration in m_instance.m_activeControllerVibrations)
		{
			if (vibration.m_targetController == controllerId)
			{
				// Strengths combine by maximum, starting from the caller's values, so overlapping
				// entries do not add up: entries of 0.3 and 0.6 on the large motor give 0.6.
				largeMotorStrength = Mathf.Max(largeMotorStrength, vibration.m_largeMotorStrength);
				smallMotorStrength = Mathf.Max(smallMotorStrength, vibration.m_smallMotorStrength);
			}
		}
	}
	
	public static void SetAngleSmoothingEnabled(eController controllerId, bool enabled)
	{
		m_instance.SetAngleSmoothingEnabledImpl(controllerId, enabled);
	}
	
	public static bool GetAngleSmoothingEnabled(eController controllerId)
	{
		return m_instance.GetAngleSmoothingEnabledImpl(controllerId);
	}
	
	public virtual void SetAngleSmoothingEnabledImpl(eController controllerId, bool enabled)
	{
		if (m_controllerInput.IsIndexValid((int)controllerId))
		{
			ControllerInput controller = m_controllerInput[(int)controllerId];
			// A controller without a binding gets a new one with every input unbound, and it is
			// added to the list, so the smoothing flag is saved along with the other bindings.
			if (controller.m_controllerBinding == null)
			{
				controller.m_controllerBinding = new ControllerBinding 
				{ 
					m_controllerId = ToDeviceId(controllerId), 
					m_controllerName = GetControllerName(controllerId) 
				};
				
				m_controllerBindings.Add(controller.m_controllerBinding);
			}
			if (controller.m_controllerBinding != null)
			{
				controller.m_controllerBinding.m_angleSmoothing = enabled;
			}
		}
	}
	
	/// <summary>
	/// Keyboards always smooth and the mouse never does. Pads use their binding's flag and default
	/// to off when they have no binding.
	/// </summary>
	public virtual bool GetAngleSmoothingEnabledImpl(eController controllerId)
	{
		if (IsKeyboard(controllerId))
		{
			return true;
		}
		if (controllerId == eController.Mouse)
		{
			// Mouse uses a different smoothing method
			return false;
		}
		if (m_controllerInput.IsIndexValid((int)controllerId) && m_controllerInput[(int)controllerId].m_controllerBinding != null)
		{
			return m_controllerInput[(int)controllerId].m_controllerBinding.m_angleSmoothing;
		}
		return false;
	}
	
    /// <summary>
    /// Registers the singleton and survives scene loads. Vibration starts enabled when the current
    /// platform's bit is set in m_defaultVibrationEnabledPlatforms; a loaded save replaces this
    /// through Sync.
    /// </summary>
    private void Awake()
    {
        this.SetSingleton();
        DontDestroyOnLoad(this);
		
		// Set the vibration enable based on defaults
		m_vibrationEnabled = ((m_defaultVibrationEnabledPlatforms & (int)Constants.Platform) != 0);
    }

	/// <summary>
	/// Sizes the player and controller arrays. The static queries and UpdateInternal index these
	/// arrays, which are null until this runs.
	/// </summary>
	private void Start()
    {
        // Register the manager to receive save/load call backs
        SystemSave.RegisterSaveable(this);

        // Init the controller input arrays
        m_playerInput = new ControllerInput[SystemPlayers.GetMaxPlayers()];
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            // Every player starts on the shared empty input until UpdateInternal assigns
            // controllers.
            m_playerInput[i] = NULL_CONTROLLER_INPUT;
        }
        m_controllerInput = new ControllerInput[(int)eController.Count];
		for (int i = 0; i < (int)eController.Count; ++i)
        {
            m_controllerInput[i] = new ControllerInput();
        }

        // Reset mouse
        ResetMouse();
    }
	
	/// <summary>
	/// Skips cleanup during application shutdown. Otherwise it unregisters from SystemSave, if that
	/// still exists, and destroys the spawned cursor.
	/// </summary>
	private void OnDestroy()
	{
		if (SystemMain.GetShutdownInProgress())
		{
			return;
		}
		
		// remove me from the save system
		if (Singleton<SystemSave>.HasInstance())
		{
			SystemSave.UnregisterSaveable(this);
		}
		
		// destroy mouse cursor
		if (m_mouseCursor != null)
		{
			Destroy(m_mouseCursor);
		}
	}

    /// <summary>
    /// Flags the next update to discard Down and Up events, and restarts every controller's idle
    /// time.
    /// </summary>
    private void OnLevelLoad()
    {
        m_firstFrameAfterLoad = true;
		
		// Reset idle time
        foreach (ControllerInput input in m_controllerInput)
        {
			input.m_idleTime = 0.0f;
        }
    }
	
	/// <summary>
	/// A binding counts only if an entry matching the device's current id and name is in
	/// m_controllerBindings.
	/// </summary>
	public virtual bool GetControllerHasBinding(eController controllerType)
	{
		return (GetControllerBinding(controllerType) != null);
	}
	
	/// <summary>
	/// A player who is missing, inactive or without a controller never needs a binding.
	/// </summary>
	public virtual bool GetControllerRequiresBinding(int playerId)
	{
		PlayerData player = SystemPlayers.GetPlayer(playerId);
		if (player == null || !player.IsActive || player.ControllerId == eController.None)
		{
			return false;
		}
		return GetControllerRequiresBinding(player.ControllerId);
	}
	
	/// <summary>
	/// Keyboard1 (device id 0) works with its default keys. An InControl device with a known
	/// profile not listed in FORCED_CONTROLLER_BINDING_NAMES works through that profile, and a
	/// disconnected pad returns false. Other keyboard slots and unrecognised pads need a binding
	/// until one exists.
	/// </summary>
	public virtual bool GetControllerRequiresBinding(eController controllerType)
	{
		// Check if its a keyboard or just a single controller
		int deviceId = ToDeviceId(controllerType);
		if (IsKeyboard(controllerType))
		{
			// Check if its controller-less keyboard
			if (deviceId == 0)
			{
				return false;
			}
		}
		else
		{
			// See if its a valid device and if it is a known InControl device
			if (!InputManager.Devices.IsIndexValid(deviceId))
			{
				return false;
			}
			if (IsDeviceKnown(InputManager.Devices[deviceId]))
			{
				return false;
			}
		}
			
		// Check if a binding already exists
		return (GetControllerBinding(controllerType) == null);
	}
	
	/// <summary>
	/// Detaches every controller's binding, empties the saved list and turns the shared keyboard
	/// off.
	/// </summary>
	public virtual void ResetBindings()
	{
		// Reset controller bindings
        for (int i = 0; i < (int)eController.Count; ++i)
        {
            // Clear the binding
            m_controllerInput[i].m_controllerBinding = null;
        }
        m_controllerBindings.Clear();
        m_sharedKeyboard = false;
	}
	
	/// <summary>
	/// Clears the bindings of the player's controller. After an update, m_playerInput[playerId]
	/// refers to that controller's ControllerInput, so the last line clears the same field again.
	/// </summary>
	public virtual void ResetBindings(int playerId)
    {
        PlayerData player = SystemPlayers.GetPlayer(playerId);
		if (player == null || !player.IsActive || player.ControllerId == eController.None)
		{
			return;
		}
        ResetBindings(player.ControllerId);
		m_playerInput[playerId].m_controllerBinding = null;
    }

    /// <summary>
    /// Removes every list entry that matches this controller's id and current device name.
    /// Keyboards use the slot index and the fixed slot name, pads the device index and the
    /// InControl Meta string; an id of INPUT_INVALID, as for the mouse, clears nothing.
    /// </summary>
    public virtual void ResetBindings(eController controllerType)
    {
        // Calculate Id
        int deviceId = INPUT_INVALID;
        string deviceName = string.Empty;
        if (IsKeyboard(controllerType))
        {
            deviceId = ToKeyboardDeviceId(controllerType);
            deviceName = KEYBOARD_DEVICE_NAMES[deviceId];
        }
        else
        {
            deviceId = ToInControlDeviceId(controllerType);
            if (InputManager.Devices.IsIndexValid(deviceId))
            {
                deviceName = InputManager.Devices[deviceId].Meta;
            }
        }

        // Reset binding
        if (deviceId >= 0)
        {
            // Clear the binding from the controller
            m_controllerInput[(int)controllerType].m_controllerBinding = null;

            // Clear the binding List
            m_controllerBindings.RemoveAll(bindItem => (bindItem.m_controllerId == deviceId && bindItem.m_controllerName == deviceName));
        }
    }
	
	public virtual void StartBinding(int playerId)
    {
        PlayerData player = SystemPlayers.GetPlayer(playerId);
		if (player == null || !player.IsActive || player.ControllerId == eController.None)
		{
			return;
		}
        StartBinding(player.ControllerId);
    }

    /// <summary>
    /// Discards any existing binding, then enters binding mode at stage 0 with no candidate input.
    /// A new binding starts with every slot unbound and is filled in by UpdateBinding. Starting
    /// Keyboard2 to Keyboard4 turns the shared keyboard on, because those slots are only read while
    /// it is on.
    /// </summary>
    public virtual void StartBinding(eController controllerType)
    {
        // Reset bindings for this controller
        ResetBindings(controllerType);

        // Put the SystemInput system into binding Mode
        if (!m_controllerInput.IsIndexValid((int)controllerType))
	    {
		    return;
	    }
		
		// Get the controller input
		ControllerInput controllerInput = m_controllerInput[(int)controllerType];

        // Put in binding state
        controllerInput.m_binding = true;
        controllerInput.m_bindStageId = 0;
        controllerInput.m_bindInputPressed = int.MinValue;
        controllerInput.m_bindInputTime = 0.0f; 

        // Add a binding entry
        ControllerBinding controllerBinding = null;

		// Try to find a cached binding in case the same controller is reconnected
		controllerBinding = GetControllerBinding(controllerType);
		
		// Create a new binding is one wasn't found
		if (controllerBinding == null)
		{
			// Create the binding
        	controllerBinding = new ControllerBinding 
			{ 
				m_controllerId = ToDeviceId(controllerType), 
				m_controllerName = GetControllerName(controllerType) 
			};
			
			// Assign the binding ownership to the controller
        	controllerInput.m_controllerBinding = controllerBinding;	
			
	        // Add the binding to the binding list
	        m_controllerBindings.Add(controllerBinding);
		}

        // If its the keyboard, assume they are using a shared keyboard
        if (IsKeyboard(controllerType) && controllerType > eController.Keyboard1)
        {
            m_sharedKeyboard = true;
        }
    }
	
	/// <summary>
	/// Player overload. Returns false with empty text and a zero ratio when the player has no
	/// active controller.
	/// </summary>
	public virtual bool UpdateBinding(int playerId, bool narrow, out string buttonText, out float ratio)
    {
		buttonText = string.Empty;
		ratio = 0.0f;
		
        PlayerData player = SystemPlayers.GetPlayer(playerId);
		if (player == null || !player.IsActive || player.ControllerId == eController.None)
		{
			return false;
		}
        return UpdateBinding(player.ControllerId, narrow, out buttonText, out ratio);
    }

    /// <summary>
    /// Called once per frame while binding. It builds the prompt for the current stage, looks for a
    /// held input that qualifies, and adds frame time while the same candidate stays held. After
    /// BIND_TIME (0.5 s) of holding, the candidate is stored for that stage and the next stage
    /// begins. Returns true while binding continues, and false when binding is not active or after
    /// the last stage; ratio is the hold progress from 0 to 1.
    /// </summary>
    public bool UpdateBinding(eController controllerType, bool narrow, out string buttonText, out float ratio)
    {
		buttonText = string.Empty;
		ratio = 0.0f;
		
        // Get the controller input
        if (!m_controllerInput.IsIndexValid((int)controllerType))
	    {
		    return false;
	    }
		
		// Get the controller input
		ControllerInput controllerInput = m_controllerInput[(int)controllerType];

		// Check if we are in binding state
		buttonText = string.Empty;
		// The ratio uses the hold time from before this frame's increment.
		ratio = controllerInput.m_bindInputTime / BIND_TIME;
		if(!controllerInput.m_binding)
		{
			// Nothing active
			return false;
		}
		
		// Set default values
		eInput[] bindOrder = ((IsKeyboard(controllerType)) ? INPUT_BIND_ORDER_KEYBOARD : INPUT_BIND_ORDER);
		// Keyboards skip the Start stage, so their Start slot stays unbound. The array belongs to
		// the binding object kept in m_controllerBindings, so each stored input is saved with it.
		int[] controllerBinding = m_controllerInput[(int)controllerType].m_controllerBinding.m_binding;

        // Found input
        bool foundInput = false;

        // Check for keyboard type
        bool isKeyboard = IsKeyboard(controllerType);

        // Get binding text
        if (controllerInput.m_bindStageId >= bindOrder.Length)
        {
            return false;
        }

        // Generate buttonText
        if (narrow)
        {
            // Both prompt tables are indexed by eInput value, so their order must follow eInput's.
            buttonText = "Hold\n" + INPUT_BIND_STRINGS_NARROW[(int)bindOrder[controllerInput.m_bindStageId]];
        }
        else
        {
            buttonText = "Hold " + INPUT_BIND_STRINGS[(int)bindOrder[controllerInput.m_bindStageId]];
        }

        // Get keyboard input
        if (isKeyboard)
        {
            // Escape is never bindable. A key is skipped if another keyboard slot already has it,
            // or if Keyboard1 is still on defaults and the key is one of Keyboard1's default keys,
            // so a key already in use by another slot is not offered.
            if (Input.anyKey)
            {
                for (int i = 0; i < KEYCODES_ARRAY.Length && (int)(KEYCODES_ARRAY[i]) < KEYCODE_MAX_VALID; ++i)
                {
                    int inputId = (int)(KEYCODES_ARRAY[i]);
                    if (Input.GetKey(KEYCODES_ARRAY[i]) && inputId != (int)KeyCode.Escape)
                    {
                        // Ignore key if its already bound to another keyboard
                        bool blockInput = false;
                        for (int j = (int)eController.Keyboard1; j <= (int)eController.Keyboard4 && !blockInput; ++j)
                        {
							if (j != (int)controllerType)
							{
							    ControllerBinding binding = m_controllerInput[j].m_controllerBinding;
							    if (binding != null)
							    {
							        for (int k = 0; k < binding.m_binding.Length && !blockInput; ++k)
							        {
							            blockInput = binding.m_binding[k] == inputId;
							        }
							    }
							}
                        }
						
						// Block the default keys of the first keyboard while it has no binding
						if (!blockInput && controllerType != eController.Keyboard1 && !GetControllerHasBinding(eController.Keyboard1))
						{
							blockInput = KEYCODES_ARRAY[i] == KeyCode.RightArrow 
									|| KEYCODES_ARRAY[i] == KeyCode.LeftArrow
									|| KEYCODES_ARRAY[i] == KeyCode.UpArrow 
									|| KEYCODES_ARRAY[i] == KeyCode.DownArrow
									|| KEYCODES_ARRAY[i] == KeyCode.Space
									|| KEYCODES_ARRAY[i] == KeyCode.X
									|| KEYCODES_ARRAY[i] == KeyCode.Z
									|| KEYCODES_ARRAY[i] == KeyCode.Return;
						}
	      
                        // Check if it can be used for binding
                        if (!blockInput)
                        {
                            bool wasPressed = Input.GetKeyDown(KEYCODES_ARRAY[i]);
                            foundInput = UpdateBindingInput(inputId, ref controllerBinding, wasPressed, ref controllerInput);
                        }
                        // The scan stops at the first held key that leaves foundInput false, so a
                        // rejected key ends the search for this frame.
                        if (!foundInput)
                        {
                            break;
                        }
                    }
                }
            }
        }
        else // Get InControl controller input
        {
            // Every control the device has is tested. A control counts as held when its value is
            // beyond ±0.65, and wasPressed means it was already beyond that last frame.
            int deviceId = ToInControlDeviceId(controllerType);
            if (!InputManager.Devices.IsIndexValid(deviceId))
            {
                return false;
            }
            InputDevice device = InputManager.Devices[deviceId];
            foreach (InputControlType controlType in ALL_INPUT_CONTROL_TYPES)
            {
                if (device.HasControl(controlType))
                {
                    float absValue = device.GetControl(controlType).Value;
                    if (absValue > 0.65f || absValue < -0.65f)
                    {
                        float lastValue = device.GetControl(controlType).LastValue;
                        bool wasPressed = (lastValue > 0.65f || lastValue < -0.65f);
						
						// InputControlType starts at 0, which conflicts with the -id/+id system used
						// as GetInputBindAxis will negate it and return -InputControlType.
						int inputId = (int)controlType;
						// For example, control type 0 pushed negative is stored as -1, and control
						// type 4 pushed positive as 5; GetInputBindIsPressed reverses this with
						// Abs minus one.
						++inputId;
						if (absValue < 0.0f)
						{
							inputId = -inputId;
						}

                        foundInput = UpdateBindingInput(inputId, ref controllerBinding, wasPressed, ref controllerInput);
                    }
                }
                // Unlike the keyboard scan, this one stops at the first accepted control.
                if (foundInput)
                {
                    break;
                }
            }
        }

        // Check if a button was updated
        ratio = Mathf.Clamp01(controllerInput.m_bindInputTime / BIND_TIME);
        // Holding the same candidate adds up time, and once the total reaches BIND_TIME the
        // candidate is stored for the current stage. On the next frame that input is already in
        // the array, so UpdateBindingInput rejects it and the timer resets; each stage needs a
        // fresh hold of a different input.
        if (foundInput)
        {
            controllerInput.m_bindInputTime += Time.deltaTime;
            if (controllerInput.m_bindInputTime >= BIND_TIME)
            {
                // Set controll binding
                controllerBinding[(int)bindOrder[controllerInput.m_bindStageId]] = controllerInput.m_bindInputPressed;

                // Check if we're done
                controllerInput.m_bindStageId += 1;
                // Finishing the last stage leaves binding mode and returns false.
                if (controllerInput.m_bindStageId >= bindOrder.Length)
                {
					controllerInput.m_binding = false;
                    return false;
                }
            }
        }
        else
        {
            // Reset
            controllerInput.m_bindInputTime = 0.0f;
            controllerInput.m_bindInputPressed = int.MinValue;
        }

        // Still binding
        return true; 
    }

    /// <summary>
    /// Accepts inputId as the candidate if it is not already in this binding, is not Escape's key
    /// code, and either matches the candidate being held or, when there is no candidate yet,
    /// wasPressed is false. For keyboards wasPressed means the key went down this frame, so a new
    /// key is accepted from its second held frame. For pads it means the control was already past
    /// the threshold last frame, so a new control is accepted on the frame it crosses.
    /// </summary>
    private bool UpdateBindingInput(int inputId, ref int[] controllerBinding, bool wasPressed, ref ControllerInput controllerInput)
	{
	    // Check if already used
	    bool blockInput = false;
		for(int i = 0; i < controllerBinding.Length; ++i)
	    {
	        if (controllerBinding[i] == inputId)
	        {
	            blockInput = true;
	            break;
	        }
	    }
		
	    // Check if not in the middle of waiting
		if (!blockInput && (controllerInput.m_bindInputPressed == int.MinValue || controllerInput.m_bindInputPressed == inputId) && (controllerInput.m_bindInputPressed != int.MinValue || !wasPressed) && inputId != (int)KeyCode.Escape)
	    {
	        controllerInput.m_bindInputPressed = inputId;
	        return true;
	    }
		  
        // Not found    
        return false;
	}
	
	/// <summary>
	/// Stores one input for the player's controller. When no binding matches the device, it first
	/// creates one and adds it to the list. Does nothing for a player without an active controller.
	/// </summary>
	private void BindInput(int playerId, eInput input, int button)
    {
        PlayerData player = SystemPlayers.GetPlayer(playerId);
		if (player == null || !player.IsActive || player.ControllerId == eController.None)
		{
			return;
		}

        // Find or create the player's bindings
        ControllerBinding binding = GetControllerBinding(player.ControllerId);

        // Create a new binding if needed
        if (binding == null)
        { 
            // Create binding
            binding = new ControllerBinding { m_controllerId = ToDeviceId(player.ControllerId), m_controllerName = GetControllerName(player.ControllerId) };

            // Add a binding entry for each active player
            m_playerInput[playerId].m_controllerBinding = binding;

            // Add binding to the list
            m_controllerBindings.Add(binding);
        }

        // Bind the input
        binding.m_binding[(int)input] = button;
    }

    /// <summary>
    /// After a load, reattaches each controller to the loaded binding that matches its current
    /// device id and name. Controllers with no match go back to default mappings.
    /// </summary>
    private void AssignControllerInputBindings()
    {
        // Add a binding entry for each active player
        for (int i = 0; i < (int)eController.Count; ++i)
        {          
            // Clear existing binding
            m_controllerInput[i].m_controllerBinding = null;

            // Find a player binding
            eController controllerType = (eController)i;
            ControllerBinding binding = GetControllerBinding(controllerType);

            // Bind the input if they have any bindings
            if (binding != null)
            {
                m_controllerInput[i].m_controllerBinding = binding;
            }
        }
    }

    /// <summary>
    /// Keyboard slots use the fixed names in KEYBOARD_DEVICE_NAMES and pads use the InControl Meta
    /// string; anything else, including a disconnected pad, gets an empty name.
    /// </summary>
    private string GetControllerName(eController controllerType)
    {
        int deviceId = ToDeviceId(controllerType);

        // Generate input device name
        if (IsKeyboard(controllerType))
        {
            return KEYBOARD_DEVICE_NAMES[deviceId];
        }
        else
        {            
            // Use a device Name
            if (InputManager.Devices.IsIndexValid(deviceId))
            {
                return InputManager.Devices[deviceId].Meta;
            }
        }
        
        // No binding name exists
        return string.Empty;
    }

    /// <summary>
    /// Matches on both id and name, so a binding follows a pad only while a device with the same
    /// Meta string sits at the same index. A keyboard slot's id can equal a pad's index, and the
    /// name comparison keeps them apart.
    /// </summary>
    private ControllerBinding GetControllerBinding(eController controllerType)
    {
        // Get name and id of this input device
        int deviceId = ToDeviceId(controllerType);

        // Invalid input device Id?
        if (deviceId == INPUT_INVALID)
        {
            return null;
        }

        string deviceName = string.Empty;
        if (IsKeyboard(controllerType))
        {
            // Cannot use a keyboard id, use the name instead
            deviceName = KEYBOARD_DEVICE_NAMES[deviceId];
        }
        else
        {            
            // Fetch controller Id from InControl
            deviceId = ToInControlDeviceId(controllerType);
            if (!InputManager.Devices.IsIndexValid(deviceId))
            {
                return null;
            }

            // Get the device name from InControl
            deviceName = InputManager.Devices[deviceId].Meta;
        }

        // Find and return binding
        return m_controllerBindings.Find(bindItem => (bindItem.m_controllerId == deviceId && bindItem.m_controllerName == deviceName));
    }


    // Bind settings

    private bool IsInputBound(ControllerInput controllerInput, eInput input)
    {
        // Unbound slots hold int.MinValue, the same value as INPUT_INVALID.
        return (controllerInput.m_controllerBinding != null && controllerInput.m_controllerBinding.m_binding[(int)input] != int.MinValue);
    }

    /// <summary>
    /// Decodes a pad binding: Abs minus one gives the InputControlType and the sign gives the
    /// direction. A positive binding is pressed at a value of at least 0.5, a negative one at -0.5
    /// or below. The binding array is read without a null check, so callers test IsInputBound
    /// first.
    /// </summary>
    private bool GetInputBindIsPressed(InputDevice device, ControllerInput controllerInput, eInput input)
    {
        int binding = controllerInput.m_controllerBinding.m_binding[(int)input];
        InputControl control = device.GetControl((InputControlType)(Mathf.Abs(binding) - 1));
        return (binding > 0) ? control.Value >= 0.5f : control.Value <= -0.5f;
    }

    /// <summary>
    /// True only on the frame the value crosses ±0.5 in the bound direction, comparing the
    /// control's last and current values.
    /// </summary>
    private bool GetInputBindWasPressed(InputDevice device, ControllerInput controllerInput, eInput input)
    {
		int binding = controllerInput.m_controllerBinding.m_binding[(int)input];
        InputControl control = device.GetControl((InputControlType)(Mathf.Abs(binding) - 1));
        if (binding < 0)
        {
            return (control.LastValue > -0.5f && control.Value <= -0.5f);
        }
        return (control.LastValue < 0.5f && control.Value >= 0.5f);
    }

    /// <summary>
    /// Keyboard bindings store the KeyCode value itself.
    /// </summary>
    private KeyCode GetInputKeyBind(ControllerInput controllerInput, eInput input)
    {
        return (KeyCode)controllerInput.m_controllerBinding.m_binding[(int)input];
    }
	
	/// <summary>
	/// Returns 0..1 for the bound half of the axis. With a negative binding, a value of -0.7 gives
	/// 0.7 and any positive value gives 0.
	/// </summary>
	private float GetInputBindAxis(InputDevice device, ControllerInput controllerInput, eInput input)
	{
		int binding = controllerInput.m_controllerBinding.m_binding[(int)input];
		InputControl control = device.GetControl((InputControlType)(Mathf.Abs(binding) - 1));
		return Mathf.Abs((binding >= 0) ? Mathf.Clamp(control.Value, 0.0f, 1.0f) : Mathf.Clamp(control.Value, -1.0f, 0.0f));
	}

    /// <summary>
    /// Moves the virtual cursor, works out the mouse player's direction and indicator, and decides
    /// whether the cursor is active. Outside the editor the OS cursor is locked and hidden, so the
    /// position comes from axis deltas. If there is no menu camera the method returns early, before
    /// the idle and activity logic, which leaves the cursor inactive for that frame.
    /// </summary>
    protected void UpdateMouseInput()
    {
        // Screen Curor
        // Check if mouse has moved
        m_mouseCursorActive = false;
		if (Cursor.lockState != CursorLockMode.Locked && !Application.isEditor)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
        Vector2 oldPos = m_mousePositionRaw;
        m_mousePositionRaw.x += Input.GetAxis(STR_MOUSEAXISX) * m_mouseSensitivity;
        m_mousePositionRaw.y += Input.GetAxis(STR_MOUSEAXISY) * m_mouseSensitivity;
        // Clamped so the virtual cursor cannot drift past the screen edges.
        m_mousePositionRaw.x = Mathf.Clamp(m_mousePositionRaw.x, 0.0f, Screen.width);
        m_mousePositionRaw.y = Mathf.Clamp(m_mousePositionRaw.y, 0.0f, Screen.height);

        // Calculate mouse position in the game world based on the camera projection (using menu camera since the mouse will always be at at the menu level)
        if (m_cameraGame == null)
        {
            m_cameraGame = SystemMain.GetCameraMain();
        }
        if (m_cameraMenu == null)
        {
            m_cameraMenu = SystemMain.GetCameraMenu();
        }
        if (m_cameraMenu == null)
        {
            return;
        }
        // The cursor sprite lives at menu level, so its world position comes from the menu camera;
        // the player direction below uses the game camera.
        m_mousePosition = m_cameraMenu.ScreenToWorldPoint(m_mousePositionRaw);

        // Compare to see if it moved
        if (!Mathf.Approximately(oldPos.x, m_mousePositionRaw.x) || !Mathf.Approximately(oldPos.y, m_mousePositionRaw.y))
        {
            // Moved, set the time
            m_mouseIdleTime = 0.0f;
        }


        // Directional Indicator And movement control
        PlayerData mousePlayer = SystemPlayers.GetPlayerWithController(eController.Mouse);
        if (mousePlayer != null && mousePlayer.GameObject != null && m_cameraGame != null && !SystemTime.Paused)
        {
            // Get player and their attack origin
            Player player = mousePlayer.GameObject.GetComponent<Player>();
            // Aim point: the player's position raised by the height of the attack spawn node.
            Vector2 attackOrigin = new Vector2(0.0f, player.GetAttackSpawnNode(-1).y);

            // Get delta and normalize the mouse position
            m_mouseDirection = (Vector2)m_cameraGame.ScreenToWorldPoint(m_mousePositionRaw) - ((Vector2)mousePlayer.GameObject.transform.position + attackOrigin);
            m_mouseDistFromPlayer = Utils.NormalizeMag(ref m_mouseDirection);

            // If they are in edge of the screen, then stop the player
            float edgeDist = Screen.width * (Utils.NormalizeScreenRatioTo1080X(m_cameraMenu, m_mouseEdgeScreenWidthMult));
            // Inside the edge band at the left or right of the screen, the distance is forced to
            // 100, far beyond the default dead-zone range, so the player keeps moving while the
            // cursor is pinned at the edge.
            if (m_mousePositionRaw.x <= edgeDist || m_mousePositionRaw.x >= Screen.width - edgeDist)
            {
                m_mouseDistFromPlayer = 100.0f;
            }

            // Mod direction based on deadzone
            if (m_mouseDistFromPlayer < m_mouseDeadZone.m_min)
            {
                // With the defaults, a distance under 8 stops the player. From 8 upward, the speed
                // factor runs from m_mouseMinRunSpeed toward 1 at the range maximum.
                m_mouseDirection = Vector2.zero;
            }
            else
            {
                m_mouseDirection *= Utils.Interpolate(m_mouseMinRunSpeed, 1.0f, m_mouseDeadZone.m_min, m_mouseDeadZone.Max, m_mouseDistFromPlayer);
            }

            // Update the indicator
            if (m_prefabMouseDirectionIndicator != null)
            {
                if (m_hideMouseDirectionIndicator)
                {
                    if (m_mouseDirectionIndicator != null)
                    {
                        m_mouseDirectionIndicator.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Inside the fade minimum the direction is also zeroed, even when the dead
                    // zone would allow movement.
                    if (m_mouseDistFromPlayer < m_mouseArrowFadeRadius.m_min)
                    {
                        // Hide arrow
                        m_mouseDirection = Vector2.zero;
                        if (m_mouseDirectionIndicator != null)
                        {
                            m_mouseDirectionIndicator.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // Create Sprite if needed
                        if (m_mouseDirectionIndicator == null && m_prefabMouseDirectionIndicator != null)
                        {
                            // The indicator is spawned once and then reused, switched on and off
                            // as needed.
                            m_mouseDirectionIndicator = m_prefabMouseDirectionIndicator.Spawn().GetComponent<exSprite>();
                        }

                        // Set properties
                        if (m_mouseDirectionIndicator != null)
                        {
                            m_mouseDirectionIndicator.gameObject.SetActive(true);
                            m_mouseDirectionIndicator.transform.position = ((Vector2)mousePlayer.GameObject.transform.position + attackOrigin).WithZ(0.0f);
                            m_mouseDirectionIndicator.transform.rotation = m_mouseDirection.GetDirectionRotation();
                            // Alpha interpolates from 0 to 1 across the fade range, by distance
                            // from the player.
                            m_mouseDirectionIndicator.color = m_mouseDirectionIndicator.color.WithAlpha(Utils.Interpolate(0.0f, 1.0f, m_mouseArrowFadeRadius.m_min, m_mouseArrowFadeRadius.Max, m_mouseDistFromPlayer));
                        }
                    }
                }
            }

            // Mouse is active since the player is bound to it
            m_mouseIdleTime = 0.0f;

            // Make sure the mouse is locked and confined
			if (Cursor.lockState != CursorLockMode.Locked)
			{
				// The idle time was just reset because a bound mouse player keeps the cursor
				// active. The cursor is also locked here on every frame, including in the editor,
				// where the lock at the top of the method is skipped.
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}
			
        }
        else // No player bound
        {
            // Without a mouse player the direction is cleared and idle time accumulates.
            m_mouseDirection.Set(0, 0);
            m_mouseIdleTime += Time.deltaTime;

            // Deactivate indicator
            if (m_mouseDirectionIndicator != null)
            {
                m_mouseDirectionIndicator.gameObject.SetActive(false);
            }
        }

        // Check if we should hide mouse
        m_mouseCursorActive = m_mouseIdleTime < MOUSE_IDLE_TIME;
        // For example, after 1.5 s with no movement and no mouse player, the cursor hides.
        if (m_mouseCursorActive)
        {
            // Create it
            if (m_mouseCursor == null && m_prefabMouseCursor != null)
            {
                m_mouseCursor = m_prefabMouseCursor.Spawn(m_mousePosition, Quaternion.identity);
            }

            // Update input position
            if (m_mouseCursor != null)
            {
                // Placed one unit beyond the menu camera's near plane so that it is drawn.
                m_mouseCursor.transform.position = m_mousePosition.WithZ(m_cameraMenu.transform.position.z + m_cameraMenu.nearClipPlane + 1.0f);
            }
        }

        // Update cursor active state
        if (m_mouseCursor != null)
        {
            m_mouseCursor.SetActive(m_mouseCursorActive);
        }

        // Reset timer on click
        if (!m_mouseCursorActive && Input.GetMouseButtonDown(0))
        {
            // A click on a hidden cursor only restarts the timer, so the cursor appears next
            // frame. The Mouse controller is read only while the cursor is active, so the click
            // itself is not reported as input.
            m_mouseIdleTime = 0.0f;
        }
    }

    /// <summary>
    /// Centres the virtual cursor, clears the direction, hides the cursor and sets the idle time to
    /// its limit, so the cursor stays hidden until the mouse moves.
    /// </summary>
    protected void ResetMouse()
    {
        // Always reset this
        if (m_mouseCursor != null)
        {
            m_mouseCursor.SetActive(false);
        }

        // Reset position
        m_mousePositionRaw.Set(Screen.width * 0.5f, Screen.height * 0.5f);
        m_mousePosition.Set(0.0f, 0.0f);

        // Reset direction
        m_mouseDirection.Set(0.0f, 0.0f);
        m_mouseDistFromPlayer = 0.0f;

        // Reset idle time
        m_mouseIdleTime = MOUSE_IDLE_TIME;
    }

    /// <summary>
    /// Only forwards to UpdateInternal, which derived classes can override.
    /// </summary>
    private void Update()
    {
        // Call the virtual function
		UpdateInternal();
    }
	
	/// <summary>
	/// Order matters. The mouse updates first, so the Mouse controller branch sees this frame's
	/// m_mouseCursorActive and m_mouseDirection, and vibration runs next. The combined masks are
	/// cleared before any controller ORs into them, and player slots are assigned last, after every
	/// controller is current.
	/// </summary>
	protected virtual void UpdateInternal()
	{
		// Update mouse
		if (Constants.Platform == ePlatform.PC || Application.isEditor)
		{
        	UpdateMouseInput();
		}

		// Update vibration
		UpdateVibration();

        // Get controller input, reset them in use
        m_input.Clear();
        m_inputDown.Clear();
        m_inputUp.Clear();
        for (int i = 0; i < (int)eController.Count; ++i)
        {
            eController controllerType = (eController)i;
			
            ControllerInput controllerInput = m_controllerInput[i];
            // Idle time grows every frame and is zeroed by UpdateSingleInput whenever something is
            // held, so a controller skipped this frame keeps growing.
            controllerInput.m_idleTime += Time.deltaTime;
						
            if (IsKeyboard((eController)i))
            {
                // Keyboard input
                if (Constants.Platform == ePlatform.PC || Application.isEditor)
                {
                    // Keyboard1 is always read, other slots only on a shared keyboard. Escape
                    // always adds to Alt, and Return is Start only for Keyboard1. The axes are
                    // right minus left and up minus down, so opposite keys cancel out.
                    if (controllerType == eController.Keyboard1 || m_sharedKeyboard)
                    {
                        UpdateSingleInput(ref controllerInput,
								GetKeyInput(controllerInput, controllerType, eInput.Action, KeyCode.X, KeyCode.Space),
								Input.GetKey(KeyCode.Escape) || GetKeyInput(controllerInput, controllerType, eInput.Alt, KeyCode.Z),
								(controllerType == eController.Keyboard1) ? Input.GetKey(KeyCode.Return) : false,
								GetKeyInputDown(controllerInput, controllerType, eInput.Action, KeyCode.X, KeyCode.Space),
								Input.GetKeyDown(KeyCode.Escape) || GetKeyInputDown(controllerInput, controllerType, eInput.Alt, KeyCode.Z),
								(controllerType == eController.Keyboard1) ? Input.GetKeyDown(KeyCode.Return) : false,
								(GetKeyInput(controllerInput, controllerType, eInput.Right, KeyCode.RightArrow) ? 1.0f : 0.0f) - (GetKeyInput(controllerInput, controllerType, eInput.Left, KeyCode.LeftArrow) ? 1.0f : 0.0f),
								(GetKeyInput(controllerInput, controllerType, eInput.Up, KeyCode.UpArrow) ? 1.0f : 0.0f) - (GetKeyInput(controllerInput, controllerType, eInput.Down, KeyCode.DownArrow) ? 1.0f : 0.0f));                     
                    }
                }
            }
            else if (i == (int)eController.Mouse)
            {
                if (Constants.Platform == ePlatform.PC || Application.isEditor)
                {
                    // While the cursor is inactive the Mouse controller is not updated, so its
                    // ControllerInput keeps last frame's bits but adds nothing to the combined
                    // masks.
                    if (m_mouseCursorActive)
                    {
                        UpdateSingleInput(ref controllerInput,
                            Input.GetMouseButton(0),
                            Input.GetMouseButton(1),
                            Input.GetMouseButton(2),
                            Input.GetMouseButtonDown(0),
                            Input.GetMouseButtonDown(1),
                            Input.GetMouseButtonDown(2),
                            m_mouseDirection.x,
                            m_mouseDirection.y);
                    }
                }
            }
            else
            {
				// Get device
				int deviceId = i;
				// The InControl device list is indexed by the eController value, as in
				// ToInControlDeviceId.
				if (InputManager.Devices.IsIndexValid(deviceId))
				{
	                InputDevice device = InputManager.Devices[deviceId];
	                if (device != null)
	                {
	                    // Use combinations or default settings for Pause/Escape - We check for both in case the button
	                    // is rebound the player still needs a way to pause
	                    bool start = false;
	                    bool startDown = false;
	                    // Start comes from the binding if one is set. An unrecognised device
	                    // without one treats any button press as Start, and a known device uses
	                    // its Command control when present, otherwise Action4.
	                    if (IsInputBound(controllerInput, eInput.Start))
	                    {
	                        start = GetInputBindIsPressed(device, controllerInput, eInput.Start);
	                        startDown = GetInputBindWasPressed(device, controllerInput, eInput.Start);
	                    }
						else if (!IsDeviceKnown(device))
						{
							startDown = GetAnyButtonWasPressed(device);
							start = startDown;
						}
	                    else
	                    {
	                        if (device.GetControl(InputControlType.Command) != InputControl.Null)
	                        {					
	                            start = device.GetControl(InputControlType.Command).IsPressed;
	                            startDown = device.GetControl(InputControlType.Command).WasPressed;
	                        }
	                        else
	                        {
	                            start = device.Action4.IsPressed;
	                            startDown = device.Action4.WasPressed;
	                        }
	                    }

						// Get direction input
						Vector2 direction = (Vector2)device.Direction;
						// Bound directions replace the device's Direction only when all four are
						// bound; a partial set is ignored. Either way the result then goes through
						// AdjustForDeadZone.
						if (IsInputBound(controllerInput, eInput.Left) 
								&& IsInputBound(controllerInput, eInput.Right)
								&& IsInputBound(controllerInput, eInput.Up)
								&& IsInputBound(controllerInput, eInput.Down))
					    {
					        direction.Set(GetInputBindAxis(device, controllerInput, eInput.Right) - GetInputBindAxis(device, controllerInput, eInput.Left),
					                      GetInputBindAxis(device, controllerInput, eInput.Up) - GetInputBindAxis(device, controllerInput, eInput.Down));
					    }
						
						// Fix for deadzones
						direction = AdjustForDeadZone(direction);
						
	                    // Action and Alt use their bound controls when bound, and otherwise
	                    // Action1 and Action2.
	                    UpdateSingleInput(ref controllerInput,
	                                      IsInputBound(controllerInput, eInput.Action) ? GetInputBindIsPressed(device, controllerInput, eInput.Action) : device.Action1.IsPressed,
	                                      IsInputBound(controllerInput, eInput.Alt) ? GetInputBindIsPressed(device, controllerInput, eInput.Alt) : device.Action2.IsPressed,
	                                      start,
	                                      IsInputBound(controllerInput, eInput.Action) ? GetInputBindWasPressed(device, controllerInput, eInput.Action) : device.Action1.WasPressed,
	                                      IsInputBound(controllerInput, eInput.Alt) ? GetInputBindWasPressed(device, controllerInput, eInput.Alt) : device.Action2.WasPressed,
	                                      startDown,
											direction.x,
											direction.y);
	                }					
				}
				else
				{
					// Device is gone, release any held state
					UpdateSingleInput(ref controllerInput, false, false, false, false, false, false, 0.0f, 0.0f);
				}
            }

            // If it is the first frame since we load a level clear all down input
            // We do this so ui interactions can be based on Up presses instead of 'Down'
            if (m_firstFrameAfterLoad)
            {
                controllerInput.m_inputDown.Clear();
                controllerInput.m_inputUp.Clear();
            }
        }

        // Assign Player Inputs
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            // Player slots are refreshed every frame, so a change of controller takes effect on
            // the next update. Players without an active controller get the shared empty input,
            // whose masks this update never writes.
            PlayerData player = SystemPlayers.GetPlayer(i);
            if (player != null)
            {
                if (player.IsActive && player.ControllerId != eController.None)
                {
                    m_playerInput[i] = m_controllerInput[(int)player.ControllerId];
                }
                else
                {
                    m_playerInput[i] = NULL_CONTROLLER_INPUT;
                }
            }
            else
            {
                m_playerInput[i] = NULL_CONTROLLER_INPUT;
            }
        }

        // if it is the first frame since we load a level clear all down input
        // We do this so ui interactions can be based on Up presses instead of 'Down'
        if (m_firstFrameAfterLoad)
        {
            // Cleared only after every controller has run, so nothing pressed on the first frame
            // after a load reaches the combined masks.
            m_inputDown.Clear();
            m_inputUp.Clear();
            m_firstFrameAfterLoad = false;
        }
	}
	
	/// <summary>
	/// Rebuilds one controller's masks from raw values and ORs them into the combined masks. Up is
	/// the previous held set minus the current one, so releasing Action after holding it sets
	/// Action in m_inputUp for that one frame. A direction counts as held beyond ±0.5 on its axis,
	/// and its Down bit follows the auto-repeat timer below.
	/// </summary>
	protected void UpdateSingleInput(ref ControllerInput input, bool action, bool back, bool start, bool actionDown, bool backDown, bool startDown, float inputX, float inputY)
	{
        input.m_inputUp.Value = input.m_input.Value;
        input.m_inputDown.Clear();
        input.m_input.Clear();

        if (actionDown)
		{
			input.m_inputDown.SetAt((int)eInput.Action);
		}
		if (backDown)
		{
			input.m_inputDown.SetAt((int)eInput.Alt);
		}
		if (startDown)
		{
			input.m_inputDown.SetAt((int)eInput.Start);
		}
		if (action)
		{
			input.m_input.SetAt((int)eInput.Action);
		}
		if (back)
		{
			input.m_input.SetAt((int)eInput.Alt);
		}
		if (start)
		{
			input.m_input.SetAt((int)eInput.Start);
		}
		
		// Axes are clamped to unit length, so (1, 1) from two keys becomes about (0.707, 0.707);
		// the direction bits below use the unclamped values.
		input.m_axes.Set(inputX, inputY);
        if (input.m_axes.sqrMagnitude > 1.0f)
        {
            input.m_axes.Normalize();
        }

        if (inputX < -0.5f)
        {
			input.m_inputDown.SetAt((int)eInput.Left);
			input.m_input.SetAt((int)eInput.Left);
        }
        if (inputX > 0.5f)
        {
			input.m_inputDown.SetAt((int)eInput.Right);
			input.m_input.SetAt((int)eInput.Right);
        }
        if (inputY > 0.5f)
        {
			input.m_inputDown.SetAt((int)eInput.Up);
			input.m_input.SetAt((int)eInput.Up);
        }
        if (inputY < -0.5f)
        {
			input.m_inputDown.SetAt((int)eInput.Down);
			input.m_input.SetAt((int)eInput.Down);
        }

        // With no direction held the repeat timer resets, so the next direction press fires Down
        // at once.
        if (!input.m_inputDown.IsSet((int)eInput.Left)
                && !input.m_inputDown.IsSet((int)eInput.Right)
                && !input.m_inputDown.IsSet((int)eInput.Up)
                && !input.m_inputDown.IsSet((int)eInput.Down))
        {
            input.m_changeTimer = 0.0f;
            input.m_changeTime = DIRECTION_BUTTON_CHANGE_TIME;
        }
        else
        {
            // While a direction is held, Down fires at once, then after 0.2 s, then 0.18, 0.162
            // and so on, each interval 0.9 times the one before but never below 0.1 s. Frames in
            // between clear the direction Down bits.
            input.m_changeTimer -= Time.deltaTime;
            if (input.m_changeTimer <= 0.0f)
            {
                input.m_changeTimer = input.m_changeTime;
                input.m_changeTime *= DIRECTION_BUTTON_CHANGE_TIME_MULT;
                input.m_changeTime = Mathf.Max(DIRECTION_BUTTON_CHANGE_TIME_MIN, input.m_changeTime);
            }
            else
            {
                input.m_inputDown.UnsetAt((int)eInput.Left);
                input.m_inputDown.UnsetAt((int)eInput.Right);
                input.m_inputDown.UnsetAt((int)eInput.Up);
                input.m_inputDown.UnsetAt((int)eInput.Down);
            }
        }
		
		// Inputs held last frame but not this frame.
		input.m_inputUp.Value = input.m_inputUp.Value & ~input.m_input.Value;
        m_inputDown.Value |= input.m_inputDown.Value;
        m_input.Value |= input.m_input.Value;
        m_inputUp.Value |= input.m_inputUp.Value;

		// Any held input counts as activity; axis values below the 0.5 direction threshold do not.
		if (input.m_input.Value != 0)
		{
			input.m_idleTime = 0.0f;
		}
	}


    //// Vibration System ////
	// Static Functions
    private static void AddActiveControllerVibration(eController controllerId, float duration, float largeMotorStrength, float smallMotorStrength)
    {
		// Check if the controller is being used
		if (!SystemUsers.Get.GetControllerAssigned(controllerId))
		{
			// A controller that no user holds gets no vibration entry.
			return;
		}
		
		// Check for vibration enabled
		if (m_instance.m_vibrationEnabled)
        {
			// Each request is a separate entry. Repeated calls stack entries, whose strengths
			// combine by maximum in GetVibrationAmounts.
			ControllerVibration vibration = new ControllerVibration();
			vibration.m_targetController = controllerId;
			vibration.m_timeRemaining = duration;
			vibration.m_largeMotorStrength = largeMotorStrength;
			vibration.m_smallMotorStrength = smallMotorStrength;
			m_instance.m_activeControllerVibrations.Add(vibration);
		}
	}
    
	// Update Vibration
	private void UpdateVibration()
	{
		// Update current vibrations and remove completed
		foreach (ControllerVibration vibration in m_activeControllerVibrations)
    	{
			// Entries age by frame time and are removed at or below zero, so an entry with zero
			// duration is removed before it is ever applied.
			vibration.m_timeRemaining -= Time.deltaTime;
		}
		m_activeControllerVibrations.RemoveAll(x => x.m_timeRemaining <= 0.0f);
		
		// Apply to each controller
		foreach(eController controllerId in Enum.GetValues(typeof(eController)))
		{
			// Every other controller is queried, keyboards included, but Vibrate ignores anything
			// that is not a connected pad. A controller with no entries is sent zero, which stops
			// any earlier vibration.
			if (controllerId == eController.None || controllerId == eController.Count)
			{
				continue;
			}
			
			// Get max vibration strength
			float largeMotorStrength = 0.0f;
			float smallMotorStrength = 0.0f;
			GetVibrationAmounts(controllerId, ref largeMotorStrength, ref smallMotorStrength); 
			
			// Vibrate controller
			Vibrate(controllerId, largeMotorStrength, smallMotorStrength);
		}
	}
	
	/// <summary>
	/// Rescales stick magnitude between the two dead-zone thresholds and keeps the direction. With
	/// the defaults 0.2 and 0.9, a magnitude of 0.55 becomes 0.5, anything at or below 0.2 becomes
	/// 0, and anything at or above 0.9 becomes 1.
	/// </summary>
	protected Vector2 AdjustForDeadZone(Vector2 input)
	{
		// Get normalized distance
		float distance = Utils.NormalizeMag(ref input);
		distance = Mathf.Clamp(distance, -1.0f, 1.0f); // Fix any odd results (occured with mapped controllers)
		
		// Remap based on dead zones
		distance = Mathf.InverseLerp(m_deadZoneLower, m_deadZoneUpper, Mathf.Abs(distance));
		return input * distance;
	}
	
    // Functions
    protected static int ToInControlDeviceId(eController id)
    {
        // Only Controller1 to Controller4 map to a device index, which is the enum value itself.
        if (id < eController.Controller1 || id > eController.Controller4)
        {
            return INPUT_INVALID;
        }
        return (int)id;
    }

    protected static int ToKeyboardDeviceId(eController id)
    {
        // Keyboard slots map to 0 to 3, so Keyboard3 gives 2.
        if (id < eController.Keyboard1 || id > eController.Keyboard4)
        {
            return INPUT_INVALID;
        }
        return ((int)id - (int)eController.Keyboard1);
    }
	
	/// <summary>
	/// Combines both mappings: pads give their enum value, keyboards 0 to 3, everything else
	/// INPUT_INVALID.
	/// </summary>
	protected static int ToDeviceId(eController controllerType)
	{
		if (controllerType >= eController.Controller1 && controllerType <= eController.Controller4)
		{
			return (int)controllerType;
		}
		if (controllerType >= eController.Keyboard1 && controllerType <= eController.Keyboard4)
		{
			return (int)controllerType - (int)eController.Keyboard1;
		}
		return INPUT_INVALID;
	}
	
	#region Version System
    /// <summary>
    /// Writes SAVE_VERSION when saving. When loading, it starts from -1 and succeeds only if the
    /// synced version is at least SAVE_VERSION_REQUIRED.
    /// </summary>
    protected bool SyncVersion(SaveHelper save)
    {
        int version = (save.GetLoading()) ? -1 : SAVE_VERSION;
        save.Sync("input.ver", ref version);
        return !save.GetLoading() || version >= SAVE_VERSION_REQUIRED;
    }
    #endregion


    #region ISaveable Impl

	/// <summary>
	/// One code path serves saving and loading. It syncs the count, then each binding's name, id,
	/// smoothing flag and binding array under input.bind. plus its index, then the shared-keyboard
	/// and vibration flags. A load replaces the whole list and reattaches the bindings to the
	/// connected controllers; a version mismatch leaves everything unchanged.
	/// </summary>
	public virtual void Sync(SaveHelper save)
	{
	    // Check version
	    if (!SyncVersion(save))
	    {
	        Debug.LogWarning("Save/Load failed - Old Version");
	        return;
	    }

	    // Load the bindings
	    int bindCount = m_controllerBindings.Count;
	    save.Sync("input.bind", ref bindCount);

        // Make sure to clear the read-array if needed to include ones added/loaded in the loop
        if (save.GetLoading())
        {
            // On load the count comes from the save, so the list is emptied and rebuilt with
            // exactly that many new entries.
            m_controllerBindings.Clear();
        }

        // Load/save controller binding
        for (int i = 0; i < bindCount; ++i)
	    {
	        ControllerBinding bind = (save.GetLoading()) ? new ControllerBinding() : m_controllerBindings[i];

            // Add to list of not saving
            if (save.GetLoading())
            {
                m_controllerBindings.Add(bind);
            }

            // Load/Save
            string prefix = "input.bind." + i + ".";
	        save.Sync(prefix + "name", ref bind.m_controllerName);
	        save.Sync(prefix + "id", ref bind.m_controllerId);
			save.Sync(prefix + "smooth", ref bind.m_angleSmoothing);
	        save.Sync(prefix + "bind", ref bind.m_binding);
	    }
		
		// Load the shared keyboard flag
		save.Sync("input.sharekbd", ref m_sharedKeyboard);
        save.Sync("input.vib", ref m_vibrationEnabled);

		// Assign the bindings to the player
		if (save.GetLoading())
		{
	        AssignControllerInputBindings();
		}
	}

    /// <summary>
    /// Nothing to do after a save or load.
    /// </summary>
    public void PostSync(bool saved)
    {
    }

    /// <summary>
    /// A bound key wins. Without a binding, slots 2 to 4 of a shared keyboard read nothing, and in
    /// every other case any of the given default keys counts. GetKeyInputDown applies the same
    /// rules to the press frame.
    /// </summary>
    private bool GetKeyInput(ControllerInput input, eController controllerType, eInput inputType, params KeyCode[] codes)
    {
        // Check bindings first
        if (IsInputBound(input, inputType))
        {
            return Input.GetKey(GetInputKeyBind(input, inputType));
        }
        // Check for controller blocking and return false
        else if (m_sharedKeyboard && controllerType != eController.Keyboard1)
        {
            return false;
        }
        else
        {
            // Check generic codes
            for (int i = 0, endI = codes.Length; i < endI; ++i)
            {
                if (Input.GetKey(codes[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }
	
    private bool GetKeyInputDown(ControllerInput input, eController controllerType, eInput inputType, params KeyCode[] codes)
    {
        // Check bindings first
        if (IsInputBound(input, inputType))
        {
            return Input.GetKeyDown(GetInputKeyBind(input, inputType));
        }
        // Check for controller blocking and return false
        else if (m_sharedKeyboard && controllerType != eController.Keyboard1)
        {
            return false;
        }
        else
        {
            // Check generic codes
            for (int i = 0, endI = codes.Length; i < endI; ++i)
            {
                if (Input.GetKeyDown(codes[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }
	
    /// <summary>
    /// A device is known when InControl has a profile for it and its name is not in
    /// FORCED_CONTROLLER_BINDING_NAMES; names are matched exactly, trailing spaces included.
    /// </summary>
    private bool IsDeviceKnown(InputDevice device)
    {
        if (device.IsKnown && !Array.Exists(FORCED_CONTROLLER_BINDING_NAMES, item => (item == device.Name)))
        {
            return true;
        }
        return false;
    }
	
    /// <summary>
    /// InControl's AnyButtonWasPressed, plus triggers, bumpers, stick clicks and the touch pad
    /// button, each checked only if the device has that control.
    /// </summary>
    private static bool GetAnyButtonWasPressed(InputDevice device)
    {
        bool anyButtonPressed = device.AnyButtonWasPressed;
        if (!anyButtonPressed)
        {
            for (int i = 0; i < INCONTROL_ANY_INPUT_EXTRA_IDS_ARRAY.Length; ++i)
            {
                if (device.HasControl(INCONTROL_ANY_INPUT_EXTRA_IDS_ARRAY[i]) && device.GetControl(INCONTROL_ANY_INPUT_EXTRA_IDS_ARRAY[i]).WasPressed)
                {
                    anyButtonPressed = true;
                    break;
                }
            }
        }
        return anyButtonPressed;
    }


    #endregion

    #region Virtual IShutdown

	/// <summary>
	/// Cabinet mode is always off in this class.
	/// </summary>
	protected virtual bool GetCabinetModeImpl()
	{
		return false;	
	}

    #region Constants

    /// <summary>
    /// Auto-repeat timing for direction Down events, in seconds; see UpdateSingleInput.
    /// </summary>
    private static readonly float DIRECTION_BUTTON_CHANGE_TIME      = 0.2f;
    private static readonly float DIRECTION_BUTTON_CHANGE_TIME_MULT = 0.9f;
    private static readonly float DIRECTION_BUTTON_CHANGE_TIME_MIN  = 0.1f;

    /// <summary>
    /// Seconds an input must be held during binding before it is stored.
    /// </summary>
    protected static readonly float BIND_TIME = 0.5f;

    /// <summary>
    /// Unity input axis names read for the raw mouse deltas.
    /// </summary>
    private static readonly string STR_MOUSEAXISX = "mouse x";
    private static readonly string STR_MOUSEAXISY = "mouse y";

    /// <summary>
    /// Used as ControllerBinding.m_controllerName for keyboard slots 0 to 3.
    /// </summary>
    private static readonly string[] KEYBOARD_DEVICE_NAMES = { "k1", "k2", "k3", "k4" };

    /// <summary>
    /// Seconds without mouse movement or a mouse player before the cursor hides.
    /// </summary>
    private static readonly float MOUSE_IDLE_TIME = 1.5f;

    // Old + New binding text
    private static readonly string[] INPUT_BIND_STRINGS_NARROW = { 
        "left", 
        "right", 
        "up", 
        "down", 
        "button A\n(attack\n/accept)", 
        "button B\n(special\n/back)", 
        "button C\n(start\n/pause)" 
    };
    /// <summary>
    /// Wide prompt text, indexed by eInput value like the narrow table above.
    /// </summary>
    private static readonly string[] INPUT_BIND_STRINGS = {
        "left",
        "right",
        "up",
        "down", 
        "button A\n(attack/accept)",
        "button B\n(special/back)", 
        "button C\n(start/pause)" 
    };

    // New binding order
    private static readonly eInput[] INPUT_BIND_ORDER = { 
        eInput.Left, 
        eInput.Right, 
        eInput.Up, 
        eInput.Down, 
        eInput.Action, 
        eInput.Alt, 
        eInput.Start 
    };

    /// <summary>
    /// Keyboard order stops before Start.
    /// </summary>
    private static readonly eInput[] INPUT_BIND_ORDER_KEYBOARD = { 
        eInput.Left, 
        eInput.Right, 
        eInput.Up, 
        eInput.Down, 
        eInput.Action, 
        eInput.Alt 
    };

    // Input ids
    protected static readonly KeyCode[] KEYCODES_ARRAY       = (KeyCode[])Enum.GetValues(typeof(KeyCode));
    /// <summary>
    /// The lower of the first mouse key code and the first joystick key code; keyboard scans stop
    /// there.
    /// </summary>
    protected static readonly int KEYCODE_MAX_VALID = Mathf.Min((int)KeyCode.Mouse0, (int)KeyCode.JoystickButton0);

    #endregion

    #region AnyButtonWasPressed Search Functions

    /// <summary>
    /// Devices with these names count as unknown even with an InControl profile, so they ask for a
    /// binding, and until they have one any button acts as Start.
    /// </summary>
    private static readonly String[] FORCED_CONTROLLER_BINDING_NAMES = {
		"Generic Controller", 
		"Generic USB Joystick ",
		"USB Gamepad ",
		"GameCube Controller",
		"Hama Black Force Controller",
		"Level Up Black Hawk Controller",
		"Nexus Player Controller",
		"NexusPlayerWinProfile",
        "SteelSeries Free" };

    /// <summary>
    /// Controls checked in addition to AnyButtonWasPressed when looking for any press.
    /// </summary>
    protected static readonly InputControlType[] INCONTROL_ANY_INPUT_EXTRA_IDS_ARRAY = new InputControlType[]
    {
        InputControlType.LeftTrigger,
        InputControlType.RightTrigger,
	    InputControlType.LeftBumper,
	    InputControlType.RightBumper,
	    InputControlType.LeftStickButton,
	    InputControlType.RightStickButton,
	    InputControlType.TouchPadButton
    };

    #endregion

    /// <summary>
    /// Shared placeholder for players without a controller; all such players refer to this one
    /// object.
    /// </summary>
    protected static readonly ControllerInput NULL_CONTROLLER_INPUT = new ControllerInput();
    /// <summary>
    /// Marks unbound binding slots and invalid device ids, and is also the candidate value meaning
    /// no input is held in binding mode.
    /// </summary>
    protected static readonly int INPUT_INVALID = int.MinValue; 

    /// <summary>
    /// Every InControl control type, scanned while binding a pad.
    /// </summary>
    protected static readonly InputControlType[] ALL_INPUT_CONTROL_TYPES = (InputControlType[])Enum.GetValues(typeof(InputControlType));

    #endregion
}
