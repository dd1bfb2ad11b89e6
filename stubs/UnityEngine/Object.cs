// Stand-in for UnityEngine's object model: Object (with Unity's null and bool semantics), GameObject, Component,
// Behaviour, MonoBehaviour, Transform and RectTransform. The frames that drive them are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class Object
    {
        internal bool m_destroyed;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && IsNull(this);
        }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void Destroy(Object obj, float t)
        {
            if (t <= 0) Engine.Destroy(obj);
            else LeanTween.delayedCall(t, () => Engine.Destroy(obj));
        }
        public static void DontDestroyOnLoad(Object target) { Engine.DontDestroyOnLoad(target); }
        public static Object Instantiate(Object original) { return Engine.Instantiate(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroyOnLoad;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_isAsset = Engine.s_buildingAsset;
            // Each new object gets a RectTransform here, so the Transform is always a
            // RectTransform. In Unity a plain new GameObject gets a plain Transform.
            m_transform = new RectTransform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!m_isAsset) Engine.s_roots.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.m_parent;
                return p == null ? !m_isAsset : p.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (!was && activeInHierarchy) Engine.Activated(this);
            else if (was && !activeInHierarchy) Engine.Deactivated(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Asking for Transform or a subclass returns the existing transform without adding a
            // component. In Unity, asking for Transform on an object that already has one adds
            // nothing and returns null.
            if (typeof(Transform).IsAssignableFrom(type)) return m_transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb && !m_isAsset) Engine.Register(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed) return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed) list.Add(t);
            }
            return list.ToArray();
        }

        /// <summary>
        /// This search also reaches inactive objects, because activeSelf and activeInHierarchy are
        /// never checked. Unity's GetComponentInChildren() only returns components on active
        /// GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T t = GetComponent<T>();
            if (t != null) return t;
            foreach (Transform child in m_transform.m_children)
            {
                t = child.m_gameObject.GetComponentInChildren<T>();
                if (t != null) return t;
            }
            return default(T);
        }

        /// <summary>An active object of that name, or a path from a root ("a/b").</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Split(new[] { '/' }, 2);
                foreach (GameObject root in Engine.s_roots.ToArray())
                {
                    if (root.name != parts[0] || !root.activeInHierarchy) continue;
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.AllObjects(true))
            {
                if (go.name == name) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.AllObjects(true))
            {
                if (go.tag == tag) list.Add(go);
            }
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.m_transform; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain stored flag, so changing it runs no OnEnable or OnDisable. In Unity,
        /// toggling enabled on a MonoBehaviour calls them.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal MonoBehaviour m_owner;
        internal bool m_done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Vector3 m_localEuler;
        Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 localEulerAngles { get { return Normalize(m_localEuler); } set { m_localEuler = value; } }
        public Quaternion rotation { get { Vector3 e = eulerAngles; return Quaternion.Euler(e.x, e.y, e.z); } set { eulerAngles = value.m_euler; } }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return m_children.Count; } }

        /// <summary>
        /// Only the z angles add up through the parents. Parent x and y rotations never reach
        /// children here, unlike Unity's full 3D transform hierarchy.
        /// </summary>
        internal float WorldAngleZ { get { return m_localEuler.z + (m_parent == null ? 0 : m_parent.WorldAngleZ); } }

        public Vector3 eulerAngles
        {
            get { return Normalize(new Vector3(m_localEuler.x, m_localEuler.y, WorldAngleZ)); }
            set { m_localEuler = new Vector3(value.x, value.y, value.z - (m_parent == null ? 0 : m_parent.WorldAngleZ)); }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        static Vector3 Normalize(Vector3 e)
        {
            return new Vector3(Wrap(e.x), Wrap(e.y), Wrap(e.z));
        }

        static float Wrap(float a)
        {
            a %= 360f;
            if (a < 0) a += 360f;
            if (a >= 359.9999f && a < 360f) a = 0;
            return a;
        }

        public Vector3 TransformVector(Vector3 v)
        {
            return Quaternion.Euler(0, 0, WorldAngleZ) * Vector3.Scale(lossyScale, v);
        }

        public Vector3 TransformPoint(Vector3 p) { return position + TransformVector(p); }

        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 d = Quaternion.Euler(0, 0, -WorldAngleZ) * (w - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 worldPos = position;
            float worldZ = WorldAngleZ;
            Vector3 worldScale = lossyScale;
            GameObject go = m_gameObject;
            bool wasActive = go.activeInHierarchy;

            if (m_parent != null) m_parent.m_children.Remove(this);
            else Engine.s_roots.Remove(go);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else if (!go.m_isAsset) Engine.s_roots.Add(go);

            if (p != null && p.m_gameObject.m_isAsset != go.m_isAsset) Engine.SetAsset(go, p.m_gameObject.m_isAsset);

            if (worldPositionStays)
            {
                m_localPosition = p == null ? worldPos : p.InverseTransformPoint(worldPos);
                m_localEuler.z = worldZ - (p == null ? 0 : p.WorldAngleZ);
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(ps.x == 0 ? 0 : worldScale.x / ps.x, ps.y == 0 ? 0 : worldScale.y / ps.y, ps.z == 0 ? 0 : worldScale.z / ps.z);
            }

            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive) Engine.Activated(go);
            else if (wasActive && !isActive) Engine.Deactivated(go);
        }

        List<Transform> Siblings()
        {
            if (m_parent != null) return m_parent.m_children;
            return null;
        }

        public int GetSiblingIndex()
        {
            List<Transform> s = Siblings();
            if (s != null) return s.IndexOf(this);
            return Engine.s_roots.IndexOf(m_gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings();
            if (s != null)
            {
                s.Remove(this);
                s.Insert(Mathf.Clamp(index, 0, s.Count), this);
            }
            else if (Engine.s_roots.Remove(m_gameObject))
            {
                Engine.s_roots.Insert(Mathf.Clamp(index, 0, Engine.s_roots.Count), m_gameObject);
            }
        }

        public Transform GetChild(int index) { return m_children[index]; }

        /// <summary>A child by name, or a path of names ("a/b"); inactive children are found too.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children)
                {
                    if (c.m_gameObject.name == part && !c.m_destroyed)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void DetachChildren()
        {
            foreach (Transform c in m_children.ToArray()) c.SetParent(null, true);
        }

        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Anchors are not modelled, so the size of rect is always sizeDelta. In Unity those two
        /// match only when the anchors meet at one point.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
    }
}
