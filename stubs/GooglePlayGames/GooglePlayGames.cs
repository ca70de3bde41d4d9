// Stand-in for the parts of the Google Play Games plugin that src's copies of it (BasicApi.cs, Events.cs,
// Video.cs, Nearby.cs, Multiplayer.cs, SavedGame.cs, GenericImplementations.cs) name but do not hold. They
// only appear in signatures, so they are plain types with no members; the game itself sets
// Logger.WarningLogEnabled. No device is rebuilt: nothing here talks to a service.
namespace GooglePlayGames
{
    public interface TokenClient { }
}

namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static bool WarningLogEnabled { get; set; } = true;
    }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration { }
}

namespace GooglePlayGames.BasicApi
{
    public enum ResponseStatus { }

    public enum CommonStatusCodes { }

    public class PlayerStats { }

    public class PlayGamesClientConfiguration { }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Video
{
    public class VideoCapabilities { }

    public class VideoCaptureState { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation { }

    public class TurnBasedMatch { }
}

namespace GooglePlayGames.BasicApi.Nearby
{
    public struct EndpointDetails { }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public struct SavedGameMetadataUpdate { }
}
