using System;
using System.IO;
using System.Linq;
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

    // A test fails when the game threw anything up to its last step (an exception, or a game function run from Lua);
    // a test that expects a throw asserts it.
    static void NothingThrown()
    {
        var thrown = Engine.Exceptions.Select(e => e.ToString()).Concat(Engine.Logs.Where(l => l.Contains("Lua code") && l.Contains("threw"))).ToList();
        Assert.True(thrown.Count == 0, "The game threw:\n" + string.Join("\n----\n", thrown.Take(3)));
    }

    // The game starts again within the test, on the same data folder, once nothing has thrown in the session before.
    protected static void NewSession()
    {
        NothingThrown();
        Engine.Reset();
        BuildList.Register();
    }

    public void Dispose()
    {
        try { NothingThrown(); }
        finally
        {
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
