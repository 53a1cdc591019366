/*
 * Holds the battle scene settings: where to find the pose group, whether a primary pose must be
 * used, narration labels, and override spawn groups with count ranges for decal, small, large and
 * feature props. GetPoses uses the assigned m_poses if there is one, and otherwise looks for a
 * SpawnGroup on the same game object.
 */
using ex2D;
using ex2D.Detail;
using UnityEngine;

public class HeroBattleScene : MonoBehaviour 
{
    [Tooltip("Alternatively to setting this, you can add a spawn group component to this game object")]
    public SpawnGroup   m_poses;

    [Tooltip("Only 1 primary pose will be used per battle, this sets whether to force a primary pose to be used for the battle")]
    public bool         m_alwaysChoosePrimary;       // Make sure one of our poses is used for the primary pose

    public HeroBattleManager.NarrationLabels m_narrationLabels;

    [Header("Override environment props:")]

    public SpawnGroup   m_propsDecal;
    public SpawnGroup   m_propsSmall;
    public SpawnGroup   m_propsLarge;
    public SpawnGroup   m_propsFeature;

    public MinMaxRange  m_maxDecalProps     = new MinMaxRange( 4.0f, 10.0f );
    public MinMaxRange  m_maxSmallProps     = new MinMaxRange( 4.0f, 10.0f );
    public MinMaxRange  m_maxLargeProps     = new MinMaxRange( 2.0f, 5.0f );
    public MinMaxRange  m_maxFeatureProps   = new MinMaxRange( 0.0f );


    public SpawnGroup GetPoses()
    {
        if( m_poses != null )
            return m_poses;

        // Returns null if m_poses is unset and no SpawnGroup component is attached.
        return GetComponent<SpawnGroup>();
    }
}
