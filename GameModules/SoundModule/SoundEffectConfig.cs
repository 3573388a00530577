/*
 * Two asset types hold audio tuning data: MusicConfig describes a music track, and
 * SoundEffectConfig describes an effect whose Vector2 fields are min/max ranges that SoundSource
 * samples each time a clip starts.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace GameModules.SoundModule
{
    [CreateAssetMenu(menuName = "Config/MusicConfig")]
    public class MusicConfig : ScriptableObject
    {
        public AudioClip[] clips;
        public AudioMixerGroup audioMixerGroup;
        /// <summary>
        /// Multiplied by SoundManager.MusicVolume to give the level the music fades in to.
        /// </summary>
        [Range(0f, 1f)]
        public float volume = 1;
    }

    /// <summary>
    /// 音效配置数据
    /// </summary>
    [CreateAssetMenu(menuName = "Config/SoundEffectConfig")]
    public class SoundEffectConfig : ScriptableObject
    {
        public AudioClip[] clips;
        public AudioSource PreviewAudioSource { get; set; }
        /// <summary>
        /// x is the lower bound, and Replay raises a smaller y to x, so (0.5, 0.2) always gives
        /// 0.5.
        /// </summary>
        public Vector2 volume = new Vector2(1, 1);
        public Vector2 pitch = new Vector2(1, 1);
        public Vector2 delayRange;
        [Range(0f, 1)]
        [Tooltip("0为2D声，1为3D声")]
        public float blend3D;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        [Tooltip("值越小优先级越高")]
        public int priority;
        public AudioMixerGroup audioMixerGroup;
    }
}
