using System;

/// <summary>
/// Login days counted in the month dailyLoginMonth (1 to 12; 0 before the first login).
/// </summary>
[Serializable]
public class PlayerDailyLoginData
{
    public int dailyLoginCount;
    public int dailyLoginMonth;
}
