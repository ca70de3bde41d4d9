/*
 * Displays one selectable item (a character, a ride or a pack) for a SelectableTableViewHandler.
 * SetData stores the owner and item, and RefreshCellView reruns UpdateValues. UpdateValues asks
 * the owner for the unlocked and selected state and reads pack data from the sheet for ribbons,
 * sale banners and highlight. It then picks the background sprite and its alpha through
 * UpdateBackgroundImage and sets the lock icons. Clicks go back to the owner through
 * OnCellClicked, throttled by a timestamp shared by all cells.
 */
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class SelectableTableViewCell : EnhancedScrollerCellView {

    [SerializeField]
    private CellLockIcons lockIcons = null;

    [SerializeField]
    private PackHighlightEffect highlightEffectsContainer = null;

    [Header("Texts")]
    [SerializeField]
    private Text textExclusive = null;
    [SerializeField]
    private Image backgroundImageSelectable = null;
    [SerializeField]
    private Sprite notAvailableSprite = null;

    [Header("GameObjects")]
    [SerializeField]
    private GameObject imageSelectedIndicator = null;
    [SerializeField]
    private GameObject onSaleBanner = null;
    [SerializeField]
    private GameObject imageAmountBanner = null;
    [SerializeField]
    private GameObject vipbadgeGameObject = null;

    [Header("External objects")]
    [SerializeField]
    private PackIcons packIcons = null;

    // Reference to 'this' owner;

    private SelectableTableViewHandler owner;
    /// <summary>
    /// Item last passed to SetData; every refresh and click reads from it.
    /// </summary>
    private DataSelectable cachedData;
    private bool isSelected;

    /// <summary>
    /// Static, so the throttle spans every instance: an accepted click on any cell starts the
    /// window for all of them.
    /// </summary>
    private static float lastClickTimeStamp = 0;
    private float minClickInterval = 0.2f;



    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    public void SetData(SelectableTableViewHandler owner, DataSelectable selectable) {
        this.owner = owner;
        this.cachedData = selectable;

        this.UpdateValues();
    }

    public override void RefreshCellView() {
        base.RefreshCellView();
        this.UpdateValues();
    }

    private void UpdateValues() {
        // True when the item is neither a DataCharacter nor a DataRide; the branch that follows
        // draws such items with isPackCell set to true.
        bool isNotPackCell = !(this.cachedData is DataCharacter || this.cachedData is DataRide);
        bool unlockedBeforeNewCharactersUnlocked = false;

        // Characters and rides consult their pack only when cellPackIndex is set; -1 means none.
        bool checkPackInfo = !isNotPackCell && this.cachedData.cellPackIndex != -1;

        string ribbonTextKey = "exclusive_text";

        bool isUnlocked = owner.IsUnlocked(this.cachedData.identifier);
        isSelected = owner.IsSelected(this.cachedData.identifier);

        // Check whether the Pack has a 'new' Text mesh or not. If so, check whether the selectable inside is new.
        if (isNotPackCell || checkPackInfo)
        {
            DataIAPPack dataIAPPack = this.DataSheet.IAPPacks.GetById(this.cachedData.cellPackIndex);
            if (dataIAPPack != null)
            {
                // A non-empty ribbon key on the pack turns the ribbon flag on. For characters and
                // rides the flag is then narrowed to whether this identifier is among the pack's
                // gender-specific rewards.
                unlockedBeforeNewCharactersUnlocked = !string.IsNullOrEmpty(dataIAPPack.ribbonTextKey);
                ribbonTextKey = dataIAPPack.ribbonTextKey;
                if (checkPackInfo)
                {
                    if (unlockedBeforeNewCharactersUnlocked)
                    {
                        string genderSpecificRewardKey = this.DataSheet.IAPPacks.GetGenderSpecificRewardKey((int)dataIAPPack.id);
                        unlockedBeforeNewCharactersUnlocked = this.DataSheet.General.RewardIsInRewardKey(genderSpecificRewardKey, this.cachedData.identifier);
                    }
                }
            }
        }

        bool showVipBadge = !isUnlocked;
        // Vip badge hide for now, managed by us
        showVipBadge = false;
        if (this.vipbadgeGameObject != null)
        {
            this.vipbadgeGameObject.SetActive(showVipBadge);
        }

        if (this.textExclusive != null) {
            // The ribbon shows only for locked items whose flag survived the checks above, using
            // the translated ribbon key.
            textExclusive.gameObject.SetActive(unlockedBeforeNewCharactersUnlocked && !isUnlocked);
            if (unlockedBeforeNewCharactersUnlocked && !isUnlocked) {
                string newText = TSLocalization.GetTranslation(ribbonTextKey);
                textExclusive.text = newText;
            }
        }

        // Pack will always be shown as unlocked
        if (isNotPackCell) {
            if (imageSelectedIndicator != null) {
                imageSelectedIndicator.SetActive(false);
            }

            DataIAPPack dataIAPPack = this.DataSheet.IAPPacks.GetById(this.cachedData.cellPackIndex);
            if (dataIAPPack != null) {
                // A limited offer counts as live only while its key is on cooldown in the player
                // data.
                bool isLimitedTimeOfferPackAndIsBeingDisplayed = !String.IsNullOrEmpty(dataIAPPack.limitedOfferKey) &&
                                                                 PlayerData.CooldownTimes.IsOnCooldown(dataIAPPack.limitedOfferKey);

                if (highlightEffectsContainer != null) {
                    // Highlight needs both the pack's highlightCell flag and a live limited offer.
                    highlightEffectsContainer.enabled = dataIAPPack.highlightCell
                                                    ? isLimitedTimeOfferPackAndIsBeingDisplayed
                                                    : false;
                }

                // The sale banner shows for a live limited offer or when the pack has an old price
                // set.
                bool showOnSaleBanner = isLimitedTimeOfferPackAndIsBeingDisplayed || !String.IsNullOrEmpty(dataIAPPack.iapOldPrice);
                if (onSaleBanner != null) {
                    onSaleBanner.SetActive(showOnSaleBanner);
                }
            }

            UpdateBackgroundImage(true);
        } else {
            if (highlightEffectsContainer != null) {
                // Characters and rides take the highlight flag straight from their data, and the
                // selected indicator follows the owner's selection.
                highlightEffectsContainer.enabled = cachedData.highlightEffect;
            }
            if (imageSelectedIndicator != null) {
                imageSelectedIndicator.SetActive(isSelected);
            }

            if (cachedData == null) {
                return;
            }

            UpdateBackgroundImage(false);

            if (imageAmountBanner != null) {
                imageAmountBanner.SetActive(false);
            }
        }

        if (this.lockIcons != null)
        {
            // Lock icons are set only for characters and rides; other cells leave them unchanged.
            if (this.cachedData is DataCharacter)
            {
                this.lockIcons.SetValues(IdentifierType.Character, this.cachedData.identifier, unlockedBeforeNewCharactersUnlocked);
            }
            else if (this.cachedData is DataRide)
            {
                this.lockIcons.SetValues(IdentifierType.Ride, this.cachedData.identifier, unlockedBeforeNewCharactersUnlocked);
            }
        }
    }

    /// <summary>
    /// Characters and rides load their large image, while packs get a thumbnail from packIcons. If
    /// no sprite results, or a pack cell has no packIcons, notAvailableSprite is used. Locked
    /// characters and rides are drawn at alpha 0.5; pack cells and unlocked items at 1.
    /// </summary>
    private void UpdateBackgroundImage(bool isPackCell) {
        if (backgroundImageSelectable != null) {
            Sprite sprite = null;
            if (!isPackCell) {
                string imagePath = this.cachedData.GetLargeImagePath();
                sprite = TRResources.Load<Sprite>(imagePath);
            } else if (packIcons != null) {
                DataIAPPack dataIAPPack = this.DataSheet.IAPPacks.GetById(cachedData.cellPackIndex);
                sprite = packIcons.GetSpriteThumbByPack(dataIAPPack);
            }

            if (sprite != null) {
                backgroundImageSelectable.sprite = sprite;
            } else {
                backgroundImageSelectable.sprite = notAvailableSprite;
            }

            bool isUnlocked = owner.IsUnlocked(this.cachedData.identifier) || isPackCell;
            Color color = backgroundImageSelectable.color;
            color.a = isUnlocked ? 1f : 0.5f;
            backgroundImageSelectable.color = color;
        }
    }

    public void OnCellClicked() {
        // Uses unscaled time, so the throttle ignores timeScale. Example: a click accepted at
        // 10.00 s blocks clicks until 10.20 s; one at 10.15 s is dropped without moving the
        // timestamp, and one at 10.25 s goes through.
        if (Time.unscaledTime - lastClickTimeStamp < minClickInterval) {
            return;
        } else {
            lastClickTimeStamp = Time.unscaledTime;
        }

        owner.OnCellClicked(this.cachedData);
    }
}
