/*
 * Request payload naming a user, a league and a day for fetching a daily challenge ghost; the
 * login token comes from BaseRequest.
 */
using System;
using UnityEngine;

[Serializable]
public class DailyChallengeGhostRequest : BaseRequest
{
	public string UserId;

	public string League;

    public string DayIdentifier;
}
