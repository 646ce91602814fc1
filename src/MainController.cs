/*
 * Singleton that feeds the roaming camera's IdealPosition into a DynamicSceneManager every second
 * frame, so scene blocks stream in around that position. Init creates and configures the manager
 * only when none has been assigned. Start looks for TBGisRoaming on the main camera; if it is
 * missing, Update does nothing. SetLayer and Timer are frame helpers for terrain layers and for
 * timing loads.
 */
using UnityEngine;
using ElneBex.Runtime;
using UnityEngine.SceneManagement;

public class MainController : SingletonScript<MainController>
{
    public string ArrayConfigName;
    public DynamicSceneManager m_DynamicSceneManager;

    private TBGisRoaming m_TBGisRoaming;

    void Start()
    {
        var cameraObj = Camera.main;
        if (cameraObj != null)
        {
            m_TBGisRoaming = cameraObj.gameObject.GetComponent<TBGisRoaming>();
        }
    }
    void Update()
    {
        // Refreshes on even frames only, halving the work. Both references must be present.
        if (Time.frameCount % 2 == 0 && m_DynamicSceneManager != null && m_TBGisRoaming != null)
        {
            m_DynamicSceneManager.Refresh(m_TBGisRoaming.IdealPosition);
        }
    }

    public void Init()
    {
        // Wraps the single configured name, since Initialize takes an array.
        string[] arrayConfigName = { ArrayConfigName };
        if (m_DynamicSceneManager == null)
        {
            m_DynamicSceneManager = gameObject.AddComponent<DynamicSceneManager>();
            m_DynamicSceneManager.EachBlockRange = 150;
            m_DynamicSceneManager.InsideOffset = 2;
            m_DynamicSceneManager.cameraTrans = Camera.main.transform;
            // Automatic refresh is turned off because Update drives Refresh with the roaming
            // position instead.
            m_DynamicSceneManager.bAutoRefreshByMainCamera = false;
            m_DynamicSceneManager.Initialize(arrayConfigName);
        }
    }

    #region SetLayer
    GameObject terrains;
    private void SetLayer()
    {
        // The first call only finds the terrain root. Layers and colliders are applied from the
        // next call onward.
        if (terrains == null)
        {
            terrains = GameObject.Find("Model/Terrains");
        }
        else
        {
            for (int i = 0; i < terrains.transform.childCount; i++)
            {
                if (terrains.transform.GetChild(i).childCount != 0)
                {
                    // Only the first grandchild of each non-empty terrain child gets the
                    // "Terrains" layer and a MeshCollider.
                    terrains.transform.GetChild(i).GetChild(0).gameObject.layer = LayerMask.NameToLayer("Terrains");
                    if (terrains.transform.GetChild(i).GetChild(0).gameObject.GetComponent<MeshCollider>() == null)
                    {
                        terrains.transform.GetChild(i).GetChild(0).gameObject.AddComponent<MeshCollider>();
                    }
                }
            }
        }
    }
    #endregion



    #region TimerFroTest

    bool LastLoad;
    bool startTimer;
    float time;

    private void Timer()
    {
        // Starts timing when IsLoading changes from false to true. When it changes back, it logs
        // the elapsed seconds and resets.
        if (!LastLoad && XResourceManager.Instance.IsLoading)
        {
            startTimer = true;
        }
        else if (LastLoad && !XResourceManager.Instance.IsLoading)
        {
            Debug.Log(time);
            time = 0;
            startTimer = false;
        }

        LastLoad = XResourceManager.Instance.IsLoading;
        if (startTimer)
        {
            time += Time.deltaTime;
        }
    }

    #endregion
}
