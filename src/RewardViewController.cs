/*
 * Presents a queue of rewards one at a time on two panels that swap roles. Each step plays the out
 * effects of the panel on screen, fills the other panel with the next reward and plays its in
 * effects. SetRewards must run before the view appears, because ViewDidAppear pops the view at
 * once when the queue is empty; OK clicks advance the queue and pop the view after the last
 * reward. For players without a purchase, ad availability is queried and decides whether a
 * spin-again button for the last prize wheel is shown, which on a watched video closes the popup
 * and grants a new wheel spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

public sealed class RewardViewController : TSViewController
{
    [SerializeField] private Text      textRewardTitle;
    [SerializeField] private Text      textRewardDescriptionOne;
    [SerializeField] private Text      textRewardDescriptionTwo;
    [SerializeField] RewardPanel rewardPanelOne = null;
    [SerializeField] RewardPanel rewardPanelTwo = null;
    [SerializeField] RewardPanel buttonSpinAgain = null;

    // ----------------------------------
    // - Fields
    // ----------------------------------
    private List<SingleReward> rewardsToShow;
    /// <summary>
    /// Panel now showing a reward: 1 or 2, or 0 before the first reward, which the first SetReward
    /// turns into 1.
    /// </summary>
    private int                currentRewardPanel;
    /// <summary>
    /// Set when a prize-wheel reward has been shown since the view last appeared;
    /// OnApplicationFocus asks for ad availability again only while it is set.
    /// </summary>
    private bool               allowedToShowSpinAgainButton;

    private bool isAdAvailable;

    RewardManager RewardManager => SingleSceneSingleton<RewardManager>.Instance;
    PlayerData PlayerData => GameController.PlayerData;

    /// <summary>
    /// Starts true so OK clicks are ignored until the first reward's 0.4 s wait has run; each
    /// ShowNextRewardRoutine sets it again for its own wait.
    /// </summary>
    bool isShowingRewardAnimation = true;

    //-----------------------------------------------------------
    // - Lifecycle
    //-----------------------------------------------------------
    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        PackHighlightEffect.SetHighlightEffect(false);   
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        allowedToShowSpinAgainButton = false;

        // We have no rewards pending, abort.
        if (rewardsToShow == null || rewardsToShow.Count == 0)
        {
            // Nothing to show, so the popup closes right away without starting any animation.
            NavigationController.PopViewController(true);
            return;
        }

        if (!PlayerData.purchasedAnyIAP)
        {
            // Purchasers get no video ads, so no request is made and the spin-again button stays
            // hidden; for everyone else the callback decides the button's state.
            SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, (success) => SetAdAvailability(success));
        }

        StartCoroutine(ShowNextRewardRoutine());

        UREvents.SetCurrentScreen("Reward Popup");
    }

    // Enable prestige menu highlighting again
    public override void ViewDidDisappear (bool animated)
    {
        // Calls ViewDidDisappear on the base from ViewDidDisappear.
        base.ViewDidDisappear(animated);
        PackHighlightEffect.SetHighlightEffect(true);
    }

    // ----------------------------------
    // - Public methods
    // ----------------------------------
    public void OnOkButtonClick()
    {
        // Clicks during the panel animation, or once the view has no navigation controller, do
        // nothing.
        if (isShowingRewardAnimation || NavigationController == null)
            return;

        if (rewardsToShow == null || rewardsToShow.Count == 0)
        {
            // The queue is exhausted, so whichever panel is showing fades out before the view is
            // popped.
            if (currentRewardPanel == 1)
            {
                rewardPanelOne.PlayOutEffects();
            }
            else
            {
                rewardPanelTwo.PlayOutEffects();
            }

            NavigationController.PopViewController(true);
            return;
        }

        StartCoroutine(ShowNextRewardRoutine());
    }

    public void OnSpinAgainButtonClick()
    {
        // The button only reacts when the last availability query succeeded.
        if (!isAdAvailable)
            return;
        
        SpilAds.Show(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, OnHasWatchedAd);
        FabricEvents.LogShowVideoAdEvent("Spin Again Button");
        UREvents.TrackShowVideoAdEvent("Spin Again Button");
        // The button fades out and its parent is deactivated at once, while the video is still
        // playing.
        buttonSpinAgain.PlayOutEffects();

        if (buttonSpinAgain.parentGameObject != null)
        {
            buttonSpinAgain.parentGameObject.SetActive(false);
        }
    }

    public void SetRewards(RewardSource source, List<SingleReward> rewardsToShow)
    {
        string titleText = null;
        if (source == RewardSource.IAP || source == RewardSource.Purchase)
        {
            titleText = "common_item_received_title_txt";
        }
        else
        {
            titleText = "common_reward_title_txt";
        }

        textRewardTitle.text = TSLocalization.GetTranslation(titleText);

        // Description lines appear for earned rewards only, not for bought items.
        textRewardDescriptionOne.gameObject.SetActive(source != RewardSource.IAP && source != RewardSource.Purchase);
        textRewardDescriptionTwo.gameObject.SetActive(source != RewardSource.IAP && source != RewardSource.Purchase);

        // A null or empty list leaves any queue stored earlier in place.
        if (rewardsToShow == null || rewardsToShow.Count == 0)
        {
            return;
        }

        // The caller's list is kept by reference and consumed: SetReward removes each entry as it
        // is shown.
        this.rewardsToShow = rewardsToShow;
    }

    IEnumerator ShowNextRewardRoutine ()
    {
        isShowingRewardAnimation = true;

        // The panel shown so far plays out. On the first call currentRewardPanel is still 0, so
        // this is panel two, which has nothing on it yet.
        if (currentRewardPanel == 1)
        {
            rewardPanelOne.PlayOutEffects();
        }
        else
        {
            rewardPanelTwo.PlayOutEffects();
        }

        // SetReward switches currentRewardPanel, so the in effects below play on the other panel.
        SetReward(rewardsToShow[0]);

        if (currentRewardPanel == 1)
        {
            rewardPanelOne.PlayInEffects();
        }
        else
        {
            rewardPanelTwo.PlayInEffects();
        }

        yield return CoroutineUtil.WaitForSecondsRealtime(0.4f);

        isShowingRewardAnimation = false;
    }

    private void SetReward(SingleReward reward)
    {
        // Toggles the panel: 1 becomes 2, and anything else (2, or the initial 0) becomes 1.
        if (currentRewardPanel == 1)
        {
            currentRewardPanel = 2;
        }
        else
        {
            currentRewardPanel = 1;
        }

        RewardPanel currentReward = null;

        if (currentRewardPanel == 1)
        {
            currentReward = rewardPanelOne;
        }
        else
        {
            currentReward = rewardPanelTwo;
        }

        // rewardValue stays 0 unless the value below parses as an integer; by default the value
        // itself is the sprite key.
        int rewardValue = 0;
        string spriteString = reward.rewardValue;

        if (reward.rewardType == "prizewheel")
        {
            allowedToShowSpinAgainButton = true;
        }

        // A numeric value is an amount of the type, so the type names the sprite. For example,
        // type "gold" with value "250" gives the sprite key "gold" and rewardValue 250. Prize
        // wheels and ticket refills use their type as the key without parsing.
        if (reward.rewardType == "prizewheel" || reward.rewardType == "ticket_refill" || int.TryParse(reward.rewardValue, out rewardValue))
        {
            spriteString = reward.rewardType;
        }

        if (reward.rewardType == "pack")
        {
            // Pack sprites are looked up by the value with its first five characters removed.
            spriteString = spriteString.Substring(5);
        }

        Sprite rewardSprite = RewardManager.GetSprite(SpriteSize.Large, reward.rewardType, spriteString);
        currentReward.imageReward.sprite = rewardSprite;
        // The image takes the sprite's own pixel size; a missing sprite is only logged and leaves
        // the image without a sprite.
        if (rewardSprite != null)
        {
            currentReward.imageReward.rectTransform.sizeDelta = new Vector2(rewardSprite.rect.width, rewardSprite.rect.height);
        }
        else
        {
            Debug.Log("Unable to get sprite! rewardType = " + reward.rewardType + ", rewardValue = " + reward.rewardValue + ", iconValue = " + spriteString);
        }

        // The amount is shown only for numeric rewards. If the value became the sprite key, it
        // differs from the type and the text is blanked, as it is for wheels and refills. In the
        // gold example the label reads 250.
        if (reward.rewardType != spriteString || reward.rewardType == "prizewheel" || reward.rewardType == "ticket_refill")
        {
            currentReward.textRewardValue.text = string.Empty;
        }
        else
        {
            currentReward.textRewardValue.text = rewardValue.ToString();
        }

        // Dropping the head makes the next call show the following reward; OnOkButtonClick pops
        // the view once the list is empty.
        rewardsToShow.RemoveAt(0);
	}

	//-----------------------------------------------------------
	// Private functions
	//-----------------------------------------------------------

	private bool IsAllowedToShowSpinAgainButton ()
	{
		if (RewardManager == null)
			return false;
		// The button needs a ready ad, a stored wheel identifier, a wheel that was not itself a
		// spin-again spin, and no rewarded indexes still pending for it.
		return isAdAvailable && !RewardManager.LastPrizeWheelWasSpinAgainSpinner && !string.IsNullOrEmpty(RewardManager.LastPrizeWheelIdentifer) && RewardManager.PrizewheelRewardedIndexes.Count == 0;
	}

	private void OnHasWatchedAd (bool succes)
	{
		// Actually show reward if wheel has stopped
		if (succes)
		{
			// Pop the reward view controller so the new prize wheel screen can be shown (not the same as spinning normally, which does not close the re popup screen)
			if (NavigationController != null)
			{
				NavigationController.PopViewController(true);
			}

			if (RewardManager == null)
				return;
			// Before spinning with wheel, copy identifier and reset stored one / Strings are immutable so need safe copy
			string identifierCopy = RewardManager.LastPrizeWheelIdentifer;
			// The stored identifier is cleared before the spin is granted, so
			// IsAllowedToShowSpinAgainButton returns false for that wheel from now on.
			RewardManager.LastPrizeWheelIdentifer = string.Empty;

			// Grants the spin-again reward using the copied wheel identifier; the other arguments
			// are empty.
			RewardManager.Reward(RewardSource.SpinAgainPrizeWheel, string.Empty, identifierCopy, string.Empty);
		}
		else
		{
			// Request the ad again if we don't already have purchased IAP
			if (!PlayerData.purchasedAnyIAP)
			{
				SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, (success) => SetAdAvailability(success));
			}
		}
	}

	private void SetAdAvailability (bool available)
	{
		isAdAvailable = available;
		// If the button is not allowed it fades out. Its parent is then activated or deactivated
		// to match, and if the button is allowed its in effects start a frame later.
		if (!IsAllowedToShowSpinAgainButton())
		{
			buttonSpinAgain.PlayOutEffects();
		}

		if (buttonSpinAgain.parentGameObject != null)
		{
			buttonSpinAgain.parentGameObject.SetActive(IsAllowedToShowSpinAgainButton());
		}

		if (IsAllowedToShowSpinAgainButton())
		{
			StartCoroutine(ShowButtonSpinAgainEffects());
		}
	}

	private IEnumerator ShowButtonSpinAgainEffects ()
	{
		// Wait a frame so the objects are active
		yield return null;
		buttonSpinAgain.PlayInEffects();
	}

    private void OnApplicationFocus(bool isFocused)
    {
        // Only handle refocus for reward ads if we don't already have an ad to check for visibility
        if (isAdAvailable)
            return;
        
        if (PlayerData.purchasedAnyIAP)
            return;
    	
        // Availability is asked for again only on regaining focus after a prize wheel was shown,
        // and only after a 0.25 s delay.
        if (isFocused)
        {
            if (allowedToShowSpinAgainButton)
            {
                StartCoroutine(ReFocusAdAvailable());
            }
        }
    }

    private IEnumerator ReFocusAdAvailable()
    {
        // Wait a moment for Spil to return
        if (PlayerData.purchasedAnyIAP)
            yield break;
        yield return CoroutineUtil.WaitForSeconds(0.25f);
        SpilAds.RequestAvailable(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, (success) => SetAdAvailability(success));
    }

    /// <summary>
    /// Serializable so each panel's object, labels, image and effect groups can be set in the
    /// inspector; effects play in list order.
    /// </summary>
    [System.Serializable]
    class RewardPanel
    {
        public GameObject parentGameObject;
        public Text textRewardValue;
        public Image imageReward;
        public List<TSEffectsGroup> inEffects = new List<TSEffectsGroup>();
        public List<TSEffectsGroup> outEffects = new List<TSEffectsGroup>();

        public void PlayInEffects()
        {
            for (int i = 0; i < inEffects.Count; i++)
            {
                inEffects[i].Play();
            }
        }

        public void PlayOutEffects()
        {
            for (int i = 0; i < outEffects.Count; i++)
            {
                outEffects[i].Play();
            }
        }
    }
}
