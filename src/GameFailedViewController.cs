/*
 * Runs the game-failed screen: it shows the run time and lives left, and may recommend a better
 * ride with an optional try-out unlocked by a rewarded video. Each appearance raises showTimes
 * and, for players with no IAP purchase, asks the ad SDK for a video. The response stores
 * isVideoAvailable and re-runs UpdateValues. A successful video applies the try-out, selects the
 * recommended ride, saves, restarts the level and pops this view.
 */
using UnityEngine;
using UnityEngine.UI;
using TSGUI;
using System.Collections;
using System.Collections.Generic;
using SpilGames.Unity.Base.SDK;

public sealed class GameFailedViewController : TSViewController
{
    [SerializeField] CanvasGroup vcCanvasGroup;
    [SerializeField] Text timerTextGraphic;
    [SerializeField] Text textLivesRemaining;
    
    [SerializeField] GameObject objectRecommendedContainer;
    [SerializeField] GameObject objectTryOutButton;
    [SerializeField] GameObject objectToRideSelectButton;
    [SerializeField] Image imageRecommendedRide;
    [SerializeField] List<TSEffectsGroup> recommendInEffects = new List<TSEffectsGroup>();

    /// <summary>
    /// Counts appearances over the component's lifetime; the recommendation waits until the second
    /// one.
    /// </summary>
    int showTimes;
    /// <summary>
    /// Set only by RequestAvailableResponse and cleared on disappear, so availability from an
    /// earlier showing is not reused.
    /// </summary>
    private bool isVideoAvailable = false;

    PlayerData PlayerData => GameController.PlayerData;
    ParsedDataSheet DataSheet => GameController.DataSheet;
    GameController GameController => GameController.Instance;
    ResourceLoader ResourceLoader => ResourceLoader.Instance;

    public override void ViewWillAppear(bool animated)				
    {
        base.ViewWillAppear(animated);

        showTimes++;

        // Players who bought any IAP are never asked about ads, so isVideoAvailable stays false
        // and the recommendation and try-out never show for them.
        if (!PlayerData.purchasedAnyIAP)
        {
            SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
        }
            

        UpdateValues();
    }

    public override void ViewWillDisappear(bool animated)
    {
        isVideoAvailable = false;
        base.ViewWillDisappear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        UREvents.SetCurrentScreen("Game Failed");
    }

    void UpdateValues()				
    {
        if (timerTextGraphic != null)
        {
            timerTextGraphic.text = TimeToStringUtil.SecondsToStringMMSSZZ(SingleSceneSingleton<LevelManager>.Instance.scoreManager.GameTime);
        }
        if (textLivesRemaining != null)
        {
            textLivesRemaining.text = SingleSceneSingleton<LevelManager>.Instance.VisualPlayerLivesRemaining;
        }
        if (vcCanvasGroup != null)
        {
            vcCanvasGroup.alpha = 1;
        }

        if (SingleSceneSingleton<LevelManager>.Instance != null)
        {
            if (!SingleSceneSingleton<LevelManager>.Instance.IsLevelEditor)
            {
                // Example: the first failure in Normal mode has showTimes 1, so the recommendation
                // is hidden; the second, with a video available, calls ShowRecommendedRide.
                if (GameController.GameMode == GameMode.Normal && showTimes >= 2 && isVideoAvailable)
                {
                    ShowRecommendedRide();
                }
                else
                {
                    HideRecommendedRide();
                }
            }
            else
            {
                HideRecommendedRide();
            }
        }
    }

    /// <summary>
    /// Waits one frame, then plays every non-null effect group, so the effects start after the
    /// container was activated this frame.
    /// </summary>
    IEnumerator ShowRecommendedRideEffectsRoutine()
    {
        yield return null;

        for (int i = 0; i < recommendInEffects.Count; i++)
        {
            TSEffectsGroup tsEffectsGroup = recommendInEffects[i];
            if (tsEffectsGroup == null)
            {
                continue;
            }
            tsEffectsGroup.Play();
        }
    }

