// Stand-in for the engine's SceneManager (UnityEngine.SceneManagement): loads and unloads scenes by name in a later
// frame, raising sceneLoaded/sceneUnloaded/activeSceneChanged. There are no scene files: the host gives a scene its
// contents through SceneBuilders; a scene without a builder loads empty. Unloading destroys the scene's objects
// (objects kept with DontDestroyOnLoad live in a scene of their own).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        sealed class SceneOperation : AsyncOperation
        {
            internal SceneData scene;
            internal bool unload;
            internal LoadSceneMode mode;
            internal int requestFrame;
        }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<SceneOperation> pending = new List<SceneOperation>();
        static SceneData active;
        static SceneData building;

        internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };

        /// <summary>The host's part: the contents of each scene by name. A builder runs when its scene loads, with
        /// new GameObjects going into that scene; the objects wake (Awake/OnEnable) once the builder has returned.</summary>
        public static Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Where new GameObjects go: the scene being built, else the active scene.</summary>
        internal static SceneData TargetScene => building ?? active;

        public static int sceneCount => scenes.Count;

        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);

        public static Scene GetActiveScene() => new Scene(active);

        /// <summary>A scene is named by its file: "Assets/Scenes/Menu.unity" and "Menu" are the same scene.</summary>
        static string SceneName(string nameOrPath) => System.IO.Path.GetFileNameWithoutExtension(nameOrPath);

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in scenes)
            {
                if (s.name == name || s.name == SceneName(name)) return new Scene(s);
            }
            return default(Scene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            ChangeActive(scene.Data);
            return true;
        }

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>The scene is listed at once (not yet loaded) and loads at the start of the next frame, or once
        /// allowSceneActivation is set (progress waits at 0.9 until then).</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            SceneOperation op = new SceneOperation { scene = new SceneData { name = SceneName(sceneName) }, mode = mode, requestFrame = Time.frameCount };
            scenes.Add(op.scene);
            pending.Add(op);
            return op;
        }

        /// <summary>The stand-in has no build settings, so a load by build index fails as for an index not in the build.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
            return null;
        }

        /// <summary>Unloads at once; false when the scene is not loaded.</summary>
        public static bool UnloadScene(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (!scene.IsValid() || !scene.isLoaded) return false;
            Unload(scene.Data);
            return true;
        }

        /// <summary>No build settings here, so no scene has a build index.</summary>
        public static bool UnloadScene(int sceneBuildIndex) => false;

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(default(Scene));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            int loaded = 0;
            foreach (SceneData s in scenes)
            {
                if (s.isLoaded) loaded++;
            }
            if (loaded <= 1)
            {
                Debug.LogError("Unloading the last loaded scene " + scene.name + ", is not supported.");
                return null;
            }
            SceneOperation op = new SceneOperation { scene = scene.Data, unload = true, requestFrame = Time.frameCount };
            pending.Add(op);
            return op;
        }

        /// <summary>Frame loop: carries out the operations asked for in earlier frames, in order.</summary>
        internal static void Process()
        {
            while (pending.Count > 0)
            {
                SceneOperation op = pending[0];
                if (op.requestFrame >= Time.frameCount) return;
                if (op.unload)
                {
                    Unload(op.scene);
                }
                else
                {
                    op.progress = 0.9f;
                    if (!op.allowSceneActivation) return;
                    Activate(op);
                }
                pending.Remove(op);
                op.Finish();
            }
        }

        static void Activate(SceneOperation op)
        {
            SceneData scene = op.scene;
            if (op.mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in scenes.ToArray())
                {
                    if (other != scene && other.isLoaded) Unload(other);
                }
            }
            Action<Scene> builder;
            EngineLoop.Suspend();
            building = scene;
            try
            {
                if (SceneBuilders.TryGetValue(scene.name, out builder)) builder(new Scene(scene));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = null;
                scene.isLoaded = true;
                EngineLoop.Unsuspend();
            }
            if (op.mode == LoadSceneMode.Single || active == null) ChangeActive(scene);
            Raise(() => sceneLoaded?.Invoke(new Scene(scene), op.mode));
        }

        static void Unload(SceneData scene)
        {
            if (scene.unloaded) return;
            foreach (GameObject root in EngineLoop.RootsOf(scene)) EngineLoop.DestroyNow(root);
            scene.isLoaded = false;
            scene.unloaded = true;
            scenes.Remove(scene);
            Raise(() => sceneUnloaded?.Invoke(new Scene(scene)));
            if (active == scene) ChangeActive(scenes.Find(s => s.isLoaded));
        }

        static void ChangeActive(SceneData scene)
        {
            if (scene == active) return;
            Scene previous = new Scene(active);
            active = scene;
            Raise(() => activeSceneChanged?.Invoke(previous, new Scene(scene)));
        }

        /// <summary>A handler's exception is logged, as the engine does, and the loop goes on.</summary>
        static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>EngineLoop.Reset: no scene loaded, nothing pending, no event handlers (the builders stay).</summary>
        internal static void Clear()
        {
            scenes.Clear();
            pending.Clear();
            active = null;
            building = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
