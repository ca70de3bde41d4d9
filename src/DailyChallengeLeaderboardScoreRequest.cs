/// <summary>
/// Payload submitting a daily challenge leaderboard score together with the run's character, ride,
/// player level, ghost JSON, six stat values, day, ante amount and VIP flag.
/// </summary>
public class DailyChallengeLeaderboardScoreRequest : BaseRequest
{
	public string GuestUserId;

	public string LeaderboardIdentifier;

	public float Score;

	public string CharacterId;

	public string RideId;

	public int PlayerLevel;

	public string JSONGhostData;

	public int statBalance;

	public int statBoost;

	public int statSpecial;

	public int statAcceleration;

	public int statSpeed;

	public int statStrength;

	public string DayIdentifier;

	public int AnteAmount;

	public bool IsVIP;
}
