using System;

/// <summary>
/// The recorded race of a match (MatchDataObject as JSON).
/// </summary>
[Serializable]
public class UploadMatchDataRequest : BaseRequest
{
	public string MatchId;
	public string Data;
}
