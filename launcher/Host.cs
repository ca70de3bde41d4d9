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
        };

        /// <summary>Prepares a clean engine over the data folder (holding Resources/ and StreamingAssets/) and loads the first scene.</summary>
        public static void Start(string dataFolder, string persistentFolder)
        {
            EngineLoop.Reset(dataFolder, persistentFolder);
            foreach (KeyValuePair<string, Action<Scene>> scene in Scenes)
            {
                SceneManager.SceneBuilders[scene.Key] = scene.Value;
            }
            SceneManager.LoadScene("Bootstrap");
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
            }
            Host.Start(data, persistent);
            EngineLoop.RunUntil(() => EngineLoop.QuitRequested, frames);
            Console.WriteLine(EngineLoop.QuitRequested ? "Application quit." : "Frame limit reached.");
            return 0;
        }
    }
}
