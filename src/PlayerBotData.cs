/*
 * Holds a bot's simulated controls: a joystick vector and bitmasks of buttons held, pressed this
 * frame and released this frame. Callers set the stick and press buttons; Update, once per frame,
 * clears the edge masks, derives releases from the previous mask, advances per-button timers and
 * clears the held mask, so a press lasts until the next Update. Getters use the pause flag
 * captured by the last Update and report nothing while paused.
 */
using UnityEngine;
using System;
using System.Linq;


[System.Serializable]
public class PlayerBotData
{
    Vector2 m_inputJoystick = Vector2.zero;
    BitMask m_inputPrev = new BitMask(0);
    BitMask m_input = new BitMask(0);
    BitMask m_inputDown = new BitMask(0);
    BitMask m_inputUp = new BitMask(0);
    bool m_inputAfterTimeCalled;
    float m_inputAfterTimeTimer;
    /// <summary>
    /// Seconds since each button was last seen held at an Update; used to rate-limit forced
    /// presses.
    /// </summary>
    float[] m_timeSincePress = new float[(int)eInput.Count];
    float m_goldSpentLastBossAttempt = 0;
    bool m_paused;

    public PlayerBotData ()
    {
    }

    public Vector2 GetInputMove ()
    {
        return m_paused ? Vector2.zero : m_inputJoystick;
    }

    public bool GetInputDownAction ()
    {
        return !m_paused && m_inputDown.IsSet ((int)eInput.Action);
    }

    public bool GetInputDownBack ()
    {
        return !m_paused && m_inputDown.IsSet ((int)eInput.Alt);
    }

    public bool GetInputDownStart ()
    {
        return !m_paused && m_inputDown.IsSet ((int)eInput.Start);
    }

    public bool GetInputUpAction ()
    {
        return !m_paused && m_inputUp.IsSet ((int)eInput.Action);
    }

    public bool GetInputUpBack ()
    {
        return !m_paused && m_inputUp.IsSet ((int)eInput.Alt);
    }

    public bool GetInputUpStart ()
    {
        return !m_paused && m_inputUp.IsSet ((int)eInput.Start);
    }

    public bool GetInputAction ()
    {
        return !m_paused && m_input.IsSet ((int)eInput.Action);
    }

    public bool GetInputAlt ()
    {
        return !m_paused && m_input.IsSet ((int)eInput.Alt);
    }

    public bool GetInputStart ()
    {
        return !m_paused && m_input.IsSet ((int)eInput.Start);
    }

    public Vector2 GetInputJoystick ()
    {
        return m_paused ? Vector2.zero : m_inputJoystick;
    }

    public void SetInputJoystick (Vector2 input)
    {
        m_inputJoystick = input;
    }

    public void SetInputJoystick (float inputX, float inputY)
    {
        m_inputJoystick.x = inputX;
        m_inputJoystick.y = inputY;
    }

    public void AccelInputJoystick (Vector2 input, float accel)
    {
        // Moves the stick toward input by the smaller of the magnitude Utils.NormalizeMag returns
        // for the difference and accel times deltaTime: with accel 4 and a 0.02 s frame the step
        // factor is capped at 0.08.
        var diff = (input - m_inputJoystick);
        var mag = Utils.NormalizeMag (ref diff);
        m_inputJoystick += (diff * Mathf.Min (mag, accel * Time.deltaTime));
    }

    public void AccelInputJoystickNormalised (Vector2 input, float accel)
    {
        var diff = (input - m_inputJoystick);
        var mag = Utils.NormalizeMag (ref diff);
        m_inputJoystick += (diff * Mathf.Min (mag, accel * Time.deltaTime));
        // The result is then normalised, so it has length 1 unless it is zero.
        m_inputJoystick.Normalize ();
    }

    // Force an input.
    public bool PressInput (eInput inputEnum)
    {
        int input = (int) inputEnum;

        // A button in the previous mask isn't pressed again, so no down edge is made for it and
        // false is returned.
        if (!m_inputPrev.IsSet (input))
        {
            m_inputDown.SetAt (input);
            m_input.SetAt (input);
            return true;
        }

        return false;
    }

    // Reduces spam from forced presses.
    public bool PressInputWithFrequency (eInput inputEnum, float frequency)
    {
        var ret = false;

        // E.g. frequency 0.5 allows a press only after more than 0.5 s without the button held.
        if (m_timeSincePress [(int)inputEnum] > frequency)
        {
            ret = PressInput (inputEnum);
        }

        return ret;
    }

    // Reduces spam from forced presses with wait time, i.e wait 5 seconds before using abilities.
    public bool PressInputWithFrequencyAfterTime (eInput inputEnum, float frequency, float time)
    {
        var ret = false;
        // The wait timer only counts frames in which this is called; if an Update passes with no
        // call, it is reset to zero, so the wait restarts.
        m_inputAfterTimeTimer += Time.deltaTime;
        m_inputAfterTimeCalled = true;

        if (m_timeSincePress [(int)inputEnum] > frequency && (m_inputAfterTimeTimer > time))
        {
            // Reset on each attempt that passes both checks, even if PressInput then refuses the
            // press.
            m_inputAfterTimeTimer = 0f;
            ret = PressInput (inputEnum);
        }

        return ret;
    }

    public void Update ()
    {
        // Captured here, so pausing changes what getters return only after the next Update.
        m_paused = SystemTime.Paused;

        m_inputDown.Clear ();
        m_inputUp.Clear ();

        for (int input = 0; input < (int)eInput.Count; ++input)
        {
            if (m_input.IsSet (input))
            {
                m_timeSincePress [input] = 0f;
            }
            else
            {
                m_timeSincePress [input] += Time.deltaTime;
            }
            // A release is a button held in the previous mask but not in the current one.
            if (m_inputPrev.IsSet (input) && !m_input.IsSet (input))
            {
                m_inputUp.SetAt (input);
            }
        }

        m_inputPrev = m_input;
        m_input.Clear ();

        if (!m_inputAfterTimeCalled) 
        {
            m_inputAfterTimeTimer = 0f;
        }
        m_inputAfterTimeCalled = false;
    }

    public void SetGoldSpentLastBossAttempt (float spent)
    {
        m_goldSpentLastBossAttempt = spent;
    }

    public float GetGoldSpentLastBossAttempt ()
    {
        return m_goldSpentLastBossAttempt;
    }
}
