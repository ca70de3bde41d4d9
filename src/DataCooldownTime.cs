using System;

/// <summary>
/// A named cooldown length in seconds.
/// </summary>
[Serializable]
public class DataCooldownTime
{
    public string identifier;
    public int timeInSeconds;
}
