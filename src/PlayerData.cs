/*
 * Holds one player's saved progress and settings. It has plain flags and counters, plus one
 * sub-model per area (unlocks, currencies, experience, powerups, chests and others), each created
 * by its initialiser so none starts null. Fields marked NonSerialized, and the JsonIgnore/fsIgnore
 * properties, exist only in memory and are skipped by the serializers that honour those
 * attributes. Merge builds a fresh instance from two saves: primary supplies session and settings
 * values, one-way flags are ORed, and each sub-model is combined by its own static Merge. After
 * that, tickets are capped by experience and a wallet event is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using FullSerializer;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class PlayerData
{
    /// <summary>
    /// The constructor and Merge both set this to the running Application.version, so every new or
    /// merged instance carries the current build's version.
    /// </summary>
    public string PlayerDataGameVersion;

    public string LoginToken;

    public PlayerControlType activeControlType;

    public PlayerTryOutModel TryOuts = new PlayerTryOutModel();
    /// <summary>
    /// This is ORed into HasVIPSubscription, so setting it true gives VIP status without any IAP
    /// subscription. Merge does not copy it, so a merged instance starts with false.
    /// </summary>
    internal bool VIPCheat { get; set; } 

    public PlayerCharacterUnlockModel CharacterUnlocks = new PlayerCharacterUnlockModel();
    /// <summary>
    /// Characters and rides both use PlayerSkinSelectionModel but keep separate instances, and
    /// Merge combines each pair on its own.
    /// </summary>
    public PlayerSkinSelectionModel CharacterSkinSelections = new PlayerSkinSelectionModel();

    public PlayerTrackPieceUnlockModel TrackPieces = new PlayerTrackPieceUnlockModel();

    public PlayerRideUnlockModel RideUnlocks = new PlayerRideUnlockModel();
    public PlayerSkinSelectionModel RideSkinSelections = new PlayerSkinSelectionModel();

    public PlayerLevelScoreModel LevelScores = new PlayerLevelScoreModel();
    public PlayerExperienceModel Experience = new PlayerExperienceModel();
    public PlayerCurrencyModel Currencies = new PlayerCurrencyModel();
    public PlayerCooldownTimesModel CooldownTimes = new PlayerCooldownTimesModel();
    public PlayerDailyLoginModel DailyLogins = new PlayerDailyLoginModel();
    public PlayerAchievementModel Achievements = new PlayerAchievementModel();
    public PlayerWorldmapUnlocksModel WorldmapUnlocks = new PlayerWorldmapUnlocksModel();
    public PlayerPackDataModel Packs = new PlayerPackDataModel();
    public PlayerFreeUpgradeModel FreeStatUpgrades = new PlayerFreeUpgradeModel();
    public PlayerChestDataModel Chests = new PlayerChestDataModel();

    /// <summary>
    /// These are ObscuredFloat and ObscuredInt wrappers. As the initialisers show, plain values
    /// convert to them implicitly, and Merge copies them from primary the same way.
    /// </summary>
    public ObscuredFloat musicVolume = 1.0f;
    public ObscuredFloat sfxVolume = 1.0f;

    public ObscuredInt selectedLevelIndex = 0;
    public ObscuredInt selectedWorldIndex = 1;
    [NonSerialized]
    public string selectedLocalTrackName;
    [NonSerialized]
    public string selectedLocalTrackCreatorId;
    [NonSerialized]
    public int selectedLocalTrackRating;

    public ObscuredString selectedPowerupIdentifier;
    public ObscuredInt selectedPowerupCount;
    public PlayerPowerupModel Powerups = new PlayerPowerupModel();
    public ObscuredString previousRandomPowerupIdentifier;

    public bool didPlayTutorial;
    public bool didAttemptAuthentication;

    public string starterPackGameVersion;

    public bool purchasedAnyIAP;
    /// <summary>
    /// Merge does not copy this field, or HasSeenUserRateAppToday, HasUsedForcedTryoutToday or
    /// HasUsedFreeTurboThisGameversion, so a merged instance holds their defaults (-1 here, false
    /// for the flags).
    /// </summary>
    public int DaynumberDailyChallenge = -1;
    public List<string> PreviousDailyChallengeLeaguesRanksUnlockedToday = new List<string>();

    public int normalFreeStartCounter = 0;

    [NonSerialized]
    public NavigateToType navigateToToken = new NavigateToType();

    [NonSerialized]
    public NavigateToType navigateToTokenTwo = new NavigateToType();
    private const int C_navigateToIndex_RideCount = 3;
    [NonSerialized]
    public NavigateToType userCreatedSource = new NavigateToType();

    public int PreviewPackToShowIndex = -1;
    public int PromotypeToShowIndex;
    [NonSerialized]
    public int ResultsPackToShowIndex = -1;
    [NonSerialized]
    public int ResultsPopupTypeToShowIndex;

    public bool HasSeenUserRateAppToday;
    public bool DidUserRateApp;
    public bool DidUserHasSeenMyDolphinApp;
    public List<int> shownIdsForRateAppTeases = new List<int>();

    public ObscuredBool canShowAds;

    public int NumberOfTimesStartedDailyChallenge;
    public int NumberOfTimesStartedNormalRace;

    public bool HasUsedForcedTryoutToday;

    public bool HasUsedFreeTurboThisGameversion;

    [NonSerialized]
    public int SubscriptionTappingIntervalCounter;

    public bool didShareAnyLevel;

    public bool didGetFacebookConnectReward;

    public int loadedCampaignLevelsVersion = 0;

    public List<string> lastBoughtOffersPerGameVersion = new List<string>();

    [NonSerialized]
    private string cachedSpilUserId = string.Empty;

    [JsonIgnore]
    public string SpilUserId {
        // The SDK is queried only while the cache is null or empty. Later reads return the stored
        // value, but if the SDK returns an empty string, every read queries it again.
        get {
            // Not sure why getting spil user id from the SpilSDK is so slow,
            // but we need this to be fast.
            if (string.IsNullOrEmpty(this.cachedSpilUserId))
                this.cachedSpilUserId = SpilGames.Unity.Spil.Instance.GetSpilUserId();

            return this.cachedSpilUserId;
        }
    } 

    [JsonIgnore]
    public string DaltavikUserId { get { return SpilUserId; } }

    [fsIgnore, JsonIgnore]
    public bool HasVIPSubscription {
        get { return UnityIAP.HasVIPSubscription || this.VIPCheat; }
    }

    public PlayerData()
    {
        // Whatever we do, we should always set the player data game version 
        // to the game version currently running.
        PlayerDataGameVersion = Application.version;
    }

    /// <summary>
    /// Each call writes the whole player data through GameController, not just the token.
    /// </summary>
    public void SetLoginToken(string newToken)
    {
        LoginToken = newToken;

        Singleton<GameController>.Instance.SavePlayerData();
    }

    /// <summary>
    /// Neither input object is replaced. However, reference-typed fields copied straight from
    /// primary (the navigate tokens and the lists) end up shared, so later changes through
    /// finalData also show up in primary.
    /// </summary>
    public static PlayerData Merge(PlayerData primary, PlayerData secondary)
    {
        // The constructor runs here, which stamps the version and creates default sub-models. The
        // code below then overwrites them.
        PlayerData finalData = new PlayerData();

        finalData.selectedLocalTrackName = primary.selectedLocalTrackName;
        finalData.selectedLocalTrackCreatorId = primary.selectedLocalTrackCreatorId;
        finalData.selectedLocalTrackRating = primary.selectedLocalTrackRating;

        // These are NonSerialized references assigned without copying, so finalData and primary
        // point at the same NavigateToType objects.
        finalData.navigateToToken = primary.navigateToToken;
        finalData.navigateToTokenTwo = primary.navigateToTokenTwo;
        finalData.userCreatedSource = primary.userCreatedSource;
        finalData.PreviewPackToShowIndex = primary.PreviewPackToShowIndex;
        finalData.PromotypeToShowIndex = primary.PromotypeToShowIndex;
        finalData.shownIdsForRateAppTeases = primary.shownIdsForRateAppTeases;
        // One-way flags use OR, so a true in either save wins. For example, primary false and
        // secondary true gives true.
        finalData.DidUserRateApp = primary.DidUserRateApp || secondary.DidUserRateApp;
        finalData.DidUserHasSeenMyDolphinApp = primary.DidUserHasSeenMyDolphinApp || secondary.DidUserHasSeenMyDolphinApp;
        finalData.didShareAnyLevel = primary.didShareAnyLevel || secondary.didShareAnyLevel;
        finalData.didGetFacebookConnectReward = primary.didGetFacebookConnectReward || secondary.didGetFacebookConnectReward;

        finalData.starterPackGameVersion = primary.starterPackGameVersion;
        finalData.purchasedAnyIAP = primary.purchasedAnyIAP || secondary.purchasedAnyIAP;

        finalData.normalFreeStartCounter = primary.normalFreeStartCounter;
        // canShowAds is an ObscuredBool. The || works through its conversion to bool, and the
        // result converts back when assigned.
        finalData.canShowAds = primary.canShowAds || secondary.canShowAds;

        finalData.LoginToken = primary.LoginToken;

        finalData.activeControlType = primary.activeControlType;

        // The selected powerup and its count below go into the merged Powerups, so the merge
        // comes first.
        finalData.Powerups = PlayerPowerupModel.Merge(primary.Powerups, secondary.Powerups);

        // The selection comes from primary if its identifier is non-empty, otherwise from
        // secondary. Only that save's selectedPowerupCount is added to the merged counts. For
        // example, if primary selects "X" with count 2, AddPowerupCount("X", 2, …) runs on the
        // merged model and secondary's count is ignored.
        bool hasPrimaryPowerup = !string.IsNullOrEmpty(primary.selectedPowerupIdentifier);

        int extraPowerUpCount = 0;

        if (hasPrimaryPowerup)
        {
            finalData.selectedPowerupIdentifier = primary.selectedPowerupIdentifier;
            extraPowerUpCount = primary.selectedPowerupCount;
            finalData.Powerups.selectedPowerupIdentifier = primary.selectedPowerupIdentifier;
        }
        else
        {
            finalData.selectedPowerupIdentifier = secondary.selectedPowerupIdentifier;
            extraPowerUpCount = secondary.selectedPowerupCount;
            finalData.Powerups.selectedPowerupIdentifier = secondary.selectedPowerupIdentifier;
        }

        // In case it should be added.
        if (extraPowerUpCount != 0)
            finalData.Powerups.AddPowerupCount(finalData.Powerups.selectedPowerupIdentifier, extraPowerUpCount, "Client-Server Merge", "Merge", false, false);

        // Uses the same fallback as the selected powerup: primary's value if non-empty, otherwise
        // secondary's.
        if (!string.IsNullOrEmpty(primary.previousRandomPowerupIdentifier))
            finalData.previousRandomPowerupIdentifier = primary.previousRandomPowerupIdentifier;
        else
            finalData.previousRandomPowerupIdentifier = secondary.previousRandomPowerupIdentifier;


        // The other sub-models do not depend on the powerup step above.
        finalData.TryOuts = PlayerTryOutModel.Merge(primary.TryOuts, secondary.TryOuts);

        finalData.CharacterSkinSelections = PlayerSkinSelectionModel.Merge(
            primary.CharacterSkinSelections,
            secondary.CharacterSkinSelections
        );

        finalData.RideSkinSelections = PlayerSkinSelectionModel.Merge(
            primary.RideSkinSelections,
            secondary.RideSkinSelections
        );

        finalData.CharacterUnlocks = PlayerCharacterUnlockModel.Merge(
            primary.CharacterUnlocks,
            secondary.CharacterUnlocks
        );

        finalData.RideUnlocks = PlayerRideUnlockModel.Merge(
            primary.RideUnlocks,
            secondary.RideUnlocks
        );

        finalData.TrackPieces = PlayerTrackPieceUnlockModel.Merge(
            primary.TrackPieces,
            secondary.TrackPieces
        );

        finalData.Currencies = PlayerCurrencyModel.Merge(
            primary.Currencies,
            secondary.Currencies
        );

        finalData.Experience = PlayerExperienceModel.Merge(
            primary.Experience,
            secondary.Experience
        );

        finalData.LevelScores = PlayerLevelScoreModel.Merge(
            primary.LevelScores,
            secondary.LevelScores
        );

        finalData.CooldownTimes = PlayerCooldownTimesModel.Merge(
            primary.CooldownTimes,
            secondary.CooldownTimes
        );

        finalData.DailyLogins = PlayerDailyLoginModel.Merge(
            primary.DailyLogins,
            secondary.DailyLogins
        );

        finalData.Achievements = PlayerAchievementModel.Merge(
            primary.Achievements,
            secondary.Achievements
        );

        finalData.WorldmapUnlocks = PlayerWorldmapUnlocksModel.Merge(
            primary.WorldmapUnlocks,
            secondary.WorldmapUnlocks
        );

        finalData.Packs = PlayerPackDataModel.Merge(
            primary.Packs,
            secondary.Packs
        );

        finalData.FreeStatUpgrades = PlayerFreeUpgradeModel.Merge(primary.FreeStatUpgrades, secondary.FreeStatUpgrades);

        finalData.Chests = PlayerChestDataModel.Merge(primary.Chests, secondary.Chests);

        // This must run after both Currencies and Experience have been merged. For example, a
        // merged ticketAmount of 12 with PlayerMaxTickets of 10 is set to 10. Because the code
        // writes straight to currencyData, RaiseUpdateCurrencyEventManually is called afterwards.
        if (finalData.Currencies.currencyData.ticketAmount > finalData.Experience.PlayerMaxTickets)
        {
            finalData.Currencies.currencyData.ticketAmount = finalData.Experience.PlayerMaxTickets;
            finalData.Currencies.RaiseUpdateCurrencyEventManually();
        }

        finalData.musicVolume = primary.musicVolume;
        finalData.sfxVolume = primary.sfxVolume;
        finalData.selectedLevelIndex = primary.selectedLevelIndex;
        finalData.selectedWorldIndex = primary.selectedWorldIndex;
        finalData.didAttemptAuthentication = primary.didAttemptAuthentication;
        finalData.PlayerDataGameVersion = Application.version;
        finalData.loadedCampaignLevelsVersion = primary.loadedCampaignLevelsVersion;
        // The list is shared by reference with primary, as are the two other lists taken from
        // primary.
        finalData.lastBoughtOffersPerGameVersion = primary.lastBoughtOffersPerGameVersion;

        finalData.NumberOfTimesStartedDailyChallenge = primary.NumberOfTimesStartedDailyChallenge;
        finalData.NumberOfTimesStartedNormalRace = primary.NumberOfTimesStartedNormalRace;
        finalData.PreviousDailyChallengeLeaguesRanksUnlockedToday = primary.PreviousDailyChallengeLeaguesRanksUnlockedToday;

        // This is sent once per merge, using the same "Client-Server Merge" label passed to
        // AddPowerupCount above.
        SpilWalletUtil.SendWalletEvent("Client-Server Merge");

        return finalData;
    }

    public void ClearUserIdCache()
    {
        // Setting this to null makes the next SpilUserId read query the SDK again.
        this.cachedSpilUserId = null;
    }
}
