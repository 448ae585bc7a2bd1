// Stand-in for the engine's GameObject, Component and Transform API (UnityEngine), for running
// the game's scripts outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool asset;      // a prefab root made by Host.CreatePrefab
        internal bool holdAwake;  // set while Instantiate copies fields into this clone
        readonly Transform transformValue;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Host.objects.Add(this);
            transformValue = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get { return transformValue; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transformValue.parent;
                return activeSelfValue && ((object)p == null || p.gameObject.activeInHierarchy);
            }
        }

        [Obsolete("Use activeInHierarchy / SetActive")]
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        [Obsolete("Use GetComponent<Renderer>()")]
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        // An asset (a prefab or anything under one) is never found, awakened or updated.
        internal bool IsLive
        {
            get
            {
                if (dead) return false;
                for (Transform t = transformValue; (object)t != null; t = t.parent)
                    if (t.gameObject.asset) return false;
                return true;
            }
        }

        internal bool Running { get { return IsLive && activeInHierarchy; } }

        /// <summary>
        /// Turning an object off sends no OnDisable to its behaviours in this stub, unlike Unity;
        /// their coroutines are still stopped.
        /// </summary>
        public void SetActive(bool value)
        {
            if (dead) return;
            bool was = Running;
            activeSelfValue = value;
            Host.HierarchyChanged(this, was);
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            Host.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null && Running && !holdAwake) Host.Awaken(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.dead && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (!c.dead && c is T) found.Add((T)(object)c);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            Component c = GetComponent(typeof(T));
            if ((object)c != null) return (T)(object)c;
            foreach (Transform child in transformValue.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if ((object)found != null) return found;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        internal override string GetName() { return owner.name; }
        internal override void SetName(string value) { owner.name = value; }

        [Obsolete("Use GetComponent<Renderer>()")]
        public Renderer renderer { get { return owner.GetComponent<Renderer>(); } }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }

        // Instantiate: copy this component's state from the original; engine types add their own.
        internal virtual void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            CopyScriptFields(this, original, map);
        }
    }

    // Translation only: no rotation or scale.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get { return (object)parentValue == null ? localPosition : parentValue.position + localPosition; }
            set { localPosition = (object)parentValue == null ? value : value - parentValue.position; }
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; (object)t != null; t = t.parentValue)
                if (ReferenceEquals(t, this)) throw new ArgumentException("A transform cannot be parented under itself.");
            bool was = gameObject.Running;
            Vector3 world = position;
            if ((object)parentValue != null) parentValue.children.Remove(this);
            parentValue = p;
            if ((object)p != null) p.children.Add(this);
            if (worldPositionStays) position = world;
            Host.HierarchyChanged(gameObject, was);
        }

        internal void Detach()
        {
            if ((object)parentValue != null) parentValue.children.Remove(this);
            parentValue = null;
        }
    }
}
