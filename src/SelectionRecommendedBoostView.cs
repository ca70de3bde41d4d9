/*
 * Offers a single diamond price to bring the selected character's and the selected ride's stats up
 * to the levels recommended for the selected level. Show first calls UpdateLevelValues, which
 * collects every stat below its recommendation into statsToUpgrade, and then
 * UpdateDiamondCurrency, which prices that list, so the two must run in that order. The diamond
 * button buys each missing level one at a time, and saves, hides and reports success only if every
 * single purchase succeeded. The no-thanks button hides the view and passes back the stored ride
 * recommendation check.
 */
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

using UnityEngine;
using UnityEngine.UI;

public class SelectionRecommendedBoostView : BoostView
{
    #region Variables

    [SerializeField]
    private Image characterImage;

    [SerializeField]
    private Image rideImage;

    [Header( "Character Stats" )]
    [SerializeField]
    private GameObject characterStatsParent;

    [SerializeField]
    private StatUpgradeDescription statOneCharacter;

    [SerializeField]
    private StatUpgradeDescription statTwoCharacter;

    [SerializeField]
    private StatUpgradeDescription statThreeCharacter;

    [Header( "Ride Stats" )]
    [SerializeField]
    private GameObject rideStatsParent;

    [SerializeField]
    private StatUpgradeDescription statOneRide;

    [SerializeField]
    private StatUpgradeDescription statTwoRide;

    [SerializeField]
    private StatUpgradeDescription statThreeRide;

    [SerializeField]
    private Text textDiamondsPrice;

    private System.Action onPurchaseCallback;
    private System.Action<int> onNotEnoughDiamondCallback;
    private System.Action<bool> onNoThanksCallback;

    /// <summary>
    /// One entry per stat whose recommended level is above its current level; the list is rebuilt
    /// on every UpdateLevelValues call.
    /// </summary>
    private List<StatUpgradeDataClass> statsToUpgrade = new List<StatUpgradeDataClass>();
    /// <summary>
    /// Total diamond cost of every missing level across all entries in statsToUpgrade.
    /// </summary>
    private int upgradeDiamondCost;
    private bool hasRecommendedStats;
    /// <summary>
    /// When set, the character rows and the character image are hidden and only ride stats are
    /// listed and priced.
    /// </summary>
    private bool onlyShowRideStats;

    #endregion


    #region Properties

    /// <summary>
    /// Identifier of the main selected character skin, used as the character identifier in every
    /// stat and data sheet lookup.
    /// </summary>
    private ObscuredString SelectedCharacterId
    {
        get { return PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier; }
    }

    private ObscuredString SelectedRideId
    {
        get { return PlayerData.RideSkinSelections.mainSelectedSkin.identifier; }
    }

    #endregion


    #region Methods

    public void Show( bool onlyShowRideStats, System.Action onPurchaseCallback, System.Action<int> onNotEnoughDiamondsCallback, System.Action<bool> onNoThanksCallback )
    {
        this.onPurchaseCallback = onPurchaseCallback;
        this.onNotEnoughDiamondCallback = onNotEnoughDiamondsCallback;
        this.onNoThanksCallback = onNoThanksCallback;
        this.onlyShowRideStats = onlyShowRideStats;

        UpdateLevelValues();
        UpdateImages();
        UpdateDiamondCurrency();

        gameObject.SetActive( true );
        StartCoroutine( this.ShowRoutine() );

        // The ride check for the selected level is stored for OnNoThanksButtonClick.
        var recommendedStats = DataSheet.Rides.CheckRecommendedStats(SelectedRideId, PlayerData.selectedLevelIndex, true);
        this.hasRecommendedStats = recommendedStats;
    }

    /// <summary>
    /// For each entry, adds the cost of every level from currentLevel plus one up to
    /// recommendedLevel. For example, current 3 and recommended 5 add the costs of levels 4 and 5.
    /// An empty list gives a price of 0.
    /// </summary>
    private void UpdateDiamondCurrency()
    {
        this.upgradeDiamondCost = 0;
        for( int i = 0; i < this.statsToUpgrade.Count; i++ )
        {
            var upgradeData = statsToUpgrade[i];
            if( upgradeData == null ) continue;

            for( int j = upgradeData.currentLevel; j < upgradeData.recommendedLevel; j++ )
            {
                this.upgradeDiamondCost += DataSheet.StatUpgrades.GetDiamondCostForUpgrade(j + 1);
            }
        }

        textDiamondsPrice.text = this.upgradeDiamondCost.ToString();
    }

