/*
 * Main daily challenge screen. On appearing it starts the daily challenge mode, selects the
 * highest unlocked league and fills the league table, prizes, yesterday's winners, tabs and
 * header. UpdateValues chooses between a notification panel (shown when the league is locked, or
 * when a lower league has not been played today) and the race button. Update polls the controller
 * every frame to swap the loading button and the tries counter, and to show the time left until
 * the server's midnight. Races go through matchmaking or a ghost download behind a cancellable
 * popup, then insert the endless track and push the selection screen; observing a ghost starts the
 * observer directly.
 */
using UnityEngine;
using TSGUI;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using ExtensionMethods;

/// <summary>
/// Pairs an active and an inactive object for one league. Tabs toggle both objects, while league
/// icons use only ActiveTab.
/// </summary>
[Serializable]
public class LeagueTabObject
{
    public GameObject ActiveTab;
    public GameObject InactiveTab;
    public DailyChallengeLeague League;

}


public partial class DailyChallengeViewController : TSViewController
{

    /// <summary>
    /// One slot per rank among yesterday's winners; the slot index is the rank minus one.
    /// </summary>
    [Serializable]
    public class YesterdayTopPlayerEntry
    {
        public GameObject parentObj;
        public GameObject playerlevelParentObj;
        public Text playerName;
        public Text playerLevel;
    }

    [Header("Internal elements")]
    [SerializeField]
    private DailyChallengeTableViewHandler dailychallengeTableviewHandler;

    [Header("Text")]
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text timeleftText;
    [SerializeField]
    private DailyPrizeObject firstprize;
    [SerializeField]
    private DailyPrizeObject secondprize;
    [SerializeField]
    private DailyPrizeObject thirdprize;
    [SerializeField]
    private Text leagueIsLowerText;
    [SerializeField]
    private Text requiredLevelForLeagueText;
    [SerializeField]
    private Text playerLevelText;

    [SerializeField]
    private Text raceTriesAmountLeftText;


    [Header("Images & Sprites")]
    [SerializeField]
    private Image headerImageObject;
    [SerializeField]
    private Sprite bronzeHeaderSprite;
    [SerializeField]
    private Sprite silverHeaderSprite;
    [SerializeField]
    private Sprite goldHeaderSprite;

    [Header("GameObject")]
    [SerializeField]
    private GameObject timeleftParentObject;

    [SerializeField]
    private Button loadingButton;
    [SerializeField]
    private GameObject raceButtonParentObject;
    [SerializeField]
    private GameObject notificationContainerObject;
    [SerializeField]
    private GameObject raceNumberOfTriesParentObj;
    [SerializeField]
    private GameObject previousWinnersParentObj;

    [Header("External Elements.")]
    [SerializeField]
    private SelectionViewController selectionViewController;
    [SerializeField]
    private DailyChallengeRewardsPopupViewController dailychallengeRewardViewController;
    [SerializeField]
    private IAPInstantBuyCurrencyPopupView instantBuyDiamondPopupView;
    [SerializeField]
    private PopupReplayViewController nostatsReplayPopupViewController;
    [SerializeField]
    private PopupReplayViewController replayPopupViewController;

    [Header("List")]
    [SerializeField]
    private List<LeagueTabObject> leagueTabs = new List<LeagueTabObject>();

    [SerializeField]
    private List<LeagueTabObject> leagueIcons = new List<LeagueTabObject>();

    [SerializeField]
    private List<YesterdayTopPlayerEntry> yesterdayTopPlayers = new List<YesterdayTopPlayerEntry>();

    /// <summary>
    /// Last server time shown by the timer; the label is rewritten only when the controller's value
    /// differs from it.
    /// </summary>
    private DateTime lastServerTime = DateTime.Now;

    /// <summary>
    /// Set to Back on the first appearance and handed to the player stats screen; it is removed
    /// there on disappear only if that screen still holds this same delegate.
    /// </summary>
    private System.Action externalBackButtonAction = null;
    /// <summary>
    /// Diamond cost of a race; it stays -1 until Awake reads it from the settings sheet.
    /// </summary>
    private int raceDiamondPrice = -1;
    /// <summary>
    /// Set when a replay popup is pushed, so the disappear and reappear around that popup keep the
    /// league list open instead of closing and rebuilding it.
    /// </summary>
    private bool hasOpenedReplayPopup = false;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private DailyChallengeController DailyChallengeController { get { return Singleton<DailyChallengeController>.Instance; } }
    private GameController GameController { get { return Singleton<GameController>.Instance; } }

