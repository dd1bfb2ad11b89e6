// Stand-in for the Unity player's loop: it owns the scene's objects and runs the frames as Unity does
// (Awake inside AddComponent/Instantiate, Start before the first Update, FixedUpdate, Update, coroutines,
// tweens, animators, LateUpdate, then the objects destroyed in the frame). The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Seconds of game time in one frame (before Time.timeScale).</summary>
        public const float FrameStep = 1f / 30f;

        /// <summary>Builds the named scene's root objects; the host sets it.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Where Debug.Log lines go.</summary>
        public static Action<string> LogHandler = Console.WriteLine;

        internal static bool s_buildingAsset;
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static string s_pendingScene;

        public static string ActiveScene { get; private set; }
        public static bool QuitRequested { get; set; }
        public static int FrameCount { get; private set; }

        /// <summary>Forgets every object and timer, as a fresh start of the player.</summary>
        public static void Reset()
        {
            s_roots.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_pendingScene = null;
            ActiveScene = null;
            QuitRequested = false;
            FrameCount = 0;
            Time.Reset();
            Input.Reset();
            LeanTween.Reset();
            Animator.s_animators.Clear();
            Resources.Reset();
            EventSystems.EventSystem.current = null;
        }

        public static void LoadScene(string name) { s_pendingScene = name; }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            FrameCount++;
            if (s_pendingScene != null) DoLoadScene();

            Time.Advance(FrameStep);
            Input.BeginFrame();
            EventSystems.EventSystem.ProcessPress();

            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_started && mb.m_awoken && Alive(mb))
                {
                    mb.m_started = true;
                    Send(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame with the frame's step, whereas Unity runs it
            // zero or more times a frame at its own fixed timestep.
            SendAll("FixedUpdate");
            SendAll("Update");
            StepCoroutines();
            LeanTween.Update(Time.deltaTime);
            Animator.UpdateAll(Time.deltaTime);
            SendAll("LateUpdate");
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        /// <summary>Runs frames for this many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameStep));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Tells every active script that the application gained or lost focus.</summary>
        public static void SetFocus(bool focus)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (Alive(mb)) Send(mb, "OnApplicationFocus", focus);
            }
        }

        static bool Alive(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.enabled && mb.m_gameObject.activeInHierarchy;
        }

        static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started && Alive(mb)) Send(mb, message);
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length <= 1)
                    {
                        m = mi;
                        break;
                    }
                }
                if (m != null) break;
            }
            s_methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a method by name on a component, as Unity's messages and animation events do.</summary>
        internal static bool Send(Component c, string name, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            object[] args = null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1)
            {
                object a = arg;
                if (a is string s && ps[0].ParameterType != typeof(string)) a = Convert.ChangeType(s, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                args = new[] { a };
            }
            Call(() =>
            {
                object r = m.Invoke(c, args);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            });
            return true;
        }

        /// <summary>Runs a callback; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                string[] stack = (e.StackTrace ?? "").Split('\n');
                Debug.LogError("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", stack, 0, Math.Min(4, stack.Length)));
            }
        }

        internal static void Register(MonoBehaviour mb)
        {
            s_behaviours.Add(mb);
            if (mb.m_gameObject.activeInHierarchy) Awake(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            Send(mb, "Awake");
        }

        internal static void Activated(GameObject go)
        {
            if (go.m_isAsset) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed) Awake(mb);
            }
            foreach (Transform t in go.m_transform.m_children.ToArray())
            {
                if (t.m_gameObject.m_activeSelf) Activated(t.m_gameObject);
            }
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (Animator a in go.GetComponentsInTree<Animator>()) a.ResetState();
        }

        static List<T> GetComponentsInTree<T>(this GameObject go) where T : Component
        {
            List<T> list = new List<T>();
            Collect(go, list);
            return list;
        }

        static void Collect<T>(GameObject go, List<T> list) where T : Component
        {
            foreach (Component c in go.m_components)
            {
                if (c is T t) list.Add(t);
            }
            foreach (Transform t in go.m_transform.m_children) Collect(t.m_gameObject, list);
        }

        /// <summary>Moves an object tree into or out of the asset state (a prefab not in the scene).</summary>
        internal static void SetAsset(GameObject go, bool asset)
        {
            go.m_isAsset = asset;
            foreach (Component c in go.m_components)
            {
                if (!asset && c is MonoBehaviour mb && !s_behaviours.Contains(mb)) s_behaviours.Add(mb);
            }
            foreach (Transform t in go.m_transform.m_children) SetAsset(t.m_gameObject, asset);
        }

        /// <summary>Every object in the scene, depth first in hierarchy order.</summary>
        public static IEnumerable<GameObject> AllObjects(bool activeOnly)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject root in s_roots.ToArray()) Walk(root, activeOnly, result);
            return result;
        }

        static void Walk(GameObject go, bool activeOnly, List<GameObject> result)
        {
            if (go.m_destroyed || (activeOnly && !go.m_activeSelf)) return;
            result.Add(go);
            foreach (Transform t in go.m_transform.m_children.ToArray()) Walk(t.m_gameObject, activeOnly, result);
        }

        public static GameObject[] Roots { get { return s_roots.ToArray(); } }

        internal static void Destroy(Object obj)
        {
            if (obj == null || s_destroyQueue.Contains(obj)) return;
            s_destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object[] queue = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                Transform parent = go.m_transform.m_parent;
                if (parent != null) parent.m_children.Remove(go.m_transform);
                else s_roots.Remove(go);
                DestroyTree(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here, whereas Unity refuses it and
                // logs an error.
                if (c is Transform) return;
                c.m_gameObject.m_components.Remove(c);
                DestroyComponent(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform t in go.m_transform.m_children.ToArray()) DestroyTree(t.m_gameObject);
            foreach (Component c in go.m_components.ToArray()) DestroyComponent(c);
            go.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                // OnDisable is not sent before OnDestroy as Unity does, and nothing here sends
                // OnEnable or OnDisable when objects are activated or deactivated.
                if (mb.m_awoken) Send(mb, "OnDestroy");
                s_behaviours.Remove(mb);
                s_coroutines.RemoveAll(co => co.m_owner == mb);
            }
            if (c is Animator a) Animator.s_animators.Remove(a);
            c.m_destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : (target as Component)?.m_gameObject;
            if (go == null) return;
            go.m_transform.root.m_gameObject.m_dontDestroyOnLoad = true;
        }

        static void DoLoadScene()
        {
            string name = s_pendingScene;
            s_pendingScene = null;
            foreach (GameObject root in s_roots.ToArray())
            {
                if (root.m_dontDestroyOnLoad) continue;
                s_roots.Remove(root);
                DestroyTree(root);
            }
            ActiveScene = name;
            SceneBuilder?.Invoke(name);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                // A coroutine whose object is inactive is only paused and resumes once the object
                // is active again, whereas Unity stops the coroutines of a deactivated object.
                if (!co.m_done && co.m_owner.m_gameObject.activeInHierarchy) Step(co);
            }
            s_coroutines.RemoveAll(co => co.m_done);
        }

        static void Step(Coroutine co)
        {
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                object current = top.Current;
                // Only a CustomYieldInstruction holds a coroutine back and only a yielded
                // IEnumerator runs nested; any other yielded value resumes at the next frame's
                // coroutine step.
                if (current is CustomYieldInstruction wait && wait.keepWaiting) return;
                bool more = false;
                Call(() => more = top.MoveNext());
                if (!more)
                {
                    co.m_stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                return;
            }
            co.m_done = true;
        }

        internal static Object Instantiate(Object original)
        {
            GameObject source = original is GameObject g ? g : ((Component)original).m_gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool building = s_buildingAsset;
            s_buildingAsset = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
            }
            finally
            {
                s_buildingAsset = building;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from) ((Component)pair.Value).CopyFields(from, map);
            }
            clone.name = source.name + "(Clone)";
            clone.m_transform.localPosition = source.m_transform.position;
            clone.m_transform.localEulerAngles = source.m_transform.eulerAngles;
            if (!building)
            {
                clone.m_isAsset = false;
                s_roots.Add(clone);
                SetAsset(clone, false);
                Activated(clone);
            }
            return map.TryGetValue(original, out Object result) ? result : clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source.m_transform] = go.m_transform;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                map[c] = go.AddComponent(c.GetType());
            }
            foreach (Transform child in source.m_transform.m_children)
            {
                if (child.m_destroyed) continue;
                GameObject copy = CloneTree(child.m_gameObject, map);
                copy.m_transform.m_parent = go.m_transform;
                go.m_transform.m_children.Add(copy.m_transform);
            }
            return go;
        }
    }

    public static partial class ComponentCopy
    {
        static readonly Assembly s_engineAssembly = typeof(Object).Assembly;

        /// <summary>Copies what Unity would serialize from one component to its clone: all of an engine
        /// component's state, and a script's public and [SerializeField] fields of serializable types;
        /// references into the cloned tree point at the clones.</summary>
        internal static void CopyFields(this Component to, Component from, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != null; t = t.BaseType)
            {
                bool engine = t.Assembly == s_engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // Custom serializable classes and structs fail IsSerializable and keep the
                    // clone's defaults, whereas Unity copies their fields into the clone.
                    if (!engine && !IsSerializable(f.FieldType)) continue;
                    // An engine component's arrays, lists and dictionaries are passed through
                    // Remap unchanged, so the clone shares them with its original instead of
                    // getting its own copy as in Unity.
                    f.SetValue(to, Remap(f.GetValue(from), map, engine));
                }
            }
            if (to is Transform tt && from is Transform ft)
            {
                tt.localPosition = ft.localPosition;
                tt.localEulerAngles = ft.localEulerAngles;
                tt.localScale = ft.localScale;
            }
            if (to is ICloneHook hook) hook.AfterClone();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Assembly == s_engineAssembly) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return false;
        }

        static object Remap(object value, Dictionary<Object, Object> map, bool engine)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is IList list && !engine)
            {
                IList copy = value is Array a ? Array.CreateInstance(a.GetType().GetElementType(), a.Length) : (IList)Activator.CreateInstance(value.GetType());
                for (int i = 0; i < list.Count; i++)
                {
                    object item = Remap(list[i], map, false);
                    if (copy is Array) copy[i] = item;
                    else copy.Add(item);
                }
                return copy;
            }
            return value;
        }
    }

    /// <summary>An engine component that fixes up its state after being cloned.</summary>
    internal interface ICloneHook
    {
        void AfterClone();
    }
}
