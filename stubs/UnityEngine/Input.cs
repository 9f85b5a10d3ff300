// Stand-in for Unity's input and picking: Input, Touch, KeyCode, Camera, Physics.Raycast, Collider,
// Rigidbody, LayerMask. Screen and world share units (pixels, y from the bottom): a ray starts at
// the screen point and hits the collider whose ScreenRect contains it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Vector2? _PendingClick, _Click;
        internal static readonly Dictionary<int, string> _PendingTyped = new Dictionary<int, string>();
        internal static Dictionary<int, string> _Typed = new Dictionary<int, string>();
        internal static readonly HashSet<KeyCode> _PendingKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _Keys = new HashSet<KeyCode>();
        private static readonly List<Touch> _Touches = new List<Touch>();

        public static bool GetKeyUp(KeyCode key) => _Keys.Contains(key);
        /// <summary>A click holds and releases button 0 within its frame.</summary>
        public static bool GetMouseButton(int button) => button == 0 && _Click != null;
        public static bool GetMouseButtonUp(int button) => button == 0 && _Click != null;
        /// <summary>The click's point (y from the bottom); zero with no click.</summary>
        public static Vector3 mousePosition => _Click is Vector2 p ? new Vector3(p.x, Screen.height - p.y, 0) : Vector3.zero;
        public static int touchCount => _Touches.Count;
        public static Touch[] touches => _Touches.ToArray();

        internal static void _BeginFrame()
        {
            _Click = _PendingClick; _PendingClick = null;
            _Typed = new Dictionary<int, string>(_PendingTyped); _PendingTyped.Clear();
            _Keys = new HashSet<KeyCode>(_PendingKeys); _PendingKeys.Clear();
        }
        internal static void _EndFrame()
        {
            _Click = null; _Typed.Clear(); _Keys.Clear();
            _Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < _Touches.Count; i++) { var t = _Touches[i]; t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; _Touches[i] = t; }
        }
        internal static void _SetTouches(Vector2[] points)
        {
            for (int i = 0; i < _Touches.Count; i++)
            {
                var t = _Touches[i];
                if (i < points.Length)
                {
                    t.deltaPosition = points[i] - t.position;
                    if (t.phase != TouchPhase.Began) t.phase = t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                    t.position = points[i];
                }
                else { t.phase = TouchPhase.Ended; t.deltaPosition = Vector2.zero; }
                _Touches[i] = t;
            }
            for (int i = _Touches.Count; i < points.Length; i++)
                _Touches.Add(new Touch { fingerId = i, position = points[i], phase = TouchPhase.Began });
        }
        internal static void _Reset()
        {
            _PendingClick = _Click = null; _PendingTyped.Clear(); _Typed.Clear(); _PendingKeys.Clear(); _Keys.Clear(); _Touches.Clear();
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Transform transform => collider?.transform;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => EngineHost.FindAll(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
        /// <summary>The ray starts at the screen point (identity mapping between screen and world).</summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0), Vector3.forward);
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        /// <summary>Hits the first enabled collider (object creation order) of an active object whose ScreenRect contains the ray origin, on the default raycast layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            var p = new Vector2(ray.origin.x, ray.origin.y);
            var c = EngineHost.FindAll(typeof(Collider)).Cast<Collider>()
                .FirstOrDefault(k => k.enabled && (DefaultRaycastLayers & (1 << k.gameObject.layer)) != 0 && k.ScreenRect.Contains(p));
            hitInfo = c == null ? default(RaycastHit) : new RaycastHit { collider = c, point = ray.origin };
            return c != null;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>Where the collider shows on screen (pixels, y from the bottom); filled in by the scene builder.</summary>
        public Rect ScreenRect { get; set; }
    }
    public class BoxCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public struct LayerMask
    {
        public static int NameToLayer(string layerName) => layerName != null && EngineHost.Layers.TryGetValue(layerName, out var i) ? i : -1;
    }
}
