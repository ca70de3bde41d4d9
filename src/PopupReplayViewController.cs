/*
 * Shows the replay popup for a daily challenge entry: the entry's character and ride images, its
 * stats against the recommended values for the player's selected level, and buttons to race or
 * observe by paying diamonds, by watching a rewarded ad or for free. The caller passes the entry
 * with SetStatData, the race and observe callbacks with SetButtonCallbacks and ad availability
 * with SetAdAvailable. ViewDidAppear then draws the entry, and Back hides the images, unloads the
 * sprites loaded for it and drops the entry. Which buttons show depends on cost settings read from
 * the data sheet and on ad availability, and each purchase button reports its outcome through the
 * stored callback.
 */
using System.Collections.Generic;
using TSGUI;
using SpilGames.Unity.Base.SDK;
using UnityEngine;
using UnityEngine.UI;

public class PopupReplayViewController : TSViewController
{
	#region Exposed
	[Header("Parent Gameobjects")]
	[SerializeField]
	private GameObject raceWithDiamondsButtonObj;	
	[SerializeField]
	private GameObject raceWithAdsButtonObj;	
	[SerializeField]
	private GameObject raceFreeButtonObj;	
	[SerializeField]
	private GameObject observeWithDiamondsButtonObj;	
	[SerializeField]
	private GameObject observeWithAdsButtonObj;	
	[SerializeField]
	private GameObject observeFreeButtonObj;
	[SerializeField]
	private GameObject characterAndRideParentObj;
	[SerializeField]
	private GameObject characterOnlyParentObj;

	[Header("Texts")]
	[SerializeField]
	private Text playerNameText;
	[SerializeField]
	private Text raceDiamondsCostText;
	[SerializeField]
	private Text observeDiamondsCostText;

	[Header("Ride")]
	[SerializeField]
	private Image rideImage;

	[Header("Character")]
	[SerializeField]
	private List<Image> characterImages = new List<Image>();
	[SerializeField]
	private List<StatBlocksContainer> balanceStats = new List<StatBlocksContainer>();
	[SerializeField]
	private List<StatBlocksContainer> boostStats = new List<StatBlocksContainer>();
	[SerializeField]
	private List<StatBlocksContainer> specialStats = new List<StatBlocksContainer>();
	[SerializeField]
	private List<StatBlocksContainer> accelerationStats = new List<StatBlocksContainer>();
	[SerializeField]
	private List<StatBlocksContainer> speedStats = new List<StatBlocksContainer>();
	[SerializeField]
	private List<StatBlocksContainer> strengthStats = new List<StatBlocksContainer>();

	[Header("External Elements")]
	[SerializeField]
	private IAPInstantBuyCurrencyPopupView instantBuyCurrencyScreen;
	#endregion //Exposed

	#region Fields
	private bool raceHasAdsSetting;
	private bool observeHasAdsSetting;
	/// <summary>
	/// Diamond prices, replaced by the parsed settings values in UpdateValues.
	/// </summary>
	private int raceDiamondsCost = 5;
	private int observeDiamondsCost = 5;
	private bool _isAdAvailable;
    private System.Action<bool> onWillRace;
    private System.Action<bool> onWillObserve;

	/// <summary>
	/// Compared in ViewWillDisappear against the stats screen's current back action.
	/// </summary>
	private System.Action externalBackButtonAction;

	private string balanceStatName;
	private string boostStatName;
	private string specialStatName;
	private string accelerationStatName;
	private string speedStatName;
	private string strengthStatName;

	private DailyChallengeCellData cellData;

	/// <summary>
	/// Paths of the sprites loaded for the shown entry, recorded only after a load succeeds, so
	/// Back unloads only those.
	/// </summary>
	private string loadedCharacterImageName = string.Empty;
	private string loadedRideImageName = string.Empty;
	#endregion //Fields

	#region Properties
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
	#endregion //Properties

