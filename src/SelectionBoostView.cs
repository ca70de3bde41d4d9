/*
 * Drives the upgrade popup for one stat of a single character or ride. Show stores the selectable,
 * its unlock record and the stat number in fields. UpdateValues and UpdateAdAvailable then read
 * those fields to fill titles, level numbers, price and button layout, so they must be set first.
 * An upgrade is paid either with gold (OnPurchaseGoldButtonClick) or by watching a rewarded video
 * (OnPurchaseVideoButtonClick, then OnWatchedVideoAd). Each successful path saves player data,
 * hides the view, may move the tutorial from step 12 to step 13, and finally runs the purchase
 * callback.
 */
using System.Collections;

using CodeStage.AntiCheat.ObscuredTypes;

using SpilGames.Unity.Base.SDK;

using UnityEngine;
using UnityEngine.UI;

public class SelectionBoostView : BoostView
{
    #region Variables

    [SerializeField]
    private Text textTitle;

    [SerializeField]
    private Text textMessage;

    [SerializeField]
    private Image imageSelected;

    [SerializeField]
    private GameObject containerStatNumbers;

    [SerializeField]
    private GameObject containerStatNumberMax;

    [SerializeField]
    private Text textLevelOld;

    [SerializeField]
    private Text textLevelNew;

    [SerializeField]
    private StatUpgradeDescription statUpgradeOne;

    [SerializeField]
    private StatUpgradeDescription statUpgradeTwo;

    [SerializeField]
    private GameObject buttonsContainerOneButton;

    [SerializeField]
    private Text textGoldPriceOne;

    [SerializeField]
    private GameObject buttonsContainerTwoButtons;

    [SerializeField]
    private Text textGoldPriceTwo;

    // The selectable this boost menu has been opened for
    private DataSelectable currentSelectable;

    /// <summary>
    /// Character for a DataCharacter, Ride for a DataRide, None for anything else; None makes
    /// UpdateAdAvailable return early and leaves both purchase paths without an unlock call.
    /// </summary>
    private SelectionType currentType;
    /// <summary>
    /// Unlock record whose per-stat upgrade counter gives the current level when a video reward is
    /// granted.
    /// </summary>
    private PlayerSelectableUnlock currentUnlock;
    /// <summary>
    /// Stat being upgraded; the text switch and the video reward handle only 1, 2 and 3.
    /// </summary>
    private int currentStatNumber;

    /// <summary>
    /// Invoked after a successful gold or video upgrade, once the view has been hidden.
    /// </summary>
    private System.Action onPurchaseCallback;
    /// <summary>
    /// Receives the unaffordable gold cost after the view has been hidden.
    /// </summary>
    private System.Action<int> onNotEnoughGoldCallback;

    public delegate void BoostViewCloseHandler();
    public event BoostViewCloseHandler OnBoostViewCloseRequest;

    /// <summary>
    /// Cleared by Show and set after a successful gold purchase, so later gold clicks are dropped
    /// until the view is shown again.
    /// </summary>
    private bool ignoreInput;
    /// <summary>
    /// Filled by UpdateStatSpecificData and checked against the player's gold on purchase; holds 0
    /// when the data sheet returns int.MaxValue.
    /// </summary>
    private int upgradeGoldCost;

    #endregion


    #region Methods

    // Open the menu for the given character and stat
    public void Show( DataSelectable selectable, PlayerSelectableUnlock unlock, int statNumber, bool adAvailable, System.Action onPurchaseCallback, System.Action<int> onNotEnoughGoldCallback )
    {
        // The type must be known before UpdateValues, which uses it to pick both the localized
        // texts and the unlock table.
        currentType = (selectable is DataCharacter) ? SelectionType.Character : ((selectable is DataRide) ? SelectionType.Ride : SelectionType.None);
        currentSelectable = selectable;
        currentUnlock = unlock;
        currentStatNumber = statNumber;
        this.onPurchaseCallback = onPurchaseCallback;
        this.onNotEnoughGoldCallback = onNotEnoughGoldCallback;

        UpdateValues();
        UpdateAdAvailable( adAvailable );

        // The object is activated before the coroutines start, because Unity cannot start a
        // coroutine on an inactive GameObject.
        gameObject.SetActive( true );
        if( imageSelected != null )
            StartCoroutine( LoadImage() );
        StartCoroutine( this.ShowRoutine() );
        // Reopens input for this showing, clearing any block left by an earlier gold purchase.
        ignoreInput = false;
    }

