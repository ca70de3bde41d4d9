using System;

/// <summary>
/// The rival found by matchmaking and its ghost (SerializedGhostData as JSON).
/// </summary>
[Serializable]
public class DailyChallengeMatchResponse
{
	public string UserId;
	public string PlayerName;
	public string CharacterId;
	public string RideId;
	public float Distance;
	public bool isFacebookUser;
	public int AnteAmount;
	public string JSONGhostData;
}
