/*
 * Holds modifiers sorted by ascending priority and folds a value through them in that order, so
 * each later modifier sees the result of the earlier ones. Adding re-sorts the whole list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ValueModifierStack
{
    List<ValueModifier> m_modifiers = new List<ValueModifier>();

    public void Add(string name, ValueModifier.eModifierType type, float value, float priority)
    {
        m_modifiers.Add(new ValueModifier(name, type, value, priority));

        // List.Sort is not stable, so modifiers whose priorities compare equal have no fixed
        // relative order.
        m_modifiers.Sort(ValueModifier.Compare);
    }

    public void Add(ValueModifier modifier)
    {
        m_modifiers.Add(modifier);

        m_modifiers.Sort(ValueModifier.Compare);
    }

    public void Remove(string name)
    {
        // Walking backward keeps RemoveAt from skipping the element that shifts into the removed
        // slot; every modifier with the name is removed.
        for (int i = m_modifiers.Count - 1; i >= 0; i--)
        {
            ValueModifier r = m_modifiers[i];
            if (r.m_name == name)
            {
                m_modifiers.RemoveAt(i);
            }
        }
    }

    public void Remove(ValueModifier toRemove)
    {
        for (int i = m_modifiers.Count - 1; i >= 0; i--)
        {
            ValueModifier r = m_modifiers[i];
            // Matches by name rather than by reference, so any modifier sharing the name is
            // removed too.
            if (r.m_name == toRemove.m_name)
            {
                m_modifiers.RemoveAt(i);
            }
        }
    }

    public int Count()
    {
        return m_modifiers.Count;
    }

    public float Modify()
    {
        // Starts from zero, so Add 5 at priority 0 then Multiply 2 at priority 1 yields 10.
        return Modify(0f);
    }

    public float Modify(float baseValue)
    {
        foreach (ValueModifier modifier in m_modifiers)
        {
            baseValue = modifier.Modify(baseValue);
        }

        return baseValue;
    }

    public string DebugGetString(string prefix)
    {
        string str = string.Empty;

        foreach (ValueModifier modifier in m_modifiers)
        {
            str += prefix;
            str += modifier.m_type;
            str += " ";
            str += modifier.m_value.ToString();
            str += " ";
            str += modifier.m_name;
            str += " priority: ";
            str += modifier.m_priority.ToString();
            str += "\n";
        }

        return str;
    }
}
