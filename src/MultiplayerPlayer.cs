using System;

/// <summary>
/// A player of a multiplayer match.
/// </summary>
[Serializable]
public class MultiplayerPlayer : OnlinePlayer
{
	public bool IsReady;
	public int Wins;
	public int Losses;
}
