/*
 * Drives the tunnel progress screen end to end. Open serves canned asset bundles, a progress reply
 * and a tunnel list from a WebServer and sets the player prefs used as ids. It starts the resource
 * manager, loads scene BIMTunnel1 built by BuildScene, and pumps frames until the screen shows.
 * BuildScene lays out the object tree GetExcavationWay and its date pickers and tunnel list find
 * by name, and binds their shared fields. Tests read back labels, the 14 progress circles,
 * colours, recorded requests and the no-data dialog. Several replace a reply mid-test to check
 * that a pick requests again.
 */
using System;
using System.Linq;
using ElneBex.Runtime;
using SpringGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests;
/// <summary>Job 12: the tunnel progress screen (scene BIMTunnel1).</summary>
public class TunnelProgressTests : EngineTest
{
    /// <summary>
    /// Assets is the bundle path the resource manager fetches its manifest and prefabs from.
    /// </summary>
    const string Root = "pm.example/pmwork/html/pmcenter/webgis/ProjectAsset", Assets = Root + "/AssetBundles/";
    const string Progress = "pm.example/ProgressCompare_pc_v1";
    /// <summary>
    /// Menu holds the tunnel and section dropdowns; From and To are the period's start and end
    /// labels.
    /// </summary>
    const string Menu = "InformationShow/UIPrefab/All/menu/", Info = "AoneWayInformation/", From = "rili/Start/DatePickerText", To = "rili/End/DatePickerText";
    /// <summary>
    /// Each stage prefix names a percent label, plan and fact labels and a fill image on the
    /// canvas, plus an image per tunnel item.
    /// </summary>
    static readonly string[] Stages = { "sd", "xd", "yg", "ec" };
    /// <summary>
    /// Both ends of the first period are yesterday, as the first request asserts.
    /// </summary>
    static readonly string Yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
    Transform m_Canvas, m_Model, m_Terrain;

    /// <summary>
    /// Reply() with no sections gives an empty ext array, the no-data case.
    /// </summary>
    static string Reply(params string[] sections) => $$"""{"state":true,"ext":[{{string.Join(",", sections)}}]}""";

