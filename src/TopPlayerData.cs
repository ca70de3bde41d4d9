using System;

/// <summary>
/// One of yesterday's best players of a league; playerLevel is -1 when unknown.
/// </summary>
[Serializable]
public class TopPlayerData
{
	public string leagueName;
	public int rank;
	public string name;
	public int playerLevel = -1;
}
