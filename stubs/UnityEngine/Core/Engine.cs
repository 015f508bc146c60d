// Stand-in for the Unity player loop (Unity engine): the scene's objects, the frame loop (Start, FixedUpdate, Update,
// Invoke, coroutines, LateUpdate, end-of-frame Destroy) and the messages it calls by reflection, private ones included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float step = 0.02f;
        public static event Action onUpdate;
        public static event Action onReset;

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, double time, float repeat)> invokes = new List<(MonoBehaviour, string, double, float)>();
        static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static double now;

        public static void Reset()
        {
            foreach (GameObject g in roots.ToList()) DestroyNow(g);
            roots.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            now = 0; Time.time = 0; Time.frameCount = 0;
            Resources.assets.Clear();
            SceneManager.Clear();
            Input.Clear();
            PlayerPrefs.Clear();
            Debug.errors.Clear();
            Application.quitRequested = false;
            onReset?.Invoke();
        }

        public static GameObject Prefab(string name)
        {
            return new GameObject(name, false) { isAsset = true };
        }

        public static void Run(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / step - 0.001f);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Step()
        {
            SceneManager.ApplyPending();
            Time.frameCount++;
            now += step;
            Time.time = (float)now;
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b.enabledField && Live(b))
                {
                    b.started = true;
                    Call(b, "Start", null);
                }
            // FixedUpdate is sent exactly once per frame here; Unity runs it zero or more times a
            // frame to keep a fixed physics rate.
            Message("FixedUpdate");
            Message("Update");
            onUpdate?.Invoke();
            foreach (Component c in AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Live()).ToList())
                if (Live(c) && c.IsEnabled) Try(c.OnEngineUpdate);
            foreach (var inv in invokes.Where(i => i.time <= now + 1e-6).ToList())
            {
                invokes.Remove(inv);
                if (inv.target.destroyed) continue;
                if (inv.repeat > 0) invokes.Add((inv.target, inv.method, inv.time + inv.repeat, inv.repeat));
                Call(inv.target, inv.method, null);
            }
            foreach (Coroutine co in coroutines.ToList()) if (Due(co)) Advance(co);
            Message("LateUpdate");
            foreach (Camera cam in SceneObjects(typeof(Camera))) cam.Render();
            coroutines.RemoveAll(c => c.done);
            // Objects whose destroy time has come go away only after LateUpdate and after the
            // cameras render; Unity destroys them before rendering.
            foreach (var d in pendingDestroy.Where(d => d.time <= now + 1e-6).ToList())
            {
                pendingDestroy.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
        }

        static bool Live(Component c) { return !c.destroyed && c.gameObject.activeInHierarchy; }

        static void Message(string name)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.enabledField && Live(b)) Call(b, name, null);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Live().OfType<MonoBehaviour>()).ToList();
        }

        internal static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed).ToList(); }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject r in roots.ToList()) Collect(r, list);
            return list;
        }
        static void Collect(GameObject g, List<GameObject> list)
        {
            if (g.destroyed) return;
            list.Add(g);
            foreach (Transform c in g.transform.children.ToList()) Collect(c.gameObject, list);
        }

        internal static IEnumerable<Object> SceneObjects(Type type)
        {
            var gos = AllObjects().Where(g => g.activeInHierarchy);
            if (typeof(GameObject).IsAssignableFrom(type)) return gos.Cast<Object>().ToList();
            return gos.SelectMany(g => g.Live()).Where(c => type.IsInstanceOfType(c) && c.IsEnabled).Cast<Object>().ToList();
        }

        internal static void Register(GameObject g) { if (!g.isAsset && !roots.Contains(g)) roots.Add(g); }
        internal static void Unroot(GameObject g) { roots.Remove(g); }
        internal static void SetAsset(GameObject g, bool asset)
        {
            g.isAsset = asset;
            foreach (Transform c in g.transform.children) SetAsset(c.gameObject, asset);
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Try(c.OnEngineAwake);
                if (c is MonoBehaviour) Call(c, "Awake", null);
            }
            if (!c.destroyed && c.IsEnabled && c.gameObject.activeInHierarchy) EnableChanged(c, true);
        }

        internal static void EnableChanged(Component c, bool enabled)
        {
            if (enabled) { Try(c.OnEngineEnable); if (c is MonoBehaviour) Call(c, "OnEnable", null); }
            else { if (c is MonoBehaviour) Call(c, "OnDisable", null); Try(c.OnEngineDisable); }
        }

        static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToList())
                if (c.gameObject.activeSelf)
                    foreach (GameObject d in Subtree(c.gameObject)) yield return d;
        }

        internal static void Activate(GameObject g)
        {
            foreach (GameObject d in Subtree(g).ToList())
                foreach (Component c in d.Live().ToList())
                    if (!c.destroyed && d.activeInHierarchy) Wake(c);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (GameObject d in Subtree(g).ToList())
                foreach (Component c in d.Live().ToList())
                {
                    if (c.awoken && c.IsEnabled) EnableChanged(c, false);
                    if (c is MonoBehaviour b) StopCoroutine(b, null);
                }
        }

        internal static void MarkDestroy(Object obj, float t) { pendingDestroy.Add((obj, now + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (Transform c in g.transform.children.ToList()) DestroyNow(c.gameObject);
                bool active = g.activeInHierarchy;
                foreach (Component c in g.Live().ToList()) DestroyComponent(c, active);
                g.destroyed = true;
                if (g.transform.parentField != null) g.transform.parentField.children.Remove(g.transform);
                roots.Remove(g);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (active && c.awoken && c.IsEnabled) EnableChanged(c, false);
            if (c.awoken) { if (c is MonoBehaviour) Call(c, "OnDestroy", null); Try(c.OnEngineDestroy); }
            c.destroyed = true;
            if (c is MonoBehaviour b)
            {
                StopCoroutine(b, null);
                invokes.RemoveAll(i => i.target == b);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            methods[(type, name)] = m;
            return m;
        }

        internal static bool Call(Component target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            object result = null;
            Try(() => result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }));
            if (result is IEnumerator routine && target is MonoBehaviour b && !b.destroyed) StartCoroutine(b, routine);
            return true;
        }

        static void Try(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
            }
        }

        internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat) { invokes.Add((b, method, now + time, repeat)); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        // Stops the owner's coroutine started with this routine, or all of the owner's coroutines when routine is null.
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == owner && (routine == null || c.routine == routine)) c.done = true;
        }

        static bool Due(Coroutine co)
        {
            if (co.done) return false;
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; return false; }
            return co.waitingOn is double until ? now + 1e-6 >= until : Time.frameCount >= (int)co.waitingOn;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                // Any other yielded value, including a Coroutine returned by StartCoroutine,
                // resumes on the next frame; Unity waits for a yielded Coroutine to finish first.
                if (y is WaitForSeconds w) co.waitingOn = now + w.seconds;
                else co.waitingOn = Time.frameCount + 1;
                return;
            }
            co.done = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Always the fixed step, and setting fixedDeltaTime does not change it; in Unity deltaTime
        /// is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return Engine.step; } }
        public static float fixedDeltaTime { get; set; } = Engine.step;
        public static int frameCount { get; internal set; }
    }
}
