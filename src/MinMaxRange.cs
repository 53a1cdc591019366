using System;

/// <summary>
/// A value or a range. With a max (m_hasMax) it stands for a random value in [m_min, m_max], picked
/// by Randomise and held in Value; without one it is m_min. Converts to float as Value, so a range can
/// be passed wherever a number is wanted. GetRandom picks afresh each call.
/// </summary>
[Serializable]
public class MinMaxRange
{
    public float m_min = 0f;
    public float m_max = 0f;
    public bool m_hasMax = false;

    private float m_value = 0f;
    private bool m_randomised = false;

    public MinMaxRange()
    {
    }

    public MinMaxRange(float value)
    {
        m_min = value;
        m_max = value;
    }

    public MinMaxRange(float min, float max)
    {
        m_min = min;
        m_max = max;
        m_hasMax = true;
    }

    public MinMaxRange(MinMaxRange other)
    {
        m_min = other.m_min;
        m_max = other.m_max;
        m_hasMax = other.m_hasMax;
    }

    // Interface
    public float Min
    {
        get { return m_min; }
    }

    public float Max
    {
        get { return m_hasMax ? m_max : m_min; }
    }

    public float Value
    {
        get
        {
            if (!m_randomised)
            {
                Randomise();
            }
            return m_value;
        }
    }

    public static implicit operator float(MinMaxRange range)
    {
        return range.Value;
    }

    public float GetRandom()
    {
        return m_hasMax ? UnityEngine.Random.Range(m_min, m_max) : m_min;
    }

    public void Randomise()
    {
        m_value = GetRandom();
        m_randomised = true;
    }

    public bool IsZero()
    {
        return m_min == 0f && (!m_hasMax || m_max == 0f);
    }
}
