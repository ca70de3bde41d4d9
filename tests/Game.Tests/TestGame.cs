using System;
using System.Reflection;
using Launcher;
using UnityEngine;

/// <summary>
/// A clean run of the game for one test: a fresh engine and player folder, and the game's statics that outlive the
/// engine's objects put back to how a new start finds them.
/// </summary>
public static class TestGame
{
    public static string Persistent { get; private set; }

    /// <summary>reinstall keeps what the device's store holds (the purchases made on it), as a reinstall does.</summary>
    public static void Reset(bool reinstall = false)
    {
        if (!reinstall) UnityEngine.Purchasing.TestStore.Reset();
        Persistent = TestFolders.NewPersistent();
        SetStatic(typeof(DataManager), "DataSheet", null);
        SetStatic(typeof(DataManager), "PlayerData", null);
        TutorialManager.ShouldPlayTutorial = false;
        SetStatic(typeof(TutorialManager), "tutorialState", -1);
        SplashScreenShower.IsWaitingToLoadNewScene = true;
        SplashScreenShower.IsDoneWithSplashScreens = false;
        SetStatic(typeof(SplashScreenShower), "initializers", new System.Collections.Generic.List<SceneInitializer>());
        SetStatic(typeof(TSLocalization), "currentLocalizationIdentifier", null);
        SetStatic(typeof(PlayerCurrencyModel), "onUserCurrencyDataUpdated", null);
        SpilGames.Unity.Base.SDK.AdStandIn.PersonalizedAdsEnabled = false; // the SDK has not answered the privacy question yet
        UnityEngine.SceneManagement.SceneManager.SceneBuilders.Clear(); // a test's scenes go; Prepare puts back the launcher's
        Host.Prepare(AppContext.BaseDirectory, Persistent);
    }

    /// <summary>Starts the game's services as the launch scene does and runs until the data sheet and player data are loaded.</summary>
    public static void LoadData()
    {
        Singleton<GameController>.Init();
        // PlayerData is set when its load starts; the load is over when DataManager has answered its callback.
        FieldInfo loading = typeof(DataManager).GetField("loadLocalPlayerDataCallback", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert(EngineLoop.RunUntil(() => GameController.DataSheet != null && GameController.PlayerData != null
            && loading.GetValue(Singleton<DataManager>.Instance) == null, 600), "data did not load");
    }

    public static void RunFrames(int frames)
    {
        EngineLoop.Run(frames);
    }

    public static void SetStatic(Type type, string name, object value)
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        PropertyInfo property = type.GetProperty(name, flags);
        if (property != null) property.SetValue(null, value);
        else type.GetField(name, flags).SetValue(null, value);
    }

    static void Assert(bool condition, string message)
    {
        if (!condition) throw new InvalidOperationException(message);
    }
}
