/*
 * Drives an additive scene switch from a loading scene. StartLoadRoutine loads LoadingSceneName,
 * waits for the loader in that scene to register itself in Awake, and then hands it a SceneSwitch.
 * Each frame, Update runs two linked state machines. UpdateShowPopup fades the loading popup in,
 * and once it is showing, PopupShown starts the unloads. LoadUpdate then works through unloading,
 * asset bundle unload and load, scene loading, SceneInitializer checks and the multiplayer upload
 * check. When LoadUpdate finishes it moves the popup to PopupDoneShowing, the popup fades out, the
 * switch callback runs and the loading scene unloads itself, while the static flags let components
 * in the new scenes see that a switch is in progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Service;
using System;
using System.Collections.Generic;
using System.Collections;

public class LoadSceneLoader : MonoBehaviour
{
    public const string LoadingSceneName = "LoadingScreen";

    /// <summary>
    /// Set by the loader's Awake and cleared when its loading scene starts unloading;
    /// StartLoadRoutine and AddSceneInitializer use it to reach the loader for the current switch.
    /// </summary>
    private static LoadSceneLoader ActiveLoadSceneLoader = null;

    /// <summary>
    /// True from the end of the unloads until the scenes, initializers and uploads are all done.
    /// </summary>
    public static bool IsLoading = false;
    public static bool IsDoneLoading = false;
    /// <summary>
    /// Set when StartLoadRoutine begins and cleared once popup scene removal starts; SceneLoader,
    /// SceneContainerObject, SceneObjectDestroyer and SceneObjectEnabler read it in Awake to tell a
    /// switch apart from opening a scene directly.
    /// </summary>
    public static bool IsLoadingFromOtherScene = false;
    
    /// <summary>
    /// Invoked with the switch's full ScenesToUnload array, including entries that were skipped or
    /// not loaded, once every unload has finished.
    /// </summary>
    public static Action<string[]> OnScenesHasBeenUnloaded = null;
    /// <summary>
    /// Unscaled seconds between Setup and the popup's in effects playing.
    /// </summary>
    public float waitBeforeShowDuration = 1.0f;

    public LoadingPopupObject loadingPopupObject = null;

    public TSGUI.TSNavigationController NavigationController;
    public DailyChallengeRewardsPopupViewController rewardsViewController;

    private List<AsyncOperation> asyncUnloadingScenes = new List<AsyncOperation>();
    private List<AsyncOperation> asyncLoadingOperations = new List<AsyncOperation>();
    /// <summary>
    /// Setup sets this to WaitingForPopupToShow, and LoadUpdate has no case for that state, so
    /// nothing unloads or loads until PopupShown runs.
    /// </summary>
    private LoadSceneLoadingState loadingState = LoadSceneLoadingState.Done;

    private SceneSwitch currentSceneSwitch = null;

    private Coroutine assetBundleLoadOperation;

    /// <summary>
    /// Starts at -1 on a fresh loader and each pass through Started adds one; reaching 1 on the
    /// second pass ends the popup cycle.
    /// </summary>
    private int currentLogoShowingIndex = -1;
    private LoadSceneShowingState showingLogoState = default(LoadSceneShowingState);

    /// <summary>
    /// Unscaled seconds that UpdateShowAllLogos counts down before advancing the popup state;
    /// LoadUpdate also resets and extends it.
    /// </summary>
    private float waitingTimeRemaining = 0.0f;

    private List<SceneInitializer> activeSceneInitializers = new List<SceneInitializer>();

    /// <summary>
    /// Must run as a coroutine: the additive load is asynchronous, so it yields every frame until
    /// the new loader's Awake has run, because Setup cannot be called any earlier.
    /// </summary>
    public static IEnumerator StartLoadRoutine(SceneSwitch sceneSwitch)
    {
        IsLoadingFromOtherScene = true;
        SceneManager.LoadSceneAsync(LoadingSceneName, LoadSceneMode.Additive);

        while (ActiveLoadSceneLoader == null)
            yield return null;

        ActiveLoadSceneLoader.Setup(sceneSwitch);
    }

    /// <summary>
    /// With no active loader, initializers go to SplashScreenShower only while splash screens are
    /// still running; otherwise they are dropped and nothing waits on them.
    /// </summary>
    public static void AddSceneInitializer(SceneInitializer initializer)
    {
        if(ActiveLoadSceneLoader != null)
            ActiveLoadSceneLoader.activeSceneInitializers.Add(initializer);
        else if (!SplashScreenShower.IsDoneWithSplashScreens)
            SplashScreenShower.AddSceneInitializer(initializer);
    }

    private void Awake()
    {
        ActiveLoadSceneLoader = this;
    }

    public void Setup(SceneSwitch sceneSwitch)
    {
        currentSceneSwitch = sceneSwitch;
        // Clearing here drops initializers left over from an earlier switch, so only those
        // registered after Setup hold up this load.
        activeSceneInitializers.Clear();
        IsDoneLoading = false;

        showingLogoState = LoadSceneShowingState.Started;
        loadingState = LoadSceneLoadingState.WaitingForPopupToShow;
    }

    private void AsyncUnloadFinished()
    {
        if (OnScenesHasBeenUnloaded != null)
            OnScenesHasBeenUnloaded(currentSceneSwitch.ScenesToUnload);

        IsLoading = true;

        // Restarts the minimum popup time once real loading begins; it then counts down while
        // bundles and scenes load.
        waitingTimeRemaining = loadingPopupObject.showDuration;

        loadingState = LoadSceneLoadingState.LoadingAssetBundles;

        // Old bundles are released and unused assets freed before LoadAsync starts; its callback,
        // AssetBundleLoadFinished, moves the state on.
        Singleton<AssetBundleLoader>.Instance.Unload(currentSceneSwitch.AssetBundlesToUnload);

        Resources.UnloadUnusedAssets();
        assetBundleLoadOperation = StartCoroutine(Singleton<AssetBundleLoader>.Instance.LoadAsync(AssetBundleLoadFinished, currentSceneSwitch.AssetBundlesToLoad));
    }

    private void AssetBundleLoadFinished(bool Success)
    {
        // A failed bundle load is only logged; scene loading still goes ahead.
        if (!Success)
        {
            Debug.LogError("Failed to load asset bundles");
        }

        loadingState = LoadSceneLoadingState.LoadingScenes;
        for (int i = 0; i < currentSceneSwitch.ScenesToLoad.Length; i++)
        {
            if (string.IsNullOrEmpty(currentSceneSwitch.ScenesToLoad[i]))
                continue;

            AsyncOperation scene = SceneManager.LoadSceneAsync(currentSceneSwitch.ScenesToLoad[i], LoadSceneMode.Additive);
            if (GameController.debugMessagesActive)
                Debug.Log("loading scene " + currentSceneSwitch.ScenesToLoad[i]);

            // LoadSceneAsync returns null for a scene missing from the build settings; that scene
            // is skipped and nothing waits on it.
            if (scene == null)
            {
                Debug.LogError("Could not find scene \"" + currentSceneSwitch.ScenesToLoad[i] + "\", did you add it to build settings?");
                continue;
            }

            asyncLoadingOperations.Add(scene);
        }
    }

    private void PopupShown()
    {
        // Only the first call for a switch acts, because the state moves to Unloading straight
        // away.
        if (loadingState == LoadSceneLoadingState.WaitingForPopupToShow)
        {
            Singleton<GameController>.Instance.ResetTimeScale();
            loadingState = LoadSceneLoadingState.Unloading;

            for (int i = 0; i < currentSceneSwitch.ScenesToUnload.Length; i++)
            {
                string scenes = currentSceneSwitch.ScenesToUnload[i];

                if (GameController.debugMessagesActive)
                    Debug.Log("Unloading scene: " + scenes);
                
                if (string.IsNullOrEmpty(scenes))
                    continue;

                //This is somewhat hard coded, but it's currently the only scene that will always be different
                if (scenes == "PopupScene")
                    continue;

                Scene scene = SceneManager.GetSceneByName(currentSceneSwitch.ScenesToUnload[i]);
                // Scenes that are not loaded are skipped, so if nothing needs unloading,
                // LoadUpdate finishes the unload step on its next frame.
                if (scene.IsValid() && scene.isLoaded)
                {
                    asyncUnloadingScenes.Add(SceneManager.UnloadSceneAsync(scene));
                }
            }
        }
    }

    public void LoadUpdate()
    {
        switch (loadingState)
        {
            case LoadSceneLoadingState.Unloading:
                // Held at showDuration every frame while unloads run, so the popup's minimum
                // showing time only starts counting after AsyncUnloadFinished.
                waitingTimeRemaining = loadingPopupObject.showDuration;

                for (int i = 0; i < asyncUnloadingScenes.Count; i++)
                {
                    if (!asyncUnloadingScenes[i].isDone)
                        return;
                }

                asyncUnloadingScenes.Clear();
                AsyncUnloadFinished();
                break;
            case LoadSceneLoadingState.LoadingScenes:
                // Returns each frame until every operation is done; once operation 0 is done,
                // ScenesToLoad[0] is made the active scene if it is not already.
                for (int i = 0; i < asyncLoadingOperations.Count; i++)
                {
                    if (!asyncLoadingOperations[i].isDone)
                        return;

                    if (i == 0)
                    {
                        if(!TSSceneManager.IsActiveScene(currentSceneSwitch.ScenesToLoad[i]))
                        {
                            Scene scene = SceneManager.GetSceneByName(currentSceneSwitch.ScenesToLoad[i]);
                            if (scene.IsValid())
                                SceneManager.SetActiveScene(scene);
                            else
                                Debug.LogError("Unable to retrieve scene " + currentSceneSwitch.ScenesToLoad[i]);
                        }
                    }
                }
                asyncLoadingOperations.Clear();

                // Initialized entries are removed with i-- so the next entry is not skipped; the
                // first one still initializing stops the pass until the next frame.
                for (int i = 0; i < activeSceneInitializers.Count; i++)
                {
                    if (!activeSceneInitializers[i].IsInitialized)
                        return;
                    else
                        activeSceneInitializers.RemoveAt(i--);
                }

                if (!Singleton<MultiplayerController>.Instance.UploadingIsDone)
                    return;

                IsLoading = false;

                // Keeps the popup up a little after loading ends; for example, with 0.2s left it
                // now waits 0.7s before fading out.
                waitingTimeRemaining += 0.5f;

                if (showingLogoState != LoadSceneShowingState.PopupShowing)
                    break;

                showingLogoState = LoadSceneShowingState.PopupDoneShowing;
                loadingState = LoadSceneLoadingState.Done;
                break;
        }
    }

    /// <summary>
    /// While a wait is pending it only counts down in unscaled time, so a time scale of zero does
    /// not stall the popup.
    /// </summary>
    private void UpdateShowAllLogos()
    {
        if(waitingTimeRemaining > 0.0f)
        {
            if (showingLogoState == LoadSceneShowingState.PopupShowing || showingLogoState == LoadSceneShowingState.PopupDoneShowing)
                waitingTimeRemaining -= Time.unscaledDeltaTime;
            else
                waitingTimeRemaining -= Time.unscaledDeltaTime;

            return;
        }

        //This is what happens while not done!
        if (showingLogoState > default(LoadSceneShowingState) && showingLogoState <= LoadSceneShowingState.PopupFadingOut && currentLogoShowingIndex < 1)
            UpdateShowPopup();
        else
        {
            StartCoroutine(RemovePopupScene());
            // Cleared in the same frame the removal starts, before the loading scene has finished
            // unloading.
            IsLoadingFromOtherScene = false;
            return;
        }
    }

    public void ResetTimeScale()
    {
        if(Singleton<GameController>.Instance != null)
            Singleton<GameController>.Instance.ResetTimeScale();
    }

    /// <summary>
    /// Each call advances one step and may set waitingTimeRemaining, which UpdateShowAllLogos
    /// counts down before the next step.
    /// </summary>
    private void UpdateShowPopup()
    {
        switch (showingLogoState)
        {
            case LoadSceneShowingState.Started:
                // On the first pass this goes from -1 to 0 and the popup is shown; on the pass
                // after fade-out it goes from 0 to 1 and the cycle ends.
                currentLogoShowingIndex++;

                if(currentLogoShowingIndex >= 1) //When done and waiting!
                {
                    showingLogoState = LoadSceneShowingState.WaitAfterPopupReady;
                    break;
                }

                waitingTimeRemaining = waitBeforeShowDuration;

                showingLogoState = LoadSceneShowingState.PopupWaitBeforeShow;
                break;
            case LoadSceneShowingState.PopupWaitBeforeShow:
                GameMode gameMode = Singleton<GameController>.Instance.GameMode;
                // With ShowLoadingPopup false, no effects play and no wait is set, so the
                // following steps run on consecutive frames.
                if (currentSceneSwitch.ShowLoadingPopup)
                {
                    // A daily challenge with a reward ready pushes the rewards view instead of
                    // playing the popup's in effects.
                    if (gameMode == GameMode.DailyChallenge && Singleton<DailyChallengeController>.Instance.DailyChallengeState == DailyChallengeState.RewardReady)
                    {
                        if (NavigationController != null && rewardsViewController != null)
                        {
                            NavigationController.PushViewController(rewardsViewController, true);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < loadingPopupObject.inEffects.Count; i++)
                        {
                            loadingPopupObject.inEffects[i].Play(true);
                        }
                    }
                    waitingTimeRemaining = loadingPopupObject.fadeDuration;
                }
                showingLogoState = LoadSceneShowingState.PopupFadingIn;
                    
                break;
            case LoadSceneShowingState.PopupFadingIn:
                showingLogoState = LoadSceneShowingState.PopupShowing;
                // PopupShown starts the unloads, so old scenes are removed only once the popup has
                // faded in.
                PopupShown();
                break;
            // Stays here until LoadUpdate sets PopupDoneShowing.
            case LoadSceneShowingState.PopupShowing:
                break;
            case LoadSceneShowingState.PopupDoneShowing:
                if (currentSceneSwitch.ShowLoadingPopup)
                {
                    for (int i = 0; i < loadingPopupObject.outEffects.Count; i++)
                    {
                        loadingPopupObject.outEffects[i].Play(true);
                    }
                    // Half the fade time is spent before the callback and the other half after it.
                    waitingTimeRemaining = loadingPopupObject.fadeDuration * 0.5f;
                }
                showingLogoState = LoadSceneShowingState.PopupFadingOut;
                break;
            case LoadSceneShowingState.PopupFadingOut:
                // The callback receives ScenesToLoad[0], so the switch needs at least one scene to
                // load.
                if (currentSceneSwitch.Callback != null)
                    currentSceneSwitch.Callback(currentSceneSwitch.ScenesToLoad[0]);

                waitingTimeRemaining = loadingPopupObject.fadeDuration * 0.5f;
                showingLogoState = LoadSceneShowingState.Started;
                // Clearing the switch stops Update from calling LoadUpdate.
                currentSceneSwitch = null;
                break;

        }
    }

    /// <summary>
    /// ActiveLoadSceneLoader is cleared first so later AddSceneInitializer calls and
    /// StartLoadRoutine no longer reach this loader. The state becomes Done at once if the unload
    /// cannot start, and otherwise after it completes; Done stops Update from calling
    /// UpdateShowAllLogos.
    /// </summary>
    IEnumerator RemovePopupScene()
    {
        ActiveLoadSceneLoader = null;
        AsyncOperation unloadingSceneOperation = SceneManager.UnloadSceneAsync(LoadingSceneName);
        if (unloadingSceneOperation == null)
        {
            showingLogoState = LoadSceneShowingState.Done;
            yield break;
        }

        while (unloadingSceneOperation != null && !unloadingSceneOperation.isDone)
            yield return null;

        showingLogoState = LoadSceneShowingState.Done;
    }

    /// <summary>
    /// Interpolates alpha on unscaled time, so it also runs at a time scale of zero; for example,
    /// source 0, target 1 and 2s give 0.25 after 0.5s. The final assignment lands exactly on the
    /// target, even when fadeDuration is 0 and the loop never runs.
    /// </summary>
    IEnumerator FadeAlpha(CanvasGroup image, float sourceValue, float targetValue, float fadeDuration)
    {
        float startTime = Time.unscaledTime;
        float endTime = startTime + fadeDuration;
        while (Time.unscaledTime < endTime)
        {
            float lerpValue = (Time.unscaledTime - startTime) / fadeDuration;
            image.alpha = Mathf.Lerp(sourceValue, targetValue, lerpValue);
            yield return new WaitForEndOfFrame();
        }
        image.alpha = targetValue;
    }

    /// <summary>
    /// Same timing as the CanvasGroup overload, changing only the alpha of the Image's color.
    /// </summary>
    IEnumerator FadeAlpha(Image image, float sourceValue, float targetValue, float fadeDuration)
    {
        float startTime = Time.unscaledTime;
        float endTime = startTime + fadeDuration;
        while (Time.unscaledTime < endTime)
        {
            float lerpValue = (Time.unscaledTime - startTime) / fadeDuration;
            image.color = new Color(image.color.r, image.color.g, image.color.b, Mathf.Lerp(sourceValue, targetValue, lerpValue));
            yield return new WaitForEndOfFrame();
        }
        image.color = new Color(image.color.r, image.color.g, image.color.b, targetValue);
    }

    /// <summary>
    /// LoadUpdate runs before UpdateShowAllLogos, so its changes to waitingTimeRemaining and
    /// showingLogoState take effect in the same frame.
    /// </summary>
    private void Update()
    {
        if (currentSceneSwitch != null)
            LoadUpdate();

        if (showingLogoState != default(LoadSceneShowingState) && showingLogoState != LoadSceneShowingState.Done)
            UpdateShowAllLogos();
    }

    /// <summary>
    /// showDuration is the minimum showing time in seconds once unloading ends; fadeDuration is the
    /// fade-in wait, and it is split into halves around the callback on fade-out.
    /// </summary>
    [Serializable]
    public class LoadingPopupObject
    {
        public List<TSGUI.TSEffectsGroup> inEffects;
        public List<TSGUI.TSEffectsGroup> outEffects;
        public float showDuration;
        public float fadeDuration;
    }
}
