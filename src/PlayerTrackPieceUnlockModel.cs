/*
 * Keeps unlocked piece identifiers as a plain string list. UnlockPiece ignores empty and already
 * held identifiers and queues a permanent wallet inventory event for each one it adds.
 * UnlockAllPieces feeds it the data sheet's unlockable pieces, and Merge builds a new list as the
 * union of both sides.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The level creator pieces the player has unlocked beyond the ones free from the start.
/// </summary>
[Serializable]
public class PlayerTrackPieceUnlockModel
{
    public List<string> unlockedPieces = new List<string>();

    public bool HasUnlocked(string identifier)
    {
        return unlockedPieces.Contains(identifier);
    }

    public void UnlockPiece(string identifier, string reason, string location)
    {
        if (string.IsNullOrEmpty(identifier) || HasUnlocked(identifier))
        {
            return;
        }
        unlockedPieces.Add(identifier);
        SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier, 1, 1, SpilWalletUtil.TrackingItemType.Permanent);
    }

    public void UnlockAllPieces(string reason, string location)
    {
        // Pieces whose unlockable flag is false are skipped here.
        List<DataTrackPiece> pieces = GameController.DataSheet.TrackPieces.data;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].unlockable)
            {
                UnlockPiece(pieces[i].identifier, reason, location);
            }
        }
    }

    public static PlayerTrackPieceUnlockModel Merge(PlayerTrackPieceUnlockModel primary, PlayerTrackPieceUnlockModel secondary)
    {
        PlayerTrackPieceUnlockModel returnData = new PlayerTrackPieceUnlockModel();
        returnData.unlockedPieces.AddRange(primary.unlockedPieces);
        // Secondary's identifiers not yet present are appended after primary's: primary A, B and
        // secondary B, C give A, B, C.
        for (int i = 0; i < secondary.unlockedPieces.Count; i++)
        {
            if (!returnData.unlockedPieces.Contains(secondary.unlockedPieces[i]))
            {
                returnData.unlockedPieces.Add(secondary.unlockedPieces[i]);
            }
        }
        return returnData;
    }
}
