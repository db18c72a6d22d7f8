// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.SceneManagement and
// Unity.VisualScripting's AddComponent). Not Unity: only the members that NexusRoles calls, plus
// EngineHost, the host's part (run a frame, press a key, read what was drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static Vector2 zero => new(0f, 0f);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Prints the floats in full, where Unity rounds them to a fixed number of decimals.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color(float r, float g, float b, float a = 1f)
    {
        public float r = r, g = g, b = b, a = a;
        public static Color white => new(1f, 1f, 1f);
        public static Color cyan => new(0f, 1f, 1f);
        /// <summary>
        /// Prints the channels in full, where Unity rounds each to a fixed number of decimals.
        /// </summary>
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public struct Rect(float x, float y, float width, float height)
    {
        public float x = x, y = y, width = width, height = height;
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Space, Return, Escape, Tab
    }

    public enum SystemLanguage { English, Russian, Ukrainian, German, French, Unknown }

    public static class Application
    {
        /// <summary>Settable here, so that the host can play another system's language.</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }

    public class UnityException(string message) : Exception(message);

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public static class Time
    {
        /// <summary>
        /// These advance only when EngineHost.Frame runs, by its deltaTime, never with the real
        /// clock as in Unity.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1920 by 1080 here, whatever the window, unlike Unity's Screen,
        /// which reports the real size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new(), pending = new();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class LayerMask
    {
        internal static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "PhysGrabObject", "Player" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
    }

    public class Object
    {
        private string objectName = "";

        /// <summary>A component's name is its object's.</summary>
        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName;
            set
            {
                if (this is Component c)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }
        internal bool destroyed;

        /// <summary>
        /// Destruction happens at once here, while Unity waits until the end of the frame; and
        /// destroying a Transform removes its whole object, where Unity refuses to destroy a
        /// Transform.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (obj is Component component && obj is not Transform)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                return;
            }
            foreach (GameObject child in go.transform.children.Select(c => c.gameObject).ToList())
            {
                Destroy(child);
            }
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
            EngineHost.objects.Remove(go);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            go.dontDestroyOnLoad = true;
        }

        /// <summary>Clones the object with its children and components into the scene. References
        /// between the cloned parts point at the clones; UnityEvents start without listeners.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<object, object> map = new();
            GameObject clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.parent = null;
            foreach (Component component in map.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    // Every field is copied and remapped, private and non-serialized ones
                    // included, while Unity's Instantiate carries over only serialized fields.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(component, Remap(field.GetValue(component), map));
                    }
                }
            }
            clone.SetScene(true);
            clone.AwakeAll();
            return original is GameObject ? clone as T : map[original] as T;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name, false);
            map[source] = clone;
            clone.activeSelf = source.activeSelf;
            clone.layer = source.layer;
            clone.tagName = source.tagName;
            foreach (Component component in source.components)
            {
                Component copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone;
                if (copy is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                CloneHierarchy(child.gameObject, map);
            }
            return clone;
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value is UnityEventBase)
            {
                return Activator.CreateInstance(value.GetType());
            }
            if (value is IList list && value is not Array)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value != null && map.TryGetValue(value, out object mapped) ? mapped : value;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.objects.ToList().Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool dontDestroyOnLoad, inScene;
        internal string tagName = "Untagged";
        internal static readonly string[] Tags = { "Untagged", "MainCamera", "Player", "Phys Grab Object" };

        public GameObject() : this("New Game Object") { }

        /// <summary>Of the component types, only RectTransform is taken: it is the transform.</summary>
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            // Unity would add every listed component; here the others are dropped.
            this.components.Add(components.Contains(typeof(RectTransform)) ? new RectTransform { gameObject = this } : new Transform { gameObject = this });
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            if (inScene)
            {
                EngineHost.objects.Add(this);
            }
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public string tag
        {
            get => tagName;
            set => tagName = Tags.Contains(value) ? value : throw new UnityException($"Tag: {value} is not defined.");
        }

        /// <summary>
        /// Only the flag changes: an object that was inactive when made or instantiated gets no
        /// Awake on activation here, while Unity runs Awake when it first becomes active.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (inScene && activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.RunAwake();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return Array.Empty<T>();
            }
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>Objects made by an AssetBundle are assets: they get no Awake, Update or OnGUI
        /// until Instantiate puts a copy in the scene.</summary>
        internal void SetScene(bool value)
        {
            inScene = value;
            EngineHost.objects.Remove(this);
            if (value)
            {
                EngineHost.objects.Add(this);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.SetScene(value);
            }
        }

        internal void AwakeAll()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.RunAwake();
            }
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.AwakeAll();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new();
        /// <summary>
        /// A plain stored value: moving a parent does not move its children, unlike Unity's
        /// transform hierarchy.
        /// </summary>
        public Vector3 position { get; set; }
        public int childCount => children.Count;

        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        /// <summary>
        /// worldPositionStays is ignored, and reparenting never changes position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            gameObject.SetScene(newParent == null || newParent.gameObject.inScene);
        }
    }

    public class RectTransform : Transform;

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void RunAwake()
        {
            if (!awoken)
            {
                awoken = true;
                EngineHost.Call(this, "Awake");
            }
        }

        /// <summary>
        /// Any yield but WaitForSeconds resumes next frame, so a yielded Coroutine is not waited
        /// for as in Unity; and the routine keeps running while its object is inactive, which stops
        /// it in Unity.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            coroutine.Step();
            return coroutine;
        }
    }

    public class Rigidbody : Component;
    public class Collider : Component;
    public class BoxCollider : Collider;
    public class ParticleSystem : Component;
    public class Font : Object;

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake is called on the new instance, unlike Unity.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>A plain pinhole camera looking along +z from its position.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// The first active Camera found, whatever its tag, where Unity picks one tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            // height / 2 / z is a fixed 90° vertical field of view with no rotation, while a Unity
            // camera uses its fieldOfView and orientation.
            float scale = Screen.height / 2f / local.z;
            return new Vector3(Screen.width / 2f + local.x * scale, Screen.height / 2f + local.y * scale, local.z);
        }
    }

    public class YieldInstruction;

    public class WaitForSeconds(float seconds) : YieldInstruction
    {
        internal readonly float seconds = seconds;
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int resumeFrame;

        /// <summary>Runs the routine to its next yield; it waits there for the given seconds, or
        /// until the next frame.</summary>
        internal void Step()
        {
            EngineHost.coroutines.Remove(this);
            if (!routine.MoveNext())
            {
                return;
            }
            resumeFrame = Time.frameCount + 1;
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            EngineHost.coroutines.Add(this);
        }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) => EngineHost.drawn.Add(new DrawnText(position, text, color));
    }

    public record DrawnText(Rect Position, string Text, Color Color);

    /// <summary>Text placeholder of an asset bundle: a JSON list of assets, each with a type, a name,
    /// and its fields (ScriptableObjects) or its components and children (GameObjects).</summary>
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path) };
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
            foreach (JsonElement asset in document.RootElement.EnumerateArray())
            {
                bundle.assets.Add((Object)Read(asset, null));
            }
            return bundle;
        }

        public T LoadAsset<T>(string assetName) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == assetName);

        private static object Read(JsonElement element, Type expected)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return expected.IsEnum ? Enum.Parse(expected, element.GetString()) : element.GetString();
                case JsonValueKind.Number:
                    return Convert.ChangeType(element.GetDouble(), expected);
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
            }
            Type type = FindType(element.GetProperty("type").GetString());
            if (type == typeof(GameObject))
            {
                return ReadGameObject(element);
            }
            Object obj = (Object)Activator.CreateInstance(type, true);
            foreach (JsonProperty property in element.EnumerateObject().Where(p => p.Name != "type"))
            {
                if (property.Name == "name")
                {
                    obj.name = property.Value.GetString();
                    continue;
                }
                FieldInfo field = type.GetField(property.Name);
                field.SetValue(obj, Read(property.Value, field.FieldType));
            }
            return obj;
        }

        private static GameObject ReadGameObject(JsonElement element)
        {
            GameObject go = new GameObject(element.GetProperty("name").GetString(), false);
            go.components.Add(new Transform { gameObject = go });
            if (element.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement component in components.EnumerateArray())
                {
                    Component added = (Component)Activator.CreateInstance(FindType(component.GetString()), true);
                    added.gameObject = go;
                    go.components.Add(added);
                }
            }
            if (element.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    ReadGameObject(child).transform.SetParent(go.transform, false);
                }
            }
            return go;
        }

        private static Type FindType(string typeName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName) ?? a.GetType("UnityEngine." + typeName)).First(t => t != null);
    }

    /// <summary>The host's part of the engine: runs frames, presses keys, and keeps
    /// the text drawn by the last frame's OnGUI calls.</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<DrawnText> drawn = new();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        /// <summary>Raised by Reset, so that other stand-ins drop what a previous game left.</summary>
        public static event Action Resetting;

        public static IReadOnlyList<DrawnText> Drawn => drawn;

        public static string ScreenText => string.Join("\n", drawn.Select(d => d.Text));

        /// <summary>Pressed keys count as down during the next frame only.</summary>
        public static void Press(KeyCode key) => Input.pending.Add(key);

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            (Input.down, Input.pending) = (Input.pending, new HashSet<KeyCode>());
            List<MonoBehaviour> behaviours = Running();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.owner.gameObject.destroyed)
                {
                    coroutines.Remove(coroutine);
                }
                else if (Time.frameCount >= coroutine.resumeFrame && Time.time >= coroutine.resumeAt - 1e-4f)
                {
                    coroutine.Step();
                }
            }
            drawn.Clear();
            GUI.color = Color.white;
            foreach (MonoBehaviour behaviour in Running())
            {
                // OnGUI runs once per frame here, while Unity calls it several times a frame, once
                // per GUI event such as layout and repaint.
                Call(behaviour, "OnGUI");
            }
        }

        /// <summary>Runs frames of the given length until the seconds have passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.1f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += deltaTime)
            {
                Frame(deltaTime);
            }
        }

        /// <summary>Forgets every object, coroutine and key, as a fresh start of the game.</summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            drawn.Clear();
            Input.pending.Clear();
            Input.down.Clear();
            SceneManager.Reset();
            Resetting?.Invoke();
        }

        internal static List<MonoBehaviour> Running() =>
            Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && !b.destroyed).ToList();

        internal static void Call(MonoBehaviour behaviour, string methodName)
        {
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                methods[(type, methodName)] = method;
            }
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase;

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToList())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene(string name)
    {
        public string name { get; } = name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        private static Scene activeScene = new("Main Menu");
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => activeScene;

        /// <summary>Destroys the scene's objects, except those kept by DontDestroyOnLoad, and
        /// raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName)
        {
            // All of the load happens within this call, where Unity loads the scene during the
            // next frame; no objects of the new scene are made.
            foreach (GameObject go in EngineHost.objects.Where(go => go.transform.parent == null && !go.dontDestroyOnLoad).ToList())
            {
                Object.Destroy(go);
            }
            activeScene = new Scene(sceneName);
            sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            activeScene = new Scene("Main Menu");
        }
    }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component =>
            component.gameObject.AddComponent<T>();
    }
}
