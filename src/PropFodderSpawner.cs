/*
 * A prop that lets a dead, non-hero player spend favour to spawn an AI enemy near it, up to
 * m_maxUses times. OnPlayerCanAction wakes it from Inactive and marks that a player is nearby.
 * UpdateState deactivates an Active spawner when no such call came since the last update. OnAction
 * pays the cost and sets Action, and entering Action spawns the enemy and hands it the actioner.
 */
using System;
using UnityEngine;

public class PropFodderSpawner : Prop
{
    [SerializeField]
    private GameObject m_enemyPrefab;
    /// <summary>
    /// Charged per use through SpendFavour; no balance check is made before spending.
    /// </summary>
    [SerializeField]
    private float m_favourCost = 1f;
    [SerializeField]
    private int m_maxUses = 3;
    private AnimStateMachine m_states;
    private bool m_actionPossible;
    private GameObject m_actioner;
    private int m_timesUsed;

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        bool result = false;
        if (altButton)
        {
            return false;
        }
        // E.g. with the default 3 uses, the fourth attempt is refused.
        if (m_timesUsed >= m_maxUses)
        {
            return false;
        }
        if (actioner.IsAlive)
        {
            return false;
        }
        if (actioner.IsHero)
        {
            return false;
        }
        m_actionPossible = true;
        // Activate counts as ready so a press during the wake-up animation still works; Inactive
        // only starts the wake-up and refuses this call.
        if (m_states.GetStateName() == "Active" || m_states.GetStateName() == "Activate")
        {
            result = true;
        }
        else if (m_states.GetStateName() == "Inactive")
        {
            m_states.SetState("Activate");
        }
        // The actioner is recorded even when the call returns false.
        m_actioner = actioner.GameObject;
        return result;
    }

    public override bool OnAction(Player actioner, bool altButton)
    {
        if (this.OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            actioner.GetPlayerData().SpendFavour(m_favourCost);
            if (Debug.isDebugBuild)
            {
                Debug.Log("Actioned fodder spawner");
            }
            m_actioner = actioner.gameObject;
            m_states.SetState("Action");
            m_timesUsed++;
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
    }

    private void Update()
    {
    }

    private void UpdateState(int stateId, string stateName)
    {
        // Active drops to Deactivate when no player reported in since the last update; the flag is
        // then cleared for the next round.
        if (stateName == "Active" && !m_actionPossible)
        {
            m_states.SetState("Deactivate");
        }
        m_actionPossible = false;
    }

    private void OnEnterState(int oldStateId, string oldStateName)
    {
        if (m_states.GetStateName() == "Action" && m_enemyPrefab != null)
        {
            Vector3 position = base.transform.position;
            position.z = 0f;
            // The ranges are not centred: x moves from 14 left to 18 right, and y from 6 down to
            // 10 up.
            position.x += UnityEngine.Random.Range(-14f, 18f);
            position.y += UnityEngine.Random.Range(-6f, 10f);
            GameObject gameObject = ExtentionsMethodsPool.Spawn(m_enemyPrefab, position, Quaternion.identity);
            Player component = gameObject.GetComponent<Player>();
            // The spawned enemy is given the actioner's object, set by OnAction, through InitAsAI.
            component.InitAsAI(m_actioner);
        }
    }

    private void OnExitState(int newStateId, string newStateName)
    {
    }
}
