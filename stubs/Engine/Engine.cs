// Stand-in for the Unity engine's player loop (UnityEngine): simulated frames that call the
// scripts' messages in Unity's order, deferred destruction, time, logging, the application, the
// screen and the cursor. Written for this project; Engine.Tick/Reset/MarkPrefab are how the start
// and the tests drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        static readonly List<Object> destroyQueue = new();
        static readonly LoopContext context = new();
        static float fixedAccumulator;

        enum Msg { OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDestroy, OnTriggerStay }
        static readonly Dictionary<Type, MethodInfo[]> messages = new();

        /// <summary>Runs frames of 1/60 s: fixed steps of 0.02 s, Update, async continuations, LateUpdate, OnGUI, destruction.</summary>
        public static void Tick(int frames = 1)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                for (int i = 0; i < frames; i++) Frame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static void Frame()
        {
            Time.frameCount++;
            Time.time += Time.frameDelta;
            fixedAccumulator += Time.frameDelta;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Broadcast(Msg.FixedUpdate);
                Physics.SendTriggerStay();
                Time.inFixedStep = false;
            }
            Broadcast(Msg.Update);
            context.RunPending();
            Broadcast(Msg.LateUpdate);
            GUI.BeginPass();
            Broadcast(Msg.OnGUI);
            ProcessDestroyQueue();
        }

        static void Broadcast(Msg msg)
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (c is not Behaviour b || !b.live) continue;
                    if (!b.started && msg != Msg.OnGUI)
                    {
                        b.started = true;
                        Call(b, Msg.Start);
                        if (!b.live) continue;
                    }
                    Call(b, msg);
                }
            }
        }

        /// <summary>Sends OnTriggerStay(other) to each live behaviour of the GameObject.</summary>
        internal static void SendTriggerStay(GameObject go, Collider other)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.live) Call(b, Msg.OnTriggerStay, other);
        }

        static void Call(Behaviour b, Msg msg, object arg = null)
        {
            var type = b.GetType();
            if (!messages.TryGetValue(type, out var methods))
            {
                methods = new MethodInfo[Enum.GetValues<Msg>().Length];
                foreach (var m in Enum.GetValues<Msg>())
                    for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
                    {
                        var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(x => x.Name == m.ToString() && x.GetParameters().Length == (m == Msg.OnTriggerStay ? 1 : 0));
                        if (found != null) { methods[(int)m] = found; break; }
                    }
                messages[type] = methods;
            }
            var method = methods[(int)msg];
            if (method == null) return;
            try
            {
                method.Invoke(b, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Sends OnEnable/OnDisable to the GameObject's behaviours and its children's whose state changed.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b) Refresh(b);
            foreach (var child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        internal static void Refresh(Behaviour b)
        {
            bool now = !b.destroyed && b.m_Enabled && b.gameObject.activeInHierarchy;
            if (now == b.live) return;
            b.live = now;
            // A component first enabled from the scene has the serializer's defaults, as loaded data does.
            if (now && !b.everLive) Serializer.ApplyDefaults(b);
            if (now) b.everLive = true;
            Call(b, now ? Msg.OnEnable : Msg.OnDisable);
        }

        /// <summary>Makes a GameObject an asset (a prefab): it gets no messages and no physics.</summary>
        public static void MarkPrefab(GameObject go)
        {
            go.isAsset = true;
            Refresh(go);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                go.isAsset = true; // inactive from here on: OnDisable runs for what was live
                Refresh(go);
                MarkDestroyed(go);
            }
            else if (obj is Component c && c is not Transform)
            {
                if (c is Behaviour b)
                {
                    b.destroyed = true;
                    Refresh(b);
                    if (b.everLive) Call(b, Msg.OnDestroy);
                }
                c.go.components.Remove(c);
                if (c is Collider col) Physics.colliders.Remove(col);
                c.destroyed = true;
            }
            else if (obj is not Component)
            {
                obj.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
                MarkDestroyed(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.everLive) Call(b, Msg.OnDestroy);
                if (c is Collider col) Physics.colliders.Remove(col);
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>Destroys every scene object (their OnDisable runs) and sets time, input, the GUI and the network back.</summary>
        public static void Reset()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.isAsset) DestroyNow(go);
            SynchronizationContext.SetSynchronizationContext(previous);
            objects.Clear();
            destroyQueue.Clear();
            Physics.colliders.Clear();
            context.Clear();
            Time.time = Time.fixedTime = 0;
            Time.frameCount = 0;
            fixedAccumulator = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            UnityEngine.InputSystem.InputSystem.Reset();
            GUI.Reset();
            Random.InitState(0);
            FishNet.Managing.NetworkManager.ResetNetwork();
        }

        /// <summary>Runs async continuations on the frame loop; NextFrame waiters run at the next frame's drain.</summary>
        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new();
            List<TaskCompletionSource<bool>> nextFrame = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state));
            }
            public override void Send(SendOrPostCallback d, object state) => d(state);

            internal Task NextFrame()
            {
                var tcs = new TaskCompletionSource<bool>();
                nextFrame.Add(tcs);
                return tcs.Task;
            }

            internal void RunPending()
            {
                var waiting = nextFrame;
                nextFrame = new();
                foreach (var tcs in waiting) tcs.SetResult(true);
                for (int guard = 0; guard < 10000; guard++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue)
                    {
                        if (queue.Count == 0) return;
                        item = queue.Dequeue();
                    }
                    try { item.d(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            internal void Clear()
            {
                lock (queue) queue.Clear();
                nextFrame.Clear();
            }
        }

        internal static Task NextFrame() => context.NextFrame();
    }

    public class Awaitable
    {
        /// <summary>Completes on the next frame.</summary>
        public static Task NextFrameAsync() => Engine.NextFrame();
    }

    public static class Time
    {
        /// <summary>
        /// Each simulated frame is exactly 1/60 s long, whereas Unity advances time by the real
        /// duration of each frame.
        /// </summary>
        internal const float frameDelta = 1f / 60f;
        internal static bool inFixedStep;
        internal static float fixedTime;
        static float frameTime;

        public static float time { get => inFixedStep ? fixedTime : frameTime; internal set => frameTime = value; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        /// <summary>
        /// Always 0.02 and read-only here, while Unity lets scripts set Time.fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string message)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            Application.Raise(message, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace handed to listeners is always empty, unlike Unity, which passes the
        /// trace of the log call.
        /// </summary>
        internal static void Raise(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);

        /// <summary>The folder named by PERSISTENT_DATA_PATH, else save/ in the working directory.</summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is { Length: > 0 } p ? p : Path.Combine(Directory.GetCurrentDirectory(), "save");
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1920 by 1080, where Unity reports the actual window or
        /// display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static Texture2D texture { get; private set; }
        /// <summary>
        /// Only the texture is stored; hotspot and mode are ignored, whereas Unity uses them to
        /// draw the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) => Cursor.texture = texture;
    }
}
