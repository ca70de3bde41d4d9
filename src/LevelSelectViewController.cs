/*
 * Drives the level popup shown over the world map. For the selected level it fills in the required
 * player level, ticket cost, best time, stars, diamond state, the player's and the recommended
 * ride images, and a five-row leaderboard. When armed by SetValuesEarlyUnlockScreen it shows an
 * early-unlock panel; otherwise ViewWillAppear goes straight Back. Leaderboard rows come from a
 * per-level cache reused for ten seconds before LeaderboardController is asked again, and results
 * pass through OnLeaderboardRetrieved into OnScoreGroupSelectionChanged. A shared ignoreButtons
 * flag drops repeat taps, and isGoingBack tells ViewWillDisappear whether to hide the world map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelSelectViewController : TSGUI.TSViewController
{
	#region unity editor

	/// <summary>
	/// Pushed when the start button is tapped, after being set to a normal-level ride selection.
	/// </summary>
	[UnityEngine.SerializeField]
	SelectionViewController selectionViewController;

	#endregion

	#region trackedEarlyUnlockOptions

	/// <summary>
	/// Activated by ShowEarlyUnlockScreen; SetValuesEarlyUnlockScreen hands it the ad state, the
	/// world id and the watched-ad callback.
	/// </summary>
	[UnityEngine.SerializeField]
	private EarlyUnlockNextLevelViewPanel earlyunlockPanel;

	#endregion

	#region fields

	/// <summary>
	/// Data Structure, that contains the LevelSelectViewPanel and other GameObejcts that needs to be updated.
	/// </summary>
	private LevelSelectViewPanel currentPanel;

	/// <summary>
	/// Current Players FB and world Rankings.
	/// </summary>
	private List<ScoreRankResponse> friendRankings
		= new List<ScoreRankResponse>(){new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse()};
	/// <summary>
	/// Both lists start with five empty entries, so the Count &gt;= 5 checks in
	/// OnScoreGroupSelectionChanged pass before any data arrives. OnLeaderboardRetrieved replaces
	/// worldRankings with the fetched list as a whole.
	/// </summary>
	private List<ScoreRankResponse> worldRankings 
		= new List<ScoreRankResponse>(){new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse()};

	/// <summary>
	/// Tickets required to play the selected level.
	/// </summary>
	private ObscuredInt ticketsToPlay = new ObscuredInt(0);

	/// <summary>
	/// Ignore button instantly after pressed.
	/// </summary>
	private bool ignoreButtons;

	/// <summary>
	/// Should we show the early unlock screen..
	/// </summary>
	private bool needToShowEarlyUnlockScreen = true;

	/// <summary>
	/// Seconds a cached leaderboard stays fresh, measured against Time.time in UpdateScores. A
	/// cache stored at Time.time 100 is reused until just before 110.
	/// </summary>
	private const int scoreRefreshTime = 10;

	#endregion

	#region private popup data struct
	/// <summary>
	/// One leaderboard result per level, stamped with Time.time when stored. OnLeaderboardRetrieved
	/// keeps at most one entry per level id by removing the old entry before adding the new one.
	/// </summary>
	private class ScoreCache
	{
		public int levelId;
		public List<ScoreRankResponse> rankings;
		public float timestamp;

		/// <summary>
		/// A null rankings list becomes an empty list, so readers of rankings get a list rather
		/// than null.
		/// </summary>
		public ScoreCache(int levelId, List<ScoreRankResponse> rankings, float timestamp)
		{
			if (rankings == null)
			{
				rankings = new List<ScoreRankResponse>();
			}

			this.levelId = levelId;
			this.rankings = rankings;
			this.timestamp = timestamp;
		}
	}
	#endregion

	#region private var

	/// <summary>
	/// Grows by one entry per distinct level fetched. Entries are replaced on refetch but not
	/// removed when they expire.
	/// </summary>
	private List<ScoreCache> scoreCaches = new List<ScoreCache>();

	#endregion

	#region properties
	private SocialNetworkWrapper SocialNetwork
	{
		get
		{
			return Singleton<SocialNetworkWrapper>.Instance;
		}
	}

	private PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}

	private ParsedDataSheet DataSheet
	{
		get
		{
			return GameController.DataSheet;
		}
	}

	/// <summary>
	/// Set by Back and OnRideSelectButtonClicked so that ViewWillDisappear leaves the world map
	/// visible; cleared on every ViewWillAppear.
	/// </summary>
	private bool isGoingBack = false;
	#endregion

	#region public override methods

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		if (currentPanel != null)
		{
			// Detaches the score selector handler before the view is reused, so a leftover
			// subscription cannot call OnScoreGroupSelectionChanged.
			currentPanel.buttonGroupScoreSelection.OnOptionSelected -= OnScoreGroupSelectionChanged;
		}

		isGoingBack = false;
		
		// When the early-unlock flag is set the panel is activated; otherwise the popup has
		// nothing to show and navigates straight back.
		if (needToShowEarlyUnlockScreen)
		{
			ShowEarlyUnlockScreen();
		}
		else
		{
			Back();
		}
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		// Buttons are re-enabled only once the appear transition has finished, so taps during the
		// animation are dropped.
		ignoreButtons = false;

	}

	public override void ViewWillDisappear(bool animated)
	{
		if (currentPanel != null)
		{
			currentPanel.buttonGroupScoreSelection.OnOptionSelected -= OnScoreGroupSelectionChanged;
		}

		// At tutorial state 8, step_8 is hidden so it does not stay on screen after this view
		// leaves.
		if (TutorialManager.TutorialState == 8)
		{
			TutorialManager.Instance.HideStep("step_8");
		}

		// Leaving through Back or the ride button keeps the world map shown; any other exit hides
		// it.
		if (!isGoingBack)
		{
			Singleton<GameController>.Instance.HideWorldmapView();
		}

		base.ViewWillDisappear(animated);
	}

	/// <summary>
	/// Must run before this controller is pushed, so that ViewWillAppear finds the flag set and
	/// activates the panel.
	/// </summary>
	public void SetValuesEarlyUnlockScreen(bool isAdAvailable, int worldId, System.Action onHasWatchedAd)
	{
		needToShowEarlyUnlockScreen = true;
		earlyunlockPanel.SetValues(isAdAvailable, worldId, onHasWatchedAd);
	}

	private void ShowEarlyUnlockScreen()
	{
		earlyunlockPanel.gameObject.SetActive(needToShowEarlyUnlockScreen);
	}

	/// <see cref="MonoBehaviour" />
	private void OnEnable()
	{
		// OnDisable removes this handler, but first checks that the GameController instance still
		// exists.
		Singleton<GameController>.Instance.onSkinShouldReload += OnSkinShouldReload;
	}

	/// <see cref="MonoBehaviour" />
	private void OnDisable()
	{
		if (Singleton<GameController>.Instance != null)
		{
			Singleton<GameController>.Instance.onSkinShouldReload -= OnSkinShouldReload;
		}
	}

	/// <summary>
	/// Callback for when a skin should reload.
	/// </summary>
	private void OnSkinShouldReload()
	{
		// Back is skipped when this controller is not on a navigation stack.
		if (NavigationController != null)
		{
			// when the skin is reloaded, go back to this level select for the skin test scene again
			Back();
		}
	}

	/// <summary>
	/// Updates the values based on the current selected level.
	/// </summary>
	private void UpdateValues()
	{
		// Returns early if the panel or the game data is missing, leaving every label as it was.
		if (currentPanel == null || PlayerData == null || DataSheet == null)
		{
			return;
		}

		// A non-empty login token counts as logged in. The login prompt overlay shows only when
		// logged out, and the rankings container stays hidden until OnLeaderboardRetrieved turns
		// it on.
		bool loggedInWithNetwork = !string.IsNullOrEmpty(PlayerData.LoginToken);

		if (currentPanel.objectFacebookOverRankingsContainer != null)
		{
			currentPanel.objectFacebookOverRankingsContainer.SetActive(!loggedInWithNetwork);
		}
		if (currentPanel.objectRankingsContainer != null)
		{
			currentPanel.objectRankingsContainer.SetActive(false);
		}

		// Update Required Level
		int playerLevel = PlayerData.Experience.PlayerLevel;
		ObscuredInt levelRequired = DataSheet.Levels.GetRequiredLevel(PlayerData.selectedLevelIndex);

		if (currentPanel.textRequiredLevel != null)
		{
			currentPanel.textRequiredLevel.text = levelRequired.ToString();
		}

		// Update Ticket Cost
		ticketsToPlay = DataSheet.Levels.GetTicketsToPlayById(PlayerData.selectedLevelIndex);

		// The same cost is written into both the enough and the not-enough labels.
		if (currentPanel.textLevelTicketCostEnough != null)
		{
			currentPanel.textLevelTicketCostEnough.text = ticketsToPlay.ToString();
		}
		if (currentPanel.textLevelTicketCostNotEnough != null)
		{
			currentPanel.textLevelTicketCostNotEnough.text = ticketsToPlay.ToString();
		}
			

		// Update Level Score
		ObscuredFloat level_score = PlayerData.LevelScores.GetLevelFastestTimeById(PlayerData.selectedLevelIndex);

		if (currentPanel.textLevelScore != null)
		{
			// A best time equal to float.MaxValue or 3600 shows 00:00.00 instead of a formatted
			// time.
			currentPanel.textLevelScore.text = (level_score != float.MaxValue && level_score != 3600f) ? TimeToStringUtil.SecondsToStringMMSSZZ(level_score) : "00:00.00";
		}

		// Star images are cumulative: a count of 2 shows stars one and two and hides three, and 0
		// hides all three.
		ObscuredInt nrOfStars = DataSheet.Levels.GetLevelStarCountByTime(PlayerData.selectedLevelIndex, level_score);
		if (currentPanel.starOneImage != null)
		{
			currentPanel.starOneImage.gameObject.SetActive(nrOfStars > 0);
		}
		if (currentPanel.starTwoImage != null)
		{
			currentPanel.starTwoImage.gameObject.SetActive(nrOfStars > 1);
		}	
		if (currentPanel.starThreeImage != null)
		{
			currentPanel.starThreeImage.gameObject.SetActive(nrOfStars > 2);
		}

		// Update Text
		if (currentPanel.textLevelName != null)
		{
			currentPanel.textLevelName.text = DataSheet.Levels.GetLevelName(PlayerData.selectedLevelIndex).ToUpper();
		}

		// Show Diamond if already collected
		ObscuredBool diamond_collected = PlayerData.LevelScores.GetDiamondCollectedById(PlayerData.selectedLevelIndex);

		if (currentPanel.objectDiamondUnlocked != null)
		{
			currentPanel.objectDiamondUnlocked.SetActive(diamond_collected);
		}

		// -1 matches neither list branch, so the five rows get placeholder entries until
		// leaderboard data arrives.
		OnScoreGroupSelectionChanged(-1);
		UpdateRidePreview();
	}

	private void UpdateRidePreview()
	{
		// Load my selected ride image
		string mySelectedRideIdentifier = string.Empty;
		// With no main skin the identifier stays empty, and the check against
		// previousSelectedRideIdentifier still decides whether a reload happens.
		if (PlayerData.RideSkinSelections.mainSelectedSkin != null)
		{
			mySelectedRideIdentifier = (string)PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		}						
		string recommendedRideIdentifier = DataSheet.Levels.GetRecommendedRideById(PlayerData.selectedLevelIndex);

		if (currentPanel.imageMyRide != null
			&& mySelectedRideIdentifier != currentPanel.previousSelectedRideIdentifier)
		{ // only update ride image when it is different from before to save memory (using Resources here!)
			string path = "GUI/Rides/Large/" + mySelectedRideIdentifier;
			Sprite lastSprite = TRResources.Load<Sprite>(path);

			// A missing sprite clears the image rather than leaving the previous ride on screen.
			if (lastSprite != null)
			{
				currentPanel.imageMyRide.sprite = lastSprite;
			}
			else
			{
				currentPanel.imageMyRide.sprite = null;
			}

			currentPanel.previousSelectedRideIdentifier = mySelectedRideIdentifier;
		}

		// Load recommended ride img
		if (currentPanel.imageSelectedRide != null
			&& recommendedRideIdentifier != currentPanel.previouslyRecommendedRideIdentifier)
		{ // only update ride image when it is different from before to save memory (using Resources here!)
			string path = "GUI/Rides/Large/" + recommendedRideIdentifier;
			Sprite lastSprite = TRResources.Load<Sprite>(path);

			if (lastSprite != null)
			{
				currentPanel.imageSelectedRide.sprite = lastSprite;
			}
			else
			{
				currentPanel.imageSelectedRide.sprite = null;
			}

			currentPanel.previouslyRecommendedRideIdentifier = recommendedRideIdentifier;
		}

		// Indicator to provide insight if the current ride can complete the level as is
		bool canCompleteLevel = DataSheet.Rides.CheckRecommendedStats(mySelectedRideIdentifier, PlayerData.selectedLevelIndex, false);

		if (currentPanel.objectMyRideThumbsUp != null)
		{
			currentPanel.objectMyRideThumbsUp.SetActive(canCompleteLevel);
		}

		if (currentPanel.objectMyRideThumbsDown != null)
		{
			currentPanel.objectMyRideThumbsDown.SetActive(!canCompleteLevel);
		}
	
		if (currentPanel.objectRecommendedRideAlert != null)
		{
			currentPanel.objectRecommendedRideAlert.SetActive(!canCompleteLevel);
		}

		// The start button is enabled whatever the stats check returned.
		if (currentPanel.buttonStart != null)
		{
			currentPanel.buttonStart.SetActive(true);
		}
	}

	/// <summary>
	/// levelId is captured before the request, so the async reply is cached and shown under the
	/// level it was asked for, even if selectedLevelIndex changes meanwhile.
	/// </summary>
	private void UpdateScores()
	{
		int levelId = PlayerData.selectedLevelIndex;

		// Returns the first fresh entry for this level, e.g. one stored at 40 is used while
		// Time.time is below 50. If none is fresh, five scores starting at 0 are requested.
		for (int i = 0; i < scoreCaches.Count; i++)
		{
			float refreshTimestamp = scoreCaches[i].timestamp + scoreRefreshTime;

			if (scoreCaches[i].levelId == levelId
				&& Time.time < refreshTimestamp)
			{
				OnLeaderboardRetrieved(scoreCaches[i].rankings, levelId);
				return;
			}
		}

		Singleton<LeaderboardController>.Instance.RetrieveScores(levelId, 0, 5, true, (List<ScoreRankResponse> rankings) =>
			{
				OnLeaderboardRetrieved(rankings, levelId);
			});
	}

	private void OnLeaderboardRetrieved(List<ScoreRankResponse> rankings, int levelId)
	{
		// Container visibility follows login state and is set even when rankings is null.
		bool loggedInWithNetwork = !string.IsNullOrEmpty(PlayerData.LoginToken);

		if (currentPanel.objectRankingsContainer != null)
		{
			currentPanel.objectRankingsContainer.SetActive(loggedInWithNetwork);
		}

		if (rankings == null)
		{
			return;
		}

		if (scoreCaches == null)
		{
			scoreCaches = new List<ScoreCache>();
		}

		// Clear older cache if exists
		int cacheIndex = scoreCaches.FindIndex(sc => sc.levelId == levelId);
		// Removing and then adding moves the level's entry to the end with a fresh timestamp.
		if (cacheIndex != -1)
		{
			scoreCaches.RemoveAt(cacheIndex);
		}

		scoreCaches.Add(new ScoreCache(levelId, rankings, Time.time));

		// currently always show the Worldmap ranking
		int selectedIndex = 0;

		if (selectedIndex == 0)
		{
			worldRankings = rankings;
		}
		else
		{
			friendRankings = rankings;
		}

		// Redraws the five rows from the list just stored.
		OnScoreGroupSelectionChanged(selectedIndex);

	}

	/// <summary>
	/// Callback when selected score switches..
	/// </summary>
	/// <param name="selectedIndex">Selected index.</param>
	private void OnScoreGroupSelectionChanged(int selectedIndex)
	{
		// Each data branch needs at least five ranking widgets and five entries. A fetched list
		// shorter than five falls through to the placeholder branch, e.g. three world results show
		// placeholders.
		if (selectedIndex == 0 && currentPanel.rankingGroup != null && currentPanel.rankingGroup.ranksInGroup.Length >= 5 && worldRankings.Count >= 5)
		{
			currentPanel.rankingGroup.ranksInGroup[0].SetRanking(worldRankings[0]);
			currentPanel.rankingGroup.ranksInGroup[1].SetRanking(worldRankings[1]);
			currentPanel.rankingGroup.ranksInGroup[2].SetRanking(worldRankings[2]);
			currentPanel.rankingGroup.ranksInGroup[3].SetRanking(worldRankings[3]);
			currentPanel.rankingGroup.ranksInGroup[4].SetRanking(worldRankings[4]);
		}
		else if (selectedIndex == 1 && currentPanel.rankingGroup != null && currentPanel.rankingGroup.ranksInGroup.Length >= 5 && worldRankings.Count >= 5)
		{
			currentPanel.rankingGroup.ranksInGroup[0].SetRanking(worldRankings[0]);
			currentPanel.rankingGroup.ranksInGroup[1].SetRanking(worldRankings[1]);
			currentPanel.rankingGroup.ranksInGroup[2].SetRanking(worldRankings[2]);
			currentPanel.rankingGroup.ranksInGroup[3].SetRanking(worldRankings[3]);
			currentPanel.rankingGroup.ranksInGroup[4].SetRanking(worldRankings[4]);
		}
		else if(currentPanel.rankingGroup != null && currentPanel.rankingGroup.ranksInGroup.Length >= 5 )
		{
			// Placeholder rows carry their index as text, an empty name and a zero; only the fifth
			// row passes true for the last argument.
			currentPanel.rankingGroup.ranksInGroup[0].SetRanking("0", string.Empty, 0, false);
			currentPanel.rankingGroup.ranksInGroup[1].SetRanking("1", string.Empty, 0, false);
			currentPanel.rankingGroup.ranksInGroup[2].SetRanking("2", string.Empty, 0, false);
			currentPanel.rankingGroup.ranksInGroup[3].SetRanking("3", string.Empty, 0, false);
			currentPanel.rankingGroup.ranksInGroup[4].SetRanking("4", string.Empty, 0, true);
		}
	}

	/// <summary>
	/// Callback for ClosebuttonPanel.
	/// </summary>
	public void OnClosebuttonClicked()
	{
		Back();
	}

	public override void Back()
	{
		// Back does nothing while any tutorial state other than -1 is active. isGoingBack is set
		// before base.Back runs, so ViewWillDisappear keeps the map.
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}

		isGoingBack = true;
		base.Back();
	}

	/// <summary>
	/// Callback for PickBeforeStartPanel.
	/// </summary>
	public void OnStartLevelButtonClicked()
	{
		if (ignoreButtons)
		{
			return;
		}

		// Cleared again in ViewDidAppear. If NavigationController is null nothing is pushed, and
		// taps stay blocked until the view next appears.
		ignoreButtons = true;

		if (NavigationController != null)
		{
			selectionViewController.SetSelection(LevelSelectionType.Normal, SelectionType.Ride);
			NavigationController.PushViewController(selectionViewController, true);
		}

	}

	/// <summary>
	/// Callback for ChangeRidePanel.
	/// </summary>
	public void OnRideSelectButtonClicked()
	{
		if (ignoreButtons)
		{
			return;
		}

		ignoreButtons = true;

		// Leaves a navigation token for the screen underneath and calls base.Back directly, so the
		// tutorial check in this class's Back does not apply here.
		PlayerData.navigateToTokenTwo = NavigateToType.Select_Ride_FromPopup;
		isGoingBack = true;
		base.Back();
	}

	/// <summary>
	/// Runs whether login succeeded or not: it re-enables buttons, refreshes the panel, and loads
	/// scores only if a login token now exists.
	/// </summary>
	private void FacebookLoginResponse(bool success, string errorMessage)
	{
		ignoreButtons = false;

		UpdateValues();

		if (!string.IsNullOrEmpty(PlayerData.LoginToken))
		{
			UpdateScores();
		}
	}

	/// <summary>
	/// Called when Facebook connect button gets clicked
	/// </summary>
	public void OnConnectWithFacebookButtonClick()
	{
		if (ignoreButtons)
		{
			return;
		}

		ignoreButtons = true;

		// With no network the flag is released at once and an error popup is shown, so the player
		// can try again.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ignoreButtons = false;
			PopupUtil.Show("error_nointernet", true, null);
			return;
		}

		SocialNetwork.LoginToNetwork(TSSocialNetwork.Facebook,
			(success, errorMessage) =>
			{
				FacebookLoginResponse(success, errorMessage);
			});
	}
	#endregion
}
