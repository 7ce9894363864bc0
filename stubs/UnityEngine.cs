// A plain stand-in for the Unity engine (UnityEngine), so that the game's scripts run outside it.
// Only the members the scripts call, and the few the host program needs to do the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object reads as false, as in the engine.
        public static implicit operator bool(Object _object)
        {
            return !ReferenceEquals(_object, null) && !_object.destroyed;
        }

        /// <summary>
        /// Marks the object destroyed at once and leaves it in the scene list, so GameObject.Find
        /// can still return it; Unity waits until the end of the frame and then removes the object
        /// along with a GameObject's components and children.
        /// </summary>
        public static void Destroy(Object _object)
        {
            _object.destroyed = true;
        }

        // Copies the object with its components under the parent, as the engine's Instantiate does.
        public static GameObject Instantiate(GameObject _original, Transform _parent)
        {
            // Unlike Unity, children are not copied, and each component is a shallow field copy,
            // so references it holds to the original's components still point at the original
            // rather than at the clone.
            GameObject copy = new GameObject(_original.name + "(Clone)") { tag = _original.tag, layer = _original.layer };
            copy.transform.position = _original.transform.position;
            copy.transform.localScale = _original.transform.localScale;
            copy.transform.parent = _parent;
            foreach (Component component in _original.components)
            {
                if (!(component is Transform))
                {
                    copy.components.Add(component.CopyTo(copy));
                }
            }
            copy.SetActive(_original.activeSelf);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject(string _name)
        {
            name = _name;
            AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public void SetActive(bool _value)
        {
            // Only the flag changes; Unity would also call OnEnable or OnDisable on the object's
            // scripts, which this stub never does.
            activeSelf = _value;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        // Adding a RectTransform replaces the Transform, as in the engine: add it before parenting.
        public T AddComponent<T>() where T : Component, new()
        {
            // Unity calls Awake on a newly added script right away; this stub runs nothing.
            T component = new T();
            component.gameObject = this;
            if (component is Transform newTransform)
            {
                components.Remove(transform);
                transform = newTransform;
            }
            components.Add(component);
            return component;
        }

        public static GameObject Find(string _name)
        {
            return PlayerLoop.objects.Find(_obj => _obj.activeInHierarchy && _obj.name == _name);
        }

        public static GameObject FindGameObjectWithTag(string _tag)
        {
            return PlayerLoop.objects.Find(_obj => _obj.activeInHierarchy && _obj.tag == _tag);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component CopyTo(GameObject _owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = _owner;
            return copy;
        }
    }

    // Positions are world positions: a parent does not move its children.
    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform GetChild(int _index)
        {
            return children[_index];
        }
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            return PlayerLoop.StartCoroutine(_routine);
        }

        public void StopCoroutine(Coroutine _routine)
        {
            _routine.stopped = true;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal bool stopped;
        internal int lastFrame;
        internal double resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    // An orthographic camera looking at the screen's centre from its own position.
    public class Camera : Component
    {
        const float orthographicSize = 5f;
        float UnitsPerPixel => orthographicSize * 2f / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 _screen)
        {
            return transform.position + new Vector3((_screen.x - Screen.width / 2f) * UnitsPerPixel, (_screen.y - Screen.height / 2f) * UnitsPerPixel, _screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 _world)
        {
            Vector3 offset = _world - transform.position;
            return new Vector3(offset.x / UnitsPerPixel + Screen.width / 2f, offset.y / UnitsPerPixel + Screen.height / 2f, offset.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the real window size; Camera's conversions
        /// use these values.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        // Set by the host where the player points.
        public static Vector3 mousePosition { get; set; }
    }

    public static class Time
    {
        // The player loop's simulated clock, so a run is fast and repeatable.
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object _message)
        {
            Console.Error.WriteLine(_message);
        }

        public static void LogError(object _message)
        {
            Console.Error.WriteLine("Error: " + _message);
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0 at load, so runs repeat, where Unity picks a different seed each start;
        /// since NextDouble stays below 1, value and the float Range never reach their upper bound,
        /// which Unity's inclusive versions can.
        /// </summary>
        static System.Random generator = new System.Random(0);

        public static float value => (float)generator.NextDouble();

        public static void InitState(int _seed)
        {
            generator = new System.Random(_seed);
        }

        public static float Range(float _min, float _max)
        {
            return _min + value * (_max - _min);
        }

        public static int Range(int _min, int _max)
        {
            return generator.Next(_min, _max);
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float _value)
        {
            return (int)Math.Round(_value);
        }

        public static int Clamp(int _value, int _min, int _max)
        {
            return Math.Clamp(_value, _min, _max);
        }

        public static float Clamp01(float _value)
        {
            return Math.Clamp(_value, 0f, 1f);
        }

        public static float Max(float _a, float _b)
        {
            return Math.Max(_a, _b);
        }

        public static float Sqrt(float _value)
        {
            return (float)Math.Sqrt(_value);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;
        public static Vector2 one => new Vector2(1f, 1f);

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static Vector2 operator *(Vector2 _vector, float _scale) => new Vector2(_vector.x * _scale, _vector.y * _scale);
        public static implicit operator Vector3(Vector2 _vector) => new Vector3(_vector.x, _vector.y, 0f);
        public static implicit operator Vector2(Vector3 _vector) => new Vector2(_vector.x, _vector.y);

        public static float Distance(Vector2 _a, Vector2 _b)
        {
            return Mathf.Sqrt((_a.x - _b.x) * (_a.x - _b.x) + (_a.y - _b.y) * (_a.y - _b.y));
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public Vector3(float _x, float _y, float _z = 0f)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
        public static Vector3 operator *(Vector3 _vector, float _scale) => new Vector3(_vector.x * _scale, _vector.y * _scale, _vector.z * _scale);
        /// <summary>
        /// Exact comparison, while Unity's Vector3 == treats vectors closer than about 1e-5 as
        /// equal.
        /// </summary>
        public static bool operator ==(Vector3 _a, Vector3 _b) => _a.x == _b.x && _a.y == _b.y && _a.z == _b.z;
        public static bool operator !=(Vector3 _a, Vector3 _b) => !(_a == _b);
        public override bool Equals(object _other) => _other is Vector3 other && this == other;
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public static float Distance(Vector3 _a, Vector3 _b)
        {
            Vector3 offset = _a - _b;
            return Mathf.Sqrt(offset.x * offset.x + offset.y * offset.y + offset.z * offset.z);
        }

        public static Vector3 Lerp(Vector3 _from, Vector3 _to, float _t)
        {
            return _from + (_to - _from) * Mathf.Clamp01(_t);
        }
    }

    public struct Vector2Int
    {
        public int x;
        public int y;
        public static Vector2Int zero => new Vector2Int();
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public static Color operator +(Color _x, Color _y) => new Color(_x.r + _y.r, _x.g + _y.g, _x.b + _y.b, _x.a + _y.a);
        public static Color operator -(Color _x, Color _y) => new Color(_x.r - _y.r, _x.g - _y.g, _x.b - _y.b, _x.a - _y.a);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float _x, float _y, float _width, float _height)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
        }
    }

    // The editor's renderer: nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 _center, float _radius)
        {
        }
    }

    public static class Application
    {
        static string dataPath;

        // A per-user folder that exists; tests may point it elsewhere.
        public static string persistentDataPath
        {
            get
            {
                dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object _obj)
        {
            // System.Text.Json with IncludeFields writes public fields and public properties and
            // skips private [SerializeField] fields, whereas Unity's JsonUtility writes public and
            // [SerializeField] fields but no properties.
            return JsonSerializer.Serialize(_obj, _obj.GetType(), options);
        }

        public static T FromJson<T>(string _json)
        {
            return JsonSerializer.Deserialize<T>(_json, options);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string _tooltip)
        {
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string _header)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }
}
