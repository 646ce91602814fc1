/*
 * Shows or hides a GameObject found by name or path, based on the distance between this transform
 * and a target. The target falls back to the main camera in Start, and BindTarget can replace it
 * at any time. Update checks once every waitFrame frames and caches the object once found. It
 * calls SetActive only when the state must change, and bReverse inverts the rule so the object
 * shows when far away.
 */
using UnityEngine;

/// <summary>
/// 自动隐藏自己标记的对象
/// </summary>
public class AutoHide : MonoBehaviour
{
    /// <summary>
    /// 要隐藏的对象的名称或者路径名称
    /// </summary>
    public string objectPathName;

    /// <summary>
    ///  隐藏距离
    /// </summary>
    public float distance = 100f;

    /// <summary>
    /// 目标对象
    /// </summary>
    public Transform target;

    /// <summary>
    /// 等待帧数
    /// </summary>
    public int waitFrame = 30;

    /// <summary>
    /// 反向显示隐藏（超过隐藏，不超过显示）
    /// </summary>
    public bool bReverse;

    private Transform m_Transform;

    private GameObject m_Object;

    private int m_CurrentFrame;

    void Start()
    {
        m_Transform = transform;

        if (target == null)
        {
            target = Camera.main.transform;
        }

        m_CurrentFrame = 0;
    }

    void Update()
    {
        if (target == null || string.IsNullOrEmpty(objectPathName))
        {
            return;
        }

        if (m_CurrentFrame++ < waitFrame)
        {
            return;
        }

        // 查找对象
        if (m_Object == null)
        {
            GameObject obj = GameObject.Find(objectPathName);
            if (obj != null)
            {
                m_Object = obj;
            }

            if (m_Object == null)
            {
                return;
            }
        }

        // Closer than distance means active; exactly at distance counts as far.
        bool bActive = Vector3.Distance(m_Transform.position, target.position) < distance;

        if (bReverse)
        {
            bActive = !bActive;
        }

        if (m_Object.activeSelf != bActive)
        {
            m_Object.SetActive(bActive);
        }

        // With waitFrame 30 the counter is 31 after a check and wraps to 1, so later checks come
        // every 30 frames.
        m_CurrentFrame %= waitFrame;
    }

    /// <summary>
    /// 绑定目标物体
    /// </summary>
    /// <param name="target">目标物体</param>
    public void BindTarget(Transform target)
    {
        this.target = target;
    }
}
