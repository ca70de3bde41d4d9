/*
 * Filters the data sheet's daily challenge reward rows down to the current league and serves them
 * to an EnhancedScroller as rows of one fixed height. ReloadData must run before the scroller asks
 * for cells, because the delegate methods read the list that it fills.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// The prize table of the current league: one row per rank range of the data sheet, with its
/// reward.
/// </summary>
public sealed class DailyChallengeRewardTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField]
    private DailyChallengeRewardTableViewCell cellPrefab = null;
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private float cellViewSize = 100f;

    private List<DataDailyChallengeReward> rows = new List<DataDailyChallengeReward>();

    public void ReloadData()
    {
        DailyChallengeLeague league = Singleton<DailyChallengeController>.Instance.League;
        string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);

        // The list is rebuilt on every reload, so a league change leaves no stale rows. Null rows
        // and rows of other leagues are skipped, and the sheet's order is kept.
        rows.Clear();
        List<DataDailyChallengeReward> collection = GameController.DataSheet.DailyChallengeRewards.collection;
        for (int i = 0; i < collection.Count; i++)
        {
            if (collection[i] != null && collection[i].league == leagueString)
                rows.Add(collection[i]);
        }

        // The delegate is set before the reload so that the scroller takes its cell count and
        // cells from this handler; 0f reloads at the start of the list.
        enhancedScroller.Delegate = this;
        enhancedScroller.ReloadData(0f);
    }

    #region IEnhancedScrollerDelegate methods

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return rows.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        DailyChallengeRewardTableViewCell cellView = scroller.GetCellView(cellPrefab) as DailyChallengeRewardTableViewCell;
        DataDailyChallengeReward row = rows[dataIndex];
        // The rank bounds are passed on unchanged, so the cell's own formatting turns a -1 bound
        // into an open range such as "51+" or into a single rank.
        cellView.SetData(row.minimumRank, row.maximumRank, GameController.DataSheet.DailyChallengeRewards.GetRewardObjectBasedOnGender(row));
        return cellView;
    }

    #endregion
}
