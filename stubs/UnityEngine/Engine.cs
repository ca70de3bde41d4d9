// Stand-in for the engine's player loop (UnityEngine): the frame loop that the launcher and the tests step, and the
// registry of live objects. It calls the behaviours' messages by name like the engine (private methods too): Awake and
// OnEnable when a behaviour becomes active, Start before its first Update, FixedUpdate/Update/LateUpdate each frame,
// OnDisable/OnDestroy, OnApplicationFocus/Quit; it resumes coroutines and does the end-of-frame destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static int suspended;
        static bool quitSent;

        /// <summary>True while assets (prefab templates) are built: their objects stay outside scenes and never run.</summary>
        internal static bool creatingAsset;

        /// <summary>The folder holding Resources/ and StreamingAssets/.</summary>
        internal static string DataFolder { get; private set; } = AppContext.BaseDirectory;

        /// <summary>The player's writable folder (Application.persistentDataPath, PlayerPrefs).</summary>
        internal static string PersistentFolder { get; private set; } = Path.Combine(AppContext.BaseDirectory, "persistent");

        /// <summary>Set by Application.Quit; Run and RunUntil stop once it is set.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>A clean world: destroys every object, clears scenes, coroutines, loaded assets and PlayerPrefs, time = 0.</summary>
        public static void Reset(string dataFolder, string persistentFolder)
        {
            // A teardown message may create objects (a singleton asked for in OnDisable): those go too.
            while (gameObjects.Exists(go => !go.destroyed))
            {
                foreach (GameObject go in gameObjects.ToArray())
                {
                    Transform parent = go.transform.parent;
                    if (!go.destroyed && (ReferenceEquals(parent, null) || parent.gameObject.destroyed)) DestroyNow(go);
                }
                gameObjects.RemoveAll(go => go.destroyed);
            }
            gameObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            Coroutines.Clear();
            suspended = 0;
            creatingAsset = false;
            SceneManager.Clear();
            AssetFiles.Clear();
            DataFolder = Path.GetFullPath(dataFolder);
            PersistentFolder = Path.GetFullPath(persistentFolder);
            Directory.CreateDirectory(PersistentFolder);
            PlayerPrefs.Clear();
            Social.Reset();
            Time.Reset();
            QuitRequested = false;
            quitSent = false;
        }

        /// <summary>One frame: scene loads, Start of new behaviours, fixed steps, Update, coroutines, LateUpdate, destroys, end of frame.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            SceneManager.Process();
            Networking.UnityWebRequest.Poll();
            RunStarts();
            while (Time.BeginFixedStep())
            {
                Broadcast("FixedUpdate");
                Time.EndFixedStep();
                Coroutines.ResumeFixed();
            }
            Broadcast("Update");
            Coroutines.ResumeFrame();
            Broadcast("LateUpdate");
            ProcessDestroys();
            Coroutines.ResumeEndOfFrame();
            ProcessDestroys();
            if (QuitRequested && !quitSent)
            {
                quitSent = true;
                foreach (MonoBehaviour mb in behaviours.ToArray()) Send(mb, "OnApplicationQuit");
            }
        }

        /// <summary>Runs up to maxFrames frames, stopping early once the application quits.</summary>
        public static void Run(int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++) Step();
        }

        /// <summary>Steps until done() holds (checked before each frame), the application quits or maxFrames pass; returns done().</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (done()) return true;
                Step();
            }
            return done();
        }

        /// <summary>The application gains or loses focus: OnApplicationFocus(focused) on every behaviour.</summary>
        public static void SetFocus(bool focused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) Send(mb, "OnApplicationFocus", focused);
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (creatingAsset)
            {
                go.isAsset = true;
                return;
            }
            go.sceneData = SceneManager.TargetScene;
            gameObjects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && !c.gameObject.isAsset)
            {
                behaviours.Add(mb);
                SyncBehaviour(mb);
            }
        }

        internal static IEnumerable<Object> LiveObjectsOfType(Type type)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
                }
            }
        }

        internal static IEnumerable<GameObject> RootsOf(SceneData scene)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.sceneData == scene && !go.destroyed && ReferenceEquals(go.transform.parent, null)) yield return go;
            }
        }

        // ---- activation ----

        /// <summary>Holds back Awake/OnEnable while a scene builder or an instantiation fills objects in.</summary>
        internal static void Suspend() => suspended++;

        internal static void Unsuspend()
        {
            if (--suspended > 0) return;
            foreach (MonoBehaviour mb in behaviours.ToArray()) SyncBehaviour(mb);
        }

        internal static void SyncActivation(GameObject go)
        {
            if (suspended > 0 || go.isAsset) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) SyncBehaviour(mb);
            }
            foreach (Transform child in go.transform) SyncActivation(child.gameObject);
        }

        /// <summary>Tells a behaviour about its object's active state and its enabled flag (Awake, OnEnable, OnDisable).</summary>
        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            if (suspended > 0 || mb.destroyed || mb.gameObject.isAsset) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                if (mb.destroyed) return;
            }
            bool shouldLive = active && mb.enabled;
            if (shouldLive && !mb.live)
            {
                mb.live = true;
                Send(mb, "OnEnable");
            }
            else if (!shouldLive && mb.live)
            {
                mb.live = false;
                Send(mb, "OnDisable");
            }
            if (!active) Coroutines.StopAll(mb);
        }

        // ---- messages ----

        static void RunStarts()
        {
            bool any = true;
            for (int pass = 0; any && pass < 100; pass++)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (!mb.live || mb.started || mb.destroyed) continue;
                    any = true;
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.live && mb.started && !mb.destroyed) Send(mb, message);
            }
        }

        static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            Type type = mb.GetType();
            var key = (type, message, args.Length);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == message && m.GetParameters().Length == args.Length && !m.IsGenericMethodDefinition)
                        {
                            method = m;
                            break;
                        }
                    }
                }
                messages[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, delay > 0f ? Time.time + delay : float.NegativeInfinity));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                KeyValuePair<Object, float> entry = destroyQueue[i];
                if (entry.Value > Time.time) continue;
                destroyQueue.RemoveAt(i--);
                if (!entry.Key.destroyed) DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                Transform parent = go.transform.parent;
                DestroyTree(go);
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // Any other Object is only flagged as destroyed and receives no message, unlike
                // Unity, which sends OnDisable and OnDestroy to a ScriptableObject it destroys.
                obj.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            go.destroyed = true;
            gameObjects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken) Send(mb, "OnDestroy");
                Coroutines.StopAll(mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }
}
