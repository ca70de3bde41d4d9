using System;
using System.Collections.Generic;

/// <summary>
/// Today's races, one per league (index = DailyChallengeLeague), and the random ids of the tracks.
/// </summary>
[Serializable]
public class DailyChallengeDownloadRaceResponse
{
	public int[] RandomId;
	public List<DailyChallengeRaceData> RaceData = new List<DailyChallengeRaceData>();
}
