/*
 * Keeps an inspector-set colour table in a persistent singleton and maps enum values onto it,
 * falling back to black for any value the table does not cover.
 */
using UnityEngine;
using System;

[Serializable]
public class ColourPreset {
    public string m_name;
    public Color m_colour;
}

public class Colours : Singleton<Colours> {
    [SerializeField]
    ColourPreset[] m_colours;

    public static bool HasColour(eColour colour) {
        // Slot 0 never counts, so with 4 presets only values 1 to 3 match.
        return (int)colour > 0 && (int)colour < Singleton<Colours>.Instance.m_colours.Length;
    }

    public static Color GetColour(eColour colour) {
        if (HasColour(colour)) {
            return Singleton<Colours>.Instance.m_colours[(int)colour].m_colour;
        }
        return Color.black;
    }

    void Awake() {
        SetSingleton();
        DontDestroyOnLoad(this);
    }
}
