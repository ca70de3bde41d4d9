/*
 * Collects push-notification rewards from the Spil SDK and hands them to the game one at a time.
 * The handler subscribed in Start checks each response, turns its currency id into a
 * "push_notification_" name and queues that name once; PopReward hands out the oldest name and
 * remembers it as popped, so repeats of the same reward are ignored. That popped list is cleared
 * whenever the application loses focus, after which the same reward can be queued again.
 */
using System.Collections.Generic;
using SpilGames.Unity;
using SpilGames.Unity.Base.SDK;
using UnityEngine;

public class SpilPushNotifications : Singleton<SpilPushNotifications>
{
    private List<string> notificationRewardsCache = new List<string>();
    private List<string> poppedRewardsCache = new List<string>();

    #region BUILT IN

    private void Start()
    {
        if (Spil.Instance != null)
        {
            Spil.Instance.OnReward += OnSpilPushNotificationReward;
        }
        else
        {
            Debug.LogError("Unable to subscribe to push notification reward!");
        }
    }

    /// <summary>
    /// Unsubscribes only when the SDK instance still exists, mirroring the subscription made in
    /// Start.
    /// </summary>
    public override void OnDestroy()
    {
        if (Spil.Instance != null)
        {
            Spil.Instance.OnReward -= OnSpilPushNotificationReward;
        }
    }

    #endregion
    #region PUSH NOTIFICATIONS

    /// <summary>
    /// Responses missing data or eventData, or whose action is not "reward", are logged and
    /// dropped. E.g. currency id 7 becomes "push_notification_7", which is skipped if already
    /// popped and added only if not already pending.
    /// </summary>
    private void OnSpilPushNotificationReward(PushNotificationRewardResponse rewardResponse)
    {
        if (rewardResponse == null ||
            rewardResponse.data == null ||
            rewardResponse.data.eventData == null)
        {
            Debug.LogError("OnSpilPushNotificationReward has invalidresponse!");
            return;
        }

        if (rewardResponse.action != "reward")
        {
            Debug.LogError("OnSpilPushNotificationReward got action response that wasn't reward! " + rewardResponse.action);
            return;
        }

        LogReponse(rewardResponse);
        var rewardName = rewardResponse.data.eventData.currencyId.ToString();
        rewardName = "push_notification_" + rewardName;

        if (poppedRewardsCache.Contains(rewardName))
        {
            return;
        }

        if (!notificationRewardsCache.Contains(rewardName))
        {
            notificationRewardsCache.Add(rewardName);
        }
    }

    /// <summary>
    /// Returns null when nothing is pending; otherwise removes the oldest name and records it as
    /// popped.
    /// </summary>
    public string PopReward()
    {
        if (notificationRewardsCache.Count == 0)
        {
            return null;
        }

        var rewardString = notificationRewardsCache[0];
        notificationRewardsCache.RemoveAt(0);
        poppedRewardsCache.Add(rewardString);
        return rewardString;
    }

    /// <summary>
    /// Losing focus forgets popped rewards, so a notification delivered again after the app returns
    /// can be queued once more.
    /// </summary>
    void OnApplicationFocus(bool isFocused)
    {
        if (!isFocused)
        {
            poppedRewardsCache.Clear();
        }
    }

    /// <summary>
    /// Builds a minimal reward response for the given id and feeds it through the same handler as
    /// real notifications.
    /// </summary>
    public void SendTestPushNotificationReward(int id)
    {
        PushNotificationRewardResponse rewardResponse = new PushNotificationRewardResponse();
        rewardResponse.data = new PushRewardEventData();
        rewardResponse.data.eventData = new NotificationRewardData();
        rewardResponse.data.eventData.currencyId = id; 
        rewardResponse.action = "reward";

        OnSpilPushNotificationReward(rewardResponse);
    }

    private void LogReponse(PushNotificationRewardResponse rewardResponse)
    {
        var debugString = "RewardResponse: ";
        debugString += "Name = " + rewardResponse.name;
        debugString += ". Message = " + rewardResponse.message;
        debugString += ". Type = " + rewardResponse.type;
        debugString += ". Action = " + rewardResponse.action;
        debugString += ". EventData = { "+ rewardResponse.data.eventData.currencyId + ", " +  rewardResponse.data.eventData.currencyName + ", " + rewardResponse.data.eventData.reward + " } ";

        Debug.Log(debugString);
    }

    #endregion
}
