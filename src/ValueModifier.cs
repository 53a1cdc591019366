/*
 * A named operation that transforms a float by setting, adding, multiplying or taking a min or max
 * with a stored value, plus a priority used to order modifiers.
 */
using UnityEngine;

public class ValueModifier
{
    public enum eModifierType
    {
        Set,
        Add,
        Multiply,
        Min,
        Max
    }

    public ValueModifier(string name, eModifierType type, float value, float priority) 
    {
        m_name = name;
        m_value = value;
        m_type = type;
        m_priority = priority;
    }
	
	public float Modify( float value )
	{
		switch( m_type )
		{
		case eModifierType.Set:
			return m_value;
		case eModifierType.Add:
			return m_value + value;
		case eModifierType.Multiply:
			return m_value * value;
		case eModifierType.Min:
			return Mathf.Min( m_value, value );
		case eModifierType.Max:
			return Mathf.Max( m_value, value );
		}
		// Reached only for type values outside the five named cases.
		return 0;
	}

	public static int Compare( ValueModifier first, ValueModifier second )
	{
		// The difference is rounded, so priorities less than 0.5 apart compare equal; 1.2 versus
		// 1.0 gives 0.
		return Mathf.RoundToInt(first.m_priority - second.m_priority);
	}
	
	public string m_name;
	public float m_value;
	public eModifierType m_type = eModifierType.Add;
	public float m_priority;
}
