/*
 * Shows a preview popup for an in-app purchase pack. SetData must run before the view appears: it
 * stores the pack and loads it into the preview handler, which supplies the character, ride and
 * diamond counts. On appearing, the view hides the player stats bar, fills the count texts and the
 * price buttons, and decides whether a limited offer applies; Update then refreshes the offer
 * countdown. A successful purchase grants the pack rewards and sets hasPurchased. The next
 * appearance then skips setup and clears the flag, which lets the close coroutine call Back.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TSGUI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Handles pack preview popup functionality
/// </summary>
public class PackPreviewViewController : TSViewController
{
	#region VARIABLES

	#region Serialized Fields

	[SerializeField]
	private CanvasGroup canvasGroup;

    [Header("Text objects")]
	[SerializeField]
	private Text textAlsoRemovesAds;
	[SerializeField]
	private Text textPackName;

	[Space]
	[SerializeField]
	private Text textCharacters;
	[SerializeField]
	private Text textCharactersPlus;
	[SerializeField]
	private Text textCharactersValue;

	[Space]
	[SerializeField]
	private Text textRides;
	[SerializeField]
	private Text textRidesPlus;
	[SerializeField]
	private Text textRidesValue;

	[Space]
	[SerializeField]
	private Text textDiamondsValue;
	[SerializeField]
	private Image imageDiamond;

	[SerializeField]
	private Text limitedOfferTimeText;

    [Header("Buttons")]
	[SerializeField]
	private IAPPackView.PurchaseButton buttonPurchaseNormal;
	[SerializeField]
	private IAPPackView.PurchaseButton buttonPurchaseSale;

    [SerializeField]
    private TSEffectsGroup StatsPanelShowEffect;

    [Header("External Elements")]
	[SerializeField]
	private PlayerStatsViewController playerStatsViewController;
	
    [Header("Effects")]
    [SerializeField]
    private List<TSEffectsGroup> saleEffectsOnShow = new List<TSEffectsGroup>();

    [SerializeField]
    private List<TSEffectsGroup> saleEffectsOnHide = new List<TSEffectsGroup>();

    [Header("Misc")]
    [SerializeField]
    private GameObject objectPurchasingOverlay;
    [SerializeField]
    private GameObject statsPanelObject;
    [SerializeField]
    private GameObject vipPanelGameobject;
    #endregion

    /// <summary>
    /// Set only by SetData; most methods dereference it without a null check.
    /// </summary>
    private DataIAPPack pack;
    /// <summary>
    /// Sent only with the analytics click events; SetData overwrites these with null when no
    /// argument is given.
    /// </summary>
    private string originLocation = string.Empty;
    private string selectedIdentifier = string.Empty;

	/// <summary>
	/// Computed in ViewWillAppear from the pack's cooldown; it gates the sale effects and the
	/// countdown in Update.
	/// </summary>
	private bool shouldShowLimitedOffer;
	/// <summary>
	/// Reset by SetData and set by OnNoThanksClicked, so repeated close taps call Back only once.
	/// </summary>
	private bool inputIsBlocked;
	private bool needToShowStatsPanel;

	private bool hasPurchased;

    /// <summary>
    /// Seconds until the next countdown refresh. It is reduced by unscaled time, so it still counts
    /// down when the time scale is zero.
    /// </summary>
    private float updateTicketRefreshCooldown;

    private int numberOfCharacters;
    private int numberOfRides;
    private int numberOfDiamonds;

    #endregion //VARIABLES

    private PreviewModeHandler PreviewModeHandler
    {
        get { return SingleSceneSingleton<PreviewModeHandler>.Instance; }
    }

    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    public bool IsShowing { get; private set; }

    /// <summary>
    /// The counts are read after LoadPackData because the handler derives them from the pack it has
    /// just loaded.
    /// </summary>
    public void SetData(DataIAPPack pack, string originLocation = null, string selectedIdentifier = null)
    {
        this.pack = pack;
        this.originLocation = originLocation;
        this.selectedIdentifier = selectedIdentifier;

        needToShowStatsPanel = pack.showPreviewStatPanel;

        inputIsBlocked = false;

        IsShowing = true;

        PreviewModeHandler.LoadPackData(pack);

        numberOfCharacters = PreviewModeHandler.GetNumberOfCharactersInPack();
        numberOfRides = PreviewModeHandler.GetNumberOfRidesInPack();
        numberOfDiamonds = PreviewModeHandler.GetNumberOfDiamondsInPack();
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

		// After a purchase the popup has alpha 0 and the preview is hidden; returning here keeps
		// them hidden when the view comes back.
		if (hasPurchased)
		{
			return;
		}

        canvasGroup.alpha = 1;

        bool shouldShowVipPanel = !PlayerData.HasVIPSubscription && Application.internetReachability != NetworkReachability.NotReachable;
        shouldShowVipPanel = false;

        if( vipPanelGameobject != null )
            vipPanelGameobject.SetActive( shouldShowVipPanel );

        shouldShowLimitedOffer = DataSheet.IAPPacks.PackIsOnCooldown(pack);

        // The stats bar stays hidden and its transitions stay disabled while the preview is open;
        // Back restores both.
        PlayerStatsViewController.CanPlayTransition = false;
		playerStatsViewController.StartTransitionOut(true);
        playerStatsViewController.gameObject.SetActive(false);

        UpdateValues();
        UpdatePricing();

        ShowPreviewMode();
    }

    public override void ViewDidAppear(bool animated)
    {
        Singleton<GameController>.Instance.HideWorldmapView();

        if (!hasPurchased)
		{
			if (needToShowStatsPanel)
			{
				ShowStatsPanelEffect();
			}
            else
            {
                statsPanelObject.SetActive( false );
            }

            if (shouldShowLimitedOffer)
			{
				PlaySaleShowEffects();
			}
        }
		else
		{
			// This is the appearance after a purchase; clearing the flag releases the wait loop in
			// CloseAfterDelay.
			hasPurchased = false;
		}

		UREvents.SetCurrentScreen("Pack Preview");

        base.ViewDidAppear(animated);
    }

    private void ShowPreviewMode()
    {
        bool isAllOutfitsPack = (pack.iap == (ObscuredString)"com.thrillrush.alloutfits" || pack.iap == (ObscuredString)"com.thrillrush.alloutfitsvehiclespack"
                                || pack.iap == (ObscuredString)"com.thrillrush.allvehiclepack");
        
		PreviewModeHandler.Show(isAllOutfitsPack);

		TrackPreviewPopupClickEvent("Open");
    }

    private void UpdatePricing()
    {
        string iap = pack.iap;
        string iapOldPrice = pack.iapOldPrice;
        
        // While the limited-offer key is on cooldown, the limited-offer product is charged and the
        // pack's regular product supplies the struck-out price; otherwise the old price comes from
        // iapOldPrice.
        if (!string.IsNullOrEmpty(pack.limitedOfferKey) && !string.IsNullOrEmpty(pack.limitedOfferIap) &&
            PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey))
        {
            iap = pack.limitedOfferIap;
            iapOldPrice = pack.iap;
        }

        Product currentProduct = UnityIAP.GetProductByIAPId(iap);
        Product currentProductOldPrice = UnityIAP.GetProductByIAPId(iapOldPrice);

		string normalPricing = string.Empty;
		string oldPricing = string.Empty;

		// If the store does not know the product, the button shows the localized buy label instead
		// of a price.
		if(currentProduct != null)
		{
			normalPricing = currentProduct.metadata.localizedPriceString;
		}
		else
		{
			normalPricing = TSLocalization.GetTranslation("common_buy_btn");
		}

		if(currentProductOldPrice != null)
		{
			oldPricing = currentProductOldPrice.metadata.localizedPrice.ToString();
		}
		else
		{
			oldPricing = null;
		}

        // The sale button shows only when an old-price product was found; both buttons get the
        // same texts, so whichever one is visible is current.
        bool showSale = !string.IsNullOrEmpty(oldPricing);

        buttonPurchaseNormal.gameObject.SetActive(!showSale);
        buttonPurchaseSale.gameObject.SetActive(showSale);

        buttonPurchaseNormal.SetTexts(normalPricing, oldPricing);
        buttonPurchaseSale.SetTexts(normalPricing, oldPricing);
    }

    private void ShowStatsPanelEffect()
    {
        StatsPanelShowEffect.Play();
    }

    private void PlaySaleShowEffects()
    {
        if (!shouldShowLimitedOffer)
        {
            return;
        }

        for (int i = 0; i < saleEffectsOnShow.Count; i++)
        {
            TSEffectsGroup effectGroup = saleEffectsOnShow[i];

            if (effectGroup == null)
            {
                continue;
            }

            effectGroup.Play();
        }
    }

    private void PlaySaleHideEffects()
    {
        for (int i = 0; i < saleEffectsOnHide.Count; i++)
        {
            TSEffectsGroup effectGroup = saleEffectsOnHide[i];

            if (effectGroup == null)
            {
                continue;
            }

            effectGroup.Play();
        }
    }

    private void PlayHideEffects()
    {
        // Hide effects play only while the pack is still on cooldown at the moment of closing.
        if (DataSheet.IAPPacks.PackIsOnCooldown(pack))
        {
            PlaySaleHideEffects();
        }
    }
    
    public override void Back()
    {
        IsShowing = false;
		hasPurchased = false;

        PreviewModeHandler.Hide();
        
        PlayerStatsViewController.CanPlayTransition = true;
        playerStatsViewController.gameObject.SetActive(true);
        playerStatsViewController.ShowBackButton();

        base.Back();
    }

    /// <summary>
    /// Runs only with a timer text, an active limited offer and a pack. It then refreshes at most
    /// once every 0.2 seconds: while the cooldown is positive it only counts down, and at zero or
    /// below it refreshes and resets the cooldown.
    /// </summary>
    private void Update()
    {
        if (limitedOfferTimeText == null || !shouldShowLimitedOffer)
        {
            return;
        }

        if (pack == null)
        {
            return;
        }

        if (updateTicketRefreshCooldown > 0)
        {
            updateTicketRefreshCooldown -= Time.unscaledDeltaTime;
            return;
        }

        UpdateLimitedTimeOfferText();

        updateTicketRefreshCooldown = 0.2f;
    }

    private void UpdateLimitedTimeOfferText()
    {
        if (limitedOfferTimeText == null)
        {
            return;
        }

        if (pack == null)
        {
            return;
        }

        int timeLeftInSeconds = PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(pack.limitedOfferKey);

        // The sale hide effects play on every refresh in which less than one second remains.
        if (timeLeftInSeconds < 1)
        {
            PlaySaleHideEffects();
        }

        string formatedTime = string.Empty;

        // Under one hour uses minutes and seconds; for example 125 seconds uses the MMSS form and
        // 3725 seconds the HHMMSS form.
        if (timeLeftInSeconds < 3600)
        {
            formatedTime = TimeToStringUtil.SecondsToStringMMSS(timeLeftInSeconds);
        }
        else
        {
            formatedTime = TimeToStringUtil.SecondsToStringHHMMSS(timeLeftInSeconds);
        }

        // The text is written only while the pack is still on cooldown, so after it expires the
        // last value stays.
        if (DataSheet.IAPPacks.PackIsOnCooldown(pack))
        {
            limitedOfferTimeText.text = formatedTime;
        }
    }

    private void UpdateValues()
    {
        bool hasNoPurchasedIaps = PlayerData.purchasedAnyIAP == false;
        bool shouldShowDiamonds = numberOfDiamonds > 0;
        bool shouldShowRides = numberOfRides > 0;
        bool shouldShowCharacters = numberOfCharacters > 0;
        
        // Unity's bool conversion skips any text field that is not assigned.
        if (textAlsoRemovesAds) textAlsoRemovesAds.gameObject.SetActive(hasNoPurchasedIaps);
        
        if (textPackName) textPackName.text = TSLocalization.GetTranslation(pack.titleKey);

		if (textCharacters) textCharacters.gameObject.SetActive(shouldShowCharacters);

        if (textCharactersValue) 
        {
            textCharactersValue.gameObject.SetActive(shouldShowCharacters);

            if (shouldShowCharacters)
            {
                textCharactersValue.text = numberOfCharacters.ToString();
            }
        }

        // A plus sign appears only between two parts that are both shown; with 2 characters, 0
        // rides and 100 diamonds neither plus is active.
        if (textCharactersPlus) textCharactersPlus.gameObject.SetActive(shouldShowCharacters && shouldShowRides);

        if (textRides) textRides.gameObject.SetActive(shouldShowRides);

        if (textRidesValue)
        {
            textRidesValue.gameObject.SetActive(shouldShowRides);

            if (shouldShowRides)
            {
                textRidesValue.text = numberOfRides.ToString();
            }
        }

        if (textRidesPlus) textRidesPlus.gameObject.SetActive(shouldShowRides && shouldShowDiamonds);

        if (imageDiamond) imageDiamond.gameObject.SetActive(shouldShowDiamonds);

        if (textDiamondsValue)
        {
            textDiamondsValue.gameObject.SetActive(shouldShowDiamonds);

            if (shouldShowDiamonds)
            {
                textDiamondsValue.text = numberOfDiamonds.ToString();
            }
        }
    }

    /// <summary>
    /// Waits for ViewDidAppear to clear hasPurchased when this view shows again, then closes.
    /// </summary>
    private IEnumerator CloseAfterDelay()
    {
        while (hasPurchased)
        {
            yield return null;
        }

        Back();
    }

    /// <summary>
    /// Runs when the VIP popup calls back; if the pack is already owned, it closes the way No
    /// Thanks does.
    /// </summary>
    private void CheckIfUserAlreadyHasBoughtPack()
    {
        if(PlayerData.Packs.DidBuyPack((int)pack.id))
        {
            OnNoThanksClicked();
        }
    }

	private void TrackPreviewPopupClickEvent(string clickActionName)
	{
		string iap ="";
		if(pack != null)
		{
			iap = pack.iap;
		}

		UREvents.TrackPreviewPackPopupClick(iap, clickActionName, selectedIdentifier, originLocation);
	}

    /// <summary>
    /// A message that parses as an integer means success; any other text is treated as the error
    /// message. The overlay and the purchasing flag are reset first in both cases.
    /// </summary>
    private void OnIAPPurchaseCallback(string msg, int packId)
    {
		objectPurchasingOverlay.SetActive(false);

		UnityIAP.IsPurchasing = false;
        int amount = 0;

        if (int.TryParse(msg, out amount))
        {
            RewardManager rewardManager = SingleSceneSingleton<RewardManager>.Instance;
            string rewardString = DataIAPPackModel.GetPackRewardString( packId );
            DataReward reward = new DataReward { otherPrizes = rewardString };
            rewardManager.Reward( RewardSource.IAP, reward, "Store", rewardString, () =>
			{
				StartCoroutine(CloseAfterDelay());
			} );

			// Hides the popup while the rewards are shown; hasPurchased makes the next appearance
			// skip setup.
			canvasGroup.alpha = 0;

			TrackPreviewPopupClickEvent("Purchase Succes");

            PreviewModeHandler.Hide();

            hasPurchased = true;
		}
        else
        {
			TrackPreviewPopupClickEvent("Purchase Error : " + msg);

			Debug.LogError("OnPurchaseCallback: " + msg);

            UnityIAP.ShowErrorPopupForMessage(msg);
        }
    }
	
    #region PURCHASE BUTTON CALLS

    public void OnClickedVIPButton()
    {
        PopupUtil.Show("PopupVIPSubscription", true, CheckIfUserAlreadyHasBoughtPack);
    }

    public void OnPurchasePack()
    {
		// IsPurchasing is a static flag, so a purchase already running anywhere blocks this one.
		if (UnityIAP.IsPurchasing)
		{
			Debug.LogError("Already purchasing!");

			return;
		}

        string iap = pack.iap;

        // Uses the same limited-offer rule as UpdatePricing, so the charged product matches the
        // displayed price.
        if (!string.IsNullOrEmpty(pack.limitedOfferKey) && !string.IsNullOrEmpty(pack.limitedOfferIap) && PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey))
        {
            iap = pack.limitedOfferIap;
        }

        // An empty product id reinitializes the store and shows the no-internet popup without
        // starting a purchase.
        if (string.IsNullOrEmpty(iap))
        {
            Singleton<UnityIAP>.Instance.ReInitialize();

            PopupUtil.Show("error_nointernet", true);

            return;
        }

        // Set before the purchase starts and cleared in OnIAPPurchaseCallback on both success and
        // error.
        UnityIAP.IsPurchasing = true;
        int packId = (int) pack.id;

        if (UnityIAP.CanMakePayments)
        {
			objectPurchasingOverlay.SetActive(true);

			UnityIAP.Purchase(iap, (string msg) => OnIAPPurchaseCallback(msg, packId) );
        }
        else
        {
            // When payments are unavailable, the callback runs at once with the failure reason's
            // name; that text does not parse as an integer, so the error branch runs.
            OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString(), packId);
        }
    }

    public void OnNoThanksClicked()
    {
        if (inputIsBlocked)
        {
            return;
        }

		TrackPreviewPopupClickEvent("Close");

        inputIsBlocked = true;

        Back();
    }

    #endregion //PURCHASE BUTTON CALLS
}
