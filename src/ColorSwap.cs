using UnityEngine;

/// <summary>
/// One palette entry swap: wherever the sprite's palette has m_from, m_to is drawn instead.
/// </summary>
[System.Serializable]
public class ColorSwap
{
    public Color m_from = Color.white;
    public Color m_to = Color.white;
}
