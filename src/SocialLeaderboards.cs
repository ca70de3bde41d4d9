using System;
using System.Collections.Generic;

/// <summary>
/// The leaderboard shown beside multiplayer: the top five of the level's board on the game server.
/// </summary>
public class SocialLeaderboards : Singleton<SocialLeaderboards>
{
    private const int RanksShown = 5;

    public void RetrieveScores(int levelIndex, Action<List<ScoreRankResponse>> onRetrieved)
    {
        Singleton<LeaderboardController>.Instance.RetrieveScores(levelIndex, 0, RanksShown, true, onRetrieved);
    }
}