    /// <summary>
    /// One day, used to turn the server's time of day into the seconds left until midnight.
    /// </summary>
    private static TimeSpan dayTimeSpan = new TimeSpan(1, 0, 0, 0);
    /// <summary>
    /// A default DateTime marks a server time that has not been received yet.
    /// </summary>
    private static DateTime defaultDateTime = default(DateTime);
    private void Awake()
    {
        raceDiamondPrice = DataSheet.Settings.GetInt("dailychallenge_race_diamonds");

		if (dailychallengeTableviewHandler != null)
		{
            // Each row's download-ghost button leads into the replay popup flow.
            dailychallengeTableviewHandler.OnClickedDownloadGhostButton = OnClickedShowReplayPopup;
		}
    }

    private void OnEnable()
    {

        if (timeleftParentObject != null)
        {
            // The timer is hidden every time the object is enabled, until UpdateTimerValue gets a
            // server time.
            timeleftParentObject.SetActive(false);
        }
    }

    private void OpenMatchList()
    {
        dailychallengeTableviewHandler.gameObject.SetActive(true);
        DailyChallengeLeague previousLeague = DataSheet.DailyChallengeLeagues.GetHighestUnlockedLeague();
        // Forcing the update refreshes the screen even when the highest unlocked league is already
        // selected and SetLeague reports no change.
        ClickedLeagueTab(previousLeague, true);
    }

    private void CloseMatchList()
    {
        dailychallengeTableviewHandler.gameObject.SetActive(false);
    }

    private void UpdateTop3Players()
    {
        DailyChallengeLeague currentLeague = DailyChallengeController.League;
        var playerList = DailyChallengeController.YesterdaysTopPlayerList;

        // Winners are matched by league name string, so only entries whose leagueName equals this
        // string are shown.
        string currentLeagueString = DataDailyChallengeLeaguesModel.GetLeagueString(currentLeague);
        // An empty list returns before any slot is touched, leaving the slots and the winners
        // panel as they were.
        if (playerList.Count < 1)
        {
            return;
        }

        if (previousWinnersParentObj != null)
        {
            previousWinnersParentObj.SetActive(true);
        }

        int i;
        //Hide all less..
        for (i = 0; i < yesterdayTopPlayers.Count; i++)
        {
            YesterdayTopPlayerEntry topPlayerEntry = yesterdayTopPlayers[i];
            topPlayerEntry.parentObj.SetActive(false);
        }

        int numberOfShownTopPlayers = 0;
        for (i = 0; i < playerList.Count; i++)
        {
            TopPlayerData topPlayerData = playerList[i];
            if (topPlayerData == null)
            {
                continue;
            }

            if (topPlayerData.leagueName != currentLeagueString)
            {
                continue;
            }

            // Rank 1 maps to slot 0. Ranks with no slot, such as rank 4 when there are three
            // slots, are skipped.
            int entryIndex = topPlayerData.rank - 1;

            if (!yesterdayTopPlayers.IsInRange(entryIndex))
            {
                continue;
            }

            YesterdayTopPlayerEntry topPlayer = yesterdayTopPlayers[entryIndex];
            topPlayer.parentObj.SetActive(true);
            string nameToUse = topPlayerData.name;
            numberOfShownTopPlayers++;

            // A level of -1 hides the level badge instead of showing a number.
            if (topPlayerData.playerLevel != -1)
            {
                topPlayer.playerLevel.text = topPlayerData.playerLevel.ToString();
                topPlayer.playerlevelParentObj.SetActive(true);
            }
            else
            {
                topPlayer.playerlevelParentObj.SetActive(false);
            }

            // Names longer than 15 characters keep their first 10 and gain "..", so a 20-character
            // name becomes 12 characters. A 15-character name stays whole.
            if (nameToUse.Length > 15)
            {
                nameToUse = nameToUse.Remove(10);
                nameToUse += "..";
            }
            topPlayer.playerName.text = nameToUse;
        }
        // The panel stays visible only if at least one winner matched the league and had a slot.
        if (previousWinnersParentObj != null)
        {
            previousWinnersParentObj.SetActive(numberOfShownTopPlayers > 0);
        }
    }

