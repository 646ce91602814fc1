/*
 * In the BIM scene, Init asynchronously loads a scroll list and a full-screen image viewer.
 * SetPannelInfo then fetches project JSON, and SetPannel builds the markers and list entries from
 * it. The fields content, PlaceFullScreen and toolTips are filled in Init and read later by
 * SetPannel's load callbacks. Entries added to the list therefore need the ScrollView load to have
 * finished first. Place markers load their images through ImgLoad, clicking a loaded image opens
 * it full screen, and clicking a list entry moves the camera to that object.
 */
using UnityEngine;
using UnityEngine.UI;
using ElneBex.Runtime;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class UIController : MonoBehaviour {
    /// <summary>
    /// The integer values 0, 1 and 2 must match PannelInfo.type, and each enum name is also the
    /// prefab name that gets loaded.
    /// </summary>
    public enum PerfabType
    {
        BridgePrefab,
        TunnelPrefab,
        RoadPrefab
    }
    GameObject rootPosition;
    GameObject scrollView;
    GameObject content;
    GameObject toolTips;
    GameObject m_Canvas;
    /// <summary>
    /// The {0} placeholder is filled with the place name in SetPannel.
    /// </summary>
    const string ImageUrl = "https://pm.projectsite.example/pmwork/html/pmcenter/webgis/PlaceImage/{0}.png";
    GameObject PlaceFullScreen;
    void Start()
    {
        Init();
        WebCommu.Instance.Init();
        if (WebCommu.Instance.ConfigName != string.Empty)
        {
            WebCommu.Instance.LoadAsset(WebCommu.Instance.ConfigName);
        }
    }

    void Init()
    {
        rootPosition = GameObject.Find("UIPosition/IconPosition");
        toolTips = GameObject.Find("Tooltip");
        m_Canvas = GameObject.Find("Canvas");

        XResourceManager.Instance.LoadPrefabAsync("ScrollView", (ScrollView) =>
        {
            // The load can finish after a scene change, in which case the new object is discarded.
            if (SceneManager.GetActiveScene().name != "BIM")
            {
                Destroy(ScrollView);
                return;
            }
            // If an object used here was destroyed before the callback ran, the exception is
            // swallowed and execution continues.
            try
            {
                ScrollView.transform.SetParent(gameObject.transform);      //加载以后添加对应父节点
                var trans = ScrollView.transform as RectTransform;
                trans.anchoredPosition = Vector3.zero;
                trans.localScale = Vector3.one;
                // Zero offsets stretch the list to fill its parent.
                trans.offsetMin = Vector2.zero;
                trans.offsetMax = Vector2.zero;
            }
            catch (MissingReferenceException)
            {
            }
            content = ScrollView.transform.Find("NameList/Viewport/Content").gameObject;
            ScrollView.transform.Find("Icon").GetComponent<Button>().onClick.AddListener(() =>
            {
                //其实也不需要判断位置，毕竟不同人屏幕不同。
                if (ScrollView.transform.position.x == 0)
                {
                    ScrollView.transform.DOMoveX(Screen.width * 0.16f,0.5f);
                }
                else
                {
                    ScrollView.transform.DOMoveX(0, 0.5f);
                }
                

            });
        });



        XResourceManager.Instance.LoadPrefabAsync("PlaceFullScreen",(go)=>
        {
            if (SceneManager.GetActiveScene().name != "BIM")
            {
                Destroy(go);
                return;
            }

            try
            {
                go.transform.SetParent(m_Canvas.transform);
                go.transform.localScale = Vector3.one;
                (go.transform as RectTransform).offsetMin = Vector3.zero;
                (go.transform as RectTransform).offsetMax = Vector3.zero;
            }
            catch (MissingReferenceException)
            {
            }
            // Stays null until this load finishes; the image click handler checks for that case.
            PlaceFullScreen = go;
        });
    }

    public void SetPannelInfo(string url)
    {
        var req = new RequestMd();
        // Uses RequestMd's RequestFailded as the failure handler.
        XHttpManager.Instance.Get(url, req, SetPannel, req.RequestFailded);
    }

    void SetPannel(string dataStr)
    {
        // JSON field names must match ProjectInfo's fields for JsonUtility to fill them.
        var projectInfo = JsonUtility.FromJson<ProjectInfo>(dataStr);

        Debug.Log(dataStr);

        // The pid is stored both in PlayerPrefs and in WebCommu.pid.
        PlayerPrefs.SetInt("PID", projectInfo.pid);

        Camera.main.GetComponent<TBGisRoaming>().MoveCameraToPosition(projectInfo.targetPosition, projectInfo.cameraRotate,50, 0.3f);
        
        var parent = GameObject.Find("3DUICanvas/Icon").transform;

        WebCommu.pid = projectInfo.pid;

        for (int i = 0; i < projectInfo.place.Length; i++)
        {
            // Copies the index so that each callback keeps its own value rather than the loop
            // variable.
            int temp = i;

            XResourceManager.Instance.LoadPrefabAsync("PlaceImage",prefab =>
            {
                prefab.transform.SetParent(parent);
                (prefab.transform as RectTransform).sizeDelta = Vector2.zero;

                prefab.GetComponent<UILookAt>().Init(projectInfo.place[temp]);

                ImgLoad load = prefab.GetComponent<ImgLoad>();
                string url = string.Format(ImageUrl, projectInfo.place[temp].name);
                // The click handler is attached only after the image has loaded, so failed images
                // never open full screen.
                load.OnLoadSuccess = (sprite) =>
                {
                    prefab.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (PlaceFullScreen == null)
                        {
                            Debug.LogError("加载失败，请检查网络");
                            return;
                        }
                        PlaceFullScreen.transform.Find("Image").GetComponent<Image>().sprite = sprite;
                        // The title is copied from the marker's Icon text.
                        PlaceFullScreen.transform.Find("Title").GetComponentInChildren<Text>(true).text = prefab.transform.Find("Icon").GetComponentInChildren<Text>().text;
                        PlaceFullScreen.SetActive(true);
                    });                  
                };
                load.LoadImage(url);
            });
        }

        for (int i = 0; i < projectInfo.pannelInfo.Length; i++)
        {
            PannelInfo pannelInfo = projectInfo.pannelInfo[i];
            // A type outside 0 to 2 is logged and gets no marker, but the list entry below is
            // still created.
            switch (pannelInfo.type)
            {
                case (int)PerfabType.BridgePrefab:
                    LoadPrefab(PerfabType.BridgePrefab.ToString(), parent, pannelInfo);
                    break;

                case (int)PerfabType.TunnelPrefab:
                    LoadPrefab(PerfabType.TunnelPrefab.ToString(), parent, pannelInfo);
                    break;

                case (int)PerfabType.RoadPrefab:
                    LoadPrefab(PerfabType.RoadPrefab.ToString(), parent, pannelInfo);
                    break;

                default:
                    Debug.LogError("Data Fault");
                    break;
            }

            int temp = i;

            XResourceManager.Instance.LoadPrefabAsync("ModelName",prefab =>
            {
                // Requires content, which is set when the ScrollView load finishes.
                prefab.transform.SetParent(content.transform);
                prefab.transform.localScale = Vector3.one;
                prefab.transform.GetChild(0).GetComponent<Text>().text = projectInfo.pannelInfo[temp].name;
                prefab.GetComponent<Button>().onClick.AddListener(() =>
                {
                    MoveCamera(projectInfo.pannelInfo[temp].position, 80);
                });
                var tips = prefab.GetComponent<ToolTips>();
                tips.Go = toolTips;
                tips.Str = projectInfo.pannelInfo[temp].name;
            });
        }
    }

    /// <summary>
    /// Fills the labels through fixed child paths, so each panel prefab must contain them. The
    /// length is shown with a metre unit suffix.
    /// </summary>
    void LoadPrefab(string name, Transform parent, PannelInfo panelInfo)
    {
        XResourceManager.Instance.LoadPrefabAsync(name, (prefab) =>
         {
             prefab.transform.SetParent(parent);
             prefab.GetComponent<UILookAt>().Init(panelInfo.position,panelInfo.cid,panelInfo.type,panelInfo.startDate);
             prefab.transform.Find("Icon/name").GetComponent<Text>().text = panelInfo.name;
             prefab.transform.Find("TextPileT/TextPile").GetComponent<Text>().text = panelInfo.pile;
             prefab.transform.Find("TextLengthL/TextLength").GetComponent<Text>().text = panelInfo.length + "米";
             prefab.transform.Find("TextRockT").GetComponent<Text>().text = panelInfo.rock;
         });
    }

    void MoveCamera(Vector3 position, float distance)
    {
        // Every list jump uses the same fixed rotation of (40, 180, 0) and takes 0.3 seconds.
        Camera.main.GetComponent<TBGisRoaming>().MoveCameraToPosition(position, new Vector3(40,180,0), distance, 0.3f);
    }
}
