/*
 * Runs a daily challenge mode against a backend. It downloads the day's race data and server info,
 * keeps a local clock seeded from server time, and matches the player with a recorded opponent. It
 * also fetches and caches opponent ghost recordings, submits the player's scores with their own
 * ghost, and pulls leaderboard lists. Each server call runs as a coroutine that polls a WebRequest
 * until it is done, and several of them first wait while retrievingDailyChallengeRoutine is
 * non-null so that dayIdentifier has been filled by the info request. An "invalid_day" error from
 * a day-bound endpoint calls ResetDailyChallenge, which drops the downloaded data and runs
 * InitializeDailyChallengeMode again; League picks the leaderboard identifier, the ante and the
 * race index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Devdog.General;
using Devdog.Rush;
using ExtensionMethods;
using TS.Common.Http.Runtime.Webrequest;
using TS.Common.Http;
using CodeStage.AntiCheat.ObscuredTypes;

class DailyChallengeController : Singleton<DailyChallengeController>
{	
    /// <summary>
    /// Base host passed as the last argument to every WebRequest below; the endpoint paths are
    /// relative to it.
    /// </summary>
    const string ServerHost = "https://backend.example";

    /// <summary>
    /// One cached opponent ghost: the user it came from, the recording bytes, and the distance
    /// score it was recorded for. All three are compared before the cache is reused.
    /// </summary>
    struct DownloadedGhostData
    {
        public string UserId;
        public byte[] ByteCode;
        public float DistanceScore;
    }

    /// <summary>
    /// Handles of running coroutines. retrievingDailyChallengeRoutine also acts as an "info request
    /// in flight" flag that other routines poll, so every exit path of GetDailyChallengeInfoRoutine
    /// sets it back to null.
    /// </summary>
    Coroutine serverTimerRoutine, retrievingDailyChallengeRoutine, matchmakingRoutine, getscoresRoutine, getGhostRoutine;
	/// <summary>
	/// Kept as a field so StopMatchMakingSearch can abort the request while it is still running.
	/// </summary>
	WebRequest<DailyChallengeMatchResponse> matchmakingWebRequest;

    /// <summary>
    /// Null until a download succeeds; while null, InitializeDailyChallengeMode starts a fresh
    /// download and GetScoresRoutine keeps waiting.
    /// </summary>
    DailyChallengeDownloadRaceResponse currentDailyChallengeData;
    /// <summary>
    /// Race entry taken from currentDailyChallengeData for the current League by
    /// SetRaceForCurrentLeague.
    /// </summary>
    DailyChallengeRaceData selectedRaceData;

    /// <summary>
    /// Kept as a field so StopGetGhostForUser can abort the request while it is running.
    /// </summary>
    WebRequest<GhostResponse> getGhostWebrequest;

    PlayerData PlayerData
    {
        get { return DataManager.PlayerData; }
    }

    GameController GameController
    {
        get { return Singleton<GameController>.Instance; }
    }

    TrackManager TrackManager { get { return TrackManager.Instance; } }

    LevelManager LevelManager { get { return LevelManager.Instance; } }

    SocialNetworkWrapper SocialWrapper { get { return SocialNetworkWrapper.Instance; } }

    ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    /// <summary>
    /// Set to LoadingRace during a race download or ghost fetch, to NotYetStarted when race data is
    /// ready, and to CompletedRace by FinishRace.
    /// </summary>
    public DailyChallengeState DailyChallengeState { get; private set; }

    public DailyChallengeLeague League { get; private set; }

    /// <summary>
    /// Seeded from the server value and then advanced one second per tick by TimerRoutine, so it
    /// only resyncs when the info request runs again.
    /// </summary>
    public DateTime ServerTime { get; private set; }

    /// <summary>
    /// Filled by AddRange with the previous day's top players from the info response.
    /// </summary>
    public List<TopPlayerData> YesterdaysTopPlayerList = new List<TopPlayerData>();

    /// <summary>
    /// Set by each reward granted, so when several leagues come back it holds the rank of the last
    /// entry in list order.
    /// </summary>
    public int LastRank { get; private set; }

    public DailyChallengePlayer CurrentOtherPlayer { get; private set; }

    public DailyChallengePlayer CurrentOwnPlayer { get; private set; }

    /// <summary>
    /// A struct held in a field; the assignments below write to this field's members directly, so
    /// they change the cache itself rather than a copy.
    /// </summary>
    DownloadedGhostData cachedDownloadedGhostData = new DownloadedGhostData();

    /// <summary>
    /// Day token from the server info, sent with every day-bound request; stays empty until the
    /// info request succeeds.
    /// </summary>
    string dayIdentifier = string.Empty;

    /// <summary>
    /// Bytes of the opponent ghost most recently matched or downloaded.
    /// </summary>
    public byte[] GhostData
    {
        get { return cachedDownloadedGhostData.ByteCode; }
    }

	/// <summary>
	/// Own best ghost recording per league for this session, kept in step with sessionHighscore.
	/// </summary>
	Dictionary<DailyChallengeLeague, byte[]> cachedOwnHighscoreGhostData = new Dictionary<DailyChallengeLeague, byte[]>();
	/// <summary>
	/// Best score per league for this session, held in memory only; a submission is sent only when
	/// a score beats this value.
	/// </summary>
	Dictionary<DailyChallengeLeague, float> sessionHighscore = new Dictionary<DailyChallengeLeague, float>();
    

	void Awake()
	{
		// Bronze is the starting league until SetLeague changes it.
		League = DailyChallengeLeague.Bronze;
	}


    #region Data Handling    
    /// <summary>
    /// Without downloaded data, this starts the race download, starts the info request unless the
    /// clock is already running, and asks for last-day rewards. With data already present it only
    /// resets the state to NotYetStarted, so a new race can start from the cached data.
    /// </summary>
    public void InitializeDailyChallengeMode()
    {
        if (currentDailyChallengeData == null)
        {
            StartCoroutine(DownloadCurrentDailyChallengeDataRoutine());

            // Start getting current time
            if (serverTimerRoutine == null)
            {
                // Stops an earlier info request so that only one routine owns the in-flight flag.
                if (retrievingDailyChallengeRoutine != null)
                {
                    StopCoroutine(retrievingDailyChallengeRoutine);
                }

                retrievingDailyChallengeRoutine = StartCoroutine(GetDailyChallengeInfoRoutine());
            }

            // The reward routine waits for the info request to finish before asking for the last
            // rank, because it needs dayIdentifier.
            GiveDailyChallengeRewardsIfAvailable();
        }
        else
        {
            DailyChallengeState = DailyChallengeState.NotYetStarted;
        }
    }


    /// <summary>
    /// Order matters. Today's unlocked ranks are cleared first. The clock is then stopped and
    /// nulled, because InitializeDailyChallengeMode only restarts the info request when
    /// serverTimerRoutine is null. Last, the data is nulled so Initialize takes the download
    /// branch.
    /// </summary>
    void ResetDailyChallenge()
    {
        OnNewDailyChallengeDay();
        if (serverTimerRoutine != null)
        {
            StopCoroutine(serverTimerRoutine);
            serverTimerRoutine = null;
        }

        currentDailyChallengeData = null;
        InitializeDailyChallengeMode();
    }


    void ResetPreviousLeagueRanksUnlockedToday()
    {
        PlayerData.PreviousDailyChallengeLeaguesRanksUnlockedToday.Clear();
    }


    public void FinishRace()
    {
        DailyChallengeState = DailyChallengeState.CompletedRace;
    }


    #region Rewards

    /// <summary>
    /// Prefers the Facebook identifier over the stored user id when the player is logged in, then
    /// starts the last-rank reward routine with it.
    /// </summary>
    void GiveDailyChallengeRewardsIfAvailable()
    {
        string userId = PlayerData.SpilUserId;
        if (SocialWrapper.IsLoggedInToNetwork(TSSocialNetwork.Facebook))
        {
            userId = SocialWrapper.GetIdentifierFromNetwork(TSSocialNetwork.Facebook);
        }

        StartCoroutine (GetLastRankAndGiveRewardsRoutine(userId));
    }


    #endregion
    #endregion


	#region Timer
    /// <summary>
    /// Fetches server time, the day token and yesterday's top players. On a missing response or
    /// content it leaves the clock and dayIdentifier unchanged, but it still clears
    /// retrievingDailyChallengeRoutine so that waiting routines can go on.
    /// </summary>
    IEnumerator GetDailyChallengeInfoRoutine()
    {
        // Checked before any request is built; the flag is still cleared so waiters are not stuck.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Unable to submit score, user is not connected!");
            retrievingDailyChallengeRoutine = null;
            yield break;
        }

        var webRequest = new WebRequest<DailyChallengeInfoResponse>("dailychallenge/getinformation", HttpRequestMethod.GET, null, false, 0, ServerHost);

        while (!webRequest.IsDone())
        {
            yield return null;
        }

        var response = webRequest.GetResponse();
        if (response == null)
        {
            retrievingDailyChallengeRoutine = null;
            yield break;
        }

        if (response.content == null)
        {
            retrievingDailyChallengeRoutine = null;
            yield break;
        }


        // Restart timer
        if (serverTimerRoutine != null)
        {
            StopCoroutine(serverTimerRoutine);
        }

        // The server time arrives as a long that TimerRoutine decodes with DateTime.FromBinary;
        // any running clock is replaced by this fresh one.
        serverTimerRoutine = StartCoroutine(TimerRoutine(response.content.CurrentDateTimeUTCNow));

        YesterdaysTopPlayerList.AddRange(response.content.YesterdayTop3Players);
        dayIdentifier = response.content.DayIdentifier;
        // Cleared only after dayIdentifier is set, so routines waiting on this flag read the new
        // token.
        retrievingDailyChallengeRoutine = null;
    }


    /// <summary>
    /// Decodes the server time and compares its day of year with the saved one. A saved value of -1
    /// means none has been stored yet, so the first run does not count as a new day. For example,
    /// saved 45 and server 46 triggers new-day handling. Only the day of year is compared, not the
    /// year. The day is then saved, and the loop ticks until the coroutine is stopped.
    /// </summary>
    IEnumerator TimerRoutine(long utcNow)
    {
        ServerTime = DateTime.FromBinary(utcNow);

        int dayOfTheYear = ServerTime.DayOfYear;
        if (dayOfTheYear != PlayerData.DaynumberDailyChallenge && PlayerData.DaynumberDailyChallenge != -1)
        {
            OnNewDailyChallengeDay();
        }

        PlayerData.DaynumberDailyChallenge = dayOfTheYear;
        GameController.SavePlayerData();

        while (true)
        {
            // Adds one second per wait; the clock is only corrected when a new info response
            // restarts this routine.
            yield return CoroutineUtil.WaitForSecondsRealtime(1);
            ServerTime = ServerTime.AddSeconds(1);
        }
    }


    /// <summary>
    /// Clears the list of league ranks unlocked today; the caller stores the new day number.
    /// </summary>
    void OnNewDailyChallengeDay()
    {
        ResetPreviousLeagueRanksUnlockedToday();

        if (GameController.debugMessagesActive)
        {
            Debug.Log("New daily challenge day!");
        }
    }
	#endregion


	#region Rewards
	/// <summary>
	/// Waits for the info request so that dayIdentifier is current before the last-rank request is
	/// built.
	/// </summary>
	IEnumerator GetLastRankAndGiveRewardsRoutine(string userId)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to get last rank, user is not connected!");
			yield break;
		}

		while (retrievingDailyChallengeRoutine != null)
		{
			yield return null;
		}

		// Built after the wait from the current League, for example "DailyChallenge_" followed by
		// the league string.
		string leaderboardIdentifier = GetLeaderboardIdentifier();

        var req = new DailyChallengeLastRankRequest
        {
            GuestUserId = PlayerData.SpilUserId,
            LeaderboardIdentifier = leaderboardIdentifier,
            DayIdentifier = dayIdentifier
        };

        var webRequest = new WebRequest<DailyChallengeLastRankResponse>("dailychallenge/getlastrank", HttpRequestMethod.POST, req, true, 0, ServerHost);

		while (!webRequest.IsDone())
		{
			yield return null;
		}

		var response = webRequest.GetResponse();

		if (response == null)
		{
			yield break;
		}

		if (!string.IsNullOrEmpty(response.Error))
		{
            // Restarts the whole initialization, which asks for rewards again with the new day's
            // data.
            if (response.Error == "invalid_day")
            {
                ResetDailyChallenge();
                yield break;
            }
            else if (response.Error == "no_last_rank_available")
            {
                // Getting no last rank ends the routine without a reward.
                yield break; //this isn't really an error, just means there was no last day available, so we start DC fresh, nothing to reward here
            }

			Debug.LogErrorFormat("Unable to retrieve last score due to the following error: {0}", response.Error);
			yield break;
		}

        if (response.content == null)
        {
            yield break;
        }

        // Each non-null entry grants one reward for its own league, so a player ranked in two
        // leagues the previous day gets two rewards.
        var lastRankDataList = response.content.lastRankDataList;
        for (int i = 0; i < lastRankDataList.Count; i++)
        {
            var lastRankData = lastRankDataList[i];
            if (lastRankData == null)
                continue;

            var rank = lastRankData.rank;

            // Converts the server's league name into the enum used by the reward table.
            var league = DataDailyChallengeLeaguesModel.GetLeagueEnum(lastRankData.league);
            GiveRewardBasedOnRankAndLeague(rank, league);
        }

    }

    /// <summary>
    /// Looks up the reward for this rank and league in the data sheet, records LastRank, then hands
    /// the reward to RewardManager.
    /// </summary>
    internal void GiveRewardBasedOnRankAndLeague(int rank, DailyChallengeLeague league)
    {
        var reward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(rank, league);
        LastRank = rank;
        RewardManager.Instance.Reward(RewardSource.DailyChallenge, reward, "DailyChallenge", string.Empty, null);
    }
    #endregion


    #region Loading Data From Server
    /// <summary>
    /// On success stores the data, sets the state to NotYetStarted and selects the race for the
    /// current league. On a server error or missing content the state stays at LoadingRace. With no
    /// connection the state is not touched.
    /// </summary>
    IEnumerator DownloadCurrentDailyChallengeDataRoutine()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Unable to download daily challenge data, user is not connected!");
            yield break;
        }

        DailyChallengeState = DailyChallengeState.LoadingRace;
        var webRequest = new WebRequest<DailyChallengeDownloadRaceResponse>("dailychallenge/download", HttpRequestMethod.GET, null, false, 0, ServerHost);
        while (!webRequest.IsDone())
        {
            yield return null;
        }

        var response = webRequest.GetResponse();

        // When the response itself is null, this check is skipped and the content check below
        // handles it.
        if (response != null && !string.IsNullOrEmpty(response.Error))
        {
            Debug.LogError("Downloading of endless tracks for daily challenge failed due to reason : " + response.error);
         yield break;
        }

        var content = response != null ? response.content : null;

        if (content == null)
        {
            Debug.LogError("Unable to retrieve download data!");
         yield break;
        }

        // From here on InitializeDailyChallengeMode takes its else branch instead of downloading
        // again.
        currentDailyChallengeData = content;
				
        // Success!
        DailyChallengeState = DailyChallengeState.NotYetStarted;

        SetRaceForCurrentLeague();
    }
    #endregion


    #region Matchmaking
     /// <summary>
     /// Only one search runs at a time: a new call aborts the previous request and routine.
     /// errorCode gets an empty string on success or an error code otherwise.
     /// </summary>
     internal void StartMatchmakingSearch(Action<string> errorCode)
     {
 		if (matchmakingRoutine != null)
		{
			StopMatchMakingSearch();
		}

        matchmakingRoutine = StartCoroutine(StartMatchmakingRoutine(errorCode));
    }

    internal void StopMatchMakingSearch()
    {
		// Aborts only while the request is still in flight.
		if (matchmakingWebRequest != null && !matchmakingWebRequest.IsDone())
		{
			matchmakingWebRequest.Abort();
		}

        if (matchmakingRoutine != null)
        {
            StopCoroutine(matchmakingRoutine);
            matchmakingRoutine = null;
        }
    }

    /// <summary>
    /// Sends the player's own current distance (0 when no own player exists yet) to find an
    /// opponent. On success it sets CurrentOtherPlayer and primes the ghost cache with the
    /// opponent's ghost, so a later StartGetGhostForUser for the same user and score returns
    /// without a request.
    /// </summary>
    IEnumerator StartMatchmakingRoutine(Action<string> errorCode)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Unable to find a match for dialy challenge, user is not connected!");
			CurrentOtherPlayer = null;
			errorCode.Invoke("no_internet");
			yield break;
        }

        // Waits for the info request so that dayIdentifier is filled.
        while (retrievingDailyChallengeRoutine != null)
        {
            yield return null;
        }

          // ACTUAL MATCHING
        float ownDistance = 0;
        if (CurrentOwnPlayer != null)
        {
            ownDistance = CurrentOwnPlayer.Distance;
        }

        var matchmakingRequest = new DailyChallengeMatchmakingRequest
        {
            League = DataDailyChallengeLeaguesModel.GetLeagueString(League),
            Distance = ownDistance,
            DayIdentifier = dayIdentifier
        };

        // This request passes Constants.C_MAX_TIMEOUT_WEBREQUESTS as its timeout argument; the
        // score, rank and info requests pass 0.
        matchmakingWebRequest = new WebRequest<DailyChallengeMatchResponse>("dailychallenge/matchmaking", HttpRequestMethod.POST, matchmakingRequest, false, Constants.C_MAX_TIMEOUT_WEBREQUESTS, ServerHost);

        while (!matchmakingWebRequest.IsDone())
        {
            yield return null;
        }

        var response = matchmakingWebRequest.GetResponse();

        // Every failure path clears CurrentOtherPlayer, so callers never see an opponent from an
        // earlier search.
        if (response != null && !string.IsNullOrEmpty(response.Error))
        {
			CurrentOtherPlayer = null;

            // After the reset, the caller still gets the "invalid_day" code.
            if (response.Error == "invalid_day")
            {
                ResetDailyChallenge();
            }

            errorCode.Invoke(response.Error);
			yield break;
        }

        var content = response != null ? response.content : null;
        if (content == null)
        {
			CurrentOtherPlayer = null;
			errorCode.Invoke ("exception");
            yield break;
        }

        // SelectNewPlayer also refreshes the player's own entry for the current league.
        SelectNewPlayer(content.UserId, content.PlayerName, content.CharacterId, content.RideId, content.Distance, content.isFacebookUser, content.AnteAmount);
        cachedDownloadedGhostData.UserId = content.UserId;
        cachedDownloadedGhostData.DistanceScore = content.Distance;

        // The ghost arrives as a JSON string inside the response and is parsed into
        // SerializedGhostData with JsonUtility.
        var sgData = JsonUtility.FromJson<SerializedGhostData>(content.JSONGhostData);
        cachedDownloadedGhostData.ByteCode = sgData.Data;
			
		// An empty string tells the caller that matching succeeded.
		errorCode.Invoke(string.Empty);
    }
    #endregion


    #region Daily Challenge Track
    //RandomId is the general structure of pieces for all runs of this match
    //RandomizedEndlesTrack is the order in which the world pools are created/used throughout the match
    public void InsertEndlessTrackForSelectedDailyChallengeRace()
    {
        // Needs both the downloaded data and a selected race; SetRaceForCurrentLeague sets the
        // race after a download or a league change.
        if (currentDailyChallengeData == null)
        {
            Debug.LogError("No daily challenge data has been found, make sure we have received daily challenge data from the server!");
            return;
        }

        if (selectedRaceData == null)
        {
            Debug.LogError("No current race has been selected, please select a race!");
            return;
        }

        var randomId = currentDailyChallengeData.RandomId;
        string[] randomizedEndlesTrack = null;
        
		// Set world to use for character attribute stats
        PlayerData.selectedWorldIndex = selectedRaceData.WorldNumber;
		// The race's track order goes to GameController, and the day-wide RandomId goes to the
		// track manager.
		randomizedEndlesTrack = selectedRaceData.RandomizedEndlesTrack;
        
		GameController.SetEndlessTrackData(randomizedEndlesTrack);
        TrackManager.InsertEndlessPoolOrder(randomId);
    }
    #endregion


	#region Players
    /// <summary>
    /// Builds the opponent entry. The Facebook id equals the user id only for Facebook users. An
    /// ante of 0 or -1 is replaced by the current league's ante from the data sheet; for example,
    /// -1 while in Silver gives the sheet's Silver ante.
    /// </summary>
    public void SelectNewPlayer(string userId, string playerName, string characterId, string rideId, float distance, bool isFacebookUser, int anteAmount)
    {

        string fbId = string.Empty;
        if (isFacebookUser)
        {
            fbId = userId;
        }

        if (anteAmount == 0 || anteAmount == -1)
        {
            anteAmount = DataSheet.DailyChallengeLeagues.GetAnteAmountForLeague(League);
        }

        var player = new DailyChallengePlayer
        {
            PlayerId = userId,
            PlayerName = playerName,
            Distance = distance,
            FacebookId = fbId,
            AnteAmount = anteAmount,
            CharId = characterId,
            RideId = rideId
        };

        CurrentOtherPlayer = player;

        if (!string.IsNullOrEmpty(fbId))
        {
            // Facebook data is reloaded only when a Facebook id was set above.
            CurrentOtherPlayer.ReloadFacebookData();
        }

        // Keeps the player's own ante, skins and name in step with the league the opponent was
        // matched in.
        UpdateOwnPlayer();
    }
	#endregion


	#region Ghosts
    /// <summary>
    /// Only one ghost fetch runs at a time; a new call aborts the previous request and routine.
    /// </summary>
    internal void StartGetGhostForUser(DailyChallengeCellData userCellData, Action<byte[]> ghostCallback)
    {
        if (getGhostRoutine != null)
        {
            StopGetGhostForUser();
        }

        getGhostRoutine = StartCoroutine(StartGetGhostForUserRoutine(userCellData, ghostCallback));
    }

    internal void StopGetGhostForUser()
    {
        if (getGhostWebrequest != null && !getGhostWebrequest.IsDone() )
        {
            getGhostWebrequest.Abort();
        }

        if (getGhostRoutine != null)
        {
            StopCoroutine(getGhostRoutine);
            getGhostRoutine = null;
        }
    }

    /// <summary>
    /// A cache hit needs the same user id, non-null bytes and an exactly equal float score. For
    /// example, cached user "a" at 1200.5 and cell "a" at 1200.5 returns the bytes without a
    /// request, while the same user at 1300 downloads again.
    /// </summary>
    IEnumerator StartGetGhostForUserRoutine(DailyChallengeCellData userCellData, Action<byte[]> ghostCallback)
    {
        var otherUserId = userCellData.UserId;

        if (cachedDownloadedGhostData.UserId == otherUserId  && cachedDownloadedGhostData.ByteCode != null && userCellData.Score == cachedDownloadedGhostData.DistanceScore)
        {
            if (ghostCallback != null)
            {
                ghostCallback.Invoke(cachedDownloadedGhostData.ByteCode);
            }

            yield break;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Unable to download ghost data, user is not connected!");
            yield break;
        }

        // Waits for the info request so that dayIdentifier is filled.
        while (retrievingDailyChallengeRoutine != null)
        {
            yield return null;

        }

        // Marked as loading while the ghost is fetched.
        DailyChallengeState = DailyChallengeState.LoadingRace;

        var request = new DailyChallengeGhostRequest
        {
            League = GetCurrentLeagueString(),
            UserId = otherUserId,
            DayIdentifier = dayIdentifier
        };

        getGhostWebrequest = new WebRequest<GhostResponse>("dailychallenge/downloadghostdata", HttpRequestMethod.POST, request, false, Constants.C_MAX_TIMEOUT_WEBREQUESTS, ServerHost);
        while (!getGhostWebrequest.IsDone())
        {
            yield return null;
        }

        var response = getGhostWebrequest.GetResponse();

        if (response != null && !string.IsNullOrEmpty(response.Error))
        {
            if (response.Error == "invalid_day")
            {
                ResetDailyChallenge();
                ghostCallback.Invoke(null);
            }
            else
            {
                if (GameController.debugMessagesActive)
                {
                    Debug.LogError("Downloading of ghost data for daily challenge failed due to reason : " + response.Error);
                }
            }
            
            // Emptying the cached UserId makes the next lookup for that user download again.
            cachedDownloadedGhostData.UserId = string.Empty;
            ghostCallback.Invoke(null);
            yield break;
        }

        // A null response and null content both end up on this branch.
        var content = response != null ? response.content : null;

        if (content == null)
        {
            Debug.LogError("Unable to retrieve download data!");
            cachedDownloadedGhostData.UserId = string.Empty;
            ghostCallback.Invoke(null);
            yield break;
        }

        var dataString = content.JSONGhostData;
        var sgData = JsonUtility.FromJson<SerializedGhostData>(dataString);

        // The cache stores the score from the cell, not from the response, so the next lookup from
        // the same cell matches.
        cachedDownloadedGhostData.UserId = otherUserId;
        cachedDownloadedGhostData.ByteCode = sgData.Data;
        cachedDownloadedGhostData.DistanceScore = userCellData.Score;
        ghostCallback.Invoke(sgData.Data);

    }

    /// <summary>
    /// Only the id is cleared; the bytes stay readable through GhostData, but the cache check
    /// misses for any non-empty user id.
    /// </summary>
    public void ClearDownloadedGhostCache()
    {
        cachedDownloadedGhostData.UserId = string.Empty;
    }
	#endregion


	#region Leaderboard
    public void SubmitLeaderboardScore(float score)
    {
        // Started without keeping a handle, so a submission cannot be stopped from outside.
        StartCoroutine(SubmitScoreInternalRoutine(score));
    }


    /// <summary>
    /// Submits only when the score beats the session best for the current League. When it does, the
    /// ghost is taken from LevelManager and both the ghost and the score are stored before the
    /// request is sent. For example, a session best of 800 with a score of 750 stops here, while
    /// 900 stores and sends. The server can still reply "score_is_not_higher".
    /// </summary>
    IEnumerator SubmitScoreInternalRoutine(float score)
    {
		if (GameController.debugMessagesActive)
		{
			Debug.LogFormat("Attemting to submit daily challenge score: {0}", score);
		}

        if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to submit score, user is not connected!");
			yield break;
		}

		string leaderboardIdentifier = GetLeaderboardIdentifier();
		// TryGetValue leaves 0 when the league has no entry, so the first positive score in a
		// league always passes.
		float sessionHighscoreValue = 0;

		// Get the recorded highscore for this league for this session
		sessionHighscore.TryGetValue(League, out sessionHighscoreValue);

		// Get the ghost recording for this league for this session
		byte[] ownGhostData = null;

        if (score > sessionHighscoreValue)
		{
			// The session best is updated here, before the request runs, so a later equal score is
			// not sent again even if this request fails.
			ownGhostData = LevelManager.GetGhostData();
			if (!cachedOwnHighscoreGhostData.ContainsKey(League))
			{
				cachedOwnHighscoreGhostData.Add(League, ownGhostData);
			}
			else
			{
				cachedOwnHighscoreGhostData[League] = ownGhostData;
			}

			if (!sessionHighscore.ContainsKey(League))
			{
				sessionHighscore.Add(League, score);
			}
			else
			{
				sessionHighscore[League] = score;
			}
		}
		else
		{
			if (GameController.debugMessagesActive)
			{
				Debug.LogFormat("New score ({0}) isn't higher than the local highscore of this session! ({1})", score, sessionHighscoreValue);
			}

			yield break;
		}

		// Fills the ghost entry from LevelManager if none is cached for this league.
		if (!cachedOwnHighscoreGhostData.TryGetValue(League, out ownGhostData))
		{
			ownGhostData = LevelManager.GetGhostData();
			cachedOwnHighscoreGhostData.Add(League, ownGhostData);
		}

        var ghostData = new SerializedGhostData();
        ghostData.Data = ownGhostData;

        // The ghost bytes travel as JSON inside the request, in the same wrapper type the
        // matchmaking and ghost downloads parse.
        string JSONGhostdata = JsonUtility.ToJson(ghostData);
        string characterId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        string rideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;

        // Stat levels are read by indices 1, 2 and 3 for the selected character and then for the
        // selected ride.
        int balanceLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(characterId, 1);
        int boostLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(characterId, 2);
        int specialLevel = PlayerData.CharacterUnlocks.GetCurrentStatLevel(characterId, 3);

        int accelerationLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(rideId, 1);
        int speedLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(rideId, 2);
        int strengthLevel = PlayerData.RideUnlocks.GetCurrentStatLevel(rideId, 3);


        // *** ACTUAL SUBMITTING SCORE *** 
        var request = new DailyChallengeLeaderboardScoreRequest
        {
            LeaderboardIdentifier = leaderboardIdentifier,
            Score = score,
            GuestUserId = CurrentOwnPlayer.PlayerId, 
            CharacterId = CurrentOwnPlayer.CharId,
            RideId = CurrentOwnPlayer.RideId,
            PlayerLevel = PlayerData.Experience.PlayerLevel,
            JSONGhostData = JSONGhostdata,
            statBalance = balanceLevel,
            statBoost = boostLevel,   
            statSpecial = specialLevel,
            statAcceleration = accelerationLevel,
            statSpeed = speedLevel,
            statStrength = strengthLevel,
            DayIdentifier = dayIdentifier,
            AnteAmount = CurrentOwnPlayer.AnteAmount,
            IsVIP = PlayerData.HasVIPSubscription
        };

        if (GameController.debugMessagesActive)
        {
            Debug.LogFormat("Ghost Recording Data Bytes Length: {0}", JSONGhostdata.Length);
        }

        // The request above takes ids, skins and ante from CurrentOwnPlayer, which
        // SelectNewPlayer, SetLeague (through UpdateOwnPlayer) or GetScoresRoutine must have set
        // first.
        var webRequest = new WebRequest<BoolResponse>("dailychallenge/submitscore", HttpRequestMethod.POST, request, true, 0, ServerHost);
        while (!webRequest.IsDone())
        {
            yield return null;
        }

        var response = webRequest.GetResponse();

        if (response != null && !string.IsNullOrEmpty(response.Error))
        {
            // Resets the daily challenge; the score is not resubmitted.
            if (response.Error == "invalid_day")
            {
                ResetDailyChallenge();
                yield break;
            }
            else if (response.Error == "score_is_not_higher")
            {
                if (GameController.debugMessagesActive)
                {
                    Debug.Log("Score is not higher! Not updating leaderboard data!");
                }

                yield break;
            }

            Debug.LogError("Submitting of leaderboard score response : " + response.content);
            yield break;
        }
    }


    /// <summary>
    /// A new call stops any running list request and starts over.
    /// </summary>
    internal void GetScores(Action<DailyChallengeScoreRanksResponse> leaderboardListResponse)
    {
        if (getscoresRoutine != null)
        {
            StopCoroutine(getscoresRoutine);
            getscoresRoutine = null;
        }

        getscoresRoutine = StartCoroutine(GetScoresRoutine(leaderboardListResponse));
    }

    internal void StopGetScoreRoutine()
    {
        if (getscoresRoutine != null)
        {
            StopCoroutine(getscoresRoutine);
            getscoresRoutine = null;
        }
    }

    /// <summary>
    /// Waits for both the info request and the downloaded race data, then asks for ranks 0 to 50
    /// including the player's own entry. A null response ends the routine without a callback. A
    /// non-"invalid_day" error or missing content calls back with null.
    /// </summary>
    IEnumerator GetScoresRoutine(Action<DailyChallengeScoreRanksResponse> leaderboardListResponse)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Unable to submit score, user is not connected!");
			yield break;
        }

        // Waits until dayIdentifier is filled and race data has been downloaded.
        while (retrievingDailyChallengeRoutine != null || currentDailyChallengeData == null)
        {
            yield return null;
        }
       
		string leaderboardIdentifier = GetLeaderboardIdentifier();
        var request = new DailyChallengeRetrieveScoresRequest
        {
            guestUserId = PlayerData.SpilUserId,
            leaderboardIdentifier = leaderboardIdentifier,
            startRange = 0,
            endRange = 50,
            includeSelf = true,
            DayIdentifier = dayIdentifier
        };

        var webRequest = new WebRequest<DailyChallengeScoreRanksResponse>("dailychallenge/list", HttpRequestMethod.POST, request, true, 0, ServerHost);
        while (!webRequest.IsDone())
        {
            yield return null;
        }

		var response = webRequest.GetResponse();

        if (response == null)
        {
            yield break;
        }

		DailyChallengeScoreRanksResponse contentResponse = null;

        // Assign OWN (non friend) data -- ignore if this returns null
        if (string.IsNullOrEmpty(response.Error))
        {
            if (response.content != null)
            {
                contentResponse = response.content;
            }
        }
        else if (response.Error == "invalid_day")
        {
            // After the reset the caller gets null instead of a list.
            ResetDailyChallenge();

            if (leaderboardListResponse != null)
            {
                leaderboardListResponse.Invoke(null);
            }

            yield break;
        }

        if (contentResponse != null)
        {
            var ownScore = contentResponse.ownScore;

            if (ownScore != null)
            {
                int anteAmount = ownScore.AnteAmount;
                // Same fallback as for opponents: an ante of 0 or -1 becomes the current league's
                // ante.
                if (anteAmount == 0 || anteAmount == -1)
                {
                    anteAmount = DataSheet.DailyChallengeLeagues.GetAnteAmountForLeague(League);
                }

                var player = new DailyChallengePlayer();
                player.Distance = ownScore.DistanceScore;
                player.PlayerName = ownScore.Name;
                player.PlayerId = ownScore.UserId;
                player.AnteAmount = anteAmount;
                player.CharId = ownScore.CharacterId;
                player.RideId = ownScore.RideId;

                // Replaces the whole own-player object with server data; UpdateOwnPlayer later
                // overwrites the id, skins, ante and name from local data.
                CurrentOwnPlayer = player;

                if (ownScore.IsFacebookUser)
                {
                    CurrentOwnPlayer.FacebookId = ownScore.UserId;
                }

                if (!string.IsNullOrEmpty(CurrentOwnPlayer.FacebookId))
                {
                    CurrentOwnPlayer.ReloadFacebookData();
                }
            }
        }


        if (leaderboardListResponse != null)
		{
			leaderboardListResponse.Invoke(contentResponse);
		}
    }


    /// <summary>
    /// Returns false and changes nothing when the league is already selected. Otherwise it clears
    /// the ghost cache, because ghosts are fetched per league, refreshes the player's own ante,
    /// picks that league's race and returns true.
    /// </summary>
    public bool SetLeague(DailyChallengeLeague newLeague)
    {
        if (League == newLeague)
        {
            return false;
        }

        ClearDownloadedGhostCache();
        League = newLeague;
        UpdateOwnPlayer();

        if (GameController.debugMessagesActive)
        {
            Debug.LogFormat("Set the league to {0}", newLeague);
        }

        SetRaceForCurrentLeague();
        return true;
    }
    #endregion
    

    #region Current Trackpieces Handling
    /// <summary>
    /// The callback gets (server answer, false) when content arrives and (false, true) when the
    /// response or its content is missing.
    /// </summary>
    public void HasValidGameversionForTrackpieces(Action<bool, bool> hasCorrectVersionCallback)
	{
        StartCoroutine(HasValidGameversionForTrackpiecesRoutine(hasCorrectVersionCallback));
    }

    private IEnumerator HasValidGameversionForTrackpiecesRoutine(Action<bool, bool> hasCorrectVersionCallback)
	{
        // The app version is sent as the request body of a GET.
        var request = new StringRequest
        {
            data = Application.version
        };

        var webRequest = new WebRequest<BoolResponse>("settings/trackpiecesgameversion", HttpRequestMethod.GET, request, false, 0, ServerHost);
        while (!webRequest.IsDone())
        {
            yield return null;
        }

        var response = webRequest.GetResponse();

        if (response == null)
        {
			hasCorrectVersionCallback.Invoke(false, true);
            yield break;
        }

        if (response.content != null)
        {
			hasCorrectVersionCallback.Invoke(response.content.data, false);
        }
        else
        {
			hasCorrectVersionCallback.Invoke(false, true);
        }

    }
    #endregion


	/// <summary>
	/// Uses the League enum value as an index into the downloaded races. When IsInRange rejects
	/// that index, it falls back to race 0. When that is rejected too, selectedRaceData keeps its
	/// earlier value.
	/// </summary>
	void SetRaceForCurrentLeague()
	{
		int leagueId = (int)League;

        // SetLeague can call this before any download has finished; then nothing is selected until
        // the download does it.
        if (currentDailyChallengeData == null)
        {
            return;
        }

		if (currentDailyChallengeData.RaceData.IsInRange(leagueId))
		{
			selectedRaceData = currentDailyChallengeData.RaceData[leagueId];
		}
		else if (currentDailyChallengeData.RaceData.IsInRange(0))
		{
			Debug.LogErrorFormat("No race found for index {0} , falling back to the first race!", leagueId);
			selectedRaceData = currentDailyChallengeData.RaceData[0];
		}
		else
		{
			Debug.LogError("Race data was empty! No Races found for current daily challenge!");
		}
	}


    #region Player simulation / Matchmaking / Leaderboard
    /// <summary>
    /// Creates the own player if needed and overwrites its id, ante, skins and name from local
    /// data. The Facebook id is written only when logged in, so otherwise any earlier value stays
    /// and still triggers a reload.
    /// </summary>
    internal void UpdateOwnPlayer()
    {
        if (CurrentOwnPlayer == null)
        {
            CurrentOwnPlayer = new DailyChallengePlayer();
        }

        CurrentOwnPlayer.PlayerId = PlayerData.SpilUserId;

        CurrentOwnPlayer.AnteAmount = DataSheet.DailyChallengeLeagues.GetAnteAmountForLeague(League);

        CurrentOwnPlayer.CharId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        CurrentOwnPlayer.RideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;


        if (SocialWrapper.IsLoggedInToNetwork(TSSocialNetwork.Facebook))
        {
            string fbId = SocialWrapper.GetIdentifierFromNetwork(TSSocialNetwork.Facebook);
            CurrentOwnPlayer.FacebookId = fbId;
        }

        // The display name comes from MultiplayerController.
        CurrentOwnPlayer.PlayerName = MultiplayerController.GetOwnPlayerName();

        if (!string.IsNullOrEmpty(CurrentOwnPlayer.FacebookId))
        {
            CurrentOwnPlayer.ReloadFacebookData();
        }
    }


    private string GetLeaderboardIdentifier()
    {
        // League string appended to a fixed prefix; used for score submission, last rank and
        // leaderboard lists.
        return string.Format("DailyChallenge_{0}", DataDailyChallengeLeaguesModel.GetLeagueString(League));
    }


	public string GetCurrentLeagueString()
	{
		// The same league string is sent in matchmaking and ghost download requests.
		return DataDailyChallengeLeaguesModel.GetLeagueString(League);
	}
    #endregion
}
