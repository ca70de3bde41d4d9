/*
 * Lists every achievement in the data sheet as mission rows in an EnhancedScroller. Each enable
 * loads achievements through AchievementUtil. When that callback runs and the component is still
 * active and enabled, a coroutine waits a frame, points the list at the sheet's achievements,
 * becomes the scroller's delegate and rebuilds from the top.
 */
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public sealed class MissionsTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate {
    [SerializeField]
    private MissionsTableViewCell cellPrefab = null;
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private float cellViewSize = 100f;

    private List<DataAchievement> missionsData = new List<DataAchievement>();


    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    private void OnEnable() {
        AchievementUtil.LoadAchievements(false, (bool success) => {
            // The callback can arrive after the object was disabled, and a coroutine cannot start
            // on an inactive object, hence the guard. The reload runs whatever the success value.
            if (this.gameObject != null && this.gameObject.activeSelf && this.enabled) {
                this.StartCoroutine(this.ReloadDataRoutine());
            }
        });
    }

    private IEnumerator ReloadDataRoutine() {
        yield return null;

        // Takes the sheet's own list rather than a copy, so rows follow the sheet's order.
        this.missionsData = DataSheet.Achievements.data;

        this.enhancedScroller.Delegate = this;
        this.enhancedScroller.ReloadData(0f);
        this.enhancedScroller.JumpToDataIndex(0);
    }

    #region IEnhancedScrollerDelegate methods

    public int GetNumberOfCells(EnhancedScroller scroller) {
        return this.missionsData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return this.cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        MissionsTableViewCell cellView = scroller.GetCellView(this.cellPrefab) as MissionsTableViewCell;

        cellView.SetData(this.missionsData[dataIndex], dataIndex);

        return cellView;
    }

    #endregion
}
