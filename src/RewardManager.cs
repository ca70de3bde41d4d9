using System;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;

/// <summary>
/// Grants every reward (daily bonus, level up, video, chest, prize wheel, push notification,
/// purchases) into the player data, saves, and shows the reward screens one after another.
/// The screens are inspector references; a screen that is not set is skipped, the grant still
/// happens.
/// </summary>
public class RewardManager : SingleSceneSingleton<RewardManager>
{
    /// <summary>
    /// A prize wheel spin decided before the wheel is shown: the wheel and the index it lands on.
    /// </summary>
    public class PrizeWheelResult
    {
        public string PrizeWheelIdentifier;
        public int RewardedIndex;
    }

    private class PendingScreen
    {
        public RewardSource source;
        public List<SingleReward> rewards;
        public bool showPrizeWheel;
        public Action onShown;
        public float delay;
    }

    [SerializeField] private TSNavigationController navigationController;
    [SerializeField] private RewardViewController rewardViewController;
    [SerializeField] private MultipleRewardsViewController levelUpRewardsViewController;
    [SerializeField] private MultipleRewardsViewController dailyChallengeRewardsViewController;
    [SerializeField] private ChestRewardViewController chestRewardViewController;
    [SerializeField] private DailyBonusViewController dailyBonusViewController;
    [SerializeField] private PrizeWheelViewController prizeWheelViewController;
    [SerializeField] private RateAppPromoViewController rateAppPromoViewController;
    [SerializeField] private AppPromoViewController appPromoViewController;

    /// <summary>
    /// The chest the next RewardSource.Chest reward comes from (read for the wallet reason).
    /// </summary>
    public static ChestType activeRewardChestType = ChestType.Unknown;

    public Queue<PrizeWheelResult> PrizewheelRewardedIndexes = new Queue<PrizeWheelResult>();

    public string LastPrizeWheelIdentifer = string.Empty;

    public bool LastPrizeWheelWasSpinAgainSpinner;

    /// <summary>
    /// True while reward screens are queued or on screen.
    /// </summary>
    public bool RewardScreenIsShowing
    {
        get { return pendingScreens.Count > 0 || showingScreens; }
    }

    /// <summary>
    /// Video rewards are named by their cooldown key; the amounts live in the general sheet.
    /// </summary>
    private static readonly Dictionary<string, string> videoRewardIdentifiers = new Dictionary<string, string>
    {
        { "ad_watchToEarn_MainMenu", "advertisement_watchvideo" },
        { "ad_watchToEarn_Store", "advertisement_watchvideo_store" },
        { "ad_watchToEarn_Selection", "advertisement_watchvideo_selection" },
    };

    private Queue<PendingScreen> pendingScreens = new Queue<PendingScreen>();
    private bool showingScreens;

    private static PlayerData PlayerData { get { return GameController.PlayerData; } }
    private static ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    protected override void Awake()
    {
        SetInstance(this);

        // GameController.Rewards hands out the scene's manager too.
        GameController gameController = FindObjectOfType<GameController>();
        if (gameController != null)
        {
            gameController.rewardManager = this;
        }
    }

    /// <summary>
    /// Pays a push-notification reward the SDK sent (its general row), one a frame.
    /// </summary>
    private void Update()
    {
        string pushReward = Singleton<SpilPushNotifications>.Instance.PopReward();
        if (pushReward != null)
        {
            Reward(RewardSource.FreeReward, SpilWalletUtil.Location_PushNotification, pushReward);
        }
    }

    public static Sprite GetSprite(SpriteSize size, string rewardType, string identifier)
    {
        string path = DataReward.GetRewardIconPathByType(size, rewardType, identifier);
        return string.IsNullOrEmpty(path) ? null : TRResources.Load<Sprite>(path);
    }

