/*
 * Holds shared strings and a few values used across the game: scene names, resource folder paths,
 * settings keys, sound names, reward prefixes and content ids, plus grouped lists of scene names
 * to unload and of rides marked as incompatible with the ghost shader. Nearly all members are
 * const and cannot change at run time; C_IAP_SALES_ENABLED, C_APPID_ANDROID and the collections
 * are static fields instead. The two unload arrays reuse scene-name constants where one exists and
 * spell the other scene names out as literals.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every member is const or static, so all of them are reached through the type name.
/// </summary>
public class Constants
{
    #region Scene names

    /// <summary>
    /// Several of these scene names are reused in the unload arrays below, so editing a value here
    /// also changes those entries.
    /// </summary>
    public const string C_SCENE_LAUNCHSCENE = "LaunchScene";
    public const string C_SCENE_MAINMENU = "MainMenu";
    public const string C_SCENE_LEVELSELECTION = "Level_selection";
    public const string C_SCENE_LEVELSELECTION_WORLD_1 = "Level_selection_world1";
    public const string C_SCENE_LEVELSELECTION_WORLD_2 = "Level_selection_world2";
    public const string C_SCENE_LEVELSELECTION_WORLD_3 = "Level_selection_world3";
    public const string C_SCENE_EDITOR = "LevelEditor";
    /// <summary>
    /// C_SCENE_EDITOR_TEST, C_SCENE_TUTORIAL, C_SCENE_LAUNCHSCENE and C_SCENE_DEBUGSCENE appear in
    /// neither unload array.
    /// </summary>
    public const string C_SCENE_EDITOR_TEST = "EditorTest";
    public const string C_SCENE_GAMETEST = "GameTest";
    public const string C_SCENE_GAMEENDLESS = "GameEndless";
    public const string C_SCENE_GAMEUSERCREATED = "GameUserCreated";
    public const string C_SCENE_TUTORIAL = "Tutorial";
    public const string C_SCENE_CHARACTERRIDEINMENU = "CharacterRideInMenu";
    public const string C_SCENE_DEBUGSCENE = "DebugScene";
    #endregion

    #region Resources paths

    /// <summary>
    /// Both paths end in a slash, so joining them with a name needs no extra separator.
    /// </summary>
    public const string C_PATH_PLAYER_CHARACTERS = "Player/Characters/";
    public const string C_PATH_PLAYER_RIDES = "Player/Rides/";

    #endregion

    #region Settings keys
    /// <summary>
    /// Most members in this region are string keys rather than values; the four numeric members
    /// just below are the exceptions.
    /// </summary>
    public const string C_ANALYTICS_PARAMETER_SPILUSERID = "daltavik_user_id";
    public const string C_IDENTIFIER_MALE = "male";
    public const string C_IDENTIFIER_FEMALE = "female";

    /// <summary>
    /// These are numbers used directly, not keys; C_MAX_FASTESTTIME_FOR_UNLOCK is a float while the
    /// other three are ints.
    /// </summary>
    public const float C_MAX_FASTESTTIME_FOR_UNLOCK = 3600;
    public const int C_MAX_TIMEOUT_WEBREQUESTS = 10;
    public const int C_MAX_MULTIPLAYER_RETRIES = 3;
    public const int C_MAX_MULTIPLAYER_MATCHES_SHOWN = 32;

    public const string C_DATASHEET_INITIAL = "datasheet_initial";
    /// <summary>
    /// This is the only key here with a raw_ prefix; the other keys are plain snake_case.
    /// </summary>
    public const string C_DATASHEET_INITIAL_VERSION = "raw_SavedDataSheetVersion";

    public const string C_FORCE_CONTINUE_BUTTON_TO_LOAD_NEXT_LEVEL = "force_continue_button_to_load_next_level";
    public const string C_SHOW_RIDE_SELECTION_AFTER_LEVELS = "show_ride_selection_after_levels";
    public const string C_END_TUTORIAL_AFTER_STEP = "end_tutorial_after_step";

    public const string C_DIAMONDS_LIMITED_OFFER_KEY = "limited_offer_diamonds";
    /// <summary>
    /// The two pack offer keys differ only by their trailing number.
    /// </summary>
    public const string C_PACK_LIMITED_OFFER_KEY_1 = "limited_offer_pack_1";
    public const string C_PACK_LIMITED_OFFER_KEY_2 = "limited_offer_pack_2";

    public const string C_MULTIPLAYER_LEVEL = "multiplayer_level";
    /// <summary>
    /// Each play mode gets its own level key, and the daily challenge has a second one for its ante
    /// mode.
    /// </summary>
    public const string C_DAILYCHALLENGE_LEVEL = "dailychallenge_level";
    public const string C_DAILYCHALLENGE_LEVEL_ANTE_MODE = "dailychallenge_level_ante_mode";
    public const string C_USER_CREATED_LEVEL = "user_created_level";

    /// <summary>
    /// Several names here differ from their values, for example GIRLS maps to a key containing
    /// girl_pack_id and C_RESULTS_PACKID_ORDER to results_packids_order, so search by value when
    /// tracing a key.
    /// </summary>
    public const string C_LIMITED_TIME_OFFER_IS_OVER_GIRLS = "limited_time_is_over_girl_pack_id";
    public const string C_LIMITED_TIME_OFFER_IS_OVER_BOYS = "limited_time_is_over_boy_pack_id";
    public const string C_WORLDMAP_PACK_IDENTIFIER_BOYS = "worldmap_boys_pack_id";
    public const string C_WORLDMAP_PACK_IDENTIFIER_GIRLS = "worldmap_girls_pack_id";
    public const string C_PACKPREVIEW_ORDER_BY_ID = "packpreview_order_by_id";
    public const string C_RESULTS_PACKID_ORDER = "results_packids_order";

    public const string C_ADS_UNLOCK_ON_LEVEL_COMPLETE = "ads_unlock_on_level_complete";

    public const string C_SINGLE_STUNTS_REWARD = "single_stunt_reward";
    /// <summary>
    /// The name ends in COST, but the key value is dailychallenge_race_diamonds.
    /// </summary>
    public const string C_DAILYCHALLENGE_DIAMONDS_COST = "dailychallenge_race_diamonds";
    public const string C_DAILYCHALLENGE_RETRY_WITH_TICKETS = "dailychallenge_retry_with_tickets";

    /// <summary>
    /// All three ghost override keys share the ghost_override_ prefix, and only the enable flag's
    /// value adds charride.
    /// </summary>
    public const string C_GHOST_OVERRIDE_ENABLED = "ghost_override_charride_enabled";
    public const string C_GHOST_OVERRIDE_CHARACTERS = "ghost_override_characters";
    public const string C_GHOST_OVERRIDE_RIDES = "ghost_override_rides";

    /// <summary>
    /// The name says cooldown, but the key value is just worldmap_pack_tease.
    /// </summary>
    public const string C_COOLDOWN_WORLDMAP_PACK_TEASE = "worldmap_pack_tease";

    //ADS KEYS
    public const string C_CHEST_BRONZE_NUMBER_OF_ADS_PER_GAMEVERSION = "chest_bronze_number_of_ads_per_gameversion";
    /// <summary>
    /// Each chest tier has one ads-per-version key and one diamond key; names ending in _COST map
    /// to values ending in _amount.
    /// </summary>
    public const string C_CHEST_SILVER_NUMBER_OF_ADS_PER_GAMEVERSION = "chest_silver_number_of_ads_per_gameversion";
    public const string C_CHEST_GOLD_NUMBER_OF_ADS_PER_GAMEVERSION = "chest_gold_number_of_ads_per_gameversion";
    public const string C_CHEST_BRONZE_DIAMOND_COST = "chest_bronze_diamond_amount";
    public const string C_CHEST_SILVER_DIAMOND_COST = "chest_silver_diamond_amount";
    public const string C_CHEST_GOLD_DIAMOND_COST = "chest_gold_diamond_amount";
    /// <summary>
    /// The value ends in _video, which the constant name leaves out.
    /// </summary>
    public const string C_POWERUPS_ACTIVATE_RANDOM_REWARDING_FEATURE = "powerups_activate_random_rewarding_video";
    public const string C_SHOW_AD_WHEN_RETURNING_TO_MAIN_MENU = "show_ad_when_returning_to_menu";
    /// <summary>
    /// The value is split across two lines but is a single string.
    /// </summary>
    public const string C_SHOW_BUTTON_WATCH_AD_FOR_FREE_DIAMONDS =
        "show_watch_ad_for_free_diamonds_button_mainmenu_and_shop";
    public const string C_SHOW_WATCH_AD_OUT_OF_LIVES = "show_watch_ad_out_of_lives";
    public const string C_SHOW_WATCH_AD_START_LEVEL_BUTTON = "show_watch_ad_start_level_button";

    public const string C_SHOW_TRY_OUT_BUTTON_IN_SELECTION_SCREEN = "show_try_out_button_selection_screen";
    /// <summary>
    /// Unlike its neighbours, this is a mutable static bool that defaults to true, not a key, so
    /// any code can switch it at run time and every later reader sees the change.
    /// </summary>
    public static bool C_IAP_SALES_ENABLED = true;

    public const string C_SHOW_SUBSCRIPTION_POPUP_AFTER_TAPS = "subscription_popup_after_locked_taps";

    public const string C_FALLBACK_CHARACTER_ID = "fallback_character_identifier";
    public const string C_FALLBACK_RIDE_ID = "fallback_ride_identifier";

    public const string C_SHOW_VIP_IN_MAIN_MENU = "show_vip_button_in_mainmenu";

    /// <summary>
    /// Split over two lines like the button key above; the value reads ride_or_character while the
    /// names read CHAR_OR_RIDE.
    /// </summary>
    public const string C_SHOW_CHAR_OR_RIDE_TRYOUT_AFTER_X_LEVELS =
        "show_forced_recommended_ride_or_character_after_levels";
    public const string C_FORCED_RECOMMENDED_CHAR_OR_RIDE_MALE = "forced_recommended_ride_or_character_male";
    public const string C_FORCED_RECOMMENDED_CHAR_OR_RIDE_FEMALE = "forced_recommended_ride_or_character_female";
    public const string C_FORCED_TRYOUT_POPUP_FOR_FREE = "forced_recommended_tryout_for_free";
    public const string C_TRYOUT_DIAMONDS_COST = "tryoutpopup_diamonds_cost";
    /// <summary>
    /// The value ends in no_internet, and the name adds ADS, which the value lacks.
    /// </summary>
    public const string C_TRYOUT_DIAMONDS_COST_ADS_NO_INTERNET = "tryoutpopup_diamonds_cost_no_internet";

    public const string C_DONT_USE_LIVES_MECHANIC = "dont_use_lives_mechanic";

    public const string C_RESTART_FROM_CHECKPOINT_DIAMONDS_COST = "restart_from_checkpoint_diamonds_cost";

    /// <summary>
    /// Unlike C_MAX_TIMEOUT_WEBREQUESTS above, these two max-time members are keys, not numbers.
    /// </summary>
    public const string C_MAX_TIME_IN_SECONDS_MULTIPLAYER = "multiplayer_max_time_in_seconds";
    public const string C_MAX_TIME_IN_SECONDS_DAILYCHALLENGE = "dailychallenge_max_time_in_seconds";
    #endregion

    #region Sound Settings

    /// <summary>
    /// One sound-effect name and one music name, told apart by their sfx_ and music_ prefixes.
    /// </summary>
    public const string C_AUDIO_LEVEL_COMPLETE = "sfx_game_levelcompleted";
    public const string C_AUDIO_MUSIC_LEVEL_COMPLETE = "music_LevelComplete";

    #endregion

    #region Reward prefixes

    //Reward prefixes
    public const string C_REWARD_DAILYCHALLENGELEAGUE_PREFIX = "DCL_";
    /// <summary>
    /// Reward prefixes are upper-case codes ending in an underscore, placed at the start of an id;
    /// the ride ids in C_INCOMPATIBLE_RIDES_FOR_GHOST_SHADER all begin with RI_.
    /// </summary>
    public const string C_REWARD_PACK_PREFIX = "PACK_";
    public const string C_REWARD_PRIZEWHEEL_PREFIX = "PW_";
    public const string C_REWARD_RIDE_PREFIX = "RI_";
    public const string C_REWARD_CHARACTER_PREFIX = "CH_";
    //Powerup list
    public const string C_POWERUP_TURBO = "PU_SuperTurbo";
    /// <summary>
    /// Every powerup id shares the PU_ prefix, which, unlike RI_ and CH_, has no constant of its
    /// own.
    /// </summary>
    public const string C_POWERUP_PARACHUTE = "PU_Parachute";
    public const string C_POWERUP_BALLOON = "PU_HotAirBalloon";
    public const string C_POWERUP_SHIELD = "PU_Shield";
    public const string C_POWERUP_COINDOUBLER = "PU_CoinDoubler";

    //Other prizes ids
    public const string C_GOLD = "gold";
    /// <summary>
    /// The other prize ids are plain lower-case words with no prefix.
    /// </summary>
    public const string C_DIAMOND = "diamond";
    public const string C_TICKET = "ticket";
    public const string C_XP = "xp";
    public const string C_SCORE = "score";
    public const string C_QUESTIONMARK = "questionmark";

    //Content type ids
    public const string C_CHARACTER = "character";
    /// <summary>
    /// Content type ids are lower-case; C_OTHER maps to otherprizes and C_UNLOCKALLWORLDS to
    /// allworldsunlock, so names and values differ here too.
    /// </summary>
    public const string C_RIDE = "ride";
    public const string C_TRACKPIECE = "trackpiece";
    public const string C_PRIZEWHEEL = "prizewheel";
    public const string C_PACK = "pack";
    public const string C_OTHER = "otherprizes";
    public const string C_TICKETREFILL = "ticket_refill";
    public const string C_UNLOCKALLWORLDS = "allworldsunlock";
    public const string C_DAILYCHALLENGELEAGUE = "dailychallengeleague";
    /// <summary>
    /// These two pack ids are ints, unlike the string ids above.
    /// </summary>
    public const int C_ALL_CHARACTERS_PACK_ID = 9;
    public const int C_ALL_RIDES_PACK_ID = 8;

    /// <summary>
    /// Set from Application.identifier when the class's static fields are initialized, so it is a
    /// static field rather than a const; the call itself is not limited to Android.
    /// </summary>
    public static string C_APPID_ANDROID = Application.identifier;
    /// <summary>
    /// A fixed literal, unlike the Android id above, which is read from the running application.
    /// </summary>
    public const string C_APPID_IOS = "YOUR_IOS_APP_ID";
    #endregion

    #region Incompatilities

    /// <summary>
    /// A mutable static list, so entries can be added or removed at run time. Every entry starts
    /// with RI_, and 16 of the 19 come as _Gold or _Fire variants of a ride.
    /// </summary>
    public static List<string> C_INCOMPATIBLE_RIDES_FOR_GHOST_SHADER = new List<string>() {
        "RI_Unicorn_Gold",
        "RI_Shark_Gold",
        "RI_Bull_Gold",
        "RI_LadyBugKartA_Gold",
        "RI_YellowCar_Gold",
        "RI_FunnyPussycatCart_Gold",
        "RI_GreenTank_Gold",
        "RI_Swan_Gold",
        "RI_Shark_Fire",
        "RI_YellowCar_Fire",
        "RI_Bull_Fire",
        "RI_Unicorn_Fire",
        "RI_GreenTank_Fire",
        "RI_LadyBugKartA_Fire",
        "RI_Swan_Fire",
        "RI_Dolphin_Fire",
        "RI_SportsCar",
        "RI_SportsCar_USA",
        "RI_SportsCar_Army"
    };

    #endregion

    #region Scene unloading

    /// <summary>
    /// readonly fixes only the array reference, and elements can still be overwritten. Entries not
    /// backed by a constant, such as GUI and PopupScene, must be kept matching the scene names by
    /// hand.
    /// </summary>
    public static readonly string[] MENU_SCENE_UNLOADS = new string[]
    {
        C_SCENE_MAINMENU,
        "GUI",
        "PopupScene",
        C_SCENE_CHARACTERRIDEINMENU,
        C_SCENE_LEVELSELECTION,
        C_SCENE_LEVELSELECTION_WORLD_1,
        C_SCENE_LEVELSELECTION_WORLD_2,
        C_SCENE_LEVELSELECTION_WORLD_3
    };

    /// <summary>
    /// PopupScene is listed here too, so it appears in both arrays. Background scenes come as one
    /// normal and one _lowend name per world, and there is one in-game GUI scene per game type.
    /// </summary>
    public static readonly string[] GAME_SCENE_UNLOADS = new string[]
    {
        C_SCENE_EDITOR,
        C_SCENE_GAMETEST,
        C_SCENE_GAMEENDLESS,
        C_SCENE_GAMEUSERCREATED,
        "PopupScene",
        "GameBackground_World_1",
        "GameBackground_World_2",
        "GameBackground_World_3",
        "GameBackground_World_1_lowend",
        "GameBackground_World_2_lowend",
        "GameBackground_World_3_lowend",
        "IngameGUI_Multiplayer",
        "IngameGUI_Normal",
        "IngameGUI_UserCreated",
        "IngameGUI_Observer",
        "IngameGUI_DailyChallenge"
    };

    #endregion
}
