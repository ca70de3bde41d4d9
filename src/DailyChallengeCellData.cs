/// <summary>
/// One row of the daily challenge league list: the player, the distance they scored, the ante
/// they raced for and the stat levels of their character (balance, boost, special) and ride
/// (acceleration, speed, strength). A StatBalance of 0 means no stats are known.
/// </summary>
public class DailyChallengeCellData
{
    public int Rank;
    public string UserId;
    public string Name;
    public string CharacterIdentifier;
    public string RideIdentifier;
    public float Score;
    public bool IsFacebookUser;
    public int AnteAmount;

    public int StatBalance;
    public int StatBoost;
    public int StatSpecial;
    public int StatAcceleration;
    public int StatSpeed;
    public int StatStrength;

    public DailyChallengeCellData(DailyChallengeScoreRanksResponse.ScoreData score)
    {
        Rank = score.Rank;
        UserId = score.UserId;
        Name = score.Name;
        CharacterIdentifier = score.CharacterId;
        RideIdentifier = score.RideId;
        Score = score.DistanceScore;
        IsFacebookUser = score.IsFacebookUser;
        AnteAmount = score.AnteAmount;
    }
}
