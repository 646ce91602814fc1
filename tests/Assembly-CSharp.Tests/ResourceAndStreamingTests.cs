/*
 * Tests XResourceManager loading bundles from a web server and a local folder, DynamicSceneManager
 * streaming a road config, and LODManager switching between two such roads. The helpers turn JSON
 * text into bundle files keyed by bundle name. StartRemote serves them under Base and initializes
 * the manager, which must report ready before any load is made. Each test then drives the engine
 * with RunUntil or Frames and checks the requests WebServer recorded, the objects that were built,
 * and the Errors log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ElneBex.Runtime;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// Job 11: the resource manager. Scene streaming of job 4 (DynamicSceneManager). Job 9: LODManager.
    /// </summary>
    public class ResourceAndStreamingTests : EngineTest
    {
        const string Base = "assets.test/ProjectAsset";

        // Stand-in bundle files by bundle name, as the code names them (lower case plus extension).
        static string Prefab(string bundle, string model) { return "{\"assets\":[{\"name\":\"" + bundle + "\",\"prefab\":{\"name\":\"" + model + "\"}}]}"; }
        /// <summary>
        /// JsonConvert.ToString quotes and escapes the text, so a whole JSON config with its own
        /// double quotes stays one valid string value.
        /// </summary>
        static string Text(string bundle, string text) { return "{\"assets\":[{\"name\":\"" + bundle + "\",\"text\":" + JsonConvert.ToString(text) + "}]}"; }
        /// <summary>
        /// Uses single quotes, which SceneConfig swaps for double quotes at the end; y and z
        /// default to 0, so V(5) gives {'x':5,'y':0,'z':0}.
        /// </summary>
        static string V(float x, float y = 0, float z = 0) { return "{'x':" + x + ",'y':" + y + ",'z':" + z + "}"; }

        // A road config: root at (5,0,0) turned 180°, one span holding the objects, one group with one point.
        static string SceneConfig(params string[] objects) { return SceneConfig(180, 1, objects); }

        /// <summary>
        /// turn is the root's rotation about y in degrees and scale is applied equally on all three
        /// axes.
        /// </summary>
        static string SceneConfig(float turn, float scale, params string[] objects)
        {
            // The final Replace acts on the whole string, including the object entries passed in,
            // so SceneObject can also use single quotes. The point group sits at (0,0,3) and holds
            // K1 at (1,0,0), which the streaming test checks.
            return ("{'modelRoot':'Models','rootPosition':" + V(5) + ",'rootRotation':" + V(0, turn) + ",'rootScale':" + V(scale, scale, scale)
                + ",'arraySceneObjectRootData':[{'objName':'Span','position':" + V(0) + ",'rotation':" + V(0) + ",'scale':" + V(1, 1, 1)
                + ",'arraySceneObjectData':[" + string.Join(",", objects) + "]}],'arrayPointDataGroup':[{'pointRootName':'Piles','pointRootPosition':"
                + V(0, 0, 3) + ",'pointRootRotation':" + V(0) + ",'arrayPointData':[{'name':'K1','position':" + V(1) + ",'createL':true,'createR':false}]}]}").Replace('\'', '"');
        }

        /// <summary>
        /// One entry of arraySceneObjectData, at (x,0,0) local to the span, unrotated and at unit
        /// scale.
        /// </summary>
        static string SceneObject(string asset, float x) { return "{'assetName':'" + asset + "','position':" + V(x) + ",'rotation':" + V(0) + ",'scale':" + V(1, 1, 1) + "}"; }

        /// <summary>
        /// Maps bundle file names to contents; the configs are extra text bundles.
        /// </summary>
        static Dictionary<string, string> Bundles(params string[] configs)
        {
            // "WebGL" is the manifest; it lists "materials" as the only dependency of pier.prefab,
            // which is why the first test counts a fetch of each. notes.json answers
            // LoadTextAsync("Notes"), and tunnel.unity holds scene Tunnel with root Portal.
            var bundles = new Dictionary<string, string>
            {
                { "WebGL", "{\"manifest\":{\"pier.prefab\":[\"materials\"]}}" },
                { "materials", "{}" },
                { "notes.json", Text("notes.json", "hello") },
                { "tunnel.unity", "{\"scenes\":[{\"name\":\"Tunnel\",\"roots\":[{\"name\":\"Portal\"}]}]}" },
            };
            // Each model becomes a lower-case ".prefab" bundle whose prefab is the model name plus
            // "Model", e.g. Pier gives pier.prefab holding PierModel.
            foreach (string model in new[] { "Pier", "BridgeDeck", "Abutment", "Portal", "Block0", "Block1", "Block2", "Block3" })
                bundles[model.ToLower() + ".prefab"] = Prefab(model.ToLower() + ".prefab", model + "Model");
            // configs are read in pairs of file name then text; a trailing odd name is ignored
            // because the loop needs i + 1 < Length.
            for (int i = 0; i + 1 < configs.Length; i += 2)
                bundles[configs[i]] = Text(configs[i], configs[i + 1]);
            return bundles;
        }

        /// <summary>
        /// onNoNetwork is passed straight to Initialize; the server is returned for the caller's
        /// using block to dispose.
        /// </summary>
        static WebServer StartRemote(Action onNoNetwork = null, params string[] configs)
        {
            var web = new WebServer();
            foreach (var bundle in Bundles(configs)) web.Serve(Base + "/AssetBundles/" + bundle.Key, bundle.Value);
            bool ready = false;
            // ready is set only by the manager's ready callback, so the assert below fails the
            // test if initialization never completes.
            XResourceManager.Initialize("https://" + Base, () => ready = true, onNoNetwork);
            Assert.True(Engine.RunUntil(() => ready));
            // Set only after initialization, once Instance exists: a zero wait with auto unload
            // makes a bundle unload in the frame after its last instance is destroyed, which the
            // first test relies on.
            XResourceManager.Instance.DisposeWaitTime = 0;
            XResourceManager.Instance.AutoUnloadAssets = true;
            return web;
        }

        /// <summary>
        /// Counts exact GET lines for one bundle file, so each test can check how often a bundle
        /// and its dependency were downloaded.
        /// </summary>
        static int Fetches(WebServer web, string bundle) { return web.Requests.Count(r => r == "GET " + Base + "/AssetBundles/" + bundle); }

        [Fact]
        public void RemoteBundlesGivePrefabsTextsAndScenesAndMissingOnesReachTheFailureCallback()
        {
            using (var web = StartRemote())
            {
                // The manifest is fetched once, during initialization.
                Assert.Equal(1, Fetches(web, "WebGL"));
                var manager = XResourceManager.Instance;
                var instances = new List<GameObject>();
                string text = null;
                int failures = 0;
                // Two loads of the same prefab are issued before any frame runs.
                manager.LoadPrefabAsync("Pier", instances.Add);
                manager.LoadPrefabAsync("Pier", instances.Add);
                manager.LoadTextAsync("Notes", t => text = t);
                // No success callback; only the failure callback counts.
                manager.LoadPrefabAsync("Missing", null, () => failures++);
                Assert.True(Engine.RunUntil(() => instances.Count == 2 && text != null && failures == 1));
                Assert.All(instances, i => Assert.Equal("PierModel", i.name));
                // Each instance carries XAutoUnload, which links the bundle's lifetime to its
                // instances.
                Assert.All(instances, i => Assert.NotNull(i.GetComponent<XAutoUnload>()));
                Assert.Equal("hello", text);
                // The bundle and its dependency are fetched once for both instances.
                Assert.Equal(1, Fetches(web, "pier.prefab"));
                Assert.Equal(1, Fetches(web, "materials"));
                // The only error names the bundle file, the asset name lower-cased with ".prefab".
                Assert.Single(Errors);
                Assert.Contains("missing.prefab", Errors[0]);
                // Asked again, the missing bundle fails at once and still frees its loading slot.
                manager.LoadPrefabAsync("Missing", null, () => failures++);
                Assert.True(Engine.RunUntil(() => failures == 2));
                // IsLoading false shows the failed request released its slot.
                Assert.False(manager.IsLoading);

                // Destroying the instances unloads the bundle: the next load fetches it again.
                instances.ForEach(UnityEngine.Object.Destroy);
                // One frame lets Destroy take effect and the zero-wait auto unload run.
                Engine.Frame();
                manager.LoadPrefabAsync("Pier", instances.Add);
                Assert.True(Engine.RunUntil(() => instances.Count == 3));
                // The second fetch includes the dependency as well.
                Assert.Equal(2, Fetches(web, "pier.prefab"));
                Assert.Equal(2, Fetches(web, "materials"));

                bool sceneLoaded = false;
                // "Tunnel" is read from the tunnel.unity bundle.
                manager.LoadSceneAsync("Tunnel", () => sceneLoaded = true);
                Assert.True(Engine.RunUntil(() => sceneLoaded));
                Assert.Equal("Tunnel", SceneManager.GetActiveScene().name);
                Assert.NotNull(GameObject.Find("Portal"));
                Assert.Single(Errors);
            }
        }

        [Fact]
        public void AtMostTheSlotsLoadAtOnceAndACancelledQueuedRequestNeverCallsBack()
        {
            using (var web = StartRemote())
            {
                // The expected number of loads at once is half the processor count clamped to
                // 1..2, e.g. 8 cores give 4, clamped to 2, and 1 core gives 0, raised to 1.
                int slots = Mathf.Clamp(SystemInfo.processorCount / 2, 1, 2);
                var loaded = new List<string>();
                // slots + 2 requests use Block0 upward; with at most 2 slots the highest is
                // Block3, the last one Bundles serves.
                var requests = Enumerable.Range(0, slots + 2)
                    .Select(i => XResourceManager.Instance.LoadPrefabAsync("Block" + i, go => loaded.Add(go.name))).ToArray();
                // Cancels the first request past the slots, which is still waiting in the queue.
                XResourceManager.Instance.CancelLoadingRequest(requests[slots]);

                // No frame has run: only the requests in the slots have gone out.
                for (int wait = 0; wait < 200 && web.Requests.Count < 1 + slots; wait++) Thread.Sleep(10);
                // Extra wait so that any request sent too many would arrive before the exact count
                // is checked.
                Thread.Sleep(200);
                Assert.Equal(1 + slots, web.Requests.Count);

                // slots + 1 is every request except the cancelled one.
                Assert.True(Engine.RunUntil(() => loaded.Count == slots + 1));
                // Further frames give the cancelled request a chance to call back before the
                // check.
                Engine.Frames(10);
                Assert.DoesNotContain("Block" + slots + "Model", loaded);
                Assert.Equal(0, Fetches(web, "block" + slots + ".prefab"));
                Assert.False(XResourceManager.Instance.IsLoading);
            }
        }

        [Fact]
        public void WithoutNetworkTheCallbackRunsAndLoadingStops()
        {
            int noNetwork = 0;
            // Set before Initialize, so the manager starts with no network.
            Application.internetReachability = NetworkReachability.NotReachable;
            bool ready = false;
            XResourceManager.Initialize("https://" + Base, () => ready = true, () => noNetwork++);
            Engine.Frames(5);
            // The no-network callback ran once and the ready callback never did.
            Assert.Equal(1, noNetwork);
            Assert.False(ready);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // With the network back, the manager is initialized again, and this callback counts
            // into the same counter.
            using (var web = StartRemote(() => noNetwork++))
            {
                var loaded = new List<GameObject>();
                XResourceManager.Instance.LoadPrefabAsync("Block0", loaded.Add);
                XResourceManager.Instance.LoadPrefabAsync("Block1", loaded.Add);
                XResourceManager.Instance.LoadPrefabAsync("Block2", loaded.Add);
                Application.internetReachability = NetworkReachability.NotReachable;
                // The network is lost with three loads already accepted; this fourth call reports
                // no network at once, since the count below is checked without running a frame.
                XResourceManager.Instance.LoadPrefabAsync("Block3", loaded.Add);
                Assert.Equal(2, noNetwork);
                Assert.False(XResourceManager.Instance.IsLoading);

                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                // Even after the network returns, none of the four loads delivers and nothing is
                // logged, so the pending loads were dropped rather than failed.
                Engine.Frames(30);
                Assert.Empty(loaded);
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void TheLocalStreamingAssetsFolderServesTheSameBundles()
        {
            // Where the code looks for them; the first folder this test makes is removed afterwards.
            string folder = AssetBundles.Utility.GetStreamingAssetsPath();
            // The first directory in this nested chain that is missing is the outermost one the
            // test creates; it is null when all three exist.
            string created = new[] { Application.dataPath, Application.streamingAssetsPath, folder }.FirstOrDefault(d => !Directory.Exists(d));
            Directory.CreateDirectory(folder);
            var bundles = Bundles();
            try
            {
                // The file name is appended with no separator, so the folder path is expected to
                // end with one.
                foreach (var bundle in bundles) File.WriteAllText(folder + bundle.Key, bundle.Value);
                bool ready = false;
                XResourceManager.Initialize(DataPathType.StreamingAssetsPath, () => ready = true);
                Assert.True(Engine.RunUntil(() => ready));

                GameObject instance = null;
                string text = null;
                XResourceManager.Instance.LoadPrefabAsync("Pier", go => instance = go);
                XResourceManager.Instance.LoadTextAsync("Notes", t => text = t);
                Assert.True(Engine.RunUntil(() => instance != null && text != null));
                Assert.Equal("PierModel", instance.name);
                Assert.Equal("hello", text);
                Assert.Empty(Errors);
            }
            finally
            {
                // Deleting the created directory removes everything under it; otherwise only the
                // files written here are removed.
                if (created != null) Directory.Delete(created, true);
                else foreach (var bundle in bundles) File.Delete(folder + bundle.Key);
            }
        }

        /// <summary>
        /// Road1, Models and Span are the config name, the modelRoot and the span's objName from
        /// SceneConfig.
        /// </summary>
        static DynamicSceneObject Streamed(string path) { return GameObject.Find("Road1/Models/Span/" + path).GetComponent<DynamicSceneObject>(); }

        /// <summary>
        /// A loaded object holds its model as a child named after the asset plus "Model".
        /// </summary>
        static bool HasModel(string asset) { return Streamed(asset).transform.Find(asset + "Model") != null; }

        [Fact]
        public void StreamingShowsTheObjectsNearTheFocusAndUnloadsThemAsItMovesAway()
        {
            // Objects at x 0, 2, 30 and 100 along the span.
            string road = SceneConfig(SceneObject("Pier", 0), SceneObject("BridgeDeck", 2), SceneObject("Abutment", 30), SceneObject("Portal", 100));
            using (var web = StartRemote(null, "road1.json", road))
            {
                var streaming = new GameObject("Streaming").AddComponent<DynamicSceneManager>();
                streaming.EachBlockRange = 10;
                streaming.InsideOffset = 1;
                // BridgeDeck matches "Bridge" and is created first.
                streaming.ArrayAssetsNamePriority = new[] { "Bridge" };
                DynamicSceneObject[] created = null;
                // "Road1" is read from the road1.json bundle, the lower-case name plus ".json".
                streaming.Initialize(new[] { "Road1" }, objects => created = objects);
                Assert.True(Engine.RunUntil(() => created != null));

                // Priority names first, the others in config order.
                Assert.Equal(new[] { "BridgeDeck", "Pier", "Abutment", "Portal" }, created.Select(o => o.AssetName).ToArray());
                var root = GameObject.Find("Road1").transform;
                Assert.Equal(new Vector3(5, 0, 0), root.position);
                // The configured local position is kept unchanged under the span.
                Assert.Equal(new Vector3(30, 0, 0), Streamed("Abutment").transform.localPosition);
                Assert.Equal(new Vector3(0, 0, 3), root.Find("Piles").localPosition);
                Assert.Equal(new Vector3(1, 0, 0), root.Find("Piles/K1").localPosition);

                // With the focus at the origin, Pier and BridgeDeck at x 0 and 2 load; Abutment at
                // 30 and Portal at 100 stay unloaded.
                streaming.Refresh(Vector3.zero);
                Assert.True(Engine.RunUntil(() => HasModel("Pier") && HasModel("BridgeDeck")));
                // Extra frames make sure the far objects are not loaded late.
                Engine.Frames(5);
                Assert.Equal(LoadingState.Unloaded, Streamed("Abutment").State);
                Assert.Equal(LoadingState.Unloaded, Streamed("Portal").State);

                // A focus at x 100, Portal's configured x, loads Portal and unloads the other
                // three.
                streaming.Refresh(new Vector3(100, 0, 0));
                Assert.True(Engine.RunUntil(() => HasModel("Portal")));
                Assert.False(HasModel("Pier") || HasModel("BridgeDeck") || HasModel("Abutment"));

                // Reset destroys the road root and every loaded instance within one frame.
                streaming.Reset();
                Engine.Frame();
                Assert.Null(GameObject.Find("Road1"));
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<XAutoUnload>());
                Assert.True(streaming.bIsLoading);
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void AnUnturnedRootIsPlacedAndScaledAndADisposedObjectLoadsAgainWhenShown()
        {
            // Turn 0 and scale 2 here, unlike the 180-degree default.
            using (var web = StartRemote(null, "road1.json", SceneConfig(0, 2, SceneObject("Pier", 0))))
            {
                var streaming = new GameObject("Streaming").AddComponent<DynamicSceneManager>();
                DynamicSceneObject[] created = null;
                streaming.Initialize(new[] { "Road1" }, objects => created = objects);
                Assert.True(Engine.RunUntil(() => created != null));
                var root = GameObject.Find("Road1").transform;
                Assert.Equal(new Vector3(5, 0, 0), root.position);
                Assert.Equal(new Vector3(2, 2, 2), root.localScale);

                var pier = Streamed("Pier");
                // Setting Visible alone, without a Refresh, starts the load.
                pier.Visible = true;
                Assert.True(Engine.RunUntil(() => HasModel("Pier")));
                // Dispose removes the model at once, with no frame in between.
                pier.Dispose();
                Assert.False(HasModel("Pier"));
                // After being initialized again with its asset name and shown, the object loads
                // its model anew.
                pier.Initialize("Pier");
                pier.Visible = true;
                Assert.True(Engine.RunUntil(() => HasModel("Pier")));
            }
        }

        [Fact]
        public void LevelFollowsTheDistanceAfterTheCoolDownAndIsNotReenteredWhileUnchanged()
        {
            // Two one-object roads: near.json holds Pier and far.json holds Portal.
            string near = SceneConfig(SceneObject("Pier", 0)), far = SceneConfig(SceneObject("Portal", 0));
            using (var web = StartRemote(null, "near.json", near, "far.json", far))
            {
                var log = new List<string>();
                // Each level reads the config of its own name; Near reaches to 100 and Far to
                // 1000, and entries and exits are written to log in order.
                Func<string, LODData> level = name => new LODData
                {
                    arrayConfig = new[] { name }, eachBlockRange = 10, insideOffset = 1, maxRange = name == "Near" ? 100 : 1000,
                    OnEnter = objects => log.Add("enter " + name), OnExit = () => log.Add("exit " + name),
                };
                float distance = 50;
                var lod = new GameObject("LOD").AddComponent<LODManager>();
                lod.SwitchInterValTime = 1;
                lod.bAutoChangeState = true;
                // Distance and focus are read through these lambdas, so changing the local
                // distance drives the switching.
                lod.Initialize(new[] { level("Far"), level("Near") }, () => distance, () => Vector3.zero);
                // 99 gives index 0, while exactly 100 already gives 1, and 5000, beyond every
                // maxRange, also gives 1.
                Assert.Equal(new[] { 0, 1, 1 }, new[] { 99f, 100f, 5000f }.Select(lod.GetLODIndexByDistance).ToArray());
                // Distance 50 enters Near, whose config loads PierModel.
                Assert.True(Engine.RunUntil(() => GameObject.Find("PierModel") != null));

                // Several cool-downs at the same level: it is neither left nor entered again.
                Engine.Frames(150);
                Assert.Equal(new[] { "enter Near" }, log);

                // A change of level switches; a change straight back waits out the cool-down.
                distance = 500;
                // 500 is beyond Near's 100 but within Far's 1000.
                Assert.True(Engine.RunUntil(() => log.Count >= 2));
                int switchedAt = Time.frameCount;
                distance = 50;
                // Five entries include the exit from Far and the new entry into Near after the
                // distance goes back to 50.
                Assert.True(Engine.RunUntil(() => log.Count >= 5));
                Assert.Equal(new[] { "enter Near", "exit Near", "enter Far", "exit Far", "enter Near" }, log);
                // At least one second's worth of frames passed before switching back, minus one
                // for rounding; with a FrameTime of 0.02 that is 49 frames.
                Assert.True(Time.frameCount - switchedAt >= 1 / Engine.FrameTime - 1);
            }
        }
    }
}
