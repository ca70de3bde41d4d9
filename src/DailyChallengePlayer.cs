using System;

/// <summary>
/// A daily challenge racer and the ante they raced for.
/// </summary>
[Serializable]
public class DailyChallengePlayer : OnlinePlayer
{
	public int AnteAmount;
}
