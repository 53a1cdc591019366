/*
 * Gives empty bodies to the in-animation tag methods, so tags in clips played on this object have
 * no effect. It also adds a manual loop: AnimLoopStart records the current clip's name and time,
 * and Update replays that clip from the recorded time whenever playback has stopped. PlayAnim and
 * StopAnim clear the loop.
 */
using UnityEngine;

public class MenuDisabledAnimTags : MonoBehaviour
{
    public void PlayAnim( string animName )
    {
        m_animLoopAnimName = null;
        // PlayAnim fetches the component if StopAnim or AnimLoopStart has not cached it yet.
        if (m_animComponent == null)
        {
            m_animComponent = GetComponent<exSpriteAnimation>();
        }
        m_animComponent.Play( animName );
    }

    public void StopAnim()
    {
        if (m_animComponent == null)
        {
            m_animComponent = GetComponent<exSpriteAnimation>();
        }

        m_animLoopAnimName = null;
        m_animComponent.Stop();
    }

    /* IN-ANIM TAGS */
    void AnimEffect( int i ) { }
    void AnimAttack( int i ) { }
    void AnimInputMultiplyFree( float multiplier ) { }
    void AnimInputMultiplyFreeFace( float multiplier ) { }
    void AnimInputMultiplyStop() { }
    void AnimSound(UnityEngine.Object cue) { }
    void AnimSound(string cueName) { }
    void AnimSound(int cueIndex) { }
    void AnimSoundStop() { }
    void AnimFlash(int i) { }

    void AnimLoopStart()
    {
        if (m_animComponent == null)
        {
            m_animComponent = GetComponent<exSpriteAnimation>();
        }
        if (m_animComponent.GetCurrentAnimation() != null)
        {
            // For a tag at 0.4 s in a clip named Idle, each time Idle finishes, Update restarts it
            // at 0.4 s, looping the stretch after the tag.
            m_animLoopStartTime = m_animComponent.GetCurrentAnimation().time;
            m_animLoopAnimName = m_animComponent.GetCurrentAnimation().name;
        }
    }

    void Update()
    {
        // A null or empty loop name means no loop is active.
        if (m_animComponent != null && !string.IsNullOrEmpty(m_animLoopAnimName) && !m_animComponent.IsPlaying( null ))
        {
            m_animComponent.Play(m_animLoopAnimName, m_animLoopStartTime);
        }
    }

    string m_animLoopAnimName;
    float m_animLoopStartTime = -1.0f;
    exSpriteAnimation m_animComponent;
}
