using System;
using System.Collections.Generic;

/// <summary>
/// A league's daily challenge list: the scores in the asked range and the player's own score.
/// </summary>
[Serializable]
public class DailyChallengeScoreRanksResponse
{
	[Serializable]
	public class ScoreData
	{
		public int Rank;
		public string UserId;
		public string Name;
		public string CharacterId;
		public string RideId;
		public float DistanceScore;
		public int AnteAmount;
		public bool IsFacebookUser;
	}

	public ScoreData ownScore;
	public List<ScoreData> scores = new List<ScoreData>();
}
