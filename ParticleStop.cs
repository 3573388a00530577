using UnityEngine;

public class ParticleStop : MonoBehaviour
{
    // 파티클과 자식 파티클 모두 출력
    [SerializeField] private bool withChildren;
    // 스톱시 처리 방법 : 재생중인 파티클의 출력
    [SerializeField] private ParticleSystemStopBehavior stopBehavior;
    private ParticleSystem m_particleSystem;

    private void Awake()
    {
        // Needs a ParticleSystem on the same object; Stop is expected to be called after Awake has
        // run.
        m_particleSystem = GetComponent<ParticleSystem>();
    }
    
    public void Stop()
    {
        m_particleSystem.Stop(withChildren, stopBehavior);
    }
}
