/*
 * Runs a popup that either trades diamonds for the gold the player is short of, or sells a diamond
 * store pack for real money. ShowBuyGoldPopup works out the gold gap and its diamond price right
 * away. ShowBuyDiamondsPopup starts a coroutine that waits for game data, picks a diamond store
 * item and fills in store prices once the IAP layer is initialized. Both paths set isBuyingGold,
 * which UpdateTextAndImages reads to pick the visible container and texts, and both start
 * ShowRoutine. The button handlers then spend diamonds or start a store purchase, and Hide plays
 * the out effects and runs onPopupClosed.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPInstantBuyCurrencyPopupView : MonoBehaviour
{
    // References
    [SerializeField] private List<TSEffectsGroup> inEffects;
    [SerializeField] private List<TSEffectsGroup> outEffects;

    // References
    [SerializeField] private Text titleText;
    [SerializeField] private Text descriptionText;

    [Header("Buy diamonds with real money objects.")]
    [SerializeField] private GameObject containerBuyWithMoney;
    /// <summary>
    /// In diamond mode only one of these two buttons is active: the discount button when the
    /// product has an old price text, the normal button otherwise.
    /// </summary>
    [SerializeField] private IAPPackView.PurchaseButton buttonBuyWithMoney;
    [SerializeField] private IAPPackView.PurchaseButton buttonBuyWithDiscount;
    [SerializeField] private Text diamondAmountSubText;

    [Header("Buy gold with diamond objects.")]
    [SerializeField] private GameObject containerBuyWithDiamonds;
    [SerializeField] private Text goldAmountSubText;
    [SerializeField] private Text diamondAmountInButtonText;

    [Header("Misc.")]
    [SerializeField] private GameObject objectPurchasingOverlay;
    [SerializeField] private GameObject objectAlsoRemovesAds;
    [SerializeField] private Image mainImage;
    [SerializeField] private Sprite goldSprite;
    [SerializeField] private StoreIcons storeIcons;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    public bool IsShowing { get; private set; }

    // Data
    private StoreProductData diamondProduct;
    /// <summary>
    /// Set only by ShowBuyGoldPopup; it receives the diamond price when the player cannot afford
    /// the trade.
    /// </summary>
    private Action<int> onNotEnoughDiamonds;
    private Action onPopupClosed;
    /// <summary>
    /// Worked out by LoadDiamondCostToPurchaseGold and shown on the gold-mode button and caption.
    /// </summary>
    private int amountOfDiamondsToBuyGold = 0, amountOfGoldToBuy = 0;
    private bool isBuyingGold;

    /// <summary>
    /// The callbacks are stored before activation, and the price is worked out and the UI filled in
    /// synchronously, so the content is ready before ShowRoutine plays the in effects.
    /// </summary>
    public void ShowBuyGoldPopup(int costOfProduct, Action<int> onNotEnoughDiamonds = null, Action onPopupClosed = null)
    {
        isBuyingGold = true;
        this.onNotEnoughDiamonds = onNotEnoughDiamonds;
        this.onPopupClosed = onPopupClosed;

        gameObject.SetActive(true);

        LoadDiamondCostToPurchaseGold(costOfProduct);

        StartCoroutine(ShowRoutine());
    }

    /// <summary>
    /// The coroutines are started after SetActive because Unity cannot start a coroutine on an
    /// inactive object. The two run side by side, so the in effects can play before the product
    /// texts are filled in.
    /// </summary>
    public void ShowBuyDiamondsPopup(int costOfProduct, Action onPopupClosed = null)
    {
        isBuyingGold = false;
        this.onPopupClosed = onPopupClosed;

        gameObject.SetActive(true);

        StartCoroutine(LoadDiamondProductForCost(costOfProduct));
        StartCoroutine(ShowRoutine());
    }

    /// <summary>
    /// The IsShowing guard keeps a repeated Hide from replaying the out effects or calling
    /// onPopupClosed twice. The object stays active; only DisableGameObject deactivates it.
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

            if (onPopupClosed != null)
            {
                onPopupClosed();
            }
        }
    }

    /// <summary>
    /// Closes at once, with no out effects and no onPopupClosed call.
    /// </summary>
    public void DisableGameObject()
    {
        IsShowing = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// IsShowing becomes true only after one frame. A Hide during that frame finds it false and
    /// does nothing, and a call while already showing skips the effects.
    /// </summary>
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
    }

    /// <summary>
    /// Diamonds are priced at 100 gold each and rounded up. For example, cost 1250 with 300 gold
    /// held gives 950 gold to buy, 9.5, so 10 diamonds. Nothing clamps the values, so a cost at or
    /// below the gold held gives zero or negative amounts.
    /// </summary>
    private void LoadDiamondCostToPurchaseGold(int goldCostOfProduct)
    {
        amountOfGoldToBuy = goldCostOfProduct - PlayerData.Currencies.currencyData.goldAmount;

        float diamondDecimalCalculation = amountOfGoldToBuy / 100f;
        amountOfDiamondsToBuyGold = Mathf.CeilToInt(diamondDecimalCalculation);

        UpdateTextAndImages();
    }

    /// <summary>
    /// Scans the store items in sheet order and returns the first one with category "diamonds"
    /// whose value reaches the cost, with its list index as a string. The result is also stored in
    /// diamondProduct. For example, cost 50 with diamond packs 20, 80 and 500 in that order picks
    /// 80. It returns null when no pack qualifies.
    /// </summary>
    private StoreProductData GetNearestDiamondPack(int diamondCostOfProduct)
    {
        // Sheet order decides the choice, so the first pack that is large enough wins, not
        // necessarily the smallest.
        List<DataStoreItem> allDiamondStoreItems = DataSheet.StoreItems.data;

        for (int i = 0; i < allDiamondStoreItems.Count; i++)
        {
            DataStoreItem current = allDiamondStoreItems[i];

            if (current.category != (ObscuredString) "diamonds")
                continue;
            if (current.value < diamondCostOfProduct)
                continue;

            string indexString = i.ToString();

            int nextItemID = i;
            if (nextItemID < allDiamondStoreItems.Count)
            {
                DataStoreItem nextItem = allDiamondStoreItems[nextItemID];
                if (nextItem != null && nextItem.category == (ObscuredString)"diamonds")
                {
                    indexString = nextItemID.ToString();
                    diamondProduct = new StoreProductData(allDiamondStoreItems[nextItemID], indexString, false);
                    return diamondProduct;
                }
            }

            diamondProduct = new StoreProductData(current, indexString, false);
            return diamondProduct;
        }

        return null;
    }

    /// <summary>
    /// Polls every frame until both data sources exist, so it can start before game data has
    /// loaded. A missing pack logs an error and hides the popup. A product without an IAP id
    /// triggers a store reinitialization and a no-internet popup, and the popup itself stays open.
    /// </summary>
    private IEnumerator LoadDiamondProductForCost(int diamondCostOfProduct)
    {
        while (DataSheet == null || PlayerData == null)
        {
            yield return null;
        }

        diamondProduct = GetNearestDiamondPack(diamondCostOfProduct);

        if (diamondProduct == null)
        {
            Debug.LogError("No diamond product found to purchase!");
            Hide();
            yield break;
        }
        // The button shows this generic localized label in the first UpdateTextAndImages call
        // below, before any store price is known.
        diamondProduct.moneyCost = TSLocalization.GetTranslation("common_buy_btn");

        if (diamondProduct.iap == (ObscuredString) null)
        {
            UnityIAP.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet");
            yield break;
        }

        UpdateTextAndImages(diamondProduct);

        // There is no timeout; if the store never initializes, the popup keeps the placeholder
        // label.
        while (!UnityIAP.IsInitialized)
        {
            yield return null;
        }

        List<Product> products = UnityIAP.GetStoreProducts();

        // IsInitialized is already true after the wait, so the else branch runs only when the
        // store returns no products.
        if (UnityIAP.IsInitialized && products.Count > 0)
        {
            Product iapDataLimitedOffer = null;
            Product iapData = null;
            // One product can match the limited-offer id and another the regular id; both are
            // kept.
            for (int i = 0; i < products.Count; i++)
            {
                Product current = products[i];
                if (current.definition.id == diamondProduct.limitedOfferIap)
                {
                    iapDataLimitedOffer = current;
                }
                if (current.definition.id == diamondProduct.iap)
                {
                    iapData = current;
                }
            }

            // The limited-offer price is dropped unless that offer's key is currently on cooldown.
            if (!string.IsNullOrEmpty(diamondProduct.limitedOfferKey) && !PlayerData.CooldownTimes.IsOnCooldown(diamondProduct.limitedOfferKey))
                iapDataLimitedOffer = null;

            // When no store product matches the regular id, ApplyIAPData is not called and the
            // product keeps its earlier text.
            if (iapData != null)
                diamondProduct.ApplyIAPData(iapData, iapDataLimitedOffer);
        }
        else
        {
            diamondProduct.ApplyIAPData(null, null);
        }

        UpdateTextAndImages(diamondProduct);
    }

    /// <summary>
    /// The parameter hides the field of the same name. In diamond mode it is dereferenced, so it
    /// must not be null; in gold mode it is ignored.
    /// </summary>
    private void UpdateTextAndImages(StoreProductData diamondProduct = null)
    {
        containerBuyWithMoney.SetActive(!isBuyingGold); // or buying diamonds... either way, it's the opposite of buying gold
        containerBuyWithDiamonds.SetActive(isBuyingGold);

        if (isBuyingGold)
        {
            titleText.text = TSLocalization.GetTranslation("goldpopup_title");
            descriptionText.text = TSLocalization.GetTranslation("goldpopup_message");

            mainImage.sprite = goldSprite;

            diamondAmountInButtonText.text = amountOfDiamondsToBuyGold.ToString();
            goldAmountSubText.text = amountOfGoldToBuy.ToString();
        }
        else
        {
            // A discount is shown whenever the product carries a non-empty old price text.
            bool diamondProductHasDiscount = !string.IsNullOrEmpty(diamondProduct.oldMoneyCost);

            buttonBuyWithDiscount.gameObject.SetActive(diamondProductHasDiscount);
            buttonBuyWithMoney.gameObject.SetActive(!diamondProductHasDiscount);

            titleText.text = TSLocalization.GetTranslation("diamondpopup_title");
            descriptionText.text = TSLocalization.GetTranslation("diamondpopup_message");

            mainImage.sprite = GetIconSprite(diamondProduct.productImagePath);

            if (diamondProductHasDiscount)
                buttonBuyWithDiscount.SetTexts(diamondProduct.moneyCost, diamondProduct.oldMoneyCost);
            else
                buttonBuyWithMoney.SetTexts(diamondProduct.moneyCost, string.Empty);

            // The product title serves as the diamond amount caption.
            diamondAmountSubText.text = diamondProduct.title;

            if (objectAlsoRemovesAds != null)
                objectAlsoRemovesAds.SetActive(!PlayerData.purchasedAnyIAP);
        }
    }

    /// <summary>
    /// Parses productImagePath as an index into storeIcons.Sprites; text that is not a number, or
    /// an index past the end of the array, gives null.
    /// </summary>
    private Sprite GetIconSprite(ObscuredString productImagePath)
    {
        string productIndexString = productImagePath;
        int productIndex = 0;
        if (!int.TryParse(productIndexString, out productIndex))
            return null;
        else if (productIndex > storeIcons.Sprites.Length - 1)
            return null;
        return storeIcons.Sprites[productIndex];
    }

    private void ShowPurchaseOverlay()
    {
        if (objectPurchasingOverlay != null)
            objectPurchasingOverlay.gameObject.SetActive(true);
    }

    private void HidePurchaseOverlay()
    {
        if (objectPurchasingOverlay != null)
            objectPurchasingOverlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// If the player is short of diamonds, the popup closes without out effects or onPopupClosed,
    /// and onNotEnoughDiamonds gets the diamond price. Otherwise the diamonds are taken by adding a
    /// negative amount, the gold is granted through RewardManager, and Hide runs onPopupClosed.
    /// </summary>
    public void OnPurchaseGoldButtonClick()
    {
        if (!PlayerData.Currencies.HasEnoughDiamondsForValue(amountOfDiamondsToBuyGold))
        {
            DisableGameObject();
            if (onNotEnoughDiamonds != null)
                onNotEnoughDiamonds(amountOfDiamondsToBuyGold);
        }
        else
        {
            PlayerData.Currencies.AddDiamonds(-amountOfDiamondsToBuyGold, SpilWalletUtil.Reason_ItemBought, "Add Currency Via Popup");
            SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Other, new DataReward() { goldAmount = amountOfGoldToBuy }, "Add Currency Via Popup");
            Hide();
        }
    }

    /// <summary>
    /// UnityIAP.IsPurchasing is a shared static flag, also checked by IAPPackView, so only one
    /// store purchase can run across both views.
    /// </summary>
    public void OnPurchaseDiamondsButtonClick()
    {
        if (UnityIAP.IsPurchasing)
        {
            Debug.LogError("Already purchasing!");
            return;
        }

        if (diamondProduct == null)
        {
            Debug.LogError("No diamond product found to purchase!");
            return;
        }

        if (diamondProduct.iap == (ObscuredString) null)
        {
            UnityIAP.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet");
            return;
        }

        // The flag is set before the CanMakePayments branch because both branches end in
        // OnIAPPurchaseCallback, which clears it.
        UnityIAP.IsPurchasing = true;
        if (UnityIAP.CanMakePayments)
        {
            ShowPurchaseOverlay();
            UnityIAP.Purchase(diamondProduct.iap, ((string msg) =>
            {
                OnIAPPurchaseCallback(msg);
            }));
        }
        else
        {
            // The failure reason name does not parse as an integer, so the callback takes its
            // error path.
            OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString());
        }
    }

    /// <summary>
    /// A message that parses as an integer counts as success and is granted as that many diamonds.
    /// Any other text is shown as an error. The popup is hidden in both cases.
    /// </summary>
    private void OnIAPPurchaseCallback(string msg)
    {
        UnityIAP.IsPurchasing = false;
        HidePurchaseOverlay();

        int amount = 0;
        if (int.TryParse(msg, out amount))
        {
            SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.IAP, new DataReward() { diamondAmount = amount }, "Add Currency Via Popup");
        }
        else
        {
            Debug.LogError("OnPurchaseCallback: " + msg);
            UnityIAP.ShowErrorPopupForMessage(msg);
        }

        Hide();
    }
}
