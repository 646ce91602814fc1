/*
 * Acts as a string command bridge between Unity and its host (a web page or an Android activity),
 * kept alive across scenes by DontDestroyOnLoad. Awake registers one handler per APICommand in a
 * dictionary of handler lists. ExecuteCommand, called from outside with a message of the form
 * "<command number>#@<data>", splits the message and passes the data to every handler for that
 * command. SendCommand builds the same format and hands it to the Android activity. Handlers write
 * ids to PlayerPrefs, load scenes and set the camera field of view. Init must run in each scene
 * that uses mainController or uiController, since it finds them by object name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System.Net.NetworkInformation;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class WebCommu : SingletonScript<WebCommu>
{
    public bool isDebug;
    public bool isProg;
    private readonly string urlGetConsIdList = "https://portal.example/ChildProjectType?pid={0}&uid={1}";
    /// <summary>
    /// Static, so the value survives the scene loads that LoadAsset triggers.
    /// </summary>
    public static int pid;
    public static int uid;
    private MainController mainController;
    private UIController uiController;
    /// <summary>
    /// Looked up lazily by SendCommand. It stays null until a lookup succeeds.
    /// </summary>
    private AndroidJavaObject m_AndroidJavaObject;
    /// <summary>
    /// Shared by every GenerateMessage call and cleared at its start.
    /// </summary>
    private StringBuilder m_StringBuilder = new StringBuilder();
    public string ConfigName = string.Empty;

    public const string SPLIT_FLAG = "#@";
    public const string ANDROID_JAVA_CLASS_NAME = "com.unity3d.player.UnityPlayer";
    public const string ANDROID_JAVA_OBJECT_NAME = "currentActivity";
    public const string EXECUTE_COMMAND_FUNCTION_NAME = "AndroidExcuteCommand";
    /// <summary>
    /// Maps each command to its listeners, in the order they were registered.
    /// </summary>
    private Dictionary<APICommand, List<Action<string>>> m_DictOnReceivedCommand = new Dictionary<APICommand, List<Action<string>>>();
    private void Awake()
    {


        RegisterCommandListener(APICommand.LoadAsset, LoadAsset);
        RegisterCommandListener(APICommand.UnLoadAsset, UnLoadAsset);
        RegisterCommandListener(APICommand.SetScreenSize, SetScreenSize);
        RegisterCommandListener(APICommand.SetUidAndPid, SetUidAndPid);
        RegisterCommandListener(APICommand.ReceiveCidAndType, ReceiveCidAndType);
        RegisterCommandListener(APICommand.WebMouseUp, WebMouseUp);
        RegisterCommandListener(APICommand.GeoForecast, GeoForecast);
        RegisterCommandListener(APICommand.ReceiveWebMsg, ReceiveWebMsg);
        DontDestroyOnLoad(this);
    }
    // Use this for initialization
    void Start()
    {
    }

    public void Init()
    {
        PlayerPrefs.SetInt("UID", 1);
        if (PlayerPrefs.HasKey("FieldOfView"))
        {
            Camera.main.fieldOfView = PlayerPrefs.GetFloat("FieldOfView");
        }
        mainController = GameObject.Find("MainController")
                .GetComponent<MainController>();
        uiController = GameObject.Find("Canvas")
               .GetComponent<UIController>();
        if (isDebug)
        {
            // In debug, the id pair is sent out through SendCommand rather than run locally. With
            // pid still 0 the payload is "1,0".
            SendCommand(APICommand.SetUidAndPid, 1 + "," + pid);

        }
        else
        {
            // Outside debug, the host page is told the bridge is ready.
            SendMsg("_ReadyBackFun", "ok");
        }
        Debug.Log(Screen.width + " : " + Screen.height);
    }
    private void ClearChildren(GameObject parent)
    {
        foreach (Transform v in parent.transform)
            Destroy(v.gameObject);
    }
    private void SendMsg(string methodName, string value)
    {
        //1：方法名 2：值
        Application.ExternalCall(methodName, value);
    }

    public void RegisterCommandListener(APICommand command, Action<string> OnReceivedCommand)
    {
        List<Action<string>> listAction = null;

        // The list for a command is created on the first registration for that command.
        if (!m_DictOnReceivedCommand.TryGetValue(command, out listAction))
        {
            listAction = new List<Action<string>>();
            m_DictOnReceivedCommand.Add(command, listAction);
        }

        // Equal delegates count as duplicates; a method group on the same instance matches itself.
        // A second registration is logged and ignored.
        if (listAction.Contains(OnReceivedCommand))
        {
            Debug.LogError("OnReceivedCommand is already exists!");
            return;
        }
        listAction.Add(OnReceivedCommand);
    }

    public void SendCommand(APICommand command, params object[] arrayObject)
    {
        var message = GenerateMessage(command, arrayObject);

        Debug.Log("Unity3D SendCommand : " + message);

        // If the lookup fails, the error is logged, the command is dropped, and the next
        // SendCommand tries again.
        if (m_AndroidJavaObject == null)
        {
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass(ANDROID_JAVA_CLASS_NAME);
                if (jc != null)
                {
                    m_AndroidJavaObject = jc.GetStatic<AndroidJavaObject>(ANDROID_JAVA_OBJECT_NAME);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        if (m_AndroidJavaObject != null)
        {
            m_AndroidJavaObject.Call(EXECUTE_COMMAND_FUNCTION_NAME, message);
        }
    }

    public void ExecuteCommand(string message)
    {
        APICommand command;
        string dataStr;

        // A null or empty message is logged by SplitMessage and dispatches nothing.
        if (!SplitMessage(message, out command, out dataStr))
        {
            return;
        }

        List<Action<string>> listAction = null;

        if (m_DictOnReceivedCommand.TryGetValue(command, out listAction))
        {
            // The count is read once, so listeners added during dispatch are not called in this
            // pass. A command with no registered list is ignored.
            var countListener = listAction.Count;

            for (int i = 0; i < countListener; i++)
            {
                var action = listAction[i];

                if (action != null)
                {
                    action(dataStr);
                }
            }
        }
    }

    private string GenerateMessage(APICommand command, params object[] arrayParams)
    {
        m_StringBuilder.Remove(0, m_StringBuilder.Length);
        m_StringBuilder.Append((int)command);

        // For SetUidAndPid with "7,12" the result is the command's number, then "#@", then "7,12".
        // Each argument must be non-null, because its type is read.
        var length = arrayParams.Length;

        for (int i = 0; i < length; i++)
        {
            m_StringBuilder.Append(SPLIT_FLAG);

            var param = arrayParams[i];
            var typeCode = Type.GetTypeCode(param.GetType());

            // Objects are serialized with JsonUtility; strings and primitives are appended as
            // text.
            if (typeCode == TypeCode.Object)
            {
                m_StringBuilder.Append(JsonUtility.ToJson(param));
            }
            else if (typeCode == TypeCode.String)
            {
                m_StringBuilder.Append(param);
            }
            else
            {
                m_StringBuilder.Append(param.ToString());
            }
        }

        return m_StringBuilder.ToString();
    }

    private bool SplitMessage(string message, out APICommand command, out string dataStr)
    {
        command = APICommand.None;
        dataStr = string.Empty;

        if (string.IsNullOrEmpty(message))
        {
            Debug.LogError("ExecuteCommand received null message!");
            return false;
        }

        // "3#@1920,1080" gives command 3 and data "1920,1080". "3#@" gives empty data. A message
        // without the flag, such as "3", is parsed whole as the command number with empty data.
        int index = message.IndexOf(SPLIT_FLAG);

        if (index > 0)
        {
            // The prefix must be an integer, or int.Parse throws FormatException.
            command = (APICommand)int.Parse(message.Substring(0, index));
            index += SPLIT_FLAG.Length;
            if (index < message.Length)
            {
                dataStr = message.Substring(index);
            }
            else
            {
                dataStr = string.Empty;
            }
        }
        else
        {
            command = (APICommand)int.Parse(message);
        }

        return true;
    }



    /// <summary>
    /// 加载资源（数据文件、场景数据包）
    /// </summary>
    public void LoadAsset(string configName)
    {
        // The scene load completes on a later frame; the new scene's UIController.Start calls Init
        // and then LoadAsset with ConfigName. The calls below use the controllers cached by Init.
        if (SceneManager.GetActiveScene().name != "BIM")
        {
            SceneManager.LoadSceneAsync("BIM");
            ConfigName = configName;
            return;
        }
        // In the BIM scene, the static pid is saved and mainController is configured before it is
        // initialized. The panel path is then built from the config name plus ".json".
        PlayerPrefs.SetInt("PID", pid);
        mainController.ArrayConfigName = configName;
        ConfigName = configName;
        mainController.Init();
        uiController.SetPannelInfo("https://portal.example/pmwork/html/pmcenter/webgis/Config/" + configName + ".json");
    }
    //卸载资源
    private void UnLoadAsset(string value)
    {
        // Reset runs while the component is still attached; then it is destroyed and the reference
        // cleared, so later code sees no manager.
        mainController.m_DynamicSceneManager.Reset(false);
        Destroy(mainController.m_DynamicSceneManager);
        mainController.m_DynamicSceneManager = null;
        // Both containers are emptied by destroying each of their children.
        ClearChildren(GameObject.Find("3DUICanvas/Icon"));
        ClearChildren(GameObject.Find("Canvas/ScrollView/NameList/Viewport/Content"));
    }
    /// <summary>
    /// Expects "uid,pid", e.g. "7,12". The static uid and pid are set too, so LoadAsset stores
    /// this pid.
    /// </summary>
    private void SetUidAndPid(string value)
    {
        uid = int.Parse(value.Split(',')[0]);
        pid = int.Parse(value.Split(',')[1]);
        PlayerPrefs.SetInt("PID", pid);
        PlayerPrefs.SetInt("UID", uid);
    }
    //相机参数设置
    private void SetScreenSize(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        // Expects "width,height". A width of 0 returns before the division below.
        string[] size = data.Split(',');
        float ratio;
        int x = int.Parse(size[0]);
        int y = int.Parse(size[1]);
        if (x == 0)
        {
            return;
        }
        // The ratio to 16:9 scales the tangent of the half angle, so every screen sees the width
        // that 16:9 sees at fov 60. 1920,1080 gives 1080/1920/0.5625 = 1.0, so fov is 60.
        // 1080,1920 gives about 3.16, so fov is about 122.6.
        ratio = (float)y / x / 0.5625f;
        // The resolution is applied windowed, not fullscreen.
        Screen.SetResolution(x, y, false);

        float fov = 2 * Mathf.Atan(Mathf.Tan(30 * Mathf.Deg2Rad) * ratio) * Mathf.Rad2Deg;
        Camera.main.fieldOfView = fov;
        // The child UICamera gets the same fov, so overlay and scene stay aligned.
        Camera.main.transform.Find("UICamera").GetComponent<Camera>().fieldOfView = fov;
    }
    //接收web端发送的进入normal地图场景的信息;
    private void ReceiveCidAndType(string attribute)
    {
        Debug.Log(attribute);
        // Expects "uid,pid,cid,type", for example "7,12,3,1". The locals hide the static uid and
        // pid, so only PlayerPrefs change.
        string[] values = attribute.Split(',');
        int uid = int.Parse(values[0]);
        int pid = int.Parse(values[1]);
        int cid = int.Parse(values[2]);
        int type = int.Parse(values[3]);
        PlayerPrefs.SetInt("UID", uid);
        PlayerPrefs.SetInt("PID", pid);
        PlayerPrefs.SetInt("CID", cid);
        PlayerPrefs.SetInt("Type", type);
        LoadOneSecens.Instance.loadScene();
    }
    //接收web端发送的进入GeoForecast场景的信息;
    private void GeoForecast(string value)
    {
        // The scene is loaded only if it is not already active, so a repeated command does not
        // reload it.
        if (SceneManager.GetActiveScene().name != "GeoForecast")
        {
            SceneManager.LoadSceneAsync("GeoForecast");
        }
    }
    //刷新tunnel地图场景;
    public void ReceiveWebMsg(string value)//uid,pid,cid
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        // Expects "uid,pid,cid"; the three ids are written to the tunnel controller before it
        // refreshes.
        TunnelController.Instance.uid = int.Parse(value.Split(',')[0]);
        TunnelController.Instance.pid = int.Parse(value.Split(',')[1]);
        TunnelController.Instance.cid = int.Parse(value.Split(',')[2]);
        // The coroutine is started on this object, so it runs for as long as WebCommu is active.
        StartCoroutine(TunnelController.Instance.GetListCor());
    }
    /// <summary>
    /// WEB端鼠标谈起
    /// </summary>
    public void WebMouseUp(string value)
    {
        for (int i = 0; i < FingerGestures.Instance.MaxFingers; i++)
        {
            FingerGestures.Finger fd = FingerGestures.GetFinger(i);
        }
    }

}
