/*
 * Runs a pooled particle effect from start to release. Awake caches the root system's duration and
 * loop flag, plus every child ParticleSystem, ParticleSize and ParticleLight, and the public
 * setters pass one value to all of those cached children. Update advances an elapsed timer and
 * drives light intensity from elapsed/duration for non-looping effects. Once playing has ended and
 * no particle is alive, Update hands the object back to ObjectPoolManager. OnTakeOut clears the
 * timer and sets IsPlaying, so each reuse from the pool starts again from zero.
 */
using System;
using System.Linq;
using UnityEngine;


public class NormalFX : MonoBehaviour, IPoolObjectHandler
{
    private ParticleSystem m_particleSystem;
    private ParticleSystem.MainModule m_main;
    private ParticleSystem[] m_particles;
    private ParticleSystem.MainModule[] m_particleMains;
    private ParticleSize[] m_sizes;
    private ParticleLight[] m_lights;

    public bool IsPlaying { get; set; }
    private float m_mainDuration;
    private bool m_mainLoop;
    private float m_elapsedTime;

    public Action OnDuractionEnd { get; set; }
    public Func<Vector3> getPosFunc;

    private void Awake()
    {
        m_particleSystem = GetComponent<ParticleSystem>();
        m_main = m_particleSystem.main;
        m_mainDuration = m_main.duration;
        m_mainLoop = m_main.loop;
        
        m_particles = GetComponentsInChildren<ParticleSystem>(true);
        m_particleMains = m_particles.Select(a => a.main).ToArray();
        m_sizes = GetComponentsInChildren<ParticleSize>(true);
        m_lights = GetComponentsInChildren<ParticleLight>(true);
    }

    public void Update()
    {
        // Sampled before the increment, so OnDuractionEnd fires only on the frame the timer
        // crosses the duration, not on later frames while leftover particles fade out.
        bool elapseValid = m_elapsedTime < m_mainDuration;
        m_elapsedTime += Time.deltaTime;

        if (!m_mainLoop && m_elapsedTime >= m_mainDuration)
        {
            IsPlaying = false;
            
            if (elapseValid)
            {
                OnDuractionEnd?.Invoke();
            }
        }

        if (!m_mainLoop)
        {
            // Example: duration 2 and elapsed 1 evaluate each light's curve at 0.5. After the end
            // the value keeps growing past 1.
            SetTimeLerp(m_elapsedTime / m_mainDuration);
        }
        
        // Looping effects only reach here through Stop. Release waits until the summed
        // particleCount of all children is zero, so trailing particles are not cut off.
        if (!IsPlaying)
        {
            int aliveParticleCount = 0;
            foreach (ParticleSystem ele in m_particles)
            {
                aliveParticleCount += ele.particleCount;
            }

            if (aliveParticleCount == 0)
            {
                ObjectPoolManager.Instance.Release<NormalFX>(this);
            }
        }
    }

    public void LateUpdate()
    {
        if (getPosFunc != null)
        {
            transform.position = getPosFunc();
        }
    }

    public void SetSize(float _range)
    {
        foreach (ParticleSize ele in m_sizes)
        {
            ele.SetSize(_range);
        }
    }

    public void SetTimeLerp(float _value)
    {
        foreach (ParticleLight ele in m_lights)
        {
            ele.SetTimeLerp(_value);
        }
    }

    public void SetColor(Color _color)
    {
        for (int i = 0; i < m_particleMains.Length; i++)
        {
            // Writing startColor through the cached module handle changes the colour of particles
            // emitted from now on.
            m_particleMains[i].startColor = _color;
        }
    }

    public void SetLayer(string _layer)
    {
        int layer = LayerMask.NameToLayer(_layer);
        foreach (ParticleSystem ele in m_particles)
        {
            ele.gameObject.layer = layer;
        }
    }

    public void Stop()
    {
        m_particleSystem.Stop(true);

        foreach (ParticleSystem ele in m_particles)
        {
            // A child with a ParticleStop component handles its own stopping. Any other child is
            // stopped together with its own children.
            ParticleStop particleStop = ele.GetComponent<ParticleStop>();
            if (particleStop != null)
            {
                particleStop.Stop();
            }
            else
            {
                ele.Stop(true);
            }
        }

        // Non-looping effects keep IsPlaying until Update sees the duration pass. A looping effect
        // has no end time, so it is marked finished here.
        if (m_particleSystem.main.loop)
        {
            IsPlaying = false;
        }
    }

    void IPoolObjectHandler.OnTakeOut()
    {
        // Without this reset a reused effect would count as already expired and never raise
        // OnDuractionEnd.
        m_elapsedTime = 0;
        IsPlaying = true;
    }

    void IPoolObjectHandler.OnPutBack()
    {
        
    }
}
