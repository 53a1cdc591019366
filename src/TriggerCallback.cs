/*
 * Relays physics contacts on this object in two ways: it sends Enter events to the parent by
 * message and passes them to an optional delegate. Stay events go only to the delegates, so a set
 * delegate is called on every physics step while the contact lasts, not just once. Each setter
 * replaces the earlier delegate, and only one of each kind is held.
 */
using UnityEngine;

public class TriggerCallback : MonoBehaviour
{
    public readonly string MSG_COLLISION_CALLBACK = "CollisionCallback";
    public readonly string MSG_TRIGGER_CALLBACK = "TriggerCallback";
    public delegate void DelegateOnCollision(Collision collision);
    public delegate void DelegateOnTrigger(Collider other);

    DelegateOnCollision m_delegateOnCollisionEnter;
    DelegateOnTrigger m_delegateOnTriggerEnter;

    public void SetDelegateOnCollisionEnter(DelegateOnCollision delegateOnCollisionEnter)
    {
        m_delegateOnCollisionEnter = delegateOnCollisionEnter;
    }

    public void SetDelegateOnTriggerEnter(DelegateOnTrigger delegateOnTriggerEnter)
    {
        m_delegateOnTriggerEnter = delegateOnTriggerEnter;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (transform.parent != null)
        {
            // DontRequireReceiver lets the parent have no handler for the message without that
            // being an error.
            transform.parent.SendMessage(MSG_COLLISION_CALLBACK, collision, SendMessageOptions.DontRequireReceiver);
        }

        if (m_delegateOnCollisionEnter != null)
        {
            m_delegateOnCollisionEnter(collision);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        // Reuses the Enter delegate, so callers cannot tell a first contact from a continuing one.
        if (m_delegateOnCollisionEnter != null)
        {
            m_delegateOnCollisionEnter(collision);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (transform.parent != null)
        {
            transform.parent.SendMessage(MSG_TRIGGER_CALLBACK, other, SendMessageOptions.DontRequireReceiver);
        }

        if (m_delegateOnTriggerEnter != null)
        {
            m_delegateOnTriggerEnter(other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (m_delegateOnTriggerEnter != null)
        {
            m_delegateOnTriggerEnter(other);
        }
    }
}
