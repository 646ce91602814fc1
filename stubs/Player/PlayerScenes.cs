// Stand-in of the Unity player and of the hosting page/activity: the scenes. Engine scenes are not
// written in this project, so each scene holds only the objects that carry the project's components
// there, named as the code finds them.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class PlayerScenes
    {
        /// <summary>Registers the scenes the code loads by name.</summary>
        public static void Register()
        {
            Engine.RegisterScene("BIM", BuildBim);
            Engine.RegisterScene("GeoForecast", () =>
            {
                MainCamera().AddComponent<TBOrbit>();
                new GameObject("WebCommuGeo").AddComponent<WebCommuGeo>();
                new GameObject("TunnelController").AddComponent<TunnelController>();
            });
            foreach (string name in new[] { "BIMTunnel1", "BIMqiao", "BIMRoad" })
            {
                Engine.RegisterScene(name, () => MainCamera().AddComponent<TBOrbit>());
            }
        }

        /// <summary>
        /// Builds the first scene: "Web" for the web page's viewer, "App" for the Android app's loading
        /// scene.
        /// </summary>
        public static void BuildFirstScene(string kind)
        {
            if (kind != "Web" && kind != "App") throw new ArgumentException("The first scene is Web or App, not " + kind);
            Engine.Build(() =>
            {
                if (kind == "Web")
                {
                    var gestures = new GameObject("FingerGestures").AddComponent<FingerGestures>();
                    new GameObject("AppU3DCommu").AddComponent<AppU3DCommu>().fingerGestures = gestures;
                    MainCamera();
                }
                else
                {
                    var loading = new GameObject("LoadOneSecens").AddComponent<LoadOneSecens>();
                    loading.progressSlider = UI("Slider", loading.transform).AddComponent<Slider>();
                    loading.progressText = UI("Text", loading.transform).AddComponent<Text>();
                }
                new GameObject("WebCommu").AddComponent<WebCommu>();
            });
        }

        static void BuildBim()
        {
            var camera = MainCamera();
            camera.AddComponent<TBGisRoaming>();
            new GameObject("UICamera").AddComponent<Camera>().transform.SetParent(camera.transform, false);
            new GameObject("MainController").AddComponent<MainController>();
            var canvas = UI("Canvas", null);
            canvas.AddComponent<UIController>();
            UI("Tooltip", canvas.transform).AddComponent<Text>();
            UI("Icon", UI("3DUICanvas", null).transform);
            new GameObject("IconPosition").transform.SetParent(new GameObject("UIPosition").transform, false);
        }

        static GameObject MainCamera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            return camera;
        }

        static GameObject UI(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }
    }
}
