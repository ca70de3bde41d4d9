using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the daily challenge league list: rank, name and distance, and a button to race or
/// watch the player's ghost. The own row has no ghost button.
/// </summary>
public class DailyChallengeTableViewCell : EnhancedScrollerCellView
{
    [SerializeField] private Text textRank = null;
    [SerializeField] private Text textName = null;
    [SerializeField] private Text textScore = null;
    [SerializeField] private GameObject buttonDownloadGhost = null;

    private DailyChallengeTableViewHandler owner;
    private DailyChallengeCellData data;

    public void SetData(DailyChallengeTableViewHandler owner, DailyChallengeCellData data)
    {
        this.owner = owner;
        this.data = data;

        if (textRank != null)
            textRank.text = data.Rank.ToString();
        if (textName != null)
            textName.text = data.Name;
        if (textScore != null)
            textScore.text = Mathf.FloorToInt(data.Score) + "m";
        if (buttonDownloadGhost != null)
            buttonDownloadGhost.SetActive(data.UserId != GameController.PlayerData.SpilUserId);
    }

    public void OnDownloadGhostButtonClick()
    {
        if (owner != null && data != null)
            owner.OnCellClicked(data);
    }
}
