/*
 * World entry copied from a raw sheet row: its id, its name and whether it is available.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataWorld
{
    public ObscuredInt id;
    public ObscuredString worldName;
    public ObscuredBool isAvailable;

    public DataWorld(RawDataSheet.RawDataWorld data)
    {
        id = data.id;
        worldName = data.worldName;
        isAvailable = data.isAvailable;
    }
}
