// Stand-in for the engine's Object API (UnityEngine): lifetime, null semantics of destroyed
// objects, finding and cloning, for running the game's scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool dead;   // destroyed: compares equal to null
        internal bool dying;  // being destroyed (OnDestroy running)

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }

        public int GetInstanceID() { return id; }

        public override bool Equals(object other)
        {
            if (other == null) return dead;
            Object o = other as Object;
            return (object)o != null && this == o;
        }

        public override int GetHashCode() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.dead;
            bool bNull = (object)b == null || b.dead;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public static void Destroy(Object obj) { Host.QueueDestroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { Host.QueueDestroy(obj, t); }

        /// <summary>
        /// Has an empty body here, while Unity keeps the target alive through later scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Host.components)
                if (type.IsInstanceOfType(c) && c.gameObject.IsLive && c.gameObject.activeInHierarchy)
                    return c;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (Component c in Host.components)
                if (type.IsInstanceOfType(c) && c.gameObject.IsLive && c.gameObject.activeInHierarchy)
                    found.Add(c);
            return found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null);
        }

        /// <summary>
        /// The rotation argument is ignored here and the clone takes only the position, while Unity
        /// also gives the clone that rotation.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, position);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, position);
        }

        // Clones the whole tree under the original's GameObject: every object and component,
        // the serialized fields copied and references into the tree pointed at the clones.
        static Object Clone(Object original, Vector3? position)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            List<GameObject> clones = new List<GameObject>();
            GameObject root = CloneTree(srcRoot, map, sources, clones);
            root.name = srcRoot.name + "(Clone)";
            root.transform.localPosition = position ?? srcRoot.transform.position;
            foreach (Component src in sources)
                ((Component)map[src]).CopyFrom(src, map);
            foreach (GameObject go in clones) go.holdAwake = false;
            Host.Activated(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> sources, List<GameObject> clones)
        {
            GameObject dst = new GameObject(src.name);
            dst.holdAwake = true;
            clones.Add(dst);
            dst.activeSelfValue = src.activeSelf;
            dst.transform.localPosition = src.transform.localPosition;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform || c.dead) continue;
                map[c] = dst.AddComponent(c.GetType());
                sources.Add(c);
            }
            foreach (Transform child in src.transform.children.ToArray())
            {
                if (child.dead) continue;
                GameObject cc = CloneTree(child.gameObject, map, sources, clones);
                cc.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        // Copies the fields the engine would serialize: public or [SerializeField], not
        // [NonSerialized] or readonly, declared on the script types above the engine's own.
        internal static void CopyScriptFields(object dst, object src, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        internal static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if ((object)o != null)
            {
                Object clone;
                return map.TryGetValue(o, out clone) ? clone : o;
            }
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            // Other reference values, such as an instance of a [Serializable] class, are returned
            // as they are, so the clone shares them with the original. Unity's Instantiate gives
            // the clone its own copy of such values.
            return value;
        }
    }
}
