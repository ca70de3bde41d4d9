/*
 * Buys one configured product when clicked. The click is ignored while the container's alpha is
 * below 0.1, which is where OnEnable sets it, and also while a purchase is already running or
 * purchasing is not initialized; in the last case a re-initialization starts and a no-internet
 * popup shows. Otherwise the shared purchasing flag is set and the overlay is shown until the
 * callback clears both, and a message that parses as an integer counts as success and hides the
 * container again.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class URIAPButton : MonoBehaviour
{
    [SerializeField] string iap;
    [SerializeField] GameObject objectPurchasingOverlay = null;
    [SerializeField] CanvasGroup removeAdContainer = null;

    PlayerData PlayerData => GameController.PlayerData;
    ParsedDataSheet DataSheet => GameController.DataSheet;

    void OnEnable()
    {
        if (removeAdContainer != null)
        {
            removeAdContainer.alpha = 0;
        }
    }

    public void OnPurchaseButtonClick()
    {
        if (removeAdContainer.alpha < .1f)
        {
            return;
        }

        if (UnityIAP.IsPurchasing)
        {
            Debug.LogError("Already purchasing!");
            return;
        }

        if (!UnityIAP.IsInitialized)
        {
            Singleton<UnityIAP>.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet", true);
            return;
        }
        UnityIAP.IsPurchasing = true;

        if (UnityIAP.CanMakePayments)
        {
            if (objectPurchasingOverlay != null)
            {
                objectPurchasingOverlay.SetActive(true);
            }

            UnityIAP.Purchase(iap, msg => OnIAPPurchaseCallback(msg));
        }
        else
        {
            // With payments unavailable, the callback gets the failure reason's name, which
            // doesn't parse as a number and so takes the error-popup path.
            OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString());
        }
    }

    private void OnIAPPurchaseCallback(string msg)
    {
        if (objectPurchasingOverlay != null)
        {
            objectPurchasingOverlay.SetActive(false);
        }
        UnityIAP.IsPurchasing = false;

        int resultReward = 0;
        bool isSuccess = int.TryParse(msg, out resultReward);

        if (isSuccess)
        {
            if (removeAdContainer != null)
            {
                removeAdContainer.alpha = 0;
            }
        }
        else
        {
            Debug.LogError("OnPurchaseCallback: " + msg);
            UnityIAP.ShowErrorPopupForMessage(msg);
        }
    }
}
