// Stand-in for the analytics/ads SDK's entry point (SpilGames.Unity.Spil): one SDK instance for the whole run.
namespace SpilGames.Unity
{
    public static class Spil
    {
        public static Base.SpilUnityImplementationBase Instance { get; } = new Base.SpilUnityImplementationBase();
    }
}
