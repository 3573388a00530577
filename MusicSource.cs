/*
 * Plays a random track from musics once SoundManager reports it is initialized, then replays it
 * through the PlayMusic callback until loopTimes plays have passed, and then switches to a
 * different random track. Enabling the component again restarts the wait, and curLoopTimes carries
 * the count from one callback to the next.
 */
using System.Collections;
using System.Collections.Generic;
using GameModules.SoundModule;
using UnityEngine;
using Random = UnityEngine.Random;

public class MusicSource : MonoBehaviour
{
    public List<MusicConfig> musics;
    public int loopTimes;
    public int curLoopTimes;
    public Coroutine coroutine;

    void OnEnable()
    {
        if (coroutine != null)
            StopCoroutine(coroutine);
        coroutine = StartCoroutine(WaitSoundManager());
    }

    private IEnumerator WaitSoundManager()
    {
        yield return new WaitUntil(() => SoundManager.IsInit);

        RefreshMusic(Random.Range(0, musics.Count));
    }

    public void RefreshMusic(int _index)
    {
        var music = musics[_index];
        SoundManager.Instance.PlayMusic(music, () =>
        {
            curLoopTimes++;

            if (curLoopTimes >= loopTimes)
            {
                curLoopTimes = 0;

                // Candidates exclude the current index: with three tracks and _index 1, tIndex is
                // [0, 2]; with a single track it stays empty and that track repeats.
                List<int> tIndex = new List<int>();
                for (var i = 0; i < musics.Count; i++)
                {
                    if (i != _index)
                        tIndex.Add(i);
                }
                if (tIndex.Count > 0)
                    _index = tIndex[Random.Range(0, tIndex.Count)];
            }
            
            RefreshMusic(_index);
        }
        );
    }
}
