/*
 * Plays sound effects on a pool of sixteen AudioSource voices and plays music from a queue on the
 * object's own AudioSource. PlaySound claims the first idle voice if the sound's instance count is
 * below its cap, and the returned index is the handle the voice getters and setters take.
 * UpdateVoices, run from OnUpdate, frees voices whose source has finished and releases the
 * prototype's count, and StopVoice does the same on demand. Music plays queued tracks in order,
 * optionally looping and reshuffling, and stopping fades the current track over half a second
 * before any newly queued track starts. OnInit must run first, since it creates the voices, the
 * queue and the music source reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sound item description.
/// </summary>
[System.Serializable]
public class SoundProto
{
    /// <summary>
    /// Count of voices currently playing this sound, kept in step by PlaySound, StopVoice and
    /// UpdateVoices; it is not serialized, so it starts at its initializer value of zero.
    /// </summary>
    [System.NonSerialized]
    public int m_instancesCount = 0;
    /// <summary>
    /// Cap on simultaneous instances; with a value of 0, PlaySound never plays this sound.
    /// </summary>
    public int m_instancesCountMax = 1;
    /// <summary>
    /// PlaySound picks one clip at random per play by indexing with Random.Range(0, Length), so the
    /// array must hold at least one clip.
    /// </summary>
    public AudioClip[] m_clip;
}

/// <summary>
/// Music item description.
/// </summary>
[System.Serializable]
public class MusicProto
{
    public AudioClip m_clip;
}

/// <summary>
/// Sound voice.
/// </summary>
public class SoundVoice
{
    public bool m_playing;
    public SoundID m_soundID;
    public AudioSource m_source;
}

/// <summary>
/// Audio manager.
/// </summary>
public class AudioManager : MonoBehaviourSingleton<AudioManager>
{
    /// <summary>
    /// Created in InitVoices; indices into this array are the voice handles returned by PlaySound.
    /// </summary>
    private SoundVoice[] m_voices;

    /// <summary>
    /// Indexed by (int)SoundID, so the array order must match the enum.
    /// </summary>
    [Tooltip("The list of sounds")]
    public SoundProto[] m_soundProtos;
    /// <summary>
    /// Indexed by (int)MusicID, so the array order must match the enum.
    /// </summary>
    [Tooltip("The list of musics")]
    public MusicProto[] m_musicProtos;

    /// <summary>
    /// Voices count.
    /// </summary>
    private const int VoicesCount = 16;

    /// <summary>
    /// Position of the current track in m_musicQueue; -1 means no music.
    /// </summary>
    int m_musicIdx = -1;
    List<MusicID> m_musicQueue;
    bool m_musicLoop;
    /// <summary>
    /// Fade progress, counted down from 1 to 0; above 0, a fade is running and UpdateMusic scales
    /// the volume by it.
    /// </summary>
    float m_musicFadeOut;
    /// <summary>
    /// Volume captured when the fade began, so the fade scales down from that level.
    /// </summary>
    float m_musicFadeOutVolume;
    bool m_musicShuffle = true;
    float m_musicVolume = 1;
    /// <summary>
    /// Last track started, read by ShuffleMusicQueue so the same track does not open the new order.
    /// </summary>
    MusicID m_musicLastID = MusicID.None;
    AudioSource m_musicSource;

    public void OnInit()
    {
        InitVoices();
        m_musicQueue = new List<MusicID>();
        m_musicSource = GetComponent<AudioSource>();

        // Passing false only stores the volume; PlayMusic applies it when a track starts.
        SetMusicVolume(Config.instance.GetMusicVolume(), false);
    }

    private void InitVoices()
    {
        m_voices = new SoundVoice[VoicesCount];
        for (int i = 0; i < VoicesCount; ++i)
        {
            // Instantiate game object:
            GameObject voiceGO = new GameObject();
            voiceGO.name = "voice" + i;
            voiceGO.transform.parent = transform;

            // Create component:
            AudioSource source = voiceGO.AddComponent<AudioSource>();
            // Voices must not start on their own; only PlaySound starts them.
            source.playOnAwake = false;

            // Register voice:
            SoundVoice voice = new SoundVoice();
            voice.m_playing = false;
            voice.m_soundID = SoundID.None;
            voice.m_source = source;
            m_voices[i] = voice;
        }
    }

    public bool IsSoundPlaying(SoundID id)
    {
        // Reports whether any instance of the sound is playing, not whether a particular voice is.
        SoundProto proto = m_soundProtos[(int)id];
        return proto.m_instancesCount > 0;
    }

    public int PlaySound2D(SoundID id, Vector3 pos, float volume = 1.0f)
    {
        // The pan comes from how far pos lies left or right of the main camera.
        return PlaySound(id, volume, ComputePan(pos), false);
    }

    public int PlaySound(SoundID id, float volume = 1.0f, float pan = 0, bool loop = false)
    {
        SoundProto proto = m_soundProtos[(int)id];

        // When the cap is reached or all sixteen voices are busy, nothing plays and -1 is
        // returned; the voice methods index m_voices directly, so -1 must not be passed to them.
        if (proto.m_instancesCount < proto.m_instancesCountMax)
        {
            for (int i = 0; i < VoicesCount; ++i)
            {
                SoundVoice voice = m_voices[i];
                if (!voice.m_playing)
                {
                    // Register:
                    voice.m_playing = true;
                    voice.m_soundID = id;

                    int idx = UnityEngine.Random.Range (0, proto.m_clip.Length);
                    voice.m_source.clip = proto.m_clip[idx];
                    voice.m_source.volume = volume;
                    voice.m_source.panStereo = pan;
                    voice.m_source.loop = loop;
                    // Both time and timeSamples are reset so that a reused source restarts from
                    // the start of the clip.
                    voice.m_source.time = 0;
                    voice.m_source.timeSamples = 0;
                    voice.m_source.Play();

                    proto.m_instancesCount++;
                    return i;
                }
            }
        }
        return -1;
    }

    public static float ComputePan(Vector3 pos)
    {
        // side is the signed distance of pos along the camera's right axis. For example, side 3.5
        // gives (3.5-1.5)/3.5 ≈ 0.57 and side 1 clamps to 0, so anything within 1.5 units of
        // centre stays centred, and 5 units or more either way pans fully.
        float side = Vector3.Dot(Camera.main.transform.right, pos - Camera.main.transform.position);
        if (side > 0)
        {
            return Mathf.Clamp((side-1.5f)/3.5f, 0f, 1f);
        }
        else
        {
            return Mathf.Clamp((side+1.5f)/3.5f, -1f, 0f);
        }
    }

    public void StopAllVoices()
    {
        for (int i = 0; i < VoicesCount; ++i)
        {
            StopVoice(i);
        }
    }

    public void StopVoice(int voice)
    {
        SoundVoice v = m_voices[voice];
        if (v.m_playing)
        {
            // Only a playing voice decrements the count, so stopping an idle voice again leaves
            // the count unchanged.
            SoundProto p = m_soundProtos[(int)v.m_soundID];
            p.m_instancesCount--;

            v.m_playing = false;
            v.m_soundID = SoundID.None;
            v.m_source.Stop();
        }
    }

    public bool IsVoicePlaying(int voice)
    {
        SoundVoice v = m_voices[voice];
        return v.m_playing;
    }

    public void SetVoiceTime(int voice, float t)
    {
        SoundVoice v = m_voices[voice];
        if (v.m_playing)
        {
            v.m_source.time = t;
        }
    }

    public float GetVoiceTime(int voice)
    {
        SoundVoice v = m_voices[voice];
        return v.m_playing ? v.m_source.time : 0;
    }

    public float GetVoiceLength(int voice)
    {
        SoundVoice v = m_voices[voice];
        if (v.m_playing)
        {
            return v.m_source.clip.length;
        }
        return 0;
    }

    public void SetVoiceVolume(int voice, float volume)
    {
        SoundVoice v = m_voices[voice];
        // Unlike the getters, the volume and pan setters write even to an idle voice; the next
        // PlaySound on it overwrites those values.
        v.m_source.volume = volume;
    }

    public void SetVoicePos2D(int voice, Vector3 pos)
    {
        SoundVoice v = m_voices[voice];
        v.m_source.panStereo = ComputePan(pos);
    }

    public void SetVoicePan(int voice, float pan)
    {
        SoundVoice v = m_voices[voice];
        v.m_source.panStereo = pan;
    }

    public bool IsPlayingMusic()
    {
        // Music counts as playing whenever the index lies inside the queue, including during a
        // fade and between tracks.
        return 0 <= m_musicIdx && m_musicIdx < m_musicQueue.Count;
    }

    public void PlayMusic(MusicID id, bool loop)
    {
        // StopMusic empties the queue and starts a fade, so the new track starts only once
        // UpdateMusic has finished fading the old one, or on the next update if nothing was
        // audible.
        StopMusic(false);
        m_musicQueue.Add(id);
        m_musicIdx = 0;
        m_musicLoop = loop;
    }

    public void PlayMusicAll(bool loop)
    {
        StopMusic(false);
        for (int i = 0; i < 1; ++i)
        {
            m_musicQueue.Add((MusicID)i);
        }
        ShuffleMusicQueue();
        m_musicIdx = 0;
        m_musicLoop = loop;
    }

    /// <summary>
    /// Stops music.
    /// </summary>
    public void StopMusic(bool immediate = false)
    {
        // The fade starts from the stored music volume.
        m_musicFadeOutVolume = m_musicVolume;
        m_musicIdx = -1;
        m_musicQueue.Clear();
        if (immediate)
        {
            m_musicSource.Stop();
        }
        else
        {
            // UpdateMusic counts this down, and the source keeps playing until it reaches zero.
            m_musicFadeOut = 1f;
        }
    }

    /// <summary>
    /// Shuffle music queue.
    /// </summary>
    void ShuffleMusicQueue()
    {
        // Copies the queue, then fills each slot with a random entry removed from the copy, a draw
        // without replacement that gives a random permutation.
        List<MusicID> store = new List<MusicID>();
        for (int i = 0; i < m_musicQueue.Count; ++i)
        {
            store.Add(m_musicQueue[i]);
        }
        for (int i = 0; i < m_musicQueue.Count; ++i)
        {
            int idx = UnityEngine.Random.Range(0, store.Count);
            m_musicQueue[i] = store[idx];
            store.RemoveAt(idx);
        }

        // Don't play same muisic twice in a row:
        if (m_musicLastID != MusicID.None && m_musicQueue.Count > 1)
        {
            // Swaps the repeated track with a random later slot; for example, with last track 2
            // and queue [2,0,1], a pick of index 2 gives [1,0,2].
            if (m_musicQueue[0] == m_musicLastID)
            {
                int idx = UnityEngine.Random.Range(1, m_musicQueue.Count);
                m_musicQueue[0] = m_musicQueue[idx];
                m_musicQueue[idx] = m_musicLastID;
            }
        }
    }

    public void SetMusicVolume(float volume, bool immediate = false)
    {
        m_musicVolume = volume;
        if (immediate)
        {
            // If not immediate, the volume takes effect at the next PlayMusic call, and a running
            // fade keeps the volume it captured.
            m_musicSource.volume = volume;
        }
    }

    public void OnUpdate()
    {
        UpdateVoices();
        UpdateMusic();
    }

    /// <summary>
    /// Updates sound voices.
    /// </summary>
    private void UpdateVoices()
    {
        // Update sound voices:
        for (int i = 0; i < VoicesCount; ++i)
        {
            SoundVoice v = m_voices[i];
            // A source that stopped by itself means its clip ended, so the voice is freed and the
            // prototype's count is released.
            if (v.m_playing && !v.m_source.isPlaying)
            {
                v.m_playing = false;
                if (v.m_soundID != SoundID.None)
                {
                    SoundProto p = m_soundProtos[(int)v.m_soundID];
                    p.m_instancesCount--;
                    v.m_soundID = SoundID.None;
                }
            }
        }
    }

    /// <summary>
    /// Updates the music.
    /// </summary>
    private void UpdateMusic()
    {
        if (m_musicFadeOut > 0)
        {
            if (m_musicSource.isPlaying)
            {
                // At a rate of 2 per second, the fade from 1 to 0 takes half a second.
                m_musicFadeOut -= Time.deltaTime * 2.0f;
                if (m_musicFadeOut <= 0)
                {
                    m_musicSource.Stop();
                    m_musicFadeOut = 0;
                }
                else
                {
                    m_musicSource.volume = m_musicFadeOutVolume * m_musicFadeOut;
                }
            }
            else
            {
                // The source is already silent, so the fade ends at once.
                m_musicFadeOut = 0;
            }
            // Ends the fade by starting the queued track if PlayMusic queued one; after a plain
            // StopMusic the queue is empty and no music follows.
            if (m_musicFadeOut == 0 && IsPlayingMusic())
            {
                PlayMusic();
            }
        }
        else
        {
            // The source has stopped by itself, which means the track ended, so the queue
            // advances.
            if (IsPlayingMusic() && !m_musicSource.isPlaying)
            {
                // Next song:
                m_musicIdx++;
                if (m_musicIdx >= m_musicQueue.Count)
                {
                    // Queue end:
                    if (m_musicLoop)
                    {
                        // Back to start:
                        m_musicIdx = 0;
                        if (m_musicShuffle)
                        {
                            ShuffleMusicQueue();
                        }
                        PlayMusic();
                    }
                    else
                    {
                        // Clearing the queue and resetting the index makes IsPlayingMusic return
                        // false.
                        m_musicQueue.Clear();
                        m_musicIdx = -1;
                    }
                }
                else
                {
                    PlayMusic();
                }
            }
        }
    }

    private void PlayMusic()
    {
        MusicID id = m_musicQueue[m_musicIdx];
        // The volume is set after Play so that the full music volume returns after any fade.
        m_musicSource.clip = m_musicProtos[(int)id].m_clip;
        m_musicSource.Play();

        m_musicSource.volume = m_musicVolume;
        m_musicLastID = id;
    }
}
