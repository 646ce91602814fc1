/*
 * Chooses one of several detail levels by a distance from the GetDistance delegate. Each level
 * gets its own DynamicSceneManager on this GameObject. Initialize sorts the levels by maxRange,
 * creates one manager per level keyed by its list index, and enters the state for the current
 * distance. Update then drives that state every frame after UpdateDelayTime has run out. When
 * bAutoChangeState is set, it also re-checks the level at most once per SwitchInterValTime
 * seconds. Reset destroys the managers and stops the updates, and ChangeState(int) needs a current
 * state from Initialize.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ElneBex.Runtime
{
    public delegate float FloatFunction();
    public delegate Vector3 Vector3Function();

    public class LODManager : MonoBehaviour
    {
        //单个状态的切换间隔时间
        private float m_SwitchInterValTime;
        public float SwitchInterValTime { set { m_SwitchInterValTime = value; } }

        //更新延迟时间
        private float m_UpdateDelayTime;
        public float UpdateDelayTime { set { m_UpdateDelayTime = value; } }

        //即时更新状态
        private bool m_bAutoChangeState = false;
        public bool bAutoChangeState { set { m_bAutoChangeState = value; } }

        //LOD等级数据
        private List<LODData> m_ListData = new List<LODData>();

        //动态场景管理器
        private Dictionary<int, DynamicSceneManager> m_DynamicSceneManagerMap = new Dictionary<int, DynamicSceneManager>();

        //LOD等级状态机
        private LODState m_LODState = null;

        //上次切换LOD等级的时间
        private float m_LODInterValTime;

        private void Update()
        {
            // Nothing runs until Initialize has succeeded, and nothing runs after Reset.
            if (!m_bNeedRefresh) return;

            if (m_UpdateDelayTime > 0f)
            {
                // The delay counts down once per frame and is not restored, so later frames run
                // normally once it reaches zero or below.
                m_UpdateDelayTime = m_UpdateDelayTime - Time.deltaTime;
                return;
            }

            if (m_LODState != null)
            {
                m_LODState.OnStayState();
            }

            if (m_bAutoChangeState)
            {
                LODStateUpdate();
            }
        }

        private bool m_bNeedRefresh = false;
        private FloatFunction m_GetDistance = null;
        private Vector3Function m_GetFocusPosition = null;

        public void Initialize(LODData[] arrayLODData, FloatFunction GetDistance, Vector3Function GetFocusPosition)
        {
            if (arrayLODData == null)
            {
                Debug.LogError("arrayLODData is null");
                return;
            }

            if (GetDistance == null)
            {
                Debug.LogError("GetDistance delegate is null");
                return;
            }

            if (GetFocusPosition == null)
            {
                Debug.LogError("GetFocusPosition delegate is null");
                return;
            }

            Reset();

            //根据MaxRange 由小->大 排序
            System.Array.Sort(arrayLODData, (a, b) =>
            {
                return a.maxRange.CompareTo(b.maxRange);
            });

            for (int i = 0; i < arrayLODData.Length; i++)
            {
                LODData data = arrayLODData[i];

                // Camera-driven refresh is turned off because LODState refreshes the manager from
                // the focus position.
                DynamicSceneManager manager = gameObject.AddComponent<DynamicSceneManager>();
                manager.EachBlockRange = data.eachBlockRange;
                manager.InsideOffset = data.insideOffset;
                manager.ArrayAssetsNamePriority = data.arrayAssetsNamePriority;
                manager.bAutoRefreshByMainCamera = false;
                // The key matches the level's index in m_ListData, so one index selects both the
                // data and the manager.
                m_DynamicSceneManagerMap.Add(i, manager);

                m_ListData.Add(data);
            }

            m_GetDistance = GetDistance;
            m_GetFocusPosition = GetFocusPosition;

            int stateIndex = GetLODIndexByDistance(GetDistance());
            ChangeState(new LODState(m_ListData[stateIndex], m_DynamicSceneManagerMap[stateIndex], GetFocusPosition));

            m_bNeedRefresh = true;
        }

        /// <summary>
        /// Returns the first level whose maxRange exceeds the distance, or the last level
        /// otherwise. For maxRanges 50, 100 and 200, a distance of 30 gives 0, 100 gives 2, and 500
        /// gives 2. An empty list returns 0.
        /// </summary>
        public int GetLODIndexByDistance(float distance)
        {
            int finalIndex = 0;
            int listCount = m_ListData.Count;
            for (; finalIndex < listCount; finalIndex++)
            {
                if (distance < m_ListData[finalIndex].maxRange) break;

                // Without this stop, distances beyond every maxRange would return Count instead of
                // the last index.
                if (finalIndex == listCount - 1) break;
            }

            return finalIndex;
        }

        /// <summary>
        /// 重置状态
        /// </summary>
        public void Reset()
        {
            m_bNeedRefresh = false;

            var enumerator = m_DynamicSceneManagerMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                // Unity's Destroy on a component takes effect at the end of the frame, not
                // immediately.
                Destroy(current.Value);
            }
            m_DynamicSceneManagerMap.Clear();

            m_ListData.Clear();
            // The state is dropped without calling OnExitState, so that level's OnExit callback
            // does not fire here.
            m_LODState = null;
        }

        /// <summary>
        /// 修改模型状态
        /// </summary>
        /// <param name="index"></param>
        public void ChangeState(int index)
        {
            var count = m_ListData.Count;
            if (index < 0 || index >= count)
            {
                Debug.LogError("Index out of range. Length of LODData is " + count);
                return;
            }

            var data = m_ListData[index];
            // State ids are maxRange truncated to int, so choosing the level that is already
            // current does nothing.
            if (m_LODState.CheckExitState((int)data.maxRange))
            {
                ChangeState(new LODState(data, m_DynamicSceneManagerMap[index], m_GetFocusPosition));
            }
        }

        /// <summary>
        /// The old level exits first, so its manager is reset before the new level's manager
        /// initializes.
        /// </summary>
        private void ChangeState(LODState newStateBase)
        {
            if (m_LODState != null)
            {
                m_LODState.OnExitState();
            }

            m_LODState = newStateBase;
            m_LODState.OnEnterState();
        }

        /// <summary>
        /// 更新切换状态
        /// </summary>
        void LODStateUpdate()
        {
            //等LOD等级切换过了一定的冷却时间之后，开始更新（防抖动）
            if (Time.realtimeSinceStartup - m_LODInterValTime < m_SwitchInterValTime) return;

            int stateIndex = GetLODIndexByDistance(m_GetDistance());
            ChangeState(stateIndex);

            // The timestamp is renewed after every check, even when the level stays the same, so
            // checks happen at most once per interval.
            m_LODInterValTime = Time.realtimeSinceStartup;
        }
    }
}