    /// <summary>
    /// Rewards that the data sheet holds for the source: the daily bonus of today, the reward of the
    /// level just reached, a video reward (identifier = its cooldown key) or another spin of the
    /// prize wheel named by identifier.
    /// </summary>
    public void Reward(RewardSource source, string location = "", string identifier = "", string titleKey = "")
    {
        DataReward reward = null;
        switch (source)
        {
            case RewardSource.DailyBonus:
                DataMonthlyLogin today = DataSheet.MonthlyLoginData.GetMonthlyLoginDataForDay(PlayerData.DailyLogins.DailyLoginCount);
                reward = today != null ? today.rewardData : null;
                break;
            case RewardSource.LevelUp:
                DataUserLevel level = DataSheet.UserLevels.GetUserLevelByXP(PlayerData.Experience.data.experience);
                reward = level != null ? level.rewardData : null;
                break;
            case RewardSource.SpinAgainPrizeWheel:
                reward = new DataReward { otherPrizes = identifier };
                break;
            case RewardSource.TeaseRateApp:
            case RewardSource.TeaseMyDolphinShowApp:
                // The promos after a race grant nothing: they only open their screen.
                StartCoroutine(ShowScreen(source == RewardSource.TeaseRateApp ? (TSViewController)rateAppPromoViewController : appPromoViewController));
                return;
            default:
                string generalIdentifier;
                if (!videoRewardIdentifiers.TryGetValue(identifier ?? string.Empty, out generalIdentifier))
                {
                    generalIdentifier = identifier;
                }
                DataGeneral general = string.IsNullOrEmpty(generalIdentifier) ? null : DataSheet.General.GetById(generalIdentifier);
                reward = general != null ? general.rewardData : null;
                break;
        }

        if (reward == null)
        {
            Debug.LogWarning("No reward in the data sheet for " + source + " (" + identifier + ")");
            return;
        }

        Reward(source, reward, location, titleKey, null, 0);
    }

    /// <summary>
    /// Grants the reward and queues its screen. IAP rewards were already granted by the purchase
    /// (IAPProductManager adds the diamonds, packs, characters and rides), so they are only shown.
    /// onShown runs when the screens are closed; delay waits before showing them.
    /// </summary>
    public void Reward(RewardSource source, DataReward reward, string location, string titleKey = "", Action onShown = null, float delay = 0)
    {
        string reason = SpilWalletUtil.GetRewardReasonString(source, location);
        bool showPrizeWheel = false;

        if (source != RewardSource.IAP)
        {
            Grant(reward, reason, location);
        }

        List<SingleReward> rewards = reward.CreateRewardCollection();
        foreach (SingleReward single in rewards)
        {
            if (single.rewardType == "prizewheel")
            {
                // The won option is drawn now and granted with the other rewards screen.
                PrizeWheelResult result = DrawPrizeWheel(single.rewardValue);
                if (result != null)
                {
                    LastPrizeWheelWasSpinAgainSpinner = source == RewardSource.SpinAgainPrizeWheel;
                    PrizewheelRewardedIndexes.Enqueue(result);
                    DataReward won = new DataReward(DataSheet.PrizeWheel.GetById(result.PrizeWheelIdentifier).options[result.RewardedIndex]);
                    Grant(won, SpilWalletUtil.GetRewardReasonString(RewardSource.PrizeWheel, location), location);
                    showPrizeWheel = true;
                }
            }
        }

        if (source == RewardSource.SpinAgainPrizeWheel)
        {
            // The extra spin shows only the wheel, not the wheel as a reward item again.
            rewards.Clear();
        }

        Singleton<GameController>.Instance.SavePlayerData();

        pendingScreens.Enqueue(new PendingScreen { source = source, rewards = rewards, showPrizeWheel = showPrizeWheel, onShown = onShown, delay = delay });
        if (!showingScreens)
        {
            showingScreens = true;
            StartCoroutine(ShowScreensRoutine());
        }
    }

    /// <summary>
    /// The free ride promised by the local notification.
    /// </summary>
    public void RewardPushNotification(string rideIdentifier)
    {
        Reward(RewardSource.FreeReward, new DataReward { otherPrizes = rideIdentifier }, "Push Notification");
    }

    /// <summary>
    /// The next ride a free reward may give: the first rewardable ride the player lacks.
    /// </summary>
    public DataRide GetNextAvailableFreeRideReward()
    {
        string identifier = DataSheet.Rides.GetNextLockedRideIdentifierForChestReward();
        return string.IsNullOrEmpty(identifier) ? null : DataSheet.Rides.GetRideByIdentifier(identifier);
    }

