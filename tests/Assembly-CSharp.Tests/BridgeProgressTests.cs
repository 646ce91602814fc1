/*
 * Drives the bridge progress screen end to end against a local web server. StartScreen serves the
 * asset manifest, the part bundles, the bridge list, the progress replies, the model file and the
 * part progress. It readies XHttpManager and XResourceManager, then registers and loads a BIMqiao
 * scene whose builder creates the objects and fills the fields that the screen's components use.
 * Each test advances frames with Engine.RunUntil, then reads labels, part materials, terrain
 * shader arrays and the TBOrbit range. Part, MaterialOf and Coloured read the built hierarchy
 * under MD/Brids, so StartScreen must have run before any of them.
 */
using System;
using System.Linq;
using ElneBex.Runtime;
using SpringGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>Job 13: the bridge progress screen (scene BIMqiao).</summary>
    public class BridgeProgressTests : EngineTest
    {
        /// <summary>
        /// Request paths carry no scheme. Bundles matches the base URL given to
        /// XResourceManager.Initialize plus /AssetBundles/, and the manifest and part prefabs are
        /// served there.
        /// </summary>
        const string Bundles = "pm.example/ProjectAsset/AssetBundles/";
        const string Models = "pm.galbenor.com/pmwork/html/pmcenter/webgis/BridMdInfos/";
        const string Progress = "pm.project.example/ProgressCompare_pc_v1";
        const string PartProgress = "pm.galbenor.com/CurrentProgress_v1";
        // One span with one part of each kind, then the bridge's end.
        const string Bridge = "{\"length\":150,\"spans\":[{\"leftLength\":0,\"terrinHeight\":12,\"rowCount\":1,\"tbeamLength\":[{\"localLength\":30}]," +
            "\"piers\":[{\"localHeight\":12,\"width\":2}],\"slenderBeams\":[{\"height\":6}],\"foundations\":[{\"height\":12}],\"capBeams\":[{}],\"cushionCaps\":[{}]}," +
            "{\"leftLength\":150,\"terrinHeight\":6,\"rowCount\":1}]}";
        /// <summary>
        /// Wraps the one bridge in the brids array of a model file; tests that need two bridges or
        /// another length build their own model from Bridge.
        /// </summary>
        const string Model = "{\"brids\":[" + Bridge + "]}";
        /// <summary>
        /// Each name is served as one prefab under its lower-case name plus .prefab, and the
        /// manifest lists the same set, so a name added here is both listed and served.
        /// </summary>
        static readonly string[] Parts = { "T1", "Pier", "SlenderBeam", "Foundation", "bentCap", "CushionCap", "BulkHead2", "Terrin", "TerrinPlane" };
        /// <summary>
        /// Row prefixes for the progress labels and fields. Reply gives row i a fact of 10*(i+1),
        /// so sd, xd, yg and ec show 10, 20, 30 and 40.
        /// </summary>
        static readonly string[] Rows = { "sd", "xd", "yg", "ec" };
        /// <summary>
        /// Set by the scene builder. m_Bridges also signals that the scene has been built, and
        /// m_Canvas is cleared before a reload for the same reason.
        /// </summary>
        Transform m_Canvas, m_Bridges, m_WebPanel;
        TBOrbit m_Orbit;

        /// <summary>
        /// Builds a progress reply with the model's length, name and two pile values, then one
        /// progressdata row per Rows entry, all with the same percent. With 150 and 0.456 the first
        /// test expects 45.6% and 总长度:150米, and piles 12345 and 12495 shown as YK12+345-YK12+495.
        /// </summary>
        static string Reply(string name, float length, float percent) =>
            "{\"state\":true,\"ext\":[{\"data\":{\"modledata\":{\"length\":" + length + ",\"name\":\"" + name + "\",\"zhinfor_l\":12345,\"zhinfor_r\":12495},\"progressdata\":[" +
            string.Join(",", Rows.Select((row, i) => "{\"fact\":" + 10 * (i + 1) + ",\"percent\":" + percent + ",\"plan\":20}")) + "]}}]}";

        // A blank part: a renderer on the root and on its two children.
        static string Bundle(string name)
        {
            // Every node carries a MeshRenderer, so MaterialOf can read the material of child 0 or
            // child 1 of a built part.
            string renderer = "\"components\":[{\"type\":\"UnityEngine.MeshRenderer\"}]";
            return "{\"assets\":[{\"name\":\"" + name.ToLower() + ".prefab\",\"prefab\":{\"name\":\"" + name + "\"," + renderer + ",\"children\":[{" + renderer + "},{" + renderer + "}]}}]}";
        }

        /// <summary>
        /// Label returns the Text component that At adds at the path. Text and Click look paths up
        /// under m_Canvas, so they work only after the scene builder has run.
        /// </summary>
        static Text Label(Transform root, string path) => At(root, path, typeof(Text)).GetComponent<Text>();
        string Text(string path) => m_Canvas.Find(path).GetComponent<Text>().text;
        void Click(string path) => m_Canvas.Find(path).GetComponent<Button>().onClick.Invoke();

        /// <summary>The app start's managers, then scene BIMqiao with the objects its code looks up.</summary>
        void StartScreen(WebServer web, string model)
        {
            // The manifest at AssetBundles/WebGL names each part's prefab, with an empty array
            // beside each one.
            web.Serve(Bundles + "WebGL", "{\"manifest\":{" + string.Join(",", Parts.Select(p => "\"" + p.ToLower() + ".prefab\":[]")) + "}}");
            foreach (string part in Parts) web.Serve(Bundles + part.ToLower() + ".prefab", Bundle(part));
            // Two child projects under ql, with ids 3 and 4. The CID of 3 set below makes the
            // first one the shown bridge.
            web.Serve("pm.project.example/ChildProjectType", "{\"state\":true,\"ext\":{\"list\":{\"ql\":[{\"id\":3,\"name\":\"大桥(左幅)\"},{\"id\":4,\"name\":\"小桥\"}]}}}");
            web.Serve(Progress, Reply("大桥(左幅)", 150, 0.456f));
            // The model file path is PID/Brid<CID>.cs: PID 5 and CID 3 give 5/Brid3.cs, and
            // picking bridge 4 later asks for 5/Brid4.cs.
            web.Serve(Models + "5/Brid3.cs", model);
            // Three entries have state 1 and two have state 0. From this reply the first test
            // expects two see-through parts and four grey ones.
            web.Serve(PartProgress, "{\"ext\":{\"list\":[{\"ct\":[{\"state\":1}],\"zj\":[{\"state\":0}],\"dz\":[{\"state\":1}],\"gl\":[{\"state\":0}],\"jl\":[{\"state\":1}]}]}}");
            // The progress request carries this UID of 7, while the tests expect the part progress
            // request to carry uid=1.
            PlayerPrefs.SetInt("UID", 7);
            PlayerPrefs.SetInt("PID", 5);
            PlayerPrefs.SetInt("CID", 3);
            // Static, so it outlives a scene (here: the previous test's player).
            BridProgController.creatPrefabFinished = false;
            // Kept across scene loads, including the reload in
            // AnEmptyBridgeListAfterAFullOneLeavesTheListEmpty.
            UnityEngine.Object.DontDestroyOnLoad(new GameObject("XHttpManager", typeof(XHttpManager)));
            bool ready = false;
            // Initialization completes over later frames, and its callback sets ready. The scene
            // is loaded only after that has happened.
            XResourceManager.Initialize("https://pm.example/ProjectAsset", () => ready = true);
            Assert.True(Engine.RunUntil(() => ready));

            // The builder runs on every load of BIMqiao, so a reload gets fresh objects and new
            // field assignments. It creates the objects that BridProgController, BridgeData,
            // BridgeChooseClick and DatePickerData use.
            Engine.RegisterScene("BIMqiao", () =>
            {
                var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
                m_Orbit = camera.AddComponent<TBOrbit>();
                m_Bridges = At(new GameObject("MD").transform, "Brids").transform;
                var controller = new GameObject("BridProgController").AddComponent<BridProgController>();
                controller.bridsRoot = m_Bridges;
                controller.canvas3D = new GameObject("Canvas3D").transform;
                // The web layout's panel. In this phone layout the first test expects
                // GameObject.Find (which sees active objects only) to miss it, yet the pick test
                // still reads its totalLenght label through m_WebPanel.
                m_WebPanel = new GameObject("Canvas").transform;
                Label(m_WebPanel, "totalLenght");
                Label(m_WebPanel, "Text");
                m_Canvas = new GameObject("TotalCanvas").transform;
                foreach (string button in new[] { "BackBtn", "headings", "InformationShow/All/Image/closeUI", "InformationShow/All/menu" }) At(m_Canvas, button, typeof(Button));
                At(m_Canvas, "Toggle", typeof(Toggle));
                foreach (string text in new[] { "Name", "Length", "Pile" }) Label(m_Canvas, "PhonePanel/" + text);
                var imageBackground = At(m_Canvas, "InformationShow/All/menu/ImageBG");
                var scrollView = At(imageBackground.transform, "Scroll View");
                // Starts hidden. The menu button opens the list, and picking a row leaves Content
                // inactive again.
                scrollView.SetActive(false);
                var content = At(scrollView.transform, "Viewport/Content", typeof(RectTransform));
                // Row template handed to BridgeChooseClick; the list test reads a Name Text on
                // each row under Content.
                var item = new GameObject("Item", typeof(RectTransform), typeof(Button));
                ((RectTransform)item.transform).sizeDelta = new Vector2(200, 40);
                foreach (string text in new[] { "Name", "Cid" }) Label(item.transform, text);
                var rili = At(m_Canvas, "rili").transform;
                Label(rili, "DatePicker");
                At(rili, "Calendar", typeof(Calendar));
                At(rili, "PickButton", typeof(Button));
                // Its Start and End labels are shared with BridgeChooseClick as day1 and day2, and
                // the pick test builds its begintime and endtime query from them.
                var picker = rili.gameObject.AddComponent<DatePickerData>();
                picker.cander1 = Label(rili, "Start");
                picker.cander2 = Label(rili, "End");

                var data = m_Canvas.gameObject.AddComponent<BridgeData>();
                data.ImageBG = imageBackground;
                data.currentTunnelName = Label(m_Canvas, "Title");
                data.currentTunnelName1 = Label(m_Canvas, "Name");
                var choose = content.AddComponent<BridgeChooseClick>();
                choose.item = item;
                choose.bridGeName = data.currentTunnelName;
                choose.textName = data.currentTunnelName1;
                choose.day1 = picker.cander1;
                choose.day2 = picker.cander2;
                choose.obj2 = scrollView;
                choose.DownIcon = At(imageBackground.transform, "DownIcon");
                choose.UpIcon = At(imageBackground.transform, "UpIcon");
                // The progress rows: the same labels serve the screen, the list and the date picker.
                foreach (string row in Rows)
                    foreach (object target in new object[] { data, choose, picker })
                    {
                        // For row sd this sets the sd_perent_num, sd_plan and sd_fact Texts and
                        // the sd_perent Image on each of the three components: 16 fields per
                        // component and 48 assignments in all. GetField with only a name finds
                        // public fields, so a type that lacks one returns null and SetValue
                        // throws.
                        Type type = target.GetType();
                        foreach (string field in new[] { "_perent_num", "_plan", "_fact" }) type.GetField(row + field).SetValue(target, Label(m_Canvas, row + field));
                        type.GetField(row + "_perent").SetValue(target, At(m_Canvas, row + "_perent", typeof(Image)));
                    }
            });
            // LoadScene takes effect on a later frame, so the builder has not run yet at this
            // point; waiting for m_Bridges ensures that it has.
            SceneManager.LoadScene("BIMqiao");
            Assert.True(Engine.RunUntil(() => m_Bridges != null));
        }

        static Material MaterialOf(Transform part, int child = 0) => part.GetChild(child).GetComponent<Renderer>().material;

        /// <summary>
        /// Parts are the children of span 0 of bridge 0, matched by name prefix because built names
        /// carry a suffix, as in 墩柱：0-0. Returns null when no name matches and throws if two do.
        /// </summary>
        Transform Part(string name) => m_Bridges.GetChild(0).GetChild(0).Cast<Transform>().SingleOrDefault(p => p.name.StartsWith(name));

        /// <summary>
        /// Rounds to three decimals so that computed values compare exactly; for example 150/15*1.1
        /// becomes 11.
        /// </summary>
        static float Round(float value) => (float)Math.Round(value, 3);

        // The part progress for this bridge has arrived: its unfinished pile is see-through.
        bool Coloured(WebServer web, int cid) =>
            web.Requests.Any(r => r.StartsWith("GET " + PartProgress + "?uid=1&cid=" + cid)) && Part("桩基") != null && MaterialOf(Part("桩基")).color.a < 1;

        float[] Terrain(string name) => GameObject.Find("MD/TerrinPlane").GetComponent<Renderer>().material.GetFloatArray(name).Select(Round).ToArray();

        [Fact]
        public void ScreenShowsListAndProgressAndBuildsTheBridgeColouredByItsParts()
        {
            using var web = new WebServer();
            StartScreen(web, Model);
            // Six parts under span 0, one for each part list in the first span of Bridge.
            Assert.True(Engine.RunUntil(() => m_Bridges.childCount == 1 && m_Bridges.GetChild(0).GetChild(0).childCount == 6 && Coloured(web, 3)));
            // The progress request covers yesterday to today, while the part progress request
            // leaves begintime empty.
            string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains("GET " + Progress + "?uid=7&cid=3&pid=0&begintime=" + yesterday + "&endtime=" + today + "&type=2", web.Requests);
            Assert.Contains("GET " + PartProgress + "?uid=1&cid=3&pid=0&begintime=&endtime=" + today + "&type=2", web.Requests);

            // Bridge name and progress labels, in the phone layout.
            Assert.Equal("大\n桥\n(左幅)", Text("Title"));
            Assert.Equal("大桥(左幅)", Text("Name"));
            Assert.Equal(new[] { "大桥(左幅)", "总长度:150米", "YK12+345-YK12+495" }, new[] { "Name", "Length", "Pile" }.Select(t => Text("PhonePanel/" + t)));
            Assert.Null(GameObject.Find("Canvas"));
            Assert.All(Rows, r => Assert.Equal("45.6%", Text(r + "_perent_num")));
            Assert.Equal(new[] { "10", "20", "30", "40" }, Rows.Select(r => Text(r + "_fact")));
            Assert.Equal(0.456f, m_Canvas.Find("sd_perent").GetComponent<Image>().fillAmount);

            // Spans from the part prefabs; terrain arrays and camera range from the model.
            Assert.Equal(new[] { "SpanNode0", "SpanNode1" }, m_Bridges.GetChild(0).Cast<Transform>().Select(s => s.name));
            Transform pier = Part("墩柱");
            Assert.Equal("墩柱：0-0", pier.name);
            Assert.Equal(new[] { 2f, 1, 2 }, new[] { pier.localScale.x, pier.localScale.y, pier.localScale.z }.Select(Round));
            // xPosList starts with each span's leftLength divided by 15 (0/15 = 0 and 150/15 =
            // 10), and 67 fills the rest of the 50 entries. heightList likewise starts with two
            // values taken from the model.
            Assert.Equal(new[] { 0f, 10f }.Concat(Enumerable.Repeat(67f, 48)), Terrain("xPosList"));
            Assert.Equal(new[] { 6f, 6.5f }.Concat(Enumerable.Repeat(11.5f, 48)), Terrain("heightList"));
            // The terrain's x scale is the bridge length over 900, here 150/900.
            Assert.Equal(150f / 900, GameObject.Find("MD/Terrin").transform.localScale.x);
            // rangeX.x is length/15*1.1: 150/15*1.1 = 11. The 300 m bridge picked later gives 22,
            // and the default model gives 280.82/15*1.1.
            Assert.Equal(new[] { 11f, -1, 7.5f, 11.25f }, new[] { m_Orbit.rangeX.x, m_Orbit.rangeX.y, m_Orbit.IdealDistance, m_Orbit.maxDistance }.Select(Round));

            // Finished parts opaque grey, unfinished ones see-through; the tie beam follows its pier.
            var grey = new Color(0.6f, 0.6f, 0.6f, 1);
            // The 架梁 part is checked on both of its children. Grey parts use Legacy
            // Shaders/Diffuse, and unfinished ones use the transparent variant with alpha 0.4.
            foreach (Material material in new[] { "承台", "墩柱", "系梁", "架梁" }.Select(p => MaterialOf(Part(p))).Append(MaterialOf(Part("架梁"), 1)))
                Assert.Equal(Tuple.Create("Legacy Shaders/Diffuse", grey), Tuple.Create(material.shader.name, material.color));
            foreach (Material material in new[] { "桩基", "盖梁" }.Select(p => MaterialOf(Part(p))))
                Assert.Equal(Tuple.Create("Legacy Shaders/Transparent/Diffuse", new Color(1, 1, 1, 0.4f)), Tuple.Create(material.shader.name, material.color));

            // The terrain toggle hides the plane and swaps its On/Off labels, the hidden one included.
            GameObject plane = GameObject.Find("MD/TerrinPlane"), on = At(m_Canvas, "Toggle/On"), off = At(m_Canvas, "Toggle/Off");
            // Off starts inactive, so the loop shows that the toggle also activates it rather than
            // only hiding it.
            off.SetActive(false);
            foreach (bool isOn in new[] { false, true })
            {
                // With isOn false the plane and On are hidden and Off is shown; true reverses
                // this.
                m_Canvas.Find("Toggle").GetComponent<Toggle>().isOn = isOn;
                Assert.Equal(new[] { isOn, isOn, !isOn }, new[] { plane, on, off }.Select(o => o.activeSelf));
            }
            Assert.Empty(Errors);
        }

        [Fact]
        public void PartsWithoutProgressEntriesAreShownUnfinishedAndTheOthersColoured()
        {
            using var web = new WebServer();
            StartScreen(web, Model);
            // Replaces the part progress reply, dropping ct and leaving gl empty. The test then
            // expects 承台 and 盖梁 to be see-through and 墩柱 and 架梁 to be opaque.
            web.Serve(PartProgress, "{\"ext\":{\"list\":[{\"zj\":[{\"state\":0}],\"dz\":[{\"state\":1}],\"gl\":[],\"jl\":[{\"state\":1}]}]}}");
            Assert.True(Engine.RunUntil(() => Coloured(web, 3)), string.Join("\n", Errors));
            Assert.Equal(new[] { 0.4f, 0.4f, 1, 1 }, new[] { "承台", "盖梁", "墩柱", "架梁" }.Select(p => MaterialOf(Part(p)).color.a));
            Assert.Empty(Errors);
        }

        [Fact]
        public void EmptyModelTriesTheDefaultFileAndANetworkErrorBuildsTheDefaultModel()
        {
            using var web = new WebServer();
            // An empty model body sends the controller on to BridDefault.cs, which is not served.
            // The resulting error builds the default model of eight spans.
            StartScreen(web, "");
            Assert.True(Engine.RunUntil(() => m_Bridges.childCount == 1 && m_Bridges.GetChild(0).childCount == 8 && !XResourceManager.Instance.IsLoading));
            Assert.Contains("GET " + Models + "BridDefault.cs", web.Requests);
            // Exactly one error is expected: the model-info error.
            Assert.StartsWith("获得桥梁模型信息错误", Errors.Single());
            // Left positions of the default spans. xPosList holds each one divided by 15; for
            // example 40.47/15 rounds to 2.698.
            float[] left = { 0.5f, 40.47f, 80.47f, 120.41f, 160.35f, 200.35f, 240.35f, 280.32f };
            Assert.Equal(left.Select(l => Round(l / 15)), Terrain("xPosList").Take(8));
            // 280.82/15*1.1 rounds to 20.593.
            Assert.Equal(Round(280.82f / 15 * 1.1f), Round(m_Orbit.rangeX.x));
        }

        [Fact]
        public void EachBridgeOfTheModelIsColouredByItsOwnParts()
        {
            using var web = new WebServer();
            // Two identical bridges, so each must be coloured from its own parts by the same part
            // progress.
            StartScreen(web, "{\"brids\":[" + Bridge + "," + Bridge + "]}");
            Assert.True(Engine.RunUntil(() => m_Bridges.childCount == 2 && Coloured(web, 3)));
            // Each part's name up to the '：' plus its colour, sorted so that the order of children
            // does not matter.
            string[] Colours(int bridge) => m_Bridges.GetChild(bridge).GetChild(0).Cast<Transform>().Select(p => p.name.Split('：')[0] + MaterialOf(p).color).OrderBy(c => c).ToArray();
            Assert.Equal(Colours(0), Colours(1));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnEmptyBridgeListAfterAFullOneLeavesTheListEmpty()
        {
            using var web = new WebServer();
            StartScreen(web, Model);
            Assert.True(Engine.RunUntil(() => Text("Title") == "大\n桥\n(左幅)"));
            // The list is now empty and the scene reloads. m_Canvas is cleared first so that the
            // wait below passes only once the builder has run again.
            web.Serve("pm.project.example/ChildProjectType", "{\"state\":true,\"ext\":{\"list\":{\"ql\":[]}}}");
            m_Canvas = null;
            SceneManager.LoadScene("BIMqiao");
            // BridgeName is static, so this checks that the earlier full list was dropped rather
            // than kept across the load.
            Assert.True(Engine.RunUntil(() => m_Canvas != null && BridgeData.BridgeName.Count == 0));
            // Opening the menu on the empty list must log no errors.
            Click("InformationShow/All/menu");
            Engine.Frame();
            Assert.Empty(Errors);
        }

        [Fact]
        public void PickingABridgeOrADayRequestsItsProgressAndRebuilds()
        {
            using var web = new WebServer();
            StartScreen(web, Model);
            Assert.True(Engine.RunUntil(() => m_Bridges.childCount == 1 && Coloured(web, 3)));
            Transform first = m_Bridges.GetChild(0);
            // Replies for bridge 4: progress of 0.5 with length 300, and a model of length 300
            // under 5/Brid4.cs.
            web.Serve(Progress, Reply("小桥", 300, 0.5f));
            web.Serve(Models + "5/Brid4.cs", Model.Replace("\"length\":150", "\"length\":300"));

            // The menu opens the list, whose rows come from the bridge list.
            Click("InformationShow/All/menu");
            Transform content = m_Canvas.Find("InformationShow/All/menu/ImageBG/Scroll View/Viewport/Content");
            // The rows are read only after a frame has run.
            Engine.Frame();
            Assert.Equal(new[] { "大桥(左幅)", "小桥" }, content.Cast<Transform>().Select(r => r.Find("Name").GetComponent<Text>().text));

            // Row 1 is 小桥, with id 4. Picking it sets the title at once, while the old bridge is
            // destroyed and a new one is built over later frames.
            content.GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("小\n桥", Text("Title"));
            // first == null uses Unity's equality for destroyed objects, and a rangeX.x of 22 is
            // 300/15*1.1.
            Assert.True(Engine.RunUntil(() => first == null && m_Bridges.childCount == 1 && Round(m_Orbit.rangeX.x) == 22 && Coloured(web, 4)), string.Join("\n", Errors));
            string period = "&begintime=" + Text("rili/Start") + "&endtime=" + Text("rili/End") + "&type=2";
            Assert.Contains("GET " + Progress + "?uid=7&cid=4&pid=0" + period, web.Requests);
            Assert.Equal("50%", Text("ec_perent_num"));
            Assert.Equal("总长度:300米", m_WebPanel.Find("totalLenght").GetComponent<Text>().text);
            Assert.False(content.gameObject.activeInHierarchy);

            // A picked day asks again for the chosen bridge.
            web.Serve("progress.example/ProgressCompare_pc_v1", Reply("小桥", 300, 0.25f));
            Click("rili/PickButton");
            // Child 10 of the calendar is pressed as the picked day.
            m_Canvas.Find("rili/Calendar").GetChild(10).GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Text("sd_perent_num") == "25%"));
            Assert.Contains("GET progress.example/ProgressCompare_pc_v1?uid=7&cid=4&pid=0" + period, web.Requests);
            // One press after the pick opens the calendar again.
            Click("rili/PickButton");
            Assert.True(m_Canvas.Find("rili/Calendar").gameObject.activeSelf);
            Assert.Empty(Errors);
        }
    }
}
