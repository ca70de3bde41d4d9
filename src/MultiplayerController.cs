/*
 * Singleton that drives one two-player match. It holds the selected lobby entry (CurrentMatch),
 * the run data (matchData) and a MultiplayerState that decides what UploadData does. The Prepare
 * methods set the state and, for new matches, build a lobby entry with the local player first and
 * an empty or Facebook opponent second. After a run, RegisterMatchDataForNewMatch,
 * CreateNewRecordingForCurrentMatch or RegisterNewDistance fill in distances and results. Upload
 * coroutines then POST the run data and/or the match info, and UploadingIsDone stays false from
 * UploadData until one of them finishes or fails.
 */
using Assets.Scripts.Server.Requests;
using ExtensionMethods;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

internal class MultiplayerController : Singleton<MultiplayerController>
{
	private MatchDataObject matchData;

	private bool hasClickedNewMatch;

	public static PlayerData PlayerData { get { return DataManager.PlayerData; } }
	public static GameController GameController { get { return Singleton<GameController>.Instance; } }
	public static TrackManager TrackManager { get { return TrackManager.Instance; } }
	public static LevelManager LevelManager { get { return LevelManager.Instance; } }
	public static SocialNetworkWrapper SocialWrapper { get { return Singleton<SocialNetworkWrapper>.Instance; } }

	public MatchLobbyInfoObj CurrentMatch { get; private set; }
	public bool UploadingIsDone { get; private set; }
	public MultiplayerStateType MultiplayerState { get; private set; }
	public bool IsRecordingAMatch
	{
		get
		{
			// None counts as a recording state, together with the two create states and
			// RecordingExistingMatch; PlayingMatch does not.
			bool matchStateDependency = MultiplayerState == MultiplayerStateType.None || MultiplayerState == MultiplayerStateType.RecordingExistingMatch || MultiplayerState == MultiplayerStateType.CreatingNewFacebookMatch || MultiplayerState == MultiplayerStateType.CreatingNewMatch;
			return matchStateDependency && GameController.GameMode == GameMode.Multiplayer;
		}
	}

	private void Awake()
	{
		// Starts true, so nothing waits on an upload before UploadData has been called.
		UploadingIsDone = true;
	}

	#region Public MatchStuff

	public void InitializeMultiplayerMode()
	{
		// When recording, any endless track data and pool order are cleared. Otherwise the
		// downloaded match data is replayed, which needs SetMatchData to have been called first.
		if (IsRecordingAMatch)
		{
			GameController.SetEndlessTrackData(null);
			TrackManager.ClearEndlessPoolOrder();
			return;
		}

		if(matchData == null)
		{
			Debug.LogError("No match/ghost data was downloaded!");
			return;
		}

		GameController.SetEndlessTrackData(matchData.TrackData);
		TrackManager.InsertEndlessPoolOrder(matchData.SequencePool);
		LevelManager.InsertGhostData(matchData.GhostByteData);
	}

	public void ResetMultiplayerState()
	{
		MultiplayerState = MultiplayerStateType.None;
	}

	/// <summary>
	/// Also switches the state to PlayingMatch, which makes UploadData send only the match info.
	/// </summary>
	public void SetMatchData(MatchDataObject matchObject)
	{
		MultiplayerState = MultiplayerStateType.PlayingMatch;
		matchData = matchObject;
	}

	public void SelectMatch(MatchLobbyInfoObj matchInfo)
	{
		CurrentMatch = matchInfo;
	}

	/// <summary>
	/// Only sets a flag read by RegisterNewDistance, which then sends the finished-create event
	/// instead of the finished-play event and clears the flag.
	/// </summary>
	public void PrepareToJoinNewExistingMatch()
	{
		hasClickedNewMatch = true;
	}

	public void PrepareToCreateNewMatchForRandom()
	{
		// Drops any earlier match data and lobby entry before CreateNewMatch builds and selects a
		// new one.
		matchData = null;
		CurrentMatch = null;
		MultiplayerState = MultiplayerStateType.CreatingNewMatch;

		CreateNewMatch();
	}

	public void PrepareToCreateNewFacebookMatch(FacebookPlayerData facebookPlayerData)
	{
		matchData = null;
		CurrentMatch = null;
		MultiplayerState = MultiplayerStateType.CreatingNewFacebookMatch;

		CreateNewMatch(facebookPlayerData);
	}

	public void PrepareToRecordExistingMatch()
	{
		MultiplayerState = MultiplayerStateType.RecordingExistingMatch;
	}

