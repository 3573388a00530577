// Stand-in for the engine's audio: AudioSource plays a clip by advancing its time each frame (no sound is made), AudioClip, AudioListener, AudioMixerGroup.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        /// <summary>Seconds; set by the clip's asset.</summary>
        public float length { get; internal set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        float m_delay;
        bool m_playing, m_paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        public bool isPlaying => m_playing && !m_paused;

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            m_delay = delay;
            m_playing = true;
            m_paused = false;
        }

        public void Pause() => m_paused = true;

        public void Stop()
        {
            m_playing = m_paused = false;
            time = 0f;
        }

        /// <summary>Playback runs in real time at the source's pitch; a clip that ends stops and rewinds unless it loops.</summary>
        void Update()
        {
            if (!isPlaying) return;
            float dt = Time.unscaledDeltaTime * pitch;
            if (m_delay > 0f) { m_delay -= Time.unscaledDeltaTime; return; }
            time += dt;
            if (clip == null || time < clip.length) return;
            if (loop) time = clip.length > 0 ? time % clip.length : 0f;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
