// The device's stand-in: typed lines become the finger, the keys, the focus and the screen.
//   wait S          run S seconds of frames
//   press NAME[#K]  tap the K-th (default first) active object of that name, or showing a sprite of that name
//                   (a card's face): a button through the EventSystem, anything else at its screen point
//   tap X Y         tap a screen point (pixels, origin bottom left, 1080x1920)
//   drag X1 Y1 X2 Y2  move a held finger from one point to another
//   back            the Android back key
//   focus 0|1       the application loses or gains focus
//   show            print the active objects with their texts (the screen's stand-in)
//   quit            end
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Device
    {
        /// <summary>Starts the game as Unity does: the first scene, then its first frame.</summary>
        public static void Start()
        {
            Engine.Reset();
            Engine.SceneBuilder = Scenes.Build;
            Engine.LoadScene("loading");
            Engine.Frame();
        }

        /// <summary>Runs one typed line; returns what it prints.</summary>
        public static string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            switch (words[0])
            {
                case "wait":
                    Engine.Run(Number(words, 1));
                    return "";
                case "press":
                    // "press" is five letters; the whole rest of the trimmed line is the name, so
                    // a name holding spaces is kept, which words[1] would cut.
                    return Press(line.Trim().Substring(5).Trim());
                case "tap":
                    Tap(new Vector2(Number(words, 1), Number(words, 2)));
                    return "";
                case "drag":
                    Drag(new Vector2(Number(words, 1), Number(words, 2)), new Vector2(Number(words, 3), Number(words, 4)));
                    return "";
                case "back":
                    Input.KeyDown(KeyCode.Escape);
                    Engine.Frame();
                    return "";
                case "focus":
                    // No argument or anything but "1" means the focus is lost.
                    Engine.SetFocus(words.Length > 1 && words[1] == "1");
                    Engine.Frame();
                    return "";
                case "show":
                    return Show();
                case "quit":
                    Engine.QuitRequested = true;
                    return "";
                default:
                    return "unknown command: " + words[0];
            }
        }

        static float Number(string[] words, int i)
        {
            // A missing or unreadable number raises FormatException, which Program prints as the
            // reply; the invariant culture makes "1.5" parse on any locale.
            if (i >= words.Length) throw new FormatException("missing number");
            return float.Parse(words[i], CultureInfo.InvariantCulture);
        }

        /// <summary>The K-th active object of that name, or showing a sprite of that name.</summary>
        public static GameObject Find(string spec)
        {
            int k = 1;
            int hash = spec.LastIndexOf('#');
            // hash > 0 keeps a leading '#' as part of the name, and a suffix that is not an
            // integer stays in the name too: "card#2" means the second "card", "card#x" means the
            // first "card#x".
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out int parsed))
            {
                k = parsed;
                spec = spec.Substring(0, hash);
            }
            List<GameObject> byName = new List<GameObject>(), bySprite = new List<GameObject>();
            foreach (GameObject go in Engine.AllObjects(true))
            {
                if (!go.activeInHierarchy) continue;
                if (go.name == spec) byName.Add(go);
                Image image = go.GetComponent<Image>();
                if (image != null && image.sprite != null && image.sprite.name == spec) bySprite.Add(go);
            }
            // Sprite matches count only when no active object carries the name itself.
            List<GameObject> found = byName.Count > 0 ? byName : bySprite;
            // A K of 0, below 0 or beyond the matches gives null rather than throwing.
            return k >= 1 && k <= found.Count ? found[k - 1] : null;
        }

        static string Press(string spec)
        {
            GameObject target = Find(spec);
            if (target == null) return "no active object " + spec;
            Camera cam = Camera.main;
            // With no main camera the press lands at (0,0); the target is still passed so a button
            // is reached through the EventSystem.
            Vector2 screen = cam != null ? (Vector2)cam.WorldToScreenPoint(target.transform.position) : Vector2.zero;
            Input.Press(screen, target);
            Input.Release();
            Engine.Frame();
            Engine.Frame();
            return "";
        }

        static void Tap(Vector2 screen)
        {
            Input.Press(screen);
            Input.Release();
            Engine.Frame();
            Engine.Frame();
        }

        static void Drag(Vector2 from, Vector2 to)
        {
            const int steps = 10;
            Input.Press(from);
            // i runs to steps, so the last move is exactly the end point: from (0,0) to (100,0)
            // the finger moves by 10 pixels ten times.
            for (int i = 1; i <= steps; i++) Input.Move(from + (to - from) * ((float)i / steps));
            Input.Release();
            while (Input.HasPending) Engine.Frame();
            Engine.Frame();
        }

        /// <summary>The screen's stand-in: the active objects, indented by depth, with their texts, shown
        /// sprites and buttons; objects faded out (CanvasGroup alpha 0) are marked.</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in Engine.Roots) ShowObject(root, 0, sb);
            return sb.ToString();
        }

        static void ShowObject(GameObject go, int depth, StringBuilder sb)
        {
            // activeSelf, not activeInHierarchy: an inactive object hides its whole subtree, since
            // the walk stops here.
            if (!go.activeSelf) return;
            sb.Append(' ', depth * 2).Append(go.name);
            Text text = go.GetComponent<Text>();
            // Newlines are escaped so each object stays on one printed line.
            if (text != null && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            Image image = go.GetComponent<Image>();
            if (image != null && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) sb.Append(" [").Append(image.sprite.name).Append(']');
            if (go.GetComponent<Button>() != null) sb.Append(" (button)");
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null && group.alpha == 0) sb.Append(" (faded)");
            sb.Append('\n');
            foreach (Transform child in go.transform) ShowObject(child.gameObject, depth + 1, sb);
        }
    }
}
