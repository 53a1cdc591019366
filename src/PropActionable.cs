/*
 * A usable prop whose behaviour runs through the AnimStateMachine on the same object, with named
 * states such as Inactive, Activate, Active, Action, Deactivate, Disabled and Depleted. Calls to
 * OnPlayerCanAction record that a player is in range and whether they may act, and UpdateState
 * reads and then clears those flags. The flags therefore only hold until the next state update.
 * UpdateState moves the machine between states based on CanActivate, depletion and whether the
 * room's encounter is running. OnAction queues Action, and entering that state charges the
 * actioner's costs, spawns an effect, sends messages and plays the bounce; leaving it returns to
 * Active or Depleted.
 */
using System;
using UnityEngine;

public class PropActionable : Prop
{
    [SerializeField]
    private string m_actionText = "DRINK";
    [SerializeField]
    private float m_botTargetChance;
    [SerializeField]
    private bool m_disabledDuringEncounter = true;
    [SerializeField]
    [Header("Activate Conditions")]
    private bool m_activateForHero = true;
    [SerializeField]
    private bool m_activateForMonster;
    [SerializeField]
    private bool m_activateForGhost;
    /// <summary>
    /// Zero or less means unlimited uses, because GetDepleted only counts uses when this is
    /// positive.
    /// </summary>
    [SerializeField]
    private int m_timesUsable;
    [SerializeField]
    [Header("Cost")]
    private int m_costBlood;
    [SerializeField]
    private int m_costGold;
    [SerializeField]
    private int m_costEctoplasm;
    /// <summary>
    /// Applied as damage on use, scaled by the actioner's HeroDamageResistance modifier.
    /// </summary>
    [SerializeField]
    private int m_costHealth;
    [SerializeField]
    [Header("Action results")]
    private GameObject m_spawnOnAction;
    [SerializeField]
    private bool m_spawnOnActionFromPlayer = true;
    [SerializeField]
    private Vector2 m_spawnOnActionOffset = Vector2.zero;
    [SerializeField]
    private float m_spawnOnActionAngle;
    [SerializeField]
    private Message[] m_messagesOnAction;
    [SerializeField]
    private bool m_scaleBounceOnAction = true;
    [SerializeField]
    [Header("Indicators")]
    private GameObject m_actionIndicator;
    [SerializeField]
    private GameObject m_costIndicator;
    private static readonly string ANIM_ACTION_NAME = "AnimActionBounce";
    private static readonly float ENABLE_AFTER_ENCOUNTER_END_DELAY = 0.8f;
    private AnimStateMachine m_states;
    private bool m_actionPossible;
    private bool m_inRange;
    /// <summary>
    /// Id of the player whose GUI gold or favour display is flashing, or -1 when none, so the stop
    /// call reaches the same player the start call did.
    /// </summary>
    private int m_flashActionerId = -1;
    /// <summary>
    /// One entry per player id, sized for four players.
    /// </summary>
    private bool[] m_shouldBotTarget = new bool[4];
    /// <summary>
    /// The last player to pass the range and type checks in OnPlayerCanAction. Entering Action
    /// charges this player, and it is never cleared.
    /// </summary>
    private PlayerData m_actionerData;
    private Animation m_animation;
    private int m_timesUsed;
    /// <summary>
    /// Time spent in Disabled since the encounter ended; it is reset when the prop leaves Disabled.
    /// </summary>
    private float m_timeSinceEncounterEnded;

    public override bool GetPlayScaleBounceOnAction()
    {
        return m_scaleBounceOnAction;
    }

    public bool GetShouldBotAction(int playerId)
    {
        // Player ids outside the four slots report false instead of indexing past the array.
        if (!m_shouldBotTarget.IsIndexValid<bool>(playerId))
        {
            return false;
        }
        return m_shouldBotTarget[playerId];
    }

    public bool GetActivateForHero()
    {
        return m_activateForHero;
    }

    public bool GetActivateForMonster()
    {
        return m_activateForMonster;
    }

    public bool GetActivateForGhost()
    {
        return m_activateForGhost;
    }

