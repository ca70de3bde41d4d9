using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TSGUI;

using Object = UnityEngine.Object;

/// <summary>
/// Shows the splashscreens in a defined order.
/// </summary>
public class SplashScreenShower : MonoBehaviour 
{
	#region Fields
	// Static Vars
	public static bool DidStartFromSplashscreensScene = false;

	// we want to load NetworkUtil BEFORE we show the splash screens. sooooo, we use this flag in LoadSceneLoader
	// to decide whether or not we should start loading. Bad name for variable, but trying to preserve code clarity.
	public static bool IsWaitingToLoadNewScene = true;
    /// <summary>
    /// Set only once the next scene has loaded and every registered SceneInitializer reports
    /// IsInitialized.
    /// </summary>
    public static bool IsDoneWithSplashScreens = false;
    [SerializeField]
	private CanvasGroup splashScreenGroup;

	[SerializeField]
	private float waitBeforeShowDuration = 1f;

	[SerializeField]
	private float backgroundFadeDuration = 2f;

	[SerializeField]
	private SplashScreenObject[] logoImages;

	[SerializeField]
	private string nextScene;

	/// <summary>
	/// -1 means no logo has been shown yet. The first SplashScreenStart step advances it to 0.
	/// </summary>
	private int currentLogoShowingIndex = -1;

	private AsyncOperation asyncLoading;

	/// <summary>
	/// Holds the splash scene's name, read before the additive load makes another scene active, so
	/// the correct scene is unloaded at the end.
	/// </summary>
	private string currentScene;

	private ShowingLogoState showingLogoState;
	private float waitingTimeRemaining;
	private Coroutine fadeRoutine;

	// list of things that need o wait until this to complete splash screens.
	private static List<SceneInitializer> initializers = new List<SceneInitializer>();

	#endregion // Fields

	#region Properties
	private SocialNetworkWrapper SocialNetworkWrapper { get { return Singleton<SocialNetworkWrapper>.Instance; } }
	#endregion

	#region Monobehaviours
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() 
	{
		// Static. Nothing in this class clears it, so it stays true for the rest of the run once
		// this scene has started.
		DidStartFromSplashscreensScene = true;
	}

