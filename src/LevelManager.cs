/*
 * Runs one race from scene load to results. It waits for player data and the data sheet and picks
 * track names for the current game mode. InitializeRoutine then loads the in-game GUI scene,
 * checks for a reward ad, loads the tracks, spawns the player and optional ghost, and completes
 * its SceneInitializer entry. StartGame, OnCountdownFinished, StopGame and ResetGame move
 * GameState between Paused, Playing and Finished, while isGameRunning gates the endless time limit
 * and OnGameOver. Levels end in OnWinGameRoutine and endless runs in OnFinishedEndlessGameRoutine,
 * and both grant gold and XP and save PlayerData.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using ExtensionMethods;
using Newtonsoft.Json;
using Opencoding.Console;
using SpilGames.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TSGUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Per-scene singleton. Awake registers the instance before any early return, so other objects in
/// the scene can always reach it.
/// </summary>
public class LevelManager : SingleSceneSingleton<LevelManager> {
	/// <summary>
	/// Key registered with the SceneInitializer in Awake and completed on the last step of
	/// InitializeRoutine, so scene loading also waits for level setup.
	/// </summary>
	public const string LevelManagerIdentifier = "LevelManager";

	[Header("Start from Scene Track")]
	public bool isLevelEditor = false;
	public GameMode CurrentLevelType;
	public TrackFileLocation TrackFileLocation;
	/// <summary>
	/// Serialized track list, used as-is when the scene is opened directly. Start replaces it per
	/// game mode when loading from another scene. A null array makes Awake, Start and the focus and
	/// pause handlers skip level handling, and so does any entry equal to "Menu".
	/// </summary>
	public string[] TrackNames;
	/// <summary>
	/// Only used when the scene is not loaded from another scene; it then supplies ten random
	/// tracks from its pools.
	/// </summary>
	public SOEndlessLevelTracks testOnlyEndlessTracks;

	[Header("LevelManager")]
	public Player PlayerPrefab;
	public GhostPlayer GhostPlayerPrefab;

	[SerializeField] SceneInitializer sceneInitializer;

	public bool IsLevelEditor = false;
	/// <summary>
	/// Set by StartGame in the editor and cleared by GoToLevelEditor. GoToLevelEditor and
	/// ResetGameRoutine use it to tell a running editor test from the editing view.
	/// </summary>
	public bool IsLevelEditorTesting { get; private set; } = false;
	public int WorldIndex = -1;
	/// <summary>
	/// Reads zero until a ScoreManager is assigned.
	/// </summary>
	public float GameTime => scoreManager != null ? scoreManager.GameTime : (ObscuredFloat)0f;
	public bool CoinDoublerIsActive => coinDoublerIsActive;
	/// <summary>
	/// Unlike GameTime this has no null check, so scoreManager must be assigned before it is read.
	/// </summary>
	public ObscuredLong CurrentScore => scoreManager.NormalScore;
	/// <summary>
	/// ResetGame adds one only when shouldCountRetries is true; any other reset sets it back to
	/// zero.
	/// </summary>
	public int Retries { get; private set; } = 0;
	public ObscuredInt StarsEarned { get; private set; }
	/// <summary>
	/// Display text kept in step by the PlayerLivesRemaining setter, with -1 shown as ∞.
	/// </summary>
	public string VisualPlayerLivesRemaining { get; private set; }
	/// <summary>
	/// Must be set before InitializeRoutine reaches SetMultiplierCap, because most gameplay methods
	/// use it without a null check.
	/// </summary>
	public ScoreManager scoreManager = null;

	/// <summary>
	/// These shortcuts are resolved on every access, so they return null until the matching
	/// singleton or data exists. Start polls PlayerData and DataSheet for that reason.
	/// </summary>
	PlayerData PlayerData => GameController.PlayerData;
	ParsedDataSheet DataSheet => GameController.DataSheet;
	MultiplayerController MultiplayerController => Singleton<MultiplayerController>.Instance;
	DailyChallengeController DailyChallengeController => Singleton<DailyChallengeController>.Instance;
	GameController GameController => Singleton<GameController>.Instance;
	InputController InputController => Singleton<InputController>.Instance;

	/// <summary>
	/// This class only reads it. Ghost recording, checkpoints, the win check and FurthestDistance
	/// all depend on it, while the spawned Player is held separately in playerInstance.
	/// </summary>
	[NonSerialized] [HideInInspector] public PhysicalPlayer PhysicalPlayer;
	[NonSerialized] [HideInInspector] public GhostPlayer GhostPlayer;
	[NonSerialized] [HideInInspector] public GameHUDViewController gameHUDViewController;
	[NonSerialized] [HideInInspector] public MainCamera MainCamera;
	/// <summary>
	/// Starts Paused. OnCountdownFinished sets Playing, StopGame sets whatever state it is given,
	/// and StartGame turns Finished back into Paused. StartBetterUIFlow and the focus and pause
	/// handlers act only while Playing.
	/// </summary>
	[NonSerialized] [HideInInspector] public GameState GameState = GameState.Paused;
	/// <summary>
	/// Null or empty means no checkpoint, so spawning uses the track start. ResetGameRoutine tests
	/// only for null when it passes checkpoint progress to the score reset and sets didRetry.
	/// </summary>
	[NonSerialized] [HideInInspector] public string currentCheckpointIdentifier;

	/// <summary>
	/// Checkpoints already passed in the current endless run. Reaching one of these again, or
	/// passing null or empty, clears the list and the saved pose instead of registering anything.
	/// </summary>
	public List<string> endlessCheckpointIdentifiersReached = new List<string>();

	/// <summary>
	/// Stays -1 until a run ends in the final else branch of OnFinishedEndlessGameRoutine. There it
	/// is passed to RegisterNewDistance together with the new distance and then replaced by it.
	/// </summary>
	float previousFurthestDistance = -1f;
	/// <summary>
	/// Pose saved by SetCheckPoint in endless modes. SpawnPlayerAndGhost uses it instead of the
	/// track start while a checkpoint id is set.
	/// </summary>
	Vector3 endlessLatestCheckpointPosition;
	Quaternion endlessLatestCheckpointRotation;

	/// <summary>
	/// A restart from the beginning clears both flags. A mid-run refill through
	/// SetLivesToInitialAmount sets DidRefillLivesOnce, and sets the video flag only when the
	/// refill came from a watched video.
	/// </summary>
	[NonSerialized] [HideInInspector] public ObscuredBool DidRefillLivesOnce = false;
	public ObscuredBool LivesRefilledWithVideoWatched = false;

	/// <summary>
	/// Shield and doubler state outlive the Player object, so SpawnPlayerAndGhost can apply them
	/// again after a respawn. A restart from the beginning turns both off.
	/// </summary>
	bool coinDoublerIsActive = false;
	bool shieldIsActive = false;
	/// <summary>
	/// Makes the last-seconds countdown play once per run; ResetGame clears it.
	/// </summary>
	bool isShowingLastSecondsCountdown = false;

	/// <summary>
	/// Set by InsertGhostData and consumed by the next ghost spawn, which clears it, so each buffer
	/// is loaded into at most one GhostPlayer.
	/// </summary>
	byte[] cachedGhostData;
	Player playerInstance;
	/// <summary>
	/// True from OnCountdownFinished until StopGame. The endless time limit and OnGameOver do
	/// nothing while it is false, which also keeps OnGameOver from running twice in one run.
	/// </summary>
	bool isGameRunning;
	/// <summary>
	/// Handle to the latest ShowBetterUIRoutine, so a newer call can cancel it.
	/// </summary>
	Coroutine currentActiveCoroutine;

	/// <summary>
	/// int.MinValue means the setting has not been read yet. The properties below fetch it from the
	/// data sheet on first access and keep it.
	/// </summary>
	int maxSecondsForMultiplayer		= int.MinValue;
	int maxSecondsForDailyChallenge		= int.MinValue;

	public int MaxSecondsForMultiplayer {
		get {
			if ( maxSecondsForMultiplayer == int.MinValue ) {
				maxSecondsForMultiplayer = DataSheet.Settings.GetInt( "multiplayer_max_time_in_seconds" );
			}

			return maxSecondsForMultiplayer;
		}
	}
	public int MaxSecondsForDailyChallenge {
		get {
			if ( maxSecondsForDailyChallenge == int.MinValue ) {
				maxSecondsForDailyChallenge = DataSheet.Settings.GetInt( "dailychallenge_max_time_in_seconds" );
			}

			return maxSecondsForDailyChallenge;
		}
	}
	/// <summary>
	/// -1 stands for unlimited lives. The setter returns early on an unchanged value, so
	/// VisualPlayerLivesRemaining is rebuilt only on a change.
	/// </summary>
	int PlayerLivesRemaining {
		get {
			return playerLivesRemaining;
		}
		set {
			if ( (int)playerLivesRemaining == value ) {
				return;
			}

			playerLivesRemaining = value;
			VisualPlayerLivesRemaining = value != -1 ? value.ToString() : "∞";
		}
	}
	ObscuredInt playerLivesRemaining;

	/// <summary>
	/// While observing, the ghost's distance is reported; otherwise the physical player's, and 0
	/// when neither exists.
	/// </summary>
	public float FurthestDistance {
		get {
			if ( this.GameController.IsObserving && GhostPlayer != null ) {
				return this.GhostPlayer.FurthestDistance;
			} else if ( this.PhysicalPlayer != null ) {
				return this.PhysicalPlayer.FurthestDistance;;
			}

			return 0f;
		}
	}

	/// <summary>
	/// Registers LevelManagerIdentifier only for a real level, not for the menu or a scene without
	/// tracks. Nothing here can complete that entry except the last step of InitializeRoutine.
	/// </summary>
	protected override void Awake() {
		SetInstance( this );

		// This check must come before IsInMenuScene, which loops over TrackNames and needs a
		// non-null array.
		if ( TrackNames == null )
			return;

		if ( IsInMenuScene() )
			return;

		sceneInitializer.WaitForCompletion( LevelManagerIdentifier );
	}

	/// <summary>
	/// Runs as a coroutine so it can wait for PlayerData and DataSheet. It then picks TrackNames
	/// and a TrackFileLocation for the mode and passes them to InitializeAsync.
	/// </summary>
	IEnumerator Start() {
		#region waiting for routines that were actually from the BootStrapper
		while ( PlayerData == null || DataSheet == null ) {
			yield return null;
		}

		if ( isLevelEditor ) {
			this.GameController.InitializeUserCreatedGameMode();
		}

		if ( TrackNames == null )
			yield break;

		if ( IsInMenuScene() )
			yield break;

		// Multiplayer prepares its own state here. A daily challenge instead stores its ghost
		// recording, which SpawnPlayerAndGhost picks up after the tracks have loaded.
		if ( this.GameController.GameMode == GameMode.Multiplayer ) {
			MultiplayerController.InitializeMultiplayerMode();
		} else if ( this.GameController.GameMode == GameMode.DailyChallenge ) {
			InsertGhostData( this.DailyChallengeController.GhostData );
		}
		#endregion

		#region initialize game world
		// Built-in modes load from the internal folder, and the level editor loads one local
		// track. User-created mode loads either the track being previewed from the level creator
		// or the downloaded one.
		if ( !IsLevelEditor && this.GameController.GameMode != GameMode.UserCreated ) {
			// When loading from another scene, single-track modes use the selected track, while
			// multiplayer and daily challenge use the selected endless track list. A scene opened
			// directly keeps its serialized TrackNames unless test tracks are assigned.
			if ( LoadSceneLoader.IsLoadingFromOtherScene ) {
				if ( this.GameController.GameMode != GameMode.Multiplayer
				     && this.GameController.GameMode != GameMode.DailyChallenge ) {
					TrackNames = new string[] { GameController.GetPlayerSelectedTrackResourceName() };
				} else {
					TrackNames = GameController.GetPlayerSelectedEndlessTracks();
				}
			} else if ( testOnlyEndlessTracks != null ) {
				TrackNames = testOnlyEndlessTracks.GetPoolsTracksInRandomOrder( 10 );
			}

			this.TrackFileLocation = TrackFileLocation.InternalFolder;
		} else if ( IsLevelEditor && PlayerData != null ) {
			// An editor scene opened directly keeps its serialized TrackNames and
			// TrackFileLocation. An empty selected name falls back to "TEMPLATE".
			if ( LoadSceneLoader.IsLoadingFromOtherScene ) {
				string levelName = this.PlayerData.selectedLocalTrackName;
				if ( string.IsNullOrEmpty( levelName ) ) {
					levelName = "TEMPLATE";
				}
				if ( GameController.debugMessagesActive ) {
					Debug.Log( "Loading user-made track: " + levelName );
				}

				TrackNames = new string[] { levelName };

				this.TrackFileLocation = TrackFileLocation.LocalFolder;
			}
		} else if ( this.GameController.GameMode == GameMode.UserCreated ) {
			if ( string.IsNullOrEmpty( this.PlayerData.selectedLocalTrackName ) == false
				 && this.PlayerData.userCreatedSource == NavigateToType.LevelCreator_Create ) {
				//preview user-made level from level creator
				TrackNames = new string[] { this.PlayerData.selectedLocalTrackName };
				this.TrackFileLocation = TrackFileLocation.LocalFolder;
			} else {
				TrackNames = new string[] { "ucl_downloaded" };
				this.TrackFileLocation = TrackFileLocation.LocalFolder;
			}
		}

		// Only LocalFolder counts as custom here, and InitializeRoutine maps the flag back to a
		// folder for every track.
		InitializeAsync( TrackNames, this.TrackFileLocation == TrackFileLocation.LocalFolder );
		
		while ( PlayerData == null || DataSheet == null ) {
			yield return null;
		}

		this.InputController.ResetMenuInput( true );
		#endregion
	}

	/// <summary>
	/// In endless modes the run length is capped by a setting. With a cap of 120 seconds, the
	/// countdown starts once GameTime passes 115, and the run ends with TimeUp after 120.
	/// </summary>
	void Update() {
		if ( isGameRunning && GameController.IsEndlessMode() ) {
			// Any endless mode other than multiplayer uses the daily challenge limit.
			int maxSeconds = this.GameController.GameMode == GameMode.Multiplayer ? MaxSecondsForMultiplayer : MaxSecondsForDailyChallenge;
			if ( GameTime > maxSeconds - 5 && isShowingLastSecondsCountdown == false ) {
				gameHUDViewController.PlayLastSecondsCountdown();
				isShowingLastSecondsCountdown = true;
			}

			// OnGameOver calls StopGame, which clears isGameRunning, so this check fires only once
			// per run.
			if ( GameTime > maxSeconds ) {
				OnGameOver( GameOverReason.TimeUp );
			}
		}

		if ( Time.timeScale != 0f )
			return;

		//manually check with this in frame update to prevent input responding very late because of 0 time scale
		CheckMenuPressInput();
	}

	/// <summary>
	/// Polls the menu key at the fixed rate while time runs. Unity stops calling FixedUpdate while
	/// timeScale is 0, which is why Update also polls in that case.
	/// </summary>
	void FixedUpdate() {
		CheckMenuPressInput();		
	}
	
	#region Resetting / Initialize
	/// <summary>
	/// Treats the scene as the menu when any entry is exactly "Menu". It reads TrackNames directly,
	/// so callers check it for null first.
	/// </summary>
	bool IsInMenuScene() {
		for ( int i = 0; i < TrackNames.Length; i++ ) {
			if ( TrackNames[i] == "Menu" ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Ignored while a tutorial step is on screen, or while the HUD is missing or showing a
	/// blocking view. In the editor the menu key goes back to editing; elsewhere it pauses.
	/// </summary>
	void CheckMenuPressInput() {
		if ( ( TutorialManager.Instance != null ) && TutorialManager.Instance.IsShowingAnyStep ) {
			return; 
		}

		if ( this.InputController.DidPressMenu ) {
			if ( gameHUDViewController != null
			     && !gameHUDViewController.IsShowingBlockingView() ) {
				if ( IsLevelEditor ) {
					GoToLevelEditor();
				} else {
					ShowPause();
				}
			}
		}
	}

	/// <summary>
	/// The routine runs on this component, so it stops if the object is disabled or destroyed.
	/// </summary>
	public void InitializeAsync( string[] trackNames, bool isCustomLevel, Action<bool> callback = null ) {
		StartCoroutine( InitializeRoutine( trackNames, isCustomLevel, callback ) );
	}

	/// <summary>
	/// Each step waits for the previous one across frames: the right game scene, the GUI scene
	/// load, an ad check of up to five seconds, track loading, lives and score cap, and player and
	/// ghost initialization. Only then does it wait for the HUD and complete
	/// LevelManagerIdentifier.
	/// </summary>
	IEnumerator InitializeRoutine( string[] trackNames, bool isCustomLevel, Action<bool> callback = null ) {
		// Clears the raycast mesh cache and yields one frame before the active scene is checked.
		ExtensionMethods.RaycastHitExtension.ClearMeshCache();
		yield return null;
		if ( IsLevelEditor ) {
			while ( TSSceneManager.IsActiveScene( "LevelEditor" ) == false ) {
				yield return null;
			}
		} else {
			// this is necessary because OnLevelBecameVisible might get called from a
			// different track scene somehow. This causes a major bug in track generation
			while ( !TSSceneManager.IsActiveScene( "GameTest" )
				&& !TSSceneManager.IsActiveScene( "GameEndless" )
				&& !TSSceneManager.IsActiveScene( "GameUserCreated" ) ) {
				yield return null;
			}
		}

		#region determine ingame GUI scene to load
		while ( PlayerData == null ) {
			yield return null;
		}
	
		// Stays empty for a mode not listed, and then no GUI scene is loaded. Observing replaces
		// the choice for every mode.
		string ingameGUISceneToLoad = string.Empty;
		switch ( this.GameController.GameMode ) {
			case GameMode.Normal:
				ingameGUISceneToLoad = "IngameGUI_Normal";
				break;
			case GameMode.Multiplayer:
				ingameGUISceneToLoad = "IngameGUI_Multiplayer";
				break;
			case GameMode.DailyChallenge:
				ingameGUISceneToLoad = "IngameGUI_DailyChallenge";
				break;
			case GameMode.UserCreated:
				ingameGUISceneToLoad = "IngameGUI_UserCreated";
				break;
		}

		if ( GameController.IsObserving ) {
			ingameGUISceneToLoad = "IngameGUI_Observer";
		}

		if ( !string.IsNullOrEmpty( ingameGUISceneToLoad ) ) {
			// The GUI scene is registered before loading and completed in the load callback, so
			// overall initialization also waits for it.
			if ( sceneInitializer != null ) {
				sceneInitializer.WaitForCompletion( ingameGUISceneToLoad );
			}

			TSSceneManager.LoadScene( ingameGUISceneToLoad, true, LoadSceneMode.Additive, () => {
				sceneInitializer.Complete( ingameGUISceneToLoad );
			} );
		}
		#endregion

		#region determine availability ad
		// The ad check only happens in the GameTest scene, when no powerup with a positive count
		// is selected, the tutorial state is -1 and the player has made no purchase. The callback
		// takes the answer only within five unscaled seconds, and later answers are dropped.
		bool adAvailable = false;
		bool waitForAd = false;
		float timeWaitForAd = Time.unscaledTime + 5.0f;

		int powerupCount = this.PlayerData.Powerups.GetSelectedPowerupCount();

		if ( TSSceneManager.IsActiveScene( "GameTest" ) ) {
			if ( string.IsNullOrEmpty( this.PlayerData.Powerups.GetSelectedPowerupIdentifier() ) ||
				powerupCount <= 0 ) {
				if ( TutorialManager.TutorialState == -1 && !this.PlayerData.purchasedAnyIAP ) {
					waitForAd = true;
					SpilAds.RequestAvailable( SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, success => {
						if ( Time.unscaledTime <= timeWaitForAd ) {
							waitForAd = false;
							adAvailable = success;
						}
					} );
				}
			}
		}

		// Polls every frame until the callback clears waitForAd or the deadline passes; on timeout
		// adAvailable stays false. Unscaled time keeps a zero timeScale from stalling this wait.
		while ( waitForAd ) {
			if ( Time.unscaledTime > timeWaitForAd ) {
				waitForAd = false;
			}
			yield return null;
		}
		#endregion

		// Builds one TrackLoadData per name, all from the folder chosen by isCustomLevel.
		var tracksToLoad = new List<TrackManager.TrackLoadData>();
		for (int i = 0; i < trackNames.Length; i++)
		{
			var loadData = new TrackManager.TrackLoadData();
			loadData.levelName = trackNames[i];
			if (isCustomLevel)
			{
				loadData.trackFileLocation = TrackFileLocation.LocalFolder;
			}
			else
			{
				loadData.trackFileLocation = TrackFileLocation.InternalFolder;
			}

			tracksToLoad.Add( loadData );
		}

		// Endless setup runs only after every track has loaded.
		yield return TrackManager.Instance.LoadAllASync( tracksToLoad );

		if ( this.GameController.IsEndlessMode() ) {
			yield return StartCoroutine( TrackManager.Instance.InitializeEndlessModeRoutine() );
		}
		// Called after loading, with true for a fresh start, which clears both refill flags.
		SetLivesToInitialAmount( true, false );

		scoreManager.SetMultiplierCap();
		//if its custom level ( играли / testing ) don't spawn/init stuff yet, spawn it in "play"
		if ( !IsLevelEditor ) {
			SpawnPlayerAndGhost();

			// Waits for the player and then the ghost to finish initializing before the ghost's
			// recording plays, so both start ready.
			if ( playerInstance != null ) {
				while ( !playerInstance.IsFullyInitialized ) {
					yield return null;
				}
			}

			if ( this.GhostPlayer != null ) {
				while ( !this.GhostPlayer.IsFullyInitialized ) {
					yield return null;
				}

				this.GhostPlayer.PlayRecording();
			}

			// Only a scene opened directly starts the race from here.
			if ( !LoadSceneLoader.IsLoadingFromOtherScene ) {
				StartGame();
			}
		}
		// This class never assigns gameHUDViewController, so the routine waits until it is set
		// before passing on the ad result.
		while ( gameHUDViewController == null ) {
			yield return null;
		}
		gameHUDViewController.SetPowerupAdAvailable( adAvailable );

		if ( IsLevelEditor ) {
			gameHUDViewController.ShowLevelEditor();
		}

		sceneInitializer.Complete( LevelManagerIdentifier );
	}

	/// <summary>
	/// Builds the starting lives as text and parses it once at the end. The endless setting comes
	/// first, then the tutorial setting while the tutorial runs, then 0 when the lives mechanic is
	/// off, and otherwise the rider's third stat. For example, startingStatThree 2 plus 1 upgrade
	/// looks up stat level 3, and a value2 of 4.6 gives 5 lives. If the rider, unlock, stat or
	/// effect is missing, the default of 4 is kept.
	/// </summary>
	public void SetLivesToInitialAmount( bool restartFromBeginning, bool refilledWithVideo ) {
		if ( !restartFromBeginning ) {
			if ( refilledWithVideo ) {
				LivesRefilledWithVideoWatched = true;
			}

			DidRefillLivesOnce = true;
		} else {
			DidRefillLivesOnce = false;
			LivesRefilledWithVideoWatched = false;
		}

		string amount = "4";
		bool dontUseLives = DataSheet.Settings.GetBool( "dont_use_lives_mechanic" );
		if ( GameController.IsEndlessMode() ) {
			amount = DataSheet.Settings.Get( "lives_starting_amount_endless" );
		} else if ( TutorialManager.TutorialState != -1 ) {
			amount = DataSheet.Settings.Get( "lives_starting_amount_tutorial" );
		} else if( dontUseLives ) {
			amount = "0";
		} else {
			string skinId = (string)PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
			DataCharacter rider = DataSheet.Characters.GetCharacterByIdentifier( skinId );
			PlayerCharacterUnlock charUnlock = PlayerData.CharacterUnlocks.GetCharacterById( skinId );
			
			if ( rider != null && charUnlock != null ) {
				int statNumber = (int)rider.startingStatThree + charUnlock.statThreeUpgradeCounter;

				DataStatUpgrade stat = DataSheet.StatUpgrades.GetStatUpgradeForLevel( statNumber );
				if ( stat != null ) {
					DataStatUpgrade.StatEffect statEffect = stat.GetStatEffect( true, 3 );
					if ( statEffect != null ) {
						amount = Mathf.RoundToInt( (float)statEffect.value2 ).ToString();
					}
				}
			}
		}
		
		// int.Parse throws if a settings value is not integer text.
		PlayerLivesRemaining = int.Parse( amount );
	}

	/// <summary>
	/// Cleans up and replaces the current player, but creates a ghost only when none exists. Normal
	/// mode spawns a ghost from the prefab even without cached data, while endless modes need
	/// cached data and no match being recorded. When observing, no player is spawned and the
	/// ghost's finish callback is hooked up. The new player gets the saved endless pose or the
	/// track start for the current checkpoint, the selected character and ride skins, and the
	/// current shield and doubler state.
	/// </summary>
	void SpawnPlayerAndGhost() {
		if ( playerInstance != null ) {
			playerInstance.Cleanup();
		}

		playerInstance = null;

		bool spawnGhostPlayingMatch = 
			this.GameController.IsEndlessMode() 
			&& GhostPlayerPrefab != null
			&& this.GhostPlayer == null
			&& this.MultiplayerController.IsRecordingAMatch == false
			&& cachedGhostData != null;

		bool spawnGhostForNormalMode = 
			this.GameController.GameMode == GameMode.Normal 
				&& GhostPlayerPrefab != null
				&& this.GhostPlayer == null;

		if ( spawnGhostForNormalMode || spawnGhostPlayingMatch ) {
			this.GhostPlayer = Instantiate( GhostPlayerPrefab );

			if ( this.GhostPlayer != null ) {
				this.GhostPlayer.gameObject.SetActive( true );

				this.GhostPlayer.LoadRecording( cachedGhostData );
				cachedGhostData = null;
			}
		}

		if ( this.GameController.IsObserving ) {
			if ( this.GhostPlayer != null ) {
				this.GhostPlayer.OnDidFinishGhost = OnFinishedObserverMatch;
			}

			return;
		}

		if ( PlayerPrefab != null ) {
			playerInstance = Instantiate( PlayerPrefab );
		}

		if ( playerInstance == null )
			return;

		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;

		if ( this.GameController.IsEndlessMode() && !string.IsNullOrEmpty( currentCheckpointIdentifier ) ) {
			position = endlessLatestCheckpointPosition;
			rotation = endlessLatestCheckpointRotation;
		} else {
			position = TrackManager.Instance.GetStartingPosition( currentCheckpointIdentifier );
			rotation = TrackManager.Instance.GetStartingRotation( currentCheckpointIdentifier );
		}
		
		playerInstance.transform.SetPositionAndRotation( position, rotation );
		playerInstance.gameObject.SetActive( true );
		
		string skinIdentifier = (string)PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		string rideSkinIdentifier = (string)PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		playerInstance.InitByIds( skinIdentifier, rideSkinIdentifier );

		// SetScoreDoublerActive returns early on an unchanged value, so this line does nothing for
		// the doubler on an ordinary respawn. The shield is pushed to the new Player every time.
		SetScoreDoublerActive( coinDoublerIsActive );
		SetShieldActive( shieldIsActive );
	}

	/// <summary>
	/// Returns early on an unchanged value, so the score multiplier and HUD only change on a real
	/// toggle.
	/// </summary>
	public void SetScoreDoublerActive( bool enabled ) {
		if ( coinDoublerIsActive == enabled ) {
			return;
		}

		coinDoublerIsActive = enabled;

		scoreManager.SetPowerupMultiplier( enabled );
		gameHUDViewController.SetCoinDoublerActive( enabled );
	}

	/// <summary>
	/// Stores the state even with no player, so the next spawn can apply it.
	/// </summary>
	public void SetShieldActive( bool enabled ) {
		shieldIsActive = enabled;

		if ( playerInstance != null ) {
			playerInstance.SetShieldEnabled( enabled );
		}
	}

	/// <summary>
	/// The synchronous part sends analytics (not in the editor) and updates the retry count. A full
	/// restart also resets lives, timer, shield and doubler. Everything else waits in
	/// ResetGameRoutine until the tracks have reset.
	/// </summary>
	public void ResetGame( bool restartFromBeginning = false, bool checkPowerups = false, bool shouldCountRetries = false ) {
		if ( !this.IsLevelEditor ) {
			UREvents.TrackRestartEvent( this.GameController.GameMode );
			SpilEvents.TrackLevelStartEvent( this.GameController.GameMode );
		}

		if ( shouldCountRetries ) {
			Retries += 1;
		} else {
			Retries = 0;
		}
		
		if ( restartFromBeginning ) {
			SetLivesToInitialAmount( true, false );
			scoreManager.ResetTimer();

			SetShieldActive( false );
			SetScoreDoublerActive( false );
		}

		didWinGame = false;
		isShowingLastSecondsCountdown = false;

		StartCoroutine( ResetGameRoutine( restartFromBeginning, checkPowerups ) );
	}
	/// <summary>
	/// Order matters: the tracks reset first, then the old player object is destroyed. Next the
	/// score is reset, keeping checkpoint progress when a checkpoint id is set, and the HUD, camera
	/// and input are reset. Outside the editor the player is respawned and the game restarted; in
	/// the editor only a running test restarts.
	/// </summary>
	IEnumerator ResetGameRoutine( bool restartFromBeginning, bool checkPowerups = false ) {
		yield return TrackManager.Instance.ResetTracks();

		if ( playerInstance != null && playerInstance.gameObject != null ) {
			Destroy( playerInstance.gameObject );
		}

		scoreManager.Reset( restartFromBeginning, currentCheckpointIdentifier != null );

		gameHUDViewController.Reset( scoreManager.NormalScore );
		MainCamera.Reset();

		InputController.ResetMenuInput( true );

		// An observer restart rewinds the timer and the ghost and switches the camera to the
		// ghost's ride camera with zero blend time.
		if ( GameController.IsObserving && this.GhostPlayer != null ) {
			scoreManager.ResetTimer();
			this.MainCamera.SetCamera( this.GhostPlayer.RideInstance.FollowingCamera, 0f, MainCamera.Blender.FadeCurve.Smooth );
			this.GhostPlayer.ResetGhost();
		}

		//somehow recorder's lastRecordingState gets modified after ChangeState is called when ride is destoyed,
		//so we have to clear our recording data AFTER the ride has been destroyed
		if ( restartFromBeginning 
			&& NeedsToRecordGhost() ) {
			this.PhysicalPlayer.Recorder.ClearRecording();
		}

		//IsLevelEditor not included here because ResetGame is not used like that for level editor
		//and otherwise LevelManager will also call set() function and causes lot of issues :/
		if ( !IsLevelEditor ) {
			// A restart from a checkpoint counts as a retry, which withholds the no-retry
			// achievement if the level is then won.
			didRetry = currentCheckpointIdentifier != null;
			SpawnPlayerAndGhost();
			StartGame( checkPowerups );
		} else if ( IsLevelEditorTesting ) {
			StartGame();
		}
	}

	/// <summary>
	/// Freezes time before stopping play and then shows the pause view. ResumeGame goes back
	/// through StartGame, which normally plays the start countdown again.
	/// </summary>
	public void ShowPause() {
		Time.timeScale = 0f;
		StopGame( GameState.Paused );

		gameHUDViewController.ShowPause();
		InputController.ResetInput();
	}

	public void ResumeGame() {
		StartGame( false, true );
	}
	#endregion

	#region Gameplay related
	/// <summary>
	/// Every start and resume goes through here. With checkForStartScreen, a daily challenge shows
	/// its start screen and a normal level outside tutorial states 2 and 3 shows the powerup
	/// screen, and both screens call StartGame again without the flag. Otherwise it spawns the
	/// player in the editor, plays the world music, keeps the screen awake and starts the
	/// countdown, which ends in OnCountdownFinished.
	/// </summary>
	public void StartGame( bool checkForStartScreen = false, bool isComingFromPauseScreen = false ) {
		// Turning Finished back into Paused lets a won level be replayed.
		if ( this.GameState == GameState.Finished ) {
			this.GameState = GameState.Paused;
		}

		if ( this.GameController.IsObserving ) {
			checkForStartScreen = false;
		}

		InputController.ResetMenuInput( false );
		if ( this.GameController.GameMode == GameMode.DailyChallenge ) {
			if ( checkForStartScreen ) {
				StartCoroutine( ShowStartScreenWhenReady( false, true ) );
				return;
			}
		}

		bool isPowerupTutorialStep = TutorialManager.TutorialState == 2
		                             || TutorialManager.TutorialState == 3;
		if ( this.GameController.GameMode != GameMode.UserCreated && !this.GameController.IsEndlessMode() && !isPowerupTutorialStep ) {
			if ( checkForStartScreen ) {
				StartCoroutine( ShowStartScreenWhenReady( true ) );
				return;
			} else {
				// Tutorial states 13 and 14, or a missing HUD, skip the powerup visuals update.
				if ( GameController.IsEndlessMode() == false && TutorialManager.TutorialState != 13
				     && TutorialManager.TutorialState != 14 && gameHUDViewController != null ) {
					gameHUDViewController.UpdatePowerupVisuals();
				}
			}
		}

		// Listeners receive the doubler state on every start.
		onCoinMaterialsUpdate?.Invoke( coinDoublerIsActive );

		if ( IsLevelEditor ) {
			SpawnPlayerAndGhost();

			IsLevelEditorTesting = true;
		}

		if ( this.GameController.IsObserving ) {
			this.GhostPlayer.PlayRecording();
		}
		
		// The track name uses the world index padded to two digits: world 3 gives music_World03.
		// It is started only if it is not already playing.
		string worldMusicIdentifier = "music_World" + this.PlayerData.selectedWorldIndex.ToString( "D2" );
		if ( !AudioController.IsPlaying( worldMusicIdentifier ) )
			AudioController.PlayMusic( worldMusicIdentifier, 1f, 0f, 0f );

		// Keeps the device awake during play; StopGame restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Tutorial state 2 first shows step 3 and starts the countdown once that step closes.
		// State 15 or a missing HUD goes straight to OnCountdownFinished.
		if ( TutorialManager.TutorialState == 2 ) {
			StartCoroutine( WaitForTutorialStep3( () => {
				if ( this.gameHUDViewController != null )
					this.gameHUDViewController.PlayStartCountdown( OnCountdownFinished );
				else
					OnCountdownFinished();
			}));
		} else if ( TutorialManager.TutorialState == 15 || this.gameHUDViewController == null ) {
			// powerup tutorial skips countdown
			OnCountdownFinished();
		} else {
			this.gameHUDViewController.PlayStartCountdown( OnCountdownFinished );
		}
	}
	/// <summary>
	/// Waits until the HUD's navigation controller exists and is not in a transition, and the HUD
	/// is active, then shows the chosen screen. Its close callback calls StartGame without the
	/// flag, so the screen is not shown twice.
	/// </summary>
	IEnumerator ShowStartScreenWhenReady( bool showPowerupScreen, bool showDailyChallengeScreen = false ) {
		while ( gameHUDViewController.NavigationController == null
			|| gameHUDViewController.NavigationController.IsInTransition
			|| !gameHUDViewController.gameObject.activeInHierarchy ) {
			yield return null;
		}
		if ( showPowerupScreen ) {
			gameHUDViewController.ShowPowerups( () => {
				StartGame();
			} );
		} else if ( showDailyChallengeScreen ) {
			gameHUDViewController.ShowDailyChallengeStartScreen( () => {
				StartGame();
			} );
		}
	}

	/// <summary>
	/// Shows tutorial step 3 and runs the callback only after that step is no longer showing.
	/// </summary>
	IEnumerator WaitForTutorialStep3( Action callback ) {
		string step3Str = "step_3";

		TutorialManager.Instance.ShowStep( step3Str, 3 );

		while ( TutorialManager.Instance.IsShowing( step3Str ) ) {
			yield return null;
		}

		callback();
	}

	/// <summary>
	/// Switches to Playing, enables controls and releases the player, and starts ghost recording
	/// where needed. Only then does it set isGameRunning and start the timer, so the time limit and
	/// OnGameOver take effect from this point on.
	/// </summary>
	void OnCountdownFinished() {
		this.GameController.ResetTimeScale();

		this.GameState = GameState.Playing;

		if ( PhysicalPlayer != null ) {
			InputController.SetControls( true ); // Will always be true
			InputController.ResetInput();
			PhysicalPlayer.Release(); // Will always release
		}

		this.GameController.ResetTimeScale();

		if ( PhysicalPlayer != null && NeedsToRecordGhost() ) {
			PhysicalPlayer.Recorder.StartRecording();
		}

		isGameRunning = true;

		scoreManager.StartTimer();
	}
	/// <summary>
	/// Only after the tutorial and during play. A new call cancels the previous routine, so the
	/// hide timer starts over for the latest index.
	/// </summary>
	public void StartBetterUIFlow( int index ) {
		if ( TutorialManager.TutorialState != -1 )
			return;

		if ( this.GameState != GameState.Playing )
			return;

		if ( currentActiveCoroutine != null )
			StopCoroutine( currentActiveCoroutine );

		currentActiveCoroutine = StartCoroutine( ShowBetterUIRoutine( index ) );
	}
	IEnumerator ShowBetterUIRoutine( int index ) {
		if ( gameHUDViewController != null ) {
			gameHUDViewController.ShowBetterUI( index );
		}

		// WaitForSeconds uses scaled time, so the hint stays up while the game is paused.
		yield return new WaitForSeconds( 4f );

		if ( gameHUDViewController != null ) {
			gameHUDViewController.HideBetterUI();
		}
	}

	/// <summary>
	/// Counterpart of OnCountdownFinished: it restores the sleep setting, disables controls, clears
	/// isGameRunning, stops the timer and stops ghost recording.
	/// </summary>
	public void StopGame( GameState newGameState ) {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		this.GameState = newGameState;

		InputController.SetControls( false );
		isGameRunning = false;

		scoreManager.StopTimer();

		if ( NeedsToRecordGhost() && this.PhysicalPlayer != null ) {
			this.PhysicalPlayer.Recorder.StopRecording();
		}
	}

	/// <summary>
	/// didWinGame keeps OnWinGameRoutine from running twice in one run, and ResetGame clears it.
	/// didRetry is set on each non-editor reset.
	/// </summary>
	bool didWinGame = false;
	bool didRetry;
	/// <summary>
	/// Endless modes have no finish here; their runs end through OnGameOver.
	/// </summary>
	public void OnWinGame() {
		if ( !this.GameController.IsEndlessMode() ) {
			StartCoroutine( OnWinGameRoutine() );
		}
	}

	/// <summary>
	/// Star gold from the data sheet times the doubler multiplier: 50 star gold with a multiplier
	/// of 2 gives 100.
	/// </summary>
	public int GetEarnedStarsGoldReward() {
		var rewardForStars = (int)DataSheet.General.GetTotalGoldRewardForStars( StarsEarned, this.GameController.GameMode );
		return rewardForStars * (int)scoreManager.CoinDoublerMultiplier;
	}


	/// <summary>
	/// Does nothing in endless modes, on a second call in one run, or when the character is dead.
	/// It finishes the game, then, outside the editor, saves the level score (except for
	/// user-created levels), works out stars, gold and XP, grants them, sends events and
	/// achievements, may enable ads, saves and shows the results. In the editor it only shows the
	/// test-complete view.
	/// </summary>
	IEnumerator OnWinGameRoutine() {
		if ( this.GameController.IsEndlessMode() ) {
			yield break;
		}

		if ( didWinGame )
			yield break;

		if ( !this.PhysicalPlayer.Character.IsAlive ) {
			yield break;
		}

		didWinGame = true;

		SetShieldActive( false );

		AudioController.Play( "sfx_game_levelcompleted" );

		scoreManager.OnFinishReached();

		StopGame( GameState.Finished );

		// Clears the checkpoint so the next start begins at the track start. SetCheckPoint returns
		// early if the player or character is missing.
		SetCheckPoint( null );
		
		if ( !IsLevelEditor ) {
			var scoreCollection = scoreManager.CreateScoreCollection();
			// Save level score if time is fastest/none exist
			bool newHighScore = false;
			if ( this.GameController.GameMode != GameMode.UserCreated ) {
				// The return value decides whether the results view announces a new high score.
				newHighScore = this.PlayerData.LevelScores.SetLevelScore( this.PlayerData.selectedLevelIndex, scoreCollection.GetTotalScore(), scoreManager.GameTime, scoreManager.DidCollectDiamond );

				// Submit score to leaderboards
				if ( !String.IsNullOrEmpty( this.PlayerData.LoginToken ) ) {
					// The submitted value is the stored fastest time, which may come from an
					// earlier run.
					var fastestTime = (float)this.PlayerData.LevelScores.GetLevelFastestTimeById( this.PlayerData.selectedLevelIndex );
					LeaderboardController.Instance.SubmitScore( this.PlayerData.selectedLevelIndex, fastestTime, ( string errorMsg ) => {
						if ( !string.IsNullOrEmpty( errorMsg ) ) {
							Debug.Log( "Failed submitting score. ErrorMsg = " + errorMsg );
						}
					} );
				} else {
					if ( GameController.debugMessagesActive ) {
						Debug.Log( "Not submitting score because playerdata has no LoginToken" );
					}
				}
			}

			// User-created levels are rated by retries and other modes by elapsed time. This value
			// picks the stars and is sent to both analytics events.
			ObscuredFloat modeSpecificScore = 0;
			if ( this.GameController.GameMode == GameMode.UserCreated ) {
				modeSpecificScore = scoreCollection.retriesDone;
			} else {
				modeSpecificScore = LevelManager.Instance.GameTime;
			}

			int perStuntXPReward = 0;
			DataGeneral xpRewardData = DataSheet.General.GetById( "single_stunt_reward" );
			if ( xpRewardData != null && xpRewardData.rewardData != null ) {
				perStuntXPReward = (int)xpRewardData.rewardData.xpAmount;
			}

			// With 5 XP per stunt and 12 stunts, the run earns 60 XP on top of the star XP.
			int totalXPRewardForStunts = perStuntXPReward * (int)scoreCollection.stuntCount;

			StarsEarned = DataSheet.General.GetStarsRewarded( this.GameController.GameMode, modeSpecificScore );

			var xpReward = (ObscuredInt)( (int)DataSheet.General.GetTotalXPRewardForStars( StarsEarned, this.GameController.GameMode ) + totalXPRewardForStunts );
			var goldReward = (ObscuredInt)GetEarnedStarsGoldReward();

			if ( scoreCollection.didCollectDiamond ) {
				this.PlayerData.Currencies.AddDiamonds( 1, SpilWalletUtil.Reason_EventReward, "Game Results", true, false );
			}

			// The gold granted is the run's score plus the star gold: a score of 300 and 100 star
			// gold add 400.
			var goldEarned = (ObscuredInt)( (int)(long)scoreCollection.gameScore + (int)goldReward );
			this.PlayerData.Currencies.AddGold( (int)goldEarned, SpilWalletUtil.Reason_EventReward, "Game Results", true, false );

			this.PlayerData.Experience.AddExperience( (int)xpReward, false, false );

			SpilEvents.TrackLevelCompleteEvent( modeSpecificScore, StarsEarned );
			UREvents.TrackLevelCompleteEvent( true, modeSpecificScore, StarsEarned );
			SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_EventReward );
			UpdateFinishedAchievements( goldEarned, StarsEarned );

			// Ads are enabled once the completed level index reaches the setting. A missing or
			// non-numeric setting skips this, because the TryParse check fails.
			int levelIndexToStartShowingAds = 4;
			string unlockString = DataSheet.Settings.Get( "ads_unlock_on_level_complete" );
			if ( !string.IsNullOrEmpty( unlockString ) && int.TryParse( unlockString, out levelIndexToStartShowingAds ) ) {
				if ( this.PlayerData.selectedLevelIndex >= levelIndexToStartShowingAds ) {
					this.PlayerData.canShowAds = true;
				}
			}

			yield return null;
			this.GameController.SavePlayerData();
			yield return null;
			
			if ( gameHUDViewController != null ) {
				gameHUDViewController.ShowGameResults( newHighScore );
			}
		} else {
			if ( gameHUDViewController != null ) {
				gameHUDViewController.ShowTestComplete();
			}
		}
	}

	/// <summary>
	/// Only for finished campaign levels outside the editor; user-created races mark only their own
	/// achievement. Progress values are percentages, so 6 of 20 levels finished gives 30.
	/// </summary>
	void UpdateFinishedAchievements( ObscuredInt goldEarned, ObscuredInt starCount ) {
		if ( this.IsLevelEditor )
			return;

		if ( this.GameController.IsEndlessMode() )
			return;

		if ( this.GameController.GameMode == GameMode.UserCreated ) {
			AchievementUtil.SetAchievementProgress( UphillRushAchievement.UR_UGC, 100 );
			return; // Don't give any other achievement updates for UGC races
		}

		var finishedLevelCount = PlayerData.LevelScores.GetFinishedLevelCountForWorld( PlayerData.selectedWorldIndex );
		ObscuredInt levelCountForWorld = DataSheet.Levels.GetLevelCountForWorld( PlayerData.selectedWorldIndex );
		// The level count is cast to double, so the division is not integer division.
		double worldLevelPercentage = (int)finishedLevelCount / (double)levelCountForWorld * 100.0;

		AchievementUtil.SetAchievementProgress( UphillRushAchievement.UR_World1Complete, worldLevelPercentage );

		if ( starCount == 3 ) {
			AchievementUtil.SetAchievementProgress( UphillRushAchievement.UR_First3StarRace, 100 );

			var earnedStarCountForWorld = PlayerData.LevelScores.GetEarnedStarsForWorld( PlayerData.selectedWorldIndex );
			var starCountForWorld = DataSheet.Levels.GetTotalStarsForWorld( PlayerData.selectedWorldIndex );
			var starPercentage = (int)earnedStarCountForWorld / (double)starCountForWorld * 100.0;
			AchievementUtil.SetAchievementProgress( UphillRushAchievement.UR_World1AllStars, starPercentage );
		}
		
		// didRetry is false only when the last reset did not start from a checkpoint.
		if ( !didRetry ) {
			AchievementUtil.SetAchievementProgress( UphillRushAchievement.UR_Perfectionist, 100 );
		}

		PlayerAchievementModel achievements = PlayerData.Achievements;
		// Running gold total across races; 25,000 gold gives 25 percent toward the 100K
		// achievement.
		achievements.goldEarnedInRaces += (int)goldEarned;
		double gold100kPercentage = (double)PlayerData.Achievements.goldEarnedInRaces / 100000.0 * 100.0;
		AchievementUtil.SetAchievementProgress( UphillRushAchievement.UR_100K, gold100kPercentage );
	}

	/// <summary>
	/// Kept until the next ghost spawn. Only the endless ghost condition requires it to be
	/// non-null.
	/// </summary>
	public void InsertGhostData( byte[] ghostByteData ) {
		cachedGhostData = ghostByteData;
	}

	void SubmitScore( long score ) {
		StartCoroutine( SubmitScoreRoutine( score ) );
	}
	/// <summary>
	/// Skips the request when the device reports no network. Otherwise it posts the score, narrowed
	/// to int, to the leaderboard named after the selected level index (index 7 gives
	/// campaign_level_7), and polls every frame until the request is done.
	/// </summary>
	IEnumerator SubmitScoreRoutine( long score ) {
		if ( Application.internetReachability == NetworkReachability.NotReachable ) {
			Debug.LogWarning( "Unable to submit score, user is not connected!" );
		} else {
			string leaderboardIdentifier = String.Format( LeaderboardIdentifierFormat, PlayerData.selectedLevelIndex );

			SubmitScoreRequest request = new SubmitScoreRequest() {
				leaderboardIdentifier = leaderboardIdentifier,
				score = (int)score
			};
			
			WebRequest<BoolResponse> webRequest = new WebRequest<BoolResponse>( "leaderboard", HttpRequestMethod.POST, request, true, 0, "https://api.example" );
			while ( !webRequest.IsDone() ) {
				yield return null;
			}
			
			webRequest.GetResponse();
		}
	}

	/// <summary>
	/// Does nothing unless a run is active. It plays the fail sounds, warps camera time (a separate
	/// warp for HitHead), takes a life and stops the game. Endless runs then go to the results
	/// routine. Other modes send failure analytics for normal and non-editor user-created play and
	/// show game over.
	/// </summary>
	public void OnGameOver( GameOverReason reason ) {
		if ( !isGameRunning )
			return;

		AudioController.StopMusic();
		AudioController.Play( "sfx_game_levelfailed" );
		AudioController.PlayMusic( "music_LevelFailed", 1f, 0f, 0f );

		MainCamera.WarpTime( reason == GameOverReason.HitHead ? MainCamera.deathTimeWarp : MainCamera.failTimeWarp );

		// Only a positive count is decreased, so unlimited lives (-1) stay -1. With 1 life left
		// the count drops to 0 and the reason becomes OutOfLives.
		if ( PlayerLivesRemaining > 0 ) {
			PlayerLivesRemaining -= 1;
		} 

		StopGame( GameState.Paused );

		if ( this.GameController.IsEndlessMode() ) {
			StartCoroutine( OnFinishedEndlessGameRoutine() );
		} else {
			if ( PlayerLivesRemaining == 0 ) {
				reason = GameOverReason.OutOfLives;
			}

			if ( this.GameController.GameMode == GameMode.Normal 
				|| ( this.GameController.GameMode == GameMode.UserCreated && !IsLevelEditor ) ) {

				SpilEvents.TrackLevelFailedEvent( reason );
				UREvents.TrackLevelFailedEvent();
			}

			if ( gameHUDViewController != null ) {
				gameHUDViewController.ShowGameOver( reason );
			}
		}
	}

	/// <summary>
	/// A daily challenge is finished through its controller. Otherwise the multiplayer state
	/// decides: with no match or while one is being created, the recording becomes a new match;
	/// while recording an existing match, it becomes a new recording for that match; in any other
	/// state only the distance is reported. Multiplayer then uploads, rewards are granted and the
	/// results are shown.
	/// </summary>
	IEnumerator OnFinishedEndlessGameRoutine() {
		if ( !this.GameController.IsEndlessMode() ) {
			yield break;
		}

		if ( this.GameController.GameMode == GameMode.DailyChallenge ) {
			if ( GameController.debugMessagesActive ) {
				Debug.Log( "Finished daily challenge!" );
			}

			this.DailyChallengeController.FinishRace();
		} else if ( this.MultiplayerController.MultiplayerState == MultiplayerStateType.None 
					|| MultiplayerController.MultiplayerState == MultiplayerStateType.CreatingNewFacebookMatch || MultiplayerController.MultiplayerState == MultiplayerStateType.CreatingNewMatch ){
			// The recording bytes are read before yielding a frame and bundled with the track
			// names and the endless pool.
			byte[] ghostByteData = this.PhysicalPlayer.Recorder.GetRecordingBytes();
			yield return null;

			MatchDataObject mpMatchObj = new MatchDataObject( ghostByteData, TrackNames, TrackManager.Instance.EndlessPool );

			this.MultiplayerController.RegisterMatchDataForNewMatch( mpMatchObj, FurthestDistance );
		} else if ( this.MultiplayerController.MultiplayerState == MultiplayerStateType.RecordingExistingMatch ) {
			byte[] ghostByteData = this.PhysicalPlayer.Recorder.GetRecordingBytes();
			yield return null;

			MatchDataObject mpMatchObj = new MatchDataObject( ghostByteData, TrackNames, TrackManager.Instance.EndlessPool );

			this.MultiplayerController.CreateNewRecordingForCurrentMatch( mpMatchObj, FurthestDistance );
		} else {
			this.MultiplayerController.RegisterNewDistance( FurthestDistance, previousFurthestDistance );
			previousFurthestDistance = FurthestDistance;
		}
		if ( this.GameController.GameMode == GameMode.Multiplayer ) {
			this.MultiplayerController.UploadData();
		}


		if ( this.GameController.IsEndlessMode() ) {
			GiveEndlessModeRewards();
		}

		UREvents.TrackLevelCompleteEvent( true, FurthestDistance , 0);
        gameHUDViewController.ShowGameResults();
	}

	/// <summary>
	/// Clears the checkpoint and builds the score collection before the first save. It then grants
	/// gold equal to the total score and XP per stunt (8 stunts at 5 XP give 40), advances the pack
	/// countdown, may enable ads and saves again.
	/// </summary>
	void GiveEndlessModeRewards() {
		if ( !this.GameController.IsEndlessMode() ) {
			return;
		}

		SetCheckPoint( null );

		ScoreManager.ScoreCollection scoreCollection = scoreManager.CreateScoreCollection();
		this.GameController.SavePlayerData( false );

		ObscuredLong rewardGold = scoreCollection.GetTotalScore();
		ObscuredInt perStuntXPReward = 0;
		DataGeneral xpRewardData = DataSheet.General.GetById( "single_stunt_reward" );
		if ( xpRewardData != null && xpRewardData.rewardData != null ) {
			perStuntXPReward = xpRewardData.rewardData.xpAmount;
		}
		ObscuredInt rewardXP = perStuntXPReward * (int)scoreCollection.stuntCount;

		this.PlayerData.Currencies.AddGold( (int)rewardGold, SpilWalletUtil.Reason_EventReward, "Game Results", true, false );
		this.PlayerData.Experience.AddExperience( (int)rewardXP, false, false );
		SpilWalletUtil.SendWalletEvent( SpilWalletUtil.Reason_EventReward );

		this.PlayerData.Packs.DecrementShowPackCountdown();

		int levelIndexToStartShowingAds = 4;
		string unlockString = DataSheet.Settings.Get( "ads_unlock_on_level_complete" );
		if ( !string.IsNullOrEmpty( unlockString ) && int.TryParse( unlockString, out levelIndexToStartShowingAds ) ) {
			if ( this.PlayerData.selectedLevelIndex >= levelIndexToStartShowingAds ) {
				this.PlayerData.canShowAds = true;
			}
		}

		this.GameController.SavePlayerData();
	}

	/// <summary>
	/// The ghost's finish callback while observing. It detaches itself before showing the results.
	/// </summary>
	void OnFinishedObserverMatch() {
		if ( this.GhostPlayer != null ) {
			this.GhostPlayer.OnDidFinishGhost = null; //else it would keep calling
		}

		gameHUDViewController.ShowGameResults();
	}

	/// <summary>
	/// Waits in real time, so a time warp does not change the delay, then freezes the game.
	/// </summary>
	IEnumerator GameOverPauseDelayedRoutine( float seconds ) {
		yield return CoroutineUtil.WaitForSecondsRealtime( seconds );

		Time.timeScale = 0f;
	}
	#endregion

	#region save state management
	/// <summary>
	/// Returns early when there is no player or character. A dead character can still clear the
	/// checkpoint with a null or empty id but cannot set a new one. Endless modes also store the
	/// pose used for respawning.
	/// </summary>
	public void SetCheckPoint( string checkpointId, Vector3 checkpointPos = default, Quaternion checkpointRot = default(Quaternion) ) {
		if ( !PhysicalPlayer || !PhysicalPlayer.Character || ( !PhysicalPlayer.Character.IsAlive && !string.IsNullOrEmpty( checkpointId ) ) ) {
			return;
		}

		if ( this.GameController.IsEndlessMode() ) {
			endlessLatestCheckpointPosition = checkpointPos;
			endlessLatestCheckpointRotation = checkpointRot;

			SetCheckPointEndless( checkpointId );
		} else {
			SetCheckPointNormal( checkpointId );
		}
	}

	internal byte[] GetGhostData() {
		return this.PhysicalPlayer.Recorder.GetRecordingBytes();
	}
	
	/// <summary>
	/// Sound, HUD and score feedback only fire for a new non-empty id, and repeating the current id
	/// changes nothing. The id is stored as given, so an empty string counts as no checkpoint when
	/// spawning but as a set checkpoint in ResetGameRoutine.
	/// </summary>
	void SetCheckPointNormal( string checkpointId )
	{
		if ( !string.IsNullOrEmpty( checkpointId ) && currentCheckpointIdentifier != checkpointId ) {
			AudioController.Play( "sfx_game_checkpoint" );
			gameHUDViewController.OnCheckpointReached();
			scoreManager.OnCheckpointReached();
		}

		currentCheckpointIdentifier = checkpointId;
	}

	void SetCheckPointEndless( string checkpointId ) {
		// If no within route checkpointId, or checkpointId has already been reached, or is empty string (reset) just reset checkpoint arrays
		if ( string.IsNullOrEmpty( checkpointId ) || endlessCheckpointIdentifiersReached.Contains( checkpointId ) ) {
			// Checkpoint will not be registered
			// Reset all current checkpoint variables
			currentCheckpointIdentifier = null;
			endlessLatestCheckpointPosition = Vector3.zero;
			endlessLatestCheckpointRotation = Quaternion.identity;

			// Clear list
			endlessCheckpointIdentifiersReached.Clear();
		} else {
			// Register checkpoint
			endlessCheckpointIdentifiersReached.Add( checkpointId );
			currentCheckpointIdentifier = checkpointId;

			AudioController.Play( "sfx_game_checkpoint" );
			gameHUDViewController.OnCheckpointReached();

			scoreManager.OnCheckpointReached();

			// The gold display is refreshed after the score manager has registered the checkpoint.
			gameHUDViewController.OnGoldEarned( scoreManager.NormalScore, false );
		}
	}

	/// <summary>
	/// Invoked by StartGame with the current doubler state.
	/// </summary>
	public Action<bool> onCoinMaterialsUpdate;
	/// <summary>
	/// The effect is applied before the stock is checked. With no model or no remaining amount,
	/// nothing is consumed and the selection may be cleared. Otherwise one unit is removed, and a
	/// successful removal is followed by a wallet event and a HUD update. Unknown identifiers have
	/// no effect but can still consume stock.
	/// </summary>
	public void OnPowerupUsed( ObscuredString powerupIdentifier, bool clearSelectedPowerupIdentifierOnNull = true ) {
		PlayerPowerupData powerupModel = this.PlayerData.Powerups.GetById( powerupIdentifier );

		switch ( (string)powerupIdentifier ) {
			case "PU_Shield":
				SetShieldActive( true );
				break;
			case "PU_CoinDoubler":
				SetScoreDoublerActive( true );
				break;
		}
		if ( powerupModel == null || powerupModel.powerupAmount <= 0 ) {
			if ( clearSelectedPowerupIdentifierOnNull ) {
				this.PlayerData.Powerups.SelectPowerup( "" );
			}
			return;
		}

		var removed = this.PlayerData.Powerups.AddPowerupCount( powerupIdentifier, -1, "Powerup Used", "Ingame", true, true );
		if ( removed ) {
			SpilWalletUtil.SendWalletEvent( "Powerup Used" );
			gameHUDViewController.OnPowerupUsed( powerupIdentifier );
		} else {
			Debug.LogError( "Unable to consume powerup " + powerupIdentifier );
		}
	}
	
	public void OnItemPickedUp( string pickupIdentifier ) {
		scoreManager.OnItemPickedUp( pickupIdentifier );
	}
	/// <summary>
	/// Until the 1000-kill achievement is complete, each destroyed obstacle adds one; the 250th
	/// gives 25 percent. Reaching 100 percent saves player data in the callback.
	/// </summary>
	public void OnObstacleDestroyed( string identifier ) {
		ObscuredInt scoreAmount = scoreManager.OnObstacleDestroyed( identifier );

		string destructableText = this.DataSheet.Destructables.GetDestroyTextById( identifier );
		gameHUDViewController.OnObstacleDestroyed( destructableText, scoreAmount );
		
		//achievements
		bool completed = this.PlayerData.Achievements.DidCompleteAchievement( (int)UphillRushAchievement.UR_1KCollateralDamage );
		if ( !completed ) {
			double destructablesKilled = this.PlayerData.Achievements.destructablesKilledInRaces;
			destructablesKilled += 1;
			this.PlayerData.Achievements.destructablesKilledInRaces = destructablesKilled;
			
			double destructablesPercentage = destructablesKilled / 1000.0 * 100.0;
			AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_1KCollateralDamage, destructablesPercentage, false, ( success ) => {
				if ( destructablesPercentage >= 100.0 ) {
					this.GameController.SavePlayerData( false );
				}
			});
		}
	}

	/// <summary>
	/// Scores the stunt, shows its text and refreshes the gold total.
	/// </summary>
	public void OnPlayerDidStunt( string identifier ) {
		ObscuredInt scoreAmount = scoreManager.OnStunt( identifier );

		string stuntText = this.DataSheet.Stunts.GetStuntTextById( identifier );
		gameHUDViewController.OnPlayerStunt( stuntText, (int)scoreAmount );

		gameHUDViewController.OnGoldEarned( scoreManager.NormalScore, false );
	}
	#endregion

	#region scores

	public ScoreManager.ScoreCollection GetScoreCollection() {
		return scoreManager.CreateScoreCollection();
	}
	#endregion

	#region General helpers
	/// <summary>
	/// Recording needs a player with a recorder, and is off while observing and in Normal and
	/// UserCreated modes. Every other mode records.
	/// </summary>
	public bool NeedsToRecordGhost() {
		if ( !this.PhysicalPlayer || !this.PhysicalPlayer.Recorder ) {
			return false;
		}

		if ( this.GameController.IsObserving ) {
			return false;
		}

		if ( this.GameController.GameMode == GameMode.Normal ) {
			return false;
		}
		if ( this.GameController.GameMode == GameMode.UserCreated ) {
			return false;
		}

		return true;
	}


	#endregion

	#region get/set
	const string LeaderboardIdentifierFormat = "campaign_level_{0}";
	#endregion

	#region level editor
	/// <summary>
	/// Only acts while a test is running. It stops play, fades the music, clears the checkpoint and
	/// does a full reset before returning to the editing view.
	/// </summary>
	public void GoToLevelEditor() {
		if ( !IsLevelEditorTesting )
			return; //was not playing; so no need to go to editor scene

		StopGame( GameState.Paused );

		AudioController.StopMusic( 0.5f );

		InputController.ResetMenuInput( false );
		SetCheckPoint( null );
		//reset and set lives to player max (from LevelEditor scene)
		this.ResetGame( true );
		// ResetGameRoutine reads this flag only after yielding on the track reset, so clearing it
		// here, after ResetGame, still keeps the test from restarting.
		IsLevelEditorTesting = false;

		StartCoroutine( ShowLevelEditorWhenReady() );
	}
	/// <summary>
	/// Uses the same readiness wait as ShowStartScreenWhenReady before showing the editor.
	/// </summary>
	IEnumerator ShowLevelEditorWhenReady() {
		while ( gameHUDViewController.NavigationController == null
			|| gameHUDViewController.NavigationController.IsInTransition
			|| !gameHUDViewController.gameObject.activeInHierarchy ) {
			yield return null;
		}

		gameHUDViewController.ShowLevelEditor();
	}
	#endregion

	/// <summary>
	/// Losing focus during play pauses the game, or returns to the editor, unless ads paused it. It
	/// uses the same TrackNames and menu guards as Awake.
	/// </summary>
	void OnApplicationFocus( bool isFocused ) {
		// These will overlap with iOS and Android Pause events, but they are not guarenteed to be called 
		if ( !Singleton<SpilAds>.Instance.GamePausedByAds && !isFocused && this.GameState == GameState.Playing ) {
			if ( TrackNames == null ) {
				return;
			}

			if ( IsInMenuScene() ) {
				return;
			}
			if ( IsLevelEditor ) {
				GoToLevelEditor();
			} else {
				ShowPause();
			}

		}

	}

	/// <summary>
	/// Same response as the focus handler, without the ad check.
	/// </summary>
	void OnApplicationPause( bool isPaused ) {
		// These will overlap with iOS and Android Focus events, but they are not guarenteed to be called 
		if ( isPaused && this.GameState == GameState.Playing ) {
			if ( TrackNames == null ) {
				return;
			}

			if ( IsInMenuScene() ) {
				return;
			}
			if ( IsLevelEditor ) {
				GoToLevelEditor();
			} else {
				ShowPause();
			}

		}
	}
}
