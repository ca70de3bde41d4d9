using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System;
using Firebase.Analytics;

/// <summary>
/// Singleton Object used to define all UnityRemote Events.
/// </summary>
public static class UREvents
{
    // List of standard event names
    private const string C_LEVELSTART_EVENT = "UR_levelStart";
    private const string C_LEVELRESTART_EVENT = "UR_levelRestart";
    private const string C_LEVELCOMPLETE_EVENT = "UR_levelComplete";
    private const string C_LEVELFAILED_EVENT = "UR_levelFailed";
    private const string C_EARNCURRENCY_EVENT = "UR_earnVirtualCurrency";
    private const string C_SPENDCURRENCY_EVENT = "UR_spendVirtualCurrency";
    private const string C_TUTORIALSTEP_EVENT = "UR_tutorialStep";
    private const string C_ACHIEVEMENT_EVENT = "UR_unlockAchievement";
    private const string C_IAPPURCHASE_EVENT = "UR_iapPurchase";
    private const string C_IAPRESTORED_EVENT = "UR_iapRestored";
    private const string C_TRACKTRANSITIONTOGAME_EVENT = "UR_trackTransitionToGameplay";
    private const string C_TRACKTRANSITIONTOMENU_EVENT = "UR_trackTransitionToMenu";
    private const string C_TRYOUTRIDE_EVENT = "UR_tryoutRide";
    private const string C_TRYOUTCHARACTER_EVENT = "UR_tryoutCharacter";
    private const string C_SELECTEDCHARORRIDE_EVENT = "UR_selectedLockedCharacterOrRide";
    private const string C_OPENEDCHEST = "UR_openedChest";
    private const string C_SUBSCRIPTIONPOPUP_EVENT = "UR_subscriptionPopupClick";
    private const string C_SHOWAD = "UR_showAd";
    private const string C_TRACKBUYPACKPOPUPEVENT = "UR_trackBuyPackPopup";
    private const string C_TRACKPREVIEWPACKPOPUPEVENT = "UR_trackPreviewPackPopup";

    private const string C_REASON = "Reason";
    private const string C_LOCATION = "Location";
    private const string C_STEP = "Step";
    private const string C_IAP = "iap";
    private const string C_TransactionID = "transactionId";
    private const string C_PurchaseToken = "purchaseToken";
    private const string C_SelectedGender = "selectedCharacterGender";
    private const string C_OriginalTransactionID = "originalTransactionId";
    private const string C_OriginalPurchaseDate = "originalPurchaseDate";
    private const string C_GameMode = "GameMode";
    private const string C_Score = "Score";
    private const string C_Stars = "Stars";
    private const string C_Distance = "Distance";
    private const string C_Segment = "Segment";
    private const string C_CharacterName = "CharacterName";
    private const string C_RideName = "RideName";
    private const string C_ACTION = "Action";

    private const string C_PackID = "PackID";
    private const string C_CLICKEDCHARACTERORRIDE = "ClickedCharacterOrRideId";

    private const string C_MALE = "male";
    private const string C_FEMALE = "female";

    public const string C_CLICKED_CLOSE = "Close Button";
    public const string C_CLICKED_PURCHASE = "Purchase Button";
    public const string C_CLICKED_PREVIEW = "Preview Button";
    /// <summary>
    /// Same text as C_CLICKED_PREVIEW, so the two can't be told apart in the reported data.
    /// </summary>
    public const string C_ACTION_PREVIEW = "Preview Button";

    private static PlayerData PlayerData
    {
        // Reads the static members of GameController. The GameController property below instead
        // returns the singleton instance.
        get { return global::GameController.PlayerData; }
    }

    private static GameController GameController
    {
        get { return Singleton<GameController>.Instance; }
    }

    private static ParsedDataSheet DataSheet
    {
        get { return global::GameController.DataSheet; }
    }

    /// <summary>
    /// These currency parameters are shared, static, and reused on every earn and spend event
    /// instead of being created per call.
    /// </summary>
    static Firebase.Analytics.Parameter parameterCurrencyNameGold = new Firebase.Analytics.Parameter("ParameterVirtualCurrencyName", "gold");
    static Firebase.Analytics.Parameter parameterCurrencyNameDiamond = new Firebase.Analytics.Parameter("ParameterVirtualCurrencyName", "diamond");
    static Firebase.Analytics.Parameter parameterCurrencyNameTicket = new Firebase.Analytics.Parameter("ParameterVirtualCurrencyName", "ticket");

