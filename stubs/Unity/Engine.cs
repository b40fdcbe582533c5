// Stand-in for the engine's player loop: wakes objects, calls the message methods the way Unity does,
// runs frames (Update, LateUpdate, UnityAsync waiters, a main-thread SynchronizationContext) and destroys at the end of a frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<(Func<bool> condition, Action continuation)> untilWaiters = new List<(Func<bool>, Action)>();
        internal static readonly List<(Func<bool> condition, Action continuation)> lateUpdateWaiters = new List<(Func<bool>, Action)>();
        static readonly MainThreadContext context = new MainThreadContext();

        /// <summary>Starts a fresh world on this thread: destroys every live object and makes this thread the main thread.</summary>
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var behaviour in live.ToList()) QueueDestroy(behaviour.gameObject);
            ProcessDestroyQueue();
            live.Clear();
            untilWaiters.Clear();
            lateUpdateWaiters.Clear();
            context.Clear();
            Application.Reset();
            UnityEngine.InputSystem.InputSystem.Reset();
            // Unity's Time.frameCount only grows while the player runs; here it goes back to zero
            // with every Reset.
            Time.frameCount = 0;
        }

        /// <summary>Does what loading a scene does for the objects in it: they go live and get Awake and OnEnable.</summary>
        public static void Wake(GameObject root) => MakeLive(root);

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.frameCount++;
            context.Drain();
            foreach (var b in live.ToList()) if (b.onEnabledCalled && !b.started) { b.started = true; Call(b, "Start"); }
            // Each frame here runs only Start, Update, the UnityAsync waiters and LateUpdate;
            // unlike Unity, there is no FixedUpdate, physics, rendering or coroutine step.
            foreach (var b in live.ToList()) if (b.onEnabledCalled) Call(b, "Update");
            Resume(untilWaiters, false);
            foreach (var b in live.ToList()) if (b.onEnabledCalled) Call(b, "LateUpdate");
            Resume(lateUpdateWaiters, true);
            ProcessDestroyQueue();
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 5000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
                Thread.Sleep(1);
            }
            return condition();
        }

        static void Resume(List<(Func<bool> condition, Action continuation)> waiters, bool all)
        {
            foreach (var waiter in waiters.ToList())
            {
                try
                {
                    if (!all && !waiter.condition()) continue;
                    waiters.Remove(waiter);
                    waiter.continuation();
                }
                catch (Exception e)
                {
                    waiters.Remove(waiter);
                    Debug.LogException(e);
                }
            }
        }

        internal static T[] FindLive<T>() where T : Object =>
            live.OfType<T>().Where(o => o is Behaviour b && b.isActiveAndEnabled).ToArray();

        internal static void MakeLive(GameObject go)
        {
            void Mark(GameObject g)
            {
                g.isLive = true;
                foreach (Transform child in g.transform) Mark(child.gameObject);
            }
            Mark(go);
            Refresh(go);
        }

        internal static void Refresh(GameObject go)
        {
            if (!go.isLive) return;
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                bool active = go.activeInHierarchy;
                if (active && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    live.Add(behaviour);
                    Call(behaviour, "Awake");
                }
                bool on = active && behaviour.enabled && go.activeInHierarchy;
                if (on != behaviour.onEnabledCalled)
                {
                    behaviour.onEnabledCalled = on;
                    Call(behaviour, on ? "OnEnable" : "OnDisable");
                }
            }
            foreach (Transform child in go.transform) Refresh(child.gameObject);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj is not null && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj.isDestroyed) continue;
                if (obj is GameObject go) DestroyTree(go);
                else if (obj is MonoBehaviour b) DestroyBehaviour(b);
                else obj.isDestroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) DestroyBehaviour(b);
            go.transform.parent?.children.Remove(go.transform);
            go.transform.isDestroyed = true;
            go.isDestroyed = true;
        }

        static void DestroyBehaviour(MonoBehaviour b)
        {
            if (b.onEnabledCalled) { b.onEnabledCalled = false; Call(b, "OnDisable"); }
            if (b.awoken) Call(b, "OnDestroy");
            b.isDestroyed = true;
            b.gameObject.components.Remove(b);
            live.Remove(b);
        }

        static void Call(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                messages[(type, message)] = method;
            }
            try
            {
                // The return value is dropped, so a Start or other message written as an
                // IEnumerator never runs as a coroutine, as it would in Unity.
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Unity's main-thread context: posted continuations run on the frame loop.</summary>
        class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// Send runs the callback at once on the calling thread; Unity's main-thread context,
            /// when called from another thread, queues the callback for the main thread and waits
            /// for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() => queue.Clear();

            public void Drain()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>Stand-in: every frame lasts a sixtieth of a second.</summary>
        public static float unscaledDeltaTime => 1f / 60f;
    }
}
