/*
 * Drives the total-progress screen of a road project. Start takes its text, button and panel
 * references from fixed paths under TotalCanvas and hides InformationShow. Refresh then fills
 * length, pile range, names and dates from a RoadProgData, rebinds the buttons and fills the
 * excavation and fill circles through RefreshPanel, so it relies on those references.
 * GetProjectList downloads the project list into rows under ContentText; clicking a row stores its
 * id as CID, requests that project's data and passes the parsed RoadProgData to LoadModel on the
 * RoadProgController object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ElneBex.Runtime;

/// <summary>
/// 总进度界面
/// </summary>
public class UI_RoadProg : MonoBehaviour
{
    public delegate void LoadModel(RoadProgData data);
    public GameObject ListUIPerfab;
    public Text Text_TotalLength;
    public Text Text_Pile;

    public Text Text_CurrentName;
    public Text Text_SelectName;
    public Button Button_Headings;
    public Button Button_Close;
    public Button Button_List;
    public Button Button_Back;
    public Transform InformationShow;
    public Transform ContentText;

    public Transform ShowPanel;

    public Text Text_StartDate;
    public Text Text_EndDate;


    private RoadProgData m_Data;


    /// <summary>
    /// References found here overwrite any that were assigned in the inspector.
    /// </summary>
    void Start()
    {
        var canvas = GameObject.Find("Canvas").transform;
        var totalCanvas = GameObject.Find("TotalCanvas").transform;

        if (canvas != null)
        {
        }

        if (totalCanvas != null)
        {
            Text_CurrentName = totalCanvas.Find("headings/HiddenOrDisplay/current_name").GetComponent<Text>();
            Text_TotalLength = totalCanvas.Find("UI_RoadProg/Text_TotalLength").GetComponent<Text>();
            Text_Pile = totalCanvas.Find("UI_RoadProg/Text_PIle").GetComponent<Text>();

            Text_SelectName = totalCanvas.Find("InformationShow/All/menu/Name").GetComponent<Text>();
            Button_Headings = totalCanvas.Find("headings").GetComponent<Button>();
            Button_Close = totalCanvas.Find("InformationShow/All/Image/closeUI").GetComponent<Button>();
            Button_List = totalCanvas.Find("InformationShow/All/menu").GetComponent<Button>();
            Button_Back = totalCanvas.Find("BackBtn").GetComponent<Button>();
            InformationShow = totalCanvas.Find("InformationShow");
            // Hidden at start so the heading view shows first; Hidden_Display_click later swaps
            // between the two.
            InformationShow.gameObject.SetActive(false);
            ContentText = totalCanvas.Find("InformationShow/All/menu/ImageBG/Scroll View/Viewport/ContentText").transform;

            ShowPanel = totalCanvas.Find("InformationShow/All/Panel").transform;

            Text_StartDate = totalCanvas.Find("InformationShow/All/rili/Text_StartDate").GetComponent<Text>();
            Text_EndDate = totalCanvas.Find("InformationShow/All/rili/Text_EndDate").GetComponent<Text>();

        }
    }

    /// <summary>
    /// 刷新
    /// </summary>
    /// <param name="data"></param>
    public void Refresh(RoadProgData data, string startDate, string endDate)
    {
        if (data == null)
        {
            Debug.LogError("RoadProgData is null");
            return;
        }

        if (Text_TotalLength == null)
        {
            Debug.LogError("Text_TotalLength is null");
            return;
        }

        if (Text_Pile == null)
        {
            Debug.LogError("Text_Pile is null");
            return;
        }


        // Absolute difference, so the length is positive whichever pile is larger; e.g. startPile
        // 3500 and endPile 1200 give 2300, shown as 2300米.
        var totalLength = Mathf.Abs(data.ext.endPile - data.ext.startPile);
        Text_TotalLength.text = totalLength + "米";
        Text_Pile.text = GlobalUtility.Number2PileStr("K", data.ext.startPile) + " — " + GlobalUtility.Number2PileStr("K", data.ext.endPile);

        Text_CurrentName.text = GlobalUtility.NameEnter(data.ext.name);
        Text_SelectName.text = data.ext.name;

        // Without clearing, each Refresh would add another copy of every handler, and one click
        // would toggle the panel several times, with pairs cancelling out.
        Button_Close.onClick.RemoveAllListeners();
        Button_Headings.onClick.RemoveAllListeners();
        Button_List.onClick.RemoveAllListeners();
        Button_Back.onClick.RemoveAllListeners();

        // Close and heading share one handler, so either button swaps between the heading bar and
        // the information panel.
        Button_Close.onClick.AddListener(delegate { Hidden_Display_click(Button_Headings.gameObject, InformationShow.gameObject); });
        Button_Headings.onClick.AddListener(delegate { Hidden_Display_click(Button_Headings.gameObject, InformationShow.gameObject); });
        Button_List.onClick.AddListener(delegate { ProList(Button_List.transform.Find("ImageBG").gameObject); });

        Button_Back.onClick.AddListener(BackAction);

        RefreshPanel(data, ShowPanel);

        Text_StartDate.text = startDate;
        Text_EndDate.text = endDate;
    }

    /// <summary>
    /// Child 0 of the panel shows excavation and child 1 shows fill. Each gets a circle filled to
    /// current divided by total, the same ratio as a percentage rounded to two decimals, and the
    /// plan and actual values as text.
    /// </summary>
    private void RefreshPanel(RoadProgData data, Transform panel)
    {
        panel.GetChild(0).Find("circle/circleProcessBar").GetComponent<Image>().fillAmount =
         data.ext.currentExcavation / data.ext.totalExcavation;
        panel.GetChild(0).Find("circle/circleProcessBar/Text").GetComponent<Text>().text =
            System.Math.Round(data.ext.currentExcavation / data.ext.totalExcavation * 100, 2) + "%";

        panel.GetChild(0).Find("plan").GetComponent<Text>().text = data.ext.totalExcavation.ToString();
        panel.GetChild(0).Find("actual").GetComponent<Text>().text = data.ext.currentExcavation.ToString();


        panel.GetChild(1).Find("circle/circleProcessBar").GetComponent<Image>().fillAmount =
           data.ext.currentFill / data.ext.totalFill;
        panel.GetChild(1).Find("circle/circleProcessBar/Text").GetComponent<Text>().text =
            System.Math.Round(data.ext.currentFill / data.ext.totalFill * 100, 2) + "%";

        panel.GetChild(1).Find("plan").GetComponent<Text>().text = data.ext.totalFill.ToString();
        panel.GetChild(1).Find("actual").GetComponent<Text>().text = data.ext.currentFill.ToString();

    }

    /// <summary>
    /// Swaps which of the two objects is active. With both active the list is hidden; with neither
    /// active nothing changes.
    /// </summary>
    void Hidden_Display_click(GameObject ListPerfab, GameObject InformationPrefab)
    {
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

    /// <summary>
    /// Toggles a dropdown: the Scroll View and the up icon are shown together, and the down icon
    /// only while the list is closed.
    /// </summary>
    private void ProList(GameObject obj)
    {
        if (!obj.transform.Find("Scroll View").gameObject.activeSelf)
        {
            obj.transform.Find("Scroll View").gameObject.SetActive(true);
            obj.transform.Find("DownIcon").gameObject.SetActive(false);
            obj.transform.Find("UpIcon").gameObject.SetActive(true);
        }
        else
        {

            obj.transform.Find("Scroll View").gameObject.SetActive(false);
            obj.transform.Find("DownIcon").gameObject.SetActive(true);
            obj.transform.Find("UpIcon").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Loads the scene named BIM, replacing the current one.
    /// </summary>
    private void BackAction()
    {
        SceneManager.LoadScene("BIM");
    }
    /// <summary>
    /// A null data skips the download; the url is checked inside the coroutine.
    /// </summary>
    public void GetProjectList(string url, RoadProgData data)
    {
        if (data != null)

        {
            StartCoroutine(GetProjectListCor(url, data));
        }
    }

    IEnumerator GetProjectListCor(string url, RoadProgData data)
    {

        // An empty url or a download error is logged and ends the coroutine with no rows created.
        if (string.IsNullOrEmpty(url))
        {
            Debug.LogError("GetRoadData url is null!");
            yield break;
        }

        WWW request = new WWW(url);
        // Yielding the WWW suspends the coroutine until the download finishes or fails.
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError(request.error);
            yield break;
        }


        var listData = JsonUtility.FromJson<ConsIdListMd>(request.text);
        // Rows come from ext.list.lj. Existing children of ContentText are not removed, so each
        // successful call adds a full set of rows.
        if (listData.state == true)
        {
            foreach (var item in listData.ext.list.lj)
            {

                GameObject go = Instantiate(ListUIPerfab, ContentText);
                go.transform.Find("Name").GetComponent<Text>().text = item.name;
                go.transform.Find("Cid").GetComponent<Text>().text = item.id.ToString();


                // item is a foreach variable, so each lambda captures its own row's item and the
                // click uses that row's id.
                go.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The row sits inside the open Scroll View when clicked, so this toggle closes
                    // the list.
                    ProList(Button_List.transform.Find("ImageBG").gameObject);
                    // The row's id becomes the stored CID, so the date picker asks for this project
                    // too; its data is requested for the shown period.
                    PlayerPrefs.SetInt("CID", item.id);
                    RequestMd requestMd = new RequestMd() { uid = PlayerPrefs.GetInt("UID"), cid = item.id, begintime = Text_StartDate.text, endtime = Text_EndDate.text };
                    // The response is parsed into RoadProgData and handed to LoadModel on the
                    // RoadProgController found by object name when the response arrives. Failures
                    // go to requestMd.RequestFailded.
                    XHttpManager.Instance.Get(RoadProgController.RoadDataUrl, requestMd, dataStr =>
                        GameObject.Find("RoadProgController").GetComponent<RoadProgController>().LoadModel(JsonUtility.FromJson<RoadProgData>(dataStr)), requestMd.RequestFailded);//添加模型

                });

            }
        }
    }
}
