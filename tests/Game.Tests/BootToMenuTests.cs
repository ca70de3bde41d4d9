/*
 * xUnit tests that run the game through the test host: the boot chain from the launch scene to the
 * main menu, localization lookups and labels, achievement payouts, the free-ride reminder
 * notifications, push-notification rewards and the Facebook login path. Each test or helper starts
 * with TestGame.Reset, and the tests that need saved progress build it with ReturningPlayer, then
 * start over the same persistent folder with Boot or Relaunch. Boot starts the whole game and
 * captures its console output. Relaunch only prepares the host and loads data. Static switches
 * such as Application.systemLanguage, Social.TestAcceptSignIn and FB.TestSignedIn are set back in
 * finally blocks, so a failing test leaves them as the next test expects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Launcher;
using Notifications;
using SpilGames.Unity;
using SpilGames.Unity.Base.SDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;

public class BootToMenuTests
{
    /// <summary>
    /// Read through GameController on every use, so after a Reset, Boot or Relaunch it always gives
    /// the player loaded last, never an earlier instance.
    /// </summary>
    static PlayerData Player { get { return GameController.PlayerData; } }

    /// <summary>A player who finished the tutorial, saved as the game saves: the folder holding the save.</summary>
    internal static string ReturningPlayer()
    {
        TestGame.Reset();
        TestGame.LoadData();
        // Ends the tutorial before saving, because saving during the tutorial is refused and no
        // file would be written (see
        // DataTests.SpendingBelowZeroAndSavingDuringTheTutorialAreRefused).
        Singleton<TutorialManager>.Instance.EndTutorial();
        Singleton<GameController>.Instance.SavePlayerData();
        Assert.True(File.Exists(Path.Combine(TestGame.Persistent, "Player", "PlayerData")));
        // Callers reset the game and start again over this folder, so the save file is the only
        // thing that carries progress from this run into the next.
        return TestGame.Persistent;
    }

    /// <summary>The start command over that player folder, run until the launch scene is gone; its output.</summary>
    internal static string Boot(string persistent)
    {
        TestGame.Reset();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Boot reports its steps as "Boot: ..." lines on the console; they are captured here so
        // the tests can check which steps ran and in what order.
        Console.SetOut(log);
        try
        {
            Host.Start(AppContext.BaseDirectory, persistent);
            // The boot counts as done only when Host.ReportBoot is true and the launch scene is
            // unloaded. If this does not happen within the limit given to RunUntil, the assertion
            // fails, and the finally block still restores the console.
            Assert.True(EngineLoop.RunUntil(() => Host.ReportBoot() && !SceneManager.GetSceneByName("LaunchScene").isLoaded, 3000));
        }
        finally
        {
            // Restored even on failure; otherwise later tests would keep writing into this test's
            // buffer.
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>Starts the game again over the same player folder (the app was closed and opened).</summary>
    static void Relaunch(string persistent)
    {
        TestGame.Reset();
        // Prepare instead of Start: no boot chain and no scene loading run here. Only the host is
        // set up over the folder, and the data is then loaded directly.
        Host.Prepare(AppContext.BaseDirectory, persistent);
        TestGame.LoadData();
    }

    static void LoadLocalization(SystemLanguage language)
    {
        // Set before Reset and Init so the new localization instance picks this language. Callers
        // put English back in a finally block.
        Application.systemLanguage = language;
        TestGame.Reset();
        Singleton<TSLocalization>.Init();
        Assert.True(EngineLoop.RunUntil(() => TSLocalization.Instance.isInitialized, 600));
    }

    [Fact]
    public void StartRunsTheBootChainToTheMainMenu()
    {
        string log = Boot(ReturningPlayer());

        string[] steps = { "localization ready (en-US)", "SDK initialized, privacy policy accepted", "services created",
            "IAP initialized", "scene MainMenu loaded", "splash screens done", "scene LaunchScene unloaded" };
        // Finds each step's first position in the log; -1 marks a step that never appeared.
        int[] at = steps.Select(s => log.IndexOf("Boot: " + s, StringComparison.Ordinal)).ToArray();
        Assert.DoesNotContain(-1, at);
        // The positions must already be sorted, which means the steps appeared in the listed
        // order. For example, positions {10, 50, 30} sort to {10, 30, 50} and fail. The data-sheet
        // line below is checked only for being present, not for its place.
        Assert.Equal(at.OrderBy(i => i), at);
        Assert.Contains("Boot: data sheet and player data loaded", log);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(UnityIAP.IsInitialized);
        Assert.True(MainMenuViewController.CanShowDailyLogin);
    }

    [Fact]
    public void ANewPlayerBootsIntoTheTutorialAndIAPWaitsForIt()
    {
        TestGame.Reset();
        // No save exists in the fresh folder, so Boot sees a new player. The Tutorial and MainMenu
        // scenes then both load, IAP is held back, and no player file is written.
        string log = Boot(TestGame.Persistent);

        Assert.True(SceneManager.GetSceneByName("Tutorial").isLoaded);
        Assert.True(SceneManager.GetSceneByName("MainMenu").isLoaded);
        Assert.Contains("Boot: IAP not initialized: a new player plays the tutorial first", log);
        Assert.False(UnityIAP.IsInitialized);
        Assert.False(File.Exists(Path.Combine(TestGame.Persistent, "Player", "PlayerData")));
    }

    [Fact]
    public void TheSystemLanguagePicksItsTranslationAndLabelsShowIt()
    {
        try
        {
            // Generic Chinese is served as simplified Chinese.
            LoadLocalization(SystemLanguage.Chinese);
            Assert.Equal("CHINESE-CN", TSLocalization.Instance.CurrentLanguage.languageString);
            Assert.False(TSLocalization.Instance.IsFallbackLanguage);
            Assert.Equal("购买", TSLocalization.GetTranslation("common_buy_btn"));

            GameObject label = new GameObject("Label");
            label.AddComponent<Text>();
            // Sets the component's "key" field, then one step lets the label apply the Chinese
            // translation to its Text.
            Host.SetField(label.AddComponent<TSLabelLocalization>(), "key", "daily_challenge_title");
            EngineLoop.Step();
            Assert.Equal("每日挑战", label.GetComponent<Text>().text);
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void AnUnknownLanguageFallsBackToTheFirstEntryAndAMissingKeyAnswersItsKey()
    {
        try
        {
            // No entry matches Unknown, so the first language entry (en-US) is picked. The
            // IsFallbackLanguage flag stays false all the same.
            LoadLocalization(SystemLanguage.Unknown);
            Assert.Equal("en-US", TSLocalization.Instance.CurrentLanguage.languageString);
            Assert.False(TSLocalization.Instance.IsFallbackLanguage);
            // Keys are matched without case and spaces.
            Assert.Equal("Buy", TSLocalization.GetTranslation("Common_Buy _Btn"));
            // A missing key comes back in the normalized form used for matching, with case and
            // spaces dropped: "No Such Key" gives "nosuchkey". Passing true gives "" instead,
            // which the key-coverage test below relies on.
            Assert.Equal("nosuchkey", TSLocalization.GetTranslation("No Such Key"));
            Assert.Equal("", TSLocalization.GetTranslation("No Such Key", true));
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void EveryKeyTheSheetOrTheCodeNamesHasATextInBothLanguagesAndT6Labels()
    {
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "src"))) root = Path.GetDirectoryName(root);
        // The code's literal keys: passed to the lookup, set in the variable it looks up, or a stunt's identifier.
        Regex literal = new Regex(@"(?:GetTranslation\(|OnPlayerDidStunt\(|(?:titleText|Translate|ribbonTextKey) = )""(\w+)""|""(\w+)""\.GetTranslation\(");
        // Only one of the two regex groups matches, and the other is empty, so joining them yields
        // the key. For example, GetTranslation("common_buy_btn") gives Groups[1] "common_buy_btn"
        // and Groups[2] "".
        string[] codeKeys = Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => literal.Matches(File.ReadAllText(f)).Select(m => m.Groups[1].Value + m.Groups[2].Value)).ToArray();
        // Checks that the source scan found keys at all, using one key known to be in the code.
        Assert.Contains("chest_bronze_txt", codeKeys);
        // Declared outside the loop so that, after it, keys holds the list built in the last pass
        // (English) for the T6 label checks.
        string[] keys = null;
        try
        {
            // English comes last so the game is left in English for the label checks after the
            // loop.
            foreach (SystemLanguage language in new[] { SystemLanguage.ChineseSimplified, SystemLanguage.English })
            {
                LoadLocalization(language);
                // LoadLocalization resets the game, so the data sheet must be loaded again after
                // it.
                TestGame.LoadData();
                ParsedDataSheet sheet = GameController.DataSheet;
                keys = sheet.Characters.data.Select(c => c.GetTranslationKey()).Concat(sheet.Rides.data.Select(r => r.GetTranslationKey()))
                    .Concat(sheet.Powerups.data.Select(p => p.nameTranslationKey)).Concat(sheet.Stunts.data.Select(s => s.identifier))
                    .Concat(sheet.Destructables.destructables.Select(d => d.identifier))
                    .Concat(sheet.IAPPacks.data.SelectMany(p => new[] { p.titleKey, p.flavorTextKey, p.ribbonTextKey }))
                    .Concat(sheet.DailyChallengeLeagues.collection.Select(l => l.localizationIdentifier))
                    // MissionsTableViewCell builds its keys from the mission ids.
                    .Concat(sheet.Achievements.data.SelectMany(a => new[] { "menu_missions_" + a.id + "_title_txt", "menu_missions_" + a.id + "_description_txt" }))
                    .Concat(codeKeys).Where(k => !string.IsNullOrEmpty(k)).ToArray();
                // With true, a missing key gives "", so every key without a text in the current
                // language fails here. Empty keys were already filtered out above, such as a pack
                // without a ribbon text.
                Assert.DoesNotContain(keys, k => TSLocalization.GetTranslation(k, true) == "");
            }
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
        }
        // A T6LocalizedText label (its text is its key) shows the English text too.
        GameObject label = new GameObject("Label");
        label.AddComponent<Text>().text = "chest_gold_txt";
        T6LocalizedText t6Label = label.AddComponent<T6LocalizedText>();
        Assert.Equal("Gold Chest", t6Label.Text.text);
        // SetText replaces the key, and the label must then show the same text that a direct
        // lookup of that key gives.
        Assert.All(keys, k => { t6Label.SetText(k); Assert.Equal(TSLocalization.GetTranslation(k), t6Label.Text.text); });
    }

    [Fact]
    public void ACompletedAchievementPaysItsDiamondsOnceAndIsReported()
    {
        TestGame.Reset();
        TestGame.LoadData();
        // Lets Social sign-in succeed, so progress is reported online. It is static and is
        // switched off again in finally.
        Social.TestAcceptSignIn = true;
        try
        {
            int diamonds = Player.Currencies.currencyData.diamondAmount;
            bool? reported = null;
            AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_FirstRide, 100, false, ok => reported = ok);
            Assert.True(EngineLoop.RunUntil(() => reported != null, 600));

            Assert.True(reported);
            // The first completion pays UR_FirstRide's reward of 10 diamonds, and the online copy
            // then shows 100 percent.
            Assert.Equal(diamonds + 10, Player.Currencies.currencyData.diamondAmount);
            IAchievement[] online = null;
            Social.LoadAchievements(list => online = list);
            // online is read right after the call, so this relies on LoadAchievements answering
            // before it returns.
            Assert.Equal(100, online.Single(a => a.id == "achievement_firstride").percentCompleted);

            reported = null;
            AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_FirstRide, 100, false, ok => reported = ok);
            Assert.True(EngineLoop.RunUntil(() => reported != null, 600));
            Assert.True(reported); // a completed achievement is still mirrored online and answered
            // The second completion is reported but not paid again: the balance stays at the first
            // payout.
            Assert.Equal(diamonds + 10, Player.Currencies.currencyData.diamondAmount);
        }
        finally
        {
            Social.TestAcceptSignIn = false;
        }
    }

    [Fact]
    public void WithoutSignInAnAchievementStillPaysLocallyButIsNotReported()
    {
        TestGame.Reset();
        TestGame.LoadData();
        int diamonds = Player.Currencies.currencyData.diamondAmount;
        bool? reported = null;
        AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_BFF, 40, false, ok => reported = ok);
        Assert.True(EngineLoop.RunUntil(() => reported != null, 600));
        // Without sign-in the report answers false, and 40 percent progress pays nothing.
        Assert.False(reported);
        Assert.Equal(diamonds, Player.Currencies.currencyData.diamondAmount);

        AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_BFF, 100, false, ok => reported = ok);
        // No wait here: the 10-diamond payout on reaching 100 percent happens within the call,
        // even though nothing reaches the online service.
        Assert.Equal(diamonds + 10, Player.Currencies.currencyData.diamondAmount);
        Assert.True(Player.Achievements.DidCompleteAchievement((int)UphillRushAchievement.UR_BFF));
    }

    [Fact]
    public void LeavingSchedulesTheFreeRideRemindersAndReturningAfterTheTriggerGrantsTheRide()
    {
        string persistent = ReturningPlayer();
        // Cleared so only notifications scheduled by this test are counted.
        NotificationCenter.Scheduled.Clear();
        new GameObject("RewardManager").AddComponent<RewardManager>();
        Singleton<NotificationsRewardHandler>.Init();
        EngineLoop.Run(10);

        EngineLoop.SetFocus(false);
        // Losing focus schedules exactly ids 5 to 11, since Range(5, 7) yields seven ids starting
        // at 5. Id 5 fires about a day later, checked with an hour's margin either side.
        Assert.Equal(Enumerable.Range(5, 7), NotificationCenter.Scheduled.Keys.OrderBy(id => id));
        Assert.InRange(NotificationCenter.Scheduled[5].FireTime, DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));
        // Back before the trigger time: nothing yet.
        EngineLoop.SetFocus(true);
        Assert.False(Player.RideUnlocks.HasUnlocked("RI_Kart"));

        // The trigger time passes while the app is closed.
        NotificationRewardDateData saved = NotificationRewardDataLoader.LoadData();
        Assert.Equal("RI_Kart", saved.rewardRideIdentifier);
        // Moves the saved trigger a minute into the past, in local-time ticks, as if the time had
        // passed while the app was closed.
        saved.notificationTriggerDate = DateTime.Now.AddMinutes(-1).Ticks;
        NotificationRewardDataLoader.SaveData(saved);

        Relaunch(persistent);
        new GameObject("RewardManager").AddComponent<RewardManager>();
        Singleton<NotificationsRewardHandler>.Init();
        EngineLoop.Run(10);
        // After the relaunch the handler sees the passed trigger and unlocks the ride. It also
        // clears the schedule and the saved ride identifier, so the reward cannot be granted a
        // second time.
        Assert.True(Player.RideUnlocks.HasUnlocked("RI_Kart"));
        Assert.Empty(NotificationCenter.Scheduled);
        Assert.Null(NotificationRewardDataLoader.LoadData().rewardRideIdentifier);
    }

    /// <summary>
    /// Builds the response Spil delivers for a push: its action, and the currency id inside the
    /// event data.
    /// </summary>
    static PushNotificationRewardResponse Push(string action, int currencyId)
    {
        return new PushNotificationRewardResponse
        {
            action = action,
            data = new PushRewardEventData { eventData = new NotificationRewardData { currencyId = currencyId } }
        };
    }

    [Fact]
    public void APushNotificationRewardIsQueuedOncePerSession()
    {
        TestGame.Reset();
        SpilPushNotifications push = Singleton<SpilPushNotifications>.Instance;
        EngineLoop.Step();

        Spil.Instance.ReceivePushNotification(Push("open", 3));
        Spil.Instance.ReceivePushNotification(Push("reward", 2));
        // An "open" push queues nothing. A "reward" push with currency id 2 queues
        // "push_notification_2", and a pop removes it, so the second pop gives null.
        Assert.Equal("push_notification_2", push.PopReward());
        Assert.Null(push.PopReward());

        Spil.Instance.ReceivePushNotification(Push("reward", 2));
        // A second reward within the same session is ignored.
        Assert.Null(push.PopReward());
        EngineLoop.SetFocus(false);
        // Losing focus starts a new session, so the same reward is queued again.
        Spil.Instance.ReceivePushNotification(Push("reward", 2));
        Assert.Equal("push_notification_2", push.PopReward());
    }

    [Fact]
    public void APushRewardSentAfterTheStartIsPaidByTheMenuAndSaved()
    {
        string persistent = ReturningPlayer();
        Boot(persistent);
        int diamonds = Player.Currencies.currencyData.diamondAmount;

        Spil.Instance.ReceivePushNotification(Push("reward", 1));
        // Stands in for the RewardManager of the menu scene, which pays the queued push reward
        // during the following run.
        new GameObject("RewardManager").AddComponent<RewardManager>(); // the menu scene's
        EngineLoop.Run(5);

        Relaunch(persistent);
        // The payout is checked after a relaunch, so the 10 diamonds had to be written to the save
        // file, not just added in memory.
        Assert.Equal(diamonds + 10, Player.Currencies.currencyData.diamondAmount);
    }

    [Fact]
    public void TheFacebookTeaseLoginAnswersNotSignedInAndTakesTheFailurePath()
    {
        TestGame.Reset();
        TestGame.LoadData();
        SocialNetworkWrapper social = Singleton<SocialNetworkWrapper>.Instance;

        // The tease's "yes" logs in without a callback; the splash must not stay paused on it.
        social.LoginToNetwork(TSSocialNetwork.Facebook);
        Assert.False(social.IsLoggedInToNetwork(TSSocialNetwork.Facebook));
        Assert.False(social.IsLoggingInToNetwork(TSSocialNetwork.Facebook));
        // The login without a callback leaves the network neither logged in nor logging in, and
        // stores no token.
        Assert.True(string.IsNullOrEmpty(Player.LoginToken));

        bool? success = null;
        string error = null;
        social.LoginToNetwork(TSSocialNetwork.Facebook, (ok, message) => { success = ok; error = message; });
        // Checked right after the call, so the failure callback with "Not signed in" must run
        // before LoginToNetwork returns.
        Assert.False(success);
        Assert.Equal("Not signed in", error);

        FB.TestSignedIn = true;
        try
        {
            social.LoginToNetwork(TSSocialNetwork.Facebook, (ok, message) => success = ok);
            Assert.True(success);
            Assert.Equal(FB.TestUserName, social.GetNameFromNetwork(TSSocialNetwork.Facebook));
            // A successful login stores a token on the player; the finally block logs out so later
            // tests start logged out.
            Assert.False(string.IsNullOrEmpty(Player.LoginToken));
        }
        finally
        {
            social.LogoutOfAllNetworks();
            FB.TestSignedIn = false;
        }
    }
}
