using StringExt;

/// <summary>
/// Tells the kind of a data sheet identifier from its prefix: characters start with "CH_", rides
/// with "RI_" (the prefixes DataReward sorts prizes by).
/// </summary>
public static class IdentifierUtil
{
    public static bool IsCharacterId(string identifier)
    {
        return identifier.StartsWithFast("CH_");
    }

    public static bool IsRideId(string identifier)
    {
        return identifier.StartsWithFast("RI_");
    }
}
