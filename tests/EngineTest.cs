using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a reset engine, the game's build list and an empty data folder.
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath;

    protected EngineTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Engine.Reset();
        Engine.EchoLogs = false;
        BuildList.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
