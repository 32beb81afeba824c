// Stand-in for the Unity player loop, which the start drives one frame at a time with Frame().
// Lifecycle methods are found by name whatever their access, as Unity finds them.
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
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour owner, string method, float due)> timers = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Each change of a text (its new value) or of an object's visibility ("shown", "hidden").</summary>
        public static event Action<GameObject, string> Changed;
        internal static void Report(GameObject g, string value) => Changed?.Invoke(g, value);

        /// <summary>Drops every scene, object, timer, message and network manager.</summary>
        public static void Reset()
        {
            objects.Concat<Object>(components).ToList().ForEach(o => o.destroyed = true);
            objects.Clear(); components.Clear(); coroutines.Clear(); timers.Clear();
            SceneManager.Reset();
            FishNet.Managing.NetworkManager.all.Clear(); FishNet.Managing.NetworkManager.messages.Clear();
            DG.Tweening.Tween.all.Clear(); Physics.touching.Clear();
            Time.time = 0; Changed = null;
        }

        /// <summary>One frame: Start, network messages, a fixed step with triggers, Update, coroutines, Invoke timers, tweens.</summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            foreach (Component c in Live().Where(c => !c.started).ToList())
            {
                c.started = true;
                // A Start written as a coroutine returns its iterator here, which is dropped
                // unrun, so its body never executes; Unity would run such a Start as a coroutine.
                Call(c, "Start");
            }
            FishNet.Managing.NetworkManager.Deliver();
            // Exactly one fixed step runs per frame; Unity runs as many FixedUpdate calls as the
            // elapsed time needs, which may be none or several.
            foreach (Component c in Live().ToList())
                Call(c, "FixedUpdate");
            Physics.Step();
            foreach (Component c in Live().ToList())
                Call(c, "Update");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.owner || !c.owner.gameObject.activeInHierarchy || !Step(c))
                    coroutines.Remove(c);
            foreach (var t in timers.Where(t => t.due <= Time.time).ToList())
            {
                timers.Remove(t);
                if (t.owner)
                    Call(t.owner, t.method);
            }
            DG.Tweening.Tween.Step(Time.deltaTime);
        }

        static IEnumerable<Component> Live() => components.Where(c => !c.destroyed && c.gameObject.live);

        /// <summary>The active objects' components of a type, in the order they woke.</summary>
        public static IEnumerable<T> Find<T>() => Live().OfType<T>();

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                components.Add(c);
                Call(c, "Awake");
            }
            Call(c, "OnEnable");
        }

        internal static void Enable(GameObject g, bool on)
        {
            if (!g.active)
                return;
            foreach (Component c in g.components.ToList())
                if (on)
                    Wake(c);
                else
                    Call(c, "OnDisable");
            foreach (Transform child in g.transform.children.ToList())
                Enable(child.gameObject, on);
        }

        internal static void Destroy(GameObject g)
        {
            // Everything here takes effect at once, whereas Unity's Object.Destroy defers
            // destruction to the end of the current frame.
            if (g.live)
                Enable(g, false);
            foreach (Transform child in g.transform.children.ToList())
                Destroy(child.gameObject);
            foreach (Component c in g.components)
            {
                Call(c, "OnDestroy");
                c.destroyed = true;
            }
            g.destroyed = true;
            objects.Remove(g);
            components.RemoveAll(c => c.gameObject == null);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            if (Step(c))
                coroutines.Add(c);
            return c;
        }

        /// <summary>Runs a coroutine to its next yield; false once it has ended.</summary>
        static bool Step(Coroutine c)
        {
            try
            {
                while (c.stack.Count > 0)
                {
                    if (c.wait != null && !c.wait.predicate())
                        return true;
                    c.wait = null;
                    IEnumerator top = c.stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        c.stack.Push(nested);
                        continue;
                    }
                    // Any other yielded value, whatever it is, resumes on the next frame; Unity
                    // honours yield instructions such as WaitForSeconds.
                    c.wait = top.Current as WaitUntil;
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return false;
        }

        /// <summary>Calls a method by name, whatever its access, as Unity calls its messages; an exception is logged.</summary>
        internal static void Call(object target, string name, params object[] args)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                methods[(type, name)] = m;
            }
            try
            {
                m?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
