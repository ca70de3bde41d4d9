/*
 * Request payload for a range of daily challenge leaderboard scores; endRange defaults to -1, and
 * the other fields default to zero, empty or false.
 */
using System;
using UnityEngine;
using Opencoding.Console;

[Serializable]
public class DailyChallengeRetrieveScoresRequest : BaseRequest
{
	public int startRange = 0;

	public int endRange = -1;

	public string guestUserId = string.Empty;

	public string leaderboardIdentifier = string.Empty;

	public bool includeSelf = false;

    public string DayIdentifier = string.Empty;
}
