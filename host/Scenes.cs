// The scenes' root objects, built in code as Unity would load them: only the objects that the game finds by
// name, with the components that it gets from them, and the scene's board.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Host
{
    public static class Scenes
    {
        /// <summary>
        /// Device.Start sets this as Engine.SceneBuilder, so the name passed to Engine.LoadScene
        /// picks the builder; any other name only logs an error and builds nothing.
        /// </summary>
        public static void Build(string name)
        {
            switch (name)
            {
                case "loading": BuildLoading(); break;
                case "Scenes/map": BuildMap(); break;
                case "Scenes/game": BuildGame(); break;
                default: Debug.LogError("Unknown scene " + name); break;
            }
        }

        /// <summary>
        /// Creates a root object with one component of each listed type, added in the listed order.
        /// </summary>
        static GameObject Root(string name, params System.Type[] components)
        {
            GameObject go = new GameObject(name);
            foreach (System.Type t in components) go.AddComponent(t);
            return go;
        }

        static void CommonRoots()
        {
            // The MainCamera tag is what lets Camera.main return this camera, which Device.Press
            // uses to turn a target's position into a screen point.
            Root("Main Camera", typeof(Camera)).tag = "MainCamera";
            Root("EventSystem", typeof(EventSystem));
        }

        static void BuildLoading()
        {
            CommonRoots();
            Root("Splash", typeof(Image));
            Root("GlobalFade", typeof(Image), typeof(CanvasGroup));
            Root("GameApp", typeof(GameApp), typeof(Purchaser), typeof(AudioSource), typeof(MusicManager), typeof(SoundsManager));
            Root("LoadingBoard", typeof(LoadingBoard));
        }

        /// <summary>
        /// These HUD and dialog layers are shared by the map and game scenes; OverCardsAndHudLayer
        /// exists only in the game, and DlgFadeImage is parented under DialogsLayer.
        /// </summary>
        static void LayerRoots(bool game)
        {
            Root("HudLayer", typeof(CanvasGroup));
            if (game) Root("OverCardsAndHudLayer");
            GameObject dialogs = Root("DialogsLayer");
            GameObject dark = Root("DlgFadeImage", typeof(Image));
            dark.transform.SetParent(dialogs.transform);
            Root("OverDlgFadeObj");
        }

        static void BuildMap()
        {
            CommonRoots();
            Root("BackLayer", typeof(CanvasGroup));
            Root("BeforeBackLayer", typeof(CanvasGroup));
            LayerRoots(false);
            Root("MapBoard", typeof(MapBoard));
        }

        static void BuildGame()
        {
            CommonRoots();
            // The game scene gets a second camera, carrying MotionBlur, besides Main Camera; its
            // board root is created last.
            Root("CardsCamera", typeof(Camera), typeof(MotionBlur));
            Root("BackLayer", typeof(CanvasGroup));
            Root("CardsLayer", typeof(CanvasGroup));
            LayerRoots(true);
            Root("GameBoard", typeof(GameBoard));
        }
    }
}
