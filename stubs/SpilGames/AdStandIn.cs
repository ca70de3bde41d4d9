// Stand-in for the ads part of the Spil SDK (SpilGames.Unity.Base.SDK): there is no ad network here, so no ad
// of any kind is available unless a test makes one available (AdStandIn.TestMakeAvailable). Showing an
// available ad plays it at once, to its end, and uses it up.
using System.Collections.Generic;

namespace SpilGames.Unity.Base.SDK
{
    public static class AdStandIn
    {
        private static readonly HashSet<enumAdType> available = new HashSet<enumAdType>();

        /// <summary>Whether the player gave consent to personalized ads: none until the SDK's privacy answer (Daltavik) gives it.</summary>
        public static bool PersonalizedAdsEnabled;

        /// <summary>Test-only switch: an ad of this kind becomes available. Nothing in the game calls it.</summary>
        public static void TestMakeAvailable(enumAdType adType)
        {
            available.Add(adType);
        }

        public static bool IsAvailable(enumAdType adType)
        {
            return available.Contains(adType);
        }

        /// <summary>Plays an available ad to its end; false when none was available.</summary>
        public static bool Play(enumAdType adType)
        {
            return available.Remove(adType);
        }
    }
}
