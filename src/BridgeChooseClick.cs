/*
 * Builds a clickable list of bridges from the static BridgeData.BridgeName and BridgeData.BridgeID
 * lists. It stacks copies of a template item downward and grows the content rect to fit them.
 * Clicking an entry shows its name split across lines, saves its ID to PlayerPrefs "CID" and
 * requests construction progress for the day1 to day2 range. GetData then refills fact, percent
 * and plan, writes length and pile-range labels on BridgeData's web panel, and has
 * BridProgController load that bridge's data file. RemoveItem deletes an entry and moves the ones
 * below it up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElneBex.Runtime;
using System;

public class BridgeChooseClick : IDataCache
{
    /// <summary>
    /// Static, so other classes can read the current selection; Start loads it from PlayerPrefs
    /// "CID" and each click overwrites it.
    /// </summary>
    public static int BridgeCid;//传递给中心显示的ID
    public Text bridGeName;
    public GameObject item;
    public Text textName;//工程名称
    public Text day1, day2;//日期
    public GameObject obj2;
    public static bool state;
    private int Num;//数量
    private Vector2 contentSize;//父物体大小

    private const string dataUrl = "https://pm.project.example/ProgressCompare_pc_v1";  //施工进度接口的地址
    private List<double> type = new List<double>();//传递给进度对比的工序序号
    private string FUNCTION_RESPONSE_SERVER = "_GetData";

    #region 每个子级的长宽与x坐标
    private float itemHeight;
    #endregion
    void Start()
    {
        state = true;
        // NUM is set when the bridge list response arrives. If Start runs earlier, it uses
        // whatever count was left from before.
        Num = BridgeData.NUM;
        parent = this.gameObject;
        BridgeCid = PlayerPrefs.GetInt("CID");
        contentSize = parent.GetComponent<RectTransform>().sizeDelta;//获取父物体的大小
        itemHeight = item.GetComponent<RectTransform>().rect.height;
        itemLocalPos = item.transform.localPosition;

        // Entries are created in list order and creation stops at the first empty name, so any
        // entries after it are not shown even if their names are not empty.
        for (int i = 0; i < Num; i++)//创建数量等于List中字符串的数量
        {
            // Copies the loop counter so each click handler keeps its own index; a C# for-loop
            // variable is shared, so without the copy every handler would see the final value of
            // i.
            int idx = i;
            string id = BridgeData.BridgeID[i].ToString();
            string bridgeName = BridgeData.BridgeName[i];
            if (bridgeName == string.Empty)
            {
                break;
            }
            GameObject go = Instantiate(item);

            go.transform.Find("Name").GetComponent<Text>().text = bridgeName;
            go.transform.Find("Cid").GetComponent<Text>().text = id;
            go.GetComponent<Button>().onClick.AddListener(delegate ()
            {
                textName.text = BridgeData.BridgeName[idx];

                // Each character goes on its own line except inside parentheses: "AB(cd)E" becomes
                // A, B, (cd) and E on four lines, because '(' is prefixed with a newline before
                // isNeedChange turns on, and ')' is appended before it turns off.
                var name = BridgeData.BridgeName[idx];
                var bridgeShowName = string.Empty;
                var isNeedChange = false;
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



                bridGeName.text = bridgeShowName;
                BridgeCid = BridgeData.BridgeID[idx];//根据ID
                // Saved before the request so that GetData builds the data file path from this
                // bridge's CID.
                PlayerPrefs.SetInt("CID", BridgeCid);
                string stime1 = Convert_date_format(day1.text);
                string stime2 = Convert_date_format(day2.text);

                // The request sends the raw text of day1 and day2 as the date range.
                RequestMd dataModel=new RequestMd{
                    uid = PlayerPrefs.GetInt("UID"),
                       cid=BridgeCid,
                       begintime = day1.text,
                       endtime = day2.text,
                       type = 2
                };
                XHttpManager.Instance.Get(dataUrl, dataModel,GetData,dataModel.RequestFailded);//施工进度接口

                DownIcon.SetActive(true);
                UpIcon.SetActive(false);
            });
            go.GetComponent<Transform>().SetParent(parent.GetComponent<Transform>(), false);
            // Each new item sits one itemHeight below the previous one, using the count before
            // Add; with itemHeight 40, the third item (Count 2) lands at itemLocalPos.y - 80.
            go.transform.localPosition = new Vector3(itemLocalPos.x, itemLocalPos.y - messages.Count * itemHeight, 0);

            messages.Add(go);

            //如果下面的子级多了，有多余子级超出父物体之外的情况下，父物体增加相应的大小
            if (contentSize.y <= messages.Count * itemHeight)
            {
                // Grows only once the stacked items reach the original height; with an original
                // height of 200 and items 40 high, the fifth item keeps it at 200 and the sixth
                // makes it 240.
                parent.GetComponent<RectTransform>().sizeDelta = new Vector2(contentSize.x, messages.Count * itemHeight);
            }
        }
    }

    private void GetData(string dataStr) 
    {
        // Cleared first, so a failed or empty reply leaves no values from the previously chosen
        // bridge.
        fact.Clear();
        percent.Clear();
        plan.Clear();
        BridDataMd dataMd = JsonUtility.FromJson<BridDataMd>(dataStr);
        if (dataMd.state)
        {
            // BridgeData has hidden the web panel, so GameObject.Find no longer reaches its labels.
            Transform webPanel = FindObjectOfType<BridgeData>().webPanel.transform;
            for (int i = 0; i < dataMd.ext.Length; i++)
            {
                if (dataMd.ext[i].data.progressdata.Length > 0)
                {
                    for (int j = 0; j < dataMd.ext[i].data.progressdata.Length; j++)
                    {
                        fact.Add(dataMd.ext[i].data.progressdata[j].fact);
                        percent.Add(dataMd.ext[i].data.progressdata[j].percent);
                        plan.Add(dataMd.ext[i].data.progressdata[j].plan);
                    }
                }
                // With several ext entries, each one overwrites the labels, so the last entry's
                // values remain; workDirection 0 selects the YK prefix and any other value selects
                // ZK.
                if (dataMd.ext[i].workDirection == 0)
                {
                    webPanel.Find("totalLenght").GetComponent<Text>().text = "总长度:" + dataMd.ext[i].data.modledata.length + "米";
                    webPanel.Find("Text").GetComponent<Text>().text = "起止桩号:YK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_l.ToString()) + "-YK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_r.ToString());
                }
                else
                {
                    webPanel.Find("totalLenght").GetComponent<Text>().text = "总长度:" + dataMd.ext[i].data.modledata.length + "米";
                    webPanel.Find("Text").GetComponent<Text>().text = "起止桩号:ZK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_l.ToString()) + "-ZK" + PileConversionString(dataMd.ext[i].data.modledata.zhinfor_r.ToString());
                }

                SetLeftLabel();
                // Runs once per ext entry: marks prefab creation unfinished, stops pending
                // resource loads, then loads the file named PID/Brid{CID}.cs with today's date.
                BridProgController.creatPrefabFinished = false;
                XResourceManager.Instance.StopAllLoading();
                BridProgController.Instance.SetBridDataFile(string.Format("{0}/Brid{1}.cs",PlayerPrefs.GetInt("PID"), PlayerPrefs.GetInt("CID")), DateTime.Now.ToString("yyyy-MM-dd"), true);
            }
        }
        // Hidden whether or not the reply succeeded.
        obj2.SetActive(false);
    }

    //移除子级操作
    public void RemoveItem(GameObject t)
    {
        //从list中移除
        int index = messages.IndexOf(t);
        // The index is taken before removal, so the loop below starts at the item that was just
        // under the removed one.
        messages.Remove(t);
        //摧毁
        Destroy(t);
        //更新移除下面的子级位置
        for (int i = index; i < messages.Count; i++)
        {
            // Moves each later item up one slot to close the gap.
            messages[i].transform.localPosition += new Vector3(0, itemHeight, 0);
        }
        // Fits the content to the remaining items while they still fill the original height;
        // otherwise it restores the original size.
        if (contentSize.y <= messages.Count * itemHeight)
        {
            parent.GetComponent<RectTransform>().sizeDelta = new Vector2(contentSize.x, (messages.Count) * itemHeight);
        }
        else
        {
            parent.GetComponent<RectTransform>().sizeDelta = contentSize;
        }
    }

}
