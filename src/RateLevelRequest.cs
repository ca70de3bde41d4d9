using System;

/// <summary>
/// A thumbs up or down for a level made in the level creator.
/// </summary>
[Serializable]
public class RateLevelRequest : BaseRequest
{
	public string UCLKey;
	public bool IsRatedUp;
}
