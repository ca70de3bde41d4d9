/*
 * Popup listing the daily challenge rewards. Its header, holding the top three prizes and a
 * league-coloured image, is filled before the view appears, and the reward table is reloaded once
 * the view has appeared. Both steps read the league from the daily challenge controller at that
 * moment.
 */
using UnityEngine;
using TSGUI;
using UnityEngine.UI;

public class DailyChallengeRewardsPopupViewController : TSViewController
{
    [SerializeField]
    private DailyChallengeRewardTableViewHandler dailychallengerewardTableviewHandler;

    [Header("Header Prizes")]
    [SerializeField]
    private DailyPrizeObject firstprize;
    [SerializeField]
    private DailyPrizeObject secondprize;
    [SerializeField]
    private DailyPrizeObject thirdprize;

    [Header("Images & Sprites")]
    [SerializeField]
    private Image headerImageObject;
    [SerializeField]
    private Sprite bronzeHeaderSprite;
    [SerializeField]
    private Sprite silverHeaderSprite;
    [SerializeField]
    private Sprite goldHeaderSprite;

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // The header is filled in ViewWillAppear so the prizes and image are already set when the
        // view becomes visible.
        UpdateHeader();
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // The table reload waits until after the appear transition; an unassigned handler is
        // skipped.
        UpdateTable();
        UREvents.SetCurrentScreen("Daily Challenge Rewards");
    }

    private void UpdateHeader()
    {
        // Read once, so the three prize slots and the header image all use the same league.
        DailyChallengeLeague currentLeague = Singleton<DailyChallengeController>.Instance.League;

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


        if (headerImageObject != null)
        {
            // Any league other than Bronze or Silver, including any league beyond Gold, gets the
            // gold sprite.
            if (currentLeague == DailyChallengeLeague.Bronze)
            {
                headerImageObject.sprite = bronzeHeaderSprite;
            }
            else if (currentLeague == DailyChallengeLeague.Silver)
            {
                headerImageObject.sprite = silverHeaderSprite;
            }
            else
            {
                headerImageObject.sprite = goldHeaderSprite;
            }
        }

    }

    private void UpdateTable()
    {
        if (dailychallengerewardTableviewHandler != null)
        {
            dailychallengerewardTableviewHandler.ReloadData();
        }
    }
}
