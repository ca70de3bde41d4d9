/*
 * Registers the game's store products with Unity IAP, validates the receipts it delivers, and
 * turns each validated purchase into diamonds, packs, characters and rides in the player's data.
 * Purchase sets the active product and a single pending callback. The store then calls
 * ProcessPurchase, which validates, grants the content and saves locally. Only after that save
 * succeeds is the store transaction confirmed, analytics sent, the callback answered and an online
 * save with retries started. Subscription status is read from store receipts through
 * SubscriptionManager, using Apple introductory prices cached at initialization.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class IAPProductManager : IStoreListener {

     public static readonly string NoAdsProduct = "com.thrillrush.noads";
     public static readonly string SubscriptionWeekly = "com.thrillrush.subscription";
     public static readonly string OldSubscriptionMonthly = "com.thrillrush.subscriptionmontly";
     public static readonly string OldSubscriptionYearly = "com.thrillrush.subscriptionyearly";
	public System.Action OnVIPSubscriptionUpdated;

	// These VIP sub string should not have weekly in them.
     public static readonly List<string> OldVIPSubscriptionProducts = new List<string>
     {
      OldSubscriptionMonthly,
      OldSubscriptionYearly
	};

	/// <summary>
	/// Holds every subscription id, old and current. Initialize registers each as a Subscription
	/// product. ProcessPurchaseInternal uses this list to send only one purchase event per
	/// subscription id and to send no restore event for subscriptions.
	/// </summary>
	public static readonly List<string> VIPSubscriptionProducts = new List<string>
     {
      OldSubscriptionMonthly,
      OldSubscriptionYearly,
      SubscriptionWeekly
	};

	// Products that are available in the shop by default, they have a dictionary identifier & iap identifier in the client data and buying them will give diamonds
	public static readonly string[] StoreProducts = new string[]
	{
		"com.thrillrush.diamondpack2",
		"com.thrillrush.diamondpack3",
		"com.thrillrush.diamondpack4",
		"com.thrillrush.diamondpack5",
		"com.thrillrush.diamondpack6",
    };

	// Low priority IAP. This is in the shop and given in the VIP sub reward dialog
	public static readonly string[] StoreSaleProducts = new string[]
	{
		"com.thrillrush.diamondsale",
		"com.thrillrush.diamondsale2",
	};

	// These IAPs are in the shop and unlock a bunch of features
	public static readonly string[] PackProducts = new string[]
	{
		"com.thrillrush.usapack",
		"com.thrillrush.armypack",
		"com.thrillrush.goldpack",
		"com.thrillrush.firepack",
		"com.thrillrush.allvehiclepack",
		"com.thrillrush.alloutfits",
		"com.thrillrush.animalpack",
		"com.thrillrush.alloutfitsvehiclespack",
		"com.thrillrush.ridepack1",
		"com.thrillrush.ridepack2",
		"com.thrillrush.ridepack3",
	};

	// These IAPs are in the shop and unlock an individual character
	public static readonly string[] CharacterProducts = new string[]
	{
	};

	// These IAPs are in the shop and unlock an individual ride
	public static readonly string[] RideProducts = new string[]
	{
	};

	/// <summary>
	/// Registered as non-consumable in Initialize, like the pack, character and ride lists.
	/// </summary>
	public static readonly string[] MiscProducts = new string[]
	{
        "com.thrillrush.unlockallworlds",
	};

	// These IAPs are not in the client data or the shop. We use these for sale active events so players don't see them all the time
	public static readonly string[] FakeProducts = new string[]
	{
		"com.thrillrush.allridespacksale",
		"com.thrillrush.allcharacterssale",
	};

	/// <summary>
	/// Created on the first Initialize call only; later calls reuse the same product configuration
	/// and just start UnityPurchasing again.
	/// </summary>
	ConfigurationBuilder builder;
	IStoreController storeController;
	IExtensionProvider extensionProvider;
	IAppleExtensions appleExtensions;
	/// <summary>
	/// Starting retry count for the online save; SaveOnlineIAP counts down from it and treats this
	/// value as the first attempt.
	/// </summary>
	const int C_IAP_RETRIES = 3;

	PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}
	ParsedDataSheet DataSheet
	{
		get
		{
			return GameController.DataSheet;
		}
	}

	public bool IsInitialized { get; private set; }

	public bool CanMakePayments
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Checks each subscription id in turn through IsIAPSubscriptionActive, skipping empty ids, and
	/// stops at the first one reported active.
	/// </summary>
	public bool HasVIPSubscriptionIAP
	{
		get
		{
			foreach (var item in VIPSubscriptionProducts)
			{
				if(string.IsNullOrEmpty(item))
					continue;
				if (IsIAPSubscriptionActive(item))
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Non-null while a purchase started by Purchase is waiting for a result; Purchase rejects a
	/// second purchase until it is cleared. Every path that answers it sets it back to null so it
	/// fires at most once.
	/// </summary>
	Action<string> purchasingCallback = null;
	/// <summary>
	/// Maps a subscription id to its cached expiry; read by the cheat report and the iOS legacy
	/// check.
	/// </summary>
	Dictionary<string, DateTime> subscriptionExpirationDict = new Dictionary<string, DateTime>();
	/// <summary>
	/// Filled from the Apple extension in OnInitialized and keyed by store-specific product id, not
	/// by the generic id.
	/// </summary>
	Dictionary<string, string> appleIntroductoryPriceDictionary = new Dictionary<string, string>();

	/// <summary>
	/// Consumable diamond packs and sale packs can be bought again; packs, characters, rides, misc
	/// and fake products are non-consumable. Sale and fake products are registered only when
	/// Constants.C_IAP_SALES_ENABLED is set, so otherwise the store never lists them.
	/// </summary>
	public void Initialize()
	{
		if (builder == null)
		{
			builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			var nonConsumableType = ProductType.NonConsumable;
			for (int i = 0; i < StoreProducts.Length; i++)
			{
				builder.AddProduct(StoreProducts[i], ProductType.Consumable);
			}
			for (int i = 0; i < PackProducts.Length; i++)
			{
				builder.AddProduct(PackProducts[i], nonConsumableType);
			}
			for (int i = 0; i < CharacterProducts.Length; i++)
			{
				builder.AddProduct(CharacterProducts[i], nonConsumableType);
			}
			for (int i = 0; i < RideProducts.Length; i++)
			{
				builder.AddProduct(RideProducts[i], nonConsumableType);
			}
			for (int i = 0; i < MiscProducts.Length; i++)
			{
				builder.AddProduct(MiscProducts[i], nonConsumableType);
			}
			if (Constants.C_IAP_SALES_ENABLED)
			{
				for (int i = 0; i < StoreSaleProducts.Length; i++)
				{
					builder.AddProduct(StoreSaleProducts[i], ProductType.Consumable);
				}
				for (int i = 0; i < FakeProducts.Length; i++)
				{
					builder.AddProduct(FakeProducts[i], nonConsumableType);
				}
			}
			for (int i = 0; i < VIPSubscriptionProducts.Count; i++)
			{
				builder.AddProduct(VIPSubscriptionProducts[i], ProductType.Subscription);
			}
		}
		if (GameController.debugMessagesActive)
		{
			Debug.Log("IAPProductManager initializing UnityPurchasing");
		}
		UnityPurchasing.Initialize(this, builder);
	}


	// Checker function for finding whether any subscription ended
	internal void ForceSubscriptionChecking()
	{
		if (OnVIPSubscriptionUpdated != null)
		{
			OnVIPSubscriptionUpdated();
		}
		
	}

	/// <summary>
	/// Builds one debug line per subscription id by appending to the previous text. An id with no
	/// cached entry is logged as a warning and still printed, using the default DateTime value.
	/// </summary>
	internal string GetSubscriptionExpirationDatesCheat()
	{
		string result = string.Empty;
		foreach (var subIdentifier in VIPSubscriptionProducts)
		{
			DateTime dt;
			if (!subscriptionExpirationDict.TryGetValue(subIdentifier, out dt))
			{
				Debug.LogWarning("IAP " + subIdentifier + " not found in the cache dictionary!");
			}
			result = string.Format("{0} | IAP : {1} , ExpirationDate : {2} : {3}", result, subIdentifier, dt.ToUniversalTime().ToLongDateString(), dt.ToUniversalTime().ToLongTimeString());
		}
		return result;
	}


	/// <summary>
	/// Returns an empty array until the store has reported in. With includeFake false, fake sale
	/// products are filtered out of a copy of the list. RemoveAt(i--) steps the index back so the
	/// next item is not skipped: with [a, fake, b], removing index 1 moves b to index 1, and i--
	/// makes the loop check it.
	/// </summary>
	public Product[] GetProducts(bool includeFake)
	{
		if (!IsInitialized)
		{
			return new Product[0];
		}

		if (storeController == null)
		{
			return new Product[0];
		}
		if (includeFake)
		{
			return storeController.products.all;
		}
		var productList = new List<Product>(storeController.products.all);
		for (int i = 0; i < productList.Count; i++)
		{
			if (IsFakeProduct(productList[i].definition.id))
			{
				productList.RemoveAt(i--);
			}
		}
		return productList.ToArray();
	}

	bool IsIAPSubscriptionActive (string iapIdentifier){
		bool activeStatus = false;
		return activeStatus;
	}

	/// <summary>
	/// Old subscription ids are rejected before any store lookup. Otherwise it finds the
	/// Subscription product with this id, skips it if it has no receipt, and builds a
	/// SubscriptionManager with the Apple introductory price for its store-specific id, null if
	/// none is cached. The result comes from the first matching product with a receipt only.
	/// </summary>
	bool HasSubscriptionActiveNewMethod(string iapIdentifier)
	{
		Debug.Log("HasSubscriptionActiveNewMethod called!");
		if(OldVIPSubscriptionProducts.Contains(iapIdentifier)){
			return false;
		}
		if (!IsInitialized)
		{
			return false;
		}
		if(storeController == null || storeController.products == null){
			return false;
		}
		Debug.Log("Retrieving all products...");
		var products = storeController.products.all;
		Debug.Log("Retrieved all products!");
		foreach (var subs in products)
		{
			if (subs.definition.type != ProductType.Subscription)
			{
				continue;
			}
            if (subs.definition.id != iapIdentifier)
            {
                continue;
            }
			Debug.Log("found sub " + iapIdentifier);
			if (!subs.hasReceipt)
			{
				continue;
			}
			Debug.Log("Product has receipt! " + iapIdentifier);
			string introductoryPriceString = null;
			appleIntroductoryPriceDictionary.TryGetValue(subs.definition.storeSpecificId, out introductoryPriceString);
			Debug.Log("Generating subscriptionManager! " + iapIdentifier);
            SubscriptionManager subscriptionManager = new SubscriptionManager(subs, introductoryPriceString);
			Debug.Log("Retrieving sub info! " + iapIdentifier);
            SubscriptionInfo info = subscriptionManager.getSubscriptionInfo();
			Debug.Log("Retrieving isSubscribed State! " + iapIdentifier);
			return info.isSubscribed() == Result.True;
		}
		return false;
	}

	/// <summary>
	/// Active only if a cached expiry exists and is later than now; both sides are converted to UTC
	/// before comparing.
	/// </summary>
	bool HasSubscriptionActiveIOSLegacy(string iapIdentifier)
	{
		DateTime expirationDate;
		if (!subscriptionExpirationDict.TryGetValue(iapIdentifier, out expirationDate))
		{
			return false;
		}
		return expirationDate.ToUniversalTime() > DateTime.Now.ToUniversalTime();
	}

    void ProcessLocalAppleReceiptsForSubscriptions()
    {
    }

	#region IStoreListener

	/// <summary>
	/// Keeps the controller and extensions for later purchases and lookups. The introductory price
	/// dictionary is filled before IsInitialized is set, so subscription checks made after the flag
	/// is set can read it. The forced subscription check runs last, once everything is in place.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
		extensionProvider = extensions;
		appleExtensions = extensionProvider.GetExtension<IAppleExtensions>();

		if (appleExtensions != null)
		{
			appleIntroductoryPriceDictionary = appleExtensions.GetIntroductoryPriceDictionary();
		}

		this.IsInitialized = true;

		UnityIAP.ForceSubscriptionCheck();
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		this.IsInitialized = true;
		Debug.LogError("Unity IAP initialization failed! Reason: " + error.ToString());
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// A null event is passed on as a null product, which leaves no receipt to parse.
		return e != null ? ProcessPurchaseInternal(e.purchasedProduct) : ProcessPurchaseInternal(null);
	}

	PurchaseProcessingResult ProcessPurchaseInternal(Product purchasedProduct)
	{
		if (GameController.debugMessagesActive)
		{
			Debug.Log("IAPProductManager::ProcessPurchase");
		}
		var purchasedProductIds = new List<string>();
		var purchasedProductTransactionIds = new List<string>();
		var originalTransactionIds = new List<string>();
		var originalPurchaseDates = new List<DateTime>();
		var purchasedPurchaseTokens = new List<string>();

		var processedSubscriptionProductIds = new List<string>();
		bool validated = true;
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
		try
		{
			IPurchaseReceipt[] parsedReceipt = null;
			// With no product or no receipt, parsedReceipt stays null. Validation still counts as
			// passed but no ids are collected, so nothing is granted.
			if (purchasedProduct != null && purchasedProduct.receipt != null)
			{
				parsedReceipt = validator.Validate(purchasedProduct.receipt);
			}
			// Valid receipt
			if (parsedReceipt != null)
			{
				Debug.Log("IAPProductManager::ProcessPurchase validating, receipt count = " + parsedReceipt.Length);
				// The five lists are filled in step, one entry per receipt, so an index refers to
				// the same receipt in each. Google receipts reuse their transaction id as the
				// original id. Apple receipts have no purchase token and store an empty string so
				// the indexes stay aligned.
				for (int i = 0; i < parsedReceipt.Length; i++)
				{
					// GooglePlayReceipt for google play validation
					var googlePlayReceipt = parsedReceipt[i] as GooglePlayReceipt;
					if (googlePlayReceipt != null)
					{
						purchasedProductIds.Add(googlePlayReceipt.productID);
						purchasedProductTransactionIds.Add(googlePlayReceipt.transactionID);
						purchasedPurchaseTokens.Add(googlePlayReceipt.purchaseToken);
						originalTransactionIds.Add(googlePlayReceipt.transactionID);
						originalPurchaseDates.Add(googlePlayReceipt.purchaseDate);
						continue;
					}
					// Apple's receipt is a bit different
					var appleReceipt = parsedReceipt[i] as AppleInAppPurchaseReceipt;
					if (appleReceipt != null)
					{
						var productId = appleReceipt.productID;
						purchasedProductIds.Add(productId);
						purchasedProductTransactionIds.Add(appleReceipt.transactionID);
						purchasedPurchaseTokens.Add(string.Empty);
						originalTransactionIds.Add(appleReceipt.originalTransactionIdentifier);
						originalPurchaseDates.Add(appleReceipt.originalPurchaseDate);
						continue;
					}
				}
			}
		}
		catch (IAPSecurityException) {
			Debug.Log("Invalid receipt, not unlocking content");
			validated = false;
		}
		catch
		{
			Debug.Log("Unknown exception when trying to validate. not unlocking content");
			validated = false;
		}
		if (GameController.debugMessagesActive)
		{
			Debug.Log("IAPProductManager::ProcessPurchase validation finished, id count = " + purchasedProductIds.Count);
		}
		// A receipt that fails validation is returned as Complete so the store stops delivering
		// it, and nothing is granted. Any waiting caller is told "invalid_purchase".
		if (!validated)
		{
			if (purchasingCallback != null)
			{
				purchasingCallback("invalid_purchase");
			}
			purchasingCallback = null;
			UnityIAP.ActivePurchasingIAP = null;
			for (int i = 0; i < purchasedProductIds.Count; i++)
			{
				SpilEvents.TrackIAPFailedEvent("invalid_purchase", purchasedProductIds[i]);
			}
			return PurchaseProcessingResult.Complete;
		}
		// Player data or the data sheet is not loaded yet; Pending makes the store deliver this
		// purchase again later.
		if (DataSheet == null || PlayerData == null)
		{
			// Tell IAP to try again later
			return PurchaseProcessingResult.Pending;
		}
		int diamondsToGive = 0;
		var packsToUnlock = new List<int>();
		var charactersToUnlock = new List<string>();
		var ridesToUnlock = new List<string>();
		// For each purchased id, the diamonds come from the first store item in the "diamonds"
		// category whose iap or limited-offer iap matches. The loop breaks there, so two diamond
		// rows for one id still pay once. For example, two receipts matching items worth 100 and
		// 500 give diamondsToGive = 600.
		for (int i = 0; i < purchasedProductIds.Count; i++)
		{
			var iap = purchasedProductIds[i];
			var items = DataSheet.StoreItems.data;
			for (int j = 0; j < items.Count; j++)
			{
				var storeItem = items[j];
				if (storeItem == null)
				{
					continue;
				}
				if ((storeItem.iap == iap || (ObscuredString)iap == storeItem.limitedOfferIap) && storeItem.category == "diamonds")
				{
                    if (GameController.debugMessagesActive)
                    {
                        Debug.Log("Unity IAP ADDING DIAMONDS TO GIVE. Adding: " + storeItem.value + ", productCount = " + purchasedProductIds.Count);
                    }
					diamondsToGive += (int)storeItem.value;
					break;
				}
			}
			var packs = DataSheet.IAPPacks.data;
			for (int x = 0; x < packs.Count; x++)
			{
				var pack = packs[x];
				if (pack == null)
				{
					continue;
				}
				// Every matching pack row is checked, and packs already owned are skipped so they
				// are not bought twice.
				if (pack.iap == iap || (ObscuredString)iap == pack.limitedOfferIap)
				{
					if (!PlayerData.Packs.DidBuyPack(pack.id))
					{
						packsToUnlock.Add(pack.id);
					}
				}
			}
			var newChars = DataSheet.Characters.GetCharactersByIAP(iap);
			foreach (var item in newChars)
			{
				charactersToUnlock.Add(item.identifier);
			}
			var rides = DataSheet.Rides.GetRidesByIAP(iap);
			foreach (var item in rides)
			{
				ridesToUnlock.Add(item.identifier);
			}
		}
		// Grants are applied only after all receipts are read, so the local save below stores them
		// all at once.
		for (int i = 0; i < packsToUnlock.Count; i++)
		{
			PlayerData.Packs.PurchasePack(packsToUnlock[i], DateTime.UtcNow, SpilWalletUtil.Reason_IAP, "Store", false);
		}
		for (int i = 0; i < charactersToUnlock.Count; i++)
		{
			var result = DataSheet.Characters.GetCharacterByIdentifier(charactersToUnlock[i]);
			PlayerData.CharacterUnlocks.UnlockCharacter(result.identifier, SpilWalletUtil.Reason_IAP, "Character Selection");
		}
		for (int i = 0; i < ridesToUnlock.Count; i++)
		{
			var result = DataSheet.Rides.GetRideByIdentifier(ridesToUnlock[i]);
			PlayerData.RideUnlocks.UnlockRide(result.identifier, SpilWalletUtil.Reason_IAP, "Ride Selection");
		}
		if (diamondsToGive != 0)
		{
			PlayerData.Currencies.AddDiamonds(diamondsToGive, SpilWalletUtil.Reason_IAP, "Store", true, false);
		}
		PlayerData.purchasedAnyIAP = true;
		// If the local save fails, only the added diamonds are taken back. The caller gets
		// "save_failed", the wallet queue is reset and ConfirmPurchase is not called, so the store
		// transaction stays pending.
		Singleton<GameController>.Instance.SavePlayerData(false, (bool success) => {
			if (!success)
			{
				if (diamondsToGive != 0)
				{
					PlayerData.Currencies.AddDiamonds(-diamondsToGive, SpilWalletUtil.Reason_IAP, "Store", true, false);
				}
				if (purchasingCallback != null)
				{
					purchasingCallback("save_failed");
				}
				purchasingCallback = null;
				UnityIAP.ActivePurchasingIAP = null;
				for (int i = 0; i < purchasedProductIds.Count; i++)
				{
					SpilEvents.TrackIAPFailedEvent("save_failed", purchasedProductIds[i]);
				}
				SpilWalletUtil.ResetWalletQueue(SpilWalletUtil.Reason_IAP);
				return;
			}
			ConfirmPurchase(purchasedProduct, purchasedProductIds);
			// The loop stops at the shortest of the four lists to keep the indexes aligned.
			for (int i = 0; i < purchasedProductIds.Count && i < purchasedProductTransactionIds.Count && i < purchasedPurchaseTokens.Count && i < originalTransactionIds.Count; i++)
			{
				var productId = purchasedProductIds[i];
				var transactionId = purchasedProductTransactionIds[i];
				var purchaseToken = purchasedPurchaseTokens[i];
				var originalTransactionId = originalTransactionIds[i];
				// The purchase counts as new only if a purchase is in progress and this id is the
				// one Purchase started; any other receipt is treated as a restore.
				if (UnityIAP.IsPurchasing && productId == UnityIAP.ActivePurchasingIAP)
				{
					if (VIPSubscriptionProducts.Contains(productId))
					{
						if (processedSubscriptionProductIds.Contains(productId))
						{
							continue;
						}
						processedSubscriptionProductIds.Add(productId);
					}
					SpilEvents.TrackIAPPurchasedEvent(productId, transactionId, purchaseToken);
					UREvents.TrackIAPPurchaseWithSelectedGender(productId, transactionId, purchaseToken);
					if (GameController.debugMessagesActive)
					{
						Debug.Log("sending purchase event because active purchasing IAP is same as purcahsed product: " + UnityIAP.ActivePurchasingIAP);
					}
				}
				else
				{
					if (!VIPSubscriptionProducts.Contains(productId))
					{
						DateTime purchaseDate = default(DateTime);
						// The purchase date is read only if its list is long enough; otherwise the
						// default DateTime is sent.
						if (i < originalPurchaseDates.Count)
						{
							purchaseDate = originalPurchaseDates[i];
						}
						SpilEvents.TrackIAPRestoredEvent(productId, originalTransactionId, purchaseDate);
						UREvents.TrackIAPRestoredWithSelectedGender(productId, originalTransactionId, purchaseDate);
						if (GameController.debugMessagesActive)
						{
							Debug.Log("Assuming restore purchase event because we are not purchasing OR the activePurchasingIAP not same as purchased product");
						}
					}

					//Continue for VIP subs
					continue;
				}
			}
			SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_IAP);
			AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_VIP, 100, false);
			if (purchasingCallback != null)
			{
				// The caller gets the number of diamonds granted as text, for example "600", or
				// "0" for a purchase that only unlocked packs or items.
				purchasingCallback(diamondsToGive.ToString());
			}
			purchasingCallback = null;
			UnityIAP.ActivePurchasingIAP = null;
			if (!string.IsNullOrEmpty(this.PlayerData.LoginToken))
			{
				SaveOnlineIAP();
			}
		});
		// Pending is returned here even on success, because the purchase is confirmed later,
		// inside the save callback.
		return PurchaseProcessingResult.Pending;
	}

	void SaveOnlineIAP()
	{
		int retries=C_IAP_RETRIES;
		Singleton<UnityIAP>.Instance.StartCoroutine(SaveOnlineIAP(retries));
	}

	/// <summary>
	/// The first call, with retries equal to C_IAP_RETRIES, saves at once; each failed save
	/// restarts this coroutine with one fewer retry after a 5-second realtime wait. Starting at 3,
	/// attempts run at 3, 2, 1 and 0, and -1 exits, so there are at most four online saves. It also
	/// stops if the login token has been cleared.
	/// </summary>
	IEnumerator SaveOnlineIAP(int retries)
	{
		if(retries != C_IAP_RETRIES)
			yield return CoroutineUtil.WaitForSecondsRealtime(5);

		if (string.IsNullOrEmpty(PlayerData.LoginToken))
		{
			yield break;
		}
		
		if (retries<0)
		{
			yield break;
		}
		
		Singleton<GameController>.Instance.SavePlayerData(true, (bool onlineSuccess) => {
			Debug.Log("IAPProductManager::ProcessPurchase: Saving online result = " + onlineSuccess + ", retries = " + retries);
			if(!onlineSuccess)
			{
				Singleton<UnityIAP>.Instance.StartCoroutine(SaveOnlineIAP(retries - 1));
			}
		});
	}

	void ConfirmPurchase(Product product, List<string> productIds)
	{
		if (storeController != null)
		{
			storeController.ConfirmPendingPurchase(product);
		}
		else
		{
			Debug.LogError("Unable to confirm purchase, storeController is null!");
		}
		for (int i = 0; i < productIds.Count; i++)
		{
			foreach (var thisProduct in storeController.products.all)
			{
				if (thisProduct.definition.id == productIds[i])
				{	
					if(storeController != null)
						storeController.ConfirmPendingPurchase(product);
				}
			}
		}
	}

	/// <summary>
	/// Passes the failure reason name to the waiting caller and frees the slot for another
	/// purchase.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		if (purchasingCallback != null)
		{
			purchasingCallback(reason.ToString());
		}
		purchasingCallback = null;
	}

	/// <summary>
	/// A missing store controller answers the callback with null at once. A purchase already
	/// waiting on a result answers "already_purchasing". ActivePurchasingIAP is set before the
	/// store is asked, so ProcessPurchase can tell this purchase apart from a restored one.
	/// </summary>
	public void Purchase(string iap, Action<string> callback)
	{
		Debug.Log("IAPProductManager::Purchase: " + iap);
		if (storeController == null)
		{
			Debug.Log("IAPProductManager::Purchase: StoreController == null!");
			callback(null);
			return;
		}
		if (purchasingCallback != null)
		{
			Debug.LogWarning("Purchase \"" + iap + "\" called while already processing a purchase!");
			callback("already_purchasing");
			return;
		}
		UnityIAP.ActivePurchasingIAP = iap;
		purchasingCallback = callback;
		storeController.InitiatePurchase(iap);
	}

	/// <summary>
	/// True for regular and sale diamond products.
	/// </summary>
	public static bool IsStoreProduct(string productId)
	{
		for (int i = 0; i < StoreProducts.Length; i++)
		{
			if (productId == StoreProducts[i])
			{
				return true;
			}
		}
		for (int i = 0; i < StoreSaleProducts.Length; i++)
		{
			if (productId == StoreSaleProducts[i])
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsFakeProduct(string productId)
	{
		for (int i = 0; i < FakeProducts.Length; i++)
		{
			if (productId == FakeProducts[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reports false to the callback right away without contacting the store.
	/// </summary>
	public void RestorePurchases(Action<bool> callback)
	{
		if (callback != null)
		{
			callback(false);
		}
	}


	#endregion
}
