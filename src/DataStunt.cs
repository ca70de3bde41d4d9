/*
 * Stunt entry that copies an identifier, a name and a score from a raw sheet row.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataStunt
{
    public string identifier;
    public ObscuredString nameReadabilityOnly;
    public ObscuredInt score;

    public DataStunt(RawDataSheet.RawDataStunt data)
    {
        identifier = data.identifier;
        nameReadabilityOnly = data.nameReadabilityOnly;
        score = data.score;
    }
}
