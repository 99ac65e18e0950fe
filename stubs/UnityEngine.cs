// Stand-in for the game engine's scripting API (UnityEngine, UnityEngine.UI, .SceneManagement,
// .Playables). It is not the engine: it draws nothing and makes no sound. It holds the types and
// members that the scripts in src/ call, and the engine's own work they rely on: scenes made by
// builders, the frame loop (Awake, Start, Update, coroutines, LateUpdate), the audio clock, audio
// sources that advance with it, and touches delivered to the frame. Engine is the host's side:
// the example program registers scenes, runs frames and sends messages through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Removes the object and everything under it at once, unlike Unity, which destroys at the
        /// end of the frame; a component passed here throws an InvalidCastException, where Unity
        /// would remove just that component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            foreach (GameObject part in ((GameObject)obj).Tree(true))
            {
                part.destroyed = true;
                Engine.objects.Remove(part);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Component AddComponent(Type type)
        {
            // Calls no Awake or OnEnable, unlike Unity on an active object. A script gets Awake
            // only from Engine.LoadScene, so one added after the scene is built never receives it,
            // though it still gets Start on the next frame.
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Only sets the flag; Unity would also call OnEnable or OnDisable, and Awake on first
        /// activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(part => part.components.OfType<T>()).ToArray();

        // This object and those below it, depth first; inactive ones and theirs only when asked.
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeSelf) yield break;
            yield return this;
            foreach (Transform child in transform.children)
                foreach (GameObject part in child.gameObject.Tree(includeInactive))
                    yield return part;
        }

        /// <summary>Calls the named method, public or not, on every script of this object, as the engine
        /// does for buttons, animation events, contacts and pause.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToArray())
                received |= Engine.Call(script, methodName, value);
            if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: changing it calls no OnEnable or OnDisable as Unity's property does,
        /// and only takes the script out of the frame's calls.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                // Only relinks the child; Unity's parent setter keeps the world position by
                // adjusting localPosition, which this leaves as it was.
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
        public static Color magenta => new Color(1, 0, 1, 1);

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Sprite : Object { }

    public class Material : Object { }

    public class AudioClip : Object
    {
        public int samples, frequency;
        public float length => samples / (float)frequency;
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        private readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        private readonly HashSet<int> triggers = new HashSet<int>();

        /// <summary>
        /// string.GetHashCode is randomized per process on .NET Core, so ids differ between runs,
        /// unlike Unity's stable hash; only ids made in the same run match.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => integers[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => integers.TryGetValue(id, out int value) ? value : 0;
        /// <summary>Whether a trigger is set: no state machine here consumes one.</summary>
        public bool GetBool(string name) => triggers.Contains(StringToHash(name));
    }

    public class AudioSource : Behaviour
    {
        private AudioClip audioClip;
        private float audioVolume = 1;
        private double position;   // seconds into the clip
        private double? startAt;   // dspTime at which a scheduled play begins
        public float pitch = 1;
        public bool loop;
        public bool isPlaying { get; private set; }

        public AudioClip clip
        {
            get => audioClip;
            set { Stop(); audioClip = value; }
        }

        public float volume
        {
            get => audioVolume;
            set => audioVolume = Mathf.Clamp(value, 0f, 1f);
        }

        public float time
        {
            get => (float)position;
            set => position = value;
        }

        public int timeSamples
        {
            get => audioClip == null ? 0 : (int)(position * audioClip.frequency);
            set => position = audioClip == null ? 0 : value / (double)audioClip.frequency;
        }

        public void Play() { startAt = null; isPlaying = true; }
        public void PlayDelayed(float delay) => PlayScheduled(AudioSettings.dspTime + delay);
        public void PlayScheduled(double dspTime) { isPlaying = false; startAt = dspTime; }
        public void Stop() { isPlaying = false; startAt = null; position = 0; }

        // Moves the position on by the part of the audio clock's step [from, to] that it played.
        internal void Advance(double from, double to)
        {
            if (startAt.HasValue)
            {
                if (startAt.Value > to) return;
                from = Math.Max(from, startAt.Value);
                startAt = null;
                isPlaying = true;
            }
            if (!isPlaying || audioClip == null) return;
            position += (to - from) * pitch;
            if (position < audioClip.length) return;
            if (loop) position %= audioClip.length;
            else Stop();
        }
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public Sprite sprite;
        public Material material;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        /// <summary>
        /// Takes the first camera on any object, active or not, with no check for the MainCamera
        /// tag as in Unity.
        /// </summary>
        public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public class Collider2D : Behaviour { }

    public enum TouchPhase { Began }

    public struct Touch
    {
        public TouchPhase phase;
    }

    public static class Input
    {
        public static int touchCount { get; internal set; }
        /// <summary>
        /// Every index gives a touch in phase Began, and touchCount is never above one; nothing
        /// else of a real touch is kept.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { phase = TouchPhase.Began };
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1;
        internal static double time;   // scaled seconds since the program began
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>Max excluded.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Abs(float f) => Math.Abs(f);
    }

    public enum SystemLanguage { English, Spanish, Unknown }

    public enum RuntimePlatform { IPhonePlayer, OSXPlayer, tvOS, LinuxPlayer }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>Set by the host: the folder the save file goes to.</summary>
        public static string persistentDataPath = ".";
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// A fixed value, where Unity reports the platform the player runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Only Spanish and English are told apart; every other language gives Unknown, where Unity
        /// names many more.
        /// </summary>
        public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "es" => SystemLanguage.Spanish,
            "en" => SystemLanguage.English,
            _ => SystemLanguage.Unknown,
        };

        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public static class WWW
    {
        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal readonly double until;
        public WaitForSeconds(float seconds) => until = Time.time + seconds;
    }

    public class AsyncOperation
    {
        internal string scene;
        internal int readyFrame;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation = true;
    }

    /// <summary>The host's side of the engine: scenes, frames, touches.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<(MonoBehaviour owner, IEnumerator body)> routines = new List<(MonoBehaviour, IEnumerator)>();
        private static readonly List<Action> nextFrame = new List<Action>();
        private static string pendingScene;
        private static AsyncOperation pendingAsync;
        private static bool touch;

        public static string SceneName { get; private set; }
        private static int frameCount;
        public static IReadOnlyList<GameObject> Objects => objects;
        public static float FrameLength => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);

        /// <summary>Registers the builder that makes a scene's objects when it loads.</summary>
        public static void AddScene(string name, Action build) => scenes[name] = build;

        public static GameObject Find(string name) => objects.FirstOrDefault(o => o.name == name);

        /// <summary>A touch begins on the next frame.</summary>
        public static void Touch() => touch = true;

        /// <summary>Runs an action at the start of the next frame, as a service's callback arrives.</summary>
        public static void Later(Action action) => nextFrame.Add(action);

        /// <summary>Drops the scene's objects and their coroutines, builds the named scene and calls
        /// Awake on its scripts; statics stay.</summary>
        public static void LoadScene(string name)
        {
            objects.Clear();
            routines.Clear();
            SceneName = name;
            scenes[name]();
            foreach (MonoBehaviour script in Scripts()) Call(script, "Awake");
        }

        internal static void LoadLater(string name) => pendingScene = name;

        internal static AsyncOperation LoadAsync(string name) =>
            pendingAsync = new AsyncOperation { scene = name, readyFrame = frameCount + 1 };

        /// <summary>Runs frames for that many seconds of the frame clock.</summary>
        public static void Run(double seconds)
        {
            for (int n = (int)Math.Round(seconds / FrameLength); n > 0; n--) Frame();
        }

        public static void Frame()
        {
            frameCount++;
            float frame = FrameLength;
            Time.deltaTime = frame * Time.timeScale;
            Time.time += Time.deltaTime;
            double from = AudioSettings.dspTime;
            AudioSettings.dspTime += frame;
            foreach (AudioSource source in objects.SelectMany(o => o.components.OfType<AudioSource>()).ToArray())
                source.Advance(from, AudioSettings.dspTime);
            Input.touchCount = touch ? 1 : 0;
            touch = false;

            Action[] callbacks = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action callback in callbacks) callback();
            foreach (MonoBehaviour script in Scripts().Where(s => !s.started).ToArray())
            {
                script.started = true;
                Call(script, "Start");
            }
            foreach (MonoBehaviour script in Scripts()) Call(script, "Update");
            foreach (var routine in routines.ToArray())
                if (routine.owner.gameObject.destroyed || Ready(routine.body.Current) && !routine.body.MoveNext())
                    routines.Remove(routine);
            foreach (MonoBehaviour script in Scripts()) Call(script, "LateUpdate");

            if (pendingAsync != null && frameCount >= pendingAsync.readyFrame)
            {
                AsyncOperation operation = pendingAsync;
                operation.progress = 0.9f;
                if (operation.allowSceneActivation)
                {
                    pendingAsync = null;
                    operation.progress = 1;
                    operation.isDone = true;
                    LoadScene(operation.scene);
                }
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (body.MoveNext()) routines.Add((owner, body));
        }

        private static bool Ready(object wait) => wait switch
        {
            WaitForSeconds w => Time.time >= w.until,
            AsyncOperation operation => operation.isDone,
            _ => true,
        };

        // The scripts of the scene's active objects, in the order they were made.
        private static IEnumerable<MonoBehaviour> Scripts() =>
            objects.ToArray().Where(o => !o.destroyed && o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>().ToArray()).Where(s => s.enabled);

        /// <summary>Calls a script's method by name, with the value when it takes one; false when the
        /// script has no such method.</summary>
        internal static bool Call(MonoBehaviour script, string name, object value = null)
        {
            (Type, string) key = (script.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || script.gameObject.destroyed) return method != null;
            object[] arguments = method.GetParameters().Length == 0 ? null : new[] { value };
            method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
        public Color color;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadLater(sceneName);

        /// <summary>Finishes at the end of the next frame, or waits there while scene activation is off.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadAsync(sceneName);
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { }
}
