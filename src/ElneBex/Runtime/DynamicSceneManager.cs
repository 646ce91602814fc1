/*
 * Streams a scene by grid cell around a moving point. Scene config JSON files are loaded
 * asynchronously through XResourceManager and cached by name. Each config is then built into a
 * GameObject hierarchy whose leaf objects each carry a DynamicSceneObject. The leaves are
 * reordered so that priority assets, matched by name prefix, come first, and are then binned by
 * world X/Z position into a 2D grid of lists, one list per cell. Refresh maps a position to a
 * cell, collects the square of cells within InsideOffset of it, and flips Visible only on cells
 * that enter or leave that square. A LoadingState field orders the calls: Initialize needs
 * Unloaded, Refresh and Update act only once Loaded, and Reset tears everything down back to
 * Unloaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace ElneBex.Runtime {
    /// <summary>
    /// Lives on a GameObject so Unity drives Update and OnDestroy; OnDestroy runs Reset, which
    /// destroys every root built here.
    /// </summary>
    public class DynamicSceneManager : MonoBehaviour {

        /// <summary>
        /// Side length of one square cell in world units on X and Z. BuildSceneGroups and Refresh
        /// both divide by it with integer division, so it must be positive, and it must not change
        /// between building the grid and refreshing it.
        /// </summary>
        [Tooltip("场景资源格子大小")] [SerializeField] private int m_EachBlockRange = 5;      //场景资源格子大小
        /// <summary>
        /// Half-width in cells of the visible square: with 5, cells from center-5 to center+5 on
        /// each axis are shown, an 11 by 11 block clamped to the grid.
        /// </summary>
        [Tooltip("以玩家为中心加载的范围")] [SerializeField] private int m_InsideOffset = 5;      //以玩家为中心加载的范围

        public int EachBlockRange {
            get { return m_EachBlockRange; }
            set {
                if (m_EachBlockRange == value) return;
                // A new size is accepted only while not Loaded, because the grid and m_SceneOffset
                // were built with the old size; while Loaded the value is rejected with an error.
                if (m_State != LoadingState.Loaded) {
                    m_EachBlockRange = value;
                    return;
                }
                Debug.LogError("DynamicSceneManager is running.", gameObject);
            }
        }

        public int InsideOffset {
            get { return m_InsideOffset; }
            set {
                // Takes effect at the next Refresh that reaches a different cell; Refresh returns
                // early while the cell is unchanged, so the visible square keeps its old size
                // until then.
                if (m_InsideOffset == value) return;
                m_InsideOffset = value;
            }
        }

        /// <summary>
        /// Transform whose position drives RefreshCameraLocation; if left null it is filled from
        /// Camera.main on first use and then kept.
        /// </summary>
        public Transform cameraTrans;

        //存储之前已经加载过得场景配置数据
        private Dictionary<string, SceneConfig> m_DicSceneConfig = new Dictionary<string, SceneConfig>();
        //用于存放所有场景模型的根节点
        private Dictionary<string, GameObject> m_DicRoot = new Dictionary<string, GameObject>();
        //场景分组根节点，用于控制显示与隐藏
        private List<DynamicSceneObject>[][] m_ArraySceneGroupRoot;
        //当前激活的场景对象X坐标节点
        private int m_lastListGroupRootX;
        //当前激活的场景对象Z坐标节点
        private int m_lastListGroupRootZ;
        /// <summary>
        /// Grid size in cells along X and Z, set by BuildSceneGroups; every loop over
        /// m_ArraySceneGroupRoot is bounded by these.
        /// </summary>
        private int m_LengthX;
        private int m_LengthZ;
        private int m_StartX;
        private int m_LastNumX;
        private int m_StartZ;
        private int m_LastNumZ;

        //最后被激活显示的资源组列表
        private HashSet<List<DynamicSceneObject>> m_hashLastActiveSceneGroup = new HashSet<List<DynamicSceneObject>>();

        //场景偏移量
        private Vector3 m_SceneOffset;
        public float MinDistance { get { return m_minDistance; } }
        public PointData NearestPointData { get { return m_NearestPointData; } }
        public int NearestIndex { get { return m_NearestIndex; } }

        //加载状态
        private LoadingState m_State;
        private float m_minDistance;
        private PointData m_NearestPointData;
        private int m_NearestIndex;

        /// <summary>
        /// Write-only switch; when true, Update calls RefreshCameraLocation every frame once
        /// loading has finished.
        /// </summary>
        public bool bAutoRefreshByMainCamera { set { m_bAutoRefreshByMainCamera = value; } }
        private bool m_bAutoRefreshByMainCamera;

        //接受资源目录(优先加载and优先显示的资源目录)
        public string[] ArrayAssetsNamePriority { get { return m_ArrayAssetsNamePriority; } set { m_ArrayAssetsNamePriority = value; } }
        /// <summary>
        /// Prefixes read by SortByPriority when the scene is built, so they must be set before the
        /// last config finishes loading to affect ordering.
        /// </summary>
        private string[] m_ArrayAssetsNamePriority;

        /// <summary>
        /// True while configs are still loading or being built, or while any object in the
        /// currently shown cells reports State Loading; objects in hidden cells are not checked.
        /// </summary>
        public bool bIsLoading {
            get {
                //如果当前还在加载中
                if (m_State != LoadingState.Loaded) {
                    return true;
                }

                //如果还有资源组在加载中
                foreach (List<DynamicSceneObject> group in m_hashLastActiveSceneGroup) {
                    int length = group.Count;
                    //检查资源组中每个资源的准备状态
                    for (int i = 0; i < length; i++) {
                        if (group[i].State == LoadingState.Loading) {
                            return true;
                        }
                    }
                }


                return false;
            }
        }

        //刷新摄像机位置,获取摄像机位置，显示该对应位置对应的资源组
        public void RefreshCameraLocation() {
            // Falls back to Camera.main and caches its transform, so later calls keep using that
            // camera even if the main camera changes.
            if (cameraTrans == null) {
                if (Camera.main == null) {
                    Debug.LogError("Main camera is null!");
                    return;
                }
                cameraTrans = Camera.main.transform;
            }

            if (cameraTrans == null) {
                Debug.LogError("Camera has not been assigned!");
                return;
            }

            Refresh(cameraTrans.position);
        }

        /// <summary>
        /// Does nothing until Loaded. When the cell has changed, it swaps the visible set: groups
        /// leaving the square are hidden first, then groups entering it are shown, and groups in
        /// both sets are never touched.
        /// </summary>
        public void Refresh(Vector3 position) {
            if (m_State != LoadingState.Loaded) {
                return;
            }

            // Subtracting m_SceneOffset puts the grid origin at zero, and the float is truncated
            // before the integer division. Example: x 27.8, offset 5 and cell size 5 give
            // (int)22.8 = 22, then 22 / 5 = 4.
            int x = (int)(position.x - m_SceneOffset.x) / m_EachBlockRange;
            int z = (int)(position.z - m_SceneOffset.z) / m_EachBlockRange;
            // Same cell as last time means the visible set cannot have changed.
            if (x == m_lastListGroupRootX && z == m_lastListGroupRootZ) {
                return;
            }

            // Starts the recursive square growth at ring 0 with the full InsideOffset budget.
            HashSet<List<DynamicSceneObject>> visibleGroups = GetAreasFromCenter(x, z, 0, m_InsideOffset);

            //先隐藏
            foreach (List<DynamicSceneObject> group in m_hashLastActiveSceneGroup) {
                // Groups still in the new set are skipped, so they never flicker off and back on.
                if (visibleGroups.Contains(group)) {
                    continue;
                }
                // 将原本显示的资源组设置为不显示
                int length = group.Count;
                for (int i = 0; i < length; i++) {
                    group[i].Visible = false;
                }
            }

            //再显示
            foreach (List<DynamicSceneObject> group in visibleGroups) {
                // Groups that were already shown stay as they are.
                if (m_hashLastActiveSceneGroup.Contains(group)) {
                    continue;
                }
                int length = group.Count;
                for (int i = 0; i < length; i++) {
                    group[i].Visible = true;
                }
            }

            //更新最近显示的数据
            m_lastListGroupRootX = x;
            m_lastListGroupRootZ = z;

            //保存显示数据
            m_hashLastActiveSceneGroup = visibleGroups;
        }

        private void Update() {
            if (m_State != LoadingState.Loaded)    //如果没有加载完成结束，则退出
                return;

            //每帧实时更新
            if (m_bAutoRefreshByMainCamera)
                RefreshCameraLocation();
        }

        /// <summary>
        /// 销毁时，要清空遍历的节点
        /// </summary>
        void OnDestroy() {
            Reset(false);
        }

        //重置
        public void Reset(bool bClearConfig = false) {
            //清除遍历存储
            if (m_ArraySceneGroupRoot != null) {
                // Disposes each DynamicSceneObject in every cell and empties each list before the
                // grid is dropped.
                for (int i = 0; i < m_ArraySceneGroupRoot.Length; i++) {
                    var column = m_ArraySceneGroupRoot[i];
                    for (int j = 0; j < column.Length; j++) {
                        var objList = column[j];
                        int count = objList.Count;
                        for (int k = 0; k < count; k++) {
                            objList[k].Dispose();
                        }
                        objList.Clear();
                    }
                }

                m_ArraySceneGroupRoot = null;
            }

            //清空当前页面所有节点
            foreach (var obj in m_DicRoot) {
                // Each root owns the whole tree built for its config, point groups included, so
                // destroying the roots removes every created object.
                GameObject.Destroy(obj.Value);
            }
            m_DicRoot.Clear();

            // Configs stay cached by default, so a later Initialize with the same names skips the
            // async text load.
            if (bClearConfig) {
                //清空已经加载的场景管理配置文件
                m_DicSceneConfig.Clear();
            }

            //重置重要数据
            m_lastListGroupRootX = int.MinValue;
            // MinValue can never be a real cell index, so the next Refresh never matches it and
            // always rebuilds the visible set.
            m_lastListGroupRootZ = int.MinValue;
            m_StartX = int.MaxValue;
            m_LastNumX = int.MinValue;
            m_StartZ = int.MaxValue;
            m_LastNumZ = int.MinValue;

            // Runs only after the scene objects have been disposed and their GameObjects
            // destroyed.
            XResourceManager.Instance.DisposeImmediate();

            // Only after this can Initialize run again.
            m_State = LoadingState.Unloaded;
        }

        /// <summary>
        /// 初始化，加载场景配置文件并生成场景
        /// </summary>
        public void Initialize(string[] arrayConfigName, Action<DynamicSceneObject[]> OnLoaded = null, Action<string> OnLoadFailed = null) {

            // Only Unloaded is accepted; a manager that is Loaded or still Loading must go through
            // Reset first.
            if (m_State != LoadingState.Unloaded) {
                Debug.LogError("Can not initialize DynamicSceneManager again while it's loading.");
                return;
            }

            // A null array fails without leaving Unloaded, so Initialize can be called again.
            if (arrayConfigName == null) {
                if (OnLoadFailed != null) {
                    OnLoadFailed("arrayConfigName == null");
                }
                return;
            }

            m_State = LoadingState.Loading;

            int length = arrayConfigName.Length;
            // countLeft counts configs not yet in the cache. Cached ones decrement it at once and
            // each async load decrements it in its callback, so the scene is built only by
            // whichever step brings it to zero. An empty array never decrements it, so the state
            // stays Loading and OnLoaded is not called.
            int countLeft = length;

            for (int i = 0; i < length; i++) {
                SceneConfig config = null;
                if (m_DicSceneConfig.TryGetValue(arrayConfigName[i], out config)) {
                    // When every config was already cached, the scene is built synchronously
                    // inside Initialize.
                    if (--countLeft == 0) {
                        //执行加载完成事件
                        var objArray = Deserialize(arrayConfigName);
                        if (OnLoaded != null) {
                            OnLoaded(objArray);
                        }
                    }
                }
                else {
                    // Copying the name into a loop-local gives each callback its own value; the
                    // for variable i is shared across iterations and would have moved on by the
                    // time the callback runs.
                    var path = arrayConfigName[i];
                    XResourceManager.Instance.LoadTextAsync(path, delegate (string text) {
                        config = JsonUtility.FromJson<SceneConfig>(text);

                        // A parse failure reports through OnLoadFailed without decrementing
                        // countLeft, so the scene is not built and the state remains Loading until
                        // Reset.
                        if (config == null) {
                            Debug.LogError("Serialized failed! " + path);
                            if (OnLoadFailed != null) {
                                OnLoadFailed("Serialized failed! " + path);
                            }
                        }
                        else {
                            // Caching here lets later Initialize calls with this name skip the
                            // load.
                            m_DicSceneConfig.Add(path, config);
                            if (--countLeft == 0) {
                                //执行加载完成事件
                                var objArray = Deserialize(arrayConfigName);
                                if (OnLoaded != null) {
                                    OnLoaded(objArray);
                                }
                            }
                        }
                    }, null);
                }
            }
        }

        //隐藏或显示
        public void SetAllVisible(bool bShow) {
            // Requires a built grid. It leaves m_hashLastActiveSceneGroup untouched, so a later
            // Refresh only toggles groups that differ from the last refreshed set and leaves the
            // others as set here.
            for (int i = 0; i < m_LengthX; i++) {
                for (int j = 0; j < m_LengthZ; j++) {
                    var arraySceneObject = m_ArraySceneGroupRoot[i][j];
                    int lenSceneObject = arraySceneObject.Count;
                    for (int k = 0; k < lenSceneObject; k++) {
                        arraySceneObject[k].Visible = bShow;
                    }
                }
            }

        }

        //反序列化 
        private DynamicSceneObject[] Deserialize(string[] arrayConfigName) {

            // Order matters: sorting before BuildSceneGroups puts priority assets first inside
            // each cell list, which is the order in which Refresh and SetAllVisible set Visible.
            DynamicSceneObject[] arrayObj = SortByPriority(CreateScene(arrayConfigName));

            BuildSceneGroups(arrayObj);

            // Loaded is set even when BuildSceneGroups returned early, so Refresh and Update start
            // acting after any build attempt.
            if (m_State != LoadingState.Loaded) {
                m_State = LoadingState.Loaded;
            }

            return arrayObj;
        }

        //输出错误日志
        private void ShowError(string message) {
            Debug.LogError(message);
        }

        //生成场景
        private DynamicSceneObject[] CreateScene(string[] arrayConfigName) {
            // Null or empty input yields null rather than an empty array.
            if (arrayConfigName == null) {
                return null;
            }
            if (arrayConfigName.Length == 0) {
                return null;
            }
            List<DynamicSceneObject> list = new List<DynamicSceneObject>();
            int arrayLength = arrayConfigName.Length;
            for (int i = 0; i < arrayLength; i++) {
                var configName = arrayConfigName[i];
                SceneConfig objConfig = null;
                // Names missing from the cache are logged and skipped, and the remaining configs
                // are still built.
                if (!m_DicSceneConfig.TryGetValue(configName, out objConfig)) {
                    Debug.LogError("Can not find scene config " + configName);
                    continue;
                }
                var rootObj = new GameObject(configName);
                // Registered under the config name so Reset can destroy the whole tree.
                m_DicRoot.Add(configName, rootObj);
                Transform rootTrans = rootObj.transform;
                //判断是否有变换属性
                if (objConfig.rootPosition != Vector3.zero && rootTrans.position != objConfig.rootPosition) {
                    rootTrans.position = objConfig.rootPosition;
                }
                if (objConfig.rootRotation != Vector3.zero && rootTrans.eulerAngles != objConfig.rootRotation) {
                    rootTrans.eulerAngles = objConfig.rootRotation;
                }
                if (objConfig.rootScale != Vector3.zero && rootTrans.localScale != objConfig.rootScale) {
                    rootTrans.localScale = objConfig.rootScale;
                }
                //创建场景模型根节点，方便同时旋转
                var modelRootObj = new GameObject(objConfig.modelRoot);
                var modelRootTrans = modelRootObj.transform;
                modelRootTrans.SetParent(rootTrans);

                //根据SceneObject表中的数据Prefab 并实例化所有节点
                {
                    int length = objConfig.arraySceneObjectRootData.Length;
                    for (int j = 0; j < length; j++) {
                        var sceneObj = objConfig.arraySceneObjectRootData[j];

                        var subRootTrans = new GameObject(sceneObj.objName).transform;
                        SetLocalTransform(subRootTrans, modelRootTrans, sceneObj.position, sceneObj.rotation, sceneObj.scale);

                        int countSceneObject = sceneObj.arraySceneObjectData.Length;
                        for (int z = 0; z < countSceneObject; z++) {
                            //这是一个组合对象,tempSceneObject是组合对象中的子对象
                            var sceneObject = sceneObj.arraySceneObjectData[z];
                            // Each asset gets an empty placeholder with a DynamicSceneObject. It
                            // is placed in the hierarchy now so that its world position, which
                            // includes the root transform, is final when BuildSceneGroups reads
                            // it.
                            var tempObject = new GameObject(sceneObject.assetName);//预先创建，为了设置父类进行场景移动
                            var script = tempObject.AddComponent<DynamicSceneObject>();
                            script.Initialize(sceneObject.assetName, false);
                            var objTrans = tempObject.transform;
                            SetLocalTransform(objTrans, subRootTrans, sceneObject.position, sceneObject.rotation, sceneObject.scale);
                            //加入列表   实例化好一个则加入一个
                            list.Add(script);
                        }
                    }
                }

                //地点处理
                {
                    // Points only become empty transforms under the root; they are not in the
                    // returned list, so they are never binned or toggled.
                    int length = objConfig.arrayPointDataGroup.Length;
                    for (int j = 0; j < length; j++) {
                        //实例化地点组
                        var pointGroup = objConfig.arrayPointDataGroup[j];
                        var pointGroupObj = new GameObject(pointGroup.pointRootName);

                        var pointGroupTrans = pointGroupObj.transform;
                        //设置group点的父类为总的根节点
                        pointGroupTrans.SetParent(rootTrans);
                        // Point groups always get scale one, and individual points get only a
                        // position.
                        SetLocalTransform(pointGroupTrans, rootTrans, pointGroup.pointRootPosition, pointGroup.pointRootRotation, Vector3.one);
                        int pointCount = pointGroup.arrayPointData.Length;
                        for (int t = 0; t < pointCount; t++) {
                            var pointData = pointGroup.arrayPointData[t];
                            var pointRootTrans = new GameObject(pointData.name).transform;
                            SetLocalTransform(pointRootTrans, pointGroupTrans, pointData.position, Vector3.zero, Vector3.one);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Computes the X/Z bounding box of all object world positions, sizes a grid that covers it
        /// with one cell of margin on each side, then drops each object into the cell that contains
        /// it.
        /// </summary>
        private void BuildSceneGroups(DynamicSceneObject[] arrayObj) {
            if (arrayObj == null) {
                return;
            }
            if (arrayObj.Length == 0) {
                return;
            }
            int lenObj = arrayObj.Length;
            // Min and max start from the first object, so the loop begins at index 1.
            Vector3 max = arrayObj[0].transform.position;
            Vector3 min = max;

            for (int i = 1; i < lenObj; i++) {
                Transform objTrans = arrayObj[i].transform;
                //直接计算出4个边界坐标
                if (objTrans.position.x > max.x) {
                    max.x = objTrans.position.x;
                }
                if (objTrans.position.z > max.z) {
                    max.z = objTrans.position.z;
                }
                if (objTrans.position.x < min.x) {
                    min.x = objTrans.position.x;
                }
                if (objTrans.position.z < min.z) {
                    min.z = objTrans.position.z;
                }
            }

            //使可显示坐标都为正
            // One extra cell of margin is kept below the minimum. For example, min x 12 with cell
            // size 5 gives 12 / 5 - 1 = 1, so the offset is 5.
            int startX = (int)min.x / m_EachBlockRange - 1;
            int startZ = (int)min.z / m_EachBlockRange - 1;

            //以显示整个房间来获得偏移，可对摄像机可视区域的数据进行扩展
            m_SceneOffset = new Vector3(startX * m_EachBlockRange, 0, startZ * m_EachBlockRange);

            // Example: max x 48 with cell size 5 gives 48 / 5 + 1 = 10; with startX 1 from the min
            // example, m_LengthX is 9 and the grid spans x 5 to 50.
            int endX = (int)max.x / m_EachBlockRange + 1;
            int endZ = (int)max.z / m_EachBlockRange + 1;

            //进行木块总数量感知
            m_LengthX = endX - startX;
            m_LengthZ = endZ - startZ;

            // A non-positive length leaves the grid unbuilt, yet Deserialize still marks the
            // manager Loaded.
            if (m_LengthX <= 0) {
                Debug.LogError("m_LengthX must be greater than 0!");
                return;
            }
            if (m_LengthZ <= 0) {
                Debug.LogError("m_LengthZ must be greater than 0!");
                return;
            }

            //构造二维最大场景数组（这样就可以循环遍历了）
            //初始化一整个已有的场景节点数据宽高(一个场景的宽度和高度和数目，宽度格子，高度格子)
            m_ArraySceneGroupRoot = new List<DynamicSceneObject>[m_LengthX][];
            for (int i = 0; i < m_LengthX; i++) {
                m_ArraySceneGroupRoot[i] = new List<DynamicSceneObject>[m_LengthZ];
                for (int j = 0; j < m_LengthZ; j++) {
                    m_ArraySceneGroupRoot[i][j] = new List<DynamicSceneObject>();
                }
            }

            //把所有资源，根据他们的x,z坐标，放入二维数组对应的格子中
            for (int i = 0; i < lenObj; i++) {
                var objTrans = arrayObj[i].transform;
                // Uses the same truncate-then-divide mapping as Refresh, so an object and a camera
                // at the same spot land in the same cell. Example: x 48 with offset 5 and size 5
                // gives 43 / 5 = 8.
                var x = (int)(objTrans.position.x - m_SceneOffset.x) / m_EachBlockRange;
                // Objects past the far edge are logged and left out of every cell, so no Refresh
                // ever shows or hides them.
                if (x >= m_LengthX) {
                    Debug.LogError(String.Format("x >= m_LengthX : {0} >= {1}. Ignore gameObject : {2}.", x, m_LengthX, objTrans.name));
                    continue;
                }

                var z = (int)(objTrans.position.z - m_SceneOffset.z) / m_EachBlockRange;
                if (z >= m_LengthZ) {
                    Debug.LogError(String.Format("z >= m_LengthZ : {0} >= {1}. Ignore gameObject : {2}.", z, m_LengthZ, objTrans.name));
                    continue;
                }

                m_ArraySceneGroupRoot[x][z].Add(arrayObj[i]);
            }
        }

        //获取以某个资源组为中心offset范围内的，均匀分布的资源组列表
        private HashSet<List<DynamicSceneObject>> GetAreasFromCenter(int centerX, int centerZ, int offset, int insideoffset, HashSet<List<DynamicSceneObject>> _hashSet = null) {
            //获得初始话的或者之前已经得到的结果数据（通过递归创建,新的结果）
            if (_hashSet == null)
                _hashSet = new HashSet<List<DynamicSceneObject>>();

            //当前边界处理和下次边界的计算
            int minOffsetRootX = centerX - offset;
            int maxOffsetRootX = centerX + offset;
            int minOffsetRootZ = centerZ - offset;
            int maxOffsetRootZ = centerZ + offset;

            //如果当前偏移量能覆盖整个物体部分
            //如果当前偏移量超出范围，则退出递归
            if ((minOffsetRootX < 0 && minOffsetRootZ < 0
                && maxOffsetRootX > m_LengthX
                 && maxOffsetRootZ > m_LengthZ)
                || insideoffset-- < 0) {
                return _hashSet;
            }

            //如果有偏移，则获得当前范围内的所有资源组信息，并存储
            //确真实数据,超出最大范围肯定不可以，小于0的就应该为原点
            minOffsetRootX = minOffsetRootX < 0 ? 0 : minOffsetRootX;
            minOffsetRootZ = minOffsetRootZ < 0 ? 0 : minOffsetRootZ;

            maxOffsetRootX = maxOffsetRootX > m_LengthX - 1 ? m_LengthX - 1 : maxOffsetRootX;
            maxOffsetRootZ = maxOffsetRootZ > m_LengthZ - 1 ? m_LengthZ - 1 : maxOffsetRootZ;

            for (int i = minOffsetRootX; i <= maxOffsetRootX; i++) {
                // A range that collapses to one column or row is skipped. At offset 0 the square
                // is the lone center cell, so that call adds nothing and the center first comes in
                // at offset 1; a grid one cell wide on an axis gets no cells here.
                if (i == minOffsetRootX && i == maxOffsetRootX) {
                    continue;
                }
                for (int j = minOffsetRootZ; j <= maxOffsetRootZ; j++) {
                    if (j == minOffsetRootZ && j == maxOffsetRootZ) {
                        continue;
                    }
                    _hashSet.Add(m_ArraySceneGroupRoot[i][j]);
                }
            }

            //偏移量加1,进行递归
            return GetAreasFromCenter(centerX, centerZ, ++offset, insideoffset, _hashSet);
        }

        //变换
        private void SetLocalTransform(Transform _ts, Transform _pTs, Vector3 _v3LPos, Vector3 _v3LRotate, Vector3 _v3Scale) {
            if (_ts == null) {
                Debug.LogError("objTrans is null!");
                return;
            }
            if (_pTs == null) {
                Debug.LogError("parent is null!");
                return;
            }
            // SetParent keeps the world pose, so the local values are written afterwards to make
            // the given numbers the exact local rotation, position and scale.
            _ts.SetParent(_pTs);
            _ts.localEulerAngles = _v3LRotate;
            _ts.localPosition = _v3LPos;
            _ts.localScale = _v3Scale;
        }

        //按照指定的资源名称前缀，把优先的资源排到数组前面
        private DynamicSceneObject[] SortByPriority(DynamicSceneObject[] _sceneArray) {
            // Without prefixes the array comes back unchanged.
            if (m_ArrayAssetsNamePriority == null) {
                return _sceneArray;
            }
            if (m_ArrayAssetsNamePriority.Length == 0) {
                return _sceneArray;
            }
            DynamicSceneObject tempObj;
            int length = _sceneArray.Length;
            //k为下一个优先资源要放入的位置
            for (int i = 0, k = 0; i < length; i++) {
                tempObj = _sceneArray[i];
                int priorityCount = m_ArrayAssetsNamePriority.Length;
                for (int j = 0; j < priorityCount; j++) {
                    // A match on any prefix counts once; the break skips the remaining prefixes,
                    // and a prefix's place in the array does not rank objects.
                    if (tempObj.AssetName.StartsWith(m_ArrayAssetsNamePriority[j])) {
                        //如果在迭代数据之前出现的位置，则交换位置
                        if (k != i) {
                            _sceneArray[i] = _sceneArray[k];
                            _sceneArray[k] = tempObj;
                        }
                        k++;
                        break;
                    }
                }
            }

            return _sceneArray;
        }

        //隐藏或者显示场景组对象
        private void SetGroupVisible(int _x, int _z, bool bVisible) {
            //获得对应组信息
            List<DynamicSceneObject> list = m_ArraySceneGroupRoot[_x][_z];
            // Indices are not checked here; the grid must be built and the cell must lie inside
            // m_LengthX by m_LengthZ.
            int count = list.Count;
            for (int i = 0; i < count; i++) {
                list[i].Visible = bVisible;
            }
        }
    }
}
