// Stand-in for the Unity engine: EngineLoop is the host's handle on the stand-in (it is no Unity API).
// It runs frames at a fixed step and calls the scripts' messages in Unity's order, feeds scripted
// touches to Input, loads the scenes that the host registered, and carries out Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        #region State
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly HashSet<GameObject> s_Registered = new HashSet<GameObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<AsyncOperation> s_AsyncOperations = new List<AsyncOperation>();
        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static readonly SortedDictionary<int, Touch> s_Fingers = new SortedDictionary<int, Touch>();
        private static int s_FixedStep;
        private const double Epsilon = 1e-6;

        /// <summary>Exceptions thrown by scripts; Unity logs them and goes on, and so does the loop.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Raised when a scene registered with RegisterScene has been built.</summary>
        public static event Action<string> SceneLoaded;

        /// <summary>Raised when an AudioSource starts playing.</summary>
        public static event Action<AudioSource> SoundStarted;
        #endregion

        #region Host API
        /// <summary>Registers the builder that makes a scene's objects, as Unity would read the scene file.</summary>
        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

        /// <summary>Destroys every object and puts time, input and settings back to their start.</summary>
        public static void Reset()
        {
            // Scripts may make objects as others are destroyed (a singleton looked up in OnDisable).
            for (int pass = 0; pass < 10 && s_Objects.Count > 0; pass++)
            {
                foreach (GameObject go in new List<GameObject>(s_Objects))
                {
                    if (go.transform.m_Parent == null) DestroyNow(go);
                }
            }
            s_Objects.Clear();
            s_Registered.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_AsyncOperations.Clear();
            s_Scenes.Clear();
            s_Fingers.Clear();
            Input.s_Touches = new Touch[0];
            Exceptions.Clear();
            SceneLoaded = null;
            SoundStarted = null;
            s_FixedStep = 0;
            Time.Reset();
            Random.Reset();
            Physics2D.Reset();
            Handheld.VibrationCount = 0;
            Application.targetFrameRate = -1;
        }

        /// <summary>Sets a scripted finger for the next frame: Began, Moved, Stationary, Ended or Canceled.</summary>
        public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            Vector2 delta = s_Fingers.TryGetValue(fingerId, out Touch old) ? position - old.position : Vector2.zero;
            s_Fingers[fingerId] = new Touch { fingerId = fingerId, position = position, deltaPosition = delta, phase = phase };
        }

        /// <summary>A tap: a finger down for one frame and up the next.</summary>
        public static void Tap(Vector2 position, int fingerId = 0)
        {
            SetTouch(fingerId, position, TouchPhase.Began);
            Step();
            SetTouch(fingerId, position, TouchPhase.Ended);
            Step();
        }

        /// <summary>The length of one frame: one over Application.targetFrameRate, or 1/60.</summary>
        public static float FrameTime { get { return Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f; } }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) RunFrame();
        }

        public static void Run(float seconds)
        {
            double end = Time.s_Time + seconds - Epsilon;
            while (Time.s_Time < end) RunFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it still does not after the given seconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            double end = Time.s_Time + maxSeconds;
            while (!condition())
            {
                if (Time.s_Time >= end) return false;
                RunFrame();
            }
            return true;
        }

        /// <summary>Sends OnApplicationQuit to every script, as Unity does when the player quits.</summary>
        public static void Quit() { SendAll("OnApplicationQuit", false); }
        #endregion

        #region Frame
        private static void RunFrame()
        {
            float dt = FrameTime;
            Time.s_FrameCount++;
            Time.s_Time += dt;
            Time.s_LevelTime += dt;
            Time.s_DeltaTime = dt;

            foreach (AsyncOperation op in new List<AsyncOperation>(s_AsyncOperations))
            {
                if (!op.allowSceneActivation) continue;
                s_AsyncOperations.Remove(op);
                op.m_Activate?.Invoke();
                op.isDone = true;
            }

            StartPending();

            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + Epsilon)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                SendAll("FixedUpdate", true);
                Physics2D.Step(Time.fixedDeltaTime);
                s_FixedStep++;
                RunCoroutines(co => co.m_Wait is WaitForFixedUpdate && s_FixedStep > co.m_WaitFixedStep);
                Time.s_InFixedStep = false;
            }

            var touches = new List<Touch>(s_Fingers.Values);
            Input.s_Touches = touches.ToArray();

            SendAll("Update", true);
            RunCoroutines(IsReadyAfterUpdate);
            SendAll("LateUpdate", true);
            RunCoroutines(co => co.m_Wait is WaitForEndOfFrame);

            foreach (Object obj in new List<Object>(s_PendingDestroy)) DestroyNow(obj);
            s_PendingDestroy.Clear();

            foreach (Touch touch in touches)
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) s_Fingers.Remove(touch.fingerId);
                else s_Fingers[touch.fingerId] = new Touch { fingerId = touch.fingerId, position = touch.position, phase = TouchPhase.Stationary };
            }
        }

        private static void StartPending()
        {
            foreach (MonoBehaviour mb in Scripts())
            {
                if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                object result = Send(mb, "Start");
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        private static void SendAll(string message, bool startedOnly)
        {
            foreach (MonoBehaviour mb in Scripts())
            {
                if (mb.m_Destroyed || !mb.isActiveAndEnabled || (startedOnly && !mb.m_Started)) continue;
                Send(mb, message);
            }
        }

        private static List<MonoBehaviour> Scripts()
        {
            var scripts = new List<MonoBehaviour>();
            foreach (GameObject go in s_Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour mb) scripts.Add(mb);
                }
            }
            return scripts;
        }
        #endregion

        #region Messages
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (!s_Messages.TryGetValue(type, out var methods)) s_Messages[type] = methods = new Dictionary<string, MethodInfo>();
            if (methods.TryGetValue(name, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name) { found = m; break; }
                }
                if (found != null) break;
            }
            methods[name] = found;
            return found;
        }

        /// <summary>Calls a message on a script by name, as Unity does, passing the argument if the method takes one.</summary>
        public static object Send(Component component, string message, object argument = null)
        {
            MethodInfo method = FindMessage(component.GetType(), message);
            if (method == null) return null;
            try
            {
                return method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        /// <summary>Sends a message to every script on a GameObject, as the physics engine does for contacts.</summary>
        public static void SendMessage(GameObject go, string message, object argument = null)
        {
            foreach (Component c in new List<Component>(go.m_Components))
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Send(mb, message, argument);
            }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void RaiseSoundStarted(AudioSource source) { SoundStarted?.Invoke(source); }
        #endregion

        #region Objects
        internal static IEnumerable<GameObject> AllGameObjects() { return new List<GameObject>(s_Objects); }

        internal static List<T> ActiveComponents<T>() where T : Component
        {
            var found = new List<T>();
            foreach (GameObject go in s_Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c is T t) found.Add(t);
                }
            }
            return found;
        }

        internal static bool IsRegistered(GameObject go) { return s_Registered.Contains(go); }

        internal static void Register(GameObject go)
        {
            var added = new List<GameObject>();
            Walk(go, g => { if (s_Registered.Add(g)) { s_Objects.Add(g); added.Add(g); } });
            foreach (GameObject g in added)
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in new List<Component>(g.m_Components)) Activate(c);
            }
        }

        private static void Walk(GameObject go, Action<GameObject> action)
        {
            action(go);
            foreach (Transform child in new List<Transform>(go.transform.m_Children)) Walk(child.gameObject, action);
        }

        internal static void Activate(Component c)
        {
            if (c.m_Destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour) Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.m_EnableSent && !c.m_Destroyed && c.gameObject.activeInHierarchy)
            {
                c.m_EnableSent = true;
                if (c is MonoBehaviour) Send(c, "OnEnable");
            }
        }

        private static void Deactivate(Component c)
        {
            if (!c.m_EnableSent) return;
            c.m_EnableSent = false;
            if (c is MonoBehaviour) Send(c, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_GameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else Deactivate(b);
        }

        internal static void HierarchyActivityChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active == wasActive) return;
            var subtree = new List<GameObject>();
            Walk(go, g => subtree.Add(g));
            foreach (GameObject g in subtree)
            {
                if (active)
                {
                    foreach (Component c in new List<Component>(g.m_Components)) Activate(c);
                }
                else
                {
                    foreach (Component c in new List<Component>(g.m_Components)) Deactivate(c);
                    StopCoroutines(g);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj != null && !s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var subtree = new List<GameObject>();
                Walk(go, g => subtree.Add(g));
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in new List<Component>(g.m_Components)) Deactivate(c);
                    StopCoroutines(g);
                }
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in new List<Component>(g.m_Components))
                    {
                        if (c.m_Awoken && c is MonoBehaviour) Send(c, "OnDestroy");
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                    s_Registered.Remove(g);
                    s_Objects.Remove(g);
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // A Transform is skipped without a word, while Unity refuses to destroy it and
                // logs an error.
                if (c is Transform) return;
                Deactivate(c);
                StopCoroutines(c.m_GameObject, c);
                if (c.m_Awoken && c is MonoBehaviour) Send(c, "OnDestroy");
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }
        #endregion

        #region Coroutines
        internal static void StartCoroutine(Coroutine co)
        {
            s_Coroutines.Add(co);
            Advance(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == owner && match(co)) Finish(co);
            }
        }

        private static void StopCoroutines(GameObject go, Component only = null)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner.m_GameObject == go && (only == null || co.m_Owner == only)) Finish(co);
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        private static bool IsReadyAfterUpdate(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case WaitForSeconds wait: return Time.s_Time + Epsilon >= co.m_WaitTime + wait.m_Seconds && Time.s_FrameCount > co.m_WaitFrame;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                case WaitForFixedUpdate _: return false;
                case WaitForEndOfFrame _: return false;
                default: return Time.s_FrameCount > co.m_WaitFrame;
            }
        }

        private static void RunCoroutines(Predicate<Coroutine> ready)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (!co.m_Done && ready(co)) Advance(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done && co.m_Stack.Count > 0)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    break;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = top.Current;
                co.m_WaitFrame = Time.s_FrameCount;
                co.m_WaitTime = Time.s_Time;
                co.m_WaitFixedStep = s_FixedStep;
                return;
            }
            Finish(co);
        }
        #endregion

        #region Scenes
        internal static void LoadScene(string name)
        {
            // A name that was not registered throws here, where Unity logs an error and goes on
            // without loading.
            if (!s_Scenes.TryGetValue(name, out Action build))
            {
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered.");
            }
            // The old scene is torn down and the new one built within this call, whereas Unity's
            // LoadScene completes on the next frame.
            foreach (GameObject go in new List<GameObject>(s_Objects))
            {
                if (go.transform.m_Parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
            }
            Time.s_LevelTime = 0;
            build();
            SceneLoaded?.Invoke(name);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            op.m_Activate = () => LoadScene(name);
            s_AsyncOperations.Add(op);
            return op;
        }
        #endregion
    }
}
