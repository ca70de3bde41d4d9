// Stand-in for the engine's asset loading (UnityEngine), shared by Resources and AssetBundle: an asset is a file in a
// folder, found by its path without extension. Text files become TextAssets; a ".prefab" file is a tiny JSON tree
// {"name":..,"components":["TypeName" or {"type":"TypeName","fields":{..}},..],"children":[..]} turned into a GameObject
// template (outside any scene, never running; Instantiate makes live copies); a ScriptableObject type is filled from its
// JSON file, and a ".asset" file {"type":"TypeName","fields":{..}} is that ScriptableObject whatever type is asked. A
// field's JSON value is converted to the field's type; for an engine object field a string names an object of the same
// prefab by its child path ("/" the root, "/Child/Sub") or else another asset of the folder; art (sprites,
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
                // Names are relative to the bundle folder and drop the extension, while Unity's
                // GetAllAssetNames gives lower-case project paths that keep the extension.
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
            // An art type is built even when no file matches, so a missing sprite or texture still
            // loads as a blank placeholder, while Unity returns null for an asset it cannot find.
            if (file == null && !art) return null;
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();
            // The key holds the asked type, so one file loaded as Object and as TextAsset gives
            // two separate objects. Unity hands back the one imported asset for both.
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
            // The asset is named from the name asked, not the file, so its case follows the
            // caller. For example, loading "UI/Icon" for the file ui/icon.txt names it "Icon",
            // while Unity takes the name from the asset file.
            string assetName = Path.GetFileNameWithoutExtension(name);
            if (ext == ".prefab") return BuildTemplate(JObject.Parse(File.ReadAllText(file)), file);
            if (ext == ".asset")
            {
                JObject node = JObject.Parse(File.ReadAllText(file));
                Object so = (Object)Cloner.New(ObjectType((string)node["type"]));
                SetFields(so, (JObject)node["fields"], null, Folder(file));
                so.name = assetName;
                return so;
            }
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
            // Any other file becomes a TextAsset of its raw bytes when Object or TextAsset is
            // asked, whatever its extension. Unity imports a .png, for example, as a texture, not
            // as a TextAsset.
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

        /// <summary>The bundle (or Resources) folder holding an asset file: the asset's other names are relative to it.</summary>
        static string Folder(string file)
        {
            string dir = Path.GetDirectoryName(file);
            while (dir != null && Path.GetFileName(Path.GetDirectoryName(dir) ?? "").StartsWith("AssetBundles_") == false
                && Path.GetFileName(dir) != "Resources") dir = Path.GetDirectoryName(dir);
            return dir ?? Path.GetDirectoryName(file);
        }

        static GameObject BuildTemplate(JObject node, string file)
        {
            bool wasCreating = EngineLoop.creatingAsset;
            EngineLoop.creatingAsset = true;
            try
            {
                List<KeyValuePair<Component, JObject>> fields = new List<KeyValuePair<Component, JObject>>();
                GameObject go = BuildNode(node, fields);
                foreach (KeyValuePair<Component, JObject> pair in fields) SetFields(pair.Key, pair.Value, go, Folder(file));
                return go;
            }
            finally
            {
                EngineLoop.creatingAsset = wasCreating;
            }
        }

        static GameObject BuildNode(JObject node, List<KeyValuePair<Component, JObject>> fields)
        {
            List<KeyValuePair<Type, JObject>> types = new List<KeyValuePair<Type, JObject>>();
            foreach (JToken component in (JArray)node["components"] ?? new JArray())
            {
                string name = component is JObject entry ? (string)entry["type"] : (string)component;
                Type type = ComponentType(name);
                if (type == null) Debug.LogError("Prefab " + node["name"] + ": no component type " + name);
                else types.Add(new KeyValuePair<Type, JObject>(type, component is JObject e ? (JObject)e["fields"] : null));
            }
            GameObject go = new GameObject((string)node["name"] ?? "GameObject", types.FindAll(t => typeof(Transform).IsAssignableFrom(t.Key)).ConvertAll(t => t.Key).ToArray());
            foreach (KeyValuePair<Type, JObject> type in types)
            {
                Component c = typeof(Transform).IsAssignableFrom(type.Key) ? go.transform : go.AddComponent(type.Key);
                if (type.Value != null) fields.Add(new KeyValuePair<Component, JObject>(c, type.Value));
            }
            foreach (JToken child in (JArray)node["children"] ?? new JArray())
            {
                BuildNode((JObject)child, fields).transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void SetFields(object target, JObject fields, GameObject root, string folder)
        {
            if (fields == null) return;
            foreach (JProperty property in fields.Properties())
            {
                System.Reflection.FieldInfo field = null;
                for (Type t = target.GetType(); t != null && field == null; t = t.BaseType)
                {
                    field = t.GetField(property.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                }
                if (field == null)
                {
                    Debug.LogError("Asset field " + property.Name + " not found on " + target.GetType().Name);
                    continue;
                }
                field.SetValue(target, Value(property.Value, field.FieldType, root, folder));
            }
        }

        static object Value(JToken value, Type type, GameObject root, string folder)
        {
            if (typeof(Object).IsAssignableFrom(type) && value.Type == JTokenType.String) return Reference((string)value, type, root, folder);
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()) && value is JArray items)
            {
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Value(items[i], type.GetElementType(), root, folder), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]) && value is JArray entries)
            {
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (JToken entry in entries) list.Add(Value(entry, type.GetGenericArguments()[0], root, folder));
                return list;
            }
            return value.ToObject(type, Newtonsoft.Json.JsonSerializer.Create(JsonUtility.Settings));
        }

        static Object Reference(string path, Type type, GameObject root, string folder)
        {
            if (root == null || !path.StartsWith("/")) return Load(folder, path, type);
            Transform node = root.transform;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Transform found = null;
                for (int i = 0; i < node.childCount && found == null; i++) if (node.GetChild(i).name == part) found = node.GetChild(i);
                if (found == null) return null;
                node = found;
            }
            if (type == typeof(GameObject)) return node.gameObject;
            return node.gameObject.GetComponent(type);
        }

        static Type ObjectType(string name)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return t;
            }
            throw new InvalidOperationException("No ScriptableObject type " + name);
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
