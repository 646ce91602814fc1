/*
 * Builds a scaled 3D bridge model from downloaded span data, then colours each part by
 * construction progress and shows an info panel for the part under the cursor. SetBridDataFile
 * clears the old model and starts a download; its callback parses the JSON, loads the terrain
 * prefabs on the first build, and has CreateBrid and CreateSpan queue one asynchronous prefab load
 * per part, named "type：span-suffix". Update waits until creatPrefabFinished is set and the
 * resource manager reports it is not loading, then requests progress for today's date.
 * GetAndSetCons pairs progress entries with parts by name prefix and child order, and SetConsState
 * switches their shader between opaque and transparent. Hover highlighting starts only after
 * progress has been applied.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ElneBex.Runtime;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;

public class BridProgController : SingletonScript<BridProgController>
{
    /// <summary>
    /// Static, so it keeps its value across instances and scene loads. CreateBrid clears it at its
    /// start, BridProgBackfun sets it once CreateBrid has queued the parts, and Update reads it to
    /// decide when to ask for progress.
    /// </summary>
    public static bool creatPrefabFinished = false;

    //获取桥梁施工进度数据
    const string bridProgPreUrl = "https://pm.galbenor.com/CurrentProgress_v1";
    //获取桥梁模型数据
    const string bridMdDataUrl = "https://pm.galbenor.com/pmwork/html/pmcenter/webgis/BridMdInfos/";
    /// <summary>
    /// Full address of the model file. SetBridDataFile sets it just before starting GetBridMdData,
    /// which reads it when the coroutine begins.
    /// </summary>
    string currentUrl = "";

    //默认桥梁模型数据
    const string defaultBridProgData = "{\"brids\":[{\"length\":280.82,\"type\":1,\"spans\":[{\"height\":18,\"leftLength\":0.5,\"terrinHeight\":3,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":40,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[],\"slenderBeams\":[],\"cushionCaps\":[],\"foundations\":[{\"height\":0,\"localHeight\":18,\"xDelta\":0,\"width\":2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[{\"height\":0,\"localHeight\":1,\"width\":1,\"name\":\"台帽\"}],\"capBeams\":[]},{\"height\":22.465,\"leftLength\":40.47,\"terrinHeight\":5.465,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":40,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[{\"height\":0,\"localHeight\":5.465,\"width\":2,\"name\":\"墩柱\"}],\"slenderBeams\":[],\"cushionCaps\":[],\"foundations\":[{\"height\":5.465,\"localHeight\":17,\"xDelta\":0,\"width\":2.2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[],\"capBeams\":[{\"height\":0,\"localHeight\":2,\"name\":\"盖梁\"}]},{\"height\":27.698,\"leftLength\":80.47,\"terrinHeight\":10,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":39.94,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[{\"height\":0,\"localHeight\":9.698,\"width\":2,\"name\":\"墩柱\"}],\"slenderBeams\":[{\"height\":9.698,\"localHeight\":1.6,\"width\":1.6,\"name\":\"细梁\"}],\"cushionCaps\":[],\"foundations\":[{\"height\":9.698,\"localHeight\":18,\"xDelta\":0,\"width\":2.2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[],\"capBeams\":[{\"height\":0,\"localHeight\":2,\"name\":\"盖梁\"}]},{\"height\":40.08,\"leftLength\":120.41,\"terrinHeight\":23,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":39.94,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[{\"height\":0,\"localHeight\":22.08,\"width\":2,\"name\":\"墩柱\"}],\"slenderBeams\":[{\"height\":12.08,\"localHeight\":1.6,\"width\":1.6,\"name\":\"细梁\"}],\"cushionCaps\":[],\"foundations\":[{\"height\":22.08,\"localHeight\":18,\"xDelta\":0,\"width\":2.2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[],\"capBeams\":[{\"height\":0,\"localHeight\":2,\"name\":\"盖梁\"}]},{\"height\":41.814,\"leftLength\":160.35,\"terrinHeight\":13,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":40,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[{\"height\":0,\"localHeight\":22.814,\"width\":2,\"name\":\"墩柱\"}],\"slenderBeams\":[{\"height\":12.814,\"localHeight\":1.6,\"width\":1.6,\"name\":\"细梁\"}],\"cushionCaps\":[],\"foundations\":[{\"height\":22.814,\"localHeight\":19,\"xDelta\":0,\"width\":2.2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[],\"capBeams\":[{\"height\":0,\"localHeight\":2,\"name\":\"盖梁\"}]},{\"height\":47.534,\"leftLength\":200.35,\"terrinHeight\":29,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":40,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[{\"height\":0,\"localHeight\":28.534,\"width\":2,\"name\":\"墩柱\"}],\"slenderBeams\":[{\"height\":18.534,\"localHeight\":1.6,\"width\":1.6,\"name\":\"细梁\"}],\"cushionCaps\":[],\"foundations\":[{\"height\":28.534,\"localHeight\":19,\"xDelta\":0,\"width\":2.2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[],\"capBeams\":[{\"height\":0,\"localHeight\":2,\"name\":\"盖梁\"}]},{\"height\":31.454,\"leftLength\":240.35,\"terrinHeight\":13.454,\"rowCount\":2,\"tbeamLength\":[{\"height\":0,\"localLength\":40,\"width\":1,\"name\":\"T梁\"}],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[{\"height\":0,\"localHeight\":13.454,\"width\":2,\"name\":\"墩柱\"}],\"slenderBeams\":[{\"height\":13.454,\"localHeight\":1.6,\"width\":1.6,\"name\":\"细梁\"}],\"cushionCaps\":[],\"foundations\":[{\"height\":13.454,\"localHeight\":18,\"xDelta\":0,\"width\":2.2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[],\"capBeams\":[{\"height\":0,\"localHeight\":2,\"name\":\"盖梁\"}]},{\"height\":18,\"leftLength\":280.32,\"terrinHeight\":2,\"rowCount\":2,\"tbeamLength\":[],\"xbeamLength\":[],\"kbeamLength\":[],\"piers\":[],\"slenderBeams\":[],\"cushionCaps\":[],\"foundations\":[{\"height\":0,\"localHeight\":18,\"xDelta\":0,\"width\":2,\"name\":\"桩基\"}],\"bulkHeads\":[],\"bulkHeads2\":[{\"height\":0,\"localHeight\":1,\"width\":1,\"name\":\"台帽\"}],\"capBeams\":[]}]}]}";
    /// <summary>
    /// File name appended to the model path when the server answers with empty text;
    /// BridProgBackfun retries once with it.
    /// </summary>
    const string bridDefaultMdDataUrl = "BridDefault.cs";

    public Transform bridsRoot;     //模型根节点
    public Transform canvas3D;      //需要标识的3D画布

    /// <summary>
    /// Parsed model data. CreateBrid builds from it, and SetBridProgDisplay reads brids[0] to know
    /// how many spans to colour.
    /// </summary>
    BridsMd bridsMd;                //桥梁模型定位信息
    BridProgExt bridProgData;       //桥梁施工进度数据

    /// <summary>
    /// Converts lengths along the bridge to scene units. A leftLength of 40.47 becomes about 2.698,
    /// and a beam localLength of 40 becomes about 2.667.
    /// </summary>
    const float lenRate = 0.06666667f;     //长度系数
    /// <summary>
    /// Vertical counterpart of lenRate. A pier localHeight of 22.08 gives a y scale of 1.84, and
    /// ShowConsInfo divides by it again to show 22 metres.
    /// </summary>
    const float heiRate = 0.083333336f;     //高度系数

    /// <summary>
    /// Index of the span being built on the current bridge node. CreateSpan copies it into each
    /// part's name and increments it at its end, and CreateBrid restarts it at zero for each bridge
    /// node.
    /// </summary>
    int spanCount;

    TBOrbit tBOrbit;

    /// <summary>
    /// Limits the hover raycast to the "BridCons" layer.
    /// </summary>
    LayerMask layerMask;

    /// <summary>
    /// Load callbacks compare the active scene's name with this and destroy any part that arrives
    /// after the scene has changed.
    /// </summary>
    const string BridgeSceneName = "BIMqiao";

    /// <summary>
    /// Set only after progress colours have been applied; it gates hover highlighting in Update.
    /// </summary>
    bool createFinishState = false;
    /// <summary>
    /// Keeps Update from requesting progress more than once per model build; CreateBrid clears it.
    /// </summary>
    bool isFinished = false;
    /// <summary>
    /// Both are found in Start. SetConsState uses opaque for finished parts and transparent for
    /// unfinished ones.
    /// </summary>
    Shader opaque, transparent;

    /// <summary>
    /// The part hit on the last successful raycast. Its Outline component is removed when the
    /// cursor moves to another part or leaves the layer.
    /// </summary>
    GameObject selectedObj;
    cakeslice.Outline effect;

    public Transform panelConsInfo;

    /// <summary>
    /// Per-span x positions and ground heights in scene units. CreateBrid fills them, SetTerrin
    /// passes them as arrays to the terrain material, and Reset clears them.
    /// </summary>
    List<float> xPosList = new List<float>();
    List<float> heightList = new List<float>();

    Renderer terrinRend;
    Transform terrin;

    void Start()
    {
        // Caches the camera orbit, the layer mask and both shaders, which CreateBrid, the hover
        // check and SetConsState use later.
        tBOrbit = Camera.main.GetComponent<TBOrbit>();
        layerMask = LayerMask.GetMask("BridCons");

        opaque = Shader.Find("Legacy Shaders/Diffuse");
        transparent = Shader.Find("Legacy Shaders/Transparent/Diffuse");
    }

    void Update()
    {
        // Hover checks are skipped while the pointer is over a UI element, so a part behind the UI
        // is not picked.
        if (createFinishState && !EventSystem.current.IsPointerOverGameObject())
        {
            CheckHighLightForScreenEffect();
        }
        // Progress is requested only after the model has been parsed and its parts queued
        // (creatPrefabFinished) and the resource manager reports it is not loading, so the parts
        // GetAndSetCons looks for should exist. isFinished limits this to one request.
        if (!XResourceManager.Instance.IsLoading && creatPrefabFinished && !createFinishState && !isFinished)
        {            //模型加载完毕，并且还没有开始设置模型状态
            // The date is formatted as a four-digit year, two-digit month and two-digit day,
            // joined by hyphens.
            SetBridProg(DateTime.Now.ToString("yyyy-MM-dd"));
            isFinished = true;
        }
    }

    /// <summary>
    /// 高亮显示选中的模型
    /// </summary>
    void CheckHighLightForScreenEffect()
    {
        // On every frame that reaches this method, a ray from the cursor is cast up to 1000 units
        // against the BridCons layer. On a hit, the previous part's outline and panel are removed
        // before the new part gets both, so the outline follows the cursor.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 1000.0f, layerMask.value))
        {
            GameObject obj = hit.collider.gameObject;

            if (selectedObj != null)
            {
                effect = selectedObj.GetComponent<cakeslice.Outline>();
                if (effect != null)
                {
                    ShowConsInfo(false);
                    GameObject.Destroy(effect);
                }
            }

            // ShowConsInfo reads the parent of the hit transform. That parent is the root of the
            // loaded part, whose name and scale were set in CreateSpan.
            ShowConsInfo(true, hit.transform, Input.mousePosition);

            obj.AddComponent<cakeslice.Outline>();
            selectedObj = obj;
        }
        else
        {
            // With nothing hit, the outline on the last selected part is removed and the panel is
            // hidden. When selectedObj is null, effect keeps its last value.
            if (selectedObj != null)
            {
                effect = selectedObj.GetComponent<cakeslice.Outline>();
            }
            if (effect != null)
            {
                ShowConsInfo(false);
                GameObject.Destroy(effect);
            }
        }
    }

    public void Reset()
    {
        // Stops a pending model download so its callback cannot build over the cleared root.
        StopAllCoroutines();
        // Destroy takes effect at the end of the frame, so childCount stays the same while this
        // loop runs.
        for (int i = 0; i < bridsRoot.childCount; i++)
        {
            GameObject.Destroy(bridsRoot.GetChild(i).gameObject);
        }
        // CreateBrid appends to these lists and SetTerrin pads them to 50 entries. Without
        // clearing them, a rebuild would keep the terrain points of the old spans.
        spanCount = 0;
        xPosList.Clear();
        heightList.Clear();
    }

    public void ShowConsInfo(bool isShow, Transform cons = null, Vector3 mousePos = default(Vector3))
    {
        if (isShow)
        {
            panelConsInfo.gameObject.SetActive(true);

            // cons is the hit transform. Its parent is the part root named in CreateSpan, such as
            // "墩柱：2-0", and that name is shown as it is.
            string consNumStr = cons.parent.name;

            // Abs is needed because a BulkHead part gets width times dir as its x scale, which can
            // be negative. The value is truncated to whole metres.
            string diameterStr = "直径：" + (int)Mathf.Abs(cons.parent.localScale.x) + "米";

            string heightStr = "";
            // Piers and foundations had their y scale multiplied by heiRate in CreateSpan, so
            // dividing restores the data height: 1.84 / heiRate gives 22. Other parts show their
            // raw y scale.
            if (cons.parent.name.StartsWith("墩柱") || cons.parent.name.StartsWith("桩基"))
            {
                heightStr = "高度：" + (int)(cons.parent.localScale.y / heiRate) + "米";
            }
            else
            {
                heightStr = "高度：" + (int)(cons.parent.localScale.y) + "米";
            }

            panelConsInfo.Find("TextName").GetComponent<Text>().text = consNumStr;
            panelConsInfo.Find("TextDiameter").GetComponent<Text>().text = diameterStr;
            panelConsInfo.Find("TextHeight").GetComponent<Text>().text = heightStr;

            panelConsInfo.position = mousePos;
        }
        else
        {
            panelConsInfo.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 初始化桥梁模型
    /// </summary>
    /// <param name="filePath">桥梁模型数据文件路径</param>
    /// <param name="endTime">截至时间</param>
    public void SetBridDataFile(string filePath, string endTime, bool isSetProg = true)
    {
        // Reset runs first so the old model and terrain points are gone before new data arrives.
        // The download runs as a coroutine and ends in BridProgBackfun.
        Reset();
        currentUrl = bridMdDataUrl + filePath;
        StartCoroutine(GetBridMdData(endTime, isSetProg, BridProgBackfun));
    }
    void BridProgBackfun(string backData, string endTime, bool isSetProg)
    {
        // An empty reply while isSetProg is true triggers one retry with the default file. The
        // retry passes false, so a second empty reply goes to the parser instead of looping.
        if (backData == string.Empty && isSetProg)
        {
            SetBridDataFile(bridDefaultMdDataUrl, endTime, false);
        }
        else
        {
            try
            {
                // JsonUtility throws ArgumentException on malformed text, which the catch below
                // turns into a dialog.
                bridsMd = JsonUtility.FromJson<BridsMd>(backData);
                //加载地形
                if (terrin == null)
                {
                    // The terrain and its plane load only on the first build, one after the other,
                    // because CreateBrid scales terrin and SetTerrin writes to terrinRend. Later
                    // builds reuse both and go straight to CreateBrid. When CreateBrid runs inside
                    // these callbacks, the catch below does not cover it.
                    XResourceManager.Instance.LoadPrefabAsync("Terrin", (Terrin) =>
                    {
                        terrin = Terrin.transform;
                        Terrin.transform.SetParent(GameObject.Find("MD").transform);
                        if (terrinRend == null)
                        {
                            XResourceManager.Instance.LoadPrefabAsync("TerrinPlane", (TerrinPlane) =>
                            {
                                terrinRend = TerrinPlane.GetComponent<Renderer>();
                                TerrinPlane.transform.SetParent(GameObject.Find("MD").transform);
                                CreateBrid();
                                // This is set once CreateBrid has queued the part loads, not once
                                // they have finished. For that reason Update also waits for the
                                // resource manager before using the parts.
                                creatPrefabFinished = true;
                            });
                        }
                    });
                }
                else
                {
                    CreateBrid();
                    creatPrefabFinished = true;
                }
            }
            catch (System.ArgumentException e)        //获取的桥梁模型数据错误，弹出提示！
            {
                // Loads a dialog prefab that shows a title, a message and the exception text. Its
                // button reloads the "BIM" scene.
                XResourceManager.Instance.LoadPrefabAsync("Dialog", (dialog) =>
                {
                    new MessageBox(dialog, dialog.GetComponentInChildren<Button>(),
                        GameObject.Find("TotalCanvas").transform,
                        new string[]
                        {
                            "提示",
                            "暂无数据",
                            e.ToString()
                        },
                        delegate
                        {
                            SceneManager.LoadScene("BIM");
                        }, true);
                });
            }
        }
    }
    IEnumerator GetBridMdData(string endTime, bool isSetProg, BridMdDataBackFun backFun)
    {
        // Downloads currentUrl with the legacy WWW class. On any reported error,
        // defaultBridProgData replaces the reply, so backFun receives empty text only when the
        // server returned an empty body.
        WWW www = new WWW(currentUrl);
        Debug.Log("桥梁模型数据url：" + currentUrl);
        yield return www;
        string data = "";
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("获得桥梁模型信息错误: " + www.error + "!\n So read default : BridDefault.cs");
            data = defaultBridProgData;
        }
        else
        {
            data = www.text;
        }
        // The request is disposed once its text has been copied into data.
        www.Dispose();
        if (backFun != null)
        {
            backFun(data, endTime, isSetProg);
        }
    }

    /// <summary>
    /// 生成桥梁模型
    /// </summary>
    void CreateBrid()
    {
        // All three flags are cleared so Update neither requests progress nor runs hover checks on
        // a model that is still being built.
        creatPrefabFinished = false;
        createFinishState = false;
        isFinished = false;

        BridInfoMd bridInfo;
        // With two bridge entries, z is -1.825 and the nodes sit at z -1.825 and 1.825, 3.65 apart
        // and centred on the root.
        float z = -0.5f * (bridsMd.brids.Length - 1) * 3.6499999f;//设置根节点位置，根据是否是双幅，结合具体桥梁效果不同。本架桥只有一幅，故z的值为0。
        for (int i = 0; i < bridsMd.brids.Length; i++)
        {
            spanCount = 0;
            bridInfo = bridsMd.brids[i];

            GameObject bridNode = new GameObject("Brid" + (i + 1));
            bridNode.transform.SetParent(bridsRoot);
            bridNode.transform.position = new Vector3(0, 0, z + i * 3.6499999f);

            for (int j = 0; j < bridInfo.spans.Length; j++)
            {
                // Each span adds its x position and ground height to the terrain lists. A
                // leftLength of 40.47 gives x ≈ 2.698, and a terrinHeight of 5.465 gives 7 - 0.455
                // ≈ 6.545.
                xPosList.Add(bridInfo.spans[j].leftLength * lenRate);
                heightList.Add(7 - bridInfo.spans[j].terrinHeight * heiRate);
                // idx is the previous bridge's rowCount for the same span index, so pier and
                // foundation row numbers on later bridges continue after the previous bridge's
                // rows. This reads bridsMd.brids[i-1].spans[j], so each bridge after the first
                // needs no more spans than the one before it.
                CreateSpan(bridInfo.spans[j], bridNode.transform, i == 0 ? 0 : bridsMd.brids[i - 1].spans[j].rowCount);
            }
            // Terrain and camera are fitted to the first bridge only, and SetTerrin runs before
            // later bridges add to the lists. For a length of 280.82, the terrain x scale is
            // 0.312, the pan centre x is ≈ 9.36, the ideal distance is ≈ 14.04, the maximum
            // distance is ≈ 21.06 and rangeX is ≈ (20.59, -1.87).
            if (i == 0)
            {
                terrin.localScale = new Vector3(bridInfo.length / 900, 1, 1);
                SetTerrin();
                tBOrbit.IdealPanOffset = new Vector3(bridInfo.length * 0.5f * lenRate, 0, 0);
                tBOrbit.IdealDistance = bridInfo.length * 0.05f;
                tBOrbit.maxDistance = tBOrbit.IdealDistance * 1.5f;
                tBOrbit.rangeX = new Vector2(bridInfo.length * lenRate * 1.1f, -bridInfo.length * lenRate * 0.1f);
                canvas3D.position = new Vector3(bridInfo.length * 0.5f * lenRate, canvas3D.position.y, canvas3D.position.z);
            }
        }
    }

    /// <summary>
    /// 生成单跨桥梁模型
    /// </summary>
    /// <param name="spanInfo">桥梁模型数据</param>
    /// <param name="spanRoot">桥梁node节点</param>
    /// <param name="idx">对应idx跨的rowcount之和</param>
    void CreateSpan(SpanInfoMd spanInfo, Transform spanRoot, int idx)
    {
        // For each part type, one asynchronous prefab load is queued per entry, or per row for
        // piers and foundations. Each callback parents the instance under spanNode, puts its first
        // child on layer 8 and names it "type：span-suffix". GetAndSetCons later finds parts by
        // these Chinese prefixes, so they must match the names used there.
        float xPos = 0;
        float zPos = 0;

        // spanNode is created at once rather than in a callback, so its child index under the
        // bridge node equals its index in spans. GetAndSetCons relies on that through
        // GetChild(spanIdx).
        GameObject spanNode = new GameObject("SpanNode" + spanCount);
        spanNode.transform.SetParent(spanRoot);
        spanNode.transform.localPosition = Vector3.zero;

        float totallength = 0;

        if (spanInfo.tbeamLength != null)
        {
            for (int i = 0; i < spanInfo.tbeamLength.Length; ++i)
            {
                // spanCount and the loop data are copied here because the callback runs later,
                // after spanCount has been incremented at the end of this method.
                int index = spanCount;
                TlengthInfoMd tlength = spanInfo.tbeamLength[i];
                XResourceManager.Instance.LoadPrefabAsync("T1", (go) =>
                {
                    // If the scene changed before the load finished, the instance is destroyed
                    // instead of being parented under a span that the scene change has removed.
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    float len = tlength.localLength * lenRate;
                    totallength = len + spanInfo.leftLength;
                    go.transform.GetChild(0).gameObject.layer = 8;
                    // T, X and K beams and box girders all take the 架梁 prefix. They are therefore
                    // coloured from the jl list, and SetConsState also recolours their second
                    // child.
                    go.transform.name = "架梁：" + index + "-" + spanRoot.GetSiblingIndex();
                    go.transform.localScale = new Vector3(len, 1, 1);
                    go.transform.localPosition = new Vector3(totallength * lenRate, 0.05f, 0);
                });
            }
        }
        if (spanInfo.xbeamLength != null)
        {
            for (int i = 0; i < spanInfo.xbeamLength.Length; ++i)
            {
                XlengthInfoMd xlength = spanInfo.xbeamLength[i];
                int index = spanCount;
                // X beams use the same T1 prefab and the same placement as T beams.
                XResourceManager.Instance.LoadPrefabAsync("T1", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    float len = xlength.localLength * lenRate;
                    totallength = len + spanInfo.leftLength;
                    go.transform.GetChild(0).gameObject.layer = 8;
                    go.transform.name = "架梁：" + index + "-" + spanRoot.GetSiblingIndex();
                    go.transform.localScale = new Vector3(len, 1, 1);
                    go.transform.localPosition = new Vector3(totallength * lenRate, 0.05f, 0);
                });
            }
        }
        if (spanInfo.kbeamLength != null)
        {
            for (int i = 0; i < spanInfo.kbeamLength.Length; ++i)
            {
                KlengthInfoMd klength = spanInfo.kbeamLength[i];
                int index = spanCount;
                // K beams also use the T1 prefab with the same placement.
                XResourceManager.Instance.LoadPrefabAsync("T1", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    float len = klength.localLength * lenRate;
                    totallength = len + spanInfo.leftLength;
                    go.transform.GetChild(0).gameObject.layer = 8;
                    go.transform.name = "架梁：" + index + "-" + spanRoot.GetSiblingIndex();
                    go.transform.localScale = new Vector3(len, 1, 1);
                    go.transform.localPosition = new Vector3(totallength * lenRate, 0.05f, 0);
                });
            }
        }
        if (spanInfo.piers != null)
        {
            foreach (PierInfoMd item in spanInfo.piers)
            {
                // Each pier entry is placed once per row of the span.
                for (int j = 0; j < spanInfo.rowCount; j++)
                {
                    int temp = j;
                    int index = spanCount;
                    XResourceManager.Instance.LoadPrefabAsync("Pier", (go) =>
                    {
                        if (SceneManager.GetActiveScene().name != BridgeSceneName)
                        {
                            Destroy(go);
                            return;
                        }

                        go.transform.SetParent(spanNode.transform);
                        go.transform.GetChild(0).gameObject.layer = 8;
                        // The row number is offset by idx. With two rows on the previous bridge,
                        // the rows here are named 2 and 3.
                        go.transform.name = "墩柱：" + index + "-" + (temp + idx);
                        // The y scale is localHeight times heiRate, so 5.465 becomes about 0.455.
                        // Parts hang down from the deck, so the y position is the negative of
                        // height times heiRate.
                        go.transform.localScale = new Vector3(item.width, heiRate * item.localHeight, item.width);
                        // Rows are spread across z from -1 to 1. A rowCount of 2 gives -1 and 1, a
                        // rowCount of 3 gives -1, 0 and 1, and a single row sits at 0.
                        zPos = spanInfo.rowCount > 1 ? ((float)temp / (spanInfo.rowCount - 1)) * 2 - 1 : 0;
                        go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate, -item.height * heiRate, zPos);
                    });
                }
            }
        }
        if (spanInfo.piers2 != null)
        {
            for (int i = 0; i < spanInfo.piers2.Length; i++)
            {
                int temp = i;
                int index = spanCount;
                // Each piers2 entry is placed once, at z 0, and offset along x by xDelta times
                // 0.15.
                XResourceManager.Instance.LoadPrefabAsync("Pier3", (go) =>
                {
                    PierInfoMd2 pierinformd = spanInfo.piers2[temp];
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    go.transform.GetChild(0).gameObject.layer = 8;
                    xPos = spanInfo.leftLength * lenRate + pierinformd.xDelta * 0.15f;
                    // When there is more than one entry, a letter starting at 'a' follows the span
                    // number, so the second entry in span 3 becomes "墩柱：3b-0". The number after
                    // "-" is the bridge node's sibling index, not a row.
                    if (spanInfo.piers2.Length > 1) { go.transform.name = "墩柱：" + index + (char)(97 + temp) + "-" + spanRoot.GetSiblingIndex(); } else { go.transform.name = "墩柱：" + index + "-" + spanRoot.GetSiblingIndex(); }
                    go.transform.localScale = new Vector3(pierinformd.width, pierinformd.localHeight * heiRate, pierinformd.width);
                    go.transform.localPosition = new Vector3(xPos, -pierinformd.height * heiRate, 0);
                });
            }
        }
        if (spanInfo.boxGirder != null)
        {
            foreach (BoxGirder item in spanInfo.boxGirder)
            {
                int index = spanCount;
                XResourceManager.Instance.LoadPrefabAsync("xiangliang1_1", (go) =>
                 {
                     if (SceneManager.GetActiveScene().name != BridgeSceneName)
                     {
                         Destroy(go);
                         return;
                     }

                     go.transform.SetParent(spanNode.transform);
                     go.transform.GetChild(0).gameObject.layer = 8;
                     go.transform.name = "架梁：" + index + "-" + spanRoot.GetSiblingIndex();
                     go.transform.localScale = new Vector3(item.localLength * lenRate * 0.09f, 1, 1);
                     // Box girders are shifted 0.14 along x from the span start, and their x scale
                     // is shortened by the extra 0.09 factor.
                     go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate + 0.14f, 0.05f, 0);
                 });
            }
        }
        if (spanInfo.capBeams != null)
        {
            foreach (CapBeamInfoMd item in spanInfo.capBeams)
            {
                int index = spanCount;
                XResourceManager.Instance.LoadPrefabAsync("bentCap", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    go.transform.GetChild(0).gameObject.layer = 8;
                    go.transform.name = "盖梁：" + index + "-" + spanRoot.GetSiblingIndex();
                    // The cap beam's y scale uses localHeight without heiRate, unlike piers, so
                    // ShowConsInfo shows that raw scale as its height.
                    go.transform.localScale = new Vector3(1, item.localHeight, 1);
                    go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate, -item.height * heiRate - 0.05f, 0);
                });
            }
        }
        if (spanInfo.slenderBeams != null)
        {
            foreach (SlenderBeamInfoMd item in spanInfo.slenderBeams)
            {
                int index = spanCount;
                XResourceManager.Instance.LoadPrefabAsync("SlenderBeam", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    go.transform.GetChild(0).gameObject.layer = 8;
                    // Slender beams have no suffix and no progress list of their own.
                    // GetAndSetCons gives them the combined state of the pier entries.
                    go.transform.name = "系梁：" + index;
                    go.transform.localScale = new Vector3(item.width, item.localHeight, 1);
                    go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate, -item.height * heiRate, 0);
                });
            }
        }
        if (spanInfo.cushionCaps != null)
        {
            foreach (CushionCapInfoMd item in spanInfo.cushionCaps)
            {
                int index = spanCount;
                XResourceManager.Instance.LoadPrefabAsync("CushionCap", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    go.transform.GetChild(0).gameObject.layer = 8;
                    // The 承台 prefix is matched with the ct list in SetBridProgDisplay.
                    go.transform.name = "承台：" + index + "-" + spanRoot.GetSiblingIndex();
                    go.transform.localScale = new Vector3(item.width, item.localHeight, 1);
                    go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate, -item.height * heiRate, 0);
                });
            }
        }
        if (spanInfo.foundations != null)
        {
            foreach (FoundationInfoMd foundation in spanInfo.foundations)
            {
                for (int j = 0; j < spanInfo.rowCount; j++)
                {
                    int temp = j;
                    int index = spanCount;
                    float m_xDelta = foundation.xDelta;
                    XResourceManager.Instance.LoadPrefabAsync("Foundation", (go) =>
                    {
                        if (SceneManager.GetActiveScene().name != BridgeSceneName)
                        {
                            Destroy(go);
                            return;
                        }

                        go.transform.SetParent(spanNode.transform);
                        go.transform.GetChild(0).gameObject.layer = 8;
                        // Foundations are offset along x by xDelta times 0.15 and spread across
                        // the rows in the same way as piers.
                        xPos = spanInfo.leftLength * lenRate + m_xDelta * 0.15f;
                        // The letter suffix uses temp, the row copied when the load was queued;
                        // the loop variable has moved on by the time this runs.
                        if (spanInfo.foundations.Length > 1) { go.transform.name = "桩基：" + index + (char)(97 + temp) + "-" + (temp + idx); } else { go.transform.name = "桩基：" + index + "-" + (temp + idx); }
                        go.transform.localScale = new Vector3(foundation.width, foundation.localHeight * heiRate, foundation.width);
                        zPos = spanInfo.rowCount > 1 ? ((float)temp / (spanInfo.rowCount - 1)) * 2 - 1 : 0;
                        go.transform.localPosition = new Vector3(xPos, -foundation.height * heiRate, zPos);
                    });
                }
            }
        }
        if (spanInfo.bulkHeads != null)
        {
            foreach (BulkHeadMd item in spanInfo.bulkHeads)
            {
                int index = spanCount;
                XResourceManager.Instance.LoadPrefabAsync("BulkHead", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    go.transform.GetChild(0).gameObject.layer = 8;
                    // bulkHeads and bulkHeads2 both use the 盖梁 prefix too, so the gl list is
                    // paired in child order with cap beams and both head types together.
                    go.transform.name = "盖梁：" + index + "-" + spanRoot.GetSiblingIndex();
                    // dir can flip the sign of the x scale, and the Abs in ShowConsInfo keeps the
                    // displayed diameter positive.
                    go.transform.localScale = new Vector3(item.width * item.dir, item.localHeight * heiRate, 1);
                    go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate, -item.height * heiRate, 0);
                });
            }
        }
        if (spanInfo.bulkHeads2 != null)
        {
            foreach (BulkHeadMd2 item in spanInfo.bulkHeads2)
            {
                int index = spanCount;
                XResourceManager.Instance.LoadPrefabAsync("BulkHead2", (go) =>
                {
                    if (SceneManager.GetActiveScene().name != BridgeSceneName)
                    {
                        Destroy(go);
                        return;
                    }

                    go.transform.SetParent(spanNode.transform);
                    go.transform.GetChild(0).gameObject.layer = 8;
                    go.transform.name = "盖梁：" + index + "-" + spanRoot.GetSiblingIndex();
                    go.transform.localScale = new Vector3(item.width, item.localHeight, 1);
                    // BulkHead2 sits 0.1 below its scaled height, and its y scale is the unscaled
                    // localHeight.
                    go.transform.localPosition = new Vector3(spanInfo.leftLength * lenRate, -item.height * heiRate - 0.1f, 0);
                });
            }
        }

        // Incremented only after all loads have been queued; every callback uses its own copy
        // taken earlier.
        spanCount++;
    }

    /// <summary>
    /// 设置地形
    /// </summary>
    void SetTerrin()
    {
        // Pads both lists to 50 entries so the material arrays have a fixed length. With 8 spans,
        // 42 points are added at x 67, at the last span's height plus 5. With 50 or more spans
        // nothing is added. At least one span must exist, because the last height is read.
        int theMinusNum = 0;
        float extra = heightList[heightList.Count - 1] + 5;
        theMinusNum = 50 - xPosList.Count;
        for (int i = 0; i < theMinusNum; i++)
        {
            xPosList.Add(67);
            heightList.Add(extra);
        }
        // The terrain shader reads these arrays by the names xPosList and heightList.
        terrinRend.material.SetFloatArray("xPosList", xPosList.ToArray());
        terrinRend.material.SetFloatArray("heightList", heightList.ToArray());
    }

    /// <summary>
    /// 根据计划给桥梁模型染色
    /// </summary>
    public void SetBridProg(string endTime)
    {
        // Requests progress up to endTime for the id stored under the CID key, with uid and type
        // fixed. Replies go to GetBridProgData, and failures go to the request's own handler.
        RequestMd request = new RequestMd()
        {
            uid = 1,
            cid = UnityEngine.PlayerPrefs.GetInt("CID"),
            endtime = endTime,
            type = 2,
        };

        XHttpManager.Instance.Get(bridProgPreUrl, request, GetBridProgData, request.RequestFailded);
    }
    /// <summary>
    /// 获取桥梁施工进度数据
    /// </summary>
    /// <param name="dataStr"></param>
    void GetBridProgData(string dataStr)
    {
        // Only the ext part of the reply is kept. createFinishState is set after colouring, so
        // hover starts only on a coloured model.
        bridProgData = JsonUtility.FromJson<BridProgRespMd>(dataStr).ext;
        SetBridProgDisplay();
        createFinishState = true;
    }
    /// <summary>
    /// 桥梁施工进度显示
    /// </summary>
    void SetBridProgDisplay()
    {
        BridProgSpan spanConsProgData;
        // The span count comes from the first bridge and only list[0] is read. GetAndSetCons walks
        // every bridge node, so every bridge gets the same entries for each span index.
        BridInfoMd bridInfo = bridsMd.brids[0];
        for (int i = 0; i < 1; i++)
        {
            spanConsProgData = bridProgData.list[i];
            for (int j = 0; j < bridInfo.spans.Length; j++)
            {
                // An ArgumentOutOfRangeException in any of these calls is logged, and only the
                // remaining types of that span are skipped.
                try
                {
                    GetAndSetCons(spanConsProgData.ct, j, "承台");
                    GetAndSetCons(spanConsProgData.zj, j, "桩基");
                    GetAndSetCons(spanConsProgData.dz, j, "墩柱");
                    GetAndSetCons(spanConsProgData.gl, j, "盖梁");
                    GetAndSetCons(spanConsProgData.jl, j, "架梁");
                }
                catch (System.ArgumentOutOfRangeException e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
    /// <summary>
    /// 获取并设置桥梁缺失数据
    /// </summary>
    /// <param name="list"></param>
    /// <param name="spanIdx"></param>
    /// <param name="consName"></param>
    void GetAndSetCons(BridProgItem[] list, int spanIdx, string consName)
    {
        Transform span;
        Transform cons;
        List<Transform> actualData = new List<Transform>();
        // Starts true and turns false once any pier entry has state 0; it then sets the state of
        // the 系梁 parts.
        bool isHaveDownDZ = true;

        if (list != null && list.Length != 0)
        {
            foreach (Transform bridNode in bridsRoot)
            {
                // GetChild(spanIdx) is the span node that CreateSpan created for that index on
                // this bridge node.
                span = bridNode.GetChild(spanIdx);
                actualData.Clear();
                // The parts of this span whose name starts with consName are collected. Progress
                // entries are then paired with these parts by position in child order.
                foreach (Transform item in span)
                {
                    if (item.name.StartsWith(consName))
                    {
                        actualData.Add(item);
                    }
                }

                for (int j = 0; j < list.Length; j++)
                {
                    if (j >= actualData.Count)
                    {
                        // When entries outnumber the matching parts, the method returns at once,
                        // so later bridge nodes and the 系梁 pass are not reached in this call.
                        return;
                    }
                    cons = actualData[j];
                    if (cons != null)
                    {
                        // State 1 means finished; any other value means unfinished. With states
                        // [1, 0] and two piers, the first pier is shown opaque and the second
                        // transparent.
                        SetConsState(cons, list[j].state == 1);
                    }
                    if (consName == "墩柱" && isHaveDownDZ && list[j].state == 0)           //如果墩柱未完成
                    {
                        isHaveDownDZ = false;
                    }
                }

                // 系梁 parts are shown finished only if every pier entry had state 1.
                if (consName == "墩柱")
                {
                    foreach (Transform item in span)
                    {
                        if (item.name.StartsWith("系梁"))
                        {
                            SetConsState(item, isHaveDownDZ);
                        }
                    }
                }
            }
        }
        else
        {
            // With no progress entries for this type, every part of this type in the span is
            // shown as unfinished.
            foreach (Transform bridNode in bridsRoot)
            {
                span = bridNode.GetChild(spanIdx);
                for (int i = 0; list != null && i < list.Length; i++)
                {
                    cons = span.Find(consName + "：" + list[i].bh);
                    if (cons != null)
                    {
                        SetConsState(cons, false);
                    }
                }

                foreach (Transform item in span)
                {
                    if (item.name.StartsWith(consName))
                    {
                        SetConsState(item, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 设置构件状态
    /// </summary>
    /// <param name="cons">具体构件游戏物体对象</param>
    /// <param name="isShow">具体构件状态</param>
    void SetConsState(Transform cons, bool isShow)
    {
        // Reading .material gives the renderer its own material instance, so recolouring one part
        // does not change other parts that share the prefab material.
        Material mat = cons.GetChild(0).GetComponent<Renderer>().material;
        Material mat2 = null;
        // 架梁 parts have a second renderer on child 1, which gets the same shader and colour.
        if (cons.name.StartsWith("架梁"))
        {
            mat2 = cons.GetChild(1).GetComponent<Renderer>().material;
        }
        if (isShow)
        {
            mat.shader = opaque;
            // Finished parts use the opaque diffuse shader in grey at 0.6; unfinished parts use
            // the transparent diffuse shader in white at alpha 0.4.
            mat.color = new Color(0.6f, 0.6f, 0.6f, 1);
            if (mat2 != null)
            {
                mat2.shader = opaque;
                mat2.color = new Color(0.6f, 0.6f, 0.6f, 1);
            }
        }
        else
        {
            mat.shader = transparent;
            mat.color = new Color(1f, 1f, 1f, 0.4f);
            if (mat2 != null)
            {
                mat2.shader = transparent;
                mat2.color = new Color(1f, 1f, 1f, 0.4f);
            }
        }
    }
}
