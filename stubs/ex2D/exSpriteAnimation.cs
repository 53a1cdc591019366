// Stand-in for the ex2D plug-in: exSpriteAnimation, which plays sprite clips in game time (Time.deltaTime times the state's speed), shows each frame on the exSprite beside it and sends the clips' events to its GameObject.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimation : MonoBehaviour
{
    public exSpriteAnimClip defaultAnimation;
    public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();
    public bool playAutomatically;

    [System.NonSerialized] Dictionary<string, exSpriteAnimState> m_states;
    [System.NonSerialized] exSpriteAnimState m_current;
    [System.NonSerialized] bool m_playing;
    [System.NonSerialized] bool m_paused;
    // Events of the current state at or after this time have not been sent yet.
    [System.NonSerialized] float m_eventTime;
    // Changes on every Play and Stop, so that sending events stops when a receiver plays or stops.
    [System.NonSerialized] int m_playCount;

    // Interface

    public exSpriteAnimState AddAnimation(exSpriteAnimClip clip)
    {
        return AddAnimation(clip.name, clip);
    }

    public exSpriteAnimState AddAnimation(string animName, exSpriteAnimClip clip)
    {
        Init();
        if (!animations.Contains(clip))
        {
            animations.Add(clip);
        }
        exSpriteAnimState state;
        if (m_states.TryGetValue(animName, out state))
        {
            state.clip = clip;
        }
        else
        {
            state = new exSpriteAnimState(animName, clip);
            m_states.Add(animName, state);
        }
        return state;
    }

    public void RemoveAnimation(exSpriteAnimClip clip)
    {
        Init();
        animations.Remove(clip);
        List<string> names = new List<string>();
        foreach (exSpriteAnimState state in m_states.Values)
        {
            if (state.clip == clip)
            {
                names.Add(state.name);
            }
        }
        foreach (string animName in names)
        {
            if (m_current == m_states[animName])
            {
                Stop();
            }
            m_states.Remove(animName);
        }
    }

    public exSpriteAnimState GetAnimation(string animName)
    {
        Init();
        exSpriteAnimState state;
        if (animName != null && m_states.TryGetValue(animName, out state))
        {
            return state;
        }
        return null;
    }

    // The state last played or set, until it stops or a once clip ends.
    public exSpriteAnimState GetCurrentAnimation()
    {
        return m_current;
    }

    public int GetCurFrameIndex()
    {
        if (m_current == null)
        {
            return -1;
        }
        return m_current.clip.GetFrameIndex(m_current.time);
    }

    public void Play(string animName)
    {
        Play(animName, 0f);
    }

    public void Play(string animName, float time)
    {
        exSpriteAnimState state = GetAnimation(animName);
        if (state != null)
        {
            Begin(state, time);
        }
    }

    public void Play(string animName, int frame)
    {
        exSpriteAnimState state = GetAnimation(animName);
        if (state != null)
        {
            Begin(state, state.clip.GetFrameTime(frame));
        }
    }

    // Plays the state that holds the clip, adding the clip first if it has none.
    public void Play(exSpriteAnimClip clip)
    {
        Init();
        exSpriteAnimState found = null;
        foreach (exSpriteAnimState state in m_states.Values)
        {
            if (state.clip == clip)
            {
                found = state;
                break;
            }
        }
        Begin(found ?? AddAnimation(clip), 0f);
    }

    public void PlayDefault()
    {
        if (defaultAnimation != null)
        {
            Play(defaultAnimation.name);
        }
    }

    // An empty or null name asks whether any clip is playing.
    public bool IsPlaying(string animName = null)
    {
        return m_playing && m_current != null && (string.IsNullOrEmpty(animName) || m_current.name == animName);
    }

    public void Stop()
    {
        if (m_current != null)
        {
            m_current.time = 0f;
        }
        m_current = null;
        m_playing = false;
        m_paused = false;
        ++m_playCount;
    }

    public void Pause()
    {
        m_paused = true;
    }

    public void Resume()
    {
        m_paused = false;
    }

    // Shows frame `frame` of the named state (null: the current one) and makes it current; playing goes on from there if it was playing.
    public void SetFrame(string animName, int frame)
    {
        exSpriteAnimState state = animName == null ? m_current : GetAnimation(animName);
        if (state == null)
        {
            return;
        }
        m_current = state;
        state.time = state.clip.GetFrameTime(frame);
        m_eventTime = state.time;
        ShowFrame();
    }

    // Unity

    void Awake()
    {
        Init();
        if (playAutomatically && defaultAnimation != null)
        {
            PlayDefault();
        }
    }

    void Update()
    {
        if (!m_playing || m_paused || m_current == null)
        {
            return;
        }
        exSpriteAnimState state = m_current;
        int playCount = m_playCount;
        float length = state.length;
        state.time += Time.deltaTime * state.speed;

        if (state.clip.wrapMode == exSpriteAnimClip.WrapMode.Loop && length > 0f)
        {
            while (state.time >= length)
            {
                if (!SendEvents(state, playCount, length, true))
                {
                    return;
                }
                state.time -= length;
                m_eventTime = 0f;
            }
            ShowFrame();
            SendEvents(state, playCount, state.time, false);
            return;
        }

        if (state.time >= length)
        {
            state.time = length;
            ShowFrame();
            if (SendEvents(state, playCount, length, true))
            {
                // A once clip ends: it stays on its last frame and is no longer current.
                m_current = null;
                m_playing = false;
                m_paused = false;
                ++m_playCount;
            }
            return;
        }
        ShowFrame();
        SendEvents(state, playCount, state.time, false);
    }

    // Local

    void Init()
    {
        if (m_states != null)
        {
            return;
        }
        m_states = new Dictionary<string, exSpriteAnimState>();
        foreach (exSpriteAnimClip clip in animations)
        {
            if (clip != null && !m_states.ContainsKey(clip.name))
            {
                m_states.Add(clip.name, new exSpriteAnimState(clip.name, clip));
            }
        }
        if (defaultAnimation != null && !m_states.ContainsKey(defaultAnimation.name))
        {
            m_states.Add(defaultAnimation.name, new exSpriteAnimState(defaultAnimation.name, defaultAnimation));
        }
    }

    void Begin(exSpriteAnimState state, float time)
    {
        ++m_playCount;
        m_current = state;
        m_playing = true;
        m_paused = false;
        state.time = time;
        m_eventTime = time;
        ShowFrame();
    }

    void ShowFrame()
    {
        int frame = GetCurFrameIndex();
        if (frame < 0)
        {
            return;
        }
        exSpriteAnimClip.FrameInfo info = m_current.clip.frameInfos[frame];
        exSprite sprite = GetComponent<exSprite>();
        if (sprite != null && info.atlas != null)
        {
            sprite.SetSprite(info.atlas, info.index);
        }
    }

    // Sends the events from m_eventTime up to `to` (and at `to` itself when `toIncluded`); false when a receiver played or stopped a clip meanwhile.
    bool SendEvents(exSpriteAnimState state, int playCount, float to, bool toIncluded)
    {
        foreach (exSpriteAnimClip.EventInfo info in state.clip.eventInfos.ToArray())
        {
            if (info.time >= m_eventTime && (info.time < to || (toIncluded && info.time <= to)))
            {
                SendEvent(info);
                if (m_playCount != playCount)
                {
                    return false;
                }
            }
        }
        m_eventTime = to;
        return true;
    }

    void SendEvent(exSpriteAnimClip.EventInfo info)
    {
        switch (info.paramType)
        {
            case exSpriteAnimClip.EventInfo.ParamType.String:
                gameObject.SendMessage(info.methodName, info.stringParam, SendMessageOptions.DontRequireReceiver);
                break;
            case exSpriteAnimClip.EventInfo.ParamType.Float:
                gameObject.SendMessage(info.methodName, info.floatParam, SendMessageOptions.DontRequireReceiver);
                break;
            case exSpriteAnimClip.EventInfo.ParamType.Int:
                gameObject.SendMessage(info.methodName, info.intParam, SendMessageOptions.DontRequireReceiver);
                break;
            case exSpriteAnimClip.EventInfo.ParamType.Bool:
                gameObject.SendMessage(info.methodName, info.boolParam, SendMessageOptions.DontRequireReceiver);
                break;
            default:
                gameObject.SendMessage(info.methodName, SendMessageOptions.DontRequireReceiver);
                break;
        }
    }
}
