/*
 * Controls a promotional screen. While it is shown, the pack highlight effect is switched off, and
 * it is switched back on once the screen has gone. Either button closes the screen through Back.
 * The show button also records, only the first time, that the player has seen the promotion, then
 * opens an external link.
 */
using UnityEngine;
using UnityEngine.UI;

using TSGUI;

using AnimEnum = TSGUI.AnimationType;

public class AppPromoViewController : TSViewController
{
    #region Methods

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        PackHighlightEffect.SetHighlightEffect(false);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        UREvents.SetCurrentScreen("App Promo");
    }

    public override void ViewDidDisappear(bool animated)
    {
        base.ViewDidDisappear(animated);

        PackHighlightEffect.SetHighlightEffect(true);
    }

    #region ButtonActions

    public void OnShowDolphinShowClicked()
    {
        // Ignoring taps mid-transition keeps Back from being called while another push or pop is
        // still under way.
        if (NavigationController == null || NavigationController.IsInTransition) return;

        if(GameController.PlayerData != null && !GameController.PlayerData.DidUserHasSeenMyDolphinApp) {
            GameController.PlayerData.DidUserHasSeenMyDolphinApp = true;
            Singleton<GameController>.Instance.SavePlayerData();
        }

        Back();
        Application.OpenURL("http://hyperurl.co/mydolphinshowpromo");

    }

    public void OnNoThanksClicked()
    {
        if (NavigationController == null || NavigationController.IsInTransition) return;

        Back();
    }

    #endregion

    #endregion
}
