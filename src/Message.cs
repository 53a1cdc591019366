using System;
using UnityEngine;

/// <summary>
/// A message set up in the editor, sent by name to an object when something happens.
/// </summary>
[Serializable]
public class Message
{
    public string m_message = string.Empty;

    // Interface
    public void SendTo(GameObject target)
    {
        if (target != null && !string.IsNullOrEmpty(m_message))
        {
            target.SendMessage(m_message, SendMessageOptions.DontRequireReceiver);
        }
    }
}