    void ShowRecommendedRide()
    {
        var selectedSkin = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		var recommendedRideId = DataSheet.Levels.GetRecommendedRideById(PlayerData.selectedLevelIndex);

        var hasEnoughStars = DataSheet.Rides.CheckRecommendedStats(selectedSkin, PlayerData.selectedLevelIndex, false);
        // The selected ride counts as good enough when it is the recommended one, so no
        // recommendation appears for it.
        if (selectedSkin == recommendedRideId)
        {
            hasEnoughStars = true;
        }
        
        objectRecommendedContainer.SetActive(!hasEnoughStars);
        if(!hasEnoughStars)
        {
            StartCoroutine(ShowRecommendedRideEffectsRoutine());
        }

        bool showTryOutButton = false;

        if (!hasEnoughStars)
        {
            if (imageRecommendedRide != null)
            {
                var recommendedRide = DataSheet.Rides.GetRideByIdentifier(recommendedRideId);
                if(recommendedRide != null)
                {
                    var imagePath = recommendedRide.GetLargeImagePath();
                    // The sprite loads through a callback, and the image is shown only once it
                    // arrives.
                    ResourceLoader.LoadSprite(imagePath, (Sprite sprite) =>
                    {
                        imageRecommendedRide.sprite = sprite;
                        imageRecommendedRide.gameObject.SetActive(true);
                    });
                }
               
            }

            bool isTryOutAvailable = PlayerData.TryOuts.IsTryOutAvailable();
            bool playerHasRecommendedRide = PlayerData.RideUnlocks.GetRideById(recommendedRideId) != null;
            bool playerDidTryRecommendedRide = PlayerData.TryOuts.DidTryOutId(recommendedRideId);
            bool playerCurrentlyTryingRide = !string.IsNullOrEmpty(PlayerData.TryOuts.CurrentTryingOutIdentifier);

            // The try-out button needs a free try-out, a video, and a recommended ride the player
            // doesn't own, hasn't tried and isn't trying; otherwise the ride-select button shows
            // instead.
            showTryOutButton = isTryOutAvailable && 
                isVideoAvailable && 
                !playerHasRecommendedRide && 
                !playerDidTryRecommendedRide && 
                !playerCurrentlyTryingRide;
        }

        if(objectTryOutButton != null)
        {
            objectTryOutButton.SetActive(showTryOutButton);
        }

        if(objectToRideSelectButton != null)
        {
            objectToRideSelectButton.SetActive(!showTryOutButton);
        }
    }

    void HideRecommendedRide()
    {
        objectRecommendedContainer.SetActive(false);
    }

    public void OnRetryFromCheckpointClick()				
    {
        // Restarts the level through ResetGame(false) and returns to gameplay by popping this
        // view.
        SingleSceneSingleton<LevelManager>.Instance.ResetGame(false);
        NavigationController.PopViewController(true);
    }

    public void OnRideClicked()
    {
        // Normal mode chains two tokens, world map then ride select; other modes go straight to
        // ride select before the main menu scene loads.
        if(GameController.GameMode == GameMode.Normal)
        {
            PlayerData.navigateToToken = NavigateToType.Worldmap;
            PlayerData.navigateToTokenTwo = NavigateToType.Select_Ride;
        }
        else
        {
            PlayerData.navigateToToken = NavigateToType.Select_Ride;
        }
        Singleton<GameController>.Instance.LoadMainMenuScene();
    }

    public void OnTryoutVideoClick()				
    {
        if (!isVideoAvailable)
        {
            return;
        }

        SpilAds.Show(enumAdType.RewardVideo, OnVideoWatched);
        FabricEvents.LogShowVideoAdEvent("Try-out Button ( Game Failed Screen )");
        UREvents.TrackShowVideoAdEvent("Try-out Button ( Game Failed Screen )");
    }

    /// <summary>
    /// Bails out if the level manager or player data is gone. On success, the player stays on this
    /// screen unless TryOutIdentifier reports the try-out applied; then the recommended ride is
    /// selected, saved and the level restarted like a retry.
    /// </summary>
    private void OnVideoWatched(bool success)
    {
        if(LevelManager.Instance == null || PlayerData == null)
        {
            return;
        }

        UpdateValues();

        if (success)
        {
            //check if try out video is needed
            var selectedSkin = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
            var recommendedRideId = DataSheet.Levels.GetRecommendedRideById(PlayerData.selectedLevelIndex);
            var tryOutIdentifierApplied = PlayerData.TryOuts.TryOutIdentifier(selectedSkin, recommendedRideId);

            if(!tryOutIdentifierApplied)
            {
                return;
            }

            var recommendedRide = DataSheet.Rides.GetRideByIdentifier(recommendedRideId);
            PlayerData.RideSkinSelections.SelectSkin(recommendedRide.identifier);

            GameController.SavePlayerData();

            SingleSceneSingleton<LevelManager>.Instance.ResetGame(false);
            NavigationController.PopViewController(true);
        }
        else
        {
            // ADs failed..
            UpdateValues();

            if (!PlayerData.purchasedAnyIAP)
            {
                SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
            }
        }
    }

    /// <summary>
    /// Empty on purpose here, so the back button cannot leave this screen.
    /// </summary>
    public override void Back()				
    {
    }

    /// <summary>
    /// When the app regains focus with no video known, it asks again after 0.5 seconds, unless the
    /// player has bought an IAP.
    /// </summary>
    void OnApplicationFocus(bool isFocused)
    {
        if(isVideoAvailable || PlayerData.purchasedAnyIAP)
        {
            return;
        }

        if (isFocused)
        {
            StartCoroutine(ReFocusAdAvailable());
        }
    }

    IEnumerator ReFocusAdAvailable()
    {
        if(PlayerData.purchasedAnyIAP)
        {
            yield break;
        }

        yield return CoroutineUtil.WaitForSeconds(0.5f);
        SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
    }

    void RequestAvailableResponse(bool available)
    {
        // Availability is stored before the guard, so it is kept even when the layout refresh is
        // skipped.
        isVideoAvailable = available;
        if(gameObject == null || NavigationController == null)
        {
            return;
        }
        UpdateValues();
    }
}
