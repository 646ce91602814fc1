/*
 * Fetches tunnel construction progress for a date range and turns it into the progress screen: the
 * totals, the monthly plan strip, the section selector, the per-stage side labels and the tunnel
 * markers on a row of circles. GetConsInfoReq sends the request, GetConsInfoReqCor passes a
 * non-empty reply to DataShow, and DataShow parses it, clears the shared lists and old scene
 * objects, and rebuilds everything. When work is in progress, DataShow calls CreatTunnel1 or
 * CreatTunnel2 for each section, and each of those calls setUIText for four stages. Both read the
 * shared length field, so DataShow must set it first. Choosing a section in the selector runs the
 * SetSecChange coroutine, which refills fact, percent and plan and then redraws the side labels
 * through SetLeftLabel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ElneBex.Runtime;
using SpringGUI;
/// <summary>
/// DataShow dereferences ModelObj and informationWay, which are protected and not assigned anywhere
/// in this class, so both must be set before the first response is handled.
/// </summary>
public abstract class IDataCache : SingletonScript<IDataCache>
{
    /// <summary>
    /// Must hold two children, "completed" and "Not_completed", each a row of circles. Index i in
    /// one row matches index i in the other, and the tunnel builders address indices 0 to 13.
    /// </summary>
    protected GameObject ModelObj;
    /// <summary>
    /// The last reply parsed by DataShow. Selector click handlers read it long after DataShow
    /// returns, so it stays valid until the next DataShow replaces it; SetSecChange parses into a
    /// local of the same name and leaves this field alone.
    /// </summary>
    protected TunnelIdListMd ListData;
    /// <summary>
    /// Root under which DataShow finds AoneWayInformation, PhonePanel and the plan scroll content
    /// by path.
    /// </summary>
    protected GameObject informationWay;
    /// <summary>
    /// Width of the ScrollViewItem rect. DataShow uses it as the horizontal step between plan
    /// items.
    /// </summary>
    protected float itemWidth;
    protected GameObject parent;
    /// <summary>
    /// Local position of the template; only its x and y are kept for the placed plan items.
    /// </summary>
    protected Vector3 itemLocalPos;
    /// <summary>
    /// Template for both plan items (needs Month and Meters text children) and selector items
    /// (needs Name and Cid texts and a Button).
    /// </summary>
    public GameObject ScrollViewItem;
    public GameObject InformationShow;
    public GameObject ImageBG;
    public GameObject SecSelectList;
    public Text currentSecondName;
    /// <summary>
    /// The text of TimeStart and TimeEnd is put into the request address as the begin and end times
    /// when a section is chosen.
    /// </summary>
    public Text TimeStart;
    public Text TimeEnd;
    /// <summary>
    /// Entrance is instantiated for workDirection 2 and Exit for 1. Each needs a "Current" child
    /// and the stage text tree that setUIText looks up by path.
    /// </summary>
    public GameObject Entrance;
    public GameObject Exit;
    /// <summary>
    /// Taken from the first section's modledata.length in DataShow. It sets the size of each circle
    /// and the remaining footage.
    /// </summary>
    private float length;//全标段长度
    /// <summary>
    /// Sum of sd_length_f over every section in the reply, compared with length to pick the
    /// construction status.
    /// </summary>
    private float finish;//完成的长度
    [Header("按钮")]
    public GameObject ListPerfab;
    public GameObject InformationPrefab;
    /// <summary>
    /// Toggled together with UpIcon by a selector click so that only one arrow shows.
    /// </summary>
    public GameObject DownIcon;//标段选择下拉框下拉按钮
    public GameObject UpIcon;//标段选择下拉框上拉按钮
    /// <summary>
    /// AddData appends to all thirteen of these per-stage lists in one call, so one index addresses
    /// one section in every list. ClearData empties them and the zhinfor lists.
    /// </summary>
    protected List<double> ec_length_f = new List<double>();
    protected List<double> eclczh_f = new List<double>();
    protected List<double> eclczh_p = new List<double>();
    protected List<double> length_inclinedShaft = new List<double>();
    protected List<double> sd_length_f = new List<double>();
    protected List<double> sdlczh_f = new List<double>();
    protected List<double> sdlczh_p = new List<double>();
    protected List<double> xd_length_f = new List<double>();
    protected List<double> xdlczh_f = new List<double>();
    protected List<double> xdlczh_p = new List<double>();
    protected List<double> yg_length_f = new List<double>();
    protected List<double> yglczh_f = new List<double>();
    protected List<double> yglczh_p = new List<double>();
    protected List<double> zhinfor_l = new List<double>();
    protected List<double> zhinfor_r = new List<double>();
    //详细数据接口2019/7/3
    private const string urlGetConsInfo1 = "https://pm.example/ProgressCompare_pc_v1?cid={0}&uid={1}&begintime={2}&endtime={3}&type={4}";
    /// <summary>
    /// Base address for GetConsInfoReq. The templated address above it is filled by the selector
    /// click handler with cid, uid, begin time, end time and type, in that order.
    /// </summary>
    private const string urlGetConsInfo = "https://pm.example/ProgressCompare_pc_v1";
    //实际进尺
    protected List<double> fact = new List<double>();
    //百分比
    protected List<double> percent = new List<double>();
    //计划进尺
    protected List<double> plan = new List<double>();
    //详细数据
    //2019.7.2 上导
    [Header("上导")]
    public Text sd_perent_num = null;
    /// <summary>
    /// SetLeftLabel binds this group to index 0 of fact, percent and plan. The perent object needs
    /// an Image whose fillAmount shows the percent.
    /// </summary>
    public GameObject sd_perent = null;
    public Text sd_plan = null;
    public Text sd_fact = null;
    //2019.7.2 下导
    [Header("下导")]
    public Text xd_perent_num = null;
    /// <summary>
    /// Bound to index 1 by SetLeftLabel.
    /// </summary>
    public GameObject xd_perent = null;
    public Text xd_plan = null;
    public Text xd_fact = null;
    //2019.7.2 仰拱
    [Header("仰拱")]
    public Text yg_perent_num = null;
    /// <summary>
    /// Bound to index 2 by SetLeftLabel.
    /// </summary>
    public GameObject yg_perent = null;
    public Text yg_plan = null;
    public Text yg_fact = null;
    //2019.7.2 二衬
    [Header("二衬")]
    public Text ec_perent_num = null;
    /// <summary>
    /// Bound to index 3 by SetLeftLabel.
    /// </summary>
    public GameObject ec_perent = null;
    public Text ec_plan = null;
    public Text ec_fact = null;
    //2019.7.2 放样和线路
    protected List<GameObject> messages = new List<GameObject>();
    /// <summary>
    /// Filled only in DataShow's in-progress branch, one entry per section in reply order, so a
    /// selector's section index also indexes this list for the camera move.
    /// </summary>
    private List<GameObject> tunnelItemList = new List<GameObject>();
    /// <summary>
    /// 设置标题旁的隧道施工导洞进尺
    /// </summary>
    /// <param name="mode">分类条件</param>
    /// <param name="index"></param>
    /// <param name="pile">施工桩号</param>
    /// <param name="go">当前标签</param>
    protected void setUIText(GameObject go, string mode, int index, string strPile, TunnelListExt tunnelListExt)
    {
        // Only the first upload entry of a section is read. An empty uploadNameList throws here.
        TunnelUploadNameList tunnelUploadNameList = tunnelListExt.data.modledata.uploadNameList[0];
        string goUrlName = string.Empty;
        string cedao_type = string.Empty;
        // This local shadows the fact list field within this method.
        double fact = 0;
        double des = 0;
        double surplus = 0;
        // Each mode picks the child path, the lowercase prefix of the label names, and the actual
        // pile, design pile and dug footage. Any other mode keeps the empty path and zeros.
        switch (mode)
        {
            case "EC":
                goUrlName = "Current/data/EC/Image/";
                cedao_type = "ec";
                fact = tunnelUploadNameList.eclczh_f;
                des = tunnelUploadNameList.eclczh_p;
                surplus = tunnelUploadNameList.ec_length_f;
                break;
            case "YG":
                goUrlName = "Current/data/YG/Image/";
                cedao_type = "yg";
                fact = tunnelUploadNameList.yglczh_f;
                des = tunnelUploadNameList.yglczh_p;
                surplus = tunnelUploadNameList.yg_length_f;
                break;
            case "SD":
                goUrlName = "Current/data/SD/Image/";
                cedao_type = "sd";
                fact = tunnelUploadNameList.sdlczh_f;
                des = tunnelUploadNameList.sdlczh_p;
                surplus = tunnelUploadNameList.sd_length_f;
                break;
            case "XD":
                goUrlName = "Current/data/XD/Image/";
                cedao_type = "xd";
                fact = tunnelUploadNameList.xdlczh_f;
                des = tunnelUploadNameList.xdlczh_p;
                surplus = tunnelUploadNameList.xd_length_f;
                break;
        }
        float difference;
        // Actual minus design is negated unless work runs from the entrance side. Example: fact
        // 1250.4, des 1260 gives -9.6, shown as 9.6 for workDirection 1 and as -9.6 for 2.
        if (tunnelListExt.workDirection != 2)//出口方向
        {
            difference = -this.OneNum(this.neutralizeNum(fact, des));
        }
        else//入口方向
        {
            difference = this.OneNum(this.neutralizeNum(fact, des));
        }

        //实际进尺与完成进尺中和获得进度差
        go.transform.Find(goUrlName + "difference").GetComponent<Text>().text = difference + "米";
        // A negative difference tints the stage background with the warning colour; zero or
        // positive uses the plain dark tint.
        if (difference < 0)
        {
            var image = go.transform.Find(goUrlName).GetComponent<Image>();
            image.color = new Color32(233, 55, 55, 171);
        }
        else
        {
            var image = go.transform.Find(goUrlName).GetComponent<Image>();
            image.color = new Color32(0, 0, 0, 87);
        }
        //实际桩号数据主体文本数据
        go.transform.Find(goUrlName + "factValue").GetComponent<Text>().text = PileConversionString(fact.ToString());
        //设计桩号数据主体文本数据
        go.transform.Find(goUrlName + "desValue").GetComponent<Text>().text = PileConversionString(des.ToString());
        //实际桩号与设计桩号数据类型文本桩号
        go.transform.Find(goUrlName + cedao_type + "_fac_name").GetComponent<Text>().text = strPile;
        // Both the actual and design labels get the same line prefix, "YK" or "ZK", passed in by
        // the tunnel builders.
        go.transform.Find(goUrlName + cedao_type + "_des_name").GetComponent<Text>().text = strPile;
        //已开挖进尺长度
        go.transform.Find(goUrlName + cedao_type + "_cumulative_penetration").GetComponent<Text>().text = surplus + "米";
        //剩余进尺长度
        go.transform.Find(goUrlName + cedao_type + "_surplus").GetComponent<Text>().text = OneNum(length - surplus) + "米";

    }
    //一段线路数据
    protected void AddData(TunnelUploadNameList uploadNameList)
    {
        // Records one section: one value goes into each of the thirteen per-stage lists.
        ec_length_f.Add(uploadNameList.ec_length_f);
        eclczh_f.Add(uploadNameList.eclczh_f);
        eclczh_p.Add(uploadNameList.eclczh_p);
        length_inclinedShaft.Add(uploadNameList.length_inclinedShaft);
        sd_length_f.Add(uploadNameList.sd_length_f);
        sdlczh_f.Add(uploadNameList.sdlczh_f);
        sdlczh_p.Add(uploadNameList.sdlczh_p);
        xd_length_f.Add(uploadNameList.xd_length_f);
        xdlczh_f.Add(uploadNameList.xdlczh_f);
        xdlczh_p.Add(uploadNameList.xdlczh_p);
        yg_length_f.Add(uploadNameList.yg_length_f);
        yglczh_f.Add(uploadNameList.yglczh_f);
        yglczh_p.Add(uploadNameList.yglczh_p);
    }
    protected void AddData()
    {
        // Placeholder for a section with no data. It appends a zero to each list so the lists stay
        // index-aligned with the sections.
        ec_length_f.Add(0);
        eclczh_f.Add(0);
        eclczh_p.Add(0);
        length_inclinedShaft.Add(0);
        sd_length_f.Add(0);
        sdlczh_f.Add(0);
        sdlczh_p.Add(0);
        xd_length_f.Add(0);
        xdlczh_f.Add(0);
        xdlczh_p.Add(0);
        yg_length_f.Add(0);
        yglczh_f.Add(0);
        yglczh_p.Add(0);
    }
    protected void ClearData()
    {
        // This only drops references. The tunnel GameObjects themselves are destroyed when
        // DataShow clears SDRoot. The messages list is not cleared here.
        tunnelItemList.Clear();
        ec_length_f.Clear();
        eclczh_f.Clear();
        eclczh_p.Clear();
        sd_length_f.Clear();
        sdlczh_f.Clear();
        sdlczh_p.Clear();
        xd_length_f.Clear();
        xdlczh_f.Clear();
        xdlczh_p.Clear();
        yg_length_f.Clear();
        yglczh_f.Clear();
        yglczh_p.Clear();
        length_inclinedShaft.Clear();
        zhinfor_l.Clear();
        zhinfor_r.Clear();
        fact.Clear();
        percent.Clear();
        plan.Clear();
    }
    /// <summary>
    /// A zero on either side is treated as "no data" and yields no difference. Example: (1250,
    /// 1260) gives -10, while (0, 1260) gives 0.
    /// </summary>
    protected double neutralizeNum(double actual, double planned)
    {
        if (actual == 0) return 0;
        if (planned == 0) return 0;
        return actual - planned;
    }
    //桩号转换
    //将长字符串转换
    protected string PileConversionString(string value)
    {
        // Inserts "+" three digits before the decimal point, or three before the end when there is
        // no point. Example: "12345.6" splits at index 2 into "12" and "345.6", giving "12+345.6".
        string modification = string.Empty;//存储修改之后的桩号
        if (value.Length >= 4)
        {
            if (value.Contains("."))//包含小数点
            {
                int index = value.IndexOf(".");
                // With fewer than three digits before the point there is nothing to split. Exactly
                // three gives an empty front part, so "123.4" becomes "+123.4".
                if (index < 3) return value;
                string firstNum = value.Substring(0, index - 3);//取出值的前半部分
                string lastNum = value.Substring(index - 3,
                                                 value.Length - (index - 3));//从小数点前三位取出到最后
                modification = firstNum + "+" + lastNum;//拼接字符串
                return modification;
            }
            else
            {
                // Example without a point: "1234" becomes "1" plus "234", giving "1+234". Strings
                // shorter than four characters are returned unchanged by the outer check.
                string firstNum = value.Substring(0,
                                      value.Length - 3);//取出值的前半部分
                string lastNum = value.Substring(value.Length - 3,
                                                 3);//从小数点前三位取出到最后
                modification = firstNum + "+" + lastNum;//拼接字符串
                return modification;
            }
        }
        else return value;
    }
    /// <summary>
    /// 将得到的数据类型转换成合适的日期类型,当月生成当月初到月末的JSON
    /// </summary>
    /// <param name="time">传入时间的时间节点</param>
    /// <returns></returns>
    protected string Convert_date_format(string time)
    {
        // Zero-pads a one-digit month after the first "/" and a one-digit day after the last "-".
        // Trace for "x/7-3": the month slice "7-" is cut to "7", a "0" is inserted giving
        // "x/07-3", then the day "3" is padded giving "x/07-03".
        try
        {
            int startIndex = 0;
            string str = time;
            // With no "/", IndexOf gives -1, so the month is read from the first two characters.
            int index = str.IndexOf("/");
            index += 1;
            startIndex = index;
            int month = 0;
            string yue = str.Substring(index, 2);
            string conJug = "-";
            if (yue.Contains(conJug))//如果月字符串中包含引号则取第一位单独月
            {
                yue = yue.Substring(0, 1);
            }
            month = int.Parse(yue);
            string zero = "0";
            if (month < 10)
            {
                str = str.Insert(startIndex, zero);
            }
            int LastIndex = str.LastIndexOf("-");
            LastIndex += 1;
            string day = str.Substring(LastIndex);
            int dayNumber = int.Parse(day);
            if (dayNumber < 10)
            {
                str = str.Insert(LastIndex, zero);
            }
            return str;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            // Any parse failure is logged and null is returned. GetConsInfoReq sends nothing when
            // either bound is null.
            return null;
        }

    }
    /// <summary>
    /// 请求详细数据1
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    protected void GetConsInfoReq(string start, string end)
    {
        // Both bounds must be non-null. cid and uid come from PlayerPrefs, so the stored login
        // values decide which project is fetched.
        if (start != null && end != null)
        {
            RequestMd requestMd = new RequestMd
            {
                cid = PlayerPrefs.GetInt("CID"),
                uid = PlayerPrefs.GetInt("UID"),
                begintime = start,
                endtime = end,
                type = 1
            };
            // On success the reply text goes to GetConsInfoReqCor. On failure the request model's
            // own RequestFailded handler is called.
            XHttpManager.Instance.Get(urlGetConsInfo,
                                      requestMd,
                                      GetConsInfoReqCor,
                                      requestMd.RequestFailded);
        }

    }
    /// <summary>
    /// 得到详细数据1回调
    /// </summary>
    /// <param name="dataStr"></param>
    private void GetConsInfoReqCor(string dataStr)
    {
        // An empty or null reply is ignored, so the screen keeps whatever it showed before.
        if (!string.IsNullOrEmpty(dataStr))
        {
            DataShow(dataStr);
        }
    }
    //标段改变修改详细数据和labes的请求
    private IEnumerator SetSecChange(string url, int id)
    {
        // Cleared before the request. If the request fails, the lists stay empty and SetLeftLabel
        // is not called, so the labels keep their previous values.
        fact.Clear();
        percent.Clear();
        plan.Clear();
        // WWW is awaited by yielding it inside the coroutine. It is disposed on both the error
        // path and the success path.
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            print("请求错误: " + www.error);
            www.Dispose();
            yield break;
        }
        print("请求详细数据成功：" + www.text);
        // Parsed into a local, so the ListData field used by the selector handlers does not
        // change.
        TunnelIdListMd ListData = JsonUtility.FromJson<TunnelIdListMd>(www.text);
        www.Dispose();
        for (int i = 0; i < ListData.ext.Length; i++)
        {
            // The id is the uploadNameId that the click handler read back from the item's Cid
            // label.
            if (ListData.ext[i].data.modledata.uploadNameList[0].uploadNameId == id)
            {
                TunnelProgressData[] progressData = ListData.ext[i].data.progressdata;
                if (progressData.Length > 0)
                {
                    for (int j = 0; j < progressData.Length; j++)
                    {
                        fact.Add(progressData[j].fact);
                        percent.Add(progressData[j].percent);
                        plan.Add(progressData[j].plan);
                    }
                }
                // Called for each matching section.
                SetLeftLabel();
            }
        }
    }
    //2019.7.2 右侧标签
    public void SetLeftLabel()
    {
        // A section with fewer than four stages shows the missing ones as 0.
        while (fact.Count < 4)
        {
            // All three lists grow together, so they keep equal lengths as long as they started
            // equal.
            fact.Add(0);
            percent.Add(0);
            plan.Add(0);
        }
        //上导
        sd_perent_num.text = OneNum(percent[0] * 100) + "%";
        sd_perent.GetComponent<Image>().fillAmount = (float)percent[0];
        sd_fact.text = OneNum(fact[0]).ToString();
        sd_plan.text = OneNum(plan[0]).ToString();
        // Colours both the actual-footage text and the bar by comparing actual with plan.
        ColorSwitch(sd_fact, sd_perent, fact[0], plan[0]);
        //下导
        xd_perent_num.text = OneNum(percent[1] * 100) + "%";
        xd_perent.GetComponent<Image>().fillAmount = (float)percent[1];
        xd_fact.text = OneNum(fact[1]).ToString();
        xd_plan.text = OneNum(plan[1]).ToString();
        ColorSwitch(xd_fact, xd_perent, fact[1], plan[1]);
        //仰拱
        yg_perent_num.text = OneNum(percent[2] * 100) + "%";
        yg_perent.GetComponent<Image>().fillAmount = (float)percent[2];
        yg_fact.text = OneNum(fact[2]).ToString();
        yg_plan.text = OneNum(plan[2]).ToString();
        ColorSwitch(yg_fact, yg_perent, fact[2], plan[2]);
        //二衬
        ec_perent_num.text = OneNum(percent[3] * 100) + "%";
        ec_perent.GetComponent<Image>().fillAmount = (float)percent[3];
        ec_fact.text = OneNum(fact[3]).ToString();
        ec_plan.text = OneNum(plan[3]).ToString();
        ColorSwitch(ec_fact, ec_perent, fact[3], plan[3]);
    }
    //保留小数点后一位
    public float OneNum(double num)
    {
        // Math.Round with its default mode rounds halves to even, so 12.34 becomes 12.3 and 2.25
        // becomes 2.2. The result is then narrowed to float.
        return (float)Math.Round(num, 1);
    }
    //比较实际进尺和计划进尺，改变labels颜色
    public void ColorSwitch(Text text, GameObject perent, double fact, double plan)
    {
        // Actual below plan uses the warning tint, equal uses white, and above plan uses the
        // second tint. The same colour goes to the text and to the bar image.
        Color color = new Color();
        if (fact < plan)
        {
            color = new Color(231f / 255f, 95f / 255f, 45f / 255f, 1);
            text.GetComponent<Text>().color = color;
            perent.GetComponent<Image>().color = color;
        }
        else if (fact == plan)
        {
            text.GetComponent<Text>().color = Color.white;
            perent.GetComponent<Image>().color = Color.white;
        }
        else
        {
            color = new Color(0f, 187f / 255f, 236f / 255f, 1);
            text.GetComponent<Text>().color = color;
            perent.GetComponent<Image>().color = color;
        }
    }

    /// <summary>
    /// 拿到数据展示到页面上
    /// </summary>
    /// <param name="data">Data.</param>
    private void DataShow(string data)
    {
        // Order matters here: parse, then clear the shared lists and totals, then rebuild. A
        // second reply therefore replaces the first instead of adding to it.
        Debug.Log(data);
        ListData = JsonUtility.FromJson<TunnelIdListMd>(data);
        ClearData();
        length = 0;//全标段长度
        finish = 0;//完成的长度

        // Indexing ext[0] or its first upload entry throws on an empty reply. The catch then shows
        // a "no data" dialog whose button runs BackAction, and zeroes the phone panel texts.
        try
        {
            //二维码
            DatePicker.uploadNameID = ListData.ext[0].data.modledata.uploadNameList[0].uploadNameId;
            DatePicker.cid = ListData.ext[0].data.modledata.uploadNameList[0].cid;
        }
        catch (IndexOutOfRangeException e)
        {
            XResourceManager.Instance.LoadPrefabAsync("Dialog", (dialog) =>
            {
                new MessageBox(dialog, dialog.GetComponentInChildren<Button>(), GameObject.Find("TotalCanvas").transform, new string[] { "提示", "暂无数据", e.ToString() }, BackAction);
            });

            GameObject.Find("TotalCanvas/PhonePanel/Length").GetComponent<Text>().text = string.Format("总长度：{0}米", 0);
            GameObject.Find("TotalCanvas/PhonePanel/Pile").GetComponent<Text>().text = string.Format("剩余进尺：{0}米", 0);
        }


        //清空主节点下所有子物体
        for (int i = 0; i < GameObject.Find("SDRoot").transform.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed and every old
            // tunnel item is reached.
            UnityEngine.Object.Destroy(GameObject.Find("SDRoot").transform.GetChild(i).gameObject);
        }
        //信息栏圆圈的状态
        for (int i = 0; i < ModelObj.transform.Find("completed").childCount; i++)
        {
            // Resets every circle to not-completed. This uses the completed row's child count, so
            // Not_completed must have at least as many children.
            ModelObj.transform.Find("completed").GetChild(i).gameObject.SetActive(false);
            ModelObj.transform.Find("Not_completed").GetChild(i).gameObject.SetActive(true);
        }
        for (int i = 0, len = SecSelectList.transform.Find("Scroll View/Viewport/ContentText").childCount; i < len; i++)
        {
            // Removes the old selector items before new ones are added below.
            UnityEngine.Object.Destroy(SecSelectList.transform.Find("Scroll View/Viewport/ContentText").GetChild(i).gameObject);
        }
        //第一个隧道的全长，所有信息的
        if (ListData.state)
        {
            // A reply with state set but no sections skips all drawing. Only the final scroll-view
            // hide still runs.
            if (ListData.ext.Length > 0)
            {
                currentSecondName.text = ListData.ext[0].data.modledata.uploadNameList[0].uploadName;
                for (int i = 0; i < ListData.ext.Length; i++)
                {
                    // Upper-heading footage of every section is summed, whatever its cid. Example:
                    // 300 and 450 make finish 750.
                    finish += (float)ListData.ext[i].data.modledata.uploadNameList[0].sd_length_f;
                }

                //标段大小
                length += ListData.ext[0].data.modledata.length;
                //总长度 和时间 以及可挖深度
                informationWay.transform.Find("AoneWayInformation/TotalLenght").GetComponent<Text>().text = length.ToString() + "米";
                // Remaining footage is rounded to two places. Example: 2000 and 750 show "1250米".
                informationWay.transform.Find("AoneWayInformation/zhuanghao").GetComponent<Text>().text = Math.Round(length - finish, 2) + "米";
                //隧道内名称和距离大小
                informationWay.transform.Find("PhonePanel/Name").GetComponent<Text>().text = ListData.ext[0].data.modledata.name.ToString();
                informationWay.transform.Find("PhonePanel/Length").GetComponent<Text>().text = "总长度：" + length.ToString() + "米";
                informationWay.transform.Find("PhonePanel/Pile").GetComponent<Text>().text = "剩余进尺：" + Math.Round(length - finish, 2) + "米";
                //生成两条隧道
                for (int i = 0; i < ListData.ext.Length; i++)
                {
                    Debug.Log(i + ": " + ListData.ext[i].data.modledata.uploadNameList[0].uploadName + "     cid: " + PlayerPrefs.GetInt("CID") + "     id: " + ListData.ext[i].data.modledata.uploadNameList[0].uploadNameId);
                    // Only sections whose cid matches the stored CID get a plan strip, a selector
                    // item and side labels.
                    if (ListData.ext[i].data.modledata.uploadNameList[0].cid == PlayerPrefs.GetInt("CID"))
                    {
                        //进度单
                        TunnelPlanList[] planList = ListData.ext[i].data.planList;
                        if (planList.Length > 0)
                        {
                            // The old items are destroyed and messages is cleared so each
                            // section's plan list replaces the last one from the left edge.
                            messages.Clear();
                            // The plan strip is rebuilt from scratch under this content node for
                            // each matching section.
                            parent = informationWay.transform.Find("Image/ScrollView/Viewport/Content").gameObject;
                            foreach (Transform old in parent.transform) UnityEngine.Object.Destroy(old.gameObject);
                            itemWidth = ScrollViewItem.GetComponent<RectTransform>().rect.width;
                            itemLocalPos = ScrollViewItem.transform.localPosition;
                            for (int j = 0; j < planList.Length; j++)
                            {
                                GameObject obj = GameObject.Instantiate(ScrollViewItem);
                                obj.transform.Find("Month").GetComponent<Text>().text = planList[j].planTime;
                                obj.transform.Find("Meters").GetComponent<Text>().text = OneNum(planList[j].planLength - planList[j].length_fact) + "米";
                                obj.GetComponent<Transform>().SetParent(parent.GetComponent<Transform>(), false);
                                // Items are placed left to right by count. Example: itemWidth 120
                                // and template x 0 give x values -95, 25 and 145 for the first
                                // three.
                                obj.transform.localPosition = new Vector3(itemLocalPos.x + messages.Count * itemWidth - 95f, itemLocalPos.y);
                                messages.Add(obj);
                            }
                        }

                        // One selector item per matching section, instantiated directly under the
                        // list content.
                        GameObject item = UnityEngine.Object.Instantiate<GameObject>(ScrollViewItem, SecSelectList.transform.Find("Scroll View/Viewport/ContentText"));
                        item.transform.Find("Name").GetComponent<Text>().text = ListData.ext[i].data.modledata.uploadNameList[0].uploadName;
                        item.transform.Find("Cid").GetComponent<Text>().text = ListData.ext[i].data.modledata.uploadNameList[0].uploadNameId.ToString();
                        // A copy of i is captured so each click handler keeps its own section. The
                        // loop variable itself would be shared by all the closures.
                        int index = i;
                        item.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            currentSecondName.text = item.transform.Find("Name").GetComponent<Text>().text;
                            SecSelectList.transform.Find("Scroll View").gameObject.SetActive(false);
                            DownIcon.SetActive(true);
                            UpIcon.SetActive(false);
                            // A finished or unstarted tunnel builds no tunnel items, so the camera stays.
                            //相机焦距动画
                            if (index < tunnelItemList.Count) Camera.main.GetComponent<TBOrbit>().IdealPanOffset = tunnelItemList[index].transform.Find("Current").position;
                            DatePicker.uploadNameID = ListData.ext[index].data.modledata.uploadNameList[0].uploadNameId;
                            DatePicker.cid = ListData.ext[0].data.modledata.uploadNameList[0].cid;
                            // UID falls back to 1 when none is stored. The times are read from the
                            // labels at click time, not at build time.
                            string requestUrl = string.Format(urlGetConsInfo1, ListData.ext[index].data.modledata.uploadNameList[0].cid, PlayerPrefs.GetInt("UID", 1), TimeStart.text, TimeEnd.text, 1);
                            print("详细数据url：" + requestUrl);
                            // The Cid label holds the uploadNameId written above, so it always
                            // parses as an int.
                            StartCoroutine(SetSecChange(requestUrl, int.Parse(item.transform.Find("Cid").GetComponent<Text>().text)));
                        });
                        //设置内容和右侧label
                        TunnelProgressData[] progressData = ListData.ext[i].data.progressdata;
                        // Appended without clearing, so with several matching sections the lists
                        // hold their stages one after another.
                        if (progressData.Length > 0)
                        {
                            for (int j = 0; j < progressData.Length; j++)
                            {
                                fact.Add(progressData[j].fact);
                                percent.Add(progressData[j].percent);
                                plan.Add(progressData[j].plan);
                            }
                        }
                        // Draws from the first four entries of fact, percent and plan.
                        SetLeftLabel();
                    }
                }
                //线路和完成
                if (finish >= length)
                {
                    // Checked first, so a reply where both length and finish are 0 counts as
                    // finished. Finished and unstarted tunnels both skip the tunnel builders.
                    informationWay.transform.Find("AoneWayInformation/Construction").GetComponent<Text>().text = "施工完成!";
                    foreach (Transform child in ModelObj.transform.Find("Not_completed").transform)
                    {
                        child.gameObject.SetActive(false);
                    }
                    foreach (Transform child in ModelObj.transform.Find("completed").transform)
                    {
                        child.gameObject.SetActive(true);
                    }
                    ImageBG.transform.Find("Scroll View").gameObject.SetActive(false);
                }
                else if (finish == 0)
                {
                    // Reached only when finish is 0 and length is positive.
                    informationWay.transform.Find("AoneWayInformation/Construction").GetComponent<Text>().text = "未施工!";
                    foreach (Transform child in ModelObj.transform.Find("Not_completed").transform)
                    {
                        child.gameObject.SetActive(true);
                    }
                    foreach (Transform child in ModelObj.transform.Find("completed").transform)
                    {
                        child.gameObject.SetActive(false);
                    }
                    ImageBG.transform.Find("Scroll View").gameObject.SetActive(false);
                }
                else
                {
                    // Only this branch builds tunnel items and fills tunnelItemList.
                    informationWay.transform.Find("AoneWayInformation/Construction").GetComponent<Text>().text = "正在施工!";
                    // Stays 0 when no section works from the entrance side (workDirection 2),
                    // so the exit side spans all 14 circles.
                    int ShaftLocationCount = 0;
                    for (int i = 0; i < ListData.ext.Length; i++)
                    {
                        if (ListData.ext[i].workDirection == 2)
                        {
                            // Distance from the upper-heading pile to the shaft as a share of
                            // length. Example: |1200 - 1000| / 2000 = 0.1, then 0.1*100/14 is
                            // about 0.71, rounded to 1.
                            double shaftRatio = Math.Abs(ListData.ext[i].data.modledata.uploadNameList[0].sdlczh_f - ListData.ext[i].data.modledata.inclinedShaftLocation) / ListData.ext[i].data.modledata.length;
                            // If several entrance-side sections exist, the last one wins.
                            ShaftLocationCount = Mathf.RoundToInt((float)(shaftRatio * 100 / 14));
                        }
                    }

                    for (int i = 0; i < ListData.ext.Length; i++)
                    {
                        // A section with shaft location 0 spreads over all 14 circles. Otherwise
                        // CreatTunnel2 starts from circle 13 minus the shaft count, for example 12
                        // when the count is 1.
                        if (ListData.ext[i].data.modledata.inclinedShaftLocation == 0)
                        {
                            tunnelItemList.Add(CreatTunnel1(ListData.ext[i], 14));

                        }
                        else
                        {
                            // CreatTunnel1 and CreatTunnel2 can return null, and that null is
                            // still added, keeping the list aligned with the section index.
                            tunnelItemList.Add(CreatTunnel2(ListData.ext[i], 13 - ShaftLocationCount));

                        }

                    }
                }
            }

        }//无数据
        else
        {
            XResourceManager.Instance.LoadPrefabAsync("Dialog", (dialog) =>
            {
                new MessageBox(dialog, dialog.GetComponentInChildren<Button>(), GameObject.Find("TotalCanvas").transform, new string[] { "提示", "暂无数据" }, BackAction);
            });
        }
        // Runs on every path, including no data, so the timeline scroll view always ends hidden.
        ImageBG.transform.Find("Scroll View").gameObject.SetActive(false);
    }

    /// <summary>
    /// 导洞1
    /// </summary>
    /// <param name="tunnelListExt"></param>
    private GameObject CreatTunnel1(TunnelListExt tunnelListExt, int TunnelCount)
    {
        // Lays one section's progress onto the 14-circle row and positions its prefab's Current
        // marker. Circle size is length divided by TunnelCount.
        GameObject tunnelItem = null;
        GameObject completed = ModelObj.transform.Find("completed").gameObject;
        GameObject Not_completed = ModelObj.transform.Find("Not_completed").gameObject;
        // 1 builds an Exit item and fills from circle 13 downward; 2 builds an Entrance item and
        // fills from circle 0 upward.
        if (tunnelListExt.workDirection == 1)
        {
            tunnelItem = UnityEngine.Object.Instantiate<GameObject>(Exit, GameObject.Find("SDRoot").transform);
            // Example: length 1400 and TunnelCount 14 give circles of 100. sd_length_f of 320
            // gives 3.2, rounded to 3 circles.
            float circleLength = length / TunnelCount;//每个圆圈表示的长度
            float FinalLengh = (float)tunnelListExt.data.modledata.uploadNameList[0].sd_length_f;//实际进尺
            int CurLenghCount = Mathf.RoundToInt(FinalLengh / circleLength);
            GameObject CurrentLenth = null;
            if (tunnelItem != null)
            {
                CurrentLenth = tunnelItem.transform.Find("Current").gameObject;
            }
            else
            {
                Debug.LogError("GameObjectError");
                return null;
            }
            //实际进尺
            if (FinalLengh >= 0)
            {
                for (int j = 0; j < completed.transform.childCount; j++)
                {
                    if (j < CurLenghCount)
                    {
                        // Exit side, continuing the example: circles 13, 12 and 11 show completed,
                        // and the marker lands on circle 10.
                        completed.transform.GetChild(13 - j).gameObject.SetActive(true);
                        Not_completed.transform.GetChild(13 - j).gameObject.SetActive(false);
                    }
                    else if (j == CurLenghCount)
                    {
                        // When the count reaches 14 every circle is completed, and there is no
                        // circle left for the marker.
                        if (j >= 14)
                        {
                            continue;
                        }
                        // The marker takes the circle's place, so both versions of that circle are
                        // hidden.
                        CurrentLenth.transform.position = completed.transform.GetChild(13 - j).position;
                        completed.transform.GetChild(13 - j).gameObject.SetActive(false);
                        Not_completed.transform.GetChild(13 - j).gameObject.SetActive(false);
                        // The camera pans to the marker only for the stored CID. With several such
                        // sections, the last one built wins.
                        if (tunnelListExt.data.modledata.uploadNameList[0].cid == PlayerPrefs.GetInt("CID"))
                        {
                            //相机焦距动画
                            Camera.main.GetComponent<TBOrbit>().IdealPanOffset = completed.transform.GetChild(13 - j).position;
                        }
                    }
                }

            }

        }
        else if (tunnelListExt.workDirection == 2)
        {
            tunnelItem = UnityEngine.Object.Instantiate<GameObject>(Entrance, GameObject.Find("SDRoot").transform);
            float circleLength = length / TunnelCount;//每个圆圈表示的长度
            float FinalLengh = (float)tunnelListExt.data.modledata.uploadNameList[0].sd_length_f;//实际进尺
            int CurLenghCount = Mathf.RoundToInt(FinalLengh / circleLength);
            GameObject CurrentLenth = null;
            if (tunnelItem != null)
            {
                CurrentLenth = tunnelItem.transform.Find("Current").gameObject;
            }
            else
            {
                Debug.LogError("GameObjectError");
                return null;
            }
            //实际进尺
            if (FinalLengh >= 0)
            {
                for (int j = 0; j < completed.transform.childCount; j++)
                {
                    if (j < CurLenghCount)
                    {
                        // Entrance side, with the same 3 circles: 0, 1 and 2 show completed, and
                        // the marker lands on circle 3.
                        completed.transform.GetChild(j).gameObject.SetActive(true);
                        Not_completed.transform.GetChild(j).gameObject.SetActive(false);
                    }
                    else if (j == CurLenghCount)
                    {
                        if (j >= 14)
                        {
                            continue;
                        }
                        CurrentLenth.transform.position = completed.transform.GetChild(j).position;
                        completed.transform.GetChild(j).gameObject.SetActive(false);
                        Not_completed.transform.GetChild(j).gameObject.SetActive(false);
                        if (tunnelListExt.data.modledata.uploadNameList[0].cid == PlayerPrefs.GetInt("CID"))
                        {
                            //相机焦距动画
                            Camera.main.GetComponent<TBOrbit>().IdealPanOffset = completed.transform.GetChild(j).position;
                        }
                    }
                }

            }
        }
        else
        {
            // Any other direction builds nothing and returns null, which the caller still adds to
            // tunnelItemList.
            Debug.LogError("Direction ERROR!");
            return null;
        }

        // Direction 0 labels the line "YK"; any other value labels it "ZK".
        string def = tunnelListExt.data.modledata.direction == 0 ? "YK" : "ZK";//判断左右线
        //左右方向修改数据
        setUIText(tunnelItem, "EC", 0, def, tunnelListExt);
        setUIText(tunnelItem, "YG", 0, def, tunnelListExt);
        setUIText(tunnelItem, "SD", 0, def, tunnelListExt);
        setUIText(tunnelItem, "XD", 0, def, tunnelListExt);

        return tunnelItem;
    }
    /// <summary>
    /// 导洞2
    /// </summary>
    /// <param name="tunnelListExt"></param>
    private GameObject CreatTunnel2(TunnelListExt tunnelListExt, int ShaftLocationCount)
    {
        // The parameter is the circle index where the shaft splits the row; DataShow passes 13
        // minus its shaft count. Circle size here is always length / 14.
        GameObject tunnelItem = null;
        GameObject completed = ModelObj.transform.Find("completed").gameObject;
        GameObject Not_completed = ModelObj.transform.Find("Not_completed").gameObject;
        if (tunnelListExt.workDirection == 1)
        {
            tunnelItem = UnityEngine.Object.Instantiate<GameObject>(Exit, GameObject.Find("SDRoot").transform);
            float circleLength = length / 14;//每个圆圈表示的长度
            float FinalLengh = (float)tunnelListExt.data.modledata.uploadNameList[0].sd_length_f;//实际进尺
            int CurLenghCount = Mathf.RoundToInt(FinalLengh / circleLength);
            GameObject CurrentLenth = null;
            if (tunnelItem != null)
            {
                CurrentLenth = tunnelItem.transform.Find("Current").gameObject;
            }
            else
            {
                Debug.LogError("GameObjectError");
                return null;
            }
            //实际进尺
            if (FinalLengh >= 0)
            {
                // Exit side fills from the split index down toward 0. Example: split 8 and count 2
                // mark 8 and 7 completed and put the marker on 6.
                for (int j = ShaftLocationCount; j >= 0; j--)
                {
                    if (j > ShaftLocationCount - CurLenghCount)
                    {
                        completed.transform.GetChild(j).gameObject.SetActive(true);
                        Not_completed.transform.GetChild(j).gameObject.SetActive(false);
                    }
                    else if (j == ShaftLocationCount - CurLenghCount)
                    {
                        // If the count reaches past circle 0, the marker index goes negative and
                        // no marker is placed.
                        CurrentLenth.transform.position = completed.transform.GetChild(j).position;
                        completed.transform.GetChild(j).gameObject.SetActive(false);
                        Not_completed.transform.GetChild(j).gameObject.SetActive(false);
                        if (tunnelListExt.data.modledata.uploadNameList[0].cid == PlayerPrefs.GetInt("CID"))
                        {
                            //相机焦距动画
                            Camera.main.GetComponent<TBOrbit>().IdealPanOffset = completed.transform.GetChild(j).position;
                        }
                    }
                }

            }

        }
        else if (tunnelListExt.workDirection == 2)
        {
            tunnelItem = UnityEngine.Object.Instantiate<GameObject>(Entrance, GameObject.Find("SDRoot").transform);
            float circleLength = length / 14;//每个圆圈表示的长度
            float FinalLengh = (float)tunnelListExt.data.modledata.uploadNameList[0].sd_length_f;//实际进尺
            int CurLenghCount = Mathf.RoundToInt(FinalLengh / circleLength);
            GameObject CurrentLenth = null;
            if (tunnelItem != null)
            {
                CurrentLenth = tunnelItem.transform.Find("Current").gameObject;
            }
            else
            {
                Debug.LogError("GameObjectError");
                return null;
            }
            //实际进尺
            if (FinalLengh >= 0)
            {
                // Entrance side fills upward from the circle after the split. Example: split 8 and
                // count 2 mark 9 and 10 completed and put the marker on 11.
                for (int j = ShaftLocationCount + 1; j < completed.transform.childCount; j++)
                {
                    Debug.Log(CurLenghCount + ShaftLocationCount + 1);
                    if (j < CurLenghCount + ShaftLocationCount + 1)
                    {
                        completed.transform.GetChild(j).gameObject.SetActive(true);
                        Not_completed.transform.GetChild(j).gameObject.SetActive(false);
                    }
                    else if (j == CurLenghCount + ShaftLocationCount + 1)
                    {
                        // If the marker index is at or beyond the row's child count, the loop ends
                        // first and no marker is placed.
                        CurrentLenth.transform.position = completed.transform.GetChild(j).position;
                        completed.transform.GetChild(j).gameObject.SetActive(false);
                        Not_completed.transform.GetChild(j).gameObject.SetActive(false);
                        if (tunnelListExt.data.modledata.uploadNameList[0].cid == PlayerPrefs.GetInt("CID"))
                        {
                            //相机焦距动画
                            Camera.main.GetComponent<TBOrbit>().IdealPanOffset = completed.transform.GetChild(j).position;
                        }
                    }
                }

            }
        }
        else
        {
            Debug.LogError("Direction ERROR!");
            return null;
        }

        string def = tunnelListExt.data.modledata.direction == 0 ? "YK" : "ZK";//判断左右线
        //左右方向修改数据
        setUIText(tunnelItem, "EC", 0, def, tunnelListExt);
        setUIText(tunnelItem, "YG", 0, def, tunnelListExt);
        setUIText(tunnelItem, "SD", 0, def, tunnelListExt);
        setUIText(tunnelItem, "XD", 0, def, tunnelListExt);

        return tunnelItem;
    }
    //返回按钮
    public void BackAction()
    {
        // Used as the "no data" dialog callback; it collects garbage and then loads the BIM scene.
        GC.Collect();
        SceneManager.LoadScene("BIM");
    }
    //隐藏显示列表，右侧list和iffo界面信息（prefab）
    public void Hidden_Display_click()
    {
        // If both panels are active the list is hidden. If neither is active, nothing changes.
        if (ListPerfab.activeSelf)
        {
            ListPerfab.SetActive(false);
            InformationPrefab.SetActive(true);
        }
        else if (InformationPrefab.activeSelf)
        {
            ListPerfab.SetActive(true);
            InformationPrefab.SetActive(false);
        }
    }
    //单独的列表，进度单
    public void ProList(GameObject obj, bool isOn)
    {
        // The given object must have Scroll View, DownIcon and UpIcon children. The icons always
        // show opposite states.
        obj.transform.Find("Scroll View").gameObject.SetActive(isOn);
        obj.transform.Find("DownIcon").gameObject.SetActive(!isOn);
        obj.transform.Find("UpIcon").gameObject.SetActive(isOn);
    }
}
