/*
 * Forwards gameplay, purchase, user-created-level, tutorial and wallet analytics to the Spil SDK
 * singleton through static wrappers. Most wrappers build a level or milestone name, pass a summary
 * line to EventLog when LogEvents is true, and then call the matching Spil.Instance method with
 * nulls or defaults for the parameters they do not fill. Level names come from GetEventLevelName,
 * which reads the current GameMode and the selected level index from GameController's PlayerData,
 * so these calls expect that controller to be set up first. SpilWalletUtil sends its queued wallet
 * batches out through TrackWalletInventoryEvent.
 */
using System;
using System.Collections.Generic;
using SpilGames.Unity;
using SpilGames.Unity.Base;
using SpilGames.Unity.Helpers.GameData;
using UnityEngine;

public class SpilEvents
{
	/// <summary>
	/// When true, most wrappers pass a summary line to EventLog before calling the SDK; the SDK
	/// call happens either way.
	/// </summary>
	public static bool LogEvents;

	/// <summary>
	/// Both properties resolve through the GameController singleton on every access, so nothing is
	/// cached between calls.
	/// </summary>
	private static PlayerData PlayerData { get { return GameController.PlayerData; } }
	private static GameController GameController { get { return Singleton<GameController>.Instance; } }

	#region Helpers

	/// <summary>
	/// Maps the three special modes to fixed names; any other mode is named after the selected
	/// level index instead of the mode itself.
	/// </summary>
	public static string GetEventLevelName(GameMode levelType)
	{
		switch (levelType)
		{
			case GameMode.UserCreated:
				return "UserCreated";
			case GameMode.DailyChallenge:
				return "DailyChallenge";
			case GameMode.Multiplayer:
				return "Multiplayer";
			default:
				// E.g. a selectedLevelIndex of 4 gives "Level4".
				return "Level" + PlayerData.selectedLevelIndex;
		}
	}

	#endregion

	#region Start/end of level
	
	/// <summary>
	/// Sends a milestone by name only; a null or empty name is rejected with an error and nothing
	/// reaches the SDK. The -1 and nulls fill the remaining SDK parameters.
	/// </summary>
	public static void TrackMilestoneAchievedEvent(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			Debug.LogError("TrackMilestoneAchievedEvent parameter is null! Not sending null params for milestones");
			return;
		}


		if (LogEvents)
		{
			EventLog("TrackMilestoneAchievedEvent: " + name);
		}