    // A section of tunnel cid id/10 (2800 m); p: fact, percent, plan of the four stages, 0 when left out.
    static string Section(int id, int workDirection, double advance, string plans, params double[] p) =>
        $$"""{"workDirection":{{workDirection}},"data":{"modledata":{"name":"大坪隧道","length":2800,"uploadNameList":[{"cid":{{id / 10}},"uploadName":"S{{id}}","uploadNameId":{{id}},""" +
        $$"""  "sd_length_f":{{advance}},"sdlczh_f":12650.5,"sdlczh_p":12600}]},"planList":[{{plans}}],"progressdata":[{{string.Join(",", p.Concat(new double[12]).Chunk(3).Take(4).Select(f =>
            $$"""{"fact":{{f[0]}},"percent":{{f[1]}},"plan":{{f[2]}}""" + "}"))}}]""" + "}}";

    /// <summary>
    /// Cid 3, id 31, direction 2, 650 m advanced; plan 120 against fact 80.5 gives 39.5 m; stages
    /// sd 50/100 at 0.5, xd 80/80, yg 90/60 at 0.456, ec empty.
    /// </summary>
    static readonly string Entrance = Section(31, 2, 650, """{"planTime":"2024-05","planLength":120,"length_fact":80.5}""", 50, 0.5, 100, 80, 0.8, 80, 90, 0.456, 60, 0, 0, 0);
    /// <summary>
    /// Cid 3, id 32, direction 1, 400 m advanced, no plans and all four stages zero.
    /// </summary>
    static readonly string Exit = Section(32, 1, 400, "");
    /// <summary>
    /// Adds the shaft's pile right after the tunnel length.
    /// </summary>
    static string Shaft(string section, double pile) => section.Replace("\"length\":2800", "\"length\":2800,\"inclinedShaftLocation\":" + pile);

    /// <summary>
    /// A prefab node as JSON: one UnityEngine component and nested child nodes.
    /// </summary>
    static string Node(string name, string type, string children = "") =>
        $$"""{"name":"{{name}}","components":[{"type":"UnityEngine.{{type}}"}],"children":[{{children}}]}""";
    static string Bundle(string name, string node) => $$"""{"assets":[{"name":"{{name}}.prefab","prefab":{{node}}}]}""";

    GameObject Obj(string path) => m_Canvas.Find(path).gameObject;
    Text Label(string path) => m_Canvas.Find(path).GetComponent<Text>();
    string[] Texts(params string[] paths) => paths.Select(p => Label(p).text).ToArray();
    Button Button(string path) => m_Canvas.Find(path).GetComponent<Button>();

    // App start's managers, then scene BIMTunnel1 laid out as its code looks it up; runs until shown.
    WebServer Open(string progress, Func<bool> shown)
    {
        // Creating the server sets UNITY_WEB_ROOT, so the fixed hosts below reach it.
        var web = new WebServer();
        // The manifest lists both prefabs with no dependencies.
        web.Serve(Assets + "WebGL", """{"manifest":{"default.prefab":[],"dialog.prefab":[]}}""");
        web.Serve(Assets + "default.prefab", Bundle("default", Node("Default", "MeshRenderer")));
        // The dialog's Title, Msg and Sure children are what the no-data test reads and clicks.
        web.Serve(Assets + "dialog.prefab", Bundle("dialog", Node("Dialog", "RectTransform", Node("Title", "UI.Text") + "," + Node("Msg", "UI.Text") + "," + Node("Sure", "UI.Button"))));
        web.Serve(Progress, progress);
        // Tunnel 3 matches the CID pref, so its name fills the tunnel labels; tunnel 2 is the one
        // picked later.
        web.Serve("pm.example/ChildProjectType", """{"state":true,"ext":{"list":{"sd":[{"id":2,"name":"小河隧道"},{"id":3,"name":"大坪隧道(左线)"}]}}}""");
        // UID and CID show up as uid and cid in the request queries.
        PlayerPrefs.SetInt("UID", 7);
        PlayerPrefs.SetInt("PID", 5);
        PlayerPrefs.SetInt("CID", 3);
        // Kept across scene loads, like the app's own manager.
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("XHttpManager", typeof(XHttpManager)));
        bool ready = false;
        // Bundles must be ready before the scene loads, so the engine is pumped until the callback
        // fires.
        XResourceManager.Initialize("https://" + Root, () => ready = true);
        Assert.True(Engine.RunUntil(() => ready));
        // An empty BIM scene gives the dialog's back navigation somewhere to go.
        Engine.RegisterScene("BIM", () => { });
        Engine.RegisterScene("BIMTunnel1", BuildScene);
        SceneManager.LoadScene("BIMTunnel1");
        // RunUntil returns false when the condition never holds, failing the test rather than
        // hanging.
        Assert.True(Engine.RunUntil(() => m_Canvas != null && shown()));
        return web;
    }

