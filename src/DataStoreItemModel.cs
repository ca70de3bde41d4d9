using System;
using System.Collections.Generic;

[Serializable]
public class DataStoreItemModel
{
	public List<DataStoreItem> data = new List<DataStoreItem>();

	public DataStoreItemModel()
	{
	}

	public DataStoreItemModel(List<DataStoreItem> data)
	{
		this.data = data;
	}

	/// <summary>
	/// The limited offer IAP of the item whose offer runs under that cooldown key; empty if none.
	/// </summary>
	public string GetStoreIAPByLimitedOffeyKey(string limitedOfferKey)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].limitedOfferKey == limitedOfferKey)
			{
				return this.data[i].limitedOfferIap;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// The item sold by that IAP, as its normal or its limited offer product.
	/// </summary>
	public DataStoreItem GetStoreItemByIAP(string iap)
	{
		if (string.IsNullOrEmpty(iap))
		{
			return null;
		}
		for (int i = 0; i < this.data.Count; i++)
		{
			if ((string)this.data[i].iap == iap || (string)this.data[i].limitedOfferIap == iap)
			{
				return this.data[i];
			}
		}
		return null;
	}
}
