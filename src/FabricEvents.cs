using Firebase.Analytics;

/// <summary>
/// The second analytics log beside UREvents: the same moments under their own event names, sent
/// through the Firebase logger with the user id that UREvents adds.
/// </summary>
public static class FabricEvents
{
    public static void LogOpenedRewardChest(ChestType chestType)
    {
        UREvents.LogCustomFirebaseEvent("openedRewardChest", new Parameter("chestType", chestType.ToString()));
    }

    public static void LogShowVideoAdEvent(string reason)
    {
        UREvents.LogCustomFirebaseEvent("showVideoAd", new Parameter("reason", reason));
    }

    public static void LogStartedLevelFromMenu(GameMode gameMode)
    {
        UREvents.LogCustomFirebaseEvent("startedLevelFromMenu", new Parameter("gameMode", gameMode.ToString()));
    }

    public static void LogPlayerHasSelectedLockedCharacterOrRide(string name)
    {
        UREvents.LogCustomFirebaseEvent("selectedLockedCharacterOrRide", new Parameter("name", name));
    }

    public static void LogTryoutRide(string rideName)
    {
        UREvents.LogCustomFirebaseEvent("tryoutRide", new Parameter("name", rideName));
    }

    public static void LogTryoutCharacter(string characterName)
    {
        UREvents.LogCustomFirebaseEvent("tryoutCharacter", new Parameter("name", characterName));
    }

    public static void LogClickedSubscriptionPopup(string action)
    {
        UREvents.LogCustomFirebaseEvent("clickedSubscriptionPopup", new Parameter("action", action));
    }
}
