using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// The daily challenge league list: loads the league's scores from the server and shows a row per
/// player. Tapping a row's ghost button hands the row to OnClickedDownloadGhostButton.
/// </summary>
public sealed class DailyChallengeTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate
{
    public Action<DailyChallengeCellData> OnClickedDownloadGhostButton;

    [SerializeField]
    private DailyChallengeTableViewCell cellPrefab = null;
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private float cellViewSize = 100f;

    private List<DailyChallengeCellData> cellData = new List<DailyChallengeCellData>();

    private DailyChallengeController DailyChallengeController
    {
        get { return Singleton<DailyChallengeController>.Instance; }
    }

    private void OnDisable()
    {
        DailyChallengeController.StopGetScoreRoutine();
    }

    /// <summary>
    /// onDone runs once the list has been reloaded, also when the server gave no list.
    /// </summary>
    public void ReloadData(Action onDone)
    {
        DailyChallengeController.GetScores(response =>
        {
            cellData.Clear();
            if (response != null && response.scores != null)
            {
                for (int i = 0; i < response.scores.Count; i++)
                {
                    if (response.scores[i] != null)
                        cellData.Add(new DailyChallengeCellData(response.scores[i]));
                }
            }

            enhancedScroller.Delegate = this;
            enhancedScroller.ReloadData(0f);

            if (onDone != null)
                onDone();
        });
    }

    public void OnCellClicked(DailyChallengeCellData data)
    {
        if (OnClickedDownloadGhostButton != null)
            OnClickedDownloadGhostButton(data);
    }

    #region IEnhancedScrollerDelegate methods

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return cellData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        DailyChallengeTableViewCell cellView = scroller.GetCellView(cellPrefab) as DailyChallengeTableViewCell;
        cellView.SetData(this, cellData[dataIndex]);
        return cellView;
    }

    #endregion
}
