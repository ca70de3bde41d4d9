/*
 * Runs the game-over screen shown when the player is out of lives, offering a restart paid with a
 * ticket, a rewarded video, an interstitial or diamonds. On appearing it reads the checkpoint
 * diamond cost, asks the ad service whether a rewarded video is ready and refreshes the texts; the
 * ad answer arrives later through a callback that toggles the ad button. Each restart goes through
 * RestartLevel, which resets the level and pops this view. The isShowing flag, set on appear and
 * cleared on disappear, gates the retry and menu buttons.
 */
using System.Collections;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public sealed class GameOverNoLivesViewController : TSViewController
{
    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }
    
    private GameController GameController {
        get { return Singleton<GameController>.Instance; }
    }

    [Header("Texts")]
    [SerializeField]
    private Text restartCheckpointDiamondsCostText;
    [SerializeField]
    private Text playerDiamondsAmountText;

    [Header("Gameobjects")]
    [SerializeField]
    private GameObject checkpointRestartParentObj;
    [SerializeField]
    private Button adRestartToCheckpointButton;
    [SerializeField]
    private GameObject menuNormalRetryTicketIcon;

    [Header("External elements")]
    [SerializeField]
    private IAPInstantBuyCurrencyPopupView instantBuyCurrencyPopup;

    private bool isAdAvailable;
    /// <summary>
    /// The button is only toggled when the value changes, so a first answer of false leaves the
    /// button as the scene set it.
    /// </summary>
    private bool IsAdAvailable
    {
        get { return isAdAvailable;}
        set
        {
            if (isAdAvailable == value)
                return;
            
            isAdAvailable = value;

            if (adRestartToCheckpointButton != null)
                adRestartToCheckpointButton.gameObject.SetActive(isAdAvailable);
        }
    }

    private bool isShowing;
    /// <summary>
    /// Holds 1 until ViewWillAppear overwrites it from the data sheet.
    /// </summary>
    private int restartToCheckpointDiamondsCost = 1;

    /// <summary>
    /// Starting at -1 makes the first UpdateVisuals write both texts for any non-negative value.
    /// </summary>
    private int lastSetCheckpointDiamondsCost = -1;
    private int lastSetPlayerDiamondsAmount = -1;

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // Read on every appearance, so a changed setting applies the next time the view shows.
        restartToCheckpointDiamondsCost = DataSheet.Settings.GetInt("restart_from_checkpoint_diamonds_cost");

        if (menuNormalRetryTicketIcon != null)
            menuNormalRetryTicketIcon.SetActive(GameController.GameMode != GameMode.UserCreated);

        isShowing = true;

        // The answer is asynchronous and may arrive after UpdateVisuals has run.
        SpilAds.RequestAvailable(enumAdType.RewardVideo, (success) => { IsAdAvailable = success; });

        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        // Checkpoint options appear only while the level manager holds a non-empty checkpoint
        // identifier.
        if (checkpointRestartParentObj != null)
            checkpointRestartParentObj.SetActive(!string.IsNullOrEmpty(SingleSceneSingleton<LevelManager>.Instance.currentCheckpointIdentifier));

        // A text is rewritten only when its value differs from the last one written; with a cost
        // of 5 on two appearances, the second skips the assignment.
        if ((restartCheckpointDiamondsCostText != null) && (lastSetCheckpointDiamondsCost != restartToCheckpointDiamondsCost))
        {
            restartCheckpointDiamondsCostText.text = restartToCheckpointDiamondsCost.ToString();
            lastSetCheckpointDiamondsCost = restartToCheckpointDiamondsCost;
        }
        
        if (playerDiamondsAmountText != null)
        {
            int currentDiamonds = (int)PlayerData.Currencies.currencyData.diamondAmount;

            if (lastSetPlayerDiamondsAmount != currentDiamonds)
            {
                playerDiamondsAmountText.text = currentDiamonds.ToString();
                lastSetPlayerDiamondsAmount = currentDiamonds;
            }
        }
    }

    private void OnApplicationFocus(bool isFocused)
    {
        // No recheck is made while an ad is already known to be available or after any in-app
        // purchase.
        if (IsAdAvailable || PlayerData.purchasedAnyIAP)
            return;
        
        if (isFocused)
        {
            StartCoroutine(ReFocusAdAvailable());
        }
    }
    
    private IEnumerator ReFocusAdAvailable()
    {
        // The purchase flag is checked again when the coroutine starts.
        if (PlayerData.purchasedAnyIAP)
            yield break;
        
        yield return CoroutineUtil.WaitForSeconds(0.2f);
        
        SpilAds.RequestAvailable(enumAdType.RewardVideo, (success) => { IsAdAvailable = success; });
    }
    
    public override void ViewWillDisappear(bool animated)
    {
        isShowing = false;
        
        base.ViewWillDisappear(animated);
    }
    
    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        
        UREvents.SetCurrentScreen("Game Over ( No Lives )");
    }

    private void RestartLevel(bool restartFromBeginning, bool showPowerupScreen = true)
    {
        if (restartFromBeginning)
        {
            // Clears the stored checkpoint first so a full restart does not resume from it.
            SingleSceneSingleton<LevelManager>.Instance.SetCheckPoint(null, new Vector3(), new Quaternion());
        }
        
        SingleSceneSingleton<LevelManager>.Instance.ResetGame(restartFromBeginning, showPowerupScreen, false);
        NavigationController.PopViewController(true);
    }

    public void OnRetryButtonClick()
    {
        if (!isShowing)
            return;
        
        // User-created levels restart from the beginning for free.
        if (GameController.GameMode == GameMode.UserCreated)
        {
            RestartLevel(true);
            return;
        }
        
        // Check if player has tickets
        int ticketsNeeded = 1;
        bool hasEnoughTickets = PlayerData.Currencies.HasEnoughTicketsForValue(ticketsNeeded);
        // The restart needs both the balance check and the one-ticket deduction to succeed;
        // otherwise the not-enough-tickets flow offers a video when one is available, or the
        // store.
        if(hasEnoughTickets && PlayerData.Currencies.AddTickets(-ticketsNeeded, "Retry Game", "Game Over Out of Lives", true, true))
        {
            // Track Currency Spent via SpilWallet API
            SpilWalletUtil.SendWalletEvent ("Retry Game");
            
            RestartLevel(true);
        }
        else
        {
            TicketUtil.HandleNotEnoughTickets(IsAdAvailable, OnVideoWatchedForTickets, OnPopupToStore, null);
        }
    }

    public void OnRetryToBeginningWithInterstitialButtonClick()
    {
        // The interstitial is not awaited; the restart happens at once.
        SpilAds.Show(enumAdType.Interstitial, null);
        RestartLevel(true);
    }

    public void OnRetryToCheckpointUsingAd()
    {
        // Availability is asked for again after every show attempt, and the level restarts at the
        // checkpoint, skipping the powerup screen, only when the ad was shown.
        SpilAds.Show(enumAdType.RewardVideo, shownAd => 
        {
            SpilAds.RequestAvailable(enumAdType.RewardVideo, adAvailable => 
            {
                IsAdAvailable = adAvailable;
            });
            
            if (shownAd)
                RestartLevel(false, false);
        });
    }

    public void OnRetryToCheckpointUsingDiamonds()
    {
        string reason = "Retry Game From Last Checkpoint";
        string detail = "Game Over Out of Lives";

        // A failed deduction shows the buy-diamonds popup for the full cost and does not restart.
        if (!PlayerData.Currencies.AddDiamonds(-restartToCheckpointDiamondsCost, reason, detail, true, true))
        {
            if (instantBuyCurrencyPopup != null)
                instantBuyCurrencyPopup.ShowBuyDiamondsPopup(restartToCheckpointDiamondsCost, null);
        }
        else
        {
            // Track Currency Spent via SpilWallet API
            SpilWalletUtil.SendWalletEvent(reason);
            
            RestartLevel(false, false);
        }
    }

    private void OnVideoWatchedForTickets(bool success)
    {
        if (success)
        {
            int ticketsRewarded = 1;
            // One rewarded ticket covers the one ticket that the repeated OnRetryButtonClick
            // spends.
            PlayerData.Currencies.AddTickets(ticketsRewarded, SpilWalletUtil.Reason_RewardAds, "Game Over Out of Lives", true, true);

            // Track Currency gained via SpilWallet API
            SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_RewardAds);         

            OnRetryButtonClick();
        }
        else
        {
            // A failed video hides the ad button at once; the request below can show it again.
            IsAdAvailable = false;
        }
        
        SpilAds.RequestAvailable(enumAdType.RewardVideo, success2 => {IsAdAvailable = success2;});
    }

    private void OnPopupToStore()
    {
        // The token is set before the menu scene loads so that the menu can open the store.
        PlayerData.navigateToToken = NavigateToType.Store;
        Singleton<GameController>.Instance.LoadMainMenuScene(false, true, false);
    }
    
    public void OnMenuButtonClick()
    {
        if (!isShowing)
            return;
        
        Singleton<GameController>.Instance.NavigateToMainMenuFromGame();
    }

    public override void Back()
    {
        // Back acts as the menu button, including its isShowing guard.
        OnMenuButtonClick();
    }
}
