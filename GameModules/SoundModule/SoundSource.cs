/*
 * SoundSource drives one AudioSource on a pooled object for a single sound effect. Play stores the
 * request, then Replay draws volume, pitch, clip and delay from the config at random and starts
 * playback. SoundManager calls OnUpdate on every unpaused frame. When it returns true, a
 * non-looping clip has ended, and Stop runs the callback that returns this object to the pool.
 * Pausing sets the AudioSource pitch to 0 and leaves the clip playing. The pool's enable and
 * disable coroutines fade the volume over one second with DOTween.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

namespace GameModules.SoundModule
{
    /// <summary>
    /// 音效组件
    /// </summary>
    public class SoundSource : MonoBehaviour, IPoolObjectAnimHandler
    {
        AudioSource m_audioSource;
        SoundEffectConfig m_config;
        public SoundEffectConfig Config => m_config;
        public bool isLoop;
        public float Scale { get; set; }
        /// <summary>
        /// The sampled pitch is kept here because SetPause writes 0 into the AudioSource while
        /// paused and needs this value to restore it.
        /// </summary>
        public float pitch;
        public bool ignoreTimeScale;
        public float VolumeRatio { get; set; }
        /// <summary>
        /// Stop invokes this callback, and SoundManager passes one that releases this object to the
        /// pool.
        /// </summary>
        Action m_onStop;
        public float Time
        {
            get => m_audioSource.time;
            set
            {
                if (m_audioSource.time != value)
                {
                    m_audioSource.time = value;
                }
            }
        }
        /// <summary>
        /// 0 when no clip has been assigned yet.
        /// </summary>
        public float Length => m_audioSource?.clip?.length ?? 0;
        public bool Is2d { get; set; }

        public void Awake()
        {
            m_audioSource = gameObject.GetComponent<AudioSource>();
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="_config">音效配置数据</param>
        /// <param name="_volumeRatio">音量倍数</param>
        /// <param name="_loop">是否循环播放</param>
        /// <param name="_onStop">播放完毕回调</param>
        /// <param name="_scale">音效范围倍数</param>
        public void Play(SoundEffectConfig _config, float _volumeRatio, bool _loop, Action _onStop, float _scale = 1, bool _ignoreTimeScale = false, bool _is2d = false)
        {
            // A missing or empty config stops the source, which runs the callback left over from
            // any earlier Play.
            if (_config == null || _config.clips == null || _config.clips.Length == 0)
            {
                if (_config != null)
                {
                    Debug.LogWarning("Missing SoundEffetConfig: " + _config.name, _config);
                }
                Stop();
                return;
            }
            Is2d = _is2d;
            m_config = _config;
            VolumeRatio = _volumeRatio;
            Scale = _scale;
            isLoop = _loop;
            m_onStop = _onStop;
            ignoreTimeScale = _ignoreTimeScale;

            Replay();
        }

        public bool OnUpdate()
        {
            // A source paused by pitch 0 still counts as playing, so only a clip that has stopped
            // with its time back at 0 counts as ended. Loops restart through Replay with newly
            // drawn values, not through AudioSource.loop.
            if (!m_audioSource.isPlaying && m_audioSource.time == 0)
            {
                if (isLoop)
                {
                    Replay();
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private void Replay()
        {
            // The float Random.Range includes both ends. With volume (0.8, 1) and VolumeRatio 0.5
            // the result lies between 0.4 and 0.5.
            m_audioSource.volume = UnityEngine.Random.Range(m_config.volume.x, Mathf.Max(m_config.volume.x, m_config.volume.y));
            m_audioSource.volume *= VolumeRatio;
            pitch = UnityEngine.Random.Range(m_config.pitch.x, Mathf.Max(m_config.pitch.x, m_config.pitch.y));
            // pitch must be drawn before this call, since SetPause copies it into the AudioSource,
            // or copies 0 when the manager is paused and time scale is not ignored.
            SetPause(SoundManager.Instance.isPause);
            // The int Random.Range excludes its max, so the index runs from 0 to Length-1.
            m_audioSource.clip = m_config.clips[UnityEngine.Random.Range(0, m_config.clips.Length)];
            m_audioSource.priority = m_config.priority;
            m_audioSource.time = 0;
            // _is2d forces a fully 2D blend, whatever blend3D says.
            m_audioSource.spatialBlend = Is2d ? 0 : m_config.blend3D;
            m_audioSource.rolloffMode = m_config.rolloffMode;
            SetScale(Scale);
            m_audioSource.outputAudioMixerGroup = m_config.audioMixerGroup;
            m_audioSource.PlayDelayed(UnityEngine.Random.Range(m_config.delayRange.x, m_config.delayRange.y));
        }

        public void SetScale(float _scale)
        {
            Scale = _scale;
            // For example, minDistance 1, maxDistance 500 and scale 2 give 2 and 1000.
            m_audioSource.minDistance = m_config.minDistance * Scale;
            m_audioSource.maxDistance = m_config.maxDistance * Scale;
        }

        public void SetPause(bool _isPause)
        {
            m_audioSource.pitch = (!ignoreTimeScale && _isPause) ? 0 : pitch;
        }

        public void Stop()
        {
            // The audio is halted before the callback, which may hand this object back to the
            // pool.
            OnStop();
            m_onStop?.Invoke();
        }

        public void OnStop()
        {
            m_audioSource.Stop();
        }

        IEnumerator IPoolObjectAnimHandler.OnEnableCoroutine()
        {
            var _value = 0f;
            // A fresh random volume is drawn here rather than reading the one Replay set. The
            // level rises from 0 to it over one second.
            var _volume = (UnityEngine.Random.Range(m_config.volume.x, Mathf.Max(m_config.volume.x, m_config.volume.y)) * VolumeRatio);

            yield return DOTween.To(() => _value, x => _value = x, 1, 1).OnUpdate(() =>
            {
                m_audioSource.volume = Mathf.Lerp(0, _volume, _value);
            }).WaitForCompletion();
        }

        IEnumerator IPoolObjectAnimHandler.OnDisableCoroutine()
        {
            var _value = 0f;
            // Fades from a newly drawn volume down to 0 over one second.
            var _volume = (UnityEngine.Random.Range(m_config.volume.x, Mathf.Max(m_config.volume.x, m_config.volume.y)) * VolumeRatio);

            yield return DOTween.To(() => _value, x => _value = x, 1, 1).OnUpdate(() =>
            {
                m_audioSource.volume = Mathf.Lerp(_volume, 0, _value);
            }).WaitForCompletion();
        }
    }
}
