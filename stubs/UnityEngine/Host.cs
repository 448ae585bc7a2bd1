// Stand-in for the engine's player loop (UnityEngine): the host-facing side that the engine itself
// would run: frames, script messages, coroutines, invokes, destroys, quit and the domain reload
// between play sessions, for running the game's scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
    public static class Host
    {
        // Seconds of (unscaled) time that one frame lasts.
        public static float timeStep = 1f / 60f;
        // Set by Application.Quit().
        public static bool quitRequested;
        // Stops Debug printing to the console; Debug.logged is still raised.
        public static bool quiet;
        // Raised once per frame after the WaitForEndOfFrame coroutines, before input edges are
        // cleared and destroys are done.
        public static event Action endOfFrame;

        internal sealed class PendingInvoke
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static double time, unscaledTime;
        internal static bool inFrame, pastEndOfFrame;

        // A prefab: an asset, not a scene object. It and everything under it are never found,
        // awakened, started or updated; its clones are ordinary scene objects.
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.asset = true;
            return go;
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = timeStep * Time.timeScale;
            Time.unscaledDeltaTime = timeStep;
            time += Time.deltaTime;
            unscaledTime += timeStep;
            inFrame = true;
            pastEndOfFrame = false;
            try
            {
                List<MonoBehaviour> existing = new List<MonoBehaviour>();
                foreach (Component c in components)
                    if (c is MonoBehaviour) existing.Add((MonoBehaviour)c);
                RunStarts();
                // Only Update is sent each frame in this stub. The engine's loop also sends
                // FixedUpdate and LateUpdate.
                foreach (MonoBehaviour b in existing)
                    if (b.started && !b.dead && b.enabled && b.gameObject.Running) Send(b, "Update");
                foreach (PendingInvoke i in invokes.ToArray())
                {
                    if (time + 1e-6 < i.due || !invokes.Remove(i) || i.owner.dead) continue;
                    if (FindMethod(i.owner.GetType(), i.method) == null)
                        Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                    else Send(i.owner, i.method);
                }
                foreach (Coroutine co in coroutines.ToArray())
                    if (co.Due(false)) co.Step();
                pastEndOfFrame = true;
                foreach (Coroutine co in coroutines.ToArray())
                    if (co.Due(true)) co.Step();
                Action handler = endOfFrame;
                if (handler != null) handler();
                Input.ClearEdges();
                for (int i = delayedDestroys.Count - 1; i >= 0; i--)
                {
                    if (time + 1e-6 < delayedDestroys[i].Value) continue;
                    destroyQueue.Add(delayedDestroys[i].Key);
                    delayedDestroys.RemoveAt(i);
                }
                while (destroyQueue.Count > 0)
                {
                    Object o = destroyQueue[0];
                    destroyQueue.RemoveAt(0);
                    DestroyNow(o);
                }
            }
            finally
            {
                inFrame = false;
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Component c in components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b == null || !b.awakened || b.started || b.dead || !b.enabled || !b.gameObject.Running) continue;
                    b.started = true;
                    any = true;
                    IEnumerator routine = Send(b, "Start") as IEnumerator;
                    if (routine != null && !b.dead) b.StartCoroutine(routine);
                }
            }
        }

        // The engine's quit: OnApplicationQuit to every live behaviour, then everything destroyed.
        public static void Quit()
        {
            // No OnDisable is sent before OnDestroy during quit in this stub, unlike the engine.
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b != null && b.awakened && !b.dead && b.gameObject.IsLive) Send(b, "OnApplicationQuit");
            }
            foreach (GameObject go in objects.ToArray())
                if ((object)go.transform.parent == null) DestroyNow(go);
            destroyQueue.Clear();
            delayedDestroys.Clear();
        }

        // The engine's domain reload between play sessions: quit, drop every object, reset the
        // stand-in, then reset the static fields of the given assemblies and re-run their static
        // initializers. Host.timeStep, Host.quiet and Debug.logged are kept.
        public static void Reload(params Assembly[] assemblies)
        {
            Quit();
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            time = 0;
            unscaledTime = 0;
            inFrame = false;
            pastEndOfFrame = false;
            quitRequested = false;
            endOfFrame = null;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Random.Reset();
            Physics.gravity = Physics.DefaultGravity;

            List<Type> types = new List<Type>();
            foreach (Assembly asm in assemblies)
            {
                if (asm == typeof(Host).Assembly) continue;
                Type[] found;
                try { found = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { found = e.Types; }
                foreach (Type t in found)
                    if (t != null && !t.ContainsGenericParameters) types.Add(t);
            }
            foreach (Type t in types)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    try { f.SetValue(null, null); }
                    catch (Exception) { }
                }
            }
            foreach (Type t in types)
            {
                if (t.TypeInitializer == null) continue;
                // Reflection's TypeInitializer.Invoke does not run it again on .NET, a call does.
                try
                {
                    DynamicMethod rerun = new DynamicMethod("Rerun" + t.Name, null, Type.EmptyTypes, t.Module, true);
                    ILGenerator il = rerun.GetILGenerator();
                    il.Emit(OpCodes.Call, t.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    ((Action)rerun.CreateDelegate(typeof(Action)))();
                }
                catch (Exception) { }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methods[key] = m;
            return m;
        }

        // Calls a script message if the behaviour has it; an exception is logged, as the engine does.
        internal static object Send(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Awaken(MonoBehaviour b)
        {
            if (b.awakened || b.dead || b.gameObject.holdAwake) return;
            b.awakened = true;
            Send(b, "Awake");
            if (!b.dead && b.enabled && b.gameObject.Running) Send(b, "OnEnable");
        }

        // After SetActive or a parent change: awaken (or re-enable) what became active, stop the
        // coroutines of what stopped being active.
        internal static void HierarchyChanged(GameObject go, bool wasRunning)
        {
            bool running = go.Running;
            if (!wasRunning && running) Activated(go);
            else if (wasRunning && !running) Deactivated(go);
        }

        internal static void Activated(GameObject go)
        {
            if (!go.Running) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b == null || b.dead) continue;
                if (!b.awakened) Awaken(b);
                else if (b.enabled && go.Running) Send(b, "OnEnable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activated(child.gameObject);
        }

        /// <summary>
        /// Deactivating stops coroutines but sends no OnDisable, unlike Unity, which calls
        /// OnDisable on each enabled behaviour that stops being active.
        /// </summary>
        static void Deactivated(GameObject go)
        {
            foreach (Component c in go.components)
                if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
            foreach (Transform child in go.transform.children)
                Deactivated(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            if (delay <= 0f) destroyQueue.Add(obj);
            else delayedDestroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.dying) return;
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if ((object)go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                Collect(go, tree);
                foreach (GameObject g in tree) g.dying = true;
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour) Retire((MonoBehaviour)c);
                go.transform.Detach();
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        c.dead = true;
                        components.Remove(c);
                    }
                    g.dead = true;
                    objects.Remove(g);
                }
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
            }
            else if ((object)component != null)
            {
                MonoBehaviour b = component as MonoBehaviour;
                if ((object)b != null) Retire(b);
                component.dead = true;
                component.gameObject.components.Remove(component);
                components.Remove(component);
            }
            else
            {
                obj.dead = true;
            }
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            if (go.dead) return;
            tree.Add(go);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, tree);
        }

        // A behaviour about to be destroyed: its coroutines and invokes end, OnDestroy if it woke.
        static void Retire(MonoBehaviour b)
        {
            if (b.dying || b.dead) return;
            b.dying = true;
            b.StopAllCoroutines();
            b.CancelInvoke();
            if (b.awakened) Send(b, "OnDestroy");
        }
    }
}
