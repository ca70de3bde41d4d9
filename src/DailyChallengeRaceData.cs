using System;

/// <summary>
/// A daily challenge race: the world it is set in and the endless track pieces, in order.
/// </summary>
[Serializable]
public class DailyChallengeRaceData
{
	public int WorldNumber;
	public string[] RandomizedEndlesTrack;
}
