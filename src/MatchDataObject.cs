using System;

/// <summary>
/// A recorded multiplayer race: the ghost, the track pieces and the endless pool order it ran on.
/// </summary>
[Serializable]
public class MatchDataObject
{
	public string MatchId;
	public byte[] GhostByteData;
	public string[] TrackData;
	public int[] SequencePool;

	public MatchDataObject()
	{
	}

	public MatchDataObject(byte[] ghostData, string[] trackData, int[] sequencePool)
	{
		GhostByteData = ghostData;
		TrackData = trackData;
		SequencePool = sequencePool;
	}
}
