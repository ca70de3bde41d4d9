/*
 * Daily challenge matchmaking request payload, keyed by distance, league and day identifier.
 */
using System;
using UnityEngine;

[Serializable]
public class DailyChallengeMatchmakingRequest : BaseRequest
{
	public float Distance;

	public string League;

    public string DayIdentifier;
}