    /// <summary>
    /// Stores the same state as Show and goes straight to the rewarded video, without filling any
    /// UI values or activating the view; onNotEnoughGoldCallback keeps whatever value it had
    /// before.
    /// </summary>
    public void ShowAdAndUpgradeStat( DataSelectable selectable, PlayerSelectableUnlock unlock, int statNumber, System.Action onPurchaseCallback)
    {
        currentType = (selectable is DataCharacter) ? SelectionType.Character : ((selectable is DataRide) ? SelectionType.Ride : SelectionType.None);
        currentSelectable = selectable;
        currentUnlock = unlock;
        currentStatNumber = statNumber;
        this.onPurchaseCallback = onPurchaseCallback;

        OnPurchaseVideoButtonClick();
    }

    /// <summary>
    /// Switches among three layouts: gold-only (one button), gold plus video (two buttons), or the
    /// maxed-out layout that shows no buttons.
    /// </summary>
    public void UpdateAdAvailable( bool adAvailable )
    {
        if( currentSelectable == null || currentType == SelectionType.None )
            return;

        var isCharacter = currentType == SelectionType.Character;
        // statLevel is the level the next upgrade would reach; a current level of 4 gives 5.
        var statLevel = 1;
        if( isCharacter )
            statLevel += PlayerData.CharacterUnlocks.GetCurrentStatLevel(currentSelectable.identifier, currentStatNumber);
        else
            statLevel += PlayerData.RideUnlocks.GetCurrentStatLevel(currentSelectable.identifier, currentStatNumber);

        // An available ad only counts when the data sheet marks this target level as a free
        // upgrade for this stat and this kind of selectable.
        if( adAvailable )
            adAvailable = DataSheet.StatUpgrades.IsFreeUpgrade(statLevel, currentStatNumber, isCharacter);

        // A target above 20 means the stat is maxed. For example, current level 20 gives 21, which
        // hides the number row and both button layouts and shows the max marker.
        if( statLevel > 20 )
        {
            if( containerStatNumbers != null )
                containerStatNumbers.SetActive(false);

            if( containerStatNumberMax != null )
                containerStatNumberMax.SetActive(true);

            if( buttonsContainerOneButton != null )
                buttonsContainerOneButton.SetActive(false);

            if( buttonsContainerTwoButtons != null )
                buttonsContainerTwoButtons.SetActive(false);
        }
        else
        {
            if( containerStatNumbers != null )
                containerStatNumbers.SetActive(true);

            if( containerStatNumberMax != null )
                containerStatNumberMax.SetActive(false);

            // During tutorial, skip to showing the 1 button layout
            if( TutorialManager.TutorialState != -1 )
                adAvailable = false;

            // Outside the max case, exactly one of the two button layouts ends up active.
            if( buttonsContainerOneButton != null )
                buttonsContainerOneButton.SetActive(!adAvailable);

            if( buttonsContainerTwoButtons != null )
                buttonsContainerTwoButtons.SetActive(adAvailable);
        }
    }

    /// <summary>
    /// Works out the same target level as UpdateAdAvailable (current level plus one), after the
    /// titles are set.
    /// </summary>
    private void UpdateValues()
    {
        // Set various texts
        SetNormalTexts();

        // Calculate some stat specific data to set
        var isCharacter = currentType == SelectionType.Character;
        var upgradeLevel = 1;
        if( isCharacter )
            upgradeLevel += PlayerData.CharacterUnlocks.GetCurrentStatLevel(currentSelectable.identifier, currentStatNumber);
        else
            upgradeLevel += PlayerData.RideUnlocks.GetCurrentStatLevel(currentSelectable.identifier, currentStatNumber);

        UpdateStatSpecificData(isCharacter, upgradeLevel);
    }

    /// <summary>
    /// Loads the small image asynchronously, checking once per frame until the request is done. An
    /// empty path clears the sprite; a load that yields no Sprite leaves the previous sprite in
    /// place.
    /// </summary>
    private IEnumerator LoadImage()
    {
        var imagePath = currentSelectable.GetSmallImagePath();
        if( string.IsNullOrEmpty(imagePath) )
        {
            imageSelected.sprite = null;
            yield break;
        }

        var resourceReq = TRResources.LoadAsync<Sprite>(imagePath);
        while( !resourceReq.isDone )
            yield return null;

        var uiImage = resourceReq.asset as Sprite;
        if( uiImage != null )
            imageSelected.sprite = uiImage;
    }

