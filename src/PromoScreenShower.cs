/*
 * Picks the next promo popup or results popup by walking a list of types that the data sheet
 * settings order by index. Entries that don't apply right now are skipped. Each skip recurses with
 * tries + 1, and after ten tries the method gives up with Unkown or None. A chosen entry stores
 * index + 1 in player data as the next position. Pack entries also move a separate per-player pack
 * cursor through a comma-separated list of pack ids. Choosing Rate or MyDolphinShow also starts a
 * coroutine that gives the matching reward one second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class PromoScreenShower : MonoBehaviour {
    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private GameController GameController => Singleton<GameController>.Instance;
    public static bool IsShowingPreviewPopup { get; private set; }

    /// <summary>
    /// index is the position in the promo order. tries limits recursion to ten steps, and the tenth
    /// returns without saving anything.
    /// </summary>
    public PromoType DeterminePromoPopup(int index = 0, int tries = 0) {
        if ( tries == 10 ) {
            return PromoType.Unkown;
        }

        PromoType nextPromo = DataSheet.Settings.GetPromotypeForIndex( index );

        switch ( nextPromo ) {
            // An Unkown entry restarts the walk at index 0 but still uses up a try.
            case PromoType.Unkown:
                // Never show unkown
                return DeterminePromoPopup( 0, tries + 1 );
            case PromoType.AnimatedPack:
                // The pack cursor moves forward before any checks. A pack entry skipped because
                // IAP is not initialized still uses up a pack position.
                this.PlayerData.PreviewPackToShowIndex++;

                if ( !UnityIAP.IsInitialized ) {
                    return DeterminePromoPopup( index+1, tries+1 );
                }

                int packPreviewIndex = this.PlayerData.PreviewPackToShowIndex;
                int packId = DataSheet.Settings.GetNumberInCommaSeparatedString( "packpreview_order_by_id", packPreviewIndex );

                // A -1 id sets the cursor to -1, so the retry at the same index moves it to 0 and
                // starts the pack list over. Example: list "12,15" with the cursor at 1 becomes 2,
                // which gives -1, and the retry gets 12.
                if ( packId == -1 ) {
                    this.PlayerData.PreviewPackToShowIndex = -1;
                    return DeterminePromoPopup( index, tries + 1 );
                }

                DataIAPPack pack = DataSheet.IAPPacks.GetById( packId );

                // Skips packs that are missing, already bought, or whose contents the player
                // already owns.
                if ( pack == null || this.PlayerData.Packs.DidBuyPack( pack.id ) || this.PlayerData.Packs.DidPlayerBuyPackContents( pack ) ) {
                    return DeterminePromoPopup( index+1, tries+1 );
                } else {
                    if ( GameController.debugMessagesActive ) {
                        Debug.Log( "Showing pack preview!" );
                    }
                }
                break;
            case PromoType.Rate:
                // Rate appears at most once a day and never after the player has rated. Showing it
                // sets the daily flag.
                bool dontShowRate = PlayerData.DidUserRateApp || PlayerData.HasSeenUserRateAppToday;
                if ( dontShowRate ) {
                    return DeterminePromoPopup( index+1, tries+1 );
                } else {
                    PlayerData.HasSeenUserRateAppToday = true;

                    if ( GameController.debugMessagesActive ) {
                        Debug.Log( "Showing rate!" );
                    }
                    StartCoroutine( ShowRewardAfterDelay( RewardSource.TeaseRateApp ) );
                }
                break;
            case PromoType.MyDolphinShow:
                bool showMDS = true;
                // Skipped for any player who has bought an IAP. It is also skipped when the
                // current language string is "de-DE", and shown when there is no current language.
                if ( PlayerData.purchasedAnyIAP ) {
                    return DeterminePromoPopup( index+1, tries+1 );
                }

                if ( Singleton<TSLocalization>.Instance.CurrentLanguage != null ) {
                    showMDS = Singleton<TSLocalization>.Instance.CurrentLanguage.languageString == "de-DE" ? false : true;
                }

                if ( !showMDS || PlayerData.purchasedAnyIAP ) {
                    return DeterminePromoPopup( index+1, tries+1 );
                } else {
                    if ( GameController.debugMessagesActive ) {
                        Debug.Log( "Showing MDS!" );
                    }
                    StartCoroutine( ShowRewardAfterDelay( RewardSource.TeaseMyDolphinShowApp ) );
                }

                break;
            case PromoType.DailychallengePromo:
                // No daily challenge promo while already in that mode or while navigating to it.
                bool isInDailyChallengeMode = GameController.GameMode == GameMode.DailyChallenge
                                              || PlayerData.navigateToToken == NavigateToType.DailyChallenge;

                if ( isInDailyChallengeMode ) {                                            
                    return DeterminePromoPopup( index+1, tries+1 );
                } else {
                    if ( GameController.debugMessagesActive ) {
                        Debug.Log( "Showing Daily challenge promo!" );
                    }
                }
                break;
        }

        // The save also keeps the pack cursor and the daily rate flag changed above.
        PlayerData.PromotypeToShowIndex = index+1;
        GameController.SavePlayerData( false );
        return nextPromo;
    }

    /// <summary>
    /// Uses the same recursion and ten-try limit as DeterminePromoPopup, but with the results order
    /// and ResultsPackToShowIndex. It never saves player data itself.
    /// </summary>
    public ResultsPopupType DetermineResultsPopupType(int index, int tries = 0) {
        if (tries == 10) {
            return ResultsPopupType.None;
        }

        ResultsPopupType nextPopup = DataSheet.Settings.GetResultsPopupTypeForIndex( index );

        switch (nextPopup) {
            case ResultsPopupType.None:
                // Never show unkown
                return DetermineResultsPopupType(0, tries + 1);
            case ResultsPopupType.Pack:
                PlayerData.ResultsPackToShowIndex++;

                if (!UnityIAP.IsInitialized) {
                    return DetermineResultsPopupType(index+1, tries+1);
                }

                int packPreviewIndex = PlayerData.ResultsPackToShowIndex;
                int packId = DataSheet.Settings.GetNumberInCommaSeparatedString( "results_packids_order", packPreviewIndex );

                if ( packId == -1 ) {
                    PlayerData.ResultsPackToShowIndex = -1;
                    return DetermineResultsPopupType( index, tries + 1 );
                }

                DataIAPPack pack = DataSheet.IAPPacks.GetById( packId );

                if (pack == null || PlayerData.Packs.DidBuyPack(pack.id) || PlayerData.Packs.DidPlayerBuyPackContents(pack)) {
                    return DetermineResultsPopupType(index+1, tries+1);
                } else {
                    if (GameController.debugMessagesActive) {
                        Debug.Log("Showing pack preview!");
                    }
                }
                break;
            // A VIP entry is always skipped to the next index, whatever the IAP state.
            case ResultsPopupType.VIP:
                if (!UnityIAP.IsInitialized) {
                    return DetermineResultsPopupType(index+1, tries+1);
                } else {
                    return DetermineResultsPopupType(index+1, tries+1);
                }
        }

        // Only written here. The caller decides when to save.
        PlayerData.ResultsPopupTypeToShowIndex = index+1;
        return nextPopup;
    }

    /// <summary>
    /// Waits one second, then gives the reward for the given source through the scene's
    /// RewardManager.
    /// </summary>
    IEnumerator ShowRewardAfterDelay(RewardSource reward) {
        yield return CoroutineUtil.WaitForSeconds(1);
        SingleSceneSingleton<RewardManager>.Instance.Reward(reward);
    }
}
