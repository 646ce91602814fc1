/*
 * Builds a scrolling list of tunnels from GetExcavationWay's parallel TunnelName and TunnelID
 * arrays. It clones ScrollViewItem once per entry and stacks the clones downward by the item
 * height. Start selects the first tunnel by default, so both arrays need at least one element.
 * Clicking an entry stores the choice in the static TunnelCid and TunnelName and in PlayerPrefs
 * "CID", updates the labels, calls GetConsInfoReq with the texts of day1 and day2, and swaps
 * DownIcon and UpIcon.
 */
using UnityEngine.UI;
using System;
using UnityEngine;

public class initMessage : IDataCache
{
    public static int TunnelCid = 0;
    public static string TunnelName;
    public Text textName;
    public Text show_text;
    [Header("其他属性")]
    public Text day1;
    public Text day2;
    int Num;
    Vector2 contentSize;
    float itemHeight;
    public GameObject SecSelect;
    public static bool state;


    void Start()
    {
        state = true;
        ModelObj = GameObject.Find("Model").gameObject;
        informationWay = GameObject.Find("TotalCanvas").gameObject;
        TunnelName = GetExcavationWay.TunnelName[0];
        Num = GetExcavationWay.NUM;
        parent = transform.Find("ImageBG/Scroll View/Viewport/ContentText").gameObject;
        TunnelCid = GetExcavationWay.TunnelID[0];
        contentSize = parent.GetComponent<RectTransform>().sizeDelta;
        itemHeight = ScrollViewItem.GetComponent<RectTransform>().rect.height;
        itemLocalPos = ScrollViewItem.transform.localPosition;

        // Stops at the first empty name, so entries after a gap are not listed, even within Num.
        for (int i = 0; i < Num; i++)
        {
            // Copies the loop index so that each click handler reads its own entry.
            int index = i;
            string cid = GetExcavationWay.TunnelID[i].ToString();
            string name = GetExcavationWay.TunnelName[i];
            if (name == string.Empty)
            {
                break;
            }
            GameObject mes = Instantiate(ScrollViewItem);
            mes.transform.Find("Name").GetComponent<Text>().text = name;
            mes.transform.Find("Cid").GetComponent<Text>().text = cid;
            mes.GetComponent<Button>().onClick.AddListener(() =>
            {
                textName.text = GetExcavationWay.TunnelName[index];
                TunnelCid = GetExcavationWay.TunnelID[index];

                print("-----------------" + TunnelCid + "----------------");
                print("name:" + GetExcavationWay.TunnelName[index] + "   cid:" + GetExcavationWay.TunnelID[index]);

                PlayerPrefs.SetInt("CID", TunnelCid);
                initMessage.TunnelName = GetExcavationWay.TunnelName[index];

                string str_day1 = day1.text;
                string str_day2 = day2.text;


                show_text.text = GetExcavationWay.TunnelName[index];
                print(str_day1 + "   " + str_day2);
                GetConsInfoReq(str_day1, str_day2);
                DownIcon.SetActive(true);
                UpIcon.SetActive(false);              
            });

            // Passing false keeps the clone's local values instead of its world position.
            mes.GetComponent<Transform>().SetParent(parent.transform, false);

            // Each item sits one item height below the previous one. For example, with an item
            // height of 40, the third item is 80 below the template's local position.
            mes.transform.localPosition = new Vector3(itemLocalPos.x, itemLocalPos.y - messages.Count * itemHeight, 0);
            messages.Add(mes);
            // The content grows to count times item height once the items no longer fit.
            if (contentSize.y <= messages.Count * itemHeight)
                parent.GetComponent<RectTransform>().sizeDelta = new Vector2(contentSize.x, messages.Count * itemHeight);
        }
    }


}
