/*
 * Runs the bridge model screen. Awake finds the buttons and panels by path. Start wires the button
 * handlers and, when CID and UID are saved, requests progress from yesterday to today. Start also
 * requests the bridge list and switches to the phone layout. GETDATA refills the static
 * BridgeName, BridgeID and NUM that BridgeChooseClick builds its list from, and shows the saved
 * bridge's name. DATASHOW fills fact, percent and plan, writes the length and pile range on both
 * the web and phone panels, and loads the model data file; when there is no data it shows a dialog
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElneBex.Runtime;
using System;
using SpringGUI;

public class BridgeData : IDataCache
{
    /// <summary>
    /// Parallel to BridgeID: GETDATA adds both lists together, so the same index refers to the same
    /// bridge in each.
    /// </summary>
    public static List<string> BridgeName = new List<string>();//工程名称
    public static List<int> BridgeID = new List<int>();//工程的ID

    public Text currentTunnelName, currentTunnelName1;

    public static string uid = string.Empty;
    public static string pid = string.Empty;
    /// <summary>
    /// Reset with the lists on each bridge list reply, then set to the length of a non-empty list.
    /// </summary>
    public static int NUM = 0;//用于判断工程数量是否为0
    /// <summary>
    /// Set by GETDATA to yesterday and today, in yyyy-MM-dd, when a non-empty list arrives.
    /// </summary>
    public static string StartDay;
    public static string EndDay;

    private Button backBtn;         //模型界面返回按钮
    private Button displayBtn;      //显示隐藏功能区按钮
    private Button closeUIBtn;      //关闭地表覆盖UI按钮
    private Button menuBtn;         //工程名称列表按钮
    private Toggle terrainToggle;   //地表显示按钮
    /// <summary>
    /// Internal so BridgeChooseClick can still reach this panel's labels after it has been hidden.
    /// </summary>
    internal GameObject webPanel;          //总画布
    private GameObject phonePanel;
    private GameObject terrinRend;
    private GameObject terrinPlane;          //地表面片

    private const string urlGetConsInfo = "https://pm.project.example/ProgressCompare_pc_v1";  //施工进度接口的地址
    private const string urlGetConsIdList = "https://pm.project.example/ChildProjectType";

    private void Awake()
    {
        backBtn = transform.Find("BackBtn").GetComponent<Button>();
        displayBtn = transform.Find("headings").GetComponent<Button>();
        closeUIBtn = transform.Find("InformationShow/All/Image/closeUI").GetComponent<Button>();
        menuBtn = transform.Find("InformationShow/All/menu").GetComponent<Button>();
        terrainToggle = transform.Find("Toggle").GetComponent<Toggle>();
        // Must be found here: Start deactivates the canvas, and GameObject.Find only returns
        // active objects.
        webPanel =GameObject.Find("Canvas").gameObject;
        phonePanel = transform.Find("PhonePanel").gameObject;
    }

    void Start()
    {
        // The progress request is sent only when both IDs are stored; the bridge-list request
        // below goes out either way, and PlayerPrefs.GetInt returns 0 for a missing key.
        if (PlayerPrefs.HasKey("CID") && PlayerPrefs.HasKey("UID"))
        {
            string beginTime = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            string endTime = DateTime.Now.Date.ToString("yyyy-MM-dd");
            RequestMd modelData = new RequestMd{ uid = PlayerPrefs.GetInt("UID"), 
                                                cid = PlayerPrefs.GetInt("CID"),
                                                begintime=beginTime,
                                                endtime=endTime,
                                                type=2
            };
            XHttpManager.Instance.Get(urlGetConsInfo, modelData,DATASHOW,modelData.RequestFailded);//施工进度接口
        }
        backBtn.onClick.AddListener(BackAction);
        displayBtn.onClick.AddListener(Hidden_Display_click);
        closeUIBtn.onClick.AddListener(Hidden_Display_click);
        menuBtn.onClick.AddListener(delegate ()
        {
            // The menu button toggles the project list: it hides the list if its Scroll View is
            // showing and shows it otherwise.
            if (ImageBG.transform.Find("Scroll View").gameObject.activeSelf)
            {
                ProList(ImageBG, false);
            }
            else
            {
                ProList(ImageBG, true);
            }
        });
        terrainToggle.onValueChanged.AddListener(ToggleTerrin);

        RequestMd dataMd = new RequestMd { uid = PlayerPrefs.GetInt("UID"), pid = PlayerPrefs.GetInt("PID") };
        XHttpManager.Instance.Get(urlGetConsIdList, dataMd, GETDATA, dataMd.RequestFailded);

        // Starts in the phone layout: the back button, the display button and the web canvas are
        // hidden, and the phone panel is shown.
        backBtn.gameObject.SetActive(false);
        displayBtn.gameObject.SetActive(false);
        phonePanel.SetActive(true);
        webPanel.SetActive(false);
    }

    private void GETDATA(string dataStr)
    {
        // Reset before parsing, so a failed reply or an empty list leaves NUM at 0 and both lists
        // empty, and BridgeChooseClick then creates no entries.
        BridgeName.Clear();
        BridgeID.Clear();
        NUM = 0;
        ConsIdListMd dataMd = JsonUtility.FromJson<ConsIdListMd>(dataStr);
        if (dataMd.state)
        {

            if (dataMd.ext.list.ql.Length > 0)
            {
                NUM = dataMd.ext.list.ql.Length;
                for (int i = 0; i < dataMd.ext.list.ql.Length; i++)
                {
                    BridgeID.Add(dataMd.ext.list.ql[i].id);
                    BridgeName.Add(dataMd.ext.list.ql[i].name);
                }

                // Looks for the first bridge whose ID equals the stored CID; if none matches, both
                // name labels keep their previous text.
                for (int i = 0; i < dataMd.ext.list.ql.Length; i++)
                {
                    if (BridgeID[i] == PlayerPrefs.GetInt("CID"))
                    {
                        var name = BridgeName[i];
                        var bridgeShowName = string.Empty;
                        var isNeedChange = false;
                        // Same line splitting as BridgeChooseClick's click handler: every
                        // character goes on its own line except within parentheses, so "AB(cd)E"
                        // becomes A, B, (cd) and E.
                        for (int j = 0; j < name.Length; j++)
                        {
                            if (j == 0 || isNeedChange)
                            {
                                bridgeShowName += name[j];
                            }
                            else
                            {
                                bridgeShowName += "\n" + name[j];
                            }

                            if (name[j] == '(')
                            {
                                isNeedChange = true;
                            }
                            else if (name[j] == ')')
                            {
                                isNeedChange = false;
                            }
                        }

                        // The split name goes on currentTunnelName and the unsplit name on
                        // currentTunnelName1.
                        currentTunnelName.text = bridgeShowName;
                        currentTunnelName1.text = name;
                        break;
                    }
                }

                    StartDay = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                    string stime1 = Convert_date_format(StartDay);
                    EndDay = DateTime.Now.Date.ToString("yyyy-MM-dd");
                    string stime2 = Convert_date_format(EndDay);
            }
        }
    }

    private void DATASHOW(string dataStr)
    {
        // Cleared before parsing, so no values from a previous reply remain.
        fact.Clear();
        percent.Clear();
        plan.Clear();
        BridDataMd dataMd = JsonUtility.FromJson<BridDataMd>(dataStr);
        // A failed reply, or one with no ext entries, falls to the else branch and shows the
        // no-data dialog.
        if (dataMd.state && dataMd.ext.Length!=0)
        {
            for (int i = 0; i < dataMd.ext.Length; i++)
            {
                for (int j = 0; j < dataMd.ext[i].data.progressdata.Length; j++)
                {
                    fact.Add(dataMd.ext[i].data.progressdata[j].fact);
                    percent.Add(dataMd.ext[i].data.progressdata[j].percent);
                    plan.Add(dataMd.ext[i].data.progressdata[j].plan);
                }

                
                // Labels are rewritten for each ext entry, so the last entry's length and pile
                // range remain; modledata.direction 0 selects YK and any other value ZK, on both
                // panels.
                if (dataMd.ext[i].data.modledata.direction == 0)
                {
                    webPanel.transform.Find("totalLenght").GetComponent<Text>().text = "总长度:" + dataMd.ext[i].data.modledata.length + "米";
                    webPanel.transform.Find("Text").GetComponent<Text>().text = "起止桩号:YK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_l.ToString()) + "-YK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_r.ToString());

                    phonePanel.transform.Find("Name").GetComponent<Text>().text = dataMd.ext[i].data.modledata.name;
                    phonePanel.transform.Find("Length").GetComponent<Text>().text = "总长度:" + dataMd.ext[i].data.modledata.length + "米";
                    phonePanel.transform.Find("Pile").GetComponent<Text>().text = "YK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_l.ToString()) + "-YK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_r.ToString());
                }
                else
                {
                    webPanel.transform.Find("totalLenght").GetComponent<Text>().text = "总长度:" + dataMd.ext[i].data.modledata.length + "米";
                    webPanel.transform.Find("Text").GetComponent<Text>().text = "起止桩号:ZK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_l.ToString()) + "-ZK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_r.ToString());

                    phonePanel.transform.Find("Name").GetComponent<Text>().text = dataMd.ext[i].data.modledata.name;
                    phonePanel.transform.Find("Length").GetComponent<Text>().text = "总长度:" + dataMd.ext[i].data.modledata.length + "米";
                    phonePanel.transform.Find("Pile").GetComponent<Text>().text = "ZK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_l.ToString()) + "-ZK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_r.ToString());
                }
                SetLeftLabel();
                // For each ext entry, Reget runs and then the data file PID/Brid{CID}.cs is loaded
                // with today's date.
                BridProgController.Reget();

                BridProgController.Instance.SetBridDataFile(string.Format("{0}/Brid{1}.cs",PlayerPrefs.GetInt("PID"), PlayerPrefs.GetInt("CID")), DateTime.Now.ToString("yyyy-MM-dd"), true);
            }
        }
        else
        {
            XResourceManager.Instance.LoadPrefabAsync("Dialog", delegate (GameObject dialog)
            { //显示二次确认对象框
                // The dialog is placed under TotalCanvas with a title and a no-data message, and
                // BackAction is passed as its callback.
                new MessageBox(dialog, dialog.GetComponentInChildren<Button>(), GameObject.Find("TotalCanvas").transform, new string[] { "提示", "暂无数据" }, BackAction, true);
            });
        }
    }

    public void ToggleTerrin(bool isOn) 
    {
        // Looked up on the first call and then cached; GameObject.Find only finds the plane if it
        // is active at that moment.
        if (terrinPlane == null)
        {
            terrinPlane =GameObject.Find("MD/TerrinPlane");
        }
        
        terrinPlane.SetActive(isOn);
        // The On and Off children show opposite states, so only the one matching isOn is visible.
        transform.Find("Toggle/On").gameObject.SetActive(isOn);
        transform.Find("Toggle/Off").gameObject.SetActive(!isOn);
    }
}
