using System;

/// <summary>
/// A bought pack and when it was bought (DateTime ticks).
/// </summary>
[Serializable]
public class PlayerPackData
{
    public int identifier;
    public long timestamp;

    public PlayerPackData()
    {
    }

    public PlayerPackData(int identifier, long timestamp)
    {
        this.identifier = identifier;
        this.timestamp = timestamp;
    }
}
