/*
 * A base door lock component that reports itself as never locked and stores a hint telling bots
 * how to deal with it; subclasses override GetLocked and may change the hint through SetBotAction.
 */
using System;
using UnityEngine;

public class PropDoorLock : MonoBehaviour
{
    [SerializeField]
    private PropDoorLock.eBotAction m_botAction;

    public virtual bool GetLocked()
    {
        return false;
    }

    public PropDoorLock.eBotAction GetBotAction()
    {
        return m_botAction;
    }

    protected void SetBotAction(PropDoorLock.eBotAction action)
    {
        m_botAction = action;
    }

    public enum eBotAction
    {
        Attack,
        WalkOver,
        Avoid,
        Action
    }
}
