/*
 * Offers three ways out after a daily challenge result: leave for the main menu, rewatch the
 * match, or race it, with the last two costing one ticket each. PayTicket checks the balance and
 * either deducts the ticket or starts the not-enough-tickets flow, whose callback heads for the
 * store. The isLeaving flag, cleared each time the view appears, stops a second paid tap. The next
 * button sets navigation tokens before loading the main menu scene.
 */
using UnityEngine;
using UnityEngine.UI;

using TSGUI;
using SpilGames.Unity.Base.SDK;
using AnimEnum = TSGUI.AnimationType;

public class RewatchDailyChallengeViewController : TSViewController
{
    [SerializeField]
    private Text diamondAmountText;

    // Set once a ticket is paid, so a second tap while the screen leaves pays nothing.
    private bool isLeaving;

    #region Properties

    private PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }

    private GameController GameController
    {
        get
        {
            return Singleton<GameController>.Instance;
        }
    }

    private ParsedDataSheet DataSheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    private DailyChallengeController DailyChallengeController
    {
        get
        {
            return Singleton<DailyChallengeController>.Instance;
        }
    }

    private LevelManager LevelManager
    {
        get
        {
            return SingleSceneSingleton<LevelManager>.Instance;
        }
    }
    #endregion

    private void Start() {
        if(diamondAmountText != null) {
        // The diamond balance is written once at start and is not refreshed while the view stays
        // alive.
        diamondAmountText.text = PlayerData.Currencies.currencyData.diamondAmount.ToString();
        }
    }
    #region Methods

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        isLeaving = false;
        UREvents.SetCurrentScreen("Rewatch Daily Challenge");
    }

    private void NotEnoughTickets()
    {
        // The callback points the first navigation token at the store, clears the second, and
        // loads the main menu scene.
        TicketUtil.HandleNotEnoughTickets(false, null, delegate ()
        {
            GameController.PlayerData.navigateToToken = NavigateToType.Store;
            GameController.PlayerData.navigateToTokenTwo = NavigateToType.None;

            GameController.LoadMainMenuScene(false);
        });
    }

    private bool PayTicket()
    {
        int priceInTickets = 1;

        // A ticket is deducted only after the balance check passes; if it fails, nothing is paid
        // and the caller gets false.
        if (!PlayerData.Currencies.HasEnoughTicketsForValue(priceInTickets))
        {
            NotEnoughTickets();
            return false;
        }

        PlayerData.Currencies.AddTickets(-priceInTickets, "Rewatch Observer Match ( Daily Challenge )", "Game Results");
        SpilWalletUtil.SendWalletEvent("Rewatch Observer Match ( Daily Challenge )");

        return true;
    }


    #region ButtonActions

    public void OnClickedNextButton()
    {
        // The first token sends the player back to where the mode came from: the world map, the
        // source of the user-created level, the daily challenge, or nowhere in particular.
        switch (GameController.GameMode)
        {
            case GameMode.Normal:
                PlayerData.navigateToToken = NavigateToType.Worldmap;
                break;
            case GameMode.UserCreated:
                PlayerData.navigateToToken = PlayerData.userCreatedSource;
                break;
            case GameMode.DailyChallenge:
                PlayerData.navigateToToken = NavigateToType.DailyChallenge;
                break;
            default:
                PlayerData.navigateToToken = NavigateToType.None;
                break;
        }

        string tryOutCharacterId = PlayerData.TryOuts.CurrentTryingOutIdentifier;

        // A try-out of a character or ride overrides that choice: the player goes to the world map
        // and then character selection, flagged as coming back from the try-out. Other identifiers
        // leave the tokens unchanged.
        if (!string.IsNullOrEmpty(tryOutCharacterId))
        {
            bool isCharacterId = IdentifierUtil.IsCharacterId(tryOutCharacterId);
            bool isRideId = IdentifierUtil.IsRideId(tryOutCharacterId);

            if (isCharacterId || isRideId)
            {
                PlayerData.TryOuts.IsComingBackFromTryoutSession = true;

                PlayerData.navigateToToken = NavigateToType.Worldmap;
                PlayerData.navigateToTokenTwo = NavigateToType.Select_Character;
            }
        }

        GameController.LoadMainMenuScene(false, true, true);
    }

    public void OnClickedWatchButton()
    {
        if (isLeaving) return;
        bool gotTicket = PayTicket();

        // Rewatching resets the level and pops this screen.
        if(gotTicket) {
            isLeaving = true;
            LevelManager.ResetGame();
            NavigationController.PopViewController();
        }
    }

    public void OnClickedRaceButton()
    {
        if (isLeaving) return;
        bool gotTicket = PayTicket();

        if(gotTicket) {
            isLeaving = true;
            // Racing inserts the endless track of the selected daily challenge race, turns
            // observer mode off and sets up the daily challenge mode before the game starts.
            DailyChallengeController.InsertEndlessTrackForSelectedDailyChallengeRace();
            GameController.SetObserverMode(false);
            GameController.InitializeDailyChallengeGameMode();
            GameController.StartCampaignGameFromGame();
        }
    }


    #endregion

    #endregion
}
