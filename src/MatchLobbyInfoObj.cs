using System;
using System.Collections.Generic;

/// <summary>
/// A multiplayer match in the lobby (also the data of its list cell): its id and its players, one
/// of whom is the player.
/// </summary>
[Serializable]
public class MatchLobbyInfoObj
{
	public string MatchId;
	public List<MultiplayerPlayer> Players = new List<MultiplayerPlayer>();
	public MatchCellType CellType;

	public MatchLobbyInfoObj()
	{
	}

	public MatchLobbyInfoObj(string matchId, List<MultiplayerPlayer> players)
	{
		MatchId = matchId;
		Players = players ?? new List<MultiplayerPlayer>();
	}

	public void GenerateNewMatchId()
	{
		MatchId = Guid.NewGuid().ToString("N");
	}

	/// <summary>
	/// The player's own entry, found by user id; null when the player is not in the match.
	/// </summary>
	public MultiplayerPlayer GetOwnPlayer()
	{
		string ownId = DataManager.PlayerData != null ? DataManager.PlayerData.DaltavikUserId : null;
		for (int i = 0; i < Players.Count; i++)
		{
			if (Players[i] != null && Players[i].PlayerId == ownId)
			{
				return Players[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The first entry that is not the given player (the player's own entry by default); null when
	/// there is none.
	/// </summary>
	public MultiplayerPlayer GetOtherPlayer(MultiplayerPlayer player = null)
	{
		MultiplayerPlayer own = player ?? GetOwnPlayer();
		for (int i = 0; i < Players.Count; i++)
		{
			if (Players[i] != null && Players[i] != own)
			{
				return Players[i];
			}
		}
		return null;
	}
}