	public void RegisterMatchDataForNewMatch(MatchDataObject matchData, float distanceToBeat)
	{
		// Needs CurrentMatch to be set. The run data takes the lobby's match id so that both
		// uploads refer to the same match.
		matchData.MatchId = CurrentMatch.MatchId;
		this.matchData = matchData;

		MultiplayerPlayer ownPlayer = CurrentMatch.GetOwnPlayer();
		ownPlayer.Distance = distanceToBeat;

		SpilEvents.TrackMultiplayerFinishedCreate(0f);
	}

	public void CreateNewRecordingForCurrentMatch(MatchDataObject matchData, float distanceToBeat)
	{
		if (CurrentMatch == null)
		{
			Debug.LogError("No current match active!");
			return;
		}

		matchData.MatchId = CurrentMatch.MatchId;
		// Rebuilds the list with the own player first (current skins, IsReady false) and the
		// opponent second (IsReady true). The upload copies index 0 to the P1 fields and index 1
		// to the P2 fields.
		var playersInMatch = new List<MultiplayerPlayer>();
		MultiplayerPlayer ownPlayer = CurrentMatch.GetOwnPlayer();
		MultiplayerPlayer otherPlayer = CurrentMatch.GetOtherPlayer();

		ownPlayer.CharId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		ownPlayer.RideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		ownPlayer.Distance = distanceToBeat;
		ownPlayer.IsReady = false;

		otherPlayer.IsReady = true;

		playersInMatch.Add(ownPlayer);
		playersInMatch.Add(otherPlayer);

		CurrentMatch.Players = playersInMatch;
		this.matchData = matchData;
	}

	public void RegisterNewDistance(float furthestDistance, float previousDistance = -1f)
	{
		if(CurrentMatch == null)
		{
			Debug.LogError("No current match active!");
			return;
		}

		MultiplayerPlayer ownPlayer = CurrentMatch.GetOwnPlayer();
		MultiplayerPlayer otherPlayer = CurrentMatch.GetOtherPlayer();

		// If the lobby has no own player yet, one is created with the new distance and the current
		// skins.
		if (ownPlayer == null)
		{
			ownPlayer = CreateOwnPlayerObject(furthestDistance);
		}
		else
		{
			ownPlayer.Distance = furthestDistance;
			ownPlayer.CharId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
			ownPlayer.RideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		}

		var failedToBeatOpponent = false;

		// A previousDistance above -1 means this run replaces an earlier result, so that result's
		// win and loss are undone first. For example, a previous 100 against an opponent at 120
		// removes one opponent win and one own loss; a new distance of 150 then adds an own win
		// and an opponent loss.
		if (previousDistance > -1f)
		{
			if (otherPlayer.Distance >= previousDistance)
			{
				otherPlayer.Wins--;
				ownPlayer.Losses--;
			}
			else
			{
				ownPlayer.Wins--;
				otherPlayer.Losses--;
			}
		}

		// Ties go to the opponent because the comparison is >=.
		if (otherPlayer.Distance >= ownPlayer.Distance)
		{
			otherPlayer.Wins++;
			ownPlayer.Losses++;
		}
		else
		{
			ownPlayer.Wins++;
			otherPlayer.Losses++;

			failedToBeatOpponent = true;
		}

		ownPlayer.IsReady = false;
		otherPlayer.IsReady = false;

		// The list is rebuilt in own-then-other order, which the upload relies on for P1 and P2.
		CurrentMatch.Players.Clear();
		CurrentMatch.Players.Add(ownPlayer);
		CurrentMatch.Players.Add(otherPlayer);

		if (hasClickedNewMatch)
		{
			hasClickedNewMatch = false;
			SpilEvents.TrackMultiplayerFinishedCreate(0f);
		}
		else
		{
			SpilEvents.TrackMultiplayerFinishedPlay(failedToBeatOpponent, 0f);
		}
	}
	#endregion Public MatchStuff

	#region Private MatchStuff

	/// <summary>
	/// The own player gets IsReady false and the opponent IsReady true, and the match gets a newly
	/// generated id before it becomes CurrentMatch.
	/// </summary>
	private void CreateNewMatch(FacebookPlayerData facebookPlayerData = null)
	{
		var newMatch = new MatchLobbyInfoObj();
		var playersInMatch = new List<MultiplayerPlayer>();

		var ownPlayer = CreateOwnPlayerObject();
		var otherPlayer = CreateOtherPlayerObject(facebookPlayerData);

		ownPlayer.IsReady = false;
		otherPlayer.IsReady = true;

		playersInMatch.Add(ownPlayer);
		playersInMatch.Add(otherPlayer);

		newMatch.GenerateNewMatchId();
		newMatch.Players = playersInMatch;
		
		SelectMatch(newMatch);
	}