    /// <summary>
    /// Loads the large images synchronously. The character image is hidden in ride-only mode, and
    /// an empty path or a failed load clears the sprite.
    /// </summary>
    private void UpdateImages()
    {
        if( characterImage != null )
        {
            if( onlyShowRideStats )
            {
                characterImage.gameObject.SetActive(false);
            }
            else
            {
                characterImage.gameObject.SetActive(true);

                var character = DataSheet.Characters.GetCharacterByIdentifier(SelectedCharacterId);
                var imagePath = character.GetLargeImagePath();
                var uiImage = string.IsNullOrEmpty(imagePath) ? null : TRResources.Load<Sprite>(imagePath);
                if( uiImage != null )
                    characterImage.sprite = uiImage;
                else
                    characterImage.sprite = null;
            }
        }

        if( rideImage != null )
        {
            var ride = DataSheet.Rides.GetRideByIdentifier(SelectedRideId);
            var imagePath = ride.GetLargeImagePath();
            var uiImage = string.IsNullOrEmpty(imagePath) ? null : TRResources.Load<Sprite>(imagePath);
            if( uiImage != null )
                rideImage.sprite = uiImage;
            else
                rideImage.sprite = null;
        }
    }

    /// <summary>
    /// Character stats 1, 2 and 3 are compared with the balance, boost and special recommendations;
    /// ride stats 1, 2 and 3 with acceleration, speed and strength.
    /// </summary>
    private void UpdateLevelValues()
    {
        // Get character stats
        var characterOne    = PlayerData.CharacterUnlocks.GetCurrentStatLevel(SelectedCharacterId, 1);
        var rideOne         = PlayerData.RideUnlocks.GetCurrentStatLevel(SelectedRideId, 1);

        var characterTwo    = PlayerData.CharacterUnlocks.GetCurrentStatLevel(SelectedCharacterId, 2);
        var rideTwo         = PlayerData.RideUnlocks.GetCurrentStatLevel(SelectedRideId, 2);


        var characterThree  = PlayerData.CharacterUnlocks.GetCurrentStatLevel(SelectedCharacterId, 3);
        var rideThree       = PlayerData.RideUnlocks.GetCurrentStatLevel(SelectedRideId, 3);

        // Get recommended stats
        var recommendedBalanceStat      = DataSheet.Levels.GetRecommendedBalanceById(PlayerData.selectedLevelIndex);
        var recommendedAccelerationStat = DataSheet.Levels.GetRecommendedAccelerationById(PlayerData.selectedLevelIndex);

        var recommendedBoostStat        = DataSheet.Levels.GetRecommendedBoostById(PlayerData.selectedLevelIndex);
        var recommendedSpeedStat        = DataSheet.Levels.GetRecommendedSpeedById(PlayerData.selectedLevelIndex);

        var recommendedSpecialStat      = DataSheet.Levels.GetRecommendedSpecialById(PlayerData.selectedLevelIndex);
        var recommendedStrengthStat     = DataSheet.Levels.GetRecommendedStrengthById(PlayerData.selectedLevelIndex);

        // Base calculations
        var levelDifference = 0;
        characterStatsParent.SetActive(!onlyShowRideStats);
        rideStatsParent.SetActive(true);

        // Cleared so entries from an earlier showing are not priced or bought again.
        statsToUpgrade.Clear();
        // Do character stat calcations and UI update
        if( !onlyShowRideStats )
        {
            // Stat One
            levelDifference = recommendedBalanceStat - characterOne;
            // For example, recommended 6 and current 4 give a difference of 2: the row shows 4
            // with +2 and an entry from 4 to 6 is added. A difference of 0 or less hides the row.
            if( levelDifference > 0 )
            {
                statOneCharacter.container.SetActive(true);
                statOneCharacter.SetValues(characterOne, levelDifference);
                statsToUpgrade.Add(new StatUpgradeDataClass(SelectedCharacterId, 1, SelectionType.Character, characterOne, recommendedBalanceStat));
            }
            else
            {
                statOneCharacter.container.SetActive(false);
            }

            // Stat Two
            levelDifference = recommendedBoostStat - characterTwo;
            if( levelDifference > 0 )
            {
                statTwoCharacter.container.SetActive(true);
                statTwoCharacter.SetValues(characterTwo, levelDifference);
                statsToUpgrade.Add(new StatUpgradeDataClass(SelectedCharacterId, 2, SelectionType.Character, characterTwo, recommendedBoostStat));
            }
            else
            {
                statTwoCharacter.container.SetActive(false);
            }

            // Stat Three
            levelDifference = recommendedSpecialStat - characterThree;
            if( levelDifference > 0 )
            {
                statThreeCharacter.container.SetActive(true);
                statThreeCharacter.SetValues(characterThree, levelDifference);
                statsToUpgrade.Add(new StatUpgradeDataClass(SelectedCharacterId, 3, SelectionType.Character, characterThree, recommendedSpecialStat));
            }
            else
            {
                statThreeCharacter.container.SetActive(false);
            }
        }

        // Do ride stat calculations and UI
        // Stat One
        levelDifference = recommendedAccelerationStat - rideOne;
        if( levelDifference > 0 )
        {
            statOneRide.container.SetActive(true);
            statOneRide.SetValues(rideOne, levelDifference);
            statsToUpgrade.Add(new StatUpgradeDataClass(SelectedRideId, 1, SelectionType.Ride, rideOne, recommendedAccelerationStat));
        }
        else
        {
            statOneRide.container.SetActive(false);
        }

        // Stat Two
        levelDifference = recommendedSpeedStat - rideTwo;
        if( levelDifference > 0 )
        {
            statTwoRide.container.SetActive(true);
            statTwoRide.SetValues(rideTwo, levelDifference);
            statsToUpgrade.Add(new StatUpgradeDataClass(SelectedRideId, 2, SelectionType.Ride, rideTwo, recommendedSpeedStat));
        }
        else
        {
            statTwoRide.container.SetActive(false);
        }

        // Stat Three
        levelDifference = recommendedStrengthStat - rideThree;
        if( levelDifference > 0 )
        {
            statThreeRide.container.SetActive(true);
            statThreeRide.SetValues(rideThree, levelDifference);
            statsToUpgrade.Add(new StatUpgradeDataClass(SelectedRideId, 3, SelectionType.Ride, rideThree, recommendedStrengthStat));
        }
        else
        {
            statThreeRide.container.SetActive(false);
        }

        // Finally disable the containers if they somehow have nothing to upgrade
        if( !statOneCharacter.container.activeSelf && !statTwoCharacter.container.activeSelf && !statThreeCharacter.container.activeSelf )
        {
            characterStatsParent.SetActive(false);
        }
        if( !statOneRide.container.activeSelf && !statTwoRide.container.activeSelf && !statThreeRide.container.activeSelf )
        {
            rideStatsParent.SetActive(false);
        }
    }

