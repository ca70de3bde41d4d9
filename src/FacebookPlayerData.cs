using System;

/// <summary>
/// A Facebook friend that can be challenged.
/// </summary>
[Serializable]
public class FacebookPlayerData
{
	public string FacebookId;
	public string Name;
}
