// Stand-in for the engine's Object (UnityEngine): the base of every engine object, with the engine's "fake null"
// (a destroyed object compares equal to null and tests false), and the static create/destroy/find helpers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;
        int instanceId;
        string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            if (instanceId == 0) instanceId = ++lastInstanceId;
            return instanceId;
        }

        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;

        public override int GetHashCode() => base.GetHashCode();

        // ---- creation ----

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, Tuple.Create(position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, Tuple.Create(position, rotation));

        // ---- destruction ----

        /// <summary>Destroys the object at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        /// <summary>Keeps the object's root through scene unloads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            go.transform.Root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- lookup (live objects in scenes, never assets) ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in EngineLoop.LiveObjectsOfType(typeof(T))) return (T)o;
            return null;
        }

        /// <summary>The array is made of the asked type, so it casts to T[].</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>(EngineLoop.LiveObjectsOfType(type));
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }
}