    /// <summary>
    /// Refreshes everything that depends on the selected league: prizes, winners, tickets, tabs,
    /// title, header image, and the choice between the notification panel and the race button. It
    /// runs on a league change, as the table reload callback, and after diamonds are paid.
    /// </summary>
    private void UpdateValues()
    {
        if (firstprize != null)
        {
            DataReward firstprizereward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(1, DailyChallengeController.League);
            firstprize.SetHeaderPrize(firstprizereward);
        }

        if (secondprize != null)
        {
            DataReward secondprizereward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(2, DailyChallengeController.League);
            secondprize.SetHeaderPrize(secondprizereward);
        }


        if (thirdprize != null)
        {
            DataReward thirdprizereward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(3, DailyChallengeController.League);
            thirdprize.SetHeaderPrize(thirdprizereward);
        }

        UpdateTop3Players();

        if (raceTriesAmountLeftText != null)
        {
            // The remaining race tries shown are the player's ticket count.
            raceTriesAmountLeftText.text = PlayerData.Currencies.currencyData.ticketAmount.ToString();
        }


        int i;
        for (i = 0; i < leagueTabs.Count; i++)
        {
            LeagueTabObject leagueTabObject = leagueTabs[i];
            if (leagueTabObject == null)
            {
                continue;
            }

            // Only the tab for the selected league shows its active object; every other tab shows
            // its inactive one.
            if (leagueTabObject.League == DailyChallengeController.League)
            {
                leagueTabObject.ActiveTab.SetActive(true);
                leagueTabObject.InactiveTab.SetActive(false);
            }
            else
            {
                leagueTabObject.ActiveTab.SetActive(false);
                leagueTabObject.InactiveTab.SetActive(true);
            }
        }

        bool currentLeagueIsUnlocked = DataSheet.DailyChallengeLeagues.LeagueIsUnlockedForCurrentLevel(DailyChallengeController.League);
        DailyChallengeLeague currentLeague = DailyChallengeController.League;
        // Highest league the player's level unlocks; it is compared with the selected league to
        // detect a lower-league choice.
        DailyChallengeLeague previousLeague = DataSheet.DailyChallengeLeagues.GetHighestUnlockedLeague();
        string leagueStringToProcess = DataDailyChallengeLeaguesModel.GetLeagueString(currentLeague);
        string currentLeagueLocalization = TSLocalization.GetTranslation(DataSheet.DailyChallengeLeagues.GetLocalizationStringForLeague(currentLeague));
        if (titleText != null)
        {
            titleText.text = currentLeagueLocalization;
        }

        if (headerImageObject != null)
        {
            // Diamond, and any league not listed, reuse the bronze sprite.
            switch (currentLeague)
            {
                case DailyChallengeLeague.Bronze:
                    headerImageObject.sprite = bronzeHeaderSprite;
                    break;
                case DailyChallengeLeague.Silver:
                    headerImageObject.sprite = silverHeaderSprite;
                    break;
                case DailyChallengeLeague.Gold:
                    headerImageObject.sprite = goldHeaderSprite;
                    break;
                case DailyChallengeLeague.Diamond:
                    headerImageObject.sprite = bronzeHeaderSprite;
                    break;
                default:
                    headerImageObject.sprite = bronzeHeaderSprite;
                    break;
            }
        }

        // Notification condition
        // Show this notification if the current league is NOT Unlocked for the current player level OR this user has earlier/on a league that this user have NOT played this day.
        bool showNotification = !currentLeagueIsUnlocked || ((previousLeague != currentLeague) && (!PlayerData.PreviousDailyChallengeLeaguesRanksUnlockedToday.Contains(leagueStringToProcess)));

        if (notificationContainerObject != null)
        {
            notificationContainerObject.SetActive(showNotification);

            // An unlocked selection highlights the highest unlocked league, while a locked one
            // highlights the selected league itself.
            DailyChallengeLeague notificationLeagueToHighlight = currentLeagueIsUnlocked ? previousLeague : currentLeague;


            if (showNotification)
            {
                for (i = 0; i < leagueIcons.Count; i++)
                {
                    LeagueTabObject leagueTabObject = leagueIcons[i];
                    if (leagueTabObject == null || leagueTabObject.ActiveTab == null)
                    {
                        continue;
                    }

                    bool leagueShouldBeActive = leagueTabObject.League == notificationLeagueToHighlight;
                    leagueTabObject.ActiveTab.SetActive(leagueShouldBeActive);
                }


                // Set player level.
                if (playerLevelText != null)
                {
                    // The player's level is written first and is overwritten below by the required
                    // level when the league is locked.
                    playerLevelText.text = PlayerData.Experience.PlayerLevel.ToString();
                }

                // Required Level text
                if (requiredLevelForLeagueText != null)
                {
                    requiredLevelForLeagueText.gameObject.SetActive(!currentLeagueIsUnlocked);

                    if (requiredLevelForLeagueText.gameObject.activeSelf)
                    {
                        // Example: if the league needs level 20, the requirement text is formatted
                        // with 20 and the level label also reads 20.
                        int leagueRequiredLevel = DataSheet.DailyChallengeLeagues.GetLevelRequiredForLeague(DailyChallengeController.League);
                        requiredLevelForLeagueText.text = string.Format(TSLocalization.GetTranslation("league_requirement"), leagueRequiredLevel);

                        // If the league is Unlocked for the player level, then set to the current level, otherwise the requirement.
                        if (playerLevelText != null)
                        {
                            playerLevelText.text = leagueRequiredLevel.ToString();
                        }
                    }
                }

                // Display text if the player have available lower leagues.
                if (leagueIsLowerText != null)
                {
                    // Only show this if the current league player is trying to set, is Unlocked for the player's level
                    if (currentLeagueIsUnlocked)
                    {
                        // Only show this lower league is available. AND only IF the players current league is not the same as their highest unlocked.
                        leagueIsLowerText.gameObject.SetActive(previousLeague != currentLeague);


                        // The lower-league text inserts the translated name of the highest
                        // unlocked league into the "league_unlocked" format.
                        if (leagueIsLowerText.gameObject.activeSelf)
                        {
                            string localizationString = DataSheet.DailyChallengeLeagues.GetLocalizationStringForLeague(previousLeague);
                            leagueIsLowerText.text = string.Format(TSLocalization.GetTranslation("league_unlocked"), TSLocalization.GetTranslation(localizationString));
                        }
                    }
                }
            }
        }

        if (raceButtonParentObject != null)
        {
            // The race button and the notification are mutually exclusive. The button shows only
            // when no notification applies, even if the notification container is unassigned.
            raceButtonParentObject.SetActive(!showNotification);
        }
    }

