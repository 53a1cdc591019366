using UnityEngine;

/// <summary>
/// What one player slot looks like and spawns: its ghost, fodder and indicator prefabs, its effects,
/// its hero materials and its colours. SystemPlayers holds one per slot.
/// </summary>
[System.Serializable]
public class PlayerSetup
{
    [Header("Prefabs")]
    public GameObject m_ghost;
    public GameObject m_fodder;
    public GameObject m_fodderLarge;
    public GameObject m_indicator;
    public GameObject m_ghostFodderIndicator;

    [Header("Effects")]
    public GameObject m_ghostFodderIndicatorSpawnEffect;
    public GameObject m_ghostInhabitingEffect;
    public GameObject m_propSpawnEffect;
    public GameObject m_heroSpawnEffect;
    public GameObject m_ascendEffect;

    [Header("Hero")]
    public Material m_heroMaterial;
    public Material m_heroClipMaterial;

    [Header("Colours")]
    public Color m_colourGUI = Color.white;
    public Color m_colourLevelResults = Color.white;
    public Color m_colorSpecialShadowEffect = Color.white;
}
