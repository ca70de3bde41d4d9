/*
 * Shows one IAP pack, looked up by id, with either a purchase button or a preview button. The Show
 * methods store the pack index and callbacks, UpdateValues fills in the visuals, and UpdatePricing
 * picks between the regular and limited-offer store product and the normal, sale and preview
 * buttons. ShowRoutine plays the in effects and switches the limited-offer effect according to the
 * offer key's cooldown, and Update refreshes the countdown while that offer is shown.
 * OnPurchaseButtonClick resolves the product id the same way UpdatePricing does and passes the
 * result to OnIAPPurchaseCallback, which grants the pack rewards and hides the view on success.
 * Opens, closes and purchase outcomes are reported through TrackPopupClickEvent.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPPackView : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool disableWhenTimerIsOver;
    /// <summary>
    /// Chooses the thumbnail sprite over the banner sprite in UpdateValues.
    /// </summary>
    [SerializeField] private bool useThumbnailImages;
    [Header("Effects")]
    [SerializeField] private List<TSEffectsGroup> inEffects;
    [SerializeField] private List<TSEffectsGroup> outEffects;

    [Header("Internal objects")]
    [SerializeField] private Image imagePack;
    [SerializeField] private Text textPackTitle;
    [SerializeField] private GameObject objectDiscount;
    [SerializeField] private PurchaseButton purchaseButtonNormal;
    [SerializeField] private PurchaseButton purchaseButtonSale;
    [SerializeField] private GameObject buttonPreview;
    [SerializeField] private GameObject objectPurchasingOverlay;
    [SerializeField] private PackIcons packIcons;
    [SerializeField] private GameObject imageAmountBanner;
    [SerializeField] private Text textAmountBannerValue;
    /// <summary>
    /// These two effects play only when isShowingLimitedOffer changes, in ShowRoutine and Hide.
    /// </summary>
    [SerializeField] private TSEffectsGroup limitedOfferInEffect;
    [SerializeField] private TSEffectsGroup limitedOfferOutEffect;
    [SerializeField] private Text textLimitedOfferTimeValue;
    [SerializeField] private GameObject objectHighlightEffectsContainer;
    [SerializeField] private GameObject objectRibbonContainer;
    [SerializeField] private Text textRibbon;
    [SerializeField] private GameObject objectFlavorText;
    [SerializeField] private Text textPackFlavorPartOne;
    [SerializeField] private GameObject objectAlsoRemovesAds;

    /// <summary>
    /// Used as the id for DataSheet.IAPPacks.GetById, and read again by every handler and by
    /// tracking.
    /// </summary>
    private int cellpackIndex;
    private string originLocation = string.Empty;
    private string clickedCharacterOrRideIdentifier = string.Empty;
    /// <summary>
    /// Seconds left before Update may rewrite the countdown text.
    /// </summary>
    private float updateTicketRefreshCooldown;
    /// <summary>
    /// Copied from the pack in UpdateValues and used by ShowRoutine, the countdown and the purchase
    /// callback.
    /// </summary>
    private string currentPackLimitedOfferKey;
    /// <summary>
    /// Update refreshes the countdown only while this is true.
    /// </summary>
    private bool isShowingLimitedOffer;
    /// <summary>
    /// In preview mode both purchase buttons are hidden and the preview button is shown.
    /// </summary>
    private bool shouldShowPreviewButton;

    /// <summary>
    /// Holds the last countdown string written, so unchanged text is not assigned again.
    /// </summary>
    private string lastTimeStringSet = string.Empty;

    // Callbacks
    private Action onClickedPreview;
    /// <summary>
    /// onClose and onClickedPreview are set only by ShowPreviewButton, and onPurchaseCallback only
    /// by ShowPurchaseButton; neither Show method clears the callbacks the other one set.
    /// </summary>
    private Action onClose;
    private Action onPurchaseCallback;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    public bool IsShowing { get; private set; }

    /// <summary>
    /// UpdateValues runs before activation so the content is ready when the view appears.
    /// ShowRoutine starts on every call, so calling this while already showing only re-checks the
    /// limited-offer state.
    /// </summary>
    public void ShowPurchaseButton(int cellpackIndex, string originLocation = null, string clickedCharacterOrRideIdentifier = null, Action onPurchaseCallback = null)
    {
        this.cellpackIndex = cellpackIndex;
        this.onPurchaseCallback = onPurchaseCallback;

        this.originLocation = originLocation;
        this.clickedCharacterOrRideIdentifier = clickedCharacterOrRideIdentifier;

        this.shouldShowPreviewButton = false;
        UpdateValues();

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        StartCoroutine(ShowRoutine());

        // Track popup open event
        TrackPopupClickEvent("OpenBuy");
    }

    /// <summary>
    /// Same sequence as ShowPurchaseButton, but with preview mode on, and tracked as "OpenPreview".
    /// </summary>
    public void ShowPreviewButton(int cellpackIndex, string originLocation = null, string clickedCharacterOrRideIdentifier = null, Action onClickedPreview = null, Action onClose = null)
    {
        this.cellpackIndex = cellpackIndex;
        this.onClickedPreview = onClickedPreview;
        this.onClose = onClose;

        this.originLocation = originLocation;
        this.clickedCharacterOrRideIdentifier = clickedCharacterOrRideIdentifier;

        this.shouldShowPreviewButton = true;
        UpdateValues();

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        StartCoroutine(ShowRoutine());

        // Track popup open event
        TrackPopupClickEvent("OpenPreview");
    }

    /// <summary>
    /// A missing pack is logged and leaves the previous visuals in place. The sprite is replaced
    /// only when one is found.
    /// </summary>
    private void UpdateValues()
    {
        DataIAPPack pack = DataSheet.IAPPacks.GetById(cellpackIndex);
        if (pack == null)
        {
            Debug.LogErrorFormat("Pack is null at index {0}", cellpackIndex);
            return;
        }

        Sprite sprite = useThumbnailImages ? packIcons.GetSpriteThumbByPack(pack) : packIcons.GetSpriteBannerByPackId(pack);
        if (sprite != null)
            imagePack.sprite = sprite;

        currentPackLimitedOfferKey = pack.limitedOfferKey;
        if (textPackTitle != null)
            textPackTitle.text = TSLocalization.GetTranslation(pack.titleKey);

        UpdatePricing(pack);

        if (imageAmountBanner != null)
            imageAmountBanner.SetActive(pack.shouldShowBanner);

        if (textAmountBannerValue != null)
        {
            List<SingleReward> rewardCollection = DataSheet.General.GetSingleRewardCollectionById(pack.packRewardKey, true);
            // Shows the number of reward entries, not their summed amounts; for example, three
            // entries show "3×".
            textAmountBannerValue.text = rewardCollection.Count + "×";
        }

        // The highlight shows only for packs with highlightCell set and either no offer key or an
        // offer key that is on cooldown.
        bool limitedOfferIsOver = string.IsNullOrEmpty(pack.limitedOfferKey) || PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey);
        if (objectHighlightEffectsContainer != null)
            objectHighlightEffectsContainer.SetActive(pack.highlightCell && limitedOfferIsOver);

        if (objectRibbonContainer != null)
            objectRibbonContainer.SetActive(!string.IsNullOrEmpty(pack.ribbonTextKey));
        if (textRibbon != null && !string.IsNullOrEmpty(pack.ribbonTextKey))
            textRibbon.text = TSLocalization.GetTranslation(pack.ribbonTextKey);

        if (objectFlavorText != null)
            objectFlavorText.SetActive(!string.IsNullOrEmpty(pack.flavorTextKey));
        if (textPackFlavorPartOne != null)
        {
            if (!string.IsNullOrEmpty(pack.flavorTextKey))
            {
                string translation = TSLocalization.GetTranslation(pack.flavorTextKey);
                if (translation != null)
                    textPackFlavorPartOne.text = translation.Replace("\\n", "\n");
                else
                    textPackFlavorPartOne.text = string.Empty;
            }
            else
                textPackFlavorPartOne.text = string.Empty;
        }

        if (objectAlsoRemovesAds != null)
            objectAlsoRemovesAds.SetActive(!PlayerData.purchasedAnyIAP);
    }

    /// <summary>
    /// A limited offer applies when the pack has both an offer key and an offer IAP and the key is
    /// on cooldown. The offer product then sets the current price, and the regular product becomes
    /// the old, crossed-out price. Otherwise the old price comes from iapOldPrice.
    /// </summary>
    private void UpdatePricing(DataIAPPack pack)
    {
        string currentPackIAP = pack.iap;
        string currentPackOldPriceIAP = pack.iapOldPrice;

        // Check if this pack IAP shoud show limited offer IAP
        if (!string.IsNullOrEmpty(pack.limitedOfferKey)
            && !string.IsNullOrEmpty(pack.limitedOfferIap)
            && PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey))
        {
            currentPackIAP = pack.limitedOfferIap;
            currentPackOldPriceIAP = pack.iap;
        }

        Product currentPackIAPData = UnityIAP.GetProductByIAPId(currentPackIAP);
        Product currentOldPackIAPData = UnityIAP.GetProductByIAPId(currentPackOldPriceIAP);

        string newPriceText = string.Empty;
        string oldPriceText = string.Empty;

        if (currentPackIAPData != null)
        {
            // A missing current product falls back to the generic buy label below.
            newPriceText = currentPackIAPData.metadata.localizedPriceString;
        }
        else
        {
            // IAP not found config correctly in Play Store or App Store
            newPriceText = TSLocalization.GetTranslation("common_buy_btn");
        }

        if (currentOldPackIAPData != null)
        {
            // This uses the numeric localizedPrice, not the formatted price string used for the
            // new price.
            oldPriceText = currentOldPackIAPData.metadata.localizedPrice.ToString();
        }
        else
        {
            // Old price not found (might not be defined for this pack)
            oldPriceText = null;
        }

        // The sale state depends only on whether an old-price product was found.
        bool showSaleBanner = !string.IsNullOrEmpty(oldPriceText);
        if (objectDiscount != null)
            objectDiscount.SetActive(showSaleBanner);

        if (buttonPreview != null)
            buttonPreview.gameObject.SetActive(shouldShowPreviewButton);

        // Configure prices of purchase and sale buttons!
        if (purchaseButtonNormal != null && purchaseButtonNormal.gameObject != null)
            purchaseButtonNormal.gameObject.SetActive(!showSaleBanner && !shouldShowPreviewButton);

        if (purchaseButtonSale != null && purchaseButtonSale.gameObject != null)
            purchaseButtonSale.gameObject.SetActive(showSaleBanner && !shouldShowPreviewButton);

        // Both buttons get the texts whether or not they are active, so either one is correct if
        // it is enabled later.
        if (purchaseButtonNormal != null)
            purchaseButtonNormal.SetTexts(newPriceText, oldPriceText);
        if (purchaseButtonSale != null)
            purchaseButtonSale.SetTexts(newPriceText, oldPriceText);
    }

    /// <summary>
    /// A serializable pair of price labels plus the object that holds them, shared with
    /// IAPInstantBuyCurrencyPopupView; a null label is skipped.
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
                currentPrice.text = currentPriceText;
            if (oldPrice != null)
                oldPrice.text = oldPriceText;
        }
    }

    /// <summary>
    /// Uses unscaled time, so the countdown keeps running when the time scale is zero. The 0.2 s
    /// wait is reset only after the text changes; while the string stays the same, the early return
    /// leaves the cooldown at or below zero, so GetPackOfferTimeLeft is called every frame until
    /// the text changes.
    /// </summary>
    private void Update()
    {
        if (textLimitedOfferTimeValue == null)
        {
            return;
        }

        if (isShowingLimitedOffer)
        {
            if (updateTicketRefreshCooldown > 0)
            {
                updateTicketRefreshCooldown -= Time.unscaledDeltaTime;
            }
            else
            {
                string offerTimeLeft = GetPackOfferTimeLeft();

                // Dont update text every 0.2f seconds if value didnt change at all...
                if (offerTimeLeft == lastTimeStringSet)
                    return;

                textLimitedOfferTimeValue.text = offerTimeLeft;

                updateTicketRefreshCooldown = 0.2f;
                lastTimeStringSet = offerTimeLeft;
            }
        }
    }

    /// <summary>
    /// Below 3600 seconds the text is minutes and seconds, otherwise hours, minutes and seconds;
    /// for example, 3599 uses MMSS and 3600 uses HHMMSS. Hide also clears isShowingLimitedOffer,
    /// which stops the calls from Update.
    /// </summary>
    private string GetPackOfferTimeLeft()
    {
        int secondsLeft = PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(currentPackLimitedOfferKey);

        if (disableWhenTimerIsOver && secondsLeft < 1)
        {
            Hide();
        }

        if (secondsLeft < 3600)
        {
            return TimeToStringUtil.SecondsToStringMMSS(secondsLeft);
        }
        else
        {
            return TimeToStringUtil.SecondsToStringHHMMSS(secondsLeft);
        }
    }

    private IEnumerator ShowRoutine()
    {
        if (!IsShowing)
        {
            yield return null;
            IsShowing = true;

            for (int i = 0; i < inEffects.Count; i++)
            {
                inEffects[i].Play(true);
            }
        }

        // This check runs after the frame wait, and also when the view is already showing, so a
        // repeated Show can play the offer's in or out effect.
        bool shouldShowLimitedOffer = !string.IsNullOrEmpty(currentPackLimitedOfferKey) && PlayerData.CooldownTimes.IsOnCooldown(currentPackLimitedOfferKey);
        if (shouldShowLimitedOffer && !isShowingLimitedOffer)
        {
            if (limitedOfferInEffect != null)
                limitedOfferInEffect.Play(true);
            isShowingLimitedOffer = true;
        }
        else if (!shouldShowLimitedOffer && isShowingLimitedOffer)
        {
            if (limitedOfferOutEffect != null)
                limitedOfferOutEffect.Play(true);
            isShowingLimitedOffer = false;
        }
    }

    /// <summary>
    /// Out effects play only while showing, but the limited-offer flag is always cleared, so the
    /// next ShowRoutine plays the offer's in effect again. onClose is not called here.
    /// </summary>
    public void Hide()
    {
        if (IsShowing)
        {
            IsShowing = false;

            for (int i = 0; i < outEffects.Count; i++)
            {
                outEffects[i].Play(true);
            }

            if (isShowingLimitedOffer && limitedOfferOutEffect != null)
                limitedOfferOutEffect.Play(true);
        }

        isShowingLimitedOffer = false;
    }

    public void DisableGameObject()
    {
        IsShowing = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The close event is tracked before Hide, and onClose runs after it.
    /// </summary>
    public void OnCloseRequest()
    {
        // Track close button click event
        TrackPopupClickEvent("Close");

        Hide();

        if (onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// Expects the pack to exist. A pack without an IAP id shows the no-internet popup and skips
    /// onClickedPreview.
    /// </summary>
    public void OnPreviewPackButtonClick()
    {
        DataIAPPack pack = DataSheet.IAPPacks.GetById(cellpackIndex);

        if (pack.iap == (ObscuredString) null)
        {
            UnityIAP.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet");
            return;
        }

        if (onClickedPreview != null)
        {
            onClickedPreview();
        }
    }

    /// <summary>
    /// Picks the product id with the same limited-offer rule as UpdatePricing, so the product
    /// bought matches the price shown. An empty id triggers a store reinitialization and a
    /// no-internet popup, and no purchase starts.
    /// </summary>
    public void OnPurchaseButtonClick()
    {
        if (!gameObject.activeSelf)
            return;

        if (UnityIAP.IsPurchasing)
        {
            Debug.LogError("Already purchasing!");
            return;
        }

        DataIAPPack pack = DataSheet.IAPPacks.GetById(cellpackIndex);
        string currentIapProductId = pack.iap;
        if (!string.IsNullOrEmpty(pack.limitedOfferKey) && !string.IsNullOrEmpty(pack.limitedOfferIap) && PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey))
            currentIapProductId = pack.limitedOfferIap;

        if (string.IsNullOrEmpty(currentIapProductId))
        {
            UnityIAP.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet");
            return;
        }

        // Set before the branch because both paths end in OnIAPPurchaseCallback, which clears it.
        UnityIAP.IsPurchasing = true;

        // Cache data
        int packId = pack.id;

        if (UnityIAP.CanMakePayments)
        {
            objectPurchasingOverlay.SetActive(true);
            UnityIAP.Purchase(currentIapProductId, ((string msg) =>
            {
                OnIAPPurchaseCallback(msg, packId, currentIapProductId);
            }));
        }
        else
        {
            OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString(), packId, currentIapProductId);
        }
    }

    /// <summary>
    /// Success means the message parses as an integer; the number itself is not used, and the
    /// rewards come from the pack id. On failure the error is shown and the view stays open.
    /// </summary>
    private void OnIAPPurchaseCallback(string msg, int packId, string iap)
    {
        objectPurchasingOverlay.SetActive(false);
        UnityIAP.IsPurchasing = false;

        int amount = 0;
        if (int.TryParse(msg, out amount))
        {
            string rewards = DataIAPPackModel.GetPackRewardString(packId);
            SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.IAP, new DataReward() { otherPrizes = rewards }, "Store", string.Empty, null, 0);

            // Uses the offer key stored by the last UpdateValues, and sets that key's cooldown to
            // DateTime.MinValue.
            if (!string.IsNullOrEmpty(currentPackLimitedOfferKey))
                PlayerData.CooldownTimes.SetCooldown(currentPackLimitedOfferKey, DateTime.MinValue);

            // Track IAP event
            TrackPopupClickEvent("Purchase Succes");

            Hide();
            if (onPurchaseCallback != null)
            {
                onPurchaseCallback();
            }
        }
        else
        {
            // Track IAP event
            TrackPopupClickEvent("Purchase Error : " + msg);

            Debug.LogError("OnPurchaseCallback: " + msg);
            UnityIAP.ShowErrorPopupForMessage(msg);
        }
    }

    /// <summary>
    /// Always reports the pack's regular IAP id, even when the limited-offer product was bought,
    /// and an empty id when the pack is missing.
    /// </summary>
    private void TrackPopupClickEvent(string clickActionName)
    {
        DataIAPPack pack = DataSheet.IAPPacks.GetById(cellpackIndex);
        string iapProductID = string.Empty;
        if (pack != null)
            iapProductID = pack.iap;

        UREvents.TrackBuyPackPopupClick(iapProductID, clickActionName, clickedCharacterOrRideIdentifier, originLocation);
    }
}
