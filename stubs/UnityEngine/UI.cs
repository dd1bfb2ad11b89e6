// Stand-in for Unity UI (Graphic, Image, Text, Selectable, Button), UnityEvents and the EventSystem.
// A press finds the nearest active ancestor with a Button, as a finger's tap does, honours the CanvasGroups
// that block raycasts or make it not interactable and sets currentSelectedGameObject; the release over that
// same button invokes onClick.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction a in m_listeners.ToArray()) Engine.Call(() => a());
        }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { MiddleCenter }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_fillAmount = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMaxSize { get; set; } = 40;

        /// <summary>An estimate: half the font size a character.</summary>
        public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.5f; } }
    }

    public struct ColorBlock
    {
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : Behaviour
    {
        public ColorBlock colors { get; set; } = new ColorBlock { highlightedColor = Color.white, pressedColor = Color.gray, disabledColor = Color.gray };
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, ICloneHook
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        void ICloneHook.AfterClone() { onClick = new ButtonClickedEvent(); }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.UI;

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        void Awake() { current = this; }

        void OnDestroy()
        {
            if (current == this) current = null;
        }

        Button m_pressedButton;

        /// <summary>Handles the finger as Unity's input module does: going down on a button (the object the host
        /// named, or the topmost UI graphic under it) selects it; lifting over that same button clicks it, so a
        /// finger that drags off and lifts elsewhere clicks nothing.</summary>
        internal static void ProcessPress()
        {
            if (current == null) return;
            if (Input.GetMouseButtonDown(0))
            {
                current.m_pressedButton = FindButton(Input.PressedObject ?? RaycastUI(Input.mousePosition));
                if (current.m_pressedButton != null) current.currentSelectedGameObject = current.m_pressedButton.gameObject;
            }
            if (!Input.GetMouseButtonUp(0) || current.m_pressedButton == null) return;
            Button button = current.m_pressedButton;
            current.m_pressedButton = null;
            if (FindButton(Input.PressedObject ?? RaycastUI(Input.mousePosition)) != button) return;
            current.currentSelectedGameObject = button.gameObject;
            button.onClick.Invoke();
        }

        /// <summary>The nearest active ancestor with an enabled, interactable Button, unless a CanvasGroup on the
        /// way up blocks raycasts or is not interactable.</summary>
        public static Button FindButton(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return null;
            Button found = null;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && (!g.blocksRaycasts || (found != null && !g.interactable))) return null;
                if (found == null)
                {
                    Button b = t.GetComponent<Button>();
                    if (b != null && b.enabled && b.interactable) found = b;
                }
                if (g != null && g.ignoreParentGroups) break;
            }
            return found;
        }

        /// <summary>The last-drawn active graphic whose rectangle holds the screen point.</summary>
        static GameObject RaycastUI(Vector3 screen)
        {
            Camera cam = Camera.main;
            if (cam == null) return null;
            Vector3 world = cam.ScreenToWorldPoint(screen);
            GameObject hit = null;
            int bestOrder = int.MinValue;
            foreach (GameObject go in Engine.AllObjects(true))
            {
                Graphic g = go.GetComponent<Graphic>();
                if (g == null || !g.enabled || !g.raycastTarget) continue;
                RectTransform rt = g.rectTransform;
                Vector3 local = rt.InverseTransformPoint(world);
                if (!rt.rect.Contains(local)) continue;
                int order = SortingOrder(go.transform);
                if (order >= bestOrder)
                {
                    bestOrder = order;
                    hit = go;
                }
            }
            return hit;
        }

        // the sorting order of the nearest overriding canvas; the sorting layer "BackLayer" (the backdrop) is
        // drawn behind every other layer, whatever its order
        static int SortingOrder(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.overrideSorting) return c.sortingLayerName == "BackLayer" ? c.sortingOrder - 1000000 : c.sortingOrder;
            }
            return 0;
        }
    }
}
