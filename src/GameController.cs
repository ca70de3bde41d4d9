/*
 * Holds the game's session-wide state on one singleton (current GameMode, observer flag, world-map
 * visibility, a pending endless track list and the random seed) and routes the scene changes shown
 * here. Awake loads the local datasheet and then the local player data. OnLocalPlayerDataLoaded
 * then runs the per-version resets, the free-turbo grant and the ad unlock check. The Start...
 * methods charge tickets, bump play counters and call LoadGameScene or LoadEndlessScene; those and
 * LoadMainMenuScene all go through SwitchScenes, whose callback OnSceneSwitched starts the level
 * or the menu music. NavigateToMainMenuFromGame writes the PlayerData navigate tokens that the
 * menu reads, or restarts a game directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Firebase.Analytics;
using GooglePlayGames;
using StringExt;
using UnityEngine;

/// <summary>
/// Instance comes from the Singleton base, and the static helpers below (Rewards and the
/// Instance.Load... calls) depend on it.
/// </summary>
public class GameController : Singleton<GameController>
{
    public delegate void SkinReloadHandler();

    /// <summary>
    /// Start subscribes OnSkinShouldReload to this event, so RaiseSkinReloadEvent reaches that
    /// handler as well as any outside subscribers.
    /// </summary>
    public event SkinReloadHandler onSkinShouldReload;

    /// <summary>
    /// When set, IsLowEndDevice returns true without reading the device memory size.
    /// </summary>
    public static bool ForcedLowEndDevice;
    public RewardManager rewardManager;
    /// <summary>
    /// Gates only the optional diagnostic logs; the failure and success logs of the server routines
    /// print regardless.
    /// </summary>
    public static bool debugMessagesActive = false;
    /// <summary>
    /// Set by the Initialize... methods and read for ticket costs, scene choice, play counters,
    /// analytics labels and the route back to the menu.
    /// </summary>
    public GameMode GameMode = GameMode.Normal;
    public const ControlType CurrentControlType = ControlType.Touch;
    /// <summary>
    /// A one-shot track list: SetEndlessTrackData stores it and the next
    /// GetPlayerSelectedEndlessTracks returns it and clears it.
    /// </summary>
    private string[] currentEndlessTrackData = null;

    /// <summary>
    /// Static, so the seed is picked once per process and every ResetRandomSeed call reuses it.
    /// </summary>
    private static bool didCacheRandomSeed = false;
    private static int cachedRandomSeed = -1;

    /// <summary>
    /// Replaced with a new dictionary on every endless load, so it holds at most one level's tracks
    /// at a time.
    /// </summary>
    private Dictionary<int, string[]> loadedEndlessLevels = new Dictionary<int, string[]>();
    /// <summary>
    /// At most one pending wait for the world-map containers exists at a time; a show or hide
    /// request cancels both handles before starting its own routine.
    /// </summary>
    private Coroutine willShowWorldmapCoroutine = null;
    private Coroutine willHideWorldmapCoroutine = null;

    /// <summary>
    /// Both forward to DataManager and may be null until the local loads in Awake complete, which
    /// is why several callbacks check them first.
    /// </summary>
    public static ParsedDataSheet DataSheet { get { return DataManager.DataSheet; } }
    public static PlayerData PlayerData { get { return DataManager.PlayerData; } }

    public static RewardManager Rewards { get { return Instance.rewardManager; } }
    private MultiplayerController MultiplayerController { get { return Singleton<MultiplayerController>.Instance; } }
    private TutorialManager TutorialManager { get { return Singleton<TutorialManager>.Instance; } }

    public static bool IsLowEndDevice
    {
        get
        {
            if (ForcedLowEndDevice)
            {
                return true;
            }

            // Memory is reported in megabytes; for example 2048 counts as low-end and 3072 does
            // not.
            int memorySize = SystemInfo.systemMemorySize;
            if (debugMessagesActive)
            {
                Debug.Log(">> memsize = " + memorySize);
            }

            return memorySize <= 2048;
        }
    }

    private void Awake()
    {
        // Silences Google Play Games warning logs and fixes the target frame rate at 60 before any
        // data is loaded.
        GooglePlayGames.OurUtils.Logger.WarningLogEnabled = false;
        Application.targetFrameRate = 60;
        Shader.globalMaximumLOD = 100;

        // load local datasheet
        Singleton<DataManager>.Instance.LoadLocalDataSheet(delegate(bool succes)
        {
            if (succes) {
                Debug.Log("local datasheet is loaded");
            }

            // Player data loads only after the datasheet callback, even when the datasheet failed,
            // because OnLocalPlayerDataLoaded reads DataSheet.Settings.
            Singleton<DataManager>.Instance.LoadLocalPlayerData(OnLocalPlayerDataLoaded);
        });

        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        // Seeds UnityEngine.Random at startup with the cached seed.
        ResetRandomSeed();
    }

    private void Start()
    {
        // Subscribed in Start rather than Awake, so the handler is attached only after every Awake
        // has run.
        onSkinShouldReload += OnSkinShouldReload;
    }

    private void Update()
    {
        SpilWalletUtil.LogQueues();
        // Scaled by unscaled time so the shader clock keeps moving while Time.timeScale is 0; at
        // 10 seconds the vector is (0.5, 10, 20, 30).
        Shader.SetGlobalVector(UphillRushHash.SHADER_REALTIME, new Vector4(.05f, 1, 2, 3) * Time.unscaledTime);
    }

    #region Debug

    /// <summary>
    /// Returns an empty string for modes without a case, such as Bonus; the analytics calls use
    /// this label as is.
    /// </summary>
    public string GetGameModeString()
    {
        string gameMode = string.Empty;
        switch (GameMode) {
            case GameMode.Normal: gameMode = "Normal"; break;
            case GameMode.Multiplayer: gameMode = "Multiplayer"; break;
            case GameMode.UserCreated: gameMode = "User Created"; break;
            case GameMode.DailyChallenge: gameMode = "Daily Challenge"; break;
        }
        return gameMode;
    }

    public void TestServerCall(string subUrlPath)
    {
        StartCoroutine(ServerCallRoutine(subUrlPath));
    }

    /// <summary>
    /// Polls the request once per frame and logs the content only when both the response and its
    /// content exist.
    /// </summary>
    private IEnumerator ServerCallRoutine(string subUrlPath)
    {
        WebRequest<BoolResponse> webRequest = new WebRequest<BoolResponse>(
            subUrlPath, HttpRequestMethod.GET, null, false, 0, "https://game-service.example");
        while (!webRequest.IsDone()) yield return null;

        WebResponse<BoolResponse> response = webRequest.GetResponse();
        if (response != null && response.content != null) {
            Debug.Log(response.content);
        }
    }

    #endregion

    #region PlayerData

    /// <summary>
    /// Clears everything scoped to one game version: rate-app state, time-limited offers, last
    /// bought offers, ad-opened chest counts and the free-turbo flag.
    /// </summary>
    private void OnUserHasNewGameVersion()
    {
        DataSheet.CooldownTimes.ResetRateAppState();
        DataSheet.CooldownTimes.StartTimeLimitedOffers(ignoreIfHasAlreadyBought: true, onlyResetAfterThreshold: true);
        PlayerData.lastBoughtOffersPerGameVersion.Clear();
        PlayerData.Chests.ResetTimesChestsOpenedThisGameversionViaAd();
        PlayerData.HasUsedFreeTurboThisGameversion = false;

        if (debugMessagesActive)
        {
            Debug.Log("Has new game version!");
        }
    }

    /// <summary>
    /// Grants one super turbo only when none was granted this version and the player owns zero;
    /// owning even one skips the grant and leaves the flag untouched.
    /// </summary>
    private void GivePlayerFreeTurboIfAvailable()
    {
        bool alreadyUsedFreeTurboThisGameversion = PlayerData.HasUsedFreeTurboThisGameversion;

        if (alreadyUsedFreeTurboThisGameversion)
        {
            return;
        }

        int currentPlayerTurboCount = PlayerData.Powerups.GetPowerupCount("PU_SuperTurbo");

        if (currentPlayerTurboCount > 0)
        {
            return;
        }

        string _walletEventFlag = "Free Powerup";

        // The flag is set before the powerup is added, so the grant is not repeated within the
        // same version.
        PlayerData.HasUsedFreeTurboThisGameversion = true;
        PlayerData.Powerups.AddPowerupCount("PU_SuperTurbo", 1, _walletEventFlag, "Menu", true, true);
        SpilWalletUtil.SendWalletEvent(_walletEventFlag);
        // The granted turbo is also selected, so it is active without the player picking it.
        PlayerData.Powerups.SelectPowerup("PU_SuperTurbo");
    }

    internal void ForceUserHasNewGameVersionCheat()
    {
        Debug.Log("FORCED USER HAS NEW GAME VERSION!");
        this.OnUserHasNewGameVersion();
    }

    /// <summary>
    /// Any difference counts, not only a newer version, so a first run with no saved version or a
    /// downgrade also triggers the resets.
    /// </summary>
    internal void CheckIfUserHasNewGameVersion()
    {
        string currentGameVersion = Application.version;
        string savedGameVersion = PlayerData.starterPackGameVersion;

        if (savedGameVersion != currentGameVersion)
        {
            //playergame version is oudated / user is on a new game version
            PlayerData.starterPackGameVersion = currentGameVersion;
            // The saved version is updated before the resets run, so the check fires once per
            // version change.
            this.OnUserHasNewGameVersion();
        }
    }

    #endregion

    #region Update Online File Handling

    /// <summary>
    /// Skipped until a datasheet exists, because the version comparison reads it.
    /// </summary>
    public void UpdateDataSheetIfOutOfDate()
    {
        if (DataSheet != null)
        {
            Singleton<DataManager>.Instance.RequestOnlineDataSheetVersion(OnDataSheetVersionRetrieved);
        }
    }

    private void OnDataSheetVersionRetrieved(int onlineVersion, string onlineIdentifier)
    {
        // Downloads when the online number is higher, or when the online identifier is non-empty
        // and differs; local 5/"a" against online 5/"b" downloads, while online 4 with an empty
        // identifier does not.
        if (onlineVersion > DataSheet.versionNumber || (!string.IsNullOrEmpty(onlineIdentifier) && DataSheet.identifier != onlineIdentifier))
        {
            // The second argument is passed as an empty string.
            Singleton<DataManager>.Instance.RequestOnlineDataSheetDownload(OnOnlineDataSheetLoaded, string.Empty);
        }
    }

    private void OnOnlineDataSheetLoaded(bool success)
    {
        if (success && debugMessagesActive)
        {
            Debug.Log("online datasheet is loaded");
        }
    }

    public void UpdateCampaignLevelsIfOutOfDate()
    {
        if (DataSheet != null)
        {
            Singleton<DataManager>.Instance.RequestOnlineCampaignLevelsVersion(OnCampaignLevelsVersionRetrieved);
        }
    }

    private void OnCampaignLevelsVersionRetrieved(int onlineVersion)
    {
        // The version callback can arrive late, so it returns when player data or the DataManager
        // instance is gone.
        if (PlayerData == null || Singleton<DataManager>.Instance == null)
        {
            return;
        }

        // Only a strictly higher online campaign version starts a download; an equal version keeps
        // the stored levels.
        if (onlineVersion > PlayerData.loadedCampaignLevelsVersion)
        {
            Singleton<DataManager>.Instance.RequestOnlineCampaignLevelsDownload(OnOnlineCampaignLevelsLoaded);
        }
    }

    private void OnOnlineCampaignLevelsLoaded(bool success)
    {
        if (success && debugMessagesActive)
        {
            Debug.Log("online campaign levels are downloaded");
        }
    }

    #endregion

    #region Local PlayerData

    /// <summary>
    /// Runs after every local player-data load, from Awake and from ResetPlayerData, so the version
    /// check and free turbo are re-evaluated each time.
    /// </summary>
    private void OnLocalPlayerDataLoaded(bool success)
    {
        if (success)
        {
            if (debugMessagesActive)
            {
                Debug.Log("local playerdata is loaded");
            }

            CheckIfUserHasNewGameVersion();
            GivePlayerFreeTurboIfAvailable();

            int ads_unlock_on_level_index = 4;
            string ads_unlock_on_level_index_string = DataSheet.Settings.Get("ads_unlock_on_level_complete");
            // TryParse overwrites the default 4 even when it fails, so the value is used only when
            // parsing succeeded.
            bool parsed = int.TryParse(ads_unlock_on_level_index_string, out ads_unlock_on_level_index);

            if (!string.IsNullOrEmpty(ads_unlock_on_level_index_string) && parsed)
            {
                // The setting names a completed level; adding one checks the next level's unlock,
                // so a setting of 4 checks whether index 5 is unlocked.
                ads_unlock_on_level_index += 1;

                // This only switches ads on, never off, and only once the player has progressed
                // past that level.
                if (!PlayerData.canShowAds && PlayerData.WorldmapUnlocks.GetIsUnlocked(ads_unlock_on_level_index))
                {
                    PlayerData.canShowAds = true;
                }
            }
        }
        else
        {
            Debug.Log("unable to load local playerdata");
        }
    }

    #endregion

    #region Save PlayerData

    /// <summary>
    /// Saving playerdata locally and online (if user has logged in)
    /// </summary>
    public void SavePlayerData(bool saveOnline = false, Action<bool> callback = null)
    {
        // Any TutorialState other than -1, or a pending tutorial, refuses the save and reports
        // false to the callback.
        if (TutorialManager.TutorialState != -1 || TutorialManager.ShouldPlayTutorial)
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }

        bool saveLocalSuccess = Singleton<DataManager>.Instance.SavePlayerDataLocally();
        if (!saveLocalSuccess && callback != null)
        {
            callback(false);
            return;
        }

        // A non-empty login token is taken as being logged in.
        bool playerIsStillLoggedIn = !string.IsNullOrEmpty(PlayerData.LoginToken);

        // With saveOnline false or no token, only the local save happens and the callback gets
        // true.
        if (!saveOnline || !playerIsStillLoggedIn)
        {
            if (callback != null)
            {
                callback(true);
            }
            return;
        }

        if (playerIsStillLoggedIn)
        {
            // In the online branch the callback gets true when DataManager delivers a non-null
            // PlayerData.
            Singleton<DataManager>.Instance.DownloadPlayerData(delegate(PlayerData result)
            {
                if (callback != null)
                {
                    callback(result != null);
                }
            });
        }
    }

    /// <summary>
    /// Resets and saves local data, reruns the same datasheet-then-playerdata chain as Awake, and
    /// reloads the main menu.
    /// </summary>
    public void ResetPlayerData()
    {
        Singleton<DataManager>.Instance.ResetAndSavePlayerDataLocally();

        Singleton<DataManager>.Instance.LoadLocalDataSheet(delegate (bool succes)
        {
            if (succes && debugMessagesActive)
            {
                Debug.Log("local datasheet is loaded");
            }

            Singleton<DataManager>.Instance.LoadLocalPlayerData(OnLocalPlayerDataLoaded);
        });

        // Clears the pending menu navigation, so the reloaded menu opens on its default view.
        PlayerData.navigateToToken = NavigateToType.None;

        if (TSSceneManager.IsActiveScene("MainMenu"))
        {
            // From MainMenu, fromMainMenu is true, so SwitchScenes sees identical load and unload
            // bundle lists and keeps the menu bundles loaded.
            Instance.LoadMainMenuScene(true, true, false);
        }
        else
        {
            Instance.LoadMainMenuScene(false, true, false);
        }
    }

    #endregion

    #region Time

    public void ResetTimeScale()
    {
        // Left alone while the preview screen is showing; otherwise time runs at normal speed with
        // physics at 60 steps per second (about 0.0167 s).
        if (!PreviewModeHandler.IsShowingPreviewScreen)
        {
            Time.timeScale = 1.0f;
            Time.fixedDeltaTime = 1.0f / 60.0f;
        }
    }

    #endregion

    /// <summary>
    /// Returns the Coroutine so callers can yield until the server reset finishes.
    /// </summary>
    public Coroutine ResetServerPlayerData()
    {
        return StartCoroutine(ResetServerPlayerDataRoutine());
    }

    private IEnumerator ResetServerPlayerDataRoutine()
    {
        // Returns without sending anything when the device reports no network.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Unable to reset playerdata, the user is not connected!");
            yield break;
        }

        PlayerDataUpdateRequest requestData = new PlayerDataUpdateRequest();
        WebRequest<BoolResponse> request = new WebRequest<BoolResponse>(
                "playerdata/",
                HttpRequestMethod.POST,
                requestData,
                true,
                0,
                "https://game-service.example");

        while (!request.IsDone()) yield return null;

        WebResponse<BoolResponse> response = request.GetResponse();

        // Success is judged only by an empty error string.
        if (string.IsNullOrEmpty(response.Error))
        {
            Debug.Log("Succesfully reset SaveData on server");
        }
        else
        {
            Debug.Log("Something went wrong resetting SaveData on server");
        }
    }

    #region Showing/Hiding World map

    /// <summary>
    /// Changed only when the containers are actually toggled, so during a pending wait it still
    /// holds the previous state.
    /// </summary>
    public bool IsShowingWorldMap
    {
        get;
        private set;
    }

    /// <summary>
    /// Needs five named containers; if any is missing, both pending routines are cancelled and a
    /// waiting show routine starts, so the latest show or hide request wins.
    /// </summary>
    public void ShowWorldmapView()
    {
        GameObject world1Container = SceneContainerObject.GetReference("Level_selection_world1");
        GameObject world2Container = SceneContainerObject.GetReference("Level_selection_world2");
        GameObject world3Container = SceneContainerObject.GetReference("Level_selection_world3");
        GameObject worldContainer = SceneContainerObject.GetReference("Level_selection");
        GameObject characterRideMenuContainer = SceneContainerObject.GetReference("CharacterRideInMenu");

        if (worldContainer == null || world2Container == null || world1Container == null || world3Container == null || characterRideMenuContainer == null)
        {
            if (willShowWorldmapCoroutine != null)
            {
                StopCoroutine(willShowWorldmapCoroutine);
                willShowWorldmapCoroutine = null;
            }

            if (willHideWorldmapCoroutine != null)
            {
                StopCoroutine(willHideWorldmapCoroutine);
                willHideWorldmapCoroutine = null;
            }

            willShowWorldmapCoroutine = StartCoroutine(ShowWorldWaitForContainerRoutine());
            return;
        }

        world1Container.SetActive(true);
        world2Container.SetActive(true);
        world3Container.SetActive(true);
        worldContainer.SetActive(true);
        // The character ride-in scene is hidden while the world map is shown, and shown again when
        // it is hidden.
        characterRideMenuContainer.SetActive(false);
        IsShowingWorldMap = true;
    }

    /// <summary>
    /// Skips one frame, then looks up all five containers every 0.3 seconds with no timeout, until
    /// all exist.
    /// </summary>
    private IEnumerator ShowWorldWaitForContainerRoutine()
    {
        yield return null;

        GameObject world1Container = null;
        GameObject world2Container = null;
        GameObject world3Container = null;
        GameObject worldContainer = null;
        GameObject characterRideMenuContainer = null;

        while (worldContainer == null || world1Container == null || world2Container == null || world3Container == null || characterRideMenuContainer == null)
        {
            world1Container = SceneContainerObject.GetReference("Level_selection_world1");
            world2Container = SceneContainerObject.GetReference("Level_selection_world2");
            world3Container = SceneContainerObject.GetReference("Level_selection_world3");
            worldContainer = SceneContainerObject.GetReference("Level_selection");
            characterRideMenuContainer = SceneContainerObject.GetReference("CharacterRideInMenu");
            yield return CoroutineUtil.WaitForSeconds(0.3f);
        }

        world1Container.SetActive(true);
        world2Container.SetActive(true);
        world3Container.SetActive(true);
        worldContainer.SetActive(true);
        characterRideMenuContainer.SetActive(false);
        IsShowingWorldMap = true;
    }

    public void HideWorldmapView()
    {
        GameObject world1Container = SceneContainerObject.GetReference("Level_selection_world1");
        GameObject world2Container = SceneContainerObject.GetReference("Level_selection_world2");
        GameObject world3Container = SceneContainerObject.GetReference("Level_selection_world3");
        GameObject worldContainer = SceneContainerObject.GetReference("Level_selection");
        GameObject characterRideMenuContainer = SceneContainerObject.GetReference("CharacterRideInMenu");

        if (worldContainer == null || world2Container == null || world1Container == null || world3Container == null || characterRideMenuContainer == null)
        {
            if (willShowWorldmapCoroutine != null)
            {
                StopCoroutine(willShowWorldmapCoroutine);
                willShowWorldmapCoroutine = null;
            }

            if (willHideWorldmapCoroutine != null)
            {
                StopCoroutine(willHideWorldmapCoroutine);
                willHideWorldmapCoroutine = null;
            }

            willHideWorldmapCoroutine = StartCoroutine(HideWorldWaitForContainerRoutine());
            return;
        }

        world1Container.SetActive(false);
        world2Container.SetActive(false);
        world3Container.SetActive(false);
        worldContainer.SetActive(false);
        characterRideMenuContainer.SetActive(true);
        IsShowingWorldMap = false;
    }

    /// <summary>
    /// Same polling as the show routine, but it looks up the containers at once without the first
    /// one-frame wait.
    /// </summary>
    private IEnumerator HideWorldWaitForContainerRoutine()
    {
        GameObject world1Container = null;
        GameObject world2Container = null;
        GameObject world3Container = null;
        GameObject worldContainer = null;
        GameObject characterRideMenuContainer = null;

        while (worldContainer == null || world1Container == null || world2Container == null || world3Container == null || characterRideMenuContainer == null)
        {
            world1Container = SceneContainerObject.GetReference("Level_selection_world1");
            world2Container = SceneContainerObject.GetReference("Level_selection_world2");
            world3Container = SceneContainerObject.GetReference("Level_selection_world3");
            worldContainer = SceneContainerObject.GetReference("Level_selection");
            characterRideMenuContainer = SceneContainerObject.GetReference("CharacterRideInMenu");
            yield return CoroutineUtil.WaitForSeconds(0.3f);
        }

        world1Container.SetActive(false);
        world2Container.SetActive(false);
        world3Container.SetActive(false);
        worldContainer.SetActive(false);
        characterRideMenuContainer.SetActive(true);
        IsShowingWorldMap = false;
    }

    #endregion

    #region Load Scenes

    public void LoadMainMenuScene(bool fromMainMenu = false, bool showLoadingPopup = true, bool shouldShowAd = false)
    {
        string currentTryingOutIdentifier = PlayerData.TryOuts.CurrentTryingOutIdentifier;
        bool onTryingOut = !string.IsNullOrEmpty(currentTryingOutIdentifier);
        // Back to the menu, the try-out is over: the selection from before it comes back and the
        // selection screen offers the one tried.
        if (onTryingOut)
        {
            PlayerData.TryOuts.FinishCurrentTryOut();
        }
        // Only a try-out in Normal mode routes the menu to a selection screen: an identifier
        // starting "CH_" opens character select and "RI_" opens ride select, both via the world
        // map. Other modes take the ad branch, even with a try-out.
        if (onTryingOut && GameMode == GameMode.Normal)
        {
            bool tryingOutCharacter = !string.IsNullOrEmpty(currentTryingOutIdentifier) && currentTryingOutIdentifier.StartsWithFast("CH_");
            bool tryingOutRide = !string.IsNullOrEmpty(currentTryingOutIdentifier) && currentTryingOutIdentifier.StartsWithFast("RI_");

            if (tryingOutCharacter)
            {
                PlayerData.navigateToToken = NavigateToType.Worldmap;
                PlayerData.navigateToTokenTwo = NavigateToType.Select_Character;
            }
            else if (tryingOutRide)
            {
                PlayerData.navigateToToken = NavigateToType.Worldmap;
                PlayerData.navigateToTokenTwo = NavigateToType.Select_Ride;
            }
        }
        else
        {
            // Outside the tutorial the datasheet setting can cancel the request, and the event is
            // tracked only when ads are allowed and the player has no in-app purchase.
            if (TutorialManager.TutorialState == -1)
            {
                bool showAdAfterResults = DataSheet.Settings.GetBool("show_ad_when_returning_to_menu");

                if (!showAdAfterResults)
                {
                    shouldShowAd = false;
                }

                if (shouldShowAd && PlayerData.canShowAds && !PlayerData.purchasedAnyIAP)
                {
                    SpilEvents.TrackPlayerDiesEvent("-1");
                }
            }
        }

        // Every return to the menu ends observer mode set by StartObserverWithGameMode.
        SetObserverMode(false);
        SwitchScenes(new string[] { "MainMenu" }, fromMainMenu, showLoadingPopup);
        PlayerStatsViewController.CanPlayTransition = true;
        MainMenuViewController.CanShowDailyLogin = true;
        // A switch that did not start from the main menu is treated as coming back from a game.
        MainMenuViewController.ComingFromGame = !fromMainMenu;
        SpilEvents.TrackTransitionToMenu();
        UREvents.TrackTransitionToMenu(GetGameModeString());
    }

    /// <summary>
    /// Start events are tracked only outside the tutorial; StartCampaignGameInternal already
    /// increments the counter, so it leaves the last flag at false.
    /// </summary>
    public void LoadGameScene(bool fromMainMenu, bool showLoadingPopup, bool shouldIncrementNumberOfTimesStartedGameMode = false)
    {
        if (TutorialManager.TutorialState == -1)
        {
            SpilEvents.TrackLevelStartEvent(GameMode);
            UREvents.TrackLevelStartEvent(GameMode);
        }

        if (shouldIncrementNumberOfTimesStartedGameMode)
        {
            IncrementNumberOfTimesStartedGameMode();
        }

        SwitchScenes(new string[] { "GameTest" }, fromMainMenu, showLoadingPopup);
        // The transition is always labelled "Normal" here, whatever GameMode is.
        SpilEvents.TrackTransitionToGame("Normal");
        UREvents.TrackTransitionToGame("Normal");
    }

    public void LoadEndlessScene(bool fromMainMenu, bool showLoadingPopup)
    {
        if (TutorialManager.TutorialState == -1)
        {
            SpilEvents.TrackLevelStartEvent(GameMode);
            UREvents.TrackLevelStartEvent(GameMode);
        }

        SwitchScenes(new string[] { "GameEndless" }, fromMainMenu, showLoadingPopup);
        // Unlike LoadGameScene, the transition label comes from the current GameMode.
        SpilEvents.TrackTransitionToGame(Instance.GetGameModeString());
        UREvents.TrackTransitionToGame(Instance.GetGameModeString());
    }

    public void LoadUserCreatedScene(Action notEnoughTicketsCallback, bool fromMainMenu, bool showLoadingPopup, bool showAd, bool costsTickets)
    {
        // One ticket is charged; when the player cannot pay, the callback runs and no scene loads
        // or analytics fire.
        if (costsTickets)
        {
            int costsTicketAmount = 1;
            bool hasEnoughTicketsToConvert = PlayerData.Currencies.HasEnoughTicketsForValue(costsTicketAmount);
            if (!hasEnoughTicketsToConvert)
            {
                if (notEnoughTicketsCallback != null)
                {
                    notEnoughTicketsCallback();
                }
                return;
            }
            // A negative amount deducts the ticket before the scene switch.
            PlayerData.Currencies.AddTickets(-costsTicketAmount, "Start User Created Game", "Menu", true, true);
            SpilWalletUtil.SendWalletEvent("Start User Created Game");
        }

        if (TutorialManager.TutorialState == -1)
        {
            SpilEvents.TrackLevelStartEvent(GameMode.UserCreated);
            UREvents.TrackLevelStartEvent(GameMode);

            if (!PlayerData.canShowAds)
            {
                showAd = false;
            }
        }

        SwitchScenes(new string[] { "GameUserCreated" }, fromMainMenu, showLoadingPopup);
        SpilEvents.TrackTransitionToGame("UserCreated");
        UREvents.TrackTransitionToGame("UserCreated");
    }

    /// <summary>
    /// Same one-ticket charge as the user-created scene, but defaults to free.
    /// </summary>
    public void LoadGameEditorScene(Action notEnoughTicketsCallback = null, bool fromMainMenu = true, bool showLoadingPopup = true, bool costsTickets = false)
    {
        if (costsTickets)
        {
            int costsTicketAmount = 1;
            bool hasEnoughTicketsToConvert = PlayerData.Currencies.HasEnoughTicketsForValue(costsTicketAmount);
            if (!hasEnoughTicketsToConvert)
            {
                if (notEnoughTicketsCallback != null)
                {
                    notEnoughTicketsCallback();
                }
                return;
            }
            PlayerData.Currencies.AddTickets(-costsTicketAmount, "Start User Created Game", "Menu", true, true);
            SpilWalletUtil.SendWalletEvent("Start User Created Game");
        }

        // Saves player data before leaving; during the tutorial the save is refused and the editor
        // still loads.
        Instance.SavePlayerData();
        SwitchScenes(new string[] { "LevelEditor" }, fromMainMenu, showLoadingPopup);
        SpilEvents.TrackTransitionToGame("LevelEditor");
        UREvents.TrackTransitionToGame("LevelEditor");
    }

    /// <summary>
    /// Picks the bundles to load from the target scene and the scenes and bundles to unload from
    /// where the call comes from. Going from a game to the menu loads the menu bundles and unloads
    /// the game bundles.
    /// </summary>
    private void SwitchScenes(string[] loadScenes, bool fromMainMenu, bool showLoadingPopup)
    {
        string[] assetBundlesToLoad = new string[0];

        bool mainMenuSceneShouldBeLoaded = System.Linq.Enumerable.Contains(loadScenes, "MainMenu");
        if (mainMenuSceneShouldBeLoaded)
        {
            assetBundlesToLoad = AssetBundleLoader.MenuBundleNames;
        }
        else
        {
            assetBundlesToLoad = AssetBundleLoader.GameBundleNames;
        }

        string[] scenesToUnload;
        string[] assetBundlesToUnload;

        if (fromMainMenu)
        {
            scenesToUnload = Constants.MENU_SCENE_UNLOADS;
            assetBundlesToUnload = AssetBundleLoader.MenuBundleNames;
        }
        else
        {
            scenesToUnload = Constants.GAME_SCENE_UNLOADS;
            assetBundlesToUnload = AssetBundleLoader.GameBundleNames;
        }

        // SequenceEqual compares order and content; when both lists match (menu to menu, or game
        // to game), both are emptied so shared bundles stay loaded instead of being unloaded and
        // reloaded.
        bool tryingToLoadAlreadyLoadedScene = System.Linq.Enumerable.SequenceEqual(assetBundlesToLoad, assetBundlesToUnload);
        if (tryingToLoadAlreadyLoadedScene)
        {
            assetBundlesToLoad = new string[0];
            assetBundlesToUnload = new string[0];
        }

        if (debugMessagesActive)
        {
            Debug.Log("Unloading bundles:");
            foreach (string bundleName in assetBundlesToUnload)
            {
                Debug.LogFormat("  {0}", bundleName);
            }

            Debug.Log("Loading bundles:");
            foreach (string bundleName in assetBundlesToLoad)
            {
                Debug.LogFormat("  {0}", bundleName);
            }
        }

        if (Singleton<TutorialManager>.Instance.WillGetDeleted)
        {
            // Array.Resize allocates a new array, so appending "Tutorial" leaves the shared
            // constant unload list unchanged.
            Array.Resize(ref scenesToUnload, scenesToUnload.Length + 1);
            scenesToUnload[scenesToUnload.Length - 1] = "Tutorial";
        }

        // Music fades over 0.5 seconds, and only when the audio controller instance exists.
        if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
        {
            AudioController.StopMusic(0.5f);
        }

        // OnSceneSwitched is the callback, so level start and menu music run only after the switch
        // finishes.
        TSSceneManager.SwitchScenes(new SceneSwitch()
        {
            AssetBundlesToLoad = assetBundlesToLoad,
            AssetBundlesToUnload = assetBundlesToUnload,
            Callback = OnSceneSwitched,
            ScenesToLoad = loadScenes,
            ScenesToUnload = scenesToUnload,
            ShowLoadingPopup = showLoadingPopup
        });
    }

    /// <summary>
    /// GameTest always passes true as the first StartGame argument; endless and user-created scenes
    /// pass true only in DailyChallenge mode.
    /// </summary>
    private void OnSceneSwitched(string activeSceneName)
    {
        if (activeSceneName == "GameTest")
        {
            SingleSceneSingleton<LevelManager>.Instance.StartGame(true, false);
        }
        else if (activeSceneName == "GameEndless" || activeSceneName == "GameUserCreated")
        {
            SingleSceneSingleton<LevelManager>.Instance.StartGame(GameMode == GameMode.DailyChallenge, false);
        }
        else if (activeSceneName == "MainMenu")
        {
            AudioController.PlayMusic("music_MainTheme", 1.0f, 0f, 0f);
        }
    }

    #endregion

    #region Track Data

    /// <summary>
    /// Daily challenges use the league, for example "DC_" plus the league value; otherwise world 2,
    /// level 7 gives "Level_2_7".
    /// </summary>
    public string GetPlayerSelectedTrackResourceName()
    {
        if (GameMode == GameMode.DailyChallenge) {
            return "DC_" + Singleton<DailyChallengeController>.Instance.League;
        } else {
            return "Level_" + PlayerData.selectedWorldIndex + "_" + PlayerData.selectedLevelIndex;
        }
    }

    public string[] GetPlayerSelectedEndlessTracks()
    {
        // A pending list from SetEndlessTrackData wins once and is cleared, so the following call
        // loads from resources again.
        if (currentEndlessTrackData != null) {
            var output = currentEndlessTrackData;
            currentEndlessTrackData = null;
            return output;
        }
        int endlessLevelIndex = PlayerData.selectedLevelIndex;
        loadedEndlessLevels = new Dictionary<int, string[]>();
        var soEndlessLevelTracks = TRResources.Load<SOEndlessLevelTracks>("Track Data/Endless/Endless_Level_" + endlessLevelIndex);
        if (soEndlessLevelTracks == null)
        {
            // When the selected level has no asset, level 0's track set is used; for example index
            // 3 with no Endless_Level_3 loads Endless_Level_0.
            soEndlessLevelTracks = TRResources.Load<SOEndlessLevelTracks>("Track Data/Endless/Endless_Level_" + 0);
        }
        // Ten tracks are drawn from the pools in random order, so the result depends on the seed
        // set in ResetRandomSeed.
        string[] poolsTracksInRandomOrder = soEndlessLevelTracks.GetPoolsTracksInRandomOrder(10);
        loadedEndlessLevels.Add(endlessLevelIndex, poolsTracksInRandomOrder);
        // The asset is unloaded after its tracks are copied into the dictionary, which is why the
        // return reads the dictionary.
        Resources.UnloadAsset(soEndlessLevelTracks);
        return loadedEndlessLevels[endlessLevelIndex];
    }

    #endregion

    #region Random Number Generator

    /// <summary>
    /// The seed is the millisecond part of the clock (0 to 999), taken once per process; later
    /// calls re-init with the same seed, so the random sequence starts over.
    /// </summary>
    public static void ResetRandomSeed()
    {
        if (!didCacheRandomSeed)
        {
            didCacheRandomSeed = true;
            cachedRandomSeed = DateTime.Now.Millisecond;
        }

        UnityEngine.Random.InitState(cachedRandomSeed);
    }

    #endregion

    #region Rate UCL

    public void RateCurrentLevel(bool IsRatedUp)
    {
        // Offline, a popup is shown and no request is sent.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupUtil.Show("error_nointernet", true, null);
            return;
        }

        // The level rated is the one named by selectedLocalTrackName.
        string _ucl_key = PlayerData.selectedLocalTrackName;
        StartCoroutine(RateLevelRoutine(IsRatedUp, _ucl_key));
    }

    private IEnumerator RateLevelRoutine(bool isRatedUp, string code)
    {
        RateLevelRequest reqData = new RateLevelRequest {
            UCLKey = code,
            IsRatedUp = isRatedUp
        };
        WebRequest<BoolResponse> request = new WebRequest<BoolResponse>(
            "ucl/rate", HttpRequestMethod.POST, reqData, true, 0, "https://game-service.example");

        while (!request.IsDone()) yield return null;

        WebResponse<BoolResponse> response = request.GetResponse();
        // An error is logged; otherwise content.data tells whether the server accepted the rating,
        // and only acceptance sends the rate analytics event.
        if (!string.IsNullOrEmpty(response.Error)) {
            Debug.LogError("Failed to rate: " + response.Error);
        }
        else if (response.content.data) {
            Debug.Log("Rate success");
            SpilEvents.TrackUCLRateEvent(isRatedUp);
        }
        else {
            Debug.Log("Rate failed");
        }
    }

    #endregion

    #region Loading Game Modes

    //setting gamemode

    public void InitializeNormalGameMode()
    {
        GameMode = GameMode.Normal;
    }

    public void InitializeUserCreatedGameMode()
    {
        GameMode = GameMode.UserCreated;
    }

    public void InitializeMultiplayerGameMode()
    {
        GameMode = GameMode.Multiplayer;
    }

    public void InitializeDailyChallengeGameMode()
    {
        GameMode = GameMode.DailyChallenge;
    }

    /// <summary>
    /// Modes without a case keep the current GameMode; observer mode is set before the game starts,
    /// and the game starts from the menu without a ticket cost.
    /// </summary>
    public void StartObserverWithGameMode(GameMode mode)
    {
        switch (mode)
        {
            case GameMode.Normal:
                InitializeNormalGameMode();
                break;
            case GameMode.Multiplayer:
                InitializeMultiplayerGameMode();
                break;
            case GameMode.UserCreated:
                InitializeUserCreatedGameMode();
                break;
            case GameMode.DailyChallenge:
                InitializeDailyChallengeGameMode();
                break;
        }
        SetObserverMode(true);

        Instance.StartCampaignGameFromMenu(null, false);
    }

    #endregion

    #region Observe

    public bool IsObserving
    {
        get;
        private set;
    }

    public void SetObserverMode(bool isObserving)
    {
        IsObserving = isObserving;
    }

    #endregion

    /// <summary>
    /// fromMenu tells SwitchScenes which bundles and scenes to unload.
    /// </summary>
    public void StartCampaignGameFromMenu(Action notEnoughTicketsCallback, bool costsTickets)
    {
        StartCampaignGameInternal(notEnoughTicketsCallback, costsTickets, true);
    }

    public void StartCampaignGameFromGame(Action notEnoughTicketsCallback = null, bool costsTickets = false)
    {
        StartCampaignGameInternal(notEnoughTicketsCallback, costsTickets, false);
    }

    /// <summary>
    /// Only Multiplayer and DailyChallenge load the endless scene; UserCreated and Normal do not.
    /// </summary>
    public bool IsEndlessMode()
    {
        return GameMode == GameMode.Multiplayer || GameMode == GameMode.DailyChallenge;
    }

    private void StartCampaignGameInternal(Action notEnoughTicketsCallback, bool costsTickets, bool fromMenu)
    {
        int playerLevel = PlayerData.Experience.PlayerLevel;

        if (costsTickets)
        {
            // Ante pricing applies only to a daily challenge whose league has the ante feature
            // enabled.
            bool anteMode = GameMode == GameMode.DailyChallenge && DataSheet.DailyChallengeLeagues.IsAnteFeatureEnabledForLeague(Singleton<DailyChallengeController>.Instance.League);

            int ticketCost = 0;
            // Cost order: multiplayer, ante daily challenge, plain daily challenge; any other mode
            // uses the level table for the selected level index, truncated to int.
            if (GameMode == GameMode.Multiplayer) {
                ticketCost = DataSheet.General.GetTicketCostByIdentifier("multiplayer_level");
            } else if (anteMode) {
                ticketCost = DataSheet.General.GetTicketCostByIdentifier("dailychallenge_level_ante_mode");
            } else if (GameMode == GameMode.DailyChallenge) {
                ticketCost = DataSheet.General.GetTicketCostByIdentifier("dailychallenge_level");
            } else {
                ticketCost = (int)DataSheet.Levels.GetTicketsToPlayById(PlayerData.selectedLevelIndex);
            }

            bool hasEnoughTickets = PlayerData.Currencies.HasEnoughTicketsForValue(ticketCost);

            if (!hasEnoughTickets)
            {
                if (notEnoughTicketsCallback != null)
                {
                    notEnoughTicketsCallback();
                }
                return;
            }

            // Tickets are deducted only after the affordability check passes; when it fails, the
            // callback runs and nothing loads.
            PlayerData.Currencies.AddTickets(-ticketCost, "Start Normal Game", "Menu", true, true);
            SpilWalletUtil.SendWalletEvent("Start Normal Game");
        }

        AudioController.Play("sfx_gui_levelstart", AudioListenerUtil.Get().transform);
        // Tutorial step 13 is hidden when the game starts from it.
        if (TutorialManager.TutorialState == 13)
        {
            TutorialManager.HideStep("step_13");
        }

        FabricEvents.LogStartedLevelFromMenu(GameMode);

        // The play counter is incremented here, and the Load... calls keep their default of not
        // incrementing, so each start counts once.
        IncrementNumberOfTimesStartedGameMode();
        if (IsEndlessMode())
        {
            LoadEndlessScene(fromMenu, true);
        }
        else
        {
            LoadGameScene(fromMenu, true);
        }
    }

    public void NavigateToMainMenuFromGame()
    {
        // Any tutorial state other than -1 up to 6 is reset to 6 and routed to the world map.
        if (TutorialManager.TutorialState != -1 && TutorialManager.TutorialState <= 6)
        {
            TutorialManager.HideStep("step_6");
            TutorialManager.TutorialState = 6;
            PlayerData.navigateToToken = NavigateToType.Worldmap;
            PlayerData.navigateToTokenTwo = NavigateToType.None;
        }
        else if (GameMode == GameMode.Normal)
        {
            bool forceContinueButtonToLoadNextLevel = DataSheet.Settings.GetBool("force_continue_button_to_load_next_level");
            int showRideSelectionAfterLevels = DataSheet.Settings.GetInt("show_ride_selection_after_levels");

            PlayerData.navigateToToken = NavigateToType.Worldmap;
            PlayerData.navigateToTokenTwo = NavigateToType.Worldmap_From_Game;

            if (forceContinueButtonToLoadNextLevel)
            {
                // Every Nth normal race opens ride selection; with N = 3 a count of 6 gives 6 % 3
                // == 0, while a count of 7 does not. N = 0 disables the check.
                bool modOperation = showRideSelectionAfterLevels != 0 && (PlayerData.NumberOfTimesStartedNormalRace % showRideSelectionAfterLevels) == 0;

                if (showRideSelectionAfterLevels != 0 && modOperation != false)
                {
                    PlayerData.navigateToToken = NavigateToType.Worldmap;
                    PlayerData.navigateToTokenTwo = NavigateToType.Select_Ride;
                    // The level index still advances, so the level after the ride selection is the
                    // next one.
                    PlayerData.selectedLevelIndex += 1;
                }
                else
                {
                    // Without ride selection, the next level starts directly from the game and the
                    // menu is never loaded.
                    PlayerData.selectedLevelIndex += 1;

                    if (!string.IsNullOrEmpty(PlayerData.TryOuts.CurrentTryingOutIdentifier))
                    {
                        PlayerData.TryOuts.FinishCurrentTryOut();
                    }

                    StartCampaignGameFromGame(null, false);
                    return;
                }
            }
        }
        else if (GameMode == GameMode.DailyChallenge)
        {
            PlayerData.navigateToToken = NavigateToType.DailyChallenge;
            PlayerData.navigateToTokenTwo = NavigateToType.None;
        }
        else if (GameMode == GameMode.Multiplayer)
        {
            PlayerData.navigateToToken = NavigateToType.Multiplayer_Lobby;
            PlayerData.navigateToTokenTwo = NavigateToType.None;

            // A match still in progress restarts the level instead of returning to the lobby.
            if (MultiplayerController.MultiplayerState == MultiplayerStateType.PlayingMatch)
            {
                //if MP level re-starts, re-connect to level
                MultiplayerController.PrepareToRecordExistingMatch();
                StartCampaignGameFromGame(null, false);
                return;
            }
        }
        else if (GameMode == GameMode.UserCreated)
        {
            PlayerData.navigateToToken = PlayerData.userCreatedSource;
            PlayerData.navigateToToken = NavigateToType.None;
            PlayerData.navigateToTokenTwo = NavigateToType.None;
        }
        else
        {
            // Modes without a branch, such as Bonus, set only the second token.
            PlayerData.navigateToToken = NavigateToType.None;
            PlayerData.navigateToTokenTwo = NavigateToType.Worldmap_From_Game;
        }
        // Passes shouldShowAd as true, so LoadMainMenuScene decides from settings and purchases
        // whether the ad event fires.
        LoadMainMenuScene(false, true, true);
    }

    /// <summary>
    /// Only Normal and DailyChallenge have counters; the other modes fall through unchanged.
    /// </summary>
    private void IncrementNumberOfTimesStartedGameMode()
    {
        switch (GameMode)
        {
            case GameMode.Normal:
                PlayerData.NumberOfTimesStartedNormalRace += 1;
                break;
            case GameMode.Multiplayer:
                break;
            case GameMode.Bonus:
                break;
            case GameMode.UserCreated:
                break;
            case GameMode.DailyChallenge:
                PlayerData.NumberOfTimesStartedDailyChallenge += 1;
                break;
        }
    }

    private void OnSkinShouldReload()
    {
        // Reloads only in the launch or menu scene, and only once both datasheet and player data
        // exist.
        if (TSSceneManager.IsActiveScene("LaunchScene") || TSSceneManager.IsActiveScene("MainMenu")) {
            if (DataSheet == null || PlayerData == null) return;

            string characterId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
            string rideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;

            // Rebuilds the shown player from the main selected character and ride skins, when a
            // player object exists.
            if (Player.PlayerReference != null) {
                Player.PlayerReference.InitByIds(characterId, rideId);
            }
        }
    }

    public void RaiseSkinReloadEvent()
    {
        // The null check covers an event with no subscribers, for example before Start has run.
        if (onSkinShouldReload != null)
        {
            onSkinShouldReload();
        }
    }

    public void SetEndlessTrackData(string[] trackData)
    {
        // Stored until the next GetPlayerSelectedEndlessTracks call, which returns this list
        // instead of loading from resources.
        currentEndlessTrackData = trackData;
    }
}
