// Stand-in for the engine's Application (UnityEngine): the player's settings (the build's fixed values; the device's
// language and network settable by tests), its folders (from EngineLoop.Reset) and Quit, which ends the frame loop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        tvOS = 31
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum LogType
    {
        Log = 3
    }

    public enum StackTraceLogType
    {
        None = 0
    }

    public static class Application
    {
        public static string version { get; } = "1.0.0";

        public static string identifier { get; } = "com.example.game";

        public static RuntimePlatform platform { get; } = RuntimePlatform.Android;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static bool isEditor => false;

        public static bool isPlaying => true;

        /// <summary>Reachable when the game server's address is set (GAME_SERVER_URL), else not reachable; settable.</summary>
        public static NetworkReachability internetReachability { get; set; } =
            string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")) ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath => EngineLoop.PersistentFolder;

        public static string streamingAssetsPath => Path.Combine(EngineLoop.DataFolder, "StreamingAssets");

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }

        /// <summary>No browser or store here: the address is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>Asks the frame loop to stop (EngineLoop.QuitRequested).</summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
    }
}
