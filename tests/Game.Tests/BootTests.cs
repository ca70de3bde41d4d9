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
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Host.Start(AppContext.BaseDirectory, TestFolders.NewPersistent());
        EngineLoop.RunUntil(() => SceneManager.GetSceneByName("LaunchScene").isLoaded, 600);

        Assert.True(SceneManager.GetSceneByName("LaunchScene").isLoaded);
        Assert.False(EngineLoop.QuitRequested);
        Assert.Contains("Loading asset bundle worldmap", log.ToString());
    }

    [Fact]
    public void AMissingBundleTakesTheCorruptInstallPathAndQuits()
    {
        string data = TestFolders.CopyOfData();
        Directory.Delete(Path.Combine(data, "StreamingAssets", "AssetBundles_Android", "scenes"), true);
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Host.Start(data, TestFolders.NewPersistent());
        EngineLoop.RunUntil(() => EngineLoop.QuitRequested, 600);

        Assert.True(EngineLoop.QuitRequested);
        Assert.Contains("Failed to load bundle scenes", log.ToString());
        Assert.False(SceneManager.GetSceneByName("LaunchScene").isLoaded);
    }
}
