// A plain stand-in for the Unity engine, not the engine: only the members this project calls and
// the lifecycle it relies on (Awake, OnEnable, Start, Update, coroutines, LateUpdate, OnDisable,
// OnDestroy). No rendering, physics or anything else.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            return (!aLive && !bLive) || ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// The object is cast to GameObject and destroyed at once, so destroying a component throws
        /// here, unlike Unity, which removes just that component and defers the destruction to the
        /// end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).DestroyTree();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            go.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t && c) return t;
            return null;
        }

        /// <summary>Copies a GameObject with its children and components; fields pointing inside the
        /// copied tree point at the copies.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be copied here, unlike Unity, which also accepts a component
            // and returns its copy.
            GameObject copy = ((GameObject)original).CopyTree(null, map);
            foreach (Object o in map.Values)
                for (Type t = o.GetType(); t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(o) is Object target && map.TryGetValue(target, out Object mapped))
                            f.SetValue(o, mapped);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeInHierarchy) copy.SetHierarchyActive(true);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>()
        {
            return Find<T>(gameObject);
        }

        static T Find<T>(GameObject go)
        {
            T found = go.GetComponent<T>();
            if (found != null) return found;
            // Inactive children are searched too, unlike Unity's GetComponentInChildren, which
            // skips inactive objects by default.
            foreach (Transform child in go.transform.children)
                if ((found = Find<T>(child.gameObject)) != null) return found;
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal virtual Component Copy() { return (Component)MemberwiseClone(); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform mParent;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        /// <summary>
        /// position and localPosition are separate fields here, unlike Unity, where the world
        /// position follows the parent's transform.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;

        internal void SetParentSilently(Transform value)
        {
            mParent = value;
            if (value != null) value.children.Add(this);
        }

        public Transform parent
        {
            get { return mParent; }
            set
            {
                bool wasActive = gameObject.activeInHierarchy;
                if (mParent != null) mParent.children.Remove(this);
                mParent = value;
                if (value != null) value.children.Add(this);
                if (wasActive != gameObject.activeInHierarchy) gameObject.SetHierarchyActive(!wasActive);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
            all.Add(this);
        }

        internal bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy) SetHierarchyActive(!wasActive);
        }

        /// <summary>Awake (once) and OnEnable, or OnDisable, for this object and its active children.</summary>
        internal void SetHierarchyActive(bool active)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && mb) { if (active) mb.Enable(); else mb.Disable(); }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.SetHierarchyActive(active);
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (activeInHierarchy && c is MonoBehaviour mb) mb.Enable();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && c) return t;
            return default(T);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeInHierarchy) SetHierarchyActive(false);
            DestroyChildren(this);
            if (transform.parent != null) transform.parent.children.Remove(transform);
        }

        static void DestroyChildren(GameObject go)
        {
            foreach (Component c in go.components)
                if (c is MonoBehaviour mb && mb.awoken) mb.Call("OnDestroy");
            foreach (Transform child in go.transform.children.ToArray()) DestroyChildren(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            all.Remove(go);
        }

        internal GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(name);
            copy.activeSelf = activeSelf;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParentSilently(parent);
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Component c in components)
            {
                if (c is Transform) continue;
                Component cc = c.Copy();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform.children) child.gameObject.CopyTree(copy.transform, map);
            return copy;
        }
    }
}
