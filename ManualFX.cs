/*
 * Particle effect advanced each frame by an external caller through ManualUpdate and
 * ManualLateUpdate, and released to the object pool once finished. ManualUpdate tracks elapsed
 * time against the root system's duration and fires OnDuractionEnd once for non-looping effects.
 * It also pauses far-invisible effects when far or off screen, feeds progress to ParticleLight
 * children and syncs simulation speed. The static fxs list holds enabled instances, added in
 * OnEnable and removed in OnDisable, and OnTakeOut resets per-use state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ManualFX : MonoBehaviour, IPoolObjectHandler
{
    public static List<ManualFX> fxs = new List<ManualFX>();

    public Action OnDuractionEnd { get; set; }

    private ParticleSystem m_particleSystem;

    private ParticleSystem.MainModule m_main;

    private ParticleSystemRenderer m_renderer;

    private ParticleSystem[] m_particles;

    /// <summary>
    /// MainModule values act as handles to their systems, so setting properties on the local copies
    /// in SetSimulationSpeed and SetColor still changes the particles.
    /// </summary>
    private ParticleSystem.MainModule[] m_particleMains;

    /// <summary>
    /// Starts at -1, which differs from any real scale, so the first comparison in ManualUpdate
    /// applies a speed if nothing has set one yet.
    /// </summary>
    public float timeScale = -1f;

    private ParticleSize[] m_sizes;

    private ParticleLight[] m_lights;

    private float m_mainDuration;

    private bool m_mainLoop;

    private float m_elapsedTime;

    private bool m_isFarInvisible;

    private bool m_isPausing;

    private bool m_isStopped;

    public bool isPlaying;

    public Vector3 pos;

    public bool isFollowPos;

    public Func<Vector3> getPosFunc;

    private void Awake()
    {
        m_particleSystem = GetComponent<ParticleSystem>();
        m_main = m_particleSystem.main;
        m_renderer = GetComponent<ParticleSystemRenderer>();

        // Duration and loop are read once here, so ManualUpdate does not see later runtime changes
        // to the root main module.
        m_mainDuration = m_main.duration;
        m_mainLoop = m_main.loop;

        m_particles = GetComponentsInChildren<ParticleSystem>(true);

        m_particleMains = m_particles.Select(a => a.main).ToArray();

        m_sizes = GetComponentsInChildren<ParticleSize>(true);

        m_lights = GetComponentsInChildren<ParticleLight>(true);
    }

    private void OnEnable()
    {
        fxs.Add(this);
    }

    private void OnDisable()
    {
        fxs.Remove(this);
    }

    public void ManualUpdate(float _timeScale, float _deltaTime, bool _isFar, Camera _cam)
    {
        // Records whether the effect was still inside its duration before this frame's delta, so
        // OnDuractionEnd fires only on the crossing frame. With duration 2, elapsed 1.95 and delta
        // 0.1, it fires once and never again.
        bool isDurationEnd = m_elapsedTime < m_mainDuration;

        m_elapsedTime += _deltaTime;

        if (!m_mainLoop && m_elapsedTime >= m_mainDuration)
        {
            isPlaying = false;

            if (isDurationEnd)
            {
                OnDuractionEnd?.Invoke();
            }
        }

        // Only far-invisible effects that are still playing and not stopped toggle pause. Visible
        // means not far, timeScale not 0, in front of the camera and within a 10% margin around
        // the viewport.
        if (m_isFarInvisible && isPlaying && !m_isStopped)
        {
            bool visible = !_isFar && timeScale != 0f;
            if (visible)
            {
                Vector3 pos = _cam.WorldToViewportPoint(transform.position);
                visible = pos.z > 0 && pos.x > -0.1f && pos.x < 1.1f && pos.y > -0.1f && pos.y < 1.1f;
            }

            if (visible && m_isPausing)
            {
                m_particleSystem.Play(true);
                m_isPausing = false;
            }
            else if (!visible && !m_isPausing)
            {
                m_particleSystem.Pause(true);
                m_isPausing = true;
            }
        }

        if (!m_mainLoop)
        {
            // Normalized progress, for example 0.5 at half duration; it goes above 1 once the
            // duration has passed.
            SetTimeLerp(m_elapsedTime / m_mainDuration);
        }

        if (timeScale != _timeScale)
        {
            SetSimulationSpeed(_timeScale);
        }

        // Release waits until every system, children included, has no live particles, so remaining
        // particles are not cut off.
        if (!isPlaying)
        {
            int particleCount = 0;
            foreach (ParticleSystem particle in m_particles)
            {
                particleCount += particle.particleCount;
            }

            if (particleCount == 0)
            {
                ObjectPoolManager.Instance.Release<ManualFX>(this);
            }
        }
    }

    public void ManualLateUpdate(bool _isFar)
    {
        // Returns early when the effect is far-invisible and far, or when there is no follow
        // function; && binds tighter than ||.
        if (m_isFarInvisible && _isFar || !isFollowPos) return;

        Vector3 _pos = getPosFunc.Invoke();
        // The transform is written only when the followed position changed.
        if (pos != _pos)
        {
            pos = _pos;
            transform.position = pos;
        }
    }

    public void SetFollowFunc(Func<Vector3> _getPosFunc)
    {
        // Passing null turns following off.
        isFollowPos = _getPosFunc != null;
        getPosFunc = _getPosFunc;
    }

    public void SetSimulationSpeed(float _timeScale)
    {
        timeScale = _timeScale;
        int length = m_particleMains.Length;
        for (int i = 0; i < length; i++)
        {
            var main = m_particleMains[i];
            main.simulationSpeed = timeScale;
        }
    }

    public void SetSize(float _range)
    {
        foreach (var particleSize in m_sizes)
        {
            particleSize.SetSize(_range);
        }
    }

    public void SetTimeLerp(float _value)
    {
        foreach (var particleLight in m_lights)
        {
            particleLight.SetTimeLerp(_value);
        }
    }

    public void SetColor(Color _color)
    {
        int length = m_particleMains.Length;
        for (int i = 0; i < length; i++)
        {
            ParticleSystem.MainModule main = m_particleMains[i];

            main.startColor = _color;
        }
    }

    public void SetFarInvisible()
    {
        if (m_isFarInvisible) return;

        m_isFarInvisible = true;

        m_particleSystem.Pause(true);
        m_isPausing = true;

        // The flag and the layer change persist across pool reuse, because OnTakeOut resets
        // neither.
        int layer = LayerMask.NameToLayer("Distance_0-2");
        foreach (var particle in m_particles)
        {
            particle.gameObject.layer = layer;
        }
    }

    public void Stop()
    {
        // Play first unpauses a system that far-invisibility paused, then Stop halts it and its
        // children.
        m_particleSystem.Play(true);
        m_particleSystem.Stop(true);
        m_isStopped = true;

        foreach (var particle in m_particles)
        {
            // Children with a ParticleStop component stop through it; the rest are stopped
            // directly.
            ParticleStop particleStop = particle.GetComponent<ParticleStop>();
            if (particleStop != null)
            {
                particleStop.Stop();
            }
            else
            {
                particle.Stop(true);
            }
        }

        // Looping effects never reach the duration check in ManualUpdate, so they are marked
        // finished here; non-looping ones finish by elapsed time.
        if (m_particleSystem.main.loop)
        {
            isPlaying = false;
        }
    }

    void IPoolObjectHandler.OnTakeOut()
    {
        m_elapsedTime = 0f;
        isPlaying = true;
        m_isPausing = false;
        m_isStopped = false;
        // Applies the current level time scale at take-out instead of waiting for the next
        // ManualUpdate.
        SetSimulationSpeed(Level.currentTimeScale);
    }

    void IPoolObjectHandler.OnPutBack()
    {

    }
}
