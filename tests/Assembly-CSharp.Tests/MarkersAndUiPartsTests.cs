/*
 * These tests run the marker, image loader, dialog, tooltip, hover, auto-hide, screen-binding,
 * spinner, shader, outline and back-button components on the engine's frame loop, each through its
 * own code. Each test first builds the named child objects that the component looks up, using the
 * At helper. It then drives the component with direct calls, simulated button clicks, pointer
 * events and Input, and advances frames. The checks cover transforms, colours, PlayerPrefs, the
 * active scene, and the Output and Errors logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cakeslice;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>Job 16: markers and small UI parts, each run on the frame loop through its own code.</summary>
    public class MarkersAndUiPartsTests : EngineTest
    {
        /// <summary>
        /// The MainCamera tag lets Camera.main find this camera; the same method also builds the
        /// registered scenes, so each loaded scene has a camera.
        /// </summary>
        static Camera MakeCamera()
        {
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            cam.tag = "MainCamera";
            return cam;
        }

        /// <summary>
        /// UILookAt finds the child Button and the Text at "Icon/name" by path.
        /// </summary>
        static GameObject Marker()
        {
            var marker = new GameObject("TunnelPrefab", typeof(RectTransform), typeof(UILookAt));
            At(marker.transform, "Button", typeof(Button));
            At(marker.transform, "Icon/name", typeof(Text));
            return marker;
        }

        [Fact]
        public void MarkerFacesTheCameraAndItsButtonOpensTheSceneOfItsType()
        {
            // Each of the three scenes contains only a main camera; this is enough to check which
            // scene a click loads.
            foreach (var name in new[] { "BIMqiao", "BIMTunnel1", "BIMRoad" }) Engine.RegisterScene(name, () => MakeCamera());
            var cam = MakeCamera();
            cam.transform.position = new Vector3(0, 0, -10);
            var marker = Marker();
            // Arguments are position, id, type and date; later assertions show that the id becomes
            // CID and the date becomes startDate.
            marker.GetComponent<UILookAt>().Init(new Vector3(0, 0, 5), 8, 1, "2020-03-01");
            Engine.Frame();
            // The marker at z 5 turns to face the camera: with the camera at (0,0,-10) the
            // direction is (0,0,-15), which is back; with the camera at (20,0,5) it is (20,0,0),
            // which is right.
            Assert.True(Vector3.Angle(marker.transform.forward, Vector3.back) < 0.1f);
            cam.transform.position = new Vector3(20, 0, 5);
            Engine.Frame();
            Assert.True(Vector3.Angle(marker.transform.forward, Vector3.right) < 0.1f);

            var place = Marker();
            // Initialising from a Place sets the label text and the world position.
            place.GetComponent<UILookAt>().Init(new Place { title = "服务区", position = new Vector3(1, 2, 3) });
            Assert.Equal("服务区", place.transform.Find("Icon/name").GetComponent<Text>().text);
            Assert.Equal(new Vector3(1, 2, 3), place.transform.position);

            // last holds the active scene before each click, because the click is expected to
            // store it as LastScene.
            string last = SceneManager.GetActiveScene().name;
            // Type 1 reuses the first marker (id 8, date "2020-03-01"); types 0 and 2 each get a
            // new marker with id 7 + type and date "d" + type.
            foreach (var (type, scene) in new[] { (1, "BIMTunnel1"), (0, "BIMqiao"), (2, "BIMRoad") })
            {
                if (type != 1) { marker = Marker(); marker.GetComponent<UILookAt>().Init(Vector3.one, 7 + type, type, "d" + type); }
                // The click stores CID, LastScene and startDate, then loads the scene for the
                // type: 0 loads BIMqiao, 1 loads BIMTunnel1 and 2 loads BIMRoad.
                marker.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(7 + type, PlayerPrefs.GetInt("CID"));
                Assert.Equal(last, PlayerPrefs.GetString("LastScene"));
                Assert.Equal(type == 1 ? "2020-03-01" : "d" + type, PlayerPrefs.GetString("startDate"));
                // Two frames let the scene load complete before the active scene is read.
                Engine.Frames(2);
                Assert.Equal(scene, last = SceneManager.GetActiveScene().name);
            }
            Assert.Empty(Errors);
        }

        /// <summary>
        /// ImgLoad switches between these three children to show loading, failure or the image.
        /// </summary>
        static ImgLoad ImageLoader()
        {
            var go = new GameObject("PlaceImage");
            var load = go.AddComponent<ImgLoad>();
            load.Loading = At(go.transform, "Loading");
            load.LoadFaild = At(go.transform, "LoadFaild");
            load.Image = At(go.transform, "Image", typeof(Image));
            return load;
        }

        [Fact]
        public void ImageLoadsAsSpriteOnARetryAndAFailingAddressIsTriedThreeTimes()
        {
            using (var web = new WebServer())
            {
                var load = ImageLoader();
                Sprite shown = null;
                var failures = new List<string>();
                load.OnLoadSuccess = s => shown = s;
                load.OnLoadFailded = failures.Add;
                // Loading becomes visible as soon as the load starts.
                load.LoadImage("https://img.example/p/a.png");
                Assert.True(load.Loading.activeSelf);
                // The first attempt fails; the retry finds the image.
                Assert.True(Engine.RunUntil(() => Errors.Count == 1));
                web.Serve("img.example/p/a.png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAIAAAA2iEnWAAAAC0lEQVR4nGNgwAIAABUAAapll8QAAAAASUVORK5CYII="));
                Assert.True(Engine.RunUntil(() => shown != null));
                Assert.Same(shown, load.Image.GetComponent<Image>().sprite);
                // The sprite rect starts at the origin and is 2 by 3.
                Assert.Equal(new Rect(0, 0, 2, 3), shown.rect);
                // On success only the Image child is active.
                Assert.True(load.Image.activeSelf && !load.Loading.activeSelf && !load.LoadFaild.activeSelf);

                // Once that load has ended, the same loader tries a failing address three times and reports it once.
                Engine.Frames(70);
                // This address is never served, so every attempt fails.
                load.LoadImage("https://img.example/p/none.png");
                Assert.True(Engine.RunUntil(() => failures.Count == 1));
                // The 120 extra frames confirm that the failure is reported once and that no
                // further attempts follow.
                Engine.Frames(120);
                Assert.Single(failures);
                Assert.Equal(3, web.Requests.Count(r => r.Contains("none.png")));
                Assert.True(load.LoadFaild.activeSelf && !load.Loading.activeSelf && !load.Image.activeSelf);
                // The four "Request Error!!" logs are 1 from the first a.png attempt plus 3 from
                // none.png.
                Assert.Equal(4, Errors.Count(e => e == "Request Error!!"));
            }
        }

        /// <summary>
        /// The dialog has Title and Msg texts to be filled, a Detail text preset to "原文" that must
        /// stay unchanged, and a Sure button.
        /// </summary>
        static GameObject Dialog()
        {
            var dialog = new GameObject("Dialog", typeof(RectTransform));
            At(dialog.transform, "Title", typeof(Text));
            At(dialog.transform, "Msg", typeof(Text));
            At(dialog.transform, "Detail", typeof(Text)).GetComponent<Text>().text = "原文";
            At(dialog.transform, "Sure", typeof(Button));
            return dialog;
        }

        [Fact]
        public void MessageBoxShowsACopyOrTheGivenDialogAndConfirmClosesIt()
        {
            var root = new GameObject("TotalCanvas", typeof(RectTransform)).transform;
            var template = Dialog();
            template.SetActive(false);
            int confirmed = 0;
            // The template starts inactive; with these arguments MessageBox places an active copy
            // under root and fills it.
            new MessageBox(template, null, root, new[] { "提示", "暂无数据" }, () => confirmed++);
            var box = root.GetChild(0).gameObject;
            Assert.True(box.activeSelf && !template.activeSelf);
            // The strings fill Title and Msg in order, and Detail keeps its original text.
            Assert.Equal(new[] { "提示", "暂无数据", "原文" }, box.GetComponentsInChildren<Text>().Select(t => t.text));
            // The copy is removed one frame after confirmation, because Unity destroys objects at
            // the end of a frame.
            box.GetComponentInChildren<Button>().onClick.Invoke();
            Engine.Frame();
            Assert.Equal(1, confirmed);
            Assert.Equal(0, root.childCount);

            var given = Dialog();
            ((RectTransform)given.transform).anchoredPosition = new Vector2(5, 5);
            // When the last argument is true, the given object itself is used: it is moved under
            // root and its anchored position is reset to zero.
            new MessageBox(given, null, root, new[] { "提示", "无" }, null, true);
            Assert.Same(root, given.transform.parent);
            Assert.Equal(Vector2.zero, ((RectTransform)given.transform).anchoredPosition);
            Assert.Equal("无", given.transform.Find("Msg").GetComponent<Text>().text);
            // After confirmation with a null callback, the given dialog is not destroyed; it
            // remains root's first child.
            given.GetComponentInChildren<Button>().onClick.Invoke();
            Engine.Frame();
            Assert.Same(given.transform, root.GetChild(0));
        }

        [Fact]
        public void TooltipFadesForLongNamesAndHoverTintsOneEntryAtATime()
        {
            // The tooltip text starts fully transparent.
            var tip = new GameObject("Tooltip").AddComponent<Text>();
            tip.color = new Color(1, 1, 1, 0);
            var item = new GameObject("ModelName", typeof(RectTransform)).AddComponent<ToolTips>();
            item.transform.position = new Vector3(100, 200, 0);
            item.Go = tip.gameObject;
            item.Str = "短名称";
            // A short name, here three characters, does not fade the tooltip in; the
            // nine-character name further down does.
            item.OnPointerEnter(null);
            Engine.Frames(20);
            Assert.Equal(0f, tip.color.a);
            item.Str = "某某特大桥左幅工程";
            item.OnPointerEnter(null);
            Engine.Frames(20);
            Assert.Equal(1f, tip.color.a);
            Assert.Equal("某某特大桥左幅工程", tip.text);
            // The tooltip is placed to the right of the item by 1920 × 0.2 = 384, so it lands at
            // (484, 200, 0).
            Assert.Equal(new Vector3(100 + 1920 * 0.2f, 200, 0), tip.transform.position);
            item.OnPointerExit(null);
            Engine.Frames(20);
            Assert.Equal(0f, tip.color.a);

            // UIEvent records the hovered entry in TunnelController.Instance, so an instance has
            // to exist.
            new GameObject("TunnelController").AddComponent<TunnelController>();
            var entries = new[] { "A", "B", "Sign" }.Select(n => new GameObject(n, typeof(Image)).AddComponent<UIEvent>()).ToArray();
            // An entry with sptNormal is shown at full alpha on hover instead of the 55/255 tint.
            entries[2].sptNormal = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            Func<int, float> alpha = i => entries[i].GetComponent<Image>().color.a;
            entries[0].OnPointerEnter(null);
            Assert.Equal(55f / 255, alpha(0));
            // Hovering B clears A's tint, so only one entry is tinted at a time.
            entries[1].OnPointerEnter(null);
            Assert.Equal(0f, alpha(0));
            Assert.Equal(55f / 255, alpha(1));
            entries[2].OnPointerEnter(null);
            Assert.Equal(1f, alpha(2));
            // Hovering the sprite entry leaves pulldownChoosen at B's image.
            Assert.Same(entries[1].GetComponent<Image>(), TunnelController.Instance.pulldownChoosen);
            entries[1].OnPointerExit(null);
            Assert.Equal(0f, alpha(1));

            // UIBind.Hide deactivates the object it is given.
            new GameObject("UI").AddComponent<UIBind>().Hide(entries[0].gameObject);
            Assert.False(entries[0].gameObject.activeSelf);
        }

        [Fact]
        public void AutoHideFollowsDistanceAndBoundElementFollowsItsTarget()
        {
            var cam = MakeCamera();
            var label = new GameObject("Label");
            var marker = new GameObject("Marker");
            // The marker is 150 units from the camera at the origin, and at that distance the
            // label stays hidden.
            marker.transform.position = new Vector3(0, 0, 150);
            var hide = marker.AddComponent<AutoHide>();
            hide.objectPathName = "Label";
            // With waitFrame 2, a change in distance shows only on the second frame, as the two
            // checks after the camera move confirm.
            hide.waitFrame = 2;
            Engine.Frames(3);
            Assert.False(label.activeSelf);
            cam.transform.position = new Vector3(0, 0, 100);
            Engine.Frame();
            Assert.False(label.activeSelf);
            Engine.Frame();
            Assert.True(label.activeSelf);
            // bReverse flips the rule, so at the same distance the label is hidden.
            hide.bReverse = true;
            Engine.Frames(2);
            Assert.False(label.activeSelf);

            cam.transform.position = Vector3.zero;
            var target = new GameObject("Target").transform;
            target.position = new Vector3(0, 0, 10);
            // The element follows its target's screen point: a target 10 units in front of a
            // camera at the origin projects to the screen centre (960, 540), and z keeps the depth
            // of 10.
            var sign = new GameObject("WarningList", typeof(RectTransform)).AddComponent<UIBindObject>();
            sign.BindTarget(target);
            Engine.Frame();
            Assert.Equal(new Vector3(960, 540, 10), sign.transform.position);
            // A point behind the camera ends up at local position (3840, 2160, 0).
            sign.BindTarget(new Vector3(0, 0, -10));
            Engine.Frame();
            Assert.Equal(new Vector3(3840, 2160, 0), sign.transform.localPosition);
        }

        [Fact]
        public void SpinnerShaderSwapAndOutlines()
        {
            var spinner = new GameObject("Loading").AddComponent<RotateSelf>();
            Engine.Frames(30);
            // After 30 frames the z angle reads 50 degrees.
            Assert.Equal(50f, spinner.transform.localEulerAngles.z, 2);

            // ChangeShader applies its shader to renderers placed under it, including renderers
            // added later and replacements for ones destroyed.
            var holder = new GameObject("TunnelRoot").AddComponent<ChangeShader>();
            holder.shader = Shader.Find("Transparent/Diffuse");
            Engine.Frame();
            var part = At(holder.transform, "Model", typeof(MeshRenderer));
            Engine.Frame();
            Assert.Same(holder.shader, part.GetComponent<Renderer>().sharedMaterial.shader);
            UnityEngine.Object.Destroy(part);
            Engine.Frames(2);
            part = At(holder.transform, "Model2", typeof(MeshRenderer));
            Engine.Frames(2);
            Assert.Same(holder.shader, part.GetComponent<Renderer>().sharedMaterial.shader);

            var effect = MakeCamera().gameObject.AddComponent<OutlineEffect>();
            // Reflection reads the private list of outlines that the effect keeps.
            var outlines = (List<Outline>)typeof(OutlineEffect).GetField("m_Outlines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(effect);
            // Adding an Outline registers it with the effect, and deactivating its object removes
            // it.
            var outline = new GameObject("Part", typeof(MeshRenderer)).AddComponent<Outline>();
            Assert.Equal(new[] { outline }, outlines);
            outline.gameObject.SetActive(false);
            Assert.Empty(outlines);

            effect.gameObject.AddComponent<OutlineAnimation>();
            var alphas = new List<float>();
            // Over 92 frames OutlineAnimation moves lineColor0's alpha down to 0 and back up; at
            // the end it is near 0.5 and still rising.
            for (int i = 0; i < 92; i++) { Engine.Frame(); alphas.Add(effect.lineColor0.a); }
            Assert.Equal(0f, alphas.Min());
            Assert.InRange(alphas.Last(), 0.45f, 0.55f);
            Assert.True(alphas[91] > alphas[90]);
        }

        [Fact]
        public void BackButtonsCallThePageAndReturnUnloadsTheGisScene()
        {
            // The scene builds a Canvas with BackWebGis and its ZoomIn button, and a TotalCanvas
            // holding ImageScreen and ImageScreens, the names that the screen methods pass to the
            // page.
            Engine.RegisterScene("GISrenmuxin", () =>
            {
                var canvas = new GameObject("Canvas");
                canvas.AddComponent<BackWebGis>().btnZoomIn = At(canvas.transform, "ZoomIn");
                var total = new GameObject("TotalCanvas");
                At(total.transform, "ImageScreen");
                At(total.transform, "ImageScreens");
            });
            // The scene is loaded additively; one frame lets it build.
            SceneManager.LoadScene("GISrenmuxin", LoadSceneMode.Additive);
            Engine.Frame();
            var gis = UnityEngine.Object.FindObjectOfType<BackWebGis>();
            // AmplificationClick switches to full screen and hides the zoom button; releasing
            // Escape shows the button again.
            gis.AmplificationClick(null);
            Assert.True(Screen.fullScreen);
            Assert.False(gis.btnZoomIn.activeSelf);
            Input.SetKeyUp(KeyCode.Escape);
            Engine.Frame();
            Assert.True(gis.btnZoomIn.activeSelf);
            gis.GISScreen();
            gis.BIMTunnelScreen();
            gis.BIMBridgeScreen();
            gis.ReturnWebClick();
            // Each of the five calls writes one page call in order: AmplificationClick with no
            // argument, the three screen methods with the name of their object, then
            // ReturnWebClick.
            Assert.Equal("ExternalCall _AMPLIFICATION()|ExternalCall _AMPLIFICATION(Canvas)|ExternalCall _AMPLIFICATION(ImageScreen)|ExternalCall _AMPLIFICATION(ImageScreens)|ExternalCall _EXCALLWEBUNITY()",
                string.Join("|", Output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("ExternalCall"))));
            // ReturnWebClick also unloads the GIS scene, so no BackWebGis is left.
            Assert.Null(UnityEngine.Object.FindObjectOfType<BackWebGis>());
            Assert.Empty(Errors);
        }
    }
}
