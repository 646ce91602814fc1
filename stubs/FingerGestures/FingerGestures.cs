// Stand-in for the FingerGestures plug-in: the gesture manager component, with only the members
// the viewer calls (the global touch filter, the instance's finger count and the finger lookup).
// No input device is read here, so no gesture is ever raised.
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    /// <summary>
    /// Decides whether a touch (or mouse button) at a screen position reaches the gestures.
    /// </summary>
    public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

    /// <summary>
    /// One tracked finger. The callers only fetch it.
    /// </summary>
    public class Finger
    {
    }

    private const int FingerCount = 5;

    public static GlobalTouchFilterDelegate GlobalTouchFilter;

    public static FingerGestures Instance { get; private set; }

    private Finger[] m_Fingers;

    public int MaxFingers
    {
        get { return m_Fingers.Length; }
    }

    /// <summary>
    /// The finger of that index, or null when there is no gesture manager or no such finger.
    /// </summary>
    public static Finger GetFinger(int index)
    {
        if (Instance == null || index < 0 || index >= Instance.m_Fingers.Length)
        {
            return null;
        }
        return Instance.m_Fingers[index];
    }

    void Awake()
    {
        m_Fingers = new Finger[FingerCount];
        for (int i = 0; i < m_Fingers.Length; i++)
        {
            m_Fingers[i] = new Finger();
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
