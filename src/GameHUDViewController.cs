/*
 * Runs the in-game HUD. Each frame it copies score, time, distance, lives and delayed score from
 * the level manager into text and image widgets, and it redraws a widget only when its cached
 * value changes. It also picks the end-of-run, pause, editor and challenge screens by game mode
 * and game-over reason, and pushes the matching child view controller onto the navigation
 * controller. Powerup button state is rebuilt from player data, datasheet costs, game state and
 * the fill of a cooldown image. On-screen buttons only set flags on the input controller. One call
 * arms the start countdown, and it plays once the view has appeared and no transition is running.
 */
using UnityEngine;
using TSGUI;
using TSGUI.Mobile;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public sealed class GameHUDViewController : TSViewController
{
	/// <summary>
	/// The Show* methods push these child controllers onto this view's navigation controller.
	/// IsShowingBlockingView compares the top view against most of them.
	/// </summary>
	[Header("ViewController Variables")]
	[SerializeField]
	PausedViewController pauseViewController;

	[SerializeField]
	GameFailedViewController gameOverViewController;

	[SerializeField]
	OutOfLivesViewController outOfLivesViewController;

	[SerializeField]
	GameOverNoLivesViewController gameOverNoLivesViewController;

    /// <summary>
    /// This is separate from gameOverNoLivesViewController. ShowGameOver pushes this one when the
    /// datasheet turns the lives mechanic off, and pushes the other when lives are on but the level
    /// has no checkpoint.
    /// </summary>
    [SerializeField]
    GameOverNoLivesViewController gameOverNoLivesMechanicViewController;

	/// <summary>
	/// ShowGameResults picks among the three results controllers: Normal mode uses this one,
	/// Multiplayer uses resultsMultiplayerViewController, and any mode other than those and
	/// DailyChallenge uses resultsOtherViewController.
	/// </summary>
	[SerializeField]
	ResultsViewController resultsNormalViewController;

	[SerializeField]
	ResultsViewController resultsOtherViewController;

	[SerializeField]
	ResultsViewController resultsMultiplayerViewController;

    [SerializeField]
    IngameDailyChallengeViewController ingameDailyChallengeViewController;

	[SerializeField]
	LevelEditorViewController levelEditorViewController;

	[SerializeField]
	PowerupViewController powerupViewController;

	[SerializeField]
	TestCompleteViewController testCompleteViewController;

    [SerializeField]
    RewatchDailyChallengeViewController rewatchDailyChallengeViewcontroller;
	
	[Header("Gameobjects")]
	[SerializeField]
	GameObject turboButtonGameObject;

	/// <summary>
	/// The buy and use colliders never show together. UpdatePowerupVisuals turns the buy collider
	/// on only when none of the selected powerup is held, and the use collider only when at least
	/// one is held. Both stay off during cooldown or when the game is not in the Playing state.
	/// </summary>
	[SerializeField]
	GameObject buyTurboPowerupCollider;

	[SerializeField]
	GameObject useTurboPowerupCollider;

	[SerializeField]
	GameObject heartsParentObj;

	[Header("Images")]
	[SerializeField]
	Image imageIconDiamondPowerup;

	/// <summary>
	/// Its fillAmount doubles as the cooldown state. Any value other than exactly 0 counts as
	/// cooldown and keeps both powerup colliders off.
	/// </summary>
	[SerializeField]
	Image imagePowerupCooldown;

	[SerializeField]
	Image imageIconGoldObstacles;

    [SerializeField]
    Image imageIconGoldTopLeft;

	[SerializeField]
	Image imagePowerupButton;

	/// <summary>
	/// OnPowerupUsed starts this coroutine on the level manager instance, not on this component.
	/// </summary>
	Coroutine powerupCooldownRoutine;
	
	[SerializeField]
	Image imagePowerupIcon;

	[Header("Texts")]
	[SerializeField]
	Text textPowerupCounter;

	[SerializeField]
	Text textGameTime;

	/// <summary>
	/// When this is assigned, Update draws the time here and textGameTime is not written.
	/// </summary>
	[SerializeField]
    ImageNumberTimer imageGameTime;

	[SerializeField]
	Text textGameDistance;

	[SerializeField]
	Text textGameScore;

	[SerializeField]
    Text textGoldAmount;

	[SerializeField]
	Text textPlayerLives;

	[SerializeField]
	Text textObstacleBonus;

	[SerializeField]
	Text textObstacleBonusMultiplier;

	[SerializeField]
    Text textDelayedScore;

	[SerializeField]
	Text textMultiplayerInfoAgainst;

	[SerializeField]
	List<TSEffectsGroup> countdownEffects;

	[SerializeField]
	List<TSEffectsGroup> checkpointEffects;

	/// <summary>
	/// Holds the stunt and obstacle bonus popup. Its out effects are scheduled to play after the
	/// score manager's multiplier duration.
	/// </summary>
	[SerializeField]
	ScoreEffectContainer obstacleBonusEffects;

	[SerializeField]
	List<TSEffectsGroup> lastSecondsCountdownEffects;

	[SerializeField]
	ScoreEffectContainer goldEffects;

	[SerializeField]
	List<TSEffectsGroup> multiplayerInfoEffects;

    [SerializeField]
    ParticleSystem delayedScoreParticleEffect;

	[Header("Powerup Button Colors")]
	[SerializeField]
	Color notEnoughDiamondsColor = Color.gray;

	[SerializeField]
	Color notEnoughDiamondsIconColor = Color.gray;

	[Header("Sprite References")]

    [SerializeField]
    Sprite iconGoldMediumNormal;

    [SerializeField]
    Sprite iconGoldMediumDoubled;

	[Header("Misc References")]
	[SerializeField]
	GameObject rotateLeftButton;

	[SerializeField]
	GameObject rotateRightButton;

	[SerializeField]
	GhostIndicator ghostIndicator;

	[Header("External objects")]
	[SerializeField]
	IAPInstantBuyCurrencyPopupView instantBuyDiamondsView;

	[SerializeField]
    IAPStoreView storeIAPPopupView;

	[Header("Effects")]
	[SerializeField]
	List<BetterUIContainer> betterUIContainers = new List<BetterUIContainer>();

    /// <summary>
    /// PlayStartCountdown stores this callback. OnReadyFinished calls it once and then clears it.
    /// </summary>
    System.Action onStartCountdownFinished;
    Coroutine interruptableStartCountdownCoroutine;

	/// <summary>
	/// This starts empty, so the first Update that sees a non-empty lives string writes it to the
	/// label.
	/// </summary>
	string lastVisualPlayerLivesRemaining = string.Empty;
	Coroutine obstacleBonusFadeOutDelayRoutine;
	Coroutine goldFadeOutDelayRoutine;

	/// <summary>
	/// Index into betterUIContainers of the panel now on screen, or -1 when none is shown.
	/// ShowBetterUI and HideBetterUI use it so only one panel is visible at a time.
	/// </summary>
	int currentBetterIndex = -1;

	/// <summary>
	/// The caches start at -1 so the first real value, such as a distance of 0, differs and gets
	/// drawn. previousDelayedScore starts at 0, so a delayed score of 0 is not written until it
	/// changes.
	/// </summary>
	int lastFurthestDistanceRounded = -1;
	int cachedGoldAmount = -1;
    long cachedGameScore = -1;
	float lastTimeInSeconds = -1;
	long previousDelayedScore;

    /// <summary>
    /// These accessors look up the singletons on every use and keep no reference, so each call sees
    /// whatever instance is current.
    /// </summary>
    PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }

    ParsedDataSheet Datasheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    GameController GameController
    {
        get 
        { 
            return GameController.Instance; 
        }
    }

    LevelManager LevelManager
    {
        get 
        { 
            return LevelManager.Instance; 
        }
    }

    InputController InputController
    {
        get
        { 
            return InputController.Instance; 
        }
    }

    /// <summary>
    /// Start runs as a coroutine so it can wait for player data before drawing anything.
    /// </summary>
    IEnumerator Start()
    {
        // With no level manager, both the registration and the first draw are skipped.
        if (!LevelManager.Exists)
            yield break;

        // Registers this HUD so the level manager can call into it.
        LevelManager.Instance.gameHUDViewController = this;

        // The visuals read PlayerData, so this waits frame by frame until it is loaded.
        while (PlayerData == null)
            yield return null;

        UpdateVisuals();

        UpdatePowerupVisuals();
    }

    /// <summary>
    /// Chooses which HUD groups are visible from the datasheet lives setting, the game mode and the
    /// player's control type. Start calls it once, after PlayerData is loaded.
    /// </summary>
    void UpdateVisuals()
    {
		bool isLivesDisabled = Datasheet.Settings.GetBool("dont_use_lives_mechanic");
		if (heartsParentObj != null)
		{
			heartsParentObj.SetActive(!isLivesDisabled);
		}

		bool isEndlessMode = GameController.IsEndlessMode();
		bool isLevelEditor = GameController.GameMode == GameMode.UserCreated;
		// The distance label is reset to "0 m" only in endless and level-editor modes. Those are
		// also the only modes where its parent is shown below and where Update writes it.
		if (isEndlessMode || isLevelEditor)
		{
			textGameDistance.text = "0 m";
		}

		if (textGameTime != null)
		{
			// The time container is shown in every mode. The distance container is shown only in
			// the two modes above.
			textGameTime.transform.parent.gameObject.SetActive(true);
		}

		if (textGameDistance != null)
		{
			textGameDistance.transform.parent.gameObject.SetActive(isEndlessMode || isLevelEditor);
		}

		bool useButtons = PlayerData.activeControlType == PlayerControlType.Buttons;

		if (rotateLeftButton != null)
		{
			rotateLeftButton.SetActive(useButtons);
		}

		if (rotateRightButton != null)
		{
			rotateRightButton.SetActive(useButtons);
		}

        // Tutorial state 2 overrides the control-type choice and hides both rotate buttons.
        // ShowRotateButtons can turn them on again.
        if(TutorialManager.TutorialState == 2)
        {
            rotateLeftButton.SetActive(false);
            rotateRightButton.SetActive(false);
        }
    }

    public void SetPowerupAdAvailable(bool adAvailable)
    {
        if (powerupViewController != null)
        {
            powerupViewController.SetAdAvailable(adAvailable);
        }
    }

    /// <summary>
    /// Returns true when the local top view is one of the results, failure, out-of-lives, daily
    /// challenge or rewatch controllers. Pause, powerup, level editor and test-complete views are
    /// not checked, so it returns false while they are on top.
    /// </summary>
    public bool IsShowingBlockingView()
    {
        return NavigationController.LocalTopViewController == resultsNormalViewController ||
		NavigationController.LocalTopViewController == resultsOtherViewController ||
		NavigationController.LocalTopViewController == outOfLivesViewController ||
		NavigationController.LocalTopViewController == gameOverNoLivesViewController ||
		NavigationController.LocalTopViewController == gameOverViewController ||
		NavigationController.LocalTopViewController == resultsMultiplayerViewController ||
        NavigationController.LocalTopViewController == ingameDailyChallengeViewController ||
        NavigationController.LocalTopViewController == rewatchDailyChallengeViewcontroller ||
        NavigationController.LocalTopViewController == gameOverNoLivesMechanicViewController;
    }

	public void ShowRotateButtons()
	{
		rotateLeftButton.SetActive(true);
		rotateRightButton.SetActive(true);
	}

    /// <summary>
    /// Swaps both gold icons between the normal and doubled sprites. SetNativeSize then resizes
    /// each image to match its new sprite.
    /// </summary>
    public void SetCoinDoublerActive(bool enabled)
    {
        imageIconGoldObstacles.sprite = (enabled == false) ? iconGoldMediumNormal : iconGoldMediumDoubled;
        imageIconGoldObstacles.SetNativeSize();

		imageIconGoldTopLeft.sprite = (enabled == false) ? iconGoldMediumNormal : iconGoldMediumDoubled;
        imageIconGoldTopLeft.SetNativeSize();
    }

	#region ViewController overrides

    /// <summary>
    /// ViewWillAppear clears this flag and ViewWillDisappear sets it. While it is true, Update
    /// returns at once and the HUD stops refreshing.
    /// </summary>
    bool willDisappear = false;

	public override void ViewWillAppear(bool animated)
	{
        base.ViewWillAppear(animated);

        willDisappear = false;
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

        // PlayStartCountdown only raises the flag. The countdown starts here or in the first
        // Update where the navigation controller is not in transition, whichever comes first.
        // Clearing the flag makes it play only once per request.
        if (shouldPlayStartCountDown)
        {
            PlayStartCountdownInternal();
            shouldPlayStartCountDown = false;
        }

        if (ghostIndicator != null)
            ghostIndicator.ShowIndicator();


		// Reports the current screen name, built from the game mode string.
		UREvents.SetCurrentScreen("Ingame " + GameController.GetGameModeString());
    }

    public override void ViewWillDisappear(bool animated)
    {
        base.ViewWillDisappear(animated);

        willDisappear = true;
		if (ghostIndicator != null)
			ghostIndicator.HideIndicator();
    }
	#endregion

	#region Unity callbacks
    /// <summary>
    /// Keeps the HUD in step with the level manager. Each block compares against a cached value and
    /// writes to its widget only on change, which avoids rebuilding UI text every frame.
    /// </summary>
    void Update ()
    {
		if (willDisappear)
			return;

        if(!LevelManager.Exists)
            return;

        if (NavigationController != null && !NavigationController.IsInTransition && shouldPlayStartCountDown)
        {
            PlayStartCountdownInternal();
            shouldPlayStartCountDown = false;
        }

        if (textGameScore != null)
        {
            var score = LevelManager.Instance.CurrentScore;
            // In endless mode the cache is not updated, so the score label keeps its last value
            // while this comparison stays true.
            if (cachedGameScore != score)
            {
                if (!GameController.IsEndlessMode())
                {
                    cachedGameScore = score;
                    textGameScore.text = cachedGameScore.ToString();
                }
            }

            var amount = 0;
            if (cachedGoldAmount != amount && textGoldAmount != null)
            {
                cachedGoldAmount = amount;
                textGoldAmount.text = cachedGoldAmount.ToString();
            }
        }
#region Text for player lives
		// Lives arrive as a ready-made string, so the string itself is compared and copied.
		if (textPlayerLives != null && (lastVisualPlayerLivesRemaining != LevelManager.VisualPlayerLivesRemaining))
        {
			lastVisualPlayerLivesRemaining = LevelManager.VisualPlayerLivesRemaining;
			textPlayerLives.text = LevelManager.VisualPlayerLivesRemaining;
		}
#endregion
		bool isLevelEditor = GameController.GameMode == GameMode.UserCreated;
		// Multiplayer uses its own time limit. Every other mode uses the daily challenge limit,
		// and the limit is only read in endless mode.
		float maxSeconds = GameController.GameMode == GameMode.Multiplayer ? LevelManager.MaxSecondsForMultiplayer : LevelManager.MaxSecondsForDailyChallenge;
		
        if (imageGameTime != null)
        {
            // In endless mode the time counts down from the limit: with a limit of 60 s and a
            // GameTime of 12.5 s it shows 47.5. In other modes it shows the elapsed GameTime.
            var gameTimeNew = !GameController.IsEndlessMode() ? LevelManager.GameTime : maxSeconds - LevelManager.GameTime;
            if (lastTimeInSeconds != gameTimeNew)
            {
                imageGameTime.SetToTime(gameTimeNew);
                lastTimeInSeconds = gameTimeNew;
            }
        }
        else if (textGameTime != null)
        {
            // Only runs when no image timer is assigned. It uses the same elapsed-or-remaining
            // rule as the image timer, formatted as text.
            var gameTimeOld = !GameController.IsEndlessMode() ? LevelManager.GameTime : maxSeconds - LevelManager.GameTime;
            if (lastTimeInSeconds != gameTimeOld)
            {
                textGameTime.text = TimeToStringUtil.SecondsToStringMMSSZZ(gameTimeOld);
                lastTimeInSeconds = gameTimeOld;
            }
        }

        // Distance is rounded to whole metres before comparing, so 12.4 and 12.6 give 12 and 13,
        // and changes under a metre cause no redraw.
        int furthestDistanceRounded = Mathf.RoundToInt(LevelManager.FurthestDistance);
        if (textGameDistance != null)
        {
			if (GameController.IsEndlessMode() || isLevelEditor)
            {
                if(furthestDistanceRounded != lastFurthestDistanceRounded)
				{
					lastFurthestDistanceRounded = furthestDistanceRounded;
					textGameDistance.text = lastFurthestDistanceRounded + " m";
				}
            }
        }

        if (textDelayedScore != null)
        {
            // The delayed score is read from the level manager's score manager each frame.
            long newDelayed = LevelManager.scoreManager.DelayedScore;
            if (previousDelayedScore != newDelayed)
            {
                textDelayedScore.text = newDelayed.ToString();
                previousDelayedScore = newDelayed;
            }
        }
    }
    #endregion

    /// <summary>
    /// Resets the player HUD.
    /// </summary>
    /// <param name="score">The score.</param>
    public void Reset(ObscuredLong score)
    {
        if (textGoldAmount != null)
            textGoldAmount.text = score.ToString();

        if (powerupCooldownRoutine != null)
            StopCoroutine(powerupCooldownRoutine);

        UpdatePowerupVisuals();

        if (imagePowerupCooldown != null)
            imagePowerupCooldown.fillAmount = 0;
    }

    /// <summary>
    /// Rebuilds the turbo powerup widgets from the tutorial state, game mode, held count, diamond
    /// balance, game state and cooldown fill. Start, OnPowerupUsed, the cooldown routine, Reset and
    /// OnReadyFinished all call it.
    /// </summary>
    public void UpdatePowerupVisuals()
    {
        // Any tutorial state other than -1, or any mode other than Normal, hides the turbo button
        // and returns early. The other powerup widgets are left as they were.
        bool isForceHide = TutorialManager.TutorialState != -1 || GameController.GameMode != GameMode.Normal;
        if (turboButtonGameObject != null)
        {
            turboButtonGameObject.SetActive(!isForceHide);
        }
        if(isForceHide)
        {
            return;
        }

        int selectedCount = PlayerData.Powerups.GetSelectedPowerupCount();
        bool isZeroCount = selectedCount == 0;
        bool isPlaying = LevelManager.GameState == GameState.Playing;

        string selectedPowerupIdentifier = PlayerData.Powerups.GetSelectedPowerupIdentifier();
        DataPowerup powerup = Datasheet.Powerups.GetPowerupByIdentifier(selectedPowerupIdentifier);

		// If the selected identifier matches no datasheet powerup, the rest of the widgets are
		// left untouched.
		if (powerup == null)
			return;

        if (imageIconDiamondPowerup != null)
        {
            imageIconDiamondPowerup.gameObject.SetActive(isZeroCount);
        }

        if (textPowerupCounter != null)
        {
            if (!isZeroCount)
            {
                textPowerupCounter.text = selectedCount.ToString();
            }

            textPowerupCounter.gameObject.SetActive(!isZeroCount);
        }

		// The powerup is usable if one is held or the player can pay its diamond cost. For
		// example, with a count of 0, a cost of 50 and 30 diamonds this is false and the button is
		// tinted; with a count of 2 it is true whatever the balance.
		bool canBeUsedByDiamonds = !isZeroCount || (bool)PlayerData.Currencies.HasEnoughDiamondsForValue((int)powerup.diamondCost);
        if (imagePowerupButton != null)
        {
			imagePowerupButton.color = (canBeUsedByDiamonds && isPlaying) ? Color.white : notEnoughDiamondsColor;
        }

        if (imagePowerupIcon != null)
        {
			imagePowerupIcon.color = (canBeUsedByDiamonds && isPlaying) ? Color.white : notEnoughDiamondsIconColor;
        }

		// An exact zero check is used because the cooldown routine and Reset set the fill to
		// exactly 0f.
		bool notInCooldown = imagePowerupCooldown.fillAmount == 0;
        if (buyTurboPowerupCollider != null)
        {
            buyTurboPowerupCollider.SetActive((isZeroCount && notInCooldown && isPlaying));
        }

        if (useTurboPowerupCollider != null)
        {
            useTurboPowerupCollider.SetActive((!isZeroCount && notInCooldown && isPlaying));
        }
    }