    void BuildScene()
    {
        // The tag makes it Camera.main, whose TBOrbit pan offset the section pick moves.
        new GameObject("Main Camera", typeof(Camera), typeof(TBOrbit)) { tag = "MainCamera" };
        m_Model = new GameObject("Model").transform;
        // Circle i sits at x 10·i under both parents; child order is the order Circles reads.
        for (int i = 0; i < 14; i++)
            foreach (string state in new[] { "completed/", "Not_completed/" }) At(m_Model, state + i).transform.position = new Vector3(10 * i, 0, 0);
        // The screen places the Entrance and Exit clones under SDRoot.
        new GameObject("SDRoot");
        m_Terrain = new GameObject("Terrain").transform;
        // Loaded waits for the terrain root to get one child.
        m_Terrain.gameObject.AddComponent<TerrinManager>().terrinRoot = m_Terrain;
        // Row template for both dropdowns and the plan list.
        var item = new GameObject("Item", typeof(Button));
        foreach (string text in new[] { "Name", "Cid", "Month", "Meters" }) At(item.transform, text, typeof(Text));
        // Tunnel item templates; each stage image carries the seven mark texts.
        GameObject entrance = new GameObject("Entrance"), exit = new GameObject("Exit");
        foreach (GameObject tunnel in new[] { entrance, exit })
            foreach (string stage in Stages)
            {
                string image = "Current/data/" + stage.ToUpper() + "/Image";
                At(tunnel.transform, image, typeof(Image));
                foreach (string text in Marks(stage)) At(tunnel.transform, image + "/" + text, typeof(Text));
            }

        m_Canvas = new GameObject("TotalCanvas").transform;
        foreach (string path in new[] { "BackBtn", "headings", "Open", "InformationShow/UIPrefab/All/Image/closeUI", Menu + "tunnelName", Menu + "SecName", "rili/Start/PickButton", "rili/End/PickButton" })
            At(m_Canvas, path, typeof(Button));
        foreach (string path in new[] { "headings/Name", Info + "TotalLenght", Info + "zhuanghao", Info + "Construction", "PhonePanel/Name", "PhonePanel/Length",
            "PhonePanel/Pile", Menu + "tunnelName/Name", Menu + "SecName/Name", From, To }.Concat(Stages.SelectMany(s => new[] { s + "_perent_num", s + "_plan", s + "_fact" })))
            At(m_Canvas, path, typeof(Text));
        foreach (string stage in Stages) At(m_Canvas, stage + "_perent", typeof(Image));
        At(m_Canvas, "Image/ScrollView/Viewport/Content");
        At(m_Canvas, "InformationShow/List");
        foreach (string list in new[] { "ImageBG/", "SecSelectList/" })
            foreach (string path in new[] { "Scroll View/Viewport/ContentText", "DownIcon", "UpIcon" }) At(m_Canvas, Menu + list + path, typeof(RectTransform));
        // Added after the tree exists, since its fields are bound to objects inside it.
        var screen = m_Canvas.gameObject.AddComponent<GetExcavationWay>();
        screen.ScrollViewItem = item;
        screen.Entrance = entrance;
        screen.Exit = exit;
        screen.ImageBG = Obj(Menu + "ImageBG");
        screen.SecSelectList = Obj(Menu + "SecSelectList");
        screen.DownIcon = Obj(Menu + "SecSelectList/DownIcon");
        screen.UpIcon = Obj(Menu + "SecSelectList/UpIcon");
        screen.currentSecondName = Label(Menu + "SecName/Name");
        screen.TimeStart = screen.DatetimeText_1 = Label(From);
        screen.TimeEnd = screen.DatetimeText_2 = Label(To);
        screen.ListPerfab = Obj("InformationShow/List");
        screen.InformationPrefab = Obj("InformationShow/UIPrefab");
        // Each public IDataCache field with an underscore, such as a stage's percent label, is
        // bound to the canvas object of the same name; Text fields get the label, others the
        // object.
        foreach (var field in typeof(IDataCache).GetFields().Where(f => f.Name.Contains('_')))
            field.SetValue(screen, field.FieldType == typeof(Text) ? Label(field.Name) : Obj(field.Name));
        screen.currentTunnelName = Label("headings/Name");
        screen.currentTunnelName1 = Label(Menu + "tunnelName/Name");
        Button("Open").onClick.AddListener(screen.Hidden_Display_click);

        // The pickers and the tunnel list share the screen's references, the list with its own icons.
        foreach (string picker in new[] { "rili/Start", "rili/End" })
        {
            At(m_Canvas, picker + "/Calendar", typeof(Calendar));
            var datePicker = Share<DatePicker>(screen, picker);
            // Both pickers write to the same start and end labels as the screen.
            datePicker.cander1 = screen.TimeStart;
            datePicker.cander2 = screen.TimeEnd;
        }
        var tunnelList = Share<initMessage>(screen, Menu.TrimEnd('/'));
        tunnelList.textName = tunnelList.show_text = screen.currentTunnelName1;
        tunnelList.day1 = screen.TimeStart;
        tunnelList.day2 = screen.TimeEnd;
        // The tunnel list gets the ImageBG icons; the screen's section list keeps its own.
        tunnelList.DownIcon = Obj(Menu + "ImageBG/DownIcon");
        tunnelList.UpIcon = Obj(Menu + "ImageBG/UpIcon");
        // Hidden until the Open button shows it.
        Obj("InformationShow/UIPrefab").SetActive(false);
    }

