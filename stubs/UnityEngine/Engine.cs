// Stand-in for the Unity engine: the lifecycle of scripts, coroutines, frames and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The project's scripts are built into this assembly; GetComponent never adds them.</summary>
        public const string ProjectAssembly = "HMScanner";
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static readonly Stopwatch clock = new Stopwatch();
        internal static int frame;
        internal static bool quitRequested;

        internal static void Call(MonoBehaviour mb, string method)
        {
            var type = mb.GetType();
            string key = type.FullName + "." + method;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            // A Start declared as an IEnumerator is only invoked here, and the enumerator it
            // returns is dropped, so its body never runs; Unity runs such a Start as a coroutine.
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Transform) return;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // All declared fields are copied, private and non-serialized ones included,
                    // and references to plain objects are shared. Unity's Instantiate copies only
                    // serialized fields, and it keeps a UnityEvent's persistent listeners, where
                    // this code gives the clone a new empty event.
                    object v = f.GetValue(from);
                    if (v != null && map.TryGetValue(v, out object mapped)) v = mapped;
                    else if (v is Events.UnityEventBase) v = Activator.CreateInstance(v.GetType());
                    f.SetValue(to, v);
                }
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, then the frame's Destroy calls.</summary>
        public static void Frame()
        {
            frame++;
            Time.Advance();
            foreach (var mb in behaviours.ToList()) if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in behaviours.ToList()) if (mb.live && mb.started && !mb.destroyed) Call(mb, "Update");
            foreach (var c in coroutines.ToList()) if (!c.done && Ready(c)) Step(c);
            foreach (var mb in behaviours.ToList()) if (mb.live && mb.started && !mb.destroyed) Call(mb, "LateUpdate");
            FlushDestroy();
            Input.EndFrame();
        }

        internal static void FlushDestroy()
        {
            var list = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (var o in list) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (!(o is GameObject) && !(o is Component)) { o.destroyed = true; return; } // an asset (texture, sprite): marked destroyed
            var go = o as GameObject;
            var comps = go != null ? go.transform.Walk().SelectMany(t => t.gameObject.components).ToList() : new List<Component> { (Component)o };
            foreach (var mb in comps.OfType<MonoBehaviour>())
            {
                if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                behaviours.Remove(mb);
                coroutines.RemoveAll(c => c.owner == mb);
            }
            foreach (var c in comps) c.destroyed = true;
            if (go != null)
            {
                foreach (var t in go.transform.Walk()) t.gameObject.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go.transform);
            }
            else ((Component)o).gameObject.components.Remove((Component)o);
        }

        /// <summary>Ends the scene as Unity does at quit: every object's OnDisable and OnDestroy.</summary>
        public static void DestroyAll()
        {
            // Unlike Unity at quit, no OnApplicationQuit message is sent before the objects are
            // torn down.
            foreach (var r in roots.ToList()) DestroyNow(r.gameObject);
            coroutines.Clear();
            quitRequested = false;
            PlayerPrefs.Save();
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case null: return c.frame < frame;
                case WaitForSeconds w: return Time.time >= c.until;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                case Coroutine other: return other.done;
                default: return c.frame < frame;
            }
        }

        internal static void Step(Coroutine c)
        {
            while (true)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; c.stack.Clear(); }
                if (!moved)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.frame = frame;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone { get { return task == null || task.IsCompleted; } }
    }

    /// <summary>Game time: real time that passes while frames run; none passes while the player waits for a command.</summary>
    public static class Time
    {
        static double last;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        internal static void Advance()
        {
            if (!Engine.clock.IsRunning) Engine.clock.Start();
            double now = Engine.clock.Elapsed.TotalSeconds;
            deltaTime = (float)(now - last);
            last = now;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Every message goes to standard error with a tag in brackets, not to Unity's console and
        /// player log, and no stack trace is added.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine("[Log] " + message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("[Warning] " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("[Error] " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("[Exception] " + e); }
    }
}