	private void UploadNewMultiplayerGame()
	{
		if (matchData == null)
		{
			Debug.LogError("No matchdata found!");
			return;
		}
		if (CurrentMatch == null)
		{
			Debug.LogError("No current match active!");
			return;
		}

		// Match info is sent only after the run data upload succeeds, with SearchingForPlayer
		// true. On failure a popup is shown, and UploadingIsDone is set right away and again when
		// the popup closes.
		StartCoroutine(UploadMatchDataRoutine(matchData, (success) =>
		{
			if (success)
			{
				StartCoroutine(UploadMultiplayerMatchInfoRoutine(true, CurrentMatch.MatchId, CurrentMatch.Players));
			}
			else
			{
				PopupUtil.Show("multiplayer_failed_upload", true, () =>
				{
					UploadingIsDone = true;
				});
				UploadingIsDone = true;
			}
		}));
	}

	private void UploadNewRecordingsForCurrentMatch()
	{
		if (matchData == null)
		{
			Debug.LogError("No matchdata found!");
			return;
		}
		if (CurrentMatch == null)
		{
			Debug.LogError("No current match active!");
			return;
		}
		StartCoroutine(UploadMatchDataRoutine(matchData, (success) =>
		{
			if (success)
			{
				// Same sequence as for a new match, but the info is sent with SearchingForPlayer
				// false.
				StartCoroutine(UploadMultiplayerMatchInfoRoutine(false, CurrentMatch.MatchId, CurrentMatch.Players));
			}
			else
			{
				PopupUtil.Show("multiplayer_failed_upload", true, () =>
				{
					UploadingIsDone = true;
				});
				UploadingIsDone = true;
			}
		}));
	}

	private void UploadDistanceForCurrentMatch()
	{
		if (CurrentMatch == null)
		{
			Debug.LogError("Unable to upload multiplayer info because no match is being selected!");
			return;
		}

		// Sends only the player list with distances and results; no run data is uploaded for a
		// downloaded match.
		StartCoroutine(UploadMultiplayerMatchInfoRoutine(false, CurrentMatch.MatchId, CurrentMatch.Players));
	}

	#endregion Private MatchStuff

	#region MatchStuffCoroutines

	private IEnumerator UploadMultiplayerMatchInfoRoutine(bool isNewMatch, string matchId, List<MultiplayerPlayer> playersInMatch)
	{
		var matchInfoUploadRequest = new MatchInfoUploadOrUpdateRequest
		{
			MatchId = matchId,
			AppVersion = Application.version,
			SearchingForPlayer = isNewMatch
		};

		// Index 0 fills the P1 fields and index 1 the P2 fields, each only when IsInRange accepts
		// that index.
		if (playersInMatch.IsInRange<MultiplayerPlayer>(0))
		{
			var playerOne = playersInMatch[0];
			matchInfoUploadRequest.P1_Id = playerOne.PlayerId;
			matchInfoUploadRequest.P1_Name = playerOne.PlayerName;
			matchInfoUploadRequest.P1_FacebookId = playerOne.FacebookId;
			matchInfoUploadRequest.P1_Distance = playerOne.Distance;
			matchInfoUploadRequest.P1_IsReady = playerOne.IsReady;
			matchInfoUploadRequest.P1_CharId = playerOne.CharId;
			matchInfoUploadRequest.P1_RideId = playerOne.RideId;
			matchInfoUploadRequest.P1_Wins = playerOne.Wins;
			matchInfoUploadRequest.P1_Losses = playerOne.Losses;
		}

		if (playersInMatch.IsInRange<MultiplayerPlayer>(1))
		{
			var playerTwo = playersInMatch[1];
			matchInfoUploadRequest.P2_Id = playerTwo.PlayerId;
			matchInfoUploadRequest.P2_Name = playerTwo.PlayerName;
			matchInfoUploadRequest.P2_FacebookId = playerTwo.FacebookId;
			matchInfoUploadRequest.P2_Distance = playerTwo.Distance;
			matchInfoUploadRequest.P2_IsReady = playerTwo.IsReady;
			matchInfoUploadRequest.P2_CharId = playerTwo.CharId;
			matchInfoUploadRequest.P2_RideId = playerTwo.RideId;
			matchInfoUploadRequest.P2_Wins = playerTwo.Wins;
			matchInfoUploadRequest.P2_Losses = playerTwo.Losses;
		}

		var matchUpload = new WebRequest<StringResponse>("matches/uploadmatchinfo", HttpRequestMethod.POST, matchInfoUploadRequest);
		// Polls the request once per frame until it completes.
		while (!matchUpload.IsDone())
		{
			yield return null;
		}

		var matchUploadResponse = matchUpload.GetResponse();

		// An error string and a missing content body both count as failure. In every case
		// UploadingIsDone ends true, so waiters are released even after a failed upload.
		if (!string.IsNullOrEmpty(matchUploadResponse.Error) || matchUploadResponse.content == null)
		{
			Debug.LogError("Error in uploading match info : " + matchUploadResponse.Error);
			PopupUtil.Show("multiplayer_failed_upload", true, () =>
			{
				UploadingIsDone = true;
			});
		}
		else if (GameController.debugMessagesActive)
		{
			Debug.Log("Succesfully uploaded match info. " + matchUploadResponse.content.data);
		}

		UploadingIsDone = true;
	}


