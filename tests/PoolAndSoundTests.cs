/*
 * Tests the object pool and the sound manager by stepping engine frames. ObjectPoolTests registers
 * a factory group for a marker component and checks three things: Get enables the object on the
 * pool's next Update, Release deactivates it so the next Get reuses it, and ClearCache releases
 * objects still in use, destroys cached ones and makes the factory run again. SoundManagerTests
 * play a blank clip from Resources through a fresh manager and check volume, pitch under game
 * speed, and music fading, pausing, resuming and ending.
 */
using GameModules.SoundModule;
using UnityEngine;
using Xunit;

public class ObjectPoolTests : EngineTest
{
    class Marker : MonoBehaviour { }

    [Fact]
    public void GroupCreatesFromFactory_GetReleaseReuse_ClearCacheDrops()
    {
        var prefab = new GameObject("Prefab");
        int created = 0;
        // The factory counts its calls: created stays at 1 while a released object is reused, and
        // it reaches 2 only after ClearCache has dropped the cached one.
        ObjectPoolManager.Instance.CreateGroup(_prefab => { created++; return Object.Instantiate(_prefab).AddComponent<Marker>(); });
        Assert.True(ObjectPoolManager.Instance.ContainsGroup<Marker>());

        Marker enabled = null;
        var state = ObjectPoolManager.Instance.Get<Marker>(prefab).OnEnable(_m => enabled = _m);
        Assert.Null(enabled);          // enabled on the pool's next Update
        Frames(1);
        Assert.Same(state.Obj, enabled);
        Assert.True(state.Obj.gameObject.activeSelf);
        Assert.Equal(1, created);

        var first = state.Obj;
        ObjectPoolManager.Instance.Release<Marker>(first);
        Assert.False(first.gameObject.activeSelf);
        Marker disabled = null;
        // The OnDisable callback registered here is the one ClearCache fires for this object,
        // which is still in use when the cache is cleared.
        var again = ObjectPoolManager.Instance.Get<Marker>(prefab).OnDisable(_m => disabled = _m).StartUpImmediately();
        Assert.Same(first, again.Obj);
        Assert.Equal(1, created);

        ObjectPoolManager.Instance.ClearCache();
        Assert.Same(first, disabled);  // the object still in use is released before its pool goes
        Frames(1);
        Assert.True(first == null);    // the cached object was destroyed
        ObjectPoolManager.Instance.Get<Marker>(prefab).StartUpImmediately();
        Assert.Equal(2, created);

        // Taken and given back in the same frame: the pool's next Update leaves it off.
        var brief = ObjectPoolManager.Instance.Get<Marker>(prefab);
        ObjectPoolManager.Instance.Release<Marker>(brief.Obj);
        Frames(1);
        Assert.False(brief.Obj.gameObject.activeSelf);
    }
}

public class SoundManagerTests : EngineTest
{
    /// <summary>
    /// Each test instantiates its own manager from the prefab, so volume, fade and speed settings
    /// set in one test do not carry into another.
    /// </summary>
    static SoundManager Create() => Object.Instantiate(Resources.Load<GameObject>("Prefabs/SoundManager")).GetComponent<SoundManager>();

    static SoundEffectConfig Effect()
    {
        var config = ScriptableObject.CreateInstance<SoundEffectConfig>();
        config.clips = new[] { Resources.Load<AudioClip>("Audio/Blank") };
        return config;
    }

    [Fact]
    public void EffectPlaysThroughPoolWithVolumeAndIsReleasedWhenDone()
    {
        var manager = Create();
        manager.SoundVolume = 0.25f;
        var state = manager.PlaySoundEffect(Effect());
        Frames(1);
        var source = state.Obj.GetComponent<AudioSource>();
        Assert.Contains(state.Obj, manager.playingSoundSources);
        Assert.True(source.isPlaying);
        Assert.Equal(0.25f, source.volume, 3);

        Frames(70);                    // the 2 s clip ends and the source goes back to the pool
        Assert.Empty(manager.playingSoundSources);
        Assert.False(state.Obj.gameObject.activeSelf);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void GameSpeedZeroPausesPlayingEffects()
    {
        var manager = Create();
        var state = manager.PlaySoundEffect(Effect());
        Frames(1);
        // The tests expect a playing source's pitch to follow the game speed, so speed 0 halts the
        // effect and speed 1 restores normal pitch.
        manager.SetGameSpeed(0);
        Assert.Equal(0f, state.Obj.GetComponent<AudioSource>().pitch);
        manager.SetGameSpeed(1);
        Assert.Equal(1f, state.Obj.GetComponent<AudioSource>().pitch);
    }

    [Fact]
    public void MusicFadesInPausesResumesAndEnds()
    {
        var manager = Create();
        manager.MusicVolume = 0.5f;
        var music = ScriptableObject.CreateInstance<MusicConfig>();
        music.clips = new[] { Resources.Load<AudioClip>("Audio/Blank") };
        // With a one-second fade, the 31 frames that follow are expected to raise the source's
        // volume to the 0.5 MusicVolume.
        manager.fadeTime = 1f;
        bool ended = false;
        manager.PlayMusic(music, () => ended = true);
        var source = manager.transform.Find("Music").GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Frames(31);
        Assert.Equal(0.5f, source.volume, 3);

        manager.PauseMusic();
        Assert.False(source.isPlaying);
        manager.ResumeMusic();
        Assert.True(source.isPlaying);

        // Resuming continues the same clip, so these frames run it to its end, and the callback
        // passed to PlayMusic sets ended.
        Frames(40);
        Assert.True(ended);

        // The same music asked for again while it is paused starts over.
        manager.PlayMusic(music, null);
        manager.PauseMusic();
        manager.PlayMusic(music, null);
        Assert.True(source.isPlaying);
        Assert.Empty(PlayerLoop.exceptions);
    }
}
