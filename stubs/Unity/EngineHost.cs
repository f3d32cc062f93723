// Stand-in for the Unity engine: not the real engine. EngineHost is the stand-in's own host side
// (not Unity API): it registers and loads scenes, runs frames, delivers input and reports what the
// screen would show. Everything here runs on the thread that calls Step/Run; Post is the one
// thread-safe call.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>An active TMP_Text or Text got a new text (not while a scene is being built).</summary>
        public static event Action<Component, string> TextChanged;
        /// <summary>An AudioSource started a clip (Play or PlayOneShot).</summary>
        public static event Action<AudioClip> SoundPlayed;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly List<Action> input = new List<Action>();
        private static readonly List<(float at, Action act)> timedInput = new List<(float, Action)>();
        private static readonly List<KeyCode> guiKeys = new List<KeyCode>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> messages = new Dictionary<(System.Type, string), MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        internal static string activeScene = "";
        private static string pendingScene;
        internal static int frame;
        internal static float time, deltaTime;
        internal static bool playing, building, quit;
        private static volatile bool stopped;

        static float Now() => (float)clock.Elapsed.TotalSeconds;

        // ---- scenes ----

        /// <summary>build() makes the scene's objects; their Awake/OnEnable wait until it returns.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, then builds the scene.</summary>
        public static void LoadSceneNow(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered");
                return;
            }
            playing = true;
            time = Now();
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent is null && !go.keep) DestroyNow(go);
            activeScene = name;
            building = true;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = false; }
            foreach (MonoBehaviour b in behaviours.ToArray()) Sync(b);
        }

        internal static void RequestScene(string name)
        {
            if (scenes.ContainsKey(name)) pendingScene = name;
            else Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered");
        }

        /// <summary>
        /// Destroys every object, kept ones too (OnDestroy is called), and clears coroutines, invokes,
        /// input, the pending scene, the quit flag, cookies and the PlayerPrefs read from the file.
        /// Registered scenes stay.
        /// </summary>
        public static void Reset()
        {
            playing = false;
            for (int i = 0; i < 10 && objects.Count > 0; i++)
                foreach (GameObject go in objects.ToArray())
                    if (go.transform.parent is null) DestroyNow(go);
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            input.Clear();
            timedInput.Clear();
            guiKeys.Clear();
            while (posted.TryDequeue(out _)) { }
            foreach (KeyControl k in Keyboard.current.keys.Values) k.held = false;
            pendingScene = null;
            activeScene = "";
            quit = false;
            stopped = false;
            Event.current = null;
            PlayerPrefs.Unload();
            UnityWebRequest.ClearCookies();
        }

        // ---- frames ----

        /// <summary>
        /// One frame: posted actions, Start, input, Update, coroutines, Invokes, OnGUI, then the
        /// destroys and the scene load asked for during the frame.
        /// </summary>
        public static void Step()
        {
            playing = true;
            frame++;
            float now = Now();
            deltaTime = Math.Clamp(now - time, 0.001f, 1f / 3f);
            time = now;

            for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action a); n--) Safe(a);
            // Start runs before the frame's input, so a new scene's listeners are in place.
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && !b.started) { b.started = true; Send(b, "Start"); }

            foreach (KeyControl k in Keyboard.current.keys.Values)
                if (k.held && k.pressedFrame < frame && time >= k.releaseAt) { k.held = false; k.releasedFrame = frame; }
            Action[] pending = input.ToArray();
            input.Clear();
            foreach (Action a in pending) Safe(a);
            foreach (var t in timedInput.ToArray())
                if (t.at <= time) { timedInput.Remove(t); Safe(t.act); }

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && b.started) Send(b, "Update");

            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c)) Advance(c);
            coroutines.RemoveAll(c => c.done);

            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > time) continue;
                invokes.Remove(inv);
                MethodInfo m = Message(inv.owner.GetType(), inv.method);
                if (m == null) Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
                else Send(inv.owner, inv.method);
            }

            var events = guiKeys.Select(k => new Event { type = EventType.KeyDown, keyCode = k }).Append(new Event { type = EventType.Repaint }).ToArray();
            guiKeys.Clear();
            foreach (Event e in events)
            {
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (!b.live) continue;
                    Event.current = e;
                    Send(b, "OnGUI");
                }
                Event.current = null;
            }

            for (int i = 0; i < 10 && toDestroy.Count > 0; i++)
            {
                Object[] list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }

        /// <summary>Runs frames at about 60 a second until Application.Quit() or Stop().</summary>
        public static void Run()
        {
            stopped = false;
            while (!stopped && !quit) Frame();
        }

        /// <summary>Ends Run after the current frame.</summary>
        public static void Stop() => stopped = true;

        /// <summary>Runs frames about 16 ms apart until condition() is true or the time is up.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            float end = Now() + timeoutSeconds;
            while (true)
            {
                if (condition()) return true;
                if (Now() >= end) return false;
                Frame();
            }
        }

        /// <summary>Runs frames about 16 ms apart for that many seconds (one frame at least).</summary>
        public static void RunFor(float seconds)
        {
            float end = Now() + seconds;
            do Frame(); while (Now() < end);
        }

        static void Frame()
        {
            float start = Now();
            Step();
            float rest = 1f / 60f - (Now() - start);
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }

        /// <summary>Thread-safe: queues a for the frame loop's thread; it runs at the start of the next frame.</summary>
        public static void Post(Action a) => posted.Enqueue(a);

        // ---- lookups ----

        /// <summary>The first object active in the hierarchy with that name, or null.</summary>
        public static GameObject Find(string name) => objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        /// <summary>The first object with that name, inactive ones included, or null.</summary>
        public static GameObject FindAny(string name) => objects.FirstOrDefault(go => go.name == name);

        // ---- input (takes effect on the next Step) ----

        /// <summary>
        /// PointerDown, PointerUp and PointerClick to the clicked object's EventTrigger, then its
        /// Button's onClick if interactable; the pointer down selects it (a Selectable) or clears
        /// the selection. The clicked object is the nearest one up from go with a trigger or a
        /// Selectable.
        /// </summary>
        public static void Click(GameObject go) => input.Add(() =>
        {
            GameObject target = Press(go, "Click");
            if (target != null) Release(target);
        });

        /// <summary>PointerDown now; the release (as a click's) after that many seconds of frames.</summary>
        public static void Hold(GameObject go, float seconds) => input.Add(() =>
        {
            GameObject target = Press(go, "Hold");
            if (target != null) timedInput.Add((time + seconds, () => { if (target) Release(target); }));
        });

        // Released over the pressed object: PointerUp, PointerClick, then the Button's onClick.
        static void Release(GameObject target)
        {
            Pointer(target, EventTriggerType.PointerUp);
            Pointer(target, EventTriggerType.PointerClick);
            Button button = target.GetComponent<Button>();
            if (button != null && button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
        }

        /// <summary>
        /// "0"-"9", "Enter", "Space", "Tab", "Escape": the key is pressed this frame and released the
        /// next, or held (isPressed) for that many seconds first; Tab and Escape also give a KeyDown
        /// event to OnGUI; Enter submits the selected TMP_InputField.
        /// </summary>
        public static void PressKey(string key, float seconds = 0)
        {
            bool gui = key == "Tab" || key == "Escape";
            if (!gui && !(key.Length == 1 && char.IsDigit(key[0])) && key != "Enter" && key != "Space")
                throw new ArgumentException($"PressKey: no key {key}");
            input.Add(() =>
            {
                KeyControl k = Keyboard.current.Key(key);
                k.held = true;
                k.pressedFrame = frame;
                k.releaseAt = time + seconds;
                if (gui) guiKeys.Add(key == "Tab" ? KeyCode.Tab : KeyCode.Escape);
                GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
                TMP_InputField field = selected != null ? selected.GetComponent<TMP_InputField>() : null;
                if (key == "Enter" && field != null && field.isActiveAndEnabled && field.interactable) field.onSubmit.Invoke(field.text);
            });
        }

        /// <summary>Selects the field (its onSelect runs; it is focused) and sets its text.</summary>
        public static void Type(TMP_InputField field, string text) => input.Add(() =>
        {
            if (!Usable(field ? field.gameObject : null, "Type")) return;
            field.Select();
            field.text = text;
        });

        static bool Usable(GameObject go, string what)
        {
            if (go != null && go.activeInHierarchy) return true;
            Debug.LogWarning($"EngineHost.{what}: {(go != null ? go.name : "the object")} is not active");
            return false;
        }

        static GameObject Press(GameObject go, string what)
        {
            if (!Usable(go, what)) return null;
            GameObject target = go;
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<EventTrigger>() != null || t.GetComponent<Selectable>() != null) { target = t.gameObject; break; }
            Selectable s = target.GetComponent<Selectable>();
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(s != null && s.isActiveAndEnabled && s.interactable ? target : null);
            Pointer(target, EventTriggerType.PointerDown);
            return target;
        }

        static void Pointer(GameObject target, EventTriggerType type)
        {
            var data = new PointerEventData(EventSystem.current);
            foreach (Component c in target.components.ToArray())
                if (c is EventTrigger t && t.isActiveAndEnabled) Safe(() => t.Send(type, data));
        }

        // ---- reports ----

        internal static void SetText(Graphic text, ref string field, string value)
        {
            if (field == value) return;
            field = value;
            if (!building && text.isActiveAndEnabled) Safe(() => TextChanged?.Invoke(text, value));
        }

        internal static void ReportSound(AudioClip clip) => Safe(() => SoundPlayed?.Invoke(clip));

        // ---- life cycle ----

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // A message method (Awake, Start, Update, ...) of any visibility, found by name.
        static MethodInfo Message(System.Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (System.Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, flags, null, System.Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        static void Send(MonoBehaviour b, string name)
        {
            MethodInfo m = Message(b.GetType(), name);
            if (m == null) return;
            try
            {
                if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Brings a behaviour's state in line with its object's: Awake once active, OnEnable/OnDisable,
        // coroutines stopped when inactive. Nothing happens while a scene is being built.
        internal static void Sync(MonoBehaviour b)
        {
            if (b.dead || building) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            bool live = active && b.enabled && b.awoken && !b.dead;
            if (live != b.live)
            {
                b.live = live;
                Send(b, live ? "OnEnable" : "OnDisable");
            }
            if (!active) StopCoroutines(b);
        }

        internal static void Sync(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b) Sync(b);
            foreach (Transform child in go.transform.children.ToArray()) Sync(child.gameObject);
        }

        internal static void Destroy(Object o)
        {
            if (o && !toDestroy.Contains(o)) toDestroy.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (o is null || o.dead) return;
            var gos = new List<GameObject>();
            List<Component> comps;
            if (o is GameObject root)
            {
                gos.AddRange(root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject));
                comps = gos.SelectMany(g => g.components).ToList();
            }
            else if (o is Component c && !(c is Transform))
            {
                comps = new List<Component> { c };
            }
            else
            {
                o.dead = true;
                return;
            }

            foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>())
            {
                if (b.live) { b.live = false; Send(b, "OnDisable"); }
                StopCoroutines(b);
                invokes.RemoveAll(i => ReferenceEquals(i.owner, b));
            }
            foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>())
                if (b.awoken) Send(b, "OnDestroy");

            foreach (Component c in comps)
            {
                c.dead = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour b) behaviours.Remove(b);
            }
            if (o is GameObject top) top.transform.parent?.children.Remove(top.transform);
            foreach (GameObject g in gos)
            {
                g.dead = true;
                objects.Remove(g);
            }
        }

        // ---- coroutines and invokes ----

        internal static void StopCoroutines(MonoBehaviour b)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, b)) c.done = true;
        }

        internal static void AddInvoke(MonoBehaviour b, string method, float delay) => invokes.Add((b, method, time + delay));

        internal static void CancelInvoke(MonoBehaviour b, string method) => invokes.RemoveAll(i => ReferenceEquals(i.owner, b) && i.method == method);

        // Runs a coroutine to its next yield and notes what it waits for.
        internal static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
                return;
            }
            object wait = c.routine.Current;
            c.yieldFrame = frame;
            if (wait is WaitForSeconds w) c.resumeAt = time + w.seconds;
            if (wait is IEnumerator nested) wait = c.owner.StartCoroutine(nested);
            c.waitFor = wait;
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitFor)
            {
                case WaitForSeconds _: return time >= c.resumeAt && frame > c.yieldFrame;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                default: return frame > c.yieldFrame;
            }
        }
    }
}
