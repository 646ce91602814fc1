// Stand-in for the FingerGestures toolbox's TBGisRoaming: the map-roaming camera controller.
// Only the members the viewer calls. No input is read; the camera follows the ideal ground point,
// distance and rotation the code sets, reaching them after the given time
// (camera position = ground point - rotation * forward * distance).
using UnityEngine;

public class TBGisRoaming : MonoBehaviour
{
    // Time used to reach an ideal position set directly rather than through MoveCameraToPosition.
    private const float DefaultMoveTime = 0.3f;
    // Distance to the looked-at point when the camera does not look down at the ground (y = 0).
    private const float DefaultDistance = 50f;

    private Vector3 m_IdealPosition;
    private float m_IdealDistance;
    private Quaternion m_IdealRotation;
    private bool m_IdealPositionSet;
    private bool m_IdealViewSet;

    private Vector3 m_Position;
    private float m_Distance;
    private Quaternion m_Rotation;
    private float m_MoveTimeLeft;

    /// <summary>
    /// The ground point the camera looks at, once the current move ends.
    /// </summary>
    public Vector3 IdealPosition
    {
        get { return m_IdealPosition; }
        set
        {
            m_IdealPosition = value;
            m_IdealPositionSet = true;
            m_MoveTimeLeft = DefaultMoveTime;
        }
    }

    /// <summary>
    /// Moves the camera to look at position from distance with the given Euler rotation, arriving
    /// after time seconds.
    /// </summary>
    public void MoveCameraToPosition(Vector3 position, Vector3 eulerRotation, float distance, float time)
    {
        m_IdealPosition = position;
        m_IdealDistance = distance;
        m_IdealRotation = Quaternion.Euler(eulerRotation);
        m_IdealPositionSet = true;
        m_IdealViewSet = true;
        m_MoveTimeLeft = time;
    }

    void Start()
    {
        // The current state starts from where the camera stands and the ground point it looks at.
        m_Rotation = transform.rotation;
        Vector3 cameraPosition = transform.position;
        Vector3 forward = m_Rotation * Vector3.forward;
        m_Distance = DefaultDistance;
        if (forward.y < 0f && cameraPosition.y > 0f)
        {
            m_Distance = -cameraPosition.y / forward.y;
        }
        m_Position = cameraPosition + forward * m_Distance;
        if (!m_IdealPositionSet)
        {
            m_IdealPosition = m_Position;
        }
        if (!m_IdealViewSet)
        {
            m_IdealDistance = m_Distance;
            m_IdealRotation = m_Rotation;
        }
    }

    void Update()
    {
        // Covering dt / timeLeft of the rest each frame arrives exactly when the time is up.
        float dt = Time.deltaTime;
        float step = m_MoveTimeLeft > dt ? dt / m_MoveTimeLeft : 1f;
        m_MoveTimeLeft = Mathf.Max(0f, m_MoveTimeLeft - dt);
        m_Position = Vector3.Lerp(m_Position, m_IdealPosition, step);
        m_Distance = Mathf.Lerp(m_Distance, m_IdealDistance, step);
        m_Rotation = Quaternion.Slerp(m_Rotation, m_IdealRotation, step);

        transform.rotation = m_Rotation;
        transform.position = m_Position - m_Rotation * Vector3.forward * m_Distance;
    }
}