    public override string GetActionText()
    {
        return m_actionText;
    }

    /// <summary>
    /// Every check must pass. The alt button never uses this prop, and only the Active state
    /// accepts an action.
    /// </summary>
    public override bool GetCanAction(PlayerData actioner, bool altButton = false)
    {
        if (altButton)
        {
            return false;
        }
        if (actioner == null)
        {
            return false;
        }
        if (!base.gameObject.activeInHierarchy)
        {
            return false;
        }
        if (m_states.GetStateName() != "Active")
        {
            return false;
        }
        if (!this.CanActivate())
        {
            return false;
        }
        if (!this.GetIsCorrectPlayerType(actioner))
        {
            return false;
        }
        if (!this.GetCanAfford(actioner))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Range and actioner are recorded before the full GetCanAction check, so the cost indicator
    /// can show for a player who cannot yet afford the cost, while m_actionPossible is only set
    /// when every check passes.
    /// </summary>
    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if (!this.IsCurrentRoom())
        {
            return false;
        }
        if (this.GetDepleted() || !this.GetIsCorrectPlayerType(actioner))
        {
            return false;
        }
        if (m_states.GetStateName() == "Disabled")
        {
            return false;
        }
        m_inRange = true;
        m_actionerData = actioner;
        if (!this.GetCanAction(actioner, altButton))
        {
            return false;
        }
        m_actionPossible = true;
        return true;
    }

    /// <summary>
    /// Checks are rerun at press time; the costs and effects are applied later, in OnEnterState for
    /// Action.
    /// </summary>
    public override bool OnAction(Player actioner, bool altButton)
    {
        if (this.OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            if (m_states.GetStateName() != "Active")
            {
                return false;
            }
            m_states.QueueState("Action");
            SystemLibrary.OnEntryFound(actioner.GetPlayerData(), base.gameObject, null);
            return true;
        }
        return false;
    }

    private void Start()
    {
        m_states = base.GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState(new AnimStateMachine.DelegateUpdateState(this.UpdateState));
        m_states.SetDelegateOnEnterState(new AnimStateMachine.DelegateOnEnterState(this.OnEnterState));
        m_states.SetDelegateOnExitState(new AnimStateMachine.DelegateOnExitState(this.OnExitState));
        if (m_actionIndicator)
        {
            m_actionIndicator.SetActive(false);
        }
        if (m_costIndicator)
        {
            m_costIndicator.SetActive(false);
        }
        m_animation = base.GetComponent<Animation>();
        // Each slot rolls on its own: with a chance of 0.3 about three in ten slots target the
        // prop, and with 1 every slot does, since Random.value never exceeds 1.
        for (int i = 0; i < 4; i++)
        {
            m_shouldBotTarget[i] = (m_botTargetChance > 0f && m_botTargetChance >= UnityEngine.Random.value);
        }
    }

    private void UpdateState(int stateId, string stateName)
    {
        // Computed once, so every branch below judges against the same moment.
        bool flag = this.CanActivate();
        switch (stateName)
        {
            case "Inactive":
                // Depleted is only queued if the machine defines that state; otherwise a used-up
                // prop stays Inactive.
                if (this.GetDepleted() && m_states.GetStateId("Depleted") >= 0)
                {
                    m_states.QueueState("Depleted");
                }
                else if (this.GetDisableDueToEncounter())
                {
                    m_states.QueueState("Disabled");
                }
                else if (flag)
                {
                    m_states.QueueState("Activate");
                }
                this.SetCostIndicatorEnabled(m_inRange);
                break;
            case "Active":
                // Both Disabled and Deactivate may be queued in the same update when the encounter
                // starts and CanActivate also fails, because it treats Disabled as not
                // activatable.
                if (this.GetDisableDueToEncounter())
                {
                    m_states.QueueState("Disabled");
                }
                if (!flag)
                {
                    m_states.QueueState("Deactivate");
                }
                // The indicator is only touched when it differs from the flag, avoiding a
                // SetActive call every update.
                if (m_actionIndicator != null && m_actionPossible != m_actionIndicator.gameObject.activeSelf)
                {
                    m_actionIndicator.SetActive(m_actionPossible);
                }
                this.SetCostIndicatorEnabled(m_inRange);
                break;
            case "Disabled":
                // The prop waits 0.8 seconds after the encounter ends before returning to
                // Inactive, which then re-runs the activation checks; at 60 frames per second that
                // is about 49 updates.
                if (m_disabledDuringEncounter && !this.GetDisableDueToEncounter())
                {
                    m_timeSinceEncounterEnded += Time.deltaTime;
                    if (m_timeSinceEncounterEnded > ENABLE_AFTER_ENCOUNTER_END_DELAY)
                    {
                        m_timeSinceEncounterEnded = 0f;
                        m_states.QueueState("Inactive");
                    }
                }
                break;
        }
        // Cleared so that an in-range player must be reported again before the next update,
        // otherwise indicators would stay lit after they leave.
        m_actionPossible = false;
        m_inRange = false;
    }

