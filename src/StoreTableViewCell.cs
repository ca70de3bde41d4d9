/*
 * Binds one store product to a recycled scroller cell and carries out its purchase. SetData
 * derives flags from the product's category string, returns early for VIP products, and otherwise
 * sets the title, price texts, images, limited-offer timer, highlight objects and visible buttons.
 * Update keeps the offer countdown text current while its timer object is active.
 * OnPurchaseClicked routes to a rewarded video, to spending gold or diamonds, or to a real-money
 * IAP whose callback grants diamonds or pack rewards. isPurchasing blocks repeat clicks until the
 * chosen path clears it, and the owning StoreTableViewHandler supplies icons, popups, overlays and
 * data reloads.
 */
using System;
using System.Collections.Generic;

using EnhancedUI.EnhancedScroller;

using UnityEngine;
using UnityEngine.UI;

using TSGUI;
using SpilGames.Unity.Localization;
using SpilGames.Unity.Base.SDK;
using CodeStage.AntiCheat.ObscuredTypes;

using ExtensionMethods;
using TR.CoreGameplay.MonetizationSystem;

public sealed class StoreTableViewCell : EnhancedScrollerCellView
{
	#region Inspector
	
	[Header("Texts")]
	[SerializeField]
	private Text textProductTitle;

	[SerializeField]
	private Text textDiscount;

	[SerializeField]
	private Text textAmountBannerValue;

	[SerializeField]
	private Text textPackLimitedTimeValue;
	

	[Header("Images")]
	[SerializeField]
	private Image imageProductType;

	[SerializeField]
	private Image imageProduct;

	[SerializeField]
	private Image imagePurchaseWith;

	
	[Header("GameObjects")]
	[SerializeField]
	private GameObject imageAmountBanner;

	[SerializeField]
	private GameObject objectPackTimeLeft;

	[SerializeField]
	private GameObject objectDescriptionContainer;

	[SerializeField]
	private GameObject buttonDiscount;

	[SerializeField]
	private GameObject buttonNormal;

	[SerializeField]
	private GameObject buttonVideo;

	[SerializeField]
	private GameObject objectDisablesAds;

	[SerializeField]
	private List<GameObject> specialHighlightObjects;

	[Header("Purchase Buttons")]
	[SerializeField]
	private PurchaseButton purchaseButtonNormal;

	[SerializeField]
	private PurchaseButton purchaseButtonSale;


	[Header("External items")]
	[SerializeField]
	private PackIcons packIcons;

	#endregion

	/// <summary>
	/// Serialized from the inspector; either Text may be left unassigned, and SetTexts skips a null
	/// one.
	/// </summary>
	[Serializable]
	public class PurchaseButton
	{
		public GameObject gameObject;
		public Text currentPrice;
		public Text oldPrice;

		public void SetTexts(string currentPriceText, string oldPriceText)
		{
			if (currentPrice != null)
			{
				currentPrice.text = currentPriceText;
			}

			if (oldPrice != null)
			{
				oldPrice.text = oldPriceText;
			}
		}
	}
	#region private
	
	private StoreTableViewHandler owner;
	/// <summary>
	/// The product last passed to SetData; every purchase method reads it, so a click acts on
	/// whatever was bound most recently.
	/// </summary>
	private StoreProductData cachedData = null;
	/// <summary>
	/// Cooldown key whose remaining time the timer shows. It is reset to null on each bind, set
	/// only for limited-time offers, and its cooldown is set to DateTime.MinValue after a
	/// successful IAP.
	/// </summary>
	private string currentPackLimitedOfferKey = null;
	/// <summary>
	/// Seconds of unscaled time left until Update rewrites the countdown text.
	/// </summary>
	private float updateTicketRefreshCooldown = 0;

	/// <summary>
	/// Set on click and cleared on each exit of the purchase paths that are shown, including
	/// failures, so a second click in between only logs an error.
	/// </summary>
	private bool isPurchasing;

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

	#endregion

