using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Edits the palette swaps of one object. Each swapper is short lived: it starts from the swaps the
/// object already has, Swap and UnSwap edit that list, and Apply makes the result the object's
/// palette. Swaps stack, so the latest swap of a colour wins and undoing it reveals the one below.
/// </summary>
public class ColorSwapper
{
    // The swaps in force on each object, oldest first.
    static Dictionary<GameObject, List<ColorSwap>> s_applied = new Dictionary<GameObject, List<ColorSwap>>(ReferenceEqualityComparer.Instance);

    GameObject m_gameObject;
    List<ColorSwap> m_swaps;

    public ColorSwapper(GameObject gameObject)
    {
        m_gameObject = gameObject;

        List<ColorSwap> applied;
        m_swaps = s_applied.TryGetValue(gameObject, out applied) ? new List<ColorSwap>(applied) : new List<ColorSwap>();
    }

    // Interface
    public void Swap(ColorSwap[] swaps)
    {
        if (swaps == null)
        {
            return;
        }

        m_swaps.AddRange(swaps);
    }

    public void UnSwap(ColorSwap[] swaps)
    {
        if (swaps == null)
        {
            return;
        }

        // Removes the latest matching entry, so undoing a swap that was applied twice leaves one.
        foreach (ColorSwap swap in swaps)
        {
            int index = m_swaps.LastIndexOf(swap);
            if (index >= 0)
            {
                m_swaps.RemoveAt(index);
            }
        }
    }

    public void Apply()
    {
        // Objects destroyed since their last swap are forgotten here.
        List<GameObject> destroyed = new List<GameObject>();
        foreach (GameObject obj in s_applied.Keys)
        {
            if (obj == null)
            {
                destroyed.Add(obj);
            }
        }
        foreach (GameObject obj in destroyed)
        {
            s_applied.Remove(obj);
        }

        if (m_gameObject == null)
        {
            return;
        }

        if (m_swaps.Count > 0)
        {
            s_applied[m_gameObject] = new List<ColorSwap>(m_swaps);
        }
        else
        {
            s_applied.Remove(m_gameObject);
        }
    }
}
