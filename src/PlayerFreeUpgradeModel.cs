using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using StringExt;

/// <summary>
/// Daily free stat upgrades: one random eligible stat is offered at a time, for at most
/// C_FreeUpgradesPerDay per day.
/// </summary>
[Serializable]
public class PlayerFreeUpgradeModel
{

    [Serializable]
    public class FreeUpgradeData
    {
        public string identifier;
        public int statNumber;

        public FreeUpgradeData()
        {

        }

        public FreeUpgradeData(string identifier, int statNumber)
        {
            this.identifier = identifier;
            this.statNumber = statNumber;
        }
    }

    //We can now get free stat upgrades, but beyond level 5 it becomes rather insane. Lets limit it to that level
    //for the rest of the upgrades.
    private const int C_LowestLevelFree = 3;
    private const int C_HighestLevelFree = 5;
    private const int C_FreeUpgradesPerDay = 5;

    //This data is shared between clients, because we want to know the tutorial upgrade, so players can't exploit it.
    public FreeUpgradeData currentFreeUpgrade = null;
    /// <summary>
    /// This counts picks, not uses: each random selection takes one, even if replaced before use.
    /// </summary>
    public ObscuredInt FreeUpgradesLeftToday = C_FreeUpgradesPerDay;
    public List<string> givenUpgradesToday = new List<string>();
    public DateTime freeUpgradeResetTimeStamp = new DateTime();

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    //----_----_---_---_-----_----_----_
    // Functions
    //----_----_---_---_-----_----_----_

    public bool IsCurrentFreeStatUpgrade(string identifier, int statNumber)
    {
        //Return false, if we don't have on left, or the identifier specific data is invalid
        CheckResetFreeUpgrades();

        //First if we have no stat assigned as "free", let's assign
        if(currentFreeUpgrade == null || string.IsNullOrEmpty(currentFreeUpgrade.identifier))
        {
            // Selecting takes one from today's allowance immediately.
            currentFreeUpgrade = SelectRandomFreeUpgrade();

            //It can be null, if our player has no data too (unlocked free rides or chars)
            if(currentFreeUpgrade == null)
            {
                return false;
            }
        }

        //There is a free stat, but it's not this stat
        if(currentFreeUpgrade.identifier != identifier || currentFreeUpgrade.statNumber != statNumber)
        {
            return false;
        }
        
        //It is a free stat, but optimise it for the current level. (in case an upgrade is given before character or ride has been
        //upgraded a little bit, so it would jump from level 0 to 1 or 2 for instace.
        if(!MeetsStatLevelRequirements(currentFreeUpgrade.identifier, currentFreeUpgrade.statNumber))
        {
            // Replacing marks this item as given today and spends another allowance on the new
            // pick.
            ReplaceCurrentFreeStat();

            //It's currently swapped to another one, return false
            return false;
        }

        return true;
    }

    public void CheckResetFreeUpgrades()
    {
        //Reset free upgrades every day
        if (freeUpgradeResetTimeStamp < DateTime.Now)
        {
            // Compares only day of month, so e.g. the 5th of one month and the 5th of the next do
            // not trigger a reset.
            if (freeUpgradeResetTimeStamp.Day != DateTime.Now.Day)
            {
                FreeUpgradesLeftToday = C_FreeUpgradesPerDay;
                freeUpgradeResetTimeStamp = DateTime.Now;
                givenUpgradesToday.Clear();
                currentFreeUpgrade = SelectRandomFreeUpgrade();
            }
        }
    }

    private bool MeetsStatLevelRequirements(string identifier, int statNumber)
    {
        int statLevel = 0;

        //Character
        if(identifier.StartsWithFast("CH_"))
        {
            statLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(identifier, statNumber);
        }

        //Ride
        else 
        {
            statLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(identifier, statNumber);
        }

        // A stat level of 0 is treated as not owned or not upgradable.
        if(statLevel == 0)
        {
            return false;
        }

        // Only stats currently at levels 3 to 5 inclusive are eligible.
        if(statLevel < C_LowestLevelFree || statLevel > C_HighestLevelFree)
        {
            return false;
        }

        return true;
    }

    private void ReplaceCurrentFreeStat()
    {
        ConsumeFreeUpgrade();
        currentFreeUpgrade = SelectRandomFreeUpgrade();
    }

    private FreeUpgradeData SelectRandomFreeUpgrade()
    {
        //Out of upgrades
        if(FreeUpgradesLeftToday <= 0)
        {
            return null;
        }

        FreeUpgradeData assignedFreeUpgrade = GetRandomFreeUpgrade();

        //We actually have a proper random upgrade
        if(assignedFreeUpgrade != null)
        {
            FreeUpgradesLeftToday--;
        }

        return assignedFreeUpgrade;
    }

    private FreeUpgradeData GetRandomFreeUpgrade()
    {
        List<FreeUpgradeData> suitableUpgrades = new List<FreeUpgradeData>();

        //Prioritize chars
        for (int i = 0; i < PlayerData.CharacterUnlocks.playerCharacterUnlocks.Count; i++)
        {
            string identifier = PlayerData.CharacterUnlocks.playerCharacterUnlocks[i].identifier;
            // Once any stat of an item is given, that item is excluded for the rest of the day.
            if (string.IsNullOrEmpty(identifier) || givenUpgradesToday.Contains(identifier))
            {
                continue;
            }

            // Only stat numbers 1 to 3 are ever considered.
            if(MeetsStatLevelRequirements(identifier, 1))
            {
                suitableUpgrades.Add(
                    new FreeUpgradeData(identifier, 1)
                    );
            }

            if (MeetsStatLevelRequirements(identifier, 2))
            {
                suitableUpgrades.Add(
                    new FreeUpgradeData(identifier, 2)
                    );
            }

            if (MeetsStatLevelRequirements(identifier, 3))
            {
                suitableUpgrades.Add(
                    new FreeUpgradeData(identifier, 3)
                    );
            }
        }

        for (int i = 0; i < PlayerData.RideUnlocks.playerRideUnlocks.Count; i++)
        {
            string identifier = PlayerData.RideUnlocks.playerRideUnlocks[i].identifier;
            if (string.IsNullOrEmpty(identifier) || givenUpgradesToday.Contains(identifier))
            {
                continue;
            }

            if (MeetsStatLevelRequirements(identifier, 1))
            {
                suitableUpgrades.Add(
                    new FreeUpgradeData(identifier, 1)
                    );
            }

            if (MeetsStatLevelRequirements(identifier, 2))
            {
                suitableUpgrades.Add(
                    new FreeUpgradeData(identifier, 2)
                    );
            }

            if (MeetsStatLevelRequirements(identifier, 3))
            {
                suitableUpgrades.Add(
                    new FreeUpgradeData(identifier, 3)
                    );
            }
        }

        //Out of upgrades to give
        if (suitableUpgrades.Count == 0)
        {
            return null;
        }

        // Range with int arguments excludes the maximum, so the index is always valid.
        int randomIndex = UnityEngine.Random.Range(0, suitableUpgrades.Count);
        return suitableUpgrades[randomIndex];
    }

    public bool ConsumeFreeUpgrade()
    {
        if(currentFreeUpgrade == null)
        {
            return false;
        }

        givenUpgradesToday.Add(currentFreeUpgrade.identifier);
        currentFreeUpgrade = null;

        return true;
    }

    /// <summary>
    /// Local free-upgrade state always wins; secondary is ignored.
    /// </summary>
    public static PlayerFreeUpgradeModel Merge(PlayerFreeUpgradeModel primary, PlayerFreeUpgradeModel secondary)
    {
        return primary;
    }
}
