// Stand-in for the FingerGestures toolbox's TBOrbit: the camera controller that orbits a target.
// Only the members the viewer calls, plus the target it orbits. No input is read; the camera
// follows the ideal pan offset, distance and rotation the code sets, reaching them after the
// given time (camera position = focus - rotation * forward * distance).
using UnityEngine;

public class TBOrbit : MonoBehaviour
{
    // Time used to reach an ideal value set directly rather than through MoveCameraToPosition.
    private const float DefaultMoveTime = 0.3f;

    /// <summary>
    /// The orbited object; the focus point is its position plus the pan offset (the origin when
    /// there is none).
    /// </summary>
    public Transform target;

    /// <summary>
    /// Largest distance from the focus point; 0 or less leaves it free.
    /// </summary>
    public float maxDistance;

    /// <summary>
    /// Limits of the pan offset's x as (max, min); when max is not above min, x is free.
    /// </summary>
    public Vector2 rangeX;

    private Vector3 m_IdealPanOffset;
    private float m_IdealDistance;
    private Quaternion m_IdealRotation;
    private bool m_IdealDistanceSet;
    private bool m_IdealRotationSet;

    private Vector3 m_PanOffset;
    private float m_Distance;
    private Quaternion m_Rotation;
    private float m_MoveTimeLeft;

    public Vector3 IdealPanOffset
    {
        get { return m_IdealPanOffset; }
        set
        {
            m_IdealPanOffset = value;
            m_MoveTimeLeft = DefaultMoveTime;
        }
    }

    public float IdealDistance
    {
        get { return m_IdealDistance; }
        set
        {
            m_IdealDistance = value;
            m_IdealDistanceSet = true;
            m_MoveTimeLeft = DefaultMoveTime;
        }
    }

    private Vector3 TargetPosition
    {
        get { return target != null ? target.position : Vector3.zero; }
    }

    /// <summary>
    /// Moves the camera to look at position from distance with the given Euler rotation, arriving
    /// after time seconds.
    /// </summary>
    public void MoveCameraToPosition(Vector3 position, Vector3 eulerRotation, float distance, float time)
    {
        m_IdealPanOffset = position - TargetPosition;
        m_IdealDistance = distance;
        m_IdealDistanceSet = true;
        m_IdealRotation = Quaternion.Euler(eulerRotation);
        m_IdealRotationSet = true;
        m_MoveTimeLeft = time;
    }

    void Start()
    {
        // The current state starts from where the camera stands; ideals set earlier are kept.
        m_Rotation = transform.rotation;
        m_Distance = Vector3.Distance(transform.position, TargetPosition + m_PanOffset);
        if (!m_IdealRotationSet)
        {
            m_IdealRotation = m_Rotation;
        }
        if (!m_IdealDistanceSet)
        {
            m_IdealDistance = m_Distance;
        }
    }

    void Update()
    {
        if (rangeX.x > rangeX.y)
        {
            m_IdealPanOffset.x = Mathf.Clamp(m_IdealPanOffset.x, rangeX.y, rangeX.x);
        }
        if (maxDistance > 0f)
        {
            m_IdealDistance = Mathf.Min(m_IdealDistance, maxDistance);
        }

        // Covering dt / timeLeft of the rest each frame arrives exactly when the time is up.
        float dt = Time.deltaTime;
        float step = m_MoveTimeLeft > dt ? dt / m_MoveTimeLeft : 1f;
        m_MoveTimeLeft = Mathf.Max(0f, m_MoveTimeLeft - dt);
        m_PanOffset = Vector3.Lerp(m_PanOffset, m_IdealPanOffset, step);
        m_Distance = Mathf.Lerp(m_Distance, m_IdealDistance, step);
        m_Rotation = Quaternion.Slerp(m_Rotation, m_IdealRotation, step);

        transform.rotation = m_Rotation;
        transform.position = TargetPosition + m_PanOffset - m_Rotation * Vector3.forward * m_Distance;
    }
}
