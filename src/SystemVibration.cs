/*
 * Data types for controller rumble: a serializable preset naming a duration and two motor
 * strengths, and the state of one active rumble on a target controller with its remaining time.
 */
using System;
using UnityEngine;
using XInputDotNetPure;

[Serializable]
public class VibrationType
{
    public string m_id;
    public float m_duration = 0.1f;
    public float m_largeMotorStrength = 0.5f;
    public float m_smallMotorStrength = 0.5f;
};

public class ControllerVibration
{
    public eController m_targetController;
    public float m_timeRemaining;
    public float m_largeMotorStrength;
    public float m_smallMotorStrength;
}
