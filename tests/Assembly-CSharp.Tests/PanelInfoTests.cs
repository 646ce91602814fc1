/*
 * These tests cover PanelInfoManager, the popup that shows one structure's info and opens its BIM
 * scene. StartPanel serves the project list, sets PID and UID, builds the panel's named children
 * and keeps XHttpManager disabled so the list request is held back. Each test calls Show with a
 * type and an InfoMd, then checks the texts, colours and position. Enabling the manager lets the
 * list arrive, and a click on the BIM button then stores NAME and CID and loads the scene.
 */
using System;
using System.Linq;
using ElneBex.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>Job 15: the structure info popup, its BIM button and Hide.</summary>
    public class PanelInfoTests : EngineTest
    {
        /// <summary>
        /// The list reply holds the lj, ql and sd groups; the tunnel is expected to take its CID
        /// from sd (9) and the bridge from ql (8).
        /// </summary>
        const string List = "{\"state\":true,\"ext\":{\"list\":{\"lj\":[{\"id\":3,\"name\":\"路基一标\"}],\"ql\":[{\"id\":8,\"name\":\"大桥\"}],\"sd\":[{\"id\":9,\"name\":\"隧道\"}]}}}";
        /// <summary>
        /// Six colours with distinct red values let the tests tell which index was applied.
        /// </summary>
        readonly Color[] m_Colors = Enumerable.Range(0, 6).Select(i => new Color(i / 10f, 0, 0)).ToArray();
        Transform m_Panel;
        XHttpManager m_Http;

        string Text(string path) => m_Panel.Find("BG/" + path).GetComponent<Text>().text;
        Color ColorOf(string path) => m_Panel.Find(path).GetComponent<Image>().color;

        /// <summary>The objects PanelInfoManager looks up, its colours, and the list reply; the request waits until Send.</summary>
        PanelInfoManager StartPanel(WebServer web)
        {
            web.Serve("pm.example/ChildProjectType", List);
            PlayerPrefs.SetInt("PID", 5);
            PlayerPrefs.SetInt("UID", 7);
            Engine.RegisterScene("BIMTunnel1", () => { });
            Engine.RegisterScene("BIMqiao", () => { });
            PanelInfoManager manager = null;
            Engine.Build(() =>
            {
                m_Http = new GameObject("XHttpManager").AddComponent<XHttpManager>();
                // Disabling the component keeps its per-frame work from running.
                m_Http.enabled = false;
                m_Panel = At(new GameObject("Canvas").transform, "PanelInfo").transform;
                At(m_Panel, "BG", typeof(Image));
                At(m_Panel, "BG/BtnBIM", typeof(Button), typeof(Image));
                foreach (string text in new[] { "TextName", "TextPileT/TextPile", "TextLengthT/TextLength", "TextRockT", "TextRockT/TextRock" }) At(m_Panel, "BG/" + text, typeof(Text));
                manager = new GameObject("PanelInfoManager").AddComponent<PanelInfoManager>();
                manager.colors = m_Colors;
            });
            // One frame runs the startup of the newly built components.
            Engine.Frame();
            return manager;
        }

        void Click() => m_Panel.Find("BG/BtnBIM").GetComponent<Button>().onClick.Invoke();

        /// <summary>Lets the list request go out and clicks until the button acts on the reply.</summary>
        void ClickOnceListArrived()
        {
            m_Http.enabled = true;
            // The reply takes an unknown number of frames to arrive, so the button is clicked
            // every frame until NAME is set.
            Assert.True(Engine.RunUntil(() => { Click(); return PlayerPrefs.HasKey("NAME"); }));
        }

        [Fact]
        public void TunnelInfoFillsPanelAndButtonOpensTunnelSceneOnceListArrived()
        {
            using (var web = new WebServer())
            {
                PanelInfoManager manager = StartPanel(web);
                Input.mousePosition = new Vector3(100, 200, 0);
                // Type 1 colours BG with index 2 and the button with index 3; type 0 uses indexes
                // 0 and 1, so BG takes type × 2 and the button the next index.
                manager.Show(1, new InfoMd("隧道", "K1+200", "300m", "IV"));

                Assert.Equal(new Vector3(100, 200, 0), m_Panel.position);
                // For a tunnel, TextRockT shows the label "围岩等级：" and TextRock shows the rock
                // grade.
                Assert.Equal(new[] { "隧道", "K1+200", "300m", "围岩等级：", "IV" }, new[] { "TextName", "TextPileT/TextPile", "TextLengthT/TextLength", "TextRockT", "TextRockT/TextRock" }.Select(Text));
                Assert.True(m_Panel.Find("BG/TextRockT/TextRock").gameObject.activeSelf);
                Assert.Equal(m_Colors[2], ColorOf("BG"));
                Assert.Equal(m_Colors[3], ColorOf("BG/BtnBIM"));

                // Before the list arrives the button does nothing.
                Click();
                Engine.Frame();
                Assert.False(PlayerPrefs.HasKey("NAME"));
                Assert.Equal(new Vector3(100, 200, 0), m_Panel.position);

                ClickOnceListArrived();
                Assert.Contains("GET pm.example/ChildProjectType?pid=5&uid=7", web.Requests);
                Assert.Equal("隧道", PlayerPrefs.GetString("NAME"));
                Assert.Equal(9, PlayerPrefs.GetInt("CID"));
                // After the click the panel moves to (-500, 0, 0), the same place Hide moves it
                // to.
                Assert.Equal(new Vector3(-500, 0, 0), m_Panel.position);
                Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "BIMTunnel1"));
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void SecondShowWaitsForHideThenBridgeInfoShowsRockTextAloneAndOpensBridgeScene()
        {
            using (var web = new WebServer())
            {
                PanelInfoManager manager = StartPanel(web);
                var bridge = new InfoMd("大桥", "K2+000", "120m", "预制梁");
                manager.Show(1, new InfoMd("隧道", "K1+200", "300m", "IV"));
                // A second Show while the panel is shown is ignored; it takes effect only after
                // Hide.
                manager.Show(0, bridge);
                Assert.Equal("隧道", Text("TextName"));
                manager.Hide();
                Assert.Equal(new Vector3(-500, 0, 0), m_Panel.position);
                manager.Show(0, bridge);

                Assert.Equal("大桥", Text("TextName"));
                // For a bridge, the fourth field goes into TextRockT and TextRock is hidden.
                Assert.Equal("预制梁", Text("TextRockT"));
                Assert.False(m_Panel.Find("BG/TextRockT/TextRock").gameObject.activeSelf);
                Assert.Equal(m_Colors[0], ColorOf("BG"));
                Assert.Equal(m_Colors[1], ColorOf("BG/BtnBIM"));

                ClickOnceListArrived();
                Assert.Equal(8, PlayerPrefs.GetInt("CID"));
                Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "BIMqiao"));

                Assert.Empty(Errors);
            }
        }
    }
}