    private void OnEnterState(int oldStateId, string oldStateName)
    {
        string stateName = m_states.GetStateName();
        if (stateName == "Action")
        {
            // A use is counted even if the actioner data is missing, so depletion still advances.
            m_timesUsed++;
            if (m_actionerData != null && m_actionerData.GameObject != null)
            {
                if (m_spawnOnAction != null)
                {
                    // The spawn point is the actioner's or the prop's position flattened to 2D,
                    // plus the offset, rotated about z by the angle.
                    ExtentionsMethodsPool.Spawn(m_spawnOnAction, (Vector2)(m_spawnOnActionFromPlayer ? m_actionerData.GameObject.transform.position : base.transform.position) + m_spawnOnActionOffset, Quaternion.Euler(0f, 0f, m_spawnOnActionAngle));
                }
                for (int i = 0; i < m_messagesOnAction.Length; i++)
                {
                    m_messagesOnAction[i].SendTo(m_actionerData.GameObject);
                }
                if (m_costBlood > 0)
                {
                    m_actionerData.SpendFavour((float)m_costBlood);
                }
                if (m_costGold > 0)
                {
                    m_actionerData.SpendGold((float)m_costGold);
                }
                if (m_costEctoplasm > 0)
                {
                    m_actionerData.SpendEctoplasm((float)m_costEctoplasm);
                }
                if (m_costHealth > 0)
                {
                    Health component = m_actionerData.GameObject.GetComponent<Health>();
                    if (component != null)
                    {
                        // The cost is multiplied by the value Modify returns for a base of 1, e.g.
                        // cost 10 with a returned 0.5 deals 5 damage.
                        float d = m_actionerData.GameData.Modify(PlayerModifier.eType.HeroDamageResistance, 1f);
                        component.DamageNoSource((float)m_costHealth * d);
                    }
                }
                this.PlayActionAnim();
            }
        }
    }

    /// <summary>
    /// The switch reads the machine's current name, which here is the state being left, matching
    /// its Inactive, Active and Action cases.
    /// </summary>
    private void OnExitState(int newStateId, string newStateName)
    {
        string stateName = m_states.GetStateName();
        switch (stateName)
        {
            case "Inactive":
            case "Active":
                if (m_actionIndicator != null)
                {
                    m_actionIndicator.SetActive(false);
                }
                this.SetCostIndicatorEnabled(false);
                break;
            case "Action":
                bool flag = this.CanActivate();
                // After a use: Depleted if the uses ran out and the state exists, Active if still
                // usable, otherwise nothing is queued here.
                if (this.GetDepleted() && m_states.GetStateId("Depleted") >= 0)
                {
                    m_states.QueueState("Depleted");
                }
                else if (flag)
                {
                    m_states.QueueState("Active");
                }
                break;
        }
    }

    private void PlayActionAnim()
    {
        if (m_animation != null)
        {
            // Rewinding restarts a bounce already in progress instead of ignoring the repeat use.
            if (m_animation.IsPlaying(ANIM_ACTION_NAME))
            {
                m_animation.Rewind(ANIM_ACTION_NAME);
            }
            else
            {
                m_animation.Play(ANIM_ACTION_NAME);
            }
        }
    }

