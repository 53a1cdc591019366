// Stand-in for the Unity engine: the legacy Animation component and AnimationClip (clips have a length and play in
// game time; nothing is animated).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class AnimationClip : Object
    {
        // Seconds; set by whoever builds the clip, since no art is loaded.
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class Animation : Behaviour
    {
        // Added clips and their names, index for index.
        List<string> m_names = new List<string>();
        List<AnimationClip> m_clips = new List<AnimationClip>();
        string m_playing;
        float m_startTime;

        // The default clip, played by Play().
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get { return m_playing != null && IsPlaying(m_playing); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = m_names.IndexOf(newName);
            if (i < 0)
            {
                m_names.Add(newName);
                m_clips.Add(clip);
            }
            else
            {
                m_clips[i] = clip;
            }
        }

        public AnimationClip GetClip(string name)
        {
            int i = m_names.IndexOf(name);
            if (i >= 0)
            {
                return m_clips[i];
            }
            return clip != null && clip.name == name ? clip : null;
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        // Plays the named clip from now, stopping any other; false when no clip has that name.
        public bool Play(string animation)
        {
            if (GetClip(animation) == null)
            {
                return false;
            }
            m_playing = animation;
            m_startTime = Time.time;
            return true;
        }

        // True until the clip's length has passed, for ever if it loops.
        public bool IsPlaying(string name)
        {
            AnimationClip playing = m_playing == name ? GetClip(name) : null;
            if (playing == null)
            {
                return false;
            }
            WrapMode mode = playing.wrapMode != WrapMode.Default ? playing.wrapMode : wrapMode;
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
            {
                return true;
            }
            return Time.time - m_startTime < playing.length;
        }

        public void Rewind()
        {
            m_startTime = Time.time;
        }

        public void Rewind(string name)
        {
            if (m_playing == name)
            {
                m_startTime = Time.time;
            }
        }

        public void Sample()
        {
        }

        public void Stop()
        {
            m_playing = null;
        }
    }
}
