using System;

/// <summary>
/// A level made in the level creator, as JSON, with its creator.
/// </summary>
[Serializable]
public class UploadLevelRequest : BaseRequest
{
	public string LevelData;
	public string CreatorId;
	public string AppVersion;
}
