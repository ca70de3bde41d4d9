using System;

/// <summary>
/// Uploads the player data as JSON; an empty json clears the server's copy.
/// </summary>
[Serializable]
public class PlayerDataUpdateRequest : BaseRequest
{
	public string json = string.Empty;
}
