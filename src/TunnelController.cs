/*
 * Fetches a project's child list and a chosen tunnel's geology forecast from web endpoints, then
 * scales and places two tunnel models, fills 3D labels and an info panel, and puts hazard signs on
 * the UI. GetListCor is the public entry: it rebinds scene UI, builds the pulldown and, if cid
 * matches a listed item, calls PulldownAction, which starts GetDataCor. GetDataCor parses the
 * forecast into data and only then calls CreateTunnel and SetInfoData. While the GeoForecast scene
 * is active, Update raycasts the mouse each frame and highlights the segment under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TunnelController : MonoBehaviour
{
    public Transform formerTun;
    public Transform latterTun;
    public GameObject pfbWarningList;
    public GameObject pfbWarningSign;
    /// <summary>
    /// Parent of the sign groups, one child per warned segment, named by its index.
    /// </summary>
    public Transform warningSignRoot;
    public Transform panelInfo;
    public Transform pulldownRoot;
    public GameObject pfbPulldown;
    public Transform panelPulldown;
    public Text textName;
    public Transform camTarget;
    /// <summary>
    /// Arrow whose y scale is flipped to -1 while the pulldown is open.
    /// </summary>
    public RectTransform toggleArray;
    public GameObject panelLoading;
    public GameObject panelError;
    /// <summary>
    /// Two sprites per hazard, normal at 2k and selected at 2k+1, plus one extra pair after the
    /// hazardNames entries for unknown names, so (10 + 1) * 2 = 22 entries are needed.
    /// </summary>
    public Sprite[] sptsHazard;

    /// <summary>
    /// uid and pid fill the list request; cid picks the forecast and is overwritten by
    /// PulldownAction.
    /// </summary>
    public int uid;
    public int pid;
    public int cid;

    public static TunnelController Instance;
    [HideInInspector]
    public Image pulldownChoosen;

    private Ray ray;
    private RaycastHit hitInfo;
    private Vector3 tempPos;
    /// <summary>
    /// Last parsed forecast; it stays null until GetDataCor parses a response, and CheckClick
    /// returns early while it is null.
    /// </summary>
    private GeoForecastRespMd data;
    private ChildProjRespMd listData;
    private string projName;
    /// <summary>
    /// {0} takes cid.
    /// </summary>
    private string preDataUrl = "https://pm.tunnelsite.example/GetGeologyForecastInfo_model?cid={0}";
    /// <summary>
    /// {0} takes pid and {1} takes uid.
    /// </summary>
    private string preListUrl = "https://pm.tunnelsite.example/ChildProjectType?pid={0}&uid={1}";
    /// <summary>
    /// Each comma-separated hazard is matched exactly against these entries, and the index picks
    /// the sprite pair in sptsHazard.
    /// </summary>
    private string[] hazardNames = { "塌方", "突水", "涌水", "围岩变形", "岩爆", "有害气体", "高温热害", "冻融", "酸性地下水腐蚀", "地面沉陷和塌陷" };
    private string[] areaInfo = { string.Empty, "1", string.Empty, string.Empty, string.Empty, "1", string.Empty };
    /// <summary>
    /// Scale from lengths to model units: 300 * rate = 15, and 300 * rate * 2 = 30 is the offset
    /// added before the latter tunnel.
    /// </summary>
    private float rate = 1 / 20f;
    /// <summary>
    /// Converts mileage differences to world x along the latter tunnel; a span of 40 becomes 20
    /// units.
    /// </summary>
    private float latterRate = 0.5f;
    /// <summary>
    /// Pulldown cells from the last CreatePulldownList, destroyed before rebuilding.
    /// </summary>
    private List<GameObject> m_ListCell = new List<GameObject>();

    #region 系统函数
    private void Awake()
    {
        // The first controller becomes Instance; any later one is destroyed.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(transform.gameObject);
        }
        // Keeps the object across scene loads; references to scene objects destroyed by a load
        // then compare equal to null, which ResetReference checks before re-finding them.
        DontDestroyOnLoad(transform.gameObject);
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Picking runs only in the GeoForecast scene, because the controller outlives scene loads.
        if (SceneManager.GetActiveScene().name == "GeoForecast")
        {
            CheckClick();
        }
    }
    #endregion
    #region 生成隧道
    private void CreateTunnel()
    {
        // Disposes the previous forecast's sign groups before new ones are added.
        Reset();
        Transform upperTrans;
        Renderer upperRenderer;
        float upperScaleLeng = 300;
        upperTrans = formerTun.Find("UpperL");
        // Each former-tunnel part is stretched on local y by length * rate, and its texture tiles
        // by the same factor so the pattern keeps its density; 300 gives 15.
        upperScaleLeng *= rate;
        upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        upperRenderer.material.SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng));
        // 初支

        upperScaleLeng = 80;
        if (upperScaleLeng < 0) upperScaleLeng = 0;
        upperScaleLeng *= rate;// 初支厚度
        upperTrans = formerTun.Find("Lining");
        upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        // The lining tiles at a fifth of its scale: 80 * rate = 4, so the texture repeats 0.8
        // times.
        upperRenderer.material.SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng * 0.2f));


        // Arch and Plane both use 130, a scale of 6.5.
        upperScaleLeng = 130;
        if (upperScaleLeng < 0) upperScaleLeng = 0;
        upperScaleLeng *= rate;
        upperTrans = formerTun.Find("Arch");
        upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        upperRenderer.material.SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng));

        upperScaleLeng = 130;
        if (upperScaleLeng < 0) upperScaleLeng = 0;
        upperScaleLeng *= rate;
        upperTrans = formerTun.Find("Plane");
        upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        upperRenderer.material.SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng));
        // 初支结束

        upperScaleLeng = 200;// 隧道高度
        if (upperScaleLeng < 0) upperScaleLeng = data.ext.mileage_tunnelFace - data.ext.mileage_left;
        upperScaleLeng *= rate;// 隧道厚度
        upperTrans = formerTun.Find("Lower");
        upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        upperRenderer.material.SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng));
        // 地质填充层开始
        upperScaleLeng = 100;// 埋深
        if (upperScaleLeng < 0) upperScaleLeng = data.ext.mileage_tunnelFace - data.ext.mileage_left;
        upperScaleLeng = 100;
        upperScaleLeng *= rate;
        upperTrans = formerTun.Find("LowerSoil");
        upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
        // Places the soil block at x = 200 * rate = 10, at height 1.52, the same height the latter
        // tunnel's upper soil uses.
        upperTrans.position = new Vector3(200 * rate, 1.52f, 0);
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        // The texture scale goes to the second material, so this renderer needs at least two.
        upperRenderer.materials[1].SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng));

        #region 新隧道
        // The latter tunnel's length is the span from the face to the right mileage, halved: face
        // 1000 and right 1100 give a z scale of 50.
        upperScaleLeng = (data.ext.mileage_right - data.ext.mileage_tunnelFace) * latterRate;
        upperTrans = latterTun;// 隧道高度
        upperTrans.localScale = new Vector3(1, 1.2f, upperScaleLeng);
        // It starts past the former tunnel: with face - left = 20, x = (20 + 30) * 0.5 = 25.
        upperTrans.position = new Vector3((data.ext.mileage_tunnelFace - data.ext.mileage_left + 300 * rate * 2) * latterRate, 0, 0);

        // 地质层
        upperTrans = latterTun.Find("LowerSoil");
        upperRenderer = upperTrans.GetComponentInChildren<Renderer>();
        upperRenderer.materials[1].SetTextureScale("_MainTex", new Vector2(1, upperScaleLeng));

        // Length left after the excavated part, turned into local units by dividing by the world z
        // scale just set; a zero scale gives NaN, which is clamped to 0 like a non-positive
        // length.
        upperScaleLeng = (data.ext.mileage_right - data.ext.mileage_tunnelFace - data.ext.excavationLength) * latterRate;// 预报掌子面位置
        upperScaleLeng /= latterTun.lossyScale.z; // 预报区域長度轉換scale
        upperTrans = latterTun.Find("UpperSoil");
        if (upperScaleLeng <= 0 || Single.IsNaN(upperScaleLeng))
        {
            upperScaleLeng = 0;
        }
        // Forecast data that does not fit the 3D texts (no segments, only one, or more than the
        // text children) is logged, and the warning zones below are still set.
        try
        {
            upperTrans.localScale = new Vector3(1, upperScaleLeng, 1);
            // The upper soil starts after the excavated length, in the same coordinates as the
            // tunnel start.
            upperTrans.position = new Vector3((data.ext.mileage_tunnelFace - data.ext.mileage_left + 300 * rate * 2 + data.ext.excavationLength) * latterRate, 1.52f, 0);

            // GameObject.Find returns null when no object of that name is in the scene, and the
            // resulting exception lands in the catch below.
            Transform tsdxTrans = GameObject.Find("suidaodixing").transform;
            //地质信息处理
            tsdxTrans.Find("SpaceLines").transform.localPosition = new Vector3(-latterRate * (data.ext.mileage_tunnelFace - data.ext.mileage_left + data.ext.excavationLength + 3), 0, 0);
            // Labels show the excavated length on the left of the face and the remaining range
            // length on the right.
            tsdxTrans.Find("SpaceLines/QuadL/3DTextStartDis").GetComponent<TextMesh>().text = "←" + data.ext.excavationLength.ToString() + "m";
            tsdxTrans.Find("SpaceLines/QuadL/3DTextEndDis").GetComponent<TextMesh>().text = (data.ext.mileage_right - data.ext.mileage_left - data.ext.excavationLength).ToString() + "m→";
            tsdxTrans.Find("Rock3DTexts/3DTextStartPile").GetComponent<TextMesh>().text = PileNum2Str(data.ext.direction, data.ext.mileage_left);
            tsdxTrans.Find("Rock3DTexts/3DTextEndPile").GetComponent<TextMesh>().text = PileNum2Str(data.ext.direction, data.ext.mileage_right);
            // x is the negated span of the first segment (NumsL) or of the first two segments
            // (NumsR), halved and shifted by -16.5.
            tsdxTrans.Find("RockLevSigns/NumsL").transform.localPosition = new Vector3((data.ext.forecastData[0].mileage_left - data.ext.forecastData[0].mileage_right) * latterRate - 16.5f, 4.25f, 11.44f);
            tsdxTrans.Find("RockLevSigns/NumsR").transform.localPosition = new Vector3((data.ext.forecastData[0].mileage_left - data.ext.forecastData[1].mileage_right) * latterRate - 16.5f, 4.25f, 11.44f);
            // Segment i writes into child i of each text group; each Score child shows that
            // segment's length, right minus left.
            for (int i = 0; i < data.ext.forecastData.Length; i++)
            {
                tsdxTrans.Find("Rock3DTexts/3DTextDesign").transform.GetChild(i).GetComponent<TextMesh>().text = data.ext.forecastData[i].rockGrade_design;
                tsdxTrans.Find("Rock3DTexts/3DTextDesign").transform.GetChild(i).transform.Find("Score").GetComponent<TextMesh>().text = (data.ext.forecastData[i].mileage_right - data.ext.forecastData[i].mileage_left).ToString();
                tsdxTrans.Find("Rock3DTexts/3DTextForecast").transform.GetChild(i).GetComponent<TextMesh>().text = data.ext.forecastData[i].rockGrade_forcast;
                tsdxTrans.Find("Rock3DTexts/3DTextForecast").transform.GetChild(i).transform.Find("Score").GetComponent<TextMesh>().text = (data.ext.forecastData[i].mileage_right - data.ext.forecastData[i].mileage_left).ToString();
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("无数据:" + e);
        }
        // 生成预警区域以及隐藏提示信息
        List<float> posList = new List<float>();
        List<float> warningList = new List<float>();
        float isWarning = 0;
        // Without segments, no signs are placed and Send2Shader is not called.
        if (data.ext.forecastData == null || data.ext.forecastData.Length == 0) return;
        for (int i = 0; i < data.ext.forecastData.Length; i++)
        {
            posList.Add((data.ext.forecastData[i].mileage_right - data.ext.mileage_left + 300 * rate * 2) * latterRate);
            // Any non-empty hazard string marks the segment.
            isWarning = data.ext.forecastData[i].geologicHazard != string.Empty ? 1 : 0;
            if (isWarning == 1)
            {
                Vector3 point;
                // The sign sits midway along the segment at height 4, measured from the face for
                // the first segment and from the previous right end after that: face 1000, right
                // 1040 and left 980 give x = (1020 - 980 + 30) * 0.5 = 35.
                if (i == 0)
                {
                    point = new Vector3(((data.ext.forecastData[i].mileage_right + data.ext.mileage_tunnelFace) * 0.5f - data.ext.mileage_left + 300 * rate * 2) * latterRate, 4, 0);
                }
                else
                {
                    point = new Vector3(((data.ext.forecastData[i].mileage_right + data.ext.forecastData[i - 1].mileage_right) * 0.5f - data.ext.mileage_left + 300 * rate * 2) * latterRate, 4, 0);
                }
                ShowSigns(point, i, data.ext.forecastData[i].geologicHazard);
            }
            warningList.Add(isWarning);
        }
        // Runs only after every segment is classified, so both arrays have one entry per segment.
        Send2Shader(posList, warningList);
        #endregion
    }
    #endregion

    #region 创建代码上的信号
    /// <summary>
    /// Pushes the segment arrays to the renderers of latterTun's first four children, so it needs
    /// at least four; the child named UpperR also gets AlphaPos, the scaled end of the excavated
    /// part.
    /// </summary>
    private void Send2Shader(List<float> posList, List<float> warningList)
    {
        for (int i = 0; i < 4; i++)
        {
            var rend = latterTun.GetChild(i).GetComponent<Renderer>();
            rend.material.SetFloatArray("AreaPos", posList);
            rend.material.SetFloatArray("AreaIsWarning", warningList);
            if (rend.name == "UpperR") rend.material.SetFloat("AlphaPos", (data.ext.mileage_tunnelFace - data.ext.mileage_left + data.ext.excavationLength + 300 * rate * 2) * latterRate);
        }
    }

    /// <summary>
    /// Builds one group per warned segment: a list bound to the world point, holding one sign per
    /// comma-separated hazard with normal and selected sprites; CheckClick finds the group by the
    /// segment index used as its name.
    /// </summary>
    private void ShowSigns(Vector3 tarPos, int areaIdx, string hazard)
    {
        string[] results = hazard.Split(',');
        // Split always returns at least one element; this stops on strings that are empty or start
        // with a comma.
        if (results.Length == 0 || results[0] == string.Empty)
        {
            return;
        }
        Transform warningRoot = Instantiate(pfbWarningList, warningSignRoot).transform;
        // New groups go first among their siblings, so a later segment's group draws beneath
        // earlier ones.
        warningRoot.SetAsFirstSibling();
        warningRoot.name = areaIdx + string.Empty;
        warningRoot.GetComponent<UIBindObject>().BindTarget(tarPos);
        Transform warningItem;
        UIEvent warningUIE;
        int result;
        for (int i = 0; i < results.Length; i++)
        {
            warningItem = Instantiate(pfbWarningSign, warningRoot).transform;
            // Child 0 holds the hazard's name label, which CheckClick shows only while the sign is
            // selected.
            warningItem.GetChild(0).GetComponentInChildren<Text>().text = results[i];
            result = -1;
            for (int j = 0; j < hazardNames.Length; j++)
            {
                if (results[i] == hazardNames[j])
                {
                    result = j;
                    break;
                }
            }
            // Unknown names take the extra pair after the known ones: index 10 uses sptsHazard[20]
            // and [21].
            if (result == -1)
            {
                result = hazardNames.Length;
            }
            warningUIE = warningItem.GetComponent<UIEvent>();
            warningUIE.sptNormal = sptsHazard[result * 2];
            warningUIE.sptSeleted = sptsHazard[result * 2 + 1];
            warningItem.GetComponent<Image>().sprite = warningUIE.sptNormal;
        }
    }
    #endregion
    #region 碰撞检测
    /// <summary>
    /// Raycasts the mouse against layer 8 up to 1000 units; a hit fills the panel from the segment
    /// under it and, if that segment has hazards, selects its signs and resets the rest. A miss
    /// resets all signs.
    /// </summary>
    private void CheckClick()
    {
        ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hitInfo, 1000, 1 << 8))
        {
            if (data == null || data.ext == null || data.ext.forecastData == null)
            {
                return;
            }
            for (int i = 0; i < data.ext.forecastData.Length; i++)
            {
                // Same scaled right end as posList, so the picked segment matches the shaded area;
                // with left 980 and right 1040, it is picked when x < 45.
                if (hitInfo.point.x < (data.ext.forecastData[i].mileage_right - data.ext.mileage_left + 300 * rate * 2) * latterRate)
                {
                    SetInfoData(i);
                    // A segment without hazards updates the panel but leaves the sign states as
                    // they were.
                    if (data.ext.forecastData[i].geologicHazard == string.Empty) break;
                    foreach (Transform item in warningSignRoot)
                    {
                        foreach (Transform sign in item)
                        {
                            // Groups are matched by the index name ShowSigns gave them.
                            if (item.name == i + string.Empty)
                            {
                                sign.GetComponent<Image>().sprite = sign.GetComponent<UIEvent>().sptSeleted;
                                sign.GetChild(0).gameObject.SetActive(true);
                            }
                            else
                            {
                                sign.GetComponent<Image>().sprite = sign.GetComponent<UIEvent>().sptNormal;
                                sign.GetChild(0).gameObject.SetActive(false);
                            }
                        }
                    }
                    break;
                }
            }
        }
        else
        {
            if (warningSignRoot != null)
            {
                foreach (Transform item in warningSignRoot)
                {
                    foreach (Transform sign in item)
                    {
                        sign.GetComponent<Image>().sprite = sign.GetComponent<UIEvent>().sptNormal;
                        sign.GetChild(0).gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    private void SetInfoData(int idx)
    {
        // forcastMethod being null is treated as "no forecast". GetDataCor refuses that case for
        // the same reason. A forecast without segments leaves the panel as it is.
        if (data.ext.forcastMethod != null && data.ext.forecastData != null && idx < data.ext.forecastData.Length)
        {
            GeoForecastData temp = data.ext.forecastData[idx];
            // Fills the info panel from segment idx with its pile range, conclusion, forecast
            // grade and design grade.
            panelInfo.Find("BG/TextPile").GetComponent<Text>().text = PileNum2Str(data.ext.direction, temp.mileage_left) + " - " + PileNum2Str(data.ext.direction, temp.mileage_right);
            panelInfo.Find("BG/TextConclusion").GetComponent<Text>().text = temp.forcastConclusion;
            panelInfo.Find("BG/TextForecast").GetComponent<Text>().text = "推断围岩级别：" + temp.rockGrade_forcast;
            panelInfo.Find("BG/TextDesign").GetComponent<Text>().text = "原设计围岩级别：" + temp.rockGrade_design;
        }
    }
    #endregion
    /// <summary>
    /// 掌子面编号 YK/ZK 1234+032
    /// </summary>
    /// <param name="dir">0为YK，其他为ZK</param>
    /// <param name="pileNum"></param>
    /// <returns></returns>
    private string PileNum2Str(int dir, float pileNum)
    {
        // Direction 0 gives the YK prefix and any other value gives ZK.
        string result = dir == 0 ? "YK " : "ZK ";
        // Truncates toward zero and puts a plus before the last three digits: direction 0 and
        // 23456.7 give "YK 23+456".
        string digits = ((int)pileNum) + string.Empty;
        result += digits.Substring(0, digits.Length - 3);
        result += "+";
        result += digits.Substring(digits.Length - 3, 3);
        return result;
    }

    /// <summary>
    /// 重置状态
    /// </summary>
    private void Reset()
    {
        // Destroy inside Dispose takes effect at the end of the frame, so childCount stays the
        // same during this loop.
        for (int i = 0; i < warningSignRoot.childCount; i++)
        {
            warningSignRoot.GetChild(i).GetComponent<UIBindObject>().Dispose();
        }
    }

    #region 网络获取地质预报数据
    /// <summary>
    /// Requests the forecast for cid and builds the scene from it. A transport error hides the
    /// loading panel and stops; a false state or a null forcastMethod shows the error panel with
    /// the server message.
    /// </summary>
    IEnumerator GetDataCor()
    {
        panelLoading.SetActive(true);
        string url = string.Format(preDataUrl, cid);
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("请求错误: " + www.error);
            panelLoading.SetActive(false);
            StopCoroutine(GetDataCor());
            yield break;
        }
        panelLoading.SetActive(false);

        // data is replaced before state is checked, so after a failed response it holds that
        // response.
        data = JsonUtility.FromJson<GeoForecastRespMd>(www.text);
        if (!data.state || data.ext.forcastMethod == null)
        {
            // Pivot and anchors are set to the centre with zero offset, so the error panel shows
            // at screen centre however it was laid out.
            panelError.SetActive(true);
            (panelError.transform as RectTransform).pivot = new Vector2(0.5f, 0.5f);
            (panelError.transform as RectTransform).anchorMax = new Vector2(0.5f, 0.5f);
            (panelError.transform as RectTransform).anchorMin = new Vector2(0.5f, 0.5f);
            (panelError.transform as RectTransform).anchoredPosition = Vector3.zero;
            panelError.transform.Find("bg/Title").GetComponent<Text>().text = data.msg;
            Debug.Log("请求失败: " + data.msg);
            StopCoroutine(GetDataCor());
            yield break;
        }
        // CreateTunnel must read data before SetInfoData(0) shows the first segment.
        CreateTunnel();
        SetInfoData(0);
        // The camera target is placed at x = (face - left + 300) * rate; face - left = 20 gives
        // 16.
        camTarget.position = new Vector3((data.ext.mileage_tunnelFace - data.ext.mileage_left + 300) * rate, 3.12f, 0);
        Camera.main.GetComponent<TBOrbit>().IdealPanOffset = Vector3.zero;
    }

    /// <summary>
    /// Public entry: re-finds UI and rebinds buttons, loads the child list for pid and uid, builds
    /// the pulldown, and loads the item whose sd id equals cid as if it had been chosen.
    /// </summary>
    public IEnumerator GetListCor()
    {
        ResetReference();
        panelLoading.SetActive(true);
        string url = string.Format(preListUrl, pid, uid);
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            print("请求错误: " + www.error);
            panelLoading.SetActive(false);
            StopCoroutine(GetListCor());
            yield break;
        }
        panelLoading.SetActive(false);
        listData = JsonUtility.FromJson<ChildProjRespMd>(www.text);
        if (!listData.state)
        {
            print("请求失败: " + listData.msg);
            StopCoroutine(GetListCor());
            yield break;
        }
        CreatePulldownList();
        // If no item matches, nothing more loads until the user picks one.
        for (int i = 0; i < listData.ext.list.sd.Length; i++)
        {
            if (cid == listData.ext.list.sd[i].id)
            {
                PulldownAction(i);
                break;
            }
        }
    }
    #endregion

    #region 下拉菜单
    private void CreatePulldownList()
    {
        DestroyList(m_ListCell);
        m_ListCell.Clear();
        GameObject cell;
        for (int i = 0; i < listData.ext.list.sd.Length; i++)
        {
            cell = Instantiate(pfbPulldown, pulldownRoot);
            m_ListCell.Add(cell);
            cell.GetComponentInChildren<Text>().text = listData.ext.list.sd[i].name;
            // A for loop shares one variable across iterations, so idx is copied to give each
            // listener its own index.
            int idx = i;
            cell.GetComponent<Button>().onClick.AddListener(() => { PulldownAction(idx); });
        }
    }

    /// <summary>
    /// Makes sd[idx] the current cid, shows its name and starts the forecast load, then switches
    /// from the list back to the info panel with the arrow upright.
    /// </summary>
    private void PulldownAction(int idx)
    {
        cid = listData.ext.list.sd[idx].id;
        projName = listData.ext.list.sd[idx].name;
        textName.text = projName;
        StartCoroutine(GetDataCor());
        panelPulldown.gameObject.SetActive(false);
        textName.transform.parent.Find("Outline").gameObject.SetActive(true);
        panelInfo.gameObject.SetActive(true);
        toggleArray.localScale = new Vector3(1, 1, 1);
    }

    public void BtnPulldownAction(bool isHide)
    {
        if (isHide)
        {
            panelPulldown.gameObject.SetActive(false);
            textName.transform.parent.Find("Outline").gameObject.SetActive(true);
            panelInfo.gameObject.SetActive(true);
            toggleArray.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            // The pulldown flips first; the outline, info panel and arrow take their state from
            // its new value, so they are always the opposite of it, and the y scale of -1 flips
            // the arrow while the list is open.
            panelPulldown.gameObject.SetActive(!panelPulldown.gameObject.activeSelf);
            textName.transform.parent.Find("Outline").gameObject.SetActive(!panelPulldown.gameObject.activeSelf);
            panelInfo.gameObject.SetActive(!panelPulldown.gameObject.activeSelf);
            toggleArray.localScale = new Vector3(1, panelPulldown.gameObject.activeSelf ? -1 : 1, 1);
        }
    }

    private void DestroyList(List<GameObject> list)
    {
        foreach (var item in list)
        {
            Destroy(item);
        }
    }

    public void BtnBack(GameObject go)
    {
        go.SetActive(false);
    }

    /// <summary>
    /// Each reference is re-found by its scene path only when it compares null, as it does after a
    /// scene load destroys its object.
    /// </summary>
    private void ResetReference()
    {
        if (panelLoading == null)
        {
            panelLoading = GameObject.Find("Canvas/PanelLoading");
        }
        if (panelPulldown == null)
        {
            panelPulldown = GameObject.Find("Canvas/PanelList/PanelName/PanelPulldown").transform;
        }
        if (pulldownRoot == null)
        {
            pulldownRoot = GameObject.Find("Canvas/PanelList/PanelName/PanelPulldown/Viewport/Content").transform;
        }
        if (warningSignRoot == null)
        {
            warningSignRoot = GameObject.Find("Canvas/WarningSigns").transform;
        }
        if (panelInfo == null)
        {
            panelInfo = GameObject.Find("Canvas/PanelInfo").transform;
        }
        if (textName == null)
        {
            textName = GameObject.Find("Canvas/PanelList/PanelName/TextName").GetComponent<Text>();
        }
        if (camTarget == null)
        {
            camTarget = GameObject.Find("Target").transform;
        }
        if (toggleArray == null)
        {
            toggleArray = GameObject.Find("Canvas/PanelList/PanelName/ToggleArray").transform as RectTransform;
        }
        if (panelError == null)
        {
            panelError = GameObject.Find("Canvas/PanelError");
        }

        // Old listeners are removed before re-adding so repeated calls don't stack handlers.
        GameObject.Find("Canvas/PanelList").GetComponent<Button>().onClick.RemoveAllListeners();
        GameObject.Find("Canvas/PanelList/PanelName").GetComponent<Button>().onClick.RemoveAllListeners();
        panelError.GetComponentInChildren<Button>().onClick.RemoveAllListeners();

        GameObject.Find("Canvas/PanelList").GetComponent<Button>().onClick.AddListener(() => { BtnPulldownAction(true); });
        GameObject.Find("Canvas/PanelList/PanelName").GetComponent<Button>().onClick.AddListener(() => { BtnPulldownAction(false); });
        panelError.GetComponentInChildren<Button>().onClick.AddListener(() => { panelError.SetActive(false); });

        // Both panels start hidden; GetListCor shows the loading panel right after this.
        panelLoading.SetActive(false);
        panelError.SetActive(false);
    }
    #endregion
}