	/// <summary>
	/// Starts the splash screen logic.
	/// </summary>
	/// <returns>The start.</returns>
	private IEnumerator Start() 
	{
		// this flag is true until we want to load the next scene on LoadSceneLoader.
		while(IsWaitingToLoadNewScene)
		{
			yield return null;
		}

		// Until now the state is Off, so Update does nothing.
		showingLogoState = ShowingLogoState.Started;

		// cache this off for later
		currentScene = SceneManager.GetActiveScene().name;

        if (!string.IsNullOrEmpty(nextScene))
        {
            // Additive, so the splash stays on screen while the menu scene loads behind it.
            asyncLoading = SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);

            // A null operation means the scene could not be found. The later load waits are then
            // skipped.
            if (asyncLoading == null)
            {
                Debug.LogError("Could not find scene \"" + nextScene + "\", did you add it to build settings?");
            }
        }
	}

	/// <summary>
	/// Update what should be shown and for how long.
	/// </summary>
	private void UpdateShowAllLogos() 
	{
		// Are we still waiting to show this item?
		if(waitingTimeRemaining > 0f)
		{
			// Only the showing phase counts unscaled time. The other waits use scaled time and
			// stall while Time.timeScale is 0.
			if(showingLogoState == ShowingLogoState.SplashScreenShowing)
			{
				waitingTimeRemaining -= Time.unscaledDeltaTime;
			}
			else
			{
				waitingTimeRemaining -= Time.deltaTime;
			}
		}
		else
		{
			// go through each state until we exit.
			if(showingLogoState == ShowingLogoState.Started)
			{
				// Takes one extra frame before the data check below.
				showingLogoState = ShowingLogoState.InitialWaiting;
				return;
			}
			else if(showingLogoState == ShowingLogoState.InitialWaiting )
			{
				// Stays in InitialWaiting until both are loaded.
				if (GameController.DataSheet == null || GameController.PlayerData == null)
				{
					return;
				}

                // Authentication starts once, when leaving InitialWaiting. Achievements load only
                // if it succeeds.
                Singleton<SocialAuth>.Instance.Authenticate(false, OnSocialAuthenticateComplete);

				// Skips the per-logo states and falls through to the load check in this same
				// frame.
				showingLogoState = ShowingLogoState.SplashScreenFadedOut;
			}

			// Wait for the next screen to load.
			if (asyncLoading != null && asyncLoading.progress < 1.0f)
			{
				return;
			}

			// Runs on every step after the load, so the new scene is made active again on each
			// pass.
			Scene newScene = SceneManager.GetSceneByName(nextScene);
			if(newScene.IsValid())
			{
				SceneManager.SetActiveScene(newScene);
			}
			else
			{
				Debug.LogError("Unable to retrieve scene " + nextScene);
			}

			if (showingLogoState == ShowingLogoState.SplashScreenFadedOut)
			{
				// Half-second pause before the initializers are checked.
				waitingTimeRemaining = 0.5f;
				showingLogoState = ShowingLogoState.WaitForSceneLoad;
				return;
			}

            // Any registered initializer that is not done holds the sequence here. This is checked
            // again each frame.
            for(int i=0; i<initializers.Count; i++)
            {
                if(!initializers[i].IsInitialized)
                {
                    return;
                }
            }

            // These flags are set on every pass that gets past the initializer check, including
            // the final one.
            IsDoneWithSplashScreens = true;

            PlayerStatsViewController.CanPlayTransition = true;

            MainMenuViewController.CanShowDailyLogin = true;

            if (showingLogoState == ShowingLogoState.WaitForSceneLoad)
			{
                AudioController.PlayMusic("music_MainTheme");

                // Fades the whole splash group out and waits the same duration before unloading.
                fadeRoutine = StartCoroutine(FadeAlpha(splashScreenGroup, 1.0f, 0.0f, backgroundFadeDuration));
				waitingTimeRemaining = backgroundFadeDuration;
				showingLogoState = ShowingLogoState.WaitForBlackOverlay;
				return;
			}

			// Reached only from WaitForBlackOverlay. Unloading the splash scene ends the sequence.
			RemoveSplashScreenScene();
			showingLogoState = ShowingLogoState.Done;
		}
	}

    /// <summary>
    /// An initializer must be added before the sequence reaches the initializer check, or it is not
    /// waited on. The static list is not cleared here.
    /// </summary>
    public static void AddSceneInitializer(SceneInitializer initializer)
    {
        initializers.Add(initializer);
    }

    private void OnSocialAuthenticateComplete(bool success)
    {
        if (success)
        {
            AchievementUtil.LoadAchievements();
        }
    }

    /// <summary>
    /// Update what should be shown and for how long.
    /// </summary>
    private void UpdateShowLogo() 
	{
		// Per-logo cycle: start, wait, fade in, show, fade out, then the next logo. It ends in
		// SplashScreenFadedOut after the last logo.
		switch(showingLogoState)
		{
			case ShowingLogoState.SplashScreenStart:
			{
				if(currentLogoShowingIndex >= 0)
				{
					logoImages[currentLogoShowingIndex].logoImage.gameObject.SetActive(false);
				}

				currentLogoShowingIndex++;
				if(currentLogoShowingIndex >= logoImages.Length)
				{
					showingLogoState = ShowingLogoState.SplashScreenFadedOut;
				}
				else
				{
					logoImages[currentLogoShowingIndex].logoImage.gameObject.SetActive(true);
					waitingTimeRemaining = waitBeforeShowDuration;
					showingLogoState = ShowingLogoState.SplashScreenWaitBeforeShow;
				}
			}
				break;

			case ShowingLogoState.SplashScreenWaitBeforeShow:
			{
				SplashScreenObject logoObject = logoImages [currentLogoShowingIndex];
				fadeRoutine = StartCoroutine(FadeAlpha(logoObject.logoImage, 0.0f, 1.0f, logoObject.fadeDuration));
				waitingTimeRemaining = logoObject.fadeDuration;
				showingLogoState = ShowingLogoState.SplashScreenFadingIn;
			}
				break;

			case ShowingLogoState.SplashScreenFadingIn:
			{
				// Activation is allowed only while a logo fades in and the load has reached 0.9,
				// where Unity holds a load until activation is allowed. It is switched off again
				// once the logo is showing.
				if((asyncLoading != null) && (asyncLoading.progress >= 0.9f)) 
				{
					asyncLoading.allowSceneActivation = true;
				}

				SplashScreenObject newLogo = logoImages [currentLogoShowingIndex];
				waitingTimeRemaining = newLogo.showDuration;
				showingLogoState = ShowingLogoState.SplashScreenShowing;
			}
				break;

			case ShowingLogoState.SplashScreenShowing:
			{
				if(asyncLoading != null)
				{
					asyncLoading.allowSceneActivation = false;
				}

				SplashScreenObject newLogo = logoImages [currentLogoShowingIndex];
				// Stops the fade-in if it is still running, so two fades don't write alpha at the
				// same time.
				StopCoroutine(fadeRoutine);
				fadeRoutine = StartCoroutine(FadeAlpha(newLogo.logoImage, 1.0f, 0.0f, newLogo.fadeDuration));
				waitingTimeRemaining = newLogo.fadeDuration;
				showingLogoState = ShowingLogoState.SplashScreenFadingOut;
			}
				break;

			case ShowingLogoState.SplashScreenFadingOut:
			{
				showingLogoState = ShowingLogoState.SplashScreenStart;
			}
				break;
		}
	}

	/// <summary>
	/// Removes the splash screen scene by unloading it.
	/// </summary>
	private void RemoveSplashScreenScene()
	{
		SceneManager.UnloadSceneAsync(currentScene);
	}
		
	/// <summary>
	/// Fades the color property "Alpha" on a specified image.
	/// </summary>
	/// <param name="image">Image.</param>
	/// <param name="sourceValue">Source value.</param>
	/// <param name="targetValue">Target value.</param>
	/// <param name="fadeDuration">Fade duration.</param>
	private IEnumerator FadeAlpha(UnityEngine.UI.Image image, float sourceValue, float targetValue, float fadeDuration)
	{
		float startTime = Time.time;
		float endTime = startTime + fadeDuration;
		while(Time.time < endTime)
		{
			// A zero or negative duration skips the loop, so this division never sees zero.
			float lerpValue = (Time.time - startTime) / fadeDuration;
			image.color = new Color(image.color.r, image.color.g, image.color.b, 
				Mathf.Lerp(sourceValue, targetValue, lerpValue));
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Fades the specified CanvasGroup.
	/// </summary>
	/// <param name="group">Group.</param>
	/// <param name="sourceValue">Source value.</param>
	/// <param name="targetValue">Target value.</param>
	/// <param name="fadeDuration">Fade duration.</param>
	private IEnumerator FadeAlpha(CanvasGroup group, float sourceValue, float targetValue, float fadeDuration)
	{
		float startTime = Time.time;
		float endTime = startTime + fadeDuration;
		while(Time.time < endTime)
		{
			float lerpValue = (Time.time - startTime) / fadeDuration;
			group.alpha = Mathf.Lerp(sourceValue, targetValue, lerpValue);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Fades the alpha.
	/// </summary>
	/// <returns>The alpha.</returns>
	/// <param name="image">Image.</param>
	/// <param name="sourceValue">Source value.</param>
	/// <param name="targetValue">Target value.</param>
	/// <param name="fadeDuration">Fade duration.</param>
	private IEnumerator FadeAlpha(UnityEngine.UI.RawImage image, float sourceValue, float targetValue, float fadeDuration)
	{
		float startTime = Time.time;
		float endTime = startTime + fadeDuration;
		while(Time.time < endTime)
		{
			float lerpValue = (Time.time - startTime) / fadeDuration;
			image.color = new Color(image.color.r, image.color.g, image.color.b, 
				Mathf.Lerp(sourceValue, targetValue, lerpValue));
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() 
	{
		// wait until game data is loaded.
		if(GameController.DataSheet == null || GameController.PlayerData == null)
		{
			return;
		}

		// While a Facebook login or any popup is up, the sequence pauses, including its
		// countdowns.
		if(SocialNetworkWrapper.IsLoggingInToNetwork (TSSocialNetwork.Facebook) || PopupUtil.IsShowingAnyPopup)
		{
			return;
		}

		// Update showing in-progress.
		if(showingLogoState != ShowingLogoState.Off && showingLogoState != ShowingLogoState.Done)
		{
			UpdateShowAllLogos();
		}
	}

	/// <summary>
	/// If we want to start on a scene, we still need to skip the splash screens.
	/// </summary>
	/// <returns>The splashscreen routine.</returns>
	private IEnumerator SkipSplashscreenRoutine()
	{
		// wait until scene has been set.
		while(asyncLoading != null && asyncLoading.progress < 1.0f)
		{
			// Yielding 0 waits one frame, the same as null.
			yield return 0;
		}

		// here's a corner case: exception for original "skip scene load method"
		if(showingLogoState == ShowingLogoState.WaitForSceneLoad || showingLogoState == ShowingLogoState.Done)
		{
			// In these states the main sequence unloads the splash scene itself.
			yield break;
		}

		PlayerStatsViewController.CanPlayTransition = true;
		MainMenuViewController.CanShowDailyLogin = true;
		RemoveSplashScreenScene();
	}
	#endregion // Monobehaviours

	#region Structs
	/// <summary>
	/// Set in the inspector. Both durations are in seconds.
	/// </summary>
	[System.Serializable]
	public class SplashScreenObject
	{
		public UnityEngine.UI.RawImage logoImage;
		public float showDuration;
		public float fadeDuration;
	}

	private enum ShowingLogoState
	{
		Off,
		Started,
		InitialWaiting,
		SplashScreenStart,
		SplashScreenWaitBeforeShow,
		SplashScreenFadingIn,
		SplashScreenShowing,
		SplashScreenFadingOut,
		SplashScreenFadedOut,
		WaitForSceneLoad,
		WaitForBlackOverlay,
		Done
	}
	#endregion // Structs
}
