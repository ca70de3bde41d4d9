using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One piece in the level editor's piece list: its icon, name and how many more can be placed.
/// Tapping it asks the editor screen to place the piece.
/// </summary>
public class LevelEditorTableViewCell : EnhancedScrollerCellView
{
    [SerializeField] private Image imageIcon;
    [SerializeField] private Text textName;
    [SerializeField] private Text textAmountLeft;

    private TrackPieceViewData cachedData;

    public LevelEditorViewController ViewController { get; set; }

    public void UpdateCellVisuals(TrackPieceViewData data)
    {
        cachedData = data;

        if (imageIcon != null)
            imageIcon.sprite = data.icon;
        if (textName != null)
            textName.text = data.name;
        if (textAmountLeft != null)
        {
            int used = TrackManager.Instance != null ? TrackManager.Instance.GetBuildingBlockUsedAmount(data.id) : 0;
            textAmountLeft.text = Mathf.Max(0, data.maxAmount - used).ToString();
        }
    }

    public void OnCellClicked()
    {
        if (ViewController != null && cachedData != null)
        {
            ViewController.OnPieceCellClicked(cachedData);
            UpdateCellVisuals(cachedData);
        }
    }
}
