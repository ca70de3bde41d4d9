using System;

/// <summary>
/// Asks for the multiplayer matches of a player.
/// </summary>
[Serializable]
public class ListMatchesRequest : BaseRequest
{
	public string PlayerId;
	public string FacebookId;
	public string AppVersion;
}