	private IEnumerator UploadMatchDataRoutine(MatchDataObject matchData, System.Action<bool> isSuccesCallback)
	{
		UploadMatchDataRequest uploadMatchDataRequest = new UploadMatchDataRequest { };
		// The whole MatchDataObject is serialized with JsonUtility and sent as one string together
		// with its match id.
		uploadMatchDataRequest.Data = JsonUtility.ToJson(matchData);
		uploadMatchDataRequest.MatchId = matchData.MatchId;

		var dataUpload = new WebRequest<StringResponse>("matches/uploadmatchdata", HttpRequestMethod.POST, uploadMatchDataRequest);

		while (!dataUpload.IsDone())
		{
			yield return null;
		}

		var dataUploadResponse = dataUpload.GetResponse();

		if (!string.IsNullOrEmpty(dataUploadResponse.Error) || dataUploadResponse.content == null)
		{
			Debug.LogError("Error in uploading match data : " + dataUploadResponse.Error);
			// The callback decides whether the match-info upload follows.
			isSuccesCallback.Invoke(false);
		}
		else
		{
			Debug.Log("Succesfully uploaded match data." + dataUploadResponse.content.data);
			isSuccesCallback.Invoke(true);
		}
	}

	#endregion MatchStuffCoroutines

	#region JobPuller

	public void UploadData()
	{
		// Returns outside a Multiplayer level before UploadingIsDone is touched.
		if (LevelManager.CurrentLevelType != GameMode.Multiplayer)
			return;

		UploadingIsDone = false;

		switch (MultiplayerState)
		{
			case MultiplayerStateType.None:
				Debug.Log("You shouldn't be able to call this!");
				break;

			case MultiplayerStateType.CreatingNewFacebookMatch:
			case MultiplayerStateType.CreatingNewMatch:
				UploadNewMultiplayerGame();
				break;

			case MultiplayerStateType.RecordingExistingMatch:
				UploadNewRecordingsForCurrentMatch();
				break;

			case MultiplayerStateType.PlayingMatch:
				UploadDistanceForCurrentMatch();
				break;

			default:
				break;
		}
	}

	#endregion

	#region MultiplayerPlayerMethods
	private MultiplayerPlayer CreateOwnPlayerObject(float distance = 0f)
	{
		string playerId = PlayerData.DaltavikUserId;
		string playerName = GetOwnPlayerName();
		string facebookId = SocialWrapper.GetIdentifierFromNetwork(TSSocialNetwork.Facebook);
		string rideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		string charId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;

		// The own player starts with IsReady true, and callers change it as needed. Facebook data
		// is reloaded only when a Facebook id is present.
		var ownPlayer = new MultiplayerPlayer() { PlayerId = playerId, PlayerName = playerName, FacebookId = facebookId, RideId = rideId, CharId = charId, Distance = distance, IsReady = true };

		if (!string.IsNullOrEmpty(ownPlayer.FacebookId))
		{
			ownPlayer.ReloadFacebookData();
		}

		return ownPlayer;
	}

	private MultiplayerPlayer CreateOtherPlayerObject(FacebookPlayerData facebookPlayerData = null)
	{
		// Without Facebook data, the opponent gets only empty id and name strings and no player
		// id.
		string facebookOpponentId = string.Empty;
		string opponentName = string.Empty;

		if (facebookPlayerData != null)
		{
			facebookOpponentId = facebookPlayerData.FacebookId;
			opponentName = facebookPlayerData.Name;
		}

		var otherPlayer = new MultiplayerPlayer() { FacebookId = facebookOpponentId, PlayerName = opponentName };

		if (!string.IsNullOrEmpty(otherPlayer.FacebookId))
		{
			otherPlayer.ReloadFacebookData();
		}

		return otherPlayer;
	}

	public static string GetOwnPlayerName()
	{
		var playerId = PlayerData.DaltavikUserId;
		// Uses at most the first eight characters of the user id; for example, id "abcdef123456"
		// gives "Guest abcdef12". A non-empty Facebook name replaces it.
		var ownPlayerName = playerId.Length <= 8 ? string.Format("Guest {0}", playerId) : string.Format("Guest {0}", playerId.Substring(0, 8));

		var facebookName = SocialWrapper.GetNameFromNetwork(TSSocialNetwork.Facebook);
		return !string.IsNullOrEmpty(facebookName) ? facebookName : ownPlayerName;
	}
	#endregion MultiplayerPlayerMethods
}
