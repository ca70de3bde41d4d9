/*
 * Drives the start area of the level-selection screen: it picks which one of five start buttons is
 * visible and what cost it shows, then runs the start of the chosen level type. UpdateDisplay
 * stores the level type and calls UpdateStartButton, which caches the recommended-stats flags and
 * the daily challenge ante that the click handlers read later. A refresh therefore has to happen
 * before a click for those cached values to match the current selection. A click may detour
 * through a rewarded video, a tryout popup or a buy-gold popup before it reaches the game
 * controller.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using TSSpil;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class SelectionStartController : MonoBehaviour
{
	#region Private members

	[SerializeField, Header("Start buttons")] private StartButton startGreenNormal;
	[SerializeField] private StartButton startGreenVideo;
	[SerializeField] private StartButton startRedNormal;
	[SerializeField] private StartButton startRedVideo;
	[SerializeField] private StartButton startDailyChallengeGold;

	[SerializeField, Header("External elements")]
	SelectWorldViewController selectWorldViewController;
    [SerializeField] IAPInstantBuyCurrencyPopupView instantBuyCurrencyPopup;

    /// <summary>
    /// Cached by UpdateStartButton and read by OnStartLevelButtonClicked to decide whether a ride
    /// or character tryout popup comes before the start.
    /// </summary>
    private bool hasRecommendedStats = false;
	private bool charRecommended = false;
	private bool rideRecommended = false;

	/// <summary>
	/// Blocks a second start while one is being handed to the game controller. It is set just
	/// before the gold check and cleared by NotEnoughTicketsCallback, by the gold shortfall path
	/// and by ShowWorldViewController.
	/// </summary>
	private bool ignoreButtons = false;

	private SelectionViewController selectionViewController;

	private LevelSelectionType currentType;

	/// <summary>
	/// -1 is treated as no ante, and the daily challenge then costs tickets instead of gold; any
	/// other value is the gold amount shown and charged.
	/// </summary>
	private int dailyChallengeAnteAmount = -1;

	/// <summary>
	/// Armed only by the gold start button. It is disarmed once the ante is charged or the gold
	/// shortfall popup opens, so gold is taken only for gold-button starts.
	/// </summary>
	private bool payAnteOnStart = false;

	#endregion

	#region Properties

	ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}

	PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	GameController GameController
	{
		get { return Singleton<GameController>.Instance; }
	}

	#endregion

	#region Public methods

	[Serializable]
	public class StartButton
	{
		public GameObject gameObject;
		public Text textTicketCost;

		/// <summary>
		/// Either reference may be left unassigned in the inspector, and each one is skipped when
		/// null.
		/// </summary>
		public void UpdateValues( bool activeState, string ticketsToPlay )
		{
			if( gameObject != null )
				gameObject.SetActive( activeState );
			if( textTicketCost != null )
				textTicketCost.text = ticketsToPlay;
		}
	}

	public void Init( SelectionViewController selectionViewController )
	{
		this.selectionViewController = selectionViewController;
	}

	/// <summary>
	/// Works out the cost label and the single start button to show. isVideoAvailable is forced to
	/// false after any IAP purchase, during a tutorial, when the ad-start setting or personalized
	/// ads are off, or before the free-start threshold is reached. hasRecommendedStats is forced to
	/// true for level types other than normal, daily challenge and endless, and during a tutorial.
	/// </summary>
	public void UpdateStartButton( bool isVideoAvailable )
	{
		if( selectionViewController == null )
			return;

		// recommended stats
		var selectedCharacter = ( string )PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		var selectedRide = ( string )PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		charRecommended = DataSheet.Characters.CheckRecommendedStats( selectedCharacter, ( int )PlayerData.selectedLevelIndex, true );
		rideRecommended = DataSheet.Rides.CheckRecommendedStats( selectedRide, ( int )PlayerData.selectedLevelIndex, true );
		// The character and the ride must both meet the level's recommendation; either one falling
		// short turns the shown button red.
		hasRecommendedStats = charRecommended && rideRecommended;

        dailyChallengeAnteAmount = DataSheet.DailyChallengeLeagues.GetAnteAmountForLeague(Singleton<DailyChallengeController>.Instance.League);

        // only use recommendations on normal and endless maps
        if ( currentType != LevelSelectionType.Normal && currentType != LevelSelectionType.DailyChallenge
            && currentType != LevelSelectionType.Endless )
			hasRecommendedStats = true;

		// When this is false, the check near the end turns video off whatever value the caller
		// passed in.
		bool isBountyHunterAdScreenActive = DataSheet.Settings.GetBool( "show_watch_ad_start_level_button" ) && SpilAds.HasPersonalizedAdsEnabled;

		if( currentType != LevelSelectionType.LevelEditorCreate && !PlayerData.purchasedAnyIAP )
		{
			if( isBountyHunterAdScreenActive )
			{
				var unlockValue = DataSheet.Settings.Get( "ad_normal_playforfree_count" );
				// 5 applies when the setting is missing or empty. A value that fails to parse
				// makes TryParse write 0, which removes the block entirely.
				int levelThreshold = 5;
				if( !string.IsNullOrEmpty( unlockValue ) )
				{
					int.TryParse( unlockValue, out levelThreshold );
				}

				// Example: with a threshold of 5 and a counter of 3, video stays hidden for two
				// more starts. The counter rises on each start and drops back to 0 after a free
				// video start.
				if ( PlayerData.normalFreeStartCounter < levelThreshold )
				{
					//BLOCK CONTENT
					isVideoAvailable = false;
				}
			}			
		}

		if ( PlayerData.purchasedAnyIAP )
		{
            // NO VIDEO ADS IF PLAYER HAS BOUGHT BEFORE
            isVideoAvailable = false;
		}

		// The default of 1 is overwritten by every branch below. None and the user-created and
		// editor types all take the last branch.
		int ticketCost = 1;
        // Gold replaces tickets only for daily challenges in a league that has an ante, and the
        // label then shows the ante amount.
        var useGoldInsteadOfTickets = currentType == LevelSelectionType.DailyChallenge && dailyChallengeAnteAmount != -1;
        if ( currentType == LevelSelectionType.Endless )
		{
			ticketCost = DataSheet.General.GetTicketCostByIdentifier( "multiplayer_level" );
		}
		else if ( currentType == LevelSelectionType.Normal )
		{
			ticketCost = ( int )DataSheet.Levels.GetTicketsToPlayById( PlayerData.selectedLevelIndex );
		}
        else if (useGoldInsteadOfTickets)
        {
            ticketCost = dailyChallengeAnteAmount;
        }
        else if ( currentType == LevelSelectionType.DailyChallenge )
        {
            ticketCost = DataSheet.General.GetTicketCostByIdentifier("dailychallenge_level");
        }
        else
        {
            ticketCost = DataSheet.General.GetTicketCostByIdentifier("user_created_level");
        }

        string ticketsToPlay = ticketCost.ToString();

        if ( TutorialManager.TutorialState != -1 )
		{
			hasRecommendedStats = true;
			isVideoAvailable = false;
		}

		if ( !isBountyHunterAdScreenActive )
		{
			isVideoAvailable = false;
		}

        // All five buttons are hidden first, so no button from an earlier type or state stays
        // visible.
        startGreenNormal.UpdateValues(false, ticketsToPlay);
        startGreenVideo.UpdateValues(false, ticketsToPlay);
        startRedNormal.UpdateValues(false, ticketsToPlay);
        startRedVideo.UpdateValues(false, ticketsToPlay);
        startDailyChallengeGold.UpdateValues(false, ticketsToPlay);

        // In gold ante mode only the gold button shows. Otherwise exactly one of the four ticket
        // buttons shows: green when the stats meet the recommendation and red when they do not, in
        // the video variant when video is available.
        if (useGoldInsteadOfTickets) {
            startDailyChallengeGold.UpdateValues(true, ticketsToPlay);
        }
        else {
            // determine which button needs to be active, only one active per colortype
            startGreenNormal.UpdateValues(hasRecommendedStats && !isVideoAvailable, ticketsToPlay);
            startGreenVideo.UpdateValues(!hasRecommendedStats ? false : isVideoAvailable, ticketsToPlay);
            startRedNormal.UpdateValues(!hasRecommendedStats && !isVideoAvailable, ticketsToPlay);
            startRedVideo.UpdateValues(hasRecommendedStats ? false : isVideoAvailable, ticketsToPlay);
        }
	}

    /// <summary>
    /// Handed to the buy-gold popup as its follow-up action; does nothing when no popup is
    /// assigned.
    /// </summary>
    void ShowInstantBuyDiamondsPopup(int nrOfDiamonds) {
        if (instantBuyCurrencyPopup != null) {
            instantBuyCurrencyPopup.ShowBuyDiamondsPopup(nrOfDiamonds, null);
        }
    }

    public void UpdateDisplay( LevelSelectionType levelSelectedType, bool forced )
	{
		// Stored first because UpdateStartButton and every click handler branch on currentType.
		currentType = levelSelectedType;

		if ( selectionViewController != null )
			UpdateStartButton( selectionViewController.IsVideoAvailable );
	}

	public void OnStartLevelButtonVideoClicked()
	{
		// With no video available, this falls through to a regular start that costs tickets.
		OnStartLevelButtonClicked( true, true );
	}

	public void OnStartLevelButtonNormalClicked()
	{
		OnStartLevelButtonClicked( false, true );
	}

    /// <summary>
    /// The ante is taken once the start goes ahead. Without enough gold the buy-gold popup is
    /// shown and the level is not started.
    /// </summary>
    public void OnStartDailyChallengeWithGoldButtonClicked() {
        if (ignoreButtons)
            return;

        // Armed before the shared handler runs so that it can charge the ante; the guard above
        // keeps a click during a running start from arming it.
        payAnteOnStart = true;
        OnStartLevelButtonClicked(false, true);
    }

    /// <summary>
    /// The gates run in this order: video ad, forced tryout, recommended tryout, repeat-click
    /// guard, gold check, then the start itself. Within this class only the finished free video
    /// passes skipRecommendedStatsCheck as true.
    /// </summary>
    public void OnStartLevelButtonClicked( bool watchVideo, bool costsTickets, bool skipRecommendedStatsCheck = false) {

		if ( selectionViewController == null )
			return;

		// The ad callback re-enters this method later, so nothing after this return runs until the
		// ad has finished.
		if ( watchVideo && selectionViewController.IsVideoAvailable )
		{
			SpilAds.Show( enumAdType.RewardVideo, OnStartWithFreeVideoWatched );
			// Level types without a case below log an empty event value.
			var eventValue = string.Empty;

			switch( currentType )
			{
				case LevelSelectionType.None : break;
				case LevelSelectionType.Normal: eventValue = "Start Normal Game";
					break;
				case LevelSelectionType.Endless: eventValue = "Start Endless Game";
					break;
				case LevelSelectionType.DailyChallenge: eventValue = "Start Daily Challenge Race";
					break;
			}

			UREvents.TrackShowVideoAdEvent( eventValue );
			FabricEvents.LogShowVideoAdEvent( eventValue );

			return;
		}

		if( !skipRecommendedStatsCheck ) {
			// Forced tryout?
			int cSettingsValue = DataSheet.Settings.GetInt("show_forced_recommended_ride_or_character_after_levels");
			bool showForcedCharacterTryOuut = false;
			// A setting of -1 turns the forced tryout off, and it is also skipped once it has been
			// used today.
			if (cSettingsValue != -1 && !PlayerData.HasUsedForcedTryoutToday )
			{
				var tryOutCharacterId = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");
				var tryOutCharacterIdFemale = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");

				// The same ids are checked against both ride and character unlocks, so owning
				// either kind stops the forced tryout.
				bool alreadyOwnsForcedRide = PlayerData.RideUnlocks.HasUnlocked( tryOutCharacterId ) || PlayerData.RideUnlocks.HasUnlocked( tryOutCharacterIdFemale );
				bool alreadyOwnsForcedCharacter = PlayerData.CharacterUnlocks.HasUnlocked( tryOutCharacterId ) || PlayerData.CharacterUnlocks.HasUnlocked( tryOutCharacterIdFemale );
				if ( !alreadyOwnsForcedRide && !alreadyOwnsForcedCharacter )
				{
					// Example: with a setting of 3, the tryout is forced when the normal race
					// count is 0, 3, 6 and so on.
					showForcedCharacterTryOuut = PlayerData.NumberOfTimesStartedNormalRace % cSettingsValue == 0;
				}
			}

			if ( showForcedCharacterTryOuut )
			{
				selectionViewController.ShowTryOutRecommendedCharacter();
				return; // wait until tryout is complete
			}

			// The ride tryout takes priority over the character tryout, and each is offered only
			// when that part misses the recommendation and the player does not own the recommended
			// item.
			if ( !hasRecommendedStats )
			{
				Sex genderSelected = PlayerData.CharacterSkinSelections.GetSelectedGender();
				string recommendedRideId = DataSheet.Levels.GetRecommendedRideById( PlayerData.selectedLevelIndex );
				string recommendedCharacterId = genderSelected == Sex.Male ? DataSheet.Levels.GetRecommendedMaleCharacterById( (int)PlayerData.selectedLevelIndex ) : DataSheet.Levels.GetRecommendedFemaleCharacterById( (int)PlayerData.selectedLevelIndex );

				// A null lookup means the player does not own the item.
				bool ownsRecommendedRide = PlayerData.RideUnlocks.GetRideById(recommendedRideId) != null;
				bool ownsRecommendedCharacter = PlayerData.CharacterUnlocks.GetCharacterById( recommendedCharacterId ) != null;

				// SHOW TRYOUT POPUP IF APPLICABLE
				if ( !rideRecommended && !ownsRecommendedRide )
				{
					selectionViewController.ShowTryOutRecommendedRide();
					return; // wait until tryout is complete
				}
				else if( !charRecommended && !ownsRecommendedCharacter )
				{
					selectionViewController.ShowTryOutRecommendedCharacter();
					return; // wait until tryout is complete
				}
			}
		}

		// Checked only after the ad and tryout branches, so those can still open while a start is
		// in progress.
		if( ignoreButtons )
		{
			return;
		}

		ignoreButtons = true;

		// The ante is charged only when the gold button armed it, the type is still daily
		// challenge and the league has an ante.
		bool payAnte = payAnteOnStart && currentType == LevelSelectionType.DailyChallenge && dailyChallengeAnteAmount != -1;
		if ( payAnte && !PlayerData.Currencies.HasEnoughGoldForValue(dailyChallengeAnteAmount) )
		{
			// On a shortfall the ante is disarmed and the buttons are released, so the player can
			// buy gold and press the button again.
			payAnteOnStart = false;
			ignoreButtons = false;
			instantBuyCurrencyPopup.ShowBuyGoldPopup(dailyChallengeAnteAmount, ShowInstantBuyDiamondsPopup);
			return;
		}

		if ( currentType != LevelSelectionType.LevelEditorCreate )
		{
			// Counted before the start is attempted; NotEnoughTicketsCallback takes the count back
			// if the start fails.
			PlayerData.normalFreeStartCounter++;
		}

		// GO!
		switch( currentType )
		{
			case LevelSelectionType.None : break;

			case LevelSelectionType.Normal:
				GameController.InitializeNormalGameMode();
				GameController.StartCampaignGameFromMenu( NotEnoughTicketsCallback, costsTickets );
				break;

			case LevelSelectionType.Endless:
				GameController.InitializeMultiplayerGameMode();
				GameController.StartCampaignGameFromMenu( NotEnoughTicketsCallback, costsTickets );
				break;

			case LevelSelectionType.DailyChallenge:
				GameController.InitializeDailyChallengeGameMode();
				GameController.StartCampaignGameFromMenu( NotEnoughTicketsCallback, costsTickets );
				// NotEnoughTicketsCallback clears ignoreButtons when the start did not go ahead; the
				// ante then stays due for the retry.
				if ( payAnte && ignoreButtons )
				{
					payAnteOnStart = false;
					// The ante is deducted as a negative amount; for example, an ante of 50 calls
					// AddGold with -50.
					PlayerData.Currencies.AddGold(-dailyChallengeAnteAmount, "Daily Challenge Ante", "DailyChallenge");
					SpilWalletUtil.SendWalletEvent("Daily Challenge Ante");
				}
				break;

			case LevelSelectionType.UserCreated:
				GameController.InitializeUserCreatedGameMode();
				GameController.LoadUserCreatedScene( NotEnoughTicketsCallback, true, true, true, costsTickets );
				break;
			case LevelSelectionType.UserCreatedNoAd:
				GameController.InitializeUserCreatedGameMode();
				GameController.LoadUserCreatedScene( NotEnoughTicketsCallback, true, true, false, costsTickets );
				break;

			case LevelSelectionType.LevelEditorCreate:
				GameController.InitializeUserCreatedGameMode();
				// Opens the world picker instead of loading a scene, and that call also clears
				// ignoreButtons.
				ShowWorldViewController();
				break;

			case LevelSelectionType.LevelEditorEdit:
				GameController.InitializeUserCreatedGameMode();
				GameController.LoadGameEditorScene( NotEnoughTicketsCallback, true, true, costsTickets );
				break;
		}
	}

	public void ShowWorldViewController()
	{
		ignoreButtons = false;

		// While navigation is in transition the push is skipped and the click has no visible
		// effect, but ignoreButtons has already been cleared for a retry.
		if( selectWorldViewController != null
		    && selectionViewController.NavigationController != null
			&& !selectionViewController.NavigationController.IsInTransition )
		{
			selectionViewController.NavigationController.PushViewController( selectWorldViewController, true );
		}
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Passed to every start call in this class. It undoes the click guard and the counter
	/// increment, then hands off to the shared not-enough-tickets flow with the video and store
	/// routes below.
	/// </summary>
	private void NotEnoughTicketsCallback()
	{
		ignoreButtons = false;

		if ( currentType != LevelSelectionType.LevelEditorCreate )
		{
			PlayerData.normalFreeStartCounter--;
		}

		bool videoAvailable = false;
		if ( selectionViewController != null )
		{
			videoAvailable = selectionViewController.IsVideoAvailable;
		}

		TicketUtil.HandleNotEnoughTickets( videoAvailable, OnVideoWatched, OnPopupToStore, null );
	}

	/// <summary>
	/// On success the free-start counter resets to 0, which hides the video button again until the
	/// threshold is reached. The level then starts without tickets and without tryout checks. On
	/// failure video is marked unavailable and availability is requested again, unless the player
	/// has paid before.
	/// </summary>
	private void OnStartWithFreeVideoWatched( bool success )
	{
		if ( success )
		{
			if ( currentType != LevelSelectionType.LevelEditorCreate )
			{
				PlayerData.normalFreeStartCounter = 0;
			}

		    OnStartLevelButtonClicked( false, false, true );
		}
		else
		{
			// Test for if we have a video again?
			if ( selectionViewController != null )
			{
				// Cleared at once so video is not offered while the availability request is
				// pending.
				selectionViewController.IsVideoAvailable = false;
			}

			// Don't show ads if the player has purchased before
			if ( !PlayerData.purchasedAnyIAP )
			{
				SpilAds.RequestAvailable( enumAdType.RewardVideo,
					available =>
					{
						if ( selectionViewController != null )
						{
							selectionViewController.IsVideoAvailable = available;
						}
					} );
			}
		}
	}

	private void OnVideoWatched( bool success )
	{
		if( success )
		{
			// Rewards the ticket cost of the current mode, then retries the start so
			// the tickets just granted pay for it.
			int ticketAmount = currentType == LevelSelectionType.Endless ? DataSheet.General.GetTicketCostByIdentifier( "multiplayer_level" )
				: currentType == LevelSelectionType.Normal ? ( int )DataSheet.Levels.GetTicketsToPlayById( PlayerData.selectedLevelIndex )
				: currentType == LevelSelectionType.DailyChallenge ? DataSheet.General.GetTicketCostByIdentifier( dailyChallengeAnteAmount != -1 ? "dailychallenge_level_ante_mode" : "dailychallenge_level" )
				: DataSheet.General.GetTicketCostByIdentifier( "user_created_level" );
			// Example: if a normal level costs 3 tickets, 3 tickets are granted here and the retry
			// below spends them.
			PlayerData.Currencies.AddTickets( ticketAmount, SpilWalletUtil.Reason_RewardAds, "Level Select" );
			SpilWalletUtil.SendWalletEvent( SpilWalletUtil.Reason_RewardAds );

			// costsTickets is true, so the retry passes through the tryout checks and the ticket
			// charge like a normal click.
			OnStartLevelButtonClicked( false, true );
		}
		else
		{
			// Test for if we have a video again?
			if ( selectionViewController != null )
			{
				selectionViewController.IsVideoAvailable = false;
			}

			// Don't show ads if the player has purchased before
			if ( !PlayerData.purchasedAnyIAP )
			{
				SpilAds.RequestAvailable( enumAdType.RewardVideo,
					available =>
					{
						if ( selectionViewController != null )
						{
							selectionViewController.IsVideoAvailable = available;
						}
					} );
			}
		}
	}

	private void OnPopupToStore()
	{
		// Does nothing unless both the selection view and its navigation controller exist.
		if( selectionViewController != null && selectionViewController.NavigationController != null )
		{
			selectionViewController.OnGoToStoreTickets();
		}
	}

	#endregion
}
