using System;

/// <summary>
/// A score for a leaderboard.
/// </summary>
[Serializable]
public class SubmitScoreRequest : BaseRequest
{
	public string leaderboardIdentifier;
	public int score;
}