    /// <summary>
    /// upgradeLevel is the target level. The labels show it minus one and the level itself, so a
    /// current level of 4 displays 4 and 5.
    /// </summary>
    private void UpdateStatSpecificData( bool isCharacter, int upgradeLevel )
    {
        if( textLevelOld != null )
            textLevelOld.text = (upgradeLevel - 1).ToString();

        if( textLevelNew != null )
            textLevelNew.text = upgradeLevel.ToString();

        upgradeGoldCost = GameController.DataSheet.StatUpgrades.GetGoldCostForUpgrade(upgradeLevel);
        // An int.MaxValue cost is replaced with 0, so both price labels show 0 and the gold
        // purchase checks the player's gold against 0.
        if( upgradeGoldCost == int.MaxValue )
            upgradeGoldCost = 0;

        if( textGoldPriceOne != null )
            textGoldPriceOne.text = upgradeGoldCost.ToString();

        if( textGoldPriceTwo != null )
            textGoldPriceTwo.text = upgradeGoldCost.ToString();

        // Check if necessary things are hooked up
        if( statUpgradeOne == null || statUpgradeTwo == null ) return;

        // Get this stat's data for old and new stats
        var previousUpgrade = DataSheet.StatUpgrades.GetStatUpgradeForLevel((ObscuredInt)(upgradeLevel - 1));
        // The previous level is cast to ObscuredInt explicitly, while the current level is passed
        // as a plain int.
        var currentUpgrade = DataSheet.StatUpgrades.GetStatUpgradeForLevel(upgradeLevel);

        // If either level's row is missing, the rows show the previous values with a zero increase
        // when those exist; if the previous level is missing too, the rows are left untouched.
        if( previousUpgrade == null || currentUpgrade == null )
        {
            if( previousUpgrade != null )
            {
                var previousStatValues = previousUpgrade.GetStatEffect(isCharacter, currentStatNumber);
                if( previousStatValues != null )
                {
                    statUpgradeOne.SetValues(previousStatValues.descriptiveValue1, 0f);
                    statUpgradeTwo.SetValues(previousStatValues.descriptiveValue2, 0f);
                }
            }

            return;
        }

        // Get the stat upgrade descriptions
        var previousStatValues2 = previousUpgrade.GetStatEffect(isCharacter, currentStatNumber);
        var currentStatValues = currentUpgrade.GetStatEffect(isCharacter, currentStatNumber);

        // The same fallback as above, applied when a level's row exists but has no effect for this
        // stat and kind.
        if( previousStatValues2 == null || currentStatValues == null )
        {
            if( previousStatValues2 != null )
            {
                statUpgradeOne.SetValues(previousStatValues2.descriptiveValue1, 0f);
                statUpgradeTwo.SetValues(previousStatValues2.descriptiveValue2, 0f);
            }

            return;
        }

        // Fill in the data in the UI
        if( upgradeLevel > 20 )
        {
            // Above level 20 no increase is shown. Otherwise each row gets the previous value and
            // the difference; values 10 and 12 pass 10 and 2.
            statUpgradeOne.SetValues(previousStatValues2.descriptiveValue1, 0f);
            statUpgradeTwo.SetValues(previousStatValues2.descriptiveValue2, 0f);
        }
        else
        {
            statUpgradeOne.SetValues(previousStatValues2.descriptiveValue1, currentStatValues.descriptiveValue1 - previousStatValues2.descriptiveValue1);
            statUpgradeTwo.SetValues(previousStatValues2.descriptiveValue2, currentStatValues.descriptiveValue2 - previousStatValues2.descriptiveValue2);
        }
    }

