using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh engine, with saves in a temp folder.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        PlayerLoop.Reset();
        Game.forceQuit = false;          // the game's own static, set where the Steam check quits
        Application.persistentDataPath = saveDir;
    }

    protected static void Frames(int _count) => PlayerLoop.RunFrames(_count);

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
    }
}