    private void Grant(DataReward reward, string reason, string location)
    {
        if (reward.diamondAmount != 0)
        {
            PlayerData.Currencies.AddDiamonds(reward.diamondAmount, reason, location, true, false);
        }
        if (reward.goldAmount != 0)
        {
            PlayerData.Currencies.AddGold(reward.goldAmount, reason, location, true, false);
        }
        if (reward.ticketAmount != 0)
        {
            PlayerData.Currencies.AddTickets(reward.ticketAmount, reason, location, true, false);
        }
        if (reward.xpAmount != 0)
        {
            PlayerData.Experience.AddExperience(reward.xpAmount);
        }

        foreach (SingleReward other in DataReward.GetAllSingleRewardsFromOtherPrizeString(reward.otherPrizes))
        {
            switch (other.rewardType)
            {
                case "character":
                    PlayerData.CharacterUnlocks.UnlockCharacter(other.rewardValue, reason, location);
                    break;
                case "ride":
                    PlayerData.RideUnlocks.UnlockRide(other.rewardValue, reason, location);
                    break;
                case "pack":
                    int packId;
                    if (int.TryParse(other.rewardValue.Substring("PACK_".Length), out packId))
                    {
                        PlayerData.Packs.PurchasePack(packId, DateTime.UtcNow, reason, location, false);
                    }
                    break;
                case "ticket_refill":
                    PlayerData.Currencies.AddTickets(PlayerData.Experience.PlayerMaxTickets, reason, location, true, false);
                    break;
                case "trackpiece":
                    PlayerData.TrackPieces.UnlockPiece(other.rewardValue, reason, location);
                    break;
                case "prizewheel":
                    // Spun in Reward, where the wheel is queued.
                    break;
                default:
                    // World unlocks come with their purchase, league unlocks with the daily challenge.
                    break;
            }
        }
    }

    /// <summary>
    /// Draws an option of the wheel by the options' chances (every option alike when no chance is
    /// set).
    /// </summary>
    private PrizeWheelResult DrawPrizeWheel(string prizeWheelIdentifier)
    {
        DataPrizeWheel wheel = DataSheet.PrizeWheel.GetById(prizeWheelIdentifier);
        if (wheel == null || wheel.options.Count == 0)
        {
            Debug.LogError("Unknown prize wheel " + prizeWheelIdentifier);
            return null;
        }

        float totalChance = 0f;
        for (int i = 0; i < wheel.options.Count; i++)
        {
            totalChance += wheel.options[i].chance;
        }

        int index = UnityEngine.Random.Range(0, wheel.options.Count);
        if (totalChance > 0f)
        {
            float roll = UnityEngine.Random.Range(0f, totalChance);
            for (index = 0; index < wheel.options.Count - 1; index++)
            {
                roll -= wheel.options[index].chance;
                if (roll < 0f)
                {
                    break;
                }
            }
        }

        return new PrizeWheelResult { PrizeWheelIdentifier = prizeWheelIdentifier, RewardedIndex = index };
    }

    private IEnumerator ShowScreensRoutine()
    {
        while (pendingScreens.Count > 0)
        {
            PendingScreen screen = pendingScreens.Dequeue();
            if (screen.delay > 0f)
            {
                yield return CoroutineUtil.WaitForSecondsRealtime(screen.delay);
            }

            if (screen.source == RewardSource.DailyBonus)
            {
                yield return ShowScreen(dailyBonusViewController);
            }

            if (screen.showPrizeWheel)
            {
                yield return ShowScreen(prizeWheelViewController);
            }

            if (screen.rewards.Count > 0)
            {
                if (screen.source == RewardSource.LevelUp && levelUpRewardsViewController != null)
                {
                    levelUpRewardsViewController.SetRewards(screen.rewards);
                    yield return ShowScreen(levelUpRewardsViewController);
                }
                else if (screen.source == RewardSource.DailyChallenge && dailyChallengeRewardsViewController != null)
                {
                    dailyChallengeRewardsViewController.SetRewards(screen.rewards);
                    yield return ShowScreen(dailyChallengeRewardsViewController);
                }
                else if (screen.source == RewardSource.Chest && chestRewardViewController != null)
                {
                    chestRewardViewController.SetRewards(activeRewardChestType, screen.rewards);
                    yield return ShowScreen(chestRewardViewController);
                }
                else if (rewardViewController != null)
                {
                    rewardViewController.SetRewards(screen.source, screen.rewards);
                    yield return ShowScreen(rewardViewController);
                }
            }

            if (screen.onShown != null)
            {
                screen.onShown();
            }
        }
        showingScreens = false;
    }

    /// <summary>
    /// Pushes the screen and waits until it is no longer on top.
    /// </summary>
    private IEnumerator ShowScreen(TSViewController viewController)
    {
        if (viewController == null || navigationController == null)
        {
            yield break;
        }

        navigationController.PushViewController(viewController, true);
        yield return null;
        while (navigationController.IsInTransition || navigationController.TopViewController == viewController)
        {
            yield return null;
        }
    }
}
