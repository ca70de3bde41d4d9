using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Pack row from the data sheet: what the pack shows and the General reward key it grants.
/// </summary>
[Serializable]
public class DataIAPPack
{
    public int id;
    public string packType;
    public bool isActive;
    public ObscuredString iap;
    public string iapOldPrice;
    public ObscuredString limitedOfferIap;
    public string limitedOfferKey;
    public string titleKey;
    public string flavorTextKey;
    public string ribbonTextKey;
    public string packRewardKey;
    public bool genderSpecificReward;
    public bool shouldShowBanner;
    public bool highlightCell;
    public bool showPreviewStatPanel;
    public bool showAnimatedPreview;
    public bool showAutomatically;

    public DataIAPPack()
    {
    }

    public DataIAPPack(RawDataSheet.RawDataIAPPack data)
    {
        id = data.id;
        packType = data.packType;
        isActive = data.isActive;
        iap = data.iap;
        iapOldPrice = data.iapOldPrice;
        // Like the store items, limited offers are only loaded while sales are on.
        if (Constants.C_IAP_SALES_ENABLED)
        {
            limitedOfferIap = data.limitedOfferIap;
            limitedOfferKey = data.limitedOfferKey;
        }
        titleKey = data.titleKey;
        flavorTextKey = data.flavorTextKey;
        ribbonTextKey = data.ribbonTextKey;
        packRewardKey = data.packRewardKey;
        genderSpecificReward = data.genderSpecificReward;
        shouldShowBanner = data.shouldShowBanner;
        highlightCell = data.highlightCell;
        showPreviewStatPanel = data.showPreviewStatPanel;
        showAnimatedPreview = data.showAnimatedPreview;
        showAutomatically = data.showAutomatically;
    }
}
