/*
 * Promo screen that shows the first-, second- and third-place rewards of the player's current
 * daily challenge league, and sends the player to the daily challenge when the race button is
 * pressed. The race button either navigates within the existing main menu or reloads the main menu
 * scene, depending on whether a main menu controller is assigned.
 */
using UnityEngine;
using TSGUI;
using UnityEngine.UI;

public class DailyChallengePromoViewController : TSViewController
{
    [Header("Header Prizes")]
    [SerializeField]
    private DailyPrizeObject firstprize;
    [SerializeField]
    private DailyPrizeObject secondprize;
    [SerializeField]
    private DailyPrizeObject thirdprize;

    [Header("Optional")]
    [SerializeField]
    private MainMenuViewController mainmenuViewController;

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // The league is read once per appearance, so all three prize slots describe the same
        // league.
        DailyChallengeLeague currentLeague = Singleton<DailyChallengeController>.Instance.League;

        // Each prize slot is optional, and an unassigned slot is skipped.
        if (firstprize != null)
        {
            DataReward firstprizereward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(1, currentLeague);
            firstprize.SetHeaderPrize(firstprizereward);
        }

        if (secondprize != null)
        {
            DataReward secondprizereward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(2, currentLeague);
            secondprize.SetHeaderPrize(secondprizereward);
        }


        if (thirdprize != null)
        {
            DataReward thirdprizereward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(3, currentLeague);
            thirdprize.SetHeaderPrize(thirdprizereward);
        }
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        UREvents.SetCurrentScreen("Daily Challenge Promo");
    }

    public void OnClickedRaceButton()
    {
        if (mainmenuViewController != null)
        {
            // Both paths store the daily challenge as the only pending destination and clear the
            // second token.
            PlayerData.navigateToToken = NavigateToType.DailyChallenge;
            PlayerData.navigateToTokenTwo = NavigateToType.None;
            mainmenuViewController.PopToRootAndNavigateToOtherViewControllers();
        }
        else
        {
            PlayerData.navigateToToken = NavigateToType.DailyChallenge;
            PlayerData.navigateToTokenTwo = NavigateToType.None;
            // Without an assigned main menu controller, the main menu scene is loaded instead,
            // with the same tokens already set.
            Singleton<GameController>.Instance.LoadMainMenuScene(false, true, true);
        }
    }
}