	private void OpenAppStoreAndGoBack() {
		RateAppView.OpenAppStore ();
        Back();
    }

    private void Update()
    {
        // Runs every frame, but SetActive is called only when the visible state differs, so the
        // objects are not toggled on each frame.
        bool useLoadingButton = DailyChallengeController.DailyChallengeState == DailyChallengeState.LoadingRace;

        if (loadingButton != null && loadingButton.gameObject.activeSelf != useLoadingButton)
        {
            loadingButton.gameObject.SetActive(useLoadingButton);
        }

        // This handles player wins showing while race is prepping
        if (raceNumberOfTriesParentObj != null && raceNumberOfTriesParentObj.gameObject.activeSelf != !useLoadingButton)
        {
            raceNumberOfTriesParentObj.gameObject.SetActive(!useLoadingButton);
        }

        if (timeleftText != null)
        {
            UpdateTimerValue();
        }
    }

    private void UpdateTimerValue()
    {
        if (timeleftText == null)
        {
            return;
        }

        // Nothing is shown until the controller has a real server time.
        if (DailyChallengeController.ServerTime == defaultDateTime)
        {
            return;
        }

        // A server time equal to the last one means the label is already current.
        if (lastServerTime == DailyChallengeController.ServerTime)
        {
            return;
        }

        if (timeleftParentObject != null && !timeleftParentObject.activeSelf)
        {
            timeleftParentObject.SetActive(true);
        }

        lastServerTime = DailyChallengeController.ServerTime;
        // Example: a server time of 18:30:00 gives 24 h minus 18.5 h, which is 19800 seconds,
        // passed to the HH:MM:SS formatter.
        float remainingTime = (float)(dayTimeSpan - lastServerTime.TimeOfDay).TotalSeconds;
        timeleftText.text = TimeToStringUtil.SecondsToStringHHMMSS(remainingTime);
    }

