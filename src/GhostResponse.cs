using System;

/// <summary>
/// A stored ghost (SerializedGhostData as JSON).
/// </summary>
[Serializable]
public class GhostResponse
{
	public string JSONGhostData;
}
