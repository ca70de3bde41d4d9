#define SPILDEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using BuildInfo;
using TSGUI;
using SpilGames.Unity.Base.SDK;

/// <summary>
/// The controller for the main menu view. This is the view controller that's shown when a user enters
/// the play game.
/// </summary>
public sealed class MainMenuViewController : TSViewController
{
	#region Public variables
	public static bool CanShowDailyLogin;
	public static bool ComingFromGame = false;

    [Header("Internal elements.")]
    [SerializeField]
    private Text textWatchToEarnRewardValue;
    [SerializeField]
    private GameObject buttonWatchToEarn;

    [SerializeField]
    private GameObject objectToGooglePlay;
    [SerializeField]
    private GameObject objectToGameCenter;
    [SerializeField]
    private GameObject objectNewMissions;

    [SerializeField]
    private GameObject objectInputblockOverlay;

    [SerializeField]
    private GameObject objectVIPButton;

    [SerializeField]
    private LevelEditorTeaser levelEditorTeaser;

    [SerializeField]
    private SceneInitializer sceneInitializer;

    [Header("Multiplayer elements")]
    [SerializeField]
    private GameObject objectButtonMultiplayerUnlocked;
    [SerializeField]
    private GameObject objectButtonMultiplayerLocked;
    [SerializeField]
    private GameObject objectStarContainer;
    [SerializeField]
    private Text textStarAmountLocked;
    [SerializeField]
    private Text textStarAmountUnlocked;


    [Header("External elements.")]
    [SerializeField]
    private TSViewController levelCreatorTopRatedViewController;
    [SerializeField]
    private TSViewController levelCreatorNewViewController;
    [SerializeField]
    private TSViewController levelCreatorDownloadViewController;
    [SerializeField]
    private TSViewController levelCreatorCreateViewController;
    [SerializeField]
    private SelectionViewController selectionViewController;
    [SerializeField]
    private LevelSelectionViewController levelSelectionViewController;
    [SerializeField]
    private TSViewController settingsViewController;
    [SerializeField]
    private TSViewController missionsViewController;
    [SerializeField]
    private StoreViewController storeViewController;
    [SerializeField]
    private TutorialViewController tutorialCharacterSelectViewController;
    [SerializeField]
    private PlayerStatsViewController playerStatsViewController;
    [SerializeField]
    private MultiplayerViewController multiplayerViewController;
    [SerializeField]
    private DailyChallengeViewController dailyChallengeViewController;    
    [SerializeField]
    private LimitedTimeOfferView timedPackView;
    [SerializeField]
    private PromoScreenShower promoscreenShower;
    [SerializeField]
    private DailyChallengePromoViewController dailyChallengePromoViewcontroller;
    [SerializeField]
    private PackPreviewViewController packPreviewViewController;
    #endregion

