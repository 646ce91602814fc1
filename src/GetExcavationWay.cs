/*
 * Loads the list of child projects and shows the one whose id matches the stored CID. Start
 * registers the button handlers, may request construction info for the default dates, and sends
 * the list request whose response lands in GETDATA. GETDATA refills the static TunnelID and
 * TunnelName lists index by index, writes the matching name both vertically and on one line, and
 * puts the dates into the two date texts. The static fields are shared by every instance of the
 * class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ElneBex.Runtime;

public class GetExcavationWay : IDataCache
{

    /// <summary>
    /// Set from the stored UID in Start only when both the CID and UID keys exist; being static, it
    /// can be read without an instance.
    /// </summary>
    public static string uid = string.Empty;
    public static string pid = string.Empty;
    /// <summary>
    /// Count of items in the last non-empty list response; a response with no items leaves it
    /// unchanged.
    /// </summary>
    public static int NUM = 0;

    /// <summary>
    /// Parallel to TunnelID: the same index holds the name and id of one child project, in response
    /// order.
    /// </summary>
    public static List<string> TunnelName = new List<string>();
    public static List<int> TunnelID = new List<int>();

    [Header("其他属性")]
    public Text idtext;

    public Text currentTunnelName;

    public Text currentTunnelName1;

    public Text DatetimeText_1;
    public Text DatetimeText_2;

    /// <summary>
    /// 昨天
    /// </summary>
    private readonly string day1 = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
    /// <summary>
    /// 昨天
    /// </summary>
    private readonly string day2 = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");

    private Button backBtn;
    private Button displayBtn;
    private Button closeUIBtn;
    private Button firstSelectBtn;
    private Button secSelectName;

    private GameObject webPanel;
    private GameObject phonePanel;

    private const String FUNCTION_RESPONSE_SERVER = "_GetData";

    /// <summary>
    /// Endpoint of the list request sent in Start; its response is parsed by GETDATA.
    /// </summary>
    const string urlAllChild = "https://pm.example/ChildProjectType";

    /// <summary>
    /// Resolves scene objects and child controls by hierarchy path for Start to use. A path that is
    /// not found makes the following GetComponent or gameObject access throw, so the names must
    /// match the scene.
    /// </summary>
    private void Awake()
    {

        ModelObj = GameObject.Find("Model").gameObject;
        informationWay = GameObject.Find("TotalCanvas").gameObject;

        backBtn = transform.Find("BackBtn").GetComponent<Button>();
        displayBtn = transform.Find("headings").GetComponent<Button>();
        closeUIBtn = transform.Find("InformationShow/UIPrefab/All/Image/closeUI").GetComponent<Button>();
        firstSelectBtn = transform.Find("InformationShow/UIPrefab/All/menu/tunnelName").GetComponent<Button>();
        secSelectName = transform.Find("InformationShow/UIPrefab/All/menu/SecName").GetComponent<Button>();

        webPanel = transform.Find("AoneWayInformation").gameObject;
        phonePanel = transform.Find("PhonePanel").gameObject;
    }

    private void Start()
    {
        // The construction request for the default range in day1 and day2, both yesterday's date,
        // is sent only when both keys are saved.
        if (PlayerPrefs.HasKey("CID") && PlayerPrefs.HasKey("UID"))
        {
            uid = PlayerPrefs.GetInt("UID").ToString();
            GetConsInfoReq(day1, day2);//这里预先传入请求默认参数
        }

        backBtn.onClick.AddListener(BackAction);
        displayBtn.onClick.AddListener(Hidden_Display_click);
        closeUIBtn.onClick.AddListener(Hidden_Display_click);

        // Opening this list closes the second one if it is open, and the second button does the
        // same in reverse, so through these two buttons only one list is open at a time.
        firstSelectBtn.onClick.AddListener(() =>
        {
            if (ImageBG.transform.Find("Scroll View").gameObject.activeSelf)
            {
                ProList(ImageBG, false);
            }
            else
            {
                ProList(ImageBG, true);
                if (SecSelectList.transform.Find("Scroll View").gameObject.activeSelf)
                {
                    ProList(SecSelectList, false);
                }
            }
        });
        secSelectName.onClick.AddListener(() =>
        {
            if (SecSelectList.transform.Find("Scroll View").gameObject.activeSelf)
            {
                ProList(SecSelectList, false);
            }
            else
            {
                ProList(SecSelectList, true);
                if (ImageBG.transform.Find("Scroll View").gameObject.activeSelf)
                {
                    ProList(ImageBG, false);
                }
            }
        });

        // The stored UID is sent, 1 if none was ever saved, and pid falls back to 0 if PID was
        // never saved.
        var request = new RequestMd() { uid = PlayerPrefs.GetInt("UID", 1), pid = PlayerPrefs.GetInt("PID") };
        // Success goes to GETDATA, and failure goes to the request's own RequestFailded handler.
        XHttpManager.Instance.Get(urlAllChild, request, GETDATA, request.RequestFailded);

        backBtn.gameObject.SetActive(false);
        displayBtn.gameObject.SetActive(false);
        phonePanel.SetActive(true);
        webPanel.SetActive(false);
    }

    private void GETDATA(string dataStr)
    {
        // Cleared first so a repeated response replaces the lists instead of appending. If the
        // response is rejected, the lists stay empty.
        TunnelName.Clear();
        TunnelID.Clear();

        ConsIdListMd data = JsonUtility.FromJson<ConsIdListMd>(dataStr);
        Debug.Log(dataStr);

        // Items are read only when the response reports success and carries an ext object;
        // otherwise the texts keep their previous values.
        if (data.state && data.ext != null)
        {
            ConsIdListExt consInfo = data.ext;
            ConsIdList list = consInfo.list;
            ConsIdListItem[] childProjectData = list.sd;

            if (childProjectData.Length > 0 && data.state)
            {
                for (int i = 0; i < childProjectData.Length; i++)
                {
                    // Assigned on every pass, but it always ends as the item count.
                    NUM = childProjectData.Length;
                    TunnelID.Add(childProjectData[i].id);
                    TunnelName.Add(childProjectData[i].name);
                }

                for (int i = 0; i < childProjectData.Length; i++)
                {
                    // Both lists were just filled to the length of childProjectData, so index i is
                    // valid in each. The first id equal to the stored CID wins, and with no match
                    // the name texts are left unchanged.
                    if (TunnelID[i] == PlayerPrefs.GetInt("CID"))
                    {
                        string currentName = TunnelName[i];
                        string verticalName = string.Empty;

                        bool ifKuoHao = false;

                        // Each character goes on its own line so the name reads vertically; text
                        // inside parentheses stays on one line, e.g. "AB(cd)" becomes "A",
                        // "B", "(cd)".
                        for (int j = 0; j < currentName.Length; j++)
                        {
                            if (j == 0 || ifKuoHao)
                                verticalName = string.Concat(verticalName, currentName[j]);
                            else
                                verticalName = string.Concat(verticalName, "\n", currentName[j]);

                            // The flag is set only after appending, so the '(' itself still starts
                            // a new line. A character after ')' starts a new line again.
                            if (currentName[j] == '(')
                            {
                                ifKuoHao = true;
                            }
                            else if (currentName[j] == ')')
                            {
                                ifKuoHao = false;
                            }
                        }

                        // The vertical form goes to currentTunnelName and the unchanged name to
                        // currentTunnelName1.
                        currentTunnelName.text = verticalName;
                        currentTunnelName1.text = currentName;
                        break;
                    }
                }

                print("时间：" + day1 + ":" + day2);

                // Filled whenever the list has items, even when no id matched the stored CID.
                DatetimeText_1.text = day1;
                DatetimeText_2.text = day2;
            }
        }
    }
}
