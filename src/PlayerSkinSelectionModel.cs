using System;

/// <summary>
/// The character or ride the player has selected.
/// </summary>
[Serializable]
public class PlayerSkinSelectionModel
{
    public PlayerSkinSelection mainSelectedSkin = new PlayerSkinSelection();

    public void SelectSkin(string identifier)
    {
        if (mainSelectedSkin == null)
        {
            mainSelectedSkin = new PlayerSkinSelection();
        }
        mainSelectedSkin.identifier = identifier;
    }

    /// <summary>
    /// The sex of the selected character; Male when it is not a known character.
    /// </summary>
    public Sex GetSelectedGender()
    {
        if (mainSelectedSkin == null || GameController.DataSheet == null)
        {
            return Sex.Male;
        }
        DataCharacter character = GameController.DataSheet.Characters.GetCharacterByIdentifier(mainSelectedSkin.identifier);
        return character == null ? Sex.Male : character.sex;
    }

    /// <summary>
    /// Primary's selection, unless it has none.
    /// </summary>
    public static PlayerSkinSelectionModel Merge(PlayerSkinSelectionModel primary, PlayerSkinSelectionModel secondary)
    {
        PlayerSkinSelectionModel returnData = new PlayerSkinSelectionModel();
        bool primaryHasSelection = primary.mainSelectedSkin != null && !string.IsNullOrEmpty(primary.mainSelectedSkin.identifier);
        PlayerSkinSelectionModel source = primaryHasSelection ? primary : secondary;
        if (source.mainSelectedSkin != null)
        {
            returnData.SelectSkin(source.mainSelectedSkin.identifier);
        }
        return returnData;
    }
}
