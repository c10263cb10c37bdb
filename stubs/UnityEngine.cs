// Stand-in for UnityEngine (the game engine): plain math, objects and components, just enough physics
// (gravity on rigidbodies, raycasts on collider bounds) and rendering data with no rendering. Time.RunFrame is
// the host's call that runs one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Num = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public void Normalize() => this = normalized;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        private const float Deg2Rad = MathF.PI / 180f;
        private readonly Num.Quaternion _q;

        private Quaternion(Num.Quaternion q) { _q = q; }

        public static Quaternion identity => new Quaternion(Num.Quaternion.Identity);

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 z = forward.normalized, x = Vector3.Cross(upwards, z).normalized, y = Vector3.Cross(z, x);
            return new Quaternion(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(x.x, x.y, x.z, 0f, y.x, y.y, y.z, 0f, z.x, z.y, z.z, 0f, 0f, 0f, 0f, 1f)));
        }

        public static Quaternion Euler(float x, float y, float z) => new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(y * Deg2Rad, x * Deg2Rad, z * Deg2Rad));
        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(Num.Quaternion.Inverse(rotation._q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a._q * b._q);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Num.Vector3 r = Num.Vector3.Transform(new Num.Vector3(point.x, point.y, point.z), rotation._q);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        /// <summary>
        /// A fixed 1e-6 tolerance in this stub; Unity scales its tolerance with the magnitude of
        /// the values.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
        public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
        public static int Range(int min, int max) => _random.Next(min, max);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do { v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public static class Time
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static float deltaTime { get; private set; }

        // Runs one frame of dt seconds: rigidbodies move (gravity, drag), then every active MonoBehaviour's Update.
        public static void RunFrame(float dt)
        {
            deltaTime = dt;
            GameObject.All.RemoveAll(g => g == null);

            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                if (body.useGravity) body.velocity += Vector3.down * (9.81f * dt);
                body.velocity *= Math.Max(0f, 1f - body.drag * dt);
                body.transform.position += body.velocity * dt;
            }

            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                // Only Update is called here, and only the object's own active flag is checked;
                // Unity also sends other messages such as Start and checks activity in the
                // hierarchy.
                if (behaviour != null && behaviour.enabled && behaviour.gameObject.activeSelf)
                    behaviour.GetType().GetMethod("Update", AnyInstance)?.Invoke(behaviour, null);
            }
        }

        internal static void CallAwake(Component component) => component.GetType().GetMethod("Awake", AnyInstance)?.Invoke(component, null);
    }

    public class Object
    {
        private bool _destroyed;

        public string name;
        public HideFlags hideFlags;
        internal virtual bool Alive => !_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.Alive, bNull = b is null || !b.Alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // Takes effect at once in this stub; Unity destroys the object at the end of the
            // current frame.
            if (obj is not null) obj._destroyed = true;
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Checks only each object's own active flag, so children of an inactive parent are still
        /// found; Unity skips objects not active in the hierarchy.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g != null && g.activeSelf).SelectMany(g => g.Components).OfType<T>().Where(c => c != null).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            All.Add(this);
        }

        public Transform transform { get; }
        public int layer;
        public bool activeSelf { get; private set; } = true;
        internal override bool Alive => base.Alive && (transform.parent is null || transform.parent.gameObject.Alive);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            ConstructorInfo withPointer = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            T component = Attach((T)(withPointer != null ? withPointer.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(typeof(T))));
            // Awake runs at once even on an inactive object in this stub; Unity holds it until the
            // object first becomes active.
            Time.CallAwake(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault(c => c != null);

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool Alive => base.Alive && gameObject.Alive;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) { }
    }

    // World-space: a parent does not move its children.
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform newParent, bool worldPositionStays) => parent = newParent;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public float mass;
        public float drag;
        public bool isKinematic;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// Scales by localScale.x only; Unity uses the largest absolute scale component.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position, Vector3.one * (2f * radius * transform.localScale.x));
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        /// <summary>
        /// Ignores rotation; Unity's bounds enclose the rotated box.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position, new Vector3(size.x * transform.localScale.x, size.y * transform.localScale.y, size.z * transform.localScale.z));
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 center { get; }
        public Vector3 extents { get; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public Vector3 ClosestPoint(Vector3 p) => new Vector3(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z));
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        // The nearest hit on the bounds of enabled, non-trigger colliders (queries do not hit triggers), skipping those that hold the origin.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                Bounds b = collider.bounds;
                if (!collider.enabled || collider.isTrigger || b.Contains(origin)) continue;

                float enter = 0f, exit = nearest;
                int axis = -1;
                for (int i = 0; i < 3; i++)
                {
                    float o = Axis(origin, i), d = Axis(direction, i), t1 = (Axis(b.min, i) - o) / d, t2 = (Axis(b.max, i) - o) / d;
                    if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = i; }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (axis < 0 || enter > exit) continue;

                float side = -Math.Sign(Axis(direction, axis));
                nearest = enter;
                hitInfo = new RaycastHit { point = origin + direction * enter, normal = new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f), collider = collider };
            }
            return hitInfo.collider is not null;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }

    public struct LayerMask
    {
        /// <summary>
        /// Returns -1 for every name; Unity returns -1 only for layer names that are not defined.
        /// </summary>
        public static int NameToLayer(string layerName) => -1;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes any active camera; Unity returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;

        /// <summary>
        /// Both are empty here; Unity computes normals and bounds from the vertices.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock _properties = new MaterialPropertyBlock();

        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public Material sharedMaterial;

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(_properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _properties.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Clear() => _values.Clear();
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public void SetColor(string name, Color value) => _values[name] = value;
        public Texture GetTexture(string name) => _values.TryGetValue(name, out object value) ? value as Texture : null;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _values.Clear();
            foreach (KeyValuePair<string, object> pair in other._values) _values[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        /// <summary>
        /// Does nothing here; Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0, T1, T2>
    {
        private Action<T0, T1, T2> _calls;

        public void AddListener(Action<T0, T1, T2> call) => _calls += call;
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => _calls?.Invoke(arg0, arg1, arg2);
    }
}
