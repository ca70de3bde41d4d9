// Stand-in for the engine's GameObject (UnityEngine): a named node of the scene holding a Transform and components,
// with its own active state; adding components and (de)activating runs the behaviours' messages like the engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        /// <summary>A template (prefab) loaded from assets: outside any scene, never live.</summary>
        internal bool isAsset;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        internal GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t));
            Transform t0 = rect ? new RectTransform() : new Transform();
            t0.gameObject = this;
            this.components.Add(t0);
            EngineLoop.RegisterGameObject(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored as the layer, unlike Unity, whose setter rejects a value outside 0 to
        /// 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; }

        internal string tag { get; set; } = "Untagged";

        internal bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => active;

        /// <summary>Active itself and through every parent (templates count too, for component searches).</summary>
        internal bool ActiveChain
        {
            get
            {
                Transform p = transform.parent;
                return active && (ReferenceEquals(p, null) || p.gameObject.ActiveChain);
            }
        }

        public bool activeInHierarchy => ActiveChain && !isAsset && !destroyed;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.SyncActivation(this);
        }

        internal void MoveToScene(SceneData target)
        {
            sceneData = target;
            foreach (Transform child in transform) child.gameObject.MoveToScene(target);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in req.Types)
                {
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            // As in the engine, a RectTransform takes the place of the plain Transform.
            if (c is RectTransform rect && !(transform is RectTransform)) return transform.MoveTo(rect);
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() => Collect<T>(false, true, false).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> found = Collect<T>(true, includeInactive, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive, false).ToArray();

        internal List<T> Collect<T>(bool children, bool includeInactive, bool firstOnly)
        {
            List<T> found = new List<T>();
            Gather(this, typeof(T), children, includeInactive, firstOnly, found);
            return found;
        }

        static void Gather<T>(GameObject go, Type type, bool children, bool includeInactive, bool firstOnly, List<T> found)
        {
            if (!includeInactive && !go.ActiveChain) return;
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    found.Add((T)(object)c);
                    if (firstOnly) return;
                }
            }
            if (!children) return;
            foreach (Transform child in go.transform)
            {
                Gather(child.gameObject, type, true, includeInactive, firstOnly, found);
                if (firstOnly && found.Count > 0) return;
            }
        }

        internal T FindInParents<T>()
        {
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (!t.gameObject.ActiveChain) continue;
                object c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)c;
            }
            return default(T);
        }
    }
}
