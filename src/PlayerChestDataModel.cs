/*
 * Counts, per game version, how many Bronze, Silver and Gold chests were opened through ads. The
 * counts live in three plain int fields that IncrementChestOpenedThisVersionViaAd raises,
 * GetTimesOpenedThisVersionViaAd reads and ResetTimesChestsOpenedThisGameversionViaAd zeroes
 * together. A nested serializable record pairs a level index with a chest type.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class PlayerChestDataModel
{
    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    [Serializable]
    public class PlayerChestAwardedData
    {
        public ObscuredInt levelIndex;
        public ObscuredInt chestType;

        public PlayerChestAwardedData()
        {

        }

        public PlayerChestAwardedData(ObscuredInt levelIndex, ChestType chestType)
        {
            this.levelIndex = levelIndex;
            // The enum is stored as its int value, so chestType holds the number rather than the
            // ChestType itself.
            this.chestType = ((int)chestType);
        }
    }

    /// <summary>
    /// There is one counter per chest type, and the switch statements below are the only mapping
    /// from ChestType to these fields.
    /// </summary>
    public int timesOpenedBronzeViaAdThisGameversion;
    public int timesOpenedSilverViaAdThisGameversion;
    public int timesOpenedGoldViaAdThisGameversion;

    public PlayerChestDataModel()
    {

    }

    public static PlayerChestDataModel Merge(PlayerChestDataModel primary, PlayerChestDataModel secondary)
    {
        PlayerChestDataModel returnData = new PlayerChestDataModel();

        return returnData;
    }

    //----_----_---_---_-----_----_----_
    // Chest Functionality
    //----_----_---_---_-----_----_----_

    public void IncrementChestOpenedThisVersionViaAd(ChestType chestType)
    {
        // Chest types other than Bronze, Silver and Gold match no case and leave every counter
        // unchanged.
        switch(chestType)
        {
            case ChestType.Bronze:
                timesOpenedBronzeViaAdThisGameversion++;
                break;

            case ChestType.Silver:
                timesOpenedSilverViaAdThisGameversion++;
                break;

            case ChestType.Gold:
                timesOpenedGoldViaAdThisGameversion++;
                break;
        }
    }

    public int GetTimesOpenedThisVersionViaAd(ChestType chestType)
    {
        switch(chestType)
        {
            case ChestType.Bronze:
                return timesOpenedBronzeViaAdThisGameversion;

            case ChestType.Silver:
                return timesOpenedSilverViaAdThisGameversion;

            case ChestType.Gold:
                return timesOpenedGoldViaAdThisGameversion;
        }

        // A return of -1 marks a chest type that has no counter, which sets it apart from a real
        // count, since the counters start at 0.
        return -1;
    }

    public void ResetTimesChestsOpenedThisGameversionViaAd()
    {
        timesOpenedBronzeViaAdThisGameversion = 0;
        timesOpenedSilverViaAdThisGameversion = 0;
        timesOpenedGoldViaAdThisGameversion = 0;
    }
}
