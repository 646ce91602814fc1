using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Bridges the viewer and the hosting page: each button sends a named signal to a page-side
/// JavaScript function and toggles the fullscreen return button.
/// </summary>
public class BackWebGis : MonoBehaviour {

    /// <summary>
    /// 方法名参数
    /// </summary>
    private string CALLFUNCTION = "_EXCALLWEBUNITY";

    private string EXCALLFUNCTION = "_AMPLIFICATION";
    /// <summary>
    /// 全屏返回按钮
    /// </summary>

    public GameObject btnZoomIn;

    private bool state_window = true;

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {

        // Escape leaves browser fullscreen without going through this script, so the zoom button
        // is shown again here to let the user re-enter fullscreen.
        if(Input.GetKeyUp(KeyCode.Escape)&&btnZoomIn.activeSelf==false)
        {
            btnZoomIn.SetActive(true);
        }
	}

    /// <summary>
    /// 返回按钮事件
    /// </summary>
    public void ReturnWebClick()
    {
        // The page is told first, then the scene is unloaded; unloading fails if the named scene
        // is not currently loaded.
        Application.ExternalCall(CALLFUNCTION, string.Empty);
        SceneManager.UnloadSceneAsync("GISrenmuxin");       
    }

    /// <summary>
    /// 全屏放大返回按钮
    /// </summary>
    public void ZoomInAction()
    {
        Application.ExternalCall(EXCALLFUNCTION, string.Empty);        
        btnZoomIn.SetActive(false);
    }

    /// <summary>
    /// GIS界面返回按钮
    /// </summary>
    public void GISScreen()
    {
        // The window names sent to the page are the GameObject names themselves, so renaming these
        // objects changes what the page receives.
        Window_click("Canvas");
    }

    /// <summary>
    /// BIM隧道界面按钮
    /// </summary>
    public void BIMTunnelScreen()
    {
        // Find returns null if TotalCanvas or its child is missing or inactive, which throws here.
        string screenname = GameObject.Find("TotalCanvas").transform.Find("ImageScreen").gameObject.name;
        Window_click(screenname);
    }

    /// <summary>
    /// BIM桥梁界面 按钮
    /// </summary>
    public void BIMBridgeScreen()
    {
        string screenname = GameObject.Find("TotalCanvas").transform.Find("ImageScreens").gameObject.name;
        Window_click(screenname);
    }

    /// <summary>
    /// 向网页传递窗口参数
    /// </summary>
    /// <param name="window">参数</param>
    public void Window_click(string window)
    {
        // 给JS传递参数
        Application.ExternalCall(EXCALLFUNCTION, window);
        
    }

    /// <summary>
    /// 进入全屏并隐藏放大按钮
    /// </summary>
    public void AmplificationClick(string arg)
    {
        // Both the resolution call and the flag request fullscreen; browsers usually only honour
        // it during a user input event.
        Screen.SetResolution(Screen.width, Screen.height, true);
        Screen.fullScreen = true;
        ZoomInAction();
    }

}
