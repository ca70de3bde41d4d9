using System;

/// <summary>
/// An owned character.
/// </summary>
[Serializable]
public class PlayerCharacterUnlock : PlayerSelectableUnlock
{
}
