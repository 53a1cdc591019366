/*
 * Plays legacy Animation clips on a child object made in Start, then each Update writes this
 * transform as a base pose plus the child's animated local position, z angle and scale, with the
 * position offset turned by the starting facing. Changes other code makes to the transform between
 * frames are found by comparing with the values cached last frame and added to the base, so both
 * motions combine.
 */
using System.Collections.Generic;

using UnityEngine;


public class AnimMotion : MonoBehaviour
{
    [SerializeField]
    bool m_playAutomatically = false;
    [SerializeField]
    List<AnimationClip> m_animations = null;
    [SerializeField]
    bool m_canFlip = true;

    static readonly string STR_OBJ = "Animd";

    GameObject m_animObject = null;
    Animation m_animComponent = null;

    Vector3 m_originalPosition;
    Vector3 m_cachedPosition;
    float m_originalAngle;
    float m_cachedAngle;
    Vector3 m_originalScale;
    Vector3 m_cachedScale;
    Quaternion m_originalRotation = Quaternion.identity;
    bool m_flip;

    void Start()
    {
        var effect = GetComponent<Effect>();

        if ((bool)effect)
        {
            m_originalRotation = effect.GetOriginalRotation();
        }
        else
        {
            // Without an Effect, facing comes from the right axis turned by the current rotation,
            // or the left axis when x scale isn't positive.
            m_originalRotation = Utils.GetDirectionRotation((Vector2)(transform.rotation * (transform.localScale.x > 0f ? Vector3.right : Vector3.left)));
        }

        if (m_canFlip)
        {
            // Facings strictly between 90 and 270 degrees are flipped: e.g. 135 becomes 315, and
            // Update mirrors the animated x offset to match.
            if (m_originalRotation.eulerAngles.z > 90f)
            {
                if (m_originalRotation.eulerAngles.z < 270f)
                {
                    m_flip = true;
                    m_originalRotation = Quaternion.Euler(m_originalRotation.eulerAngles.x, m_originalRotation.eulerAngles.y, 180f + m_originalRotation.eulerAngles.z);
                }
            }
        }

        // Make a new object to play animations on
        // So that we can move this object along a rotated arc based on rotation
        m_animObject = new GameObject(STR_OBJ, typeof(Animation));
        m_animObject.transform.parent = transform;
        m_animObject.transform.localPosition = Vector3.zero;
        m_animObject.transform.localRotation = Quaternion.identity;
        m_animObject.transform.localScale = Vector3.one;
        m_animComponent = m_animObject.GetComponent<Animation>();

        foreach (var animation in m_animations)
        {
            m_animComponent.AddClip(animation, animation.name);
        }
        if ( m_playAutomatically && m_animations.Count > 0 )
            m_animComponent.Play(m_animations[0].name);

        m_originalPosition = transform.position;
        m_originalAngle = transform.eulerAngles.z;
        // The scale base starts at zero, so x and y of the written scale are the child's scale
        // plus any outside changes.
        m_originalScale = Vector2.zero;

        m_cachedPosition = m_originalPosition;
        m_cachedAngle = m_originalAngle;
        m_cachedScale = transform.localScale;
    }

    void Update()
    {
        if (m_animObject == null) return;

        // E.g. if other code moved the object by (1, 0) since last frame, the base moves by (1, 0)
        // before the animated offset is added.
        m_originalPosition += transform.position - m_cachedPosition;
        Vector2 localPosition = m_animObject.transform.localPosition;
        if (m_flip)
        {
            localPosition.x = -localPosition.x;
        }
        transform.position = m_originalPosition + m_originalRotation * localPosition;

        m_originalAngle += transform.eulerAngles.z - m_cachedAngle;
        transform.eulerAngles = new Vector3(0, 0, m_originalAngle + m_animObject.transform.localEulerAngles.z);

        m_originalScale += transform.localScale - m_cachedScale;
        transform.localScale = m_originalScale + new Vector3(m_animObject.transform.localScale.x, m_animObject.transform.localScale.y, transform.localScale.z);

        // Cached after writing, so next frame's difference holds only changes made elsewhere.
        m_cachedPosition = transform.position;
        m_cachedAngle = transform.eulerAngles.z;
        m_cachedScale = transform.localScale;
    }
}
