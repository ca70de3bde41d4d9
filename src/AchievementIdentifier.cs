/// <summary>
/// Achievement ids as plain ints, for calls that take the id rather than the enum.
/// </summary>
public static class AchievementIdentifier
{
    /// <summary>
    /// Completed by the first in-app purchase (IAPProductManager sets UR_VIP when a purchase is made).
    /// </summary>
    public const int BuyGoods = (int)UphillRushAchievement.UR_VIP;
}
