using System;

/// <summary>
/// Limits for levels made in the level creator.
/// </summary>
[Serializable]
public class DataUCLevelBounds
{
    public int maxPieces;
}