    /// <summary>
    /// Starts the daily challenge mode (today's races, the server clock, yesterday's rank rewards)
    /// and opens the league list, which stays open while the replay popup was on top.
    /// </summary>
    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        DailyChallengeController.InitializeDailyChallengeMode();

        if (externalBackButtonAction == null)
        {
            externalBackButtonAction = Back;
        }
        // Registers this screen's back action with the player stats screen on every appearance.
        PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;

        if (!hasOpenedReplayPopup)
        {
            OpenMatchList();
        }
        // The flag is consumed on the first reappearance, so later appearances rebuild the list
        // again.
        hasOpenedReplayPopup = false;
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Cleared only if it is still this screen's action, so an action set by another screen
        // stays in place.
        if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
        {
            PlayerStatsViewController.CurrentBackAction = null;
        }
        if (!hasOpenedReplayPopup)
        {
            CloseMatchList();
        }
        base.ViewWillDisappear(animated);
    }

    private void StartDailyChallengeRace()
    {
        // The endless track is inserted before the selection screen is pushed with the daily
        // challenge ride selection.
        DailyChallengeController.InsertEndlessTrackForSelectedDailyChallengeRace();
        selectionViewController.SetSelection(LevelSelectionType.DailyChallenge, SelectionType.Ride);
        NavigationController.PushViewController(selectionViewController, animated: true);
    }

    private void ClickedLeagueTab(DailyChallengeLeague league, bool forceUpdateValues = false)
    {
        // A false result from SetLeague stops here unless the update is forced, so nothing is
        // refreshed or reloaded.
        bool didUpdateLeague = DailyChallengeController.SetLeague(league);
        if (!didUpdateLeague && !forceUpdateValues)
        {
            return;
        }

        UpdateValues();
		// UpdateValues runs now and is also passed to ReloadData as its callback.
		dailychallengeTableviewHandler.ReloadData(UpdateValues);
    }

    public void OnClickedSilverLeague()
    {
        ClickedLeagueTab(DailyChallengeLeague.Silver);
    }

    public void OnClickedGoldLeague()
    {
        ClickedLeagueTab(DailyChallengeLeague.Gold);
    }

    public void OnClickedBronzeLeague()
    {
        ClickedLeagueTab(DailyChallengeLeague.Bronze);
    }

    public void OnClickedRaceButton()
    {
        // Cancelling the downloading popup stops the matchmaking search.
        PopupUtil.Show("downloading_match_with_x", true, () =>
        {
            DailyChallengeController.StopMatchMakingSearch();
        });

        DailyChallengeController.StartMatchmakingSearch(OnMatchmakingSearchCompleted);
    }

    /// <summary>
    /// The matchmaking answer: an empty code means a rival and their ghost were found and the race
    /// starts; "no_internet" shows the no-internet popup, any other code the failed-download one.
    /// </summary>
    private void OnMatchmakingSearchCompleted(string errorCode)
    {
        // The downloading popup is closed before either outcome is handled.
        PopupUtil.Hide("downloading_match_with_x", true, PopupActionType.Close);

        if (string.IsNullOrEmpty(errorCode))
        {
            StartDailyChallengeRace();
            return;
        }

        if (GameController.debugMessagesActive)
        {
            Debug.LogError("Daily challenge matchmaking failed: " + errorCode);
        }

        PopupUtil.Show(errorCode == "no_internet" ? "error_nointernet" : "failed_download_ghost", true);
    }

    public void OnClickedRaceForDiamondsButton()
    {
        // The price is charged as a negative diamond change. A false result starts no race, and
        // offers the diamond purchase popup for the same price when that popup is assigned.
        if (!PlayerData.Currencies.AddDiamonds(-raceDiamondPrice, "Start Daily Challenge Race", "DailyChallenge"))
        {
            if (instantBuyDiamondPopupView != null)
            {
                instantBuyDiamondPopupView.ShowBuyDiamondsPopup(raceDiamondPrice);
            }
            return;
        }

        // The screen is refreshed after the charge, then the normal matchmaking race flow runs.
        UpdateValues();
        OnClickedRaceButton();
    }

    public void OnClickedPrizesInfoButton()
    {
        if (dailychallengeRewardViewController == null)
        {
            return;
        }

        NavigationController.PushViewController(dailychallengeRewardViewController, animated: true);
    }

    public void OnClickedShowReplayPopup(DailyChallengeCellData cellData)
    {
        if (replayPopupViewController == null)
        {
            return;
        }

        // The row's player is selected in the controller before either popup opens, and the flag
        // keeps the league list open behind the popup.
        DailyChallengeController.SelectNewPlayer(cellData.UserId, cellData.Name, cellData.CharacterIdentifier, cellData.RideIdentifier, cellData.Score, cellData.IsFacebookUser, cellData.AnteAmount);
        hasOpenedReplayPopup = true;

        // A zero stat balance uses the no-stats popup, which receives the callbacks but no stat
        // data.
        if (cellData.StatBalance == 0)
        {
            // Each callback acts only on a true argument; a false argument has no effect.
            nostatsReplayPopupViewController.SetButtonCallbacks(
                didClickWillRace =>
                {
                    if (didClickWillRace)
                    {
                        OnClickedRaceAgainstGhost(cellData);
                    }
                },
                didClickWillObserve =>
                {
                    if (didClickWillObserve)
                    {
                        OnClickedObserveGhost(cellData);
                    }
                });
            NavigationController.PushViewController(nostatsReplayPopupViewController, animated: true);
            return;
        }

        replayPopupViewController.SetStatData(cellData);
        replayPopupViewController.SetButtonCallbacks(
            didClickWillRace =>
            {
                if (didClickWillRace)
                {
                    OnClickedRaceAgainstGhost(cellData);
                }
            },
            didClickWillObserve =>
            {
                if (didClickWillObserve)
                {
                    OnClickedObserveGhost(cellData);
                }
            });

        NavigationController.PushViewController(replayPopupViewController, animated: true);
    }

    private void OnClickedRaceAgainstGhost(DailyChallengeCellData userCellData)
    {
        // Show downloading indicator and wait to recive callback from DailyChallengeController
        PopupUtil.Show("downloading_match_with_x", true, () =>
        {
            // Cancelling the popup stops the ghost download.
            DailyChallengeController.StopGetGhostForUser();
        });
        DailyChallengeController.StartGetGhostForUser(userCellData, ghostData =>
        {

            // Remove downloading indicator
            PopupUtil.Hide("downloading_match_with_x", true, PopupActionType.Close);

            // A null ghost shows the failed-download popup; otherwise the race starts the same way
            // as a matchmade one.
            if (ghostData == null)
            {
                PopupUtil.Show("failed_download_ghost", true);
                if (GameController.debugMessagesActive)
                {
                    Debug.LogError("Error occured when downloading ghost data!");
                }
            }
            else
            {
                StartDailyChallengeRace();
            }
        });
    }

    private void OnClickedObserveGhost(DailyChallengeCellData userCellData)
    {

        // Show downloading indicator and wait to recive callback from DailyChallengeController
        PopupUtil.Show("downloading_match_with_x", true, () =>
        {
            DailyChallengeController.StopGetGhostForUser();
        });

        DailyChallengeController.StartGetGhostForUser(userCellData, ghostData =>
        {
            // Remove downloading indicator
            PopupUtil.Hide("downloading_match_with_x", true, PopupActionType.Close);
            if (ghostData == null)
            {
                PopupUtil.Show("failed_download_ghost", true);
                if (GameController.debugMessagesActive)
                {
                    Debug.LogError("Error occured when downloading ghost data!");
                }
            }
            else
            {
                //Observe the user
                DailyChallengeController.InsertEndlessTrackForSelectedDailyChallengeRace();
                GameController.StartObserverWithGameMode(GameMode.DailyChallenge);
            }

        });
    }
}
