/*
 * Drives the geology forecast screen. Start serves the child project list and a given forecast
 * reply, and runs the Web first scene until it reports ready. It then sends page message 100,
 * builds the screen's objects through Make, fills TunnelController's prefab, sprite and panel
 * fields, and sends 101#@1,13,195. The tests wait for the Target object to move to a positive x,
 * then check the dropdown, tunnel scales, 3D texts, shader arrays, warning signs and panels. Make
 * caches each path in m_Made, so Get and the tests reach the same objects that Start created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// Job 8: after the web start the page's 100 opens the GeoForecast scene (three tunnel prefabs from
    /// the asset server, stubs/www), then 101#@uid,pid,cid loads the child project list and the
    /// forecast of that cid.
    /// </summary>
    public class GeoForecastTests : EngineTest
    {
        /// <summary>
        /// Tunnel prefabs are requested under Bundles, while List and Forecast are answered from
        /// memory by Start.
        /// </summary>
        const string Bundles = "pm.projectsite.example/pmwork/html/pmcenter/webgis/ProjectAsset/AssetBundles/";
        const string List = "pm.tunnelsite.example/ChildProjectType";
        const string Forecast = "pm.tunnelsite.example/GetGeologyForecastInfo_model";
        /// <summary>
        /// RectTransform component entry shared by the in-memory UI prefabs.
        /// </summary>
        const string RT = "{\"type\":\"UnityEngine.RectTransform\"}";

        /// <summary>
        /// Two tunnels under sd, with ids 194 and 195, and none under ql. Cid 195 selects the
        /// second entry.
        /// </summary>
        const string ListReply = "{\"state\":true,\"msg\":\"\",\"ext\":{\"list\":{\"ql\":[],\"sd\":[" +
            "{\"id\":194,\"name\":\"一号隧道\",\"type\":1},{\"id\":195,\"name\":\"二号隧道\",\"type\":1}]}}}";
        /// <summary>
        /// A tunnel from 12000 to 12300 with its face at 12100 and 50 m excavated. It has two
        /// segments: 12100 to 12200 with no hazard, and 12200 to 12300 with two comma-separated
        /// hazards.
        /// </summary>
        const string ForecastReply = "{\"state\":true,\"msg\":\"\",\"ext\":{\"id\":1,\"direction\":0,\"excavationLength\":50," +
            "\"forcastMethod\":\"TSP\",\"forcastTime\":\"2020-05-01\",\"mileage_left\":12000,\"mileage_right\":12300,\"mileage_tunnelFace\":12100," +
            "\"forecastData\":[{\"geologicHazard\":\"\",\"mileage_left\":12100,\"mileage_right\":12200,\"forcastConclusion\":\"完整\",\"rockGrade_design\":\"IV\",\"rockGrade_forcast\":\"V\"}," +
            "{\"geologicHazard\":\"塌方,泥石流\",\"mileage_left\":12200,\"mileage_right\":12300,\"forcastConclusion\":\"破碎\",\"rockGrade_design\":\"III\",\"rockGrade_forcast\":\"IV\"}]}}";

        /// <summary>The forecast reply with 40 m segments from the tunnel face on, one per hazard given.</summary>
        static string Segments(params string[] hazards)
        {
            // Keeps the reply up to its first [{, which opens forecastData, and puts the new
            // segments there. Segments("塌方") gives one segment from 12100 to 12140, and Segments()
            // gives an empty array.
            return ForecastReply.Substring(0, ForecastReply.IndexOf("[{")) + "[" + string.Join(",", hazards.Select((h, i) =>
                "{\"geologicHazard\":\"" + h + "\",\"mileage_left\":" + (12100 + 40 * i) + ",\"mileage_right\":" + (12140 + 40 * i) + "}")) + "]}}";
        }

        /// <summary>
        /// Maps each path to its object; shared by Make, Get and the tests' lookups.
        /// </summary>
        readonly Dictionary<string, GameObject> m_Made = new Dictionary<string, GameObject>();
        /// <summary>
        /// Twenty-two 1×1 sprites handed to sptsHazard; the tests compare sign sprites against them
        /// by index.
        /// </summary>
        readonly Sprite[] m_Sprites = Enumerable.Range(0, 22).Select(i => Sprite.Create(new Texture2D(1, 1) { name = "h" + i }, new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();

        /// <summary>
        /// JSON for one prefab node, with its components and children inline.
        /// </summary>
        static string Node(string name, string components, params string[] children)
        {
            return "{\"name\":\"" + name + "\",\"components\":[" + components + "],\"children\":[" + string.Join(",", children) + "]}";
        }

        /// <summary>Finds or makes the object at this path (parents too) and adds the components.</summary>
        GameObject Make(string path, params Type[] types)
        {
            GameObject go;
            // A path that already exists is reused and only gains the new components. A new path
            // is named after its last segment and parented to its parent, made recursively,
            // without keeping world position. Make("Canvas/PanelList/PanelName") also creates
            // Canvas and Canvas/PanelList when they are missing; a name without a slash stays
            // top-level.
            if (!m_Made.TryGetValue(path, out go))
            {
                int slash = path.LastIndexOf('/');
                go = new GameObject(path.Substring(slash + 1));
                if (slash > 0) go.transform.SetParent(Make(path.Substring(0, slash)).transform, false);
                m_Made[path] = go;
            }
            foreach (Type t in types) go.AddComponent(t);
            return go;
        }

        /// <summary>Web start, page message 100, the forecast screen laid out, then 101#@1,13,195.</summary>
        WebServer Start(string forecast)
        {
            var web = new WebServer { Folder = WebServer.StubsWww };
            web.Serve(List, ListReply);
            web.Serve(Forecast, forecast);
            Player.PlayerScenes.Register();
            Player.PlayerScenes.BuildFirstScene("Web");
            // The web start reports ready through _ReadyBackFun before the page message is sent.
            Assert.True(Engine.RunUntil(() => Output.Contains("ExternalCall _ReadyBackFun(ok)")), Output);
            Page("100");
            // Page 100 opens GeoForecast, which answers _GeoForecastBackFun;
            // TunnelController.Instance is used only after this.
            Assert.True(Engine.RunUntil(() => Output.Contains("ExternalCall _GeoForecastBackFun()")), Output + string.Join("\n", Errors));

            // The scene's screen: the objects TunnelController finds by name and its inspector references.
            var ui = AssetBundle.LoadFromMemory(System.Text.Encoding.UTF8.GetBytes("{\"assets\":[" +
                "{\"name\":\"Cell.prefab\",\"prefab\":" + Node("Cell", RT + ",{\"type\":\"UnityEngine.UI.Button\"}", Node("Text", "{\"type\":\"UnityEngine.UI.Text\"}")) + "}," +
                "{\"name\":\"List.prefab\",\"prefab\":" + Node("List", RT + ",{\"type\":\"UIBindObject\"}") + "}," +
                "{\"name\":\"Sign.prefab\",\"prefab\":" + Node("Sign", RT + ",{\"type\":\"UnityEngine.UI.Image\"},{\"type\":\"UIEvent\"}", Node("Label", RT, Node("Text", "{\"type\":\"UnityEngine.UI.Text\"}"))) + "}]}"));
            var controller = TunnelController.Instance;
            // Cell is a button with a Text child for dropdown rows, List is bound by UIBindObject,
            // and Sign is an Image with UIEvent and a Label/Text child.
            controller.pfbPulldown = ui.LoadAsset<GameObject>("Cell");
            controller.pfbWarningList = ui.LoadAsset<GameObject>("List");
            controller.pfbWarningSign = ui.LoadAsset<GameObject>("Sign");
            controller.sptsHazard = m_Sprites;
            // Target starts at the origin, and the tests treat a positive x as the forecast having
            // been applied.
            Make("Target");
            Make("Canvas/PanelLoading");
            Make("Canvas/PanelList", typeof(Button));
            Make("Canvas/PanelList/PanelName", typeof(Button));
            Make("Canvas/PanelList/PanelName/PanelPulldown/Viewport/Content");
            Make("Canvas/PanelList/PanelName/TextName", typeof(Text));
            // Starts hidden; the first test expects it shown once the cid's entry is picked.
            Make("Canvas/PanelList/PanelName/Outline").SetActive(false);
            Make("Canvas/PanelList/PanelName/ToggleArray", typeof(RectTransform));
            Make("Canvas/WarningSigns");
            foreach (string text in new[] { "TextPile", "TextConclusion", "TextForecast", "TextDesign" }) Make("Canvas/PanelInfo/BG/" + text, typeof(Text));
            // Hidden until an entry is picked, so the inspector holds it (GameObject.Find sees active objects only).
            controller.panelInfo = Make("Canvas/PanelInfo").transform;
            controller.panelInfo.gameObject.SetActive(false);
            // Expected hidden after a good forecast, and shown with the message after a state
            // false reply.
            Make("Canvas/PanelError", typeof(RectTransform));
            Make("Canvas/PanelError/bg/Title", typeof(Text));
            Make("Canvas/PanelError/bg/Close", typeof(Button));
            // uid 1, pid 13 and cid 195, which give the requests ChildProjectType?pid=13&uid=1 and
            // GetGeologyForecastInfo_model?cid=195.
            Page("101#@1,13,195");
            return web;
        }

        /// <summary>
        /// Works only for paths made through Make; any other path throws KeyNotFoundException.
        /// </summary>
        T Get<T>(string path) where T : Component { return m_Made[path].GetComponent<T>(); }

        /// <summary>
        /// Reads a float array from the material of a named child of a tunnel.
        /// </summary>
        static float[] Floats(Transform tunnel, string child, string name) { return tunnel.Find(child).GetComponent<Renderer>().material.GetFloatArray(name); }

        [Fact]
        public void GeoForecastLoadsTheTunnelsThenTheForecastOfTheCidScalesThemAndMarksTheHazards()
        {
            using (var web = Start(ForecastReply))
            {
                foreach (string bundle in new[] { "suidaodixing", "formmertunnel", "lattertunnel" }) Assert.Contains("GET " + Bundles + bundle + ".prefab", web.Requests);
                var former = GameObject.Find("FormmerTunnel").transform;
                var latter = GameObject.Find("LatterTunnel").transform;
                Assert.Same(former, TunnelController.Instance.formerTun);
                Assert.Same(latter, TunnelController.Instance.latterTun);

                var target = m_Made["Target"].transform;
                Assert.True(Engine.RunUntil(() => target.position.x > 0), Output + string.Join("\n", Errors));
                // Target reaches (20, 3.12, 0) for this forecast.
                Assert.Equal(new Vector3(20, 3.12f, 0), target.position);
                Assert.Contains("GET pm.tunnelsite.example/ChildProjectType?pid=13&uid=1", web.Requests);
                Assert.Contains("GET pm.tunnelsite.example/GetGeologyForecastInfo_model?cid=195", web.Requests);

                // Dropdown: one entry per child project, the cid's entry picked and the list closed.
                var content = m_Made["Canvas/PanelList/PanelName/PanelPulldown/Viewport/Content"].transform;
                // Each row's Text is looked up including inactive children.
                Assert.Equal(new[] { "一号隧道", "二号隧道" }, content.Cast<Transform>().Select(c => c.GetComponentInChildren<Text>(true).text));
                Assert.Equal("二号隧道", Get<Text>("Canvas/PanelList/PanelName/TextName").text);
                // content.parent.parent is PanelPulldown, which is closed after the pick.
                Assert.False(content.parent.parent.gameObject.activeSelf);
                Assert.True(m_Made["Canvas/PanelList/PanelName/Outline"].activeSelf);
                Assert.False(m_Made["Canvas/PanelLoading"].activeSelf);
                Assert.False(m_Made["Canvas/PanelError"].activeSelf);

                // Tunnels: excavated 300 m blocks at 1/20, forecast 200 m at 0.5 placed after them.
                Assert.Equal(new Vector3(1, 15, 1), former.Find("UpperL").localScale);
                Assert.Equal(new Vector3(1, 10, 1), former.Find("Lower").localScale);
                // A z scale of 100 is the 200 m forecast at 0.5. The x position of 65 is the base
                // for the segment ends checked below.
                Assert.Equal(new Vector3(1, 1.2f, 100), latter.localScale);
                Assert.Equal(new Vector3(65, 0, 0), latter.position);
                Assert.Equal(new Vector3(1, 0.75f, 1), latter.Find("UpperSoil").localScale);
                Assert.Equal(new Vector2(1, 100), latter.Find("LowerSoil").GetComponent<Renderer>().materials[1].GetTextureScale("_MainTex"));

                // 3D texts.
                var geology = GameObject.Find("suidaodixing").transform;
                Func<string, string> text = path => geology.Find(path).GetComponent<TextMesh>().text;
                Assert.Equal("←50m", text("SpaceLines/QuadL/3DTextStartDis"));
                Assert.Equal("250m→", text("SpaceLines/QuadL/3DTextEndDis"));
                Assert.Equal("YK 12+000", text("Rock3DTexts/3DTextStartPile"));
                Assert.Equal("YK 12+300", text("Rock3DTexts/3DTextEndPile"));
                Assert.Equal("III", text("Rock3DTexts/3DTextDesign/1"));
                Assert.Equal("IV", text("Rock3DTexts/3DTextForecast/1"));
                Assert.Equal("100", text("Rock3DTexts/3DTextForecast/1/Score"));

                // Shader arrays: segment ends and their warning flags on the first four children.
                Assert.Equal(new[] { 115f, 165f }, Floats(latter, "LowerR", "AreaPos"));
                Assert.Equal(new[] { 0f, 1f }, Floats(latter, "UpperL", "AreaIsWarning"));
                Assert.Equal(90f, latter.Find("UpperR").GetComponent<Renderer>().material.GetFloat("AlphaPos"));

                // One warning list, for segment 1, with a sign per hazard; unknown hazards take sprite 10.
                var lists = m_Made["Canvas/WarningSigns"].transform.Cast<Transform>().ToArray();
                // The list is named after the segment index.
                Assert.Equal("1", Assert.Single(lists).name);
                Assert.Equal(new Vector3(140, 4, 0), lists[0].GetComponent<UIBindObject>().m_TarPos);
                var signs = lists[0].Cast<Transform>().Select(s => s.GetComponent<UIEvent>()).ToArray();
                Assert.Equal(new[] { "塌方", "泥石流" }, signs.Select(s => s.GetComponentInChildren<Text>(true).text));
                // Each hazard takes a pair of sprites, one as Image.sprite and the next as
                // sptSeleted: 0 and 1 for 塌方, 20 and 21 for 泥石流.
                Assert.Equal(new[] { m_Sprites[0], m_Sprites[20] }, signs.Select(s => s.GetComponent<Image>().sprite));
                Assert.Equal(new[] { m_Sprites[1], m_Sprites[21] }, signs.Select(s => s.sptSeleted));

                // Info panel: the first segment.
                Assert.True(m_Made["Canvas/PanelInfo"].activeSelf);
                // The info panel shows segment 0's pile range and conclusion, and its forecast and
                // design grades after their prefixes.
                Assert.Equal("YK 12+100 - YK 12+200", Get<Text>("Canvas/PanelInfo/BG/TextPile").text);
                Assert.Equal("完整", Get<Text>("Canvas/PanelInfo/BG/TextConclusion").text);
                Assert.Equal("推断围岩级别：V", Get<Text>("Canvas/PanelInfo/BG/TextForecast").text);
                Assert.Equal("原设计围岩级别：IV", Get<Text>("Canvas/PanelInfo/BG/TextDesign").text);
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void ForecastsWithOneNoOrMoreSegmentsThanTextsStillSetTheZonesAndTheCamera()
        {
            // One segment from 12100 to 12140 gives AreaPos 65 + 40 * 0.5 = 85, and its hazard
            // puts the only warning list at index 0.
            using (var web = Start(Segments("塌方")))
            {
                var target = m_Made["Target"].transform;
                var latter = GameObject.Find("LatterTunnel").transform;
                Assert.True(Engine.RunUntil(() => target.position.x > 0), Output + string.Join("\n", Errors));
                Assert.Equal(new[] { 85f }, Floats(latter, "LowerR", "AreaPos"));
                Assert.Equal("0", Assert.Single(m_Made["Canvas/WarningSigns"].transform.Cast<Transform>()).name);

                // Five segments, one more than the 3D texts; then none. Each pick is the dropdown's first entry.
                var first = m_Made["Canvas/PanelList/PanelName/PanelPulldown/Viewport/Content"].transform.GetChild(0).GetComponent<Button>();
                // Five segments and then none are requested through the first dropdown entry.
                // Target is reset to the origin so that the wait shows an empty forecast still
                // moves it.
                web.Serve(Forecast, Segments("", "", "", "", ""));
                first.onClick.Invoke();
                Assert.True(Engine.RunUntil(() => Floats(latter, "LowerR", "AreaPos").Length == 5));
                target.position = Vector3.zero;
                web.Serve(Forecast, Segments());
                first.onClick.Invoke();
                Assert.True(Engine.RunUntil(() => target.position.x > 0));
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void ErrorReplyShowsItsMessageAndARequestErrorHidesTheLoadingPanel()
        {
            // A state false reply: its msg appears in PanelError and no warning list is made.
            using (var web = Start("{\"state\":false,\"msg\":\"暂无预报\"}"))
            {
                var error = m_Made["Canvas/PanelError"];
                var title = Get<Text>("Canvas/PanelError/bg/Title");
                Assert.True(Engine.RunUntil(() => title.text == "暂无预报"));
                Assert.True(error.activeSelf);
                Assert.Empty(m_Made["Canvas/WarningSigns"].transform.Cast<Transform>());
                // Close hides PanelError.
                Get<Button>("Canvas/PanelError/bg/Close").onClick.Invoke();
                Assert.False(error.activeSelf);

                // The name button opens the dropdown and hides the info panel.
                var pulldown = m_Made["Canvas/PanelList/PanelName/PanelPulldown"];
                Get<Button>("Canvas/PanelList/PanelName").onClick.Invoke();
                Assert.True(pulldown.activeSelf);
                Assert.False(m_Made["Canvas/PanelInfo"].activeSelf);
                // Opening the dropdown flips ToggleArray's y scale to -1.
                Assert.Equal(new Vector3(1, -1, 1), m_Made["Canvas/PanelList/PanelName/ToggleArray"].transform.localScale);

                // Picking the other entry requests its forecast; a failed request hides the loading panel.
                web.Serve(Forecast, "down", 500);
                // Entry 0 is 一号隧道, with id 194.
                m_Made["Canvas/PanelList/PanelName/PanelPulldown/Viewport/Content"].transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
                var loading = m_Made["Canvas/PanelLoading"];
                // Shown at the click (not asserted: the stand-in reply can come within the click), hidden by the failure.
                Assert.True(Engine.RunUntil(() => !loading.activeSelf && web.Requests.Contains("GET pm.tunnelsite.example/GetGeologyForecastInfo_model?cid=194")));
                // The name shows the picked entry and the dropdown closes even though the forecast
                // failed; no error panel is shown and Target stays at the origin.
                Assert.Equal("一号隧道", Get<Text>("Canvas/PanelList/PanelName/TextName").text);
                Assert.False(pulldown.activeSelf);
                Assert.False(error.activeSelf);
                Assert.Equal(Vector3.zero, m_Made["Target"].transform.position);
            }
        }
    }
}
