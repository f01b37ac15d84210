// Stand-in for the Unity player's engine loop: the scene, component life cycle and messages, and one frame at a time
// (Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end-of-frame destroys). The start program and tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Component> live = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Seconds of game time that one frame lasts.</summary>
        public static float frameTime = 1f / 60f;

        /// <summary>Set by Application.Quit; the start program stops running frames.</summary>
        public static bool quitRequested;

        /// <summary>Called by Application.LoadLevel after the old scene is cleared, with the level's name or number.</summary>
        public static Action<string> levelLoader;

        /// <summary>Clears the scene, time, input and screen, and points PlayerPrefs at the given data folder.</summary>
        public static void Reset(string dataFolder = null)
        {
            roots.Clear();
            live.Clear();
            pendingDestroy.Clear();
            quitRequested = false;
            levelLoader = null;
            Time.ResetClock();
            Input.ResetAll();
            GUI.ResetAll();
            Physics.ResetAll();
            PlayerPrefs.Open(dataFolder);
            Debug.errors.Clear();
            PowerUI.UI.Reset();
            ResetHooks?.Invoke();
        }

        /// <summary>Other stand-ins (network, UI) register here to be cleared by Reset.</summary>
        public static event Action ResetHooks;

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            Time.BeginFrame(frameTime);
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixed();
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines("FixedUpdate");
                Time.EndFixed();
            }
            Broadcast("Update");
            Coroutines("Update");
            foreach (MonoBehaviour mb in Behaviours()) mb.RunInvokes();
            FrameHooks?.Invoke();
            Broadcast("LateUpdate");
            GUI.RunFrame(Behaviours().Where(b => HasMessage(b, "OnGUI")).ToList());
            Coroutines("EndOfFrame");
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Other stand-ins (network dispatch, UI) that run once per frame after Update.</summary>
        public static event Action FrameHooks;

        public static void Run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) Step(); }

        /// <summary>Runs frames until the condition holds or the limit is reached; true if it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        internal static void AddRoot(GameObject go)
        {
            go.inScene = true;
            if (!roots.Contains(go)) roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        internal static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed).ToArray(); }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var all = new List<GameObject>();
            foreach (GameObject r in roots.ToArray()) Collect(r.transform, all);
            return all.Where(g => !g.destroyed);
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform c in t.children) Collect(c, into);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return live.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy).ToArray();
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, message, null);
            }
        }

        static void Coroutines(string phase)
        {
            foreach (MonoBehaviour mb in live.OfType<MonoBehaviour>().Where(b => b.coroutines.Count > 0 && b.gameObject.activeInHierarchy).ToArray())
                mb.RunCoroutines(phase);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started || mb.destroyed) continue;
                mb.started = true;
                CallMessage(mb, "Start", null);
            }
        }

        /// <summary>Awake and OnEnable for a component that comes alive in an active object.</summary>
        internal static void Awaken(Component c)
        {
            if (!live.Contains(c)) live.Add(c);
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            CallMessage(mb, "Awake", null);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnEnable", null);
        }

        /// <summary>Brings a new object and its children to life, as Instantiate and new objects do.</summary>
        internal static void AwakenHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) if (!c.destroyed) Awaken(c);
            foreach (Transform child in go.transform) AwakenHierarchy(child.gameObject);
        }

        internal static void ActivityChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) { if (nowActive) Awaken(c); continue; }
                if (nowActive)
                {
                    if (!mb.awoken) Awaken(mb);
                    else if (mb.enabled) CallMessage(mb, "OnEnable", null);
                }
                else
                {
                    mb.coroutines.Clear();
                    if (mb.enabled) CallMessage(mb, "OnDisable", null);
                }
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) ActivityChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (b is MonoBehaviour mb) CallMessage(mb, enabled ? "OnEnable" : "OnDisable", null);
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            if (!pendingDestroy.Any(p => ReferenceEquals(p.Key, obj))) pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
        }

        static void RunDestroys()
        {
            foreach (var p in pendingDestroy.ToArray())
            {
                if (p.Value > Time.time) continue;
                pendingDestroy.Remove(p);
                DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnDisable", null);
                CallMessage(mb, "OnDestroy", null);
                mb.coroutines.Clear();
                mb.invokes.Clear();
            }
            live.Remove(c);
            c.destroyed = true;
        }

        /// <summary>Application.LoadLevel: every object not kept with DontDestroyOnLoad goes; then the level loader runs.</summary>
        internal static void LoadLevel(string level)
        {
            foreach (GameObject r in roots.ToArray()) if (!r.keepOnLoad) DestroyNow(r);
            levelLoader?.Invoke(level);
            foreach (MonoBehaviour mb in Behaviours()) CallMessage(mb, "OnLevelWasLoaded", int.TryParse(level, out int n) ? n : 0);
        }

        /// <summary>Finds a Unity message or any method by name on the type or its bases, whatever its access.</summary>
        public static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            if (methodCache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            methodCache[key] = m;
            return m;
        }

        static bool HasMessage(MonoBehaviour mb, string name) { return FindMethod(mb.GetType(), name) != null; }

        /// <summary>Calls a message on a component if it has one; a returned IEnumerator runs as a coroutine.</summary>
        public static bool CallMessage(Component c, string name, object arg)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : ps.Length == 1 ? new[] { arg } : arg as object[];
            try
            {
                object result = m.Invoke(c, args);
                if (result is System.Collections.IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
            return true;
        }

        /// <summary>Finds a type by name in the loaded assemblies (prefab files and AddComponent(string) name components).</summary>
        public static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out Type t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
                if (t != null) break;
            }
            typeCache[name] = t;
            return t;
        }
    }
}
