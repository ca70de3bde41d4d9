/*
 * Drives a strip of limited-time offer buttons: two pack offers, one store item and a fallback
 * pack. Start hides every button and resolves the offer ids from the data sheet, and OnEnable
 * picks the fallback pack id from the selected character gender. ShowButtons activates the object
 * and runs a coroutine that shows or hides each button from cooldown state and purchase history.
 * The fallback button is only considered when no offer branch was entered. The click handlers open
 * the shared popups with the resolved ids.
 */
using UnityEngine;
using UnityEngine.UI;

public class LimitedTimeOfferView : MonoBehaviour
{
    [SerializeField] private IAPPackView packButtonView1;
    [SerializeField] private IAPPackView packButtonView2;
    [SerializeField] private IAPStoreView storeButtonView;
    [SerializeField] private IAPPackView fallbackPackbuttonView;

    [HeaderAttribute("External elements")]
    [SerializeField] private IAPPackView packItemPopup;
    [SerializeField] private IAPStoreView storeItemPopup;

    [SerializeField] private bool showPackOffer1 = true;
    [SerializeField] private bool showPackOffer2 = true;
    [SerializeField] private bool showStore = true;

    private int packId1 = -1;
    private int packId2 = -1;
    /// <summary>
    /// int.MinValue marks that OnEnable has not yet set a fallback id; in that case the coroutine
    /// skips the fallback button.
    /// </summary>
    private int packIdFallback = int.MinValue;

    private string iapToShow = string.Empty;

    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    public bool IsShowing
    {
        // Only the first pack view and the store view are consulted; the second pack view and the
        // fallback view do not count.
        get { return packButtonView1.IsShowing || storeButtonView.IsShowing; }
    }    

