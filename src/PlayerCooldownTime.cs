using System;

/// <summary>
/// When a cooldown was started (DateTime ticks).
/// </summary>
[Serializable]
public class PlayerCooldownTime
{
    public string identifier;
    public long timestamp;
}
