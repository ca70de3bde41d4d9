/*
 * Offers three randomly drawn powerups before a level. Each can be bought with diamonds, and at
 * most one slot can be unlocked by watching a rewarded video instead. When the view appears it
 * draws new powerups and redraws the slots. On enable and when the app regains focus it asks the
 * ad service whether a rewarded video is available; SetAdAvailable then picks the free slot and
 * redraws again. Bought consumable powerups are selected at once, while others are queued and
 * passed to the level manager when the level starts. Starting the level saves player data, fires
 * onPowerupSelectedCallback and pops the view.
 */
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public sealed class PowerupViewController : TSViewController
{
	/// <summary>
	/// Used whenever a powerup's diamondCost is -1.
	/// </summary>
	private const int C_defaultDiamondCost = 3;

	[SerializeField] private PowerupContainer powerupOne;

	[SerializeField] private PowerupContainer powerupTwo;

	[SerializeField] private PowerupContainer powerupThree;

	[Header("Text elements")]
	[SerializeField] private Text textPlayerDiamondsValue;

	[SerializeField] private Text textHighscore;

	[Header("Misc objects")]
	[SerializeField] private GameObject inputblockingBlackOverlay;

	[SerializeField] private GameObject highscoreRootObj;

	[Header("External objects")]
	[SerializeField] private IAPInstantBuyCurrencyPopupView instantBuyDiamondsView;

	[SerializeField] private IAPStoreView storeIAPPopupView;

	[SerializeField] private SpriteCollectionSO spriteCollectionSO;

	public System.Action onPowerupSelectedCallback;

	/// <summary>
	/// Once set, ad availability answers and focus checks are ignored, so the free slot cannot
	/// change after a purchase.
	/// </summary>
	private bool userHasAlreadyBoughtAPowerup;

	private List<DataPowerup> activePowerupData = new List<DataPowerup>();

	/// <summary>
	/// Slot index of the video being shown; OnWatchedVideoAd reads it and resets it to -1.
	/// </summary>
	private int activeVideoAdIndex = -1;

	private bool ignoreInput;

	private float currentCooldownIgnoreInput;

	private bool isVideoAvailable;

	/// <summary>
	/// -1 means no free slot has been chosen yet, int.MinValue means the video offer is switched
	/// off by the setting, and 0 to 2 is the free slot.
	/// </summary>
	private int randomFreePowerup = -1;

	/// <summary>
	/// Non-consumable powerups bought during this visit, applied when the level starts.
	/// </summary>
	private List<DataPowerup> powerupsNeededToActivateOnStart = new List<DataPowerup>();

	private ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}

	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		// Reset on every appearance. When the setting is off, int.MinValue stops all ad requests
		// from OnEnable, focus and ReFocusAdAvailable.
		randomFreePowerup = DataSheet.Settings.GetBool("powerups_activate_random_rewarding_video") ? -1 : int.MinValue;

		isVideoAvailable = false;
		userHasAlreadyBoughtAPowerup = false;
		ignoreInput = false;

		if (inputblockingBlackOverlay != null)
		{
			inputblockingBlackOverlay.SetActive(false);
		}

		if (TutorialManager.TutorialState == 13) {
            Singleton<TutorialManager>.Instance.ShowStep("step_14", 14);
        }

		UpdateValues();
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		UREvents.SetCurrentScreen("Powerups");
	}

	private void OnEnable()
	{
		if (isVideoAvailable)
		{
			return;
		}

		powerupsNeededToActivateOnStart.Clear();

		if (!userHasAlreadyBoughtAPowerup &&
		    randomFreePowerup != int.MinValue)
		{
			StartCoroutine(ReFocusAdAvailable());
		}
	}

	void UpdateValues()
	{
		// Clears any pending video slot, since the slots are about to be redrawn.
		activeVideoAdIndex = -1;

		textPlayerDiamondsValue.text = PlayerData.Currencies.currencyData.diamondAmount.ToString();

		// Each call draws a fresh set, so calls from SetAdAvailable also replace the powerups on
		// screen.
		activePowerupData = DataSheet.Powerups.GetUniqueRandomPowerups(3);

		// All three slots are refreshed here.
		UpdatePowerup(powerupOne, 0, activePowerupData.Count > 0 && randomFreePowerup == 0);
		UpdatePowerup(powerupTwo, 1, activePowerupData.Count > 1 && randomFreePowerup == 1);
		UpdatePowerup(powerupThree, 2, activePowerupData.Count > 2 && randomFreePowerup == 2);

		float recordTime = (float) PlayerData.LevelScores.GetLevelFastestTimeById((int)PlayerData.selectedLevelIndex);

		// float.MaxValue means no recorded time, which hides the highscore block. A time of
		// exactly 3600 is shown as zeros.
		bool recordTimeExists = recordTime != float.MaxValue;
		highscoreRootObj.SetActive(recordTimeExists);

		if (textHighscore != null)
		{
			textHighscore.text = (recordTime != float.MaxValue && recordTime != 3600f)
				? TimeToStringUtil.SecondsToStringMMSSZZ(recordTime)
				: "00:00.00";
		}
	}
	/// <summary>
	/// Fills one slot. The free flag is dropped when no video is available. A free slot's
	/// identifier is stored in previousRandomPowerupIdentifier, and DetermineRandomFreePowerup
	/// avoids that identifier next time.
	/// </summary>
	private void UpdatePowerup(PowerupContainer container, int index, bool isFreeWithVideo)
	{
		var powerup = activePowerupData[index];

		string powerupIdentifier = (string)powerup.identifier;

		if (isFreeWithVideo && !isVideoAvailable)
		{
			isFreeWithVideo = false;
		}

		if (isFreeWithVideo)
		{
			PlayerData.previousRandomPowerupIdentifier = powerupIdentifier;
		}

		int powerupCost = (int)powerup.diamondCost;
		if (powerupCost == -1)
		{
			powerupCost = C_defaultDiamondCost;
		}

		container.buttonContainer.SetActive(true);

		if (container.mainImage != null)
		{
			// The current sprite is kept when no large sprite is found for the identifier.
			var sprite = spriteCollectionSO.GetSpriteLargeByIdentifier(powerupIdentifier);
			if (sprite != null)
			{
				container.mainImage.sprite = sprite;
			}
		}

		container.textTitle.text = TSLocalization.GetTranslation(powerup.nameTranslationKey);

		container.buttonWatchVideo.gameObject.SetActive(isFreeWithVideo);
		container.buttonBuyUsingDiamonds.gameObject.SetActive(!isFreeWithVideo);

		if (container.textPowerupCount != null && container.textPowerupCount.isActiveAndEnabled)
		{
			container.textPowerupCount.text = powerup.amount + "×";
		}

		if (!string.IsNullOrEmpty(powerup.saleBanner))
		{
			container.objectDiscountBanner.SetActive(!string.IsNullOrEmpty(powerup.saleBanner));
			container.textDiscount.text = powerup.saleBanner;
		}

		// During a tutorial only the diamond button shows, and the method returns before writing
		// the cost text.
		if (TutorialManager.TutorialState != -1)
		{
			container.buttonWatchVideo.gameObject.SetActive(false);
			container.buttonBuyUsingDiamonds.gameObject.SetActive(true);
			return;
		}

		string cost = powerupCost + "";
		container.textDiamondCostEnough.text = cost;
	}

	/// <summary>
	/// During a tutorial this does nothing. Otherwise it closes the instant-buy popup if that is
	/// open, or else starts the level.
	/// </summary>
	public override void Back()
	{
		if (TutorialManager.TutorialState != -1) {
            return;
        }
		
		if (instantBuyDiamondsView.IsShowing)
		{
			instantBuyDiamondsView.Hide();
		}
		else
		{
			OnStartLevelButtonClicked();
		}
	}

	public void OnStartLevelButtonClicked()
	{
		// Blocked while a video ad's input cooldown is running.
		if (ignoreInput)
		{
			return;
		}

		// Null entries are skipped. Consumables never reach this list, because they were selected
		// at purchase.
		for (int a = 0; a < powerupsNeededToActivateOnStart.Count; ++a)
		{
			DataPowerup powerup = powerupsNeededToActivateOnStart[a];
			if (powerup == null)
			{
				continue;
			}
			ActivatePowerupEffects(powerup);
		}

		Singleton<GameController>.Instance.SavePlayerData();

		onPowerupSelectedCallback?.Invoke();

		if (NavigationController != null)
		{
			NavigationController.PopViewController();
		}
	}

	public void OnBuyDiamondsButtonClicked(int index)
	{
		if (ignoreInput)
		{
			return;
		}

		int powerupCost = (int)activePowerupData[index].diamondCost;

		if (powerupCost == -1)
		{
			powerupCost = C_defaultDiamondCost;
		}

		// Tutorial step 14 makes the purchase free.
		if (TutorialManager.TutorialState == 14) {
            powerupCost = 0;
        }

		// When diamonds are short, nothing is bought. The limited diamond offer is shown if that
		// key is on cooldown and a store popup exists; otherwise the instant-buy popup opens for
		// the cost.
		if (!PlayerData.Currencies.HasEnoughDiamondsForValue(powerupCost))
		{
			string iapKey = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");
			bool isLimitedOfferActive =
				storeIAPPopupView != null && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds");

			if (isLimitedOfferActive)
			{
				storeIAPPopupView.ShowPurchaseButton(iapKey, true);
			}
			else
			{
				instantBuyDiamondsView.ShowBuyDiamondsPopup(powerupCost);
			}
			return;
		}

		// A negative amount deducts the cost. The powerup is applied and the wallet event is sent
		// only if the deduction succeeds.
		if (PlayerData.Currencies.AddDiamonds(-powerupCost, SpilWalletUtil.Reason_ItemBought, "Powerup"))
		{
			ApplyPowerupForIndex(index);
			SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_ItemBought);
		}
		else
		{
			Debug.LogError("Unable to purchase powerup " + activePowerupData[index].type + " cost: " + powerupCost);
		}

		// In tutorial step 14 the tutorial moves on to step 15 and the level starts straight after
		// the purchase.
		if (TutorialManager.TutorialState == 14) {
			Singleton<TutorialManager>.Instance.HideStep("step_14");
			Singleton<TutorialManager>.Instance.ShowStep("step_15", 15);
			OnStartLevelButtonClicked();
		}

	}

	/// <summary>
	/// Any index other than 0 or 1 hides the third slot's buttons.
	/// </summary>
	void DisableButtonsAfterBuyForIndex(int index)
	{
		if (index == 0)
		{
			powerupOne.buttonContainer.SetActive(false);
		}
		else if (index == 1)
		{
			powerupTwo.buttonContainer.SetActive(false);
		}
		else
		{
			powerupThree.buttonContainer.SetActive(false);
		}
	}

	private void ActivatePowerupEffects(DataPowerup powerup)
	{
		if (powerup.isConsumable)
		{
			return;
		}

		SingleSceneSingleton<LevelManager>.Instance.OnPowerupUsed(powerup.identifier, false);
	}

	/// <summary>
	/// Does nothing in tutorial step 14, without a video, or with no powerups. Otherwise it keeps
	/// drawing a slot until that slot's identifier is non-empty and differs from the previous free
	/// one.
	/// </summary>
	private void DetermineRandomFreePowerup()
	{
		if (TutorialManager.TutorialState == 14) {
            return;
        }

		if (!isVideoAvailable ||
		    activePowerupData.Count < 1)
		{
			return;
		}

		string tempIdentifier = string.Empty;

		do
		{
			randomFreePowerup = Random.Range(0, activePowerupData.Count);
			tempIdentifier = (string) activePowerupData[randomFreePowerup].identifier;
		} while (PlayerData.previousRandomPowerupIdentifier == tempIdentifier ||
		         string.IsNullOrEmpty(tempIdentifier));
	}

	/// <summary>
	/// Counts the cooldown down in unscaled time. When it runs out, input is restored and the
	/// overlay hidden, even if the ad callback has not arrived yet.
	/// </summary>
	private void Update()
	{
		if (!ignoreInput) {
            return;
        }

		if (currentCooldownIgnoreInput > 0.0f)
		{
			currentCooldownIgnoreInput -= Time.unscaledDeltaTime;
		}
		else
		{
			ignoreInput = false;
			if (inputblockingBlackOverlay != null)
			{
				inputblockingBlackOverlay.SetActive(false);
			}
		}
	}

	public void OnWatchVideoButtonClicked(int index)
	{
		if (ignoreInput)
		{
			return;
		}

		// Stored so the ad callback knows which slot to grant.
		activeVideoAdIndex = index;
		DisableInputWithCooldown();

		FabricEvents.LogShowVideoAdEvent("Powerup");
		UREvents.TrackShowVideoAdEvent("Powerup");
		SpilAds.Show(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, OnWatchedVideoAd);
	}

	void DisableInputWithCooldown()
	{
		if (inputblockingBlackOverlay != null)
		{
			inputblockingBlackOverlay.SetActive(true);
		}

		ignoreInput = true;
		currentCooldownIgnoreInput = 5.0f;
	}

	/// <summary>
	/// On success, input is restored and the slot is granted as a watched-ad reward. On failure the
	/// video is marked unavailable and availability is requested again unless the player has made
	/// any in-app purchase; input then stays blocked until the cooldown ends.
	/// </summary>
	private void OnWatchedVideoAd(bool success)
	{
		int index = activeVideoAdIndex;

		activeVideoAdIndex = -1;

		if (success)
		{
			ignoreInput = false;

			if (inputblockingBlackOverlay != null)
			{
				inputblockingBlackOverlay.SetActive(false);
			}

			if (index < activePowerupData.Count)
			{
				ApplyPowerupForIndex(index, true);
			}
		}
		else
		{
			isVideoAvailable = false;

			if (!PlayerData.purchasedAnyIAP)
			{
				SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, SetAdAvailable);
			}
		}
	}

	/// <summary>
	/// Marks a purchase, so later ad answers are ignored. It refreshes the diamond label, because
	/// the diamond purchase path has just deducted diamonds, and hides the slot's buttons.
	/// </summary>
	private void ApplyPowerupForIndex(int index, bool hasWatchedAd = false)
	{
		userHasAlreadyBoughtAPowerup = true;

		if (activePowerupData.IsInRange(index))
		{
			var powerup = activePowerupData[index];
			if (powerup != null)
			{
				if (powerup.isConsumable)
				{
					PlayerData.Powerups.SelectPowerup(powerup.type);
				}
				else
				{
					powerupsNeededToActivateOnStart.Add(powerup);
				}

				// Watched-ad grants get their own reason and send the wallet event here. Diamond
				// purchases send theirs in OnBuyDiamondsButtonClicked.
				string reason = hasWatchedAd ? 
					$"{SpilWalletUtil.Reason_RewardAds} - Free Powerup {powerup.type} - Powerup" 
					: SpilWalletUtil.Reason_ItemBought;
				
				PlayerData.Powerups.AddPowerupCount(powerup.type, 1, reason, "Powerup");

				if (hasWatchedAd) {
                    SpilWalletUtil.SendWalletEvent(reason);
                }
			}
		}

		textPlayerDiamondsValue.text = PlayerData.Currencies.currencyData.diamondAmount.ToString();
		DisableButtonsAfterBuyForIndex(index);
	}

	/// <summary>
	/// The free slot is picked only while randomFreePowerup is still -1, so only once per
	/// appearance; the slots are redrawn after every answer.
	/// </summary>
	public void SetAdAvailable(bool adAvailable)
	{
		if (userHasAlreadyBoughtAPowerup)
		{
			return;
		}

		isVideoAvailable = adAvailable;

		if (randomFreePowerup == -1)
		{
			DetermineRandomFreePowerup();
		}

		UpdateValues();
	}

	private void OnApplicationFocus(bool isFocused)
	{
		// Re-requests a video on regaining focus only while no video is known, the offer is on, no
		// in-app purchase was made and nothing has been bought.
		if (isVideoAvailable ||
		    randomFreePowerup == int.MinValue ||
		    PlayerData.purchasedAnyIAP)
		{
			return;
		}

		if (userHasAlreadyBoughtAPowerup)
		{
			return;
		}

		if (isVideoAvailable)
		{
			return;
		}

		if (isFocused)
		{
			StartCoroutine(ReFocusAdAvailable());
		}
	}

	private IEnumerator ReFocusAdAvailable()
	{
		if (PlayerData.purchasedAnyIAP)
		{
			yield break;
		}

		// The offer flag is checked again after the half-second wait, because it can change during
		// it.
		yield return CoroutineUtil.WaitForSeconds(0.5f);

		if (randomFreePowerup == int.MinValue)
		{
			yield break;
		}

		SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, SetAdAvailable);
	}

	/// <summary>
	/// Serializable references for one slot, assigned in the inspector.
	/// </summary>
	[System.Serializable]
	public class PowerupContainer
	{
		public Text textTitle;

		public Button buttonBuyUsingDiamonds;

		public Text textDiamondCostEnough;

		public Button buttonWatchVideo;

		public Button buttonOutOfDiamonds;

		public Text textDiamondCostNotEnough;

		public Text textPowerupCount;

		public GameObject objectDiscountBanner;

		public Text textDiscount;

		public Image mainImage;

		/// <summary>
		/// Hidden after a purchase so the slot cannot be bought twice.
		/// </summary>
		public GameObject buttonContainer;
	}
}