    /// <summary>
    /// Add an event for when the players earns gold
    /// </summary>
    /// <param name="value">The amount of gold a player has earned</param>
    /// <param name="reason">The reason of earning the gold</param>
    /// <param name="location">Where the player has earned the gold</param>
    public static void AddGoldEvent(int value, string reason, string location)
    {
        Parameter amount = new Parameter(FirebaseAnalytics.ParameterValue, value);
        Parameter finalReason = GetNewFirebaseParameter(C_REASON, reason);
        Parameter finalLocation = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_EARNCURRENCY_EVENT, parameterCurrencyNameGold, amount, finalReason, finalLocation);
    }

    /// <summary>
    /// Add an event for when the player spends gold
    /// </summary>
    /// <param name="value">The amount of gold a player spends</param>
    /// <param name="reason">The reason of spending the gold</param>
    /// <param name="location">Where the player spends the gold</param>
    public static void SpendGoldEvent(int value, string reason, string location)
    {
        Parameter itemName = new Parameter(FirebaseAnalytics.ParameterItemName, reason);
        Parameter finalReason = GetNewFirebaseParameter(C_REASON, reason);
        Parameter finalLocation = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter amount = new Parameter(FirebaseAnalytics.ParameterValue, value);

        // The reason is sent twice, as the item name and as the Reason parameter. Spend events put
        // location before reason, while earn events put reason first.
        LogCustomFirebaseEvent(C_SPENDCURRENCY_EVENT, itemName, parameterCurrencyNameGold, amount, finalLocation, finalReason);
    }

    /// <summary>
    /// Add an event for when the player earns diamond
    /// </summary>
    /// <param name="value">The amount of diamond a player earns</param>
    /// <param name="reason">The reason of earning the diamond</param>
    /// <param name="location">Where the player earns the diamond</param>
    public static void AddDiamondEvent(int value, string reason, string location)
    {
        Parameter amount = new Parameter(FirebaseAnalytics.ParameterValue, value);
        Parameter finalReason = GetNewFirebaseParameter(C_REASON, reason);
        Parameter finalLocation = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_EARNCURRENCY_EVENT, parameterCurrencyNameDiamond, amount, finalReason, finalLocation);
    }

    /// <summary>
    /// Add an event for when the player spends diamond
    /// </summary>
    /// <param name="value">The amount of diamond a player spends</param>
    /// <param name="reason">The reason of spending the diamond</param>
    /// <param name="location">Where the player spends the diamond</param>
    public static void SpendDiamondEvent(int value, string reason, string location)
    {
        Parameter itemName = new Parameter(FirebaseAnalytics.ParameterItemName, reason);
        Parameter finalReason = GetNewFirebaseParameter(C_REASON, reason);
        Parameter finalLocation = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter amount = new Parameter(FirebaseAnalytics.ParameterValue, value);

        LogCustomFirebaseEvent(C_SPENDCURRENCY_EVENT, itemName, parameterCurrencyNameDiamond, amount, finalLocation, finalReason);
    }

    /// <summary>
    /// Add an event for when the player earns tickets
    /// </summary>
    /// <param name="value">The amount of tickets a player earns</param>
    /// <param name="reason">The reason of earning the tickets</param>
    /// <param name="location">Where the player earns the tickets</param>
    public static void AddTicketsEvent(int value, string reason, string location)
    {
        Parameter amount = new Parameter(FirebaseAnalytics.ParameterValue, value);
        Parameter finalReason = GetNewFirebaseParameter(C_REASON, reason);
        Parameter finalLocation = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_EARNCURRENCY_EVENT, parameterCurrencyNameTicket, amount, finalReason, finalLocation);
    }

    /// <summary>
    /// Add an event for when the player spends tickets
    /// </summary>
    /// <param name="value">The amount of tickets a player spends</param>
    /// <param name="reason">The reason of spending the tickets</param>
    /// <param name="location">Where the player spends the tickets</param>
    public static void SpendTicketsEvent(int value, string reason, string location)
    {
        Parameter itemName = new Parameter(FirebaseAnalytics.ParameterItemName, reason);
        Parameter finalReason = GetNewFirebaseParameter(C_REASON, reason);
        Parameter finalLocation = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter amount = new Parameter(FirebaseAnalytics.ParameterValue, value);

        LogCustomFirebaseEvent(C_SPENDCURRENCY_EVENT, itemName, parameterCurrencyNameTicket, amount, finalLocation, finalReason);
    }

    /// <summary>
    /// Track tutorial begin
    /// </summary>
    public static void TrackTutorialBegin()
    {
        // Each tutorial event is sent to both Firebase and Unity Analytics.
        LogCustomFirebaseEvent(FirebaseAnalytics.EventTutorialBegin);
        UnityEngine.Analytics.AnalyticsEvent.TutorialStart();
    }

    /// <summary>
    /// Track tutorial end
    /// </summary>
    public static void TrackTutorialComplete()
    {
        LogCustomFirebaseEvent(FirebaseAnalytics.EventTutorialComplete);
        UnityEngine.Analytics.AnalyticsEvent.TutorialComplete();
    }

    /// <summary>
    /// Track the tutorial step
    /// </summary>
    /// <param name="step">The index of the step players completes</param>
    public static void TrackTutorialStep(int step)
    {
        Parameter index = new Parameter(C_STEP, step);

        LogCustomFirebaseEvent(C_TUTORIALSTEP_EVENT, index);
        UnityEngine.Analytics.AnalyticsEvent.TutorialStep(step);
    }
    
    /// <summary>
    /// Sends an achievement event to the analytics with the given achievement name
    /// </summary>
    /// <param name="achievementName">Name of the Achievement to track</param>
    public static void TrackUnlockAchievement(string achievementName)
    {
        Parameter name = GetNewFirebaseParameter(FirebaseAnalytics.ParameterAchievementId, achievementName);
        LogCustomFirebaseEvent(C_ACHIEVEMENT_EVENT, name);
    }

    /// <summary>
    /// Update the user level
    /// </summary>
    /// <param name="level">The user level</param>
    public static void TrackLevelUp(int level)
    {
        Parameter userLevel = new Parameter(FirebaseAnalytics.ParameterLevel, level);
        LogCustomFirebaseEvent(FirebaseAnalytics.EventLevelUp, userLevel);
    }

    /// <summary>
    /// Tracks an IAP purchase including the last selected character gender
    /// </summary>
    public static void TrackIAPPurchaseWithSelectedGender(string iap, string transactionId, string purchaseToken)
    {
        Parameter thisIAP = GetNewFirebaseParameter(C_IAP, iap);
        Parameter thisTransactionId = GetNewFirebaseParameter(C_TransactionID, transactionId);
        Parameter thisPurchaseToken = GetNewFirebaseParameter(C_PurchaseToken, purchaseToken);

        // Needs PlayerData to be loaded, because the selected gender is read from the current skin
        // selections.
        Sex selectedSex = PlayerData.CharacterSkinSelections.GetSelectedGender();
        // Any value other than Male is reported as female.
        string selectedGender = selectedSex == Sex.Male ? C_MALE : C_FEMALE;

        Parameter finalSelectedGender = GetNewFirebaseParameter(C_SelectedGender, selectedGender);

        LogCustomFirebaseEvent(C_IAPPURCHASE_EVENT, thisIAP, finalSelectedGender, thisTransactionId, thisPurchaseToken);
    }

    /// <summary>
    /// Tracks an IAP restored.
    /// </summary>
    public static void TrackIAPRestoredWithSelectedGender(string iap, string originalTransactionId, DateTime originalPurchaseDate)
    {
        Parameter thisIAP = GetNewFirebaseParameter(C_IAP, iap);
        Parameter thisOriginalTransactionId = GetNewFirebaseParameter(C_OriginalTransactionID, originalTransactionId);
        // Formatted with milliseconds and the time zone designator K, so the time zone of the
        // original purchase date is kept in the string.
        Parameter thisOriginalPurchaseDate = GetNewFirebaseParameter(C_OriginalPurchaseDate, originalPurchaseDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK"));

        Sex selectedSex = PlayerData.CharacterSkinSelections.GetSelectedGender();
        string selectedGender = selectedSex == Sex.Male ? C_MALE : C_FEMALE;

        Parameter finalSelectedGender = GetNewFirebaseParameter(C_SelectedGender, selectedGender);

        LogCustomFirebaseEvent(C_IAPRESTORED_EVENT, thisIAP, finalSelectedGender, thisOriginalTransactionId, thisOriginalPurchaseDate);
    }
    
    /// <summary>
    /// Sends a transition to game event with the given GameMode as the game type
    /// </summary>
    /// <param name="gameModeType">Type of Game Mode being played</param>
    public static void TrackTransitionToGame(string gameModeType)
    {
        Parameter gameMode = GetNewFirebaseParameter(C_GameMode, gameModeType);
        LogCustomFirebaseEvent(C_TRACKTRANSITIONTOGAME_EVENT, gameMode);
    }

    /// <summary>
    /// Sends a transition to menu event with the given GameMode as the game type
    /// </summary>
    /// <param name="fromGameModeType">Type of Game Mode that was being played</param>
    public static void TrackTransitionToMenu(string fromGameModeType)
    {
        Parameter gameMode = GetNewFirebaseParameter(C_GameMode, fromGameModeType);
        LogCustomFirebaseEvent(C_TRACKTRANSITIONTOMENU_EVENT, gameMode);
    }

    /// <summary>
    /// Sends an event for when a player starts a level
    /// </summary>
    /// <param name="levelType">Type of Level Mode the player is starting</param>
    public static void TrackLevelStartEvent(GameMode levelType)
    {
        string levelToTrack = GetEventLevelName(levelType);

        string characterIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        string rideIdentifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;

        // A character or ride identifier not found in the data sheet leaves its name empty, which
        // is then sent as "None".
        DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(characterIdentifier);
        DataRide ride = DataSheet.Rides.GetRideByIdentifier(rideIdentifier);

        string characterName = string.Empty;
        string rideName = string.Empty;

        if (character != null)
        {
            characterName = character.name;
        }

        if (ride != null)
        {
            rideName = ride.name;
        }

        Parameter finalName = GetNewFirebaseParameter(C_CharacterName, characterName);
        Parameter finalRideName = GetNewFirebaseParameter(C_RideName, rideName);
        Parameter levelName = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelToTrack);

        LogCustomFirebaseEvent(C_LEVELSTART_EVENT, levelName, finalName, finalRideName);
        UnityEngine.Analytics.AnalyticsEvent.LevelStart(levelToTrack,
           new Dictionary<string, object> { { C_CharacterName, characterName }, { C_RideName, rideName } });
    }

    /// <summary>
    /// Sends an event for when a player restarts a level
    /// </summary>
    /// <param name="levelType">Type of Level Mode the player is starting</param>
    public static void TrackRestartEvent(GameMode levelType)
    {
        // Only sent to Firebase, unlike level start, which is also sent to Unity Analytics.
        string levelToTrack = GetEventLevelName(levelType);

        string characterIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        string rideIdentifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;

        DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(characterIdentifier);
        DataRide ride = DataSheet.Rides.GetRideByIdentifier(rideIdentifier);

        string characterName = string.Empty;
        string rideName = string.Empty;

        if (character != null)
        {
            characterName = character.name;
        }

        if (ride != null)
        {
            rideName = ride.name;
        }

        Parameter finalName = GetNewFirebaseParameter(C_CharacterName, characterName);
        Parameter finalRideName = GetNewFirebaseParameter(C_RideName, rideName);
        Parameter levelName = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelToTrack);

        LogCustomFirebaseEvent(C_LEVELRESTART_EVENT, levelName, finalName, finalRideName);
    }

    /// <summary>
    /// Sends an event for when a player completes a level
    /// </summary>
    /// <param name="succes">Was the level succesfully completed or not</param>
    /// <param name="score">The score achieved in the level</param>
    /// <param name="starsEarned">Stars earned by the player completing the level</param>
    public static void TrackLevelCompleteEvent(bool succes, float score, int starsEarned = 0)
    {
        // Unlike level start and restart, the level name comes from the game mode current in
        // GameController, not from an argument.
        string levelToTrack = GetEventLevelName(GameController.GameMode);

        Parameter finalLevelName = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelToTrack);
        // The score is cast to int, so any fractional part is dropped, for example 1234.9 is sent
        // as 1234. The same cast is used for both analytics services so they report the same
        // number.
        Parameter finalScore = new Parameter(C_Score, (int)score);
        Parameter finalStars = new Parameter(C_Stars, starsEarned);

        LogCustomFirebaseEvent(C_LEVELCOMPLETE_EVENT, finalLevelName, finalScore, finalStars);
        UnityEngine.Analytics.AnalyticsEvent.LevelComplete(levelToTrack,
           new Dictionary<string, object> {  {C_Score, (int)score }, {C_Stars, starsEarned } });
    }
    /// <summary>
    /// Sends an event for when a player fails a level
    /// </summary>
    public static void TrackLevelFailedEvent()
    {
        //We need to report the location in the level as well to see where
        //Players fail the levels the most. This will give us a rough estimate of distance
        string levelToTrack = GetEventLevelName(GameController.GameMode);

        Vector3 starting = Vector3.zero;
        Vector3 playerPos = Vector3.zero;

        //Is Trackmanager null?
        if (SingleSceneSingleton<TrackManager>.Instance != null)
            starting = SingleSceneSingleton<TrackManager>.Instance.GetStartingPosition(null);

        //Is the PhysicalPlayer available?
        if (SingleSceneSingleton<LevelManager>.Instance != null && SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer != null)
            playerPos = SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Rigidbody.position;

        // Distance is measured along x only, from the track start to the player's rigidbody. If
        // either manager is missing its position stays at the origin, so the result is measured
        // from zero.
        float distance = playerPos.x - starting.x;
        // Clamped so a player behind the start reports 0 rather than a negative distance.
        distance = Mathf.Max(0, distance);
        int intDistance = Mathf.CeilToInt(distance);
        int lengthOfSegment = 100;
        // Segments are 100 units long and rounded up. For example, x at 250.4 from a start at 0
        // gives distance 251 and segment 3; exactly 0 gives segment 0, and 100 gives segment 1.
        int segment = Mathf.CeilToInt(distance / lengthOfSegment);

        Parameter finalDistance = new Parameter(C_Distance, intDistance);
        Parameter finalSegment = new Parameter(C_Segment, segment);
        Parameter finalLevelName = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelToTrack);

        LogCustomFirebaseEvent(C_LEVELFAILED_EVENT, finalLevelName, finalDistance, finalSegment);
        UnityEngine.Analytics.AnalyticsEvent.LevelFail(levelToTrack,
           new Dictionary<string, object> { { C_Distance, intDistance }, { C_Segment, segment } });
    }

    /// <summary>
    /// Track when a player tries out a ride
    /// </summary>
    /// <param name="tryoutRideName">The Ride name which is tried out</param>
    /// <param name="location">Where the player tried the ride</param>
    public static void TrackTryoutRide(string tryoutRideName, string location)
    {
        Parameter rideName = GetNewFirebaseParameter(C_RideName, tryoutRideName);
        Parameter locationName = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_TRYOUTRIDE_EVENT, rideName, locationName);
    }

    /// <summary>
    /// Track when a player tries out a character
    /// </summary>
    /// <param name="tryoutCharacterName">The Character name which is tried out</param>
    /// <param name="location">Where the player tried the character</param>
    public static void TrackTryoutCharacter(string tryoutCharacterName, string location)
    {
        Parameter characterName = GetNewFirebaseParameter(C_CharacterName, tryoutCharacterName);
        Parameter locationName = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_TRYOUTCHARACTER_EVENT, characterName, locationName);
    }

    /// <summary>
    ///  Track when a player has selected a locked character or ride
    /// </summary>
    /// <param name="nameOfCharacterOrRide">The Character name or Ride name which is selected</param>
    public static void TrackSelectedLockedCharacterOrRide(string nameOfCharacterOrRide)
    {
        Parameter characterName = GetNewFirebaseParameter("CharacterOrRide", nameOfCharacterOrRide);
        LogCustomFirebaseEvent(C_SELECTEDCHARORRIDE_EVENT, characterName);

        UnityEngine.Analytics.Analytics.CustomEvent(C_SELECTEDCHARORRIDE_EVENT, new Dictionary<string, object>
        {
            { "CharacterOrRide", nameOfCharacterOrRide}
        });
    }

    /// <summary>
    /// Track when a player has opened a chest
    /// </summary>
    /// <param name="chestType">The chest time of the opend chest</param>
    public static void TrackOpenedChestType(ChestType chestType)
    {
        string stringtype = string.Empty;

        // A ChestType missing from this switch leaves the string empty, so it is sent as "None".
        switch (chestType)
        {
            case ChestType.Unknown:
                stringtype = "Unkown";
                break;
            case ChestType.Time:
                stringtype = "Time";
                break;
            case ChestType.Race:
                stringtype = "Race";
                break;
            case ChestType.Bronze:
                stringtype = "Bronze";
                break;
            case ChestType.Silver:
                stringtype = "Silver";
                break;
            case ChestType.Gold:
                stringtype = "Gold";
                break;
        }

        // The parameter name contains a space, unlike the other parameter names here.
        Parameter chestTypeParam = GetNewFirebaseParameter("Chest Type", stringtype);
        LogCustomFirebaseEvent(C_OPENEDCHEST, chestTypeParam);
    }

    /// <summary>
    /// Tracked when player clicked buy or close when buyflow popup was shown
    /// </summary>
    public static void TrackClickedSubscriptionPopup(string actionString)
    {
        Parameter actionClicked = GetNewFirebaseParameter(C_ACTION, actionString);
        LogCustomFirebaseEvent(C_SUBSCRIPTIONPOPUP_EVENT, actionClicked);

        UnityEngine.Analytics.Analytics.CustomEvent(C_SUBSCRIPTIONPOPUP_EVENT, new Dictionary<string, object> { { C_ACTION, actionString } });
    }

    /// <summary>
    /// Tracks an event whenever a Video Ad is requested
    /// </summary>
    /// <param name="reason"></param>
    public static void TrackShowVideoAdEvent(string reason)
    {
        Parameter reasonWhyMarked = GetNewFirebaseParameter(C_REASON, reason);
        LogCustomFirebaseEvent(C_SHOWAD, reasonWhyMarked);

        UnityEngine.Analytics.Analytics.CustomEvent(C_SHOWAD, new Dictionary<string, object> { { C_REASON, reason } });
    }

    /// <summary>
    /// Tracking when player buys a pack in the buy pack popup
    /// </summary>
    /// <param name="pack">ID of the pack</param>
    /// <param name="clickAction">Clicked buy button or close</param>
    /// <param name="previousClickedRideOrCharacter">If previous character or ride was clicked, then this shows the name</param>
    /// <param name="location">Where is this event logged</param>
    public static void TrackBuyPackPopupClick(string pack, string clickAction, string previousClickedRideOrCharacter, string location)
    {
        Parameter packId = GetNewFirebaseParameter(C_PackID, pack);
        Parameter action = GetNewFirebaseParameter(C_ACTION, clickAction);
        Parameter locationWhere = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter lastClickCharacterOrRideAction = GetNewFirebaseParameter(C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter);

        LogCustomFirebaseEvent(C_TRACKBUYPACKPOPUPEVENT, packId, action, locationWhere, lastClickCharacterOrRideAction);

        //Unity Analytics is very limited in defining the amount of parameters per event, else would create a new event.
        //Because more parameters are added
        UnityEngine.Analytics.Analytics.CustomEvent(C_TRACKBUYPACKPOPUPEVENT, new Dictionary<string, object> {
            { C_PackID, pack }, { C_ACTION, clickAction }, { C_LOCATION, location },{ C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter } });
    }

    /// <summary>
    /// Track the event of a preview pop clicked
    /// </summary>
    /// <param name="pack">ID of pack</param>
    /// <param name="clickAction">Clicked buy now or close</param>
    /// <param name="previousClickedRideOrCharacter">If clicked character then this is the name of the character</param>
    /// <param name="location">Which popup is responsible for the event</param>
    public static void TrackPreviewPackPopupClick(string pack, string clickAction, string previousClickedRideOrCharacter, string location)
    {
        Parameter packId = GetNewFirebaseParameter(C_PackID, pack);
        Parameter action = GetNewFirebaseParameter(C_ACTION, clickAction);
        Parameter locationWhere = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter lastClickCharacterOrRideAction = GetNewFirebaseParameter(C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter);

        LogCustomFirebaseEvent(C_TRACKPREVIEWPACKPOPUPEVENT, packId, action, locationWhere, lastClickCharacterOrRideAction);
        UnityEngine.Analytics.Analytics.CustomEvent(C_TRACKPREVIEWPACKPOPUPEVENT, new Dictionary<string, object> {
            { C_PackID, pack }, { C_ACTION, clickAction }, { C_LOCATION, location },{ C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter } });
    }

    /// <summary>
    /// Get the Level String Name of the given Level Type
    /// </summary>
    /// <param name="levelType">Game Mode type to retrieve the Level Name from</param>
    /// <returns></returns>
    private static string GetEventLevelName(GameMode levelType)
    {
        switch(levelType)
        {
            case GameMode.Multiplayer:
                return "Multiplayer";
            case GameMode.UserCreated:
                return "User Created";
            case GameMode.DailyChallenge:
                return "Daily Challenge";
            case GameMode.Normal:
            default:
                // Normal and any unlisted mode are both reported as "Level " plus the selected
                // level index, for example "Level 4", so a new GameMode value lands here unless it
                // gets its own case.
                return "Level " + PlayerData.selectedLevelIndex;
        }
    }

    /// <summary>
    /// Sets the Current Screen tracking symbol. Make sure to add in code!
    /// </summary>
    /// <param name="screenName">Screen name.</param>
    public static void SetCurrentScreen(string screenName)
    {
        FirebaseAnalytics.SetCurrentScreen(screenName, null);
        // GameController here is the singleton instance, so it must already exist before a screen
        // is set.
        if (GameController.debugMessagesActive)
        {
            Debug.Log("Setting screen to : " + screenName);
        }
    }

    /// <summary>
    /// Logs the custom firebase event. Adds userid to every event
    /// </summary>
    /// <param name="eventName">Event name.</param>
    /// <param name="parameters">Parameters.</param>
    public static void LogCustomFirebaseEvent(string eventName, params Parameter[] parameters)
    {
        // Goes through GetNewFirebaseParameter, so a null or empty user id is sent as "None"
        // rather than left out.
        Parameter daltavikUserId = GetNewFirebaseParameter("daltavik_user_id", PlayerData.DaltavikUserId);

        Parameter[] newParametersWithDaltavikId = new Parameter[parameters.Length + 1];
        for(int i = 0; i < parameters.Length; ++i)
        {
            // The user id is appended after the caller's parameters, so every event carries it as
            // its last parameter whatever the caller passes; with no parameters the array holds
            // only the id.
            newParametersWithDaltavikId[i] = parameters[i];
        }
        newParametersWithDaltavikId[parameters.Length] = daltavikUserId;

        FirebaseAnalytics.LogEvent(eventName, newParametersWithDaltavikId);
    }

    /// <summary>
    /// Gets the new Firebase parameter.
    /// </summary>
    /// <returns>The new firebase parameter.</returns>
    /// <param name="parameterName">Parameter name.</param>
    /// <param name="parameterValue">Parameter value.</param>
    private static Parameter GetNewFirebaseParameter(string parameterName, string parameterValue)
    {
        // A missing parameter name is treated as a programming error and throws instead of logging
        // an event with a nameless parameter.
        if (string.IsNullOrEmpty(parameterName))
        {
            throw new ArgumentNullException();
        }

        // Null and empty values become "None", so every string parameter is always sent with a
        // non-empty value and the event keeps the same set of parameters.
        if (string.IsNullOrEmpty(parameterValue))
        {
            parameterValue = "None";
        }

        return new Parameter(parameterName, parameterValue);
    }
}
