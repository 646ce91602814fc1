/*
 * Receives identifiers from the web page, stores them in PlayerPrefs and loads the matching BIM
 * scene asynchronously while driving a progress bar. Start creates an HTTP manager object that is
 * kept across scene loads, initializes the asset manager, and sends ReceiveInitializationMsg when
 * that finishes. The page answers through ReceiveCidAndType, which calls loadScene, and its
 * coroutine sets _async for Update to poll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ElneBex.Runtime;

public class LoadOneSecens : SingletonScript<LoadOneSecens>
{
    public Slider progressSlider;

    public Text progressText;

    public bool isAndroid;

    /// <summary>
    /// 当前
    /// </summary>
    private int _nowProgress;
    /// <summary>
    /// 异步
    /// </summary>
    private AsyncOperation _async;

    static System.Action dp;

    //隧道场景字符串
    readonly string strTunnelSceneName = "BIMTunnel1";
    //桥梁场景字符串
    readonly string strBridgeSceneName = "BIMqiao";
  
    readonly string strRoadSceneName = "BIMRoad";

    // 资产（AB）资源路径
    string url = "https://pm.example/pmwork/html/pmcenter/webgis/ProjectAsset";


    void Start()
    {
        //添加HTTP组件
        GameObject go = new GameObject(typeof(XHttpManager).Name);
        //添加组件
        go.AddComponent<XHttpManager>();
        //不销毁
        UnityEngine.Object.DontDestroyOnLoad(go);


        // 给资产（AB）资源路径赋值
        ElneBex.Runtime.XResourceManager.Initialize(url, () =>
        {
            WebCommu.Instance.SendCommand(APICommand.ReceiveInitializationMsg);
        }, null, false);
    }

    /// <summary>
    /// Expects four comma-separated integers in the order uid, pid, cid, type; for example
    /// "5,7,12,1" stores UID 5, PID 7, CID 12 and Type 1, then loads the tunnel scene. Missing
    /// fields or non-numeric text throw before anything is stored.
    /// </summary>
    public void ReceiveCidAndType(string attribute)
    {
        print("------------------------------------------unity:"+attribute);
        string[] attributes = attribute.Split(',');
        int uid = int.Parse(attributes[0]);
        int pid = int.Parse(attributes[1]);
        int cid = int.Parse(attributes[2]);
        int type = int.Parse(attributes[3]);
        PlayerPrefs.SetInt("UID", uid);
        PlayerPrefs.SetInt("PID", pid);
        PlayerPrefs.SetInt("CID", cid);
        PlayerPrefs.SetInt("Type", type);
        loadScene();
    }

    /// <summary>
    /// Does nothing unless all four keys exist; Type 1 selects the tunnel scene, 2 the bridge and 3
    /// the road, and any other value loads nothing.
    /// </summary>
    public void loadScene()
    {
        if (PlayerPrefs.HasKey("CID") && PlayerPrefs.HasKey("UID")
            && PlayerPrefs.HasKey("Type") && PlayerPrefs.HasKey("PID"))
        {
            if (PlayerPrefs.GetInt("Type") == 1)
            {
                StartCoroutine(StartLoading(strTunnelSceneName));
            }
            else if (PlayerPrefs.GetInt("Type") == 2)
            {
                StartCoroutine(StartLoading(strBridgeSceneName));
            }
            else if (PlayerPrefs.GetInt("Type") == 3)
            {
                StartCoroutine(StartLoading(strRoadSceneName));
            }


        }
    }

    //异步加载场景，暂不激活
    IEnumerator StartLoading(string sceneName)
    {
        _async = SceneManager.LoadSceneAsync(sceneName);
        _async.allowSceneActivation = false;
        yield return _async;
    }

    void Update()
    {
        if (null == _async) { return; }
        //0.9 视为 100%
        int targetProgress;
        // Load progress stops at 0.9 while activation is held back, so 0.9 counts as complete; for
        // example 0.45 gives a target of 45, and the shown value climbs one percent per frame
        // toward the target and never goes down.
        if (_async.progress < 0.9f)
        {
            targetProgress = (int)(_async.progress * 100);
        }
        else
        {
            targetProgress = 100;
        }
        if (_nowProgress < targetProgress)
        {
            _nowProgress++;
        }
        progressSlider.value = _nowProgress / 100.0f;
        progressText.text = _nowProgress + "%";

        if (_nowProgress >= 100)
        {
            //让异步场景可用
            _async.allowSceneActivation = true;
        }
    }

}
