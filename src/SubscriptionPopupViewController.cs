/*
 * Subscription popup that offers weekly, monthly and yearly plans with localized prices and
 * gendered artwork. Start waits each frame until Unity IAP is initialized and the device has a
 * connection, then fills the prices and refreshes them on every localization update until
 * OnDestroy unsubscribes. On appearing, the popup closes itself when offline or already
 * subscribed. The three purchase buttons share one flow: check connectivity and store readiness,
 * show the purchasing overlay, raise UnityIAP.IsPurchasing and log the click before purchasing.
 * OnIAPPurchaseCallback then clears the flag and overlay and closes the popup.
 */
using System;
using System.Collections;
using ZalteNo.Localization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
public class SubscriptionPopupViewController : PopupViewController
{
    [Header("Parent Gameobjects")]
    [SerializeField]
    GameObject purchasingOverlayGameObject;

	[Header("Images")]
    [SerializeField]
    Image leftImage;
    [SerializeField]
    Image rightImage;

	[Header("Text")]
	[SerializeField]
	Text termsText;
	[SerializeField]
	Text weeklyPriceText;
	[SerializeField]
	Text monthlyPriceText;
	[SerializeField]
	Text yearlyPriceText;
	[SerializeField]
	Text footerText;

	[Header("Sprite Assets")]
	[SerializeField]
	Sprite maleLeftImage;
	[SerializeField]
	Sprite maleRightImage;
	[SerializeField]
	Sprite femaleLeftImage;
	[SerializeField]
	Sprite femaleRightImage;

	PlayerData PlayerData { get { return GameController.PlayerData; } }

	/// <summary>
	/// Price labels keep their scene values until this loop ends. If the popup is destroyed first,
	/// the handler is never added, and removing it in OnDestroy does nothing.
	/// </summary>
	IEnumerator Start()
	{
		while (!UnityIAP.IsInitialized || Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return null;
		}

		TSLocalization.Instance.OnLocalizationUpdated += UpdatePrices;
		UpdatePrices();
	}

    public override void ViewWillAppear(bool animated)
    {
		base.ViewWillAppear(animated);

		UpdateImages();
	}