    T Share<T>(IDataCache screen, string path) where T : IDataCache
    {
        var part = At(m_Canvas, path, typeof(T)).GetComponent<T>();
        // Every public IDataCache field is copied, so the part sees the same objects as the
        // screen.
        foreach (var field in typeof(IDataCache).GetFields()) field.SetValue(part, field.GetValue(screen));
        return part;
    }

    /// <summary>
    /// The screen has shown once the total length and heading are filled and the terrain has
    /// loaded.
    /// </summary>
    bool Loaded() => Label(Info + "TotalLenght").text != "" && Label("headings/Name").text != "" && m_Terrain.childCount == 1;
    /// <summary>
    /// Each stage reads "percent fact/plan", for example "50% 50/100".
    /// </summary>
    string[] StageLabels() => Stages.Select(s => Label(s + "_perent_num").text + " " + Label(s + "_fact").text + "/" + Label(s + "_plan").text).ToArray();
    /// <summary>
    /// One digit per circle, in child order: 1 when active, 0 when not.
    /// </summary>
    string Circles(string state) => string.Concat(m_Model.Find(state).Cast<Transform>().Select(c => c.gameObject.activeSelf ? 1 : 0));
    Transform[] Rows(string list) => m_Canvas.Find(Menu + list + "/Scroll View/Viewport/ContentText").Cast<Transform>().ToArray();
    static string Pair(Transform row, string first, string second) => row.Find(first).GetComponent<Text>().text + " " + row.Find(second).GetComponent<Text>().text;
    string[] Entries(string list) => Rows(list).Select(e => Pair(e, "Name", "Cid")).ToArray();
    /// <summary>
    /// The seven texts on each stage image of a tunnel item.
    /// </summary>
    static string[] Marks(string s) => new[] { "difference", "factValue", "desValue", s + "_fac_name", s + "_des_name", s + "_cumulative_penetration", s + "_surplus" };

