// Stand-in for the Unity engine's scene management. A scene is built from what the Player (or a test)
// registered for its name with Engine.RegisterScene, or from a loaded scene bundle; any other name logs
// Unity's error. Loading a single scene destroys the roots not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneManager.SceneData m_Data;

        internal Scene(SceneManager.SceneData data) { m_Data = data; }

        public string name { get { return m_Data != null ? m_Data.name : string.Empty; } }
        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }

        public GameObject[] GetRootGameObjects()
        {
            SceneManager.SceneData data = m_Data;
            return Engine.LiveGameObjects().Where(g => g.m_Scene == data && g.m_Transform.m_Parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
        public override bool Equals(object obj) { return obj is Scene s && s == this; }
        public override int GetHashCode() { return m_Data != null ? m_Data.GetHashCode() : 0; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public bool isLoaded = true;
        }

        sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public int frame;
            public bool done;
        }

        internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
        static readonly Dictionary<string, Action> s_Registered = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Action> s_BundleScenes = new Dictionary<string, Action>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static SceneData s_Active = new SceneData { name = string.Empty };
        static SceneData s_Building;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData ActiveSceneData { get { return s_Building ?? s_Active; } }

        internal static void Register(string name, Action build) { s_Registered[name] = build; }

        internal static void ResetScenes()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = new SceneData { name = string.Empty };
            s_Building = null;
        }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        /// <summary>The scene is built at the end of this frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, Time.frameCount - 1); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode, Time.frameCount); }

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode, int frame)
        {
            if (!s_Registered.ContainsKey(sceneName) && !s_BundleScenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var load = new PendingLoad { name = sceneName, mode = mode, frame = frame };
            load.operation = new AsyncOperation(() => load.done);
            s_Pending.Add(load);
            return load.operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData data = s_Loaded.FirstOrDefault(s => s.name == sceneName);
            if (data == null)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            // The roots are destroyed during this call; Unity unloads the scene over later frames
            // and destroys its objects then.
            foreach (GameObject root in new Scene(data).GetRootGameObjects()) Object.DestroyImmediate(root);
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (s_Active == data) s_Active = s_Loaded.FirstOrDefault() ?? new SceneData { name = string.Empty };
            return AsyncOperation.NextFrame();
        }

        /// <summary>
        /// Called once a frame: a load reaches 0.9 after a frame and is activated when allowSceneActivation
        /// is true; loads are activated in order, so a held load holds the later ones.
        /// </summary>
        internal static void Progress()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad load = s_Pending[0];
                if (load.frame >= Time.frameCount) return;
                load.operation.m_Progress = 0.9f;
                if (!load.operation.allowSceneActivation) return;
                s_Pending.RemoveAt(0);
                Activate(load.name, load.mode);
                load.done = true;
            }
        }

        static void Activate(string sceneName, LoadSceneMode mode)
        {
            Action build;
            if (!s_Registered.TryGetValue(sceneName, out build) && !s_BundleScenes.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            var data = new SceneData { name = sceneName };
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in Engine.LiveGameObjects().Where(g => g.m_Scene != DontDestroyScene && g.m_Transform.m_Parent == null).ToArray())
                {
                    Object.DestroyImmediate(root);
                }
                foreach (SceneData old in s_Loaded) old.isLoaded = false;
                s_Loaded.Clear();
                s_Active = data;
            }
            s_Loaded.Add(data);
            s_Building = data;
            try { Engine.Build(build); }
            finally { s_Building = null; }
            var handler = sceneLoaded;
            if (handler != null) handler(new Scene(data), mode);
        }
    }
}