    /// <summary>
    /// Closes at once when offline (showing the no-internet popup) or when the player already has a
    /// VIP subscription. The highlight effect is switched off in every case and switched back on in
    /// ViewWillDisappear.
    /// </summary>
    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            OnClose();
			PopupUtil.Show("error_nointernet");
        }
        else if(PlayerData.HasVIPSubscription)
        {
            OnClose();
        }
		PackHighlightEffect.SetHighlightEffect(false);
    }
	public override void ViewWillDisappear(bool animated)
	{
		base.ViewWillDisappear(animated);

		PackHighlightEffect.SetHighlightEffect(true);
	}

	/// <summary>
	/// A female selection uses the female sprites and any other value uses the male ones; a missing
	/// image or sprite leaves that image unchanged.
	/// </summary>
	void UpdateImages()
	{
		Sex sex = PlayerData.CharacterSkinSelections.GetSelectedGender();

		if(sex == Sex.Female)
		{
			if(leftImage != null && femaleLeftImage != null)
			{
				leftImage.sprite = femaleLeftImage;
			}

			if (rightImage != null && femaleRightImage != null)
			{
				rightImage.sprite = femaleRightImage;
			}
		}
		else
		{
			if(leftImage != null && maleLeftImage != null)
			{
				leftImage.sprite = maleLeftImage;
			}

			if(rightImage != null && maleRightImage != null)
			{
				rightImage.sprite = maleRightImage;
			}
		}
	}
	/// <summary>
	/// A product that can't be found leaves its price empty. The footer and terms translations both
	/// receive the weekly price as their {0} argument.
	/// </summary>
	void UpdatePrices()
	{
		Product weeklyProduct = UnityIAP.GetProductByIAPId(IAPProductManager.SubscriptionWeekly);
		Product monthlyProduct = UnityIAP.GetProductByIAPId(IAPProductManager.OldSubscriptionMonthly);
		Product yearlyProduct = UnityIAP.GetProductByIAPId(IAPProductManager.OldSubscriptionYearly);
		string weeklyPriceString = string.Empty;
		string monthlyPriceString = string.Empty;
		string yearlyPriceString = string.Empty;
		if (weeklyProduct != null)
		{
			weeklyPriceString = weeklyProduct.metadata.localizedPriceString;
		}
		if (monthlyProduct != null)
		{
			monthlyPriceString = monthlyProduct.metadata.localizedPriceString;
		}
		if (yearlyProduct != null)
		{
			yearlyPriceString = yearlyProduct.metadata.localizedPriceString;
		}
		if (weeklyPriceText != null)
		{
			weeklyPriceText.text = weeklyPriceString;
		}
		if (monthlyPriceText != null)
		{
			monthlyPriceText.text = monthlyPriceString;
		}
		if (yearlyPriceText != null)
		{
			yearlyPriceText.text = yearlyPriceString;
		}
		if (footerText != null)
		{
			footerText.text = string.Format(TSLocalization.GetTranslation("subscription_footer_txt"), weeklyPriceString);
		}
		if (termsText != null)
		{
			termsText.text = string.Format(TSLocalization.GetTranslation("subscription_terms_2_android_txt"), weeklyPriceString);
		}
	}
    
	/// <summary>
	/// A message that parses as an integer counts as a completed purchase: the subscription status
	/// is rechecked and the click is logged. Any other message is logged as an error and shown
	/// through UnityIAP's error popup. The popup closes in both cases.
	/// </summary>
	void OnIAPPurchaseCallback(string msg, string subscriptionTxt)
    {
        UnityIAP.IsPurchasing = false;

        if(purchasingOverlayGameObject != null)
        {
            purchasingOverlayGameObject.SetActive(false);
        }

        int pack_id = 0;
        if (int.TryParse(msg, out pack_id))
        {
            UnityIAP.ForceSubscriptionCheck();

            string subsriptionErrorTxt = "Purchased Subscription : " + subscriptionTxt;
            UREvents.TrackClickedSubscriptionPopup(subsriptionErrorTxt);
            FabricEvents.LogClickedSubscriptionPopup(subsriptionErrorTxt);

            OnClose();
        }
        else
        {
            OnClose();
            Debug.LogError("OnPurchaseCallback: " + msg);

            UnityIAP.ShowErrorPopupForMessage(msg);
        }
    }

    public void OnClickedCloseButton()
    {
        string subsriptionErrorTxt = "Close Button Click";
        UREvents.TrackClickedSubscriptionPopup(subsriptionErrorTxt);
        FabricEvents.LogClickedSubscriptionPopup(subsriptionErrorTxt);

        OnClose();
    }
	/// <summary>
	/// When offline, the popup closes with an error. An uninitialized store, or one that can't take
	/// payments, returns silently and leaves the popup open. The overlay and IsPurchasing are set
	/// before Purchase so that the callback can clear them.
	/// </summary>
	public void OnClickedWeeklySubscription()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OnClose();
			PopupUtil.Show("error_nointernet");
			return;
		}

		if (!UnityIAP.IsInitialized || !UnityIAP.CanMakePayments)
        {
            return;
        }

        if(purchasingOverlayGameObject != null)
        {
            purchasingOverlayGameObject.SetActive(true);
        }

        UnityIAP.IsPurchasing = true;

		string subsriptionErrorTxt = "Free/Weekly Button Click";
		UREvents.TrackClickedSubscriptionPopup(subsriptionErrorTxt);
		FabricEvents.LogClickedSubscriptionPopup(subsriptionErrorTxt);

		UnityIAP.Purchase(IAPProductManager.SubscriptionWeekly, (String msg) => OnIAPPurchaseCallback(msg, "Free/Weekly"));
    }

    /// <summary>
    /// Same flow as the weekly button, for the monthly product.
    /// </summary>
    public void OnClickedMonthlySubscription()
    {
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OnClose();
			PopupUtil.Show("error_nointernet");
			return;
		}

		if (!UnityIAP.IsInitialized || !UnityIAP.CanMakePayments)
        {
            return;
        }

        if(purchasingOverlayGameObject != null)
        {
            purchasingOverlayGameObject.SetActive(true);
        }

        UnityIAP.IsPurchasing = true;

        string subsriptionErrorTxt = "Monthly Button Click";
        FabricEvents.LogClickedSubscriptionPopup(subsriptionErrorTxt);
        UREvents.TrackClickedSubscriptionPopup(subsriptionErrorTxt);

		UnityIAP.Purchase(IAPProductManager.OldSubscriptionMonthly, (String msg) => OnIAPPurchaseCallback(msg, "Monthly"));
    }
    /// <summary>
    /// Same flow as the weekly button, for the yearly product.
    /// </summary>
    public void OnClickedYearlySubscription()
    {
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OnClose();
			PopupUtil.Show("error_nointernet");
			return;
		}
		if (!UnityIAP.IsInitialized || !UnityIAP.CanMakePayments)
        {
            return;
        }

        if(purchasingOverlayGameObject != null)
        {
            purchasingOverlayGameObject.SetActive(true);
        }

        UnityIAP.IsPurchasing = true;

        string subsriptionErrorTxt = "Yearly Button Click";
        UREvents.TrackClickedSubscriptionPopup(subsriptionErrorTxt);
        FabricEvents.LogClickedSubscriptionPopup(subsriptionErrorTxt);

		UnityIAP.Purchase(IAPProductManager.OldSubscriptionYearly, (String msg) => OnIAPPurchaseCallback(msg, "Yearly"));
    }

    /// <summary>
    /// Opens the privacy policy page through Application.OpenURL.
    /// </summary>
    public void OnClickedPrivacyPolicyText()
    {
        Application.OpenURL("http://www.studio.example/mobile-apps-privacy-policy/");
    }

    public void OnClickedTermsPolicyText()
    {
        Application.OpenURL("http://www.studio.example/terms-of-use/");
    }
	/// <summary>
	/// Checks that the localization instance still exists before removing the handler added in
	/// Start.
	/// </summary>
	void OnDestroy()
	{
		if (TSLocalization.Instance != null)
		{
			TSLocalization.Instance.OnLocalizationUpdated -= UpdatePrices;
		}
	}
}
