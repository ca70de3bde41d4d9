using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the daily challenge prize table: the rank range ("4 - 10", "1", or "51+" when the top
/// is open) and its prize.
/// </summary>
public class DailyChallengeRewardTableViewCell : EnhancedScrollerCellView
{
    [SerializeField] private Text textRanks = null;
    [SerializeField] private DailyPrizeObject prize = null;

    public void SetData(int minimumRank, int maximumRank, DataReward reward)
    {
        if (textRanks != null)
        {
            if (maximumRank == -1)
                textRanks.text = minimumRank + "+";
            else if (minimumRank == maximumRank || minimumRank == -1)
                textRanks.text = maximumRank.ToString();
            else
                textRanks.text = minimumRank + " - " + maximumRank;
        }

        if (prize != null)
            prize.SetHeaderPrize(reward);
    }
}
