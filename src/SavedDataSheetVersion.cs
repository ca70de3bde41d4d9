using System;

/// <summary>
/// The version file shipped beside the initial data sheet.
/// </summary>
[Serializable]
public class SavedDataSheetVersion
{
    public int SavedVersion;
}
