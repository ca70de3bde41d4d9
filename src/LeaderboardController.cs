using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The per-level leaderboards on the game server: submits the player's fastest time and reads
/// the ranks (ScoreRankResponse rows: rank 0 is the best, the score a time in seconds). Both need the
/// login token that a social login gives; a submitted time travels in milliseconds (the request's score is an int).
/// </summary>
public class LeaderboardController : Singleton<LeaderboardController>
{
    [Serializable]
    private class RetrieveScoresRequest : BaseRequest
    {
        public string leaderboardIdentifier;
        public int start;
        public int count;
        public bool includeOwnScore;
    }

    [Serializable]
    private class RetrieveScoresResponse
    {
        public List<ScoreRankResponse> ranks = new List<ScoreRankResponse>();
    }

    private const string LeaderboardIdentifierFormat = "campaign_level_{0}";
    private const string ServerHost = "https://api.example";

    public void SubmitScore(ObscuredInt levelIndex, float fastestTime, Action<string> onDone)
    {
        SubmitScoreRequest request = new SubmitScoreRequest()
        {
            leaderboardIdentifier = string.Format(LeaderboardIdentifierFormat, (int)levelIndex),
            score = Mathf.RoundToInt(fastestTime * 1000f)
        };
        StartCoroutine(SubmitScoreRoutine(request, onDone));
    }

    private IEnumerator SubmitScoreRoutine(SubmitScoreRequest request, Action<string> onDone)
    {
        WebRequest<BoolResponse> webRequest = new WebRequest<BoolResponse>("leaderboard", HttpRequestMethod.POST, request, true, 0, ServerHost);
        while (!webRequest.IsDone())
        {
            yield return null;
        }

        WebResponse<BoolResponse> response = webRequest.GetResponse();
        if (onDone != null)
        {
            onDone(response == null ? "No response" : response.Error);
        }
    }

    /// <summary>
    /// The ranks from start on, count of them; with includeOwnScore the player's own row is added
    /// when it is not among them. Failure answers an empty list.
    /// </summary>
    public void RetrieveScores(int levelIndex, int start, int count, bool includeOwnScore, Action<List<ScoreRankResponse>> onRetrieved)
    {
        RetrieveScoresRequest request = new RetrieveScoresRequest()
        {
            leaderboardIdentifier = string.Format(LeaderboardIdentifierFormat, levelIndex),
            start = start,
            count = count,
            includeOwnScore = includeOwnScore
        };
        StartCoroutine(RetrieveScoresRoutine(request, onRetrieved));
    }

    private IEnumerator RetrieveScoresRoutine(RetrieveScoresRequest request, Action<List<ScoreRankResponse>> onRetrieved)
    {
        WebRequest<RetrieveScoresResponse> webRequest = new WebRequest<RetrieveScoresResponse>("leaderboard/list", HttpRequestMethod.POST, request, true, 0, ServerHost);
        while (!webRequest.IsDone())
        {
            yield return null;
        }

        List<ScoreRankResponse> rankings = new List<ScoreRankResponse>();
        WebResponse<RetrieveScoresResponse> response = webRequest.GetResponse();
        if (response != null && string.IsNullOrEmpty(response.Error) && response.content != null && response.content.ranks != null)
        {
            rankings = response.content.ranks;
        }

        if (onRetrieved != null)
        {
            onRetrieved(rankings);
        }
    }
}
