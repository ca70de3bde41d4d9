using System;
using System.Collections.Generic;

namespace Assets.Scripts.Server.Responses
{
	/// <summary>
	/// A multiplayer match as listed by the server.
	/// </summary>
	[Serializable]
	public class MatchViewResponse
	{
		public string MatchId;
		public List<MultiplayerPlayer> Players = new List<MultiplayerPlayer>();
	}
}
