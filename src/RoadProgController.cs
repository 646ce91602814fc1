/*
 * Fetches road progress for the saved user and project and shows it as a 3D model whose parts are
 * marked by how much excavation and fill is done. Start sends the request, and GetRoadData parses
 * the reply into m_Data, passes it to LoadModel and asks UI_RoadProg for the project list.
 * LoadModel picks a prefab and camera pose by scene type, drops any earlier model or pending load,
 * and loads the prefab asynchronously. The load callback runs Refresh, which marks finished
 * children and then updates the UI panel. RoadDataPicker calls LoadModel again with new data.
 */
using cakeslice;
using UnityEngine;
using UnityEngine.UI;
using ElneBex;
using ElneBex.Runtime;

public class RoadProgController : MonoBehaviour
{
    public Shader matTransparent;
    public Shader matXRay;
    public Text startTime, endTime;

    private RoadProgData m_Data;

    private TBOrbit m_TbOrbit;
    private Transform m_RootExcavation, m_RootFill, m_RootFinish;
    private UI_RoadProg m_UIRoadProg;
    /// <summary>
    /// Pending prefab load, or null once it has finished; a newer LoadModel cancels it.
    /// </summary>
    private XLoadingRequest m_LoadingRequest;
    private GameObject m_ModelObj;
    public const string RoadDataUrl = "https://progress.example/GetRoadData";

    private readonly string ListUrl = "https://progress.example/ChildProjectType?pid={0}&uid=1";
    private readonly string DataUrl = "https://progress.example/GetRoadData?uid={0}&id={1}&startTime={2}&endTime={3}";
    private string m_StartDate, m_EndDate;
    void Start()
    {
        m_TbOrbit = Camera.main.GetComponent<TBOrbit>();
        m_StartDate = PlayerPrefs.GetString("startDate");
        // The range ends yesterday as yyyy-MM-dd; its start is the saved startDate.
        m_EndDate = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
        RequestMd requestMd = new RequestMd()
        {
            uid = PlayerPrefs.GetInt("UID"),
            cid = PlayerPrefs.GetInt("CID"),
            begintime = m_StartDate,
            endtime = m_EndDate
        };
        XHttpManager.Instance.Get(RoadDataUrl, requestMd, GetRoadData, requestMd.RequestFailded);

        m_UIRoadProg = GameObject.Find("TotalCanvas").GetComponent<UI_RoadProg>();
    }

    /// <summary>
    /// 加载模型
    /// </summary>
    public void LoadModel(RoadProgData data)
    {
        if (data == null)
        {
            Debug.LogError("RoadProgData is null");
            return;
        }

        string url = string.Empty;
        // Any type other than Excavation or Fill takes the default branch: CameraConfigBoth and
        // the watianfang prefab.
        switch (data.ext.type)
        {
            default:
                CameraConfigBoth();
                url = "watianfang";
                break;
            case RoadSceneType.Excavation:
                CameraConfigExcavation();
                url = "Excavation";
                break;
            case RoadSceneType.Fill:
                CameraConfigFill();
                url = "Fill";
                break;
        }

        // Only one model is kept: the old one is destroyed and an unfinished earlier load is
        // cancelled before the new request.
        if (m_ModelObj != null) { Destroy(m_ModelObj); }
        if (m_LoadingRequest != null) { XResourceManager.Instance.CancelLoadingRequest(m_LoadingRequest); }

        m_LoadingRequest = XResourceManager.Instance.LoadPrefabAsync(url, obj =>
           {
               m_ModelObj = obj;
               // Cleared so that a later LoadModel does not cancel a request that has already
               // completed.
               m_LoadingRequest = null;
               Refresh(data, obj);
           });
    }

    private void Refresh(RoadProgData data, GameObject obj)
    {
        m_RootExcavation = obj.transform.Find("Excavation");
        if (m_RootExcavation != null)
        {
            // Example: 30 of 100 gives 0.3. With 10 children, indices 0 and 1 (0.1, 0.2) are
            // complete and index 2 (0.3) is not, because the test is strict. A zero total gives
            // NaN (none complete) or infinity (all complete).
            float rate = data.ext.currentExcavation / data.ext.totalExcavation;
            int count = m_RootExcavation.childCount;
            foreach (Transform item in m_RootExcavation)
            {
                Outline outline = item.gameObject.AddComponent<Outline>();
                // Completion follows sibling order only: the first children in the hierarchy are
                // the first marked done.
                bool complete = (item.GetSiblingIndex() + 1) / (float)count < rate;
                if (complete)
                {
                    outline.color = 1;
                }
                // Finished excavation parts get matTransparent and the rest get matXRay; the fill
                // loop below uses the opposite pairing.
                SetInstanceMaterial(item, complete ? matTransparent : matXRay);
            }
        }

        m_RootFill = obj.transform.Find("Fill");
        if (m_RootFill != null)
        {
            float rate = data.ext.currentFill / data.ext.totalFill;
            int count = m_RootFill.childCount;
            foreach (Transform item in m_RootFill)
            {
                Outline outline = item.gameObject.AddComponent<Outline>();
                bool complete = (item.GetSiblingIndex() + 1) / (float)count < rate;
                if (complete)
                {
                    outline.color = 1;
                }
                SetInstanceMaterial(item, complete ? matXRay : matTransparent);
            }
        }

        // Without a RootFinish child the method returns here and the UI panel is not refreshed.
        m_RootFinish = obj.transform.Find("RootFinish");
        if (m_RootFinish == null)
        {
            Debug.LogError("Can not find RootFinish!");
            return;
        }

        if (m_UIRoadProg != null)
        {
            m_UIRoadProg.Refresh(data, m_StartDate, m_EndDate);
        }
    }

    void GetRoadData(string dataStr)
    {
        m_Data = JsonUtility.FromJson<RoadProgData>(dataStr);
        Debug.Log(dataStr);
        LoadModel(m_Data);


        m_UIRoadProg.GetProjectList(string.Format(ListUrl,PlayerPrefs.GetInt("PID").ToString()), m_Data);
    }
    private void SetInstanceMaterial(Transform trans, Shader shader)
    {
        // Includes inactive children. Reading materials gives each renderer its own instances, so
        // only this object's materials change.
        var renders = trans.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var render in renders)
        {
            foreach (var mat in render.materials)
            {
                mat.shader = shader;
                Color color = mat.color;
                // All parts end at alpha 0.2; the shader and the outline colour are what tell
                // finished parts from unfinished ones.
                color.a = 0.2f;
                mat.color = color;
            }
        }
    }

    void CameraConfigBoth()
    {
        // The three CameraConfig methods differ only in the target position.
        Camera.main.GetComponent<TBOrbit>().MoveCameraToPosition(
            new Vector3(383.1f, 108.5f, -438.8f),
            new Vector3(30f, 0f, 0f), 20f, 0.3f);
    }

    void CameraConfigFill()
    {
        Camera.main.GetComponent<TBOrbit>().MoveCameraToPosition(
            new Vector3(137.7f, 19.9f, -20.5f),
            new Vector3(30f, 0f, 0f), 20f, 0.3f);
    }

    void CameraConfigExcavation()
    {
        Camera.main.GetComponent<TBOrbit>().MoveCameraToPosition(
            new Vector3(3f, 49f, -6f),
            new Vector3(30f, 0f, 0f), 20f, 0.3f);
    }
}
