/*
 * Holds what one store cell shows: title, price text, gold and diamond costs, and the purchase id,
 * with amounts and prices kept in anti-cheat obscured types. Each constructor fills it from a
 * different source: an IAP pack, a video cell, or a data-sheet store item. For a store item the
 * money price stays null until ApplyIAPData fills it from a store product.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Purchasing;

public class StoreProductData
{
	public string category;
	public string title;
	public ObscuredInt value;
	public string description;
	public ObscuredString oldMoneyCost;
	public ObscuredString moneyCost;
	public ObscuredInt diamondCost;
	public ObscuredInt goldCost;
	public DataIAPPack pack;
	
	public string limitedOfferKey;
	public ObscuredString limitedOfferIap;

	public ObscuredString iap;

	public string productImagePath;
	public string discount;
	
	public bool isVIP = false;

	/// <summary>
	/// When both limited-offer fields are set and the offer key is on cooldown, the offer id is
	/// sold and the regular id supplies the old price. Without a matching store product, the
	/// translated buy label is shown as the price.
	/// </summary>
	public StoreProductData( DataIAPPack pack )
	{
		var oldIap = (string)pack.iapOldPrice;

		category = "pack";
		title = pack.titleKey.GetTranslation();
		iap = pack.iap;
		diamondCost = 0;
		goldCost = 0;

		if ( !string.IsNullOrEmpty( pack.limitedOfferKey ) && !string.IsNullOrEmpty( pack.limitedOfferIap )
		                                                   && PlayerData.CooldownTimes.IsOnCooldown( pack.limitedOfferKey ) )
		{
			iap = pack.limitedOfferIap;
			oldIap = pack.iap;
		}

		var item = UnityIAP.GetProductByIAPId( iap );
		var oldItem = UnityIAP.GetProductByIAPId( oldIap );

		if( item != null )
		{
			description = item.metadata.localizedDescription;
			moneyCost = item.metadata.localizedPriceString;

			if( oldItem != null )
			{
				// The old price uses the raw decimal price, not the localized price string.
				oldMoneyCost = oldItem.metadata.localizedPrice.ToString();
			}
		}
		else
		{
			moneyCost = "common_buy_btn".GetTranslation();
			oldMoneyCost = null;
		}

		this.pack = pack;
	}

	public StoreProductData()
	{
	}

	/// <summary>
	/// Only true is accepted, and false throws. The title is the gold reward of the general data
	/// entry, or empty when that entry is missing.
	/// </summary>
	public StoreProductData( bool isVideoCell )
	{
		if ( isVideoCell )
		{
			category = "video";
			productImagePath = "video";
			var generalItem = GameController.DataSheet.General.GetById( "advertisement_watchvideo_store" );
			if ( generalItem != null )
			{
				title = generalItem.rewardData.goldAmount.ToString();
			}
			else
			{
				title = string.Empty;
			}
		}
		else
		{
			throw new System.Exception( "This should never be raised! You did something wrong :(" );
		}
	}

	public StoreProductData( DataStoreItem item, string productImagePath, bool isVideoCell = false )
	{
		category = item.category;

		// Tickets get a translated label; every other category shows the item value as its title.
		if( category == "diamonds" )
		{
			title = item.value.ToString();
		}
		else if( category == "gold" )
		{
			title = item.value.ToString();
		}
		else if( category == "tickets" )
		{
			string basic = "menu_store_refilltickets_item_txt".GetTranslation();
			title = basic;
		}
		else
		{
			title = item.value.ToString();
		}

		value = item.value;
		description = item.description;
		moneyCost = null;
		oldMoneyCost = null;
		diamondCost = item.costDiamonds;
		goldCost = item.costGold;
		iap = item.iap;
		limitedOfferKey = item.limitedOfferKey;
		limitedOfferIap = item.limitedOfferIap;
		discount = item.discount;

		this.productImagePath = productImagePath;
	}

	private PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	/// <summary>
	/// A null product leaves a buy label, no old price and no IAP id. Otherwise category becomes
	/// diamonds and the gold and diamond costs are cleared, so the cell is priced only in money.
	/// </summary>
	public void ApplyIAPData( Product iapItem, Product oldIapItem )
	{
		if ( iapItem == null )
		{
			description = "common_buy_btn".GetTranslation();
			moneyCost = "common_buy_btn".GetTranslation();
			oldMoneyCost = null;
			iap = null;
			return;
		}

		category = "diamonds";
		description = iapItem.metadata.localizedDescription;

		if ( oldIapItem != null )
		{
			oldMoneyCost = iapItem.metadata.localizedPrice.ToString();
			iap = oldIapItem.definition.id;
			moneyCost = oldIapItem.metadata.localizedPriceString;
		}
		else
		{
			iap = iapItem.definition.id;
			oldMoneyCost = null;
			moneyCost = iapItem.metadata.localizedPriceString;
		}

		diamondCost = 0;
		goldCost = 0;
	}

	/// <summary>
	/// Same as the two-product overload, but it has no old-price handling and leaves category
	/// unchanged.
	/// </summary>
	internal void ApplyIAPData( Product iapItem )
	{
		if ( iapItem == null )
		{
			description = "common_buy_btn".GetTranslation();
			moneyCost = "common_buy_btn".GetTranslation();
			oldMoneyCost = null;
			iap = null;
			return;
		}

		description = iapItem.metadata.localizedDescription;
		moneyCost = iapItem.metadata.localizedPriceString;

		diamondCost = 0;
		goldCost = 0;
		iap = iapItem.definition.id;
	}
}
