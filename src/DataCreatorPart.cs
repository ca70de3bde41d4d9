using System;

/// <summary>
/// A part of the level creator, the row type of DataCreatorPartModel.
/// </summary>
[Serializable]
public class DataCreatorPart
{
}
