// Stand-in for the engine's player loop: EngineHost is the entry the host program (player/, tests) calls to run
// frames; it runs the scripts' messages (found by name, private ones too), coroutines, scene loads and
// destroys. Also stands in for UnityEngine.Time, SceneManagement.SceneManager and Rendering.SplashScreen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<Object> s_Destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        static int s_SceneToLoad = -1;
        static float s_FixedAccumulator;
        static bool s_InEndOfFrame;

        public static bool QuitRequested { get; internal set; }

        // What SceneManager.LoadScene(buildIndex) builds.
        public static void RegisterScene(int buildIndex, Action build)
        {
            s_Scenes[buildIndex] = build;
        }

        // One engine frame of deltaTime seconds (scaled by Time.timeScale): a scene load requested before it,
        // Start of new scripts, FixedUpdate steps, Update, coroutines, LateUpdate, destroys due,
        // WaitForEndOfFrame coroutines.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            if (s_SceneToLoad >= 0)
                LoadPendingScene();
            RunStarts();
            s_FixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // Catch-up has no cap here, so a long frame runs every step due: one second at the
            // default 0.02 runs about fifty FixedUpdates. Unity limits a frame's time with
            // Time.maximumDeltaTime.
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                // Only deltaTime is swapped for the fixed steps, and Time.time keeps the frame's
                // value. Unity instead reports Time.fixedTime as Time.time inside FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                RunStarts();
            }
            Time.deltaTime = frameDelta;
            SendToAll("Update");
            ResumeCoroutines(false);
            SendToAll("LateUpdate");
            ProcessDestroys();
            s_InEndOfFrame = true;
            ResumeCoroutines(true);
            s_InEndOfFrame = false;
            ProcessDestroys();
        }

        // For tests: destroys everything (also what DontDestroyOnLoad kept), forgets the scenes, sets time to 0.
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (go.transform.m_Parent == null)
                    DestroyNow(go);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Destroying.Clear();
            s_Scenes.Clear();
            s_SceneToLoad = -1;
            s_FixedAccumulator = 0f;
            QuitRequested = false;
            Time.Reset();
            PlayerPrefs.Unload();
        }

        // ---- scenes ----

        internal static void RequestScene(int buildIndex)
        {
            s_SceneToLoad = buildIndex;
        }

        static void LoadPendingScene()
        {
            int buildIndex = s_SceneToLoad;
            s_SceneToLoad = -1;
            if (!s_Scenes.TryGetValue(buildIndex, out Action build))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject go in s_GameObjects.ToArray())
                if (go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
            build();
        }

        // ---- script messages ----

        static MethodInfo FindMessage(Type type, string name)
        {
            if (s_Messages.TryGetValue((type, name), out MethodInfo method))
                return method;
            for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Messages[(type, name)] = method;
            return method;
        }

        internal static object Invoke(MonoBehaviour behaviour, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            // Any message whose method returns an IEnumerator is run as a coroutine here. Unity
            // allows this for Start, but not for Awake, Update or LateUpdate.
            if (method != null && Invoke(behaviour, method, null) is IEnumerator routine)
                StartCoroutine(behaviour, routine);
        }

        static void SendToAll(string message)
        {
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                if (!behaviour.m_Destroyed && behaviour.m_IsEnabled && behaviour.m_Started)
                    Send(behaviour, message);
        }

        static void RunStarts()
        {
            for (int i = 0; i < s_PendingStart.Count; i++)
            {
                MonoBehaviour behaviour = s_PendingStart[i];
                if (!behaviour.m_Destroyed && behaviour.m_IsEnabled && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                }
            }
            s_PendingStart.Clear();
        }

        // Brings a script in line with its GameObject's activation and its enabled flag: Awake on first
        // activation, then OnEnable/OnDisable; coroutines stop when the GameObject is deactivated.
        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (behaviour.m_Destroyed || s_Destroying.Contains(behaviour))
                return;
            bool active = behaviour.m_GameObject.activeInHierarchy;
            if (active && !behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                Send(behaviour, "Awake");
                if (behaviour.m_Destroyed)
                    return;
                active = behaviour.m_GameObject.activeInHierarchy;
            }
            bool enable = active && behaviour.enabled;
            if (enable && !behaviour.m_IsEnabled)
            {
                behaviour.m_IsEnabled = true;
                Send(behaviour, "OnEnable");
                if (!behaviour.m_Started)
                    s_PendingStart.Add(behaviour);
            }
            else if (!enable && behaviour.m_IsEnabled)
            {
                behaviour.m_IsEnabled = false;
                Send(behaviour, "OnDisable");
            }
            if (!active)
                StopAllCoroutines(behaviour);
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (go.m_Destroyed)
                return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour behaviour)
                    Refresh(behaviour);
            foreach (Transform child in go.transform.m_Children.ToArray())
                RefreshHierarchy(child.m_GameObject);
        }

        // ---- destroying ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            List<Object> due = new List<Object>();
            s_PendingDestroy.RemoveAll(entry =>
            {
                if (entry.Value > Time.time)
                    return false;
                due.Add(entry.Key);
                return true;
            });
            foreach (Object obj in due)
                if (!Object.IsNull(obj))
                    DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (!s_Destroying.Add(go))
                    return;
                SendDestroyMessages(go);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                MarkDestroyed(go);
                s_Destroying.Remove(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    SendDestroyMessages(behaviour);
                    s_Behaviours.Remove(behaviour);
                }
                component.m_GameObject.m_Components.Remove(component);
                component.m_Destroyed = true;
                s_Destroying.Remove(component);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void SendDestroyMessages(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour behaviour)
                    SendDestroyMessages(behaviour);
            foreach (Transform child in go.transform.m_Children.ToArray())
                SendDestroyMessages(child.m_GameObject);
        }

        // Each script hears OnDisable/OnDestroy once, and is not woken again while its destruction runs.
        static void SendDestroyMessages(MonoBehaviour behaviour)
        {
            if (!s_Destroying.Add(behaviour))
                return;
            if (behaviour.m_IsEnabled)
            {
                behaviour.m_IsEnabled = false;
                Send(behaviour, "OnDisable");
            }
            StopAllCoroutines(behaviour);
            if (behaviour.m_Awoken)
                Send(behaviour, "OnDestroy");
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                s_Destroying.Remove(c);
                if (c is MonoBehaviour behaviour)
                    s_Behaviours.Remove(behaviour);
            }
            foreach (Transform child in go.transform.m_Children)
                MarkDestroyed(child.m_GameObject);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine { m_Owner = owner, m_Routine = routine };
            coroutine.m_Stack.Push(routine);
            owner.m_Coroutines.Add(coroutine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            coroutine.m_Done = true;
            coroutine.m_Owner.m_Coroutines.Remove(coroutine);
            s_Coroutines.Remove(coroutine);
        }

        static void StopAllCoroutines(MonoBehaviour behaviour)
        {
            foreach (Coroutine coroutine in behaviour.m_Coroutines.ToArray())
                StopCoroutine(coroutine);
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested in it.
        static void Step(Coroutine coroutine)
        {
            while (!coroutine.m_Done)
            {
                IEnumerator top = coroutine.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(coroutine);
                    return;
                }
                if (coroutine.m_Done)
                    return;
                if (!more)
                {
                    coroutine.m_Stack.Pop();
                    if (coroutine.m_Stack.Count == 0)
                    {
                        StopCoroutine(coroutine);
                        // A coroutine that yielded this one goes on at once, in the same frame.
                        foreach (Coroutine waiting in s_Coroutines.ToArray())
                            if (waiting.m_Wait == coroutine && !waiting.m_Done)
                                Step(waiting);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.m_Stack.Push(nested);
                    continue;
                }
                coroutine.m_Wait = yielded;
                coroutine.m_ResumeFrame = yielded is WaitForEndOfFrame && !s_InEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (yielded is WaitForSeconds wait)
                    coroutine.m_ResumeTime = Time.time + wait.m_Seconds;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.m_Done || Time.frameCount < coroutine.m_ResumeFrame)
                    continue;
                object wait = coroutine.m_Wait;
                bool ready = wait is WaitForEndOfFrame ? endOfFrame
                    : !endOfFrame && (wait is WaitForSeconds ? Time.time >= coroutine.m_ResumeTime
                        : !(wait is Coroutine other) || other.m_Done);
                if (ready)
                    Step(coroutine);
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            smoothDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loads at the start of the next frame: everything not kept by DontDestroyOnLoad is destroyed, then the
        // build registered with EngineHost.RegisterScene runs.
        public static void LoadScene(int sceneBuildIndex)
        {
            EngineHost.RequestScene(sceneBuildIndex);
        }
    }
}

namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished
        {
            // This is true from the first frame on, since no splash screen is shown. Unity's
            // isFinished stays false while its splash screen is still being drawn.
            get { return Time.frameCount > 0; }
        }
    }
}
