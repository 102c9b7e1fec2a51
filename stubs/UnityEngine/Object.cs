/*
 * Plain stand-in for the engine's object model, not the engine itself. Objects live in one scene
 * of root game objects with a hierarchy; a destroyed object compares equal to null and is false as
 * a bool. Behaviours get their magic methods (Awake, OnEnable, Start, Update, LateUpdate,
 * OnDisable, OnApplicationQuit) called by name, private ones too, from PlayerLoop, which the host
 * drives frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int s_nextId;
        internal static readonly List<Object> s_live = new List<Object>();
        private int _id = ++s_nextId;
        internal bool _destroyed;
        private string _name = "";

        public Object() { s_live.Add(this); }

        public virtual string name { get => _name; set => _name = value ?? ""; }

        public int GetInstanceID() => _id;

        public override string ToString() => $"{name} ({GetType().Name})";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once, so the object equals null as soon as this returns,
            // and behaviours get OnDisable but never OnDestroy; Unity delays the destruction until
            // after the current Update loop and then sends OnDestroy.
            if (IsNull(obj)) return;
            // Here a Transform takes its whole game object down with it, whereas Unity refuses to
            // destroy a Transform component and logs an error.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) t.gameObject.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            obj.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            _destroyed = true;
            s_live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)CloneObject(original, null);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        private static Object CloneObject(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.CloneTree(go, parent);
            if (original is Component c)
            {
                GameObject copy = GameObject.CloneTree(c.gameObject, parent);
                return copy.GetComponents<Component>()[c.gameObject.Components.IndexOf(c)];
            }
            Object clone = original.CloneAsset();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>Copies an asset (a material, a profile); a copy is a new object.</summary>
        internal virtual Object CloneAsset()
        {
            Object clone = (Object)MemberwiseClone();
            clone._destroyed = false;
            clone._id = ++s_nextId;
            s_live.Add(clone);
            return clone;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            // The sort mode is ignored: results come root by root, each root followed by its
            // descendants depth first, even when InstanceID order is asked for, which Unity
            // honours.
            var found = new List<T>();
            foreach (GameObject go in GameObject.SceneObjects())
            {
                if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (go is T asT) found.Add(asT);
                foreach (Component c in go.Components)
                    if (c is T ct) found.Add(ct);
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Components.Add(new Transform { gameObject = this });
            s_roots.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)Components[0];
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject root in s_roots.ToArray())
                foreach (Transform t in root.transform.SelfAndDescendants())
                    yield return t.gameObject;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            if (before != activeInHierarchy) ActiveInHierarchyChanged();
        }

        /// <summary>Wakes or enables the behaviours of this subtree that are now active, or disables them.</summary>
        internal void ActiveInHierarchyChanged()
        {
            bool active = activeInHierarchy;
            foreach (MonoBehaviour mb in Components.OfType<MonoBehaviour>().ToArray())
                mb.ActiveChanged(active);
            foreach (Transform child in transform)
                if (child.gameObject._activeSelf) child.gameObject.ActiveInHierarchyChanged();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.ActiveChanged(true);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb && activeInHierarchy) mb.ActiveChanged(false);
            Components.Remove(c);
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.Components.OfType<T>())
                .ToArray();

        /// <summary>
        /// Takes a path from a root ("a/b/c") or a name anywhere; sees active objects only.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            if (path.Contains('/'))
            {
                int slash = path.IndexOf('/');
                foreach (GameObject root in s_roots.ToArray())
                {
                    if (root.name != path.Substring(0, slash)) continue;
                    Transform found = root.transform.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return SceneObjects().FirstOrDefault(go => go.name == path && go.activeInHierarchy);
        }

        internal void DestroyTree()
        {
            foreach (GameObject go in transform.SelfAndDescendants().Select(t => t.gameObject).Where(go => go.activeInHierarchy).ToArray())
                foreach (MonoBehaviour mb in go.Components.OfType<MonoBehaviour>().ToArray())
                    mb.ActiveChanged(false);
            foreach (Transform t in transform.SelfAndDescendants().ToArray())
            {
                foreach (Component c in t.gameObject.Components)
                    c.MarkDestroyed();
                t.gameObject.MarkDestroyed();
            }
            transform.Detach();
        }

        /// <summary>Copies a game object with its children and components ("Name(Clone)").</summary>
        internal static GameObject CloneTree(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyNode(original, map);
            copy.name = original.name + "(Clone)";
            // Only fields that hold an object directly are remapped to the copies; a reference
            // inside an array or list still points at the original, whereas Unity also remaps
            // references held in serialized arrays and lists.
            foreach (Component c in map.Values.OfType<Component>())
                for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object referenced && map.TryGetValue(referenced, out Object remapped))
                            f.SetValue(c, remapped);
            if (parent != null) copy.transform.SetParent(parent, false);
            else s_roots.Add(copy);
            if (copy.activeInHierarchy) copy.ActiveInHierarchyChanged();
            return copy;
        }

        private static GameObject CopyNode(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { _activeSelf = original._activeSelf };
            s_roots.Remove(copy);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.CopyLocal(original.transform);
            foreach (Component c in original.Components.Skip(1))
            {
                Component cc = c.CloneComponent(copy);
                copy.Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform)
            {
                GameObject childCopy = CopyNode(child.gameObject, map);
                childCopy.transform.AttachTo(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual Component CloneComponent(GameObject owner)
        {
            // MemberwiseClone copies every field, private and unserialized ones too, so a copy
            // keeps the original's runtime state; Unity's Instantiate copies serialized fields
            // only and leaves the rest at their initial values.
            var copy = (Component)CloneAsset();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb._awoken && gameObject.activeInHierarchy)
                    mb.SendMagic(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_magic = new Dictionary<(Type, string), MethodInfo>();
        internal bool _awoken;
        internal bool _started;

        internal override Component CloneComponent(GameObject owner)
        {
            var copy = (MonoBehaviour)base.CloneComponent(owner);
            copy._awoken = false;
            copy._started = false;
            return copy;
        }

        internal void ActiveChanged(bool active)
        {
            if (active)
            {
                if (!_awoken)
                {
                    _awoken = true;
                    SendMagic("Awake");
                }
                if (enabled && !_destroyed) SendMagic("OnEnable");
            }
            else if (_awoken && enabled)
            {
                SendMagic("OnDisable");
            }
        }

        internal bool Runs => !_destroyed && _awoken && enabled && gameObject.activeInHierarchy;

        /// <summary>Calls a magic method by name, as the engine does; an exception is logged, not thrown.</summary>
        internal void SendMagic(string method)
        {
            if (!s_magic.TryGetValue((GetType(), method), out MethodInfo m))
            {
                for (Type type = GetType(); m == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_magic[(GetType(), method)] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        private Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, _localPosition);
            set
            {
                if (_parent == null) { _localPosition = value; return; }
                Vector3 local = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                Vector3 s = _parent.lossyScale;
                _localPosition = new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Detach();
            AttachTo(p);
            if (p == null) GameObject.s_roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
            if (wasActive != gameObject.activeInHierarchy) gameObject.ActiveInHierarchyChanged();
        }

        internal void Detach()
        {
            if (_parent != null) _parent._children.Remove(this);
            else GameObject.s_roots.Remove(gameObject);
            _parent = null;
        }

        internal void AttachTo(Transform p)
        {
            _parent = p;
            p?._children.Add(this);
        }

        internal void CopyLocal(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }

        /// <summary>Looks at direct children, or follows a relative path ("a/b").</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in _children.ToArray())
                foreach (Transform t in child.SelfAndDescendants())
                    yield return t;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    /// <summary>
    /// The frame loop that the host drives: Start before a behaviour's first Update, then Update
    /// and LateUpdate every frame; Quit sends OnApplicationQuit to every behaviour.
    /// </summary>
    public static class PlayerLoop
    {
        private static MonoBehaviour[] Behaviours() =>
            GameObject.SceneObjects().SelectMany(go => go.Components.OfType<MonoBehaviour>()).ToArray();

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.Runs || mb._started) continue;
                mb._started = true;
                mb.SendMagic("Start");
            }
            foreach (string step in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour mb in Behaviours())
                    if (mb.Runs && mb._started) mb.SendMagic(step);
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent; Unity goes on to tear down the scene, sending
            // OnDisable and OnDestroy to the behaviours, which this stub never does on quitting.
            foreach (MonoBehaviour mb in Behaviours())
                mb.SendMagic("OnApplicationQuit");
        }
    }
}
