/*
 * Runs the missions screen. Before it appears, it sets its own pop-back action as the shared back
 * action of the player stats view. Once it is visible, it clears the player's new-achievement flag
 * and reports the screen name. When it disappears, it removes that back action only if it is still
 * the one it set, so an action set by another screen stays in place.
 */
#define SPILDEBUG
using System;
using UnityEngine;
using UnityEngine.UI;
using SpilGames.Unity.Base.SDK;
using TSGUI;

/// <summary>
/// The controller for the missions view.
/// </summary>
public sealed class MissionsViewController : TSViewController
{
    #region Variables
    Action externalBackButtonAction;

    #endregion

    #region Unity functions
    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        UpdateUserValues();

        if(externalBackButtonAction == null) 
        {
            // Built once and reused on each appearance, so the reference check on disappearing
            // compares against the same delegate.
            externalBackButtonAction = OnExternalBackButtonClick;
        }
        PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        if (GameController.PlayerData != null)
        {
            // Clearing the flag here means the main menu's new-missions marker is hidden the next
            // time the menu refreshes its user values.
            GameController.PlayerData.Achievements.completedNewAchievement = false;
        }

        UREvents.SetCurrentScreen("Missions");
    }

    public override void ViewWillDisappear(bool animated)
    {
        if(PlayerStatsViewController.CurrentBackAction == externalBackButtonAction) 
        {
            PlayerStatsViewController.CurrentBackAction = null;
        }
        base.ViewWillDisappear(animated);
    }
 #endregion

    private void UpdateUserValues()
	{
	}

    private void OnExternalBackButtonClick()
    {
        this.NavigationController.PopViewController(true);
    }
}
