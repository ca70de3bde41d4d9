/*
 * Base record shared by selectable characters and rides, holding costs, three starting stats and
 * unlock data. Its path and translation methods return null unless a subclass overrides them, as
 * DataRide does.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataSelectable
{
    public ObscuredInt id;
    public ObscuredString identifier;
    public string name;
    public string translationKey;
    public ObscuredInt startingStatOne;
    public ObscuredInt startingStatTwo;
    public ObscuredInt startingStatThree;
    public ObscuredInt diamondCost;
    public ObscuredInt goldCost;
    public ObscuredInt goldUnlockLevel;
    public bool available;
    public ObscuredString iap;
    /// <summary>
    /// Set to -1 when a ride has no pack, as DataRide's sheet constructor does.
    /// </summary>
    public int cellPackIndex;
    public bool excludeReward;
    public bool highlightEffect;

	public DataSelectable()
	{
	}

    public DataSelectable(int cellPackIndex)
	{
        identifier = "pack" + cellPackIndex.ToString();
        this.cellPackIndex = cellPackIndex;
	}

    public virtual string GetTranslationKey()
    {
        return null;
    }

    public virtual string GetLargeImagePath()
    {
        return null;
    }

    public virtual string GetSmallImagePath()
    {
        return null;
    }
}
