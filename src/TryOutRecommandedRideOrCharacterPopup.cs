/*
 * Drives a popup that offers a temporary try-out of a ride or a character, opened through ShowRide
 * or ShowCharacter. Each Show call stores the identifier and the two callbacks, loads the image
 * and subtitle, picks which one of three buy buttons to show, computes the diamond price, and
 * fills stat-gain rows comparing the offered item's starting stats with the selected skin's
 * current levels. If no rewarded video is known to be available, it asks the ad SDK, and the
 * answer reruns the button choice through UpdateAdAvailability. Paying diamonds, finishing a video
 * and OnTryOutButtonClicked all end in the same hasWatchedAdOrHasPurchasedTryout callback.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SpilGames.Unity.Base.SDK;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TryOutRecommandedRideOrCharacterPopup : BoostView
{
    [Header("Texts")]
    [SerializeField]
    private Text subTitleText;

    [SerializeField]
    private Text diamondsCostText;

    [Header("Buttons")]
    [SerializeField]
    private Button buyUsingDiamondsButton;

    [SerializeField]
    private Button buyUsingVideoAdButton;

    [SerializeField]
    private Button buyForFreeButton;

    [Header("Ride items")]
    [SerializeField]
    private Image rideImage;

    [SerializeField]
    private GameObject rideParentObject;

    [SerializeField]
    private StatUpgradeDescription statOneRide;

    [SerializeField]
    private StatUpgradeDescription statTwoRide;

    [SerializeField]
    private StatUpgradeDescription statThreeRide;

    [Header("Character items")]
    [SerializeField]
    private Image characterImage;

    [SerializeField]
    private GameObject characterParentObject;

    [SerializeField]
    private StatUpgradeDescription statOneCharacter;

    [SerializeField]
    private StatUpgradeDescription statTwoCharacter;

    [SerializeField]
    private StatUpgradeDescription statThreeCharacter;

    [Header("External items")]
    [SerializeField]
    private IAPInstantBuyCurrencyPopupView instantBuyCurrencyPopup;

    /// <summary>
    /// When set together with the forced_recommended_tryout_for_free setting, the free button
    /// replaces both paid options.
    /// </summary>
    private bool showForcedTryoutPopup;

    /// <summary>
    /// Selects the branch taken by UpdateImage and UpdateLevelValues; ShowRide sets it true and
    /// ShowCharacter sets it false.
    /// </summary>
    private bool hasRideIdentifier;

    /// <summary>
    /// Starts false and only UpdateAdAvailability changes it; while false, each Show call queries
    /// the ad SDK again and a zero-cost video offer falls back to a diamond price.
    /// </summary>
    private bool isAdAvailable;

    /// <summary>
    /// Amount charged by OnTryOutWithDiamondsClicked, written by
    /// UpdateButtonsAndCalculateDiamondsCost; a value of zero makes the diamond handler do nothing.
    /// </summary>
    private int diamondsCost;

    private string rideIdentifier = string.Empty;

    private string characterIdentifier = string.Empty;

    /// <summary>
    /// Invoked on every successful acquisition path: diamonds deducted, rewarded video finished, or
    /// OnTryOutButtonClicked.
    /// </summary>
    private Action hasWatchedAdOrHasPurchasedTryout;

    private Action hasClickedClose;

    /// <summary>
    /// The stat levels shown are read for the player's currently selected character and ride skins,
    /// not for the offered item.
    /// </summary>
    private ObscuredString SelectedCharacterId => PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;

    private ObscuredString SelectedRideId => PlayerData.RideSkinSelections.mainSelectedSkin.identifier;

    /// <summary>
    /// The identifier and the forced flag are stored before UpdateImage and the button update read
    /// them. The ad availability request comes last, and its answer rebuilds the buttons once it
    /// arrives.
    /// </summary>
    public void ShowRide(string rideIdentifier, bool showForcedTryoutPopup, Action hasWatchedAdOrHasPurchasedTryout, Action hasClickedClose)
    {
        hasRideIdentifier = true;
        this.hasWatchedAdOrHasPurchasedTryout = hasWatchedAdOrHasPurchasedTryout;
        this.hasClickedClose = hasClickedClose;
        this.rideIdentifier = rideIdentifier;
        this.showForcedTryoutPopup = showForcedTryoutPopup;
        UpdateImage();
        UpdateButtonsAndCalculateDiamondsCost();
        base.gameObject.SetActive(value: true);
        StartCoroutine(ShowRoutine());
        IsShowing = true;
        characterParentObject.SetActive(value: false);
        rideParentObject.SetActive(value: true);
        UpdateLevelValues();
        if (!isAdAvailable)
        {
            // The answer can arrive later; UpdateAdAvailability stores it and rebuilds the
            // buttons, which can swap the diamond button for the video button.
            SpilAds.RequestAvailable(enumAdType.RewardVideo, UpdateAdAvailability);
        }
    }

    /// <summary>
    /// Same sequence as ShowRide, for a character; here the parent objects are null-checked before
    /// they are toggled.
    /// </summary>
    public void ShowCharacter(string characterIdentifier, bool showForcedTryoutPopup, Action hasWatchedAd, Action hasClickedClose)
    {
        hasRideIdentifier = false;
        this.characterIdentifier = characterIdentifier;
        hasWatchedAdOrHasPurchasedTryout = hasWatchedAd;
        this.hasClickedClose = hasClickedClose;
        this.showForcedTryoutPopup = showForcedTryoutPopup;
        UpdateImage();
        UpdateButtonsAndCalculateDiamondsCost();
        base.gameObject.SetActive(value: true);
        StartCoroutine(ShowRoutine());
        IsShowing = true;
        if (characterParentObject != null)
        {
            characterParentObject.SetActive(value: true);
        }
        if (rideParentObject != null)
        {
            rideParentObject.SetActive(value: false);
        }
        UpdateLevelValues();
        if (!isAdAvailable)
        {
            SpilAds.RequestAvailable(enumAdType.RewardVideo, UpdateAdAvailability);
        }
    }

    /// <summary>
    /// Clears IsShowing, which both Show methods set, after the base hide has run.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        IsShowing = false;
    }

    /// <summary>
    /// Hides all three buttons, then shows exactly one. It needs all three button references; if
    /// any is missing nothing changes, diamondsCost included. Example: tryoutpopup_diamonds_cost is
    /// 0, the device is online, an ad is available, no IAP was bought and the popup is not
    /// forced-free, so the video button shows and diamondsCost stays 0. With no ad available, cost
    /// becomes the no-internet price and the diamond button shows that number.
    /// </summary>
    private void UpdateButtonsAndCalculateDiamondsCost()
    {
        if (!(buyUsingDiamondsButton == null) && !(buyUsingVideoAdButton == null) && !(buyForFreeButton == null))
        {
            buyUsingDiamondsButton.gameObject.SetActive(value: false);
            buyUsingVideoAdButton.gameObject.SetActive(value: false);
            buyForFreeButton.gameObject.SetActive(value: false);
            int cost = base.DataSheet.Settings.GetInt("tryoutpopup_diamonds_cost");
            bool canWatchAd = true;
            bool isFreeWhenForced = base.DataSheet.Settings.GetBool("forced_recommended_tryout_for_free");
            // A configured cost of zero marks the offer as a rewarded video rather than a diamond
            // purchase.
            bool isAdOffer = cost == 0;
            if (isAdOffer)
            {
                // With no connection or no known ad, the video cannot be offered, so the fallback
                // diamond price is used.
                if (Application.internetReachability == NetworkReachability.NotReachable || !isAdAvailable)
                {
                    canWatchAd = false;
                    cost = base.DataSheet.Settings.GetInt("tryoutpopup_diamonds_cost_no_internet");
                }
                else if (PlayerData.purchasedAnyIAP)
                {
                    // Players who have bought any IAP pay the fallback price even when an ad could
                    // play; the video button is also withheld from them below.
                    cost = base.DataSheet.Settings.GetInt("tryoutpopup_diamonds_cost_no_internet");
                }
            }
            // A nonzero configured cost is used unchanged, whatever the ad state.
            diamondsCost = cost;
            // Forced-free takes priority over every other offer; diamondsCost is still set, but
            // the diamond button stays hidden.
            if (showForcedTryoutPopup && isFreeWhenForced)
            {
                buyForFreeButton.gameObject.SetActive(value: true);
            }
            else if (isAdOffer && canWatchAd && !PlayerData.purchasedAnyIAP)
            {
                buyUsingVideoAdButton.gameObject.SetActive(value: true);
            }
            else
            {
                buyUsingDiamondsButton.gameObject.SetActive(value: true);
                // The label shows the same value that OnTryOutWithDiamondsClicked will charge.
                diamondsCostText.text = cost.ToString();
            }
        }
    }

    /// <summary>
    /// Hides both images, then loads the offered item's large sprite asynchronously and reveals its
    /// image inside the load callback. It returns early, leaving both images hidden and the
    /// subtitle unchanged, when the identifier is empty or the data sheet has no matching entry.
    /// Both image references must be set for anything to happen.
    /// </summary>
    private void UpdateImage()
    {
        if (!(rideImage == null) && !(characterImage == null))
        {
            string imagePath = string.Empty;
            rideImage.gameObject.SetActive(value: false);
            characterImage.gameObject.SetActive(value: false);
            if (hasRideIdentifier)
            {
                if (string.IsNullOrEmpty(rideIdentifier))
                {
                    return;
                }
                DataRide rideByIdentifier = base.DataSheet.Rides.GetRideByIdentifier(rideIdentifier);
                if (rideByIdentifier == null)
                {
                    return;
                }
                imagePath = rideByIdentifier.GetLargeImagePath();
                // A ride without a large image path keeps its image hidden and also keeps the
                // previous subtitle.
                if (!string.IsNullOrEmpty(imagePath))
                {
                    base.ResourceLoader.LoadSprite(imagePath, delegate(Sprite sprite)
                    {
                        rideImage.sprite = sprite;
                        rideImage.gameObject.SetActive(value: true);
                    });
                    // Rides share one fixed subtitle key, while characters use their own
                    // translation key below.
                    subTitleText.text = TSLocalization.GetTranslation("recommended_subtitle_txt");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(characterIdentifier))
                {
                    return;
                }
                DataCharacter characterByIdentifier = base.DataSheet.Characters.GetCharacterByIdentifier(characterIdentifier);
                if (characterByIdentifier == null)
                {
                    return;
                }
                imagePath = characterByIdentifier.GetLargeImagePath();
                base.ResourceLoader.LoadSprite(imagePath, delegate(Sprite sprite)
                {
                    characterImage.sprite = sprite;
                    characterImage.gameObject.SetActive(value: true);
                });
                // The subtitle is replaced only when the character has a translation key;
                // otherwise the earlier text remains.
                string translationKey = characterByIdentifier.GetTranslationKey();
                if (!string.IsNullOrEmpty(translationKey))
                {
                    subTitleText.text = TSLocalization.GetTranslation(translationKey);
                }
            }
        }
    }

    /// <summary>
    /// For each of the three stats, the gain is the offered item's starting stat minus the selected
    /// skin's current level, and a row is shown only when that gain is positive. Example: a
    /// starting stat of 5 against a current level of 3 gives a gain of 2, so the row shows level 3
    /// plus 2. A starting stat of 3 against level 4 hides the row.
    /// </summary>
    private void UpdateLevelValues()
    {
        int characterStatOneLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(SelectedCharacterId, 1);
        int rideStatOneLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(SelectedRideId, 1);
        int characterStatTwoLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(SelectedCharacterId, 2);
        int rideStatTwoLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(SelectedRideId, 2);
        int characterStatThreeLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(SelectedCharacterId, 3);
        int rideStatThreeLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(SelectedRideId, 3);
        int characterStatGain = 0;
        int rideStatGain = 0;
        if (hasRideIdentifier)
        {
            DataRide rideByIdentifier = base.DataSheet.Rides.GetRideByIdentifier(rideIdentifier);
            // Starting stats are converted to int by these casts before the subtraction.
            int rideStartingStatOne = (int)rideByIdentifier.startingStatOne;
            int rideStartingStatTwo = (int)rideByIdentifier.startingStatTwo;
            int rideStartingStatThree = (int)rideByIdentifier.startingStatThree;
            // The same variable holds the gain of each stat in turn.
            rideStatGain = rideStartingStatOne - rideStatOneLevel;
            if (rideStatGain > 0)
            {
                statOneRide.container.SetActive(value: true);
                statOneRide.SetValues(rideStatOneLevel, rideStatGain);
            }
            else
            {
                statOneRide.container.SetActive(value: false);
            }
            rideStatGain = rideStartingStatTwo - rideStatTwoLevel;
            if (rideStatGain > 0)
            {
                statTwoRide.container.SetActive(value: true);
                statTwoRide.SetValues(rideStatTwoLevel, rideStatGain);
            }
            else
            {
                statTwoRide.container.SetActive(value: false);
            }
            rideStatGain = rideStartingStatThree - rideStatThreeLevel;
            if (rideStatGain > 0)
            {
                statThreeRide.container.SetActive(value: true);
                statThreeRide.SetValues(rideStatThreeLevel, rideStatGain);
            }
            else
            {
                statThreeRide.container.SetActive(value: false);
            }
            // Returning here leaves the character rows untouched in ride mode; ShowRide has
            // already hidden their parent object.
            return;
        }
        // Character mode repeats the ride logic using the character rows.
        DataCharacter characterByIdentifier = base.DataSheet.Characters.GetCharacterByIdentifier(characterIdentifier);
        int characterStartingStatOne = (int)characterByIdentifier.startingStatOne;
        int characterStartingStatTwo = (int)characterByIdentifier.startingStatTwo;
        int characterStartingStatThree = (int)characterByIdentifier.startingStatThree;
        characterStatGain = characterStartingStatOne - characterStatOneLevel;
        if (characterStatGain > 0)
        {
            statOneCharacter.container.SetActive(value: true);
            statOneCharacter.SetValues(characterStatOneLevel, characterStatGain);
        }
        else
        {
            statOneCharacter.container.SetActive(value: false);
        }
        characterStatGain = characterStartingStatTwo - characterStatTwoLevel;
        if (characterStatGain > 0)
        {
            statTwoCharacter.container.SetActive(value: true);
            statTwoCharacter.SetValues(characterStatTwoLevel, characterStatGain);
        }
        else
        {
            statTwoCharacter.container.SetActive(value: false);
        }
        characterStatGain = characterStartingStatThree - characterStatThreeLevel;
        if (characterStatGain > 0)
        {
            statThreeCharacter.container.SetActive(value: true);
            statThreeCharacter.SetValues(characterStatThreeLevel, characterStatGain);
        }
        else
        {
            statThreeCharacter.container.SetActive(value: false);
        }
    }

    /// <summary>
    /// Closing only notifies the caller; the popup does not hide itself here.
    /// </summary>
    public void OnClosedButtonClicked()
    {
        if (hasClickedClose != null)
        {
            hasClickedClose();
        }
    }

    /// <summary>
    /// Logs the ad request to both analytics services under the same placement label, then asks the
    /// ad SDK for a rewarded video; the result arrives in OnVideoWatched.
    /// </summary>
    public void OnTryOutWithAdClicked()
    {
        FabricEvents.LogShowVideoAdEvent("Try-out Button ( Recommended Popup )");
        UREvents.TrackShowVideoAdEvent("Try-out Button ( Recommended Popup )");
        SpilAds.Show(enumAdType.RewardVideo, OnVideoWatched);
    }

    public void OnTryOutButtonClicked()
    {
        if (hasWatchedAdOrHasPurchasedTryout != null)
        {
            hasWatchedAdOrHasPurchasedTryout();
        }
    }

    /// <summary>
    /// A zero cost means no diamond price was set, as with the video offer, so the click is
    /// ignored.
    /// </summary>
    public void OnTryOutWithDiamondsClicked()
    {
        if (diamondsCost == 0)
        {
            return;
        }
        // A negative amount deducts diamonds; a false result is treated as not enough diamonds,
        // and nothing is granted.
        if (!PlayerData.Currencies.AddDiamonds(-diamondsCost, "Try-out Button ( Recommended Popup )", "Menu", true, true))
        {
            // Prefers the shop popup, seeded with the needed amount, and falls back to a generic
            // notice when that reference is missing.
            if (instantBuyCurrencyPopup != null)
            {
                instantBuyCurrencyPopup.ShowBuyDiamondsPopup(diamondsCost, null);
            }
            else
            {
                PopupUtil.Show("purchase_notenoughdiamonds", true, delegate
                {
                });
            }
            return;
        }
        // The wallet event is sent only after the deduction succeeds, and before the grant
        // callback runs.
        SpilWalletUtil.SendWalletEvent("Try-out Button ( Recommended Popup )");
        if (hasWatchedAdOrHasPurchasedTryout != null)
        {
            hasWatchedAdOrHasPurchasedTryout();
        }
    }

    /// <summary>
    /// Ignores the result when the level manager or player data is gone. After a failed video,
    /// players who have bought no IAP get a fresh availability query, which can replace the video
    /// button with the diamond price.
    /// </summary>
    private void OnVideoWatched(bool success)
    {
        if (!(LevelManager.Instance == null) && !(base.PlayerData == null))
        {
            if (success)
            {
                if (hasWatchedAdOrHasPurchasedTryout != null)
                {
                    hasWatchedAdOrHasPurchasedTryout();
                }
            }
            else if (!base.PlayerData.purchasedAnyIAP)
            {
                SpilAds.RequestAvailable(enumAdType.RewardVideo, UpdateAdAvailability);
            }
        }
    }

    /// <summary>
    /// Receives ad SDK availability answers and rebuilds the buttons with the new flag, which may
    /// also change diamondsCost.
    /// </summary>
    internal void UpdateAdAvailability(bool value)
    {
        isAdAvailable = value;
        UpdateButtonsAndCalculateDiamondsCost();
    }
}
