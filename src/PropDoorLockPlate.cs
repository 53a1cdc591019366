/*
 * A pressure-plate door lock that registers itself upwards on start and unlocks when the hero's
 * root object touches its trigger. Unlocking sets the Activate state and turns the collider off.
 */
using UnityEngine;

public class PropDoorLockPlate : PropDoorLock, IDoorLock
{
    private bool m_locked;

    private void Start()
    {
        this.OnSpawn();
    }

    private void OnSpawn()
    {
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

    public override bool GetLocked()
    {
        return m_locked;
    }

    /// <summary>
    /// Handling both enter and stay lets a hero who is already standing on the plate when it locks
    /// still unlock it.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        this.OnColliding(other);
    }

    private void OnTriggerStay(Collider other)
    {
        this.OnColliding(other);
    }

    private void OnColliding(Collider other)
    {
        if (!m_locked)
        {
            return;
        }
        if (other.gameObject == null)
        {
            return;
        }
        // The root object is compared, so a hit on any child collider of the hero counts.
        GameObject gameObject = other.transform.root.gameObject;
        if (gameObject == null)
        {
            return;
        }
        if (gameObject != SystemLevel.GetHeroObject())
        {
            return;
        }
        // SetState is used rather than a queue, so the plate switches state at once and the
        // collider is then disabled to stop further triggers.
        base.GetComponent<AnimStateMachine>().SetState("Activate");
        m_locked = false;
        if (base.GetComponent<Collider>())
        {
            base.GetComponent<Collider>().enabled = false;
        }
    }
}
