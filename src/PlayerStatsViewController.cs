/*
 * Shows the player's gold, diamonds, tickets and level progress bar, redrawn by static events from
 * the experience and currency models that it subscribes to while enabled. On enable it waits until
 * the data sheet and player data exist, asks both models to re-raise their events so the labels
 * fill at once, then waits for the static CanPlayTransition flag before playing its transition-in.
 * The level and currency callbacks each store their half of the ticket state, the maximum and the
 * current count, so either one can redraw the ticket text and toggle the refill timer. Buttons
 * lead to the store or to a shared static back action, and all of them do nothing while
 * TutorialManager.TutorialState is anything but -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatsViewController : TSViewController
{
	/// <summary>
	/// Passed as the maximum to OffsetFillAmount, so the filler spans 0.132 to 1.0. For example,
	/// progress 0.5 gives 0.5 * 0.868 + 0.132 = 0.566.
	/// </summary>
	private const float ProgressBarFillAmountMax = 0.868f;

	/// <summary>
	/// Invoked by the back button; while it is null, back does nothing.
	/// </summary>
	public static Action CurrentBackAction;

	/// <summary>
	/// The enable coroutine waits for this and sets it back to false after starting the transition,
	/// so each true allows one transition-in.
	/// </summary>
	public static bool CanPlayTransition;

	[SerializeField] private TSNavigationController navController;

	[SerializeField] private StoreViewController storeViewController;

	[SerializeField] private Text textGoldAmount;

	[SerializeField] private Text textDiamondAmount;

	[SerializeField] private Text textTicketAmount;

	[SerializeField] private Text textTicketRefillTimeLeft;

	[SerializeField] private Text textLevelNumber;

	[SerializeField] private Image progressBarFiller;

	[SerializeField] private TSEffectsGroup ticketRefreshInEffect;

	[SerializeField] private TSEffectsGroup ticketRefreshOutEffect;

	[SerializeField] private List<TSEffectsGroup> buttonBackInEffects;

	[SerializeField] private List<TSEffectsGroup> buttonBackOutEffects;

	[SerializeField] private CanvasGroup buttonBack;

	[SerializeField] private LimitedTimeOfferView timedPackView;

	/// <summary>
	/// Seconds left until the refill timer text is redrawn, counted down in unscaled time.
	/// </summary>
	private float updateTicketRefreshCooldown;

	private int playerTickets;

	/// <summary>
	/// Starts true, so the first update that needs no refresher plays the out effect once.
	/// </summary>
	private bool isShowingTicketRefesher = true;

	/// <summary>
	/// Stays -1 until the first level event arrives, and Update does nothing until then.
	/// </summary>
	private int maxTickets = -1;

	private ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}

	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	private void OnEnable()
	{
		StartCoroutine(OnEnableCoroutine());
	}

	private IEnumerator OnEnableCoroutine()
	{
		// Subscribed before the wait, so events raised while data is still loading are not missed.
		PlayerExperienceModel.onUserLevelDataUpdated += UpdateUserLevelValues;
		PlayerCurrencyModel.onUserCurrencyDataUpdated += UpdateUserCurrencyDataValues;

		while (DataSheet == null || PlayerData == null)
		{
			yield return null;
		}

		// A VIP change re-raises the level event, which redraws the ticket text with the VIP
		// label.
		UnityIAP.OnVIPSubscriptionUpdated += PlayerData.Experience.RaiseUpdateUserLevelEventManually;

		// Forces both events now so the labels show values without waiting for the next real
		// change. The level event runs first so maxTickets is set before the currency event builds
		// the ticket text.
		PlayerData.Experience.RaiseUpdateUserLevelEventManually();
		PlayerData.Currencies.RaiseUpdateCurrencyEventManually();

		while (!CanPlayTransition)
		{
			yield return null;
		}

		StartTransitionIn();

		CanPlayTransition = false;
	}

	private void Update()
	{
		if (DataSheet == null || PlayerData == null || maxTickets == -1)
		{
			return;
		}

		if (updateTicketRefreshCooldown > 0.0f)
		{
			updateTicketRefreshCooldown -= Time.unscaledDeltaTime;
			return;
		}

		// The refill timer text is redrawn at most once every 0.2 seconds.
		updateTicketRefreshCooldown = 0.2f;

		if (!PlayerData.Currencies.HasEnoughTicketsForValue(maxTickets))
		{
			textTicketRefillTimeLeft.text = Singleton<TicketRefresher>.Instance.GetRefreshTimeLeft();
		}
	}

	void UpdateUserLevelValues(int maxTickets, int playerLevel, float nextLevelProgress)
	{
		// Stored so the currency callback, which gets no maximum, can still build the current/max
		// text.
		this.maxTickets = maxTickets;
		textLevelNumber.text = playerLevel.ToString();
		progressBarFiller.fillAmount = FillAmountUtil.OffsetFillAmount(nextLevelProgress, ProgressBarFillAmountMax);
		SetTicketsAmount(playerTickets, maxTickets);
	}

	void UpdateUserCurrencyDataValues(int playerGold, int playerDiamonds, int playerTickets)
	{
		this.playerTickets = playerTickets;
		textGoldAmount.text = playerGold.ToString();
		textDiamondAmount.text = playerDiamonds.ToString();
		SetTicketsAmount(playerTickets, maxTickets);
	}

	private void SetTicketsAmount(int playerTickets, int maxTickets)
	{
		// The refresher shows whenever the count differs from the maximum. With a VIP subscription
		// it is always hidden and the translated label replaces the count.
		bool showTicketRefresher = playerTickets != maxTickets;

		if (PlayerData.HasVIPSubscription)
		{
			textTicketAmount.text = TSLocalization.GetTranslation("max_txt");
			showTicketRefresher = false;
		}
		else
		{
			textTicketAmount.text = playerTickets + "/" + maxTickets;
		}

		// Effects play only when the shown state actually changes, so repeated events do not
		// replay them.
		if (!showTicketRefresher)
		{
			if (isShowingTicketRefesher)
			{
				ticketRefreshOutEffect.Play();
				isShowingTicketRefesher = false;
			}
		}
		else
		{
			if (!isShowingTicketRefesher)
			{
				ticketRefreshInEffect.Play();
				isShowingTicketRefesher = true;
			}
		}
	}

	private void OnDisable()
	{
		// Removes the same three handlers added in the enable coroutine.
		PlayerExperienceModel.onUserLevelDataUpdated -= UpdateUserLevelValues;
		PlayerCurrencyModel.onUserCurrencyDataUpdated -= UpdateUserCurrencyDataValues;
		UnityIAP.OnVIPSubscriptionUpdated -= PlayerData.Experience.RaiseUpdateUserLevelEventManually;
	}

	/// <summary>
	/// Does nothing during a navigation transition. If the store is already on top it navigates
	/// inside it; otherwise it sets the store's auto-navigate target and pushes it.
	/// </summary>
	void GoToStore(int navigateToType)
	{
		if (navController.IsInTransition)
		{
			return;
		}

		if (timedPackView != null)
		{
			timedPackView.Hide();
		}

		if (navController.LocalTopViewController != storeViewController)
		{
			storeViewController.SetAutoNavigateTo(navigateToType);
			navController.PushViewController(storeViewController);
		}
		else
		{
			storeViewController.NavigateTo(navigateToType);
		}
	}

	public void OnGoldAddButtonClick()
	{
		if (TutorialManager.TutorialState != -1) {
            return;
        }

		// Callers pass 1 for gold, 0 for diamonds and 2 for tickets.
		GoToStore(1);
	}

	public void OnDiamondAddButtonClick()
	{
		if (TutorialManager.TutorialState != -1) {
            return;
        }

		GoToStore(0);
	}

	public void OnTicketAddButtonClick()
	{
		if (TutorialManager.TutorialState != -1) {
            return;
        }

		GoToStore(2);
	}

	public void OnButtonBackClick()
	{
		if (TutorialManager.TutorialState != -1) {
            return;
        }

		CurrentBackAction?.Invoke();
	}

	public void HideBackButton()
	{
		// The raycast flag set here is also what IsShowingBackButton reports.
		buttonBack.blocksRaycasts = false;
		for (int a = 0; a < buttonBackOutEffects.Count; ++a)
		{
			var backButtonEffect = buttonBackOutEffects[a];
			if (backButtonEffect == null)
			{
				continue;
			}

			if (backButtonEffect != null)
			{
				backButtonEffect.Play(false);
			}
		}
	}

	public void ShowBackButton()
	{
		buttonBack.blocksRaycasts = true;
		for (int a = 0; a < buttonBackInEffects.Count; ++a)
		{
			var backButtonEffect = buttonBackInEffects[a];
			if (backButtonEffect == null)
			{
				continue;
			}

			backButtonEffect.Play(true);
		}
	}

	public bool IsShowingBackButton()
	{
		// Reports the raycast flag, not the state of the visual effects.
		return buttonBack.blocksRaycasts;
	}
}
