/*
 * Counts the days in the current calendar month on which the player logged in, using the
 * "dailylogin" entry of the cooldown model as the date of the last login. IsANewLoginDay advances
 * the count at most once per local calendar day and restarts it when the month changes. Merge
 * keeps whichever side's month is nearer the current one.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class PlayerDailyLoginModel
{
    public PlayerDailyLoginData dailyLoginData = new PlayerDailyLoginData();

    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    public int DailyLoginCount { get { return dailyLoginData.dailyLoginCount; } }

    public bool IsANewLoginDay()
    {
        System.DateTime prevTimeStamp = this.PlayerData.CooldownTimes.GetTimeStamp("dailylogin");

        // Local dates are compared, and a missing entry returns the earliest DateTime, so the
        // first call ever counts as a new day.
        if (System.DateTime.Now.Date <= prevTimeStamp.Date)
        {
            if (GameController.debugMessagesActive)
            {
                Debug.Log("DailyLogin: same or previous day since previous login");
            }

            return false;
        }

        this.PlayerData.CooldownTimes.SetCooldown("dailylogin", System.DateTime.Now);

        int currentMonth = System.DateTime.Now.Month;
        // A month of 0 or a different month restarts the count, so the increment below makes it 1.
        if (dailyLoginData.dailyLoginMonth == 0 || dailyLoginData.dailyLoginMonth != currentMonth)
        {
            dailyLoginData.dailyLoginMonth = System.DateTime.Now.Month;
            dailyLoginData.dailyLoginCount = 0;
        }

        dailyLoginData.dailyLoginCount++;

        // The player data is saved locally only, since false is passed.
        Singleton<GameController>.Instance.SavePlayerData(false);


        return true;
    }

    public static PlayerDailyLoginModel Merge(PlayerDailyLoginModel primary, PlayerDailyLoginModel secondary)
    {
        PlayerDailyLoginModel returnData = new PlayerDailyLoginModel();

        PlayerDailyLoginData primaryLoginData = primary.dailyLoginData;
        PlayerDailyLoginData secondaryLoginData = secondary.dailyLoginData;

        //Both are set this month, which one is our most recent one
        int currentMonth = System.DateTime.Now.Month;

        int primaryServerMonthDifference = Mathf.Abs(currentMonth - primaryLoginData.dailyLoginMonth);
        int secondaryServerMonthDifference = Mathf.Abs(currentMonth - secondaryLoginData.dailyLoginMonth);

        // Ties go to the primary; e.g. in month 3, a primary month of 2 and a secondary month of 3
        // give differences of 1 and 0, so the secondary's count is taken.
        if (primaryServerMonthDifference <= secondaryServerMonthDifference)
        {
            //Use primary, that's our local client data
            returnData.dailyLoginData.dailyLoginMonth = primaryLoginData.dailyLoginMonth;
            returnData.dailyLoginData.dailyLoginCount = primaryLoginData.dailyLoginCount;
        }
        else
        {
            //Server based data is more recent than client based data
            returnData.dailyLoginData.dailyLoginMonth = secondaryLoginData.dailyLoginMonth;
            returnData.dailyLoginData.dailyLoginCount = secondaryLoginData.dailyLoginCount;
        }

        return returnData;
    }
}
