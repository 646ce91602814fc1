using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// Job 2: the app's loading scene readies the resource manager, tells the activity, then loads the
    /// scene of the page's type while the progress bar counts to 100%.
    /// </summary>
    public class AppStartTests : EngineTest
    {
        [Fact]
        public void AppStartTellsTheActivityThenTypeTwoLoadsTheBridgeSceneAfterTheBarReaches100()
        {
            using var web = new WebServer { Folder = WebServer.StubsWww };
            Player.PlayerScenes.Register();
            Player.PlayerScenes.BuildFirstScene("App");
            var slider = GameObject.Find("LoadOneSecens/Slider").GetComponent<Slider>();
            var text = GameObject.Find("LoadOneSecens/Text").GetComponent<Text>();
            Assert.True(Engine.RunUntil(() => Output.Contains("Android AndroidExcuteCommand(102)")), Output);
            Assert.Contains("GET pm.example/pmwork/html/pmcenter/webgis/ProjectAsset/AssetBundles/WebGL", web.Requests);

            Page("5#@1,13,195,2");
            Assert.Equal(new[] { 1, 13, 195, 2 }, new[] { "UID", "PID", "CID", "Type" }.Select(PlayerPrefs.GetInt));

            // One percent a frame; the scene waits for the bar.
            Assert.True(Engine.RunUntil(() => text.text == "50%"));
            Assert.Equal(0.5f, slider.value);
            Assert.NotEqual("BIMqiao", SceneManager.GetActiveScene().name);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "BIMqiao"));
            Assert.Equal("100%", text.text);
            Assert.Equal(1f, slider.value);
            Assert.Empty(Errors);
        }
    }
}
