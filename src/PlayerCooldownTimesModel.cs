/*
 * Records, per string identifier, the moment a cooldown started as DateTime ticks, and answers
 * whether it is still running by adding a duration looked up in the data sheet under the same
 * identifier. Lookups go through GetById, which scans the serialized list once per identifier and
 * then serves that entry from a private dictionary. SetCooldown updates the found record or
 * appends a new one. Merge combines two models by identifier and keeps the later timestamp.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class PlayerCooldownTimesModel
{
    public List<PlayerCooldownTime> cooldownTimes = new List<PlayerCooldownTime>();

    /// <summary>
    /// GetById fills this lazily and adds an identifier only once a matching list entry is found,
    /// so an identifier with no entry is rescanned on every call.
    /// </summary>
    private Dictionary<string, PlayerCooldownTime> cachedCooldowntimesDictionary = new Dictionary<string, PlayerCooldownTime>();

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    private PlayerCooldownTime GetById(string identifier)
    {
        //Optimalization: dictionary
        PlayerCooldownTime returnTime = null;

        if (cachedCooldowntimesDictionary.TryGetValue(identifier, out returnTime) == false)
        {
            for (int i = 0; i < cooldownTimes.Count; i++)
            {
                // Null slots in the list are skipped rather than dereferenced.
                if (cooldownTimes[i] == null)
                {
                    continue;
                }

                if (cooldownTimes[i].identifier == identifier)
                {
                    returnTime = cooldownTimes[i];
                    cachedCooldowntimesDictionary.Add(identifier, cooldownTimes[i]);
                    break;
                }
            }
        }

        return returnTime;
    }

    public bool IsOnCooldown(string identifier)
    {
        PlayerCooldownTime cooldownTime = GetById(identifier);
        if (cooldownTime != null)
        {
            TimeSpan resetTimeSpan = DataSheet.CooldownTimes.GetTimeById(identifier);

            // The stored ticks are compared with DateTime.UtcNow, e.g. a cooldown set through
            // SetCooldownUtcNow at 12:00 with a 30-minute sheet time reports true until 12:30 UTC.
            DateTime storedDate = new DateTime(cooldownTime.timestamp);
            if (DateTime.UtcNow < (storedDate + resetTimeSpan))
            {
                return true;
            }
        }

        return false;
    }

    public int GetTimeLeftInSecondsOnCooldown(string identifier)
    {
        PlayerCooldownTime cooldownTime = GetById(identifier);

        if (cooldownTime != null)
        {
            TimeSpan resetTimeSpan = DataSheet.CooldownTimes.GetTimeById(identifier);

            DateTime storedDate = new DateTime(cooldownTime.timestamp);

            DateTime endDateTime = storedDate + resetTimeSpan;

            var remainingTime = endDateTime - DateTime.UtcNow;

            // The result is not clamped, so after expiry it goes negative, e.g. 30 seconds past
            // the end gives -30, and the cast drops the fractional second toward zero.
            return (int)remainingTime.TotalSeconds;
        }

        return 0;
    }

    public DateTime GetTimeStamp(string identifier)
    {
        PlayerCooldownTime cooldownTime = GetById(identifier);

        if(cooldownTime != null)
        {
            return new DateTime(cooldownTime.timestamp);
        }

        // A missing identifier yields default(DateTime), the earliest representable date, so
        // comparisons treat it as long past.
        return new DateTime();
    }

    public void SetCooldownUtcNow(string identifier)
    {
        SetCooldown(identifier, DateTime.UtcNow);
    }

    public void SetCooldown(string identifier, DateTime timestamp)
    {
        bool foundWithinList = false;

        //See if we already have it
        PlayerCooldownTime time = GetById(identifier);
        // The record is updated in place, and the cached dictionary entry sees the change because
        // both hold the same object.
        if (time != null)
        {
            time.timestamp = timestamp.Ticks;
            foundWithinList = true;
        }

        //Else simply create a new one
        if (foundWithinList == false)
        {
            cooldownTimes.Add(
                new PlayerCooldownTime()
                {
                    identifier = identifier,
                    timestamp = timestamp.Ticks
                }
            );
        }
    }

    public static PlayerCooldownTimesModel Merge(PlayerCooldownTimesModel primary, PlayerCooldownTimesModel secondary)
    {
        //Keep our own
        PlayerCooldownTimesModel merged = new PlayerCooldownTimesModel();
        // The list is copied, but its entries are the same objects as the primary's.
        merged.cooldownTimes = new List<PlayerCooldownTime>(primary.cooldownTimes);

        //Merge in the other data, but make sure it doesn't clash
        for (int i = 0; i < secondary.cooldownTimes.Count; i++)
        {
            //Check whether we already have it in our list?
            int indexMerged = 0;
            for (; indexMerged < merged.cooldownTimes.Count; indexMerged++)
            {
                if (secondary.cooldownTimes[i].identifier == merged.cooldownTimes[indexMerged].identifier)
                {
                    break;
                }
            }

            //We already had this one, check which data is newer
            if (indexMerged < merged.cooldownTimes.Count)
            {
                long localStamp = merged.cooldownTimes[indexMerged].timestamp;
                long jsonStamp = secondary.cooldownTimes[i].timestamp;
                // On a shared identifier the later timestamp wins, e.g. primary 500 ticks and
                // secondary 800 gives 800, while an equal or older secondary stamp leaves the
                // primary's.
                if (jsonStamp > localStamp)
                {
                    merged.cooldownTimes[indexMerged].timestamp = jsonStamp;
                }
            }
            else
            {
                //It's a new cooldown identifier, let's add it
                merged.cooldownTimes.Add(secondary.cooldownTimes[i]);
            }
        }

        return merged;
    }
}
