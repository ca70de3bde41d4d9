/*
 * Updates three stat block rows on a character or ride selection screen. UpdateValues picks
 * localized titles by selection type. It can swap each comparison value for the stat recommended
 * for the player's selected level, and it works out per stat whether the next level can be
 * unlocked free through a video ad. UpdateAdAvailability refreshes only those ad flags. It uses
 * the isCharacter mode saved by the last UpdateValues call, so UpdateValues has to run first.
 */
using UnityEngine;

[System.Serializable]
public class RecommendedStatBlocksController : MonoBehaviour {

    [SerializeField] private StatBlocksContainer statOneBlocks;
    [SerializeField] private StatBlocksContainer statTwoBlocks;
    [SerializeField] private StatBlocksContainer statThreeBlocks;

    /// <summary>
    /// Written by UpdateValues and read by UpdateAdAvailability. Until UpdateValues runs it is
    /// false, so upgrade lookups use the non-character table.
    /// </summary>
    private bool isCharacter;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    public void UpdateValues(SelectionType selectionType, bool checkAgainstRecommended, int selectedStatOne, int selectedStatTwo, int selectedStatThree, bool playerOwned, bool adAvailable) {
        isCharacter = selectionType == SelectionType.Character;

        string statOneTitle = null;
		string statTwoTitle = null;
		string statThreeTitle = null;
        
        // The recommended value starts equal to the selected one. Without checkAgainstRecommended,
        // or for any other selection type, each block compares a stat with itself and titles stay
        // null.
        int recommendedStatOne   = selectedStatOne;
        int recommendedStatTwo   = selectedStatTwo;
        int recommendedStatThree = selectedStatThree;
        // The next level (selected + 1) is the one checked for a free video upgrade. Example: a
        // selected balance of 3 checks level 4 in stat slot 1.
        int preStatOne           = selectedStatOne + 1;
        int preStatTwo           = selectedStatTwo + 1;
        int preStatThree         = selectedStatThree + 1;

        if (selectionType == SelectionType.Character) {
            statOneTitle = TSLocalization.GetTranslation("menu_charselect_balancing_txt");
            statTwoTitle = TSLocalization.GetTranslation("menu_charselect_boost_txt");
            statThreeTitle = TSLocalization.GetTranslation("menu_charselect_special_txt");

            if (checkAgainstRecommended) {
                recommendedStatOne   = DataSheet.Levels.GetRecommendedBalanceById(PlayerData.selectedLevelIndex);
                recommendedStatTwo   = DataSheet.Levels.GetRecommendedBoostById(PlayerData.selectedLevelIndex);
                recommendedStatThree = DataSheet.Levels.GetRecommendedSpecialById(PlayerData.selectedLevelIndex);
            }
        } else if (selectionType == SelectionType.Ride) {
            statOneTitle = TSLocalization.GetTranslation("menu_rideselect_acceleration_txt");
            statTwoTitle = TSLocalization.GetTranslation("menu_rideselect_speed_txt");
            statThreeTitle = TSLocalization.GetTranslation("menu_rideselect_strength_txt");

            if (checkAgainstRecommended) {
                recommendedStatOne   = DataSheet.Levels.GetRecommendedAccelerationById(PlayerData.selectedLevelIndex);
                recommendedStatTwo   = DataSheet.Levels.GetRecommendedSpeedById(PlayerData.selectedLevelIndex);
                recommendedStatThree = DataSheet.Levels.GetRecommendedStrengthById(PlayerData.selectedLevelIndex);
            }
        }
        bool videoAvailableStatOne   = false;
        bool videoAvailableStatTwo   = false;
        bool videoAvailableStatThree = false;

        // With no ad available, every video flag stays false.
        if (adAvailable) {
            videoAvailableStatOne   = DataSheet.StatUpgrades.IsFreeUpgrade(preStatOne, 1, isCharacter);
            videoAvailableStatTwo   = DataSheet.StatUpgrades.IsFreeUpgrade(preStatTwo, 2, isCharacter);
            videoAvailableStatThree = DataSheet.StatUpgrades.IsFreeUpgrade(preStatThree, 3, isCharacter);
        }

        // Each container gets its title, current value, recommended value, ownership and video
        // flag.
        statOneBlocks.UpdateBlocks(statOneTitle, selectedStatOne, recommendedStatOne, playerOwned, videoAvailableStatOne);
        statTwoBlocks.UpdateBlocks(statTwoTitle, selectedStatTwo, recommendedStatTwo, playerOwned, videoAvailableStatTwo);
        statThreeBlocks.UpdateBlocks(statThreeTitle, selectedStatThree, recommendedStatThree, playerOwned, videoAvailableStatThree);
    }

    public void UpdateAdAvailability(int selectedStatOne, int selectedStatTwo, int selectedStatThree, bool playerOwned, bool isVideoAvailable) {
        int preStatOne   = selectedStatOne + 1;
        int preStatTwo   = selectedStatTwo + 1;
        int preStatThree = selectedStatThree + 1;

        bool videoAvailableStatOne    = false;
        bool videoAvailableStatTwo    = false;
        bool videoAvailableStatThree  = false;

        // Unlike UpdateValues, this also requires TutorialState to be -1 before offering ad
        // upgrades.
        if (isVideoAvailable && TutorialManager.TutorialState == -1) {
            videoAvailableStatOne     = DataSheet.StatUpgrades.IsFreeUpgrade(preStatOne, 1, isCharacter);
            videoAvailableStatTwo     = DataSheet.StatUpgrades.IsFreeUpgrade(preStatTwo, 2, isCharacter);
            videoAvailableStatThree   = DataSheet.StatUpgrades.IsFreeUpgrade(preStatThree, 3, isCharacter);
        }

        statOneBlocks.UpdateAdAvailability(selectedStatOne, playerOwned, videoAvailableStatOne);
        statTwoBlocks.UpdateAdAvailability(selectedStatTwo, playerOwned, videoAvailableStatTwo);
        statThreeBlocks.UpdateAdAvailability(selectedStatThree, playerOwned, videoAvailableStatThree);
    }
}