    private void Start()
    {
        packButtonView1.gameObject.SetActive(false);
        packButtonView2.gameObject.SetActive(false);
        storeButtonView.gameObject.SetActive(false);
        fallbackPackbuttonView.gameObject.SetActive(false);

        // A result of -1 is treated as not found; it is logged below and checked again in the
        // coroutine.
        packId1 = DataSheet.IAPPacks.GetPackIdByLimitedOfferKey("limited_offer_pack_2");
        packId2 = DataSheet.IAPPacks.GetPackIdByLimitedOfferKey("limited_offer_pack_1");
        iapToShow = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");

        if (string.IsNullOrEmpty(iapToShow))
        {
            Debug.LogError("No iapToShow has been set, Please verify that het STOREITEMS tab in the datasheet has been set up correctly. ");
        }

        if (packId1 == -1)
        {
            Debug.LogError("No packid 1 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
        }

        if (packId2 == -1)
        {
            Debug.LogError("No packid 2 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
        }

    }

    private void OnEnable()
    {
        if (PlayerData.CharacterSkinSelections.GetSelectedGender() == Sex.Female)
        {
            // Runs each time the object is enabled, so a gender change between showings takes
            // effect on the next activation.
            packIdFallback = DataSheet.Settings.GetInt("limited_time_is_over_girl_pack_id");
        }
        else
        {
            packIdFallback = DataSheet.Settings.GetInt("limited_time_is_over_boy_pack_id");
        }
    }

    public void ShowButtons()
    {
        // Any tutorial state other than -1 suppresses the offers entirely.
        if (TutorialManager.TutorialState != -1)
            return;

        PackHighlightEffect.SetHighlightEffect(true);

        // StartCoroutine needs an active GameObject, and enabling it here also runs OnEnable,
        // which sets the fallback id.
        if (gameObject.activeSelf == false)
            gameObject.SetActive(true);

        // The routine starts if any of the three main buttons is not showing. It re-evaluates all
        // of them, so buttons that are already visible are shown again or hidden as their state
        // requires.
        if (packButtonView1.IsShowing == false || packButtonView2.IsShowing == false || storeButtonView.IsShowing == false)
            StartCoroutine(ShowTimedPackRoutine());
    }

    private System.Collections.IEnumerator ShowTimedPackRoutine()
    {
        yield return null; // Wait 1 frame, so onEnable functioncalls that could modify packIdFallback could finish first

        bool packOffer1IsShown = false;
        bool packOffer2IsShown = false;
        bool packStoreIsShown = false;

        // An offer is considered only while its cooldown key is active; otherwise a visible button
        // is hidden.
        if (showPackOffer1 && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_pack_1"))
        {
            if (packId1 == -1)
            {
                Debug.LogError("No packid 1 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
                // yield break ends the whole routine, so the later offers and the fallback are not
                // evaluated either.
                yield break;
            }

            // The button appears only if neither the pack nor its contents were bought. Otherwise
            // it is hidden if visible, but the branch still sets a flag and so blocks the
            // fallback.
            if (PlayerData.Packs.DidBuyPack(packId1) == false
                && PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packId1)) == false)
            {
                packButtonView1.ShowPurchaseButton(packId1);
            }
            else if (packButtonView1.IsShowing)
            {
                packButtonView1.Hide();
            }

            packOffer1IsShown = true;
        }
        else if (packButtonView1.IsShowing)
        {
            packButtonView1.Hide();
        }

        if (showPackOffer2 && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_pack_2"))
        {
            if (packId2 == -1)
            {
                Debug.LogError("No packid 2 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
                yield break;
            }

            if (PlayerData.Packs.DidBuyPack(packId2) == false
                && PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packId2)) == false)
            {
                packButtonView2.ShowPurchaseButton(packId2);
            }
            else if (packButtonView2.IsShowing)
            {
                packButtonView2.Hide();
            }

            packOffer1IsShown = true;
        }
        else if (packButtonView2.IsShowing)
        {
            packButtonView2.Hide();
        }

        if (showStore && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds"))
        {
            if(string.IsNullOrEmpty(iapToShow))
            {
                Debug.LogError("No iapToShow has been set, Please verify that het STOREITEMS tab in the datasheet has been set up correctly. ");
                yield break;
            }

            // Unlike the packs, the store item is shown without a purchase check.
            storeButtonView.ShowPurchaseButton(iapToShow, true, null);

            packStoreIsShown = true;
        }
        else if (storeButtonView.IsShowing)
        {
            storeButtonView.Hide();
        }
        
        // Each entered branch above sets a flag, so this runs only when no offer was in its
        // cooldown window.
        if(packOffer1IsShown == false && packOffer2IsShown == false && packStoreIsShown == false)
        {
            if(packIdFallback == int.MinValue)
            {
                yield break;
            }

            // The fallback is hidden once the pack or its contents were bought.
            if (PlayerData.Packs.DidBuyPack(packIdFallback)
                || PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packIdFallback)))
            {
                fallbackPackbuttonView.Hide();
            }
            else
            {
                fallbackPackbuttonView.ShowPurchaseButton(packIdFallback);
            }
        }
    }

    public void Hide()
    {
        if(packButtonView1.IsShowing)
            packButtonView1.Hide();

        if (packButtonView2.IsShowing)
            packButtonView2.Hide();

        if (storeButtonView.IsShowing)
            storeButtonView.Hide();

        // Deactivating the object also stops any coroutine it started, so a pending show routine
        // does not continue afterwards.
        gameObject.SetActive(false);
    }

    public void OnOpenPack1PopupClicked()
    {
        // Opens the shared pack popup for the resolved id with a fixed source label; the other
        // handlers do the same for their own offer.
        packItemPopup.ShowPurchaseButton(packId1, "Bottom Limited Offer Buttons");
    }

    public void OnOpenPack2PopupClicked()
    {
        packItemPopup.ShowPurchaseButton(packId2, "Bottom Limited Offer Buttons");
    }

    public void OnOpenFallbackPackPopupClicked()
    {
        packItemPopup.ShowPurchaseButton(packIdFallback, "Bottom Limited Offer Buttons");
    }

    public void OnOpenStorePopupClicked()
    {
        storeItemPopup.ShowPurchaseButton(iapToShow, true, null);
    }
}
