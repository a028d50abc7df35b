// Stand-in for the Unity engine: the player loop (lifecycle messages by name, coroutines, end-of-frame destroy and scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        public const float FixedStep = 1f / 30f;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<ScriptableObject> s_scriptableObjects = new List<ScriptableObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<(int frame, Action action)> s_nextFrame = new List<(int, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Tick(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            Input.BeginFrame();
            RunDueActions();
            foreach (Component c in ActiveComponents())
            {
                if (c is Behaviour b && b.isActiveAndEnabled && !b._destroyed)
                {
                    Guard(c.EngineTick);
                }
            }
            foreach (MonoBehaviour mb in ActiveComponents().OfType<MonoBehaviour>())
            {
                if (!mb._started && mb._awoken && mb.isActiveAndEnabled && !mb._destroyed)
                {
                    mb._started = true;
                    SendMessage(mb, "Start");
                }
            }
            // FixedUpdate is never sent, and a coroutine yielding WaitForFixedUpdate falls to
            // IsReady's default case and resumes after the next Update, unlike Unity, which runs
            // FixedUpdate on its own fixed timestep.
            SendToStarted("Update");
            StepCoroutines(false);
            SendToStarted("LateUpdate");
            StepCoroutines(true);
            while (s_destroyQueue.Count > 0)
            {
                Object obj = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            SceneManager.LoadPendingScene();
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            float remaining = seconds;
            while (remaining > 1e-5f)
            {
                float dt = Math.Min(FixedStep, remaining);
                Tick(dt);
                remaining -= dt;
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in s_objects.Where(g => g.transform.parent == null).ToArray())
            {
                DestroyNow(go);
            }
            foreach (ScriptableObject so in s_scriptableObjects.ToArray())
            {
                DestroyNow(so);
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_nextFrame.Clear();
            SceneManager.ClearPending();
            Time.ResetClock();
            Input.ResetKeys();
            Application.isQuitting = false;
        }

        public static GameObject CreatePrefab(string name) => new GameObject(name, true) { _isAsset = true };

        internal static void RunNextFrame(Action action) => s_nextFrame.Add((Time.frameCount, action));

        private static void RunDueActions()
        {
            foreach (var due in s_nextFrame.Where(a => a.frame < Time.frameCount).ToArray())
            {
                s_nextFrame.Remove(due);
                Guard(due.action);
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static IEnumerable<Component> ActiveComponents()
        {
            var list = new List<Component>();
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    list.AddRange(go._components);
                }
            }
            return list;
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour mb in ActiveComponents().OfType<MonoBehaviour>())
            {
                if (mb._started && mb.isActiveAndEnabled && !mb._destroyed)
                {
                    SendMessage(mb, message);
                }
            }
        }

        internal static void RegisterGameObject(GameObject go) => s_objects.Add(go);

        internal static void RegisterScriptableObject(ScriptableObject so) => s_scriptableObjects.Add(so);

        internal static GameObject[] SceneObjects() => s_objects.Where(g => !g._destroyed && !g.transform.root.gameObject._isAsset).ToArray();

        internal static ScriptableObject[] ScriptableObjects() => s_scriptableObjects.ToArray();

        internal static object NewInstance(Type type)
        {
            return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void SendMessage(object target, string message)
        {
            if (target is not MonoBehaviour && target is not ScriptableObject)
            {
                return;
            }
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var before = new List<(GameObject go, bool active)>();
            Collect(root, before);
            change();
            foreach (var (go, wasActive) in before)
            {
                if (go._destroyed)
                {
                    continue;
                }
                if (wasActive && !go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                else if (!wasActive && go.activeInHierarchy)
                {
                    foreach (Component c in go._components.ToArray())
                    {
                        SendComponentActivation(c);
                    }
                }
            }
        }

        private static void Collect(GameObject go, List<(GameObject, bool)> list)
        {
            list.Add((go, go.activeInHierarchy));
            foreach (Transform child in go.transform._children.ToArray())
            {
                Collect(child.gameObject, list);
            }
        }

        internal static void SendActivation(GameObject root)
        {
            var subtree = new List<(GameObject go, bool active)>();
            Collect(root, subtree);
            foreach (var (go, _) in subtree)
            {
                foreach (Component c in go._components.ToArray())
                {
                    SendComponentActivation(c);
                }
            }
        }

        internal static void SendComponentActivation(Component c)
        {
            if (c._destroyed || !c.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!c._awoken)
            {
                c._awoken = true;
                SendMessage(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b._enableSent && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                SendEnable(b);
            }
        }

        internal static void SendEnable(Behaviour b)
        {
            if (!b._awoken)
            {
                SendComponentActivation(b);
                return;
            }
            b._enableSent = true;
            Guard(b.EngineEnabled);
            SendMessage(b, "OnEnable");
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b._enableSent)
            {
                return;
            }
            b._enableSent = false;
            Guard(b.EngineDisabled);
            SendMessage(b, "OnDisable");
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is Behaviour b)
                {
                    SendDisable(b);
                }
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!s_destroyQueue.Contains(obj))
            {
                s_destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    var subtree = new List<(GameObject go, bool active)>();
                    Collect(go, subtree);
                    foreach (var (g, active) in subtree)
                    {
                        if (active)
                        {
                            Deactivate(g);
                        }
                    }
                    foreach (var (g, _) in subtree)
                    {
                        foreach (Component c in g._components.ToArray())
                        {
                            DestroyComponent(c);
                        }
                        g._destroyed = true;
                        s_objects.Remove(g);
                    }
                    go.transform.SetParentSilently(null, false);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject._components.Remove(c);
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    so._destroyed = true;
                    s_scriptableObjects.Remove(so);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                SendDisable(b);
            }
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
            if (c._awoken)
            {
                SendMessage(c, "OnDestroy");
            }
            c._destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { _owner = owner };
            coroutine._stack.Push(routine);
            owner._coroutines.Add(coroutine);
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            coroutine._done = true;
            coroutine._owner?._coroutines.Remove(coroutine);
            s_coroutines.Remove(coroutine);
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c._done && (c._waitingOn is WaitForEndOfFrame) == endOfFrame && IsReady(c))
                {
                    Step(c);
                }
            }
        }

        private static bool IsReady(Coroutine c)
        {
            switch (c._waitingOn)
            {
                case WaitForEndOfFrame:
                    return true;
                case WaitForSeconds:
                    return Time.frameCount > c._yieldFrame && Time.time >= c._resumeAt;
                case Coroutine other:
                    return other._done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return Time.frameCount > c._yieldFrame;
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(c);
                    return;
                }
                if (c._done)
                {
                    return;
                }
                if (!moved)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0)
                    {
                        StopCoroutine(c);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c._stack.Push(nested);
                    continue;
                }
                if (yielded is Coroutine other && other._done)
                {
                    continue;
                }
                c._waitingOn = yielded;
                c._yieldFrame = Time.frameCount;
                if (yielded is WaitForSeconds wait)
                {
                    c._resumeAt = Time.time + wait._seconds;
                }
                return;
            }
        }
    }
}
