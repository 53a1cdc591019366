using UnityEngine;

/// <summary>
/// A sound or music asset: one of its clips, picked at random, played through SystemAudio at the
/// cue's volume. Priority follows the engine's order, 0 most important and 256 least.
/// </summary>
public class AudioCue : ScriptableObject
{
    public enum eAudioType
    {
        Sound = 0,
        Music,
    }

    public eAudioType m_type = eAudioType.Sound;
    public AudioClip[] m_clips;
    public float m_volume = 1f;
    public bool m_loop = false;
    public int m_priority = 128;

    // Interface
    public AudioSource Play()
    {
        return SystemAudio.Play(this);
    }

    public AudioClip GetClip()
    {
        if (m_clips == null || m_clips.Length == 0)
        {
            return null;
        }
        return m_clips[Random.Range(0, m_clips.Length)];
    }
}
