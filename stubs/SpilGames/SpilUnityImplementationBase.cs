// Stand-in for the analytics/ads SDK's implementation object (SpilGames.Unity.Base.SpilUnityImplementationBase):
// the tracking calls the game makes, recorded in SentEvents (what would have been sent), the user id, the
// privacy-policy status (the stand-in's user has given consent) and the push-notification reward event.
using System;
using System.Collections.Generic;
using SpilGames.Unity.Base.SDK;
using SpilGames.Unity.Helpers.GameData;
using StandIns;
using UnityEngine;

namespace SpilGames.Unity.Base
{
    public class SpilUnityImplementationBase
    {
        private const string UserIdKey = "SpilSdkUserId";

        /// <summary>Every tracking event the game sent, in order (tests read it).</summary>
        public readonly List<RecordedEvent> SentEvents = new List<RecordedEvent>();

        public event Action<bool> OnPrivacyPolicyStatus;
        public event Action<PushNotificationRewardResponse> OnReward;

        /// <summary>The SDK's user id: made once and kept in PlayerPrefs, like the SDK keeps it on the device.</summary>
        public string GetSpilUserId()
        {
            var id = PlayerPrefs.GetString(UserIdKey);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(UserIdKey, id);
            }
            return id;
        }

        /// <summary>The settings screen closes with the user's consent unchanged: given.</summary>
        public void ShowPrivacyPolicySettings()
        {
            OnPrivacyPolicyStatus?.Invoke(true);
        }

        /// <summary>A push notification carrying a reward opened the app (the device's part; tests call it).</summary>
        public void ReceivePushNotification(PushNotificationRewardResponse response)
        {
            OnReward?.Invoke(response);
        }

        public void TrackMilestoneAchievedEvent(string name, string description, int iteration, Dictionary<string, object> customParameters)
        {
            Send("milestoneAchieved", "name", name, "description", description, "iteration", iteration, "customParameters", customParameters);
        }

        public void TrackLevelStartEvent(string level)
        {
            Send("levelStart", "level", level);
        }

        public void TrackLevelCompleteEvent(string level, string levelId, float score, int stars, Dictionary<string, object> customParameters)
        {
            Send("levelComplete", "level", level, "levelId", levelId, "score", score, "stars", stars, "customParameters", customParameters);
        }

        public void TrackLevelFailedEvent(string level, string levelId, int score, string difficulty, int moves, int stars, int turns,
            string reason, bool customCreated, string creatorId, Dictionary<string, object> customParameters, string distance)
        {
            Send("levelFailed", "level", level, "levelId", levelId, "score", score, "difficulty", difficulty, "moves", moves,
                "stars", stars, "turns", turns, "reason", reason, "customCreated", customCreated, "creatorId", creatorId,
                "customParameters", customParameters, "distance", distance);
        }

        public void TrackLevelCreateEvent(string levelId, string level, string creatorId)
        {
            Send("levelCreate", "levelId", levelId, "level", level, "creatorId", creatorId);
        }

        public void TrackLevelDownloadEvent(string levelId, string creatorId, string level, int rating)
        {
            Send("levelDownload", "levelId", levelId, "creatorId", creatorId, "level", level, "rating", rating);
        }

        public void TrackLevelRateEvent(string levelId, string creatorId, string level, int rating)
        {
            Send("levelRate", "levelId", levelId, "creatorId", creatorId, "level", level, "rating", rating);
        }

        public void TrackLevelUpEvent(string level, string objectId, string skillId, string sourceId, string sourceUniqueId,
            string objectUniqueId, Dictionary<string, object> customParameters)
        {
            Send("levelUp", "level", level, "objectId", objectId, "skillId", skillId, "sourceId", sourceId,
                "sourceUniqueId", sourceUniqueId, "objectUniqueId", objectUniqueId, "customParameters", customParameters);
        }

        public void TrackPlayerDiesEvent(string level)
        {
            Send("playerDies", "level", level);
        }

        public void TrackTransitionToGame(string type)
        {
            Send("transitionToGame", "type", type);
        }

        public void TrackTransitionToMenu()
        {
            Send("transitionToMenu");
        }

        public void TrackWalletInventoryEvent(string reason, string location, List<TrackingCurrency> currencyList, List<TrackingItem> itemsList)
        {
            Send("walletInventoryEvent", "reason", reason, "location", location,
                "currencies", new List<TrackingCurrency>(currencyList), "items", new List<TrackingItem>(itemsList));
        }

        public void TrackIAPPurchasedEvent(string skuId, string transactionId, string purchaseToken)
        {
            Send("iapPurchased", "skuId", skuId, "transactionId", transactionId, "token", purchaseToken);
        }

        public void TrackIAPRestoredEvent(string skuId, string originalTransactionId, string originalPurchaseDate, string reason)
        {
            Send("iapRestored", "skuId", skuId, "originalTransactionId", originalTransactionId,
                "originalPurchaseDate", originalPurchaseDate, "reason", reason);
        }

        public void TrackIAPFailedEvent(string error, string skuId, string reason)
        {
            Send("iapFailed", "error", error, "skuId", skuId, "reason", reason);
        }

        // Name/value pairs; values left null (the SDK's optional arguments) are not sent.
        private void Send(string name, params object[] pairs)
        {
            var data = new Dictionary<string, object>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (pairs[i + 1] != null)
                {
                    data[(string)pairs[i]] = pairs[i + 1];
                }
            }
            SentEvents.Add(new RecordedEvent(name, data));
        }
    }
}
