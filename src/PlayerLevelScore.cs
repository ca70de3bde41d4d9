using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The best run on a campaign level.
/// </summary>
[Serializable]
public class PlayerLevelScore
{
    public ObscuredInt levelIdentifier;
    public ObscuredLong highScore;
    public ObscuredFloat fastestTime;
    public ObscuredBool didCollectDiamond;
    // Set for a level finished for the first time, until the unlock has been shown.
    public bool shouldShowUnlock;

    public PlayerLevelScore()
    {
    }

    public PlayerLevelScore(ObscuredInt levelIdentifier, ObscuredLong highScore, ObscuredFloat fastestTime, ObscuredBool didCollectDiamond)
    {
        this.levelIdentifier = levelIdentifier;
        this.highScore = highScore;
        this.fastestTime = fastestTime;
        this.didCollectDiamond = didCollectDiamond;
        shouldShowUnlock = true;
    }
}
