using System;
using System.Collections.Generic;

/// <summary>
/// Today's daily challenge: its day, the server clock (UTC ticks) and yesterday's top players.
/// </summary>
[Serializable]
public class DailyChallengeInfoResponse
{
	public string DayIdentifier;
	public long CurrentDateTimeUTCNow;
	public List<TopPlayerData> YesterdayTop3Players = new List<TopPlayerData>();
}