#region Powerups

	/// <summary>
	/// Stores the callback on the powerup view before pushing it.
	/// </summary>
	public void ShowPowerups(System.Action onPowerupSelected)
    {
        powerupViewController.onPowerupSelectedCallback = onPowerupSelected;
        NavigationController.PushViewController(powerupViewController);
    }

    /// <summary>
    /// The same daily challenge controller serves as the start screen here and as the results
    /// screen in ShowGameResults. SetIsResultsScreen tells it which role to play.
    /// </summary>
    public void ShowDailyChallengeStartScreen(System.Action onClickedStartButton)
    {
        ingameDailyChallengeViewController.OnClickedStartButtonCallback = onClickedStartButton;
        ingameDailyChallengeViewController.SetIsResultsScreen(false);

        NavigationController.PushViewController(ingameDailyChallengeViewController);
    }

    /// <summary>
    /// Reacts only when the used powerup matches the selected one, compared as obscured strings.
    /// Other identifiers are ignored.
    /// </summary>
    public void OnPowerupUsed(ObscuredString powerupIdentifier)
    {
        if ((ObscuredString)PlayerData.Powerups.GetSelectedPowerupIdentifier() != powerupIdentifier)
        {
            return;
        }

        UpdatePowerupVisuals();
		// Clears the input flag that OnButtonPowerupPress and OnButtonBuyPowerupPress set.
		InputController.menuPowerupUsed = false;

        
		if(!string.IsNullOrEmpty(PlayerData.Powerups.GetSelectedPowerupIdentifier()))
		{
        	if (powerupCooldownRoutine != null)
        	    LevelManager.Instance.StopCoroutine(powerupCooldownRoutine);
        
        	// Any running cooldown is stopped before a new one starts, so only one coroutine
        	// drives the fill image.
        	powerupCooldownRoutine = LevelManager.Instance.StartCoroutine(PowerupCooldownRoutine());
		}
    }

    /// <summary>
    /// Runs a fixed 15 s cooldown in which the fill falls linearly from 1 to 0. For example, 6 s in
    /// gives normTime 0.4 and a fill of 0.6. Mathf.Min clamps normTime to exactly 1, which ends the
    /// loop.
    /// </summary>
    IEnumerator PowerupCooldownRoutine()
    {
		imagePowerupCooldown.gameObject.SetActive (true);
        // Prevent starting the powerup from another touch stream.
        imagePowerupCooldown.fillAmount = 1;

        // With the fill at 1, this redraw turns both colliders off right away.
        UpdatePowerupVisuals();

		float duration = 15f;
        float startTime = Time.time;
        float normTime = 0f;

		do
        {
            // Guards against dividing by zero. A duration of 0 or less finishes on the first pass.
            if (duration > 0)
            {
                normTime = Mathf.Min((Time.time - startTime) / duration, 1f);
            }
            else
            {
                normTime = 1f;
            }

            imagePowerupCooldown.fillAmount = Mathf.Lerp(1f, 0f, normTime);

            yield return null;
        }
        while (normTime != 1f);

        // Setting exactly 0 makes the notInCooldown check pass in the redraw that follows.
        imagePowerupCooldown.fillAmount = 0f;

        imagePowerupCooldown.gameObject.SetActive (false);
        UpdatePowerupVisuals();
    }
