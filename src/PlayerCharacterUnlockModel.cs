/*
 * Supplies the generic unlock model with its character list and a data lookup in
 * DataSheet.Characters. Each public method forwards to a base method, which does the checks, the
 * payment and the wallet events.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The characters the player owns and the stat upgrades bought for them.
/// </summary>
[Serializable]
public class PlayerCharacterUnlockModel : PlayerSelectableUnlockModel<PlayerCharacterUnlock>
{
    /// <summary>
    /// Unlocks returns this list, so base methods add to and read this serialized list directly.
    /// </summary>
    public List<PlayerCharacterUnlock> playerCharacterUnlocks = new List<PlayerCharacterUnlock>();

    protected override List<PlayerCharacterUnlock> Unlocks { get { return playerCharacterUnlocks; } }

    protected override DataSelectable GetData(string identifier)
    {
        // A null result marks the identifier as unknown: base unlocks and purchases refuse it, and
        // its stat level is 0.
        return DataSheet.Characters.GetCharacterByIdentifier(identifier);
    }

    public PlayerCharacterUnlock GetCharacterById(string identifier)
    {
        return GetUnlockById(identifier);
    }

    public bool UnlockCharacter(string identifier, string reason, string location)
    {
        return Unlock(identifier, reason, location);
    }

    public void UnlockAllCharacters(string reason, string location)
    {
        List<DataCharacter> characters = DataSheet.Characters.AvailableCharacters;
        for (int i = 0; i < characters.Count; i++)
        {
            // Unlock skips owned and unknown characters, so repeating this adds no duplicates.
            Unlock(characters[i].identifier, reason, location);
        }
    }

    public bool PurchaseCharacter(string identifier, bool withGold, string reason, string location)
    {
        return Purchase(identifier, withGold, reason, location);
    }

    public bool PurchaseCharacterCustomAmount(string identifier, int amount, bool withGold, string reason, string location)
    {
        // Charges amount instead of the sheet price, but still refuses owned or unknown
        // characters.
        return PurchaseCustomAmount(identifier, amount, withGold, reason, location);
    }

    public static PlayerCharacterUnlockModel Merge(PlayerCharacterUnlockModel primary, PlayerCharacterUnlockModel secondary)
    {
        return Merge<PlayerCharacterUnlockModel>(primary, secondary);
    }
}
