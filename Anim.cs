using GameModules.DtAnim;
using UnityEngine;

/// <summary>
/// A pooled one-shot effect (damage numbers, birth and death puffs, resource pop-ups): taken out
/// of the pool it plays its preset, if any, and after duration seconds goes back to the pool.
/// </summary>
public class Anim : MonoBehaviour, IPoolObjectHandler
{
    public float duration = 1f;
    public DtAnimPreset dtAnim;

    private float m_elapsedTime;

    void IPoolObjectHandler.OnTakeOut()
    {
        m_elapsedTime = 0;
        if (dtAnim != null)
        {
            DtAnimBehavior.Play(gameObject, dtAnim);
        }
    }

    void IPoolObjectHandler.OnPutBack()
    {
        DtAnimBehavior.Kill(gameObject);
    }

    private void Update()
    {
        m_elapsedTime += Time.deltaTime;
        if (m_elapsedTime >= duration)
        {
            ObjectPoolManager.Instance.Release<Anim>(this);
        }
    }
}