    #region Managers
    private SocialNetworkWrapper SocialNetwork { get { return SocialNetworkWrapper.Instance; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private GameController GameController { get { return GameController.Instance; } }
    #endregion

    #region Properties
    private int cachedWatchToEarnRewardValue = -1;
    #endregion

    #region Variables
    private const float COOLDOWN_IGNORE_INPUT = 5.0f;

    private bool didCheckDailyLoginOnEnter = false;
    private bool ignoreButtons = false;
    private bool shouldShowWatchAdForFreeDiamondsButton = false;
    private bool isAdAvailable = false;
    private bool shouldNavigateToOtherViewcontrollers = false;

    private float currentCooldownIgnoreInput = 0.0f;

    [Serializable]
    public class LevelEditorTeaser
    {
        private bool isShowing = false;
        public List<TSEffectsGroup> inEffects = new List<TSEffectsGroup>();
        public List<TSEffectsGroup> outEffects = new List<TSEffectsGroup>();

        public void Show()
        {
            if (isShowing)
            {
                return;
            }
            isShowing = true;
            for (int i = 0; i < inEffects.Count; i++)
            {
                inEffects[i].Play();
            }
        }

        public void Hide()
        {
            if (!isShowing)
            {
                return;
            }
            isShowing = false;
            for (int i = 0; i < outEffects.Count; i++)
            {
                outEffects[i].Play();
            }
        }
    }
    #endregion

    #region Unity functions
    private System.Collections.IEnumerator Start()
    {
        sceneInitializer.WaitForCompletion("MainMenuViewController");

        while(DataSheet == null || PlayerData == null)
        {
            yield return null;
        }

        // Need to wait an extra frame when loading app from a cold start.
        // This is so enough frames have passed when checking for a differend selected level theme and the correct
        // Animated level background theme can be loaded
        yield return null;

        while(NavigationController == null)
        {
            yield return null;
        }

        while (MenuCharacterRideInitialization.IsWaitingForCompletion)
        {
            yield return null;
        }

        while (!WorldController.HasWorldLevelselectionsLoaded())
        {
            yield return null;
        }

        yield return null;

        WorldController.Instance.Init();

        yield return null;

        shouldShowWatchAdForFreeDiamondsButton = DataSheet.Settings.GetBool("show_watch_ad_for_free_diamonds_button_mainmenu_and_shop");

        bool showMainMenuTransition = false;
        if (NavigationController.TopViewController == this && !IsInTransition)
        {
            //Asked to make the first time, you ever play the game start your character selection
            if (TutorialManager.ShouldPlayTutorial && TutorialManager.TutorialState == -1)
            {   
                NavigationController.PushViewController(tutorialCharacterSelectViewController, true);
                sceneInitializer.Complete("MainMenuViewController");
                yield break;
            }

            NavigationController.allowTransitionQueueing = true;

            NavigateToOtherViewControllers();
            if (ComingFromGame)
            {       
                ShowPromoType();                
            }

            NavigationController.allowTransitionQueueing = false;

            sceneInitializer.Complete("MainMenuViewController");
        }
        else {
            sceneInitializer.Complete("MainMenuViewController");
        }

        while (!CanShowDailyLogin)
        {
            yield return null;
        }


        if (showMainMenuTransition)
        {
            StartTransitionIn();
            Parallax.Active = true;
        }

        UpdateUserValues();

        if (!didCheckDailyLoginOnEnter)
        {
            CheckDailyLogin();
            didCheckDailyLoginOnEnter = true;
        }

        UpdateTextValues();
        CheckMultiplayerButton();

        if(timedPackView != null && !timedPackView.IsShowing)
        {
            timedPackView.ShowButtons();
        }

        while (!UnityIAP.IsInitialized)
        {
            yield return null;
        }

        UpdateVIPButtonVisibility();
    }

    private void ShowPromoType()
    {
        PromoType typeToShow = PromoType.Unkown;
        if (TutorialManager.TutorialState == -1)
        {
            typeToShow = promoscreenShower.DeterminePromoPopup(PlayerData.PromotypeToShowIndex);
        }
            if(typeToShow == PromoType.DailychallengePromo)
            {
                NavigationController.PushViewController(dailyChallengePromoViewcontroller, true);
                        
            }

            else if(typeToShow == PromoType.AnimatedPack)
            {
                int packSelectionIndex = this.PlayerData.PreviewPackToShowIndex;
                int mappedPack = DataSheet.Settings.GetNumberInCommaSeparatedString("packpreview_order_by_id", packSelectionIndex);
                DataIAPPack pack = DataSheet.IAPPacks.GetById(mappedPack);
                packPreviewViewController.SetData(pack, "Promo Popup ( Coming from gameplay )");
                NavigationController.PushViewController(packPreviewViewController, true);
            }
    }

    public void PopToRootAndNavigateToOtherViewControllers()
    {
        NavigationController.PopToRootViewController(false);
        shouldNavigateToOtherViewcontrollers = true;
    }

    private void NavigateToOtherViewControllers(bool allowTransitionQueing = false)
    {
        bool startMainMenuTransition = false;
        if (allowTransitionQueing)
        {
            NavigationController.allowTransitionQueueing = true;
        }

        switch (PlayerData.navigateToToken)
        {
            case NavigateToType.Worldmap:
                NavigationController.PushViewController(levelSelectionViewController, true);
                break;

            case NavigateToType.Store:
                NavigationController.PushViewController(storeViewController, true);
                break;
            case NavigateToType.Select_Character:
                    selectionViewController.SetSelection(LevelSelectionType.Normal, SelectionType.Character);
                    NavigationController.PushViewController(selectionViewController, true);

                    if(timedPackView != null && timedPackView.IsShowing)
                    {
                        timedPackView.Hide();
                    }
                break;
            case NavigateToType.Select_Ride:
                selectionViewController.SetSelection(LevelSelectionType.Normal, SelectionType.Ride);
                NavigationController.PushViewController(selectionViewController, true);

                    if (timedPackView != null && timedPackView.IsShowing)
                    {
                        timedPackView.Hide();
                    }
                break;

            case NavigateToType.LevelCreator_TopRated:
                NavigationController.PushViewController(levelCreatorTopRatedViewController, true);
                break;
            case NavigateToType.LevelCreator_New:
                NavigationController.PushViewController(levelCreatorNewViewController, true);
                break;
            case NavigateToType.LevelCreator_Download:
                NavigationController.PushViewController(levelCreatorDownloadViewController, true);
                break;
            case NavigateToType.LevelCreator_Create:
                NavigationController.PushViewController(levelCreatorCreateViewController, true);
                break;
            case NavigateToType.Multiplayer_Select_Character:
                selectionViewController.SetSelection(LevelSelectionType.Endless, SelectionType.Character);
                NavigationController.PushViewController(selectionViewController, true);
                break;
            case NavigateToType.Multiplayer_Select_Ride:
                selectionViewController.SetSelection(LevelSelectionType.Endless, SelectionType.Ride);
                NavigationController.PushViewController(selectionViewController, true);
                break;
            case NavigateToType.Multiplayer_Lobby:
                NavigationController.PushViewController(multiplayerViewController, true);
                break;

            case NavigateToType.DailyChallenge:

                if (timedPackView != null && timedPackView.IsShowing)
                {
                    timedPackView.Hide();
                }
                NavigationController.PushViewController(dailyChallengeViewController, true);

                break;
           
            default:
                startMainMenuTransition = true;
                break;
        }
   
        PlayerData.navigateToToken = NavigateToType.None;

        switch (PlayerData.navigateToTokenTwo)
        {
            case NavigateToType.Select_Character:

                if (this.PlayerData.TryOuts.IsComingBackFromTryoutSession)
                {
                    this.PlayerData.TryOuts.IsComingBackFromTryoutSession = false;
                }
                selectionViewController.SetSelection(LevelSelectionType.Normal, SelectionType.Character);
                NavigationController.PushViewController(selectionViewController, true);

                if (timedPackView != null)
                {
                    timedPackView.Hide();
                }
                PlayerData.navigateToTokenTwo = NavigateToType.None;
                break;
            case NavigateToType.Select_Ride:

                if(this.PlayerData.TryOuts.IsComingBackFromTryoutSession)
                {
                    this.PlayerData.TryOuts.IsComingBackFromTryoutSession = false;
                }

                selectionViewController.SetSelection(LevelSelectionType.Normal, SelectionType.Ride);
                NavigationController.PushViewController(selectionViewController, true);

                if (timedPackView != null)
                {
                    timedPackView.Hide();
                }
                PlayerData.navigateToTokenTwo = NavigateToType.None;
                break;
            default:
                break;
        }



        if (allowTransitionQueing)
        {
            NavigationController.allowTransitionQueueing = false;
        }

        if(startMainMenuTransition)
        {
            StartTransitionIn();
            Parallax.Active = true;
        }

    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        UnityIAP.OnVIPSubscriptionUpdated += UpdateVIPButtonVisibility;

        UpdateTextValues();
        Parallax.Active = true;

        if (playerStatsViewController.IsShowingBackButton())
        {
            playerStatsViewController.HideBackButton();
        }

        UpdateUserValues();

        CheckMultiplayerButton();
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        if(shouldNavigateToOtherViewcontrollers)
        {
            NavigateToOtherViewControllers(true);
            shouldNavigateToOtherViewcontrollers = false;
            return;
        }

        CanShowDailyLogin = true;
        SetIgnoreInput(false);

        if (CanShowDailyLogin && !didCheckDailyLoginOnEnter)
        {
            CheckDailyLogin();
            didCheckDailyLoginOnEnter = true;
        }

        if (timedPackView != null && !timedPackView.IsShowing)
        {
            timedPackView.ShowButtons();
        }

        UpdateVIPButtonVisibility();

        UREvents.SetCurrentScreen("Main Menu");
    }

    private void UpdateTextValues()
    {
        if (textWatchToEarnRewardValue != null)
        {
            DataGeneral data = DataSheet.General.GetById("advertisement_watchvideo");
            if (data != null && cachedWatchToEarnRewardValue != (int)data.rewardData.diamondAmount)
            {
                textWatchToEarnRewardValue.text = data.rewardData.diamondAmount.ToString();
                cachedWatchToEarnRewardValue = (int)data.rewardData.diamondAmount;
            }
        }
    }

    public override void ViewWillDisappear(bool animated)
    {
        UnityIAP.OnVIPSubscriptionUpdated -= UpdateVIPButtonVisibility;

        if (!playerStatsViewController.IsShowingBackButton() && !TutorialManager.ShouldPlayTutorial)
        {
            playerStatsViewController.ShowBackButton();
        }

        CanShowDailyLogin = false;
        didCheckDailyLoginOnEnter = false;
        Parallax.Active = false;

        if (levelEditorTeaser != null && levelEditorTeaser.outEffects.Count > 0)
        {
            levelEditorTeaser.Hide();
        }

        base.ViewWillDisappear(animated);
    }
    #endregion

    private void UpdateUserValues()
	{
		bool isNewMissions = this.PlayerData.Achievements.completedNewAchievement;

		if (objectNewMissions != null)
		{
			objectNewMissions.SetActive(isNewMissions);
		}

		if (objectToGooglePlay != null && objectToGameCenter != null)
		{
#if UNITY_ANDROID && !UNITY_EDITOR
            objectToGooglePlay.SetActive(true);
            objectToGameCenter.SetActive(false);
#else
			objectToGooglePlay.SetActive(false);
			objectToGameCenter.SetActive(true);
#endif
		}

		UpdateVIPButtonVisibility();
        UpdateAdAvailability();
	}

    private void UpdateVIPButtonVisibility()
    {
        bool shouldShowVIPButton = !PlayerData.HasVIPSubscription &&
            DataSheet.Settings.GetBool("show_vip_button_in_mainmenu") &&
            Application.internetReachability != NetworkReachability.NotReachable;
        shouldShowVIPButton = false;    //This always has to be false because the option is supposed to be hidden.
        if (objectVIPButton != null)
        {
            objectVIPButton.SetActive(shouldShowVIPButton);
        }
    }

    private void OnEnable()
    {
        if (levelEditorTeaser != null && levelEditorTeaser.inEffects.Count > 0)
        {
            StartCoroutine(ShowTeaserDelayedRoutine());
        }
    }

    private IEnumerator ShowTeaserDelayedRoutine()
    {
        //Allow 1 frame for PlayerData to load, and not be null
        yield return null;

        while (PlayerData == null)
        {
            yield return null;
        }

        if (levelEditorTeaser != null)
        {
            levelEditorTeaser.Show();
        }
    }

    private void UpdateAdAvailability()
    {
        if (!shouldShowWatchAdForFreeDiamondsButton || PlayerData.purchasedAnyIAP || isAdAvailable)
        {
            return;
        }

        if (buttonWatchToEarn != null)
        {
            SpilAds.RequestAvailable(enumAdType.RewardVideo, (bool success) => {
                isAdAvailable = success;
                if (buttonWatchToEarn != null)
                {
                    buttonWatchToEarn.SetActive(isAdAvailable);
                }
            });
        }
    }

    private void CheckMultiplayerButton()
    {
        string amountString = DataSheet.Settings.Get("multiplayer_only_use_for_language_region");
        bool regionAllowsMultiplayer = false;
        if (string.IsNullOrEmpty(amountString))
        {
            regionAllowsMultiplayer = true;
        }
        else {
            regionAllowsMultiplayer = amountString.Contains(TSLocalization.Instance.CurrentLanguage.languageString);
        }

        int amountOfStarsNeeded = 10;
        string starString = DataSheet.Settings.Get("multiplayer_amount_of_stars_needed_to_unlock");
        if (!string.IsNullOrEmpty(starString))
        {
            int.TryParse(starString, out amountOfStarsNeeded);
        }
        int amountOfStarsHave = (int)PlayerData.LevelScores.GetTotalLevelStars();
        bool starsAreEnough = amountOfStarsHave >= amountOfStarsNeeded;

        objectButtonMultiplayerUnlocked.SetActive(regionAllowsMultiplayer ? starsAreEnough : false);
        objectButtonMultiplayerLocked.SetActive(!regionAllowsMultiplayer || !starsAreEnough);
        objectStarContainer.SetActive(regionAllowsMultiplayer);

        textStarAmountLocked.text = amountOfStarsHave.ToString() + " / " + starString;
        textStarAmountUnlocked.text = starString + " / " + starString;
    }

    #region Buttons function calls
    public void CheckDailyLogin()
    {
        if (TutorialManager.TutorialState != -1)
        {
            return;
        }

        if (!IsInTransition)
        {
            if(this.PlayerData.DailyLogins.IsANewLoginDay())
            {
                OnNewDay();
            }
            else
            {
                CheckForTeaseFacebookConnect();
            }
        }
    }

    private void OnNewDay()
    {
        this.PlayerData.HasSeenUserRateAppToday = false;
        this.PlayerData.HasUsedForcedTryoutToday = false;
        this.DataSheet.CooldownTimes.StartTimeLimitedOffers();
        RewardManager.Instance.Reward(RewardSource.DailyBonus, "Menu");
    }

	private void CheckForTeaseFacebookConnect()
	{
		string splashSceneName = "LaunchScene";
		Scene mainScene = SceneManager.GetSceneByName(splashSceneName);
		if (mainScene.isLoaded)
		{
			StartCoroutine(WaitForSplashScreenRoutine(ShowTeaseFacebookConnect));
		} else {
			ShowTeaseFacebookConnect();
		}
	}

	private void ShowTeaseFacebookConnect()
	{
		if (NavigationController.TopViewController != this)
		{
			return;
		}

        if (!string.IsNullOrEmpty(PlayerData.LoginToken))
        {
            return;
        }

#if UNITY_WEBGL
        return;
#endif

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

		if (!PlayerData.CooldownTimes.IsOnCooldown("facebook_tease"))
		{
			PlayerData.CooldownTimes.SetCooldownUtcNow("facebook_tease");
			PopupUtil.Show("FacebookConnectRewardPreview", true, () => {
                if(Application.internetReachability == NetworkReachability.NotReachable)
                {
                    PopupUtil.Show("error_nointernet");
                }
                else
                {
                SocialNetwork.LoginToNetwork(TSSocialNetwork.Facebook);
                }
			}, () => {//No thanks
			});
		}
	}

	private IEnumerator WaitForSplashScreenRoutine(Action callback)
	{
		string launchSceneName = "LaunchScene";
		Scene mainScene = SceneManager.GetSceneByName(launchSceneName);

		//Wait untill the splash scene is unloaded
		while (mainScene.isLoaded)
		{
			yield return CoroutineUtil.WaitForSecondsRealtime(0.1f);
		}

		if (callback != null)
		{
			callback();
		}
	}

	private void SetIgnoreInput(bool shouldIgnoreInput)
	{
        if (objectInputblockOverlay != null && objectInputblockOverlay.activeSelf != shouldIgnoreInput)
        {
            objectInputblockOverlay.SetActive(shouldIgnoreInput);
        }

        currentCooldownIgnoreInput = shouldIgnoreInput ? COOLDOWN_IGNORE_INPUT : 0.0f;

        ignoreButtons = shouldIgnoreInput;
    }

    private void Update()
    {
        if (ignoreButtons)
        {
            if (currentCooldownIgnoreInput > 0.0f)
            {
                currentCooldownIgnoreInput -= Time.unscaledDeltaTime;
            }
            else {
                SetIgnoreInput(false);
            }
        }
    }

    public void OnCharacterSelectButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

        selectionViewController.SetSelection(LevelSelectionType.None, SelectionType.Character);
		NavigationController.PushViewController(selectionViewController, true);

        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }


    public void OnRideSelectButtonClick()
    {
        if (ignoreButtons)
        {
            return;
        }

        selectionViewController.SetSelection(LevelSelectionType.None, SelectionType.Ride);
        NavigationController.PushViewController(selectionViewController, true);

        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

    public void OnVIPButtonClick()
    {
        if (ignoreButtons)
        {
            return;
        }
        PopupUtil.Show("PopupVIPSubscription", true, () => {
            UpdateUserValues();

            if(timedPackView != null && !timedPackView.IsShowing)
            {
                timedPackView.ShowButtons();
            }
        });

        if(timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

    public void OnPlayButtonClick()
    {
        Debug.Log("Play button was clicked");
        if (ignoreButtons)
        {
            return;
        }

        NavigationController.PushViewController(levelSelectionViewController, true);
    }

    public void OnOpenLevelCreatorButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		NavigationController.PushViewController(levelCreatorCreateViewController, true);
        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

	public void OnDailyChallengeModeButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		if (dailyChallengeViewController == null)
		{
			return;
		}

		NavigationController.PushViewController(dailyChallengeViewController, true);

        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

	public void OnMultiplayerModeButtonClick()
    {
        if (ignoreButtons)
        {
            return;
        }

		NavigationController.PushViewController(multiplayerViewController, true);

        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

    public void OnSettingsButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		NavigationController.PushViewController(settingsViewController, true);

        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

    public void OnSocialButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		SetIgnoreInput(true);
		if (!Social.localUser.authenticated)
		{
			SocialAuth.Instance.Authenticate(true, (bool authSuccess) => {
				AchievementUtil.LoadAchievements(false, (bool loadSuccess) => {
					Social.ShowAchievementsUI();
					SetIgnoreInput(false);
				});
			});
		} else {
			Social.ShowAchievementsUI();
			SetIgnoreInput(false);
		}
	}

	public void OnMoreAppsButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		SetIgnoreInput(true);
		SpilAds.Show(enumAdType.MoreApps, (bool ok) => {
			SetIgnoreInput(false);
		});
	}

	public void OnMissionsButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		NavigationController.PushViewController(missionsViewController, true);
        if (timedPackView != null)
        {
            timedPackView.Hide();
        }
    }

	public void OnWatchVideoButtonClick()
    {
        if (ignoreButtons)
        {
            return;
        }

        SetIgnoreInput(true);

        if (isAdAvailable)
        {
            UREvents.TrackShowVideoAdEvent("Diamonds Button ( Main Menu Screen )");
            SpilAds.Show(enumAdType.RewardVideo, OnWatchedVideoAd);
        }

        if (buttonWatchToEarn != null)
        {
            buttonWatchToEarn.SetActive(false);
        }
    }

    private void OnWatchedVideoAd(bool success)
    {
        if (success)
        {
            RewardManager.Instance.Reward(RewardSource.Video, "Menu", "ad_watchToEarn_MainMenu");
            isAdAvailable = false;
        }

        SetIgnoreInput(false);

        UpdateUserValues();
    }
    #endregion

    void OnApplicationFocus(bool isFocused)
	{
		if (isFocused)
		{
			SetIgnoreInput(false);

			if (!IsInTransition)
			{
				CheckDailyLogin();
			}
            UpdateVIPButtonVisibility();

            if (!shouldShowWatchAdForFreeDiamondsButton)
            {
                return;
            }

            if (isAdAvailable || PlayerData.purchasedAnyIAP)
            {
                return;
            }

            StartCoroutine(ReFocusAdAvailable());

        }
    }

    public override void Back()
    {
        if (ignoreButtons)
        {
            return;
        }

        if (TutorialManager.TutorialState == -1)
        {
            Application.Quit();
        }
    }

    private IEnumerator ReFocusAdAvailable()
    {
        yield return CoroutineUtil.WaitForSecondsRealtime(0.5f);
        UpdateAdAvailability();
    }
}
