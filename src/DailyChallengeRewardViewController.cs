/*
 * Multiple-rewards screen that adds a localized "your rank" line by filling the rank into a
 * translated format string; it does nothing when no text field is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeRewardViewController : MultipleRewardsViewController
{

    private TSLocalization TSLocalization { get { return Singleton<TSLocalization>.Instance; } }
    [SerializeField]
    private Text yourRankText;

    public void SetRankText(int rank)
    {
        if (yourRankText == null)
        {
            return;
        }

        yourRankText.text = string.Format(TSLocalization.GetTranslation("your_rank_plus_number"), rank);
    }
}
