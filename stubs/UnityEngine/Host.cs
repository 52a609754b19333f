// Stand-in for the Unity player loop (UnityEngine, UnityEngine.SceneManagement): runs the life cycle
// frame by frame, loads the scenes the host registered, and holds Time, Input, Application, Screen,
// Debug and PlayerPrefs. Host is the part the host (the example, the tests) calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;
        static List<GameObject> objects = new List<GameObject>();
        static List<KeyValuePair<MonoBehaviour, IEnumerator>> coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool building;
        internal static string activeScene = "", pendingScene;

        /// <summary>Registers the builder of a scene: it creates the scene's objects and sets their fields.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static void SetDataFolder(string path)
        {
            Directory.CreateDirectory(path);
            Application.persistentDataPath = path;
            PlayerPrefs.values = null;
        }

        /// <summary>Forgets every object, process, key, event and scene, as a new start of the program would.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) MarkDestroyed(go);
            objects.Clear();
            coroutines.Clear();
            scenes.Clear();
            MovementEffects.Timing.processes.Clear();
            Analytics.Analytics.Events.Clear();
            AndroidModel.Requests.Clear();
            Input.Next();
            Input.Next();
            Time.timeScale = 1;
            activeScene = "";
            pendingScene = null;
            PlayerPrefs.values = null;
        }

        /// <summary>Loads a scene at once, as the player does at start.</summary>
        public static void LoadScene(string name)
        {
            // A name that isn't registered logs its error only after the current root objects are
            // destroyed. Unity, by contrast, leaves the current scene in place when a scene can't
            // be loaded.
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keptOnLoad).ToList()) Destroy(go);
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered.");
                return;
            }
            activeScene = name;
            int first = objects.Count;
            building = true;
            try { build(); } finally { building = false; }
            List<GameObject> created = objects.Skip(first).ToList();
            foreach (Component c in created.SelectMany(go => go.components).ToList()) FillPlaceholders(c);
            foreach (GameObject go in created) Activate(go);
        }

        /// <summary>Runs one frame with the given keys held: Start, Update, coroutines, processes, LateUpdate, then a pending scene load.</summary>
        public static void RunFrame(params KeyCode[] keys)
        {
            Input.Next(keys);
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                if (!Live(b)) continue;
                b.started = true;
                Invoke(b, "Start", null);
            }
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) if (Live(b)) Invoke(b, "Update", null);
            foreach (var routine in coroutines.ToList())
                if (routine.Key.destroyed || !Step(routine.Value)) coroutines.Remove(routine);
            MovementEffects.Timing.Tick();
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) if (Live(b)) Invoke(b, "LateUpdate", null);
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.awoken).ToList();
        }

        /// <summary>Moves a process on by one step; an exception is printed and ends it.</summary>
        internal static bool Step(IEnumerator routine)
        {
            try { return routine.MoveNext(); }
            catch (Exception e) { Console.WriteLine(e); return false; }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Step(routine)) coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
        }

        /// <summary>Calls a message, public or not; an exception is printed and the frame goes on.</summary>
        internal static void Invoke(MonoBehaviour b, string name, object arg)
        {
            string key = b.GetType().FullName + "." + name;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                method = b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                methods[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }

        internal static void Add(GameObject go) { objects.Add(go); }

        internal static IEnumerable<Component> Find(Type type)
        {
            return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToList();
        }

        /// <summary>A component added while the game runs is set up at once; one added by a scene builder waits for the end of the build.</summary>
        internal static void Added(Component c)
        {
            if (building) return;
            FillPlaceholders(c);
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || b.awoken || b.destroyed) return;
            b.awoken = true;
            Invoke(b, "Awake", null);
            if (Live(b)) Invoke(b, "OnEnable", null);
        }

        /// <summary>Wakes every component of an object and its children that is active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) Wake(c);
            foreach (Transform child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void ActivityChanged(GameObject go, bool active)
        {
            if (building) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!b.awoken) { if (active) Wake(b); }
                else if (b.enabled) Invoke(b, active ? "OnEnable" : "OnDisable", null);
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) ActivityChanged(child.gameObject, active);
        }

        /// <summary>
        /// Acts at once and calls no OnDisable before OnDestroy. Unity finishes a Destroy after the
        /// current Update loop and disables an enabled behaviour first.
        /// </summary>
        internal static void Destroy(Object o)
        {
            GameObject go = o as GameObject;
            if (go == null)
            {
                Component c = (Component)o;
                if (c.destroyed) return;
                if (c is MonoBehaviour b && b.awoken) Invoke(b, "OnDestroy", null);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => b.awoken)) Invoke(b, "OnDestroy", null);
            MarkDestroyed(go);
            objects.Remove(go);
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
        }

        /// <summary>Copies an object with its components and children, as Instantiate does.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            // A copy given a parent keeps the plain name here, while Unity's Instantiate adds
            // (Clone) to the copied root whatever its parent.
            GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components.Skip(1))
            {
                Component clone = (Component)c.Copy();
                clone.gameObject = copy;
                if (clone is MonoBehaviour b) b.awoken = b.started = false;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }

        /// <summary>
        /// Before Awake, the game's own fields of engine or FMOD types that the scene left unset get blank
        /// placeholders named after the field, as for a scene whose art is missing.
        /// </summary>
        static void FillPlaceholders(Component c)
        {
            // Unity itself leaves unset references null.
            if (!(c is MonoBehaviour) || c.GetType().Assembly == typeof(Host).Assembly) return;
            foreach (FieldInfo field in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                object value = field.GetValue(c);
                if (value != null && !(value is Object o && o == null)) continue;
                object placeholder = Placeholder(field.FieldType, field.Name, c.transform);
                if (placeholder != null) field.SetValue(c, placeholder);
            }
        }

        static object Placeholder(Type type, string name, Transform parent)
        {
            if (type == typeof(AnimationCurve)) return new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                object element = Placeholder(type.GetGenericArguments()[0], name, parent);
                if (element == null) return null;
                IList list = (IList)Activator.CreateInstance(type);
                list.Add(element);
                return list;
            }
            if (type.Assembly != typeof(Host).Assembly || !typeof(Object).IsAssignableFrom(type)) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject child = new GameObject(name);
                child.transform.parent = parent;
                if (type == typeof(GameObject)) return child;
                return type == typeof(Transform) ? child.transform : child.AddComponent(type);
            }
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        /// <summary>
        /// A fixed 1/60 s scaled by timeScale, unlike Unity, which measures the real time of the
        /// last frame.
        /// </summary>
        public static float deltaTime { get { return Host.FrameTime * timeScale; } }
    }

    /// <summary>
    /// Only five keys exist here, unlike Unity's full KeyCode set, so Enum.Parse of any other name
    /// throws.
    /// </summary>
    public enum KeyCode { A, D, R, UpArrow, Escape }

    public static class Input
    {
        static KeyCode[] held = new KeyCode[0], last = new KeyCode[0];
        internal static void Next(params KeyCode[] keys) { last = held; held = keys; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !last.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && last.Contains(key); }
    }

    public enum RuntimePlatform { WindowsEditor, WindowsPlayer }

    public static class Application
    {
        /// <summary>The game's Windows player: the keyboard path that Player.Update reads.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        /// <summary>
        /// Always false here, whereas Unity reports true while a level is loading.
        /// </summary>
        public static bool isLoadingLevel { get { return false; } }
        public static string persistentDataPath { get; internal set; } = "SaveData";
    }

    public static class Screen
    {
        /// <summary>
        /// Does nothing, unlike Unity, which changes the screen resolution.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        /// <summary>
        /// Prints like Log, where Unity logs the message as an error.
        /// </summary>
        public static void LogError(object message) { Console.WriteLine(message); }
    }

    /// <summary>Kept in a file in persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath)) values[line.Split('\t')[0]] = line.Split('\t')[1];
                }
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value));
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return HasKey(key) ? int.Parse(values[key], CultureInfo.InvariantCulture) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return HasKey(key) ? float.Parse(values[key], CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Does nothing, since Set already writes the file; in Unity, Save is what writes pending
        /// changes to disk.
        /// </summary>
        public static void Save() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Host.activeScene }; }

        /// <summary>The scene is loaded at the end of the frame, after LateUpdate.</summary>
        public static void LoadScene(string sceneName) { Host.pendingScene = sceneName; }
    }
}
