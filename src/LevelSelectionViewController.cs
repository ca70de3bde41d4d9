/*
 * Controls the world map's level selection screen. It reacts to level node taps, stores the chosen
 * level and world in PlayerData, and pushes the next screen: ride selection for an unlocked level,
 * or for a locked one either the unlock-all-worlds view or LevelSelectViewController's
 * early-unlock popup. On appear it shows the world map, advances tutorial steps, consumes
 * navigation tokens left in PlayerData, and after a short delay offers a pack tease and a timed
 * offer. Rewarded-video availability is polled and passed to the early-unlock popup. ignoreButtons
 * and IsShowingPopup, together with tutorial state, gate back input and hiding the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using SpilGames.Unity.Assets.SharedCodeBase.Localization;
using SpilGames.Unity.Assets.SharedCodeBase.Utils;

public sealed class LevelSelectionViewController : TSGUI.TSViewController
{
	#region UnityEditor

	[UnityEngine.SerializeField]
	private LevelSelectViewController levelSelectViewController;

	[UnityEngine.SerializeField]
	private StoreViewController storeViewController;

	[UnityEngine.SerializeField]
	private SelectionViewController selectionViewController;

	[UnityEngine.SerializeField]
	private TSGUI.TSEffectsGroup effectIn;
	[UnityEngine.SerializeField]
	private TSGUI.TSEffectsGroup effectOut;

	/// <summary>
	/// Tracks whether effectIn has played without a matching effectOut, so the in and out effects
	/// alternate.
	/// </summary>
	private bool isShowingBottomUI;

	[UnityEngine.SerializeField]
	private IAPStoreView storeIAPPopupView;
	[UnityEngine.SerializeField]
	private IAPInstantBuyCurrencyPopupView buyDiamondPopupView;
	[UnityEngine.SerializeField]
	private IAPUnlockAllWorldsView unlockAllWorldsViewController;

	[UnityEngine.SerializeField]
	private IAPPackView packIAPPopupView;

	[UnityEngine.SerializeField]
	private LimitedTimeOfferView timedPackView;

	#endregion

	#region fields

	/// <summary>
	/// Kept as one delegate instance so it can be both assigned to and compared with
	/// PlayerStatsViewController.CurrentBackAction.
	/// </summary>
	private System.Action externalBackButtonAction;
	private bool isAdAvailable;
	/// <summary>
	/// Set when a level popup opens from here and reset in ViewWillAppear. While true,
	/// ViewWillDisappear leaves the world map visible and ShowTimeOffer does nothing.
	/// </summary>
	public bool IsShowingPopup
	{
		get;
		private set;
	}

	private bool ignoreButtons;
	/// <summary>
	/// Set by both back paths; once it is true, ViewWillDisappear no longer hides the timed offer
	/// view.
	/// </summary>
	private bool isNavigatingToMainMenu; // mark if we are going to the main menu

	#endregion

	#region properties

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

	private GameController GameController
	{
		get
		{
			return Singleton<GameController>.Instance;
		}
	}

	#endregion

	#region public methods

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		if (externalBackButtonAction == null)
		{
			externalBackButtonAction = OnExternalBackButtonClick;
		}
		// The stats bar's back action is assigned on every appear. ViewWillDisappear clears it
		// only if it still holds this handler, so a handler set by a newer screen is not wiped.
		PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;

		IsShowingPopup = false;
	}

	/// <see cref="MonoBehaviour" />
	private void OnEnable()
	{
		// The bottom UI animates in only when neither navigation token is pending.
		if (!isShowingBottomUI && PlayerData.navigateToTokenTwo == NavigateToType.None && PlayerData.navigateToToken == NavigateToType.None)
		{
			if (effectIn != null)
				effectIn.Play(true);
			isShowingBottomUI = true;
		}

		StartCoroutine(CheckAdAvailability());
	}

	/// <summary>
	/// Passed to the early-unlock popup. Availability counts as false until the recheck, which runs
	/// only while this object is active and the player has bought no IAP.
	/// </summary>
	private void OnHasWatchedAd()
	{
		isAdAvailable = false;

		if (this.gameObject.activeSelf && !PlayerData.purchasedAnyIAP)
		{
			StartCoroutine(CheckAdAvailability());
		}
	}

	/// <summary>
	/// Players who bought any IAP are never polled. Others wait half a second, and then
	/// isAdAvailable is updated asynchronously from the SpilAds callback.
	/// </summary>
	private IEnumerator CheckAdAvailability()
	{
		if (PlayerData.purchasedAnyIAP)
		{
			yield break;
		}

		yield return CoroutineUtil.WaitForSeconds(0.5f);

		SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, (success) => {
			isAdAvailable = success;
		});
	}

	public override void ViewWillDisappear(bool animated)
	{
		if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
		{
			PlayerStatsViewController.CurrentBackAction = null;
		}

		base.ViewWillDisappear(animated);

		if (isShowingBottomUI)
		{
			if (effectOut != null)
				effectOut.Play(true);
			isShowingBottomUI = false;
		}

		// The world map stays visible when leaving to show a popup over it.
		if (!IsShowingPopup)
		{
			Singleton<GameController>.Instance.HideWorldmapView();
		}

		if (!isNavigatingToMainMenu && timedPackView != null)
		{
			timedPackView.Hide();
		}
	}

	/// <summary>
	/// Waits one frame at a time until level selections are loaded and the WorldController is
	/// initialised, and only then unlocks level 2.
	/// </summary>
	private IEnumerator UnlockSecondTutorialLevelRoutine()
	{
		while (!WorldController.HasWorldLevelselectionsLoaded())
		{
			yield return null;
		}

		while (!WorldController.Instance.IsInitialised)
		{
			yield return null;
		}

		WorldController.Instance.UnlockLevel(2);
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		ignoreButtons = false;
		Singleton<GameController>.Instance.ShowWorldmapView();

		// Tutorial state 6 moves on to step_7, unlocks level 2 for it and clears any secondary
		// navigation token.
		if (TutorialManager.TutorialState == 6)
		{
			TutorialManager.Instance.ShowStep("step_7", 7);
			StartCoroutine(UnlockSecondTutorialLevelRoutine());
			PlayerData.navigateToTokenTwo = NavigateToType.None;
		}

		bool navigatedToStore = false;
		// The store token is cleared before the push so it acts only once; the timed offer is
		// hidden while the store is shown.
		if (PlayerData.navigateToToken == NavigateToType.Store)
		{
			PlayerData.navigateToToken = NavigateToType.None;
			NavigationController.PushViewController(storeViewController, true);
			navigatedToStore = true;

			if (timedPackView != null)
			{
				timedPackView.Hide();
			}
		}

		StartCoroutine(ShowTeasesAfterDelay());

		if (navigatedToStore)
		{
			// When the store was pushed, this screen's canvas group is forced to full opacity.
			CanvasGroup cvGroup = GetComponent<CanvasGroup>();
			if (cvGroup != null)
				cvGroup.alpha = 1;
		}
		

		UREvents.SetCurrentScreen("Level Selection");
	}

	private IEnumerator ShowTeasesAfterDelay()
	{
		// After 0.6 s the teases run unless a preview screen is showing. A Worldmap_From_Game
		// token is then cleared, and the map selects its next node once WorldController is loaded,
		// present and initialised.
		yield return CoroutineUtil.WaitForSeconds(0.6f);

		if (!PreviewModeHandler.IsShowingPreviewScreen)
		{
			CheckToShowWorldmapTease();
			ShowTimeOffer();
		}

		if (PlayerData.navigateToTokenTwo == NavigateToType.Worldmap_From_Game)
		{
			PlayerData.navigateToTokenTwo = NavigateToType.None;

			while (!WorldController.HasWorldLevelselectionsLoaded())
			{
				yield return null;
			}

			while (WorldController.Instance == null)
			{
				yield return null;
			}

			while (!WorldController.Instance.IsInitialised)
			{
				yield return null;
			}

			WorldController.Instance.SelectNextNode(true);
		}
	}

	private void CheckToShowWorldmapTease()
	{
		if (packIAPPopupView == null)
		{
			return;
		}

		if (!UnityIAP.IsInitialized)
		{
			return;
		}

		if (TutorialManager.TutorialState != -1)
		{
			// only when not in tutorial
			return;
		}

		// The tease is shown at most once per cooldown. The cooldown restarts and the data is
		// saved before the popup opens.
		if (PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown("worldmap_pack_tease") <= 0)
		{
			int packId = -1;
			if (PlayerData.CharacterSkinSelections.GetSelectedGender() == Sex.Female)
			{
				packId = DataSheet.Settings.GetInt("worldmap_girls_pack_id");
			}
			else
			{
				packId = DataSheet.Settings.GetInt("worldmap_boys_pack_id");
			}

			// Either value from settings is treated as no pack to tease.
			if (packId == -1 || packId == int.MinValue)
			{
				return;
			}

			// Shown only to players who have neither bought the pack nor own its contents.
			if (!PlayerData.Packs.DidBuyPack(packId) && !PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packId)))
			{
				PlayerData.CooldownTimes.SetCooldownUtcNow("worldmap_pack_tease");
				GameController.SavePlayerData(false, null);

				packIAPPopupView.ShowPurchaseButton(packId, "Level Select", null, null);
			}
		}
	}

	private void ShowTimeOffer()
	{
		if (timedPackView == null)
		{
			return;
		}

		if (timedPackView.IsShowing)
		{
			return;
		}

		// The timed offer appears only when no token or the Worldmap token is pending, no level
		// popup is open, and it is not already showing.
		if (PlayerData.navigateToToken != NavigateToType.None && PlayerData.navigateToToken != NavigateToType.Worldmap)
		{
			return;
		}

		if (IsShowingPopup)
		{
			return;
		}

		timedPackView.ShowButtons();
	}

	public void OnLevelNodeSelected(WorldLevelNode levelNode, bool instant, bool showPopup)
	{
		int selectedId = levelNode.Identifier;

		if (!WorldController.Instance.IsInitialised)
		{
			return;
		}

		// At tutorial state 7 only level 2 can be selected; picking it swaps step_7 for step_9.
		if (TutorialManager.TutorialState == 7)
		{
			if (selectedId != 2) //lock all other levels until second is played
			{
				return;
			}
		}

		// ignoreButtons blocks selection only while selectedLevelIndex is 0.
		if (ignoreButtons && PlayerData.selectedLevelIndex == 0)
		{
			return;
		}

		if (NavigationController == null || NavigationController.IsInTransition)
		{
			return;
		}

		if (selectedId == 2 && TutorialManager.TutorialState == 7)
		{
			TutorialManager.Instance.HideStep("step_7");
			TutorialManager.Instance.ShowStep("step_9", 9);
		}

		bool selectedNodeIsLocked = levelNode.Locked;
		int selectedWorldId = DataSheet.Levels.GetWorldIndexForLevelIndex(selectedId);
		// A locked node does not overwrite the saved selection, so the last unlocked level stays
		// current.
		if (!selectedNodeIsLocked) // save this level as current
		{
			PlayerData.selectedLevelIndex = selectedId;
			PlayerData.selectedWorldIndex = selectedWorldId;
		}

		// With showPopup false the call only records the selection.
		if (!showPopup)
		{
			return;
		}

		// Set before either branch, so repeat taps are blocked and the map stays visible.
		// ViewDidAppear clears ignoreButtons and ViewWillAppear clears IsShowingPopup when this
		// screen returns.
		ignoreButtons = true;
		IsShowingPopup = true;

		if (instant)
		{
			if (selectedNodeIsLocked)
			{
				if (NeedsToShowUnlockAllWorldsViewController(selectedWorldId))
				{
					ShowUnlockAllWorldsViewController();
				}
				else
				{
					levelSelectViewController.SetValuesEarlyUnlockScreen(isAdAvailable, selectedWorldId, OnHasWatchedAd);
					NavigationController.PushViewController(levelSelectViewController, true);
				}
			}
			else
			{
				NavigateToRideSelectForNormalLevel();
			}
		}
		else
		{
			// show popup
			StartCoroutine(ShowPopupDelayedRoutine(selectedNodeIsLocked, selectedId));
		}
	}

	/// <summary>
	/// Makes the same choice as the instant branch after 0.5 s. Navigation is checked again because
	/// a transition may have started during the wait; if it aborts, ignoreButtons stays set until
	/// the view reappears.
	/// </summary>
	private IEnumerator ShowPopupDelayedRoutine(bool selectedNodeIsLocked, int selectedLevelId)
	{
		yield return CoroutineUtil.WaitForSeconds(0.5f);

		if (NavigationController == null || NavigationController.IsInTransition)
		{
			yield break;
		}

		int worldId = DataSheet.Levels.GetWorldIndexForLevelIndex(selectedLevelId);

		if (selectedNodeIsLocked)
		{
			if (NeedsToShowUnlockAllWorldsViewController(worldId))
			{
				ShowUnlockAllWorldsViewController();
			}
			else
			{
				levelSelectViewController.SetValuesEarlyUnlockScreen(isAdAvailable, worldId, OnHasWatchedAd);
				NavigationController.PushViewController(levelSelectViewController, true);
			}
		}
		else
		{
			NavigateToRideSelectForNormalLevel();
		}
	}

	/// <summary>
	/// Navigates to the equipment/ride select view controller, from a normal level.
	/// </summary>
	private void NavigateToRideSelectForNormalLevel()
	{
		if (NavigationController == null || NavigationController.IsInTransition)
		{
			return;
		}

		// The normal-level path hides the world map before pushing, while NavigateToRideSelect
		// leaves the map as it is.
		Singleton<GameController>.Instance.HideWorldmapView();
		
		selectionViewController.SetSelection(LevelSelectionType.Normal, SelectionType.Ride);
		NavigationController.PushViewController(selectionViewController, true);

		if (timedPackView != null)
		{
			timedPackView.Hide();
		}
	}

	/// <summary>
	/// Navigates to the equipment/ride select view controller, from the RideSelect popup.
	/// </summary>
	public void NavigateToRideSelect()
	{
		if (NavigationController == null || NavigationController.IsInTransition)
		{
			return;
		}

		// LevelSelectionType.None marks ride selection opened from the popup, not tied to a level.
		selectionViewController.SetSelection(LevelSelectionType.None, SelectionType.Ride);
		NavigationController.PushViewController(selectionViewController, true);

		if (timedPackView != null)
		{
			timedPackView.Hide();
		}
	}

	public void OnGoToStoreDiamonds(int diamondCost)
	{
		// When the diamond popup exists it handles the request and returns, skipping the
		// ignoreButtons check and the store push. While the limited diamond offer's cooldown runs,
		// the store popup is shown instead.
		if (buyDiamondPopupView != null)
		{
			string discountId = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");

			bool isOnCooldown = (storeIAPPopupView != null && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds"));
			if (isOnCooldown)
			{
				storeIAPPopupView.ShowPurchaseButton(discountId, true, null);
			}
			else 
			{
				buyDiamondPopupView.ShowBuyDiamondsPopup(diamondCost, null);
			}

			return;
		}

		if (ignoreButtons)
		{
			return;
		}

		if (NavigationController == null || NavigationController.IsInTransition || storeViewController == null)
		{
			return;
		}

		// Fallback path: opens the full store with auto-navigation index 0.
		storeViewController.SetAutoNavigateTo(0);
		NavigationController.PushViewController(storeViewController, true);
	}

	#endregion

	#region unlock all new IAP worlds

	private void ShowUnlockAllWorldsViewController()
	{
		if (unlockAllWorldsViewController != null)
		{
			NavigationController.PushViewController(unlockAllWorldsViewController, true);
		}
	}

	/// <summary>
	/// True only for worlds 2 or 3, only while the player has no stars in either, and only when the
	/// language setting allows it. Contains matches substrings, so any setting text containing the
	/// current language string passes.
	/// </summary>
	private bool NeedsToShowUnlockAllWorldsViewController(int worldId)
	{
		bool condition1 = 
			PlayerData.LevelScores.GetEarnedStarsForWorld(2) == 0 && 
			PlayerData.LevelScores.GetEarnedStarsForWorld(3) == 0;

		bool condition2 = (worldId == 2 || worldId == 3);

		bool condition3 = false;
		// check if current language corresponds to valid languages in datasheet, 
		// where the unlock all worlds popup should be shown, otherwise skip popup
		string validLanguages = DataSheet.Settings.Get("unlock_all_worlds_popup_available_for_language");
		if (string.IsNullOrEmpty(validLanguages))
		{
			// if no languages set, always show the unlock popup
			condition3 = true;
		}
		else if (validLanguages == "-1")
		{
			// this is a way to disable the unlock popup entirely
			condition3 = false;
		}
		else if (Singleton<TSLocalization>.Instance.IsFallbackLanguage)
		{
			// do not show the unlock popup when we are in the fallback language
			condition3 = false;
		}
		else
		{
			// if there are languages set in the datasheet, check if current langauge is in that string
			condition3 = validLanguages.Contains(Singleton<TSLocalization>.Instance.CurrentLanguage.languageString);
		}

		return condition1 && condition2 && condition3;
	}

	#endregion

	#region callbacks

	/// <see cref="MonoBehaviour" />
	private void OnApplicationFocus(bool isFocused)
	{
		// Once an ad is known to be available, focus changes stop polling; otherwise each regained
		// focus starts a new check.
		if (isAdAvailable)
		{
			return;
		}

		if (isFocused)
		{
			StartCoroutine(CheckAdAvailability());
		}
	}

	/// <summary>
	/// Callback for the BackButton panel.
	/// </summary>
	private void OnExternalBackButtonClick()
	{
		// Ignored during the tutorial or while a popup is opening. Otherwise it marks navigation
		// to the main menu and pops this controller.
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}

		if (ignoreButtons)
		{
			return;
		}

		ignoreButtons = true;
		isNavigatingToMainMenu = true;
		NavigationController.PopViewController(true);
	}

	public override void Back()
	{
		// Same guards and flags as the external back button, but leaves through base.Back instead
		// of popping directly.
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}

		if (ignoreButtons)
		{
			return;
		}

		isNavigatingToMainMenu = true;
		ignoreButtons = true;

		base.Back();
	}

	#endregion
}
