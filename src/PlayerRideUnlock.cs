using System;

/// <summary>
/// An owned ride.
/// </summary>
[Serializable]
public class PlayerRideUnlock : PlayerSelectableUnlock
{
}
