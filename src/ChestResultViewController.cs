/*
 * Runs the post-game chest screen, where bronze, silver and gold chests can each be opened by
 * watching a rewarded video or, when no video is available, by paying diamonds. UpdateValues
 * rebuilds the panel layout from adsAvailable and purchasedChests, and it is re-run after every
 * change to ad availability or purchases. In diamond mode, silver and gold rewards are rolled in
 * advance and cached in rewardDictionary, so the preview image matches what a diamond purchase
 * awards. Click handlers lock input and go through PurchaseChest, which shows an ad or spends
 * diamonds and then calls AwardChestToPlayerAndDisablePanel. Update polls every frame and leaves
 * for the main menu once all three panels are hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TSGUI;
using SpilGames.Unity.Helpers;
using SpilGames.Unity.Base;
using SpilGames.Unity.Base.SDK;
public class ChestResultViewController : TSViewController
{
    /// <summary>
    /// Groups tweens that start together as one step of the closed-chest loop, serializable so each
    /// group can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class TweenerListData
    {
        public List<UITweener> tweens;
    }

    [Header("Parent objects")]
    [SerializeField] GameObject bronzePurchasePanelObject;
    [SerializeField] GameObject silverPurchasePanelObject;
    [SerializeField] GameObject goldPurchasePanelObject;

    [SerializeField] GameObject silverChestVideoContainer;
    [SerializeField] GameObject silverChestDiamondContainer;
    [SerializeField] GameObject goldChestVideoContainer;
    [SerializeField] GameObject goldChestDiamondContainer;

    [SerializeField] GameObject silverChestRewardContainer;
    [SerializeField] GameObject silverChestContainer;

    [SerializeField] GameObject goldChestRewardContainer;
    [SerializeField] GameObject goldChestContainer;



    [Header("Text labels")]
    [SerializeField] Text silverDiamondsAmountText;
    [SerializeField] Text goldDiamondsAmountText;
    [SerializeField] Text playerGoldAmountText;
    [SerializeField] Text playerDiamondAmountText;

    [Header("Images")]
    [SerializeField] Image silverRewardImage;
    [SerializeField] Image goldRewardImage;

    [Header("Closed Effects")]
    [SerializeField] List<TweenerListData> closedChestTweens;
    [SerializeField] float closedChestWaitTime;

    [Header("External elements")]
    [SerializeField] IAPInstantBuyCurrencyPopupView instantBuyCurrencyPopupView = null;
    [SerializeField] IAPStoreView storeIAPPopupView = null;

    /// <summary>
    /// Set by the click handlers and OnContinueClicked, and cleared on every exit of the purchase
    /// flow; while set, further purchases and the auto-continue in Update are blocked.
    /// </summary>
    bool disableInput = false;
    bool shouldPlayClosedChestEffect;
    /// <summary>
    /// Rewards rolled for silver or gold while no video is available, kept so the preview sprite
    /// and the reward given for diamonds stay the same; an entry is removed when that chest is
    /// bought with diamonds.
    /// </summary>
    Dictionary<ChestType, DataReward> rewardDictionary = new Dictionary<ChestType, DataReward>();

    /// <summary>
    /// Realtime seconds before which Update will not auto-continue; set 3 seconds ahead on each
    /// award so the reward screen can come up first.
    /// </summary>
    float waitForAwardPanelTimeStamp;
    bool adsAvailable;

    /// <summary>
    /// Chest types opened on this screen; UpdateValues keeps their panels hidden.
    /// </summary>
    List<ChestType> purchasedChests = new List<ChestType>();

    RewardManager RewardManager => RewardManager.Instance;
    PlayerData PlayerData => GameController.PlayerData;
    ParsedDataSheet DataSheet => GameController.DataSheet;
    GameController GameController => GameController.Instance;

    void Start()
    {
        // adsAvailable is still false here, so the first layout is diamond mode and silver and
        // gold rewards get rolled.
        UpdateValues();
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Paired with the removal in ViewWillDisappear; the handler only releases the input lock.
        SpilGames.Unity.Spil.Instance.OnPrivacyPolicyStatus += OnPrivacyPolicyStatusUpdated;
        // Rewinds the tweens before the view shows; ViewDidAppear then starts the loop.
        ResetClosedChestEffects();
    }

    public override void ViewWillDisappear(bool animated)
    {
        SpilGames.Unity.Spil.Instance.OnPrivacyPolicyStatus -= OnPrivacyPolicyStatusUpdated;
        base.ViewWillDisappear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        CheckAdAvailable();
        PlayClosedChestEffects();

        UREvents.SetCurrentScreen("Chest Results");
    }

    private void OnPrivacyPolicyStatusUpdated(bool accepted)
    {
        disableInput = false;
    }

    public override void Back()
    {
        // Back acts like Continue and leaves for the main menu.
        OnContinueClicked();
    }

    void UpdateValues()
    {
        if (bronzePurchasePanelObject != null)
        {
            // Bronze is offered only through video: its panel shows only while a video is
            // available and bronze has not been opened.
            bool userHasPurchasedChest = purchasedChests.Contains(ChestType.Bronze);
            bronzePurchasePanelObject.SetActive(adsAvailable && !userHasPurchasedChest);
        }

        if(silverPurchasePanelObject != null)
        {
            // The silver panel shows only while GetNextLockedCharacterIdentifierForChest returns a
            // non-empty identifier and silver has not been opened.
            bool BobIsLocked = string.IsNullOrEmpty(DataSheet.Characters.GetNextLockedCharacterIdentifierForChest());
            bool userHasPurchasedChest = purchasedChests.Contains(ChestType.Silver);
            silverPurchasePanelObject.SetActive(!BobIsLocked && !userHasPurchasedChest);
            string silverDiamondsCostFromDatasheet = GetChestDiamondCostFromDatasheet(ChestType.Silver);
            silverDiamondsAmountText.text = silverDiamondsCostFromDatasheet;

            // The containers switch as two sets: the video button and closed chest show when a
            // video is available, and the reward preview and diamond price show when it is not.
            if (silverChestRewardContainer != null)
            {
                silverChestRewardContainer.SetActive(!adsAvailable);
            }

            if (silverChestDiamondContainer != null)
            {
                silverChestDiamondContainer.SetActive(!adsAvailable);
            }
            
            if (silverChestVideoContainer != null)
            {
                silverChestVideoContainer.SetActive(adsAvailable);
            }

            if(silverChestContainer != null)
            {
                silverChestContainer.SetActive(adsAvailable);
            }

            // Rolls the reward only in diamond mode; GenerateRewardsAndUpdateImages skips types
            // already cached, so repeated layouts never re-roll.
            if(!adsAvailable)
            {
                GenerateRewardsAndUpdateImages(ChestType.Silver);
            }
        }

        if (goldPurchasePanelObject != null)
        {
            // Same as silver, keyed on GetNextLockedRideIdentifierForChestReward.
            bool BlazeIsLocked = string.IsNullOrEmpty(DataSheet.Rides.GetNextLockedRideIdentifierForChestReward());
            bool userHasPurchasedChest = purchasedChests.Contains(ChestType.Gold);
            goldPurchasePanelObject.SetActive(!BlazeIsLocked && !userHasPurchasedChest);
            string goldDiamondsCostFromDatasheet = GetChestDiamondCostFromDatasheet(ChestType.Gold);
            goldDiamondsAmountText.text = goldDiamondsCostFromDatasheet;

            if (goldChestRewardContainer != null)
            {
                goldChestRewardContainer.SetActive(!adsAvailable);
            }

            if (goldChestDiamondContainer != null)
            {
                goldChestDiamondContainer.SetActive(!adsAvailable);
            }

            if (goldChestContainer != null)
            {
                goldChestContainer.SetActive(adsAvailable);
            }

            if (goldChestVideoContainer != null)
            {
                goldChestVideoContainer.SetActive(adsAvailable);
            }

            if (!adsAvailable)
            {
                GenerateRewardsAndUpdateImages(ChestType.Gold);
            }
        }

        if(playerGoldAmountText != null)
        {
            playerGoldAmountText.text = PlayerData.Currencies.currencyData.goldAmount.ToString();
        }

        if(playerDiamondAmountText != null)
        {
            playerDiamondAmountText.text = PlayerData.Currencies.currencyData.diamondAmount.ToString();
        }
    }

    /// <summary>
    /// Lets outside code set ad availability; the layout is rebuilt at once.
    /// </summary>
    public void SetAdAvailable(bool adsAvailable)
    {
        this.adsAvailable = adsAvailable;
        UpdateValues();
    }

    /// <summary>
    /// Rolls one chest's reward, sets its preview sprite and caches it. For a single reward,
    /// otherPrizes (cast to string) is the sprite identifier; otherwise the reward type doubles as
    /// identifier. Bronze has no image, so the switch skips it, but the reward is still cached.
    /// </summary>
    void GenerateRewardsAndUpdateImages(ChestType chestType)
    {
        if(rewardDictionary.ContainsKey(chestType))
        {
            return;
        }

        DataReward generatedRewards = GameController.DataSheet.Chests.GenerateRandomChestRewards(chestType);
        var rewardType = generatedRewards.GetSingleRewardType();
        var identifier = rewardType;
        if (generatedRewards.IsSingleReward())
        {
            identifier = (string)generatedRewards.otherPrizes;
        }
        var rewardSprite = RewardManager.GetSprite(SpriteSize.Large, rewardType, identifier);

        switch (chestType)
        {
            case ChestType.Silver:
                silverRewardImage.sprite = rewardSprite;
                break;
            case ChestType.Gold:
                goldRewardImage.sprite = rewardSprite;
                break;
        }

        rewardDictionary.Add(chestType, generatedRewards);
    }

    /// <summary>
    /// Hides the purchase panel of the given type; an already hidden panel is left alone.
    /// </summary>
    void DisablePanelForChestType(ChestType chestType)
    {
        switch (chestType)
        {
            case ChestType.Bronze:
                if (!bronzePurchasePanelObject.activeSelf)
                {
                    return;
                }
                bronzePurchasePanelObject.SetActive(false);
                break;
            case ChestType.Silver:
                if (!silverPurchasePanelObject.activeSelf)
                {
                    return;
                }
                silverPurchasePanelObject.SetActive(false);
                break;
            case ChestType.Gold:
                if (!goldPurchasePanelObject.activeSelf)
                {
                    return;
                }
                goldPurchasePanelObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Gives the chest's reward and records the chest as opened. purchasedByAd forces a fresh roll
    /// even when a cached reward exists.
    /// </summary>
    void AwardChestToPlayerAndDisablePanel(ChestType chestType, bool purchasedByAd = false)
    {
        waitForAwardPanelTimeStamp = Time.realtimeSinceStartup + 3;
        DisablePanelForChestType(chestType);

        // When no reward manager exists, input is released and nothing is awarded, though the
        // panel is already hidden.
        if (RewardManager.Instance == null)
        {
            Debug.LogError("Rewardmanager is not available!");
            disableInput = false;
            return;
        }

        DataReward generatedRewards = null;
        // Example: silver bought with diamonds after a diamond-mode roll takes the cached reward,
        // removes it and rewards it as Purchase. Silver bought by video rolls anew and rewards it
        // as Chest, with activeRewardChestType set first.
        bool generateRandomRewards = !rewardDictionary.TryGetValue(chestType, out generatedRewards) || purchasedByAd;

        // Track this Chest as Opened (by Purchase or Ad)
        purchasedChests.Add(chestType);

        if (generateRandomRewards)
        {
            generatedRewards = GameController.DataSheet.Chests.GenerateRandomChestRewards(chestType);
        }
        else
        {
            rewardDictionary.Remove(chestType);
        }

        if (generatedRewards == null)
        {
            Debug.LogError("No reward was generated for chest " + chestType);
            disableInput = false;
            return;
        }

        if(generateRandomRewards)
        {
			RewardManager.activeRewardChestType = chestType;
            SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Chest, generatedRewards, "Game Chest Screen After Results");
        }
        else
        {
            SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Purchase, generatedRewards, "Game Chest Screen After Results");
        }

        FabricEvents.LogOpenedRewardChest(chestType);
        UREvents.TrackOpenedChestType(chestType);
        disableInput = false;
        // Rebuilds the layout and asks again for a video after the chest opens.
        CheckAdAvailable();
    }

    /// <summary>
    /// True when all three panels are hidden; Update uses it as the signal to leave.
    /// </summary>
    bool UserHasPurchasedEverything()
    {
        return (!bronzePurchasePanelObject.activeSelf && !silverPurchasePanelObject.activeSelf && !goldPurchasePanelObject.activeSelf);
    }

    /// <summary>
    /// Returns the raw settings string for the chest's diamond cost, or empty for any other type;
    /// PurchaseChest parses it.
    /// </summary>
    string GetChestDiamondCostFromDatasheet(ChestType chestType)
    {
        string result = string.Empty;
        switch (chestType)
        {
            case ChestType.Bronze:
                result = DataSheet.Settings.Get("chest_bronze_diamond_amount");
                break;
            case ChestType.Silver:
                result = DataSheet.Settings.Get("chest_silver_diamond_amount");
                break;
            case ChestType.Gold:
                result = DataSheet.Settings.Get("chest_gold_diamond_amount");
                break;
        }
        return result;
    }

    /// <summary>
    /// False without a video. Otherwise it compares how often this chest was opened by ad in this
    /// game version with the chest's per-version setting, where -1 means no limit. Example: setting
    /// 2 and 2 opens gives false.
    /// </summary>
    bool ChestWillUnlockedByAd(ChestType chestType)
    {
        int numberOfTimesPerVersion = 0;
        if (!adsAvailable)
        {
            return false;
        }
        int numberOpenedByAd = PlayerData.Chests.GetTimesOpenedThisVersionViaAd(chestType);
        switch (chestType)
        {
            case ChestType.Bronze:
                numberOfTimesPerVersion = DataSheet.Settings.GetInt("chest_bronze_number_of_ads_per_gameversion");
                break;
            case ChestType.Silver:
                numberOfTimesPerVersion = DataSheet.Settings.GetInt("chest_silver_number_of_ads_per_gameversion");
                break;
            case ChestType.Gold:
                numberOfTimesPerVersion = DataSheet.Settings.GetInt("chest_gold_number_of_ads_per_gameversion");
                break;
        }
        if (numberOfTimesPerVersion == -1)
        {
            return true;
        }
        bool chestWillUnlockedByAd = numberOpenedByAd < numberOfTimesPerVersion;
        return chestWillUnlockedByAd;
    }

    /// <summary>
    /// Whenever a video is available, the video path is taken and the method returns; diamonds are
    /// spent only when no video is available.
    /// </summary>
    void PurchaseChest(ChestType chestType)
    {
        string chestDiamondValue = GetChestDiamondCostFromDatasheet(chestType);

        bool chestWillUnlockedByAd = adsAvailable;

        if (chestWillUnlockedByAd && adsAvailable)
        {
            // On success the chest is awarded with a fresh roll and the per-version ad count goes
            // up. adsAvailable is then forced false, so the layout switches to diamond mode until
            // CheckAdAvailable finds a new video. On failure, input is only released and
            // availability checked again.
            System.Action<bool> callback = delegate (bool succces) {
                if (succces)
                {
                    AwardChestToPlayerAndDisablePanel(chestType, true);
                    PlayerData.Chests.IncrementChestOpenedThisVersionViaAd(chestType);

                    adsAvailable = false;
                    UpdateValues();
                }
                
                disableInput = false;
                CheckAdAvailable();
            };
            SpilAds.Show(enumAdType.RewardVideo, callback);
            FabricEvents.LogShowVideoAdEvent("Game Chest Screen After Results");
            UREvents.TrackShowVideoAdEvent("Game Chest Screen After Results");
            return;
        }
        
        // The diamond path needs a cost setting that parses as an integer; if it is missing or
        // unparsable, the panel is hidden so the chest can't be picked again.
        if (!string.IsNullOrEmpty(chestDiamondValue))
        {
            int chestDiamondValueInt = -1;
            if (int.TryParse(chestDiamondValue, out chestDiamondValueInt))
            {
                if (PlayerData.Currencies.HasEnoughDiamondsForValue(chestDiamondValueInt))
                {
                    //Success start payment
                    string reason = SpilWalletUtil.Reason_ItemBought;
                    // Diamonds are taken by adding the negative cost; the chest is awarded only if
                    // that succeeds.
                    bool succes = PlayerData.Currencies.AddDiamonds(-chestDiamondValueInt, reason, "Game Chest Screen After Results");
                    if (succes)
                    {
                        AwardChestToPlayerAndDisablePanel(chestType);
                        SpilWalletUtil.SendWalletEvent(reason);
                        disableInput = false;
                        UpdateValues();
                    }
                    else
                    {
                        Debug.LogError(string.Format("Unable deduct {0} diamonds from player, unable to make the chest purchase!", chestDiamondValueInt));
                        SpilWalletUtil.ResetWalletQueue(reason);
                        disableInput = false;
                        DisablePanelForChestType(chestType);
                    }
                }
                else
                {
                    // Without enough diamonds, the limited diamond offer is shown when a store
                    // view exists, the cost is at most the offer's value and IsOnCooldown reports
                    // true for its key. Otherwise a buy-diamonds popup asks for the exact cost,
                    // e.g. cost 50 and offer value 100 meets the value condition.
                    string storeIAPLimitedOffeyKey = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");
                    DataStoreItem storeItem = DataSheet.StoreItems.GetStoreItemByIAP(storeIAPLimitedOffeyKey);

                    bool limitedOfferAvailabls = storeIAPPopupView != null && chestDiamondValueInt <= storeItem.value && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds");

                    if(limitedOfferAvailabls)
                    {
                        storeIAPPopupView.ShowPurchaseButton(storeIAPLimitedOffeyKey);
                    }
                    else if(instantBuyCurrencyPopupView != null)
                    {
                        instantBuyCurrencyPopupView.ShowBuyDiamondsPopup(chestDiamondValueInt);
                    }
                    
                    // The panel stays visible, so after topping up the player can tap the chest
                    // again.
                    disableInput = false;
                }
            }
            else
            {
                disableInput = false;
                DisablePanelForChestType(chestType);
                Debug.LogError("Unable to parse diamond cost datasheet value for chest " + chestType);
            }
        }
        else
        {
            disableInput = false;
            DisablePanelForChestType(chestType);
            Debug.LogError("No diamond cost datasheet value found for chest " + chestType);
        }
    }

    /// <summary>
    /// Rewinds every tween in every group to its start.
    /// </summary>
    void ResetClosedChestEffects()
    {
        for (int i = 0; i < closedChestTweens.Count; i++)
        {
            TweenerListData closedChestTween = closedChestTweens[i];

            for (int j = 0; j < closedChestTween.tweens.Count; j++)
            {
                closedChestTween.tweens[j].ResetToBeginningManual();
            }
        }
    }

    void PlayClosedChestEffects()
    {
        // The coroutine loops while this flag is set. After EndClosedChestEffects clears it, the
        // loop stops at the end of its current pass over the groups.
        shouldPlayClosedChestEffect = true;

        StartCoroutine(ClosedChestPlayRoutine());
    }

    IEnumerator ClosedChestPlayRoutine()
    {
        while(shouldPlayClosedChestEffect)
        {
            for (int i = 0; i < closedChestTweens.Count; i++)
            {
                TweenerListData closedChestTween = closedChestTweens[i];

                for (int j = 0; j < closedChestTween.tweens.Count; j++)
                {
                    UITweener tween = closedChestTween.tweens[j];
                    tween.ResetToBeginningManual(false);
                    tween.Play(true);
                }

                yield return CoroutineUtil.WaitForSecondsRealtime(closedChestWaitTime);
            }
        }
    }

    void EndClosedChestEffects()
    {
        shouldPlayClosedChestEffect = false;
    }

    /// <summary>
    /// Rebuilds the layout, then asks the SDK for a video if none is known. The callback rebuilds
    /// again only if availability actually changed.
    /// </summary>
    void CheckAdAvailable()
    {
        UpdateValues();
        if (!adsAvailable)
        {
            SpilAds.RequestAvailable(enumAdType.RewardVideo, (bool success) => {
                    if (adsAvailable != success)
                    {
                        adsAvailable = success;
                        UpdateValues();
                    }
                }
            );
        }
    }

    /// <summary>
    /// When the app regains focus without a known video, it checks again after a 0.2 second delay.
    /// </summary>
    void OnApplicationFocus(bool isFocused)
    {
        if(adsAvailable)
        {
            return;
        }
        
        if (isFocused)
        {
            StartCoroutine(ReFocusCheckAdAvailable());
        }
    }

    IEnumerator ReFocusCheckAdAvailable()
    {
        yield return CoroutineUtil.WaitForSeconds(0.2f);
        CheckAdAvailable();
    }

    /// <summary>
    /// Auto-continue: waits for the reward manager, for any reward screen to close, for the
    /// 3-second hold after an award, and for unlocked input before checking whether every panel is
    /// hidden.
    /// </summary>
    void Update()
    {
        if(RewardManager == null)
        {
            return;
        }
        if(RewardManager.RewardScreenIsShowing)
        {
            return;
        }
        if(waitForAwardPanelTimeStamp > Time.realtimeSinceStartup)
        {
            return;
        }
        if(!disableInput && UserHasPurchasedEverything())
        {
            OnContinueClicked();
        }
    }

    /// <summary>
    /// The input guard stops repeated taps from starting a second purchase while one is in
    /// progress; the same holds for the silver and gold handlers.
    /// </summary>
    public void OnClickedPurchaseBronzeChest()
    {
        if (disableInput)
        {
            return;
        }
        disableInput = true;
        PurchaseChest(ChestType.Bronze);
    }
    
    public void OnClickedPurchaseSilverChest()
    {
        if (disableInput)
        {
            return;
        }
        disableInput = true;
        PurchaseChest(ChestType.Silver);
    }

    public void OnClickedPurchaseGoldChest()
    {
        if (disableInput)
        {
            return;
        }
        disableInput = true;
        PurchaseChest(ChestType.Gold);
    }

    public void OnContinueClicked()
    {
        // Locks input so no purchase starts during navigation.
        disableInput = true;
        GameController.NavigateToMainMenuFromGame();
    }
}
