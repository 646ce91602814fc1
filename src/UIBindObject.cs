/*
 * Keeps a UI element over a world point or target on screen: each frame it converts the position
 * with WorldToScreenPoint, and sends the element far off screen when the point is more than 120
 * degrees from the camera's forward direction. BindTarget picks between following a Transform and
 * a fixed point; Dispose clears the references and destroys the element.
 */
using UnityEngine;

public class UIBindObject : MonoBehaviour
{
    public Camera m_Camera;

    public Transform m_Target;
    public Vector3 m_TarPos;

    private Transform m_Transform;
    private Vector3 dir;
    private Vector3 camDir;

    private void OnEnable()
    {
        if (m_Transform == null)
        {
            m_Transform = transform;
        }
        // OnEnable runs before Start, so m_Transform is set here before this first Update.
        Update();
    }
    private void Start()
    {
        if (m_Camera == null)
        {
            m_Camera = Camera.main;
        }
        m_Transform = transform;
    }

    private void Update()
    {
        if (m_Target != null)
        {
            m_TarPos = m_Target.position;
        }
        // A zero position counts as unset, so a point exactly at the world origin is never placed.
        if (m_Camera == null || m_TarPos == Vector3.zero)
        {
            return;
        }
        if (!m_Transform.gameObject.activeSelf)
        {
            return;
        }
        dir = m_TarPos - Camera.main.transform.position;
        camDir = Camera.main.transform.forward;
        if (Vector3.Angle(dir, camDir) > 120)
        {
            // Twice the screen size in local position puts the element outside the visible area.
            GetComponent<RectTransform>().localPosition = new Vector2(Screen.width * 2, Screen.height * 2);
            return;
        }
        m_Transform.position = m_Camera.WorldToScreenPoint(m_TarPos);
    }

    public void BindTarget(Transform target)
    {
        m_Target = target;
        // Zeroing the point leaves it to be filled from the target on the next Update.
        m_TarPos = Vector3.zero;
    }
    public void BindTarget(Vector3 targetPos)
    {
        m_TarPos = targetPos;
        m_Target = null;
    }

    public void Dispose()
    {
        m_Camera = null;
        m_Target = null;
        m_Transform = null;
        Destroy(gameObject);
    }
}
