using System;
using UnityEngine;
using SpilGames.Unity.Base.SDK;

/// <summary>
/// The panel offering to unlock the next level early; LevelSelectViewController only shows and
/// hides it. The offer is paid with a rewarded video.
/// </summary>
public class EarlyUnlockNextLevelViewPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject watchAdButton;

    private Action onHasWatchedAd;

    public void SetValues(bool isAdAvailable, int worldId, Action onHasWatchedAd)
    {
        this.onHasWatchedAd = onHasWatchedAd;
        if (watchAdButton != null)
        {
            watchAdButton.SetActive(isAdAvailable);
        }
    }

    public void OnWatchAdButtonClick()
    {
        SpilAds.Show(enumAdType.RewardVideo, (bool watched) =>
        {
            if (watched && onHasWatchedAd != null)
            {
                onHasWatchedAd();
            }
        });
    }
}
