/*
 * Runs a list of named animation states on a sprite: each state can play a clip, switch objects on
 * and off, send state names to other machines, play a sound and call listeners, and can move on to
 * its next state when its clip ends or its timer runs out. Start registers every clip with its
 * sprite animation component, enters the first state and resolves next-state names to indices.
 * Each Update advances the state timer, calls update listeners, takes the automatic transition if
 * due and then applies any queued state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


/// <summary>
/// On entering a state, m_object is set active or inactive per m_enableObject, and m_animatedObject
/// is activated and plays m_playAnimation unless that clip is reported as already playing.
/// </summary>
[Serializable]
public class AnimStateAction
{
    public GameObject m_object = null; // Object to turn on.
    public bool m_enableObject = false;

    public exSpriteAnimation m_animatedObject = null; // Object to play an animation on.
    public exSpriteAnimClip m_playAnimation = null; // Animation to play for object.
}

/// <summary>
/// Per-state link to another object: m_state is sent to it as a MsgSetState message, and if it has
/// an exSpriteAnimation, Start caches it and registers m_animation so the clip can be played on
/// entering the state.
/// </summary>
[Serializable]
public class AnimStateActionAnimate
{
    public GameObject m_object = null; // Object to play an animation on. 
    [HideInInspector]
    public exSpriteAnimation m_animatedObject = null; // Cached animated object.
    public exSpriteAnimClip m_animation = null; // Animation to play for object.
    public string m_state = null; // Which state to play.
};

[Serializable]
public class AnimState
{
    /// <summary>
    /// Bit n stands for state index n; SetState tests 1 &lt;&lt; index against the current state's
    /// mask, so only the first eleven indices have named flags.
    /// </summary>
    public enum eStates
    {
        State0 = (1 << 0),
        State1 = (1 << 1),
        State2 = (1 << 2),
        State3 = (1 << 3),
        State4 = (1 << 4),
        State5 = (1 << 5),
        State6 = (1 << 6),
        State7 = (1 << 7),
        State8 = (1 << 8),
        State9 = (1 << 9),
        State10 = (1 << 10),
    };
    public string m_name = string.Empty;
    /// <summary>
    /// Seconds before the automatic move to m_nextState, read as its float value; a zero value
    /// without a max never fires.
    /// </summary>
    public MinMaxRange m_transitionOnTime = new MinMaxRange(0);
    public exSpriteAnimClip m_animation;
    public bool m_transitionOnFinish;
    public string m_nextState = string.Empty;
    [HideInInspector]
    public int m_nextStateId = -1;
    [BitMask(typeof(eStates))]
    public eStates m_allowedTransitions = (eStates)(-1);
    public AudioCue m_sound;
    public List<AnimStateAction> m_actions = new List<AnimStateAction>();
    public List<GameObject> m_turnOn;
    public List<GameObject> m_turnOff;
    public List<AnimStateActionAnimate> m_animate;
};

public class AnimStateMachine : MonoBehaviour
{
    public delegate void DelegateUpdateState (int stateId, string stateName);
    public delegate void DelegateOnEnterState (int oldStateId, string oldStateName);
    public delegate void DelegateOnExitState (int newStateId, string newStateName);

    private exSpriteAnimation m_animComponent;

    public List<AnimState> m_states = new List<AnimState> ();
    /// <summary>
    /// Index into m_states of the current state, -1 before any is entered or after Recycle.
    /// </summary>
    private int m_state = -1;
    private float m_stateTime;
    /// <summary>
    /// State to enter at the end of the next Update, -1 for none.
    /// </summary>
    private int m_stateQueued = -1;
    /// <summary>
    /// Message name matching MsgSetState, used by OnEnterState to set the state of linked objects
    /// through SendMessage.
    /// </summary>
    public static readonly string STR_MSGSETSTATE = "MsgSetState";

    List<DelegateUpdateState> m_delegateUpdateState = new List<DelegateUpdateState> ();
    List<DelegateOnEnterState> m_delegateOnEnterState = new List<DelegateOnEnterState> ();
    List<DelegateOnExitState> m_delegateOnExitState = new List<DelegateOnExitState> ();

    /// <summary>
    /// Appends rather than replaces, so each call adds another listener and the same one can be
    /// added twice; the lists are only emptied by Recycle.
    /// </summary>
    public void SetDelegateUpdateState (DelegateUpdateState delegateUpdateState)
    {
        m_delegateUpdateState.Add (delegateUpdateState);
    }

    public void SetDelegateOnEnterState (DelegateOnEnterState delegateOnEnterState)
    {
        m_delegateOnEnterState.Add (delegateOnEnterState);
    }

    public void SetDelegateOnExitState (DelegateOnExitState delegateOnExitState)
    {
        m_delegateOnExitState.Add (delegateOnExitState);
    }

    // Returns the current state index.
    public int GetState ()
    {
        return m_state;
    }

    // Returns current state name.
    public string GetStateName ()
    {
        return (m_state == -1 ? string.Empty : m_states [m_state].m_name);
    }

    // Returns the time since the current state was started.
    public float GetStateTime ()
    {
        return m_stateTime;
    }

    // Returns the time remaining until the anim transitions, returns negative as unknown.
    public float GetStateTimeRemaining ()
    {
        if ( m_state < 0 ) 
        {
            return -1;
        }

        var stateData = m_states[m_state];

        // A timed state reports its float duration minus elapsed time, e.g. 3 - 1.2 = 1.8;
        // otherwise a finish-triggered state uses the remaining time of the clip now playing.
        if ( !stateData.m_transitionOnTime.IsZero () )
        {
            return (float)stateData.m_transitionOnTime - m_stateTime;
        }
        else if ( stateData.m_transitionOnFinish && m_animComponent != null && m_animComponent.GetCurrentAnimation () != null )
        {
            return m_animComponent.GetCurrentAnimation ().length - m_animComponent.GetCurrentAnimation ().time;
        }

        return -1;
    }

    public int GetStateId (string stateName)
    {
        // Linear search returning the first match, so with duplicate names the later states can't
        // be found by name.
        for (var i = 0; i < m_states.Count; i++)
        {
            if (stateName == m_states [i].m_name)
            {
                return i;
            }
        }
        return -1;
    }

    // Returns the animation for the given state Id.
    public exSpriteAnimClip GetStateAnimation ( int i )
    {
        if ( m_states.IsIndexValid<AnimState>(i) ) 
        {
            return m_states[i].m_animation;
        }
        return null;
    }

    // Returns the transition time for the given state.
    public float GetStateTransitionTime (string stateName)
    {
        var stateId = GetStateId (stateName);
        if ( stateId != -1) 
        {
            var state = m_states[stateId];
            // When the state also waits for its clip, the longer of the two counts: time 1 with a
            // 1.5 s clip gives 1.5.
            return state.m_transitionOnFinish && state.m_animation != null ? Mathf.Max ( (float)state.m_transitionOnTime, state.m_animation.length ) : (float)state.m_transitionOnTime;
        }
        return 0;
    }

    // Sets the transition time for the given state.
    public void SetStateTransitionTime (string stateName, float time)
    {
        var stateId = GetStateId (stateName);
        if (stateId != -1)
        {
            var state = m_states[stateId];
            // AnimState is a class, so replacing the range on the list entry changes the state in
            // place; an unknown name is ignored.
            state.m_transitionOnTime = new MinMaxRange (time);
        }
    }

    // Tries to find and set state but wont produce an error if the state is missing.
    public void SetStateIfFound ( string stateName )
    {
        var stateId = GetStateId (stateName);
        if ( stateId != -1) 
        {
            SetState ( stateId );
        }
    }

    // Finds and sets a state by name.
    public void SetState (string stateName)
    {
        var stateId = GetStateId (stateName);
        if ( stateId != -1) 
        {
            SetState ( stateId );
        }
        else
        {
            if ( SystemDebug.ErrorsEnabled ) Debug.LogError ( "Tried to set invalid state name: " + stateName );
        }
    }

    // Special function to use with messages as only single variable is support with a message.
    public void MsgSetState (string stateName)
    {
        SetState (stateName);
    }

    // Special function to use within the AnimStateMachine, only single var is supported.
    public void AnimSetState (string stateName)
    {
        SetState (stateName);
    }

    // Queues a state to change to at the end of the next frame.
    public void QueueState (int state)
    {
        m_stateQueued = state;
    }

    // Queues a state to change to at the end of the next frame.
    public void QueueState (string stateName)
    {
        // An unknown name gives -1, which leaves nothing queued and discards any earlier queued
        // state.
        QueueState (GetStateId (stateName));
    }

    // Queues a state to change to at the end of the next frame.
    public void QueueStateIfFound (string stateName)
    {
        var stateId = GetStateId (stateName);
        if ( stateId != -1) 
        {
            QueueState ( stateId );
        }
    }

    // Special function to use within the AnimStateMachine, only single var is supported.
    public void AnimQueueState (string stateName)
    {
        QueueState (stateName);
    }

    // Special function to use with messages as only single variable is support with a message.
    public void MsgQueueState (string stateName)
    {
        QueueState (stateName);
    }

    // Associates a new animation with a state.
    public void SetStateAnim (string stateName, exSpriteAnimClip animation)
    {
        SetStateAnim (GetStateId (stateName), animation);
    }

    // Associates a new animation with a state by id.
    public void SetStateAnim (int stateId, exSpriteAnimClip animation)
    {
        // Fetched here as well, as this can run before Start has cached the component.
        if (m_animComponent == null)
        {
            m_animComponent = GetComponent<exSpriteAnimation> ();
        }

        // Null clips and ids that fail the index check, including -1 from an unknown name, are
        // ignored.
        if (animation && m_states.IsIndexValid<AnimState>(stateId))
        {
            if (m_states[stateId].m_animation != null)
            {
                m_animComponent.RemoveAnimation(m_states[stateId].m_animation);
            }
            m_animComponent.AddAnimation(animation);
            m_states[stateId].m_animation = animation;
        }
    }

    private void Start ()
    {
        m_animComponent = GetComponent<exSpriteAnimation> ();

        foreach (AnimState state in m_states)
        {
            // Every clip the states can play is registered with its component here, since playback
            // later goes by clip name.
            if (m_animComponent && state.m_animation)
            {
                m_animComponent.AddAnimation (state.m_animation);
            }

            for (int i = 0; i < state.m_animate.Count; ++i)
            {
                var animate = state.m_animate [i];
                if (animate.m_object != null && animate.m_animation != null)
                {
                    animate.m_animatedObject = animate.m_object.GetComponent<exSpriteAnimation> ();
                    if (animate.m_animatedObject != null)
                    {
                        animate.m_animatedObject.AddAnimation (animate.m_animation);
                    }
                }
            }

            foreach (AnimStateAction action in state.m_actions)
            {
                if (action.m_animatedObject && action.m_playAnimation)
                {
                    action.m_animatedObject.AddAnimation (action.m_playAnimation);
                }
            }
        }

        // Enters the first state, or the current one if already set, before next-state ids are
        // resolved; automatic transitions only run in Update, so they see the resolved ids.
        OnSpawn ();

        foreach (AnimState state in m_states)
        {
            if (!string.IsNullOrEmpty (state.m_nextState))
            {
                state.m_nextStateId = GetStateId (state.m_nextState);
            }
            else
            {
                state.m_nextStateId = -1;
            }
        }

        if (m_animComponent != null)
        {
            // Force the sprite mesh to update after the anim has positioned it.
            var sprite = GetComponent<exSprite> ();
            if (sprite.meshFilter != null)
            {
                sprite.UpdateMesh (sprite.meshFilter.mesh);
            }
        }
    }

    /// <summary>
    /// Returns the machine to its unset state: no current or queued state, no listeners and a
    /// zeroed timer.
    /// </summary>
    private void Recycle (GameObject prefab)
    {
        m_state = -1;
        m_stateQueued = -1;
        m_delegateUpdateState.Clear ();
        m_delegateOnEnterState.Clear ();
        m_delegateOnExitState.Clear ();
        m_stateTime = 0;
    }

    private void OnSpawn ()
    {
        if (m_states.Count > 0)
        {
            SetState (m_state > -1 ? m_state : 0);
        }
    }

    private void Update ()
    {
        // The timer runs even with no state; SetState zeroes it on every entry.
        m_stateTime += Time.deltaTime;
        if (m_state >= 0)
        {
            foreach (var callback in m_delegateUpdateState)
            {
                callback ( m_state, m_states[m_state].m_name );
            }
        }
        if (m_state >= 0)
        {
            var state = m_states [m_state];

            bool transition = false;
            if (state.m_transitionOnFinish && m_animComponent)
            {
                // For a finish-triggered state, the move happens once IsPlaying(null) reports
                // false.
                transition |= !m_animComponent.IsPlaying (null);
            }
            // E.g. a range of 2 triggers once more than 2 s have passed in the state.
            transition |= ((float)state.m_transitionOnTime > 0 || state.m_transitionOnTime.m_hasMax) && m_stateTime > (float)state.m_transitionOnTime;
            if (transition && state.m_nextStateId != -1)
            {
                // The range's Randomise is called before leaving, so the next stay in this state
                // uses the value it leaves.
                state.m_transitionOnTime.Randomise ();
                SetState (state.m_nextStateId);
            }
        }
        if (m_stateQueued != -1)
        {
            // Cleared before SetState so the queued id is used once; SetState also clears
            // m_stateQueued, so an automatic transition above already dropped any pending queue
            // this frame.
            var queued = m_stateQueued;
            m_stateQueued = -1;
            SetState ( queued );
        }
    }

    private void OnEnterState (int oldState)
    {
        // Runs after m_state holds the new index. Turn-on objects are activated before turn-off
        // ones are deactivated, so an object in both lists ends inactive, and actions run later,
        // so their m_enableObject wins over both lists.
        var state = m_states [m_state];
        var count = state.m_turnOn.Count;
        for (var i = 0; i < count; ++i)
        {
            var obj = state.m_turnOn [i];
            if (obj != null)
            {
                obj.SetActive (true);
            }
        }
        // The state's clip is only started if IsPlaying reports it isn't playing, so entering a
        // state that shares the current clip doesn't restart it.
        if (m_animComponent != null && state.m_animation != null && !m_animComponent.IsPlaying (state.m_animation.name))
        {
            m_animComponent.Play (state.m_animation.name);
        }
        count = state.m_animate.Count;
        for (var i = 0; i < count; ++i)
        {
            var animate = state.m_animate [i];
            if (!string.IsNullOrEmpty (animate.m_state) && animate.m_object != null)
            {
                // DontRequireReceiver lets the message go to objects without a MsgSetState
                // handler.
                animate.m_object.SendMessage (STR_MSGSETSTATE, animate.m_state, SendMessageOptions.DontRequireReceiver);
            }
            if (animate.m_animatedObject != null && animate.m_animation != null)
            {
                animate.m_animatedObject.gameObject.SetActive (true);
                if (!animate.m_animatedObject.IsPlaying (animate.m_animation.name))
                {
                    animate.m_animatedObject.Play (animate.m_animation.name);
                }
            }
        }
        count = state.m_turnOff.Count;
        for (var i = 0; i < count; ++i)
        {
            var obj = state.m_turnOff [i];
            if (obj != null)
            {
                obj.SetActive (false);
            }
        }

        if ( state.m_sound )
        {
            SystemAudio.Play ( state.m_sound, transform );
        }

        foreach (AnimStateAction action in state.m_actions)
        {
            if (action.m_object != null)
            {
                action.m_object.SetActive (action.m_enableObject);
            }

            if (action.m_animatedObject != null && action.m_playAnimation != null)
            {
                action.m_animatedObject.gameObject.SetActive (true);
                if (!action.m_animatedObject.IsPlaying (action.m_playAnimation.name))
                {
                    action.m_animatedObject.Play (action.m_playAnimation.name);
                }
            }
        }

        // Enter listeners receive the previous state and are skipped on the first entry, when
        // there was none.
        if (oldState >= 0)
        {
            foreach (var callback in m_delegateOnEnterState)
            {
                callback (oldState, m_states [oldState].m_name);
            }
        }
    }

    private void OnExitState (int newState)
    {
        // Exit listeners receive the state being entered, before m_state changes, so GetState
        // still returns the old one.
        if (newState >= 0)
        {
            foreach (var callback in m_delegateOnExitState)
            {
                callback (newState, m_states [newState].m_name);
            }
        }
    }

    /// <summary>
    /// A move is refused when the current state's nonzero mask lacks bit 1 &lt;&lt; state: e.g.
    /// mask State2 | State5 (36) rejects index 3 (8), since 36 &amp; 8 is 0. The check is skipped
    /// while m_state is 0 or -1.
    /// </summary>
    public void SetState (int state)
    {
        if ( m_state > 0 )
        {
            var allowedTransitions = (int)m_states[m_state].m_allowedTransitions;
            if ( allowedTransitions != 0 && (allowedTransitions & (1 << state) ) == 0 )
            {
                return;
            }
        }

        // The timer is reset only after entry work, so enter listeners still see the old state's
        // time.
        m_stateQueued = -1;
        OnExitState ( state );
        var oldState = m_state;
        m_state = state;
        OnEnterState (oldState);
        m_stateTime = 0;
    }
}
