/*
 * Builds the rows of the store list and serves them to an EnhancedScroller as its delegate. Each
 * rebuild starts with an optional watch-to-earn video row, adds the data sheet's store items,
 * attaches store prices when purchasing is initialized, inserts the active IAP packs after the
 * diamond items and snaps the list to a category. Ad availability is asked for asynchronously and
 * the rebuild runs in its callback, or at once when no request is needed. This happens on Start,
 * on regaining focus, on every enable after Start and through UpdateAdAvailability.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;

public sealed class StoreTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField]
    private StoreViewController storeViewController = null;
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private float cellViewSize = 100f;
    [SerializeField]
    private StoreIcons storeIcons = null;

    public IAPInstantBuyCurrencyPopupView instantBuyDiamondsPopupView;
    public IAPStoreView storeIAPPopupView;

    [Header("Cell prefabs")]
    [SerializeField] private StoreTableViewCell cellPrefab = null;
    [SerializeField] private StoreTableViewCell packCellPrefab = null;
    [SerializeField] private StoreTableViewCell vipCellPrefab = null;

    private PlayerData PlayerData => GameController.PlayerData;
    private ParsedDataSheet DataSheet => GameController.DataSheet;

    /// <summary>
    /// Unity calls OnEnable before Start on first activation; this flag stops that first enable
    /// from loading the list a second time.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// Category to snap to on the next rebuild; -1 means none is pending and is read as 0, the
    /// default case of SnapToCellType.
    /// </summary>
    private int autoScrollToType = -1;
    private Coroutine currentReloadDataRoutine;
    private List<StoreProductData> productsData = new List<StoreProductData>();

    /// <summary>
    /// Once this is true nothing here sets it back, so later checks skip the availability request.
    /// </summary>
    private bool isAdAvailable = false;

    private void Start()
    {
        CheckForAdsAndReloadData();
        isInitialized = true;
    }

    private void OnApplicationFocus(bool isFocused)
    {
        // No rebuild happens while a purchase is in progress.
        if (UnityIAP.IsPurchasing)
            return;

        if (isFocused)
        {
            CheckForAdsAndReloadData();
        }
    }

    private void CheckForAdsAndReloadData()
    {
        // Only check for ad availability if we don't have at least one purchase (disables all video ads for players that have purchased at least one IAP).
        if (!isAdAvailable && !PlayerData.purchasedAnyIAP && !PlayerData.CooldownTimes.IsOnCooldown("ad_watchToEarn_Store"))
        {
            // The list is rebuilt only when the answer arrives, because the video row depends on
            // it.
            SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, (success) =>
            {
                isAdAvailable = success;
                ReloadData();
            });
        }
        else
        {
            ReloadData();
        }
    }

    internal void ReloadData()
    {
        productsData.Clear();

        bool addedWatchAndEarn = false;
        // The video row goes first, shown when its cooldown is over and an ad is ready.
        bool showWatchAndEarn = !PlayerData.CooldownTimes.IsOnCooldown("ad_watchToEarn_Store") && isAdAvailable;
        if (showWatchAndEarn)
        {
            productsData.Add(new StoreProductData(true));
            addedWatchAndEarn = true;
        }

        bool showVIP = !PlayerData.HasVIPSubscription && Application.internetReachability != NetworkReachability.NotReachable;
        
        // Disable the VIP upsell, is uninmplemented as of 3.0. Is described as buying the entire app unlocked,
        // which does not exist as an IAP currently.
        showVIP = false;
        
        bool addedVIP = false;

        int startInsertIndex = 0;
        for (int i = 0; i < DataSheet.StoreItems.data.Count; i++)
        {
            // Store ids start at 1, and the zero-based index as text is the shared key, so id 3
            // gives the key "2".
            int cellPriceIndex = DataSheet.StoreItems.data[i].id - 1;
            string sharedKey = cellPriceIndex.ToString();
            if (DataSheet.StoreItems.data[i].category == (ObscuredString)"vip")
            {
                // VIP items add a VIP row only when showVIP is set; every other item gets a row.
                if (showVIP) productsData.Add(new StoreProductData { isVIP = true });
            }
            else
            {
                productsData.Add(new StoreProductData(DataSheet.StoreItems.data[i], sharedKey, false));
            }

            if (DataSheet.StoreItems.data[i].category == (ObscuredString)"diamonds")
            {
                // Remembers the sheet index of the last diamonds item, which later sets where the
                // packs are inserted.
                startInsertIndex = i;
            }
        }

        // Add IAP prices if initialized
        var iapProducts = UnityIAP.GetStoreProducts(true);
        // Each row looks up its regular product and its limited-offer product by id and stops once
        // both are found; null products are skipped.
        if (UnityIAP.IsInitialized && iapProducts.Count > 0)
        {
            for (int i = 0; i < productsData.Count; i++)
            {
                var productData = productsData[i];
                Product left = null;
                Product right = null;

                for (int j = 0; j < iapProducts.Count; j++)
                {
                    var iapProduct = iapProducts[j];
                    if (iapProduct == null)
                        continue;

                    if ((ObscuredString)iapProduct.definition.id == productData.limitedOfferIap)
                        left = iapProducts[j];
                    if ((ObscuredString)iapProduct.definition.id == productData.iap)
                        right = iapProducts[j];

                    if (right != null && left != null)
                        break;
                }

                // A limited offer with a key counts only while that key is on cooldown; otherwise
                // the offer product is dropped.
                if (!string.IsNullOrEmpty(productData.limitedOfferKey) && !PlayerData.CooldownTimes.IsOnCooldown(productData.limitedOfferKey))
                {
                    left = null;
                }

                // A row gets prices only when its regular product was found.
                if (right != null)
                {
                    productData.ApplyIAPData(right, left);
                }
            }
        }
        else
        {
            for (int i = 0; i < productsData.Count; i++)
            {
                var productData = productsData[i];
                // Without store products, only the diamond rows get ApplyIAPData, called with no
                // products.
                if (productData.category == "diamonds")
                {
                    productData.ApplyIAPData(null, null);
                }
            }
        }

        // Add cells for each available pack
        var activePackIds = DataSheet.IAPPacks.GetAllActivePacksIds();
        var packProductsData = new List<StoreProductData>(activePackIds.Count);
        for (int i = 0; i < activePackIds.Count; i++)
        {
            DataIAPPack dataIAPPack = DataSheet.IAPPacks.GetById(activePackIds[i]);
            // Ids with no pack in the data sheet are skipped.
            if (dataIAPPack != null)
            {
                var packData = new StoreProductData(dataIAPPack);
                packProductsData.Add(packData);
            }
        }

        // Rows placed in front of the items shift the insert point. For example, a video row plus
        // diamonds at sheet indexes 0 to 2, with no VIP rows before them, gives 2, then 3, and the
        // packs go in at 4, right after the last diamond row.
        if (addedWatchAndEarn)
            startInsertIndex++;
        if (addedVIP)
            startInsertIndex++;

        productsData.InsertRange(startInsertIndex + 1, packProductsData);
        enhancedScroller.Delegate = this;
        enhancedScroller.ReloadData();

        // With no category requested, the list falls back to type 0 and jumps without animation.
        if (autoScrollToType == -1)
            autoScrollToType = 0;
        SnapToCellType(autoScrollToType, true);

        currentReloadDataRoutine = null;
    }

    public Sprite GetIconSprite(ObscuredString productImagePath)
    {
        string imagePath = productImagePath;
        if (imagePath == "video")
            return storeIcons.VideoSprite;

        if (imagePath == "noads")
            return storeIcons.NoadsSprite;

        int spriteIndex = 0;
        // A value that doesn't parse gives index 0, the first sprite, and an index past the end
        // returns null. For example, "3" needs at least four sprites.
        int.TryParse(imagePath, out spriteIndex);
        if (spriteIndex > storeIcons.Sprites.Length - 1)
            return null;

        return storeIcons.Sprites[spriteIndex];
    }

    private void OnEnable()
    {
        // Skipped until Start has run; see isInitialized.
        if (!isInitialized)
            return;

        CheckForAdsAndReloadData();
    }

    public void SetAutoNavigateTo(int type)
    {
        autoScrollToType = type;
    }

    public void SnapToCellType(int type, bool instant = false)
    {
        var time = instant ? 0.0f : 0.5f;
        string category = "diamond"; // default
        // Type 1 is gold, 2 is tickets and 3 is pack; anything else keeps the default.
        switch (type)
        {
            case 1:
                category = "gold";
                break;
            case 2:
                category = "tickets";
                break;
            case 3:
                category = "pack";
                break;
        }

        int preselectCell = 0;
        // The first row of the category wins; with no match the list goes to row 0.
        for (int i = 0; i < productsData.Count; i++)
        {
            if (productsData[i].category == category)
            {
                preselectCell = i;
                break;
            }
        }

        // Clears the pending request so the next rebuild uses the default again.
        enhancedScroller.JumpToDataIndex(preselectCell, tweenType: EnhancedScroller.TweenType.linear, tweenTime: time);
        autoScrollToType = -1;
    }

    public void UpdateAdAvailability()
    {
        CheckForAdsAndReloadData();
    }

    public void ShowPurchasingOverlay()
    {
        storeViewController.ShowPurchasingOverlay();
    }

    public void HidePurchasingOverlay()
    {
        storeViewController.HidePurchasingOverlay();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return productsData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // All rows share one fixed height.
        return cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        StoreProductData productData = productsData[dataIndex];

        StoreTableViewCell cellView;
        // Get prefab across IAP packs and regular products
        if (productData.pack != null)
        {
            cellView = scroller.GetCellView(packCellPrefab) as StoreTableViewCell;
        }
        else if (productData.isVIP)
        {
            cellView = scroller.GetCellView(vipCellPrefab) as StoreTableViewCell;
        }
        else
        {
            cellView = scroller.GetCellView(cellPrefab) as StoreTableViewCell;
        }

        // The cell receives this handler as well as its data, which gives it access to members
        // such as GetIconSprite and the overlay calls.
        cellView.SetData(this, productData);

        return cellView;
    }
}
