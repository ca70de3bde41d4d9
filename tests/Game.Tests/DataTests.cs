/*
 * Checks the data sheet and the player's progress end to end: loading the shipped sheet, saving
 * and restarting on the same persistent folder, merging with and uploading to a local game server,
 * and time-based rules such as ticket refills and daily logins. Every test starts by resetting the
 * game through TestGame.Reset, either directly or through LoadPlayedPlayer. Restart reuses the
 * persistent folder of the earlier run, so a second boot reads the files the first one wrote.
 * Tests that talk to the server run inside WithServer, which points GAME_SERVER_URL at a server on
 * a free loopback port and marks the network reachable. Server answers arrive on other threads, so
 * RunUntil steps the engine loop, with short sleeps, until a condition holds or a real-time limit
 * passes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Launcher;
using Newtonsoft.Json.Linq;
using ServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>The data sheet, the player's progress and their sync with the game server, as GameController and DataManager run them.</summary>
public class DataTests
{
    /// <summary>
    /// Read from GameController on every access rather than kept. Restart and ResetPlayerData leave
    /// a different PlayerData there, and the reset test even waits for it to be non-null again.
    /// </summary>
    static PlayerData Player { get { return GameController.PlayerData; } }

    /// <summary>
    /// Locates a file the game wrote under the persistent folder. For example, (p, "data",
    /// "datasheetVersion") gives p/data/datasheetVersion, joined with the platform's separator.
    /// </summary>
    static string SavedFile(string persistent, string subPath, string name)
    {
        return Path.Combine(persistent, subPath, name);
    }

    /// <summary>A new start of the game on the player files of an earlier run.</summary>
    static void Restart(string persistent)
    {
        // Reset comes first, so nothing from the earlier run stays in memory; only the files in
        // the persistent folder carry over.
        TestGame.Reset();
        // The same persistent folder is handed back to the host before LoadData, which then reads
        // the sheet and player saved by the earlier run.
        Host.Prepare(AppContext.BaseDirectory, persistent);
        TestGame.LoadData();
    }

    /// <summary>A loaded game whose player has finished the tutorial, so progress is saved.</summary>
    static string LoadPlayedPlayer()
    {
        TestGame.Reset();
        TestGame.LoadData();
        // With the tutorial off, saves go through. The tutorial test below shows SavePlayerData
        // refusing while the tutorial is on.
        TutorialManager.ShouldPlayTutorial = false;
        return TestGame.Persistent;
    }

    /// <summary>Runs the body with the game's placeholder hosts pointed at a fresh server stand-in.</summary>
    static void WithServer(Action<GameServer> body)
    {
        // Port 0 lets the system pick a free loopback port. The listener is stopped again at once,
        // so GameServer.Start can bind the same number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Kept so the finally block can restore it, because the body changes a process-wide
        // setting.
        NetworkReachability reachability = Application.internetReachability;
        GameServer server = GameServer.Start(port);
        // The game's web requests rewrite their placeholder hosts through this variable, so every
        // call reaches this server.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        // Marked reachable because with NotReachable the cloud save ends in failure, as
        // CloudSaveReportsAFailureWhenTheServerCannotBeReached shows.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        try
        {
            body(server);
        }
        finally
        {
            // Restored even when an assertion throws, so a later test does not talk to a stopped
            // server.
            Application.internetReachability = reachability;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
            server.Stop();
        }
    }

    static string ShippedSheet(int version, string identifier)
    {
        // Uses the sheet the game ships with, so the server's copy parses exactly as the shipped
        // one does; only its version and identifier differ.
        JObject sheet = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "datasheet_initial.json")));
        sheet["versionNumber"] = version;
        sheet["identifier"] = identifier;
        return sheet.ToString();
    }

    /// <summary>Runs frames until done, giving the server's answers up to 10 s of real time.</summary>
    static bool RunUntil(Func<bool> done, double seconds = 10)
    {
        // The limit is wall-clock time, not frames, because the server answers on other threads.
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end)
        {
            EngineLoop.Step();
            // A short sleep between frames gives the HTTP tasks time to complete.
            Thread.Sleep(2);
        }
        // Checked once more, so a condition met right at the deadline still counts. With seconds
        // 0.5 and done always false, the call just runs frames for half a second and returns
        // false.
        return done();
    }

    // ---- Jobs ----

    [Fact]
    public void TheShippedSheetIsParsedSavedAndReadBackOnTheNextStart()
    {
        TestGame.Reset();
        TestGame.LoadData();
        string persistent = TestGame.Persistent;
        string parsed = SavedFile(persistent, "data", "datasheet_parsed");
        // The first start parses the shipped sheet and records its version, 1.
        Assert.Equal("1", File.ReadAllText(SavedFile(persistent, "data", "datasheetVersion")));

        JObject saved = JObject.Parse(File.ReadAllText(parsed));
        // Only the saved copy is edited. If the next start parsed the shipped sheet again, the
        // identifier would not be "saved copy".
        saved["identifier"] = "saved copy";
        File.WriteAllText(parsed, saved.ToString());
        Restart(persistent);

        ParsedDataSheet sheet = GameController.DataSheet;
        // The whole sheet in memory, serialized back, must equal the edited file field for field.
        Assert.True(JToken.DeepEquals(saved, JObject.Parse(JsonUtility.ToJson(sheet))));
        Assert.Equal("CH_Boy", Assert.Single(sheet.Characters.GetUnlockedByDefault()).identifier);
        Assert.Equal("RI_Bike", Assert.Single(sheet.Rides.GetUnlockedByDefault()).identifier);
        // The timed ticket refresh waits 600 s; the ticket tests below rely on this interval.
        Assert.Equal(600, (int)sheet.CooldownTimes.GetTimeById(TicketRefresher.C_ticket_timed_refresh).TotalSeconds);
        // At 0 XP the player may hold 5 tickets, which is also the amount a new player starts
        // with.
        Assert.Equal(5, (int)sheet.UserLevels.GetUserLevelByXP(0).maxTickets);
    }

    [Fact]
    public void ANewPlayerGetsTheDefaultsAndCurrencyComesBackOnTheNextLoad()
    {
        string persistent = LoadPlayedPlayer();
        Assert.Equal(5, Player.Currencies.currencyData.ticketAmount);
        Assert.True(Player.CharacterUnlocks.HasUnlocked("CH_Boy"));
        Assert.False(Player.CharacterUnlocks.HasUnlocked("CH_Girl"));
        Assert.True(Player.RideUnlocks.HasUnlocked("RI_Bike"));
        Assert.Equal("CH_Boy", Player.CharacterSkinSelections.mainSelectedSkin.identifier);
        Assert.Equal("RI_Bike", Player.RideSkinSelections.mainSelectedSkin.identifier);

        // Adding 500 and then -200 leaves 300 gold, which must survive the restart along with the
        // 30 diamonds.
        Assert.True(Player.Currencies.AddGold(500, "test", "Menu"));
        Assert.True(Player.Currencies.AddGold(-200, "test", "Menu"));
        Assert.True(Player.Currencies.AddDiamonds(30, "test", "Menu"));
        Restart(persistent);

        Assert.Equal(300, Player.Currencies.currencyData.goldAmount);
        Assert.Equal(30, Player.Currencies.currencyData.diamondAmount);
        Assert.True(Player.CharacterUnlocks.HasUnlocked("CH_Boy"));
    }

    [Fact]
    public void CloudSaveMergesWithTheServersCopyAndUploadsIt()
    {
        WithServer(server =>
        {
            LoadPlayedPlayer();
            // The server's copy has more gold, more XP and a ride the local player lacks.
            PlayerData serverCopy = new PlayerData();
            serverCopy.Currencies.currencyData.goldAmount = 1000;
            serverCopy.Experience.data.experience = 300;
            serverCopy.RideUnlocks.UnlockRide("RI_Kart", "test", "Menu");
            server.PlayerDataByToken["token-1"] = JsonUtility.ToJson(serverCopy);
            // The 50 gold earned locally after the load is replayed onto the server's 1000, giving
            // 1050.
            Player.Currencies.AddGold(50, "test", "Menu");
            Player.LoginToken = "token-1";
            bool? result = null;

            // True asks for the cloud path. The callback fires only after the server round trip,
            // so RunUntil steps frames until it does.
            Singleton<GameController>.Instance.SavePlayerData(true, ok => result = ok);
            Assert.True(RunUntil(() => result.HasValue));

            Assert.True(result.Value);
            Assert.Equal(1050, Player.Currencies.currencyData.goldAmount);
            Assert.True(Player.RideUnlocks.HasUnlocked("RI_Kart"));
            // The merged player is what the server now keeps: the server's XP of 300 and the
            // combined gold.
            PlayerData uploaded = JsonUtility.FromJson<PlayerData>(server.PlayerDataByToken["token-1"]);
            Assert.Equal(1050, uploaded.Currencies.currencyData.goldAmount);
            Assert.Equal(300, uploaded.Experience.data.experience);
            Assert.Contains("POST playerdata", server.ReceivedCalls);
        });
    }

    [Fact]
    public void CloudSaveUploadsTheLocalDataWhenTheServerHasNone()
    {
        WithServer(server =>
        {
            LoadPlayedPlayer();
            Player.Currencies.AddGold(70, "test", "Menu");
            // The server has no entry for this token, so the local player is uploaded as it is,
            // token included.
            Player.LoginToken = "token-2";
            bool? result = null;

            Singleton<GameController>.Instance.SavePlayerData(true, ok => result = ok);
            Assert.True(RunUntil(() => result.HasValue));

            PlayerData uploaded = JsonUtility.FromJson<PlayerData>(server.PlayerDataByToken["token-2"]);
            Assert.Equal(70, uploaded.Currencies.currencyData.goldAmount);
            Assert.Equal("token-2", uploaded.LoginToken);
        });
    }

    [Fact]
    public void CloudSaveReportsAFailureWhenTheServerCannotBeReached()
    {
        LoadPlayedPlayer();
        Player.LoginToken = "token-3";
        // With the network marked unreachable the callback still arrives, carrying false.
        Application.internetReachability = NetworkReachability.NotReachable;
        bool? result = null;

        Singleton<GameController>.Instance.SavePlayerData(true, ok => result = ok);
        Assert.True(RunUntil(() => result.HasValue));

        Assert.False(result.Value);
    }

    [Fact]
    public void ANewerSheetOnTheServerIsDownloadedAndReplacesTheSheetInMemoryAndOnDisk()
    {
        WithServer(server =>
        {
            // The server reports version 2, above the shipped 1, so loading starts a download.
            server.DataSheetVersion = 2;
            server.DataSheetIdentifier = "online";
            server.DataSheetJson = ShippedSheet(2, "online");
            TestGame.Reset();
            TestGame.LoadData();

            // A few frames later the new sheet replaces the one in memory, and both saved files
            // follow.
            Assert.True(RunUntil(() => GameController.DataSheet.versionNumber == 2));
            Assert.Equal("online", GameController.DataSheet.identifier);
            Assert.Equal("2", File.ReadAllText(SavedFile(TestGame.Persistent, "data", "datasheetVersion")));
            Assert.Contains("\"online\"", File.ReadAllText(SavedFile(TestGame.Persistent, "data", "datasheet_parsed")));
        });
    }

    [Fact]
    public void NewerCampaignLevelsAreDownloadedAndSaved()
    {
        WithServer(server =>
        {
            // A campaign version of 3 leads to a download, and the body is saved verbatim.
            server.CampaignVersion = 3;
            server.CampaignLevelsJson = "{\"levels\":[]}";
            TestGame.Reset();
            TestGame.LoadData();
            string file = SavedFile(TestGame.Persistent, "Campaign", "DownloadedCampaignLevels");

            Assert.True(RunUntil(() => File.Exists(file)));
            Assert.Equal("{\"levels\":[]}", File.ReadAllText(file));
        });
    }

    [Fact]
    public void ANewGameVersionClearsThePerVersionState()
    {
        string persistent = LoadPlayedPlayer();
        // An older game version and per-version counters are saved locally, as a player of the
        // earlier build would have them.
        Player.starterPackGameVersion = "0.9";
        Player.lastBoughtOffersPerGameVersion.Add("offer");
        Player.Chests.timesOpenedGoldViaAdThisGameversion = 2;
        Assert.True(Singleton<DataManager>.Instance.SavePlayerDataLocally());

        Restart(persistent);

        // After the restart the version is the running one and every per-version record is
        // emptied.
        Assert.Equal(Application.version, Player.starterPackGameVersion);
        Assert.Empty(Player.lastBoughtOffersPerGameVersion);
        Assert.Equal(0, Player.Chests.timesOpenedGoldViaAdThisGameversion);
    }

    [Fact]
    public void ResetPlayerDataStartsOverWithAFreshSavedPlayer()
    {
        string persistent = LoadPlayedPlayer();
        Player.Currencies.AddGold(400, "test", "Menu");

        // The reset runs over frames; the wait ends once a fresh player with the default unlocks
        // is in place.
        Singleton<GameController>.Instance.ResetPlayerData();
        Assert.True(RunUntil(() => Player != null && Player.CharacterUnlocks.HasUnlocked("CH_Boy")));

        Assert.Equal(0, Player.Currencies.currencyData.goldAmount);
        // The fresh player is marked as having played the tutorial, and the saved file no longer
        // holds the old 400 gold.
        Assert.True(Player.didPlayTutorial);
        Assert.DoesNotContain("\"goldAmount\":400", File.ReadAllText(SavedFile(persistent, "Player", "PlayerData")));
    }

    [Fact]
    public void ResetServerPlayerDataClearsTheServersCopy()
    {
        WithServer(server =>
        {
            LoadPlayedPlayer();
            Player.LoginToken = "token-3";
            server.PlayerDataByToken["token-3"] = JsonUtility.ToJson(new PlayerData());

            // The reset removes the token's entry on the server, and RunUntil waits for that to
            // happen.
            Singleton<GameController>.Instance.ResetServerPlayerData();
            Assert.True(RunUntil(() => !server.PlayerDataByToken.ContainsKey("token-3")));
        });
    }

    [Fact]
    public void TheTicketRefresherAddsOneTicketPerIntervalUpToTheMaximum()
    {
        LoadPlayedPlayer();
        // Init creates the refresher so it runs with the frames below.
        Singleton<TicketRefresher>.Init();
        Player.Currencies.currencyData.ticketAmount = 1;
        // A cooldown set 600 s back is exactly one whole interval, so 1 ticket becomes 2.
        Player.CooldownTimes.SetCooldown(TicketRefresher.C_ticket_timed_refresh, DateTime.UtcNow.AddSeconds(-600));
        TestGame.RunFrames(120);
        Assert.Equal(2, Player.Currencies.currencyData.ticketAmount);

        // A day back is 144 intervals, but the count stops at the 5-ticket maximum.
        Player.CooldownTimes.SetCooldown(TicketRefresher.C_ticket_timed_refresh, DateTime.UtcNow.AddDays(-1));
        TestGame.RunFrames(300);
        Assert.Equal(5, Player.Currencies.currencyData.ticketAmount);
    }

    [Fact]
    public void TheTicketRefresherCountsOnlyWholeIntervalsSpentAway()
    {
        LoadPlayedPlayer();
        Singleton<TicketRefresher>.Init();
        Player.Currencies.currencyData.ticketAmount = 0;
        Player.CooldownTimes.SetCooldown(TicketRefresher.C_ticket_timed_refresh, DateTime.UtcNow.AddSeconds(-1900)); // 3 intervals of 600 s and 100 s
        TestGame.RunFrames(120);
        // Starting from 0, only the three whole intervals pay; the 100 s left over add nothing.
        Assert.Equal(3, Player.Currencies.currencyData.ticketAmount);
    }

    [Fact]
    public void ADailyLoginCountsOncePerDayAndIgnoresAClockSetBack()
    {
        LoadPlayedPlayer();
        // The first check of the day counts it and the second does not.
        Assert.True(Player.DailyLogins.IsANewLoginDay());
        Assert.False(Player.DailyLogins.IsANewLoginDay());
        Assert.Equal(1, Player.DailyLogins.DailyLoginCount);

        // A cooldown three days ahead, as after the clock was set back, does not count as a new
        // day; one a day behind does.
        Player.CooldownTimes.SetCooldown("dailylogin", DateTime.Now.AddDays(3));
        Assert.False(Player.DailyLogins.IsANewLoginDay());
        Player.CooldownTimes.SetCooldown("dailylogin", DateTime.Now.AddDays(-1));
        Assert.True(Player.DailyLogins.IsANewLoginDay());
    }

    [Fact]
    public void ExperienceRaisesTheLevelAndCapsAtTheMaximum()
    {
        LoadPlayedPlayer();
        // A RewardManager is placed in the scene before the level-up that follows.
        new GameObject("RewardManager").AddComponent<RewardManager>();
        int gold = Player.Currencies.currencyData.goldAmount;

        // 150 XP lifts the player from level 1 to level 2 and pays 200 gold.
        Player.Experience.AddExperience(150);
        Assert.Equal(2, Player.Experience.PlayerLevel);
        Assert.Equal(1, Player.Experience.PreviousLevel);
        Assert.Equal(gold + 200, Player.Currencies.currencyData.goldAmount);

        // Far too much XP is clamped to the sheet's maximum level XP.
        Player.Experience.AddExperience(1000000);
        Assert.Equal(GameController.DataSheet.UserLevels.MaximumLevelXP, Player.Experience.data.experience);
    }

    // ---- Rules ----

    [Fact]
    public void ASavedSheetOlderThanTheShippedOneIsReplaced()
    {
        TestGame.Reset();
        TestGame.LoadData();
        string persistent = TestGame.Persistent;
        string parsed = SavedFile(persistent, "data", "datasheet_parsed");
        JObject saved = JObject.Parse(File.ReadAllText(parsed));
        saved["identifier"] = "old copy";
        // Version 0 in both the parsed copy and the version file makes the saved sheet older than
        // the shipped 1.
        saved["versionNumber"] = 0;
        File.WriteAllText(parsed, saved.ToString());
        File.WriteAllText(SavedFile(persistent, "data", "datasheetVersion"), "0");

        Restart(persistent);

        // The shipped sheet, identified "initial", replaced the saved one, and version 1 is
        // written back.
        Assert.Equal("initial", GameController.DataSheet.identifier);
        Assert.Equal("1", File.ReadAllText(SavedFile(persistent, "data", "datasheetVersion")));
    }

    [Fact]
    public void TheServerFilesAreDownloadedOnlyWhenNewerOrOfAnotherIdentifier()
    {
        WithServer(server =>
        {
            // The server reports the shipped version and identifier, so nothing should be fetched.
            // Its body carries "region" for the second half of the test.
            server.DataSheetJson = ShippedSheet(1, "region");
            server.DataSheetVersion = 1;
            server.DataSheetIdentifier = "initial";
            server.CampaignLevelsJson = "{}";
            TestGame.Reset();
            TestGame.LoadData();
            // The campaign version check is the last call of the start. Half a second more lets
            // any download that would follow show up.
            Assert.True(RunUntil(() => server.ReceivedCalls.Contains("GET campaign/version")));
            RunUntil(() => false, 0.5);
            Assert.DoesNotContain("POST datasheet", server.ReceivedCalls);
            Assert.DoesNotContain("GET campaign/download", server.ReceivedCalls);

            // A different identifier alone, at the same version, is enough for the explicit update
            // to fetch the sheet.
            server.DataSheetIdentifier = "region";
            Singleton<GameController>.Instance.UpdateDataSheetIfOutOfDate();
            Assert.True(RunUntil(() => GameController.DataSheet.identifier == "region"));
        });
    }

    [Fact]
    public void SpendingBelowZeroAndSavingDuringTheTutorialAreRefused()
    {
        TestGame.Reset();
        TestGame.LoadData();
        Assert.True(TutorialManager.ShouldPlayTutorial);
        Assert.True(Player.Currencies.AddGold(100, "test", "Menu"));
        bool? saved = null;
        // The save is refused at once: the callback has already run with false when the call
        // returns, and no player file was written.
        Singleton<GameController>.Instance.SavePlayerData(false, ok => saved = ok);
        Assert.False(saved);
        Assert.False(File.Exists(SavedFile(TestGame.Persistent, "Player", "PlayerData")));

        // Each spend of one more than is held is refused and changes nothing, against 100 gold, 0
        // diamonds and 5 tickets.
        Assert.False(Player.Currencies.AddGold(-101, "test", "Menu"));
        Assert.False(Player.Currencies.AddDiamonds(-1, "test", "Menu"));
        Assert.False(Player.Currencies.AddTickets(-6, "test", "Menu"));
        Assert.Equal(100, Player.Currencies.currencyData.goldAmount);
        Assert.Equal(5, Player.Currencies.currencyData.ticketAmount);
    }

    [Fact]
    public void AMergeReplaysLocalChangesOntoTheServerAndKeepsTheBestProgress()
    {
        TestGame.Reset();
        TestGame.LoadData();
        PlayerData local = new PlayerData();
        // Local gold is set here, but the merge works from the server's amount plus the local
        // diffs.
        local.Currencies.currencyData.goldAmount = 50;
        local.Currencies.currencyData.diffGoldSinceUpdate = -300;
        local.Currencies.currencyData.diffDiamondsSinceUpdate = 4;
        local.Experience.data.experience = 120;
        local.CharacterUnlocks.UnlockCharacter("CH_Boy", "test", "Menu");
        PlayerData server = new PlayerData();
        server.Currencies.currencyData.goldAmount = 100;
        server.Currencies.currencyData.diamondAmount = 10;
        server.Currencies.currencyData.ticketAmount = 40;
        server.Experience.data.experience = 90;
        server.CharacterUnlocks.UnlockCharacter("CH_Girl", "test", "Menu");
        local.selectedPowerupIdentifier = "PU_Shield";
        local.selectedPowerupCount = 2;
        server.Powerups.AddPowerupCount("PU_Shield", 3, "test", "Menu", false, false);

        // Merge takes (local, server), and the order matters: the diffs of the first are replayed
        // onto the second.
        PlayerData merged = PlayerData.Merge(local, server);

        // Gold is server 100 minus the local 300, which is -200, held at 0. Diamonds are 10 plus
        // 4, giving 14.
        Assert.Equal(0, merged.Currencies.currencyData.goldAmount);
        Assert.Equal(14, merged.Currencies.currencyData.diamondAmount);
        // The server's 40 tickets are cut to the merged player's maximum.
        Assert.Equal(merged.Experience.PlayerMaxTickets, merged.Currencies.currencyData.ticketAmount);
        // Experience keeps the larger of 120 and 90, and the unlocks of both sides are kept.
        Assert.Equal(120, merged.Experience.data.experience);
        Assert.True(merged.CharacterUnlocks.HasUnlocked("CH_Boy"));
        Assert.True(merged.CharacterUnlocks.HasUnlocked("CH_Girl"));
        Assert.Equal(5, merged.Powerups.GetSelectedPowerupCount()); // the selected powerup's count joins the merged stock
    }

    [Fact]
    public void AnExpandedRewardListReplacesEachMagicKeyWithEveryCharacterOrRide()
    {
        TestGame.Reset();
        TestGame.LoadData();
        ParsedDataSheet sheet = GameController.DataSheet;
        // Adds to the in-memory sheet a reward entry whose other prizes are the CH_ALL and RI_ALL
        // keys.
        sheet.General.collection.Add(new DataGeneral { identifier = "pack_everything", rewardData = new DataReward { otherPrizes = "CH_ALL, RI_ALL" } });

        // True asks for the expanded list.
        var rewards = sheet.General.GetSingleRewardCollectionById("pack_everything", true);

        Assert.DoesNotContain(rewards, reward => reward.rewardValue == "RI_ALL");
        // Each key becomes one reward per available character or ride, so the count is the sum of
        // the two.
        Assert.Equal(sheet.Characters.AvailableCharacters.Count + sheet.Rides.AvailableRides.Count, rewards.Count);
    }
}