    [Fact]
    public void ProgressAndTunnelListRepliesFillTheScreen()
    {
        // Disposing the server at the end clears UNITY_WEB_ROOT for the next test.
        using var web = Open(Reply(Entrance, Exit), Loaded);
        // The first request carries pid=0 and the default one-day period.
        Assert.Contains($"GET {Progress}?uid=7&cid=3&pid=0&begintime={Yesterday}&endtime={Yesterday}&type=1", web.Requests);
        Assert.Contains(web.Requests, r => r.StartsWith("GET pm.example/ChildProjectType?uid=7&"));
        // Remaining advance is 2800 − 650 − 400 = 1750 m.
        Assert.Equal(new[] { "1750米", "正在施工!", "大坪隧道", "总长度：2800米", "剩余进尺：1750米" },
            Texts(Info + "zhuanghao", Info + "Construction", "PhonePanel/Name", "PhonePanel/Length", "PhonePanel/Pile"));

        // 200 m a circle: entrance 650 m fills 0-2, marker on 3; exit 400 m fills 13-12, marker on 11.
        Assert.Equal("11100000000011", Circles("completed"));
        // Markers 3 and 11 are off in both rows; every other circle is on in exactly one.
        Assert.Equal("00001111111000", Circles("Not_completed"));
        Transform[] items = GameObject.Find("SDRoot").transform.Cast<Transform>().ToArray();
        // Each item sits at its marker circle: index 3 at x 30, index 11 at x 110.
        Assert.Equal(new[] { "Entrance(Clone) 30", "Exit(Clone) 110" }, items.Select(i => i.name + " " + i.Find("Current").position.x));
        Transform[] sd = items.Select(i => i.Find("Current/data/SD/Image")).ToArray();
        // Difference 12650.5 − 12600 = 50.5; advanced 650, left 2800 − 650 = 2150.
        Assert.Equal(new[] { "50.5米", "12+650.5", "12+600", "YK", "YK", "650米", "2150米" }, Marks("sd").Select(t => sd[0].Find(t).GetComponent<Text>().text));
        // Seen from the exit the same piles are behind plan.
        Assert.Equal("-50.5米", sd[1].Find("difference").GetComponent<Text>().text);
        // The entrance, ahead of plan, keeps a translucent dark image; the exit, behind, turns
        // red.
        Assert.Equal(new Color[] { new Color32(0, 0, 0, 87), new Color32(233, 55, 55, 171) }, sd.Select(i => i.GetComponent<Image>().color));

        // The single plan row shows 120 − 80.5 = 39.5 m still to do.
        Assert.Equal("2024-05 39.5米", Pair(m_Canvas.Find("Image/ScrollView/Viewport/Content").Cast<Transform>().Single(), "Month", "Meters"));
        Assert.Equal(new[] { "S31 31", "S32 32" }, Entries("SecSelectList"));
        // A percent of 0.456 shows as 45.6%; the empty ec stage shows 0% 0/0.
        Assert.Equal(new[] { "50% 50/100", "80% 80/80", "45.6% 90/60", "0% 0/0" }, StageLabels());
        Assert.Equal(new Color[] { new Color32(231, 95, 45, 255), Color.white, new Color32(0, 187, 236, 255), Color.white }, Stages.Select(s => Obj(s + "_perent").GetComponent<Image>().color));
        // The fill follows the sd percent, 0.5.
        Assert.Equal(0.5f, Obj("sd_perent").GetComponent<Image>().fillAmount);

        // The heading stacks one character per line but keeps the bracketed part together.
        Assert.Equal(new[] { "大\n坪\n隧\n道\n(左线)", "大坪隧道(左线)" }, Texts("headings/Name", Menu + "tunnelName/Name"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void SectionDateAndTunnelPicksRequestAgain()
    {
        using var web = Open(Reply(Entrance, Exit), Loaded);
        // A section pick asks for the shown period, shows the section's stages and moves the camera to its marker.
        web.Serve(Progress, Reply(Section(31, 2, 650, "", 10, 0.1, 20), Exit));
        Rows("SecSelectList")[0].GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => StageLabels()[0] == "10% 10/20"));
        // The section request has no pid and puts cid first.
        Assert.Contains($"GET {Progress}?cid=3&uid=7&begintime={Yesterday}&endtime={Yesterday}&type=1", web.Requests);
        // Section 31's marker is circle 3, at x 30.
        Assert.Equal(new Vector3(30, 0, 0), Camera.main.GetComponent<TBOrbit>().IdealPanOffset);

        // A day picked on the start calendar starts the period and asks again; a failed request changes nothing.
        Action pick = () =>
        {
            Button("rili/Start/PickButton").onClick.Invoke();
            m_Canvas.Find("rili/Start/Calendar").GetChild(10).GetComponent<Button>().onClick.Invoke();
        };
        // Start-calendar picks go to another host, first answered with a 500.
        web.Serve("progress.example/ProgressCompare_pc_v1", "down", 500);
        pick();
        // The failure is printed to the console, which the harness captures in Output.
        Assert.True(Engine.RunUntil(() => Output.Contains("错误信息：500")));
        web.Serve("progress.example/ProgressCompare_pc_v1", Reply(Section(31, 2, 650, "", 70, 0.7, 20)));
        pick();
        // The eleventh cell of today's grid is the day clicked on the start calendar.
        string day = new CalendarData().Days(DateTime.Today)[10].ToString("yyyy-MM-dd");
        Assert.True(Engine.RunUntil(() => StageLabels()[0] == "70% 70/20"));
        // Only the start moves; the end stays yesterday.
        Assert.Contains($"GET progress.example/ProgressCompare_pc_v1?uid=7&cid=3&begintime={day}&endtime={Yesterday}&type=1", web.Requests);

        // The tunnel list, opened after the list reply and sized to its items, asks for the picked tunnel, whose plan replaces the last.
        web.Serve(Progress, Reply(Section(21, 2, 2800, """{"planTime":"2024-06","planLength":50,"length_fact":50}""")));
        Button("Open").onClick.Invoke();
        // One frame lets the opened list build its rows.
        Engine.Frame();
        Assert.Equal(new[] { "小河隧道 2", "大坪隧道(左线) 3" }, Entries("ImageBG"));
        // Two rows give a height of 200.
        Assert.Equal(200, m_Canvas.Find(Menu + "ImageBG/Scroll View/Viewport/ContentText").GetComponent<RectTransform>().sizeDelta.y);
        Rows("ImageBG")[0].GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => Label(Info + "Construction").text == "施工完成!"));
        // The picked tunnel's id becomes cid, and the picked start day is kept.
        Assert.Contains($"GET {Progress}?uid=7&cid=2&pid=0&begintime={day}&endtime={Yesterday}&type=1", web.Requests);
        // A full advance fills all 14 circles.
        Assert.Equal("11111111111111", Circles("completed"));
        Assert.Equal("小河隧道", Label(Menu + "tunnelName/Name").text);
        // Plan 50 against fact 50 leaves 0 m.
        Assert.Equal("2024-06 0米", Pair(m_Canvas.Find("Image/ScrollView/Viewport/Content").Cast<Transform>().Single(), "Month", "Meters"));

