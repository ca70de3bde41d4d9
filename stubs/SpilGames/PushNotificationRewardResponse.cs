// Stand-in for the SDK's push-notification reward payload (SpilGames.Unity.Base.SDK): the response raised
// through SpilUnityImplementationBase.OnReward, its data and the reward's event data.
namespace SpilGames.Unity.Base.SDK
{
    public class PushNotificationRewardResponse
    {
        public string name;
        public string type;
        public string action;
        public string message;
        public PushRewardEventData data;
    }

    public class PushRewardEventData
    {
        public NotificationRewardData eventData;
    }

    public class NotificationRewardData
    {
        public int currencyId;
        public string currencyName;
        public int reward;
    }
}
