// Stand-in of the Unity engine: audio voices, particle systems, animators and animation curves.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>
        /// This stub always returns 44100, whatever the clip, unlike Unity, which reports the
        /// clip's own sample rate; timeSamples converts through this figure.
        /// </summary>
        public int frequency { get { return 44100; } }
        internal AudioClip() { }
        /// <summary>Host side: a silent clip that plays for length seconds.</summary>
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, panStereo;
        public bool loop, playOnAwake = true;
        [NonSerialized] bool m_playing;
        [NonSerialized] float m_time;

        public bool isPlaying { get { return m_playing; } }
        public float time { get { return m_time; } set { m_time = Math.Max(0f, value); } }
        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(m_time * clip.frequency); }
            set { m_time = clip == null ? 0f : (float)value / clip.frequency; }
        }
        public void Play()
        {
            if (clip == null) return;
            m_playing = true;
            if (m_time >= clip.length) m_time = 0f;
        }
        public void Stop() { m_playing = false; m_time = 0f; }

        internal override void EngineOnEnable() { if (playOnAwake) Play(); }
        internal override void EngineOnDisable() { Stop(); }
        internal override void EngineTick()
        {
            if (!m_playing) return;
            if (clip == null) { Stop(); return; }
            m_time += Time.unscaledDeltaTime;
            if (m_time < clip.length) return;
            if (loop && clip.length > 0f) m_time %= clip.length;
            else Stop();
        }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f, startLifetime = 0.5f, startSize = 1f, startRotation;
        public Color startColor = Color.white;
        public bool loop, playOnAwake = true;
        [NonSerialized] bool m_playing, m_emitting;
        [NonSerialized] float m_time, m_aliveUntil;

        public bool isPlaying { get { return m_playing; } }
        public void Play(bool withChildren = true)
        {
            m_playing = m_emitting = true;
            m_time = 0f;
            m_aliveUntil = float.MaxValue;
            if (withChildren) ForChildren(p => p.Play(false));
        }
        public void Stop(bool withChildren = true)
        {
            if (m_emitting) m_aliveUntil = m_time + startLifetime;
            m_playing = m_emitting = false;
            if (withChildren) ForChildren(p => p.Stop(false));
        }
        public void Clear(bool withChildren = true)
        {
            if (!m_emitting) m_aliveUntil = m_time;
            if (withChildren) ForChildren(p => p.Clear(false));
        }
        public bool IsAlive(bool withChildren = true)
        {
            bool alive = m_playing || m_time < m_aliveUntil;
            if (withChildren) ForChildren(p => alive |= p.IsAlive(false));
            return alive;
        }
        void ForChildren(Action<ParticleSystem> a)
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
                if (p != this) a(p);
        }

        internal override void EngineOnEnable() { if (playOnAwake) Play(false); }
        internal override void EngineTick()
        {
            if (!m_playing && m_time >= m_aliveUntil) return;
            m_time += Time.deltaTime;
            if (m_playing && !loop && m_time >= duration)
            {
                m_playing = m_emitting = false;
                m_aliveUntil = duration + startLifetime;
            }
        }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, object> m_params = new Dictionary<int, object>();
        public float speed = 1f;
        public string currentState { get; private set; } = "";

        public static int StringToHash(string name) { return (int)Crc32.Compute(Encoding.UTF8.GetBytes(name)); }

        public void SetBool(string name, bool v) { m_params[StringToHash(name)] = v; }
        public void SetBool(int id, bool v) { m_params[id] = v; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return m_params.TryGetValue(id, out v) && v is bool b && b; }
        public void SetInteger(string name, int v) { m_params[StringToHash(name)] = v; }
        public void SetInteger(int id, int v) { m_params[id] = v; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return m_params.TryGetValue(id, out v) && v is int i ? i : 0; }
        public void SetFloat(string name, float v) { m_params[StringToHash(name)] = v; }
        public void SetFloat(int id, float v) { m_params[id] = v; }
        public void SetFloat(int id, float v, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            m_params[id] = dampTime <= 0f ? v : cur + (v - cur) * Mathf.Clamp01(deltaTime / dampTime);
        }
        public float GetFloat(int id) { object v; return m_params.TryGetValue(id, out v) && v is float f ? f : 0f; }
        public void Play(string stateName) { currentState = stateName; }
        /// <summary>
        /// Switches at once and ignores transitionDuration, unlike Unity, which blends into the new
        /// state over that time; Play likewise only records the name.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { currentState = stateName; }
    }

    public class Animation : Behaviour
    {
        public string currentClip { get; private set; } = "";
        [NonSerialized] bool m_playing;
        public bool isPlaying { get { return m_playing; } }
        /// <summary>
        /// Always returns true and marks the clip playing, even for a name with no clip, unlike
        /// Unity, which returns false when the clip is missing; isPlaying then stays true until
        /// Stop, since nothing here ends a clip.
        /// </summary>
        public bool Play(string animation) { currentClip = animation; m_playing = true; return true; }
        public void CrossFade(string animation) { Play(animation); }
        public bool IsPlaying(string animation) { return m_playing && currentClip == animation; }
        public void Stop() { m_playing = false; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length { get { return keys.Length; } }
        /// <summary>
        /// Draws straight lines between neighbouring keys and uses no tangents, unlike Unity, which
        /// evaluates Hermite curves from each key's tangents.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * (t - a.time) / span;
                }
            return keys[keys.Length - 1].value;
        }
    }
}
