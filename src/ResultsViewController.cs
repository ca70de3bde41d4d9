using System.Collections.Generic;
using TSGUI;
using UnityEngine;

/// <summary>
/// The end-of-race results screen pushed by GameHUDViewController. It shows whether a new
/// highscore was reached and why the race ended, plays its results effects once per push, and its
/// continue button leaves the race the way the other end screens do.
/// </summary>
public class ResultsViewController : TSViewController
{
    [SerializeField] private GameObject objectHighscore;
    [SerializeField] private GameObject objectReasonFinished;
    [SerializeField] private GameObject objectReasonDied;
    [SerializeField] private List<TSEffectsGroup> resultsEffects = new List<TSEffectsGroup>();

    private bool isShowing;

    /// <summary>
    /// Set before each push; the effects play on the next appear and the flag is cleared.
    /// </summary>
    public bool PlayResultsAnimation { get; set; }

    public void SetHighScoreAchieved(bool achieved)
    {
        if (objectHighscore != null)
            objectHighscore.SetActive(achieved);
    }

    public void SetResultsReasonText(bool isPlayerDead)
    {
        if (objectReasonFinished != null)
            objectReasonFinished.SetActive(!isPlayerDead);
        if (objectReasonDied != null)
            objectReasonDied.SetActive(isPlayerDead);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        isShowing = true;

        if (PlayResultsAnimation)
        {
            PlayResultsAnimation = false;
            for (int i = 0; i < resultsEffects.Count; i++)
            {
                resultsEffects[i].Play(true);
            }
        }

        UREvents.SetCurrentScreen("Results");
    }

    public override void ViewWillDisappear(bool animated)
    {
        isShowing = false;
        base.ViewWillDisappear(animated);
    }

    public void OnContinueButtonClick()
    {
        if (!isShowing)
            return;

        isShowing = false;
        Singleton<GameController>.Instance.NavigateToMainMenuFromGame();
    }
}
