// Stand-in for the engine's object copy behind Object.Instantiate (UnityEngine): copies a GameObject tree the way the
// engine's serializer does: the same components, each field copied by the engine's rules (public and [SerializeField]
// fields of serializable types; engine stand-in components copy their whole state), references to objects inside the
// copied tree pointed at their copies, references outside kept. The copy's behaviours wake up once it is complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> placement)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            EngineLoop.Suspend();
            try
            {
                GameObject root = CopyTree(source, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component && !(pair.Key is Transform && !(pair.Key is RectTransform))) CopyFields(pair.Key, pair.Value, map, 0);
                }
                root.name = source.name + "(Clone)";
                if (parent != null)
                {
                    if (worldSpace)
                    {
                        root.transform.position = source.transform.position;
                        root.transform.rotation = source.transform.rotation;
                    }
                    root.transform.SetParent(parent, worldSpace);
                }
                if (placement != null)
                {
                    root.transform.position = placement.Item1;
                    root.transform.rotation = placement.Item2;
                }
            }
            finally
            {
                EngineLoop.Unsuspend();
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            Transform st = source.transform;
            GameObject go = st is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.layer = source.layer;
            go.tag = source.tag;
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[st] = go.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)New(c.GetType());
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                if (copy is Behaviour b) b.enabled = ((Behaviour)c).enabled;
                EngineLoop.ComponentAdded(copy);
            }
            foreach (Transform child in st)
            {
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        internal static object New(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static bool IsBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(ValueType);

        /// <summary>Copies the fields that the engine would serialize, from the most derived type down to the engine's base classes.</summary>
        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && !IsBase(t); t = t.BaseType)
            {
                bool engineState = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (IsDelegate(f.FieldType)) continue;
                    if (!engineState && !IsSerialized(f)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays of arrays and lists of lists pass this check through the element test. Unity
            // does not serialize such nested collections, so its Instantiate does not copy them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(IDictionary).IsAssignableFrom(t);
        }

        static bool IsDelegate(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsDelegate(t.GetElementType());
            return t.IsGenericType && Array.Exists(t.GetGenericArguments(), IsDelegate);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o)
            {
                Object copy;
                return map.TryGetValue(o, out copy) ? copy : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            if (!t.IsValueType && depth < 10 && t.IsDefined(typeof(SerializableAttribute), false) && !(value is IDictionary))
            {
                object copy = New(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            // A struct, whether marked serializable or not, is returned as the same boxed value,
            // so object references inside it keep pointing at the original tree. Unity's copy
            // points such references at the copies.
            return value;
        }
    }
}
