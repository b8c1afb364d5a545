/*
 * Plain stand-in for Unity's object model, as far as the plug-in uses it: objects with Unity's null
 * (a destroyed object equals null), game objects with their components, the transform hierarchy
 * with local and world positions, UI rects, sprites, materials and the unscaled clock. Engine.Step
 * is the frame loop. Nothing is rendered; Destroy takes effect at once; every object counts as active.
 */
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Include }
    public enum FindObjectsSortMode { None }

    public class Object : Il2CppObjectBase
    {
        /// <summary>Every object not yet destroyed, in order of creation.</summary>
        private static readonly List<Object> _live = [];
        private bool _destroyed;

        public Object() => _live.Add(this);
        public Object(IntPtr pointer) : base(pointer) => _live.Add(this);

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj._destroyed = true;
            _live.Remove(obj);
            obj.OnDestroy();
        }

        /// <summary>Unity throws where a destroyed object is used.</summary>
        private protected T Live<T>(T value)
            => _destroyed ? throw new NullReferenceException($"The {GetType().Name} has been destroyed") : value;

        /// <summary>Lets a game object take its children and components along.</summary>
        private protected virtual void OnDestroy() { }

        /// <summary>
        /// Both flags are ignored, and every live object of the type comes back in creation order,
        /// whereas Unity, with FindObjectsSortMode.None, promises no order.
        /// </summary>
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sort)
            => _live.Where(type.IsInstanceOfType).ToArray();

        internal static T[] All<T>() => _live.OfType<T>().ToArray();

        public static bool operator ==(Object a, Object b)
            => a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All<T>();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = [];

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform { get; private set; }
        internal IEnumerable<Component> components => _components;

        /// <summary>Plug-in types are built by the Il2Cpp runtime, which must know them; a RectTransform
        /// takes the place of the plain Transform, as in Unity.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)(typeof(T).Assembly == typeof(Object).Assembly
                ? Activator.CreateInstance(typeof(T))! : ClassInjector.Create(typeof(T)));
            // The old Transform is destroyed and the new RectTransform starts with no parent and
            // no children. This matches Unity, which keeps the hierarchy when a RectTransform
            // replaces a Transform, only on an object that has not been parented yet, as in both
            // Node helpers.
            if (c is Transform) Destroy(transform);
            Attach(c);
            return c;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) { transform = t; _components.Insert(0, t); }
            else _components.Add(c);
        }

        internal void Remove(Component c) => _components.Remove(c);

        private protected override void OnDestroy()
        {
            transform.SetParent(null, false);
            foreach (var c in _components.ToArray()) Destroy(c);
            while (transform.childCount > 0) Destroy(transform.GetChild(0).gameObject);
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object's components first, then each child's, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                found.AddRange(t.gameObject.components.OfType<T>());
                for (var i = 0; i < t.childCount; i++) Walk(t.GetChild(i));
            }
            Walk(transform);
            return found.ToArray();
        }

        private protected override void OnDestroy() => gameObject.Remove(this);
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }

        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = [];

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        /// <summary>Local values are kept, as with worldPositionStays false.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        public int GetSiblingIndex() => parent?._children.IndexOf(this) ?? 0;
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent._children.Remove(this);
            parent._children.Insert(Math.Clamp(index, 0, parent._children.Count), this);
        }

        private Vector3 lossyScale => parent == null ? localScale : parent.lossyScale * localScale;
        /// <summary>
        /// Transforms here have no rotation, so the world position is each parent's position plus
        /// the local offset scaled component by component. Unity also applies the parents'
        /// rotations.
        /// </summary>
        public Vector3 position => parent == null ? localPosition : parent.position + parent.lossyScale * localPosition;

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            var d = world - position;
            var s = lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }

        /// <summary>Centered on the pivot; stretched anchors add that share of the parent's size.</summary>
        public Rect rect
        {
            get
            {
                var p = parent as RectTransform;
                var w = sizeDelta.x + (p != null ? p.rect.width * (anchorMax.x - anchorMin.x) : 0f);
                var h = sizeDelta.y + (p != null ? p.rect.height * (anchorMax.y - anchorMin.y) : 0f);
                return new Rect(-w / 2f, -h / 2f, w, h);
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
        public float referencePixelsPerUnit { get; set; } = 100f;
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;
    }

    public sealed class Material : Object
    {
        private readonly HashSet<string> _keywords = [];
        /// <summary>The shader's properties with their values.</summary>
        private readonly Dictionary<string, object> _props = [];

        public Material(params string[] properties)
        {
            foreach (var p in properties) _props[p] = null;
        }

        public Material(Material source)
        {
            name = source.name;
            _keywords.UnionWith(source._keywords);
            foreach (var (k, v) in source._props) _props[k] = v;
        }

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool HasProperty(string property) => _props.ContainsKey(property);
        public void SetFloat(string property, float value) => _props[property] = value;
        public void SetColor(string property, Color value) => _props[property] = value;
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The frame loop: a step advances the unscaled clock, then calls Update on each live,
    /// enabled MonoBehaviour that has one.</summary>
    public static class Engine
    {
        public static void Step(float seconds)
        {
            Time.unscaledTime += seconds;
            foreach (var b in Object.All<MonoBehaviour>())
                if (b.enabled)
                    b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        Type.EmptyTypes)?.Invoke(b, null);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>Component by component, as Vector3.Scale.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public record struct Vector4(float x, float y, float z, float w);

    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new(1f, 1f, 1f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public record struct Color32(byte r, byte g, byte b, byte a)
    {
        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        private Color _color = Color.white;

        public Color color { get => Live(_color); set => _color = Live(value); }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool preserveAspect { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, UpperCase = 16 }
    public enum TextAlignmentOptions { Left, Center }

    public sealed class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        private string _text;

        public string text { get => Live(_text); set => _text = Live(value); }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMax { get; set; }
        public float fontSizeMin { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
        public Vector4 margin { get; set; }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
