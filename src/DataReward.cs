/*
 * Holds a bundle of rewards as five obscured currency counters plus a free-form otherPrizes
 * string. The bundle is built from sheet values, a prize wheel option or a list of chest rows. The
 * chest constructor adds up amounts per type, joins unowned unlocks into a comma-separated
 * otherPrizes, and pays gold for characters and rides the player already has, at a rate read from
 * the settings sheet. Readers either treat the bundle as one item (IsSingleReward,
 * GetSingleRewardAsString, GetSingleRewardType) or expand it with CreateRewardCollection, which
 * splits otherPrizes apart again. Static helpers map type strings to SingleReward kinds and to GUI
 * icon resource paths.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using StringExt;
using System.Collections.Generic;

[System.Serializable]
public class DataReward
{
    /// <summary>
    /// Amounts use ObscuredInt from the anti-cheat library, so they are not held in memory as plain
    /// ints; zero means no reward of that kind, and every reader below relies on that.
    /// </summary>
    public ObscuredInt diamondAmount;
    public ObscuredInt goldAmount;
    public ObscuredInt ticketAmount;
    public ObscuredInt xpAmount;
    public ObscuredInt scoreAmount; // only used for song stuff
    /// <summary>
    /// Holds nothing, one identifier, or several identifiers joined with ", " by the chest
    /// constructor; the readers split on commas, so an identifier containing a comma would be cut
    /// in two.
    /// </summary>
    public ObscuredString otherPrizes; // Could be a character or ride unlock, prizewheel etc.


    // Empty Constructor for parsing from Excel
    public DataReward()
    {

    }
    // Constructor when creating based on output, e.g. getting a chest reward
    public DataReward(int diamond, int gold, int ticket, int xp, int score, string other)
    {
        diamondAmount = diamond;
        goldAmount = gold;
        ticketAmount = ticket;
        xpAmount = xp;
        scoreAmount = score;
        otherPrizes = other;
    }

    // Constructor for when the player finishes a prizewheel rotation
    public DataReward(PrizeWheelOptionData option)
    {
        // Only one field is set, chosen by the option's type; the CH_, RI_ and PW_ branches and
        // the final else all store the type string whole in otherPrizes.
        if(option.type == "diamond")
        {
            diamondAmount = option.amount;
        }
        else if(option.type == "gold")
        {
            goldAmount = option.amount;
        }
        else if (option.type == "ticket")
        {
            ticketAmount = option.amount;
        }
        else if (option.type == "xp")
        {
            xpAmount = option.amount;
        }
        else if (option.type == "score")
        {
            scoreAmount = option.amount;
        }
        else if(option.type.StartsWithFast("CH_"))
        {
            otherPrizes = option.type;
        }
        else if (option.type.StartsWithFast("RI_"))
        {
            otherPrizes = option.type;
        }
        else if (option.type.StartsWithFast("PW_"))
        {
            otherPrizes = option.type;
        }
        else
        {
            otherPrizes = option.type;
        }
    }

    // Construct for when the player finishes a Chest
    public DataReward(List<DataChestRewardRow> rewards)
    {
        // Counts rows for characters or rides the player already owns; each one is paid out later
        // as gold instead of being added to otherPrizes.
        int numberOfDuplicateCharacters = 0;
        string allOtherRewards = string.Empty;
        // Currency rows of the same type add up, e.g. a diamond row of 5 and a diamond row of 10
        // give a diamondAmount of 15.
        for(int i = 0; i < rewards.Count; i++)
        {
            DataChestRewardRow rewardHolder = rewards[i];
            if (rewardHolder.type == "diamond")
            {
                diamondAmount = diamondAmount + rewardHolder.amount;
            }
            else if (rewardHolder.type == "gold")
            {
                goldAmount = goldAmount + rewardHolder.amount;
            }
            else if (rewardHolder.type == "ticket")
            {
                ticketAmount = ticketAmount + rewardHolder.amount;
            }
            else if (rewardHolder.type == "xp")
            {
                xpAmount = xpAmount + rewardHolder.amount;
            }
            else if (rewardHolder.type == "score")
            {
                scoreAmount = scoreAmount + rewardHolder.amount;
            }
            else if (rewardHolder.type.StartsWithFast("CH_"))
            {
                // A null lookup means the character is not owned yet, so its identifier is kept as
                // a prize; otherwise the row counts as a duplicate.
                if (GameController.PlayerData.CharacterUnlocks.GetCharacterById(rewardHolder.type) == null)
                {
                    allOtherRewards += rewardHolder.type + ", ";
                }
                else
                {
                    numberOfDuplicateCharacters++;
                }
            }
            else if (rewardHolder.type.StartsWithFast("RI_"))
            {
                // Owned rides feed the same duplicate counter as characters and are paid at the
                // same gold rate.
                if (GameController.PlayerData.RideUnlocks.GetRideById(rewardHolder.type) == null)
                {
                    allOtherRewards += rewardHolder.type + ", ";
                }
                else
                {
                    numberOfDuplicateCharacters++;
                }
            }
            else if (rewardHolder.type.StartsWithFast("PW_"))
            {
                allOtherRewards += rewardHolder.type + ", ";
            }
            else
            {
                allOtherRewards += rewardHolder.type + ", ";
            }
        }

        // if we have 'other prizes', setup the data string
        if (allOtherRewards.Length > 2)
        {
            // Each appended entry ends with ", ", so the last two characters are dropped: "CH_a,
            // RI_b, " becomes "CH_a, RI_b". When nothing was appended, the length is zero and
            // otherPrizes stays unset.
            otherPrizes = allOtherRewards.Substring(0, allOtherRewards.Length - 2);
        }

        // get the data from the datasheet for the 'chest duplicate gold compensation' rate
        int goldPerDuplicate = 0;
        // The setting is parsed as an int, and a missing, empty, unparsable or non-positive value
        // pays nothing. With a value of 50 and two duplicates, goldAmount grows by 100 on top of
        // any gold rows.
        string goldPerDuplicateValue = DataSheet.Settings.Get("chest_duplicate_gold_compensation");

        if (!string.IsNullOrEmpty(goldPerDuplicateValue))
        {
            if (int.TryParse(goldPerDuplicateValue, out goldPerDuplicate))
            {
                if (goldPerDuplicate > 0)
                {
                    // if goldPerDuplicate has a value, actually assign that extra gold
                    goldAmount += (goldPerDuplicate * numberOfDuplicateCharacters);
                }
            }
        }
    }

    // Singleton Accessor
    private static ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    /// <summary>
    /// Counts each non-zero currency field, plus a non-empty otherPrizes, as one reward. A
    /// multi-entry otherPrizes string still counts only once, so "CH_a, RI_b" on its own returns
    /// true.
    /// </summary>
    public bool IsSingleReward()
    {
        // Check how many rewards we have
        int numberOfRewards = 0;
        if(diamondAmount != 0)
        {
            numberOfRewards++;
        }
        if (goldAmount != 0)
        {
            numberOfRewards++;
        }
        if (ticketAmount != 0)
        {
            numberOfRewards++;
        }
        if (xpAmount != 0)
        {
            numberOfRewards++;
        }
        if (scoreAmount != 0)
        {
            numberOfRewards++;
        }
        if(!string.IsNullOrEmpty(otherPrizes))
        {
            numberOfRewards++;
        }

        // Check if we have exactly ONE reward
        return numberOfRewards == 1;
    }

    /// <summary>
    /// Checks the fields in a fixed order (diamond, gold, ticket, xp, score) and formats the first
    /// non-zero one with optionalFormat. When only otherPrizes is set, it returns null, so callers
    /// must handle that.
    /// </summary>
    public string GetSingleRewardAsString(string optionalFormat = "")
    {
        // since we know we only have one value, return the first non-zero value
        if (diamondAmount != 0)
        {
            return diamondAmount.ToString(optionalFormat);
        }
        else if (goldAmount != 0)
        {
            return goldAmount.ToString(optionalFormat);
        }
        else if (ticketAmount != 0)
        {
            return ticketAmount.ToString(optionalFormat);
        }
        else if (xpAmount != 0)
        {
            return xpAmount.ToString(optionalFormat);
        }
        else if (scoreAmount != 0)
        {
            return scoreAmount.ToString(optionalFormat);
        }

        // otherwise, return null
        return null;
    }

    /// <summary>
    /// Currency entries come first, in the same fixed order and with their amounts as strings,
    /// followed by one entry per identifier in otherPrizes; an empty reward gives an empty list.
    /// </summary>
    public List<SingleReward> CreateRewardCollection()
    {
        List<SingleReward> singleRewards = new List<SingleReward>();

        // Check if we have actual rewards to deliver
        if (diamondAmount != 0)
        {
            singleRewards.Add(new SingleReward("diamond", diamondAmount.ToString()));
        }
        if (goldAmount != 0)
        {
            singleRewards.Add(new SingleReward("gold", goldAmount.ToString()));
        }
        if (ticketAmount != 0)
        {
            singleRewards.Add(new SingleReward("ticket", ticketAmount.ToString()));
        }
        if (xpAmount != 0)
        {
            singleRewards.Add(new SingleReward("xp", xpAmount.ToString()));
        }
        if (scoreAmount != 0)
        {
            singleRewards.Add(new SingleReward("score", scoreAmount.ToString()));
        }

        // parse 'other rewards' into seperate SingleRewards
        List<SingleReward> otherRewardList = GetAllSingleRewardsFromOtherPrizeString(otherPrizes);
        singleRewards.AddRange(otherRewardList);

        return singleRewards;
    }
    /// <summary>
    /// Static, so a raw otherPrizes string can be expanded without a DataReward instance.
    /// </summary>
    public static List<SingleReward> GetAllSingleRewardsFromOtherPrizeString(string otherPrizes)
    {
        List<SingleReward> otherRewardList = new List<SingleReward>();

        if(!string.IsNullOrEmpty(otherPrizes))
        {
            string otherRewardStr = otherPrizes;
            // A single identifier is passed on untrimmed. Several identifiers are split on commas,
            // empty pieces are dropped and each piece is trimmed, so "CH_a, RI_b" gives character
            // CH_a and ride RI_b.
            if (otherRewardStr.Contains(", ")) // if otherRewardStr contains more than one reward..
            {
                string[] splitRewardStr = otherRewardStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string splitReward in splitRewardStr)
                {
                    string singleReward = splitReward.Trim();
                    SingleReward newSingleReward = GetSingleRewardFromOtherPrizeString(singleReward);
                    otherRewardList.Add(newSingleReward);
                }
            }
            else
            {
                SingleReward newSingleReward = GetSingleRewardFromOtherPrizeString(otherPrizes);
                otherRewardList.Add(newSingleReward);
            }
        }

        return otherRewardList;
    }

    /// <summary>
    /// Maps one identifier to a SingleReward whose value is the identifier itself. The first
    /// matching check wins, anything unmatched is classed as a trackpiece, and null or empty input
    /// returns null.
    /// </summary>
    static SingleReward GetSingleRewardFromOtherPrizeString(string otherPrize)
    {
        if (!string.IsNullOrEmpty(otherPrize))
        {
            if (otherPrize == "ticket_refill")
            {
                return new SingleReward("ticket_refill", otherPrize);
            }
            else if (otherPrize.StartsWithFast("CH_"))
            {
                return new SingleReward("character", otherPrize);
            }
            else if (otherPrize.StartsWithFast("RI_"))
            {
                return new SingleReward("ride", otherPrize);
            }
            else if (otherPrize.StartsWithFast("PW_"))
            {
                return new SingleReward("prizewheel", otherPrize);
            }
            else if (otherPrize.StartsWithFast("PACK_"))
            {
                return new SingleReward("pack", otherPrize);
            }
            else if (otherPrize.StartsWithFast("com.thrillrush.unlockallw"))
            {
                return new SingleReward("allworldsunlock", otherPrize);
            }
            else if (otherPrize.StartsWithFast("DCL_"))
            {
                return new SingleReward("dailychallengeleague", otherPrize);
            }
            else
            {
                // for the track pieces and future rewards
                return new SingleReward("trackpiece", otherPrize);
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same field order as GetSingleRewardAsString, so the type and the value returned
    /// describe the same field. For otherPrizes, the whole joined string is tested, so with several
    /// entries only the first identifier decides the StartsWithFast match.
    /// </summary>
    public string GetSingleRewardType()
    {
        // since we know we only have one value, return the first non-zero value
        if (diamondAmount != 0)
        {
            return "diamond";
        }
        else if (goldAmount != 0)
        {
            return "gold";
        }
        else if (ticketAmount != 0)
        {
            return "ticket";
        }
        else if (xpAmount != 0)
        {
            return "xp";
        }
        else if (scoreAmount != 0)
        {
            return "score";
        }
        else if(!string.IsNullOrEmpty(otherPrizes))
        {
            // Check if it's a character, ride, prizewheel etc
            if(otherPrizes == "ticket_refill")
            {
                return "ticket_refill";
            }
            else if (otherPrizes.StartsWithFast("CH_"))
            {
                return "character";
            }
            else if (otherPrizes.StartsWithFast("RI_"))
            {
                return "ride";
            }
            else if (otherPrizes.StartsWithFast("PW_"))
            {
                return "prizewheel";
            }
            else if (otherPrizes.StartsWithFast("PACK_"))
            {
                return "pack";
            }
            else if (otherPrizes.StartsWithFast("DCL_"))
            {
                return "dailychallengeleague";
            }
            else
            {
                return "trackpiece";
            }
        }

        // otherwise, return the generic type
        return "otherprizes";
    }

    public bool HasOtherPrize()
    {
        return !string.IsNullOrEmpty(otherPrizes);
    }

    /// <summary>
    /// Contains is a substring test on the joined string, not a comparison per entry. A CH_ or RI_
    /// identifier also matches when the string contains CH_ALL or RI_ALL respectively.
    /// </summary>
    public bool HasOtherPrize(string identifier)
    {
        if (!HasOtherPrize())
        {
            return false;
        }

        string otherPrizeString = otherPrizes;

        //if the otherPrizeString contains the identifier, return true
        if (otherPrizeString.Contains(identifier))
        {
            return true;
        }

        // check with ALL identifier

        if (identifier.StartsWithFast("RI_"))
        {
            if (otherPrizeString.Contains("RI_ALL")) { return true; }
        }

        if (identifier.StartsWithFast("CH_"))
        {
            if (otherPrizeString.Contains("CH_ALL")) { return true; }
        }

        return false;
    }

    /// <summary>
    /// Classifies otherPrizes the same way as the otherPrizes branch of GetSingleRewardType, but
    /// ignores the currency fields.
    /// </summary>
    public string GetOtherPrizeType()
    {
        // otherPrizes is not empty, give the proper type
        if (!string.IsNullOrEmpty(otherPrizes))
        {
            if (otherPrizes == "ticket_refill")
            {
                return "ticket_refill";
            }
            else if (otherPrizes.StartsWithFast("CH_"))
            {
                return "character";
            }
            else if (otherPrizes.StartsWithFast("RI_"))
            {
                return "ride";
            }
            else if (otherPrizes.StartsWithFast("PW_"))
            {
                return "prizewheel";
            }
            else if (otherPrizes.StartsWithFast("PACK_"))
            {
                return "pack";
            }
            else if (otherPrizes.StartsWithFast("DCL_"))
            {
                return "dailychallengeleague";
            }
            else
            {
                // for the track pieces and future rewards
                return "trackpiece";
            }
        }

        // otherwise, return the generic type
        return "otherprizes";
    }

    /// <summary>
    /// Returns a resource path of the form folder/size/name. Characters and rides found in the data
    /// sheet use their own image path methods. All other cases use a folder chosen by type, e.g.
    /// Small with type gold and param gold gives "GUI/General/Small/gold".
    /// </summary>
    public static string GetRewardIconPathByType(SpriteSize sprizeSize, string type, string param)
    {
        string formatPath = null;
        string size = null;

        switch (type)
        {
            case "gold":
            case "diamond":
            case "ticket":
            case "xp":
            case "score":
            case "prizewheel":
            case "questionmark":
            case "ticket_refill":
            case "allworldsunlock":
            formatPath = "GUI/General/{0}/{1}";
            break;
            case "character":
            // param is looked up as a character identifier; on null, the path is built from param
            // directly under GUI/Characters.
            DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(param);
            if (character == null)
            {
                formatPath = "GUI/Characters/{0}/{1}";
            }
            else
            {
                return sprizeSize == SpriteSize.Small ? character.GetSmallImagePath() : character.GetLargeImagePath();
            }
            break;
            case "ride":
            DataRide ride = DataSheet.Rides.GetRideByIdentifier(param);
            if (ride == null)
            {
                formatPath = "GUI/Rides/{0}/{1}";
            }
            else
            {
                return sprizeSize == SpriteSize.Small ? ride.GetSmallImagePath() : ride.GetLargeImagePath();
            }
            break;
            case "trackpiece":
            formatPath = "GUI/Level Pieces/{0}/{1}";
            break;
            default:
            formatPath = "GUI/General/{0}/{1}";
            break;
        }

        // These two types ignore the param passed in and use fixed file names, e.g. prizewheel
        // with Large gives "GUI/General/Large/prizewheel".
        if (type == "allworldsunlock")
        {
            param = "unlock_all_worlds";
        }

        if(type == "prizewheel")
        {
            param = "prizewheel";
        }

        // size starts null, so this switch always runs; any SpriteSize other than Small maps to
        // Large.
        if (string.IsNullOrEmpty(size))
        {
            switch (sprizeSize)
            {
                case SpriteSize.Small:
                size = "Small";
                break;
                case SpriteSize.Large:
                default:
                size = "Large";
                break;
            }
        }

        return string.Format(formatPath, size, param);
    }
}


/// <summary>
/// One reward entry that pairs a type key such as gold or character with a value: the amount as
/// text for currencies, or the identifier for unlocks.
/// </summary>
public class SingleReward
{
    public string rewardType;
    public string rewardValue;

    public SingleReward(string type, string value)
    {
        rewardType = type;
        rewardValue = value;
    }
}
