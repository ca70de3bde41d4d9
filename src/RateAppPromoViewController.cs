/*
 * Asks the player to rate the app. When RateAppView reports the new rating flow as supported, the
 * view skips its own setup and image, requests a native review as soon as it appears, and closes
 * itself. Otherwise it shows the Android objects and hides the iOS ones, loads the promo texture
 * through ResourceLoader when appearing, and unloads it when disappearing or being destroyed. The
 * pack highlight effect is off while the image is shown. Both buttons ignore taps during
 * navigation transitions.
 */
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public sealed class RateAppPromoViewController : TSViewController
{
	[SerializeField] private GameObject[] androidOnlyObjects = null;

	[SerializeField] private GameObject[] iosOnlyObjects = null;

	[SerializeField] private RawImage imageRateAppPromo;

	private Texture2D loadedImage;

	private bool iosSupportsNewRatingApp;

	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	private ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet; }
	}

	private void Awake()
	{
		// These values are fixed, so the Android objects show and the iOS objects hide on every
		// platform that reaches the loops.
		var showObjectsForAndroid = true;
		var showObjectsForIOS = false;
		iosSupportsNewRatingApp = RateAppView.IsNewRatingSupported();

		if (iosSupportsNewRatingApp)
		{
			return;
		}

		if (androidOnlyObjects != null)
		{
			for (int i = 0; i < androidOnlyObjects.Length; i++)
			{
				if (androidOnlyObjects[i] != null)
				{
					androidOnlyObjects[i].SetActive(showObjectsForAndroid);
				}
			}
		}

		if (iosOnlyObjects != null)
		{
			for (int i = 0; i < iosOnlyObjects.Length; i++)
			{
				if (iosOnlyObjects[i] != null)
				{
					iosOnlyObjects[i].SetActive(showObjectsForIOS);
				}
			}
		}
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		if (iosSupportsNewRatingApp)
		{
			return;
		}

		if (loadedImage == null)
		{
			LoadImage();
		}

		PackHighlightEffect.SetHighlightEffect(false);
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		if (iosSupportsNewRatingApp)
		{
			NativeReviewRequest.RequestReview();
			Back();
		}

		UREvents.SetCurrentScreen("Rate App");
	}

	public override void ViewDidDisappear(bool animated)
	{
		if (iosSupportsNewRatingApp)
		{
			return;
		}

		if (loadedImage != null)
		{
			UnloadImage();
		}

		PackHighlightEffect.SetHighlightEffect(true);

		base.ViewDidDisappear(animated);
	}

	void OnDestroy()
	{
		if (loadedImage != null)
		{
			UnloadImage();
		}
	}

	private void LoadImage()
	{
		// Runs first so a previous texture is released; it does nothing when none is loaded.
		UnloadImage();
		Singleton<ResourceLoader>.Instance.Load("GUI/rate_app_image", OnImageLoaded);
	}

	private void OnImageLoaded(Object loadedObj)
	{
		if (loadedObj != null)
		{
			// The as cast gives null for anything that is not a Texture2D, which leaves the image
			// empty.
			loadedImage = loadedObj as Texture2D;
			imageRateAppPromo.texture = loadedImage;
		}
	}

	private void UnloadImage()
	{
		if (loadedImage != null)
		{
			// Releases both the asset and the loader's entry for the same path.
			Resources.UnloadAsset(loadedImage);
			loadedImage = null;
			Singleton<ResourceLoader>.Instance.Unload("GUI/rate_app_image");
		}
	}

	public void OnPlayClicked()
	{
		if (NavigationController == null || NavigationController.IsInTransition)
		{
			return;
		}

		// The view is closed before RateAppView.OpenRateAppView is called.
		Back();

		RateAppView.OpenRateAppView();
	}

	public void OnNoThanksClicked()
	{
		if (NavigationController == null || NavigationController.IsInTransition)
		{
			return;
		}

		Back();
	}
}
