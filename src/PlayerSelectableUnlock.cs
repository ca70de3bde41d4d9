using System;

/// <summary>
/// An owned character or ride and the upgrades bought for each of its three stats.
/// </summary>
[Serializable]
public class PlayerSelectableUnlock
{
    public string identifier;
    public int statOneUpgradeCounter;
    public int statTwoUpgradeCounter;
    public int statThreeUpgradeCounter;

    public int GetUpgradeCounter(int statNumber)
    {
        switch (statNumber)
        {
            case 1: return statOneUpgradeCounter;
            case 2: return statTwoUpgradeCounter;
            case 3: return statThreeUpgradeCounter;
            default: return 0;
        }
    }

    public void SetUpgradeCounter(int statNumber, int value)
    {
        switch (statNumber)
        {
            case 1: statOneUpgradeCounter = value; break;
            case 2: statTwoUpgradeCounter = value; break;
            case 3: statThreeUpgradeCounter = value; break;
        }
    }

    /// <summary>
    /// Keeps the larger counter of each stat.
    /// </summary>
    public void MergeCounters(PlayerSelectableUnlock other)
    {
        statOneUpgradeCounter = Math.Max(statOneUpgradeCounter, other.statOneUpgradeCounter);
        statTwoUpgradeCounter = Math.Max(statTwoUpgradeCounter, other.statTwoUpgradeCounter);
        statThreeUpgradeCounter = Math.Max(statThreeUpgradeCounter, other.statThreeUpgradeCounter);
    }
}
