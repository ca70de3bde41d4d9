/*
 * Store entry copied from a raw sheet row, with costs and IAP ids held in obscured types.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataStoreItem
{
    public int id;
    public ObscuredString category;
    public string name;
    public ObscuredInt value;
    public string description;
    public ObscuredInt costDiamonds;
    public ObscuredInt costGold;
    public ObscuredString iap;
    public ObscuredString limitedOfferIap;
    public string limitedOfferKey;
    public string discount;

    public DataStoreItem(RawDataSheet.RawDataStoreItem data)
    {
        id = data.id;
        category = data.category;
        name = data.name;
        value = data.value;
        description = data.description;
        costDiamonds = data.costDiamonds;
        costGold = data.costGold;
        iap = data.iap;
        // The limited-offer IAP and key are copied only when Constants.C_IAP_SALES_ENABLED is
        // true; otherwise they stay at their defaults.
        if (Constants.C_IAP_SALES_ENABLED)
        {
            limitedOfferIap = data.limitedOfferIap;
            limitedOfferKey = data.limitedOfferKey;   
        }
        discount = data.discount;
    }
}
