/*
 * Wraps one detail level as a state. Entering initializes the level's DynamicSceneManager with its
 * config and OnEnter callback. Staying refreshes it from the focus position and calls OnStay.
 * Exiting resets it and calls OnExit. The state id is maxRange truncated to int.
 */
using UnityEngine;

namespace ElneBex.Runtime
{
    public class LODState : StateBase
    {
        //动态场景管理器
        DynamicSceneManager m_DSManager;

        //聚焦点获取委托
        Vector3Function m_GetFocusPosition;

        //LOD等级数据
        LODData m_LODData;

        public LODState(LODData lodData, DynamicSceneManager dsManager, Vector3Function getFocusPosition)
        {
            m_LODData = lodData;
            m_DSManager = dsManager;
            m_GetFocusPosition = getFocusPosition;
            // CheckExitState compares against this id, so levels are told apart by their truncated
            // maxRange.
            m_State = (int)lodData.maxRange;
        }

        public override void OnEnterState()
        {
            m_DSManager.Initialize(m_LODData.arrayConfig, m_LODData.OnEnter, null);
        }

        public override void OnStayState()
        {
            // Refreshing only on even frame counts runs the manager refresh every other frame.
            if (Time.frameCount % 2 == 0)
            {
                if (m_GetFocusPosition != null)
                {
                    m_DSManager.Refresh(m_GetFocusPosition());
                }
            }

            if (m_LODData.OnStay != null) m_LODData.OnStay();
        }

        public override bool CheckExitState(int nextState)
        {
            return (nextState != m_State);
        }

        public override void OnExitState()
        {
            m_DSManager.Reset(false);
            if (m_LODData.OnExit != null) m_LODData.OnExit();
        }
    }
}
