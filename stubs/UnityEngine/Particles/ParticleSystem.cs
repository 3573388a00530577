// Stand-in for UnityEngine.ParticleSystem: keeps its settings and tracks emission over time to count live particles (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Loop = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] bool m_StartSize3D;
        [SerializeField] MinMaxCurve m_StartSize = 1f, m_StartSizeX = 1f, m_StartSizeY = 1f, m_StartSizeZ = 1f;
        [SerializeField] MinMaxGradient m_StartColor = Color.white;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] List<Burst> m_Bursts = new List<Burst>();
        [SerializeField] float m_ShapeRadius = 1f;
        [SerializeField] Vector3 m_ShapeScale = Vector3.one;
        float m_simulationSpeed = 1f;
        readonly Dictionary<int, Sprite> m_sheetSprites = new Dictionary<int, Sprite>();

        // Simulated seconds since Play, when emission ended (or infinity), and when particles were cleared.
        float m_time, m_emitEnd = float.PositiveInfinity, m_clearedAt = float.NegativeInfinity;
        bool m_playing, m_paused, m_started;
        float m_lastRealTime;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        // Brings the simulation clock up to now; a system set to play on awake starts on first use.
        void Advance()
        {
            if (!m_started)
            {
                m_started = true;
                m_lastRealTime = Time.time;
                // A system that plays on awake starts its clock at the first call into it, not
                // when its object wakes as in Unity.
                if (m_PlayOnAwake) m_playing = true;
                else m_emitEnd = float.NegativeInfinity;
            }
            if (!m_paused) m_time += (Time.time - m_lastRealTime) * m_simulationSpeed;
            m_lastRealTime = Time.time;
            if (m_playing && !m_Loop && m_time >= m_Duration) m_emitEnd = Mathf.Min(m_emitEnd, m_Duration);
        }

        IEnumerable<ParticleSystem> Systems(bool _withChildren) => _withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool _withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(_withChildren))
            {
                ps.Advance();
                if (!ps.m_playing)
                {
                    ps.m_time = 0f;
                    ps.m_emitEnd = float.PositiveInfinity;
                    ps.m_clearedAt = float.NegativeInfinity;
                }
                ps.m_playing = true;
                ps.m_paused = false;
            }
        }

        public void Pause(bool _withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(_withChildren))
            {
                ps.Advance();
                ps.m_paused = true;
            }
        }

        public void Stop(bool _withChildren = true, ParticleSystemStopBehavior _stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(_withChildren))
            {
                ps.Advance();
                ps.m_playing = false;
                ps.m_paused = false;
                ps.m_emitEnd = Mathf.Min(ps.m_emitEnd, ps.m_time);
                if (_stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_clearedAt = ps.m_time;
            }
        }

        /// <summary>Particles emitted (by rate and bursts) within the last start lifetime, up to the maximum.</summary>
        public int particleCount
        {
            get
            {
                Advance();
                // The lifetime is always taken as constantMax, so a random range counts every
                // particle as living the longest life.
                float lifetime = m_StartLifetime.constantMax;
                float from = Mathf.Max(Mathf.Max(m_time - lifetime, 0f), m_clearedAt), to = Mathf.Min(m_time, m_emitEnd);
                // The count comes from rate times elapsed time, not from simulated particles. With
                // rate 10, lifetime 5 and 3 s played, from is 0 and to is 3, giving 30.
                float count = to > from ? m_RateOverTime.constant * (to - from) : 0f;
                foreach (Burst b in m_Bursts)
                {
                    // Each burst adds its maxCount and ignores minCount, where Unity picks a count
                    // between the two. Burst times are measured from Play, so a looping system
                    // fires each burst once and not every cycle.
                    if (b.time <= to && b.time >= from && m_time - b.time < lifetime) count += b.maxCount;
                }
                return Mathf.Min(Mathf.FloorToInt(count), m_MaxParticles);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem _ps) { m_ps = _ps; }

            public float duration => m_ps.m_Duration;
            public bool loop => m_ps.m_Loop;
            public MinMaxCurve startLifetime { get => m_ps.m_StartLifetime; set => m_ps.m_StartLifetime = value; }
            public bool startSize3D => m_ps.m_StartSize3D;
            public MinMaxCurve startSize { get => m_ps.m_StartSize; set => m_ps.m_StartSize = value; }
            public MinMaxCurve startSizeX { get => m_ps.m_StartSizeX; set => m_ps.m_StartSizeX = value; }
            public MinMaxCurve startSizeY { get => m_ps.m_StartSizeY; set => m_ps.m_StartSizeY = value; }
            public MinMaxCurve startSizeZ { get => m_ps.m_StartSizeZ; set => m_ps.m_StartSizeZ = value; }
            public MinMaxGradient startColor { get => m_ps.m_StartColor; set => m_ps.m_StartColor = value; }

            /// <summary>How fast the system's time runs against game time.</summary>
            public float simulationSpeed
            {
                get => m_ps.m_simulationSpeed;
                set { m_ps.Advance(); m_ps.m_simulationSpeed = value; }
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_ps;
            internal ShapeModule(ParticleSystem _ps) { m_ps = _ps; }

            public float radius { get => m_ps.m_ShapeRadius; set => m_ps.m_ShapeRadius = value; }
            public Vector3 scale { get => m_ps.m_ShapeScale; set => m_ps.m_ShapeScale = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem _ps) { m_ps = _ps; }

            public MinMaxCurve rateOverTime { get => m_ps.m_RateOverTime; set => m_ps.m_RateOverTime = value; }
            public int burstCount => m_ps.m_Bursts.Count;
            public Burst GetBurst(int _index) => m_ps.m_Bursts[_index];
            public void SetBurst(int _index, Burst _burst) => m_ps.m_Bursts[_index] = _burst;
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem m_ps;
            internal TextureSheetAnimationModule(ParticleSystem _ps) { m_ps = _ps; }

            public void SetSprite(int _index, Sprite _sprite) => m_ps.m_sheetSprites[_index] = _sprite;
        }

        [System.Serializable]
        public struct Burst
        {
            /// <summary>Seconds after Play.</summary>
            public float time;
            public short minCount;
            public short maxCount;
        }

        /// <summary>A constant or a random value between two constants.</summary>
        [System.Serializable]
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public float constant { get => constantMax; set => constantMax = value; }

            public static implicit operator MinMaxCurve(float _constant) => new MinMaxCurve { constantMin = _constant, constantMax = _constant };
        }

        [System.Serializable]
        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color _color) => new MinMaxGradient { color = _color };
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }
}
