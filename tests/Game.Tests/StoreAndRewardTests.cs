/*
 * Exercises the game's store, in-app purchases, rewarded videos, daily login, level-up,
 * achievement, chest and prize-wheel rewards by building their screens in code and driving them
 * frame by frame. Every test first calls StartGame, which resets the game and the test store,
 * loads data, marks the tutorial done, creates the RewardManager and waits for UnityIAP to start.
 * Screens come from Make, which creates a component on an inactive object, fills its empty
 * inspector fields through Wire and Part, lets the test set game-specific references, and only
 * then activates it. Get reads private fields through reflection so the tests can check state that
 * the screens keep hidden.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EnhancedUI.EnhancedScroller;
using Launcher;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Store, purchases, rewards, chests, daily bonus and prize wheel, through the screens and services as the scenes
/// hold them: a player past the tutorial, the store started as the launch scene starts it, and the scene's
/// RewardManager.
/// </summary>
public class StoreAndRewardTests
{
    /// <summary>
    /// DeclaredOnly makes each GetFields call return only the fields of that one type; Wire and Get
    /// climb BaseType themselves, so without it inherited public fields would be visited once per
    /// level.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static PlayerData Player { get { return GameController.PlayerData; } }
    static ParsedDataSheet Sheet { get { return GameController.DataSheet; } }
    static int Diamonds { get { return Player.Currencies.currencyData.diamondAmount; } }
    static int Gold { get { return Player.Currencies.currencyData.goldAmount; } }
    /// <summary>
    /// The diamonds paid by the BuyGoods achievement, which the first real purchase completes;
    /// purchase and achievement tests add it to their expected totals.
    /// </summary>
    static int FirstPurchaseReward { get { return Sheet.Achievements.GetById(AchievementIdentifier.BuyGoods).rewardData.diamondAmount; } }

    /// <summary>
    /// Called at the start of every test, so no store, purchase or player state carries over from
    /// an earlier test; reinstall is passed to TestGame.Reset and is used to simulate a lost save
    /// on the same device.
    /// </summary>
    static RewardManager StartGame(bool reinstall = false)
    {
        TestGame.Reset(reinstall);
        // The test store is cleared before data loads, so a purchase only pays when a test goes
        // through Paid, and ConfirmedPurchases[0] is always the first purchase made after this
        // call.
        TestStore.PayNextPurchases = false;
        TestStore.ConfirmedPurchases.Clear();
        UnityIAP.IsPurchasing = false;
        TestGame.LoadData();
        TestGame.RunFrames(3);
        // A player past the tutorial: the store starts and saves are written.
        Player.didPlayTutorial = true;
        TutorialManager.ShouldPlayTutorial = false;
        // The RewardManager exists before the store is initialized, so rewards granted while the
        // store starts (such as restored packs) have a manager to go to.
        RewardManager rewards = Make<RewardManager>();
        Singleton<UnityIAP>.Init();
        // Fails the test if the store has not started once the bound of 60 is reached, rather than
        // letting purchase calls run against a store that has not finished starting.
        Assert.True(EngineLoop.RunUntil(() => UnityIAP.IsInitialized, 60), "store did not start");
        return rewards;
    }

    static void SetDiamonds(int amount)
    {
        // Writes the balance directly, with no save and no reward screen; used only to set up the
        // price checks.
        Player.Currencies.currencyData.diamondAmount = amount;
    }

    /// <summary>Runs frames with a store that takes payment, then puts the store back to unpaid.</summary>
    static void Paid(Action buy)
    {
        TestStore.PayNextPurchases = true;
        try
        {
            buy();
            TestGame.RunFrames(5);
        }
        finally
        {
            // In finally, so a buy that throws still leaves the store unpaid for later steps of
            // the same test.
            TestStore.PayNextPurchases = false;
        }
    }

    // ---- scene objects ----

    /// <summary>A component on its own object with its plain inspector references filled (texts, images, objects,
    /// lists) as the scene's prefab holds them; set() sets the others before the object wakes.</summary>
    static T Make<T>(Action<T> set = null, bool active = true) where T : Component
    {
        // The object starts inactive so that Unity holds back Awake and OnEnable until its
        // references are filled; otherwise the component would wake up with null fields.
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        Wire(component, go.transform);
        if (set != null) set(component);
        // With active false the component stays asleep until something shows it, as the popups and
        // the store cell prefab need.
        go.SetActive(active);
        return component;
    }

    /// <summary>The chest screen with what its scene gives it: the five chest containers and the four reward views.</summary>
    static ChestRewardViewController ChestScreen(Action<ChestRewardViewController> set = null, bool active = true)
    {
        return Make<ChestRewardViewController>(c =>
        {
            // Each chest field gets its own container with a ButtonColliderUtil on a separate
            // object; Wire does not create game-assembly components such as these, so they must be
            // set here.
            foreach (string sprites in new[] { "time", "race", "bronze", "silver", "gold" })
            {
                Host.SetField(c, sprites, Make<ChestContainerObject>(o => o.buttonChest = new GameObject("Chest").AddComponent<ButtonColliderUtil>()));
            }
            foreach (string view in new[] { "rewardViewOne", "rewardViewTwo", "rewardViewThree", "rewardViewFour" })
            {
                Host.SetField(c, view, Make<ChestRewardView>());
            }
            // Runs after the default containers and views, so a caller's set can replace any of
            // them.
            if (set != null) set(c);
        }, active);
    }

    /// <summary>
    /// Walks from the concrete type up through its base types while they belong to the game's
    /// assembly, so engine base classes such as MonoBehaviour are never touched.
    /// </summary>
    static void Wire(object target, Transform holder)
    {
        for (Type type = target.GetType(); type != null && type.Assembly == typeof(RewardManager).Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(Fields))
            {
                // Skips static fields, fields already holding a value and private fields without
                // SerializeField; a value-type field always reads as a non-null boxed value, so
                // structs keep their defaults.
                if (field.IsStatic || field.GetValue(target) != null || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))) continue;
                // A null from Part leaves the field unset, so the caller's set callback, or
                // nothing at all, supplies it.
                object value = Part(field.FieldType, field.Name, holder);
                if (value != null) field.SetValue(target, value);
            }
        }
    }

    /// <summary>
    /// Returns a value to put in an empty inspector field, based only on the field's type; the name
    /// only labels the child objects it creates.
    /// </summary>
    static object Part(Type type, string name, Transform holder)
    {
        if (type == typeof(GameObject))
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(holder, false);
            return child;
        }
        // Only engine and library components are created here, each on its own child of the
        // holder; game components are left out so tests choose those references themselves.
        if (typeof(Component).IsAssignableFrom(type) && type.Assembly != typeof(RewardManager).Assembly && !type.IsAbstract)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(holder, false);
            // A Transform cannot be added with AddComponent, so the child's own transform is
            // returned instead.
            return type == typeof(Transform) ? child.transform : child.AddComponent(type);
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
        {
            ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type);
            // Created assets are wired recursively, so their own lists and objects are not null
            // either.
            Wire(asset, holder);
            return asset;
        }
        // Arrays start empty rather than null, so loops over them run zero times.
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        // Plain serializable game classes with a parameterless constructor are created and wired
        // recursively, as Unity would deserialize them from the scene.
        if (type.IsClass && type.Assembly == typeof(RewardManager).Assembly && type.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
        {
            object part = Activator.CreateInstance(type);
            Wire(part, holder);
            return part;
        }
        return null;
    }

    static object Get(object target, string field)
    {
        // Unlike Wire this climbs every base type, engine ones included, and returns the first
        // field with that name; a name found at no level throws ArgumentException carrying that
        // name.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, Fields);
            if (info != null) return info.GetValue(target);
        }
        throw new ArgumentException(field);
    }

    /// <summary>The store screen: list handler, scroller and cell prefabs as the store scene holds them.</summary>
    static StoreTableViewHandler OpenStore(IAPInstantBuyCurrencyPopupView instantBuy = null)
    {
        // One inactive cell prefab serves as the regular, pack and VIP prefab alike, so each row
        // the scroller builds is a StoreTableViewCell that Cell can find.
        StoreTableViewCell cellPrefab = Make<StoreTableViewCell>(active: false);
        StoreTableViewHandler handler = null;
        // The handler is created and wired inside the screen's set callback, so both point at each
        // other before either one wakes.
        StoreViewController screen = Make<StoreViewController>(s => handler = Make<StoreTableViewHandler>(h =>
        {
            Host.SetField(h, "storeViewController", s);
            Host.SetField(h, "enhancedScroller", new GameObject("Scroller").AddComponent<EnhancedScroller>());
            Host.SetField(h, "cellPrefab", cellPrefab);
            Host.SetField(h, "packCellPrefab", cellPrefab);
            Host.SetField(h, "vipCellPrefab", cellPrefab);
            h.instantBuyDiamondsPopupView = instantBuy;
            Host.SetField(s, "tableViewHandler", h);
        }));
        // Two frames let the screens wake and the scroller build its rows before Cell searches
        // them.
        TestGame.RunFrames(2);
        return handler;
    }

    static StoreTableViewCell Cell(StoreTableViewHandler handler, string category)
    {
        foreach (StoreTableViewCell cell in ((EnhancedScroller)Get(handler, "enhancedScroller")).GetComponentsInChildren<StoreTableViewCell>())
        {
            StoreProductData data = (StoreProductData)Get(cell, "cachedData");
            // Rows that belong to a pack are skipped, so the search returns the first plain row of
            // that category.
            if (data.category == category && data.pack == null) return cell;
        }
        throw new InvalidOperationException("no " + category + " row in the store");
    }

    // ---- store ----

    [Fact]
    public void StoreSellsGoldAndATicketRefillForDiamonds()
    {
        StartGame();
        StoreTableViewHandler store = OpenStore();
        SetDiamonds(100);
        int gold = Gold;

        // The test expects the gold row to cost 10 diamonds and give 1000 gold: 100 becomes 90.
        Cell(store, "gold").OnPurchaseClicked();
        Assert.Equal(90, Diamonds);
        Assert.Equal(gold + 1000, Gold);

        Player.Currencies.currencyData.ticketAmount = 1;
        // The ticket refill is expected to cost 5 more (90 to 85) and fill tickets up to
        // PlayerMaxTickets starting from 1.
        Cell(store, "tickets").OnPurchaseClicked();
        Assert.Equal(85, Diamonds);
        Assert.Equal((int)Player.Experience.PlayerMaxTickets, (int)Player.Currencies.currencyData.ticketAmount);
    }

    [Fact]
    public void StoreRefusesWithTooFewDiamondsAndOffersDiamonds()
    {
        StartGame();
        // The popup is passed in inactive; IsShowing becoming true shows that the refused purchase
        // opened it.
        IAPInstantBuyCurrencyPopupView instantBuy = Make<IAPInstantBuyCurrencyPopupView>(active: false);
        StoreTableViewHandler store = OpenStore(instantBuy);
        SetDiamonds(3);
        int gold = Gold;

        Cell(store, "gold").OnPurchaseClicked();
        TestGame.RunFrames(2);

        // 3 diamonds is below the gold row's price, so balance and gold must stay the same.
        Assert.Equal(3, Diamonds);
        Assert.Equal(gold, Gold);
        Assert.True(instantBuy.IsShowing);
    }

    [Fact]
    public void PaidDiamondPackInTheStoreAddsItsDiamondsOnceSavesAndConfirms()
    {
        StartGame();
        StoreTableViewHandler store = OpenStore();
        int before = Diamonds;
        // The product id is read before buying, to compare with what the test store confirmed.
        string product = ((StoreProductData)Get(Cell(store, "diamonds"), "cachedData")).iap;

        Paid(() => Cell(store, "diamonds").OnPurchaseClicked());
        TestGame.RunFrames(5);

        // The pack's diamonds once (IAPProductManager grants them; the store's reward screen only shows them),
        // plus the one-time reward of the first-purchase achievement.
        int pack = Sheet.StoreItems.data[0].value;
        Assert.Equal(before + pack + FirstPurchaseReward, Diamonds);
        Assert.True(Player.purchasedAnyIAP);
        Assert.Equal(product, TestStore.ConfirmedPurchases[0]);
        // The save file is read back from disk, to check that the purchase flag and the new
        // balance were written and not only held in memory.
        PlayerData saved = JsonUtility.FromJson<PlayerData>(IOUtil.LoadText(DataManager.playerDataLocalFileName, DataManager.playerDataLocalSubPath));
        Assert.True(saved.purchasedAnyIAP);
        Assert.Equal(Diamonds, (int)saved.Currencies.currencyData.diamondAmount);
    }

    [Fact]
    public void UnpaidPurchaseFailsAndGrantsNothing()
    {
        StartGame();
        StoreTableViewHandler store = OpenStore();
        int before = Diamonds;

        Cell(store, "diamonds").OnPurchaseClicked();
        TestGame.RunFrames(5);

        // With PayNextPurchases false the purchase must fail and leave nothing behind,
        // IsPurchasing included, so another purchase can begin.
        Assert.Equal(before, Diamonds);
        Assert.False(Player.purchasedAnyIAP);
        Assert.Empty(TestStore.ConfirmedPurchases);
        Assert.False(UnityIAP.IsPurchasing);
    }

    [Fact]
    public void AReceiptTheStoreDidNotIssueGrantsNothing()
    {
        StartGame();
        // The listener is the object held in UnityIAP's products field; ProcessPurchase is called
        // on it directly, as the store would call it, with a product the test prepared itself.
        IStoreListener listener = (IStoreListener)Get(Singleton<UnityIAP>.Instance, "products");
        Product product = UnityIAP.GetProductByIAPId(IAPProductManager.StoreProducts[0]);
        // Product's receipt and PurchaseEventArgs's constructor are not public, so reflection sets
        // the receipt and builds the event.
        typeof(Product).GetProperty("receipt").SetValue(product, "{\"Store\":\"GooglePlay\",\"Payload\":\"{}\"}");
        PurchaseEventArgs purchase = (PurchaseEventArgs)Activator.CreateInstance(typeof(PurchaseEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { product }, null);
        int before = Diamonds;

        // The listener reports Complete for this receipt, yet the asserts below require that no
        // diamonds, no purchase flag and no confirmation came of it.
        Assert.Equal(PurchaseProcessingResult.Complete, listener.ProcessPurchase(purchase));
        Assert.Equal(before, Diamonds);
        Assert.False(Player.purchasedAnyIAP);
        Assert.Empty(TestStore.ConfirmedPurchases);
    }

    [Fact]
    public void RestorePurchasesReportsNothingRestored()
    {
        StartGame();
        bool? restored = null;
        Singleton<UnityIAP>.Instance.RestorePurchases(success => restored = success);
        // restored is set by the callback; Assert.False on a bool? also fails if it is still null,
        // so the callback must have run before RestorePurchases returned.
        Assert.False(restored);
    }

    [Fact]
    public void AfterAReinstallTheAndroidStoreHandsAPaidPackBack()
    {
        StartGame();
        DataIAPPack pack = Sheet.IAPPacks.GetById(2);
        IAPPackView view = Make<IAPPackView>(active: false);
        // The pack view is given pack 2 and the placement name "Store" before the purchase is
        // made.
        view.ShowPurchaseButton(pack.id, "Store");
        Paid(view.OnPurchaseButtonClick);
        Assert.True(Player.Packs.DidBuyPack(pack.id));
        string product = TestStore.ConfirmedPurchases[0];

        // The save is lost: a new start on the same device gets the pack back from the store as it starts.
        StartGame(reinstall: true);
        TestGame.RunFrames(5);
        Assert.True(Player.Packs.DidBuyPack(pack.id));
        Assert.True(Player.RideUnlocks.HasUnlocked("RI_Kart"));
        Assert.Equal(product, TestStore.ConfirmedPurchases[0]);
    }

    [Fact]
    public void VipSubscriptionButtonsStartTheSubscriptionPurchase()
    {
        StartGame();
        SubscriptionPopupViewController popup = Make<SubscriptionPopupViewController>();
        NetworkReachability network = Application.internetReachability;
        // Reachability is forced to online so the popup starts the purchase, and it is set back in
        // finally whatever happens.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        try
        {
            popup.OnClickedWeeklySubscription();
            // Only the start is checked: the weekly subscription is the active purchase, and since
            // the store is unpaid nothing is granted or confirmed.
            Assert.Equal(IAPProductManager.SubscriptionWeekly, UnityIAP.ActivePurchasingIAP);
            TestGame.RunFrames(5);
        }
        finally
        {
            Application.internetReachability = network;
        }
        Assert.False(Player.purchasedAnyIAP);
        Assert.Empty(TestStore.ConfirmedPurchases);
    }

    // ---- limited-time offers ----

    [Fact]
    public void ALimitedOfferSellsTheDiscountedProductWhileItsCooldownRuns()
    {
        StartGame();
        // The first pack in the sheet with a limited offer key.
        DataIAPPack pack = Sheet.IAPPacks.data.Find(p => !string.IsNullOrEmpty(p.limitedOfferKey));
        IAPPackView view = Make<IAPPackView>(active: false);
        view.ShowPurchaseButton(pack.id, "Bottom Limited Offer Buttons");

        // Without the offer the regular product is sold (unpaid here: nothing bought).
        Player.CooldownTimes.SetCooldown(pack.limitedOfferKey, DateTime.MinValue);
        view.OnPurchaseButtonClick();
        Assert.Equal((string)pack.iap, UnityIAP.ActivePurchasingIAP);
        TestGame.RunFrames(5);
        Assert.False(Player.Packs.DidBuyPack(pack.id));

        // A new day starts the offers again; while the cooldown runs the discounted product is sold.
        Sheet.CooldownTimes.StartTimeLimitedOffers();
        Assert.True(Player.CooldownTimes.IsOnCooldown(pack.limitedOfferKey));
        Paid(view.OnPurchaseButtonClick);
        Assert.Equal((string)pack.limitedOfferIap, TestStore.ConfirmedPurchases[0]);
        Assert.True(Player.Packs.DidBuyPack(pack.id));
    }

    [Fact]
    public void ThePacksOfferAPlayerOnlyRewardsTheGameReads()
    {
        StartGame();
        foreach (DataIAPPack pack in Sheet.IAPPacks.data)
        {
            // Each pack's rewards are looked up by its gender-specific key; any trackpiece reward
            // must name a piece that exists in TrackPieces, and the message names the pack and the
            // missing value.
            foreach (SingleReward reward in Sheet.General.GetSingleRewardCollectionById(Sheet.IAPPacks.GetGenderSpecificRewardKey(pack.id)))
            {
                Assert.True(reward.rewardType != "trackpiece" || Sheet.TrackPieces.GetById(reward.rewardValue) != null, pack.titleKey + " offers " + reward.rewardValue);
            }
        }
    }

    // ---- rewarded videos ----

    [Fact]
    public void StoreVideoWithNoAdGrantsNothingAndAnAvailableOneGrantsItsRewardOncePerCooldown()
    {
        StartGame();
        StoreTableViewHandler store = OpenStore();
        int before = Diamonds;

        // No ad is available yet, so the tap must change nothing and must not start the
        // store-video cooldown.
        Cell(store, "video").OnPurchaseClicked();
        Assert.Equal(before, Diamonds);
        Assert.False(Player.CooldownTimes.IsOnCooldown("ad_watchToEarn_Store"));

        AdStandIn.TestMakeAvailable(enumAdType.RewardVideo);
        Cell(store, "video").OnPurchaseClicked();
        // The reward comes from the sheet row advertisement_watchvideo_store, while the cooldown
        // is kept under ad_watchToEarn_Store.
        int reward = Sheet.General.GetById("advertisement_watchvideo_store").rewardData.diamondAmount;
        Assert.Equal(before + reward, Diamonds);
        Assert.True(Player.CooldownTimes.IsOnCooldown("ad_watchToEarn_Store"));

        // A second ad while the cooldown runs pays nothing.
        AdStandIn.TestMakeAvailable(enumAdType.RewardVideo);
        Cell(store, "video").OnPurchaseClicked();
        Assert.Equal(before + reward, Diamonds);
        AdStandIn.Play(enumAdType.RewardVideo);
    }

    // ---- daily bonus, level up, achievements ----

    [Fact]
    public void ANewLoginDayGrantsTheMonthGridRewardAndTheSameDayNothing()
    {
        StartGame();
        MainMenuViewController menu = Make<MainMenuViewController>(active: false);
        // The menu is held by the scene's navigation controller, under another screen.
        TSNavigationController navigation = Make<TSNavigationController>(n => n.rootViewController = Make<StoreViewController>());
        // NavigationController has no public setter here, so it is set through reflection on the
        // TSViewController base type.
        typeof(TSViewController).GetProperty("NavigationController").SetValue(menu, navigation);
        int gold = Gold;

        menu.CheckDailyLogin();
        // The expected gold comes from the month grid entry for the day count just reached, which
        // is 1 on a fresh player.
        DataReward today = Sheet.MonthlyLoginData.GetMonthlyLoginDataForDay(Player.DailyLogins.DailyLoginCount).rewardData;
        Assert.Equal(1, Player.DailyLogins.DailyLoginCount);
        Assert.Equal(gold + today.goldAmount, Gold);

        // A second check on the same day must leave the count at 1 and pay no more gold.
        menu.CheckDailyLogin();
        Assert.Equal(1, Player.DailyLogins.DailyLoginCount);
        Assert.Equal(gold + today.goldAmount, Gold);
    }

    [Fact]
    public void PassingALevelGrantsTheLevelUpReward()
    {
        StartGame();
        int diamonds = Diamonds;
        // The level reached with 100 XP gives the expected reward; the test also expects it to be
        // level 2.
        DataUserLevel next = Sheet.UserLevels.GetUserLevelByXP(100);

        Player.Experience.AddExperience(100);

        Assert.Equal(2, (int)Player.Experience.PlayerLevel);
        Assert.Equal(diamonds + next.rewardData.diamondAmount, Diamonds);
    }

    [Fact]
    public void CompletingAnAchievementPaysItsDiamondsOnce()
    {
        StartGame();
        int diamonds = Diamonds;
        // Progress is set to 100 twice; the diamonds must arrive only once.
        Singleton<SocialAchievements>.Instance.SetAchievementProgress(AchievementIdentifier.BuyGoods, 100, false, null);
        Singleton<SocialAchievements>.Instance.SetAchievementProgress(AchievementIdentifier.BuyGoods, 100, false, null);
        Assert.Equal(diamonds + FirstPurchaseReward, Diamonds);
    }

    // ---- chests ----

    [Fact]
    public void OpeningAChestWithDiamondsSpendsThemAndGrantsTheDrawnReward()
    {
        StartGame();
        SetDiamonds(100);
        ChestResultViewController chests = Make<ChestResultViewController>();
        TestGame.RunFrames(1);
        // The chest screen draws its rewards when it starts, so after one frame the silver entry
        // holds the prize the purchase will grant; its otherPrizes holds a character id.
        DataReward drawn = ((Dictionary<ChestType, DataReward>)Get(chests, "rewardDictionary"))[ChestType.Silver];
        string character = drawn.otherPrizes;

        chests.OnClickedPurchaseSilverChest();

        // The price is read from the setting chest_silver_diamond_amount, so the test follows
        // whatever the sheet says.
        Assert.Equal(100 - Sheet.Settings.GetInt("chest_silver_diamond_amount"), Diamonds);
        Assert.True(Player.CharacterUnlocks.HasUnlocked(character));
    }

    [Fact]
    public void AChestWithTooFewDiamondsOffersDiamondsAndGrantsNothing()
    {
        StartGame();
        SetDiamonds(1);
        IAPInstantBuyCurrencyPopupView instantBuy = Make<IAPInstantBuyCurrencyPopupView>(active: false);
        // The popup goes in through the set callback because Wire does not create game components,
        // so otherwise the field would stay null.
        ChestResultViewController chests = Make<ChestResultViewController>(c => Host.SetField(c, "instantBuyCurrencyPopupView", instantBuy));
        TestGame.RunFrames(1);
        string character = ((Dictionary<ChestType, DataReward>)Get(chests, "rewardDictionary"))[ChestType.Silver].otherPrizes;

        chests.OnClickedPurchaseSilverChest();
        TestGame.RunFrames(2);

        Assert.Equal(1, Diamonds);
        // The drawn character must stay locked when the player cannot pay.
        Assert.False(Player.CharacterUnlocks.HasUnlocked(character));
        Assert.True(instantBuy.IsShowing);
    }

    [Fact]
    public void ABronzeChestPulsesClosedUntilTappedThenOpensAndCloses()
    {
        RewardManager rewards = StartGame();
        TSNavigationController navigation = Make<TSNavigationController>(n => n.rootViewController = Make<TSViewController>());
        ChestRewardViewController chest = ChestScreen();
        // The manager's scene references are replaced with the test's navigation and chest screen
        // after it started.
        Host.SetField(rewards, "navigationController", navigation);
        Host.SetField(rewards, "chestRewardViewController", chest);
        TestGame.RunFrames(1);
        int gold = Gold;

        // The results screen opened a bronze chest; the closed chest replays its tweens every closedChestWaitTime (0 here).
        RewardManager.activeRewardChestType = ChestType.Bronze;
        // The test expects the 200 in this reward to reach the player as gold once the chest is
        // opened and closed.
        rewards.Reward(RewardSource.Chest, new DataReward(0, 200, 2, 0, 0, ""), "Game Chest Screen After Results");
        TestGame.RunFrames(3);
        Assert.Same(chest, navigation.TopViewController);

        chest.OnOpenChestClick();
        TestGame.RunFrames(5);
        chest.OnContinueClick();
        TestGame.RunFrames(3);
        Assert.False(rewards.RewardScreenIsShowing);
        Assert.Equal(gold + 200, Gold);
    }

    [Fact]
    public void ABronzeChestAfterTheResultsOffersTheDoubleRewardAdWhileTheGameIsPaused()
    {
        RewardManager rewards = StartGame();
        TSNavigationController navigation = Make<TSNavigationController>(n => n.rootViewController = Make<TSViewController>());
        GameObject doubleButton = new GameObject("DoubleRewards");
        TSEffectsGroup doubleFadeIn = Make<TSEffectsGroup>();
        // The chest screen starts inactive, so it wakes only when the reward manager pushes it,
        // with the double-reward button and fade-in already set.
        ChestRewardViewController chest = ChestScreen(c =>
        {
            Host.SetField(c, "buttonDoubleRewards", doubleButton);
            Host.SetField(c, "doubleRewardsFadeInEffect", doubleFadeIn);
        }, false);
        Host.SetField(rewards, "navigationController", navigation);
        Host.SetField(rewards, "chestRewardViewController", chest);
        TestGame.RunFrames(1);
        int fadedIn = 0;
        // Counts fade-in completions; exactly one means the button faded in once even with the
        // game paused.
        doubleFadeIn.onFinished.AddListener(() => fadedIn++);
        AdStandIn.TestMakeAvailable(enumAdType.RewardVideo);
        try
        {
            // The results paused the game (timeScale 0) before their chest screen opens.
            Time.timeScale = 0f;
            RewardManager.activeRewardChestType = ChestType.Bronze;
            rewards.Reward(RewardSource.Chest, new DataReward(0, 200, 2, 0, 0, ""), "Game Chest Screen After Results");
            TestGame.RunFrames(30);
            chest.OnOpenChestClick();
            TestGame.RunFrames(30);

            Assert.True(doubleButton.activeSelf);
            Assert.Equal(1, fadedIn);
        }
        finally
        {
            // In finally, so the ad made available for this test is used up even if an assert
            // fails.
            AdStandIn.Play(enumAdType.RewardVideo);
        }
    }

    [Fact]
    public void AnEmptyChestDoubleRewardLeavesTheNextRewardScreenFreeToShow()
    {
        RewardManager rewards = StartGame();
        TSNavigationController navigation = Make<TSNavigationController>();
        RewardViewController screen = Make<RewardViewController>();
        Host.SetField(rewards, "navigationController", navigation);
        Host.SetField(rewards, "rewardViewController", screen);

        // The bronze chest's double-reward offer after a chest that drew no gold or XP grants an empty reward.
        rewards.Reward(RewardSource.ChestRewardDoubler, new DataReward(), "Game Chest Screen After Results");
        Assert.False(rewards.RewardScreenIsShowing);

        // The next reward shows its screen and the reward on it.
        rewards.Reward(RewardSource.Video, "Menu", "ad_watchToEarn_MainMenu");
        TestGame.RunFrames(3);
        Assert.Same(screen, navigation.TopViewController);
        // The next reward pushes the screen to the top; its rewardsToShow list is expected to be
        // empty.
        Assert.Empty((List<SingleReward>)Get(screen, "rewardsToShow"));
    }

    // ---- prize wheel ----

    /// <summary>The reward manager's navigation and prize wheel screen, with its wheel, eight pieces and their texts and icons.</summary>
    static PrizeWheelInteractionController WheelScreen(RewardManager rewards, out PrizeWheelViewController screen)
    {
        PrizeWheelInteractionController wheel = Make<PrizeWheelInteractionController>(w =>
        {
            // Eight pieces, value texts and icons, one per wheel slice; DesiredResult picks one of
            // these eight indexes.
            Host.SetField(w, "Pieces", Array8(() => Make<TSEffectsGroup>()));
            Host.SetField(w, "pieceRewardTextValues", Array8(() => new GameObject("value").AddComponent<UnityEngine.UI.Text>()));
            Host.SetField(w, "pieceRewardImageValues", Array8(() => new GameObject("icon").AddComponent<UnityEngine.UI.Image>()));
            Host.SetField(w, "Wheel", new GameObject("Wheel").AddComponent<RectTransform>());
        });
        screen = Make<PrizeWheelViewController>(s => Host.SetField(s, "prizeWheelInteractionController", wheel));
        // A fresh navigation controller for the manager, so the wheel screen is the only one ever
        // pushed on it.
        Host.SetField(rewards, "navigationController", Make<TSNavigationController>());
        Host.SetField(rewards, "prizeWheelViewController", screen);
        return wheel;
    }

    [Fact]
    public void TheSeventhLoginDayOfAMonthSpinsThePrizeWheel()
    {
        RewardManager rewards = StartGame();
        PrizeWheelViewController screen;
        PrizeWheelInteractionController wheel = WheelScreen(rewards, out screen);
        MainMenuViewController menu = Make<MainMenuViewController>(active: false);
        typeof(TSViewController).GetProperty("NavigationController").SetValue(menu, Make<TSNavigationController>(n => n.rootViewController = Make<TSViewController>()));
        // A player who logged in on six days of this month, the last one yesterday.
        Player.DailyLogins.dailyLoginData.dailyLoginMonth = DateTime.Now.Month;
        Player.DailyLogins.dailyLoginData.dailyLoginCount = 6;
        Player.CooldownTimes.SetCooldown("dailylogin", DateTime.Now.AddDays(-1));
        int diamonds = Diamonds;

        menu.CheckDailyLogin();
        TestGame.RunFrames(3);

        Assert.Same(screen, screen.NavigationController.TopViewController);
        DataPrizeWheel data = Sheet.PrizeWheel.GetById(rewards.LastPrizeWheelIdentifer);
        DataReward won = new DataReward(data.options[wheel.DesiredResult]);
        // Day 7 pays its own grid diamonds plus the diamonds of the wheel option at DesiredResult,
        // all before the wheel is spun.
        Assert.Equal(diamonds + Sheet.MonthlyLoginData.GetMonthlyLoginDataForDay(7).rewardData.diamondAmount + won.diamondAmount, Diamonds);
    }

    [Fact]
    public void ThePrizeWheelGrantsTheQueuedIndexAndSpinsToIt()
    {
        RewardManager rewards = StartGame();
        PrizeWheelViewController screen;
        PrizeWheelInteractionController wheel = WheelScreen(rewards, out screen);
        DataPrizeWheel data = Sheet.PrizeWheel.data[0];
        int diamonds = Diamonds, gold = Gold;

        // SpinAgainPrizeWheel queues a result for the wheel named data.identifier; the screen
        // takes it from PrizewheelRewardedIndexes when it opens.
        rewards.Reward(RewardSource.SpinAgainPrizeWheel, "Menu", data.identifier);
        TestGame.RunFrames(3);

        // The wheel screen took the queued result and the wheel is set to land on it.
        Assert.Empty(rewards.PrizewheelRewardedIndexes);
        Assert.Equal(data.identifier, rewards.LastPrizeWheelIdentifer);
        int index = wheel.DesiredResult;
        DataReward won = new DataReward(data.options[index]);
        // The won option is paid as soon as the screen takes the result, before the wheel moves.
        Assert.Equal(diamonds + won.diamondAmount, Diamonds);
        Assert.Equal(gold + won.goldAmount, Gold);

        // The player flicks the wheel.
        wheel.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.True(EngineLoop.RunUntil(() => wheel.IsDoneSpinning, 3000));
        float z = ((RectTransform)Get(wheel, "Wheel")).rotation.eulerAngles.z;
        // Expected centre angle of the slice: index 0 gives (4 - 3.5) * 45 = 22.5, index 3 gives
        // 157.5, index 4 gives -157.5.
        float slice = ((index + 4) % 8 - 3.5f) * 45f;
        // The difference is wrapped into the range -180 to 180 before the check: z 30 against 22.5
        // gives 7.5 and passes; z 350 gives -32.5 and fails. The allowed 22.5 is half of a
        // 45-degree slice.
        Assert.True(Math.Abs(((z - slice) % 360f + 540f) % 360f - 180f) <= 22.5f, "wheel stopped at " + z + ", not the slice of " + index);
    }

    static T[] Array8<T>(Func<T> make)
    {
        // make is called once for each of the eight slots, so every slot gets its own object.
        T[] items = new T[8];
        for (int i = 0; i < 8; i++) items[i] = make();
        return items;
    }
}