		Spil.Instance.TrackMilestoneAchievedEvent(name, null, -1, null);		
		
	}

	/// <summary>
	/// Reports a finished multiplayer play as a level completion under a fixed level name, with
	/// distance in the slot that TrackLevelCompleteEvent uses for score. Stars are all or nothing:
	/// a win gives 3, a loss 0.
	/// </summary>
	public static void TrackMultiplayerFinishedPlay(bool hasWon, float distance = 0f)
	{
		var level = "multiplayer play";
		int totalStarsEarned = hasWon ? 3 : 0;
		
		if (LogEvents)
		{
			EventLog("TrackLevelCompleteEvent: " + level + ", " + distance + ", " + totalStarsEarned);
		}
		
		Spil.Instance.TrackLevelCompleteEvent(level, null, distance, totalStarsEarned, null);
	}
	/// <summary>
	/// Same completion event for the create side of multiplayer, always sent with 3 stars.
	/// </summary>
	public static void TrackMultiplayerFinishedCreate(float distance = 0f)
	{
		var level = "multiplayer create";
		int totalStarsEarned = 3;
		
		if (LogEvents)
		{
			EventLog("TrackLevelCompleteEvent: " + level + ", " + distance + ", " + totalStarsEarned);
		}

		Spil.Instance.TrackLevelCompleteEvent(level, null, distance, totalStarsEarned, null);
	}

	/// <summary>
	/// Multiplayer and DailyChallenge starts return before any name is built or sent; every other
	/// mode is sent under its GetEventLevelName name.
	/// </summary>
	public static void TrackLevelStartEvent(GameMode levelType)
	{
		//Spil Events crash servers... we'll lose too much data so we'll simply not track these last two
		if (levelType == GameMode.Multiplayer || levelType == GameMode.DailyChallenge)
		{
			return;
		}

		var level = GetEventLevelName(levelType);
    	
		if (LogEvents)
		{
			EventLog("TrackLevelStartEvent: " + level);
		}
		Spil.Instance.TrackLevelStartEvent(level);
	}
	
	/// <summary>
	/// Returns early with an error when no LevelManager instance exists; otherwise the level name
	/// reflects whatever GameController mode is current at call time.
	/// </summary>
	public static void TrackLevelCompleteEvent(float score, int starsEarned)
	{
		if (LevelManager.Instance == null)
		{
			Debug.LogError("LevelManager.Instance == null");
			return;
		}

		var level = GetEventLevelName(GameController.GameMode);

		if (LogEvents)
		{
			EventLog("TrackLevelCompleteEvent: " + level + ", " + score + ", " + starsEarned);
		}
		Spil.Instance.TrackLevelCompleteEvent(level, null, score, starsEarned, null);
	}

	/// <summary>
	/// Reports a failed level with the horizontal distance covered, rounded up to whole meters and
	/// sent as a string in the final SDK parameter; the other parameters are zeros, nulls and
	/// false.
	/// </summary>
	public static void TrackLevelFailedEvent(GameOverReason reason)
	{
		var level = GetEventLevelName(GameController.GameMode);

		//TrackLevelFailedEvent can't allow for null params and thus crash... so here the check on the level name
		if (string.IsNullOrEmpty(level))
		{
			EventLog("NOT SENT TrackLevelFailedEvent: NULL");
			return;
		}

		// Positions default to zero, so a missing TrackManager or player still yields a distance
		// rather than a null access.
		var startingPosition = Vector3.zero;
		var currentPosition = Vector3.zero;

		if (TrackManager.Exists)
		{
			startingPosition = TrackManager.Instance.GetStartingPosition(null);
		}
		if (LevelManager.Exists && LevelManager.Instance.PhysicalPlayer != null)
		{
			currentPosition = LevelManager.Instance.PhysicalPlayer.Rigidbody.position;
		}

		// Only the x axis counts. E.g. a start at x 200 and a player at x 450 give 250 units, 2.5
		// meters, rounded up to 3; a player left of the start is clamped to 0 meters.
		var distanceTravelled = currentPosition.x - startingPosition.x;
		var distanceTravelledClamped = Mathf.Max(0f, distanceTravelled);
		
		//A meter is 100 units in the game
		const int unitsPerMeter = 100;
		var metersTravelled = Mathf.CeilToInt(distanceTravelledClamped / unitsPerMeter);
		
		if (LogEvents)
		{
			EventLog("TrackLevelFailedEvent: " + level);
		}

		Spil.Instance.TrackLevelFailedEvent(level, null, 0, null, 0, 0, 0, null, false, null, null, metersTravelled.ToString());
	}

	#endregion
	
	#region Currency: Shop

	/// <summary>
	/// A null or empty transaction id is replaced by "-" before sending; skuId and purchaseToken
	/// pass through unchanged.
	/// </summary>
	public static void TrackIAPPurchasedEvent(string skuId, string transactionId, string purchaseToken)
	{
		if (string.IsNullOrEmpty(transactionId))
		{
			transactionId = "-";
		}

		if (LogEvents)
		{
			EventLog("TrackIAPPurchasedEvent: " + skuId + ", " + transactionId);
		}
		Spil.Instance.TrackIAPPurchasedEvent(skuId, transactionId, purchaseToken);
	}

	public static void TrackIAPRestoredEvent(string skuId, string originalTransactionId, DateTime originalPurchaseDate)
	{
		if (string.IsNullOrEmpty(originalTransactionId))
		{
			//Error might be related to this, so we're going for all error handling
			originalTransactionId = "-";
		}

		// Round-trip style timestamp with milliseconds; K adds "Z" for UTC dates, an offset for
		// local ones and nothing for unspecified kinds.
		var purchaseDate = originalPurchaseDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK");
		if (string.IsNullOrEmpty(purchaseDate))
		{
			purchaseDate = "0";
		}

		if (LogEvents)
		{
			EventLog("TrackIAPRestoredEvent: " + skuId + ", " + originalTransactionId + ", " + purchaseDate);
		}
		Spil.Instance.TrackIAPRestoredEvent(skuId, originalTransactionId, purchaseDate, null);
	}

	public static void TrackIAPFailedEvent(string error, string skuId)
	{
		if (LogEvents)
		{
			EventLog("TrackIAPFailedEvent: " + error + ", " + skuId);
		}
		Spil.Instance.TrackIAPFailedEvent(error, skuId, null);
	}

	#endregion

	#region Level: Achievements

	public static void TrackPlayerDiesEvent(string levelName)
	{
		if (LogEvents)
		{
			EventLog("TrackPlayerDiesEvent: " + levelName);
		}
		Spil.Instance.TrackPlayerDiesEvent(levelName);
	}

	/// <summary>
	/// The transition and wallet wrappers call the SDK directly and never go through EventLog.
	/// </summary>
	public static void TrackTransitionToGame(string type)
	{
		Spil.Instance.TrackTransitionToGame(type);
	}

	public static void TrackTransitionToMenu()
	{
		Spil.Instance.TrackTransitionToMenu();
	}
	  
	public static void TrackWalletInventoryEvent(string reason, string location, List<TrackingCurrency> trackingCurrencies, List<TrackingItem> trackingItems)
	{
		Spil.Instance.TrackWalletInventoryEvent(reason, location, trackingCurrencies, trackingItems);
	}

	/// <summary>
	/// The level number is sent as a string, with an empty second argument and nulls for the rest.
	/// </summary>
	public static void TrackPlayerLevelUpEvent(int playerLevel)
	{
		if (LogEvents)
		{
			EventLog("TrackPlayerLevelUpEvent: " + playerLevel);
		}

		Spil.Instance.TrackLevelUpEvent(playerLevel.ToString(), String.Empty, null, null, null, null, null);
	}

	public static void TrackUCLCreateEvent(string levelId, string creatorId)
	{
		var match = new Dictionary<string, string> {{"levelId", levelId}, {"creatorId", creatorId}};
		if (LogEvents)
		{
			EventLog("TrackUCLCreateEvent: " + levelId + ", " + creatorId);
		}
		Spil.Instance.TrackLevelCreateEvent(levelId, String.Empty, creatorId);
	}

	/// <summary>
	/// Reads the selected user-created track's name, rating and creator from PlayerData at call
	/// time, so the track must be selected before this runs; the track name is sent as the level
	/// id.
	/// </summary>
	public static void TrackUCLDownloadEvent()
	{
		var levelId = PlayerData.selectedLocalTrackName;
		var rating = PlayerData.selectedLocalTrackRating;
		var creatorId = PlayerData.selectedLocalTrackCreatorId;
		if (LogEvents)
		{
			EventLog("TrackUCLDownloadEvent: " + PlayerData.selectedLocalTrackName + ", " + PlayerData.selectedLocalTrackRating + ", " + PlayerData.selectedLocalTrackCreatorId);
		}

		Spil.Instance.TrackLevelDownloadEvent(levelId, creatorId, String.Empty, rating);
	}

	/// <summary>
	/// A thumbs-up becomes rating 1 and a thumbs-down -1, sent against the currently selected
	/// track.
	/// </summary>
	public static void TrackUCLRateEvent(bool isUserRatingUp)
	{
		var rating = isUserRatingUp ? 1 : -1;
		var levelId = PlayerData.selectedLocalTrackName;
		var creatorId = PlayerData.selectedLocalTrackCreatorId;
		if (LogEvents)
		{
			EventLog("TrackUCLRateEvent: " + PlayerData.selectedLocalTrackName + ", " + rating + ", " + PlayerData.selectedLocalTrackCreatorId);
		}

		Spil.Instance.TrackLevelRateEvent(levelId, creatorId, String.Empty, rating);
	}
	
	/// <summary>
	/// Turns a tutorial step number into a milestone name and sends it; an empty name is rejected
	/// before the SDK call.
	/// </summary>
	public static void TrackTutorialEvent(int tutorialState)
	{
		var trackingText = GetTutorialMilestoneParam(tutorialState);
		
		if (LogEvents)
		{
			EventLog("TrackMilestoneAchievedEvent: " + trackingText);
		}

		if(string.IsNullOrEmpty(trackingText))
		{
			Debug.LogError("TrackTutorialEvent TrackMilestoneAchievedEvent parameter is null! Not sending null params for milestones");
			return;
		}
		Spil.Instance.TrackMilestoneAchievedEvent(trackingText, null, -1, null);
	}

	/// <summary>
	/// Builds "tutorial_step" plus the step zero-padded to three digits plus a label: step 5 gives
	/// "tutorial_step005_stunts", steps outside 1 to 15 such as 0 or 16 get "unknown", and -1
	/// returns the fixed completion name.
	/// </summary>
	private static string GetTutorialMilestoneParam(int tutorialState)
	{
		if (tutorialState == -1)
		{
			return "tutorial_step016_Completed";
		}
		
		var state = "tutorial_step" + tutorialState.ToString("D3") + "_{0}";
		switch (tutorialState)
		{
			case 1:
				return string.Format(state,"charSelect");
			case 2:
				return string.Format(state,"continueToLevel1");
			case 3:
				return string.Format(state,"moveButtons");
			case 4:
				return string.Format(state,"rotateButtons");
			case 5:
				return string.Format(state,"stunts");
			case 6:
				return string.Format(state,"resultsContinue");
			case 7:
				return string.Format(state,"worldmapSelectLevel");
			case 8:
				return string.Format(state,"recommendedRide");
			case 9:
				return string.Format(state,"selectNewRide");
			case 10:
				return string.Format(state,"purchaseNewRide");
			case 11:
				return string.Format(state,"backToWorldmap");
			case 12:
				return string.Format(state,"startLevel2");
			case 13:
				return string.Format(state,"purchasePowerup");
			case 14:
				return string.Format(state,"activatePowerup");
			case 15:
				return string.Format(state,"pickupDiamond");
			default:
				return string.Format(state, "unknown");
		}
	}

	#endregion

	#region Print

	private static void EventLog(string log)
	{
	}

	#endregion
}
