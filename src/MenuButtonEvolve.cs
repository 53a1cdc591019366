/*
 * Drives a menu button's look from selection events: Awake binds six serialized clips to named
 * states of an AnimStateMachine on the same object, and OnSelect, OnDeselect and OnAction then
 * switch among those states by name. Alongside each state change it spawns one-off effect objects
 * at the button's position. Which effect spawns depends on whether the button is selected and on
 * the direction the selection came from. Spawn effects play on enable, except while SystemTime
 * reports that the game is unpausing.
 */
using UnityEngine;

public class MenuButtonEvolve : MenuButtonAnimated
{
    [SerializeField]
    [Multiline]
    private string m_displayText = string.Empty;

    public virtual string GetDisplayText() { return m_displayText; }

    [SerializeField]
    private exSpriteAnimClip m_animSpawn;
    [SerializeField]
    private exSpriteAnimClip m_animSelect;
    [SerializeField]
    private exSpriteAnimClip m_animSelected;
    [SerializeField]
    private exSpriteAnimClip m_animDeselect;
    [SerializeField]
    private exSpriteAnimClip m_animDeselected;
    [SerializeField]
    private exSpriteAnimClip m_animAction;

    [SerializeField]
    private GameObject m_effectSpawn;
    [SerializeField]
    private GameObject m_effectSpawnSelected;
    [SerializeField]
    private GameObject m_effectAction;
    [SerializeField]
    private GameObject m_effectSelectFromLeft;
    [SerializeField]
    private GameObject m_effectSelectFromRight;
    [SerializeField]
    private GameObject m_effectSelectFromTop;
    [SerializeField]
    private GameObject m_effectSelectFromBottom;

    private AnimStateMachine m_states;

    void Awake()
    {
        // The state names bound here must match the strings passed to SetState below, and the
        // AnimStateMachine is fetched without a null check.
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetStateAnim("Spawn", m_animSpawn);
        m_states.SetStateAnim("Select", m_animSelect);
        m_states.SetStateAnim("Selected", m_animSelected);
        m_states.SetStateAnim("Deselect", m_animDeselect);
        m_states.SetStateAnim("Deselected", m_animDeselected);
        m_states.SetStateAnim("Action", m_animAction);
    }
    protected new void OnEnable()
    {
        base.OnEnable();

        // Being re-enabled as part of unpausing plays no spawn effect.
        if (SystemTime.Unpausing)
        {
            return;
        }

        PlaySpawnAnim();
    }

    public void PlaySpawnAnim()
    {
        // A selected button prefers the selected spawn effect. If that is unset it falls back to
        // the plain one, and with neither set nothing spawns.
        if (m_selected && m_effectSpawnSelected != null)
        {
            m_effectSpawnSelected.Spawn(transform.position);
        }
        else if (m_effectSpawn != null)
        {
            m_effectSpawn.Spawn(transform.position);
        }
    }

    void Update()
    {

    }

    public override void OnAction(eController controllerId)
    {
        base.OnAction(controllerId);

        if (m_selected)
        {
            m_states.SetState("Action");

            if (m_effectAction != null)
            {
                m_effectAction.Spawn(transform.position);
            }
        }
    }

    public override void OnSelect(bool instant)
    {
        // The default direction -Vector2.up is (0, -1), whose negative y picks the from-top effect
        // in the overload below.
        OnSelect(instant, -Vector2.up);
    }

    public override void OnSelect( bool instant, Vector2 direction )
    {
        base.OnSelect(instant, direction);

        if (!instant)
        {
            m_states.SetState("Select");
            GameObject effect = null;
            // Vertical direction is tested before horizontal, so (1, -1) counts as from the top.
            // Each effect is named for the side opposite the movement: moving down (y < 0) spawns
            // the from-top one. A zero vector spawns nothing.
            if (direction.y < 0)
            {
                effect = m_effectSelectFromTop;
            }
            else if (direction.y > 0)
            {
                effect = m_effectSelectFromBottom;
            }
            else if (direction.x < 0)
            {
                effect = m_effectSelectFromRight;
            }
            else if (direction.x > 0)
            {
                effect = m_effectSelectFromLeft;
            }

            if (effect != null)
            {
                effect.Spawn(transform.position);
            }
        }
        else
        {
            // Instant selection jumps straight to the Selected state and spawns no effect.
            m_states.SetState("Selected");
        }
    }

    public override void OnDeselect()
    {
        base.OnDeselect();
        m_states.SetState("Deselect");
    }

    /* In Anim Tags */
    void AnimEffect( int i )
    {
    }
}