#endregion

    /// <summary>
    /// Hides any better-ride panel first, then pushes a results screen. Observing a replay wins
    /// over every game mode; after that the mode decides.
    /// </summary>
    public void ShowGameResults(bool reachedNewHighscore = false, bool isPlayerDead = false)
    {
        HideBetterUI();

		if (GameController.IsObserving)
		{ 
			NavigationController.PushViewController(rewatchDailyChallengeViewcontroller);
		}
		else if (GameController.GameMode == GameMode.Normal)
        {
			resultsNormalViewController.SetHighScoreAchieved(reachedNewHighscore);
			resultsNormalViewController.PlayResultsAnimation = true;
			resultsNormalViewController.SetResultsReasonText(isPlayerDead);
            NavigationController.PushViewController(resultsNormalViewController);
        }
		else if (GameController.GameMode == GameMode.Multiplayer)
        {
			resultsMultiplayerViewController.PlayResultsAnimation = true;
            NavigationController.PushViewController(resultsMultiplayerViewController);
        }else if(GameController.GameMode == GameMode.DailyChallenge) {
			ingameDailyChallengeViewController.SetIsResultsScreen(true);
            NavigationController.PushViewController(ingameDailyChallengeViewController);
        }
        else
        {
			resultsOtherViewController.SetHighScoreAchieved(reachedNewHighscore);
			resultsOtherViewController.PlayResultsAnimation = true;
			resultsOtherViewController.SetResultsReasonText(isPlayerDead);
            NavigationController.PushViewController(resultsOtherViewController);
        }
    }

    /// <summary>
    /// Does nothing unless this HUD is the top view. A call made while another screen covers the
    /// HUD is dropped.
    /// </summary>
    public void ShowTestComplete()
    {	
       if(NavigationController.TopViewController == this)
        {
            HideBetterUI();

            NavigationController.PushViewController(testCompleteViewController);
        }
    }

    /// <summary>
    /// Uses the same top-view guard as ShowTestComplete. In endless mode it hides the better-ride
    /// panel and returns without pushing a screen.
    /// </summary>
    public void ShowGameOver(GameOverReason reason)
    {
        if(NavigationController.TopViewController == this)
        {
            HideBetterUI();

            // A non-empty checkpoint identifier means the level has checkpoints. When the lives
            // mechanic is on, that picks outOfLivesViewController over
            // gameOverNoLivesViewController.
            bool hasCheckpoints = !string.IsNullOrEmpty(LevelManager.Instance.currentCheckpointIdentifier);

            if (GameController.IsEndlessMode())
            {
                return;
            }
            else if (reason == GameOverReason.OutOfLives)
            {
                bool isLivesDisabled = Datasheet.Settings.GetBool("dont_use_lives_mechanic");
                if (isLivesDisabled)
                {
                    NavigationController.PushViewController(gameOverNoLivesMechanicViewController);
                }
                else
                {
                    if (hasCheckpoints)
                    {
                        NavigationController.PushViewController(outOfLivesViewController);
                    }
                    else
                    {
                        NavigationController.PushViewController(gameOverNoLivesViewController);
                    }
                }

            }
            else
            {
                // Every reason other than OutOfLives shows the generic failure screen.
                NavigationController.PushViewController(gameOverViewController);
            }
        }
    }

    public void ShowPause()
    {
        HideBetterUI();

        NavigationController.PushViewController(pauseViewController);
    }

    public void ShowLevelEditor()
    {
        HideBetterUI();

        NavigationController.PushViewController(levelEditorViewController);
    }

	/// <summary>
	/// Each effect's tweens are reset before playing, so a repeat call restarts them from the
	/// beginning.
	/// </summary>
	public void PlayLastSecondsCountdown()
	{
		for (var i = 0; i < lastSecondsCountdownEffects.Count; i++)
		{
			lastSecondsCountdownEffects[i].ResetTweensManual();
			lastSecondsCountdownEffects[i].Play(true);
		}
	}

    bool shouldPlayStartCountDown = false;
    /// <summary>
    /// Only arms the countdown and stores the callback. A second call before it plays replaces the
    /// earlier callback.
    /// </summary>
    public void PlayStartCountdown(System.Action onStartCountdownFinished)
    {
        shouldPlayStartCountDown = true;
        this.onStartCountdownFinished = onStartCountdownFinished;
    }

    void PlayStartCountdownInternal()
    {
        // After 1.8 s OnReadyFinished runs, unless InterruptStartCountdown stops the coroutine
        // first.
        interruptableStartCountdownCoroutine = StartCoroutine(InterruptableStartCountdown(1.8f));

        for (var i = 0; i < countdownEffects.Count; i++)
        {
            var effect = countdownEffects[i];

            effect.ResetTweensManual();
            effect.Play(true);
        }
    }

    IEnumerator InterruptableStartCountdown(float duration)
    {
        yield return CoroutineUtil.WaitForSecondsRealtime(duration);
        OnReadyFinished();
    }

    /// <summary>
    /// Stops only the waiting coroutine. The countdown effects keep playing, and the stored
    /// callback stays until OnReadyFinished runs.
    /// </summary>
    public void InterruptStartCountdown()
    {
        if (interruptableStartCountdownCoroutine != null)
        {
            StopCoroutine(interruptableStartCountdownCoroutine);
        }
    }

    /// <summary>
    /// Ends the start countdown. It fires the stored callback, shows or hides the ghost indicator,
    /// shows multiplayer info in Multiplayer mode, and redraws the powerup widgets.
    /// </summary>
    public void OnReadyFinished()
    {
        if (onStartCountdownFinished != null)
        {
            onStartCountdownFinished();
        }
        // Clearing the callback means a later call, from the timer or from outside, won't run it
        // again.
        onStartCountdownFinished = null;

        if (ghostIndicator != null)
        {
            bool enableGhost = LevelManager.GhostPlayer != null;

            // The indicator is shown only when the level has a ghost player, and then it targets
            // that ghost.
            ghostIndicator.gameObject.SetActive(enableGhost);
            if (enableGhost)
            {
                ghostIndicator.SetGhostTarget(LevelManager.GhostPlayer);
            }
        }

        if (GameController.GameMode == GameMode.Multiplayer)
        {
            ShowMultiplayerInfo();
        }

        UpdatePowerupVisuals();
    }

	/// <summary>
	/// Shows one better-ride panel at a time. The call is ignored while a panel is visible or when
	/// the index is past the end of the list.
	/// </summary>
	public void ShowBetterUI(int indexToShow)
	{
		if (currentBetterIndex != -1) //a ui is already visible
		{
			return;
		}

		if (indexToShow >= betterUIContainers.Count)
		{
			return;
		}

		currentBetterIndex = indexToShow;

		BetterUIContainer container = betterUIContainers[currentBetterIndex];

		if (container.rideImage != null)
		{
			string name = null;
			// Index 0 shows the recommended ride for the selected level, and index 1 shows the
			// player's main selected skin. The image changes only when the sprite load succeeds;
			// otherwise the previous sprite stays.
			if (currentBetterIndex == 0)
			{
				name = GameController.DataSheet.Levels.GetRecommendedRideById(PlayerData.selectedLevelIndex);
			}
			else if (currentBetterIndex == 1)
			{
				name = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
			}

			string path = "GUI/Rides/Large/" + name;
			Sprite sprite = TRResources.Load<Sprite>(path);

			if (sprite != null)
			{
				container.rideImage.sprite = sprite;
			}
		}

		for (var i = 0; i < container.panelInEffects.Count; i++)
		{
			container.panelInEffects[i].Play();
		}
	}
	
	/// <summary>
	/// Plays the visible panel's out effects and sets the index back to -1 so another panel can be
	/// shown. Every screen push in this class calls it first.
	/// </summary>
	public void HideBetterUI()
	{
		if (currentBetterIndex == -1) //currently no ui showing
		{
			return;
		}

		if (currentBetterIndex >= betterUIContainers.Count)
		{
			return;
		}

		BetterUIContainer container = betterUIContainers[currentBetterIndex];
		for (var i = 0; i < container.panelOutEffects.Count; i++)
		{
			container.panelOutEffects[i].Play();
		}
		currentBetterIndex = -1;
	}

	/// <summary>
	/// Replays the multiplayer info effects and sets the opponent line from the multiplayer state.
	/// Creating a new match and recording an existing match both use the "race for" text with the
	/// other player's name.
	/// </summary>
	public void ShowMultiplayerInfo()
	{
		for (int i = 0; i < multiplayerInfoEffects.Count; i++)
		{
			var effect = multiplayerInfoEffects[i];

			effect.ResetTweensManual();
			effect.Play(true);
		}

		if (Singleton<MultiplayerController>.Instance.MultiplayerState == MultiplayerStateType.PlayAgainstRandom)
		{
			textMultiplayerInfoAgainst.text = TSLocalization.GetTranslation("title_recording_race_for_random");
		}

		// Without a current match it returns here. Only the random-opponent text, if that state
		// applies, has been set.
		if (Singleton<MultiplayerController>.Instance.CurrentMatch == null)
		{
			return;
		}

		MultiplayerPlayer otherPlayer = Singleton<MultiplayerController>.Instance.CurrentMatch.GetOtherPlayer(null);
		
		if (Singleton<MultiplayerController>.Instance.MultiplayerState == MultiplayerStateType.CreatingNewFacebookMatch)
		{
			textMultiplayerInfoAgainst.text = string.Format(TSLocalization.GetTranslation("title_recording_race_for"), otherPlayer.PlayerName);
		}
		else if (Singleton<MultiplayerController>.Instance.MultiplayerState == MultiplayerStateType.RecordingExistingMatch)
		{
			textMultiplayerInfoAgainst.text = string.Format(TSLocalization.GetTranslation("title_recording_race_for"), otherPlayer.PlayerName);
		}
		else if (Singleton<MultiplayerController>.Instance.MultiplayerState == MultiplayerStateType.PlayAgainstRandom)
		{
			textMultiplayerInfoAgainst.text = TSLocalization.GetTranslation("title_recording_race_for_random");
		}
		else
		{
			textMultiplayerInfoAgainst.text = string.Format(TSLocalization.GetTranslation("title_racing_against"), otherPlayer.PlayerName);
		}
	}

    public void OnCheckpointReached()
    {
        for (var i = 0; i < checkpointEffects.Count; i++)
        {
            var effect = checkpointEffects[i];

            effect.ResetTweensManual();
            effect.Play(true);
        }
    }

    /// <summary>
    /// Ignored while this component is disabled. Any pending fade-out is stopped before the popup
    /// replays, so the out effects fire one multiplier duration after the latest event only.
    /// </summary>
    public void OnPlayerStunt(string stuntText, int multiplier)
    {
        if (!enabled)
            return;

		textObstacleBonus.text = stuntText;
        // The multiplier is shown with a times sign, so a multiplier of 3 displays "×3".
        textObstacleBonusMultiplier.text = "×" + multiplier;

		if (obstacleBonusFadeOutDelayRoutine != null)
		{
			StopCoroutine(obstacleBonusFadeOutDelayRoutine);
		}
		
		obstacleBonusFadeOutDelayRoutine = PlayEffectsForContainer(obstacleBonusEffects);
	}

    public void OnObstacleDestroyed(string obstacleText, ObscuredInt multiplier)
    {
        if (!enabled)
            return;

        textObstacleBonus.text = obstacleText;
        textObstacleBonusMultiplier.text = "×" + multiplier;

		if (obstacleBonusFadeOutDelayRoutine != null)
		{
			StopCoroutine(obstacleBonusFadeOutDelayRoutine);
		}

		obstacleBonusFadeOutDelayRoutine = PlayEffectsForContainer(obstacleBonusEffects);
	}

    /// <summary>
    /// Receives the running total, not the amount just earned, and writes it straight into the gold
    /// label. Gold from a combo also plays the particle effect.
    /// </summary>
    public void OnGoldEarned(ObscuredLong totalGoldAmount, bool isFromCombo)
    {
        if (!enabled)
            return;

		textGoldAmount.text = totalGoldAmount.ToString();
        
		if (goldFadeOutDelayRoutine != null)
		{
			StopCoroutine(goldFadeOutDelayRoutine);
		}
		goldFadeOutDelayRoutine = PlayEffectsForContainer(goldEffects);

		if (isFromCombo)
		{
            delayedScoreParticleEffect.Play();
		}
	}

	/// <summary>
	/// Called when a currency popup closes. If the reward screen is still open, resuming waits
	/// frame by frame until it closes.
	/// </summary>
	private void OnBuyCurrencyPopupClosed()
	{
        if(!RewardManager.Instance.RewardScreenIsShowing)
            LevelManager.ResumeGame();
        else
            StartCoroutine(ResumeGameAfterRewardScreen());

	}

    IEnumerator ResumeGameAfterRewardScreen()
    {
        while (RewardManager.Instance.RewardScreenIsShowing)
        {
            yield return null;
        }

        LevelManager.ResumeGame();
    }

    /// <summary>
    /// A container in None, or in any other unlisted state, plays its in effects. One already in
    /// In, Bounce or Out plays the bounce effects, so a quick repeat pulses the popup instead of
    /// replaying its entrance.
    /// </summary>
    Coroutine PlayEffectsForContainer(ScoreEffectContainer effectContainer)
    {
        switch(effectContainer.playState)
        {
            default:
                effectContainer.PlayInEffects();
                break;
            case PlayState.In:
            case PlayState.Bounce:
            case PlayState.Out:
                effectContainer.PlayBounceEffects();
                break;
        }

        // The out effects are scheduled only while this game object is active. Otherwise it
        // returns null and the popup stays in whatever state the in or bounce effects left it.
        if (gameObject.activeSelf)
            return StartCoroutine(PlayOutEffectDelayedRoutine(effectContainer));
        return null;
    }

    IEnumerator PlayOutEffectDelayedRoutine(ScoreEffectContainer effectContainer)
    {
        // Waits the score manager's multiplierDuration before playing the out effects.
        yield return CoroutineUtil.WaitForSeconds(SingleSceneSingleton<LevelManager>.Instance.scoreManager.multiplierDuration);
        effectContainer.PlayOutEffects();
    }

	/// <summary>
	/// Groups the in, bounce and out effects of one score popup. playState records the phase last
	/// started, and PlayEffectsForContainer reads it to pick the next effect.
	/// </summary>
	[System.Serializable]
	public class ScoreEffectContainer
	{
		[HideInInspector]
		public PlayState playState;

		[SerializeField]
		List<TSEffectsGroup> inEffects = new List<TSEffectsGroup>();

		[SerializeField]
		List<TSEffectsGroup> bounceEffects = new List<TSEffectsGroup>();

		[SerializeField]
		List<TSEffectsGroup> outEffects = new List<TSEffectsGroup>();

		public void PlayInEffects()
		{
			playState = PlayState.In;

			for (var i = 0; i < inEffects.Count; i++)
			{
				var effect = inEffects[i];

				effect.ResetTweensManual();
				effect.Play(true);
			}
        }

        public void PlayBounceEffects()
        {
            playState = PlayState.Bounce;

            for (var i = 0; i < bounceEffects.Count; i++)
            {
                var effect = bounceEffects[i];

                effect.ResetTweensManual();
                effect.Play(true);
            }
        }

        /// <summary>
        /// Counts out effects that have not yet reported finishing. PlayOutEffects sets it, and
        /// each finish callback lowers it.
        /// </summary>
        int outEffectsRemaining = -1;
		public void PlayOutEffects()
		{
			outEffectsRemaining = outEffects.Count;

			playState = PlayState.Out;

			for (var i = 0; i < outEffects.Count; i++)
			{
				var effect = outEffects[i];

				// The listener is removed before it is added, so replaying the out effects never
				// registers it twice. It stays attached after finishing, which is why it is
				// removed on the next pass.
				effect.onFinished.RemoveListener(OnOutEffectFinished);
				effect.ResetTweensManual();
				effect.Play(true);
				effect.onFinished.AddListener(OnOutEffectFinished);
			}

			// With no out effects, no finish callback will ever come, so the state becomes None at
			// once.
			if (outEffectsRemaining == 0)
				playState = PlayState.None;
		}

		void OnOutEffectFinished()
		{
			outEffectsRemaining--;
			// Checking for Out means a finish arriving after an in or bounce effect has taken over
			// won't reset the state to None.
			if (outEffectsRemaining == 0 && playState == PlayState.Out)
				playState = PlayState.None;
		}
	}

	/// <summary>
	/// One better-ride panel: its show and hide effects, plus an optional image that ShowBetterUI
	/// fills with a ride sprite.
	/// </summary>
	[System.Serializable]
	public class BetterUIContainer
	{
		public List<TSEffectsGroup> panelInEffects;

		public List<TSEffectsGroup> panelOutEffects;

		public Image rideImage;
	}

    /// <summary>
    /// Each back press closes the first open popup: the instant diamond purchase popup, then the
    /// store popup. With no popup open, the level editor gets its menu flag raised; every other
    /// mode gets the base Back behaviour.
    /// </summary>
    public override void Back()
	{
        if (!LevelManager.Exists)
            return;
		
        if (instantBuyDiamondsView != null && instantBuyDiamondsView.IsShowing)
        {
            instantBuyDiamondsView.Hide();
            return;
        }

        if(storeIAPPopupView != null && storeIAPPopupView.IsShowing)
        {
            storeIAPPopupView.Hide();
            return;
        }

        if (LevelManager.Instance.IsLevelEditor && InputController != null)
        {
            InputController.menuPressedMenu = true;
		}
		else
		{
            base.Back();
		}
	}

    bool didClickBetterUI = false;
    /// <summary>
    /// Leaves the run to pick a better ride. It works only while a panel is visible.
    /// didClickBetterUI is never cleared in this class, so only the first press acts.
    /// </summary>
    public void OnBetterRideUIPress()
    {
        if (currentBetterIndex == -1 || LevelManager.Instance == null)
            return;

        if (didClickBetterUI)
            return;

        didClickBetterUI = true;

        Time.timeScale = 0f;

        LevelManager.Instance.StopGame(GameState.Paused);

        // In Normal mode the menu goes to the world map and then to ride selection. Other modes go
        // straight to ride selection.
        if (GameController.GameMode == GameMode.Normal)
        {
            PlayerData.navigateToToken = NavigateToType.Worldmap;
            PlayerData.navigateToTokenTwo = NavigateToType.Select_Ride;
        }
        else
        {
            PlayerData.navigateToToken = NavigateToType.Select_Ride;
        }

        GameController.Instance.LoadMainMenuScene(false, true, false);
    }

    /// <summary>
    /// Mirrors the menu button's held state into the input flag. Both press and release also stop a
    /// pending start countdown.
    /// </summary>
    public void OnButtonMenuPress(bool isDown)
    {
        if (InputController != null)
		{
            InputController.menuPressedMenu = isDown;
			InterruptStartCountdown();
		}
	}

    /// <summary>
    /// Buys one unit of a fixed powerup with diamonds. A non-consumable powerup only logs a
    /// warning, and the purchase goes ahead.
    /// </summary>
    public void OnButtonBuyPowerupPress()
    {
        string powerupIdentifier = "PU_SuperTurbo";

        DataPowerup powerup = Datasheet.Powerups.GetPowerupByIdentifier(powerupIdentifier);
        
		if (powerup == null)
        {
            Debug.LogError("Unable to find powerup " + powerupIdentifier);
            return;
        }

        if (!powerup.isConsumable)
        {
            Debug.LogWarning("Powerup is not a consumable! Powerup selected : " + powerupIdentifier);
        }

		int diamondCost = (int)powerup.diamondCost;

		// If the player can't pay, the game pauses with time scale 0 and a purchase popup opens.
		// The limited-offer store item is used when the store view is assigned and the offer key
		// is on cooldown; otherwise the instant diamond popup asks for the exact cost. Closing
		// either popup resumes the game through OnBuyCurrencyPopupClosed.
		if (!PlayerData.Currencies.HasEnoughDiamondsForValue(diamondCost))
		{
            string storeIAPIndentifier = Datasheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");

			bool useLimitedOffer = storeIAPPopupView != null && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds");
			if (useLimitedOffer)
			{
				storeIAPPopupView.ShowPurchaseButton(storeIAPIndentifier, true, OnBuyCurrencyPopupClosed);
			}
			else
			{
				instantBuyDiamondsView.ShowBuyDiamondsPopup(diamondCost, OnBuyCurrencyPopupClosed);
			}

			Time.timeScale = 0;

			LevelManager.StopGame(GameState.Paused);

            return;
        }

		string reason = SpilWalletUtil.Reason_ItemBought;

		// Adds one powerup, deducts the cost, sends the wallet event and selects the powerup. It
		// then raises the same input flag as a powerup press.
		PlayerData.Powerups.AddPowerupCount(powerup.type, 1, reason, "Ingame", true, false);
		PlayerData.Currencies.AddDiamonds(-diamondCost, reason, "Ingame", true, true);
		SpilWalletUtil.SendWalletEvent(reason);
		PlayerData.Powerups.SelectPowerup(powerup.type);

		InputController.menuPowerupUsed = true;
    }

    /// <summary>
    /// Like the other button handlers below, this copies isDown into an input flag, so the flag
    /// follows press and release. Nothing happens when no input controller exists.
    /// </summary>
    public void OnButtonPowerupPress(bool isDown)
    {
        if (InputController != null)
        {
			InputController.menuPowerupUsed = isDown;
        }
    }

	public void OnButtonPowerupPressTutorial(bool isDown)
	{
		if (InputController != null)
		{
			InputController.menuPowerupUsedTutorial = isDown;
		}
	}

    public void OnButtonMoveLeft(bool isDown)
    {
        if (InputController != null)
		{
            InputController.menuMoveBackward = isDown;
		}
	}

    public void OnButtonMoveRight(bool isDown)
    {
        if (InputController != null)
		{
            InputController.menuMoveForward = isDown;
		}
	}

    public void OnButtonRotateLeft(bool isDown)
    {
        if (InputController != null)
		{
            InputController.menuRotateLeft = isDown;
		}
	}

	public void OnButtonRotateRight(bool isDown)
    {
        if (InputController != null)
        {
            InputController.menuRotateRight = isDown;
        }
    }
}
