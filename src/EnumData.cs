/// <summary>
/// Holds the game's shared enums for daily challenges, game and input state, loading screens, menu
/// navigation, rewards, achievements and multiplayer. Most rely on implicit numbering, so inserting
/// or reordering members changes the integer values of every member after them.
/// </summary>
public enum DailyChallengeState
{
	/// <summary>
	/// None is -1, so NotYetStarted takes 0, the value a new field of this type holds by default.
	/// </summary>
	None = -1,
	NotYetStarted,
	LoadingRace,
	Racing,
	CompletedRace,
	CompletedAllRaces,
	RewardReady,
}
public enum Effects
{
	WheelEffect,
	
}
public enum FixtureType
{
	None,
	Support,
	Ornament,
	Pickup,
	TrackEnd,
	
}
public enum GameMode
{
	Normal,
	Multiplayer,
	Bonus,
	UserCreated,
	DailyChallenge,

}
public enum GameOverReason
{
	None,
	HitHead,
	BelowLevel,
	TimeUp,
	OutOfLives,

}
public enum GameState
{
	Playing,
	Paused,
	Finished,

}
public enum HttpRequestMethod
{
	NONE = 0,
	GET = 1,
	POST = 2,
	PUT = 3,
	DELETE = 4,

}
public enum IdentifierType
{
	Character,
	Ride,
	
}
public enum InputCategory
{
	MenuProceed,
    MenuBack,
    MenuRight,
    MenuLeft,
    MenuUp,
    MenuDown,
    PlayerLeft,
	PlayerRight,
	/// <summary>
	/// Numbering jumps here: PlayerUp is 14 and PlayerDown 15, and then PlayerForward restarts at
	/// 8, which makes PlayerBackward 9 and PlayerRaycast 10.
	/// </summary>
	PlayerUp = 14,
	PlayerDown,
    PlayerForward = 8,
    PlayerBackward,
    PlayerRaycast,
	
	[System.Obsolete("Use PlayerRaycast Instead")]
    PlayerAction1 = PlayerRaycast,
	
	/// <summary>
	/// InGameMenu is 12 and Restart 13. ResetVRCamera is 16, just past PlayerDown. Apart from the
	/// alias, no two members share a value.
	/// </summary>
	InGameMenu = 12,
    Restart,
	ResetVRCamera = 16,
	/// <summary>
	/// None is int.MaxValue, so it sits above every other member.
	/// </summary>
	None = 2147483647,

}
public enum InputState
{
	Pressed,
	Released,
	Repeat,

}
public enum IKType
{
	Male,
	Female,
	Humanoid,
}
public enum KnotType
{
	None,
	Open,
	Closed,
	Invisible,
	
}
public enum LevelSelectionType
{
	None,
	Normal,
	Endless,
	DailyChallenge,
	UserCreated,
	UserCreatedNoAd,
	LevelEditorCreate,
	LevelEditorEdit,
	
}
public enum LoadSceneLoadingState
{
	WaitingForPopupToShow,
	Unloading,
	LoadingAssetBundles,
	LoadingScenes,
	Done,
	
}
public enum LoadSceneShowingState
{
	Off,
	Started,
	PopupWaitBeforeShow,
	PopupFadingIn,
	PopupShowing,
	PopupDoneShowing,
	PopupFadingOut,
	WaitAfterPopupReady,
	Done,

}
public enum MatchCellType
{
	Normal,
	HeaderAvailable,
	HeaderUnavailable,
	NoPlayers,
	WaitingForOtherPlayer,

}
public enum MotionDirections
{
	Right,
	Up,
	Forward,
	Left,
	Down,
	Backward,

}
public enum MultiplayerStateType
{
	/// <summary>
	/// As in DailyChallengeState, None at -1 leaves CreatingNewMatch at 0.
	/// </summary>
	None = -1,
	CreatingNewMatch,
	CreatingNewFacebookMatch,
	RecordingExistingMatch,
	PlayingMatch,
	PlayAgainstRandom,
}
public enum NavigateToType
{
	None,
    Worldmap,
    Worldmap_From_Game,
    Select_Ride,
    Select_Ride_FromPopup,
    Select_Character,
    Store,
    LevelCreator_TopRated,
    LevelCreator_New,
    LevelCreator_Download,
    LevelCreator_Create,
    Multiplayer_Select_Character,
    Multiplayer_Select_Ride,
    Multiplayer_Lobby,
    DailyChallenge,

}
public enum PlayerControlType
{
	Buttons,
	Tilt
}
public enum PlayState
{
	None,
	In,
	Bounce,
	Out,
	
}
public enum PopupActionType
{
	None,
	Close,
	Yes,
	No,
	ExtraAction1,

}
public enum PromoType
{
	Unkown,
    AnimatedPack,
    Rate,
    MyDolphinShow,
    DailychallengePromo,

}
public enum ResultsPopupType
{
	None,
	Pack,
    VIP,

}
public enum RewardSource
{
	Other,
	FacebookConnect,
	Video,
	DailyBonus,
	PrizeWheel,
	LevelUp,
	DailyChallenge,
	IAP,
	Purchase,
	Achievement,
	FreeReward,
	TeaseLevelEditor,
	TeaseRateApp,
	TeaseMyDolphinShowApp,
	Chest,
	CoinDoublerResultsScreen,
	ChestRewardDoubler,
	SpinAgainPrizeWheel,

}
public enum RideEffectType
{
	TrackImpact,
	WheelEffect,
	TurboTrail,
	TurboSparkle,
	/// <summary>
	/// __length is 4, the number of effect types before it, so it can size an array indexed by this
	/// enum.
	/// </summary>
	__length,

}
public enum SelectWorldType
{
	Menu_Create,
	Level_Editor,

}
public enum SelectionType
{
	None,
	Character,
	Ride,
	IAPPack,

}
public enum Sex
{
	Female,
	Male,

}
public enum SpriteSize
{
	Large,
	Small,

}
public enum T6SoundGroup
{
	Music,
	FX,
}
public enum TSSocialNetwork
{
	Facebook,
	None,
}
public enum TrackFileLocation
{
	InternalFolder,
	LocalFolder,

}
public enum UphillRushAchievement
{
	/// <summary>
	/// Starting at 1 numbers the achievements 1 to 15, so UR_VIP is 5 and UR_1KCollateralDamage is
	/// 15. The blank lines have no effect on numbering.
	/// </summary>
	UR_TutorialComplete = 1,
    UR_First3StarRace,
    UR_World1Complete,
    UR_World1AllStars,
    UR_VIP,

    UR_FirstRide, 
    UR_BFF, 
    UR_PimpedMyRide, 
    UR_BetterThanEver,
    UR_DIY, 
    UR_UGC, 
    UR_Perfectionist, 

    UR_1080,
    UR_100K, 
    UR_1KCollateralDamage 

}
public enum WinState
{
	None,
	Win,
	Lose,
	Draw,

}
