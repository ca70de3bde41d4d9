/*
 * Offer popup shown after a player tries out a character or ride, selling it at half price in
 * diamonds or through an in-app purchase. Show stores caller callbacks and runs UpdateValues,
 * which reads the pending try-out identifier from PlayerData, fills prices, texts and the image,
 * and then clears the identifier so the offer appears once. The purchase handlers use the
 * identifier and diamond cost cached by UpdateValues. On success, the item is unlocked, selected
 * and loaded onto the current player, and the success callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TSGUI;

public sealed class TryOutOfferPopup : MonoBehaviour
{
    [Header("Effects")]
    [SerializeField]
    private List<TSEffectsGroup> inEffects;
    [SerializeField]
    private List<TSEffectsGroup> outEffects;

    [Header("Parent Gameobjects")]
    [SerializeField]
    private GameObject onsaleBannerParentObj;

    [Header("Button Elements")]
    [SerializeField]
    private ButtonContainer buttonContainerGoldDiamondBuySkin;
    [SerializeField]
    private GameObject buyIAPParentObj;

    [Header("Texts")]
    [SerializeField]
    private Text iapPriceText;
    [SerializeField]
    private Text messageText;

    [Header("Images")]
    [SerializeField]
    private Image imageTryOutOffer;

    /// <summary>
    /// Copied from PlayerData in UpdateValues and kept after PlayerData's copy is cleared, so the
    /// purchase handlers still know what is being sold.
    /// </summary>
    private string latestTryingOutIdentifier;
    private bool wasTryingCharacter = false;
    private bool wasTryingRide = false;

    /// <summary>
    /// Fraction taken off the diamond price. 0.5 halves it.
    /// </summary>
    private float discount = 0.5f;
    /// <summary>
    /// In-app product id of the offered item. It stays empty when the item has no such product.
    /// </summary>
    private string iap = string.Empty;
    /// <summary>
    /// Discounted diamond price computed in UpdateValues. It is used for both the affordability
    /// check and the purchase.
    /// </summary>
    private int cachedDiamondCost;

    //Properties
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

    private ResourceLoader ResourceLoader
    {
        get
        {
            return ResourceLoader.Instance;
        }
    }

    // Callbacks
    private Action onPurchaseSuccessCallback;
    private Action<int> notEnoughDiamondsCallback;

    /// <summary>
    /// Set one frame after Show and cleared by Hide or DisableGameObject. It keeps in-effects and
    /// out-effects from replaying while already in that state.
    /// </summary>
    public bool IsShowing
    {
        get;
        private set;
    }

    /// <summary>
    /// Callbacks are stored before UpdateValues so the purchase handlers invoke the ones from the
    /// latest Show.
    /// </summary>
    public void Show(Action onPurchaseSuccessCallback, Action<int> notEnoughDiamondsCallback)
    {
        this.onPurchaseSuccessCallback = onPurchaseSuccessCallback;
        this.notEnoughDiamondsCallback = notEnoughDiamondsCallback;

        UpdateValues();

        gameObject.SetActive(true);
        StartCoroutine(ShowRoutine());
    }

    private IEnumerator ShowRoutine()
    {
        if (!IsShowing)
        {
            // Waits one frame after activation before marking the popup shown and playing the
            // in-effects.
            yield return null;

            IsShowing = true;
            for (int i = 0; i < inEffects.Count; i++)
            {
                inEffects[i].Play();
            }
        }
    }

    /// <summary>
    /// Only plays the out-effects. Deactivation happens separately in DisableGameObject.
    /// </summary>
    public void Hide()
    {
        if (IsShowing)
        {
            IsShowing = false;
            for (int i = 0; i < outEffects.Count; i++)
            {
                outEffects[i].Play();
            }
        }
    }

    public void DisableGameObject()
    {
        IsShowing = false;
        this.gameObject.SetActive(false);
    }

    [Serializable]
    private class ButtonContainer
    {
        public GameObject objectContainer;
        public Text textButtonDiamonds;
        public Text textButtonDiamondsCrossedOut;

        /// <summary>
        /// Puts the discounted price on the main label and the original price on the crossed-out
        /// label. Null labels are skipped.
        /// </summary>
        public void UpdateCosts(int normalDiamondCost, int discountDiamondCost)
        {
            if (textButtonDiamonds != null)
            {
                textButtonDiamonds.text = discountDiamondCost.ToString();
            }

            if (textButtonDiamondsCrossedOut != null)
            {
                textButtonDiamondsCrossedOut.text = normalDiamondCost.ToString();
            }
        }
    }

    private void UpdateValues()
    {
        latestTryingOutIdentifier = PlayerData.TryOuts.LatestTryingOutIdentifier;
        // With no pending try-out, the method returns before touching any widget. Cached fields
        // and widgets keep whatever an earlier call set.
        if (string.IsNullOrEmpty(latestTryingOutIdentifier))
        {
            return;
        }

        // Character and ride identifiers are told apart by IdentifierUtil. An identifier that is
        // neither leaves the cost at 0, the image path empty and no in-app product.
        this.wasTryingCharacter = IdentifierUtil.IsCharacterId(latestTryingOutIdentifier);
        this.wasTryingRide = IdentifierUtil.IsRideId(latestTryingOutIdentifier);

        int normalDiamondCost = 0;
        string image = string.Empty;
        bool anyInAppPurchase = false;
        if (wasTryingCharacter)
        {
            DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(latestTryingOutIdentifier);
            normalDiamondCost = character.diamondCost;
            image = character.GetLargeImagePath();
            anyInAppPurchase = !String.IsNullOrEmpty(character.iap);
            iap = character.iap;
        }
        else if(wasTryingRide)
        {
            DataRide ride = DataSheet.Rides.GetRideByIdentifier(latestTryingOutIdentifier);
            normalDiamondCost = ride.diamondCost;
            image = ride.GetLargeImagePath();
            anyInAppPurchase = !String.IsNullOrEmpty(ride.iap);
            iap = ride.iap;
        }

        // Update the Diamond value(s)
        if (!anyInAppPurchase)
        {
            // Example: a cost of 45 becomes RoundToInt(22.5), which is 22 because Mathf.RoundToInt
            // rounds halves to even. A cost of 100 becomes 50.
            int discountDiamondCost = Mathf.RoundToInt(normalDiamondCost - normalDiamondCost * discount);
            buttonContainerGoldDiamondBuySkin.UpdateCosts(normalDiamondCost, discountDiamondCost);
            this.cachedDiamondCost = discountDiamondCost;

            // Only update the on sale banner
            if (onsaleBannerParentObj != null)
            {
                onsaleBannerParentObj.SetActive(true);
            }

            // Update the description text
            if (messageText != null)
            {
                messageText.text = TSLocalization.GetTranslation("popup_tryout_description_txt");
            }
        }
        // Update to iap value
        else if (iapPriceText != null)
        {
            Product product = UnityIAP.GetProductByIAPId(iap);
            if (product != null)
            {
                // Uses the store's localized price when the product is known, and a generic buy
                // label otherwise.
                iapPriceText.text = product.metadata.localizedPriceString;
            }
            else
            {
                iapPriceText.text = TSLocalization.GetTranslation("common_buy_btn");
            }

            // Only update the i.a.p banner
            if (onsaleBannerParentObj != null)
            {
                onsaleBannerParentObj.SetActive(false);
            }

            // Update the iap description text
            if (messageText != null)
            {
                messageText.text = TSLocalization.GetTranslation("special_ride_txt");
            }
        }

        // Show or hide the i.a.p. purchase button
        if (buyIAPParentObj != null)
        {
            // Exactly one purchase route is visible: the in-app button when the item has a product
            // id, otherwise the diamond buttons.
            buyIAPParentObj.SetActive(anyInAppPurchase);
        }

        if (buttonContainerGoldDiamondBuySkin != null)
        {
            buttonContainerGoldDiamondBuySkin.objectContainer.SetActive(!anyInAppPurchase);
        }

        // Update image
        if (imageTryOutOffer != null)
        {
            // The image stays hidden until the sprite load callback assigns it.
            imageTryOutOffer.gameObject.SetActive(false);
            ResourceLoader.LoadSprite(image, sprite =>
            {
                imageTryOutOffer.sprite = sprite;
                imageTryOutOffer.gameObject.SetActive(true);
            });
        }

        // the popup has been shown and we should not show it again this game session, so reset it after we've created it
        PlayerData.TryOuts.LatestTryingOutIdentifier = null;
        // Saved immediately so the cleared identifier persists even if no purchase follows.
        GameController.Instance.SavePlayerData();
    }

    private void OnPurchaseSuccess()
    {
        if (string.IsNullOrEmpty(latestTryingOutIdentifier))
        {
            return;
        }

        // Here the type is read from the identifier's prefix, "CH_" or "RI_". These locals shadow
        // the fields set in UpdateValues.
        bool wasTryingCharacter = StringExt.StringUtil.StartsWithFast(latestTryingOutIdentifier, "CH_");
        bool wasTryingRide = StringExt.StringUtil.StartsWithFast(latestTryingOutIdentifier, "RI_");
        string old_skin_path = null;
        if (wasTryingCharacter)
        {
            DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(latestTryingOutIdentifier);
            // The identifier of the currently selected skin is recorded before selecting the new
            // one, so its resource can be unloaded next.
            old_skin_path = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
            PlayerData.CharacterSkinSelections.SelectSkin(character.identifier);
        }
        else if (wasTryingRide)
        {
            DataRide ride = DataSheet.Rides.GetRideByIdentifier(latestTryingOutIdentifier);
            old_skin_path = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
            PlayerData.RideSkinSelections.SelectSkin(ride.identifier);
        }
        else
        {
            return;
        }

        string new_skin_path = latestTryingOutIdentifier;
        // Swaps the loaded resources. The callback reinitializes the live player only if one
        // exists, passing the loaded data as a character asset or as a ride object.
        ResourceLoader.UnloadAndLoad("Player/Characters/" + old_skin_path, "Player/Characters/" + new_skin_path, (loadData) =>
        {
            Player player = Player.PlayerReference;
            if (player == null)
            {
                return;
            }

            if (wasTryingCharacter)
            {
                player.InitializeCharacter(loadData as CharacterScriptable);
            }
            else if (wasTryingRide)
            {
                player.Init(null, loadData as GameObject);
            }
        });

        GameController.Instance.SavePlayerData();

        // The popup starts hiding and the caller's success callback runs right after the resource
        // swap is requested.
        Hide();
        if (onPurchaseSuccessCallback != null)
        {
            onPurchaseSuccessCallback();
        }
    }

    public void OnPurchaseWithDiamondsClick()
    {
        // When diamonds are short, the caller gets the required amount, for example 50 for a base
        // cost of 100, and no purchase is attempted.
        if (!PlayerData.Currencies.HasEnoughDiamondsForValue(cachedDiamondCost))
        {
            if (notEnoughDiamondsCallback != null)
            {
                notEnoughDiamondsCallback(cachedDiamondCost);
            }
            return;
        }

        bool purchaseComplete = false;
        if (wasTryingCharacter)
        {
            purchaseComplete = PlayerData.CharacterUnlocks.PurchaseCharacterCustomAmount(latestTryingOutIdentifier, cachedDiamondCost, false, "Try-out Purchase", "Try Out Offer");
        }
        else if (wasTryingRide)
        {
            purchaseComplete = PlayerData.RideUnlocks.PurchaseRideCustomAmount(latestTryingOutIdentifier, cachedDiamondCost, false, "Try-out Purchase", "Try Out Offer");
        }

        // The unlock, selection and player update run only when the unlock call reports
        // completion.
        if (purchaseComplete)
        {
            OnPurchaseSuccess();
        }
    }

    public void OnPurchaseIAPClick()
    {
        // If the store is not initialized, re-initialization is requested and a no-internet popup
        // is shown instead of a purchase.
        if (!UnityIAP.IsInitialized)
        {
            UnityIAP.Instance.ReInitialize();
            PopupUtil.Show("error_nointernet", true);
            return;
        }

        if (UnityIAP.IsPurchasing)
        {
            Debug.LogError("Already purchasing!");
            return;
        }

        if (string.IsNullOrEmpty(iap))
        {
            Debug.LogError("No product found to purchase!");
            return;
        }

        // The purchasing flag is raised before the purchase call and lowered first thing in
        // OnIAPPurchaseCallback. This blocks overlapping purchases until a result arrives.
        UnityIAP.IsPurchasing = true;

        if (UnityIAP.CanMakePayments)
        {
            UnityIAP.Purchase(iap, msg =>
            {
                OnIAPPurchaseCallback(msg);
            });
        }
        else
        {
            // When payments are unavailable, the failure reason's name goes through the same
            // callback. It does not parse as a number, so it takes the error path and the flag is
            // lowered.
            OnIAPPurchaseCallback(PurchaseFailureReason.PurchasingUnavailable.ToString());
        }
    }

    private void OnIAPPurchaseCallback(string msg)
    {
        UnityIAP.IsPurchasing = false;

        int value = 0;
        // A message that parses as an integer counts as success, though the parsed value itself is
        // not used. The reward names the try-out identifier as its prize before the shared success
        // path runs.
        if (int.TryParse(msg, out value))
        {
            DataReward prize = new DataReward()
            {
                otherPrizes = latestTryingOutIdentifier
            };

            SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.IAP, prize, "Try Out Offer", string.Empty);
            OnPurchaseSuccess();
        }
        else
        {
            Debug.LogError("OnPurchaseCallback: " + msg);
            // Any other message is logged and turned into an error popup by UnityIAP.
            UnityIAP.ShowErrorPopupForMessage(msg);
        }
    }
}
