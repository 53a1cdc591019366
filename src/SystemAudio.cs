/*
 * Static calls reach the single instance: Play, PlayMusic and the volume calls go through Get and
 * so create it, while the stop, pause and query calls do nothing when it does not exist yet.
 * StartVoice claims a Voice from GetFreeVoice, resets it and starts its source. Update then moves
 * fades along and frees voices that ended. ApplyVolume is the one place that writes
 * AudioSource.volume, so every change to a voice's base volume, fade, type volume or multiplier
 * must be followed by a call to it. The music is an ordinary looping voice of type Music and
 * priority 0, tracked by m_music.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sounds and music through AudioSources it keeps on its own object (made on first use). Each
/// playing source is a voice with a base volume; what the source gets is the base volume times the
/// voice's fade, the volume of its type and that type's multiplier. Fades run on real time, so pause
/// and slow motion do not stretch them. At most MAX_VOICES sounds play at once: when all are busy, a
/// new sound takes the place of the least important one that is no more important than itself.
/// The sound and music volumes are kept in the PlayerPrefs across runs.
/// </summary>
public class SystemAudio : SingletonAuto<SystemAudio>
{
    /// <summary>
    /// A reusable slot tied to one AudioSource; m_inUse tells whether it is currently claimed, and
    /// StartVoice overwrites every field when it is claimed again.
    /// </summary>
    private class Voice
    {
        public AudioSource m_source;
        public AudioCue.eAudioType m_type;
        public int m_priority;
        public float m_volume;
        public float m_fade = 1f;
        public float m_fadeTarget = 1f;
        public float m_fadeSpeed = 0f;     // fade change per real second; 0 when not fading
        public bool m_stopAfterFade = false;
        /// <summary>
        /// Set by Pause, so that Update does not free the voice while its source is paused and not
        /// playing.
        /// </summary>
        public bool m_paused = false;
        public bool m_inUse = false;
    }

    private static readonly int MAX_VOICES = 32;
    private static readonly int DEFAULT_PRIORITY = 128;

    private List<Voice> m_voices = new List<Voice>();
    private Voice m_music = null;
    /// <summary>
    /// Indexed by (int) of the audio type; entry i of PLAYERPREFS_VOLUMES stores entry i of
    /// m_volumes, so the arrays must stay in the same order.
    /// </summary>
    private float[] m_volumes = new float[] { 1f, 1f };
    /// <summary>
    /// Runtime scaling of each type that is never saved; SetVolumeMultiplier clamps it to 0 or
    /// more.
    /// </summary>
    private float[] m_volumeMultipliers = new float[] { 1f, 1f };
    private static readonly string[] PLAYERPREFS_VOLUMES = { "VolumeSound", "VolumeMusic" };

    // Interface
    public static AudioSource Play(AudioCue cue)
    {
        return Play(cue, null);
    }

    public static AudioSource Play(AudioCue cue, Transform parent)
    {
        if (cue == null)
        {
            return null;
        }

        // Returns null when the clip is null or every voice is busy with a more important sound.
        Voice voice = Get.StartVoice(cue.GetClip(), cue.m_type, cue.m_priority, parent, cue.m_loop, cue.m_volume);
        return voice != null ? voice.m_source : null;
    }

    public static AudioSource Play(AudioClip clip)
    {
        return Play(clip, DEFAULT_PRIORITY, null, false, 1f);
    }

    public static AudioSource Play(AudioClip clip, int priority, Transform parent, bool loop, float volume)
    {
        Voice voice = Get.StartVoice(clip, AudioCue.eAudioType.Sound, priority, parent, loop, volume);
        return voice != null ? voice.m_source : null;
    }

    /// <summary>
    /// Starts the cue as the music, fading it in over fadeInTime while the old music fades out.
    /// </summary>
    public static AudioSource PlayMusic(AudioCue cue, float fadeInTime)
    {
        return Get.StartMusic(cue, fadeInTime, false);
    }

    /// <summary>
    /// As PlayMusic, but the new music starts where the old one is, for tracks made to run in step.
    /// </summary>
    public static void PlayMusicSynced(AudioCue cue, float fadeInTime)
    {
        Get.StartMusic(cue, fadeInTime, true);
    }

    public static void StopMusic(float fadeTime)
    {
        if (!HasInstance() || m_instance.m_music == null)
        {
            return;
        }
        m_instance.FadeOut(m_instance.m_music, fadeTime);
        // Cleared at once, even while the old track is still fading, so GetMusicPlaying and the
        // next StartMusic treat it as gone and GetFreeVoice may steal it.
        m_instance.m_music = null;
    }

    public static bool GetMusicPlaying()
    {
        // Also false while the music is paused, because a paused AudioSource does not report
        // isPlaying.
        return HasInstance() && m_instance.m_music != null && m_instance.m_music.m_source.isPlaying;
    }

    public static void Stop(AudioSource source, float fadeTime)
    {
        if (!HasInstance() || source == null)
        {
            return;
        }

        Voice voice = m_instance.m_voices.Find(x => x.m_inUse && x.m_source == source);
        if (voice != null)
        {
            m_instance.FadeOut(voice, fadeTime);
        }
    }

    public static void StopAllSounds()
    {
        if (!HasInstance())
        {
            return;
        }

        foreach (Voice voice in m_instance.m_voices)
        {
            if (voice.m_inUse && voice.m_type == AudioCue.eAudioType.Sound)
            {
                // Stops at once with no fade; the music voice is left alone because its type is
                // Music.
                m_instance.Release(voice);
            }
        }
    }

    public static void Pause(AudioClip clip)
    {
        if (!HasInstance() || clip == null)
        {
            return;
        }

        foreach (Voice voice in m_instance.m_voices)
        {
            // Affects every voice playing this clip, not just one.
            if (voice.m_inUse && voice.m_source.clip == clip)
            {
                voice.m_source.Pause();
                voice.m_paused = true;
            }
        }
    }

    public static void UnPause(AudioClip clip)
    {
        if (!HasInstance() || clip == null)
        {
            return;
        }

        foreach (Voice voice in m_instance.m_voices)
        {
            if (voice.m_inUse && voice.m_source.clip == clip)
            {
                voice.m_source.UnPause();
                voice.m_paused = false;
            }
        }
    }

    /// <summary>
    /// The base volume the clip is playing at, or 0 when it is not playing.
    /// </summary>
    public static float GetClipVolume(AudioClip clip)
    {
        if (!HasInstance() || clip == null)
        {
            return 0f;
        }

        // When several voices play the clip, this is the first one in the list.
        Voice voice = m_instance.m_voices.Find(x => x.m_inUse && x.m_source.clip == clip);
        return voice != null ? voice.m_volume : 0f;
    }

    public static void SetClipVolume(AudioClip clip, float volume)
    {
        if (!HasInstance() || clip == null)
        {
            return;
        }

        foreach (Voice voice in m_instance.m_voices)
        {
            if (voice.m_inUse && voice.m_source.clip == clip)
            {
                voice.m_volume = volume;
                m_instance.ApplyVolume(voice);
            }
        }
    }

    public static float GetVolume(AudioCue.eAudioType type)
    {
        return Get.m_volumes[(int)type];
    }

    public static void SetVolume(AudioCue.eAudioType type, float volume)
    {
        // Get makes sure the instance exists, so m_instance is not null on the next lines.
        Get.m_volumes[(int)type] = volume;
        PlayerPrefs.SetFloat(PLAYERPREFS_VOLUMES[(int)type], volume);
        m_instance.ApplyVolumes();
    }

    public static void SetVolumeMultiplier(AudioCue.eAudioType type, float multiplier)
    {
        Get.m_volumeMultipliers[(int)type] = Mathf.Max(0f, multiplier);
        m_instance.ApplyVolumes();
    }

    public static void ClearVolumeMultiplier(AudioCue.eAudioType type)
    {
        SetVolumeMultiplier(type, 1f);
    }

    // Unity
    private void Awake()
    {
        for (int i = 0; i < m_volumes.Length; ++i)
        {
            // Awake runs inside the AddComponent call in Get, so the saved volumes are loaded
            // before any sound starts.
            m_volumes[i] = PlayerPrefs.GetFloat(PLAYERPREFS_VOLUMES[i], 1f);
        }
    }

    private void Update()
    {
        float deltaTime = Time.unscaledDeltaTime;
        foreach (Voice voice in m_voices)
        {
            if (!voice.m_inUse)
            {
                continue;
            }

            if (voice.m_fadeSpeed != 0f)
            {
                // MoveTowards lands exactly on the target, which is why the equality test below
                // can end the fade.
                voice.m_fade = Mathf.MoveTowards(voice.m_fade, voice.m_fadeTarget, voice.m_fadeSpeed * deltaTime);
                if (voice.m_fade == voice.m_fadeTarget)
                {
                    voice.m_fadeSpeed = 0f;
                    if (voice.m_stopAfterFade)
                    {
                        Release(voice);
                        // The voice has already been released, so the finished-sound test below is
                        // skipped.
                        continue;
                    }
                }
                ApplyVolume(voice);
            }

            // A finished sound frees its voice; a paused one keeps it.
            if (!voice.m_source.isPlaying && !voice.m_paused)
            {
                Release(voice);
            }
        }
    }

    // Local
    private Voice StartVoice(AudioClip clip, AudioCue.eAudioType type, int priority, Transform parent, bool loop, float volume)
    {
        if (clip == null)
        {
            return null;
        }

        Voice voice = GetFreeVoice(priority);
        if (voice == null)
        {
            return null;
        }

        voice.m_inUse = true;
        voice.m_type = type;
        voice.m_priority = priority;
        voice.m_volume = volume;
        voice.m_fade = 1f;
        voice.m_fadeTarget = 1f;
        voice.m_fadeSpeed = 0f;
        voice.m_stopAfterFade = false;
        voice.m_paused = false;
        // Only the parent's position at the start is copied; the source stays a child of this
        // object and does not follow parent afterwards.
        voice.m_source.transform.position = parent != null ? parent.position : transform.position;
        voice.m_source.clip = clip;
        voice.m_source.loop = loop;
        ApplyVolume(voice);
        voice.m_source.Play();
        return voice;
    }

    private AudioSource StartMusic(AudioCue cue, float fadeInTime, bool synced)
    {
        if (cue == null)
        {
            return null;
        }

        // Read before StopMusic, because a zero fade time releases the old source at once.
        float startTime = (synced && m_music != null) ? m_music.m_source.time : 0f;
        StopMusic(fadeInTime);

        m_music = StartVoice(cue.GetClip(), AudioCue.eAudioType.Music, 0, null, true, cue.m_volume);
        if (m_music == null)
        {
            return null;
        }

        m_music.m_source.time = startTime;
        if (fadeInTime > 0f)
        {
            m_music.m_fade = 0f;
            m_music.m_fadeTarget = 1f;
            // For example, a fadeInTime of 2 gives 0.5 per real second, so the fade reaches 1
            // after 2 seconds.
            m_music.m_fadeSpeed = 1f / fadeInTime;
            ApplyVolume(m_music);
        }
        return m_music.m_source;
    }

    private void FadeOut(Voice voice, float fadeTime)
    {
        if (fadeTime <= 0f)
        {
            Release(voice);
            return;
        }

        voice.m_fadeTarget = 0f;
        // Scaling by the current fade makes the fade end in fadeTime whatever its level: fade 0.5
        // over 2 s gives 0.25 per second. The floor keeps the speed above zero when the fade is
        // already 0, so Update still reaches the target and releases the voice.
        voice.m_fadeSpeed = Mathf.Max(voice.m_fade, 0.0001f) / fadeTime;
        voice.m_stopAfterFade = true;
    }

    private Voice GetFreeVoice(int priority)
    {
        // Freed voices are reused first; the list only grows when none are free.
        Voice free = m_voices.Find(x => !x.m_inUse);
        if (free != null)
        {
            return free;
        }

        if (m_voices.Count < MAX_VOICES)
        {
            // New sources are children of this object, so they also survive scene loads.
            GameObject obj = new GameObject("AudioVoice" + m_voices.Count);
            obj.transform.parent = transform;
            free = new Voice();
            free.m_source = obj.AddComponent<AudioSource>();
            m_voices.Add(free);
            return free;
        }

        // All busy: take the least important sound, if the new one matters at least as much.
        Voice steal = null;
        foreach (Voice voice in m_voices)
        {
            // A larger number means less important. With busy priorities 50, 128 and 200, a new
            // sound of 128 steals the 200 voice, while a new sound of 255 finds nothing and is
            // dropped. Among equal priorities, the first one in the list is taken.
            if (voice == m_music || voice.m_priority < priority)
            {
                continue;
            }
            if (steal == null || voice.m_priority > steal.m_priority)
            {
                steal = voice;
            }
        }

        if (steal != null)
        {
            Release(steal);
        }
        return steal;
    }

    private void Release(Voice voice)
    {
        voice.m_source.Stop();
        // Clearing the clip keeps Pause, SetClipVolume and the other clip lookups from matching
        // this voice.
        voice.m_source.clip = null;
        voice.m_inUse = false;
        if (voice == m_music)
        {
            m_music = null;
        }
    }

    private void ApplyVolumes()
    {
        foreach (Voice voice in m_voices)
        {
            if (voice.m_inUse)
            {
                ApplyVolume(voice);
            }
        }
    }

    private void ApplyVolume(Voice voice)
    {
        int type = (int)voice.m_type;
        // For example, base 0.8, fade 0.5, type volume 0.5 and multiplier 1 give a source volume
        // of 0.2.
        voice.m_source.volume = voice.m_volume * voice.m_fade * m_volumes[type] * m_volumeMultipliers[type];
    }
}
