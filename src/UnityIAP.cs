/*
 * Singleton front end over an IAPProductManager for in-app purchases. Static members look up the
 * instance and fall back to an empty list, null, false or an error callback when the instance or
 * its manager is missing. The manager is created only once the tutorial is finished (TutorialState
 * is -1 and ShouldPlayTutorial is false) and the data sheet and player data exist, through
 * ReInitialize at Start or on demand. ShowErrorPopupForMessage maps purchase result strings to
 * localized popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public sealed class UnityIAP : Singleton<UnityIAP>
{
    /// <summary>
    /// Null until InitializeRoutine creates it; the public members check for that before use.
    /// </summary>
    private IAPProductManager products;

    public static bool IsPurchasing { get; set; }

    public static string ActivePurchasingIAP { get; set; }

    public static bool IsInitialized
    {
        get
        {
            if (Singleton<UnityIAP>.Instance != null && Singleton<UnityIAP>.Instance.products != null)
            {
                return Singleton<UnityIAP>.Instance.products.IsInitialized;
            }
            return false;
        }
    }

    /// <summary>
    /// Forwards the callback to the manager; a value set before the manager exists is dropped.
    /// </summary>
    public static Action OnVIPSubscriptionUpdated
    {
        get
        {
            if (Singleton<UnityIAP>.Instance != null)
            {
                if (Singleton<UnityIAP>.Instance.products != null)
                {
                    return Singleton<UnityIAP>.Instance.products.OnVIPSubscriptionUpdated;
                }
                return null;
            }
            return null;
        }
        set
        {
            if (Singleton<UnityIAP>.Instance != null && Singleton<UnityIAP>.Instance.products != null)
            {
                Singleton<UnityIAP>.Instance.products.OnVIPSubscriptionUpdated = value;
            }
        }
    }

    public static bool CanMakePayments
    {
        get
        {
            if (Singleton<UnityIAP>.Instance != null && Singleton<UnityIAP>.Instance.products != null)
            {
                return Singleton<UnityIAP>.Instance.products.CanMakePayments;
            }
            return false;
        }
    }

    /// <summary>
    /// Always reports no VIP subscription, whatever the manager's state.
    /// </summary>
    public static bool HasVIPSubscription => false;

    private void Start()
    {
        ReInitialize();
    }

    /// <summary>
    /// includeFake is passed on to the manager, and the result keeps only the ids that
    /// IAPProductManager.IsStoreProduct accepts.
    /// </summary>
    public static List<Product> GetStoreProducts(bool includeFake = false)
    {
        if (Singleton<UnityIAP>.Instance != null)
        {
            return Singleton<UnityIAP>.Instance.GetStoreProductsInternal(includeFake);
        }
        return new List<Product>();
    }

    private List<Product> GetStoreProductsInternal(bool includeFake)
    {
        if (products == null)
        {
            return new List<Product>();
        }
        Product[] array = products.GetProducts(includeFake);
        List<Product> list = new List<Product>();
        for (int i = 0; i < array.Length; i++)
        {
            string id = array[i].definition.id;
            if (IAPProductManager.IsStoreProduct(id))
            {
                list.Add(array[i]);
            }
        }
        return list;
    }

    public static Product GetNoAdsProduct()
    {
        if (Singleton<UnityIAP>.Instance != null)
        {
            return Singleton<UnityIAP>.Instance.GetNoAdsProductInternal();
        }
        return null;
    }

    /// <summary>
    /// Searches only real products (includeFake is false) and returns the first whose id equals
    /// IAPProductManager.NoAdsProduct, or null.
    /// </summary>
    private Product GetNoAdsProductInternal()
    {
        if (products == null)
        {
            return null;
        }
        Product[] array = products.GetProducts(includeFake: false);
        for (int i = 0; i < array.Length; i++)
        {
            string id = array[i].definition.id;
            if (IAPProductManager.NoAdsProduct == id)
            {
                return array[i];
            }
        }
        return null;
    }

    public static Product GetProductByIAPId(string packIdIAP)
    {
        if (Singleton<UnityIAP>.Instance != null)
        {
            return Singleton<UnityIAP>.Instance.GetProductByIAPIdInternal(packIdIAP);
        }
        return null;
    }

    /// <summary>
    /// Unlike the no-ads lookup, this one includes fake products and returns the first exact id
    /// match.
    /// </summary>
    private Product GetProductByIAPIdInternal(string packIdIAP)
    {
        if (products == null)
        {
            return null;
        }
        Product[] array = products.GetProducts(includeFake: true);
        for (int i = 0; i < array.Length; i++)
        {
            string id = array[i].definition.id;
            if (id == packIdIAP)
            {
                return array[i];
            }
        }
        return null;
    }

    public static void ForceSubscriptionCheck()
    {
        if (!(Singleton<UnityIAP>.Instance == null) && Singleton<UnityIAP>.Instance.products != null)
        {
            if (GameController.debugMessagesActive)
            {
                Debug.Log("UNITYIAP::ForceSubscriptionChecking");
            }
            Singleton<UnityIAP>.Instance.products.ForceSubscriptionChecking();
        }
    }

    /// <summary>
    /// Results come back as strings through callback, and ShowErrorPopupForMessage interprets them.
    /// </summary>
    public static void Purchase(string iap, Action<string> callback)
    {
        Debug.Log("UnityIAP::Purchase: " + iap);
        if (Singleton<UnityIAP>.Instance != null)
        {
            Singleton<UnityIAP>.Instance.PurchaseInternal(iap, callback);
        }
        else
        {
            callback("not_initialized");
        }
    }

    private void PurchaseInternal(string iap, Action<string> callback)
    {
        if (products == null)
        {
            if (callback != null)
            {
                callback("PurchasingUnavailable");
            }
        }
        else
        {
            products.Purchase(iap, callback);
        }
    }

    /// <summary>
    /// Does nothing while player data is missing or the tutorial is still pending, so callers can
    /// invoke it again later.
    /// </summary>
    public void ReInitialize()
    {
        if (DataManager.PlayerData != null && TutorialManager.TutorialState == -1 && !TutorialManager.ShouldPlayTutorial)
        {
            StartCoroutine(InitializeRoutine());
        }
    }

    /// <summary>
    /// Polls once per frame until the data sheet and player data exist, then rechecks the tutorial
    /// condition, which may have changed while waiting. An existing manager is reused, but
    /// Initialize is called on every run.
    /// </summary>
    private IEnumerator InitializeRoutine()
    {
        while (GameController.DataSheet == null || GameController.PlayerData == null)
        {
            yield return null;
        }
        if (TutorialManager.TutorialState == -1 && !TutorialManager.ShouldPlayTutorial)
        {
            if (products == null)
            {
                products = new IAPProductManager();
            }
            products.Initialize();
        }
    }

    /// <summary>
    /// Reports false immediately when the manager is absent or not initialized.
    /// </summary>
    public void RestorePurchases(Action<bool> callback)
    {
        if (products == null || !products.IsInitialized)
        {
            if (callback != null)
            {
                callback(obj: false);
            }
        }
        else
        {
            products.RestorePurchases(callback);
        }
    }

    internal string GetSubscriptionExpirationDatesCheat()
    {
        if (products == null)
        {
            ReInitialize();
        }
        return products.GetSubscriptionExpirationDatesCheat();
    }

    /// <summary>
    /// UserCancelled and already_purchasing show nothing. Any unlisted message, including
    /// not_initialized, shows the generic error.
    /// </summary>
    public static void ShowErrorPopupForMessage(string msg)
    {
        switch (msg)
        {
            case "save_failed":
                PopupUtil.Show("iap_error_savefailed", true);
                break;
            case "PurchasingUnavailable":
                PopupUtil.Show("iap_error_purchasingunavailable", true);
                break;
            case "ExistingPurchasePending":
                PopupUtil.Show("iap_error_existingpurchasepending", true);
                break;
            case "ProductUnavailable":
                PopupUtil.Show("iap_error_productunavailable", true);
                break;
            case "UserCancelled":
            case "already_purchasing":
                break;
            default:
                PopupUtil.Show("error_generic", true);
                break;
        }
    }
}
