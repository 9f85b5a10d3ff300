// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, coroutines and the attributes put on members. Messages (Awake, Start, Update, OnGUI)
// are found by reflection and called by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _Destroyed;
        private string _Name;
        public virtual string name { get => _Name; set => _Name = value; }

        public override string ToString() => name;
        public override bool Equals(object o) => o is Object u ? this == u : o == null && _Destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a._Destroyed, bn = (object)b == null || b._Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static Object Instantiate(Object original) => EngineHost.Clone(original);
        public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var o = EngineHost.Clone(original);
            var t = o is GameObject g ? g.transform : ((Component)o).transform;
            t.position = position; t.rotation = rotation;
            return o;
        }
        public static void Destroy(Object obj) => EngineHost.DestroyLater(obj);
        public static void DestroyObject(Object obj) => EngineHost.DestroyLater(obj);
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = EngineHost.FindAll(type).ToList();
            var arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.FindAll(typeof(T)).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        internal bool _Asset;
        private bool _ActiveSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            _Components.Add(new Transform { _GameObject = this });
            if (register) EngineHost.Register(this);
        }

        public Transform transform => (Transform)_Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when a tag that is not
        /// defined in its tag list is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => _ActiveSelf;
        public bool activeInHierarchy => _ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_ActiveSelf == value) return;
            _ActiveSelf = value;
            // Only activation reaches EngineHost; setting false just clears the flag, whereas
            // Unity sends OnDisable to the enabled scripts of the object and of its active
            // children.
            if (value) EngineHost.AwakeTree(this);
        }
        public void SetActiveRecursively(bool state)
        {
            foreach (var t in transform.SelfAndDescendants()) t.gameObject._ActiveSelf = state;
            if (state) EngineHost.AwakeTree(this);
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    var old = transform; var rt = new RectTransform { _GameObject = this };
                    rt._CopyFrom(old); _Components[0] = rt;
                }
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._GameObject = this;
            if (c is UI.Graphic || c is UI.Selectable) AddComponent(typeof(RectTransform));
            _Components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.Added(mb);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => _Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._Destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => _Components.Where(c => type.IsInstanceOfType(c) && !c._Destroyed).ToArray();
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();

        /// <summary>Active objects of the scene by name, or by "A/B" path.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in EngineHost.Objects.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transform;
                    for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineHost.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject _GameObject;
        public GameObject gameObject => _GameObject;
        public Transform transform => _GameObject.transform;
        public override string name { get => _GameObject?.name ?? base.name; set { if (_GameObject != null) _GameObject.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>Called on a clone made by Instantiate: give it its own copy of mutable state.</summary>
        internal virtual void _AfterClone() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag in this stub: changing it calls no OnEnable or OnDisable, which Unity sends
        /// when a behaviour on an active object is enabled or disabled.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _Awoken, _Started;
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        private Transform _Parent;
        internal readonly List<Transform> _Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        private Vector3 _Euler;

        internal void _CopyFrom(Transform o)
        {
            localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale; _Euler = o._Euler;
            _Parent = o._Parent; _Children.AddRange(o._Children);
            foreach (var c in _Children) c._Parent = this;
            if (_Parent != null) _Parent._Children[_Parent._Children.IndexOf(o)] = this;
        }

        public Transform parent { get => _Parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            _Parent?._Children.Remove(this);
            _Parent = p;
            p?._Children.Add(this);
            // Only world position and rotation are restored; localScale is left as it was, whereas
            // Unity also adjusts it so that the world scale stays the same.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
        internal Transform root { get { var t = this; while (t._Parent != null) t = t._Parent; return t; } }
        public int childCount => _Children.Count;
        public Transform GetChild(int index) => _Children[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) { t = t._Children.FirstOrDefault(c => c.name == part); if (t == null) break; }
            return t;
        }
        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in _Children.ToList()) foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        public Vector3 lossyScale => _Parent == null ? localScale : Vector3.Scale(_Parent.lossyScale, localScale);
        /// <summary>World position: the parent's rotation, scale and position applied to localPosition.</summary>
        public Vector3 position
        {
            get => _Parent == null ? localPosition : _Parent.position + _Parent.rotation * Vector3.Scale(_Parent.lossyScale, localPosition);
            set
            {
                if (_Parent == null) { localPosition = value; return; }
                var s = _Parent.lossyScale;
                var v = Quaternion.Inverse(_Parent.rotation) * (value - _Parent.position);
                localPosition = new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
            }
        }
        public Quaternion rotation
        {
            get => _Parent == null ? localRotation : _Parent.rotation * localRotation;
            set => localRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value;
        }
        /// <summary>Kept as set (setting it sets rotation); not derived back from a rotation set otherwise.</summary>
        public Vector3 eulerAngles { get => _Euler; set { _Euler = value; rotation = Quaternion.Euler(value); } }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Read and written as localPosition's x and y, ignoring anchors and pivot, which Unity
        /// uses to measure anchoredPosition from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; }
    }

    #region Coroutines and yield instructions
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> _Stack = new Stack<IEnumerator>();
        internal MonoBehaviour _Owner;
        internal Func<bool> _Wait;
        internal bool _Done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _Seconds;
        public WaitForSeconds(float seconds) { _Seconds = seconds; }
    }
    #endregion

    #region Attributes
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    #endregion
}
