/*
 * Fills an EnhancedScroller with one cell per track piece the level editor can offer. OnEnable
 * registers this handler with TrackManager and as the scroller's delegate, then starts a
 * coroutine. After one frame the coroutine loads every Piece under "Track Data/Pieces" and skips
 * null entries. Outside the editor it drops locked pieces, and it also drops pieces with no data
 * sheet entry. Each remaining piece is wrapped in TrackPieceViewData, with the sheet amount as its
 * cap. The scroller then reads the count, a fixed cell size and recycled cells through the
 * delegate methods, and each cell gets its data and the view controller.
 */
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public sealed class LevelEditorTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate {
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private LevelEditorViewController viewController = null;
    [SerializeField]
    private LevelEditorTableViewCell cellPrefab = null;
    [SerializeField]
    [Range(0f, 500f)]
    private float cellViewSize = 240f;

    /// <summary>
    /// Replaced by a new list on every reload; the scroller's indices refer to this list, not to
    /// the loaded piece array.
    /// </summary>
    private List<TrackPieceViewData> cellData = new List<TrackPieceViewData>();



    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    private void OnEnable() {
        TrackManager.Instance.LevelEditorTableViewHandler = this;
        this.enhancedScroller.Delegate = this;
        this.StartCoroutine(this.ReloadDelayed());
    }

    private IEnumerator ReloadDelayed() {
        // Defers loading by one frame after the component is enabled.
        yield return null;

        List<Piece> allPieces = new List<Piece>(TRResources.LoadAll<Piece>("Track Data/Pieces"));
        this.cellData = new List<TrackPieceViewData>();
        for (int i = 0; i < allPieces.Count; i++) {
            Piece piece = allPieces[i];

            if (piece == null) {
                continue;
            }

            // Locked pieces are removed only in player builds. RemoveAt shifts the list left, so
            // i-- makes the loop revisit index i, which now holds the next piece.
            if (!Application.isEditor && !this.DataSheet.TrackPieces.IsPieceUnlocked(piece.name)) {
                allPieces.RemoveAt(i--);
                continue;
            }

            DataTrackPiece dataTrackPiece = this.DataSheet.TrackPieces.GetById(piece.name);

            // Pieces without a data sheet entry get no cell, so the cell count can be lower than
            // the number of loaded pieces.
            if (dataTrackPiece != null) {
                int maxAmount = (int)dataTrackPiece.amount;
                this.cellData.Add(new TrackPieceViewData(piece, maxAmount));
            }
        }

        this.enhancedScroller.ReloadData(0f);
    }

    public int GetNumberOfCells(EnhancedScroller scroller) {
        return this.cellData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return this.cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        LevelEditorTableViewCell cellView = scroller.GetCellView(this.cellPrefab) as LevelEditorTableViewCell;

        cellView.UpdateCellVisuals(this.cellData[dataIndex]);
        cellView.ViewController = viewController;

        return cellView;
    }
}

/// <summary>
/// Copies a piece's id, display name and icon at construction, and keeps the cap and the piece
/// itself for the cell to use.
/// </summary>
public class TrackPieceViewData {
    public string id;
    public Sprite icon;
    public string name;
    public int maxAmount;
    public Piece pieceRef;

    public TrackPieceViewData(Piece piece, int maxAmount) {
        this.id = piece.name;
        this.name = piece.UIName;
        this.icon = piece.Icon;
        this.maxAmount = maxAmount;
        this.pieceRef = piece;
    }
}
