/*
 * Drives the in-game pause screen. It picks which menu to show (observer, endless/multiplayer,
 * normal or tutorial), shows a timer, and handles continue, retry, settings, menu, tutorial skip,
 * and the observer watch-again and race actions. A ticket-paid retry falls back to TicketUtil when
 * tickets run short. A video watched there grants one ticket and retries straight away. isShowing
 * is set while the view is visible, and most button handlers return early without it. Ad
 * availability is kept in isAdAvailable by asynchronous requests, which are never made for players
 * who have bought any IAP.
 */
using System.Collections;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public sealed class PausedViewController : TSViewController
{
	[Header("Parent Gameobjects.")]
	[SerializeField] private GameObject menuMultiplayer;
	[SerializeField] private GameObject menuNormal;
	[SerializeField] private GameObject menuNormalRetryTicketIcon;
	[SerializeField] private GameObject menuObserver;
	[SerializeField] private GameObject menuTutorial;
	[Header("Texts.")]
	[SerializeField] private Text timerTextGraphic;
	[Header("External elements.")]
	[SerializeField] private SettingsViewController settingsViewController;

	/// <summary>
	/// True from a completed ViewWillAppear until ViewWillDisappear. If ViewWillAppear returns at
	/// its null check, the flag is not set and every guarded button does nothing.
	/// </summary>
	private bool isShowing;
	/// <summary>
	/// Written only by SpilAds availability callbacks. It is passed to TicketUtil as the video
	/// option.
	/// </summary>
	private bool isAdAvailable;

	
	#region Convenience Accessors
	
	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}
	
	private GameController GameController
	{
		get { return Singleton<GameController>.Instance; }
	}

	private ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}

	private DailyChallengeController DailyChallengeController
	{
		get { return Singleton<DailyChallengeController>.Instance; }
	}

	private LevelManager LevelManager
	{
		get { return LevelManager.Instance; }
	}

	#endregion
	
	
	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);
		
		if (GameController == null || LevelManager == null || DataSheet == null)
		{
			return;
		}

		// A tutorial state of -1 counts as a normal, non-tutorial game.
		var isNormalGame = TutorialManager.TutorialState == -1;
		var isEndless = GameController.IsEndlessMode();

		isShowing = true;

		// In observer mode only the observer menu is activated. The other menus, the timer and the
		// ad request are all skipped.
		if (menuObserver != null && GameController.IsObserving)
		{
			menuObserver.SetActive(true);
			return;
		}

		if (menuMultiplayer != null)
		{
			// Endless modes get the multiplayer menu. Otherwise the normal menu or the tutorial
			// menu shows, depending on the tutorial state.
			menuMultiplayer.SetActive(isEndless);
		}
		if (menuNormal != null)
		{
			menuNormal.SetActive(isNormalGame && !isEndless);
		}
		if (menuNormalRetryTicketIcon != null)
		{
			// The retry ticket icon is hidden in UserCreated mode, where retries are free.
			menuNormalRetryTicketIcon.SetActive(GameController.GameMode != GameMode.UserCreated);
		}
		if (menuTutorial != null)
		{
			menuTutorial.SetActive(!isNormalGame && !isEndless);
		}

		#region Timer.
		if (timerTextGraphic && LevelManager.scoreManager != null)
		{
			float time = LevelManager.scoreManager.GameTime;
			// In endless modes the timer counts down. For example, a 180-second multiplayer limit
			// with GameTime 45.5 shows 134.5 seconds. Endless modes other than Multiplayer use the
			// daily challenge limit.
			if (isEndless)
			{
				if (GameController.GameMode == GameMode.Multiplayer)
				{
					time = DataSheet.Settings.GetInt("multiplayer_max_time_in_seconds") - time;
				}
				else
				{
					time = DataSheet.Settings.GetInt("dailychallenge_max_time_in_seconds") - time;
				}
			}

			timerTextGraphic.text = TimeToStringUtil.SecondsToStringMMSSZZ(time);
		}
