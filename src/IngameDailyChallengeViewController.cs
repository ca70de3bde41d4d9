/*
 * Runs the in-game daily challenge screen, which works either as the start screen before a run or
 * as the results screen after it, depending on the flag passed to SetIsResultsScreen.
 * ViewWillAppear reads the league's ante setting and the current players, then fills in names,
 * avatars, icons, antes and distances. On the results screen it also compares rounded distances to
 * set winState. OnEnable then starts the gold animation coroutines when the league uses antes. On
 * the results screen those coroutines move the pot to the winner, credit gold and hand over to
 * EndResultsFlowRoutine, which plays the closing effects and may show a popup. The screen then
 * freezes game time through Time.timeScale.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TSGUI;

public class IngameDailyChallengeViewController : TSViewController {
	#region child components
	/// <summary>
	/// These inspector references must be assigned: many of them, such as nameText,
	/// winnerGameObject and the gold containers, are used without a null check once the view
	/// appears.
	/// </summary>
	[Header("Player")][SerializeField]
	Text nameText = null;
	[SerializeField]
	Text anteAmountText = null;
	[SerializeField]
	Text distanceText = null;
	[SerializeField]
	Text goldFlyText = null;
	[SerializeField]
	Image avatarImage = null;
	[SerializeField]
	Image rideImage = null;
	[SerializeField]
	Image characterImage = null;
	[SerializeField]
	GameObject winnerGameObject = null;
	[SerializeField]
	GameObject goldContainerGameObject = null;
	[SerializeField]
	GameObject distanceContainerGameObject = null;

	/// <summary>
	/// When there is no real opponent, the other-player slots show the league's target distance
	/// with targetAvatarSprite instead.
	/// </summary>
	[Header("Other Player")][SerializeField]
	Text otherNameText = null;
	[SerializeField]
	Text otherAnteAmountText = null;
	[SerializeField]
	Text otherTargetDistance = null;
	[SerializeField]
	Text otherDistanceText = null;
	[SerializeField]
	Text otherGoldFlyText = null;
	[SerializeField]
	Image otherAvatarImage = null;
	[SerializeField]
	Image otherRideImage = null;
	[SerializeField]
	Image otherCharacterImage = null;
	/// <summary>
	/// This parent is shown only when an icon for the other player's character or ride is being
	/// shown (see UpdateCharacterAndRideImages).
	/// </summary>
	[SerializeField]
	GameObject ridecharacterParentGameobject = null;
	[SerializeField]
	GameObject targetDistanceGameObject = null;
	[SerializeField]
	GameObject otherWinnerGameObject = null;
	[SerializeField]
	GameObject otherGoldContainerGameObject = null;
	[SerializeField]
	GameObject otherDistanceContainerGameObject = null;

	[Header("General")][SerializeField]
	Text totalAnteText = null;
	[SerializeField]
	Text playerGoldAmountText = null;

	[Header("Effects")][SerializeField]
	TSEffectsGroup chestInEffect = null;
	[SerializeField]
	TSEffectsGroup chestOutEffect = null;
	[SerializeField]
	TSEffectsGroup resultButtonsInEffect = null;
	[SerializeField]
	TSEffectsGroup goldInEffect = null;
	[SerializeField]
	TSEffectsGroup goldOutEffect = null;
	[SerializeField]
	TSEffectsGroup otherGoldInEffect = null;
	[SerializeField]
	TSEffectsGroup otherGoldOutEffect = null;
	/// <summary>
	/// This is the prefab for every gold particle flight, passed to
	/// UIParticleMoveToPlayer.PlayParticleFromTo.
	/// </summary>
	[SerializeField]
	ParticleToTargetEmitter particleToTargetEmitterPrefab = null;

	[Header("Elements")]
	[SerializeField]
	GameObject resultGameObject = null;
	[SerializeField]
	GameObject startbuttonGameObject = null;
	[SerializeField]
	GameObject retryTicketButtonGameObject = null;
	[SerializeField]
	GameObject retryAdButtonGameObject = null;
	[SerializeField]
	GameObject drawLabelGameObject = null;
	[SerializeField]
	GameObject jackpotBannerGameObject = null;
	[Header("Sprites")]
	[SerializeField]
	Sprite noFbAvatarSprite = null;
	[SerializeField]
	Sprite targetAvatarSprite = null;

	[Header("External items")]
	[SerializeField]
	ChestResultViewController chestResultsViewController = null;
	[SerializeField]
	IAPPackView iapPackPopupPanel = null;
	[SerializeField]
	IAPStoreView iapStoreitemPopupPanel = null;
	[SerializeField]
	PromoScreenShower promoScreenShower = null;
	#endregion

	#region attributes

	/// <summary>
	/// Read from the "dailychallenge_retry_with_tickets" setting in ShowResultsValues, but only
	/// when the ticket button exists; while true, Update keeps the ad retry button hidden.
	/// </summary>
	bool retryWithTickets = false;
	/// <summary>
	/// Set by OnAdAvailableCallback and cleared when a ticket video fails; Update shows the ad
	/// retry button from it each frame.
	/// </summary>
	bool isAdAvailable = false;

	/// <summary>
	/// Selects start or results mode; it must be set before ViewWillAppear and OnEnable run,
	/// because both branch on it.
	/// </summary>
	bool isResultsScreen = false;
	/// <summary>
	/// Once a chest has been opened, ShowResultsValues no longer shows the chest again, even on a
	/// win.
	/// </summary>
	bool hasOpenedChest = false;
	/// <summary>
	/// Guards ShowChest and HideChest so each in or out effect plays only on a real change of
	/// state.
	/// </summary>
	bool isShowingChest = false;
	/// <summary>
	/// True after a chest is opened; ShowResultsValues then skips resetting the pot and fly texts,
	/// so the values already on screen stay. Retry and Next clear it.
	/// </summary>
	bool isComingFromChestRewardScreen = false;

	/// <summary>
	/// Invoked by OnStartButtonClick before the view is popped.
	/// </summary>
	public System.Action OnClickedStartButtonCallback = null;
	/// <summary>
	/// Set in ViewWillAppear from whether the current league has the ante feature; when false,
	/// OnEnable runs no gold effects and ViewDidAppear brings the result buttons in directly.
	/// </summary>
	bool shouldShowGoldElements = false;

	/// <summary>
	/// Set only in ShowResultsValues; it drives the branches in StartResultScreenGoldEffects and
	/// EndResultsFlowRoutine.
	/// </summary>
	WinState winState = WinState.None;
	/// <summary>
	/// The pot is the sum of both antes, computed in UpdatePlayerInfoBoxes.
	/// </summary>
	int jackpotAnteAmount = 0;
	int ownAnteAmount = 0;
	int otherAnteAmount = 0;
	/// <summary>
	/// Taken from FurthestDistance in ViewWillAppear and submitted unrounded to the leaderboard in
	/// OnNextButtonClick; ownDistance holds the same source, refreshed in UpdatePlayerInfoBoxes and
	/// used for the win comparison.
	/// </summary>
	float distanceScore = 0;
	float ownDistance = 0;
	float otherDistance = 0;
	#endregion

	#region shortcuts
	PlayerData PlayerData { get { return GameController.PlayerData; } }
	ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
	DailyChallengeController DailyChallengeController { get { return Singleton<DailyChallengeController>.Instance; } }
	GameController GameController { get { return Singleton<GameController>.Instance; } }
	ResourceLoader ResourceLoader { get { return Singleton<ResourceLoader>.Instance; } }

	#endregion

	public void SetIsResultsScreen(bool isResults){
		isResultsScreen = isResults;
	}

	/// <summary>
	/// Reads shouldShowGoldElements and isResultsScreen as they stand when the object is enabled,
	/// so the gold effects follow whatever values ViewWillAppear and SetIsResultsScreen last left.
	/// </summary>
	void OnEnable() {
		if(!shouldShowGoldElements){
			return;
		}
		if (isResultsScreen) {
			if(!PlayerData.purchasedAnyIAP){
				// Players who bought any in-app purchase get no ad availability request; the
				// answer arrives in OnAdAvailableCallback.
				SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, OnAdAvailableCallback);
			}
			StartCoroutine(StartResultScreenGoldEffects());

		} else {
			StartCoroutine(StartScreenGoldEffects());
		}
	}

	/// <summary>
	/// The order matters: the league and own-player data are refreshed first, then containers are
	/// toggled, and the Show*Values methods then override several of those toggles for the current
	/// mode.
	/// </summary>
	public override void ViewWillAppear(bool animated) {
		base.ViewWillAppear(animated);

		distanceScore  = LevelManager.Instance.FurthestDistance;
		shouldShowGoldElements = DataSheet.DailyChallengeLeagues.IsAnteFeatureEnabledForLeague(DailyChallengeController.League);

		// Runs before any read of CurrentOwnPlayer in the value methods below.
		DailyChallengeController.UpdateOwnPlayer();

		if (startbuttonGameObject != null) {
			startbuttonGameObject.SetActive(!isResultsScreen);
		}
		if (drawLabelGameObject != null) {
			drawLabelGameObject.gameObject.SetActive(false);
		}
		if (jackpotBannerGameObject != null) {
			jackpotBannerGameObject.SetActive(shouldShowGoldElements);
		}
		if (goldContainerGameObject != null) {
			goldContainerGameObject.SetActive(shouldShowGoldElements);
		}
		if (otherGoldContainerGameObject != null) {
			otherGoldContainerGameObject.SetActive(shouldShowGoldElements);
		}

		HideChest();

		if (isResultsScreen) {
			ShowResultsValues ();
		} else{
			ShowStartValues ();
		}
	}

	/// <summary>
	/// Without gold elements, nothing else would bring the result buttons in or freeze time, so
	/// that is done here. With gold elements, EndResultsFlowRoutine does both after the animations.
	/// </summary>
	public override void ViewDidAppear (bool animated){
		base.ViewDidAppear (animated);

		if (isResultsScreen) {
			if (resultButtonsInEffect != null && !shouldShowGoldElements) {
				StartCoroutine(StopTimeScaleAfterDelay());
                resultButtonsInEffect.Play(true);

			}

			UREvents.SetCurrentScreen("Daily Challenge Results");
		} 
		else {
			UREvents.SetCurrentScreen("Daily Challenge Start");
		}
	}

	/// <summary>
	/// Sets timeScale to 0 one second after starting, which stops everything driven by scaled time.
	/// </summary>
	System.Collections.IEnumerator StopTimeScaleAfterDelay() {
		yield return CoroutineUtil.WaitForSeconds(1);
		Time.timeScale = 0;
	}

	/// <summary>
	/// The start animation. With own ante 50 and other ante 30, both ante labels count down to 0
	/// while two particles fly to the pot. Only the own particle's arrival counts the pot up from 0
	/// to 80; the other particle has no callback.
	/// </summary>
	System.Collections.IEnumerator StartScreenGoldEffects() {
		int intitialGoldAmount = (int)PlayerData.Currencies.currencyData.goldAmount;
		playerGoldAmountText.text = intitialGoldAmount.ToString();

		yield return CoroutineUtil.WaitForSeconds(1f);

		GUIUtil.PlayTextCountAnimation(anteAmountText, ownAnteAmount, 0, 1, ValueToIntString);
		GUIUtil.PlayTextCountAnimation(otherAnteAmountText, otherAnteAmount, 0, 1, ValueToIntString);

		SingleSceneSingleton<UIParticleMoveToPlayer>.Instance.PlayParticleFromTo(
			particleToTargetEmitterPrefab,
			anteAmountText.transform,
			totalAnteText.transform,
			() => { GUIUtil.PlayTextCountAnimation(totalAnteText, 0, jackpotAnteAmount, 1, ValueToIntString); });

		SingleSceneSingleton<UIParticleMoveToPlayer>.Instance.PlayParticleFromTo(
			particleToTargetEmitterPrefab,
			otherAnteAmountText.transform,
			totalAnteText.transform,
			null);
	}

    /// <summary>
    /// The pot counts from the jackpot down to 0, and particles then carry it to whoever won
    /// according to winState. Each branch's arrival callback is what starts EndResultsFlowRoutine.
    /// </summary>
    System.Collections.IEnumerator StartResultScreenGoldEffects() {
		int intitialGoldAmount = (int)PlayerData.Currencies.currencyData.goldAmount;
		playerGoldAmountText.text = intitialGoldAmount.ToString();

		yield return CoroutineUtil.WaitForSeconds(1f);

        GUIUtil.PlayTextCountAnimation(totalAnteText, jackpotAnteAmount, 0, 1, ValueToIntString);
		if (winState == WinState.Win){
			SingleSceneSingleton<UIParticleMoveToPlayer>.Instance.PlayParticleFromTo(
				particleToTargetEmitterPrefab,
				totalAnteText.transform,
				playerGoldAmountText.transform,
				() => { 
					// For example, 1000 gold with a jackpot of 80 gives 1080. The label is set to
					// the target first and then animated from 1000, and the gold is credited only
					// when the particle arrives.
					int targetGoldAmount = intitialGoldAmount + jackpotAnteAmount;
					playerGoldAmountText.text = targetGoldAmount.ToString();
					GUIUtil.PlayTextCountAnimation(playerGoldAmountText, intitialGoldAmount, targetGoldAmount, 1, ValueToIntString);
					GUIUtil.PlayTextCountAnimation(goldFlyText, 0, jackpotAnteAmount, 1, ValueToIntString);
					PlayerData.Currencies.AddGold(jackpotAnteAmount, "Daily Challenge Ante", "Game Results", true, true);
					SpilWalletUtil.SendWalletEvent("Daily Challenge Ante");

					StartCoroutine(EndResultsFlowRoutine());
			});

		} else if (winState == WinState.Lose) {
			SingleSceneSingleton<UIParticleMoveToPlayer>.Instance.PlayParticleFromTo(
				particleToTargetEmitterPrefab,
				totalAnteText.transform,
				otherGoldFlyText.transform,
                () => {
                    GUIUtil.PlayTextCountAnimation(otherGoldFlyText, 0, jackpotAnteAmount, 1, ValueToIntString);
            		StartCoroutine(EndResultsFlowRoutine());
                }
            );
		} else{
			SingleSceneSingleton<UIParticleMoveToPlayer>.Instance.PlayParticleFromTo(
				particleToTargetEmitterPrefab,
				totalAnteText.transform,
				playerGoldAmountText.transform,
				() => { 
					int targetGoldAmount = intitialGoldAmount + ownAnteAmount;
					playerGoldAmountText.text = targetGoldAmount.ToString();
					GUIUtil.PlayTextCountAnimation(playerGoldAmountText, intitialGoldAmount, targetGoldAmount, 1, ValueToIntString);
					GUIUtil.PlayTextCountAnimation(anteAmountText, 0, ownAnteAmount, 1, ValueToIntString);
					PlayerData.Currencies.AddGold(ownAnteAmount, "Daily Challenge Ante", "Game Results", true, true);
					SpilWalletUtil.SendWalletEvent("Daily Challenge Ante");
					StartCoroutine(EndResultsFlowRoutine());
			});

			SingleSceneSingleton<UIParticleMoveToPlayer>.Instance.PlayParticleFromTo(
				particleToTargetEmitterPrefab,
				totalAnteText.transform,
				otherGoldFlyText.transform,
				() => {
					GUIUtil.PlayTextCountAnimation(otherGoldFlyText, 0, otherAnteAmount, 1, ValueToIntString);
				});
		}
	}

	/// <summary>
	/// Plays the in effect for the winning side, or both sides on a draw, and the out effect one
	/// second later when one is assigned. It then brings in the result buttons and may show a
	/// popup, after which time is frozen.
	/// </summary>
	IEnumerator EndResultsFlowRoutine (){
		int delayEffect = 1;
		switch (winState) {
			case WinState.None:
				break;
			case WinState.Win:
				// goldInEffect and otherGoldInEffect are used without a null check here, so they
				// must be assigned whenever the ante feature is on; only the out effects are
				// optional.
				goldInEffect.Play(true);
				if (goldOutEffect != null){
					yield return CoroutineUtil.WaitForSeconds(delayEffect);
					goldOutEffect.Play(true);
				}
				break;
			case WinState.Lose:
				otherGoldInEffect.Play(true);
				if (otherGoldOutEffect != null){
					yield return CoroutineUtil.WaitForSeconds(delayEffect);
					otherGoldOutEffect.Play(true);
				}
				break;
			case WinState.Draw:
				goldInEffect.Play(true);
				otherGoldInEffect.Play(true);
				if (goldOutEffect != null && otherGoldOutEffect != null){
					yield return CoroutineUtil.WaitForSeconds(delayEffect);
					goldOutEffect.Play(true);
					otherGoldOutEffect.Play(true);
				}
				break;
		}
		if (resultButtonsInEffect != null){
			resultButtonsInEffect.Play(true);
		}

		// Popups are considered only when TutorialState is -1 and a promo shower is assigned;
		// otherwise this routine does not start StopTimeScaleAfterDelay.
		if(TutorialManager.TutorialState == -1 && promoScreenShower != null){
			var resultPopupType = promoScreenShower.DetermineResultsPopupType(PlayerData.ResultsPopupTypeToShowIndex, 0);

			switch (resultPopupType){
				case ResultsPopupType.None:
					StartCoroutine(StopTimeScaleAfterDelay());
					break;
				case ResultsPopupType.Pack:
					// Waits frame by frame until any reward screen, such as one from an opened
					// chest, has closed, so the popup does not stack on top of it.
					while(SingleSceneSingleton<RewardManager>.Instance.RewardScreenIsShowing){
						yield return null;
					}
					ShowPackPopup();
					StartCoroutine(StopTimeScaleAfterDelay());
					break;
				case ResultsPopupType.VIP:
					while(SingleSceneSingleton<RewardManager>.Instance.RewardScreenIsShowing){
						yield return null;
					}
					// Here the freeze is started from the callback handed to PopupUtil.Show, not
					// right away as in the other cases.
					PopupUtil.Show("PopupVIPSubscription", true, delegate(){
						StartCoroutine(StopTimeScaleAfterDelay());
					});
					break;
			}
		}
	}
	
	/// <summary>
	/// Looks up a pack id at the player's stored index in the comma-separated
	/// "results_packids_order" setting and shows its purchase button. It does nothing if either
	/// popup panel is unassigned.
	/// </summary>
	void ShowPackPopup() {
		if (iapPackPopupPanel == null || iapStoreitemPopupPanel == null) {
			return;
		}

		var packPopupIndex = PlayerData.ResultsPackToShowIndex;
		var packId = DataSheet.Settings.GetNumberInCommaSeparatedString("results_packids_order", packPopupIndex);
		iapPackPopupPanel.ShowPurchaseButton(packId, "Game Daily Challenge Results");
	}

	void ShowStartValues () {
		if (isResultsScreen) {
			return;
		}

		winnerGameObject.SetActive(false);
		otherWinnerGameObject.SetActive(false);

		goldContainerGameObject.SetActive(true);
		otherGoldContainerGameObject.SetActive(true);
		distanceContainerGameObject.SetActive(false);
		otherDistanceContainerGameObject.SetActive(false);

		// Must run before the ante texts below, because it is what fills ownAnteAmount and
		// otherAnteAmount.
		UpdatePlayerInfoBoxes();
		UpdateAvatarImages();
		UpdateCharacterAndRideImages();

		anteAmountText.text = ownAnteAmount.ToString();
		otherAnteAmountText.text = otherAnteAmount.ToString();
		totalAnteText.text = "0";
	}
	/// <summary>
	/// Decides the outcome and prepares the labels that StartResultScreenGoldEffects will animate.
	/// </summary>
	void ShowResultsValues () {
		if (!isResultsScreen) {
			return;
		}

		if(resultGameObject != null){
			resultGameObject.SetActive(isResultsScreen);
		}
        

		DailyChallengePlayer otherPlayer = DailyChallengeController.CurrentOtherPlayer;
		DailyChallengePlayer ownPlayer = DailyChallengeController.CurrentOwnPlayer;

		targetDistanceGameObject.SetActive(false);
		winnerGameObject.SetActive(false);
		otherWinnerGameObject.SetActive(false);

		goldContainerGameObject.SetActive(false);
		otherGoldContainerGameObject.SetActive(false);
		distanceContainerGameObject.SetActive(true);
		otherDistanceContainerGameObject.SetActive(true);

		UpdatePlayerInfoBoxes();
		UpdateAvatarImages();
		UpdateCharacterAndRideImages();

		// The distances are rounded, not floored. For example, 120.4 against 120.6 becomes 120
		// against 121, a loss, while 120.4 against 120.3 is a draw. Mathf.RoundToInt rounds .5 to
		// the even integer.
		int flooredDistance = Mathf.RoundToInt(ownDistance);
		int flooredOtherDistance = Mathf.RoundToInt(otherDistance);

		if (retryTicketButtonGameObject != null) {
			retryWithTickets = DataSheet.Settings.GetBool("dailychallenge_retry_with_tickets");
			retryTicketButtonGameObject.SetActive(retryWithTickets);
		}

		string jackpotAnteText = jackpotAnteAmount.ToString();
		if (flooredDistance > flooredOtherDistance) {
			winnerGameObject.SetActive(true);
			goldFlyText.text = jackpotAnteText;
			// The chest appears only on a win, and only if it has not already been opened during
			// this results visit.
			if (!hasOpenedChest) {
				ShowChest ();
			}
			winState = WinState.Win;
		} else if (flooredDistance < flooredOtherDistance) {
			otherWinnerGameObject.SetActive(true);
			otherGoldFlyText.text = jackpotAnteText;
			winState = WinState.Lose;
		} else {
			goldFlyText.text = ownAnteAmount.ToString();
			otherGoldFlyText.text = otherAnteAmount.ToString();
			if (drawLabelGameObject != null) {
				drawLabelGameObject.gameObject.SetActive(true);
			}
			winState = WinState.Draw;
		}

		// Both ante labels start at 0 because the antes are now in the pot.
		anteAmountText.text = "0";
		otherAnteAmountText.text = "0";
		// On a fresh arrival the pot shows the full jackpot and the fly texts start at 0 for the
		// count-up. Coming back from a chest keeps whatever texts were already set.
		if(!isComingFromChestRewardScreen){
			totalAnteText.text = jackpotAnteText;
			goldFlyText.text = "0";
			otherGoldFlyText.text = "0";
		}
			
		distanceText.text = flooredDistance + " m";
		otherDistanceText.text = flooredOtherDistance + " m";
	}

	void UpdatePlayerInfoBoxes () {
		DailyChallengePlayer otherPlayer = DailyChallengeController.CurrentOtherPlayer;
		DailyChallengePlayer ownPlayer = DailyChallengeController.CurrentOwnPlayer;

		if (ownPlayer == null) {
			Debug.LogError("No 'own player' object has been assigned in the Daily challenge!");
			return;
		}

		ownDistance = LevelManager.Instance.FurthestDistance;
		otherDistance = DataSheet.DailyChallengeLeagues.GetTargetDistanceForLeague(DailyChallengeController.League);

		ownAnteAmount = ownPlayer.AnteAmount;
		otherAnteAmount = DataSheet.DailyChallengeLeagues.GetAnteAmountForLeague(DailyChallengeController.League);


		// No opponent: the league target distance is shown with a localized label, and the
		// opponent's distance container is hidden.
		if (otherPlayer == null) {
			otherTargetDistance.text = otherDistance + " m";
			otherNameText.text = TSLocalization.GetTranslation("daily_opponent_target_txt");
			targetDistanceGameObject.SetActive(true);
			otherDistanceContainerGameObject.SetActive(false);
		} else {
			otherDistance = otherPlayer.Distance;
			otherAnteAmount = otherPlayer.AnteAmount;
			otherNameText.text = otherPlayer.PlayerName;
			targetDistanceGameObject.SetActive(false);
		}

		// For example, an own ante of 50 and a league ante of 30 with no opponent gives a jackpot
		// of 80.
		jackpotAnteAmount = ownAnteAmount + otherAnteAmount;
		nameText.text = ownPlayer.PlayerName;
		playerGoldAmountText.text = PlayerData.Currencies.currencyData.goldAmount.ToString();
	}

	/// <summary>
	/// Builds each avatar sprite from the whole profile texture with a bottom-left pivot, falling
	/// back to noFbAvatarSprite when there is no texture. The other avatar uses targetAvatarSprite
	/// when there is no opponent. A new Sprite is created on each call.
	/// </summary>
	void UpdateAvatarImages () {
		DailyChallengePlayer otherPlayer = DailyChallengeController.CurrentOtherPlayer;
		DailyChallengePlayer ownPlayer = DailyChallengeController.CurrentOwnPlayer;

		if (avatarImage != null && ownPlayer != null) {
			Texture2D ownPicture = ownPlayer.ProfilePicture;
			if (ownPicture != null) {
				Rect rect = new Rect(0, 0, ownPicture.width, ownPicture.height);
				avatarImage.sprite = Sprite.Create(ownPicture, rect, Vector2.zero);
			} else {
				avatarImage.sprite = noFbAvatarSprite;
			}
		}


		if (otherAvatarImage != null) {
			if (otherPlayer == null) {
				otherAvatarImage.sprite = targetAvatarSprite;
			} else {
				Texture2D otherPicture = otherPlayer.ProfilePicture;
				if (otherPicture != null) {
					Rect rect = new Rect(0, 0, otherPicture.width, otherPicture.height);
					otherAvatarImage.sprite = Sprite.Create(otherPicture, rect, Vector2.zero);
				} else {
					otherAvatarImage.sprite = noFbAvatarSprite;
				}
			}

		}
	}

	/// <summary>
	/// Each icon is hidden until its asynchronous sprite load calls back. A ride whose
	/// characterIconOverride is non-empty gets no ride icon at all. Missing character or ride data
	/// leaves that image untouched.
	/// </summary>
	void UpdateCharacterAndRideImages() {
		DailyChallengePlayer otherPlayer = DailyChallengeController.CurrentOtherPlayer;
		DailyChallengePlayer ownPlayer = DailyChallengeController.CurrentOwnPlayer;

		bool showingOtherRide = false;
		bool showingOtherChar = false;
		if (ownPlayer == null) {
			Debug.LogError("No 'other player' or 'own player' object has been assigned in the Daily challenge!");
			return;
		}

		if (characterImage != null) {
			var ownCharacter = DataSheet.Characters.GetCharacterByIdentifier(ownPlayer.CharId);
			if (ownCharacter != null) {
				string ownCharacterIconPath = ownCharacter.GetSmallImagePath();
				characterImage.gameObject.SetActive(false);
				ResourceLoader.LoadSprite(ownCharacterIconPath, (Sprite sprite) => {
					characterImage.gameObject.SetActive(true);
					characterImage.sprite = sprite;
				});
			}
		}

		if (otherPlayer != null && otherCharacterImage != null) {
			var otherChar = DataSheet.Characters.GetCharacterByIdentifier(otherPlayer.CharId);
			if (otherChar != null) {
				string otherCharIconPath = otherChar.GetSmallImagePath();
				otherCharacterImage.gameObject.SetActive(false);
				ResourceLoader.LoadSprite(otherCharIconPath, (Sprite sprite) => {
					otherCharacterImage.gameObject.SetActive(true);
					otherCharacterImage.sprite = sprite;
				});
				// This is set as soon as the load is requested, so the parent can be shown before
				// the sprite arrives.
				showingOtherChar = true;
			}
		}


		if (rideImage != null) {
			var ownRide = DataSheet.Rides.GetRideByIdentifier(ownPlayer.RideId);
			if (ownRide != null) {
				bool shouldShow = string.IsNullOrEmpty(ownRide.characterIconOverride);
				if(!shouldShow){
					rideImage.gameObject.SetActive(false);
				}else{
					string ownRideIconPath = ownRide.GetSmallImagePath();
					rideImage.gameObject.SetActive(false);
					ResourceLoader.LoadSprite(ownRideIconPath, (Sprite sprite) => {
						rideImage.gameObject.SetActive(true);
						rideImage.sprite = sprite;
					});
				}
			}
		}

		if (otherPlayer != null && otherRideImage != null) {
			var otherRide = DataSheet.Rides.GetRideByIdentifier(otherPlayer.RideId);
			if (otherRide != null) {
				bool shouldShow = string.IsNullOrEmpty(otherRide.characterIconOverride);
				if(!shouldShow){
					otherRideImage.gameObject.SetActive(false);
				}else{
					string otherRideIconPath = otherRide.GetSmallImagePath();
					otherRideImage.gameObject.SetActive(false);
					ResourceLoader.LoadSprite(otherRideIconPath, (Sprite sprite) => {
						otherRideImage.gameObject.SetActive(true);
						otherRideImage.sprite = sprite;
					});
					showingOtherRide = true;
				}
			}
		}

        // The parent is visible when either the other character icon or the other ride icon is in
        // use.
        ridecharacterParentGameobject.SetActive(showingOtherChar ? true : showingOtherRide);
	}

	/// <summary>
	/// Chooses at most one limited-offer pack, with the second offer taking precedence over the
	/// first. It is skipped while a tutorial state other than -1 is active or when a panel is
	/// unassigned.
	/// </summary>
	void ShowLimitedOfferPopup() {
		if (iapPackPopupPanel == null || iapStoreitemPopupPanel == null) {
			return;
		}

		if (TutorialManager.TutorialState != -1) {
			return;
		}

		int offer1Id = DataSheet.IAPPacks.GetPackIdByLimitedOfferKey("limited_offer_pack_1");
		int offer2Id = DataSheet.IAPPacks.GetPackIdByLimitedOfferKey("limited_offer_pack_2");

		// Each offer needs the pack to be unbought and its cooldown entry to report IsOnCooldown
		// as true.
		bool showFirstOffer = PlayerData.Packs.DidBuyPack(offer1Id) == false // not yet unlocked
							  && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_pack_1");

		bool showSecondOffer = PlayerData.Packs.DidBuyPack(offer2Id) == false // not yet unlocked
							  && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_pack_2")
							  && PlayerData.NumberOfTimesStartedDailyChallenge % 2 == 0; // only show for every other daily challenge.

		int limitedOfferPackId = -1;
		if (showSecondOffer) {
			limitedOfferPackId = offer2Id;
		} else if (showFirstOffer) {
			limitedOfferPackId = offer1Id;
		}

		if (limitedOfferPackId != -1) {
			iapPackPopupPanel.ShowPurchaseButton(limitedOfferPackId, "Game Daily Challenge Results");
		}
	}


	/// <summary>
	/// Each frame on the results screen, the ad retry button follows the ad availability, and it
	/// stays hidden whenever ticket retries are enabled.
	/// </summary>
	void Update () {
		if (!isResultsScreen) {
			return;
		}

		bool shouldShowRetryAd = isAdAvailable && !retryWithTickets;
		if (retryAdButtonGameObject != null) {
			retryAdButtonGameObject.SetActive(shouldShowRetryAd);
		}
	}

	/// <summary>
	/// The back action is the same as the screen's main forward button in each mode.
	/// </summary>
	public override void Back () {
		if (isResultsScreen) {
			OnNextButtonClick ();
		} else {
			OnStartButtonClick ();
		}
	}

	/// <summary>
	/// A watched video grants one ticket and then retries, which spends the ticket cost again when
	/// it is above zero. A failed video marks ads as unavailable and asks again unless the player
	/// has made a purchase.
	/// </summary>
	void OnVideoWatchedForTickets (bool success) {
		if (success) {
			int ticketsToReward = 1;
			PlayerData.Currencies.AddTickets(ticketsToReward, SpilWalletUtil.Reason_RewardAds, "Game Results",true, true);
			SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_RewardAds);
			OnRetryButtonClick();
		} else {
			isAdAvailable = false;
			if(!PlayerData.purchasedAnyIAP){
				SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo,OnAdAvailableCallback);
			}
		}
	}

	/// <summary>
	/// Also passes the availability to chestResultsViewController, which must be assigned.
	/// </summary>
	void OnAdAvailableCallback(bool isAvailable){
		isAdAvailable = isAvailable;
		chestResultsViewController.SetAdAvailable(isAvailable);
	}

	/// <summary>
	/// Sets the navigation token before loading the main menu scene, so that scene opens the store.
	/// </summary>
	void OnPopupToStore () {
		PlayerData.navigateToToken = NavigateToType.Store;
		Singleton<GameController>.Instance.LoadMainMenuScene(false, true, false);
	}

	void HideChest () {
		if (!isShowingChest || chestOutEffect == null) {
			return;
		}
		
		chestOutEffect.Play(true);
		isShowingChest = false;
	}

	void ShowChest () {
		if (isShowingChest || chestInEffect == null) {
			return;
		}
		chestInEffect.Play(true);
		isShowingChest = true;
	}

	/// <summary>
	/// Formatter for the count animations; for example, an intermediate value of 79.6 is shown as
	/// "80".
	/// </summary>
	string ValueToIntString (float val) {
		return Mathf.RoundToInt(val).ToString();
	}

	#region UI Button Callbacks

	/// <summary>
	/// Ignores the click while a transition runs or when another view is on top, so a repeated tap
	/// or the back action cannot pop twice.
	/// </summary>
	public void OnStartButtonClick() {
		if ((NavigationController.IsInTransition) || (NavigationController.TopViewController != this)) {
			return;
		}

		if (OnClickedStartButtonCallback != null){
			OnClickedStartButtonCallback();
		}

		if (NavigationController != null) {
			NavigationController.PopViewController(true);
		}
	}


	/// <summary>
	/// On a successful video it retries directly, so any ticket cost still applies. On failure it
	/// re-requests with a null callback, so isAdAvailable is not updated by that request.
	/// </summary>
	public void OnClickedRetryWithAdButtonClick () {
		FabricEvents.LogShowVideoAdEvent("Retry Daily Challenge Ingame");
		UREvents.TrackShowVideoAdEvent("Retry Daily Challenge Ingame");
		SpilAds.Show(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo,(bool succes)=>{
			if(succes){
				OnRetryButtonClick();
			}else{
					if(!PlayerData.purchasedAnyIAP){
						SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo,null);
					}
			}
		});
	}

	/// <summary>
	/// When the ticket cost is positive, the run restarts only if the player has enough tickets and
	/// the deduction succeeds. Otherwise it goes to the not-enough-tickets flow and returns without
	/// resetting.
	/// </summary>
	public void OnRetryButtonClick() {
		if ((NavigationController.IsInTransition) || (NavigationController.TopViewController != this)) {
			return;
		}

		int ticketCost = DataSheet.General.GetTicketCostByIdentifier("dailychallenge_level");
		if(ticketCost > 0) {
			var hasEnoughTickets = PlayerData.Currencies.HasEnoughTicketsForValue(ticketCost);

			if(hasEnoughTickets.Value && PlayerData.Currencies.AddTickets(-ticketCost, "Retry Game", "Game Results", true, true)) {
				SpilWalletUtil.SendWalletEvent("Retry Game");
			} else {
				TicketUtil.HandleNotEnoughTickets(isAdAvailable, OnVideoWatchedForTickets, OnPopupToStore);
				return;
			}
		}
		
		// The checkpoint is cleared with null and default position and rotation before the reset,
		// so the new run does not resume from a saved point.
		LevelManager.Instance.SetCheckPoint(null, default(Vector3), default(Quaternion));
		LevelManager.Instance.ResetGame(true, true, false);


		isComingFromChestRewardScreen = false;
		NavigationController.PopViewController(true);
	}

	/// <summary>
	/// Always opens a bronze chest. If no reward is generated it logs and returns without marking
	/// the chest as opened, so the chest stays available.
	/// </summary>
	public void OnClickedChestButton() {

		var chestType = ChestType.Bronze;
		DataReward reward = GameController.DataSheet.Chests.GenerateRandomChestRewards(chestType);
		if (reward == null) {
			Debug.LogError("No reward was generated for chest " + chestType);
			return;
		}

		RewardManager.activeRewardChestType = chestType;
		SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.Chest, reward, "Daily Challenge Ante");

		hasOpenedChest = true;
		isComingFromChestRewardScreen = true;
		HideChest ();	
	}

	

	/// <summary>
	/// Submits the distance captured at ViewWillAppear. Players without a VIP subscription then go
	/// to the chest results view, and VIP players go straight back to the main menu.
	/// </summary>
	public void OnNextButtonClick () {
		DailyChallengeController.SubmitLeaderboardScore (distanceScore);
		
		isComingFromChestRewardScreen = false;
        bool shouldShowLimitedOffers = !PlayerData.HasVIPSubscription;
        if (shouldShowLimitedOffers) {
            NavigationController.PushViewController(chestResultsViewController);
        } else { 
            GameController.NavigateToMainMenuFromGame();
        }
    }
	
	#endregion

}
