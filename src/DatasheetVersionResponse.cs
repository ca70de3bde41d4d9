using System;

/// <summary>
/// The version and identifier of the data sheet the server holds for an app version and region.
/// </summary>
[Serializable]
public class DatasheetVersionResponse
{
	public int DatasheetVersion;
	public string DatasheetIdentifier;
}
