/*
 * Plays sounds for particle births and deaths. When the particle count rises between frames, it
 * plays the spawn sound and, after the main start lifetime constant, the dead sound through
 * InvokeActionControl.
 */
using Sirenix.OdinInspector;
using UnityEngine;


public class ParticleSound : MonoBehaviour
{
    public GameModules.SoundModule.SoundEffectConfig particleSpawnSound;
    public GameModules.SoundModule.SoundEffectConfig particleDeadSound;
    private int m_particleCount;
    private ParticleSystem m_particleSystem;

    private void Awake()
    {
        m_particleCount = 0;
        m_particleSystem = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        // Compared with last frame's count. Several births in one frame give one sound, and births
        // offset by deaths in the same frame give none.
        if (m_particleSystem.particleCount > m_particleCount)
        {
            if (particleSpawnSound != null)
            {
                SoundManager.Instance.PlaySoundEffect(particleSpawnSound).OnEnable((a) =>
                {
                    // The transform's y is placed on the world z axis at height 0.
                    a.transform.position = new Vector3(transform.position.x, 0,  transform.position.y);
                });
            }
            // The delay uses only the constant start lifetime, and the position is read when the
            // sound plays.
            InvokeActionControl.I.Invoke(m_particleSystem.main.startLifetime.constant, InvokeAction.CreateViewAction(() =>
            {
                if (particleDeadSound != null)
                {
                    SoundManager.Instance.PlaySoundEffect(particleDeadSound).OnEnable((a) =>
                    {
                        a.transform.position = new Vector3(transform.position.x, 0, transform.position.y);
                    });
                }
            }));
        }

        m_particleCount = m_particleSystem.particleCount;
    }
}