#endregion
	
		if (!PlayerData.purchasedAnyIAP)
			SpilAds.RequestAvailable(enumAdType.RewardVideo, success => { isAdAvailable = success; });
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		UREvents.SetCurrentScreen("Pause");
	}

	private void NotEnoughTickets()
	{
		TicketUtil.HandleNotEnoughTickets(false, null, () =>
		{
			PlayerData.navigateToToken = NavigateToType.Store;
			PlayerData.navigateToTokenTwo = NavigateToType.None;
			GameController.LoadMainMenuScene(false, true, false);
		});
	}

	/// <summary>
	/// Charges one ticket for the observer actions. When the player is short, it shows the ticket
	/// popup with no video option and returns false.
	/// </summary>
	private bool PayTicket()
	{
		const int ticketsNeeded = 1;
		bool HasEnoughTickets = PlayerData.Currencies.HasEnoughTicketsForValue(ticketsNeeded);
		if (!HasEnoughTickets)
		{
			NotEnoughTickets();
			return false;
		}
		else
		{
			PlayerData.Currencies.AddTickets(-ticketsNeeded, "Rewatch Observer Match ( Daily Challenge )", "Game Results", trackDifference: true);
			SpilWalletUtil.SendWalletEvent("Rewatch Observer Match ( Daily Challenge )");
			return true;
		}
	}

	private void OnApplicationFocus(bool isFocused)
	{
		if (isAdAvailable || PlayerData.purchasedAnyIAP)
			return;
		if (isFocused)
			StartCoroutine(ReFocusAdAvailable());
	}

	private IEnumerator ReFocusAdAvailable()
	{
		if (PlayerData.purchasedAnyIAP)
			yield break;
		// Waits 0.5 seconds after focus returns before asking for ad availability.
		yield return CoroutineUtil.WaitForSeconds(0.5f);
		SpilAds.RequestAvailable(enumAdType.RewardVideo, success => { isAdAvailable = success; });
	}

	public override void ViewWillDisappear(bool animated)
	{
		isShowing = false;
		base.ViewWillDisappear(animated);
	}

	public void OnRetryButtonClick()
	{
		if (!isShowing)
		{
			return;
		}
		
		// UserCreated retries are free and are handled before any ticket check.
		if (GameController.GameMode == GameMode.UserCreated)
		{
			LevelManager.SetCheckPoint(null, Vector3.zero, default(Quaternion)); // No checkpoints in this game mode
			LevelManager.ResetGame(true, true);
			
			NavigationController.PopViewController(true);
			return;
		}
		
		var ticketsNeeded = 1;

		var HasEnoughTickets = PlayerData.Currencies.HasEnoughTicketsForValue(ticketsNeeded);
		// AddTickets runs only when HasEnoughTickets is true. Any failure falls through to
		// TicketUtil.
		if (HasEnoughTickets && PlayerData.Currencies.AddTickets(-ticketsNeeded, "Retry Game", "Game Paused", trackDifference: true))
		{
			SpilWalletUtil.SendWalletEvent("Retry Game");

			LevelManager.SetCheckPoint(null, Vector3.zero, default(Quaternion)); // No checkpoints in this game mode
			LevelManager.ResetGame(true, true);

			NavigationController.PopViewController(true);
		}
		else
		{
			TicketUtil.HandleNotEnoughTickets(isAdAvailable, OnVideoWatched, OnPopupToStore);
		}
	}

	private void OnVideoWatched(bool success)
	{
		// The granted ticket is spent at once by OnRetryButtonClick, so the balance ends where it
		// started. In UserCreated mode the retry is free and the ticket is kept.
		if (success)
		{
			var ticketReward = 1;
			PlayerData.Currencies.AddTickets(ticketReward, SpilWalletUtil.Reason_RewardAds, "Game Paused", trackDifference: true);
			SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_RewardAds);
			OnRetryButtonClick();
		}
		else if (!PlayerData.purchasedAnyIAP)
		{
			SpilAds.RequestAvailable(enumAdType.RewardVideo, available => { isAdAvailable = available; });
		}
	}

	private void OnPopupToStore()
	{
		PlayerData.navigateToToken = NavigateToType.Store;
		GameController.LoadMainMenuScene(false, true, false);
	}

	public void OnContinueButtonClick()
	{
		if (!isShowing)
		{
			return;
		}

		// Resumes play before popping this view off the navigation stack.
		LevelManager.ResumeGame();
		NavigationController.PopViewController(true);
	}

	public void OnSettingsButtonClick()
	{
		// Unlike the other handlers, this one has no isShowing guard. It marks settings as in-game
		// before pushing that view.
		if (settingsViewController != null)
		{
			settingsViewController.SetIsInGame(true);
			NavigationController.PushViewController(settingsViewController);
		}
	}

	public void OnMenuButtonClick()
	{
		if (!isShowing)
		{
			return;
		}
		
		string tryoutIdentifier = PlayerData.TryOuts.CurrentTryingOutIdentifier;
		// A tryout session counts as ending here only when its identifier is a character or a
		// ride.
		if(!string.IsNullOrEmpty(tryoutIdentifier))
		{
			bool isCharacter = IdentifierUtil.IsCharacterId(tryoutIdentifier);
			bool isRide = IdentifierUtil.IsRideId(tryoutIdentifier);
			
			if((isCharacter || isRide) == true)
			{
				PlayerData.TryOuts.IsComingBackFromTryoutSession = true;
			}
		}
		
		GameController.NavigateToMainMenuFromGame();
	}

	public void OnClickedWatchButton()
	{
		if (!isShowing)
		{
			return;
		}

		if (PayTicket())
		{
			// Cleared before the pop so that a second click cannot pay again. The match then
			// restarts with (true, false).
			isShowing = false;
			NavigationController.PopViewController(true);
			LevelManager.ResetGame(true, false);
		}
	}

	public void OnClickedRaceButton()
	{
		if (!isShowing)
		{
			return;
		}

		if (PayTicket())
		{
			// After paying, the player leaves observer mode and starts the selected daily
			// challenge race as a campaign game.
			isShowing = false;
			DailyChallengeController.InsertEndlessTrackForSelectedDailyChallengeRace();
			
			GameController.SetObserverMode(false);
			GameController.InitializeDailyChallengeGameMode();
			GameController.StartCampaignGameFromGame(null, false);
		}
	}

	public void OnSkipTutorialButtonClick()
	{
		if (!isShowing)
		{
			return;
		}

		// Only confirming the popup ends the tutorial and returns to the main menu, through
		// OnSkipYes.
		PopupUtil.Show("PopupSkipTutorial", true, OnSkipYes);
	}

	private void OnSkipYes()
	{
		TutorialManager.Instance.EndTutorial();

		PlayerData.navigateToToken = NavigateToType.None;
		GameController.LoadMainMenuScene(false, true, false);
	}
	
	public override void Back()
	{
		// Back behaves like the continue button, so it also needs isShowing.
		OnContinueButtonClick();
	}
}
