/*
 * A door lock that registers itself with a parent by sending MsgAddDoorLock upwards and starts
 * locked with its collider on. It is unlocked either by an OnKilled message, which also turns the
 * collider off, or when the AnimStateMachine on the same object enters Depleted.
 */
using UnityEngine;

public class PropDoorLockActionable : PropDoorLock, IDoorLock
{
    private bool m_locked;
    private AnimStateMachine m_states;

    private void Start()
    {
        // Registration runs before the state machine is looked up, so the lock is counted even
        // before its state delegate is hooked.
        this.OnSpawn();
        m_states = base.GetComponent<AnimStateMachine>();
        m_states.SetDelegateOnEnterState(new AnimStateMachine.DelegateOnEnterState(this.OnEnterState));
    }

    private void OnSpawn()
    {
        // The guard stops a second registration while the lock is still locked.
        if (!m_locked)
        {
            base.SendMessageUpwards("MsgAddDoorLock", this, SendMessageOptions.DontRequireReceiver);
            m_locked = true;
            if (base.GetComponent<Collider>())
            {
                base.GetComponent<Collider>().enabled = true;
            }
        }
    }

    private void OnKilled(DamageInfo info)
    {
        m_locked = false;
        if (base.GetComponent<Collider>())
        {
            base.GetComponent<Collider>().enabled = false;
        }
    }
    
    private void OnEnterState(int oldState, string oldStateName)
    {
        if (m_states.GetStateName() == "Depleted")
        {
            // Unlocking on Depleted leaves the collider enabled.
            m_locked = false;
        }
    }

    public override bool GetLocked()
    {
        return m_locked;
    }
}
