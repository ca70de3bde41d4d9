/*
 * Runs the game's online features from start to finish against a GameServer started for each test
 * on a free loopback port. The features covered are the boot's version checks, the daily challenge
 * (league list, race and watch buttons, score submission, yesterday's rewards, ante payouts,
 * retries), multiplayer lobby matches and uploads, and campaign level leaderboards. Each test
 * builds the objects a screen's scene would hold: Screen makes inactive objects to wire, Wire and
 * Host.SetField fill their fields, and RunUntil pumps EngineLoop until the server's answers
 * arrive. Internal controllers are reached by reflection through Controller, Get and Call. Dispose
 * undoes the process-wide changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Launcher;
using Newtonsoft.Json.Linq;
using ServerStandIn;
using TSGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Daily challenge, multiplayer matches and level leaderboards against the server stand-in on 127.0.0.1.</summary>
public class OnlineTests : IDisposable
{
    /// <summary>
    /// One server per test instance; tests seed its collections (PlayerNames, DailyChallengeScores,
    /// Matches, MatchData, LevelScores) before the game asks, and read ReceivedCalls and the same
    /// collections afterwards.
    /// </summary>
    readonly GameServer server;
    /// <summary>
    /// Read when the instance is created, before the server starts, so Dispose can put back the
    /// exact earlier value, null included.
    /// </summary>
    readonly string previousServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
    /// <summary>
    /// Saved because the constructor overrides the process-wide reachability and Dispose must
    /// restore it for the next test.
    /// </summary>
    readonly NetworkReachability previousReachability = Application.internetReachability;

    public OnlineTests()
    {
        // Reset must come before LoadData so each test starts from fresh game state with the data
        // loaded again.
        TestGame.Reset();
        TestGame.LoadData();
        // Binding to port 0 lets the OS choose a free port; the listener is only a probe and is
        // stopped before the server binds the same number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = Host.StartServer(port); // as the start command's --server option starts it
        // The game sees a reachable local network, so its online requests are made rather than
        // skipped.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public void Dispose()
    {
        // Restored first so the next test's constructor never sees this test's value.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", previousServerUrl);
        Application.internetReachability = previousReachability;
        server.Stop();
        // Scene builders live in a shared table, so the ones set by AddObserverScenes (and the
        // wrapped GameEndless builder from NewRandomMatch) are removed to keep them out of later
        // tests.
        foreach (string scene in new[] { "LoadingScreen", "GameEndless", "IngameGUI_Observer" }) SceneManager.SceneBuilders.Remove(scene);
    }

    /// <summary>
    /// Shortcut to the live player data that the assertions compare before and after each action.
    /// </summary>
    static PlayerData Player { get { return GameController.PlayerData; } }

    /// <summary>
    /// The object is active from the start, unlike Screen's, and is named after the component type
    /// unless a name is given, e.g. Make&lt;Text&gt;("textRank").
    /// </summary>
    static T Make<T>(string name = null) where T : Component
    {
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    // DailyChallengeController is internal to the game: reached by name.
    static object Controller(string name)
    {
        // The name must match the type's full name in the game's assembly; if it is not found,
        // GetType returns null and MakeGenericType throws.
        Type type = typeof(GameController).Assembly.GetType(name);
        // Reads the static Instance property of Singleton<T> closed over the internal type,
        // because the test cannot name that type in code.
        return typeof(Singleton<>).MakeGenericType(type).GetProperty("Instance").GetValue(null);
    }

    static object Daily { get { return Controller("DailyChallengeController"); } }

    /// <summary>
    /// Reads a member by name from the runtime type, properties before fields, public or not.
    /// </summary>
    static object Get(object target, string name)
    {
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        var property = target.GetType().GetProperty(name, flags);
        // When neither a property nor a field has the name, GetField returns null and the call
        // throws. Private members declared only on a base class are not found with these flags.
        return property != null ? property.GetValue(target) : target.GetType().GetField(name, flags).GetValue(target);
    }

    static object Call(object target, string name, params object[] args)
    {
        // Finds the method by name alone, so an overloaded name throws AmbiguousMatchException.
        // Arguments go in boxed, e.g. SubmitLeaderboardScore with 800f.
        return target.GetType().GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(target, args);
    }

    /// <summary>Steps frames until done, giving the server's answers real time to arrive (at most about 5 s).</summary>
    static bool RunUntil(Func<bool> done)
    {
        // At most 2500 steps with a 2 ms sleep each, so the wait tops out near 5 s. The loop stops
        // as soon as done() is true.
        for (int i = 0; i < 2500 && !done(); i++)
        {
            EngineLoop.Step();
            // The sleep hands real time to the server's request handling between frames.
            System.Threading.Thread.Sleep(2);
        }
        // Checked once more so a condition met on the last step still counts; callers assert on
        // the result or simply go on.
        return done();
    }

    static T Screen<T>(Action<T> wire = null) where T : Component
    {
        // Created inactive so the wire callback can set fields before the component's startup code
        // sees them.
        GameObject gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(false);
        T view = gameObject.AddComponent<T>();
        if (wire != null) wire(view);
        // Returned still inactive; showing the screen is left to whoever presents it.
        return view;
    }

    static TSNavigationController Navigation()
    {
        TSNavigationController navigation = Make<TSNavigationController>();
        // The root screen is an empty TSViewController, which gives the screens the tests push
        // something to sit on.
        navigation.rootViewController = Screen<TSViewController>();
        // One step lets the navigation controller set up its root before the first push.
        EngineLoop.Step();
        return navigation;
    }

    /// <summary>A list cell prefab with its rank, name and score texts.</summary>
    static DailyChallengeTableViewCell DailyCell()
    {
        DailyChallengeTableViewCell cell = Screen<DailyChallengeTableViewCell>();
        // Each text field is private and serialized, so it is set by name, with a new Text whose
        // object carries the same name.
        foreach (string text in new[] { "textRank", "textName", "textScore" }) Host.SetField(cell, text, Make<Text>(text));
        return cell;
    }

    /// <summary>The daily challenge screen as its scene holds it, pushed the way the main menu pushes it.</summary>
    DailyChallengeViewController OpenDailyChallenge(TSNavigationController navigation, SelectionViewController selection = null)
    {
        // Made first and left in the scene, as the daily challenge scene holds one beside the
        // screen.
        Make<TrackManager>();
        DailyChallengeTableViewHandler table = Make<DailyChallengeTableViewHandler>();
        Host.SetField(table, "enhancedScroller", Make<EnhancedUI.EnhancedScroller.EnhancedScroller>());
        // The prefab stays inactive; the rows built from it end up under the scroller, which is
        // where Cells looks for them.
        Host.SetField(table, "cellPrefab", DailyCell());
        DailyChallengeViewController view = Screen<DailyChallengeViewController>(v =>
        {
            Host.SetField(v, "dailychallengeTableviewHandler", table);
            // selection may be null; only the tests that go on to the ride selection pass one.
            Host.SetField(v, "selectionViewController", selection);
        });
        // Pushed without animation, so the screen is on top at once and its loading can start on
        // the next steps.
        navigation.PushViewController(view, false);
        return view;
    }

    /// <summary>A score of today (or another day) as a player's submitscore leaves it, with a ghost of the given bytes.</summary>
    void AddDailyScore(string user, string name, float distance, byte[] ghost, string league = "Bronze", int dayOffset = 0)
    {
        // Maps the user id to the display name that the league list shows in textName.
        server.PlayerNames[user] = name;
        // Day comes from the server's own clock plus dayOffset, so -1 makes yesterday's row. The
        // leaderboard id joins the league, e.g. "DailyChallenge_Bronze". The ghost bytes are
        // stored as the JSON of a SerializedGhostData.
        server.DailyChallengeScores.Add(new JObject
        {
            ["Day"] = server.Now.Date.AddDays(dayOffset).ToString("yyyy-MM-dd"), ["LeaderboardIdentifier"] = "DailyChallenge_" + league,
            ["GuestUserId"] = user, ["Score"] = distance, ["CharacterId"] = "CH_Boy", ["RideId"] = "RI_Bike", ["PlayerLevel"] = 3,
            ["AnteAmount"] = 10, ["JSONGhostData"] = JsonUtility.ToJson(new SerializedGhostData { Data = ghost })
        });
    }

    static DailyChallengeTableViewCell[] Cells(Component table)
    {
        // Only active cells under the scroller are returned, in child order, so Cells(table)[0] is
        // the first listed row.
        return ((Component)Get(table, "enhancedScroller")).GetComponentsInChildren<DailyChallengeTableViewCell>();
    }

    static List<string> ListedNames(Component table)
    {
        return Cells(table).Select(c => ((Text)Get(c, "textName")).text).ToList();
    }

    [Fact]
    public void TheBootsDataSheetAndCampaignChecksAreAnsweredByTheServerOption()
    {
        // Gives the save path of a player who has run the game before, so the boot goes through
        // the online checks.
        string persistent = BootToMenuTests.ReturningPlayer();
        System.IO.TextWriter console = Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter(); // the answers may come after the boot's last step
        // The server logs every request to Console as "Server: METHOD path -> status body", so
        // redirecting Console.Out captures the requests.
        Console.SetOut(log);
        try
        {
            // The boot's own output is added to the same log, so one string holds everything
            // searched below.
            log.Write(BootToMenuTests.Boot(persistent));
            // The two requests may come in either order, so the wait needs both lines before the
            // asserts run.
            RunUntil(() => log.ToString().Contains("Server: GET campaign/version") && log.ToString().Contains("Server: POST datasheet/versionwithidentifier"));
        }
        finally
        {
            // Restored in finally so a failed boot does not leave Console redirected for later
            // tests.
            Console.SetOut(console);
        }

        // Only the start of each response body is matched, so any fields after the first do not
        // matter.
        Assert.Contains("Server: POST datasheet/versionwithidentifier -> 200 {\"DatasheetVersion\":0", log.ToString());
        Assert.Contains("Server: GET campaign/version -> 200 {\"data\":0}", log.ToString());
    }

    [Fact]
    public void DailyChallengeScreenLoadsTodayTheServerClockAndTheLeagueList()
    {
        // One score for today and one for yesterday in the same league; the list must show only
        // today's row.
        AddDailyScore("rival-1", "Rival", 640f, new byte[] { 1 });
        AddDailyScore("old-1", "Yesterday", 900f, new byte[] { 2 }, "Bronze", -1);
        DailyChallengeViewController view = OpenDailyChallenge(Navigation());
        Component table = (Component)Get(view, "dailychallengeTableviewHandler");

        // Waits for rows because the list fills only after the server's answer; a timeout fails
        // with the message given.
        Assert.True(RunUntil(() => ListedNames(table).Count > 0), "the league list did not load");
        Assert.Equal(new[] { "Rival" }, ListedNames(table));
        DateTime serverTime = (DateTime)Get(Daily, "ServerTime");
        // The controller's ServerTime must carry the server's date, not the machine's.
        Assert.Equal(server.Now.Date, serverTime.Date);
        // The player's stored challenge day is the day of the year of that server time.
        Assert.Equal(serverTime.DayOfYear, (int)Player.DaynumberDailyChallenge);
        Assert.Equal(DailyChallengeState.NotYetStarted, (DailyChallengeState)Get(Daily, "DailyChallengeState"));
        // Yesterday's 900 m row comes back as rank 1 of the Bronze league in the top player list.
        Assert.Contains(((List<TopPlayerData>)Get(Daily, "YesterdaysTopPlayerList")), p => p.name == "Yesterday" && p.rank == 1 && p.leagueName == "Bronze");
    }

    [Fact]
    public void TheRaceButtonFindsARivalsGhostAndOpensTheRideSelection()
    {
        // Two of today's rivals; the test expects the race to be against Near's 700 m, not Far's
        // 2000 m.
        AddDailyScore("far", "Far", 2000f, new byte[] { 9 });
        AddDailyScore("near", "Near", 700f, new byte[] { 4, 5, 6 });
        TSNavigationController navigation = Navigation();
        SelectionViewController selection = Screen<SelectionViewController>();
        DailyChallengeViewController view = OpenDailyChallenge(navigation, selection);
        // The race button is pressed only after the server time has arrived, i.e. once the day's
        // data is loaded.
        RunUntil(() => (DateTime)Get(Daily, "ServerTime") != default(DateTime));

        view.OnClickedRaceButton();

        Assert.True(RunUntil(() => navigation.TopViewController == selection), "the ride selection did not open");
        // The picked rival's ghost bytes are downloaded and kept in the controller as GhostData.
        Assert.Equal(new byte[] { 4, 5, 6 }, (byte[])Get(Daily, "GhostData"));
        Assert.Equal("Near", ((OnlinePlayer)Get(Daily, "CurrentOtherPlayer")).PlayerName);
        Assert.Equal(1, (int)Player.selectedWorldIndex);
        // The daily race sets world index 1 and four endless tracks, the last one being Endless_1
        // again.
        Assert.Equal(new[] { "Endless_1", "Endless_2", "Endless_3", "Endless_1" }, Singleton<GameController>.Instance.GetPlayerSelectedEndlessTracks());
    }

    [Fact]
    public void RacingForDiamondsPaysThePriceAndOpensTheRideSelection()
    {
        AddDailyScore("near", "Near", 700f, new byte[] { 4, 5, 6 });
        TSNavigationController navigation = Navigation();
        SelectionViewController selection = Screen<SelectionViewController>();
        DailyChallengeViewController view = OpenDailyChallenge(navigation, selection);
        // Diamonds are added first so the price can be paid; the baseline is read after the gift.
        Player.Currencies.AddDiamonds(25, "test", "Menu");
        int diamonds = Player.Currencies.currencyData.diamondAmount;

        view.OnClickedRaceForDiamondsButton();

        Assert.True(RunUntil(() => navigation.TopViewController == selection), "the ride selection did not open");
        // The diamond price must be taken exactly once for the ride selection to open.
        Assert.Equal(diamonds - 10, Player.Currencies.currencyData.diamondAmount); // dailychallenge_race_diamonds
    }

    [Fact]
    public void ScoreAndGhostAreSubmittedOnlyWhenBetterThanThisSessionsBest()
    {
        OpenDailyChallenge(Navigation());
        // Submitting needs the day's state, so the test waits for the server time.
        RunUntil(() => (DateTime)Get(Daily, "ServerTime") != default(DateTime));
        LevelManager level = Make<LevelManager>();
        // UpdateOwnPlayer reads the rider and its ghost recorder from the level, so both are made
        // before the call.
        level.PhysicalPlayer = Screen<PhysicalPlayer>();
        level.PhysicalPlayer.Recorder = Screen<GhostRecorder>();
        Call(Daily, "UpdateOwnPlayer");

        // The first score, 800, is always sent because nothing has been sent yet this session.
        Call(Daily, "SubmitLeaderboardScore", 800f);
        Assert.True(RunUntil(() => server.DailyChallengeScores.Any(x => (string)x["GuestUserId"] == Player.SpilUserId)), "the score was not submitted");
        // 500 is below the session best of 800; the 50 frames give a wrong submit time to reach
        // the server before the count below.
        Call(Daily, "SubmitLeaderboardScore", 500f);
        EngineLoop.Run(50);
        // 950 beats 800 and so is sent again, replacing the row on the server.
        Call(Daily, "SubmitLeaderboardScore", 950f);
        RunUntil(() => server.DailyChallengeScores.Any(x => (float)x["Score"] == 950f));

        // Exactly two submit calls: 800 and 950, with 500 skipped.
        Assert.Equal(2, server.ReceivedCalls.Count(c => c == "POST dailychallenge/submitscore"));
        JObject own = server.DailyChallengeScores.Single(x => (string)x["GuestUserId"] == Player.SpilUserId);
        Assert.Equal(950f, (float)own["Score"]);
        Assert.Equal("DailyChallenge_Bronze", (string)own["LeaderboardIdentifier"]);
        // The ghost recorded by the GhostRecorder travels with the score as JSON that must parse
        // back.
        Assert.NotNull(JsonUtility.FromJson<SerializedGhostData>((string)own["JSONGhostData"]));
    }

    [Fact]
    public void AListedGhostCanBeRaced()
    {
        AddDailyScore("rival-2", "Listed", 1234f, new byte[] { 7, 7 });
        TSNavigationController navigation = Navigation();
        SelectionViewController selection = Screen<SelectionViewController>();
        PopupReplayViewController popup = Screen<PopupReplayViewController>();
        DailyChallengeViewController view = OpenDailyChallenge(navigation, selection);
        // One popup serves both the stats and no-stats replay fields, so whichever the screen
        // opens, the test holds it.
        Host.SetField(view, "replayPopupViewController", popup);
        Host.SetField(view, "nostatsReplayPopupViewController", popup);
        Component table = (Component)Get(view, "dailychallengeTableviewHandler");
        RunUntil(() => ListedNames(table).Count > 0);

        // The popup is on top right after the click, without stepping, so the tap opens it at
        // once.
        Cells(table)[0].OnDownloadGhostButtonClick();
        Assert.Same(popup, navigation.TopViewController);
        // Racing for free downloads the row's ghost, then opens the ride selection with it.
        popup.OnClickedRaceForFree();

        Assert.True(RunUntil(() => navigation.TopViewController == selection), "the race did not start");
        Assert.Equal(new byte[] { 7, 7 }, (byte[])Get(Daily, "GhostData"));
        Assert.Contains("POST dailychallenge/downloadghostdata", server.ReceivedCalls);
    }

    /// <summary>What the endless scene holds beside a game scene's objects: the track's start piece and the background camera.</summary>
    static void AddEndlessParts(TrackManager tracks)
    {
        // The start piece comes from the game's resources, so the endless track begins with its
        // real first piece.
        Host.SetField(tracks, "endlessStartPiece", TRResources.Load<TrackPiece>("Track Data/Pieces/Start"));
        // The Camera is added while the object is still inactive. The three light groups are set
        // before SetActive, so the background camera's startup finds them all.
        BackgroundCamera background = Screen<BackgroundCamera>(b => b.gameObject.AddComponent<Camera>());
        foreach (string probes in new[] { "BackgroundProbes", "ForegroundProbes", "EditorBGProbes" }) Host.SetField(background, probes, Make<LightGroup>(probes));
        background.gameObject.SetActive(true);
    }

    /// <summary>The scenes an observed race loads (see GameplayTests): the ghost's rider only, and the observer HUD.</summary>
    static void AddObserverScenes()
    {
        // The audio listener is kept across scene loads, as the menu's stays for the race.
        UnityEngine.Object.DontDestroyOnLoad(Make<AudioListener>().gameObject);
        // The loading scene holds only a loader with empty in and out effect lists, so its
        // transitions have nothing to play.
        SceneManager.SceneBuilders["LoadingScreen"] = scene =>
            Make<LoadSceneLoader>().loadingPopupObject = new LoadSceneLoader.LoadingPopupObject { inEffects = new List<TSEffectsGroup>(), outEffects = new List<TSEffectsGroup>() };
        SceneManager.SceneBuilders["GameEndless"] = scene =>
        {
            // One root object holds the scene's managers; SceneInitializer is given the name of
            // the scene being built.
            GameObject root = new GameObject("Game");
            SceneInitializer initializer = root.AddComponent<SceneInitializer>();
            initializer.SceneName = scene.name;
            root.AddComponent<UpdatableManager>();
            TrackManager tracks = root.AddComponent<TrackManager>();
            // An empty segment set list, so the track comes only from TrackNames and the start
            // piece.
            Host.SetField(tracks, "segmentSets", new List<TrackSegmentSet>());
            AddEndlessParts(tracks);
            LevelManager level = root.AddComponent<LevelManager>();
            // A single track name, enough for a three-frame ghost to ride.
            level.TrackNames = new[] { "Endless_1" };
            level.scoreManager = root.AddComponent<ScoreManager>();
            Host.SetField(level, "sceneInitializer", initializer);
            // The ghost prefab stays inactive, as a prefab does; the level clones it for the
            // watched ghost.
            level.GhostPlayerPrefab = Screen<GhostPlayer>();
            level.GhostPlayerPrefab.characterContainer = Make<Transform>("Character");
            level.GhostPlayerPrefab.rideContainer = Make<Transform>("Ride");
            Host.SetField(level.GhostPlayerPrefab, "destructibleCollider", Make<BoxCollider>());
            GhostPlayerTrigger trigger = level.GhostPlayerPrefab.gameObject.AddComponent<GhostPlayerTrigger>();
            // The trigger needs its own collider, and the ghost needs the trigger wired back to
            // it.
            Host.SetField(trigger, "ghostCollider", level.GhostPlayerPrefab.gameObject.AddComponent<SphereCollider>());
            Host.SetField(level.GhostPlayerPrefab, "ghostPlayerTrigger", trigger);
            Host.SetField(level.GhostPlayerPrefab, "ghostBreakCurve", new AnimationCurve());
            MainCamera camera = Make<Camera>("MainCamera").gameObject.AddComponent<MainCamera>();
            // Both time-warp curves share one empty curve.
            camera.deathTimeWarp = camera.failTimeWarp = new AnimationCurve();
            // Blend and shake both act on the camera's own transform.
            foreach (string part in new[] { "blendTransform", "shakeTransform" }) Host.SetField(camera, part, camera.transform);
        };
        // The observer HUD, with queued transitions so the rewatch and pause screens can be pushed
        // while another transition runs.
        SceneManager.SceneBuilders["IngameGUI_Observer"] = scene =>
        {
            TSNavigationController navigation = Make<TSNavigationController>();
            navigation.allowTransitionQueueing = true;
            navigation.rootViewController = Wire(Make<GameHUDViewController>());
            Host.SetField(navigation.rootViewController, "rewatchDailyChallengeViewcontroller", Screen<RewatchDailyChallengeViewController>());
            Host.SetField(navigation.rootViewController, "pauseViewController", Wire(Screen<PausedViewController>()));
        };
    }

    /// <summary>Lists a three-frame ghost in the daily challenge and watches it for free from its row, as a player does.</summary>
    void WatchAListedGhost(string id, string name)
    {
        AddObserverScenes();
        // Three frames at x 0, 10 and 20 with time 0, 1 and 2, turned into the bytes the server
        // stores for the score.
        var ghost = new RecordingContainerBinary { characterId = "CH_Boy", rideId = "RI_Bike" };
        for (int i = 0; i < 3; i++) ghost.recording.Add(new RecordObjectBinary(new Vector3(i * 10f, 0f, 0f), Quaternion.identity, i));
        AddDailyScore(id, name, 900f, RecordingContainerBinary.ToByteArray(ghost));
        TSNavigationController navigation = Navigation();
        PopupReplayViewController popup = Screen<PopupReplayViewController>();
        // No ride selection is passed, because watching goes straight to the observer scenes.
        DailyChallengeViewController view = OpenDailyChallenge(navigation);
        Host.SetField(view, "replayPopupViewController", popup);
        Host.SetField(view, "nostatsReplayPopupViewController", popup);
        Component table = (Component)Get(view, "dailychallengeTableviewHandler");
        RunUntil(() => ListedNames(table).Count > 0);
        EngineLoop.Run(40); // the menu was up a while: a scene switch within 0.5 s of start is dropped

        // Opens the replay popup for the only row; watching for free then starts the download and
        // the scene switch.
        Cells(table)[0].OnDownloadGhostButtonClick();
        popup.OnClickedObserveForFree();
    }

    [Fact]
    public void AListedGhostCanBeWatched()
    {
        WatchAListedGhost("rival-3", "Watched");

        // The race counts as started once a level exists with both its ghost and its HUD.
        Assert.True(RunUntil(() => LevelManager.Exists && LevelManager.Instance.GhostPlayer != null && LevelManager.Instance.gameHUDViewController != null), "the observed race did not start");
        Assert.True(Singleton<GameController>.Instance.IsObserving);
        // Watching means no physical rider, only the ghost.
        Assert.Null(LevelManager.Instance.PhysicalPlayer);
        // The watched ghost holds all three frames sent by the server.
        Assert.Equal(3, ((System.Collections.ICollection)Get(LevelManager.Instance.GhostPlayer, "loadedRecording")).Count); // the downloaded ghost plays
        Assert.Contains("POST dailychallenge/downloadghostdata", server.ReceivedCalls);
        Assert.True(RunUntil(() => LevelManager.Instance.GameState == GameState.Playing), "the observed race did not start playing");
        // The ghost's last frame ends the race, which then shows the rewatch screen on the HUD.
        Assert.True(RunUntil(() => LevelManager.Instance.gameHUDViewController.NavigationController.TopViewController is RewatchDailyChallengeViewController), "the race did not end on the ghost's finish");
        Assert.True((bool)Get(LevelManager.Instance.GhostPlayer, "DidFinishGhost"));
    }

    [Fact]
    public void WatchingAgainFromThePauseCostsOneTicketEvenOnADoubleTap()
    {
        WatchAListedGhost("rival-4", "Paused");
        // The pause is opened only once the race is playing and the HUD exists.
        Assert.True(RunUntil(() => LevelManager.Exists && LevelManager.Instance.gameHUDViewController != null && LevelManager.Instance.GameState == GameState.Playing), "the observed race did not start playing");

        LevelManager.Instance.ShowPause();
        // Two frames let the pause screen's push finish, so it is on top.
        EngineLoop.Run(2);
        PausedViewController pause = Assert.IsType<PausedViewController>(LevelManager.Instance.gameHUDViewController.NavigationController.TopViewController);
        int tickets = Player.Currencies.currencyData.ticketAmount;
        // The first tap pays one ticket and starts closing the pause screen.
        pause.OnClickedWatchButton();
        pause.OnClickedWatchButton(); // a second tap as the pause screen closes
        // The second tap while the screen closes must not pay again: one ticket in all.
        Assert.Equal(tickets - 1, Player.Currencies.currencyData.ticketAmount);
    }

    [Fact]
    public void YesterdaysRanksAreRewardedOnceTheNextDay()
    {
        // Yesterday's rewards are paid through a RewardManager, so one must exist.
        Make<RewardManager>();
        AddDailyScore("best", "Best", 900f, new byte[] { 1 }, "Bronze", -1);
        // The player's own row of yesterday, below Best, so the player ends rank 2 of 2 in Bronze.
        AddDailyScore(Player.SpilUserId, "Me", 600f, new byte[] { 1 }, "Bronze", -1);
        int gold = Player.Currencies.currencyData.goldAmount, diamonds = Player.Currencies.currencyData.diamondAmount;

        OpenDailyChallenge(Navigation());
        // Opening the screen asks for yesterday's rank and pays it; the wait ends at the first
        // change in gold.
        RunUntil(() => Player.Currencies.currencyData.goldAmount != gold);

        // For rank 2 the test expects 250 gold and 10 diamonds.
        Assert.Equal(gold + 250, Player.Currencies.currencyData.goldAmount);
        Assert.Equal(diamonds + 10, Player.Currencies.currencyData.diamondAmount);
        Assert.Equal(2, (int)Get(Daily, "LastRank"));
        // A reset asks the server for the last rank a second time; the 20 extra frames give any
        // second payment time to land.
        Call(Daily, "ResetDailyChallenge");
        RunUntil(() => server.ReceivedCalls.Count(c => c == "POST dailychallenge/getlastrank") == 2);
        EngineLoop.Run(20);
        // Gold still shows one payment, so yesterday's reward is paid once.
        Assert.Equal(gold + 250, Player.Currencies.currencyData.goldAmount);
    }

    [Fact]
    public void TheInRaceChestGrantsABronzeChestReward()
    {
        Make<RewardManager>();
        IngameDailyChallengeViewController view = Screen<IngameDailyChallengeViewController>();
        var before = Player.Currencies.currencyData;
        // The sum of gold, diamonds, tickets and experience serves as the baseline, since the
        // chest may pay any of them.
        long total = before.goldAmount + before.diamondAmount + before.ticketAmount + (int)Get(Get(Player.Experience, "data"), "experience");

        view.OnClickedChestButton();

        var after = Player.Currencies.currencyData;
        Assert.NotEqual(total, after.goldAmount + after.diamondAmount + after.ticketAmount + (int)Get(Get(Player.Experience, "data"), "experience"));
        // The chest that was opened is marked as bronze.
        Assert.Equal(ChestType.Bronze, RewardManager.activeRewardChestType);
    }

    [Theory]
    [InlineData(700f, 25)] // a win pays both antes (own 10, rival 15)
    [InlineData(640.4f, 10)] // a draw on rounded metres returns the own ante
    public void TheRaceResultPaysTheAntes(float ownDistance, int paid)
    {
        // Results are set up against a rival at 640 m who put in 15, with the player's own ante of
        // 10.
        int gold = Player.Currencies.currencyData.goldAmount;

        DailyResults(ownDistance);
        // The first change in gold ends the wait; 120 more frames let any later payment land, so a
        // second payout would fail the assert.
        RunUntil(() => Player.Currencies.currencyData.goldAmount != gold);
        EngineLoop.Run(120);

        Assert.Equal(gold + paid, Player.Currencies.currencyData.goldAmount);
    }

    /// <summary>A daily challenge race against a rival who reached 640 m, ended: the results screen over the race HUD.</summary>
    static IngameDailyChallengeViewController DailyResults(float ownDistance)
    {
        // The HUD is the root of its own navigation controller, and one step lets the controller
        // take it.
        GameHUDViewController hud = Screen<GameHUDViewController>();
        Make<TSNavigationController>().rootViewController = hud;
        EngineLoop.Step();
        // The game is put in daily challenge mode before the league and rival are set.
        Singleton<GameController>.Instance.InitializeDailyChallengeGameMode();
        Call(Daily, "SetLeague", DailyChallengeLeague.Silver);
        // The rival: id "rival", name, character, ride, 640 m, false, and an ante of 15.
        Call(Daily, "SelectNewPlayer", "rival", "Rival", "CH_Boy", "RI_Bike", 640f, false, 15);
        LevelManager level = Make<LevelManager>();
        level.scoreManager = Make<ScoreManager>(); // a retry's reset starts here (the race scene's part is the gameplay tests')
        level.PhysicalPlayer = Screen<PhysicalPlayer>();
        // The rider's furthest distance, the value the results compare with the rival's 640 m, is
        // set by reflection.
        typeof(PhysicalPlayer).GetProperty("FurthestDistance").SetValue(level.PhysicalPlayer, ownDistance);
        Make<UIParticleMoveToPlayer>();
        // Wire fills the results screen's unset UI fields; the particle emitter and chest screen
        // are set by hand after.
        IngameDailyChallengeViewController results = Wire(Screen<IngameDailyChallengeViewController>());
        Host.SetField(results, "particleToTargetEmitterPrefab", Make<ParticleToTargetEmitter>("GoldParticles"));
        Host.SetField(results, "chestResultsViewController", Screen<ChestResultViewController>());
        Host.SetField(hud, "ingameDailyChallengeViewController", results);
        // Returns the results screen, which ShowGameResults has begun to push over the HUD.
        hud.ShowGameResults(); // the race's end (time up or fall) shows the results this way
        return results;
    }

    [Fact]
    public void ARetryCostsATicketAndWithoutOneAWatchedAdGrantsIt()
    {
        PopupController popups = Make<PopupController>();
        Host.SetField(popups, "popupContainer", new GameObject("Container"));
        Host.SetField(popups, "backgroundImage", Make<Image>());
        PopupViewController more = Screen<PopupViewController>();
        ((List<PopupController.IdentifiablePopup>)Get(popups, "popupCollection")).Add(new PopupController.IdentifiablePopup { identifier = "PopupMoreTickets", popup = more });
        // A rewarded video is made available, so the popup can offer one.
        SpilGames.Unity.Base.SDK.AdStandIn.TestMakeAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo);
        IngameDailyChallengeViewController results = DailyResults(700f);
        // Shown means the results are on top and no transition is running, so taps are not lost in
        // a push or pop.
        Func<bool> shown = () => results.NavigationController.TopViewController == results && !results.NavigationController.IsInTransition;
        Assert.True(RunUntil(shown), "no results screen");
        int tickets = Player.Currencies.currencyData.ticketAmount;
        GameHUDViewController hud = (GameHUDViewController)results.NavigationController.rootViewController;

        results.OnRetryButtonClick();
        // The ticket is paid as soon as the button is tapped, without stepping.
        Assert.Equal(tickets - 1, Player.Currencies.currencyData.ticketAmount);
        Assert.True(RunUntil(() => !shown()), "the retry did not close the results");

        // One ticket was spent, so tickets - 1 are left; taking them all away leaves 0.
        Player.Currencies.AddTickets(-(tickets - 1), "test", "test");
        hud.ShowGameResults(); // the retried race's end
        Assert.True(RunUntil(shown), "no results screen");
        results.OnRetryButtonClick(); // no ticket: the popup offers a video, which grants the ticket the retry spends
        Assert.True(RunUntil(() => more.gameObject.activeSelf), "no more-tickets popup");
        more.OnYes();
        Assert.True(RunUntil(() => !shown()), "the retry after the video did not close the results");
        // The video granted one ticket and the retry spent it, so 0 are left.
        Assert.Equal(0, Player.Currencies.currencyData.ticketAmount);
        // Watching used up the available video.
        Assert.False(SpilGames.Unity.Base.SDK.AdStandIn.IsAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo));
    }

    /// <summary>Gives every unset GameObject, Text, Image, Button, effects and list field of a component a fresh object, as its prefab would.</summary>
    static T Wire<T>(T component) where T : Component
    {
        // Fields come from T, the static type. Private fields declared only on a base class are
        // not included.
        foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
        {
            // Fields already set, by the component or by the caller, are left alone.
            if (field.GetValue(component) != null) continue;
            if (field.FieldType == typeof(GameObject)) field.SetValue(component, new GameObject(field.Name));
            else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(component, Activator.CreateInstance(field.FieldType));
            else if (field.FieldType == typeof(Text) || field.FieldType == typeof(Image) || field.FieldType == typeof(Button) || field.FieldType == typeof(TSEffectsGroup))
            {
                Component part = new GameObject(field.Name).AddComponent(field.FieldType);
                // Each new part is parented under its own panel object, so code that reaches a
                // part's parent finds one.
                part.transform.SetParent(new GameObject(field.Name + "Panel").transform);
                field.SetValue(component, part);
            }
        }
        return component;
    }

    /// <summary>The multiplayer lobby as its scene holds it, pushed the way the main menu pushes it.</summary>
    MultiplayerViewController OpenLobby(TSNavigationController navigation, SelectionViewController selection = null)
    {
        MatchesTableViewHandler matches = Wire(Screen<MatchesTableViewHandler>());
        Host.SetField(matches, "enhancedScroller", Make<EnhancedUI.EnhancedScroller.EnhancedScroller>());
        // The cell prefab is wired the same way as the table, and stays inactive.
        Host.SetField(matches, "cellPrefab", Wire(Screen<MatchesTableViewCell>()));
        MultiplayerViewController view = Screen<MultiplayerViewController>(v =>
        {
            Wire(v);
            Host.SetField(v, "matchesListTableView", matches);
            Host.SetField(v, "facebookListTableView", Screen<FacebookTableViewHandler>());
            // A fresh selection screen is used when none is given, so the lobby's field is never
            // null.
            Host.SetField(v, "selectionViewController", selection ?? Screen<SelectionViewController>());
        });
        navigation.PushViewController(view, false);
        return view;
    }

    static List<MatchLobbyInfoObj> Listed(MultiplayerViewController lobby)
    {
        object matches = Get(lobby, "matchesListTableView");
        // Only normal rows count, so extra rows of other cell types, such as the new-random row,
        // are left out.
        return ((List<MatchLobbyInfoObj>)Get(matches, "matchesData")).Where(m => m.CellType == MatchCellType.Normal).ToList();
    }

    JObject AddMatch(string id, string p1, string p2, bool searching, float p1Distance)
    {
        // AppVersion matches the running app, so the match is not filtered out as coming from
        // another version. P1 has not readied and P2 has.
        JObject match = new JObject
        {
            ["MatchId"] = id, ["AppVersion"] = Application.version, ["SearchingForPlayer"] = searching,
            ["P1_Id"] = p1, ["P1_Name"] = p1, ["P1_Distance"] = p1Distance, ["P1_IsReady"] = false, ["P1_CharId"] = "CH_Boy", ["P1_RideId"] = "RI_Bike",
            ["P2_Id"] = p2, ["P2_Name"] = p2, ["P2_IsReady"] = true
        };
        server.Matches.Add(match);
        // The match's course and ghost are stored as JSON under its id, which is where the
        // download reads them.
        server.MatchData[id] = JsonUtility.ToJson(new MatchDataObject(new byte[] { 1, 2 }, new[] { "endless_c" }, new[] { 2, 1 }) { MatchId = id });
        return match;
    }

    [Fact]
    public void TheLobbyListsThePlayersMatchesAndDeletingOneRemovesIt()
    {
        // Only m1 involves the player; "other" belongs to two other users and must not be listed.
        AddMatch("m1", "rival-a", Player.DaltavikUserId, false, 300f);
        AddMatch("other", "rival-b", "someone-else", false, 300f);
        MultiplayerViewController lobby = OpenLobby(Navigation());

        Assert.True(RunUntil(() => Listed(lobby).Count > 0), "the lobby did not list the matches");
        MatchLobbyInfoObj match = Listed(lobby).Single();
        Assert.Equal("m1", match.MatchId);
        Assert.Equal("rival-a", match.GetOtherPlayer().PlayerName);

        ((MatchesTableViewHandler)Get(lobby, "matchesListTableView")).OnCellClickedDelete(match);
        // Deleting refreshes the list, so the wait is for a second list request and an empty list.
        RunUntil(() => server.ReceivedCalls.Count(c => c == "POST matches/list") == 2 && Listed(lobby).Count == 0);
        Assert.DoesNotContain(server.Matches, m => (string)m["MatchId"] == "m1");
        Assert.Empty(Listed(lobby));
    }

    [Fact]
    public void AnOldAppVersionIsNotShownTheMatches()
    {
        // The server reports a track pieces version the app does not have.
        server.TrackPiecesGameVersion = "99.0";
        AddMatch("m1", "rival-a", Player.DaltavikUserId, false, 300f);
        OpenLobby(Navigation());
        RunUntil(() => server.ReceivedCalls.Contains("GET settings/trackpiecesgameversion"));
        EngineLoop.Run(20);
        // Given that version, the lobby never asks for the match list.
        Assert.DoesNotContain("POST matches/list", server.ReceivedCalls);
    }

    /// <summary>
    /// The ride selection's start button (or a race that starts again by itself), a ride of some metres ended by a
    /// head hit, and the results' continue; runs until the race scene is left. Returns the ridden distance and tracks.
    /// </summary>
    static (float, string[]) Race(SelectionViewController selection)
    {
        // Thirty frames let the selection screen's transition finish before the button is pressed.
        EngineLoop.Run(30); // the screen's transition
        // With null, the race is expected to start without a button, e.g. the own ghost's race
        // that follows a match.
        if (selection != null) ((SelectionStartController)Get(selection, "selectionStartController")).OnStartLevelButtonNormalClicked();
        Assert.True(RunUntil(() => LevelManager.Exists && LevelManager.Instance.GameState == GameState.Playing), "the race did not start");
        LevelManager level = LevelManager.Instance;
        for (int i = 0; i < 20; i++)
        {
            // 20 moves of (1, 0.5) spaced three frames apart carry the rider about 20 m along x.
            level.PhysicalPlayer.transform.position += new Vector3(1f, 0.5f, 0f);
            EngineLoop.Run(3);
        }
        level.PhysicalPlayer.Character.OnHitHead();
        Assert.True(RunUntil(() => level.gameHUDViewController.NavigationController.TopViewController is ResultsViewController), "no results");
        (float, string[]) ridden = (level.FurthestDistance, level.TrackNames);
        ((ResultsViewController)level.gameHUDViewController.NavigationController.TopViewController).OnContinueButtonClick();
        // level == null uses Unity's overloaded equality, which is true once the object has been
        // destroyed.
        Assert.True(RunUntil(() => level == null), "the race scene was not left");
        return ridden;
    }

    /// <summary>The race scenes, the endless one with its own parts and a level manager of the multiplayer type; the lobby's new-random row, up to the ride selection.</summary>
    SelectionViewController NewRandomMatch()
    {
        GameplayTests.Prepare();
        // The builder set by GameplayTests.Prepare is kept and wrapped, so the scene still gets
        // its game parts.
        Action<Scene> endless = SceneManager.SceneBuilders["GameEndless"];
        SceneManager.SceneBuilders["GameEndless"] = scene =>
        {
            endless(scene);
            // The level is switched to multiplayer after the inner builder has made it.
            UnityEngine.Object.FindObjectOfType<LevelManager>().CurrentLevelType = GameMode.Multiplayer;
            AddEndlessParts(UnityEngine.Object.FindObjectOfType<TrackManager>());
        };
        Player.HasUsedForcedTryoutToday = true;
        SelectionViewController selection = MenuTests.Selection();
        TSNavigationController navigation = Navigation();
        MultiplayerViewController lobby = OpenLobby(navigation, selection);
        Assert.True(RunUntil(() => server.ReceivedCalls.Contains("POST matches/list")), "the lobby did not ask for the matches");

        ((MatchesTableViewHandler)Get(lobby, "matchesListTableView")).OnCellClickedNewRandom();
        // The new-random row leads to the ride selection once the server has answered.
        Assert.True(RunUntil(() => navigation.TopViewController == selection), "the ride selection did not open");
        return selection;
    }

    [Fact]
    public void AMultiplayerRaceIsUploadedByTheGameAndTheMatchRacedByTheNextPlayer()
    {
        float recorded = Race(NewRandomMatch()).Item1;
        // After the race the game returns to the main menu, by which time the upload has happened.
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"), "the menu did not load");

        JObject match = server.Matches.Single();
        // A new random match waits for a second player, with the player as P1 and the ridden
        // distance.
        Assert.True((bool)match["SearchingForPlayer"]);
        Assert.Equal(Player.DaltavikUserId, (string)match["P1_Id"]);
        Assert.Equal(recorded, (float)match["P1_Distance"]);
        MatchDataObject data = JsonUtility.FromJson<MatchDataObject>(server.MatchData[(string)match["MatchId"]]);
        // The uploaded ghost must hold at least one recorded frame.
        Assert.True(RecordingContainerBinary.ToObject(data.GhostByteData).recording.Count > 0);

        match["P1_Id"] = match["P1_Name"] = "rival"; // the next player to open the lobby is matched with it
        SelectionViewController selection = MenuTests.Selection();
        TSNavigationController navigation = Navigation();
        MultiplayerViewController lobby = OpenLobby(navigation, selection);
        Assert.True(RunUntil(() => Listed(lobby).Count > 0), "the match was not listed");
        ((MatchesTableViewHandler)Get(lobby, "matchesListTableView")).OnCellClickedStart(Listed(lobby)[0]);
        // Starting a listed match downloads its data and then opens the ride selection.
        Assert.True(RunUntil(() => navigation.TopViewController == selection), "the match was not downloaded");
        (float raced, string[] tracks) = Race(selection);
        // The raced tracks are the downloaded course, not a new random one.
        Assert.Equal(data.TrackData, tracks); // the downloaded match's course
        Assert.Equal(raced, (float)server.Matches.Single()["P1_Distance"]); // the result is uploaded, the own player first
        Assert.Equal(Player.DaltavikUserId, (string)server.Matches.Single()["P1_Id"]);
        // No button is pressed; the next race starts by itself.
        Race(null); // the race that records the own ghost for the rival follows
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"), "the menu did not load");
        Assert.False((bool)server.Matches.Single()["P1_IsReady"]);
        Assert.True((bool)server.Matches.Single()["P2_IsReady"]);
        // The own ghost uploaded for the rival replaces the downloaded one.
        Assert.NotEqual(data.GhostByteData, JsonUtility.FromJson<MatchDataObject>(server.MatchData[(string)match["MatchId"]]).GhostByteData);
    }

    [Fact]
    public void AnEndlessRaceKeepsCountingPastTheEighthTrack()
    {
        SelectionViewController selection = NewRandomMatch();
        EngineLoop.Run(30); // the screen's transition
        ((SelectionStartController)Get(selection, "selectionStartController")).OnStartLevelButtonNormalClicked();
        Assert.True(RunUntil(() => LevelManager.Exists && LevelManager.Instance.GameState == GameState.Playing), "the race did not start");
        PhysicalPlayer rider = LevelManager.Instance.PhysicalPlayer;
        // Looked up afresh each time, since tracks are created and removed as the rider moves.
        Func<TrackContainer[]> live = () => (TrackContainer[])UnityEngine.Object.FindObjectsOfType(typeof(TrackContainer));
        System.IO.TextWriter console = Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        Console.SetOut(log);
        try
        {
            // Along the live tracks, 2 m a frame, until the rider is well into the tenth pool slot (the pool holds eight).
            for (int frame = 0; frame < 2000 && live().Max(c => c.Index) < 10; frame++)
            {
                // Each frame the rider moves 2 m on x and is set on the live track whose first two
                // nodes span that x.
                float x = rider.transform.position.x + 2f;
                foreach (TrackContainer track in live())
                {
                    Vector3 start = track.transform.TransformPoint(track.Nodes[0]), end = track.transform.TransformPoint(track.Nodes[1]);
                    // E.g. start.x 0, end.x 20, x 5 puts the rider a quarter of the way along, 1 m
                    // above the track.
                    if (x >= start.x && x < end.x) rider.transform.position = Vector3.Lerp(start, end, (x - start.x) / (end.x - start.x)) + Vector3.up;
                }
                EngineLoop.Step();
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        // The loop stops at index 10 or after 2000 frames; only index 10 or more passes.
        Assert.True(live().Max(c => c.Index) >= 10, "the rider did not get past the eighth track");
        // Exceptions logged while tracks are recycled show up in the captured console.
        Assert.DoesNotContain("Exception", log.ToString());
        // The furthest distance follows the rider's x, to one decimal place.
        Assert.Equal(rider.transform.position.x, rider.FurthestDistance, 1);
    }

    [Fact]
    public void AFinishedLevelsFastestTimeIsSubmittedAndTheTopScoresShown()
    {
        // The login token is the key the server stores level scores and names under.
        Player.SetLoginToken("token-1");
        server.PlayerNames["token-1"] = "Me";
        // A rival's 58000 on level 2, already on the server.
        server.LevelScores["campaign_level_2"] = new Dictionary<string, int> { { "token-0", 58000 } };
        server.PlayerNames["token-0"] = "Fast";
        Player.selectedLevelIndex = 2;
        string error = null;
        // The error callback gets "" on success, so null means no answer yet.
        LeaderboardController.Instance.SubmitScore(Player.selectedLevelIndex, 61.25f, e => error = e);
        Assert.True(RunUntil(() => error != null), "the score was not submitted");
        Assert.Equal("", error);
        // 61.25 s is stored as 61250.
        Assert.Equal(61250, server.LevelScores["campaign_level_2"]["token-1"]);

        // Two rank rows, each with its three private text fields set by name.
        VisualRankingGroup group = new VisualRankingGroup { ranksInGroup = new VisualRankingGroup.Rank[2] };
        for (int i = 0; i < 2; i++)
        {
            group.ranksInGroup[i] = new VisualRankingGroup.Rank();
            foreach (string text in new[] { "rankText", "nameText", "scoreText" }) Host.SetField(group.ranksInGroup[i], text, Make<Text>(text));
        }
        RankingsDisplayViewController rankings = Screen<RankingsDisplayViewController>(v =>
        {
            Host.SetField(v, "rankingGroup", group);
            Host.SetField(v, "buttonGroupScoreSelection", Make<TSRadioButtonGroup>());
        });
        Navigation().PushViewController(rankings, false);

        // The wait ends when the second row shows the player's name.
        Assert.True(RunUntil(() => ((Text)Get(group.ranksInGroup[1], "nameText")).text == "Me"), "the scores were not shown");
        Assert.Equal("Fast", ((Text)Get(group.ranksInGroup[0], "nameText")).text);
        // Fast's 58000 is listed first, so the player's 61250 is rank 2.
        Assert.Equal("2", ((Text)Get(group.ranksInGroup[1], "rankText")).text);
    }
}
