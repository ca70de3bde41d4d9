using System;

/// <summary>
/// A part of the level creator.
/// </summary>
[Serializable]
public class DataCreatorPart
{
    public string identifier;
}
