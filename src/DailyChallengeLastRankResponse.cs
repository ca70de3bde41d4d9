using System;
using System.Collections.Generic;

/// <summary>
/// The ranks the player reached in the last finished daily challenge, one per league.
/// </summary>
[Serializable]
public class DailyChallengeLastRankResponse
{
	[Serializable]
	public class LastRankData
	{
		public int rank;
		public string league;
	}

	public List<LastRankData> lastRankDataList = new List<LastRankData>();
}