    /// <summary>
    /// Chooses localization keys by selectable type and stat number. Any other combination leaves
    /// all four strings empty, which blanks the title, the message and both stat titles.
    /// </summary>
    private void SetNormalTexts()
    {
        // Variables to store the localized strings in
        var titleText = string.Empty;
        var messageText = string.Empty;
        var statOneTitle = string.Empty;
        var statTwoTitle = string.Empty;

        // Fetch the currently opened menu for the selectable type to fetch the right texts
        if( currentType == SelectionType.Character )
        {
            switch( currentStatNumber )
            {
                case 1: // Balancing
                    titleText = TSLocalization.GetTranslation("menu_charselect_balancing_txt");
                    messageText = TSLocalization.GetTranslation("menu_stat_balance_description_txt");
                    statOneTitle = TSLocalization.GetTranslation("menu_stat_balance_attribute_1_txt", true);
                    statTwoTitle = TSLocalization.GetTranslation("menu_stat_balance_attribute_2_txt", true);
                    break;
                case 2: // Boost
                    titleText = TSLocalization.GetTranslation("menu_charselect_boost_txt");
                    messageText = TSLocalization.GetTranslation("menu_stat_boost_description_txt");
                    statOneTitle = TSLocalization.GetTranslation("menu_stat_boost_attribute_1_txt", true);
                    statTwoTitle = TSLocalization.GetTranslation("menu_stat_boost_attribute_2_txt", true);
                    break;
                case 3: // Ability
                    titleText = TSLocalization.GetTranslation("menu_charselect_special_txt");
                    messageText = TSLocalization.GetTranslation("menu_stat_special_description_txt");
                    statOneTitle = TSLocalization.GetTranslation("menu_stat_special_attribute_1_txt", true);
                    statTwoTitle = TSLocalization.GetTranslation("menu_stat_special_attribute_2_txt", true);
                    break;
            }
        }
        else if( currentType == SelectionType.Ride )
        {
            switch( currentStatNumber )
            {
                case 1: // Acceleration
                    titleText = TSLocalization.GetTranslation("menu_rideselect_acceleration_txt");
                    messageText = TSLocalization.GetTranslation("menu_stat_acceleration_description_txt");
                    statOneTitle = TSLocalization.GetTranslation("menu_stat_acceleration_attribute_1_txt", true);
                    statTwoTitle = TSLocalization.GetTranslation("menu_stat_acceleration_attribute_2_txt", true);
                    break;
                case 2: // Speed
                    titleText = TSLocalization.GetTranslation("menu_rideselect_speed_txt");
                    messageText = TSLocalization.GetTranslation("menu_stat_speed_description_txt");
                    statOneTitle = TSLocalization.GetTranslation("menu_stat_speed_attribute_1_txt", true);
                    statTwoTitle = TSLocalization.GetTranslation("menu_stat_speed_attribute_2_txt", true);
                    break;
                case 3: // Strength
                    titleText = TSLocalization.GetTranslation("menu_rideselect_strength_txt");
                    messageText = TSLocalization.GetTranslation("menu_stat_strength_description_txt");
                    statOneTitle = TSLocalization.GetTranslation("menu_stat_strength_attribute_1_txt", true);
                    statTwoTitle = TSLocalization.GetTranslation("menu_stat_strength_attribute_2_txt", true);
                    break;
            }
        }

        // Fill in the title and message, if existent
        if( textTitle != null ) textTitle.text = titleText;
        if( textMessage != null ) textMessage.text = messageText;

        // Fill in the texts for the stats in this selectable type (some end up not being used if not needed for character)
        if( statUpgradeOne != null ) statUpgradeOne.SetTitle(statOneTitle);
        if( statUpgradeTwo != null ) statUpgradeTwo.SetTitle(statTwoTitle);
    }

    /// <summary>
    /// Once the base show routine finishes, a tutorial in state 11 advances to step 12; the
    /// purchase handlers later move state 12 on to step 13.
    /// </summary>
    protected override IEnumerator ShowRoutine()
    {
        yield return base.ShowRoutine();

        if( TutorialManager.TutorialState == 11 )
            Singleton<TutorialManager>.Instance.ShowStep("step_12", 12);

        yield return null;
    }

    /// <summary>
    /// Only raises OnBoostViewCloseRequest; hiding the view is left to whichever listener handles
    /// that event.
    /// </summary>
    public void OnCloseRequest()
    {
        if( OnBoostViewCloseRequest != null )
            OnBoostViewCloseRequest();
    }

    /// <summary>
    /// Hides the view before running the callback, and passes the callback the cost that could not
    /// be paid.
    /// </summary>
    private void NotEnoughGoldCallback( int upgradeGoldCost )
    {
        Hide();

        if( onNotEnoughGoldCallback != null )
            this.onNotEnoughGoldCallback(upgradeGoldCost);
    }

