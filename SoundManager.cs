/*
 * SoundManager is a scene singleton that owns the music AudioSource and a pool of SoundSource
 * effects. PlaySoundEffect takes a pooled source and tracks it in playingSoundSources, and Update
 * polls those sources and stops the ones that have finished. Music changes run as a single
 * coroutine at a time. It fades the new track in and counts its progress in MusicProgress with
 * unscaled time, so the end of a track is found even while the game is paused. SetGameSpeed pauses
 * effects through their pitch.
 */
using GameModules.SoundModule;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    static SoundManager m_instance;

    [SerializeField]
    AudioSource m_musicSource;
    [SerializeField]
    GameObject m_soundSourcePrefab;

    public bool isPause = false;
    public float fadeTime = 2.5f;
    public float SoundVolume { get; set; } = 0.5f;
    public float DubbingVolume { get; set; } = 0.5f;
    public float gameSpeed = 1;

    float m_musicVolume = 0.5f;
    public static SoundManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                // The error is only logged, and callers that run before Awake still get null.
                Debug.LogError("请先初始化SoundManager");
            }
            return m_instance;
        }
    }

    public static bool IsInit => m_instance != null;

    public MusicConfig CurMusic { get; private set; }

    /// <summary>
    /// Seconds each current music clip has played. Update advances them, and SwitchMusicCoroutine
    /// reads them to find the end of the track.
    /// </summary>
    public Dictionary<AudioClip, float> MusicProgress { get; } = new Dictionary<AudioClip, float>();

    public float MusicVolume
    {
        get => m_musicVolume;
        set
        {
            m_musicVolume = value;
            // A fade in progress keeps moving toward the target it computed when it started.
            m_musicSource.volume = MusicVolume;
        }
    }

    GameModules.ObjectPool.ObjectPool m_soundPool;

    public GameModules.ObjectPool.ObjectPool SoundPool
    {
        get => m_soundPool;
        set => m_soundPool = value;
    }

    private void Awake()
    {
        // The instance that runs Awake last becomes the singleton.
        m_instance = this;
        var group = new GameObject("Group<SoundEffect>").transform;
        group.SetParent(transform);

        SoundPool = group.gameObject.AddComponent<GameModules.ObjectPool.ObjectPool>();
        // The factory clones the prefab and adds a SoundSource, whose Awake reads the AudioSource
        // the prefab carries.
        SoundPool.Init(() => Instantiate(m_soundSourcePrefab).AddComponent<SoundSource>());
    }

    private void Update()
    {
        // Empties the isCountOnce set at the start of every frame.
        m_countedOnce.Clear();
        // 当游戏暂停时仍然播放音乐
        foreach (var _key in MusicProgress.Keys.ToList())
        {
            // The keys are copied first, because setting entries while enumerating the live key
            // collection can throw.
            MusicProgress[_key] += Time.unscaledDeltaTime;
        }

        // Paused frames skip polling, so finished effects wait for the resume.
        if (!isPause)
        {
            // Finished sources are collected first and stopped in a second loop, because stopping
            // can lead to their removal from playingSoundSources.
            var _deleteList = new List<SoundSource>();
            foreach (var _playing in playingSoundSources)
            {
                // 播放完成的音效需要删除
                if (_playing.OnUpdate())
                {
                    _deleteList.Add(_playing);
                }
            }
            foreach (var _delete in _deleteList)
            {
                // 删除播放完成的音效
                _delete.Stop();
            }
        }
    }

    public HashSet<SoundSource> playingSoundSources = new HashSet<SoundSource>();
    // Configs started this frame, for isCountOnce.
    HashSet<SoundEffectConfig> m_countedOnce = new HashSet<SoundEffectConfig>();

    public void SetGameSpeed(float _gameSpeed)
    {
        gameSpeed = _gameSpeed;

        // A speed of 0 or below means paused. The sources are touched only when that state
        // changes.
        var _isPause = gameSpeed <= 0;
        if (isPause != _isPause)
        {
            isPause = _isPause;
            foreach (var _playing in playingSoundSources)
            {
                _playing.SetPause(isPause);
            }
        }
    }

    public ObjectState<SoundSource> PlaySoundEffect(SoundEffectConfig _data, bool _loop = false, bool _fade = false, float _scale = 1f, bool _ignoreTimeScale = false, bool _is2d = false, bool _isDubbing = false, bool isNotInterrupt = false, bool isCountOnce = false)
    {
        if (_data == null)
        {
            return null;
        }
        // isNotInterrupt: a config still playing is not started again; isCountOnce: requests of
        // one config within a frame count as one.
        if (isNotInterrupt && playingSoundSources.Any(a => a.Config == _data) || isCountOnce && !m_countedOnce.Add(_data))
        {
            // Because && binds tighter than ||, m_countedOnce.Add runs only when isCountOnce is
            // set, and it records the config on the first request that passes.
            return null;
        }

        // _fade goes to both Get and Release, so a faded effect also fades out. Dubbing uses
        // DubbingVolume instead of SoundVolume.
        return SoundPool.Get<SoundSource>(_fade).OnEnable((_audio) =>
        {
            playingSoundSources.Add(_audio);
            var _volumeRatio = _isDubbing ? DubbingVolume : SoundVolume;
            _audio.Play(_data, _volumeRatio, _loop, () =>
            {
                SoundPool.Release(_audio, _fade);
            }, _scale, _ignoreTimeScale, _is2d);
        }).OnDisableComplete((_audio) =>
        {
            // On disable completion the source is untracked and its audio halted.
            playingSoundSources.Remove(_audio);
            _audio.OnStop();
        });
    }

    public void ClearCache()
    {
        SoundPool.ClearCache();
    }

    /// <summary>
    /// Only one switch coroutine runs at a time. Stopping an earlier one drops its fade and its end
    /// wait, so its _onEnd never fires.
    /// </summary>
    Coroutine m_switchCoroutine = null;

    public void PlayMusic(MusicConfig _data, Action _onEnd)
    {
        if (!_data)
        {
            return;
        }
        // StopMusic leaves this value unchanged.
        CurMusic = _data;
        SwitchMusic(_data, _onEnd);
    }

    public void StopMusic()
    {
        SwitchMusic(null, null);
    }

    public void ResumeMusic()
    {
        // Once StopMusic has cleared the clip, this has nothing to play.
        m_musicSource.Play();
    }

    public void PauseMusic()
    {
        m_musicSource.Pause();
    }

    private void SwitchMusic(MusicConfig _newConfig, Action _onEnd)
    {
        if (m_switchCoroutine != null)
        {
            StopCoroutine(m_switchCoroutine);
            m_switchCoroutine = null;
        }
        m_switchCoroutine = StartCoroutine(SwitchMusicCoroutine(_newConfig, _onEnd));
    }

    IEnumerator SwitchMusicCoroutine(MusicConfig _newConfig, Action _onEnd)
    {
        if (m_musicSource.isPlaying || m_musicSource.clip != null)
        {
            m_musicSource.Stop();
            MusicProgress.Remove(m_musicSource.clip);
            // Cleared so a later ResumeMusic does not replay the stopped track.
            m_musicSource.clip = null;
        }

        if (_newConfig != null)
        {
            // An empty clips array makes Random.Range return 0, and indexing then throws.
            m_musicSource.clip = _newConfig.clips[UnityEngine.Random.Range(0, _newConfig.clips.Length)];
            m_musicSource.priority = -1;
            m_musicSource.outputAudioMixerGroup = _newConfig.audioMixerGroup;
            m_musicSource.Play();

            // Throws if the same clip already has an entry.
            MusicProgress.Add(m_musicSource.clip, 0);

            var _volume = _newConfig.volume * MusicVolume;

            // A clip no longer than fadeTime starts at full volume. Otherwise, with fadeTime 2.5,
            // volume 0.8 and MusicVolume 0.5, the music rises to 0.4 over 2.5 unscaled seconds.
            if (m_musicSource.clip.length > fadeTime)
            {
                var _timer = 0f;
                while (true)
                {
                    var _t = Mathf.Clamp(_timer / fadeTime, 0f, 1f);
                    m_musicSource.volume = Mathf.Lerp(0, _volume, _t);
                    if (_t >= 1f)
                    {
                        break;
                    }
                    // Waits one frame. The timer uses unscaled time, so the fade also runs while
                    // paused.
                    yield return 0;
                    _timer += Time.unscaledDeltaTime;
                }
            }
            else
            {
                m_musicSource.volume = Mathf.Lerp(0, _volume, 1f);
            }
        }

        if (_newConfig == null)
        {
            yield break;
        }

        yield return new WaitUntil(() =>
        {
            // Counts progress rather than reading AudioSource.time, and it keeps counting during
            // PauseMusic, so the end can fire while the music is paused.
            return MusicProgress[m_musicSource.clip] >= m_musicSource.clip.length;
        });

        MusicProgress.Remove(m_musicSource.clip);

        // Reached only when the track has run its full length without another switch.
        _onEnd?.Invoke();
    }
}
