/*
 * Places a world-space marker at a given position and keeps it turned toward the main camera. It
 * also wires the marker's child "Button". Init must run first, because Update does nothing until
 * Init has cached the camera transform. With the first Init overload, a click stores the marker's
 * ids in PlayerPrefs and loads a scene chosen by the type.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class UILookAt : MonoBehaviour
{

    private int m_CID;
    private int m_Type;
    private string m_StartDate;
    private Button btnBIM;

    /// <summary>
    /// Set by Init; while it is null, Update returns straight away.
    /// </summary>
    private Transform m_CameraTrans;
    private Transform m_Transform;
    /// <summary>
    /// The camera position from the last time the marker was turned. It lets Update skip frames
    /// where the camera has not moved.
    /// </summary>
    private Vector3 m_LastPosition;
    void Update()
    {
        //一直面朝摄像机
        if (m_CameraTrans == null) { return; }
        Vector3 wdfrom = m_CameraTrans.position;

        // Only the camera's position is compared, so a camera that only rotates does not turn the
        // marker.
        if (wdfrom.x == m_LastPosition.x && wdfrom.y == m_LastPosition.y && wdfrom.z == m_LastPosition.z) { return; }
        Vector3 wdTo = m_Transform.position;
        // wdTo + (wdfrom - wdTo) is just the camera position. The marker's forward axis therefore
        // points at the camera, using the camera's up vector to keep it upright.
        m_Transform.LookAt(wdTo + (wdfrom - wdTo), m_CameraTrans.up);
        m_LastPosition = wdfrom;
    }
    public void Init(Vector3 position, int CID, int type, string startDate)
    {
        m_Transform = transform;
        m_CameraTrans = Camera.main.transform;
        m_Transform.position = position;
        m_CID = CID;
        m_Type = type;
        m_StartDate = startDate;
        btnBIM = m_Transform.Find("Button").GetComponent<Button>();
        // The lambda captures the type parameter, which has the same value as m_Type.
        btnBIM.onClick.AddListener(() =>
        {
            BIMBtnAction(type);
        });
    }
    public void Init(Place placeData)
    {
        m_Transform = transform;
        m_CameraTrans = Camera.main.transform;
        m_Transform.position = placeData.position;
        m_Transform.Find("Icon/name").GetComponent<Text>().text = placeData.title;
        btnBIM = m_Transform.Find("Button").GetComponent<Button>();
        btnBIM.onClick.AddListener(() =>
        {
        });
    }
    private void BIMBtnAction(int type)
    {
        PlayerPrefs.SetInt("CID", m_CID);
        // The current scene name is stored before the load starts, so the loaded scene can read
        // where it came from.
        PlayerPrefs.SetString("LastScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        // Type 0, 1 and 2 each pick a scene. Any other value loads nothing, but the PlayerPrefs
        // writes still happen.
        switch (type)
        {
            case 0:
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("BIMqiao");
                break;
            case 1:
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("BIMTunnel1");
                break;
            case 2:
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("BIMRoad");
                break;
            default:
                break;
        }
        PlayerPrefs.SetString("startDate", m_StartDate);
    }

}
