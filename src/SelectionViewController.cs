/*
 * Drives the menu screen where the player browses characters, rides and purchasable packs,
 * previews a skin on the menu player, and buys, unlocks, tries out or upgrades it. The table
 * reports picks through DidSelect, which records the viewed data and unlock record, loads the
 * preview skin through ResourceLoader, saves the selection when the item is owned, and calls
 * UpdateUserValues to rebuild the name, stats, buy buttons and level summary. Left and right side
 * panels are animated with in/out effect groups, and the isShowingPanelLeft/Right flags must stay
 * in step with whichever effects last played. Rewarded-video availability flows through the
 * IsVideoAvailable setter into every ad-dependent view, and purchases, try-outs and stat boosts
 * end by refreshing and saving player data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using SpilGames.Unity.Base.SDK;
using SpilGames.Unity.Core;
using TSGUI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public sealed class SelectionViewController : TSViewController
{
	/// <summary>
	/// Per-stat cap; CheckStatUpgradeAchievement compares the sum of the three stat levels with
	/// three times this value, so 10 + 10 + 10 = 30 counts as fully upgraded.
	/// </summary>
	private const int MaximumUpgradeLevel = 10;

	/// <summary>
	/// Table whose selections arrive through DidSelect; this controller also drives its out effect,
	/// scrolling lock and selected-icon refresh.
	/// </summary>
	[HeaderAttribute("External elements")]
	[SerializeField]
	private SelectableTableViewHandler tableView;

	[SerializeField]
	private StoreViewController storeViewController;

	[SerializeField]
	private TabBarMenuHandler tabBarMenuHandler;

	[SerializeField]
	private IAPPackView iapPackView;

	[SerializeField]
	private SelectionBoostView selectionBoostView;

	[SerializeField]
	private SelectionRecommendedBoostView recommendedBoostView;

	[SerializeField]
	private IAPInstantBuyCurrencyPopupView instantBuyCurrencyPopupView;

	/// <summary>
	/// Opened by CheckTryOutBuy while a try-out is recorded; its visibility also drives
	/// ignoreButtonsTryOut in Update.
	/// </summary>
	[SerializeField]
	public TryOutOfferPopup tryOutOfferPopup;

	[SerializeField]
	private PackPreviewViewController packPreviewView;

	[SerializeField]
	private IAPStoreView storeIAPPopupView;

	[HeaderAttribute("Left Panel")]
	[SerializeField]
	private Text textSelectedName;

	[SerializeField]
	private RecommendedStatBlocksController recommendedStatBlocksController;

	[HeaderAttribute("Right Panel")]
	[SerializeField]
	private GameObject objectStartView;

	[SerializeField]
	private GameObject objectButtonsView;

	[SerializeField]
	private Text textSelectedLevelName;

	[SerializeField]
	private SelectionRecommendedDisplay selectionCharacterDisplay;

	[SerializeField]
	private SelectionRecommendedDisplay selectionRideDisplay;

	[SerializeField]
	private SelectionStartController selectionStartController;

	[Space]
	[SerializeField]
	private ButtonContainer buttonContainerGoldDiamondBuySkin;

	[SerializeField]
	private ButtonContainer buttonContainerOnlyDiamondBuySkin;

	[SerializeField]
	private Text diamondButtonUnlockText;

	[SerializeField]
	private Text diamondButtonUnlockLevelText;

	[SerializeField]
	private Text textIAPBuySkin;

	[SerializeField]
	private Text textWatchVideoForReward;

	[SerializeField]
	private GameObject objectTryOutVideoSkin;

	[SerializeField]
	private GameObject buttonContainerVIP;

	[SerializeField]
	private GameObject buttonContainerIAPBuySkin;

	[SerializeField]
	private GameObject objectWatchVideoForReward;

	[SerializeField]
	private TryOutRecommandedRideOrCharacterPopup tryOutRecommandedRideOrCharacterPopup;

	/// <summary>
	/// Set while switching tabs so OnDisable keeps the tab bar visible; cleared at the start of
	/// SwitchSelectionView.
	/// </summary>
	private bool isTransitioningToOtherTab;

	/// <summary>
	/// Track whether each panel's in effect was the last to play; every path that plays an in or
	/// out group updates these so later transitions know which way to animate.
	/// </summary>
	private bool isShowingPanelLeft;

	private bool isShowingPanelRight;

	/// <summary>
	/// Wanted state of the left panel: false on the pack tab, and after a refresh true only when
	/// the viewed item has stats (see UpdateUserValues).
	/// </summary>
	private bool shouldShowPanelLeft = false;

	/// <summary>
	/// Passed to the recommended displays and the recommended boost view; when true, closing the
	/// boost view starts the level only if its callback allows it.
	/// </summary>
	private bool onlyUseRideAsRecommendedStat;

	private bool shouldShowTryOutButton = false;

	/// <summary>
	/// Set when the subscription popup opens so the next OnDisable skips resetting the preview
	/// skin; cleared by that OnDisable.
	/// </summary>
	private bool willShowSubscriptionPopup;

	/// <summary>
	/// Identifier last passed to UpdatePreviewSkin, whatever its type; it short-circuits repeat
	/// loads and names the resource unloaded on the next load.
	/// </summary>
	private string currentViewingSkinIdentifier;

	/// <summary>
	/// Last character and ride loaded into the preview, kept per type so
	/// HandleFixedRidesOrCharactersForSelectable can check whether the other half of a pairing is
	/// fixed.
	/// </summary>
	private string currentViewingCharacterSkinIdentifier;

	private string currentViewingRideSkinIdentifier;

	/// <summary>
	/// Cleared on every appear; LogEventSelectedCharacterOrRide only logs a locked name that
	/// differs from this one.
	/// </summary>
	private string lastSelectedLockedName;

	/// <summary>
	/// Data row of the item being shown; null until DidSelect runs, and most refresh methods return
	/// early or report zero stats while it is null.
	/// </summary>
	private DataSelectable currentVisualData;

	/// <summary>
	/// Player's unlock record for currentVisualData, or null when the item is locked; non-null
	/// counts as owned in PlayerOwnsSelectable.
	/// </summary>
	private PlayerSelectableUnlock currentPlayerSelectableUnlock;

	/// <summary>
	/// Created once in OnEnable and handed to PlayerStatsViewController.CurrentBackAction;
	/// OnDisable clears that slot only while it still holds this delegate, so a handler set by
	/// another screen stays.
	/// </summary>
	private Action externalBackButtonAction;

	/// <summary>
	/// Set when ShowPackView moved the side panels out; HidePackView restores the panels only while
	/// it is set.
	/// </summary>
	private bool iapPackViewShowing = false;

	/// <summary>
	/// Player on the MenuCharacterRideInitialization object, looked up in OnEnable; preview load
	/// callbacks apply skins to it and skip when it is null.
	/// </summary>
	private Player MenuPlayer;

	/// <summary>
	/// Pairs appear and disappear so in tweens are reset once per appear and out effects play once
	/// per disappear.
	/// </summary>
	private bool isShowing;

	/// <summary>
	/// Running panel transition; SwitchSelectionView stops it before starting a new one so two
	/// transitions never toggle the panels at the same time.
	/// </summary>
	private Coroutine playPanelsOutAndInRoutine;

	[HeaderAttribute("Panel Effects")]
	[SerializeField]
	private List<TSEffectsGroup> panelLeftInEffectGroups = new List<TSEffectsGroup>();

	[SerializeField]
	private List<TSEffectsGroup> panelLeftOutEffectGroups = new List<TSEffectsGroup>();

	[SerializeField]
	private List<TSEffectsGroup> panelRightInEffectGroups = new List<TSEffectsGroup>();

	[SerializeField]
	private List<TSEffectsGroup> panelRightOutEffectGroups = new List<TSEffectsGroup>();

	[HeaderAttribute("Misc")]
	[SerializeField]
	private List<GameObject> controllerTableIcons = new List<GameObject>();

	[SerializeField]
	private GameObject objectPurchasingOverlay;

	/// <summary>
	/// Backing field of IsVideoAvailable; writing the property instead also refreshes every
	/// ad-dependent view.
	/// </summary>
	private bool isVideoAvailable;

	/// <summary>
	/// Mirrors whether the try-out offer popup is showing (kept in step by Update); while true,
	/// Back does not leave the screen.
	/// </summary>
	private bool ignoreButtonsTryOut;

	/// <summary>
	/// Ride chosen in ShowTryOutRecommendedRide, stored by the popup's accept callback for
	/// OnStartTryoutRecommendedRide to read.
	/// </summary>
	private string tryOutRecommendedRideIdentifier;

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

	/// <summary>
	/// Changed only through SetSelection, which also resets the preview when the tab changes.
	/// </summary>
	public SelectionType SelectionType { get; private set; }

	public LevelSelectionType SelectedLevelType { get; private set; }

	/// <summary>
	/// The right panel holds either the buy buttons or the start view: shown when the item is not
	/// owned, or when a level type is chosen. An owned item with SelectedLevelType None gives
	/// false.
	/// </summary>
	private bool ShouldShowPanelRight
	{
		get
		{
			return !PlayerOwnsSelectable || SelectedLevelType != LevelSelectionType.None;
		}
	}

	/// <summary>
	/// Owned means an unlock record exists, or the viewed skin is the one currently being tried
	/// out, so a tried-out item gets the start view instead of buy buttons.
	/// </summary>
	private bool PlayerOwnsSelectable
	{
		get
		{
			return currentPlayerSelectableUnlock != null || (string)PlayerData.TryOuts.CurrentTryingOutIdentifier == currentViewingSkinIdentifier;
		}
	}

	/// <summary>
	/// Hands this controller to the start controller once, before any refresh calls into it.
	/// </summary>
	private void Awake()
	{
		if (selectionStartController != null)
		{
			selectionStartController.Init(this);
		}
	}

	/// <summary>
	/// In tweens are reset only on the first appear after a disappear, so PlayPanelsOutAndIn can
	/// play the panels in from their start; the table icons are hidden on every appear.
	/// </summary>
	public override void ViewWillAppear(bool animated)
	{
		lastSelectedLockedName = string.Empty;
		if (!isShowing)
		{
			isShowingPanelLeft = false;
			isShowingPanelRight = false;
			for (int i = 0; i < panelLeftInEffectGroups.Count; i++)
			{
				panelLeftInEffectGroups[i].ResetTweensManual();
			}
			for (int j = 0; j < panelRightInEffectGroups.Count; j++)
			{
				panelRightInEffectGroups[j].ResetTweensManual();
			}
			isShowing = true;
		}
		for (int k = 0; k < controllerTableIcons.Count; k++)
		{
			controllerTableIcons[k].SetActive(false);
		}
		base.ViewWillAppear(animated);
	}

	/// <summary>
	/// Plays out effects only for panels that are in, plus the table's out effect, once per appear;
	/// clearing isShowing lets the next ViewWillAppear reset the tweens.
	/// </summary>
	public override void ViewWillDisappear(bool animated)
	{
		if (isShowing)
		{
			isShowing = false;
			if (isShowingPanelLeft)
			{
				for (int i = 0; i < panelLeftOutEffectGroups.Count; i++)
				{
					panelLeftOutEffectGroups[i].Play();
				}
			}
			if (isShowingPanelRight)
			{
				for (int j = 0; j < panelRightOutEffectGroups.Count; j++)
				{
					panelRightOutEffectGroups[j].Play();
				}
			}
			tableView.PlayOutEffect();
		}
		base.ViewWillDisappear(animated);
	}

	/// <summary>
	/// Reports the screen name for the current tab to analytics after the base appear handling.
	/// </summary>
	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		if (SelectionType == SelectionType.Ride)
		{
			UREvents.SetCurrentScreen("Ride Selection");
		}
		else if (SelectionType == SelectionType.Character)
		{
			UREvents.SetCurrentScreen("Character Selection");
		}
		else if (SelectionType == SelectionType.IAPPack)
		{
			UREvents.SetCurrentScreen("Pack Selection");
		}
		else
		{
			UREvents.SetCurrentScreen("Selection");
		}
	}

	/// <summary>
	/// True only when all three stat levels are non-zero; a zero from any getter, including the
	/// no-data and pack cases, hides the left panel.
	/// </summary>
	private bool HasAnyStatsToShow()
	{
		return GetStatOneLevel() != 0 && GetStatTwoLevel() != 0 && GetStatThreeLevel() != 0;
	}

	/// <summary>
	/// Reads stat slot 1 for the viewed item from the character or ride unlocks; 0 without data or
	/// on other tabs. The stat two and three getters differ only in the slot number.
	/// </summary>
	public int GetStatOneLevel()
	{
		if (currentVisualData == null)
		{
			return 0;
		}
		if (SelectionType == SelectionType.Character)
		{
			return PlayerData.CharacterUnlocks.GetCurrentStatLevel(currentVisualData.identifier, 1);
		}
		if (SelectionType == SelectionType.Ride)
		{
			return PlayerData.RideUnlocks.GetCurrentStatLevel(currentVisualData.identifier, 1);
		}
		return 0;
	}

	public int GetStatTwoLevel()
	{
		if (currentVisualData == null)
		{
			return 0;
		}
		if (SelectionType == SelectionType.Character)
		{
			return PlayerData.CharacterUnlocks.GetCurrentStatLevel(currentVisualData.identifier, 2);
		}
		if (SelectionType == SelectionType.Ride)
		{
			return PlayerData.RideUnlocks.GetCurrentStatLevel(currentVisualData.identifier, 2);
		}
		return 0;
	}

	public int GetStatThreeLevel()
	{
		if (currentVisualData == null)
		{
			return 0;
		}
		if (SelectionType == SelectionType.Character)
		{
			return PlayerData.CharacterUnlocks.GetCurrentStatLevel(currentVisualData.identifier, 3);
		}
		if (SelectionType == SelectionType.Ride)
		{
			return PlayerData.RideUnlocks.GetCurrentStatLevel(currentVisualData.identifier, 3);
		}
		return 0;
	}

	/// <summary>
	/// Stores the level type and tab; a tab change first restores both preview skins to the saved
	/// main selections so a preview from the old tab does not stay on the menu player. The pack tab
	/// never wants the left panel.
	/// </summary>
	public void SetSelection(LevelSelectionType selectedLevelType, SelectionType type)
	{
		SelectedLevelType = selectedLevelType;
		if (SelectionType != type)
		{
			ResetPreviewSkinToMainSelectedSkin();
			SelectionType = type;
		}
		shouldShowPanelLeft = type != SelectionType.IAPPack;
	}

	/// <summary>
	/// Rebuilds the screen for the current SelectionType: closes any pack view without bringing
	/// panels back, syncs the tab bar, restarts the panel transition, marks video unavailable, asks
	/// the ad SDK again for players who never bought anything, and reloads the table.
	/// </summary>
	public void SwitchSelectionView()
	{
		HidePackView(false);
		isTransitioningToOtherTab = false;
		// Tab index is the enum value minus one; this has to agree with the index-to-type switch
		// in TabBarMenuHandler_onTabBarSelectionChanged (0 character, 1 ride, 2 pack).
		tabBarMenuHandler.Select((int)(SelectionType - 1));
		// In tutorial state 8 on the ride tab the next tutorial step opens and table scrolling is
		// locked; Back unlocks it again in state 13.
		if (SelectionType == SelectionType.Ride && TutorialManager.TutorialState == 8)
		{
			TutorialManager.Instance.ShowStep("step_9", 9);
			tableView.SetScrolling(false);
		}
		if (playPanelsOutAndInRoutine != null)
		{
			StopCoroutine(playPanelsOutAndInRoutine);
		}
		playPanelsOutAndInRoutine = StartCoroutine(PlayPanelsOutAndIn());
		// Cleared before the asynchronous request; RequestAvailableResponse sets the real value
		// later. Players who bought any IAP are not queried here, so the value stays false for
		// them.
		IsVideoAvailable = false;
		if (!PlayerData.purchasedAnyIAP)
		{
			SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
		}
		tableView.ReloadTable();
	}

	/// <summary>
	/// Runs in phases: plays out effects for panels that are in but no longer wanted, waits 0.5 s
	/// of real time only if something went out, resets the in tweens of hidden panels a frame
	/// later, and plays the wanted panels in on the following frame so the reset has taken effect
	/// first.
	/// </summary>
	private IEnumerator PlayPanelsOutAndIn()
	{
		bool isTransitioningPanels = false;
		if (!shouldShowPanelLeft && isShowingPanelLeft)
		{
			for (int i = 0; i < panelLeftOutEffectGroups.Count; i++)
			{
				panelLeftOutEffectGroups[i].Play();
			}
			isShowingPanelLeft = false;
			isTransitioningPanels = true;
		}
		if (!ShouldShowPanelRight && isShowingPanelRight)
		{
			for (int j = 0; j < panelRightOutEffectGroups.Count; j++)
			{
				panelRightOutEffectGroups[j].Play();
			}
			isShowingPanelRight = false;
			isTransitioningPanels = true;
		}
		if (isTransitioningPanels)
		{
			yield return CoroutineUtil.WaitForSecondsRealtime(0.5f);
		}
		yield return null;
		// Only hidden panels are reset, so a panel that stays in across tabs is not snapped back
		// to its start.
		if (!isShowingPanelLeft)
		{
			for (int k = 0; k < panelLeftInEffectGroups.Count; k++)
			{
				panelLeftInEffectGroups[k].ResetTweensManual();
			}
		}
		if (!isShowingPanelRight)
		{
			for (int l = 0; l < panelRightInEffectGroups.Count; l++)
			{
				panelRightInEffectGroups[l].ResetTweensManual();
			}
		}
		yield return null;
		if (shouldShowPanelLeft && !isShowingPanelLeft)
		{
			for (int m = 0; m < panelLeftInEffectGroups.Count; m++)
			{
				panelLeftInEffectGroups[m].Play();
			}
			isShowingPanelLeft = true;
		}
		if (ShouldShowPanelRight && !isShowingPanelRight)
		{
			for (int n = 0; n < panelRightInEffectGroups.Count; n++)
			{
				panelRightInEffectGroups[n].Play();
			}
			isShowingPanelRight = true;
		}
	}

	/// <summary>
	/// Subscribes to the tab bar and skin-reload events, claims the external back action and
	/// rebuilds the view; OnDisable undoes each subscription.
	/// </summary>
	private void OnEnable()
	{
		if (externalBackButtonAction == null)
		{
			externalBackButtonAction = OnExternalBackButtonClick;
		}
		tabBarMenuHandler.gameObject.SetActive(true);
		tabBarMenuHandler.onTabBarSelectionChanged += TabBarMenuHandler_onTabBarSelectionChanged;
		Parallax.Active = true;
		PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;
		GameController.Instance.onSkinShouldReload += OnSkinShouldReload;
		SwitchSelectionView();
		// Looked up on every enable; OnCharacterLoaded and OnRideLoaded apply loaded skins to this
		// player.
		MenuPlayer = FindObjectOfType<MenuCharacterRideInitialization>().PlayerInstance;
	}

	/// <summary>
	/// Keeps the tab bar visible when the disable is part of a tab switch. Unless the subscription
	/// popup was just opened, the preview returns to the saved main skins so browsing does not
	/// leave an unowned skin on the menu player.
	/// </summary>
	private void OnDisable()
	{
		if (!isTransitioningToOtherTab)
		{
			tabBarMenuHandler.gameObject.SetActive(false);
		}
		tabBarMenuHandler.onTabBarSelectionChanged -= TabBarMenuHandler_onTabBarSelectionChanged;
		if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
		{
			PlayerStatsViewController.CurrentBackAction = null;
		}
		Parallax.Active = false;
		if (GameController.Instance != null)
		{
			GameController.Instance.onSkinShouldReload -= OnSkinShouldReload;
		}
		if (iapPackView != null)
		{
			iapPackView.DisableGameObject();
		}
		if (selectionBoostView != null)
		{
			selectionBoostView.DisableGameObject();
		}
		if (recommendedBoostView != null)
		{
			recommendedBoostView.DisableGameObject();
		}
		if (willShowSubscriptionPopup)
		{
			willShowSubscriptionPopup = false;
		}
		else
		{
			ResetPreviewSkinToMainSelectedSkin();
		}
	}

	/// <summary>
	/// Saved main skin id for the current tab; null on the pack and none tabs, which callers treat
	/// as nothing to preview.
	/// </summary>
	public string GetMainSelectedSkinIdentifier()
	{
		switch (SelectionType)
		{
		case SelectionType.Character:
			return PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		case SelectionType.Ride:
			return PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		default:
			return null;
		}
	}

	/// <summary>
	/// Looks the id up in the data sheet for the current tab; null on other tabs or when the id is
	/// unknown.
	/// </summary>
	public DataSelectable GetDataSelectable(string identifier)
	{
		switch (SelectionType)
		{
		case SelectionType.Character:
			return DataSheet.Characters.GetCharacterByIdentifier(identifier);
		case SelectionType.Ride:
			return DataSheet.Rides.GetRideByIdentifier(identifier);
		default:
			return null;
		}
	}

	/// <summary>
	/// Looks the id up in the player's unlocks for the current tab; a null result is how DidSelect
	/// decides the item is locked.
	/// </summary>
	public PlayerSelectableUnlock GetUnlockSelectable(string identifier)
	{
		switch (SelectionType)
		{
		case SelectionType.Character:
			return PlayerData.CharacterUnlocks.GetCharacterById(identifier);
		case SelectionType.Ride:
			return PlayerData.RideUnlocks.GetRideById(identifier);
		default:
			return null;
		}
	}

	/// <summary>
	/// Raised by GameController; re-clicks the main selected item in the table and previews it. On
	/// the pack tab the id is null, so only currentViewingSkinIdentifier is cleared by
	/// UpdatePreviewSkin.
	/// </summary>
	private void OnSkinShouldReload()
	{
		string mainSelectedSkinIdentifier = GetMainSelectedSkinIdentifier();
		if (!string.IsNullOrEmpty(mainSelectedSkinIdentifier))
		{
			DataSelectable dataSelectable = GetDataSelectable(mainSelectedSkinIdentifier);
			if (dataSelectable != null)
			{
				tableView.OnCellClicked(dataSelectable);
			}
		}
		UpdatePreviewSkin(mainSelectedSkinIdentifier);
	}

	/// <summary>
	/// Maps tab index 0/1/2 to character/ride/pack; picking the active tab or any other index
	/// changes nothing. Ignored until the view sits in a navigation controller.
	/// </summary>
	private void TabBarMenuHandler_onTabBarSelectionChanged(int index)
	{
		if (base.NavigationController == null)
		{
			return;
		}
		switch (index)
		{
		case 0:
			if (SelectionType != SelectionType.Character)
			{
				isTransitioningToOtherTab = true;
				SetSelection(SelectedLevelType, SelectionType.Character);
			}
			break;
		case 1:
			if (SelectionType != SelectionType.Ride)
			{
				isTransitioningToOtherTab = true;
				SetSelection(SelectedLevelType, SelectionType.Ride);
			}
			break;
		case 2:
			if (SelectionType != SelectionType.IAPPack)
			{
				isTransitioningToOtherTab = true;
				SetSelection(SelectedLevelType, SelectionType.IAPPack);
			}
			break;
		}
		if (isTransitioningToOtherTab)
		{
			SwitchSelectionView();
		}
	}

	/// <summary>
	/// Central refresh after any selection, purchase, upgrade or ad change. Order: name and stats,
	/// the left-panel wish, then either the owned layout (start view, buy buttons hidden) or the
	/// locked layout (right panel in, buy buttons set up), then the level title, the recommended
	/// displays while the right panel is in, and last the try-out offer and achievement checks.
	/// </summary>
	private void UpdateUserValues(bool forced = false)
	{
		if (base.gameObject == null || SelectionType == SelectionType.None)
		{
			return;
		}
		if (currentVisualData == null)
		{
			return;
		}
		if (base.NavigationController == null)
		{
			return;
		}
		SetSelectedName();
		UpdateStatsView();
		// Recomputed here so the next panel transition follows the stats of the newly viewed item.
		shouldShowPanelLeft = SelectionType != SelectionType.IAPPack && HasAnyStatsToShow();
		if (PlayerOwnsSelectable)
		{
			if (!ShouldShowPanelRight && isShowingPanelRight)
			{
				// In tweens are reset before the out effect so a later in effect starts from its
				// beginning.
				for (int i = 0; i < panelRightInEffectGroups.Count; i++)
				{
					panelRightInEffectGroups[i].ResetTweensManual();
				}
				for (int j = 0; j < panelRightOutEffectGroups.Count; j++)
				{
					panelRightOutEffectGroups[j].Play();
				}
				isShowingPanelRight = false;
			}
			// While the right panel stays in, owned items show the start view and every buy
			// control is hidden.
			if (ShouldShowPanelRight || isShowingPanelRight)
			{
				if (objectStartView != null)
				{
					objectStartView.SetActive(true);
				}
				if (objectButtonsView != null)
				{
					objectButtonsView.SetActive(false);
				}
				if (buttonContainerGoldDiamondBuySkin != null)
				{
					buttonContainerGoldDiamondBuySkin.objectContainer.SetActive(false);
				}
				if (buttonContainerOnlyDiamondBuySkin != null)
				{
					buttonContainerOnlyDiamondBuySkin.objectContainer.SetActive(false);
				}
				if (objectTryOutVideoSkin != null)
				{
					objectTryOutVideoSkin.SetActive(false);
				}
				if (buttonContainerIAPBuySkin != null)
				{
					buttonContainerIAPBuySkin.SetActive(false);
				}
				if (textIAPBuySkin != null)
				{
					textIAPBuySkin.text = string.Empty;
				}
			}
		}
		else
		{
			// Locked items always need the right panel for their buy buttons, so it is played in
			// if hidden.
			if (!isShowingPanelRight)
			{
				for (int k = 0; k < panelRightInEffectGroups.Count; k++)
				{
					panelRightInEffectGroups[k].Play();
				}
				isShowingPanelRight = true;
			}
			if (!isShowingPanelRight)
			{
				return;
			}
			if (objectStartView != null)
			{
				objectStartView.SetActive(false);
			}
			if (objectButtonsView != null)
			{
				objectButtonsView.SetActive(true);
			}
			// flag: gold buying is reached by player level, and a goldUnlockLevel of -1 turns it
			// off. With goldUnlockLevel 5, player level 7 shows the gold-and-diamond container and
			// level 3 only the diamond one. flag2: an item with an IAP id hides both currency
			// containers.
			bool flag = currentVisualData.goldUnlockLevel <= PlayerData.Experience.PlayerLevel && currentVisualData.goldUnlockLevel != -1;
			bool flag2 = !string.IsNullOrEmpty(currentVisualData.iap);
			if (buttonContainerGoldDiamondBuySkin != null)
			{
				buttonContainerGoldDiamondBuySkin.objectContainer.SetActive(!flag2 && flag);
			}
			if (buttonContainerOnlyDiamondBuySkin != null)
			{
				buttonContainerOnlyDiamondBuySkin.objectContainer.SetActive(!flag2 && !flag);
			}
			// Both containers get both costs; which container is visible decides what the player
			// sees.
			int diamondValue = currentVisualData.diamondCost;
			int goldValue = currentVisualData.goldCost;
			if (buttonContainerGoldDiamondBuySkin != null)
			{
				buttonContainerGoldDiamondBuySkin.UpdateCosts(diamondValue, goldValue);
			}
			if (buttonContainerOnlyDiamondBuySkin != null)
			{
				buttonContainerOnlyDiamondBuySkin.UpdateCosts(diamondValue, goldValue);
			}
			bool flag3 = !PlayerData.HasVIPSubscription && Application.internetReachability != NetworkReachability.NotReachable;
			flag3 = false;
			if (buttonContainerVIP != null)
			{
				buttonContainerVIP.SetActive(flag3);
			}
			UpdateTryOutButton();
			if (flag2)
			{
				if (buttonContainerIAPBuySkin != null)
				{
					buttonContainerIAPBuySkin.SetActive(true);
				}
				// Shows the store's localized price when the IAP layer knows the product,
				// otherwise a generic buy label.
				Product productByIAPId = UnityIAP.GetProductByIAPId(currentVisualData.iap);
				if (textIAPBuySkin != null)
				{
					if (productByIAPId != null)
					{
						textIAPBuySkin.text = productByIAPId.metadata.localizedPriceString;
					}
					else
					{
						textIAPBuySkin.text = TSLocalization.GetTranslation("common_buy_btn");
					}
				}
			}
			else
			{
				if (buttonContainerIAPBuySkin != null)
				{
					buttonContainerIAPBuySkin.SetActive(false);
				}
				if (textIAPBuySkin != null)
				{
					textIAPBuySkin.text = string.Empty;
				}
			}
			// The diamond hint puts the unlock level into a localized format string and is hidden
			// when goldUnlockLevel is -1.
			if (diamondButtonUnlockText != null)
			{
				string translation = TSLocalization.GetTranslation("menu_charselect_diamondbtn_description_txt");
				diamondButtonUnlockText.text = string.Format(translation, currentVisualData.goldUnlockLevel.ToString());
				diamondButtonUnlockText.gameObject.SetActive(currentVisualData.goldUnlockLevel != -1);
				if (diamondButtonUnlockLevelText != null)
				{
					diamondButtonUnlockLevelText.text = currentVisualData.goldUnlockLevel.ToString();
				}
			}
		}
		// Level title on the right panel: normal levels use the uppercased name of
		// PlayerData.selectedLevelIndex, other modes a fixed translation, None an empty string.
		if (textSelectedLevelName != null)
		{
			switch (SelectedLevelType)
			{
			case LevelSelectionType.Normal:
				textSelectedLevelName.text = DataSheet.Levels.GetLevelName(PlayerData.selectedLevelIndex).ToUpper();
				break;
			case LevelSelectionType.DailyChallenge:
				textSelectedLevelName.text = TSLocalization.GetTranslation("daily_challenge_title");
				break;
			case LevelSelectionType.Endless:
				textSelectedLevelName.text = TSLocalization.GetTranslation("menu_multiplayermode_btn");
				break;
			case LevelSelectionType.UserCreated:
			case LevelSelectionType.UserCreatedNoAd:
				textSelectedLevelName.text = TSLocalization.GetTranslation("levelselect_levelcreator_btn");
				break;
			case LevelSelectionType.LevelEditorCreate:
			case LevelSelectionType.LevelEditorEdit:
				textSelectedLevelName.text = TSLocalization.GetTranslation("levelselect_levelcreator_btn");
				break;
			default:
				textSelectedLevelName.text = string.Empty;
				break;
			}
		}
		// The recommended displays always show the saved main character and ride, not the
		// previewed item. The ride display is hidden when that ride has a characterIconOverride,
		// and left alone when the main ride id is not in the data sheet.
		if (isShowingPanelRight)
		{
			string identifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
			DataRide rideByIdentifier = DataSheet.Rides.GetRideByIdentifier(identifier);
			if (selectionCharacterDisplay != null)
			{
				selectionCharacterDisplay.UpdateDisplay(SelectionType.Character, SelectedLevelType, PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier, forced, onlyUseRideAsRecommendedStat);
			}
			if (selectionRideDisplay != null && rideByIdentifier != null)
			{
				bool showRideDisplay = string.IsNullOrEmpty(rideByIdentifier.characterIconOverride);
				if (showRideDisplay)
				{
					selectionRideDisplay.UpdateDisplay(SelectionType.Ride, SelectedLevelType, PlayerData.RideSkinSelections.mainSelectedSkin.identifier, forced, false);
				}
				selectionRideDisplay.gameObject.SetActive(showRideDisplay);
			}
			if (selectionStartController != null)
			{
				selectionStartController.UpdateDisplay(SelectedLevelType, forced);
			}
		}
		// Runs after the layout so the try-out offer opens over a finished screen; it does nothing
		// unless this view is top of the navigation stack.
		CheckTryOutBuy();
		CheckStatUpgradeAchievement();
	}

	/// <summary>
	/// Hides the try-out button when no tab or level type is chosen. Otherwise it returns early,
	/// leaving the button as it is, when there is no data, navigation controller or player data, or
	/// when the item is owned.
	/// </summary>
	private void UpdateTryOutButton()
	{
		if (SelectionType == SelectionType.None || SelectedLevelType == LevelSelectionType.None)
		{
			if (objectTryOutVideoSkin.activeSelf)
			{
				objectTryOutVideoSkin.SetActive(false);
			}
		}
		else
		{
			if (currentVisualData == null)
			{
				return;
			}
			if (base.NavigationController == null)
			{
				return;
			}
			if (PlayerData == null)
			{
				return;
			}
			if (PlayerOwnsSelectable)
			{
				return;
			}
			shouldShowTryOutButton = false;
			if (!shouldShowTryOutButton)
			{
				objectTryOutVideoSkin.SetActive(false);
				return;
			}
			bool flag = !string.IsNullOrEmpty(currentVisualData.iap);
			bool flag2 = PlayerData.TryOuts.DidTryOutId(currentVisualData.identifier);
			bool flag3 = PlayerData.TryOuts.IsTryOutAvailable();
			if (objectTryOutVideoSkin != null)
			{
				objectTryOutVideoSkin.SetActive(!flag2 && flag3 && IsVideoAvailable && !flag && shouldShowTryOutButton);
			}
		}
	}

	/// <summary>
	/// Stat blocks get the three levels, whether the level type is Normal, ownership and ad
	/// availability.
	/// </summary>
	private void UpdateStatsView()
	{
		if (recommendedStatBlocksController != null)
		{
			recommendedStatBlocksController.UpdateValues(SelectionType, SelectedLevelType == LevelSelectionType.Normal, GetStatOneLevel(), GetStatTwoLevel(), GetStatThreeLevel(), currentPlayerSelectableUnlock != null, IsVideoAvailable);
		}
	}

	/// <summary>
	/// Uses the viewed item's translation key; with no data a null key is passed on to
	/// TSLocalization.
	/// </summary>
	private void SetSelectedName()
	{
		if (textSelectedName == null)
		{
			return;
		}
		string translationKey = null;
		if (currentVisualData != null)
		{
			translationKey = currentVisualData.GetTranslationKey();
		}
		textSelectedName.text = TSLocalization.GetTranslation(translationKey);
	}

	/// <summary>
	/// Sends the locked-item events once per run of the same name: tapping A, A, B, A logs A, B, A.
	/// </summary>
	private void LogEventSelectedCharacterOrRide(string nameOfCharacterOrRide)
	{
		if (!(lastSelectedLockedName == nameOfCharacterOrRide))
		{
			FabricEvents.LogPlayerHasSelectedLockedCharacterOrRide(nameOfCharacterOrRide);
			UREvents.TrackSelectedLockedCharacterOrRide(nameOfCharacterOrRide);
			lastSelectedLockedName = nameOfCharacterOrRide;
		}
	}

	/// <summary>
	/// Counts locked taps and opens the VIP popup on the first tap and every Nth one, N being
	/// subscription_popup_after_locked_taps; N of 0, no connectivity or an active subscription
	/// suppresses it. The counter is tested before it is incremented, so with N = 3 the counts 0, 3
	/// and 6 show it. willShowSubscriptionPopup keeps the preview through the OnDisable this popup
	/// causes.
	/// </summary>
	private void HandleSubscriptionPopup()
	{
		int @int = DataSheet.Settings.GetInt("subscription_popup_after_locked_taps");
		bool flag = Application.internetReachability != NetworkReachability.NotReachable && !PlayerData.HasVIPSubscription && @int != 0 && (PlayerData.SubscriptionTappingIntervalCounter % @int == 0 || PlayerData.SubscriptionTappingIntervalCounter == 0);
		PlayerData.SubscriptionTappingIntervalCounter++;
		if (flag)
		{
			willShowSubscriptionPopup = true;
			PopupUtil.Show("PopupVIPSubscription", true, null);
		}
	}

	/// <summary>
	/// Keeps character/ride pairings consistent in the preview. A character with a fixed ride
	/// previews that ride, and selects it if the character is owned; otherwise, if the previewed
	/// ride is tied to a character, the preview and saved ride fall back to the first ride in the
	/// data sheet. Rides mirror this with fixed characters and the first character.
	/// </summary>
	private void HandleFixedRidesOrCharactersForSelectable(DataSelectable selectable, bool isLocked)
	{
		bool hasFixedRide = false;
		bool hasFixedCharacter = false;
		bool isCharacter = selectable is DataCharacter;
		bool isRide = selectable is DataRide;
		bool viewedCharacterHasFixedRide = false;
		bool viewedRideHasFixedCharacter = false;
		if (isCharacter)
		{
			DataCharacter selectedCharacter = DataSheet.Characters.GetCharacterByIdentifier(selectable.identifier);
			if (selectedCharacter != null)
			{
				string fixedRide = selectedCharacter.fixedRide;
				hasFixedRide = !string.IsNullOrEmpty(fixedRide);
				DataRide viewedRide = DataSheet.Rides.GetRideByIdentifier(currentViewingRideSkinIdentifier);
				if (viewedRide != null)
				{
					viewedRideHasFixedCharacter = !string.IsNullOrEmpty(viewedRide.fixedCharacter);
				}
				if (hasFixedRide)
				{
					UpdatePreviewSkin(fixedRide, SelectionType.Ride);
					if (!isLocked)
					{
						PlayerData.RideSkinSelections.SelectSkin(fixedRide);
					}
				}
				else if (viewedRideHasFixedCharacter)
				{
					// The fallback ride is saved as the main ride whether or not the selected
					// character is locked.
					string firstRideIdentifier = DataSheet.Rides.First.identifier;
					UpdatePreviewSkin(firstRideIdentifier, SelectionType.Ride);
					PlayerData.RideSkinSelections.SelectSkin(firstRideIdentifier);
				}
			}
		}
		else if (isRide)
		{
			DataRide selectedRide = DataSheet.Rides.GetRideByIdentifier(selectable.identifier);
			if (selectedRide != null)
			{
				string fixedCharacter = selectedRide.fixedCharacter;
				hasFixedCharacter = !string.IsNullOrEmpty(fixedCharacter);
				DataCharacter viewedCharacter = DataSheet.Characters.GetCharacterByIdentifier(currentViewingCharacterSkinIdentifier);
				if (viewedCharacter != null)
				{
					viewedCharacterHasFixedRide = !string.IsNullOrEmpty(viewedCharacter.fixedRide);
				}
				if (hasFixedCharacter)
				{
					UpdatePreviewSkin(fixedCharacter, SelectionType.Character);
					if (!isLocked)
					{
						PlayerData.CharacterSkinSelections.SelectSkin(fixedCharacter);
					}
				}
				else if (viewedCharacterHasFixedRide)
				{
					string firstCharacterIdentifier = DataSheet.Characters.First.identifier;
					UpdatePreviewSkin(firstCharacterIdentifier, SelectionType.Character);
					PlayerData.CharacterSkinSelections.SelectSkin(firstCharacterIdentifier);
				}
			}
		}
	}

	/// <summary>
	/// Entry point from the table. Locked items that belong to a pack, and packs themselves, open
	/// the pack view instead of the preview. Otherwise it stores the data and unlock record, syncs
	/// fixed pairings, previews the skin, saves the selection when owned, refreshes, and closes any
	/// pack view with the panels played back in.
	/// </summary>
	public void DidSelect(DataSelectable selectable, bool hasClickedCell = false)
	{
		if (selectable == null)
		{
			return;
		}
		bool isCharacter = selectable is DataCharacter;
		bool isRide = selectable is DataRide;
		bool isPack = !isCharacter && !isRide;
		// A cellPackIndex of -1 marks an item outside any pack.
		bool belongsToPack = selectable.cellPackIndex != -1;
		PlayerSelectableUnlock unlockSelectable = GetUnlockSelectable(selectable.identifier);
		bool isLocked = unlockSelectable == null;
		bool openPackView = (belongsToPack || isPack) && isLocked;
		if (!isPack)
		{
			if (belongsToPack && isLocked)
			{
				DataIAPPack pack = DataSheet.IAPPacks.GetById(selectable.cellPackIndex);
				if (pack != null && pack.genderSpecificReward)
				{
					string genderSpecificRewardKey = DataSheet.IAPPacks.GetGenderSpecificRewardKey(pack.id);
					// For a locked item in a gender-specific pack, the pack view opens only when
					// the item's id is in that pack's gender reward key; otherwise the item is
					// previewed like any other locked item.
					openPackView = DataSheet.General.RewardIsInRewardKey(genderSpecificRewardKey, selectable.identifier);
				}
			}
		}
		if (isLocked && !isPack)
		{
			// Locked characters and rides are logged even when they go on to open the pack view.
			LogEventSelectedCharacterOrRide(selectable.name);
		}
		if (openPackView)
		{
			ShowPackView(selectable.cellPackIndex, selectable.identifier);
			return;
		}
		// In tutorial state 9, picking this particular ride moves the tutorial on to its next
		// step.
		if (TutorialManager.TutorialState == 9 && selectable.identifier == "RI_SwimmingTube_Skin02")
		{
			TutorialManager.Instance.HideStep("step_9");
			TutorialManager.Instance.ShowStep("step_10", 10);
		}
		// Set before HandleFixedRidesOrCharactersForSelectable and UpdateUserValues, which both
		// read the current item.
		currentVisualData = selectable;
		currentPlayerSelectableUnlock = unlockSelectable;
		HandleFixedRidesOrCharactersForSelectable(selectable, isLocked);
		UpdatePreviewSkin(selectable.identifier);
		if (!isLocked)
		{
			SaveSkinSelection();
		}
		UpdateUserValues();
		HidePackView(true);
	}

	/// <summary>
	/// Writes currentViewingSkinIdentifier as the main skin for the current tab when it differs,
	/// refreshes the table's selected icon every time, and saves player data only on a change; on
	/// the pack tab nothing is written or saved.
	/// </summary>
	private void SaveSkinSelection(bool updateSelectedIcon = true)
	{
		bool selectionChanged = false;
		switch (SelectionType)
		{
		case SelectionType.Character:
			selectionChanged = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier != currentViewingSkinIdentifier;
			if (selectionChanged)
			{
				PlayerData.CharacterSkinSelections.SelectSkin(currentViewingSkinIdentifier);
			}
			break;
		case SelectionType.Ride:
			selectionChanged = PlayerData.RideSkinSelections.mainSelectedSkin.identifier != currentViewingSkinIdentifier;
			if (selectionChanged)
			{
				PlayerData.RideSkinSelections.SelectSkin(currentViewingSkinIdentifier);
			}
			break;
		}
		tableView.UpdateSelectedIcon();
		if (selectionChanged)
		{
			GameController.Instance.SavePlayerData();
		}
	}

	/// <summary>
	/// Previews both saved main skins, character first, each with an explicit type so the current
	/// tab does not matter.
	/// </summary>
	private void ResetPreviewSkinToMainSelectedSkin()
	{
		string characterIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		string rideIdentifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		UpdatePreviewSkin(characterIdentifier, SelectionType.Character);
		UpdatePreviewSkin(rideIdentifier, SelectionType.Ride);
	}

	/// <summary>
	/// Skips when the id equals the last previewed id of either type, or when no ResourceLoader
	/// exists. Otherwise it unloads the resource named by the previous id under the new type's
	/// folder, loads the new one, and the callback applies it to MenuPlayer. Type None means the
	/// current tab; on the pack tab nothing loads but the id is still recorded.
	/// </summary>
	private void UpdatePreviewSkin(string identifier, SelectionType type = SelectionType.None)
	{
		if (currentViewingSkinIdentifier != null && currentViewingSkinIdentifier.Equals(identifier))
		{
			return;
		}
		if (ResourceLoader.Instance == null)
		{
			return;
		}
		SelectionType selectionType = type;
		if (type == SelectionType.None)
		{
			selectionType = SelectionType;
		}
		switch (selectionType)
		{
		case SelectionType.Character:
			ResourceLoader.Instance.UnloadAndLoad("Player/Characters/" + currentViewingSkinIdentifier, "Player/Characters/" + identifier, OnCharacterLoaded);
			currentViewingCharacterSkinIdentifier = identifier;
			break;
		case SelectionType.Ride:
			ResourceLoader.Instance.UnloadAndLoad("Player/Rides/" + currentViewingSkinIdentifier, "Player/Rides/" + identifier, OnRideLoaded);
			currentViewingRideSkinIdentifier = identifier;
			break;
		}
		currentViewingSkinIdentifier = identifier;
	}

	/// <summary>
	/// The as-cast gives null when the loaded asset is not a CharacterScriptable, and that null is
	/// passed on.
	/// </summary>
	private void OnCharacterLoaded(UnityEngine.Object charData)
	{
		Player menuPlayer = MenuPlayer;
		if (menuPlayer != null)
		{
			menuPlayer.InitializeCharacter(charData as CharacterScriptable);
		}
	}

	/// <summary>
	/// The as-cast gives null when the loaded asset is not a GameObject, and that null is passed on
	/// as the ride.
	/// </summary>
	private void OnRideLoaded(UnityEngine.Object ridePrefab)
	{
		Player menuPlayer = MenuPlayer;
		if (menuPlayer != null)
		{
			menuPlayer.Init(null, ridePrefab as GameObject);
		}
	}

	/// <summary>
	/// Offers a try-out of the level's recommended ride before starting, only when TutorialState is
	/// -1. A forced id from the settings replaces it when the interval N is not -1, no forced
	/// try-out was used today, a forced setting is a ride id, and the normal-race count is a
	/// non-zero multiple of N: with N = 5, 10 races force it and 7 do not. Accepting starts the
	/// try-out; declining starts the level.
	/// </summary>
	public void ShowTryOutRecommendedRide()
	{
		if (tryOutRecommandedRideOrCharacterPopup == null)
		{
			return;
		}
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}
		string text = GameController.DataSheet.Levels.GetRecommendedRideById(PlayerData.selectedLevelIndex);
		int int2 = DataSheet.Settings.GetInt("show_forced_recommended_ride_or_character_after_levels");
		bool showForcedRecommendedRide = false;
		if (int2 != -1 && !PlayerData.HasUsedForcedTryoutToday)
		{
			string text2 = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");
			string text3 = DataSheet.Settings.Get("forced_recommended_ride_or_character_female");
			bool flag = IdentifierUtil.IsRideId(text2) || IdentifierUtil.IsRideId(text3);
			int numberOfTimesStartedNormalRace = PlayerData.NumberOfTimesStartedNormalRace;
			if (flag && numberOfTimesStartedNormalRace != 0)
			{
				showForcedRecommendedRide = numberOfTimesStartedNormalRace % int2 == 0;
			}
		}
		if (showForcedRecommendedRide)
		{
			string identifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
			DataCharacter characterByIdentifier = GameController.DataSheet.Characters.GetCharacterByIdentifier(identifier);
			// Chooses the male or female forced id by the sex of the saved main character.
			if (characterByIdentifier.sex == Sex.Male)
			{
				text = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");
			}
			else
			{
				text = DataSheet.Settings.Get("forced_recommended_ride_or_character_female");
			}
		}
		if (!string.IsNullOrEmpty(text))
		{
			tryOutRecommandedRideOrCharacterPopup.ShowRide(text, showForcedRecommendedRide, delegate
			{
				if (showForcedRecommendedRide)
				{
					PlayerData.HasUsedForcedTryoutToday = true;
				}
				// Kept on the instance because OnStartTryoutRecommendedRide takes no arguments.
				tryOutRecommendedRideIdentifier = text;
				OnStartTryoutRecommendedRide();
			}, delegate
			{
				tryOutRecommandedRideOrCharacterPopup.Hide();
				selectionStartController.OnStartLevelButtonClicked(false, true, true);
			});
		}
	}

	/// <summary>
	/// Only a granted try-out selects the ride, logs it, saves and starts the level; otherwise
	/// nothing happens.
	/// </summary>
	private void OnStartTryoutRecommendedRide()
	{
		string identifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		string recommendedRideById = tryOutRecommendedRideIdentifier;
		bool flag = PlayerData.TryOuts.TryOutIdentifier(identifier, recommendedRideById);
		if (flag)
		{
			DataRide rideByIdentifier = DataSheet.Rides.GetRideByIdentifier(recommendedRideById);
			PlayerData.RideSkinSelections.SelectSkin(rideByIdentifier.identifier);
			UREvents.TrackTryoutRide(rideByIdentifier.name, "Recommended Popup");
			FabricEvents.LogTryoutRide(rideByIdentifier.name);
			GameController.Instance.SavePlayerData();
			selectionStartController.OnStartLevelButtonClicked(false, true, true);
		}
	}

	/// <summary>
	/// Same flow as the ride version, but the base recommendation follows the main character's sex
	/// when that character exists, and forcing needs a character id in the settings.
	/// </summary>
	public void ShowTryOutRecommendedCharacter()
	{
		if (tryOutRecommandedRideOrCharacterPopup == null)
		{
			return;
		}
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}
		string text = GameController.DataSheet.Levels.GetRecommendedCharacterById(PlayerData.selectedLevelIndex);
		string selectedCharacterIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		DataCharacter characterByIdentifier = GameController.DataSheet.Characters.GetCharacterByIdentifier(selectedCharacterIdentifier);
		if (characterByIdentifier != null)
		{
			if (characterByIdentifier.sex == Sex.Male)
			{
				text = GameController.DataSheet.Levels.GetRecommendedMaleCharacterById((int)PlayerData.selectedLevelIndex);
			}
			else
			{
				text = GameController.DataSheet.Levels.GetRecommendedFemaleCharacterById((int)PlayerData.selectedLevelIndex);
			}
		}
		int int2 = DataSheet.Settings.GetInt("show_forced_recommended_ride_or_character_after_levels");
		bool showForcedRecommendedCharacter = false;
		if (int2 != -1 && !PlayerData.HasUsedForcedTryoutToday)
		{
			string text2 = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");
			string text3 = DataSheet.Settings.Get("forced_recommended_ride_or_character_female");
			bool flag = IdentifierUtil.IsCharacterId(text2) || IdentifierUtil.IsCharacterId(text3);
			int numberOfTimesStartedNormalRace = PlayerData.NumberOfTimesStartedNormalRace;
			if (flag && numberOfTimesStartedNormalRace != 0)
			{
				showForcedRecommendedCharacter = numberOfTimesStartedNormalRace % int2 == 0;
			}
		}
		if (showForcedRecommendedCharacter)
		{
			if (characterByIdentifier.sex == Sex.Male)
			{
				text = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");
			}
			else
			{
				text = DataSheet.Settings.Get("forced_recommended_ride_or_character_female");
			}
		}
		if (!string.IsNullOrEmpty(text))
		{
			tryOutRecommandedRideOrCharacterPopup.ShowCharacter(text, showForcedRecommendedCharacter, delegate
			{
				if (showForcedRecommendedCharacter)
				{
					PlayerData.HasUsedForcedTryoutToday = true;
				}
				OnStartTryoutRecommendedCharacter(selectedCharacterIdentifier, text);
			}, delegate
			{
				tryOutRecommandedRideOrCharacterPopup.Hide();
				selectionStartController.OnStartLevelButtonClicked(false, true, true);
			});
		}
	}

	/// <summary>
	/// Both ids were captured when the popup opened, so later changes to the main selection do not
	/// change which character is swapped.
	/// </summary>
	private void OnStartTryoutRecommendedCharacter(string selectedCharacterIdentifier, string recommendedCharacterIdentifier)
	{
		bool flag = PlayerData.TryOuts.TryOutIdentifier(selectedCharacterIdentifier, recommendedCharacterIdentifier);
		if (flag)
		{
			DataCharacter characterByIdentifier = DataSheet.Characters.GetCharacterByIdentifier(recommendedCharacterIdentifier);
			PlayerData.CharacterSkinSelections.SelectSkin(characterByIdentifier.identifier);
			UREvents.TrackTryoutCharacter(characterByIdentifier.name, "Recommended Popup");
			FabricEvents.LogTryoutCharacter(characterByIdentifier.name);
			GameController.Instance.SavePlayerData();
			selectionStartController.OnStartLevelButtonClicked(false, true, true);
		}
	}

	/// <summary>
	/// Skipped while TutorialState is not -1; every callback of the boost view ends in
	/// OnHasSelectedNoThanks.
	/// </summary>
	public void ShowRecommendedBoostView()
	{
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}
		if (recommendedBoostView != null)
		{
			recommendedBoostView.Show(onlyUseRideAsRecommendedStat, OnHasBoughtRecommendedStats, OnShowBuyDiamondPopup, OnHasSelectedNoThanks);
		}
	}

	private void OnHasBoughtRecommendedStats()
	{
		OnHasSelectedNoThanks(true);
	}

	/// <summary>
	/// Closes the recommended boost view; with onlyUseRideAsRecommendedStat set the level starts
	/// only when canStartGame is true, otherwise it always starts. A purchase passes true.
	/// </summary>
	private void OnHasSelectedNoThanks(bool canStartGame)
	{
		HideRecommendedBoostView();
		if (onlyUseRideAsRecommendedStat)
		{
			if (canStartGame)
			{
				selectionStartController.OnStartLevelButtonClicked(false, true, true);
			}
		}
		else
		{
			selectionStartController.OnStartLevelButtonClicked(false, true, true);
		}
	}

	/// <summary>
	/// Plays the table out and pushes the pack preview screen; a missing pack only logs an error.
	/// </summary>
	private void OnClickedPackPreviewButton(DataIAPPack pack, string selectedIdentifier, string location)
	{
		if (pack == null)
		{
			Debug.LogError("No pack was found for the identifier " + selectedIdentifier);
			return;
		}
		tableView.PlayOutEffect();
		if (packPreviewView != null)
		{
			packPreviewView.SetData(pack, location, selectedIdentifier);
			base.NavigationController.PushViewController(packPreviewView);
		}
	}

	/// <summary>
	/// Blocked in tutorial states 11 and 12. On first show both side panels play out and
	/// iapPackViewShowing is set so HidePackView can bring them back. Packs with an animated
	/// preview, and missing packs, get a preview button; others get a purchase button whose
	/// completion reruns SwitchSelectionView. The location string names the current tab.
	/// </summary>
	public void ShowPackView(int cellPackIndex, string selectedIdentifier)
	{
		if (TutorialManager.TutorialState == 12 || TutorialManager.TutorialState == 11)
		{
			return;
		}
		if (!iapPackView.IsShowing)
		{
			if (isShowingPanelLeft)
			{
				for (int i = 0; i < panelLeftOutEffectGroups.Count; i++)
				{
					// Out tweens are reset before playing so a repeated out effect runs from its
					// start.
					panelLeftOutEffectGroups[i].ResetTweensManual();
				}
				for (int j = 0; j < panelLeftOutEffectGroups.Count; j++)
				{
					panelLeftOutEffectGroups[j].Play();
				}
				isShowingPanelLeft = false;
			}
			if (isShowingPanelRight)
			{
				for (int k = 0; k < panelRightOutEffectGroups.Count; k++)
				{
					panelRightOutEffectGroups[k].ResetTweensManual();
				}
				for (int l = 0; l < panelRightOutEffectGroups.Count; l++)
				{
					panelRightOutEffectGroups[l].Play();
				}
				isShowingPanelRight = false;
			}
			iapPackViewShowing = true;
		}
		DataIAPPack pack = DataSheet.IAPPacks.GetById(cellPackIndex);
		bool showAnimatedPreview = true;
		if (pack != null)
		{
			showAnimatedPreview = pack.showAnimatedPreview;
		}
		// Pack highlight stays off while the pack view is open; HidePackView turns it back on.
		PackHighlightEffect.SetHighlightEffect(false);
		string location = string.Empty;
		if (SelectionType == SelectionType.Character)
		{
			location = "Character Selection";
		}
		else if (SelectionType == SelectionType.Ride)
		{
			location = "Ride Selection";
		}
		else if (SelectionType == SelectionType.IAPPack)
		{
			location = "Pack Selection";
		}
		if (showAnimatedPreview)
		{
			iapPackView.ShowPreviewButton(cellPackIndex, location, selectedIdentifier, delegate
			{
				OnClickedPackPreviewButton(pack, selectedIdentifier, location);
			}, OnPackViewCloseRequest);
		}
		else
		{
			iapPackView.ShowPurchaseButton(cellPackIndex, location, selectedIdentifier, SwitchSelectionView);
		}
	}

	private void OnPackViewCloseRequest()
	{
		HidePackView(true);
	}

	/// <summary>
	/// Always hides the pack view and restores the highlight; the side panels are reset only when
	/// ShowPackView moved them, and are either played back in (panelsIn) or left out.
	/// </summary>
	public void HidePackView(bool panelsIn)
	{
		if (iapPackViewShowing)
		{
			ResetLeftRightPanels(panelsIn);
			iapPackViewShowing = false;
		}
		PackHighlightEffect.SetHighlightEffect();
		iapPackView.Hide();
	}

	/// <summary>
	/// Resets the in tweens of both panels, then either plays in the panels that should show or
	/// plays out any panel still marked as showing, all within one frame, unlike
	/// PlayPanelsOutAndIn.
	/// </summary>
	private void ResetLeftRightPanels(bool showPanels)
	{
		for (int i = 0; i < panelLeftInEffectGroups.Count; i++)
		{
			panelLeftInEffectGroups[i].ResetTweensManual();
		}
		for (int j = 0; j < panelRightInEffectGroups.Count; j++)
		{
			panelRightInEffectGroups[j].ResetTweensManual();
		}
		if (showPanels)
		{
			if (shouldShowPanelLeft)
			{
				for (int k = 0; k < panelLeftInEffectGroups.Count; k++)
				{
					panelLeftInEffectGroups[k].Play();
				}
				isShowingPanelLeft = true;
			}
			if (ShouldShowPanelRight)
			{
				for (int l = 0; l < panelRightInEffectGroups.Count; l++)
				{
					panelRightInEffectGroups[l].Play();
				}
				isShowingPanelRight = true;
			}
			return;
		}
		if (isShowingPanelLeft)
		{
			for (int m = 0; m < panelLeftOutEffectGroups.Count; m++)
			{
				panelLeftOutEffectGroups[m].ResetTweensManual();
			}
			for (int n = 0; n < panelLeftOutEffectGroups.Count; n++)
			{
				panelLeftOutEffectGroups[n].Play();
			}
			isShowingPanelLeft = false;
		}
		if (!isShowingPanelRight)
		{
			return;
		}
		for (int num = 0; num < panelRightOutEffectGroups.Count; num++)
		{
			panelRightOutEffectGroups[num].ResetTweensManual();
		}
		for (int num2 = 0; num2 < panelRightOutEffectGroups.Count; num2++)
		{
			panelRightOutEffectGroups[num2].Play();
		}
		isShowingPanelRight = false;
	}

	/// <summary>
	/// The close handler is added before each show and removed in HideBoostView, so each show needs
	/// a matching hide or the handler is added again.
	/// </summary>
	public void PurchaseStatWithAd(int statNumber)
	{
		if (TutorialManager.TutorialState == 11)
		{
			TutorialManager.Instance.HideStep("step_11");
		}
		PackHighlightEffect.SetHighlightEffect(false);
		selectionBoostView.OnBoostViewCloseRequest += OnBoostViewCloseRequest;
		selectionBoostView.ShowAdAndUpgradeStat(currentVisualData, currentPlayerSelectableUnlock, statNumber, OnStatUpgradedWithVideo);
	}

	/// <summary>
	/// Same setup as PurchaseStatWithAd, but opens the boost view for paid upgrades; a gold
	/// shortage opens the gold popup.
	/// </summary>
	public void ShowBoostView(int statNumber)
	{
		if (TutorialManager.TutorialState == 11)
		{
			TutorialManager.Instance.HideStep("step_11");
		}
		PackHighlightEffect.SetHighlightEffect(false);
		selectionBoostView.OnBoostViewCloseRequest += OnBoostViewCloseRequest;
		selectionBoostView.Show(currentVisualData, currentPlayerSelectableUnlock, statNumber, IsVideoAvailable, OnStatUpgraded, OnShowBuyGoldPopup);
	}

	/// <summary>
	/// The watched video is used up, so availability is cleared and requested again before the
	/// refresh.
	/// </summary>
	private void OnStatUpgradedWithVideo()
	{
		IsVideoAvailable = false;
		if (!PlayerData.purchasedAnyIAP)
		{
			SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
		}
		UpdateUserValues(true);
		CheckStatUpgradeAchievement();
	}

	private void OnStatUpgraded()
	{
		UpdateUserValues(true);
		CheckStatUpgradeAchievement();
	}

	private void OnBoostViewCloseRequest()
	{
		HideBoostView();
	}

	public void HideBoostView()
	{
		PackHighlightEffect.SetHighlightEffect();
		selectionBoostView.Hide();
		selectionBoostView.OnBoostViewCloseRequest -= OnBoostViewCloseRequest;
	}

	public void HideRecommendedBoostView()
	{
		PackHighlightEffect.SetHighlightEffect();
		if (recommendedBoostView != null)
		{
			recommendedBoostView.Hide();
		}
	}

	/// <summary>
	/// Called after every refresh and upgrade, so reaching the cap by any path completes the
	/// achievement.
	/// </summary>
	private void CheckStatUpgradeAchievement()
	{
		if (!PlayerOwnsSelectable)
		{
			return;
		}
		int statLevelSum = GetStatOneLevel() + GetStatTwoLevel() + GetStatThreeLevel();
		// Completes an achievement only when all three stat levels are at MaximumUpgradeLevel on
		// an owned item.
		if (statLevelSum != MaximumUpgradeLevel * 3)
		{
			return;
		}
		if (SelectionType == SelectionType.Ride)
		{
			AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_PimpedMyRide, 100.0);
		}
		if (SelectionType == SelectionType.Character)
		{
			AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_BetterThanEver, 100.0);
		}
	}

	/// <summary>
	/// Pushes the store with a preset tab index, only when not mid-transition; clearing
	/// ignoreButtonsTryOut lets Back work after returning. The gold and diamond variants below
	/// differ only in the index.
	/// </summary>
	public void OnGoToStoreTickets()
	{
		if (!(base.NavigationController == null) && !base.NavigationController.IsInTransition && !(storeViewController == null))
		{
			ignoreButtonsTryOut = false;
			storeViewController.SetAutoNavigateTo(2);
			base.NavigationController.PushViewController(storeViewController);
		}
	}

	private void OnGoToStoreGold()
	{
		if (!(base.NavigationController == null) && !base.NavigationController.IsInTransition && !(storeViewController == null))
		{
			ignoreButtonsTryOut = false;
			storeViewController.SetAutoNavigateTo(1);
			base.NavigationController.PushViewController(storeViewController);
		}
	}

	/// <summary>
	/// The gold popup can hand over to the diamond popup, passing the diamond cost.
	/// </summary>
	private void OnShowBuyGoldPopup(int goldItemCost)
	{
		instantBuyCurrencyPopupView.ShowBuyGoldPopup(goldItemCost, OnShowBuyDiamondPopup);
	}

	/// <summary>
	/// Shows the limited diamond offer instead of the plain diamond popup when its store item
	/// exists, the needed diamonds are below the item's value and the limited_offer_diamonds
	/// cooldown is active: needing 50 diamonds with a 100-diamond offer on cooldown shows the
	/// offer.
	/// </summary>
	private void OnShowBuyDiamondPopup(int diamondItemCost)
	{
		string storeIAPByLimitedOffeyKey = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");
		DataStoreItem storeItemByIAP = DataSheet.StoreItems.GetStoreItemByIAP(storeIAPByLimitedOffeyKey);
		bool flag = storeIAPPopupView != null && storeItemByIAP != null && diamondItemCost < storeItemByIAP.value && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds");
		if (flag)
		{
			storeIAPPopupView.ShowPurchaseButton(storeIAPByLimitedOffeyKey);
		}
		else
		{
			instantBuyCurrencyPopupView.ShowBuyDiamondsPopup(diamondItemCost);
		}
	}

	private void OnGoToStoreDiamonds()
	{
		if (!(base.NavigationController == null) && !base.NavigationController.IsInTransition && !(storeViewController == null))
		{
			ignoreButtonsTryOut = false;
			storeViewController.SetAutoNavigateTo(0);
			base.NavigationController.PushViewController(storeViewController);
		}
	}

	/// <summary>
	/// On success grants the selection-screen video reward labelled by tab; ads are requested again
	/// for non-buyers either way, then video is marked unavailable and the view refreshed.
	/// </summary>
	private void OnWatchedVideoAd(bool success)
	{
		if (success)
		{
			bool flag = true;
			if (flag)
			{
				if (SelectionType == SelectionType.Character)
				{
					SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Video, "Character Selection", "ad_watchToEarn_Selection", string.Empty);
				}
				else if (SelectionType == SelectionType.Ride)
				{
					SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Video, "Ride Selection", "ad_watchToEarn_Selection", string.Empty);
				}
				else
				{
					SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Video, "Pack Selection", "ad_watchToEarn_Selection", string.Empty);
				}
				if (!PlayerData.purchasedAnyIAP)
				{
					SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
				}
			}
			else
			{
				Debug.LogWarning("Player watched ad, but the time indicates that player shouldn't have been able to watch the ad. NOT awarding...");
			}
		}
		else if (!PlayerData.purchasedAnyIAP)
		{
			SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
		}
		IsVideoAvailable = false;
		UpdateUserValues();
	}

	/// <summary>
	/// Starts a real-money purchase of the viewed item. UnityIAP.IsPurchasing blocks a second
	/// purchase and Back until the callback clears it. The id is captured so the reward goes to the
	/// tapped item even if the view changes meanwhile; without payments the callback runs at once
	/// with the failure reason.
	/// </summary>
	public void OnIAPPurchaseButtonClick()
	{
		if (UnityIAP.IsPurchasing)
		{
			Debug.LogError("Already purchasing!");
			return;
		}
		// A null IAP id reinitializes purchasing and shows the no-internet error without setting
		// IsPurchasing.
		if (currentVisualData.iap == null)
		{
			UnityIAP.Instance.ReInitialize();
			PopupUtil.Show("error_nointernet");
			return;
		}
		UnityIAP.IsPurchasing = true;
		string currentId = currentVisualData.identifier;
		if (UnityIAP.CanMakePayments)
		{
			objectPurchasingOverlay.SetActive(true);
			UnityIAP.Purchase(currentVisualData.iap, delegate(string msg)
			{
				OnIAPPurchaseCallback(msg, currentId);
			});
		}
		else
		{
			OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString(), currentId);
		}
	}

	/// <summary>
	/// A message that parses as an integer counts as success: the item is rewarded, becomes the
	/// viewed and main skin, and the screen is rebuilt. Any other text goes to the error popup. The
	/// overlay and the purchasing flag are cleared in both cases.
	/// </summary>
	private void OnIAPPurchaseCallback(string msg, string identifier)
	{
		objectPurchasingOverlay.SetActive(false);
		UnityIAP.IsPurchasing = false;
		int result = 0;
		if (int.TryParse(msg, out result))
		{
			DataReward otherPrizes = new DataReward
			{
				otherPrizes = identifier
			};
			SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.IAP, otherPrizes, "Ride Selection");
			currentVisualData = GetDataSelectable(identifier);
			// Set directly rather than through UpdatePreviewSkin so SaveSkinSelection stores the
			// purchased item.
			currentViewingSkinIdentifier = currentVisualData.identifier;
			SaveSkinSelection();
			SwitchSelectionView();
		}
		else
		{
			Debug.LogError("OnPurchaseCallback: " + msg);
			UnityIAP.ShowErrorPopupForMessage(msg);
		}
	}

	/// <summary>
	/// Every write, even of the same value, pushes availability to the try-out button, recommended
	/// popup, stat blocks, watch-video button, boost view and start button.
	/// </summary>
	public bool IsVideoAvailable
	{
		get
		{
			return isVideoAvailable;
		}
		set
		{
			isVideoAvailable = value;
			UpdateTryOutButton();
			if (tryOutRecommandedRideOrCharacterPopup != null)
			{
				tryOutRecommandedRideOrCharacterPopup.UpdateAdAvailability(value);
			}
			if (recommendedStatBlocksController != null)
			{
				recommendedStatBlocksController.UpdateAdAvailability(GetStatOneLevel(), GetStatTwoLevel(), GetStatThreeLevel(), currentPlayerSelectableUnlock != null, IsVideoAvailable);
			}
			if (objectWatchVideoForReward != null)
			{
				// The watch-video button needs an ad, a closed pack preview and the settings flag;
				// its label shows the diamond amount of the advertisement_watchvideo_selection
				// reward.
				bool showWatchVideoButton = isVideoAvailable && !packPreviewView.IsShowing && DataSheet.Settings.GetBool("show_watch_ad_for_free_diamonds_button_mainmenu_and_shop");
				if (objectWatchVideoForReward.activeSelf != showWatchVideoButton)
				{
					objectWatchVideoForReward.SetActive(showWatchVideoButton);
				}
				if (textWatchVideoForReward != null && objectWatchVideoForReward.activeSelf)
				{
					DataGeneral watchVideoData = DataSheet.General.GetById("advertisement_watchvideo_selection");
					if (watchVideoData != null)
					{
						textWatchVideoForReward.text = watchVideoData.rewardData.diamondAmount.ToString();
					}
				}
			}
			if (selectionBoostView != null)
			{
				selectionBoostView.UpdateAdAvailable(IsVideoAvailable);
			}
			if (selectionStartController != null)
			{
				selectionStartController.UpdateStartButton(IsVideoAvailable);
			}
		}
	}

	/// <summary>
	/// When the app regains focus with no ad known, no IAP bought and no pack view open,
	/// availability is requested again after a delay.
	/// </summary>
	private void OnApplicationFocus(bool isFocused)
	{
		if (!IsVideoAvailable && !PlayerData.purchasedAnyIAP && !packPreviewView.IsShowing && !iapPackView.IsShowing && isFocused)
		{
			StartCoroutine(ReFocusAdAvailable());
		}
	}

	/// <summary>
	/// Pack views are checked again after the 0.5 s real-time wait, since one may have opened
	/// meanwhile.
	/// </summary>
	private IEnumerator ReFocusAdAvailable()
	{
		if (!PlayerData.purchasedAnyIAP)
		{
			yield return CoroutineUtil.WaitForSecondsRealtime(0.5f);
			if (!packPreviewView.IsShowing && !iapPackView.IsShowing)
			{
				SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
			}
		}
	}

	private void RequestAvailableResponse(bool available)
	{
		IsVideoAvailable = available;
	}

	/// <summary>
	/// Opens the try-out offer popup while any try-out id is recorded and this view is top of the
	/// navigation stack; returns whether it opened.
	/// </summary>
	private bool CheckTryOutBuy()
	{
		if (base.NavigationController == null || base.NavigationController.TopViewController != this)
		{
			return false;
		}
		string text = PlayerData.TryOuts.LatestTryingOutIdentifier;
		if (!string.IsNullOrEmpty(text) && tryOutOfferPopup != null)
		{
			tryOutOfferPopup.Show(OnTryoutPurchaseSuccess, OnShowBuyDiamondPopup);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps ignoreButtonsTryOut equal to the popup's IsShowing every frame.
	/// </summary>
	private void Update()
	{
		if (!(tryOutOfferPopup == null))
		{
			if (ignoreButtonsTryOut && !tryOutOfferPopup.IsShowing)
			{
				ignoreButtonsTryOut = false;
			}
			if (!ignoreButtonsTryOut && tryOutOfferPopup.IsShowing)
			{
				ignoreButtonsTryOut = true;
			}
		}
	}

	/// <summary>
	/// After buying the tried-out item, rebuilds the screen and re-clicks the main ride in the
	/// table.
	/// </summary>
	private void OnTryoutPurchaseSuccess()
	{
		DataRide rideByIdentifier = DataSheet.Rides.GetRideByIdentifier(PlayerData.RideSkinSelections.mainSelectedSkin.identifier);
		SwitchSelectionView();
		tableView.OnCellClicked(rideByIdentifier);
	}

	/// <summary>
	/// Hardware or external back is ignored during a purchase.
	/// </summary>
	private void OnExternalBackButtonClick()
	{
		if (!UnityIAP.IsPurchasing)
		{
			Back();
		}
	}

	/// <summary>
	/// Closes the topmost overlay in this order: recommended popup, currency popup, boost view,
	/// recommended boost, try-out offer. Only when none is open and the try-out popup is not
	/// pending does it leave the screen, and never during a purchase, a navigation transition, or a
	/// tutorial state other than -1 or 13.
	/// </summary>
	public override void Back()
	{
		if (UnityIAP.IsPurchasing || (TutorialManager.TutorialState != -1 && TutorialManager.TutorialState != 13))
		{
			return;
		}
		if (tryOutRecommandedRideOrCharacterPopup != null && tryOutRecommandedRideOrCharacterPopup.IsShowing)
		{
			tryOutRecommandedRideOrCharacterPopup.Hide();
		}
		else if (instantBuyCurrencyPopupView.IsShowing)
		{
			instantBuyCurrencyPopupView.Hide();
		}
		else if (selectionBoostView.IsShowing)
		{
			HideBoostView();
		}
		else if (recommendedBoostView != null && recommendedBoostView.IsShowing)
		{
			HideRecommendedBoostView();
		}
		else if (tryOutOfferPopup.IsShowing)
		{
			tryOutOfferPopup.Hide();
			ignoreButtonsTryOut = false;
		}
		else if (!ignoreButtonsTryOut && !(base.NavigationController == null) && !base.NavigationController.IsInTransition)
		{
			// Tutorial state 13 unlocks the table scrolling that SwitchSelectionView locked.
			if (TutorialManager.TutorialState == 13)
			{
				tableView.SetScrolling(true);
			}
			TutorialManager.Instance.HideStep("step_13");
			base.Back();
		}
	}

	/// <summary>
	/// Plays a rewarded video for diamonds only when one is known to be available.
	/// </summary>
	public void OnWatchVideoForRewardButtonClick()
	{
		if (isVideoAvailable)
		{
			FabricEvents.LogShowVideoAdEvent("Diamonds Button ( Selection Screen )");
			UREvents.TrackShowVideoAdEvent("Diamonds Button ( Selection Screen )");
			SpilAds.Show(enumAdType.RewardVideo, OnWatchedVideoAd);
		}
	}

	/// <summary>
	/// buyMethod is video, videowatched, gold or diamonds. video plays an ad and re-enters with
	/// videowatched on success, which unlocks the item outright. gold and diamonds first check the
	/// balance and open the matching top-up popup when short; any other string skips the checks and
	/// buys with false as the gold flag.
	/// </summary>
	public void OnPurchaseSkinButtonClick(string buyMethod)
	{
		if (buyMethod == "video")
		{
			if (IsVideoAvailable)
			{
				if (SelectionType == SelectionType.Character)
				{
					FabricEvents.LogShowVideoAdEvent("Character Selection");
					UREvents.TrackShowVideoAdEvent("Character Selection");
				}
				else if (SelectionType == SelectionType.Ride)
				{
					FabricEvents.LogShowVideoAdEvent("Ride Selection");
					UREvents.TrackShowVideoAdEvent("Ride Selection");
				}
				SpilAds.Show(enumAdType.RewardVideo, delegate(bool watched)
				{
					if (watched)
					{
						OnPurchaseSkinButtonClick("videowatched");
					}
				});
			}
			return;
		}
		bool flag = buyMethod == "gold";
		if (flag)
		{
			if (!PlayerData.Currencies.HasEnoughGoldForValue(currentVisualData.goldCost))
			{
				OnShowBuyGoldPopup(currentVisualData.goldCost);
				return;
			}
		}
		else if (buyMethod == "diamonds" && !PlayerData.Currencies.HasEnoughDiamondsForValue(currentVisualData.diamondCost))
		{
			OnShowBuyDiamondPopup((int)currentVisualData.diamondCost);
			return;
		}
		bool flag2 = false;
		if (buyMethod == "videowatched")
		{
			if (SelectionType == SelectionType.Character)
			{
				flag2 = PlayerData.CharacterUnlocks.UnlockCharacter(currentViewingSkinIdentifier, SpilWalletUtil.Reason_ItemBought, "Character Selection");
			}
			else if (SelectionType == SelectionType.Ride)
			{
				flag2 = PlayerData.RideUnlocks.UnlockRide(currentViewingSkinIdentifier, SpilWalletUtil.Reason_ItemBought, "Ride Selection");
			}
			// Queued wallet changes are sent on success and discarded on failure.
			if (flag2)
			{
				SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_ItemBought);
			}
			else
			{
				SpilWalletUtil.ResetWalletQueue(SpilWalletUtil.Reason_ItemBought);
			}
		}
		else if (SelectionType == SelectionType.Character)
		{
			flag2 = PlayerData.CharacterUnlocks.PurchaseCharacter(currentViewingSkinIdentifier, flag, SpilWalletUtil.Reason_ItemBought, "Character Selection");
		}
		else if (SelectionType == SelectionType.Ride)
		{
			flag2 = PlayerData.RideUnlocks.PurchaseRide(currentViewingSkinIdentifier, flag, SpilWalletUtil.Reason_ItemBought, "Ride Selection");
		}
		// On success the tab's first-purchase achievement is completed, the item becomes the main
		// skin and the view data is reloaded so the owned layout appears.
		if (!flag2)
		{
			return;
		}
		if (SelectionType == SelectionType.Character)
		{
			AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_BFF, 100.0);
		}
		if (SelectionType == SelectionType.Ride)
		{
			AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_FirstRide, 100.0);
		}
		SaveSkinSelection();
		currentVisualData = GetDataSelectable(currentViewingSkinIdentifier);
		currentPlayerSelectableUnlock = GetUnlockSelectable(currentVisualData.identifier);
		UpdateUserValues();
		GameController.Instance.SavePlayerData();
	}

	/// <summary>
	/// For owned items: stores the viewed skin as main, refreshes and saves.
	/// </summary>
	public void OnSelectSkinButtonClick()
	{
		SaveSkinSelection();
		UpdateUserValues();
		GameController.Instance.SavePlayerData();
	}

	/// <summary>
	/// Refreshes the table's selected icon when the popup closes.
	/// </summary>
	public void OnVIPButtonClick()
	{
		PopupUtil.Show("PopupVIPSubscription", true, tableView.UpdateSelectedIcon);
	}

	/// <summary>
	/// Works in two stages: without didWatchVideo it plays an ad and calls itself with true on
	/// success, while a failed ad marks video unavailable and requests again for non-buyers. With
	/// true it swaps the main skin for the viewed one through TryOuts, refreshes, saves and starts
	/// a level. Items already tried out do nothing.
	/// </summary>
	public void OnTryOutButtonClick(bool didWatchVideo = false)
	{
		if (!PlayerData.TryOuts.DidTryOutId(currentViewingSkinIdentifier))
		{
			if (!didWatchVideo)
			{
				if (IsVideoAvailable)
				{
					FabricEvents.LogShowVideoAdEvent("Try-out Button ( Selection Screen )");
					UREvents.TrackShowVideoAdEvent("Try-out Button ( Selection Screen )");
					SpilAds.Show(enumAdType.RewardVideo, delegate(bool succes)
					{
						if (succes)
						{
							OnTryOutButtonClick(true);
						}
						else if (!PlayerData.purchasedAnyIAP)
						{
							IsVideoAvailable = false;
							UpdateUserValues();
							SpilAds.RequestAvailable(enumAdType.RewardVideo, RequestAvailableResponse);
						}
					});
				}
				return;
			}
			string selectedSkinIdentifier = null;
			switch (SelectionType)
			{
			case SelectionType.Character:
				selectedSkinIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
				break;
			case SelectionType.Ride:
				selectedSkinIdentifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
				break;
			}
			bool flag = PlayerData.TryOuts.TryOutIdentifier(selectedSkinIdentifier, currentViewingSkinIdentifier);
			if (flag)
			{
				SaveSkinSelection();
				currentVisualData = GetDataSelectable(currentViewingSkinIdentifier);
				currentPlayerSelectableUnlock = GetUnlockSelectable(currentVisualData.identifier);
				UpdateUserValues();
				GameController.Instance.SavePlayerData();
				// With selectedLevelIndex 0 the last unlocked level, at least 1, is chosen along
				// with its world, so the level start has a target.
				if (PlayerData.selectedLevelIndex == 0)
				{
					int num = PlayerData.LevelScores.GetLastUnlockedLevelBasedOnPlayerLevelAndScores();
					if (num < 1)
					{
						num = 1;
					}
					PlayerData.selectedLevelIndex = num;
					PlayerData.selectedWorldIndex = DataSheet.Levels.GetWorldIndexForLevelIndex(PlayerData.selectedLevelIndex);
				}
				string name = "UNKOWN";
				string text = "CharacterRide Right Panel";
				if (SelectionType == SelectionType.Character)
				{
					DataCharacter characterByIdentifier = DataSheet.Characters.GetCharacterByIdentifier(currentViewingSkinIdentifier);
					if (characterByIdentifier != null)
					{
						name = characterByIdentifier.name;
					}
					FabricEvents.LogTryoutCharacter(name);
					UREvents.TrackTryoutCharacter(name, text);
				}
				else if (SelectionType == SelectionType.Ride)
				{
					DataRide rideByIdentifier = DataSheet.Rides.GetRideByIdentifier(currentViewingSkinIdentifier);
					if (rideByIdentifier != null)
					{
						name = rideByIdentifier.name;
					}
					FabricEvents.LogTryoutRide(name);
					UREvents.TrackTryoutRide(name, text);
				}
				selectionStartController.OnStartLevelButtonClicked(false, true, true);
			}
		}
	}

	/// <summary>
	/// Inspector group of one buy-button container and its price labels; UpdateCosts writes both
	/// costs as plain integers and skips missing labels.
	/// </summary>
	[Serializable]
	private class ButtonContainer
	{
		public GameObject objectContainer;

		public Text textButtonDiamonds;

		public Text textButtonGold;

		public void UpdateCosts(int diamondCost, int goldCost)
		{
			if (textButtonDiamonds != null)
			{
				textButtonDiamonds.text = diamondCost.ToString();
			}
			if (textButtonGold != null)
			{
				textButtonGold.text = goldCost.ToString();
			}
		}
	}
}
