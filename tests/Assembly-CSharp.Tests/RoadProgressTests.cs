/*
 * Tests the road progress screen. StartScreen serves the asset manifest, three model bundles and
 * the two progress replies, stores the ids in PlayerPrefs, and starts XHttpManager and
 * XResourceManager. It then builds the canvas hierarchy that UI_RoadProg, RoadDataPicker and
 * RoadProgController look up by path. The tests wait for the road reply to fill the texts and to
 * load the model of its type. They then check the part shaders and outlines derived from the
 * progress figures, the project list rows, and the second request made after a period is picked.
 */
using System;
using System.Linq;
using cakeslice;
using ElneBex.Runtime;
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>Job 14: the road progress screen (scene BIMRoad) and its period picker.</summary>
    public class RoadProgressTests : EngineTest
    {
        const string Assets = "pm.example/pmwork/html/pmcenter/webgis/ProjectAsset";
        /// <summary>
        /// The ChildProjectType reply: two entries of type 3 with ids 3 and 4, which become the two
        /// list rows.
        /// </summary>
        const string List = "{\"state\":true,\"msg\":\"\",\"ext\":{\"list\":{\"lj\":[{\"id\":3,\"name\":\"路基一标\",\"type\":3},{\"id\":4,\"name\":\"路基二标\",\"type\":3}]}}}";
        /// <summary>
        /// The tests compare part shaders against these two, and StartScreen hands the same two to
        /// the controller.
        /// </summary>
        readonly Shader m_Transparent = Shader.Find("Transparent/Diffuse"), m_XRay = Shader.Find("XRay");
        /// <summary>
        /// Set by StartScreen and read by Text and the tests.
        /// </summary>
        Transform m_Canvas;

        /// <summary>
        /// type picks the model: 1 gives Excavation, 2 gives Fill and 3 gives watianfang. Total
        /// length is the gap between the piles, e.g. 1200 and 500 give 700. Excavation 140 of 400
        /// is 35% and fill 60 of 200 is 30%.
        /// </summary>
        static string Road(int type, string name, int start, int end) =>
            "{\"state\":true,\"msg\":\"\",\"ext\":{\"name\":\"" + name + "\",\"type\":" + type + ",\"startPile\":" + start + ",\"endPile\":" + end +
            ",\"totalExcavation\":400,\"currentExcavation\":140,\"totalFill\":200,\"currentFill\":60}}";

        // A blank model: roots of four parts, each a node with a MeshRenderer.
        static string Model(string name, bool finish, params string[] roots)
        {
            string part = "{\"name\":\"part\",\"components\":[{\"type\":\"UnityEngine.MeshRenderer\"}]}";
            // Four parts per root, so done parts come in quarters.
            var children = roots.Select(r => "{\"name\":\"" + r + "\",\"children\":[" + string.Join(",", Enumerable.Repeat(part, 4)) + "]}").ToList();
            // Only Fill is built without RootFinish, which the last test relies on.
            if (finish) children.Add("{\"name\":\"RootFinish\"}");
            return "{\"assets\":[{\"name\":\"" + name.ToLower() + ".prefab\",\"prefab\":{\"name\":\"" + name + "\",\"children\":[" + string.Join(",", children) + "]}}]}";
        }

        /// <summary>
        /// Transform.Find returns null for a missing path, so a wrong path throws here rather than
        /// returning an empty text.
        /// </summary>
        string Text(string path) => m_Canvas.Find(path).GetComponent<Text>().text;

        /// <summary>The app start's managers, then the screen's objects as its code looks them up.</summary>
        void StartScreen(WebServer web, string road)
        {
            // The manifest lists the three model bundles with no dependencies.
            web.Serve(Assets + "/AssetBundles/WebGL", "{\"manifest\":{\"excavation.prefab\":[],\"fill.prefab\":[],\"watianfang.prefab\":[]}}");
            web.Serve(Assets + "/AssetBundles/excavation.prefab", Model("Excavation", true, "Excavation"));
            web.Serve(Assets + "/AssetBundles/fill.prefab", Model("Fill", false, "Fill"));
            web.Serve(Assets + "/AssetBundles/watianfang.prefab", Model("watianfang", true, "Excavation", "Fill"));
            // Serving a path again replaces its reply, which the tests use to change the road data
            // mid-test.
            web.Serve("progress.example/GetRoadData", road);
            web.Serve("progress.example/ChildProjectType", List);
            // UID 7 and CID 3 appear in the GetRoadData query, startDate becomes its begintime,
            // and PID 5 appears in the ChildProjectType query.
            PlayerPrefs.SetInt("UID", 7);
            PlayerPrefs.SetInt("PID", 5);
            PlayerPrefs.SetInt("CID", 3);
            PlayerPrefs.SetString("startDate", "2024-01-01");
            new GameObject("XHttpManager").AddComponent<XHttpManager>();
            bool ready = false;
            // The resource manager must be ready before the screen objects are built.
            XResourceManager.Initialize("https://" + Assets, () => ready = true);
            Assert.True(Engine.RunUntil(() => ready));

            Engine.Build(() =>
            {
                // Tagged MainCamera so that Camera.main finds it.
                var camera = new GameObject("Main Camera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
                camera.AddComponent<TBOrbit>();
                new GameObject("Canvas");
                m_Canvas = new GameObject("TotalCanvas").transform;
                At(m_Canvas, "headings", typeof(Button));
                At(m_Canvas, "headings/HiddenOrDisplay/current_name", typeof(Text));
                At(m_Canvas, "UI_RoadProg/Text_TotalLength", typeof(Text));
                At(m_Canvas, "UI_RoadProg/Text_PIle", typeof(Text));
                At(m_Canvas, "InformationShow/All/menu", typeof(Button));
                At(m_Canvas, "InformationShow/All/menu/Name", typeof(Text));
                At(m_Canvas, "InformationShow/All/Image/closeUI", typeof(Button));
                At(m_Canvas, "BackBtn", typeof(Button));
                At(m_Canvas, "InformationShow/All/menu/ImageBG/Scroll View/Viewport/ContentText");
                // DownIcon starts inactive.
                At(m_Canvas, "InformationShow/All/menu/ImageBG/DownIcon").SetActive(false);
                At(m_Canvas, "InformationShow/All/menu/ImageBG/UpIcon");
                // CutItem shows excavation and FillItem shows fill, each with a ring, a
                // percentage, and plan and actual figures.
                foreach (string item in new[] { "CutItem", "FillItem" })
                {
                    At(m_Canvas, "InformationShow/All/Panel/" + item + "/circle/circleProcessBar", typeof(Image));
                    foreach (string text in new[] { "circle/circleProcessBar/Text", "plan", "actual" }) At(m_Canvas, "InformationShow/All/Panel/" + item + "/" + text, typeof(Text));
                }
                // The row template: UI_RoadProg clones it under ContentText once per list entry.
                var row = new GameObject("ListItem", typeof(Button));
                At(row.transform, "Name", typeof(Text));
                At(row.transform, "Cid", typeof(Text));
                m_Canvas.gameObject.AddComponent<UI_RoadProg>().ListUIPerfab = row;
                var rili = At(m_Canvas, "InformationShow/All/rili").transform;
                var picker = rili.gameObject.AddComponent<RoadDataPicker>();
                // The picker's start and end texts are assigned directly instead of being looked
                // up.
                picker.startTime = At(rili, "Text_StartDate", typeof(Text)).GetComponent<Text>();
                picker.endTime = At(rili, "Text_EndDate", typeof(Text)).GetComponent<Text>();
                At(rili, "DatePicker", typeof(Text));
                At(rili, "Calendar", typeof(Calendar));
                At(rili, "PickButton", typeof(Button));
                // The controller shades the model parts with the two shaders the tests compare
                // against.
                var controller = new GameObject("RoadProgController").AddComponent<RoadProgController>();
                controller.matTransparent = m_Transparent;
                controller.matXRay = m_XRay;
            });
        }

        /// <summary>
        /// The loaded model is the only object with XAutoUnload; SingleOrDefault returns null when
        /// there is none and throws when there are several.
        /// </summary>
        static GameObject LoadedModel() => UnityEngine.Object.FindObjectsOfType<XAutoUnload>().Select(a => a.gameObject).SingleOrDefault();

        /// <summary>
        /// The root's direct children, in order.
        /// </summary>
        static Transform[] Parts(GameObject model, string root) => model.transform.Find(root).Cast<Transform>().ToArray();

        static Shader ShaderOf(Transform part)
        {
            // Also asserts alpha 0.2, so every part checked is tinted translucent as well as
            // shaded.
            Material material = part.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(0.2f, material.color.a);
            return material.shader;
        }

        [Fact]
        public void RoadReplyLoadsModelOfItsTypeFillsPanelAndListRowsLoadTheirProject()
        {
            using (var web = new WebServer())
            {
                StartScreen(web, Road(1, "路基", 1200, 500));
                Transform content = m_Canvas.Find("InformationShow/All/menu/ImageBG/Scroll View/Viewport/ContentText");
                // Waits for both the road reply (1200 to 500 gives 700) and the two rows.
                Assert.True(Engine.RunUntil(() => Text("UI_RoadProg/Text_TotalLength") == "700米" && content.childCount == 2));
                // Only the prefix is matched because endtime depends on today's date; pid is sent
                // as 0.
                Assert.Contains(web.Requests, r => r.StartsWith("GET progress.example/GetRoadData?uid=7&cid=3&pid=0&begintime=2024-01-01&endtime="));
                // This request sends uid=1 and the stored PID.
                Assert.Contains("GET progress.example/ChildProjectType?pid=5&uid=1", web.Requests);

                // Excavation 140 of 400: of four parts only the first is done (1/4 < 0.35).
                GameObject model = LoadedModel();
                Assert.Equal("Excavation", model.name);
                Transform[] parts = Parts(model, "Excavation");
                // Only the done part gets outline color index 1.
                Assert.Equal(new[] { 1, 0, 0, 0 }, parts.Select(p => p.GetComponent<Outline>().color));
                // The done part is transparent and the three not done are x-ray.
                Assert.Equal(new[] { m_Transparent, m_XRay, m_XRay, m_XRay }, parts.Select(ShaderOf));

                Assert.Equal("700米", Text("UI_RoadProg/Text_TotalLength"));
                // Piles are written as K, the thousands, a plus sign and the remainder in three
                // digits: 1200 gives K1+200 and 500 gives K0+500.
                Assert.Equal("K1+200 — K0+500", Text("UI_RoadProg/Text_PIle"));
                // The heading shows the name one character per line.
                Assert.Equal("路\n基\n", Text("headings/HiddenOrDisplay/current_name"));
                Assert.Equal("路基", Text("InformationShow/All/menu/Name"));
                Assert.Equal("35%", Text("InformationShow/All/Panel/CutItem/circle/circleProcessBar/Text"));
                Assert.Equal(0.35f, m_Canvas.Find("InformationShow/All/Panel/CutItem/circle/circleProcessBar").GetComponent<Image>().fillAmount);
                Assert.Equal("400", Text("InformationShow/All/Panel/CutItem/plan"));
                Assert.Equal("140", Text("InformationShow/All/Panel/CutItem/actual"));
                Assert.Equal("30%", Text("InformationShow/All/Panel/FillItem/circle/circleProcessBar/Text"));
                Assert.Equal("60", Text("InformationShow/All/Panel/FillItem/actual"));
                Assert.Equal("2024-01-01", Text("InformationShow/All/rili/Text_StartDate"));
                // The end date defaults to yesterday.
                Assert.Equal(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), Text("InformationShow/All/rili/Text_EndDate"));
                Assert.Equal(new[] { "路基一标", "路基二标" }, content.Cast<Transform>().Select(r => r.Find("Name").GetComponent<Text>().text));
                // Cid shows the entry's id, 4 for the second row.
                Assert.Equal("4", content.GetChild(1).Find("Cid").GetComponent<Text>().text);

                // The headings button opens the detail panel; a row closes the list and loads its project.
                m_Canvas.Find("headings").GetComponent<Button>().onClick.Invoke();
                Assert.True(m_Canvas.Find("InformationShow").gameObject.activeSelf);
                // The reply is replaced before the row is clicked, so the reload returns the new
                // name.
                web.Serve("progress.example/GetRoadData", Road(1, "路基二标", 1200, 500));
                content.GetChild(1).GetComponent<Button>().onClick.Invoke();
                // The click hides the list at once, before any reply arrives.
                Assert.False(m_Canvas.Find("InformationShow/All/menu/ImageBG/Scroll View").gameObject.activeSelf);
                // model == null uses Unity's comparison for a destroyed object, so the old model
                // is gone and a new one is loaded.
                Assert.True(Engine.RunUntil(() => model == null && LoadedModel() != null && Text("InformationShow/All/menu/Name") == "路基二标"));
                Assert.Contains(web.Requests, r => r.StartsWith("GET progress.example/GetRoadData?uid=7&cid=4&"));
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void PickedPeriodRequestsAgainAndReachesTheScreen()
        {
            using (var web = new WebServer())
            {
                StartScreen(web, Road(1, "路基", 1200, 500));
                Assert.True(Engine.RunUntil(() => Text("UI_RoadProg/Text_TotalLength") == "700米"));
                // The next reply is of type 3 with piles 2000 to 3500, which gives 1500.
                web.Serve("progress.example/GetRoadData", Road(3, "互通", 2000, 3500));

                // The user opens the detail panel (hidden at start) and then the calendar.
                m_Canvas.Find("headings").GetComponent<Button>().onClick.Invoke();
                Transform rili = m_Canvas.Find("InformationShow/All/rili");
                rili.Find("PickButton").GetComponent<Button>().onClick.Invoke();
                Assert.True(rili.Find("Calendar").gameObject.activeSelf);
                // Child 10 is a day button; picking it closes the calendar and writes that day
                // into DatePicker.
                rili.Find("Calendar").GetChild(10).GetComponent<Button>().onClick.Invoke();
                Assert.False(rili.Find("Calendar").gameObject.activeSelf);
                Assert.Equal(new CalendarData().Days(DateTime.Today)[10].ToString("yyyy-MM-dd"), rili.Find("DatePicker").GetComponent<Text>().text);
                // One press after the pick opens the calendar again.
                rili.Find("PickButton").GetComponent<Button>().onClick.Invoke();
                Assert.True(rili.Find("Calendar").gameObject.activeSelf);

                // Both kinds of work: the combined model, where done fill parts get the x-ray shader.
                Assert.True(Engine.RunUntil(() => Text("UI_RoadProg/Text_TotalLength") == "1500米"));
                // The second request uses the same begintime and cid as the first.
                Assert.Equal(2, web.Requests.Count(r => r.StartsWith("GET progress.example/GetRoadData?uid=7&cid=3&pid=0&begintime=2024-01-01&endtime=")));
                GameObject model = LoadedModel();
                Assert.Equal("watianfang", model.name);
                // Excavation 140 of 400 gives one done part, as before.
                Assert.Equal(new[] { m_Transparent, m_XRay, m_XRay, m_XRay }, Parts(model, "Excavation").Select(ShaderOf));
                // Fill 60 of 200 is 0.3, so one part is done (1/4 < 0.3); here the done fill part
                // is x-ray and the others transparent, the reverse of excavation.
                Assert.Equal(new[] { m_XRay, m_Transparent, m_Transparent, m_Transparent }, Parts(model, "Fill").Select(ShaderOf));
                Assert.Equal(new[] { 1, 0, 0, 0 }, Parts(model, "Fill").Select(p => p.GetComponent<Outline>().color));
                Assert.Equal("互通", Text("InformationShow/All/menu/Name"));
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void ModelWithoutRootFinishIsTintedButLeavesThePanel()
        {
            using (var web = new WebServer())
            {
                // Type 2 loads the Fill model, which has no RootFinish.
                StartScreen(web, Road(2, "路基", 1200, 500));
                Assert.True(Engine.RunUntil(() => Errors.Count > 0));
                Assert.Equal("Can not find RootFinish!", Errors.Single());
                // The fill parts are still shaded after the error.
                Assert.Equal(new[] { m_XRay, m_Transparent, m_Transparent, m_Transparent }, Parts(LoadedModel(), "Fill").Select(ShaderOf));
                // The panel is not filled, so the total length text stays empty.
                Assert.Equal("", Text("UI_RoadProg/Text_TotalLength"));
            }
        }
    }
}
