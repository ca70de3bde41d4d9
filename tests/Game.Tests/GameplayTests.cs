/*
 * Drives whole races through the game's own controllers on the engine loop, without scene files.
 * Prepare registers SceneBuilders that create each scene's objects when SceneManager activates it.
 * The physics engine's part is played by invoking a component's OnTriggerEnter, or the character's
 * OnHitHead, directly. Prepare either loads the data and preloads asset bundles, or (fromStart)
 * boots a returning player through Host.Start, and in both cases then runs 40 frames. Helpers find
 * track pieces by their Source, read the top screen of the HUD's navigation, and fill a screen's
 * unset inspector fields by reflection. Scene loads finish in later frames, so each step that
 * changes scene or screen is followed by EngineLoop.RunUntil with a frame limit and a failure
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Launcher;
using ServerStandIn;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The race, driven as the engine would drive it: the game scenes hold what the code shows they hold, and
/// the physics engine's part (a trigger entered, a head hit) is the call the engine would make.
/// </summary>
public class GameplayTests
{
    // ---- the game scenes, as the scene files would hold them ----

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        // The component goes on a new child, named as a scene would name it, under the given
        // parent.
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>
    /// Gives every unset inspector reference of a screen the object the scene would hold: engine and UI parts as
    /// children, lists empty, nested serializable settings filled the same way.
    /// </summary>
    internal static void FillAll(object target, GameObject host, int depth = 0)
    {
        // DeclaredOnly together with the base-type walk visits each class's own fields exactly
        // once. The walk stops before engine types and object, so engine internals are left alone.
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly && t != typeof(object); t = t.BaseType)
        {
            foreach (System.Reflection.FieldInfo f in t.GetFields(flags))
            {
                // Skips fields already set, readonly fields, and private fields without
                // SerializeField, so only what an inspector could assign is filled. Each remaining
                // field gets a value chosen by its type: a child, a component, an object, an array
                // of length 0, or a new empty list.
                if (f.GetValue(target) != null || f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
                Type type = f.FieldType;
                // Types from the engine's assembly, or from the assembly holding TSEffectsGroup,
                // count as scene parts that get a real component.
                bool engine = type.Assembly == typeof(MonoBehaviour).Assembly || type.Assembly == typeof(TSEffectsGroup).Assembly;
                // A GameObject field gets a child named after the field. An engine component field
                // gets a new component on a grandchild, host/<field>Panel/<field>. Abstract types
                // and view controllers are skipped; the scene builders wire the view controllers
                // by hand.
                if (type == typeof(GameObject)) f.SetValue(target, Child(host, f.Name));
                else if (typeof(Component).IsAssignableFrom(type) && engine && !type.IsAbstract && !typeof(TSViewController).IsAssignableFrom(type)) f.SetValue(target, Child(Child(host, f.Name + "Panel"), f.Name).AddComponent(type));
                else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    // ScriptableObjects are created even through a non-public constructor, then
                    // filled one level deeper.
                    object value = Activator.CreateInstance(type, true);
                    FillAll(value, host, depth + 1);
                    f.SetValue(target, value);
                }
                else if (type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
                else if (depth < 2 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Plain serializable classes with a public parameterless constructor are
                    // created only while depth is below 2. For example, FillAll(main, …) creates
                    // main's settings at depth 1 and their settings at depth 2, but the
                    // serializable fields of those depth-2 objects stay null.
                    object value = Activator.CreateInstance(type);
                    FillAll(value, host, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        // False keeps the new object's local position, rotation and scale as created, instead of
        // preserving its world placement.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void BuildLoadingScreen(Scene scene)
    {
        LoadSceneLoader loader = new GameObject("LoadSceneLoader").AddComponent<LoadSceneLoader>();
        // The loading popup shows without a wait and has no effects to play going in or out.
        loader.waitBeforeShowDuration = 0f;
        loader.loadingPopupObject = new LoadSceneLoader.LoadingPopupObject { inEffects = new List<TSEffectsGroup>(), outEffects = new List<TSEffectsGroup>() };
    }

    static void BuildGameScene(Scene scene)
    {
        GameObject root = new GameObject("Game");
        SceneInitializer initializer = root.AddComponent<SceneInitializer>();
        // The initializer takes the scene's own name, so the same builder serves GameTest and
        // GameEndless.
        initializer.SceneName = scene.name;
        root.AddComponent<UpdatableManager>();
        root.AddComponent<TrackManager>();
        // Private fields are set through Host.SetField. An empty list leaves the TrackManager with
        // no segment sets of its own.
        Host.SetField(root.GetComponent<TrackManager>(), "segmentSets", new List<TrackSegmentSet>());
        ScoreManager score = root.AddComponent<ScoreManager>();
        LevelManager level = root.AddComponent<LevelManager>();
        // Level_1_1 is the default track list; tests that need other tracks replace TrackNames
        // after this builder runs.
        level.TrackNames = new[] { "Level_1_1" };
        level.scoreManager = score;
        Host.SetField(level, "sceneInitializer", initializer);

        GameObject player = new GameObject("PlayerPrefab");
        // Inactive like a prefab asset, so it does not wake as a rider itself; LevelManager gets
        // it as PlayerPrefab.
        player.SetActive(false);
        player.AddComponent<Rigidbody>();
        Player p = player.AddComponent<Player>();
        p.characterContainer = Add<Transform>(player, "Character");
        p.rideContainer = Add<Transform>(player, "Ride");
        PhysicalPlayer physical = player.AddComponent<PhysicalPlayer>();
        physical.CenterOfMass = Add<Transform>(player, "CenterOfMass");
        physical.CenterOfMassFloating = Add<Transform>(player, "CenterOfMassFloating");
        // No colliders, a 3 s turbo, and a 3 s parachute whose animation sits on a child.
        Host.SetField(physical, "colliders", new Collider[0]);
        physical.Recorder = player.AddComponent<GhostRecorder>();
        Host.SetField(physical, "SuperTurboDuration", 3f);
        Host.SetField(physical, "ParachuteAnimation", Add<Animation>(player, "Parachute"));
        Host.SetField(physical, "ParachuteDuration", 3f);
        p.PhysicalPlayer = physical;
        level.PlayerPrefab = p;

        // A camera with empty time-warp curves; FillAll supplies the rest of MainCamera's
        // inspector fields.
        Camera camera = new GameObject("MainCamera").AddComponent<Camera>();
        MainCamera main = camera.gameObject.AddComponent<MainCamera>();
        main.deathTimeWarp = new AnimationCurve();
        main.failTimeWarp = new AnimationCurve();
        FillAll(main, main.gameObject);
    }

    static void BuildIngameGUI(Scene scene)
    {
        GameObject root = new GameObject("IngameGUI");
        TSNavigationController navigation = root.AddComponent<TSNavigationController>();
        navigation.allowTransitionQueueing = true;
        GameHUDViewController hud = Add<GameHUDViewController>(root, "HUD");
        // The HUD is the navigation root. Each other screen is a sibling child that the HUD
        // reaches through its private fields.
        navigation.rootViewController = hud;
        Host.SetField(hud, "pauseViewController", Add<PausedViewController>(root, "Paused"));
        Host.SetField(hud, "gameOverViewController", Add<GameFailedViewController>(root, "GameFailed"));
        Host.SetField(hud, "outOfLivesViewController", Add<OutOfLivesViewController>(root, "OutOfLives"));
        Host.SetField(hud, "gameOverNoLivesViewController", Add<GameOverNoLivesViewController>(root, "GameOverNoLives"));
        // A single GameOverNoLivesViewController type serves two fields, on two separate objects.
        Host.SetField(hud, "gameOverNoLivesMechanicViewController", Add<GameOverNoLivesViewController>(root, "GameOverNoLivesMechanic"));
        Host.SetField(hud, "resultsNormalViewController", Add<ResultsViewController>(root, "Results"));
        Host.SetField(hud, "resultsOtherViewController", Add<ResultsViewController>(root, "ResultsOther"));
        Host.SetField(hud, "resultsMultiplayerViewController", Add<ResultsViewController>(root, "ResultsMultiplayer"));
        Host.SetField(hud, "powerupViewController", Add<PowerupViewController>(root, "Powerups"));
        Host.SetField(hud, "testCompleteViewController", Add<TestCompleteViewController>(root, "TestComplete"));
        Host.SetField(hud, "levelEditorViewController", Add<LevelEditorViewController>(root, "LevelEditor"));
        // Inactive children are included (true). Every screen but the HUD is switched off, so only
        // the HUD shows when the scene wakes.
        foreach (TSViewController view in root.GetComponentsInChildren<TSViewController>(true))
        {
            FillAll(view, view.gameObject);
            if (view != hud) view.gameObject.SetActive(false);
        }
    }

    /// <summary>The game's services and data as the launch scene starts them, or (fromStart) the start command's whole boot of a returning player.</summary>
    internal static void Prepare(bool fromStart = false)
    {
        TestGame.Reset();
        string persistent = TestGame.Persistent;
        // A first boot writes a player who has finished the tutorial. Reset then drops everything
        // but the files, so the start below boots a returning player.
        if (fromStart)
        {
            TestGame.LoadData();
            Singleton<TutorialManager>.Instance.EndTutorial();
            Singleton<GameController>.Instance.SavePlayerData();
            TestGame.Reset();
        }
        // Registered after the last Reset and before any scene load, so every scene the game loads
        // from here gets its objects. A scene without a builder loads empty.
        SceneManager.SceneBuilders["LoadingScreen"] = BuildLoadingScreen;
        SceneManager.SceneBuilders["GameTest"] = BuildGameScene;
        SceneManager.SceneBuilders["GameEndless"] = BuildGameScene;
        SceneManager.SceneBuilders["IngameGUI_Normal"] = BuildIngameGUI;
        SceneManager.SceneBuilders["IngameGUI_Multiplayer"] = BuildIngameGUI;
        if (fromStart)
        {
            // The full start: up to 3000 frames for the splash screens to finish and the launch
            // scene to be unloaded.
            Host.Start(AppContext.BaseDirectory, persistent);
            Assert.True(EngineLoop.RunUntil(() => SplashScreenShower.IsDoneWithSplashScreens && !SceneManager.GetSceneByName("LaunchScene").isLoaded, 3000), "no main menu");
        }
        else
        {
            // Without the start command, the data is loaded directly. The preload bundles are
            // loaded by the AssetBundleLoader coroutine, whose callback reports success.
            TestGame.LoadData();
            bool loaded = false;
            Singleton<AssetBundleLoader>.Instance.StartCoroutine(Singleton<AssetBundleLoader>.Instance.LoadAsync(ok => loaded = ok, AssetBundleLoader.BundlesToPreload));
            Assert.True(EngineLoop.RunUntil(() => loaded, 100));
        }
        // Placed in the DontDestroyOnLoad scene. Single-mode loads unload every other loaded
        // scene, but this scene is not among them, so the listener stays.
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("AudioListener").AddComponent<AudioListener>().gameObject);
        EngineLoop.Run(40); // the menu was up a while: a scene switch within 0.5 s of start is dropped
    }

    /// <summary>
    /// Looked up on each use, since restarts and scene changes may bring a new LevelManager or
    /// player.
    /// </summary>
    static LevelManager Level => LevelManager.Instance;
    static PlayerData Data => GameController.PlayerData;

    /// <summary>Starts the selected campaign level from the menu and runs until the countdown is over.</summary>
    static void StartLevel()
    {
        // ShowPowerups stops on the powerup screen; pressing start there begins the countdown,
        // which ends in GameState.Playing.
        ShowPowerups().OnStartLevelButtonClicked();
        Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing, 600), "countdown did not end");
    }

    /// <summary>Starts the selected campaign level from the menu and runs until the powerup screen before the race is up.</summary>
    static PowerupViewController ShowPowerups()
    {
        // Normal mode comes first, then the campaign start. The scenes load in later frames, so
        // the wait checks each link from LevelManager to the top screen before it is used.
        Singleton<GameController>.Instance.InitializeNormalGameMode();
        Singleton<GameController>.Instance.StartCampaignGameFromMenu(null, true);
        Assert.True(EngineLoop.RunUntil(() => LevelManager.Exists && Level.gameHUDViewController != null && Level.gameHUDViewController.NavigationController != null
            && Level.gameHUDViewController.NavigationController.TopViewController is PowerupViewController, 2000),
            "powerup screen not shown");
        return (PowerupViewController)Level.gameHUDViewController.NavigationController.TopViewController;
    }

    /// <summary>The physics engine's part: the rider's collider enters a trigger.</summary>
    static void Enter(Component trigger)
    {
        // Uses layer LAYER_RIDE, or layer 1 when that value is not positive.
        Enter(trigger, UphillRushHash.LAYER_RIDE > 0 ? UphillRushHash.LAYER_RIDE : 1);
    }

    /// <summary>The physics engine's part: a collider on the given layer enters a trigger.</summary>
    static void Enter(Component trigger, int layer)
    {
        // A new object on the given layer carries the collider that the trigger is told about.
        GameObject rider = new GameObject("RiderCollider");
        rider.layer = layer;
        Collider collider = rider.AddComponent<BoxCollider>();
        // OnTriggerEnter is called by reflection, public or not, as the physics engine would call
        // it.
        trigger.GetType().GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Invoke(trigger, new object[] { collider });
    }

    static T Find<T>(string pieceSource) where T : Component
    {
        // Returns the first T whose Piece, on its own object or a parent, has Data.Source equal to
        // the name, such as "Coin" or "Finish". Returns null when none matches.
        return (T)Array.Find(UnityEngine.Object.FindObjectsOfType(typeof(T)), c => ((T)c).GetComponentInParent<Piece>().Data.Source == pieceSource);
    }

    [Fact]
    public void PlayALevelAndFinishIt()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        // Balances before the race, to compare with the balances after it.
        int tickets = Data.Currencies.currencyData.ticketAmount;
        int gold = Data.Currencies.currencyData.goldAmount;
        int diamonds = Data.Currencies.currencyData.diamondAmount;
        StartLevel();
        // Starting the race spent one ticket.
        Assert.Equal(tickets - 1, Data.Currencies.currencyData.ticketAmount);

        Enter(Find<Pickup>("Coin"));
        Enter(Find<Pickup>("Diamond"));
        Level.OnPlayerDidStunt("stunt_backflip");
        Enter(Find<CheckPoint>("CheckPoint"));
        Assert.False(string.IsNullOrEmpty(Level.currentCheckpointIdentifier));
        // As the score test below shows, a stunt combo is banked only as frames pass, so sixty
        // frames run before the score is read.
        EngineLoop.Run(60);
        long score = Level.CurrentScore;
        Assert.True(score > 0);
        // Crossing the finish ends the race, and the results screen follows within 300 frames.
        Enter(Find<FinishLine>("Finish"));
        Assert.True(EngineLoop.RunUntil(() => Level.gameHUDViewController.NavigationController.TopViewController is ResultsViewController, 300), "no results");

        Assert.Equal(GameState.Finished, Level.GameState);
        // Level 1's best score, best time and diamond are all recorded.
        Assert.True(Data.LevelScores.GetLevelHighscoreById(1) > 0);
        Assert.True(Data.LevelScores.GetLevelFastestTimeById(1) > 0f);
        Assert.True(Data.LevelScores.GetDiamondCollectedById(1));
        Assert.True(Data.Currencies.currencyData.diamondAmount > diamonds); // the level's diamond (the finish achievements pay more)
        Assert.True(Data.Currencies.currencyData.goldAmount > gold);
        Assert.True(Data.Experience.data.experience > 0);
    }

    [Fact]
    public void OnlyTheRideCollectsAPickup()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        StartLevel();
        Pickup coin = Find<Pickup>("Coin");
        Enter(coin, UphillRushHash.LAYER_CHARACTER); // the rider's body, not the ride
        Assert.True(coin.gameObject.activeSelf);
        Assert.Equal(0L, (long)Level.CurrentScore);
        // Entered on the ride's layer, the coin is taken: it is switched off and the score becomes
        // 1.
        Enter(coin);
        Assert.False(coin.gameObject.activeSelf);
        Assert.Equal(1L, (long)Level.CurrentScore);
    }

    /// <summary>
    /// The screen on top of the HUD's navigation stack.
    /// </summary>
    static TSViewController Top => Level.gameHUDViewController.NavigationController.TopViewController;

    /// <summary>A restart from the level's start shows the powerup screen again; the rider starts from it.</summary>
    static void RestartThroughThePowerupScreen()
    {
        // A restart from the start goes back through the powerup screen. Pressing start there
        // brings the HUD back with the race playing.
        Assert.True(EngineLoop.RunUntil(() => Top is PowerupViewController, 600), "no powerup screen");
        ((PowerupViewController)Top).OnStartLevelButtonClicked();
        Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing && Top is GameHUDViewController, 600), "race did not restart");
    }

    [Fact]
    public void OnTheLastLifeARefillForDiamondsRestartsAtTheCheckpointAndARetryForATicketAtTheStart()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        // Level 2 of world 1, whose track holds a CheckPoint piece.
        Data.selectedLevelIndex = 2;
        // 20 diamonds, enough for one refill that costs 10.
        Data.Currencies.AddDiamonds(20, "test", "test");
        StartLevel();
        Assert.Equal("1", Level.VisualPlayerLivesRemaining); // the starting rider's third stat gives one life
        CheckPoint checkPoint = Find<CheckPoint>("CheckPoint");
        // The checkpoint is passed before the only life is lost.
        Enter(checkPoint);
        Level.PhysicalPlayer.Character.OnHitHead();
        // With no lives left, the head hit leads to the out-of-lives screen.
        Assert.True(EngineLoop.RunUntil(() => Top is OutOfLivesViewController, 120), "no out-of-lives screen");
        Assert.Equal("0", Level.VisualPlayerLivesRemaining);

        ((OutOfLivesViewController)Top).OnRefillByDiamondsClick();
        // The refill takes 10 of the 20 diamonds.
        Assert.Equal(10, Data.Currencies.currencyData.diamondAmount);
        Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing, 600), "race did not restart");
        Assert.Equal("1", Level.VisualPlayerLivesRemaining);
        // The refilled rider starts again exactly at the checkpoint.
        Assert.Equal(checkPoint.transform.position, Level.PhysicalPlayer.transform.position);

        int tickets = Data.Currencies.currencyData.ticketAmount;
        Level.PhysicalPlayer.Character.OnHitHead();
        EngineLoop.Run(30);
        Assert.Equal(GameState.Playing, Level.GameState); // a refill comes with a shield for the rest of the run
        // The first track container's bounds; the rider is put one unit below their lowest point,
        // under the track's centre.
        Bounds bounds = TrackManager.Instance.trackContainers[0].Bounds;
        Level.PhysicalPlayer.transform.position = new Vector3(bounds.center.x, bounds.min.y - 1f, bounds.center.z); // but falling below the level ends it
        EngineLoop.Step();
        Assert.True(EngineLoop.RunUntil(() => Top is OutOfLivesViewController, 120), "no out-of-lives screen");
        ((OutOfLivesViewController)Top).OnRetryButtonClick(); // retry for a ticket: from the level's start
        // The retry takes one ticket at once.
        Assert.Equal(tickets - 1, Data.Currencies.currencyData.ticketAmount);
        RestartThroughThePowerupScreen();
        Assert.Equal("1", Level.VisualPlayerLivesRemaining);
        // Started from the level's start: no checkpoint is kept and the rider is not at the
        // checkpoint.
        Assert.Null(Level.currentCheckpointIdentifier);
        Assert.NotEqual(checkPoint.transform.position, Level.PhysicalPlayer.transform.position);
    }

    [Fact]
    public void AfterTheStartsPrivacyConsentTheOutOfLivesScreenOffersTheWatchAdRefill()
    {
        Prepare(true); // the launch scene's SDK answers the privacy question: consent given
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 2;
        // A reward video is made available so the out-of-lives screen can offer it.
        AdStandIn.TestMakeAvailable(enumAdType.RewardVideo);
        try
        {
            StartLevel();
            Enter(Find<CheckPoint>("CheckPoint"));
            Level.PhysicalPlayer.Character.OnHitHead();
            Assert.True(EngineLoop.RunUntil(() => Top is OutOfLivesViewController, 120), "no out-of-lives screen");

            ((OutOfLivesViewController)Top).OnRefillByVideoClick();
            // Watching the video refills one life and restarts the race.
            Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing, 600), "race did not restart");
            Assert.Equal("1", Level.VisualPlayerLivesRemaining);
        }
        finally
        {
            // Played in finally, so the video made available above is played even when an
            // assertion failed.
            AdStandIn.Play(enumAdType.RewardVideo);
        }
    }

    [Fact]
    public void PauseContinueRetryForATicketAndBackToTheMenu()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        StartLevel();
        // Pausing stops time: timeScale is 0 while paused and 1 again after continue.
        Level.ShowPause();
        EngineLoop.Run(2);
        Assert.IsType<PausedViewController>(Top);
        Assert.Equal(0f, Time.timeScale);
        ((PausedViewController)Top).OnContinueButtonClick();
        Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing, 600), "race did not continue");
        Assert.Equal(1f, Time.timeScale);

        int tickets = Data.Currencies.currencyData.ticketAmount;
        Level.ShowPause();
        EngineLoop.Run(2);
        ((PausedViewController)Top).OnRetryButtonClick();
        // A retry from the pause screen takes one ticket and goes back through the powerup screen.
        Assert.Equal(tickets - 1, Data.Currencies.currencyData.ticketAmount);
        RestartThroughThePowerupScreen();

        bool menu = false;
        // The MainMenu builder is wrapped so the test sees when the menu scene is built; the
        // wrapper then runs the original builder.
        Action<Scene> buildMenu = SceneManager.SceneBuilders["MainMenu"];
        SceneManager.SceneBuilders["MainMenu"] = scene => { menu = true; buildMenu(scene); };
        Level.ShowPause();
        EngineLoop.Run(2);
        Setting("show_ad_when_returning_to_menu", "true"); // the sheet's switch on, for a player who may see ads: the SDK gets the event its interstitial hangs on
        Data.canShowAds = true;
        // The SDK's sent-event list is counted first, so only the events raised by the menu press
        // are searched.
        var sent = SpilGames.Unity.Spil.Instance.SentEvents;
        int before = sent.Count;
        ((PausedViewController)Top).OnMenuButtonClick();
        Assert.True(EngineLoop.RunUntil(() => menu, 600), "main menu not loaded");
        // Leaving for the menu reports a playerDies event with level "-1".
        Assert.Contains(sent.Skip(before), e => e.Name == "playerDies" && (string)e.Data["level"] == "-1");
    }

    static object Field(object target, string name)
    {
        // Reads an instance field by name, public or private. For an unknown name GetField gives
        // null, and the GetValue call throws.
        return target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    static void Setting(string key, string value)
    {
        // Changes the setting of that key in the in-memory sheet. The key must exist, because Find
        // returns null otherwise.
        GameController.DataSheet.Settings.data.Find(s => s.key == key).value = value;
    }

    [Fact]
    public void APowerupBoughtWithDiamondsIsUsedInTheRaceAndTurnsOnItsEffect()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        // 30 diamonds are added and the two purchases leave 10, so together they cost 20.
        Data.Currencies.AddDiamonds(30, "test", "test");
        // These two are taken out of the sheet's powerup list before the screen is shown.
        GameController.DataSheet.Powerups.data.RemoveAll(p => p.identifier == "PU_SuperTurbo" || p.identifier == "PU_HotAirBalloon");
        PowerupViewController screen = ShowPowerups();
        // Each buy uses the powerup's index in the screen's private activePowerupData list.
        foreach (string bought in new[] { "PU_Shield", "PU_Parachute" })
            screen.OnBuyDiamondsButtonClicked(((List<DataPowerup>)Field(screen, "activePowerupData")).FindIndex(p => p.identifier == bought));
        Assert.Equal(10, Data.Currencies.currencyData.diamondAmount);
        Assert.Equal(1, Data.Powerups.GetPowerupCount("PU_Shield"));

        // Starting the race uses the shield that was bought.
        screen.OnStartLevelButtonClicked();
        Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing, 600), "countdown did not end");
        Assert.Equal(0, Data.Powerups.GetPowerupCount("PU_Shield")); // used by this race
        Level.PhysicalPlayer.Character.OnHitHead();
        EngineLoop.Run(30);
        Assert.Equal(GameState.Playing, Level.GameState); // the shield takes the hit

        int turbos = Data.Powerups.GetPowerupCount("PU_SuperTurbo"); // the free one of a new game version
        Level.gameHUDViewController.OnButtonPowerupPress(true); // the HUD's powerup button fires the parachute bought, not a turbo
        EngineLoop.Run(5);
        Assert.Equal(0, Data.Powerups.GetPowerupCount("PU_Parachute"));
        Assert.Equal(turbos, Data.Powerups.GetPowerupCount("PU_SuperTurbo"));
        // The parachute is used up and the rider's isParachuteEnabled field is set.
        Assert.True((bool)Field(Level.PhysicalPlayer, "isParachuteEnabled"));
    }

    [Fact]
    public void ALockedRideTriedAfterAFailIsLentForOneRaceAndThenOfferedForSale()
    {
        Prepare();
        TutorialManager.ShouldPlayTutorial = false; // a returning player: the menu follows its tokens
        Data.didPlayTutorial = true;
        Data.selectedWorldIndex = 2;
        Data.selectedLevelIndex = 4; // recommends the locked kart
        Data.CharacterUnlocks.GetCharacterById(Data.CharacterSkinSelections.mainSelectedSkin.identifier).statThreeUpgradeCounter = 2; // three lives
        AdStandIn.TestMakeAvailable(enumAdType.RewardVideo);
        try
        {
            StartLevel();
            for (int fail = 0; fail < 2; fail++) // the recommendation comes with the second fail
            {
                // From the second round on, the race is retried from the checkpoint. Each round
                // waits for the race, hits the head and waits for the fail screen.
                if (fail > 0) ((GameFailedViewController)Top).OnRetryFromCheckpointClick();
                Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing && Top is GameHUDViewController, 600), "race did not restart");
                Level.PhysicalPlayer.Character.OnHitHead();
                Assert.True(EngineLoop.RunUntil(() => Top is GameFailedViewController, 120), "no fail screen");
                // Two more frames pass before the next press on the fail screen.
                EngineLoop.Run(2);
            }
            ((GameFailedViewController)Top).OnTryoutVideoClick();
            // Watching the tryout video puts the kart on loan at once: it is selected and recorded
            // as the ride being tried.
            Assert.Equal("RI_Kart", (string)Data.RideSkinSelections.mainSelectedSkin.identifier);
            Assert.Equal("RI_Kart", Data.TryOuts.CurrentTryingOutIdentifier);
            Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing && Top is GameHUDViewController, 600), "race did not restart");

            Enter(Find<FinishLine>("Finish"));
            Assert.True(EngineLoop.RunUntil(() => Top is ResultsViewController, 300), "no results");
            EngineLoop.Run(5);
            bool menu = false;
            Action<Scene> buildMenu = SceneManager.SceneBuilders["MainMenu"];
            SceneManager.SceneBuilders["MainMenu"] = scene => { menu = true; buildMenu(scene); };
            ((ResultsViewController)Top).OnContinueButtonClick(); // back to the menu: the loan is over
            // The bike comes back as soon as the button is pressed, before the menu loads.
            Assert.Equal("RI_Bike", (string)Data.RideSkinSelections.mainSelectedSkin.identifier);
            Assert.Null(Data.TryOuts.CurrentTryingOutIdentifier);
            Assert.True(EngineLoop.RunUntil(() => menu && !LevelManager.Exists, 600), "main menu not loaded");

            TSNavigationController nav;
            TryOutOfferPopup offer = null;
            // The menu is built by MenuTests.MainMenu. Its callback reaches the selection screen's
            // tryOutOfferPopup through private fields and fills that popup's inspector fields.
            MenuTests.MainMenu(out nav, null, null, m => { offer = (TryOutOfferPopup)Field(Field(m, "selectionViewController"), "tryOutOfferPopup"); FillAll(offer, offer.gameObject); });
            EngineLoop.Run(40);
            Assert.IsType<SelectionViewController>(nav.TopViewController); // the menu opens ride selection, which offers the ride tried
            // Forty frames on, ride selection is on top and the offer for the tried kart is
            // showing.
            Assert.True(offer.IsShowing);
            Data.Currencies.AddDiamonds(40, "test", "test");
            int diamonds = Data.Currencies.currencyData.diamondAmount;
            offer.OnPurchaseWithDiamondsClick();
            Assert.Equal(diamonds - 40, Data.Currencies.currencyData.diamondAmount); // half the price
            // The purchase unlocks and selects the kart.
            Assert.True(Data.RideUnlocks.HasUnlocked("RI_Kart"));
            Assert.Equal("RI_Kart", (string)Data.RideSkinSelections.mainSelectedSkin.identifier);
            Assert.Null(Data.TryOuts.LatestTryingOutIdentifier); // offered once
        }
        finally
        {
            AdStandIn.Play(enumAdType.RewardVideo);
        }
    }

    [Fact]
    public void AnEndlessRaceRecordsTheGhostAndItsBytesLoadBackIntoTheGhostPlayer()
    {
        Prepare();
        // Multiplayer mode and a start with false bring up an endless race; the wait is for
        // Playing directly, with no powerup screen to pass.
        Singleton<GameController>.Instance.InitializeMultiplayerGameMode();
        Singleton<GameController>.Instance.StartCampaignGameFromMenu(null, false);
        Assert.True(EngineLoop.RunUntil(() => LevelManager.Exists && Level.GameState == GameState.Playing, 2000), "endless race did not start");
        // Forty moves of (1, 0.5, 0), three frames apart, give the recorder a path rising along
        // +x.
        for (int i = 0; i < 40; i++)
        {
            Level.PhysicalPlayer.transform.position += new Vector3(1f, 0.5f, 0f);
            EngineLoop.Run(3);
        }
        byte[] bytes = Level.PhysicalPlayer.Recorder.GetRecordingBytes();
        // The bytes parse back into a container whose samples and ride id are checked.
        RecordingContainerBinary recorded = RecordingContainerBinary.ToObject(bytes);
        Assert.True(recorded.recording.Count >= 5);
        Assert.Equal(Data.RideSkinSelections.mainSelectedSkin.identifier, recorded.rideId);

        GhostPlayer ghost = new GameObject("Ghost").AddComponent<GhostPlayer>();
        // The ghost's private loadedRecording must hold one entry per recorded sample, each with
        // its position converted through RecordObject and the same timestamp.
        ghost.LoadRecording(bytes);
        List<RecordObject> loaded = (List<RecordObject>)Field(ghost, "loadedRecording");
        Assert.Equal(recorded.recording.Count, loaded.Count);
        for (int i = 0; i < loaded.Count; i++)
        {
            Assert.Equal(new RecordObject(recorded.recording[i]).position, loaded[i].position);
            Assert.Equal(recorded.recording[i].timestamp, loaded[i].timestamp);
        }
        // The path ends further along x than it began.
        Assert.True(loaded[loaded.Count - 1].position.x > loaded[0].position.x);
    }

    [Fact]
    public void AnEndlessSceneOpenedOnItsOwnThreeTracksFillsItsPool()
    {
        Prepare();
        Singleton<GameController>.Instance.InitializeMultiplayerGameMode();
        // Three endless tracks replace the game scene's default track list.
        SceneManager.SceneBuilders["GameEndless"] = scene =>
        {
            BuildGameScene(scene);
            UnityEngine.Object.FindObjectOfType<LevelManager>().TrackNames = new[] { "Endless_1", "Endless_2", "Endless_3" };
        };
        // The scene is opened directly through TSSceneManager, not from the menu.
        TSSceneManager.LoadScene("GameEndless");
        Assert.True(EngineLoop.RunUntil(() => TrackManager.Exists && TrackManager.Instance.EndlessPool != null, 2000), "the pool was not filled");
        // Every pool entry is an index into the three tracks: 0, 1 or 2.
        Assert.All(TrackManager.Instance.EndlessPool, track => Assert.InRange(track, 0, 2));
    }

    [Fact]
    public void ANormalRaceSpawnsTheLevelsShippedGhostAndPlaysItAlongTheTrack()
    {
        Prepare();
        SceneManager.SceneBuilders["GameTest"] = scene =>
        {
            BuildGameScene(scene);
            // An inactive ghost prefab, built like the player's, with character and ride
            // containers, a trigger child with its own collider, and a destructible collider on
            // the prefab. The ghost and its trigger point at each other.
            GameObject prefab = new GameObject("GhostPlayerPrefab");
            prefab.SetActive(false);
            GhostPlayer ghost = prefab.AddComponent<GhostPlayer>();
            ghost.characterContainer = Add<Transform>(prefab, "Character");
            ghost.rideContainer = Add<Transform>(prefab, "Ride");
            GhostPlayerTrigger trigger = Add<GhostPlayerTrigger>(prefab, "Trigger");
            Host.SetField(trigger, "ghostCollider", trigger.gameObject.AddComponent<BoxCollider>());
            Host.SetField(trigger, "ghostPlayer", ghost);
            Host.SetField(ghost, "ghostPlayerTrigger", trigger);
            Host.SetField(ghost, "destructibleCollider", prefab.AddComponent<BoxCollider>());
            UnityEngine.Object.FindObjectOfType<LevelManager>().GhostPlayerPrefab = ghost;
        };
        Data.selectedWorldIndex = 2;
        // World 2, level 5, whose shipped ghost rides the kart.
        Data.selectedLevelIndex = 5;
        // Console output is captured during the race so logged errors can be searched, and the
        // finally block restores it.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            StartLevel();
            EngineLoop.Run(180);
        }
        finally
        {
            Console.SetOut(console);
        }
        // No line containing "Error:" was logged during the race.
        Assert.DoesNotContain("Error:", log.ToString());
        Assert.True(Level.GhostPlayer.IsFullyInitialized);
        Assert.Equal("RI_Kart", Level.GhostPlayer.RideInstance.name.Replace("(Clone)", "")); // the level's ghost ride
        Assert.True(Level.GhostPlayer.transform.position.x > Find<CheckPoint>("CheckPoint").transform.position.x / 2); // it rides ahead
    }

    static Track LoadLocalTrack(string name)
    {
        // The coroutine is drained on this thread by calling MoveNext until it ends. What it
        // yields is ignored, so no frames pass. The track stays null when the routine never hands
        // one back.
        Track track = null;
        System.Collections.IEnumerator load = Track.LoadASyncRoutine(name, TrackFileLocation.LocalFolder, t => track = t);
        while (load.MoveNext()) { }
        return track;
    }

    /// <summary>The level editor scene with its camera, bounds and manipulator, opened from the user-made mode on world 1.</summary>
    static LevelEditorViewController OpenEditor()
    {
        Prepare();
        // The editor scene is a game scene flagged as the level editor, plus the editor camera,
        // bounds and manipulator.
        SceneManager.SceneBuilders["LevelEditor"] = scene =>
        {
            BuildGameScene(scene);
            UnityEngine.Object.FindObjectOfType<LevelManager>().IsLevelEditor = true;
            new GameObject("EditorCamera").AddComponent<LevelEditorCamera>();
            new GameObject("EditorBounds").AddComponent<LevelEditorBounds>();
            new GameObject("Manipulator").AddComponent<Manipulator>();
        };
        // The user-created GUI scene uses the same screens as the other GUI scenes.
        SceneManager.SceneBuilders["IngameGUI_UserCreated"] = BuildIngameGUI;
        Data.selectedWorldIndex = 1;
        Singleton<GameController>.Instance.InitializeUserCreatedGameMode();
        Singleton<GameController>.Instance.LoadGameEditorScene();
        // Waits up to 2000 frames for the editor screen to be on top of the HUD's navigation.
        Assert.True(EngineLoop.RunUntil(() => LevelManager.Exists && Level.gameHUDViewController != null && Top is LevelEditorViewController, 2000), "editor not shown");
        return (LevelEditorViewController)Top;
    }

    [Fact]
    public void ANewTrackIsSavedUnderTheNumberAfterTheHighestLocalTrack()
    {
        LevelEditorViewController editor = OpenEditor();
        string tracks = Path.Combine(TestGame.Persistent, "Tracks");
        Directory.CreateDirectory(tracks);
        // Two local tracks already exist. As text "local_10" sorts before "local_9", so the new
        // name has to be chosen by number: 11.
        File.WriteAllText(Path.Combine(tracks, "local_9.json"), "nine");
        File.WriteAllText(Path.Combine(tracks, "local_10.json"), "ten");

        editor.OnSaveButtonClick();

        Assert.True(File.Exists(Path.Combine(tracks, "local_11.json")));
        // The existing track 10 is left unchanged.
        Assert.Equal("ten", File.ReadAllText(Path.Combine(tracks, "local_10.json")));
    }

    [Fact]
    public void ABuiltTrackIsSavedLoadsBackAndIsSharedAndRated()
    {
        // The server is set up as in DataTests.WithServer, but the earlier GAME_SERVER_URL is kept
        // and put back afterwards.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        GameServer server = GameServer.Start(port);
        string previousUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        NetworkReachability previousReachability = Application.internetReachability;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        try
        {
            LevelEditorViewController editor = OpenEditor();
            // A coin piece is placed; the saved track then holds it along with the editor's start,
            // finish and straight pieces.
            editor.OnPieceCellClicked(new TrackPieceViewData(TRResources.Load<Piece>("Track Data/Pieces/Coin"), 5));
            editor.OnSaveButtonClick();
            // The first save into an empty track folder is local_1.
            Assert.True(File.Exists(Path.Combine(TestGame.Persistent, "Tracks", "local_1.json")));
            Track saved = LoadLocalTrack("local_1");
            Assert.Equal(new[] { "Coin", "Finish", "Start", "TP_Straight" }, saved.Blocks.Select(b => b.Source).OrderBy(n => n));

            // The test race runs the track, and crossing its finish shows the test-complete
            // screen.
            editor.OnTestButtonClick();
            Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing, 600), "test race did not start");
            Enter(Find<FinishLine>("Finish"));
            Assert.True(EngineLoop.RunUntil(() => Top is TestCompleteViewController, 300), "no test complete screen");

            // A popup controller with a single popup, share_warning, registered in its private
            // popupCollection, so the share press has a warning to show and answer.
            PopupController popups = new GameObject("Popups").AddComponent<PopupController>();
            FillAll(popups, popups.gameObject);
            PopupViewController warning = Add<PopupViewController>(popups.gameObject, "share_warning");
            Host.SetField(warning, "popupData", new PopupData { identifier = "share_warning" });
            warning.gameObject.SetActive(false);
            ((List<PopupController.IdentifiablePopup>)Field(popups, "popupCollection")).Add(new PopupController.IdentifiablePopup { identifier = "share_warning", popup = warning });
            int diamonds = Data.Currencies.currencyData.diamondAmount;
            ((TestCompleteViewController)Top).OnShareButtonClick();
            // The warning is answered yes a few frames after the share press.
            EngineLoop.Run(5);
            warning.OnYes();
            string shared = Path.Combine(TestGame.Persistent, "Tracks", "UCL_1.json");
            // Up to 2500 frames, 2 ms apart, for the upload to finish, that is, until the track is
            // kept as UCL_1 and the reward is paid.
            for (int i = 0; i < 2500 && !(File.Exists(shared) && Data.Currencies.currencyData.diamondAmount > diamonds); i++) { EngineLoop.Step(); System.Threading.Thread.Sleep(2); }
            Assert.True(File.Exists(shared));
            // Sharing moves the track: local_1 is gone, and the server holds the same text as the
            // local UCL_1 file.
            Assert.False(File.Exists(Path.Combine(TestGame.Persistent, "Tracks", "local_1.json")));
            Assert.Equal(File.ReadAllText(shared), (string)server.SharedLevels["UCL_1"]["LevelData"]);
            Assert.Equal(diamonds + 10, Data.Currencies.currencyData.diamondAmount); // level_share_reward

            Data.selectedLocalTrackName = "UCL_1";
            // A positive rating of the shared track shows up on the server as one Up vote.
            Singleton<GameController>.Instance.RateCurrentLevel(true);
            for (int i = 0; i < 2500 && (int)server.SharedLevels["UCL_1"]["Up"] == 0; i++) { EngineLoop.Step(); System.Threading.Thread.Sleep(2); }
            Assert.Equal(1, (int)server.SharedLevels["UCL_1"]["Up"]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", previousUrl);
            Application.internetReachability = previousReachability;
            server.Stop();
        }
    }

    /// <summary>A wall of the track's destructible kind that only a ride of the prompt's strength would break.</summary>
    static Destructible Wall()
    {
        // A box collider plus a Destructible of the destructable_wall kind, set to show the prompt
        // when the ride is too weak.
        GameObject wall = new GameObject("Wall");
        wall.AddComponent<BoxCollider>();
        Destructible destructible = wall.AddComponent<Destructible>();
        destructible.Identifier = "destructable_wall";
        destructible.TriggerUIIfNotEnoughStrength = true;
        EngineLoop.Step(); // Start reads its strength from the data sheet
        return destructible;
    }

    static void Hit(Destructible wall)
    {
        // The rider's body is a SphereCollider on the physical player, added on first use.
        Collider body = Level.PhysicalPlayer.GetComponent<SphereCollider>();
        if (body == null) body = Level.PhysicalPlayer.gameObject.AddComponent<SphereCollider>(); // the rider's body
        // Destructible's non-public OnTriggerEnter gets the body as the physics engine would pass
        // it, and then one frame runs.
        typeof(Destructible).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(wall, new object[] { body });
        EngineLoop.Step();
    }

    [Fact]
    public void AWallTheRideCannotBreakPromptsABetterRideWhosePressLeavesTheRaceForRideSelection()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        StartLevel();
        GameHUDViewController hud = Level.gameHUDViewController;
        // Two better-ride prompt slots, each with empty effects and its own image, put into the
        // HUD's private list.
        List<GameHUDViewController.BetterUIContainer> prompts = new List<GameHUDViewController.BetterUIContainer>();
        for (int i = 0; i < 2; i++)
        {
            prompts.Add(new GameHUDViewController.BetterUIContainer { panelInEffects = new List<TSEffectsGroup>(), panelOutEffects = new List<TSEffectsGroup>(), rideImage = Add<Image>(hud.gameObject, "BetterRide" + i) });
        }
        Host.SetField(hud, "betterUIContainers", prompts);

        Destructible wall = Wall();
        // The starting ride is weaker than the wall.
        Assert.True(Level.PhysicalPlayer.Ride.Strength < wall.Strength);
        Hit(wall);
        Assert.False(wall.GetComponent<Collider>().isTrigger); // it blocks the ride
        Assert.Equal(1, (int)Field(hud, "currentBetterIndex")); // the prompt with the rider's ride
        // The chosen prompt shows a ride image.
        Assert.NotNull(prompts[1].rideImage.sprite);
        EngineLoop.Run(250); // the prompt goes after 4 s; a press then does nothing
        Assert.Equal(-1, (int)Field(hud, "currentBetterIndex"));
        // With the prompt gone the press is ignored and the race goes on.
        hud.OnBetterRideUIPress();
        Assert.Equal(GameState.Playing, Level.GameState);

        bool menu = false;
        Action<Scene> buildMenu = SceneManager.SceneBuilders["MainMenu"];
        SceneManager.SceneBuilders["MainMenu"] = scene => { menu = true; buildMenu(scene); };
        // A second wall brings a new prompt. A press while it shows pauses the race and sets the
        // tokens the menu follows.
        Hit(Wall());
        hud.OnBetterRideUIPress();
        Assert.Equal(GameState.Paused, Level.GameState);
        Assert.Equal(NavigateToType.Worldmap, Data.navigateToToken); // the menu opens the world map, then ride selection
        Assert.Equal(NavigateToType.Select_Ride, Data.navigateToTokenTwo);
        Assert.True(EngineLoop.RunUntil(() => menu && !LevelManager.Exists, 600), "main menu not loaded");
    }

    [Fact]
    public void ADownloadedTrackIsRacedInTheUserCreatedSceneForATicket()
    {
        Prepare();
        SceneManager.SceneBuilders["GameUserCreated"] = BuildGameScene;
        SceneManager.SceneBuilders["IngameGUI_UserCreated"] = BuildIngameGUI;
        Track track = null;
        // Level_1_2 from the game's own tracks is loaded synchronously and saved as
        // ucl_downloaded.
        System.Collections.IEnumerator load = Track.LoadASyncRoutine("Level_1_2", TrackFileLocation.InternalFolder, t => track = t);
        while (load.MoveNext()) { }
        track.SaveAs("ucl_downloaded"); // where a downloaded track is kept
        Singleton<GameController>.Instance.InitializeUserCreatedGameMode();

        int tickets = Data.Currencies.currencyData.ticketAmount;
        bool refused = false;
        // With tickets brought down to 0, the start is refused through its callback at once, and
        // the tickets are then given back.
        Data.Currencies.AddTickets(-tickets, "test", "test", false, false);
        Singleton<GameController>.Instance.LoadUserCreatedScene(() => refused = true, true, true, false, true);
        Assert.True(refused);
        Data.Currencies.AddTickets(tickets, "test", "test", false, false);

        // With tickets, the start takes one and loads the user-created scene with the downloaded
        // track.
        Singleton<GameController>.Instance.LoadUserCreatedScene(() => refused = false, true, true, false, true);
        Assert.Equal(tickets - 1, Data.Currencies.currencyData.ticketAmount);
        Assert.True(EngineLoop.RunUntil(() => LevelManager.Exists && Level.GameState == GameState.Playing, 2000), "race did not start");
        Assert.Equal(new[] { "ucl_downloaded" }, Level.TrackNames);
        Assert.NotNull(Find<CheckPoint>("CheckPoint"));
        Enter(Find<FinishLine>("Finish"));
        Assert.True(EngineLoop.RunUntil(() => Top is ResultsViewController, 300), "no results");
        Assert.Equal(GameState.Finished, Level.GameState);
        Assert.Equal(0, (int)Data.LevelScores.GetLevelHighscoreById(Data.selectedLevelIndex)); // not a campaign level's score
    }

    // ---- the rules the jobs rest on ----

    [Fact]
    public void StartingLivesComeFromTheRidersThirdStatOrTheSettings()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        StartLevel();
        // One life while the rider's stat is untouched; two upgrades of the third stat raise it to
        // 3.
        Assert.Equal("1", Level.VisualPlayerLivesRemaining);
        Data.CharacterUnlocks.GetCharacterById(Data.CharacterSkinSelections.mainSelectedSkin.identifier).statThreeUpgradeCounter = 2;
        Level.SetLivesToInitialAmount(true, false);
        Assert.Equal("3", Level.VisualPlayerLivesRemaining);
        // With the lives mechanic switched off, the display shows 0.
        Setting("dont_use_lives_mechanic", "true");
        Level.SetLivesToInitialAmount(true, false);
        Assert.Equal("0", Level.VisualPlayerLivesRemaining);
        // Endless mode reads its own starting amount, 7, from the settings. The game mode is set
        // back to Normal right after the count.
        Setting("lives_starting_amount_endless", "7");
        Singleton<GameController>.Instance.GameMode = GameMode.Multiplayer;
        Level.SetLivesToInitialAmount(true, false);
        Singleton<GameController>.Instance.GameMode = GameMode.Normal;
        Assert.Equal("7", Level.VisualPlayerLivesRemaining);
    }

    [Fact]
    public void ScoresSumWithComboAndDoublerAndARetryRestoresTheCheckpointsScore()
    {
        Prepare();
        Data.selectedWorldIndex = 1;
        Data.selectedLevelIndex = 1;
        Data.CharacterUnlocks.GetCharacterById(Data.CharacterSkinSelections.mainSelectedSkin.identifier).statThreeUpgradeCounter = 2; // lives to retry
        StartLevel();
        // The coin doubler is switched on as if the powerup had been used.
        Level.OnPowerupUsed("PU_CoinDoubler");
        Enter(Find<Pickup>("Coin"));
        Assert.Equal(2L, (long)Level.CurrentScore); // 1 gold, doubled
        Level.OnPlayerDidStunt("stunt_backflip");
        Level.OnPlayerDidStunt("stunt_frontflip");
        Assert.Equal(2L, (long)Level.CurrentScore); // the combo is banked when it runs out
        // 150 frames let the combo run out so it is banked.
        EngineLoop.Run(150);
        Assert.Equal(2L + 100 * 2 + 100 * 2, (long)Level.CurrentScore); // the starting rider's third stat caps the combo at x1

        CheckPoint checkPoint = Find<CheckPoint>("CheckPoint");
        Enter(checkPoint); // pays the 100 gold milestone, doubled: 602
        // An airtime stunt after the checkpoint adds 100 once banked, for 702.
        Level.OnPlayerDidStunt("stunt_airtime");
        EngineLoop.Run(150);
        Assert.Equal(702L, (long)Level.CurrentScore);
        Level.PhysicalPlayer.Character.OnHitHead();
        Assert.True(EngineLoop.RunUntil(() => Top is GameFailedViewController, 120), "no fail screen");
        // One of the three lives is gone.
        Assert.Equal("2", Level.VisualPlayerLivesRemaining);
        int tickets = Data.Currencies.currencyData.ticketAmount;
        ((GameFailedViewController)Top).OnRetryFromCheckpointClick();
        Assert.True(EngineLoop.RunUntil(() => Level.GameState == GameState.Playing && Top is GameHUDViewController, 600), "race did not restart");
        Assert.Equal(tickets, Data.Currencies.currencyData.ticketAmount); // free
        Assert.Equal("2", Level.VisualPlayerLivesRemaining);
        // The score goes back to the 602 held when the checkpoint was passed, and the rider goes
        // back to the checkpoint.
        Assert.Equal(602L, (long)Level.CurrentScore);
        Assert.Equal(checkPoint.transform.position, Level.PhysicalPlayer.transform.position);
    }

    [Fact]
    public void TrackFilesOfTheOldFormatLoadAndMalformedOrUnknownOnesAreRefused()
    {
        TestGame.Reset();
        TestGame.LoadData();
        // A track without trackVersion that uses the N, P, R and S keys and has -1 among its
        // neighbours.
        Track.SaveJson("old", "{\"Blocks\":[{\"ID\":5,\"N\":[-1,9],\"Source\":\"Start\",\"P\":{\"x\":1,\"y\":2,\"z\":3},\"R\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1},\"S\":{\"x\":2,\"y\":2,\"z\":2}}]}");
        // JSON cut off part way.
        Track.SaveJson("broken", "{\"trackVersion\":1,\"Blocks\":[{");
        // A trackVersion that the loader refuses.
        Track.SaveJson("future", "{\"trackVersion\":7,\"Blocks\":[]}");

        Track old = LoadLocalTrack("old");
        Assert.Equal(1, old.WorldIndex); // no world in the file: world 1
        Assert.Equal(new Vector3(1, 2, 3), old.Blocks[0].Position);
        Assert.Equal(new Vector3(2, 2, 2), old.Blocks[0].Scale);
        // Neighbour -1 loads as an empty name and 9 loads as "9".
        Assert.Equal(new[] { "", "9" }, old.Blocks[0].Neighbors);
        Assert.Null(LoadLocalTrack("broken"));
        Assert.Null(LoadLocalTrack("future"));
        // A name with no file also gives null.
        Assert.Null(LoadLocalTrack("missing"));
    }
}
