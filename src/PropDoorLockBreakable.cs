/*
 * A door lock that registers itself upwards on start, stays locked with its collider on, and
 * unlocks only when an OnKilled message arrives, which also disables the collider.
 */
using UnityEngine;

public class PropDoorLockBreakable : PropDoorLock, IDoorLock
{
    private bool m_locked;

    private void Start()
    {
        this.OnSpawn();
    }

    private void OnSpawn()
    {
        // The collider is re-enabled on every spawn, even when the lock was already registered.
        if (base.GetComponent<Collider>())
        {
            base.GetComponent<Collider>().enabled = true;
        }
        if (!m_locked)
        {
            base.SendMessageUpwards("MsgAddDoorLock", this, SendMessageOptions.DontRequireReceiver);
            m_locked = true;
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

    public override bool GetLocked()
    {
        return m_locked;
    }
}
