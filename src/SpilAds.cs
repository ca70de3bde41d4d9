using System;
using SpilGames.Unity.Base.SDK;
using UnityEngine;

/// <summary>
/// The game's wrapper over the SDK's ads: asks whether an ad is ready and shows it, reporting the
/// outcome through the callback. While an ad plays the game counts as paused by the ad, so losing
/// focus to it does not pause the race.
/// </summary>
public class SpilAds : Singleton<SpilAds>
{
    public bool GamePausedByAds { get; private set; }

    public static bool HasPersonalizedAdsEnabled
    {
        get { return AdStandIn.PersonalizedAdsEnabled; }
    }

    public static void RequestAvailable(enumAdType adType, Action<bool> onResponse)
    {
        bool available = AdStandIn.IsAvailable(adType);
        if (onResponse != null)
        {
            onResponse(available);
        }
    }

    /// <summary>
    /// onDone gets true when the ad was played to its end, false when none was available.
    /// </summary>
    public static void Show(enumAdType adType, Action<bool> onDone)
    {
        Instance.GamePausedByAds = true;
        bool watched = AdStandIn.Play(adType);
        Instance.GamePausedByAds = false;
        if (!watched && GameController.debugMessagesActive)
        {
            Debug.Log("No " + adType + " ad available to show");
        }
        if (onDone != null)
        {
            onDone(watched);
        }
    }
}
