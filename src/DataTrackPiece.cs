/*
 * Track piece entry copied from a raw sheet row: identifier, whether it is unlocked at start,
 * whether it is unlockable, and an amount.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataTrackPiece
{
    public ObscuredString identifier;
    public ObscuredBool unlockedAtStart;
    public ObscuredBool unlockable;
    public ObscuredInt amount;

    public DataTrackPiece(RawDataSheet.RawDataTrackPiece data)
    {
        identifier = data.identifier;
        unlockedAtStart = data.unlockedAtStart;
        unlockable = data.unlockable;
        amount = data.amount;
    }
}
