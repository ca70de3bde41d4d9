/*
 * Runs the chest reward screen. SetRewards picks the chest graphic, the reward panel layout and
 * the title for a chest type. The closed chest's tweens then replay on a loop until the player
 * taps it, and a timed coroutine opens the chest and reveals the rewards. For time and bronze
 * chests, whose gold and XP are summed into a doubler reward, a button appears after the reveal;
 * it shows a rewarded video ad and passes that sum to the reward manager on success. Continue and
 * Back pop the screen only once the open sequence has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TSGUI;


using AssetDataSerialization;
using SpilGames.Unity.Base.SDK;
using AnimEnum = TSGUI.AnimationType;

public sealed class ChestRewardViewController : TSViewController
{
    #region Inspector Fields

    [Header("Objects")]
    [SerializeField]
    private Text textTitle;
    [SerializeField]
    private CanvasGroup textTapToOpen;
    [SerializeField]
    private CanvasGroup rewardsContainer;
    [SerializeField]
    private GameObject buttonDoubleRewards;

    [Header("Reward Views")]
    [SerializeField]
    private ChestRewardView rewardViewOne;
    [SerializeField]
    private ChestRewardView rewardViewTwo;
    [SerializeField]
    private ChestRewardView rewardViewThree;
    [SerializeField]
    private ChestRewardView rewardViewFour;

    [Header("Closed Effects")]
    [SerializeField]
    private List<UITweener> closedChestTweens;
    [SerializeField]
    private float closedChestWaitTime;
    [SerializeField]
    private TSEffectsGroup closedChestEffect;

    [Header("Open Effects")]
    [SerializeField]
    private TSEffectsGroup doubleRewardsFadeInEffect;
    [SerializeField]
    private TSEffectsGroup openChestBounceEffect;
    [SerializeField]
    private TSEffectsGroup openChestPartyEffect;
    [SerializeField]
    private TSEffectsGroup rewardsFadeOutEffect;
    /// <summary>
    /// Waits of the open sequence, in order: the bounce before the sprite turns open, then until
    /// the rewards show, then until continuing is allowed.
    /// </summary>
    [SerializeField]
    private float openBounceWaitTime;
    [SerializeField]
    private float openWaitTime;
    [SerializeField]
    private float openEffectsWaitTime;

    [Header("Chest Sprites")]
    [SerializeField]
    private ChestContainerObject time;
    [SerializeField]
    private ChestContainerObject race;
    [SerializeField]
    private ChestContainerObject bronze;
    [SerializeField]
    private ChestContainerObject silver;
    [SerializeField]
    private ChestContainerObject gold;

    #endregion

    #region Private Fields

    private ChestContainerObject activeChestObject;
    private ChestRewardView activeRewardView;

    /// <summary>
    /// Loop flag for ClosedChestPlayRoutine; clearing it ends the loop after its current wait.
    /// </summary>
    private bool shouldPlayClosedChestEffect;
    /// <summary>
    /// Non-null while the open sequence runs, so repeated taps do not start it twice.
    /// </summary>
    private Coroutine openChestEffectRoutine;

    /// <summary>
    /// isReadyToContinue is set at the end of the open sequence and gates both Continue and further
    /// chest taps. isReadyToShowDoubleRewardsButton is set once the rewards are revealed and
    /// cleared after a successful ad.
    /// </summary>
    private bool isReadyToContinue;
    private bool isReadyToShowDoubleRewardsButton;

    /// <summary>
    /// Gold and XP totals of a time or bronze chest, granted when the doubler ad succeeds.
    /// </summary>
    private DataReward rewardDoublerDataObject;

    /// <summary>
    /// Last known rewarded-ad availability. It starts true and is set to false each time the screen
    /// is about to appear.
    /// </summary>
    private bool isAdAvailable = true;

    #endregion

    #region Properties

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

    #region Methods

    #region TSGUI

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        if (textTapToOpen != null)
        {
            textTapToOpen.alpha = 1f;
        }

        if (rewardsContainer != null)
        {
            rewardsContainer.alpha = 0f;
        }

        // Resetting both effect sets makes a reused screen start again from the closed chest with
        // the rewards hidden.
        ResetClosedChestEffects();
        ResetOpenChestEffects();

        isReadyToContinue = false;
        isReadyToShowDoubleRewardsButton = false;

        // Hides the doubler button and marks ads as unavailable until a later availability check
        // reports otherwise.
        SetAdAvailability(false);

        doubleRewardsFadeInEffect.ResetTweensManual();
    }

    private void OnEnable()
    {
        // Enabling the component while a time or bronze chest is chosen queries ad availability
        // again after a short wait.
        if (activeChestObject == time || activeChestObject == bronze) 
            StartCoroutine(ReFocusAdAvailable());
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        // The closed-chest loop starts only once the view is fully on screen.
        PlayClosedChestEffects();

        UREvents.SetCurrentScreen("Chest Reward");
    }

    #endregion

    public void SetRewards(ChestType chestType, List<SingleReward> rewards)
    {

        // The chest chosen here is what the reset, open and ad-button steps act on later.
        SetChestSprites(chestType);

        // Counts outside 1–4 are only logged. The default case falls back to the four-panel view,
        // which hides every panel for an empty list and shows as many rewards as it has panels
        // when there are more than four.
        if (rewards.Count == 0 || rewards.Count > 4)
        {
            Debug.LogError("Invalid reward count! Showing 4");
        }

        switch (rewards.Count)
        {
            default:
            case 4:
                activeRewardView = rewardViewFour;
                break;
            case 3:
                activeRewardView = rewardViewThree;
                break;
            case 2:
                activeRewardView = rewardViewTwo;
                break;
            case 1:
                activeRewardView = rewardViewOne;
                break;

        }

        // Exactly one of the four views stays active.
        activeRewardView.SetRewards(rewards);
        rewardViewFour.gameObject.SetActive(activeRewardView == rewardViewFour);
        rewardViewThree.gameObject.SetActive(activeRewardView == rewardViewThree);
        rewardViewTwo.gameObject.SetActive(activeRewardView == rewardViewTwo);
        rewardViewOne.gameObject.SetActive(activeRewardView == rewardViewOne);

        string titleText = string.Empty;

        switch (chestType)
        {
            case ChestType.Unknown:
            case ChestType.Time:
            default:
                titleText = "chest_free_txt";

                // Only time (including unknown) and bronze chests build a doubler reward. For
                // example, rewards of gold "100", xp "20" and gold "50" give 150 gold and 20 XP.
                rewardDoublerDataObject = ConvertSingleRewardsToDataRewardObject(rewards);

                break;
            case ChestType.Race:
                titleText = "chest_surprisechest_text";
                break;
            case ChestType.Bronze:
                titleText = "chest_bronze_txt";

                rewardDoublerDataObject = ConvertSingleRewardsToDataRewardObject(rewards);

                break;
            case ChestType.Silver:
                titleText = "chest_silver_txt";
                break;
            case ChestType.Gold:
                titleText = "chest_gold_txt";
                break;
        }

        // The title is a localization key, translated here.
        textTitle.text = TSLocalization.GetTranslation(titleText);
    }

    /// <summary>
    /// Sums the gold and XP amounts of the list into one reward. Null entries, other reward types
    /// and non-numeric values are skipped, so a list with none of these gives 0 gold and 0 XP.
    /// </summary>
    private DataReward ConvertSingleRewardsToDataRewardObject(List<SingleReward> rewards)
    {
        int rewardGold = 0;
        int rewardXp = 0;

        for (int i = 0; i < rewards.Count; i++)
        {
            SingleReward reward = rewards[i];

            if (reward == null)
            {
                continue;
            }

            if (reward.rewardType == "gold")
            {
                int goldRewardValue;
                if (int.TryParse(reward.rewardValue, out goldRewardValue))
                {
                    rewardGold += goldRewardValue;
                }
            }
            else if (reward.rewardType == "xp")
            {
                int xpRewardValue;
                if (int.TryParse(reward.rewardValue, out xpRewardValue))
                {
                    rewardXp += xpRewardValue;
                }
            }
        }

        DataReward result = new DataReward();
        result.goldAmount = rewardGold;
        result.xpAmount = rewardXp;

        return result;
    }

    /// <summary>
    /// Maps the chest type to its chest object, treating unknown and unlisted types as the time
    /// chest. It then shows that chest closed and hides the other four.
    /// </summary>
    private void SetChestSprites(ChestType chestType)
    {
        switch (chestType)
        {
            case ChestType.Unknown:
            case ChestType.Time:
            default:
                activeChestObject = time;
                break;
            case ChestType.Race:
                activeChestObject = race;
                break;
            case ChestType.Bronze:
                activeChestObject = bronze;
                break;
            case ChestType.Silver:
                activeChestObject = silver;
                break;
            case ChestType.Gold:
                activeChestObject = gold;
                break;
        }

        time.SetState(time == activeChestObject, false);
        race.SetState(race == activeChestObject, false);
        bronze.SetState(bronze == activeChestObject, false);
        silver.SetState(silver == activeChestObject, false);
        gold.SetState(gold == activeChestObject, false);
    }

    /// <summary>
    /// Rewinds the closed-chest tweens, re-enables the closed effect that EndClosedChestEffects
    /// disables, and lets the chest be tapped again.
    /// </summary>
    private void ResetClosedChestEffects()
    {
        for (int i = 0; i < closedChestTweens.Count; i++)
        {
            closedChestTweens[i].ResetToBeginningManual(true);
        }

        if (closedChestEffect != null)
        {
            closedChestEffect.ResetTweensManual();
            closedChestEffect.enabled = true;
        }

        if (activeChestObject != null)
        {
            activeChestObject.SetRaycast(true);
        }
    }

    private void PlayClosedChestEffects()
    {
        shouldPlayClosedChestEffect = true;

        StartCoroutine(ClosedChestPlayRoutine());

        if (closedChestEffect != null)
        {
            closedChestEffect.Play(true);
        }
    }

    /// <summary>
    /// Restarts every closed-chest tween, waits closedChestWaitTime, and repeats for as long as the
    /// flag stays set.
    /// </summary>
    private IEnumerator ClosedChestPlayRoutine()
    {
        while (shouldPlayClosedChestEffect)
        {
            for (int i = 0; i < closedChestTweens.Count; i++)
            {
                closedChestTweens[i].ResetToBeginningManual(false);
                closedChestTweens[i].Play(true);
            }

            yield return CoroutineUtil.WaitForSecondsRealtime(closedChestWaitTime);
        }
    }

    /// <summary>
    /// Called on a tap of the chest before it has opened; it stops the loop after its current wait
    /// and disables the closed effect.
    /// </summary>
    private void EndClosedChestEffects() {
    shouldPlayClosedChestEffect = false;
        if (closedChestEffect != null) {
        closedChestEffect.enabled = false;
        }
    }

    private void ResetOpenChestEffects()
    {
        if (activeRewardView != null)
        {
            activeRewardView.ResetAnimation();
        }

        if (openChestBounceEffect != null)
        {
            openChestBounceEffect.ResetTweensManual();
        }

        if (openChestPartyEffect != null)
        {
            openChestPartyEffect.ResetTweensManual();
        }

        if (rewardsFadeOutEffect != null)
        {
            rewardsFadeOutEffect.ResetTweensManual();
        }

        if (rewardsContainer != null)
        {
            rewardsContainer.alpha = 0f;
        }
    }

    /// <summary>
    /// A routine that is still running means the chest is already opening, so the call is dropped.
    /// The field is cleared only at the end of the routine.
    /// </summary>
    private void PlayOpenChestEffects()
    {
        if (openChestEffectRoutine != null)
        {
            return;
        }

        ResetOpenChestEffects();

        openChestEffectRoutine = StartCoroutine(PlayOpenEffectsRoutine());
    }

    /// <summary>
    /// Hides the tap hint, blocks further chest taps, bounces the chest, then swaps to the open
    /// sprite and sunburst. It then reveals and animates the rewards, allows the doubler button,
    /// and finally allows continuing. With bounce 0.5, open 0.3 and effects 1.0 seconds, Continue
    /// works 1.8 seconds after the tap.
    /// </summary>
    private IEnumerator PlayOpenEffectsRoutine()
    {
        if (textTapToOpen != null)
        {
            textTapToOpen.alpha = 0f;
        }

        if (activeChestObject != null)
        {
            activeChestObject.SetRaycast(false);
        }

        if (openChestBounceEffect != null)
        {
            openChestBounceEffect.Play(true);
        }

        yield return CoroutineUtil.WaitForSecondsRealtime(openBounceWaitTime);

        if (activeChestObject != null)
        {
            activeChestObject.SetState(true, true);
        }

        yield return CoroutineUtil.WaitForSecondsRealtime(openWaitTime);

        if (rewardsContainer != null)
        {
            rewardsContainer.alpha = 1f;
        }

        if (activeRewardView != null)
        {
            activeRewardView.PlayAnimation();
        }

        if (openChestPartyEffect != null)
        {
            openChestPartyEffect.Play(true);
        }

        isReadyToShowDoubleRewardsButton = true;

        // Re-applies the stored availability now that the reveal flag is set, so an ad that became
        // available during the sequence brings the button up here.
        SetAdAvailability(isAdAvailable);

        yield return CoroutineUtil.WaitForSecondsRealtime(openEffectsWaitTime);

        isReadyToContinue = true;

        openChestEffectRoutine = null;
    }

    #region ButtonActions

    /// <summary>
    /// Back acts like Continue, so a back press also waits for the open sequence to finish.
    /// </summary>
    public override void Back()
    {
        OnContinueClick();
    }

    public void OnOpenChestClick()
    {
        // Once the sequence has finished, a chest tap does nothing; while it runs,
        // PlayOpenChestEffects drops the repeat.
        if (isReadyToContinue)
        {
            return;
        }

        EndClosedChestEffects();

        PlayOpenChestEffects();
    }

    public void OnContinueClick()
    {
        if (!isReadyToContinue)
        {
            return;
        }

        if (NavigationController == null || NavigationController.IsInTransition)
        {
            return;
        }

        // Pops only when this screen is on top, so the pop cannot remove another view shown above
        // it.
        if (NavigationController.LocalTopViewController != this)
        {
            return;
        }

        if (rewardsFadeOutEffect != null)
        {
            rewardsFadeOutEffect.Play(true);
        }

        // Cleared before popping, so a second tap cannot pop again.
        isReadyToContinue = false;

        NavigationController.PopViewController();
    }

    public void OnDoubleRewardsButtonClick()
    {
        // The button is hidden at once, so it cannot be tapped again while the ad plays.
        SetAdAvailability(false);

        FabricEvents.LogShowVideoAdEvent("Chest Double Reward Button");
        UREvents.TrackShowVideoAdEvent("Chest Double Reward Button");

        SpilAds.Show(enumAdType.RewardVideo, OnHasWatchedAd);
    }

    /// <summary>
    /// On success, the doubler reward is granted and the reveal flag is cleared, so the button does
    /// not come back. On failure, players who have bought nothing are queried again for ad
    /// availability, which may bring the button back.
    /// </summary>
    private void OnHasWatchedAd(bool succes)
    {
        if (succes)
        {
            isReadyToShowDoubleRewardsButton = false;
            RewardManager.Instance.Reward(RewardSource.ChestRewardDoubler, rewardDoublerDataObject, "Game Chest Screen After Results");
        }

        else if(!PlayerData.purchasedAnyIAP){
            SpilAds.RequestAvailable(enumAdType.RewardVideo, delegate (bool success)
            {
                SetAdAvailability(success);
            });
        }
    }

    /// <summary>
    /// Stores availability, then shows or hides the doubler button to match
    /// IsAllowedToShowDoubleRewardsButton. The fade-in starts only when the button goes from hidden
    /// to shown.
    /// </summary>
    private void SetAdAvailability(bool available)
    {
        isAdAvailable = available;

        if (buttonDoubleRewards != null)
        {
            bool shouldShow = IsAllowedToShowDoubleRewardsButton();

            if (buttonDoubleRewards.activeSelf != shouldShow)
            {
                buttonDoubleRewards.SetActive(shouldShow);

                if (shouldShow)
                {
                    StartCoroutine(ShowDoubleRewardsButtonEffects());
                }
            }
        }
    }

    private IEnumerator ShowDoubleRewardsButtonEffects()
    {
        // Waits briefly after activation before fading the button in.
        yield return CoroutineUtil.WaitForSecondsRealtime(0.1f);

        doubleRewardsFadeInEffect.Play(true);
    }

    private bool IsAllowedToShowDoubleRewardsButton()
    {
        // All three must hold: a time or bronze chest, an ad that is available, and rewards that
        // have already been revealed.
        return (activeChestObject == time || activeChestObject == bronze) && isAdAvailable && isReadyToShowDoubleRewardsButton;
    }


    private void OnApplicationFocus(bool isFocused)
    {
        // keep from trying an infinite loop of Ad async callback flags
        if (isAdAvailable || PlayerData.purchasedAnyIAP) return;

        // Returning to the app with a time or bronze chest queries availability again, but only
        // while no ad is known to be available and no purchase has been made.
        if (isFocused) {
            if ((activeChestObject == time || activeChestObject == bronze)) StartCoroutine(ReFocusAdAvailable());
        }
    }

    private IEnumerator ReFocusAdAvailable()
    {
        // Players who have made any purchase are never queried again.
        if (PlayerData.purchasedAnyIAP) yield break;

        // Wait a bit for player to really be back in the game:
        yield return CoroutineUtil.WaitForSecondsRealtime(0.25f);

        SpilAds.RequestAvailable(enumAdType.RewardVideo, delegate (bool success)
        {
            SetAdAvailability(success);
        });
    }

    #endregion

    #endregion
}
