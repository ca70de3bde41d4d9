// The host's part of the engine, and no more: it sets the engine stand-in's folders, gives the scenes the root
// components that the code shows they hold (there are no scene files), creates the first scene's object (Bootstrap)
// and runs the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Launcher
{
    public static class Host
    {
        /// <summary>The root components of each scene of the boot chain, with the inspector values the code needs.</summary>
        public static readonly Dictionary<string, Action<Scene>> Scenes = new Dictionary<string, Action<Scene>>
        {
            { "Bootstrap", scene => new GameObject("Bootstrap").AddComponent<Bootstrap>() },
            { "LaunchScene", scene =>
                {
                    GameObject root = new GameObject("LaunchScene");
                    URSingletonCreator creator = root.AddComponent<URSingletonCreator>();
                    SetField(creator, "DaltavikSDK", root.AddComponent<DaltavikGames.Unity.Daltavik>());
                    SplashScreenShower splash = root.AddComponent<SplashScreenShower>();
                    SetField(splash, "splashScreenGroup", root.AddComponent<CanvasGroup>());
                    SetField(splash, "logoImages", new SplashScreenShower.SplashScreenObject[0]);
                    SetField(splash, "nextScene", Constants.C_SCENE_MAINMENU);
                } },
            { "MainMenu", scene => new GameObject("SceneInitializer").AddComponent<SceneInitializer>().SceneName = Constants.C_SCENE_MAINMENU },
        };

        /// <summary>Prepares a clean engine over the data folder (holding Resources/ and StreamingAssets/) and loads the first scene.</summary>
        public static void Start(string dataFolder, string persistentFolder)
        {
            Prepare(dataFolder, persistentFolder);
            SceneManager.LoadScene("Bootstrap");
        }

        /// <summary>A clean engine over the data folder, with the scene table in place and no scene loaded.</summary>
        public static void Prepare(string dataFolder, string persistentFolder)
        {
            EngineLoop.Reset(dataFolder, persistentFolder);
            foreach (KeyValuePair<string, Action<Scene>> scene in Scenes)
            {
                SceneManager.SceneBuilders[scene.Key] = scene.Value;
            }
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Boot: scene " + scene.name + " loaded");
            SceneManager.sceneUnloaded += scene => Console.WriteLine("Boot: scene " + scene.name + " unloaded");
            bootSteps = new List<Func<string>>
            {
                () => Find<TSLocalization>() != null && Find<TSLocalization>().isInitialized ? "localization ready (" + Find<TSLocalization>().CurrentLanguage.languageString + ")" : null,
                () =>
                {
                    if (DaltavikGames.Unity.Daltavik.Instance == null) return null;
                    DaltavikGames.Unity.Daltavik.Instance.OnPrivacyPolicyStatus += accepted => Console.WriteLine("Boot: SDK initialized, privacy policy " + (accepted ? "accepted" : "declined"));
                    return "";
                },
                () => Find<NotificationsRewardHandler>() != null ? "services created" : null,
                () => GameController.DataSheet != null && GameController.PlayerData != null ? "data sheet and player data loaded" : null,
                () => Find<UnityIAP>() == null ? null : TutorialManager.ShouldPlayTutorial ? "IAP not initialized: a new player plays the tutorial first"
                    : UnityIAP.IsInitialized ? "IAP initialized (" + UnityIAP.GetStoreProducts().Count + " store products)" : null,
                () => SplashScreenShower.IsDoneWithSplashScreens ? "splash screens done" : null,
            };
        }

        private static List<Func<string>> bootSteps = new List<Func<string>>();

        private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>Prints each boot step once it is reached (called after each frame); true once all are.</summary>
        public static bool ReportBoot()
        {
            for (int i = 0; i < bootSteps.Count; i++)
            {
                string step = bootSteps[i]();
                if (step == null) continue;
                if (step.Length > 0) Console.WriteLine("Boot: " + step);
                bootSteps.RemoveAt(i--);
            }
            return bootSteps.Count == 0;
        }

        /// <summary>
        /// Starts the game-server stand-in on 127.0.0.1:port with the daily challenge races shipped beside it, prints
        /// each call it answers, and points the game's server hosts at it (GAME_SERVER_URL).
        /// </summary>
        public static ServerStandIn.GameServer StartServer(int port)
        {
            ServerStandIn.GameServer server = ServerStandIn.GameServer.Start(port);
            server.DailyChallengeRacesJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer", "DailyChallengeRaces.json"));
            server.Log = line => Console.WriteLine("Server: " + line);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
            return server;
        }

        /// <summary>Sets an inspector field the way a scene file would.</summary>
        public static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            string data = AppContext.BaseDirectory;
            string persistent = Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "player-data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--persistent") persistent = args[i + 1];
                else if (args[i] == "--server") Host.StartServer(int.Parse(args[i + 1]));
            }
            Host.Start(data, persistent);
            EngineLoop.RunUntil(() =>
            {
                Host.ReportBoot();
                return EngineLoop.QuitRequested;
            }, frames);
            Console.WriteLine(EngineLoop.QuitRequested ? "Application quit." : "Frame limit reached.");
            return 0;
        }
    }
}
