// Stand-in for the ads SDK's ad kinds (SpilGames.Unity.Base.SDK.enumAdType), passed to the game's own ad wrapper.
namespace SpilGames.Unity.Base.SDK
{
    public enum enumAdType
    {
        RewardVideo,
        Interstitial,
        MoreApps
    }
}
