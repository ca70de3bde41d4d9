/*
 * Shows the leaderboard for the selected level. Scores are fetched through LeaderboardController
 * in Normal mode and through SocialLeaderboards in Multiplayer mode, and the results are written
 * into the rows of a VisualRankingGroup. The rankings container shows when the player has a login
 * token, and always in Multiplayer and DailyChallenge modes; otherwise a Facebook connect overlay
 * shows instead. The radio-button handler is attached only while the view is visible, and a
 * successful Facebook login refreshes the screen and fetches scores again.
 */
using UnityEngine;
using TSGUI;
using System.Collections.Generic;

public sealed class RankingsDisplayViewController : TSViewController
{
	[SerializeField] private VisualRankingGroup rankingGroup;
	[SerializeField] private TSRadioButtonGroup buttonGroupScoreSelection;
	[SerializeField] private GameObject objectRankingsContainer;
    [SerializeField] private GameObject objectFacebookInFrontOfRankingsContainer;

	/// <summary>
	/// Both lists start with five empty responses, so the rows can be filled before any retrieval
	/// finishes.
	/// </summary>
	private List<ScoreRankResponse> friendRankings = new List<ScoreRankResponse>(){ new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse() };
	private List<ScoreRankResponse> worldRankings = new List<ScoreRankResponse>(){ new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse(), new ScoreRankResponse() };

	
	#region Convenience Accessors
	
	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}
	
	private ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}
	
	private SocialNetworkWrapper SocialNetwork
	{
		get { return Singleton<SocialNetworkWrapper>.Instance; }
	}

	private GameController GameController
	{
		get { return Singleton<GameController>.Instance; }
	}

	#endregion
	

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		// Paired with the removal in ViewWillDisappear, so repeated appearances never stack
		// duplicate handlers.
		buttonGroupScoreSelection.OnOptionSelected += OnScoreGroupSelectionChanged;

		UpdateValues();
	}

	public override void ViewWillDisappear(bool animated)
	{
		buttonGroupScoreSelection.OnOptionSelected -= OnScoreGroupSelectionChanged;

		base.ViewWillDisappear(animated);
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		UREvents.SetCurrentScreen("Normal Level Leaderboard");
	}

	private void UpdateValues()
	{
		// Multiplayer and DailyChallenge count as logged in whether or not a token exists.
		bool hasLoginToken = !string.IsNullOrEmpty(PlayerData.LoginToken) || GameController.GameMode == GameMode.Multiplayer;
		if (GameController.GameMode == GameMode.DailyChallenge)
		{
			hasLoginToken = true;
		}

		if (objectRankingsContainer != null)
		{
			objectRankingsContainer.SetActive(hasLoginToken);
		}

		if (objectFacebookInFrontOfRankingsContainer != null)
		{
			objectFacebookInFrontOfRankingsContainer.SetActive(!hasLoginToken);
		}

		// Only Normal and Multiplayer modes request scores. In other modes the rows keep whatever
		// they already hold.
		if (GameController.GameMode == GameMode.Normal)
		{
			LeaderboardController.Instance.RetrieveScores((int)PlayerData.selectedLevelIndex, 0, 5, true, OnLeaderboardRetrieved);
		}
		
		else if (GameController.GameMode == GameMode.Multiplayer)
		{
			SocialLeaderboards.Instance.RetrieveScores((int)PlayerData.selectedLevelIndex, OnLeaderboardRetrieved);
		}
	}

	private void FacebookLoginResponse(bool success, string errorMessage)
	{
		// UpdateValues already refreshes visibility and, in Normal mode, requests scores. The
		// request below runs whenever a token exists, whatever the mode.
		UpdateValues();
		
		if (!string.IsNullOrEmpty(PlayerData.LoginToken))
		{
			LeaderboardController.Instance.RetrieveScores((int)PlayerData.selectedLevelIndex, 0, 5, true, OnLeaderboardRetrieved);
		}
	}

	public void OnConnectWithFacebookButtonClick()
	{
		// Without a network connection, an error popup shows instead of the login attempt.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			PopupUtil.Show("error_nointernet", true, null);
		}
		else
		{
			SocialNetwork.LoginToNetwork(TSSocialNetwork.Facebook, FacebookLoginResponse);
		}
	}

	private void OnLeaderboardRetrieved(List<ScoreRankResponse> rankings)
	{
		bool hasLoginToken = !string.IsNullOrEmpty(PlayerData.LoginToken) || GameController.GameMode == GameMode.Multiplayer;
		if (GameController.GameMode == GameMode.DailyChallenge)
		{
			hasLoginToken = true;
		}
		
		if (objectRankingsContainer != null)
		{
			objectRankingsContainer.SetActive(hasLoginToken);
		}
		// A null or empty result leaves the stored rankings and the rows unchanged.
		if (rankings == null || rankings.Count == 0)
		{
			return;
		}

		// Because selected is always 0, every result replaces worldRankings and the world view is
		// redrawn.
		var selected = 0;

		if (selected == 0)
		{
			worldRankings = rankings;
		}
		else
		{
			friendRankings = rankings;
		}

		OnScoreGroupSelectionChanged(selected);
	}

	private void OnScoreGroupSelectionChanged(int selectedIndex)
	{
        if (selectedIndex == 0) //<-- WORLD !
        {
            // Fills only as many rows as both counts allow. For example, 3 rankings and 5 rows
            // update the first 3 rows and leave the last 2 as they were.
            for (int i = 0; i < worldRankings.Count && i < rankingGroup.ranksInGroup.Length; i++)
            {
                rankingGroup.ranksInGroup[i].SetRanking(worldRankings[i]);
            }
        }
        else if (selectedIndex == 1)  // <-- FRIENDS ...
        {
            // Index 1 also draws from worldRankings. friendRankings is never read by this method.
            for (int i = 0; i < worldRankings.Count && i < rankingGroup.ranksInGroup.Length; i++)
            {
                rankingGroup.ranksInGroup[i].SetRanking(worldRankings[i]);
            }
        }
        else // <-- FRIENDS DISABLED
        {
            for (int i = 0; i < worldRankings.Count && i < rankingGroup.ranksInGroup.Length; i++)
            {
                // For any other index, each row is given its index as text, an empty string and
                // zero.
                rankingGroup.ranksInGroup[i].SetRanking(i.ToString(), string.Empty , 0f , false);

            }
        }
   }

	public void OnClosebuttonClicked()
	{
		// Clicks are ignored during a navigation transition or while another view is on top.
		if (NavigationController.IsInTransition || NavigationController.TopViewController != this)
		{
			return;
		}

		Back();
	}

	public override void Back()
	{
		// Pops the whole navigation controller rather than a single view.
		NavigationController.PopNavigationController(true);
	}
}
