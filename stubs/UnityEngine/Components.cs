// Stand-in for UnityEngine's built-in components that the game uses: Camera, Canvas, CanvasGroup, Renderer,
// ParticleSystem, AudioSource, Animator (plays a trigger's clip as its view describes it and sends the clip's
// animation events to the object's scripts), and the Input that the host feeds each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        /// <summary>
        /// The attitude is always the identity rotation in this stub, whereas Unity reports the
        /// device's orientation while the gyroscope is enabled.
        /// </summary>
        public Quaternion attitude { get { return Quaternion.identity; } }
    }

    /// <summary>The device's touch and keys; the host sets them for the coming frame.</summary>
    public static class Input
    {
        static readonly Gyroscope s_gyro = new Gyroscope();
        static bool s_held, s_down, s_up;
        static readonly List<KeyCode> s_keysDown = new List<KeyCode>();
        static readonly Queue<Action> s_pending = new Queue<Action>();

        public static Vector3 mousePosition { get; private set; }
        public static Gyroscope gyro { get { return s_gyro; } }

        /// <summary>
        /// Only button 0, the single touch the host feeds, can ever be down in this stub; Unity
        /// also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_up; }
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }

        /// <summary>The object that a held finger touches, when the host tapped it by name (until it lifts).</summary>
        internal static GameObject PressedObject { get; private set; }

        /// <summary>Queues one frame's input change; each queued change is applied at the start of its own frame.</summary>
        public static void Queue(Action change) { s_pending.Enqueue(change); }

        public static void Press(Vector2 screen, GameObject target = null)
        {
            Queue(() =>
            {
                mousePosition = screen;
                s_held = true;
                s_down = true;
                PressedObject = target;
            });
        }

        public static void Move(Vector2 screen) { Queue(() => mousePosition = screen); }

        public static void Release() { Queue(() => { s_held = false; s_up = true; }); }

        public static void KeyDown(KeyCode key) { Queue(() => s_keysDown.Add(key)); }

        public static bool HasPending { get { return s_pending.Count > 0; } }

        internal static void BeginFrame()
        {
            if (s_pending.Count > 0) s_pending.Dequeue()();
        }

        internal static void EndFrame()
        {
            if (s_up) PressedObject = null;
            s_down = false;
            s_up = false;
            s_keysDown.Clear();
        }

        internal static void Reset()
        {
            s_pending.Clear();
            s_held = s_down = s_up = false;
            s_keysDown.Clear();
            mousePosition = Vector3.zero;
            PressedObject = null;
        }
    }

    public static class LayerMask
    {
        static readonly List<string> s_layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "CardsLayer" };

        public static int NameToLayer(string layerName)
        {
            // An unknown name is appended to the list and given the next index, so this stub never
            // returns -1 as Unity does for an undefined layer.
            int i = s_layers.IndexOf(layerName);
            if (i < 0)
            {
                s_layers.Add(layerName);
                i = s_layers.Count - 1;
            }
            return i;
        }
    }

    /// <summary>An orthographic camera over the 1080x1920 screen: one world unit per pixel at the default size.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 960;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllObjects(true))
                {
                    if (go.tag != "MainCamera") continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        float UnitsPerPixel { get { return 2 * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            // The camera's rotation is not applied, and the z passed in comes back unchanged,
            // whereas Unity places the point that many world units in front of the camera.
            return new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel + c.x, (p.y - Screen.height / 2f) * UnitsPerPixel + c.y, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
        }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public class CanvasGroup : Behaviour
    {
        float m_alpha = 1;
        public float alpha { get { return m_alpha; } set { m_alpha = Mathf.Clamp01(value); } }
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 1;
        public float velocityScale { get; set; }
    }

    /// <summary>Particles are drawing only: the system keeps its play state and settings.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public float remainingLifetime { get; set; }
        }

        Particle[] m_particles = new Particle[0];

        public bool isPlaying { get; private set; }
        public float gravityModifier { get; set; }
        public int particleCount { get { return m_particles.Length; } }

        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { m_particles = new Particle[0]; }
        /// <summary>
        /// Simulate does nothing and Play emits no particles, so particleCount stays 0 until
        /// SetParticles fills the array, unlike Unity's emitting system.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_particles.Length);
            Array.Copy(m_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles = new Particle[size];
            Array.Copy(particles, m_particles, size);
        }
    }

    /// <summary>Sound is the device's part: a source keeps what it plays and at what volume.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying never turns false by itself when a non-looping clip would end, unlike Unity;
        /// only Stop clears it, and PlayOneShot plays and records nothing.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float length { get; internal set; }
    }

    /// <summary>One clip of a view's Animator: its length and its animation events.</summary>
    public class AnimationClipInfo
    {
        public string name;
        public float length;
        public readonly List<(float time, string method, string arg)> events = new List<(float, string, string)>();
    }

    /// <summary>Plays the clip that the view gives a trigger: after each event's time (scaled by speed) the
    /// event's method is sent to the object's scripts, as Unity's animation events are.</summary>
    public class Animator : Behaviour, ICloneHook
    {
        internal static readonly List<Animator> s_animators = new List<Animator>();

        internal Dictionary<string, AnimationClipInfo> m_clips = new Dictionary<string, AnimationClipInfo>();
        AnimationClipInfo m_current;
        float m_time;
        int m_nextEvent;
        float m_endedAt = -1; // Time.time when the clip ended: its state stays and its time runs on, as in Unity

        public float speed { get; set; } = 1;

        /// <summary>
        /// This is .NET's ordinal string hash, not Unity's, so its values differ from Unity's and
        /// can change between runs; compare them only with other hashes from this method.
        /// </summary>
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(StringComparison.Ordinal); }

        /// <summary>The last trigger that started a clip (for tests and the host's show).</summary>
        public string CurrentClip { get { return m_current?.name; } }

        public void SetTrigger(string name)
        {
            if (!gameObject.activeInHierarchy) return;
            // There is no state machine: the trigger's clip starts at once, and a trigger without
            // a clip is dropped instead of staying set as in Unity.
            if (m_clips.TryGetValue(name, out AnimationClipInfo clip)) Start(clip, 0);
        }

        /// <summary>
        /// The layer is ignored, unlike Unity; every clip whose name hash matches is started in
        /// turn.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            foreach (AnimationClipInfo clip in m_clips.Values)
            {
                if (StringToHash(clip.name) == stateNameHash) Start(clip, normalizedTime * clip.length);
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (m_current == null) return new AnimatorStateInfo();
            float time = m_endedAt < 0 ? m_time : m_time + (Time.time - m_endedAt) * speed;
            return new AnimatorStateInfo
            {
                shortNameHash = StringToHash(m_current.name),
                length = m_current.length,
                normalizedTime = m_current.length > 0 ? time / m_current.length : 1
            };
        }

        void Start(AnimationClipInfo clip, float time)
        {
            m_current = clip;
            m_time = time;
            m_endedAt = -1;
            m_nextEvent = 0;
            while (m_nextEvent < clip.events.Count && clip.events[m_nextEvent].time < time) m_nextEvent++;
            if (!s_animators.Contains(this)) s_animators.Add(this);
        }

        internal void ResetState()
        {
            m_current = null;
            s_animators.Remove(this);
        }

        void IFrame(float dt)
        {
            if (m_current == null || !enabled || !gameObject.activeInHierarchy) return;
            AnimationClipInfo clip = m_current;
            m_time += dt * speed;
            while (m_current == clip && m_nextEvent < clip.events.Count && clip.events[m_nextEvent].time <= m_time)
            {
                (float time, string method, string arg) ev = clip.events[m_nextEvent++];
                foreach (Component c in gameObject.m_components.ToArray())
                {
                    if (c is MonoBehaviour && !c.m_destroyed) Engine.Send(c, ev.method, ev.arg);
                }
            }
            if (m_current == clip && m_time >= clip.length && m_nextEvent >= clip.events.Count)
            {
                s_animators.Remove(this);
                m_endedAt = Time.time;
            }
        }

        internal static void UpdateAll(float dt)
        {
            foreach (Animator a in s_animators.ToArray())
            {
                if (a.m_destroyed) s_animators.Remove(a);
                else a.IFrame(dt);
            }
        }

        void ICloneHook.AfterClone()
        {
            m_current = null;
        }
    }
}
