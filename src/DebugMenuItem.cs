/*
 * Data holder pairing a name and a type string with an action to run.
 */
using UnityEngine;

public class DebugMenuItem
{
    public string m_name = null;
    public string m_type = null;
    public System.Action m_action = null;
}
