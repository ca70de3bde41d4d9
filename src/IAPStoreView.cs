/*
 * Shows a popup for one store item, fills in its amount and localized prices, and buys it through
 * UnityIAP. ShowPurchaseButton stores the IAP id, the discount flag and the close callback, fills
 * the texts, then plays the in effects a frame later. The buy button starts a purchase whose
 * callback grants diamonds, saves and hides the popup. UnityIAP.IsPurchasing is shared with the
 * rest of the purchase code: it is set before a purchase and cleared in the callback, and it
 * blocks a second purchase while one runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Popup that sells one store item (by its IAP id), e.g. the limited diamond offer; works like
/// IAPPackView but for the rows of the STOREITEMS sheet.
/// </summary>
public class IAPStoreView : MonoBehaviour
{
    [Header("Effects")]
    [SerializeField] private List<TSEffectsGroup> inEffects = new List<TSEffectsGroup>();
    [SerializeField] private List<TSEffectsGroup> outEffects = new List<TSEffectsGroup>();

    [Header("Internal objects")]
    [SerializeField] private Text textItemValue;
    [SerializeField] private Text textPrice;
    [SerializeField] private Text textOldPrice;
    [SerializeField] private GameObject objectDiscount;
    [SerializeField] private GameObject objectPurchasingOverlay;

    /// <summary>
    /// Set by ShowPurchaseButton; the item lookup, the purchase and the reward all go through it.
    /// </summary>
    private string currentIap;
    private bool showDiscount;
    private Action onClose;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    public bool IsShowing { get; private set; }

    /// <summary>
    /// showDiscount shows the item's normal price as the old price beside the offer price.
    /// onClose runs when the popup closes, bought or not.
    /// </summary>
    public void ShowPurchaseButton(string iap, bool showDiscount = false, Action onClose = null)
    {
        currentIap = iap;
        this.showDiscount = showDiscount;
        this.onClose = onClose;

        // Texts are filled before the object is activated, so the popup never appears with stale
        // values.
        UpdateValues();

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        StartCoroutine(ShowRoutine());
    }

    private DataStoreItem GetItem()
    {
        // A null or empty id gives null without a sheet lookup; UpdateValues then logs and leaves
        // the texts unchanged.
        return string.IsNullOrEmpty(currentIap) ? null : DataSheet.StoreItems.GetStoreItemByIAP(currentIap);
    }

    private void UpdateValues()
    {
        DataStoreItem item = GetItem();
        if (item == null)
        {
            Debug.LogErrorFormat("Store item is null for iap {0}", currentIap);
            return;
        }

        if (textItemValue != null)
            textItemValue.text = ((int)item.value).ToString();

        Product product = UnityIAP.GetProductByIAPId(currentIap);
        // When UnityIAP has no product for the id, the button shows the translated buy label
        // instead of a price.
        if (textPrice != null)
            textPrice.text = product != null ? product.metadata.localizedPriceString : TSLocalization.GetTranslation("common_buy_btn");

        // The old price is the normal product of the same item, when it differs from the one sold.
        Product oldProduct = showDiscount && item.iap != currentIap ? UnityIAP.GetProductByIAPId(item.iap) : null;
        // When showDiscount is false, or the id sold is the item's own iap, oldProduct is null, so
        // the badge hides and the old price is blanked.
        if (objectDiscount != null)
            objectDiscount.SetActive(oldProduct != null);
        if (textOldPrice != null)
            textOldPrice.text = oldProduct != null ? oldProduct.metadata.localizedPriceString : string.Empty;
    }

    private IEnumerator ShowRoutine()
    {
        // A second call while the popup is shown only refreshes the texts; the in effects do not
        // replay.
        if (IsShowing)
            yield break;

        // IsShowing stays false for this frame, so purchase clicks and Hide are ignored until it
        // passes.
        yield return null;
        IsShowing = true;

        for (int i = 0; i < inEffects.Count; i++)
        {
            inEffects[i].Play(true);
        }
    }

    public void Hide()
    {
        if (!IsShowing)
            return;

        IsShowing = false;

        for (int i = 0; i < outEffects.Count; i++)
        {
            outEffects[i].Play(true);
        }

        if (onClose != null)
        {
            // onClose is cleared before it is invoked, so it runs only once, and a new onClose set
            // by reopening from inside the callback is kept.
            Action callback = onClose;
            onClose = null;
            callback();
        }
    }

    public void OnPurchaseButtonClick()
    {
        // Ignores clicks before the show frame has passed and after Hide.
        if (!gameObject.activeSelf || !IsShowing)
            return;

        if (UnityIAP.IsPurchasing)
        {
            Debug.LogError("Already purchasing!");
            return;
        }

        // With an empty id the IAP setup is restarted and the no-internet popup is shown, and
        // IsPurchasing is left untouched.
        if (string.IsNullOrEmpty(currentIap))
        {
            UnityIAP.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet");
            return;
        }

        // Set before both branches, so the unavailable path also goes through the callback, which
        // clears it.
        UnityIAP.IsPurchasing = true;

        if (UnityIAP.CanMakePayments)
        {
            if (objectPurchasingOverlay != null)
                objectPurchasingOverlay.SetActive(true);
            UnityIAP.Purchase(currentIap, OnIAPPurchaseCallback);
        }
        else
        {
            // The reason's name is not numeric, so the callback takes its error branch and shows
            // the popup.
            OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString());
        }
    }

    /// <summary>
    /// As in the store cells: a numeric message is success and holds the diamond amount.
    /// </summary>
    private void OnIAPPurchaseCallback(string msg)
    {
        if (objectPurchasingOverlay != null)
            objectPurchasingOverlay.SetActive(false);
        // Cleared before the result is checked, so the player can retry after a failure too.
        UnityIAP.IsPurchasing = false;

        int diamondAmount;
        if (!int.TryParse(msg, out diamondAmount))
        {
            Debug.LogError("OnPurchaseCallback: " + msg);
            UnityIAP.ShowErrorPopupForMessage(msg);
            return;
        }

        DataStoreItem item = GetItem();
        // Example: msg "0" with item.value 300 rewards 300 diamonds; if the item is missing, 0 is
        // rewarded.
        if (diamondAmount == 0 && item != null)
            diamondAmount = item.value;

        // Buying the offer ends it.
        if (item != null && !string.IsNullOrEmpty(item.limitedOfferKey))
            PlayerData.CooldownTimes.SetCooldown(item.limitedOfferKey, DateTime.MinValue);

        // The save holds the ended offer's cooldown before the reward is handed out.
        Singleton<GameController>.Instance.SavePlayerData();
        SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.IAP, new DataReward { diamondAmount = diamondAmount }, "Store");

        // Hide comes after the reward, so onClose sees the updated balance.
        Hide();
    }
}
