/*
 * Loads prefabs, text files and scenes from asset bundles through one MonoBehaviour that persists
 * across scene loads. Initialize finds or creates the host object, then a coroutine points
 * AssetBundleManager at a local folder or a remote URL and loads the manifest before calling back.
 * Each Load method builds a bundle asset name and hands a request to AddQueue. AddQueue runs a
 * limited number of requests at once in m_LoadingList and parks the rest in m_LoadingQueue. When a
 * request finishes, OnLoaded disposes it and promotes the head of the queue, and queueing also
 * pauses while an unused-asset unload is running.
 */
using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElneBex.Runtime
{
    public class XResourceManager : MonoBehaviour
    {
        public const string EXTENSION_PREFAB = ".prefab";
        public const string EXTENSION_JSON = ".json";
        public const string EXTENSION_SCENE = ".unity";

        private static XResourceManager s_Instance;
        public static XResourceManager Instance { get { return s_Instance; } }

        #region Initialize methods

        /// <summary>
        /// The wrapper lambda lets the coroutine invoke OnLoaded without a null check, while a null
        /// OnInitialize is still tolerated.
        /// </summary>
        public static void Initialize(DataPathType dataPathType = DataPathType.StreamingAssetsPath, Action OnInitialize = null, bool debugEnabled = false)
        {
            XResourceManager resourceManager = GetResourceManager();
            resourceManager.StartCoroutine(resourceManager.OnLoadAssetsManifest(dataPathType, () => { OnInitialize?.Invoke(); }, debugEnabled));
        }

        public static void Initialize(string url, Action OnInitialize = null, Action OnNetworkNotAvailable = null, bool debugEnabled = false)
        {
            XResourceManager resourceManager = GetResourceManager();
            resourceManager.StartCoroutine(resourceManager.LoadAssetsManifest(url, () => { OnInitialize?.Invoke(); }, OnNetworkNotAvailable, debugEnabled));
        }

        /// <summary>
        /// Reuses a GameObject named after the class, and its component if present, so repeated
        /// Initialize calls do not create duplicate managers; AddComponent triggers Awake, which
        /// sets Instance.
        /// </summary>
        private static XResourceManager GetResourceManager()
        {
            XResourceManager resourceManager = null;
            var go = GameObject.Find(nameof(XResourceManager));
            if (go == null)
            {
                go = new GameObject(nameof(XResourceManager));
            }

            resourceManager = go.GetComponent<XResourceManager>();
            if (resourceManager == null)
            {
                resourceManager = go.AddComponent<XResourceManager>();
            }

            return resourceManager;
        }
        #endregion

        #region Loading Queue
        /// <summary>
        /// True while any request is running or waiting, and used by CheckIsLoading to refuse
        /// re-initialization and DisposeImmediate.
        /// </summary>
        public bool IsLoading { get { return m_LoadingList.Count > 0 || m_LoadingQueue.Count > 0; } }

        public Action OnNetworkNotAvailable
        {
            get { return m_OnNetworkNotAvailable; }
            set
            {
                // The new handler is still assigned after the error is logged.
                if (m_OnNetworkNotAvailable != null) Debug.LogError("OnNetworkNotAvailable has been replaced but it's not null!");
                m_OnNetworkNotAvailable = value;
            }
        }

        private Action m_OnNetworkNotAvailable;
        private List<XLoadingRequest> m_LoadingQueue = new List<XLoadingRequest>();
        private List<XLoadingRequest> m_LoadingList = new List<XLoadingRequest>();
        /// <summary>
        /// Upper bound on how many requests AddQueue lets run at the same time; it is set in Awake.
        /// </summary>
        private List<XLoadingRequest> m_DisposableList;
        private int m_LoadingCountEachFrame;
        /// <summary>
        /// Non-null only while the unused-asset unload coroutine runs, and while it is set AddQueue
        /// queues every request instead of starting it.
        /// </summary>
        private IEnumerator m_Enumerator;
        private StringBuilder m_StringBuilder = new StringBuilder();

        public int DisposeWaitTime
        {
            get { return AssetBundleManager.DisposeWaitTime; }
            // Negative values are clamped to 0.
            set { AssetBundleManager.DisposeWaitTime = value < 0 ? 0 : value; }
        }

        public bool AutoUnloadAssets
        {
            get { return AssetBundleManager.AutoUnloadAssets; }
            set { AssetBundleManager.AutoUnloadAssets = value; }
        }

        [SerializeField]
        public bool m_DebugEnabled;

        private float m_LoadingBeginTime;
        private bool m_IsRemoteMode;

        private void Awake()
        {
            s_Instance = this;
            // Half the core count is clamped, so 8 cores give 4 and 2 cores give 1, which is
            // raised to 2; on WebGL, 8 cores give 4, which is capped to 2.
            int processorCount = SystemInfo.processorCount;
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                m_LoadingCountEachFrame = Mathf.Clamp(processorCount / 2, 1, 2);
            }
            else
            {
                m_LoadingCountEachFrame = Mathf.Clamp(processorCount / 2, 2, 4);
            }
        }

        private IEnumerator OnLoadAssetsManifest(DataPathType dataPathType, Action OnLoaded = null, bool debugEnabled = false)
        {
            // Re-initializing while requests are pending is refused, and OnLoaded is never called.
            if (CheckIsLoading())
            {
                yield break;
            }

            m_DebugEnabled = debugEnabled;
            // Keeps the manager and its running coroutines alive across scene changes.
            DontDestroyOnLoad(gameObject);

            var remoteAssetsPath = string.Empty;
            if (dataPathType == DataPathType.StreamingAssetsPath)
            {
                remoteAssetsPath = Utility.AppendFileProtocal(Utility.GetStreamingAssetsPath(), true);
            }
            else if (dataPathType == DataPathType.PersistentDataPath)
            {
                remoteAssetsPath = Utility.AppendFileProtocal(Utility.GetPersistentDataPath(), false);
            }
            AssetBundleManager.SetSourceAssetBundleURL(remoteAssetsPath);
            AssetBundleManager.IsLoadingFromLocal = true;

            // A null operation skips waiting, and the manifest check below then decides success.
            var assetbundleLoadManifestOperation = AssetBundleManager.Initialize();
            if (assetbundleLoadManifestOperation != null)
            {
                yield return StartCoroutine(assetbundleLoadManifestOperation);
            }

            // Local mode disables the per-request network check in AddQueue.
            m_IsRemoteMode = false;

            // On failure only an error is logged, and the caller's callback is not invoked.
            if (AssetBundleManager.AssetBundleManifestObject != null)
            {
                OnLoaded?.Invoke();
            }
            else
            {
                Debug.LogError("Load AssetBundleManifest failed!");
            }
        }

        private IEnumerator LoadAssetsManifest(string url, Action OnLoaded, Action OnNetworkNotAvailable = null, bool debugEnabled = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("URL is null or empty.");
                yield break;
            }

            if (CheckIsLoading())
            {
                yield break;
            }

            // Network availability is checked before any state is changed, so an offline attempt
            // leaves the manager untouched.
            if (!IsNetworkAvailable())
            {
                OnNetworkNotAvailable?.Invoke();
                yield break;
            }

            m_DebugEnabled = debugEnabled;
            DontDestroyOnLoad(gameObject);
            // The bundle root becomes the given URL followed by /AssetBundles/, so the URL is
            // expected without a trailing slash.
            AssetBundleManager.SetSourceAssetBundleURL($"{url}/AssetBundles/");
            AssetBundleManager.IsLoadingFromLocal = false;

            var assetbundleLoadManifestOperation = AssetBundleManager.Initialize();
            if (assetbundleLoadManifestOperation != null)
            {
                yield return StartCoroutine(assetbundleLoadManifestOperation);
            }

            m_IsRemoteMode = true;
            // Stores the handler so later AddQueue calls can report lost connectivity; the setter
            // logs an error if one was already set.
            this.OnNetworkNotAvailable = OnNetworkNotAvailable;

            if (AssetBundleManager.AssetBundleManifestObject != null)
            {
                OnLoaded?.Invoke();
            }
            else
            {
                Debug.LogError("Load AssetBundleManifest failed!");
            }
        }

        public XLoadingRequest LoadPrefabAsync(string assetName, Action<GameObject> OnLoaded = null, Action OnLoadFailed = null)
        {
            // The shared builder is cleared first so text left from the previous call does not
            // leak into this name; the extension is appended after Utility.ToLower, so the
            // extension is not passed through it.
            m_StringBuilder.Remove(0, m_StringBuilder.Length);
            m_StringBuilder.Append(assetName);
            Utility.ToLower(m_StringBuilder);
            m_StringBuilder.Append(EXTENSION_PREFAB);
            assetName = m_StringBuilder.ToString();

            var loadingRequest = new XLoadingPrefabRequest(assetName, OnLoaded, OnLoadFailed);
            AddQueue(loadingRequest);
            return loadingRequest;
        }

        public XLoadingRequest LoadTextAsync(string assetName, Action<string> OnLoaded, Action OnLoadFailed = null)
        {
            m_StringBuilder.Remove(0, m_StringBuilder.Length);
            m_StringBuilder.Append(assetName);
            Utility.ToLower(m_StringBuilder);
            m_StringBuilder.Append(EXTENSION_JSON);
            assetName = m_StringBuilder.ToString();

            var loadingRequest = new XLoadingTextRequest(assetName, OnLoaded, OnLoadFailed);
            AddQueue(loadingRequest);
            return loadingRequest;
        }

        public XLoadingRequest LoadSceneAsync(string sceneName, Action OnLoaded = null, Action OnLoadFailed = null, bool isAdditive = false)
        {
            m_StringBuilder.Remove(0, m_StringBuilder.Length);
            m_StringBuilder.Append(sceneName);
            Utility.ToLower(m_StringBuilder);
            m_StringBuilder.Append(EXTENSION_SCENE);
            var assetName = m_StringBuilder.ToString();
            // The raw sceneName is passed alongside the built asset name.
            var loadingRequest = new XLoadingSceneRequest(assetName, sceneName, OnLoaded, OnLoadFailed, isAdditive);
            AddQueue(loadingRequest);
            return loadingRequest;
        }

        public void UnloadAsset(string assetName)
        {
            AssetBundleManager.UnloadAssetBundle(assetName);
        }

        public void UnloadUnusedAssetsAsync()
        {
            // Only one unload runs at a time, and further calls are ignored until it finishes.
            if (m_Enumerator == null)
            {
                m_Enumerator = UnloadUnusedAssetsCoroutine();
                StartCoroutine(m_Enumerator);
            }
        }

        #region Dispose methods

        public void DisposeImmediate()
        {
            // Refused while anything is loading or queued.
            if (CheckIsLoading()) return;

            AssetBundleManager.DisposeImmediate();
        }

        public void ResetDownloadError()
        {
            AssetBundleManager.ResetDownloadError();
        }

        private IEnumerator UnloadUnusedAssetsCoroutine()
        {
            var operation = Resources.UnloadUnusedAssets();
            yield return operation;

            // After the unload, clearing the guard lets AddQueue start requests again; only the
            // head of the queue is resumed here, and the rest follow one by one as each finishes
            // in OnLoaded.
            m_Enumerator = null;
            if (m_LoadingQueue.Count > 0)
            {
                var request = m_LoadingQueue[0];
                m_LoadingQueue.RemoveAt(0);
                AddQueue(request);
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Searches only the waiting queue, so a request already running is not cancelled; only the
        /// first request with that name is removed.
        /// </summary>
        public void CancelLoadingRequest(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) return;
            for (int i = 0, l = m_LoadingQueue.Count; i < l; i++)
            {
                var request = m_LoadingQueue[i];
                if (request.assetName == assetName)
                {
                    request.Dispose();
                    request = null;
                    m_LoadingQueue.RemoveAt(i);
                    // Returning right after RemoveAt keeps the cached count l from indexing past
                    // the shrunken list.
                    return;
                }
            }
        }

        public void CancelLoadingRequest(XLoadingRequest request)
        {
            if (request == null) return;
            for (int i = 0, l = m_LoadingQueue.Count; i < l; i++)
            {
                if (m_LoadingQueue[i] == request)
                {
                    request.Dispose();
                    request = null;
                    m_LoadingQueue.RemoveAt(i);
                    break;
                }
            }
        }

        public void StopAllLoading()
        {
            AssetBundleManager.StopAllLoading();
            // Stopping every coroutine also stops each LoadingItemCoroutine, so OnLoaded will not
            // run for active requests; they are disposed here instead.
            StopAllCoroutines();
            // Clears the guard because the unload coroutine was stopped too; otherwise AddQueue
            // would keep queueing.
            m_Enumerator = null;

            for (int i = 0, l = m_LoadingQueue.Count; i < l; i++)
            {
                m_LoadingQueue[i].Dispose();
            }
            m_LoadingQueue.Clear();

            for (int i = 0, l = m_LoadingList.Count; i < l; i++)
            {
                m_LoadingList[i].Dispose();
            }
            m_LoadingList.Clear();

            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
        #endregion
        #endregion

        #region Loading
        private void AddQueue(XLoadingRequest request)
        {
            // In remote mode every new or promoted request checks connectivity; when it is lost,
            // the handler fires and everything stops, and this request is dropped without being
            // added to either list.
            if (m_IsRemoteMode && !IsNetworkAvailable())
            {
                m_OnNetworkNotAvailable?.Invoke();
                StopAllLoading();
                return;
            }

            if (request == null) return;

            // Starts the timer only on the first request of a batch, and OnLoaded resets it to 0
            // when the batch drains.
            if (DebugEnabled && m_LoadingBeginTime == 0)
                m_LoadingBeginTime = Time.realtimeSinceStartup;

            // With a limit of 2 and two requests running, a third waits in the queue; it also
            // waits whenever an unload is in progress.
            if (m_LoadingList.Count >= m_LoadingCountEachFrame || m_Enumerator != null)
            {
                m_LoadingQueue.Add(request);
                return;
            }

            m_LoadingList.Add(request);
            StartCoroutine(LoadingItemCoroutine(request));
        }

        private IEnumerator LoadingItemCoroutine(XLoadingRequest request)
        {
            // OnLoaded runs only after the request's LoadingAsync completes, which frees a slot
            // for the next request.
            yield return request.LoadingAsync();
            OnLoaded(request);
        }

        private void OnLoaded(XLoadingRequest request)
        {
            request.Dispose();
            m_LoadingList.Remove(request);
            request = null;
            // The head of the queue goes through AddQueue again, so it repeats the network and
            // capacity checks; if an unload is running, it goes to the end of the queue.
            if (m_LoadingQueue.Count > 0)
            {
                var item = m_LoadingQueue[0];
                m_LoadingQueue.RemoveAt(0);
                AddQueue(item);
                // The early return means the timing log below runs only once the queue is empty
                // and no request is still running.
                return;
            }

            if (m_DebugEnabled && m_LoadingList.Count == 0)
            {
                Debug.Log($"Loading assets cost {Time.realtimeSinceStartup - m_LoadingBeginTime} seconds.");
                m_LoadingBeginTime = 0;
            }
        }
        #endregion

        #region Debug

        private bool DebugEnabled
        {
            get { return m_DebugEnabled; }
            set
            {
                if (!CheckIsLoading())
                    m_DebugEnabled = value;
            }
        }

        private bool CheckIsLoading()
        {
            bool isLoading = IsLoading;
            if (isLoading)
            {
                // Logs the count of running requests only, not the queued ones.
                Debug.LogError($"{m_LoadingList.Count} assets is loading...");
            }
            return isLoading;
        }

        private bool IsNetworkAvailable()
        {
            // Only checks reachability reported by the device and does not contact the server.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
        #endregion
    }
}
