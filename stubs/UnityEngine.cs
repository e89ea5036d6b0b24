// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems): only what the game calls.
// Nothing is drawn: the scene is a tree of objects in memory, screen and world points are the same,
// and Engine.Frame runs one frame of it as the engine would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Clones the object and its children: each component anew, then its public fields copied,
        // references into the cloned hierarchy pointed at the clones, then Awake.
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            Copy(original as GameObject ?? (original as Component).gameObject, null, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    object value = f.GetValue(pair.Key);
                    if (value is Object o && map.ContainsKey(o)) value = map[o];
                    // Only public fields of value, array, string or Object type are copied, so
                    // lists and private serialized fields keep what the new instance made, where
                    // Unity copies every serialized field.
                    if (f.FieldType.IsValueType || f.FieldType.IsArray || value is string || value is Object)
                        f.SetValue(pair.Value, value);
                }
            }
            // Awake runs on every cloned component, even under an inactive object, where Unity
            // waits until the object becomes active.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                Engine.Call(pair.Value, "Awake");
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.SetActive(source.activeSelf);
            if (parent != null) clone.transform.SetParent(parent, false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = clone;
                clone.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children) Copy(child.gameObject, clone.transform, map);
            return clone;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.destroyed.Add(obj);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform as its first component, where Unity gives a plain
            // Transform to objects outside a UI.
            components.Add(new RectTransform { gameObject = this });
            Engine.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag: no OnEnable or OnDisable runs, as Unity would run them.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            // Awake runs at once even on an inactive object, where Unity defers it until the
            // object is active.
            Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        // Hidden children too: the game reads the name label of a board slot while it is hidden.
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Hidden objects are included, unlike Unity's GetComponentsInChildren without arguments,
        /// which skips inactive ones.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Tree(false).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree(bool activeOnly)
        {
            if (activeOnly && !active) return Enumerable.Empty<GameObject>();
            return transform.children.ToList().SelectMany(t => t.gameObject.Tree(activeOnly)).Prepend(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation;
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 position
        {
            // Adds the parent's position only; the parent's scale and rotation are ignored, where
            // Unity applies both.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetAsLastSibling()
        {
            // On a root object parent is null and this throws, where Unity would reorder the
            // scene's roots.
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            if (parent == null) Engine.roots.Remove(gameObject); else parent.children.Remove(this);
            parent = newParent;
            if (parent == null) Engine.roots.Add(gameObject); else parent.children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public override string ToString() => $"({x:0.#}, {y:0.#})";
    }

    public record struct Vector3(float x, float y, float z)
    {
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.#}, {y:0.#}, {z:0.#})";
    }

    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion identity => new Quaternion(Vector3.zero);
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public class Camera : Component { }
    public class Sprite : Object { }
    public class Collider2D : Component { }
    public class Canvas : Component { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    // No camera: a world point is its screen point.
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => rect.rect.Contains(screenPoint - (Vector2)rect.position);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum KeyCode { Escape, A, D, Q, R, S, Mouse0, Mouse1 }

    // The host program presses a key or mouse button (KeyCode.Mouse0 + n) for the next frame.
    public static class Input
    {
        public static Vector3 mousePosition;
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static void Press(KeyCode key) => down.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
    }

    public static class Application
    {
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static event Action quitting;
        /// <summary>
        /// Only raises the event; the process goes on until its host loop sees the flag, where a
        /// Unity player would end.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : Attribute { }

    // The engine's part: the scene's root objects and the frame loop.
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<Object> destroyed = new List<Object>();

        // Empties the scene, so that a new one can be built.
        public static void Clear()
        {
            roots.Clear();
            destroyed.Clear();
            Input.down.Clear();
        }

        internal static IEnumerable<GameObject> Active() => roots.ToList().SelectMany(g => g.Tree(true));

        // One frame (1/60 s): Start where not yet called, Update on each active object, the tweens,
        // then the frame's input is released and destroyed objects leave the scene.
        public static void Frame()
        {
            List<MonoBehaviour> behaviours = Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy))
                Call(b, "Update");
            LeanTween.update();
            Input.down.Clear();
            foreach (GameObject g in destroyed.OfType<GameObject>())
            {
                if (g.transform.parent == null) roots.Remove(g); else g.transform.parent.children.Remove(g.transform);
            }
            destroyed.Clear();
        }

        // Calls a method by name, as the engine calls its messages and the inspector's events:
        // an exception is logged and the frame goes on.
        public static void Call(object target, string method, params object[] args)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Slider : Component
    {
        float current;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => current;
            // Fires on every set, even when the value is unchanged, and does not clamp, where
            // Unity's Slider clamps to its range and notifies only on change.
            set { current = value; onValueChanged.Invoke(value); }
        }

        public class SliderEvent
        {
            Action<float> listeners;
            public void AddListener(Action<float> call) => listeners += call;
            public void Invoke(float value) => listeners?.Invoke(value);
        }
    }

    public class Toggle : Component
    {
        public bool isOn;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