	/// <summary>
	/// For VIP products only the product type sprite is assigned before returning.
	/// </summary>
	public void SetData(StoreTableViewHandler owner, StoreProductData data)
	{

		this.owner = owner;
		cachedData = data;
		currentPackLimitedOfferKey = null;

        #region Product Type Image
        // Categories not listed here, such as "pack", leave the type image's sprite unchanged.
        if (data.category == "diamonds")
		{
            imageProductType.sprite =  TRResources.Load<Sprite>("GUI/General/Medium/diamond");
        }
		else if (data.category == "gold" || data.category == "video")
		{
            imageProductType.sprite = TRResources.Load<Sprite>("GUI/General/Medium/gold");
        }
		else if (data.category == "tickets")
		{
            imageProductType.sprite = TRResources.Load<Sprite>("GUI/General/Medium/ticket");
        }
		else if (data.category == "noads")
		{
            imageProductType.sprite = TRResources.Load<Sprite>("GUI/General/Medium/noads");
        }
        #endregion

        bool ad = data.category == "video";
        bool regularPack = data.category == "pack";
        bool adRemovalPack = (data.category == "noads");
        bool isVipProduct = (data.category == "vip" || data.isVIP);

        if (isVipProduct)
        {
            return;
        }
        
        #region Product Title

        if (textProductTitle != null)
        {
			textProductTitle.text = data.title; 
		}
        #endregion

        #region Removal of Ads (Banner on the product images)
        // Shown only to players who have not bought any IAP, on products other than "noads" that
        // are packs or have a real-money price. For example, a product priced only in diamonds has
        // an empty moneyCost, so it shows no banner.
        bool showDisableAdsBanner = !PlayerData.purchasedAnyIAP && !adRemovalPack && (regularPack || (!string.IsNullOrEmpty(data.moneyCost)));
		
		if (objectDisablesAds != null)
		{
			objectDisablesAds.gameObject.SetActive(showDisableAdsBanner);
		}
        #endregion

        #region Cost Texts
        string currentPriceText = string.Empty;
        string oldPriceText = string.Empty;

		// Branches are tried in the order video, pack, noads, real money, diamonds, gold, and the
		// first match wins. Currency prices clear the old price and show the matching currency
		// icon; if no branch matches, both texts stay empty.
		if (ad)
		{
            currentPriceText = TSLocalization.GetTranslation("common_monotize_earn_btn"); 
            oldPriceText = currentPriceText;

            imagePurchaseWith.gameObject.SetActive(false);

            if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(false); 
			}
		}
		else if (regularPack)
		{
			currentPriceText = data.moneyCost;
			oldPriceText = data.oldMoneyCost;

			imagePurchaseWith.gameObject.SetActive(false);

			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(false);
			}
		}
		else if (adRemovalPack)
		{
			currentPriceText = data.moneyCost;
			oldPriceText = data.oldMoneyCost;
			
			imagePurchaseWith.gameObject.SetActive(false);

			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(false);
			}
		}
		else if (!string.IsNullOrEmpty(data.moneyCost))
		{
			currentPriceText = data.moneyCost;
			oldPriceText = data.oldMoneyCost;

			imagePurchaseWith.gameObject.SetActive(false);

			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(false);
			}
		}
		else if (data.diamondCost > 0)
		{
			currentPriceText = data.diamondCost.ToString();
			oldPriceText = null;

			imagePurchaseWith.gameObject.SetActive(true);

			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(false);
			}

			imagePurchaseWith.sprite = TRResources.Load<Sprite>("GUI/General/Medium/diamond");
		}
		else if (data.goldCost > 0)
		{
			currentPriceText = data.goldCost.ToString();
			oldPriceText = null;

			imagePurchaseWith.gameObject.SetActive(true);

			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(false);
			}
			imagePurchaseWith.sprite = TRResources.Load<Sprite>("GUI/General/Medium/gold");
		}

        #endregion

        #region Images
        // For non-pack products, a non-empty old price marks the offer as limited time, and the
        // highlights follow whether the offer key is currently on cooldown.
        if (!regularPack)
		{
			var productSprite = owner.GetIconSprite(data.productImagePath);

			imageProduct.sprite = productSprite;
			imageProductType.gameObject.SetActive(true);

			var showOfferTime = !string.IsNullOrEmpty(cachedData.limitedOfferKey) && PlayerData.CooldownTimes.IsOnCooldown(cachedData.limitedOfferKey);
			var isLimitedTime = !string.IsNullOrEmpty(cachedData.oldMoneyCost);

			if (isLimitedTime)
			{
				currentPackLimitedOfferKey = cachedData.limitedOfferKey;
			}
			
			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(isLimitedTime);
			}

			if (imageAmountBanner != null)
			{
				imageAmountBanner.SetActive(false);
			}

			for (var i = 0; i < specialHighlightObjects.Count; i++)
			{
				var special = specialHighlightObjects[i];
				if (special == null)
				{
					continue;
				}
				special.SetActive(showOfferTime);
			}

			if (objectDescriptionContainer != null)
			{
				objectDescriptionContainer.SetActive(false);
			}
		}
		else
		{
            var productSprite = packIcons.GetSpriteThumbByPack(data.pack);

			// Here an empty key or a key on cooldown both count as showing. For a pack with
			// highlightCell and key "x": on cooldown, the highlight shows; expired, it hides; with
			// no key, isLimitedTime is false, so it hides anyway.
			var showOfferTime = string.IsNullOrEmpty(data.pack.limitedOfferKey) || PlayerData.CooldownTimes.IsOnCooldown(data.pack.limitedOfferKey);

			if (imageProduct != null)
			{
				imageProduct.sprite = productSprite;
			}

			if (imageProductType != null)
			{
				imageProductType.gameObject.SetActive(false);
			}

			var isLimitedTime = !string.IsNullOrEmpty(cachedData.pack.limitedOfferKey);

			if (objectPackTimeLeft != null)
			{
				objectPackTimeLeft.SetActive(isLimitedTime);
			}

			if (imageAmountBanner != null)
			{
				imageAmountBanner.SetActive(data.pack.shouldShowBanner);
			}

			if (textAmountBannerValue != null)
			{
				var rewardList = DataSheet.General.GetSingleRewardCollectionById(data.pack.packRewardKey);
				// Shows the number of reward entries followed by ×, so a collection of 3 rewards
				// reads "3×".
				textAmountBannerValue.text = rewardList.Count + "×";
			}

			if (isLimitedTime)
			{
				currentPackLimitedOfferKey = cachedData.pack.limitedOfferKey;
			}
			
			for (var i = 0; i < specialHighlightObjects.Count; i++)
			{
				var special = specialHighlightObjects[i];
				if (special == null)
				{
					continue;
				}
				special.SetActive(isLimitedTime && data.pack.highlightCell && showOfferTime);
			}

			if (objectDescriptionContainer != null)
			{
				objectDescriptionContainer.SetActive(!string.IsNullOrEmpty(data.pack.flavorTextKey));
			}
		}
        #endregion

        #region Buttons (Ads or Purchase)
        // Video products show only the video button. Others show the normal button, plus the
        // discount button when discount text is present.
        if (ad)
		{
			buttonDiscount.SetActive(false);
			buttonVideo.SetActive(true);
			buttonNormal.SetActive(false);
		}
		else
		{
			buttonDiscount.SetActive(!string.IsNullOrEmpty(data.discount));
			buttonVideo.SetActive(false);
			buttonNormal.SetActive(true);
		}

        #endregion

        #region Discount Text Values and purchase buttons alterations

        textDiscount.text = data.discount;

		// The sale button replaces the normal one whenever an old money price exists, and neither
		// shows for video. Both still receive the same price texts.
		bool showSalePurchaseButton = !string.IsNullOrEmpty(data.oldMoneyCost);

        if (purchaseButtonNormal.gameObject != null)
		{
			purchaseButtonNormal.gameObject.SetActive(!ad && !showSalePurchaseButton);
		}

		if (purchaseButtonSale.gameObject != null)
		{
			purchaseButtonSale.gameObject.SetActive(!ad && showSalePurchaseButton);
		}

		purchaseButtonNormal.SetTexts(currentPriceText, oldPriceText);
		purchaseButtonSale.SetTexts(currentPriceText, oldPriceText);

        #endregion
    }

	/// <summary>
	/// While the timer object is active, counts the cooldown down by unscaled delta time, so it
	/// keeps ticking when timeScale is 0. Once it reaches zero or below, the text is rewritten and
	/// the cooldown restarts at 0.2 seconds.
	/// </summary>
	private void Update()
	{
		if (objectPackTimeLeft != null)
		{
			if (objectPackTimeLeft.activeSelf)
			{
				if (updateTicketRefreshCooldown > 0)
				{
					updateTicketRefreshCooldown -= Time.unscaledDeltaTime;
				}
				else
				{
					if (textPackLimitedTimeValue != null)
					{
						textPackLimitedTimeValue.text = GetPackOfferTimeLeft();
					}
					updateTicketRefreshCooldown = 0.2f;
				}
			}
		}
	}

	/// <summary>
	/// Under one second remaining, the timer object is hidden, which stops further refreshes in
	/// Update; the final value is still formatted and returned.
	/// </summary>
	private string GetPackOfferTimeLeft()
	{
		var seconds = PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(currentPackLimitedOfferKey);
		if (seconds < 1)
		{
			objectPackTimeLeft.SetActive(false);
		}

		return TimeToStringUtil.SecondsToStringHHMMSS(seconds);
	}

	#region On Click Events
	/// <summary>
	/// Passes a callback that reloads the owner's data.
	/// </summary>
	public void OnVIPButtonClick()
	{
		Action onVipSubscribed = () =>
		{
			owner.ReloadData();
		};

		PopupUtil.Show("PopupVIPSubscription", true, onVipSubscribed);
	}

	/// <summary>
	/// Routes video products to the ad flow, products with no money price to gold or diamond
	/// spending, and the rest to the IAP store.
	/// </summary>
	public void OnPurchaseClicked()
	{
		if (isPurchasing)
		{
			Debug.LogError("Already purchasing!");
			return;
		}
		isPurchasing = true;

		if (cachedData.category == "video")
		{
			HandleVideoProduct();
			return;
		}
		else if (string.IsNullOrEmpty(cachedData.moneyCost))
		{
			PurchaseNonIAPProduct();
		}
		else
		{
			// Without an IAP product, the store is reinitialized, a no-internet popup is shown and
			// the guard is cleared.
			if (cachedData.iap == null)
			{
				Singleton<UnityIAP>.Instance.ReInitialize();
				PopupUtil.Show("error_nointernet",true,null);
				isPurchasing = false;
				return;
			}
			
			// Global flag set before purchasing and cleared again in OnIAPPurchaseCallback.
			UnityIAP.IsPurchasing = true;

			if (UnityIAP.CanMakePayments)
			{
				owner.ShowPurchasingOverlay();
				UnityIAP.Purchase(cachedData.iap, OnIAPPurchaseCallback);
			}
            else
            {
                // The failure reason's name does not parse as an integer, so the callback takes
                // its error branch.
                OnIAPPurchaseCallback(UnityEngine.Purchasing.PurchaseFailureReason.PurchasingUnavailable.ToString());
            }
		}
	}

	/// <summary>
	/// In the editor the ad is skipped and treated as watched. Elsewhere it refreshes ad
	/// availability, shows a rewarded video with OnWatchedVideoAd as the callback and logs two
	/// analytics events.
	/// </summary>
	private void HandleVideoProduct()
	{
		if (Application.isEditor)
		{
			OnWatchedVideoAd(true);
			return;
		}

		owner.UpdateAdAvailability();

		SpilAds.Show(enumAdType.RewardVideo, OnWatchedVideoAd);
		
		FabricEvents.LogShowVideoAdEvent("Diamonds Button ( Store Screen )");
		UREvents.TrackShowVideoAdEvent("Diamonds Button ( Store Screen )");
	}

	/// <summary>
	/// A successful view grants the reward only when the "ad_watchToEarn_Store" cooldown is not
	/// active. Granting starts that cooldown, so a second success within it only logs a warning. Ad
	/// availability is refreshed either way.
	/// </summary>
	private void OnWatchedVideoAd(bool success)
	{
		isPurchasing = false;
		if (Application.isEditor)
		{
			success = true;
		}
		if (success)
		{
	        bool watchedVideo = !PlayerData.CooldownTimes.IsOnCooldown("ad_watchToEarn_Store");
	        if (watchedVideo)
	        {
				PlayerData.CooldownTimes.SetCooldownUtcNow("ad_watchToEarn_Store");

				SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Video, "Store", "ad_watchToEarn_Store");
	        }
	        else
	        {
				Debug.LogWarning("Player watched ad, but the time indicates that player shouldn't have been able to watch the ad. NOT awarding...");
			}
		}
		
		owner.UpdateAdAvailability();
	}

	#endregion

	#region Purchase logic

	/// <summary>
	/// Ticket products are refused when the player already holds the maximum ticket amount. Every
	/// affordability check runs before any currency is deducted.
	/// </summary>
	private void PurchaseNonIAPProduct()
	{
		if (cachedData.category == "tickets")
		{
			var maxTickets = PlayerData.Experience.PlayerMaxTickets;
			if (PlayerData.Currencies.HasEnoughTicketsForValue(maxTickets))
			{
				PopupUtil.Show("PopupMaxTickets", true);
				isPurchasing = false;
				return;
			}
		}

		bool useDiamonds = cachedData.diamondCost > 0;
		bool useGold = cachedData.goldCost > 0;

		if (useDiamonds)
		{
			// Not enough diamonds: shows the owner's instant-buy popup if it has one, otherwise a
			// popup whose callback snaps the store to the diamond cells.
			if (!PlayerData.Currencies.HasEnoughDiamondsForValue(cachedData.diamondCost))
			{
				isPurchasing = false;

				if(owner.instantBuyDiamondsPopupView != null)
                {
					ShowInstantBuyDiamondsPopup(cachedData.diamondCost);
				}
                else
                {
					PopupUtil.Show("purchase_notenoughdiamonds", true, () => owner.SnapToCellType(StoreKnownTypes.Diamonds), null);
                }
				return;
			}

			// Diamonds are deducted only after the gold check, so a product costing both keeps
			// the diamonds if gold then falls short.
		}

		if (useGold)
		{
			if (!PlayerData.Currencies.HasEnoughGoldForValue(cachedData.goldCost))
			{
				if (owner.instantBuyDiamondsPopupView != null)
				{
					// ShowInstantBuyDiamondsPopup is passed as the gold popup's callback.
					owner.instantBuyDiamondsPopupView.ShowBuyGoldPopup(cachedData.goldCost, ShowInstantBuyDiamondsPopup);
				}
				else
				{
					PopupUtil.Show("purchase_notenoughgold", true, () => owner.SnapToCellType(StoreKnownTypes.Gold));
				}
				isPurchasing = false;
				return;
			}
			
			// use gold!
			PlayerData.Currencies.AddGold(-cachedData.goldCost, SpilWalletUtil.Reason_ItemBought, "Store");
		}

		if (useDiamonds)
		{
			PlayerData.Currencies.AddDiamonds(-cachedData.diamondCost, SpilWalletUtil.Reason_ItemBought, "Store");
		}

		// Rewards are granted here only for the gold and tickets categories: gold grants value as
		// gold, and tickets grant the "ticket_refill" prize.
		if (cachedData.category == "gold")
        {
			DataReward reward = new DataReward
			{
				goldAmount = cachedData.value,
			};

			SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Purchase, reward, "Store");
		}
		else if (cachedData.category == "tickets")
		{
			DataReward reward = new DataReward
			{
				otherPrizes = "ticket_refill",
			};

			SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Purchase, reward, "Store");
		}

		isPurchasing = false;
	}

	/// <summary>
	/// If the owner has an IAP popup and the "limited_offer_diamonds" cooldown is active, that
	/// offer's purchase button is shown instead. Otherwise the instant-buy popup, if present, asks
	/// for the required number of diamonds.
	/// </summary>
	private void ShowInstantBuyDiamondsPopup(int nrOfDiamonds)
	{
		/* Only allow instant buy when the item is still on cooldown. */
		string cooldownKey = "limited_offer_diamonds";
		var iapKey = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey(cooldownKey);
		var limitedOfferDiamond = (owner.storeIAPPopupView != null && PlayerData.CooldownTimes.IsOnCooldown(cooldownKey));
		if (limitedOfferDiamond)
        {
			owner.storeIAPPopupView.ShowPurchaseButton(iapKey, true); 
			return;
		}
		/* end of instant buy popup only when item cooldown is valid */

		if (owner.instantBuyDiamondsPopupView != null)
		{
			owner.instantBuyDiamondsPopupView.ShowBuyDiamondsPopup(nrOfDiamonds);
		}
	}

	/// <summary>
	/// An integer message means success: a nonzero value is a diamond amount, and 0 means the
	/// cached pack's rewards. For example, "500" grants 500 diamonds, while "0" grants the pack
	/// reward string. Any other text is logged and shown as an error popup.
	/// </summary>
	private void OnIAPPurchaseCallback(string msg)
	{
		owner.HidePurchasingOverlay();
		isPurchasing = false;
		UnityIAP.IsPurchasing = false;

		int diamondAmount = 0;

        if (int.TryParse(msg, out diamondAmount))
        {
			DataReward reward;
			if (diamondAmount != 0)
			{
				reward = new DataReward
				{
					diamondAmount = diamondAmount
				};
			}
			else
			{
                string packRewardString = DataIAPPackModel.GetPackRewardString(cachedData.pack.id);

				reward = new DataReward
				{
					otherPrizes = packRewardString
				};
			}

			if (!string.IsNullOrEmpty(currentPackLimitedOfferKey))
			{
				PlayerData.CooldownTimes.SetCooldown(currentPackLimitedOfferKey, DateTime.MinValue); //disable the cooldown
			}

			// Player data is saved before the reward is handed out and the owner reloads its data.
			Singleton<GameController>.Instance.SavePlayerData();

			SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.IAP, reward, "Store");

			owner.ReloadData();
		}
        else
        {
			Debug.LogError("OnPurchaseCallback: " + msg);
			UnityIAP.ShowErrorPopupForMessage(msg);
        }
    }

    #endregion
}
