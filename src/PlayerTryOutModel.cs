using System;
using System.Collections.Generic;

/// <summary>
/// Try-outs: racing a character or ride the player does not own, once each and one at a time.
/// The selection from before the try-out comes back when it finishes.
/// </summary>
[Serializable]
public class PlayerTryOutModel
{
    public string CurrentTryingOutIdentifier;
    public string PreviousSelectedIdentifier;
    // The try-out that just ended, for the offer to buy it.
    public string LatestTryingOutIdentifier;
    public bool IsComingBackFromTryoutSession;
    public List<string> triedOutIdentifiers = new List<string>();

    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    public bool IsTryOutAvailable()
    {
        return string.IsNullOrEmpty(CurrentTryingOutIdentifier);
    }

    public bool DidTryOutId(string identifier)
    {
        return triedOutIdentifiers.Contains(identifier);
    }

    /// <summary>
    /// Starts trying out tryOutIdentifier, remembering currentSelectedIdentifier; false when a
    /// try-out runs or this one was tried before.
    /// </summary>
    public bool TryOutIdentifier(string currentSelectedIdentifier, string tryOutIdentifier)
    {
        if (string.IsNullOrEmpty(tryOutIdentifier) || !IsTryOutAvailable() || DidTryOutId(tryOutIdentifier))
        {
            return false;
        }
        PreviousSelectedIdentifier = currentSelectedIdentifier;
        CurrentTryingOutIdentifier = tryOutIdentifier;
        triedOutIdentifiers.Add(tryOutIdentifier);
        return true;
    }

    /// <summary>
    /// Ends the try-out and selects the character or ride from before it again, unless the player
    /// bought the one tried.
    /// </summary>
    public void FinishCurrentTryOut()
    {
        string tried = CurrentTryingOutIdentifier;
        LatestTryingOutIdentifier = tried;
        CurrentTryingOutIdentifier = null;
        if (string.IsNullOrEmpty(tried) || string.IsNullOrEmpty(PreviousSelectedIdentifier))
        {
            return;
        }
        bool isRide = tried.StartsWith("RI_");
        bool owned = isRide ? PlayerData.RideUnlocks.HasUnlocked(tried) : PlayerData.CharacterUnlocks.HasUnlocked(tried);
        if (!owned)
        {
            if (isRide)
            {
                PlayerData.RideSkinSelections.SelectSkin(PreviousSelectedIdentifier);
            }
            else
            {
                PlayerData.CharacterSkinSelections.SelectSkin(PreviousSelectedIdentifier);
            }
        }
        PreviousSelectedIdentifier = null;
    }

    /// <summary>
    /// Tried on either side counts as tried; the running try-out is primary's.
    /// </summary>
    public static PlayerTryOutModel Merge(PlayerTryOutModel primary, PlayerTryOutModel secondary)
    {
        PlayerTryOutModel returnData = new PlayerTryOutModel();
        returnData.CurrentTryingOutIdentifier = primary.CurrentTryingOutIdentifier;
        returnData.PreviousSelectedIdentifier = primary.PreviousSelectedIdentifier;
        returnData.LatestTryingOutIdentifier = primary.LatestTryingOutIdentifier;
        returnData.IsComingBackFromTryoutSession = primary.IsComingBackFromTryoutSession;
        returnData.triedOutIdentifiers.AddRange(primary.triedOutIdentifiers);
        for (int i = 0; i < secondary.triedOutIdentifiers.Count; i++)
        {
            if (!returnData.triedOutIdentifiers.Contains(secondary.triedOutIdentifiers[i]))
            {
                returnData.triedOutIdentifiers.Add(secondary.triedOutIdentifiers[i]);
            }
        }
        return returnData;
    }
}
