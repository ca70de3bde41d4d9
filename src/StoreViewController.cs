/*
 * Currency store screen that wraps a table view of store cells plus a tab bar. While the view is
 * visible, the tab bar is shown and wired so that choosing tab index N snaps the table to cell
 * type N. The view also owns the shared back action slot and a purchasing overlay that other code
 * toggles. Back is suppressed or redirected while a purchase or an instant-buy popup is in
 * progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

public sealed class StoreViewController : TSViewController
{
    [SerializeField]
    private StoreTableViewHandler tableViewHandler;
    [SerializeField]
    private TabBarMenuHandler storeTabBar;
    [SerializeField]
    private Image imagePurchasingOverlay;

    private Action externalBackButtonAction;

    #region Properties

    private PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }

    private ParsedDataSheet DataSheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    #endregion


    #region ViewController Callbacks

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        storeTabBar.gameObject.SetActive(true);
        // Subscribed on every appearance and unsubscribed in ViewWillDisappear, which keeps a
        // single handler attached.
        storeTabBar.onTabBarSelectionChanged += StoreTabBar_onTabBarSelectionChanged;

        if (externalBackButtonAction == null)
        {
            externalBackButtonAction = OnExternalBackButtonClick;
        }

        PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;
    }

    private void StoreTabBar_onTabBarSelectionChanged(int index)
    {
        // Tab indices are passed straight through as cell types and snapped with animation
        // (instant is false).
        tableViewHandler.SnapToCellType(index, false);
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Releases the shared back slot only if it still holds this view's action.
        if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
            PlayerStatsViewController.CurrentBackAction = null;

        storeTabBar.gameObject.SetActive(false);
        storeTabBar.onTabBarSelectionChanged -= StoreTabBar_onTabBarSelectionChanged;
        base.ViewWillDisappear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        UREvents.SetCurrentScreen("Currency Store");
    }

    #endregion

    #region Button Callbacks

    private void OnExternalBackButtonClick()
    {
        NavigationController.PopViewController(true);
    }

    #endregion

    public void SetAutoNavigateTo(int type)
    {
        // Stores a target cell type on the table handler, whereas NavigateTo snaps to a type
        // immediately.
        tableViewHandler.SetAutoNavigateTo(type);
    }

    public void NavigateTo(int type, bool instant = true)
    {
        tableViewHandler.SnapToCellType(type, instant);
    }

    public void ShowPurchasingOverlay()
    {
        imagePurchasingOverlay.gameObject.SetActive(true);
    }

    public void HidePurchasingOverlay()
    {
        imagePurchasingOverlay.gameObject.SetActive(false);
    }

    public override void Back()
    {
        // Back is ignored while the purchasing overlay is active.
        if (imagePurchasingOverlay.gameObject.activeSelf)
            return;

        // An open instant-buy popup is closed first, and a second Back then leaves the store.
        if (tableViewHandler.instantBuyDiamondsPopupView.IsShowing)
        {
            tableViewHandler.instantBuyDiamondsPopupView.Hide();
            return;
        }

        base.Back();
    }
}
