/*
 * Drives an info popup on the Canvas that shows an item's name, pile, length and rock level and
 * offers a button to open that item's BIM scene. Start caches the popup parts, reads PID and UID
 * from PlayerPrefs and requests a construction id list whose JSON reply fills consIds later. Show
 * fills and colours the popup and locks it until Hide runs, either from a tap outside the UI or
 * from the BIM button.
 */
using System.Collections.Generic;
using ElneBex.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PanelInfoManager : SingletonScript<PanelInfoManager>
{
    public static Transform panelInfo;    

    [HideInInspector]
    public int pid = 0;
    [HideInInspector]
    public int uid = 0;

    Button btnBIM;
    Text textName, textPile, textLength, textRockLev, textRockLevT;

    int count = 0;
    public Color[] colors = new Color[6];
    PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
    List<RaycastResult> results = new List<RaycastResult>();
    bool canShow = true;
    string urlGetConsIdList = "https://pm.example/ChildProjectType?pid={0}&uid={1}";
    ConsIdListMd consIds = new ConsIdListMd();

    void Start()
    {
        Init();
        pid = PlayerPrefs.GetInt("PID");
        uid = PlayerPrefs.GetInt("UID");
        XHttpManager.Instance.Get(string.Format(urlGetConsIdList, pid, uid), null, data => consIds = JsonUtility.FromJson<ConsIdListMd>(data));
    }

    /// <summary>
    /// Hide moves the panel off screen instead of deactivating it, so this check stays true. Each
    /// frame with a touch that hits no UI raises count, and the fourth such frame without an
    /// intervening UI hit hides the panel.
    /// </summary>
    void Update()
    {
        if (panelInfo.gameObject.activeSelf == true)
        {
            if (Input.touchCount > 0)
            {
                eventDataCurrentPosition.position = Input.GetTouch(0).position;
                EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
                if (results.Count == 0)
                {
                    if (count < 3)
                    {
                        count++;
                    }
                    else
                    {
                        Hide();
                    }
                }
                else
                {
                    count = 0;
                }
            }
        }
    }

    void Init()
    {
        panelInfo = GameObject.Find("Canvas").transform.Find("PanelInfo");
        btnBIM = panelInfo.Find("BG/BtnBIM").GetComponent<Button>();
        textName = panelInfo.Find("BG/TextName").GetComponent<Text>();
        textPile = panelInfo.Find("BG/TextPileT/TextPile").GetComponent<Text>();
        textLength = panelInfo.Find("BG/TextLengthT/TextLength").GetComponent<Text>();

        textRockLev = panelInfo.Find("BG/TextRockT/TextRock").GetComponent<Text>();
        textRockLevT = panelInfo.Find("BG/TextRockT").GetComponent<Text>();
    }

    public void Show(int type, InfoMd data)
    {
        // While canShow is false a further Show is ignored, so the first item's data stays until
        // Hide.
        if (canShow == false) return;
        panelInfo.position = Input.mousePosition;//数据设置到哪

        SetInfoStyle(type);

        textName.text = data.Name;
        textPile.text = data.Pile;
        textLength.text = data.Length;

        // Above zero, the label shows the rock level caption with the value beside it; otherwise
        // the value field is hidden and RockLev goes into the label at the right-hand position.
        if (type > 0)
        {
            textRockLevT.rectTransform.anchoredPosition3D = new Vector3(-143, -61.5f, 0);
            textRockLev.gameObject.SetActive(true);
            textRockLevT.text = "围岩等级：";
            textRockLev.text = data.RockLev;
        }
        else
        {
            textRockLevT.rectTransform.anchoredPosition3D = new Vector3(118, -61.5f, 0);
            textRockLev.gameObject.SetActive(false);
            textRockLevT.text = data.RockLev;
        }

        // Old listeners are removed so the button opens only the item currently shown.
        btnBIM.onClick.RemoveAllListeners();
        btnBIM.onClick.AddListener(() => { BIMBtnAction(data.Name, type); });
        
        canShow = false;
    }

    public void Hide()
    {
        panelInfo.position = new Vector3(-500, 0, 0);
        count = 0;
        canShow = true;
    }

    /// <summary>
    /// Each type uses two colour entries, background then button; type 1 reads colors[2] and
    /// colors[3], so six entries cover types 0 to 2.
    /// </summary>
    void SetInfoStyle(int type)
    {
        panelInfo.Find("BG").GetComponent<Image>().color = colors[type * 2];
        btnBIM.GetComponent<Image>().color = colors[type * 2 + 1];
    }

    void BIMBtnAction(string name, int type)
    {
        // consIds is filled asynchronously by the request from Start, so clicks before the reply
        // arrives are ignored.
        if (consIds.ext == null || consIds.ext.list == null)
        {
            print("数据还在获取中... 请稍等再试");
            return;
        }

        PlayerPrefs.SetString("NAME",name);

        // All three lists are searched; when the name appears in several, the later list's id ends
        // up in CID, and when it appears in none, CID keeps its previous value.
        if (consIds.ext.list.lj != null)
        {
            foreach (ConsIdListItem item in consIds.ext.list.lj)
            {
                if (item.name == name) { PlayerPrefs.SetInt("CID", item.id); break; }
            }
        }
        if (consIds.ext.list.ql != null)
        {
            foreach (ConsIdListItem item in consIds.ext.list.ql)
            {
                if (item.name == name)
                {
                    PlayerPrefs.SetInt("CID", item.id);
                    print(PlayerPrefs.GetInt("CID"));
                    break;
                }
            }
        }
        if (consIds.ext.list.sd != null)
        {
            foreach (ConsIdListItem item in consIds.ext.list.sd)
            {
                if (item.name == name) { PlayerPrefs.SetInt("CID", item.id); break; };
            }
        }
        Hide();
        PlayerPrefs.SetString("LastScene", SceneManager.GetActiveScene().name);
        // Type 1 loads the tunnel scene and type 0 the bridge scene; other types only store the
        // name and hide the panel.
        if (type == 1)
        {
            SceneManager.LoadSceneAsync("BIMTunnel1");
        }
        else if (type == 0)
        {
            SceneManager.LoadSceneAsync("BIMqiao");          
        }
    }
}