    /// <summary>
    /// Checks run in this order: input block, affordability, then the purchase in the unlock table
    /// for the current type. A failed purchase leaves the view open with input still enabled.
    /// </summary>
    public void OnPurchaseGoldButtonClick()
    {
        if( this.ignoreInput )
            return;

        if( !PlayerData.Currencies.HasEnoughGoldForValue(this.upgradeGoldCost) )
        {
            // Not enough gold
            NotEnoughGoldCallback(this.upgradeGoldCost);

            return;
        }

        var success = false;
        if( currentType == SelectionType.Character )
            success = PlayerData.CharacterUnlocks.PurchaseStatWithGold(currentSelectable.identifier, currentStatNumber, SpilWalletUtil.Reason_ItemUpgrade, "Character Selection");
        else if( currentType == SelectionType.Ride )
            success = PlayerData.RideUnlocks.PurchaseStatWithGold(currentSelectable.identifier, currentStatNumber, SpilWalletUtil.Reason_ItemUpgrade, "Ride Selection");

        if( success )
        {
            // Input is blocked before saving and hiding, so repeated clicks cannot buy the same
            // upgrade again.
            ignoreInput = true;
            // Save
            Singleton<GameController>.Instance.SavePlayerData(false, null);

            // Hide the boost view, since it can go back to the character/ride selection screen
            Hide();

            // See if we need to move tutorial up a step
            if( TutorialManager.TutorialState == 12 )
            {
                Singleton<TutorialManager>.Instance.HideStep("step_12");
                Singleton<TutorialManager>.Instance.ShowStep("step_13", 13);
            }

            if( onPurchaseCallback != null )
                this.onPurchaseCallback();
        }
    }

    public void OnPurchaseVideoButtonClick()
    {
        // OnWatchedVideoAd receives the ad result; the two analytics events are logged as soon as
        // the ad is requested, whatever that result turns out to be.
        SpilAds.Show(enumAdType.RewardVideo, OnWatchedVideoAd);

        FabricEvents.LogShowVideoAdEvent("Stat Upgrade");
        UREvents.TrackShowVideoAdEvent("Stat Upgrade");
    }

    /// <summary>
    /// Grants the upgrade only for a finished video with a known unlock record and a known type.
    /// </summary>
    private void OnWatchedVideoAd( bool success )
    {
        if( !success )
            return;

        if( currentUnlock == null || currentType == SelectionType.None )
            return;

        // Current level + 1
        var setToLevel = 1;
        // For example, a counter of 3 for stat 2 sets the target to 4; a stat number outside 1 to
        // 3 leaves the target at 1.
        if (currentStatNumber == 1)
            setToLevel += (int)currentUnlock.statOneUpgradeCounter;
        if (currentStatNumber == 2)
            setToLevel += (int)currentUnlock.statTwoUpgradeCounter;
        if (currentStatNumber == 3)
            setToLevel += (int)currentUnlock.statThreeUpgradeCounter;

        // success is reused here: from this point it holds the unlock result, not the video
        // result.
        if( currentType == SelectionType.Character )
            success = PlayerData.CharacterUnlocks.UnlockStatTo(currentSelectable.identifier, currentStatNumber, setToLevel, SpilWalletUtil.Reason_ItemUpgrade, "Character Selection");
        else if( currentType == SelectionType.Ride )
            success = PlayerData.RideUnlocks.UnlockStatTo(currentSelectable.identifier, currentStatNumber, setToLevel, SpilWalletUtil.Reason_ItemUpgrade, "Ride Selection");

        if( success )
        {
            // The free upgrade is used up only after the unlock has succeeded.
            PlayerData.FreeStatUpgrades.ConsumeFreeUpgrade();
            // Save
            Singleton<GameController>.Instance.SavePlayerData(false, null);

            // Hide the boost view, since it can go back to the character/ride selection screen
            Hide();

            // The wallet event is sent after the save and the hide.
            SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_ItemUpgrade);

            // See if we need to move tutorial up a step
            if( TutorialManager.TutorialState == 12 )
            {
                Singleton<TutorialManager>.Instance.HideStep("step_12");
                Singleton<TutorialManager>.Instance.ShowStep("step_13", 13);
            }

            if( onPurchaseCallback != null )
                this.onPurchaseCallback();
        }
    }

    #endregion
}