    /// <summary>
    /// Affordability is judged against the hero by passing null, whichever player is nearby.
    /// </summary>
    private bool CanActivate()
    {
        return this.IsCurrentRoom() && !this.GetDepleted() && !(m_states.GetStateName() == "Disabled") && this.GetCanAfford(null);
    }

    private bool GetDepleted()
    {
        // E.g. with 3 usable uses the prop is depleted once m_timesUsed reaches 3; with 0 it never
        // depletes.
        return m_timesUsable > 0 && !(m_timesUsed < m_timesUsable);
    }

    private bool GetIsCorrectPlayerType(PlayerData actioner)
    {
        // Any player who is not alive counts as a ghost for m_activateForGhost.
        return (m_activateForHero && actioner.IsHero) || (m_activateForGhost && !actioner.IsAlive) || (m_activateForMonster && actioner.IsMonster);
    }

    /// <summary>
    /// Only hero-only props check favour, gold and health. Ghost props check ectoplasm for a dead
    /// actioner. Every other combination is always affordable.
    /// </summary>
    private bool GetCanAfford(PlayerData actioner)
    {
        if (m_activateForHero && !m_activateForGhost && !m_activateForMonster)
        {
            // A null actioner, as passed by CanActivate, falls back to the hero's data.
            if (actioner == null)
            {
                actioner = SystemLevel.GetHeroPlayerData();
            }
            // Balances are floored before comparing, so a favour of 4.9 cannot pay a cost of 5.
            if (m_costBlood > 0 && Mathf.FloorToInt(actioner.GameData.Favour) < m_costBlood)
            {
                return false;
            }
            if (m_costGold > 0 && Mathf.FloorToInt(actioner.GameData.Gold) < m_costGold)
            {
                return false;
            }
            if (m_costHealth > 0)
            {
                Health component = actioner.GameObject.GetComponent<Health>();
                if (component == null)
                {
                    return false;
                }
                // The player must keep more than half a point after paying: health 10.4 with cost
                // 10 gives 9.9, which is not above 10, so it fails; 10.6 gives 10.1 and passes.
                if (component.GetHealthCurrent() - 0.5f <= (float)m_costHealth)
                {
                    return false;
                }
            }
        }
        else if (actioner != null && m_activateForGhost && !actioner.IsAlive)
        {
            if (m_costEctoplasm > 0 && Mathf.FloorToInt(actioner.Ectoplasm) < m_costEctoplasm)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only acts when the requested state differs from the indicator's current state, so repeated
    /// calls do not restart the GUI flashes.
    /// </summary>
    private void SetCostIndicatorEnabled(bool enabled)
    {
        if (m_costIndicator != null && enabled != m_costIndicator.gameObject.activeSelf)
        {
            m_costIndicator.SetActive(enabled);
            if (enabled && m_actionerData != null)
            {
                m_flashActionerId = m_actionerData.Id;
                if (m_costGold > 0)
                {
                    SystemLevel.GetGUI().FlashGoldStart(m_flashActionerId);
                }
                if (m_costBlood > 0)
                {
                    SystemLevel.GetGUI().FlashFavourStart(m_flashActionerId);
                }
            }
            if (!enabled && m_flashActionerId >= 0)
            {
                if (m_costGold > 0)
                {
                    SystemLevel.GetGUI().FlashGoldStop(m_flashActionerId);
                }
                if (m_costBlood > 0)
                {
                    SystemLevel.GetGUI().FlashFavourStop(m_flashActionerId);
                }
                m_flashActionerId = -1;
            }
        }
    }

    /// <summary>
    /// Hero props are disabled while the room's doors are locked; props for other player types are
    /// disabled while the room still has unspawned enemies.
    /// </summary>
    private bool GetDisableDueToEncounter()
    {
        if (!m_disabledDuringEncounter || GetRoom() == null)
        {
            return false;
        }
        if (m_activateForHero)
        {
            return GetRoom().GetDoorsLocked();
        }
        return GetRoom().GetNumUnspawnedEnemies() > 0;
    }
}
