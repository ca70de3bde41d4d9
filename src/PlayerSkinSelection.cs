using System;

/// <summary>
/// The selected skin: the identifier of a character or ride.
/// </summary>
[Serializable]
public class PlayerSkinSelection
{
    public string identifier;
}
