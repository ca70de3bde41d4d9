using System;

/// <summary>
/// One row of a leaderboard: the rank, name and score (a time for levels), and whether it is the
/// player's own row.
/// </summary>
[Serializable]
public class ScoreRankResponse
{
	public int Rank;
	public string Name;
	public float Score;
	public bool IsUser;
}