    public void OnPurchaseDiamondButtonClick()
    {
        // Affordability is checked against the full total. If the player is short, the callback
        // gets that total and nothing is bought.
        if( !PlayerData.Currencies.HasEnoughDiamondsForValue(upgradeDiamondCost) )
        {
            if( onNotEnoughDiamondCallback != null )
                onNotEnoughDiamondCallback(upgradeDiamondCost);

            return;
        }

        var totalActions = 0;
        var actionsComplete = 0;
        for( int i = 0; i < this.statsToUpgrade.Count; i++ )
        {
            var upgradeData = statsToUpgrade[i];
            if( upgradeData == null ) continue;

            // A stat going from 3 to 5 counts 2 actions and makes two purchase calls; each call
            // names only the stat, not a target level.
            var upgradesOfType = (upgradeData.recommendedLevel - upgradeData.currentLevel);
            totalActions += upgradesOfType;
            for( int j = upgradeData.currentLevel; j < upgradeData.recommendedLevel; j++ )
            {
                var success = false;

                if( upgradeData.type == SelectionType.Character )
                    success = PlayerData.CharacterUnlocks.PurchaseStatWithDiamonds(upgradeData.identifier, upgradeData.statNumber, SpilWalletUtil.Reason_ItemUpgrade, "Character Selection");
                else
                    success = PlayerData.RideUnlocks.PurchaseStatWithDiamond(upgradeData.identifier, upgradeData.statNumber, SpilWalletUtil.Reason_ItemUpgrade, "Character Selection");

                if( success )
                    actionsComplete++;
            }
        }

        // If they are the same, all upgrades were successful and we can continue
        if( actionsComplete == totalActions )
        {
            // Save
            Singleton<GameController>.Instance.SavePlayerData(false, null);

            // Hide the boost view, since it can go back to the character/ride selection screen
            Hide();

            if( onPurchaseCallback != null )
                this.onPurchaseCallback();
        }
    }

    /// <summary>
    /// Hides the view, then reports hasRecommendedStats as stored by the last Show.
    /// </summary>
    public void OnNoThanksButtonClick()
    {
        // Hide the boost view, since it can go back to the character/ride selection screen
        Hide();

        if( onNoThanksCallback != null )
            this.onNoThanksCallback(hasRecommendedStats);
    }

    #endregion

    /// <summary>
    /// Record of one stat to raise. The constructor takes currentLevel before recommendedLevel,
    /// which is the reverse of the field order.
    /// </summary>
    class StatUpgradeDataClass
    {
        public string identifier;
        public int statNumber;
        public int recommendedLevel;
        public int currentLevel;
        public SelectionType type;

        public StatUpgradeDataClass( string identifier, int statNumber, SelectionType type, int currentLevel, int recommendedLevel )
        {
            this.identifier = identifier;
            this.statNumber = statNumber;

            this.type = type;

            this.recommendedLevel = recommendedLevel;
            this.currentLevel = currentLevel;
        }
    }
}
