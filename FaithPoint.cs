/*
 * Animates a particle effect that rises from a world point and then flies to a faith counter on
 * the level HUD. FlyFrom sets it up with a random rise point and durations drawn from the level's
 * rogueRandom. Tick, called each frame by its owner, advances two timers that run together and
 * returns true once the flight is over. Awake caches the transform and child particle modules, so
 * it must run before FlyFrom, SetSize or SetColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FaithPoint : MonoBehaviour
{
    /// <summary>
    /// Holds every currently enabled instance; OnEnable adds it and OnDisable removes it.
    /// </summary>
    public static HashSet<FaithPoint> faithPoints = new HashSet<FaithPoint>(256);
    /// <summary>
    /// Seconds the flight toward the HUD waits after FlyFrom; it also lengthens the total lifetime
    /// checked in Tick.
    /// </summary>
    public float delay = 0.4f;

    public Transform trans;
    public GameObject fxObj;
    public bool isPaganism;
    
    public Config_Faith faith;
    public Vector3 startPos;
    public Vector3 upPos;
    public float moveUpTime;
    public float moveUpDuration;
    public float flyTime;
    public float flyDuration;
    public UI_LevelHud hud;
    
    private ParticleSize[] m_sizes;
    private ParticleSystem.MainModule[] m_particleMains;

    private void Awake()
    {
        trans = transform;
        m_sizes = GetComponentsInChildren<ParticleSize>(true);
        m_particleMains = GetComponentsInChildren<ParticleSystem>(true).Select(a => a.main).ToArray();
    }

    private void OnEnable()
    {
        faithPoints.Add(this);
    }

    private void OnDisable()
    {
        faithPoints.Remove(this);
    }

    public void FlyFrom(Config_Faith faithConfig, int value, Vector3 startPosition)
    {
        var random = Level.I.rogueRandom;

        faith = faithConfig;
        isPaganism = faithConfig.IsPaganism;
        hud = UIManager.Instance.GetView<UI_LevelHud>();
        trans.position = startPosition;
        startPos = startPosition;
        upPos = startPosition + Vector3.up * 2f + RandomExtend.NextOffset(random, RandomExtend.Range(random, 0f, 2f));

        moveUpTime = 0;
        flyTime = 0;
        moveUpDuration = RandomExtend.Range(random, 0.4f, 0.7f);
        flyDuration = RandomExtend.Range(random, 1f, 1.5f);

        SetColor(faithConfig.color);
        UpdatePosition(0);
    }

    public bool Tick(float deltaTime)
    {
        moveUpTime += deltaTime;
        flyTime += deltaTime;

        UpdatePosition(deltaTime);
        
        // Finishes at flyDuration plus delay, so a flyDuration of 1.2 and a delay of 0.4 end it
        // 1.6 seconds after FlyFrom.
        if (flyTime >= flyDuration + delay)
        {
            return true;
        }
        return false;
    }

    private void UpdatePosition(float dt)
    {
        float t1 = Mathf.Clamp01(moveUpTime / moveUpDuration);
        // Until delay has passed, t2 clamps to 0 and the point only rises. The rise and flight
        // overlap when moveUpDuration exceeds delay.
        float t2 = Mathf.Clamp01((flyTime - delay) / flyDuration);

        t1 = EaseOutQuad(t1);
        t2 = EaseInQuart(t2);

        // The target is read every frame, so the point follows the HUD position if it moves.
        var targetPos = GetTargetWorldPos();
        var currentUpTargetPos = Vector3.Lerp(startPos, upPos, t1);
        trans.position = Vector3.Lerp(currentUpTargetPos, targetPos, t2);
    }

    private Vector3 GetTargetWorldPos()
    {
        if (Level.I.IsSandBox)
        {
            return hud.GetSandBoxFaithWorldPos(faith);
        }
        if (!isPaganism)
        {
            return hud.OlympionFaithWorldPos;
        }
        return hud.PaganismFaithWorldPos;
    }

    /// <summary>
    /// For 0.5 this returns 0.75, starting fast and slowing down. EaseInQuart returns 0.0625 for
    /// 0.5, starting slow and speeding up.
    /// </summary>
    private float EaseOutQuad(float x)
    {
        return 1f - (1f - x) * (1f - x);
    }
    private float EaseInQuart(float x)
    {
        return x * x * x * x;
    }

    public void SetSize(float _range)
    {
        for (int j = 0; j < m_sizes.Length; j++)
        {
            m_sizes[j].SetSize(_range);
        }
    }

    public void SetColor(Color _color)
    {
        for (int j = 0; j < m_particleMains.Length; j++)
        {
            m_particleMains[j].startColor = _color;
        }
    }
}
