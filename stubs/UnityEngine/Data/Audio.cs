// Stand-in for the Unity engine: AudioClip and AudioSource (a sound "plays" for its clip's length in unscaled time;
// nothing is heard).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Seconds; set by whoever builds the clip, since no sound is loaded.
        public float length { get; set; }

        public bool LoadAudioData()
        {
            // Always true here and loads nothing, whereas Unity loads the clip's audio data.
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        bool m_playing;
        bool m_paused;
        // Unscaled time at which the sound (re)started, and its position when paused.
        float m_startTime;
        float m_pausedAt;
        // Unscaled time until which one-shot sounds play.
        float m_oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        /// <summary>
        /// Stored but unused: here playback always advances one second per second of unscaled time,
        /// whereas in Unity pitch changes the playback speed.
        /// </summary>
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get
            {
                if (m_paused)
                {
                    return false;
                }
                if (Time.unscaledTime < m_oneShotEnd)
                {
                    return true;
                }
                return m_playing && clip != null && (loop || Time.unscaledTime - m_startTime < clip.length);
            }
        }

        // Seconds into the clip.
        public float time
        {
            get
            {
                float elapsed = m_paused ? m_pausedAt : Mathf.Max(0f, Time.unscaledTime - m_startTime);
                if (clip == null || clip.length <= 0f)
                {
                    return 0f;
                }
                return loop ? elapsed % clip.length : Mathf.Min(elapsed, clip.length);
            }
            set
            {
                m_pausedAt = value;
                m_startTime = Time.unscaledTime - value;
            }
        }

        public void Play()
        {
            m_playing = true;
            m_paused = false;
            m_startTime = Time.unscaledTime;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            m_startTime += delay;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// The volumeScale argument is ignored here, whereas Unity scales the one-shot's loudness
        /// by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                m_oneShotEnd = Mathf.Max(m_oneShotEnd, Time.unscaledTime + clip.length);
            }
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_oneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!m_paused)
            {
                m_pausedAt = Mathf.Max(0f, Time.unscaledTime - m_startTime);
                m_paused = true;
            }
        }

        public void UnPause()
        {
            if (m_paused)
            {
                m_paused = false;
                m_startTime = Time.unscaledTime - m_pausedAt;
            }
        }
    }
}