    /// <summary>
    /// The setter toggles the buttons only when the value changes, so a first set to false leaves
    /// the objects in their scene state. Each diamond button is shown exactly when its ad button is
    /// hidden, and an ad button needs both an available ad and its ad setting. Settings read later
    /// do not re-toggle the buttons until availability changes again.
    /// </summary>
    private bool isAdAvailable
    {
        get
        {
            return _isAdAvailable;
        }
        set
        {
            if (value == _isAdAvailable)
            {
                return;
            }

            _isAdAvailable = value;

			bool hasAdsRace = isAdAvailable && raceHasAdsSetting;
			bool hasAdsObserve = isAdAvailable && observeHasAdsSetting;

			if (raceWithDiamondsButtonObj != null)
			{
				raceWithDiamondsButtonObj.SetActive(!hasAdsRace);
			}

			if (observeWithDiamondsButtonObj != null)
			{
				observeWithDiamondsButtonObj.SetActive(!hasAdsObserve);
			}

			if (raceWithAdsButtonObj != null)
			{
				raceWithAdsButtonObj.SetActive(hasAdsRace);
			}

			if (observeWithAdsButtonObj != null)
			{
				observeWithAdsButtonObj.SetActive(hasAdsObserve);
			}
		}
    }

	#region Unity & State Management
	/// <summary>
	/// Without an entry the view stays as it is and no screen is tracked.
	/// </summary>
	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		if (this.cellData == null)
		{
			return;
		}

