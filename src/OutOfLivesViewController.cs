/*
 * Drives the out-of-lives screen: it shows the diamond balance, the diamond cost of a lives refill
 * and how many lives a refill gives, and offers a refill by rewarded video, a refill by diamonds,
 * a ticket-paid retry, or a return to the main menu. Whether the video button shows depends on
 * personalized ads and a data-sheet setting. Its normal or disabled state follows the answer to
 * each ad availability request, which arrives in RequestAvailableResponse. A watched video goes to
 * OnVideoWatched, which uses isRefillingWithVideo to choose between refilling lives and granting a
 * ticket that is spent at once on a retry.
 */
using System.Collections;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;


public sealed class OutOfLivesViewController : TSViewController
{
	[SerializeField] private Text textDiamondsAmount;
	[SerializeField] private GameObject objectVideoNormal;
	[SerializeField] private GameObject objectVideoDisabled;
	[SerializeField] private GameObject objectDiamondNormal;
	[SerializeField] private GameObject objectDiamondDisabled;
	[SerializeField] private Text textDiamondsButtonCostNormal;
	[SerializeField] private Text textDiamondsButtonCostDisabled;
	[SerializeField] private Text textLivesRefillAmount;
	[SerializeField] private Text textLivesRefillAmountNoPowerup;
	[SerializeField] private GameObject objectRewardsNoPowerup;
	[SerializeField] private GameObject objectTicketCostIcon;

	[Header("External elements")]
	[SerializeField] private IAPInstantBuyCurrencyPopupView instantBuyDiamondPopupView;
	[SerializeField] private IAPStoreView storeIAPPopupView;

	/// <summary>
	/// Written by RequestAvailableResponse and cleared when the view disappears. It gates the video
	/// refill button and is passed to TicketUtil as the video option.
	/// </summary>
	private bool isVideoAvailable;
	/// <summary>
	/// Set only by OnRefillByVideoClick. A video started through TicketUtil leaves it false, so
	/// OnVideoWatched grants a ticket instead of refilling lives.
	/// </summary>
	private bool isRefillingWithVideo;
	/// <summary>
	/// Defaults to true but is recomputed in both Awake and ViewWillAppear.
	/// </summary>
	private bool shouldShowAdButton = true;


	#region Convenience Accessors

