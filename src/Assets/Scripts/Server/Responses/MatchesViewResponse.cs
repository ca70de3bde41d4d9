using System;
using System.Collections.Generic;

namespace Assets.Scripts.Server.Responses
{
	/// <summary>
	/// The player's multiplayer matches.
	/// </summary>
	[Serializable]
	public class MatchesViewResponse
	{
		public List<MatchViewResponse> Views = new List<MatchViewResponse>();
	}
}
