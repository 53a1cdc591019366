/*
 * Holds the setup for one pose in a hero battle: a primary flag, animations to choose from,
 * effects to drop when the fight begins, narration labels, and a spawn rectangle and flip flag for
 * each quadrant. GetSpawnArea and GetFlip turn a HeroBattleManager.eQuadrant into the matching
 * field, so the caller chooses the quadrant first and then reads both values for it.
 */
using ex2D;
using ex2D.Detail;
using System.Collections.Generic;
using UnityEngine;

public class HeroBattlePose : MonoBehaviour 
{
    [Tooltip("Only 1 primary pose will be selected per battle")]
    [Header("Pose Setup")]
    public bool                      m_primary;

    [Tooltip("Animation is randomly selected from this list")]
    public List<exSpriteAnimClip>    m_animations;
    public AnimationClip             m_unityAnimation;

    [Tooltip("Stuff to drop when fight begins")]
    public List<DamageEffectData>    m_spawnOnFight;
    public HeroBattleManager.NarrationLabels m_narrationLabels;

    [Header("When should pose be flipped?")]
    public bool                     m_flipLeft;
    /// <summary>
    /// By default only the right and bottom quadrants flip the pose, and left and top do not.
    /// </summary>
    public bool                     m_flipRight = true;
    public bool                     m_flipTop;
    public bool                     m_flipBottom = true;

    [Header("Spawn areas")]
    public Rect                     m_spawnAreaLeft;
    public Rect                     m_spawnAreaRight;
    public Rect                     m_spawnAreaTop;
    public Rect                     m_spawnAreaBottom;

    /// <summary>
    /// Returns the rectangle set for the quadrant. Any enum value outside the four cases falls back
    /// to the left area.
    /// </summary>
    public Rect GetSpawnArea( HeroBattleManager.eQuadrant quadrant )
    {
        switch(quadrant)
        {
        case HeroBattleManager.eQuadrant.Left:
            return m_spawnAreaLeft;
        case HeroBattleManager.eQuadrant.Right:
            return m_spawnAreaRight;
        case HeroBattleManager.eQuadrant.Top:
            return m_spawnAreaTop;
        case HeroBattleManager.eQuadrant.Bottom:
            return m_spawnAreaBottom;
        }

        return m_spawnAreaLeft;
    }

    public bool GetFlip( HeroBattleManager.eQuadrant quadrant )
    {
        switch(quadrant)
        {
        case HeroBattleManager.eQuadrant.Left:
            return m_flipLeft;
        case HeroBattleManager.eQuadrant.Right:
            return m_flipRight;
        case HeroBattleManager.eQuadrant.Top:
            return m_flipTop;
        case HeroBattleManager.eQuadrant.Bottom:
            return m_flipBottom;
        }

        // A quadrant value that matches no case falls back to the left setting, the same way
        // GetSpawnArea does.
        return m_flipLeft;
    }
}
