using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// Jobs 1, 4-7: the web viewer started as the Player starts it, with the stand-in server's data in
    /// stubs/www, then obeying the page's messages.
    /// </summary>
    public class StartTests : EngineTest
    {
        static Transform Find(string path) { return GameObject.Find(path).transform; }

        /// <summary>Player "Web", run until BIM's UIController has its two panels under Canvas.</summary>
        static void StartWeb()
        {
            Player.PlayerScenes.Register();
            Player.PlayerScenes.BuildFirstScene("Web");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/ScrollView") != null && Find("Canvas").Find("PlaceFullScreen") != null, 5));
        }

        /// <summary>Whether the streamed scene object at this path holds its loaded model.</summary>
        static bool Loaded(string path) { return Find("CONFIG/Model/" + path).childCount == 1; }

        [Fact]
        public void WebStartReadsTheManifestLoadsBimWithItsPanelsAndTellsThePage()
        {
            using var web = new WebServer { Folder = WebServer.StubsWww };
            StartWeb();

            Assert.Equal("BIM", SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.Find("XHttpManager"));
            Assert.Equal("GET pm.projectsite.example/pmwork/html/pmcenter/webgis/ProjectAsset/AssetBundles/WebGL", web.Requests.First());
            Assert.NotNull(Find("Canvas/ScrollView").Find("NameList/Viewport/Content"));
            Assert.Contains("ExternalCall _ReadyBackFun(ok)", Output);
            Assert.Equal(1, PlayerPrefs.GetInt("UID"));
            // Finger 0 lifted: finger 1, the only touch left, is found by its id.
            Input.touches = new[] { new Touch { fingerId = 1, phase = TouchPhase.Ended } };
            Assert.True(FingerGestures.GlobalTouchFilter(1, Vector2.zero));
            Assert.Empty(Errors);
        }

        [Fact]
        public void LoadRoadBuildsStreamsAndMarksTheProjectThenUnloadEmptiesIt()
        {
            using var web = new WebServer { Folder = WebServer.StubsWww };
            StartWeb();
            Page("1#@CONFIG");
            Transform icons = Find("3DUICanvas/Icon"), names = Find("Canvas/ScrollView/NameList/Viewport/Content");
            Assert.True(Engine.RunUntil(() => icons.childCount == 4 && names.childCount == 3
                && icons.Find("PlaceImage/Image").gameObject.activeSelf // the photo arrived
                && GameObject.Find("CONFIG/Model/Road") != null && Find("CONFIG/Model/Road").GetChild(1).childCount == 1
                && Loaded("Bridges/bridge_span"), 5));
            Engine.Frames(30);

            // Project info: camera to the project, place photo, structure markers, name list.
            var roaming = Camera.main.GetComponent<TBGisRoaming>();
            Assert.Equal(new Vector3(200, 0, 150), roaming.IdealPosition);
            Assert.True(Vector3.Distance(new Vector3(200, 0, 150), Camera.main.transform.position) < 51);
            Assert.True(Vector3.Distance(new Vector3(40, 180, 0), Camera.main.transform.eulerAngles) < 0.01f);
            Assert.Equal(3, PlayerPrefs.GetInt("PID"));
            Assert.Equal("一号拌和站", icons.Find("PlaceImage/Icon/name").GetComponent<Text>().text);
            Transform tunnel = icons.Find("TunnelPrefab");
            Assert.Equal(new Vector3(1400, 0, 240), tunnel.position);
            Assert.Equal("860米", tunnel.Find("TextLengthL/TextLength").GetComponent<Text>().text);
            Assert.Equal("K0+260", icons.Find("BridgePrefab/TextPileT/TextPile").GetComponent<Text>().text);
            Assert.Equal(new[] { "二号隧道进口至出口段", "一号大桥", "路基一段" },
                names.Cast<Transform>().Select(t => t.GetChild(0).GetComponent<Text>().text));
            // The photo panel is hidden until a place is clicked, then shows its title and photo.
            Transform place = Find("Canvas").Find("PlaceFullScreen");
            Assert.False(place.gameObject.activeSelf);
            icons.Find("PlaceImage/Button").GetComponent<Button>().onClick.Invoke();
            Assert.True(place.gameObject.activeSelf);
            Assert.Equal("一号拌和站", place.Find("Title/Text").GetComponent<Text>().text);
            Assert.NotNull(place.Find("Image").GetComponent<Image>().sprite);

            // Streaming: the cells within two of the focus are loaded, the far ones not.
            Transform road = Find("CONFIG/Model/Road");
            Assert.Equal(new[] { true, true, false }, road.Cast<Transform>().Select(t => t.childCount == 1));
            Assert.False(Loaded("Tunnels/tunnel_portal"));
            Assert.NotNull(GameObject.Find("CONFIG/Piles/K1+000"));

            // A name moves the camera there; the far tunnel loads and the start of the road unloads.
            names.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Loaded("Tunnels/tunnel_portal") && road.GetChild(0).childCount == 0, 5));
            Assert.Equal(new Vector3(1400, 0, 240), roaming.IdealPosition);

            Page("2");
            Engine.Frames(2);
            Assert.Equal(0, icons.childCount);
            Assert.Equal(0, names.childCount);
            Assert.Null(GameObject.Find("CONFIG"));
            Assert.Null(GameObject.Find("MainController").GetComponent<MainController>().m_DynamicSceneManager);
            Assert.Empty(Errors);
        }

        [Fact]
        public void LoadRoadFromTheForecastSceneReturnsToBimWithTheRoad()
        {
            using var web = new WebServer { Folder = WebServer.StubsWww };
            StartWeb();
            Page("100");
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GeoForecast"));
            Page("1#@CONFIG");
            Assert.True(Engine.RunUntil(() => GameObject.Find("CONFIG") != null, 5));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ScreenSizeSetsBothFieldsOfViewAndIdsAreStored()
        {
            using var web = new WebServer { Folder = WebServer.StubsWww };
            StartWeb();
            Page("3#@1080,1920");
            float fov = 122.55f; // a portrait screen sees the width of 16:9 at 60 degrees
            Assert.Equal(fov, Camera.main.fieldOfView, 2);
            Assert.Equal(fov, Find("Main Camera/UICamera").GetComponent<Camera>().fieldOfView, 2);

            Page("4#@7,12");
            Assert.Equal(7, PlayerPrefs.GetInt("UID"));
            Assert.Equal(12, PlayerPrefs.GetInt("PID"));
            Page("1#@CONFIG"); // keeps that project id
            Assert.Equal(12, PlayerPrefs.GetInt("PID"));
            Assert.Empty(Errors);
        }
    }
}
