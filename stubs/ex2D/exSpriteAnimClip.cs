// Stand-in for the ex2D plug-in: exSpriteAnimClip, a sprite animation (frames with their lengths, events at times, once or loop).
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : ScriptableObject
{
    public enum WrapMode
    {
        Once,
        Loop,
    }

    // One frame: the atlas element shown and for how many seconds.
    [System.Serializable]
    public class FrameInfo
    {
        public exAtlas atlas;
        public int index;
        public float length;
    }

    // A message sent to the animated GameObject when the clip's time passes `time`.
    [System.Serializable]
    public class EventInfo
    {
        public enum ParamType
        {
            None,
            String,
            Float,
            Int,
            Bool,
        }

        public float time;
        public string methodName;
        public ParamType paramType;
        public string stringParam;
        public float floatParam;
        public int intParam;
        public bool boolParam;
    }

    public WrapMode wrapMode = WrapMode.Once;
    public List<FrameInfo> frameInfos = new List<FrameInfo>();
    public List<EventInfo> eventInfos = new List<EventInfo>();

    // Seconds: the frames' lengths added up.
    public float length
    {
        get
        {
            float total = 0f;
            foreach (FrameInfo frame in frameInfos)
            {
                total += frame.length;
            }
            return total;
        }
    }

    // The time at which frame `frame` begins.
    internal float GetFrameTime(int frame)
    {
        float time = 0f;
        for (int i = 0; i < frame && i < frameInfos.Count; ++i)
        {
            time += frameInfos[i].length;
        }
        return time;
    }

    // The frame shown at `time`; the last frame from the clip's end on.
    internal int GetFrameIndex(float time)
    {
        float end = 0f;
        for (int i = 0; i < frameInfos.Count; ++i)
        {
            end += frameInfos[i].length;
            if (time < end)
            {
                return i;
            }
        }
        return frameInfos.Count - 1;
    }
}
