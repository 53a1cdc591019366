/*
 * Debug hub kept across scene loads. Debugging switches on in Awake for debug builds, or at
 * runtime when the key sequence is typed while Tab is held; switching on registers three built-in
 * menu actions and allocates the log buffers. Other code registers named actions with
 * AddDebugItem, and Tab plus the back-quote key opens a modal menu with RESUME followed by those
 * actions sorted by type and name. A chosen entry is mapped back to its action by position. Log
 * and LogDebugData feed an overlay drawn at the bottom of the screen. Most entry points do nothing
 * while debugging is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class SystemDebug : Singleton<SystemDebug>
{
    // Debug items.
    [Header("Debug items")]
    public Boss m_testBoss;
    public List<Player> m_monsterList;
    public List<Powerup> m_powerupList;
    public List<Powerup> m_powerupStartList;
    public List<Weapon> m_weaponList;
    public GameObject m_specialAttackOverride;
    public Weapon m_weaponOverride;
    public Status m_weaponStatus;
    public Status m_weaponSelfStatus;
    public bool m_weaponStrong;
    public bool m_weaponWeak;
    public bool m_weaponFast;
    public bool m_weaponSlow;
    public bool m_printDPS;
    public int m_weaponCombo = -1;
    public float m_weaponStatusCritChance = -1.0f;

    // Challenge mode
    [Header("Challenge Mode")]
    public bool m_debugChallengeMode;
    public Player m_debugChallengeModePlayer;
    public bool m_challengeModeHidePassedFeature = true;

    // Tutorial mode
    [Header("Tutorial Mode")]
    public bool        m_debugTutorialMode;
    [Tooltip("Sequence name, eg SequenceMagicIntro")]
    public string      m_startAtTutorialSequence;

    // Hero battle
    [Header("Hero Battle")]
    public bool              m_debugHeroBattle;
    public HeroBattleScene   m_debugHeroBattleOverride;

    // Achievements
    [Header("Achievements")]
    [Tooltip("When enabled, doesn't require min 3 players and normal/hard bots to unlock achievements")]
    public bool m_achievementPlayerReqDisabled;


    public enum eAchievementPopup
    {
        Disabled,
        FirstTimeOnly,
        Always
    }
    public eAchievementPopup m_achievementUnlockPopup;

    // Others.
    [SerializeField]
    [Header("Other")]
    private MenuDebug        m_prefabDebugMenu;
    /// <summary>
    /// Starts false and is set only in OnDebuggingEnabled; no shown code clears it.
    /// </summary>
    private bool             m_enabled;
    private MenuTextMenu     m_menu;
    private bool             m_soakTest;
    private bool             m_soakTestInfinite;
    /// <summary>
    /// Position in DEBUG_KEY_CODES of the next key expected in the unlock sequence.
    /// </summary>
    private int              m_debugKeyStage;
    private List<string>     m_log;
    private Vector2          m_scrollPos = Vector2.zero;
    /// <summary>
    /// Ten overlay slots written by LogDebugData; null until OnDebuggingEnabled runs.
    /// </summary>
    private string[]         m_debugStrings;
    /// <summary>
    /// Set by Log and LogDebugData and never cleared, so once any data arrives the overlay keeps
    /// drawing.
    /// </summary>
    private bool             m_hasDebugData;
    private List<Action>     m_actionsOnDataChange = new List<Action>();

    private static readonly string                  MSG_ITEM_ACTIONED = "MsgItemActioned";
    /// <summary>
    /// Eleven keys that must be pressed in this order, one key press per step, while Tab is held.
    /// </summary>
    private static readonly KeyCode[]               DEBUG_KEY_CODES = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow,
                                                                        KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
                                                                        KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B,
                                                                        KeyCode.A, KeyCode.Return };
    private List<DebugMenuItem>   m_menuItems = new List<DebugMenuItem>();

    /// <summary>
    /// Reports false when no instance exists instead of throwing.
    /// </summary>
    public static bool Enabled
    {
        get
        {
            if (m_instance != null)
                return m_instance.m_enabled;
            return false;
        }
    }

    /// <summary>
    /// Returns true whatever the debug state.
    /// </summary>
    public static bool ErrorsEnabled
    {
        get
        {
            return true;
        }
    }

    public static bool GetSoakTest()
    {
        if(HasInstance())
            return m_instance.m_soakTest;
        return false;
    }

    public static bool GetSoakTestInfinite()
    {
        if (HasInstance())
            return m_instance.m_soakTestInfinite;
        return false;
    }

    // The registered callback is run when a new piece of debug info is added or removed.
    public void RegisterChangeCallback( Action callback )
    {
        // A callback registered while debugging is off is dropped, not queued for later.
        if( !m_enabled )
            return;

        m_actionsOnDataChange.Add( callback );
    }

    public void UnregisterChangeCallback( UnityEngine.Object obj )
    {
        if( !m_enabled )
            return;

        // Matches on each delegate's Target, so every callback bound to methods of that object is
        // removed, however many there are.
        m_actionsOnDataChange.RemoveAll( (toRemove) => toRemove.Target as UnityEngine.Object == obj );
    }

    // Show debug menu.
    public void ShowDebugMenu()
    {
        if (m_enabled == false)
            return;

        // Modal menu.
        GameObject obj = Singleton<SystemMenu>.Get.ShowModalPopup(m_prefabDebugMenu.CreateInstance());
        if (obj != null)
        {
            m_menu = obj.GetComponent<MenuTextMenu>();
            // Makes this object the menu's owner, so the item messages can reach the MsgResume and
            // MsgItemActioned handlers below.
            m_menu.SetOwner(gameObject);

            // Sort the debug items by type and name.
            m_menuItems.Sort(CompareDebugMenuItems);

            // Add resume item.
            m_menu.AddItem(new MenuTextMenuItemData
            {
                m_text = "RESUME",
                m_message = "MsgResume",
                m_enabled = true,
                m_prefabMenuItem = null
            });

            // Add debug menu items.
            foreach(DebugMenuItem item in m_menuItems)
            {
                // Every debug entry sends the same message. MsgItemActioned finds the action by
                // the selected position, so the items must be added in the same sorted order as
                // m_menuItems, right after RESUME.
                m_menu.AddItem(new MenuTextMenuItemData
                {
                    m_text = item.m_name,
                    m_message = MSG_ITEM_ACTIONED,
                    m_enabled = true,
                    m_prefabMenuItem = null
                });
            }
        }
    }

    /// <summary>
    /// Orders by type first, then by name. For example, ("Mode", "Toggle Single Boss Attempt")
    /// comes before ("Test", "Soak Test"), and the two "Test" items are ordered by name.
    /// </summary>
    private static int CompareDebugMenuItems( DebugMenuItem a, DebugMenuItem b )
    {
        int result = a.m_type.CompareTo( b.m_type );
        if( result == 0 )
            return a.m_name.CompareTo( b.m_name );

        return result;
    }

    public static void AddDebugItem( string type, string name, Action action )
    {
        // Silently ignored with no instance or with debugging off, so items added before debugging
        // is enabled are lost. Duplicate names are allowed.
        if( !Singleton<SystemDebug>.HasInstance() || !Singleton<SystemDebug>.m_instance.m_enabled )
            return;

        Singleton<SystemDebug>.m_instance.m_menuItems.Add( new DebugMenuItem()
        {
            m_type = type,
            m_name = name,
            m_action = action
        } );
    }

    public static void RemoveDebugItem( string name )
    {
        if( !Singleton<SystemDebug>.HasInstance() || !Singleton<SystemDebug>.m_instance.m_enabled )
            return;

        // Removes every item with that exact name, not just the first.
        Singleton<SystemDebug>.m_instance.m_menuItems.RemoveAll( (DebugMenuItem item)=>item.m_name == name );
    }

    // Init.
    private void Awake()
    {
        SetSingleton();

        DontDestroyOnLoad(this);

        // Debug.isDebugBuild is true in the editor and development builds, so debugging starts on
        // there without the key sequence.
        m_enabled |= Debug.isDebugBuild;
        // Awake and Update's key sequence each call this only while disabled, so the built-in
        // items are added once per instance.
        if (m_enabled)
            OnDebuggingEnabled();
    }

    private void OnDestroy()
    {
        // Takes the built-in items back out by their names so they are not left in the list.
        RemoveDebugItem( "Soak Test" );
        RemoveDebugItem( "Soak Test Infinite Game" );
        RemoveDebugItem( "Toggle Single Boss Attempt" );
    }

    private void InvokeChangeCallback()
    {
        foreach( Action action in m_actionsOnDataChange )
        {
            action();
        }
    }

    // Update.
    private void Update()
    {
        // Check for the konami code.
        if (m_enabled == false && Input.GetKey(KeyCode.Tab))
        {
            // A wrong key does not reset progress; only releasing Tab does. For example, Up, Up,
            // Down typed with Tab held leaves the stage at 3 until the next correct key.
            if (Input.GetKeyDown(DEBUG_KEY_CODES[m_debugKeyStage]))
            {
                ++m_debugKeyStage;
                if (m_debugKeyStage >= DEBUG_KEY_CODES.Length)
                {
                    m_debugKeyStage = 0;
                    OnDebuggingEnabled();
                }
            }
        }
        else
        {
            // Runs when Tab is not held or debugging is already on, so the sequence must be typed
            // in one hold of Tab.
            m_debugKeyStage = 0;
        }

        if (m_enabled == false)
            return;

        // Show debug menu.
        if (Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.BackQuote))
            ShowDebugMenu();
    }

    // Message: Item actioned.
    private void MsgItemActioned()
    {
        if (m_menu)
        {
            // Closes the menu before running the action, so an action that opens its own popup is
            // not stacked under the debug menu.
            m_menu.SendMessage("MsgResume");
            // Subtracting one skips the RESUME entry. For example, selected id 3 runs
            // m_menuItems[2], and RESUME's id 0 gives -1, which fails the index check.
            int selectedId = m_menu.GetSelectedId() - 1;
            if (m_menuItems.IsIndexValid(selectedId))
                m_menuItems[selectedId].m_action();
        }
    }

    // Message: Resume.
    private void MsgResume()
    {
        if (m_menu)
            m_menu.SendMessage("MsgResume");
    }

    // Soak test on/off.
    private void ToggleSoakTest()
    {
        // Flips the soak test and always clears the infinite flag. runInBackground follows the
        // toggle so the game keeps running without focus.
        m_soakTest = !m_soakTest;
        m_soakTestInfinite = false;

        Application.runInBackground = m_soakTest;
        Debug.Log("Soak Test: " + (m_soakTest ? "On" : "Off"));
    }

    // Soak test on/off. - Infinite version must be started in monster attract mode
    private void ToggleSoakTestInfinite()
    {
        // Unlike ToggleSoakTest, this sets the infinite flag to true even when the soak test is
        // being switched off.
        m_soakTest = !m_soakTest;
        m_soakTestInfinite = true;

        Application.runInBackground = m_soakTest;
        Debug.Log("Soak Test (infinite game): " + (m_soakTest ? "On" : "Off"));
    }

    // Toggles whether multiplayer games have multiple bosses in multiplayer
    // - default is to have 3 attempts
    // - Pressing again reverts to default state
    private void ToggleSingleBossAttempt()
    {
        // Flips between 1 and 3 attempts; any value other than 1 becomes 1.
        if( 1 == SystemMenu.GetBossAttemptsAllowed() )
        {
            SystemMenu.SetBossAttemptsAllowed( 3 );
        }
        else
        {
            SystemMenu.SetBossAttemptsAllowed( 1 );
        }

        Debug.Log("Boss attempts allowed set to "+ SystemMenu.GetBossAttemptsAllowed());

    }

    // Debugging has been enabled because the debug keycode was pressed.
    private void OnDebuggingEnabled()
    {
        m_enabled = true;

        AddDebugItem( "Test", "Soak Test", ToggleSoakTest );
        AddDebugItem( "Test", "Soak Test Infinite Game", ToggleSoakTestInfinite );
        AddDebugItem( "Mode", "Toggle Single Boss Attempt", ToggleSingleBossAttempt );
        // Log and LogDebugData index into these buffers, which is why they return early while
        // debugging is off.
        m_log = new List<string>();
        m_debugStrings = new string[10];
    }

    public static void Log(string msg)
    {

        if (m_instance == null || !m_instance.m_enabled)
            return;

        // Replace the msg if it already exists in the list.
        m_instance.m_log.RemoveAll((string item) => item == msg);
        m_instance.m_log.Add(msg);
        m_instance.m_hasDebugData = true;

        // Cap the log.
        if (m_instance.m_log.Count > 10)
            m_instance.m_log.RemoveAt(0);
    }

    public static void LogDebugData(string msg, int index)
    {
        if (m_instance == null || !m_instance.m_enabled)
            return;

        // Only slots 0 to 9 are stored; other indices are ignored without error.
        if (m_instance.m_debugStrings.IsIndexValid(index))
        {
            m_instance.m_debugStrings[index] = msg;
            m_instance.m_hasDebugData = true;
        }
    }

    // On GUI.
    private void OnGUI()
    {
        if (m_enabled && m_hasDebugData)
        {
            // Draws in a strip 200 pixels high along the bottom edge, covering 90% of the screen
            // width.
            GUILayout.BeginArea(new Rect(0, Screen.height - 200, Screen.width * 0.9f, 200));

            StringBuilder sb = new StringBuilder("Data: ");

            bool first = true;
            // Joins the non-empty slots with a tab-pipe-tab separator; with only slots 0 and 3 set
            // to "a" and "b" the line reads "Data: a\t|\tb".
            for (int i = 0; i < m_debugStrings.Length; ++i)
            {
                if (string.IsNullOrEmpty(m_debugStrings[i]))
                    continue;

                if (first)
                    first = false;
                else
                    sb.Append("\t|\t");
                sb.Append(m_debugStrings[i]);
            }

            GUILayout.Label(sb.ToString());
            GUILayout.Label("Log:");
            m_scrollPos = GUILayout.BeginScrollView(m_scrollPos);
            // Walks the log backwards so the newest message is listed first.
            for (int i = m_log.Count - 1; i >= 0; --i)
                GUILayout.Label("   " + m_log[i]);
            GUILayout.EndScrollView();

            GUILayout.EndArea();
        }
    }
}
