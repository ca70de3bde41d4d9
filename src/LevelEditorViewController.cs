using TSGUI;
using UnityEngine;

/// <summary>
/// The level editor's screen: places the piece picked in the piece list at the middle of the
/// editor camera's view, saves, and tests the track.
/// </summary>
public class LevelEditorViewController : TSViewController
{
    private TrackManager TrackManager { get { return TrackManager.Instance; } }
    private LevelManager LevelManager { get { return LevelManager.Instance; } }
    private bool IsNavigating { get { return NavigationController == null || NavigationController.IsInTransition; } }

    /// <summary>
    /// A piece is placed only while fewer than the sheet's amount of it, and fewer than the
    /// level's maximum of pieces, are in the track.
    /// </summary>
    public void OnPieceCellClicked(TrackPieceViewData data)
    {
        if (data == null || data.pieceRef == null || IsNavigating)
            return;

        if (TrackManager.GetBuildingBlockUsedAmount(data.id) >= data.maxAmount
            || TrackManager.GetTotalBlocksUsed() >= (int)GameController.DataSheet.UCLevelBounds.maxPieces)
            return;

        Vector3 position = LevelEditorCamera.Instance.transform.position;
        position.z = TrackManager.trackContainers[0].transform.position.z;
        TrackManager.SpawnPieceAt(data.pieceRef, position);
    }

    public void OnSaveButtonClick()
    {
        TrackManager.Save();
    }

    public void OnTestButtonClick()
    {
        if (IsNavigating)
            return;

        Piece.Selected = null;
        TrackManager.Save();
        NavigationController.PopViewController();
        LevelManager.StartGame();
    }
}
