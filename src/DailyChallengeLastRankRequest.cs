/*
 * Request payload for a guest user's last daily challenge rank on a given leaderboard and day.
 */
using System;
using UnityEngine;
using Opencoding.Console;

[Serializable]
class DailyChallengeLastRankRequest : BaseRequest
{
	public string GuestUserId;

	public string LeaderboardIdentifier;

	public string DayIdentifier;
}
