using UnityEngine;
using System;
using ElneBex.Runtime;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
public class AppU3DCommu : MonoBehaviour {
    private string url = "https://pm.projectsite.example/pmwork/html/pmcenter/webgis/ProjectAsset";
    private bool m_bShouldProcessTouch = true;
    public FingerGestures fingerGestures;
    // Use this for initialization
    void Start()
    {
        // Every FingerGestures touch is passed through ShouldProcessTouch before gestures see it.
        FingerGestures.GlobalTouchFilter = ShouldProcessTouch;
        //加载网络管理器
        GameObject go = new GameObject(typeof(XHttpManager).Name);
        go.AddComponent<XHttpManager>();
        // The HTTP manager persists across scene loads; the BIM scene is loaded only after the
        // resource manager finishes initializing.
        Object.DontDestroyOnLoad(go);
        XResourceManager.Initialize(url, () =>
        {
            ChangeScene("BIM");
        },
            null, false);
    }

    public void ChangeScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("SceneName is null or empty!");
            return;
        }
        SceneManager.LoadSceneAsync(sceneName);
    }

    private bool ShouldProcessTouch(int fingerIndex, Vector2 position)
    {
        //UGUI使用
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() ||
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
        {
            m_bShouldProcessTouch = false;
        }
        //手机或ipad触屏
        else if (UnityEngine.Input.touchCount > 0)
        {
            // On touch devices only Began, Ended and Canceled phases pass; moves and stationary
            // frames are filtered. fingerIndex is the touch's fingerId, not its place among the
            // touches, which shifts when an earlier finger lifts.
            Touch touch = Array.Find(UnityEngine.Input.touches, t => t.fingerId == fingerIndex);
            if (touch.phase == TouchPhase.Began ||
                        touch.phase == TouchPhase.Ended)
                m_bShouldProcessTouch = true;
            else
                m_bShouldProcessTouch = touch.phase == TouchPhase.Canceled;
        }
        //PC上鼠标输入
        else
        {
            // With a mouse, only press, release and scroll frames pass.
            m_bShouldProcessTouch = Input.GetMouseButtonDown(fingerIndex) || Input.GetMouseButtonUp(fingerIndex) || Input.mouseScrollDelta != Vector2.zero;
        }
        return m_bShouldProcessTouch;
    }
}