	private ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}

	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	private GameController GameController
	{
		get { return Singleton<GameController>.Instance; }
	}

	#endregion


	private void Awake()
	{
		// Hides both video objects before the first appearance when ads or the setting rule the
		// button out.
		shouldShowAdButton =
			SpilAds.HasPersonalizedAdsEnabled && DataSheet.Settings.GetBool("show_watch_ad_out_of_lives");
		if (!shouldShowAdButton)
		{
			objectVideoNormal.SetActive(false);
			objectVideoDisabled.SetActive(false);
		}
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		// Recomputed on every appearance so that a change to the personalized-ads flag is picked
		// up.
		shouldShowAdButton =
			SpilAds.HasPersonalizedAdsEnabled && DataSheet.Settings.GetBool("show_watch_ad_out_of_lives");
		UpdateValues();

		// The diamond button is reset to its normal state every time the screen appears.
		objectDiamondDisabled.SetActive(false);
		objectDiamondNormal.SetActive(true);
	}

	private void OnApplicationFocus(bool isFocused)
	{
		if (!shouldShowAdButton)
		{
			return;
		}

		// Re-querying is needed only while no video is known to be available, and never for
		// players who have bought any IAP.
		if (isVideoAvailable || PlayerData.purchasedAnyIAP)
			return;

		if (isFocused)
			StartCoroutine(ReFocusAdAvailable());
	}

	private IEnumerator ReFocusAdAvailable()
	{
		if (PlayerData.purchasedAnyIAP)
			yield break;

		// Waits 0.2 seconds after focus returns before asking for ad availability.
		yield return CoroutineUtil.WaitForSeconds(0.2f);

		SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
	}

	private void RequestAvailableResponse(bool available)
	{
		if (gameObject == null)
		{
			return;
		}
		// Exactly one of the normal and disabled video objects is left active, each behind its own
		// null check.
		isVideoAvailable = available;
		if (objectVideoNormal != null)
		{
			objectVideoNormal.SetActive(isVideoAvailable);
		}
		if (objectVideoDisabled != null)
		{
			objectVideoDisabled.SetActive(!isVideoAvailable);
		}
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		UREvents.SetCurrentScreen("Out Of Lives");
	}

	public override void ViewWillDisappear(bool animated)
	{
		isVideoAvailable = false;

		base.ViewWillDisappear(animated);
	}

	private void GoBackToGame(bool didGameRestart, bool checkPowerups)
	{
		// If either the level manager or the navigation controller is missing, nothing happens.
		if (LevelManager.Instance != null && NavigationController != null)
		{
			LevelManager.Instance.ResetGame(didGameRestart, checkPowerups, false);
			NavigationController.PopViewController(true);
		}
	}

	private void UpdateValues()
	{
		var diamonds = (int) PlayerData.Currencies.currencyData.diamondAmount;
		// int.Parse throws if the setting is not an integer string.
		var refillDiamondCost = int.Parse(DataSheet.Settings.Get("lives_refill_diamondcost"));
		textDiamondsAmount.text = diamonds.ToString();
		textDiamondsButtonCostNormal.text = refillDiamondCost.ToString();
		textDiamondsButtonCostDisabled.text = refillDiamondCost.ToString();

		// The fallback "4" stays when no branch below replaces it, such as when the character
		// data, unlock or stat effect cannot be found.
		string livesRefillAmount = "4";
		if (GameController.IsEndlessMode())
		{
			livesRefillAmount = DataSheet.Settings.Get("lives_starting_amount_endless");
		}
		else if (TutorialManager.TutorialState != -1)
		{
			livesRefillAmount = DataSheet.Settings.Get("lives_starting_amount_tutorial");
		}
		else
		{
			var selectedCharacterIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
			var characterData = DataSheet.Characters.GetCharacterByIdentifier(selectedCharacterIdentifier);
			var characterUnlock = PlayerData.CharacterUnlocks.GetCharacterById(selectedCharacterIdentifier);
			if (characterData != null && characterUnlock != null)
			{
				// For example, startingStatThree 2 plus statThreeUpgradeCounter 1 gives level 3.
				// If that level's effect has value2 2.6, RoundToInt gives 3 and the labels read
				// "×3".
				int statThreeLevel = characterData.startingStatThree + characterUnlock.statThreeUpgradeCounter;
				DataStatUpgrade statUpgrade = DataSheet.StatUpgrades.GetStatUpgradeForLevel(statThreeLevel);
				if (statUpgrade != null)
				{
					DataStatUpgrade.StatEffect livesStat = statUpgrade.GetStatEffect(true, 3);
					if (livesStat != null)
					{
						var initialAmount = Mathf.RoundToInt(livesStat.value2);
						livesRefillAmount = initialAmount.ToString();
					}
				}
			}
		}

		// The two labels use different characters before the number: a multiplication sign and a
		// letter x.
		textLivesRefillAmount.text = "×" + livesRefillAmount;
		textLivesRefillAmountNoPowerup.text = "x" + livesRefillAmount;

		if (!shouldShowAdButton)
		{
			objectVideoNormal.SetActive(false);
			objectVideoDisabled.SetActive(false);
		}
		else if (LevelManager.Instance.LivesRefilledWithVideoWatched)
		{
			objectVideoNormal.SetActive(false);
			objectVideoDisabled.SetActive(true);
		}
		else
		{
			// Shows the disabled state until the request answers. IAP purchasers are never asked,
			// so they keep the disabled state.
			RequestAvailableResponse(false);
			if (!PlayerData.purchasedAnyIAP)
				SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
		}

		var isNormalModeRetry = GameController.GameMode == GameMode.Normal; 
		var isUserCreated = GameController.GameMode == GameMode.UserCreated;
		// The no-powerup rewards show only in UserCreated mode, and the ticket cost icon shows
		// only in Normal mode.
		objectRewardsNoPowerup.SetActive(isUserCreated);
		objectTicketCostIcon.SetActive(isNormalModeRetry);
	}

	public void OnRefillByVideoClick()
	{
		// Clicks are ignored while no video is known or while the disabled object is showing.
		if (!isVideoAvailable || objectVideoDisabled.activeSelf)
		{
			return;
		}

		// Must be set before Show so that OnVideoWatched treats the result as a lives refill.
		isRefillingWithVideo = true;

		FabricEvents.LogShowVideoAdEvent("Ticket Refill ( Out of lives screen )");
		UREvents.TrackShowVideoAdEvent("Ticket Refill ( Out of lives screen )");
		SpilAds.Show(enumAdType.RewardVideo, OnVideoWatched);
	}

	public void OnRefillByDiamondsClick()
	{
		var refillDiamondCost = int.Parse(DataSheet.Settings.Get("lives_refill_diamondcost"));
		// A negative amount deducts the cost. A false result leaves lives untouched and opens one
		// of three purchase paths, tried in order.
		if (!PlayerData.Currencies.AddDiamonds(-refillDiamondCost, "Refill Lives", "Out of Lives"))
		{
			// Check for limited offer
			var iapLimitedOfferDiamond = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");
			// The offer counts as available only when the store view is assigned and the cooldown
			// check for the offer key returns true.
			var isLimitedOfferDiamondAvailable = storeIAPPopupView != null && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds");

			if (isLimitedOfferDiamondAvailable)
			{
				storeIAPPopupView.ShowPurchaseButton(iapLimitedOfferDiamond, true);
			}
			// No limited offer avaliable, show normal popup
			else if (instantBuyDiamondPopupView != null)
			{
				instantBuyDiamondPopupView.ShowBuyDiamondsPopup(refillDiamondCost);
			}
			else
			{
				PopupUtil.Show("purchase_notenoughdiamonds", true, OnPopupToStore);
			}

			return;
		}

		// In Normal mode a refill is also recorded as a use of the shield powerup.
		if (GameController.GameMode == GameMode.Normal)
		{
			LevelManager.Instance.OnPowerupUsed("PU_Shield");
		}

		SpilWalletUtil.SendWalletEvent("Refill Lives");

		// The diamond path passes (false, false) here, while the video path passes (false, true).
		LevelManager.Instance.SetLivesToInitialAmount(false, false);
		// A refill resumes the level as it stands: no restart and no powerup check.
		GoBackToGame(false, false);
	}

	public void OnRetryButtonClick()
	{
		var ticketsNeeded = 1;
		// Retries during a tutorial cost no tickets.
		if (TutorialManager.TutorialState != -1) { ticketsNeeded = 0;}
		var HasEnoughTickets = PlayerData.Currencies.HasEnoughTicketsForValue(ticketsNeeded);

		// Retrying a level in the level editor ( User created )
		if (GameController.GameMode == GameMode.UserCreated)
		{
			// UserCreated retries are free and skip the ticket check entirely.
			LevelManager.Instance.SetCheckPoint(null, Vector3.zero, default(Quaternion)); // No checkpoints in this game mode
			LevelManager.Instance.SetLivesToInitialAmount(true, false);
			GoBackToGame(true, true);
		}
		// Retry from normal game mode to level start
		else if (HasEnoughTickets && PlayerData.Currencies.AddTickets(-ticketsNeeded, "Retry Game", "Out of Lives", trackDifference: true))
		{
			SpilWalletUtil.SendWalletEvent("Retry Game");

			LevelManager.Instance.SetCheckPoint(null, Vector3.zero, default(Quaternion)); // No checkpoints in this game mode
			LevelManager.Instance.SetLivesToInitialAmount(true, false);

			GoBackToGame(true, true);
		}
		// Player has not enough tickets for a retry
		else
		{
			// A video watched from here leaves isRefillingWithVideo false, so OnVideoWatched
			// grants a ticket and retries.
			TicketUtil.HandleNotEnoughTickets(isVideoAvailable, OnVideoWatched, OnPopupToStore);
		}
	}

	private void OnVideoWatched(bool success)
	{
		// Returns without effect if the level manager or the player data is gone when the ad
		// callback arrives.
		if (LevelManager.Instance == null || PlayerData == null)
		{
			return;
		}

		// After any video result the video button is shown disabled.
		if (objectVideoNormal != null && objectVideoDisabled != null)
		{
			objectVideoNormal.SetActive(false);
			objectVideoDisabled.SetActive(true);
		}

		if (success)
		{
			if (isRefillingWithVideo)
			{
				isRefillingWithVideo = false;
				if (GameController.GameMode == GameMode.Normal)
				{
					LevelManager.Instance.OnPowerupUsed("PU_Shield");
				}
				LevelManager.Instance.SetLivesToInitialAmount(false, true);
				GoBackToGame(false, false);
			}
			else
			{
				// The ticket is granted and then spent by OnRetryButtonClick. For example, 0
				// tickets becomes 1, and the Normal-mode retry spends it back to 0. During a
				// tutorial the retry costs 0, so the ticket is kept.
				var ticketReward = 1;
				PlayerData.Currencies.AddTickets(ticketReward, "Refill Lives", "Out of Lives", trackDifference: true);
				SpilWalletUtil.SendWalletEvent("Retry Game");
				OnRetryButtonClick();
			}
		}
		else
		{
			// After a failed video the button goes back to disabled and availability is asked for
			// again, unless the player has bought any IAP.
			RequestAvailableResponse(false);
			if (!PlayerData.purchasedAnyIAP) SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
		}
	}

	private void OnPopupToStore()
	{
		// Records the store as the navigation target before the main menu scene is loaded.
		PlayerData.navigateToToken = NavigateToType.Store;
		GameController.LoadMainMenuScene(false, true, false);
	}

	public void OnMenuButtonClick()
	{
		// The menu destination depends on the mode: the world map for Normal, the stored source
		// for UserCreated, and none for any other mode.
		if (GameController.GameMode == GameMode.Normal)
		{
			PlayerData.navigateToToken = NavigateToType.Worldmap;
		}
		else if (GameController.GameMode == GameMode.UserCreated)
		{
			PlayerData.navigateToToken = PlayerData.userCreatedSource;
		}
		else
		{
			PlayerData.navigateToToken = NavigateToType.None;
		}

		GameController.LoadMainMenuScene(false, true, true);
	}

	public override void Back()
	{
		// Back first closes the instant-buy popup if it is showing. Only otherwise does it act
		// like the menu button.
		if (instantBuyDiamondPopupView != null && instantBuyDiamondPopupView.IsShowing)
		{
			instantBuyDiamondPopupView.Hide();
			return;
		}

		OnMenuButtonClick();
	}
}
