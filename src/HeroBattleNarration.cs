using ex2D.Detail;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HeroBattleNarrationLine
{
    public AudioClip    m_clip;
    public string[]     m_labels;
}

public class HeroBattleNarration : MonoBehaviour 
{
    [SerializeField]
    private List<HeroBattleNarrationLine>   m_lines = new List<HeroBattleNarrationLine>();

    /// <summary>
    /// Returns the live list rather than a copy, so edits by a caller change this component's
    /// lines.
    /// </summary>
    public List<HeroBattleNarrationLine> GetLines()
    {
        return m_lines;
    }
}

public class HeroBattleNarrationLabels : MonoBehaviour
{
    [SerializeField]
    private HeroBattleManager.NarrationLabels m_labels = new HeroBattleManager.NarrationLabels();
    
    /// <summary>
    /// Registers this object's labels with the battle manager once, when the object starts.
    /// </summary>
    private void Start()
    {
        SystemLevel.GetHeroBattleManager().AddNarrationLabels(m_labels);
    }

    // This function can be used as an animation event to trigger narration lines to play
    //  ( All narration lines with the passed label should play at once )
    private void AnimNarr( string label )
    {
        SystemLevel.GetHeroBattleManager().AddNarrationLabel(label);
    }
}
