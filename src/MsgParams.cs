using System;
using UnityEngine;

/// <summary>
/// The argument of the game's Msg* messages (MsgHeal, MsgCollectGold, MsgCollectPowerup, ...): an
/// amount and an object, each message reading the one it needs.
/// </summary>
[Serializable]
public class MsgParams
{
    public float m_float = 0f;
    public GameObject m_object = null;
}
