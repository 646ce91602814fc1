/*
 * Loads three prefabs in a nested chain, the terrain, then the former tunnel, then the latter
 * tunnel, and hands the two tunnel transforms to the TunnelController. Only after the last prefab
 * loads does it send _GeoForecastBackFun to the page, and in debug mode it also runs a fixed
 * command. A failed load logs an error, and the loads after it are not started. SendMsg forwards a
 * method name and value to the hosting page; BackBtnEvent loads the BIM scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ElneBex.Runtime;

public class WebCommuGeo : SingletonScript<WebCommuGeo>
{
    public bool isDebug;

    private TunnelController m_TunnelController;
    private void Start()
    {
        if (m_TunnelController == null)
        {
            // Found by name once, so an object named TunnelController must already be in the
            // scene.
            m_TunnelController = GameObject.Find("TunnelController").GetComponent<TunnelController>();
        }
        XResourceManager.Instance.LoadPrefabAsync("suidaodixing", delegate (GameObject suidaodixing)
        {
            XResourceManager.Instance.LoadPrefabAsync("FormmerTunnel", delegate (GameObject FormmerTunnel) {
                m_TunnelController.formerTun = FormmerTunnel.transform;
                XResourceManager.Instance.LoadPrefabAsync("LatterTunnel", delegate (GameObject LatterTunnel) {
                    m_TunnelController.latterTun = LatterTunnel.transform;
                    if (isDebug)
                    {
                        SendMsg("_GeoForecastBackFun", string.Empty);
                        // In debug mode a fixed command string goes to WebCommu right after the
                        // message.
                        WebCommu.Instance.ExecuteCommand("101#@1,13,195");
                    }
                    else
                    {
                        SendMsg("_GeoForecastBackFun", string.Empty);
                    }
                }, () => {
                    Debug.LogError("LatterTunnel加载失败");
                });
            }, () =>
            {
                Debug.LogError("FormmerTunnel加载失败");
            });
        }, () =>
        {
            Debug.LogError("suidaodixing加载失败");
        });
    }


    #region 接收Web端得到的数据做相应的参数指定处理
    /// <summary>
    /// 向网页发送消息
    /// </summary>
    /// <param name="value"></param>
    public void SendMsg(string methodName, string value)
    {
        // Calls the named JavaScript function in the page hosting the player, with value as its
        // argument.
        Application.ExternalCall(methodName, value);
    }
    #endregion

    public void BackBtnEvent()
    {
        SceneManager.LoadScene("BIM");
    }
}
