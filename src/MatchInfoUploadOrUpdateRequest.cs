using System;

/// <summary>
/// A match's state with both players flattened, for creating or updating it on the server.
/// </summary>
[Serializable]
public class MatchInfoUploadOrUpdateRequest : BaseRequest
{
	public string MatchId;
	public string AppVersion;
	public bool SearchingForPlayer;

	public string P1_Id;
	public string P1_Name;
	public string P1_FacebookId;
	public float P1_Distance;
	public bool P1_IsReady;
	public string P1_CharId;
	public string P1_RideId;
	public int P1_Wins;
	public int P1_Losses;

	public string P2_Id;
	public string P2_Name;
	public string P2_FacebookId;
	public float P2_Distance;
	public bool P2_IsReady;
	public string P2_CharId;
	public string P2_RideId;
	public int P2_Wins;
	public int P2_Losses;
}