        // A section of the finished tunnel, which has no marker to move to, still asks again.
        web.Serve(Progress, Reply(Section(21, 2, 2800, "", 90, 0.9, 20)));
        // The finished tunnel's section list still holds section 21 as its first row.
        Rows("SecSelectList")[0].GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => StageLabels()[0] == "90% 90/20"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ShaftSplitsTheCirclesAtTheEntranceSectionListedSecond()
    {
        // The entrance face 1400 m from the shaft (round(0.5 * 100 / 14) = 4) splits at 13 - 4 = 9:
        // the exit fills 9-8 with its marker on 7, the entrance fills 10-12 with its marker on 13.
        using var web = Open(Reply(Shaft(Exit, 12650.5), Shaft(Entrance, 11250.5)), Loaded);
        // Markers 7 and 13 are off in both rows.
        Assert.Equal("00000000111110", Circles("completed"));
        Assert.Equal("11111110000000", Circles("Not_completed"));
    }

    [Fact]
    public void ExitSectionWithShaftAndOneStageFillsFromTheExit()
    {
        // The Replace drops every trailing all-zero stage, leaving only sd in progressdata.
        using var web = Open(Reply(Shaft(Section(32, 1, 400, "", 30, 0.3, 60), 12650.5).Replace(""",{"fact":0,"percent":0,"plan":0}""", "")), Loaded);
        // The exit's 400 m fills circles 12 and 13; circle 11 is off in both rows.
        Assert.Equal("00000000000011", Circles("completed"));
        Assert.Equal("11111111111000", Circles("Not_completed"));
        // Stages missing from the reply show as zero.
        Assert.Equal(new[] { "30% 30/60", "0% 0/0", "0% 0/0", "0% 0/0" }, StageLabels());
    }

    [Fact]
    public void EmptyReplyShowsNoDataDialogThatGoesBack()
    {
        // The empty ext never fills the labels, so the wait is for the dialog clone under the
        // canvas.
        using var web = Open(Reply(), () => m_Canvas.Find("Dialog(Clone)") != null);
        Transform dialog = m_Canvas.Find("Dialog(Clone)");
        Assert.Equal("提示 暂无数据", Pair(dialog, "Title", "Msg"));
        // With no sections both lengths read 0.
        Assert.Equal(new[] { "总长度：0米", "剩余进尺：0米" }, Texts("PhonePanel/Length", "PhonePanel/Pile"));
        dialog.Find("Sure").GetComponent<Button>().onClick.Invoke();
        // Sure goes back to scene BIM.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "BIM"));
        Assert.Empty(Errors);
    }
}
