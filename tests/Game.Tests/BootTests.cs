using System;
using System.IO;
using Launcher;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void StartLoadsTheBundlesAndTheLaunchScene()
    {
        string log = RunStart(AppContext.BaseDirectory, () => SceneManager.GetSceneByName("LaunchScene").isLoaded);

        Assert.True(SceneManager.GetSceneByName("LaunchScene").isLoaded);
        Assert.False(EngineLoop.QuitRequested);
        Assert.Contains("Loading asset bundle worldmap", log);
    }

    [Fact]
    public void AMissingBundleTakesTheCorruptInstallPathAndQuits()
    {
        string data = TestFolders.CopyOfData();
        // Removing the scenes bundle must send the start down the corrupt-install path, which
        // names the bundle in its log.
        Directory.Delete(Path.Combine(data, "StreamingAssets", "AssetBundles_Android", "scenes"), true);
        string log = RunStart(data, () => EngineLoop.QuitRequested);

        Assert.True(EngineLoop.QuitRequested);
        Assert.Contains("Failed to load bundle scenes", log);
        // The quit comes before the launch scene ever loads.
        Assert.False(SceneManager.GetSceneByName("LaunchScene").isLoaded);
    }

    /// <summary>Starts the program as the launcher does over the data folder and returns what it printed.</summary>
    static string RunStart(string data, Func<bool> until)
    {
        TestGame.Reset();
        // Console output is restored in finally so that a failing start does not leave later tests
        // writing into this log.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Host.Start(data, TestGame.Persistent);
            EngineLoop.RunUntil(until, 600);
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
