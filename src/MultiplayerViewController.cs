using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Server.Requests;
using Assets.Scripts.Server.Responses;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public partial class MultiplayerViewController : TSViewController
{
	[SerializeField]
	private SelectionViewController selectionViewController;
	[SerializeField]
	private GameObject loadingBackgroundOverlay;
	[SerializeField]
	private MatchesTableViewHandler matchesListTableView;
	[SerializeField]
	private FacebookTableViewHandler facebookListTableView;
	[SerializeField]
	private Button buttonInviteFriends;
	[SerializeField]
	private Button buttonFriendList;

	private System.Action externalBackButtonAction;

	private bool inputDisabled;

	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	private MultiplayerController MultiplayerController
	{
		get { return Singleton<MultiplayerController>.Instance; }
	}

	private SocialNetworkWrapper SocialNetwork
	{
		get { return Singleton<SocialNetworkWrapper>.Instance; }
	}

	private void CloseMatchList()
	{
		buttonFriendList.gameObject.SetActive(false);

		// Handlers are removed here so that reopening the list cannot subscribe them twice and
		// fire one click more than once.
		matchesListTableView.OnCellClickedStart -= OnStartMatchClicked;
		matchesListTableView.OnCellClickedNewRandom -= OnClickedRandom;
		matchesListTableView.OnCellClickedDelete -= OnCellDelete;

		matchesListTableView.gameObject.SetActive(false);
	}

	private void OpenFacebookList()
	{
		buttonInviteFriends.gameObject.SetActive(true);

		// The list has to be read before CloseMatchList hides it, so friends who already have a
		// match can be left out of the friend list.
		List<string> matchListPlayerIds = matchesListTableView.GetListedPlayerIds(true);

		CloseMatchList();

		facebookListTableView.OnCellClickedStart += OnStartFacebookMatchClicked;

		facebookListTableView.gameObject.SetActive(true);

		facebookListTableView.ShowUniqueFriendList(matchListPlayerIds);
	}

	/// <summary>
	/// Shows the match list and loads it from the server; a load error closes the screen when its
	/// popup is closed.
	/// </summary>
	private void OpenMatchList()
	{
		CloseFacebookList();

		inputDisabled = false;

		if (externalBackButtonAction == null)
		{
			externalBackButtonAction = Back;
		}
		PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;

		buttonFriendList.gameObject.SetActive(true);

		// Removed first so a second open cannot subscribe them twice.
		matchesListTableView.OnCellClickedStart -= OnStartMatchClicked;
		matchesListTableView.OnCellClickedNewRandom -= OnClickedRandom;
		matchesListTableView.OnCellClickedDelete -= OnCellDelete;
		matchesListTableView.OnCellClickedStart += OnStartMatchClicked;
		matchesListTableView.OnCellClickedNewRandom += OnClickedRandom;
		matchesListTableView.OnCellClickedDelete += OnCellDelete;
		matchesListTableView.SetOnErrorPopupClosedAction(Back);

		matchesListTableView.gameObject.SetActive(true);
		matchesListTableView.ReloadData();
	}

	/// <summary>
	/// The first value tells whether the server accepts this app version for the track pieces, the
	/// second that no valid answer came back. Only an accepted version opens the match list; an
	/// old version offers the app store.
	/// </summary>
	private void OnTrackpieceVersionChecked(bool hasCorrectVersion, bool hasError)
	{
		if (hasError)
		{
			ShowGenericErrorPopup();
			return;
		}

		if (!hasCorrectVersion)
		{
			PopupUtil.Show("multiplayer_update_required", true, OnClickRateAppConfirm, Back);
			return;
		}

		OpenMatchList();
	}

	/// <summary>
	/// A new match against a random opponent: the match is created here, listed as searching for
	/// a player once the race is uploaded, and the ride selection opens to record the race.
	/// </summary>
	private IEnumerator FindNewRandomMatchRoutine()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			inputDisabled = false;
			PopupUtil.Show("error_nointernet", true);
			yield break;
		}

		MultiplayerController.PrepareToCreateNewMatchForRandom();

		// One frame so the tap that started this does not reach the next screen.
		yield return null;

		inputDisabled = false;

		selectionViewController.SetSelection(LevelSelectionType.Endless, SelectionType.Ride);
		NavigationController.PushViewController(selectionViewController, true);
	}

	/// <summary>
	/// Downloads the opponent's recording of the selected match (the data uploaded with
	/// matches/uploadmatchdata) and opens the ride selection to race it. A failed download shows
	/// the download error, whose close goes Back.
	/// </summary>
	private IEnumerator DownloadMatchObject(string matchId)
	{
		loadingBackgroundOverlay.SetActive(true);
		PopupUtil.Show("multiplayer_downloading", true, (Action)null);

		StringRequest requestObject = new StringRequest();
		requestObject.data = matchId;
		WebRequest<StringResponse> request = new WebRequest<StringResponse>("matches/downloadmatchdata", HttpRequestMethod.GET, requestObject, false);

		while (!request.IsDone())
		{
			yield return null;
		}

		WebResponse<StringResponse> response = request.GetResponse();

		loadingBackgroundOverlay.SetActive(false);
		inputDisabled = false;

		MatchDataObject matchData = null;
		if (string.IsNullOrEmpty(response.Error) && response.content != null && !string.IsNullOrEmpty(response.content.data))
		{
			matchData = JsonUtility.FromJson<MatchDataObject>(response.content.data);
		}

		if (matchData == null)
		{
			Debug.LogError("Failed to download match " + matchId + ": " + response.Error);
			ShowFailedDownloadErrorPopup();
			yield break;
		}

		PopupUtil.Hide("multiplayer_downloading", true, PopupActionType.Close);

		MultiplayerController.SetMatchData(matchData);

		selectionViewController.SetSelection(LevelSelectionType.Endless, SelectionType.Ride);
		NavigationController.PushViewController(selectionViewController, true);
	}

	private void CloseFacebookList()
	{
		buttonInviteFriends.gameObject.SetActive(false);

		facebookListTableView.OnCellClickedStart -= OnStartFacebookMatchClicked;

		facebookListTableView.gameObject.SetActive(false);
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		Singleton<DailyChallengeController>.Instance.HasValidGameversionForTrackpieces(OnTrackpieceVersionChecked);

		UREvents.SetCurrentScreen("Multiplayer");
	}

	/// <summary>
	/// Clears the shared back action only if this screen set it, so one registered by another
	/// screen is left alone.
	/// </summary>
	public override void ViewWillDisappear(bool animated)
	{
		//in case of resign while downloading the loading overlay can still be showing even tough we leave the screen, so we hide it
		if (loadingBackgroundOverlay.activeSelf)
		{
			loadingBackgroundOverlay.SetActive(false);

			PopupUtil.Hide("multiplayer_downloading", true, PopupActionType.Close);
		}

		if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
		{
			PlayerStatsViewController.CurrentBackAction = null;
		}

		CloseMatchList();

		base.ViewWillDisappear(animated);
	}

	public override void Back()
	{
		// While the friend list is open, Back returns to the match list instead of leaving the
		// screen.
		if (facebookListTableView.isActiveAndEnabled)
		{
			OpenMatchList();
		}
		else
		{
			MultiplayerController.ResetMultiplayerState();

			base.Back();
		}
	}

	/// <summary>
	/// Removes the match from the list before the server answers, so the row disappears at once; if
	/// the request fails, an error popup is shown and its close goes Back.
	/// </summary>
	private IEnumerator DeleteMatchRoutine(MatchLobbyInfoObj match)
	{
		StringRequest requestObject = new StringRequest();
		requestObject.data = match.MatchId;
		WebRequest<StringResponse> request = new WebRequest<StringResponse>("matches/delete", HttpRequestMethod.GET, requestObject, false);

		matchesListTableView.DeleteMatchFromList(match);

		// Polls once per frame until the request completes; there is no timeout here.
		while (!request.IsDone())
		{
			yield return null;
		}

		WebResponse<StringResponse> response = request.GetResponse();

		if (!string.IsNullOrEmpty(response.Error))
		{
			Debug.LogError("Server failed to delete match! " + response.error);

			ShowGenericErrorPopup();
		}
		else
		{
			matchesListTableView.ReloadData();
		}
	}

	private void ShowGenericErrorPopup()
	{
		// Hides the download popup first so the error popup is not stacked on top of it.
		if (PopupUtil.IsShowingAnyPopup)
		{
			PopupUtil.Hide("multiplayer_downloading", false, PopupActionType.Close);
		}

		PopupUtil.Show("error_generic", true, () => { Back(); });
	}

	private void ShowFailedDownloadErrorPopup()
	{
		if (PopupUtil.IsShowingAnyPopup)
		{
			PopupUtil.Hide("multiplayer_downloading", false, PopupActionType.Close);
		}

		PopupUtil.Show("multiplayer_failed_download", true, () => { Back(); });
	}

	private void OnCellDelete(MatchLobbyInfoObj match)
	{
		StartCoroutine(DeleteMatchRoutine(match));
	}

	public void OnNewGameClicked()
	{
		if (matchesListTableView.HasMaximumMatches)
		{
			PopupUtil.Show("multiplayer_maximum_matches", true);
		}
		else
		{
			PopupUtil.Show("PopupMultiplayerNewGame", true, OnClickedRandom, OnClickedFacebookFriends);
		}
	}

	/// <summary>
	/// inputDisabled is set here and in OnStartMatchClicked; the find and download routines and
	/// OpenMatchList set it back.
	/// </summary>
	private void OnClickedRandom()
	{
		if (inputDisabled)
		{
			return;
		}

		inputDisabled = true;
		

		// A random match always starts in the first world, whatever world was selected before.
		PlayerData.selectedWorldIndex = 0;
		StartCoroutine(FindNewRandomMatchRoutine());
	}

	public void OnClickedFacebookFriends()
	{
		if (inputDisabled)
		{
			return;
		}

		// Checks reachability first so a login or friend fetch is not started while offline.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			PopupUtil.Show("error_nointernet", true);

			return;
		}

		if (!SocialNetwork.IsLoggedInToNetwork(TSSocialNetwork.Facebook))
		{
			SocialNetwork.LoginToNetwork(TSSocialNetwork.Facebook, FacebookLoginResponseAndOpenFriendList);
		}
		else
		{
			// When already logged in, the login callback is called directly with success so both
			// paths share one code route.
			FacebookLoginResponseAndOpenFriendList(true, string.Empty);
		}
	}

	private void FacebookLoginResponseAndOpenFriendList(bool success, string errorMessage)
	{
		if (success)
		{
			OpenFacebookList();
		}
	}

	public void OnStartMatchClicked(MatchLobbyInfoObj mpLobbyInfoObject)
	{
		if (inputDisabled)
		{
			return;
		}

		inputDisabled = true;

		string matchId = mpLobbyInfoObject.MatchId;

		MultiplayerController.SelectMatch(mpLobbyInfoObject);

		StartCoroutine(DownloadMatchObject(matchId));
	}

	/// <summary>
	/// There is no inputDisabled guard here; the friend match goes to the ride selection screen
	/// instead of downloading.
	/// </summary>
	public void OnStartFacebookMatchClicked(FacebookPlayerData fbPlayerData)
	{
		MultiplayerController.PrepareToCreateNewFacebookMatch(fbPlayerData);

		selectionViewController.SetSelection(LevelSelectionType.Endless, SelectionType.Ride);

		NavigationController.PushViewController(selectionViewController, true);
	}

	public void OnInviteAFacebookFriendClicked()
	{
		if (inputDisabled)
		{
			return;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			PopupUtil.Show("error_nointernet", true);

			return;
		}

		if (!SocialNetwork.IsLoggedInToNetwork(TSSocialNetwork.Facebook))
		{
			SocialNetwork.LoginToNetwork(TSSocialNetwork.Facebook, FacebookLoginResponseAndSendInvite);
		}
		else
		{
			FacebookLoginResponseAndSendInvite(true, string.Empty);
		}
	}

	private void FacebookLoginResponseAndSendInvite(bool success, string errorMessage)
	{
		if (success)
		{
			// The first request lists only friends who do not use the app yet; the callback then
			// sends the invite to the recipients chosen there.
			List<object> filters = new List<object>()
			{
				"app_non_users"
			};

			Facebook.Unity.FB.AppRequest(
				"Hey I just challenged you, can you beat my score?", // message
				null, // to
				filters, // filters
				null, // excludeIDs
				0, // maxRecipients
				string.Empty, // data
				"Uphill Rush Challenge!", // title
				OnFacebookInviteSent);
		}
	}

	private void OnFacebookInviteSent(Facebook.Unity.IAppRequestResult result)
	{
		if (FBAPIUtil.IsValidResult(result))
		{
			Facebook.Unity.FB.AppRequest(
				"Hey I just challenged you, can you beat my score?", // message
				result.To, // to
				null, // filters
				null, // excludeIDs
				null, // maxRecipients
				string.Empty, // data
				"Uphill Rush Challenge!", // title
				null);
		}
	}

	private void OnClickRateAppConfirm()
	{
		RateAppView.OpenAppStore();

		Back();
	}
}
