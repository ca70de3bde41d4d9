// Stand-in for the engine's asset loading (UnityEngine), shared by Resources and AssetBundle: an asset is a file in a
// folder, found by its path without extension. Text files become TextAssets; a ".prefab" file is a tiny JSON tree
// {"name":..,"components":["TypeName",..],"children":[..]} turned into a GameObject template (outside any scene, never
// running; Instantiate makes live copies); a ScriptableObject type is filled from its JSON file; art (sprites,
// textures, audio clips, materials, meshes...) is a blank placeholder made by name, with no file needed.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class AssetFiles
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        internal static void Clear()
        {
            foreach (Object o in cache.Values) o.destroyed = true;
            cache.Clear();
        }

        /// <summary>Asset names in a folder: relative paths without extension, lower case, with '/'.</summary>
        internal static List<string> Names(string folder)
        {
            List<string> names = new List<string>();
            if (!Directory.Exists(folder)) return names;
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                names.Add(WithoutExtension(Relative(folder, file)).ToLowerInvariant());
            }
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        static string Relative(string folder, string file) => Path.GetRelativePath(folder, file).Replace('\\', '/');

        static string WithoutExtension(string path)
        {
            int dot = path.LastIndexOf('.');
            return dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path;
        }

        static string FindFile(string folder, string name)
        {
            if (!Directory.Exists(folder)) return null;
            name = name.Replace('\\', '/');
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                string rel = Relative(folder, file);
                if (string.Equals(rel, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(WithoutExtension(rel), name, StringComparison.OrdinalIgnoreCase)) return file;
            }
            return null;
        }

        /// <summary>The asset of that name and type in the folder (the same object on each load), or null.</summary>
        internal static Object Load(string folder, string name, Type type)
        {
            if (type == null) type = typeof(Object);
            string file = FindFile(folder, name);
            bool art = IsArt(type);
            if (file == null && !art) return null;
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();
            string key = (file ?? Path.Combine(folder, name)) + "|" + (ext == ".prefab" ? "prefab" : type.FullName);
            Object asset;
            if (!cache.TryGetValue(key, out asset) || asset.destroyed)
            {
                asset = Create(file, ext, name, type, art);
                if (asset == null) return null;
                cache[key] = asset;
            }
            if (asset is GameObject template && typeof(Component).IsAssignableFrom(type)) return template.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        internal static void Forget(Object asset)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(cache))
            {
                if (pair.Value == asset) cache.Remove(pair.Key);
            }
        }

        /// <summary>An unloaded bundle: its loaded assets are dropped, and destroyed too when asked.</summary>
        internal static void ForgetFolder(string folder, bool destroy)
        {
            string prefix = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(cache))
            {
                if (!Path.GetFullPath(pair.Key.Substring(0, pair.Key.LastIndexOf('|'))).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                cache.Remove(pair.Key);
                if (destroy) pair.Value.destroyed = true;
            }
        }

        static Object Create(string file, string ext, string name, Type type, bool art)
        {
            string assetName = Path.GetFileNameWithoutExtension(name);
            if (ext == ".prefab") return BuildTemplate(JObject.Parse(File.ReadAllText(file)));
            if (art)
            {
                Object placeholder = (Object)Cloner.New(type);
                placeholder.name = assetName;
                return placeholder;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(ScriptableObject))
            {
                Object so = (Object)Cloner.New(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = assetName;
                return so;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllBytes(file)) { name = assetName };
            }
            return null;
        }

        /// <summary>Art types of the engine stand-in: made blank by name.</summary>
        static bool IsArt(Type type) => type.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract
            && type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset) && type != typeof(AssetBundle)
            && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);

        static GameObject BuildTemplate(JObject node)
        {
            bool wasCreating = EngineLoop.creatingAsset;
            EngineLoop.creatingAsset = true;
            try
            {
                List<Type> types = new List<Type>();
                foreach (JToken component in (JArray)node["components"] ?? new JArray())
                {
                    Type type = ComponentType((string)component);
                    if (type == null) Debug.LogError("Prefab " + node["name"] + ": no component type " + component);
                    else types.Add(type);
                }
                GameObject go = new GameObject((string)node["name"] ?? "GameObject", types.FindAll(t => typeof(Transform).IsAssignableFrom(t)).ToArray());
                foreach (Type type in types)
                {
                    if (!typeof(Transform).IsAssignableFrom(type)) go.AddComponent(type);
                }
                foreach (JToken child in (JArray)node["children"] ?? new JArray())
                {
                    BuildTemplate((JObject)child).transform.SetParent(go.transform, false);
                }
                return go;
            }
            finally
            {
                EngineLoop.creatingAsset = wasCreating;
            }
        }

        static Type ComponentType(string name)
        {
            Type found;
            if (componentTypes.TryGetValue(name, out found)) return found;
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                {
                    if ((t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        found = t;
                        break;
                    }
                }
                if (found != null) break;
            }
            componentTypes[name] = found;
            return found;
        }
    }
}