		this.UpdateCellDataVisuals();
		UREvents.SetCurrentScreen("Replay Popup");
	}

	/// <summary>
	/// Hides the images and unloads the loaded sprites only when an entry was shown. The entry is
	/// always cleared, so a later appearance without new data draws nothing.
	/// </summary>
	public override void Back()
	{
		if (this.cellData != null)
		{
			for (int i = 0; i < characterImages.Count; i++)
			{
				characterImages[i].gameObject.SetActive(false);
			}
			rideImage.gameObject.SetActive(false);

			if (string.IsNullOrEmpty(loadedCharacterImageName) == false)
			{
				Singleton<ResourceLoader>.Instance.Unload(loadedCharacterImageName, false);
			}

			if (string.IsNullOrEmpty(loadedRideImageName) == false)
			{
				Singleton<ResourceLoader>.Instance.Unload(loadedRideImageName, false);
			}
		}
		
		cellData = null;
		base.Back();
	}

	public override void ViewWillDisappear(bool animated)
	{
		base.ViewWillDisappear(animated);

		// Cleared only if it still holds this view's action, so an action set since then by
		// another screen is left in place.
		if (PlayerStatsViewController.CurrentBackAction == this.externalBackButtonAction)
		{
			PlayerStatsViewController.CurrentBackAction = null;
		}
	}
	#endregion //Unity & State Management

	#region Public API
	/// <summary>
	/// Stored and invoked by the click handlers; the bool passed is the diamond transaction result,
	/// or true for the free buttons.
	/// </summary>
	internal void SetButtonCallbacks(System.Action<bool> onWillRace, System.Action<bool> onWillObserve)
	{
		this.onWillRace = onWillRace;
		this.onWillObserve = onWillObserve;
	}

	internal void SetAdAvailable(bool isAdAvailable)
	{
		this.isAdAvailable = isAdAvailable;
	}

	internal void SetStatData(DailyChallengeCellData cellData)
	{
		this.cellData = cellData;
	}
	#endregion //Public API

	#region Update Visuals
	/// <summary>
	/// Reads the localized stat labels and the two cost settings. For each setting, an empty value
	/// shows the free button and turns the ad option off. A value such as "5" hides the free button
	/// and sets cost 5 with no ad. "5,Ad" also enables the ad option, and the part before the
	/// comma, "5", becomes both the cost and the label text.
	/// </summary>
	private void UpdateValues()
	{
		this.balanceStatName = TSLocalization.GetTranslation("menu_charselect_balancing_txt");
		this.boostStatName = TSLocalization.GetTranslation("menu_charselect_boost_txt");
		this.specialStatName = TSLocalization.GetTranslation("menu_charselect_special_txt");
		this.accelerationStatName = TSLocalization.GetTranslation("menu_rideselect_acceleration_txt");
		this.speedStatName = TSLocalization.GetTranslation("menu_rideselect_speed_txt");
		this.strengthStatName = TSLocalization.GetTranslation("menu_rideselect_strength_txt");

		string freeRaceSetting = DataSheet.Settings.Get("dailychallenge_race_ghost_diamonds_cost");
		raceFreeButtonObj.SetActive(string.IsNullOrEmpty(freeRaceSetting));

		if (string.IsNullOrEmpty(freeRaceSetting))
		{
			raceHasAdsSetting = false;
		}
		else
		{
			// "Ad" is matched case-sensitively anywhere in the value.
			bool hasAd = freeRaceSetting.Contains("Ad");
			int foundDiamondsCost = -1;
			this.raceHasAdsSetting = hasAd;
			if (hasAd)
			{
				freeRaceSetting = freeRaceSetting.Split(',')[0];
			}
			int.TryParse(freeRaceSetting, out foundDiamondsCost);
			raceDiamondsCost = foundDiamondsCost;
	
			if (raceDiamondsCostText != null)
			{
				raceDiamondsCostText.text = freeRaceSetting;
			}	
		}

		// Same parsing as the race setting, applied to the observe buttons and cost.
		string freeObserveSetting = DataSheet.Settings.Get("dailychallenge_observe_ghost_diamonds_cost");
		observeFreeButtonObj.SetActive(string.IsNullOrEmpty(freeObserveSetting));

		if (string.IsNullOrEmpty(freeObserveSetting))
		{
			observeHasAdsSetting = false;
		}
		else
		{
			bool hasAd = freeObserveSetting.Contains("Ad");
			int foundDiamondsCost = -1;
			this.observeHasAdsSetting = hasAd;
			if (hasAd)
			{
				freeObserveSetting = freeObserveSetting.Split(',')[0];
			}
			int.TryParse(freeObserveSetting, out foundDiamondsCost);
			observeDiamondsCost = foundDiamondsCost;
	
			if (observeDiamondsCostText != null)
			{
				observeDiamondsCostText.text = freeObserveSetting;
			}	
		}
	}

	private void UpdateCellDataVisuals()
	{
		if (this.cellData == null)
		{
			return;
		}

		// Recommended values come from the level at the player's selected index, not from the
		// entry.
		int recommendedIndex = this.DataSheet.Levels.GetRecommendedBalanceById(this.PlayerData.selectedLevelIndex);
		int recommendedBoost = this.DataSheet.Levels.GetRecommendedBoostById(this.PlayerData.selectedLevelIndex);
		int recommendedSpecial = this.DataSheet.Levels.GetRecommendedSpecialById(this.PlayerData.selectedLevelIndex);
		int recommendedAcceleration = this.DataSheet.Levels.GetRecommendedAccelerationById(this.PlayerData.selectedLevelIndex);
		int recommendedSpeed = this.DataSheet.Levels.GetRecommendedSpeedById(this.PlayerData.selectedLevelIndex);
		int recommendedStrength = this.DataSheet.Levels.GetRecommendedStrengthById(this.PlayerData.selectedLevelIndex);

		bool forceTransparentBackground = false;

		var character = this.DataSheet.Characters.GetCharacterByIdentifier(this.cellData.CharacterIdentifier);
		if (character != null)
		{
			// Set the character image.
			string imagePath = character.GetLargeImagePath();

			// The sprite arrives through a callback. Only on success is it assigned to every
			// character image, which are then shown, and the path recorded for unloading.
			Singleton<ResourceLoader>.Instance.LoadSprite(
				imagePath,
				loadedSPrite =>
				{
					if (loadedSPrite != null)
					{
						for (int i = 0; i < characterImages.Count; i++)
						{
							var item = characterImages[i];
							item.sprite = loadedSPrite;
							item.gameObject.SetActive(true);
						}

						loadedCharacterImageName = imagePath;
					}
				}
			);
		}

		var ride = this.DataSheet.Rides.GetRideByIdentifier(this.cellData.RideIdentifier);
		if (ride != null)
		{
			// A ride with a character icon override switches to the character-only layout.
			if (string.IsNullOrEmpty(ride.characterIconOverride) == false)
			{
				forceTransparentBackground = true;
			}

			// Set the ride image.
			string imagePath = ride.GetLargeImagePath();

			Singleton<ResourceLoader>.Instance.LoadSprite(
				imagePath,
				loadedSprite =>
				{
					if (loadedSprite != null)
					{
						rideImage.sprite = loadedSprite;
						rideImage.gameObject.SetActive(true);
						loadedRideImageName = imagePath;
					}
				}
			);
		}

		// The layout is chosen now, before either sprite has loaded.
		characterAndRideParentObj.SetActive(!forceTransparentBackground);
		characterOnlyParentObj.SetActive(forceTransparentBackground);

		this.playerNameText.text = this.cellData.Name;

		// Balance	
		for (int i = 0; i < this.balanceStats.Count; i++)
		{
			var item = this.balanceStats[i];
			item.UpdateBlocks(this.balanceStatName, this.cellData.StatBalance, recommendedIndex);
		}

		// Boost
		for (int i = 0; i < this.boostStats.Count; i++)
		{
			var item = this.boostStats[i];
			item.UpdateBlocks(this.boostStatName, this.cellData.StatBoost, recommendedBoost);
		}

		// Special
		for (int i = 0; i < this.specialStats.Count; i++)
		{
			var item = this.specialStats[i];
			item.UpdateBlocks(this.specialStatName, this.cellData.StatSpecial, recommendedSpecial);
		}

		// Acceleration
		for (int i = 0; i < this.accelerationStats.Count; i++)
		{
			var item = this.accelerationStats[i];
			item.UpdateBlocks(this.accelerationStatName, this.cellData.StatAcceleration, recommendedAcceleration);
		}

		// Speed
		for (int i = 0; i < this.speedStats.Count; i++)
		{
			var item = this.speedStats[i];
			item.UpdateBlocks(this.speedStatName, this.cellData.StatSpeed, recommendedSpeed);
		}

		// Strength
		for (int i = 0; i < this.strengthStats.Count; i++)
		{
			var item = this.strengthStats[i];
			item.UpdateBlocks(this.strengthStatName, this.cellData.StatStrength, recommendedStrength);
		}
	}
	#endregion //Update Visuals

	#region Button Callbacks
	/// <summary>
	/// The race callback is handed to SpilAds.Show for a rewarded video.
	/// </summary>
	public void OnClickedRaceForAd()
	{
		SpilAds.Show(enumAdType.RewardVideo, onWillRace);
	}

	/// <summary>
	/// Charges by adding the negative cost. On failure the buy-diamonds popup opens for that cost.
	/// The race callback still runs with the result, and the wallet event is sent only on success.
	/// </summary>
	public void OnClickedRaceForDiamonds()
	{
		if (this.raceDiamondsCost == -1)
		{
			return;
		}

		var transactionSuccess = this.PlayerData.Currencies.AddDiamonds(-this.raceDiamondsCost, "Daily Challenge Race Ghost", "DailyChallenge", true, true);

		if (!transactionSuccess && instantBuyCurrencyScreen != null)
		{
			this.instantBuyCurrencyScreen.ShowBuyDiamondsPopup(this.raceDiamondsCost);
		}

		if (this.onWillRace != null)
		{
			if (transactionSuccess)
			{
				SpilWalletUtil.SendWalletEvent("Daily Challenge Race Ghost");
			}
			this.onWillRace(transactionSuccess);
		}
	}
	
	/// <summary>
	/// Proceeds without any charge.
	/// </summary>
	public void OnClickedRaceForFree()
	{
		if (this.onWillRace != null)
		{
			this.onWillRace(true);
		}
	}

	public void OnClickedObserveForAd()
	{
        SpilAds.Show(enumAdType.RewardVideo, onWillObserve);
	}

	/// <summary>
	/// Same flow as racing for diamonds, with the observe cost and callback.
	/// </summary>
	public void OnClickedObserveForDiamonds()
	{
		if (this.observeDiamondsCost == -1)
		{
			return;
		}

		var transactionSuccess = this.PlayerData.Currencies.AddDiamonds(-this.observeDiamondsCost, "Daily Challenge Observe Ghost", "DailyChallenge", true, true);

		if (!transactionSuccess && instantBuyCurrencyScreen != null)
		{
			this.instantBuyCurrencyScreen.ShowBuyDiamondsPopup(this.observeDiamondsCost);
		}

		if (this.onWillObserve != null)
		{
			if (transactionSuccess)
			{
				SpilWalletUtil.SendWalletEvent("Daily Challenge Observe Ghost");
			}
			this.onWillObserve(transactionSuccess);
		}
	}
	
	public void OnClickedObserveForFree()
	{
		if (this.onWillObserve != null)
		{
			this.onWillObserve(true);
		}
	}
	#endregion //Button Callbacks

	private void OnAdAvailabilityChanged(bool available)
	{
		isAdAvailable = available;
	}
}
