using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
	/// <summary>
	/// Base of the operations callers yield on. Each MoveNext moves every operation in flight on and
	/// returns true while this one is not done, so a coroutine waits one frame per call.
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		private string m_DownloadingError;
		private bool m_IsDone;
		// True while the operation holds one reference on its bundle and on each dependency.
		internal bool m_HoldsReferences;

		protected AssetBundleLoadOperation(string assetBundleName)
		{
			AssetBundleName = assetBundleName;
		}

		public string AssetBundleName { get; private set; }

		/// <summary>
		/// Why the operation failed; null while loading and after a success.
		/// </summary>
		public string DownloadingError { get { return m_DownloadingError; } }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			AssetBundleManager.UpdateOperations();
			return !m_IsDone;
		}

		public void Reset()
		{
		}

		// Moves the operation on; returns false once it is done.
		internal bool Update()
		{
			if (!m_IsDone)
				Step();
			return !m_IsDone;
		}

		// One step of the work; calls Finish or Fail when there is nothing left to do.
		protected abstract void Step();

		// Ends the operation. A failed one hands its references back at once, since its caller gets
		// nothing it could release later.
		internal void Finish(string error)
		{
			if (m_IsDone) return;
			m_IsDone = true;
			m_DownloadingError = error;
			if (error != null && m_HoldsReferences)
			{
				m_HoldsReferences = false;
				AssetBundleManager.UnloadAssetBundle(AssetBundleName);
			}
		}

		// Ends the operation with an error of its own (download errors are logged where they happen).
		internal void Fail(string error)
		{
			Debug.LogError(error);
			Finish(error);
		}

		// The bundle once it and all its dependencies are loaded; null while they are on their way,
		// or when one of them failed (the operation is then finished with that error).
		protected AssetBundle GetBundle()
		{
			string error;
			var bundle = AssetBundleManager.GetLoadedAssetBundle(AssetBundleName, out error);
			if (error != null)
				Finish(error);
			return bundle;
		}
	}

	/// <summary>
	/// Loads one asset from a bundle; GetAsset gives it once the operation is done.
	/// </summary>
	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		private readonly string m_AssetName;
		private readonly Type m_Type;
		private AssetBundleRequest m_Request;
		private UnityEngine.Object m_Asset;

		public AssetBundleLoadAssetOperation(string assetBundleName, string assetName, Type type) : base(assetBundleName)
		{
			m_AssetName = assetName;
			m_Type = type;
		}

		/// <summary>
		/// The loaded asset; null while loading, after a failure, or when it is not a T.
		/// </summary>
		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return m_Asset as T;
		}

		protected override void Step()
		{
			if (m_Request == null)
			{
				var bundle = GetBundle();
				if (bundle == null) return;
				m_Request = bundle.LoadAssetAsync(m_AssetName, m_Type);
			}

			if (!m_Request.isDone) return;
			m_Asset = m_Request.asset;
			if (m_Asset == null)
				Fail(string.Format("There is no asset {0} of type {1} in asset bundle {2}.", m_AssetName, m_Type, AssetBundleName));
			else
				Finish(null);
		}
	}

	/// <summary>
	/// Fetches a scene bundle, then loads one of its scenes; done when the scene is loaded.
	/// </summary>
	public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
	{
		private readonly string m_LevelName;
		private readonly bool m_IsAdditive;
		private AsyncOperation m_Request;

		public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive) : base(assetBundleName)
		{
			m_LevelName = levelName;
			m_IsAdditive = isAdditive;
		}

		protected override void Step()
		{
			if (m_Request == null)
			{
				if (GetBundle() == null) return;
				m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				if (m_Request == null)
				{
					Fail(string.Format("Scene {0} could not be loaded.", m_LevelName));
					return;
				}
			}

			if (m_Request.isDone)
				Finish(null);
		}
	}

	/// <summary>
	/// Fetches asset bundles from one base URL (a local file:// folder or a server), with their
	/// dependencies from the manifest, and keeps each one loaded while it is referenced.
	/// There is no per-frame pump: the operations move everything on when they are polled, and
	/// unreferenced bundles are unloaded whenever the manager is used.
	/// </summary>
	public static class AssetBundleManager
	{
		// A bundle held by the manager: loaded, or being downloaded.
		private class LoadedAssetBundle
		{
			public AssetBundle m_AssetBundle;
			public UnityWebRequest m_Request;
			public int m_ReferencedCount;
			// realtimeSinceStartup when the count last fell to 0.
			public float m_UnreferencedTime;
		}

		private const string ManifestAssetName = "AssetBundleManifest";

		private static string s_BaseDownloadingURL = string.Empty;
		private static AssetBundleManifest s_AssetBundleManifest;
		private static AssetBundle s_ManifestBundle;
		private static UnityWebRequest s_ManifestRequest;
		private static int s_DisposeWaitTime;
		private static readonly string[] s_NoDependencies = new string[0];
		private static readonly Dictionary<string, LoadedAssetBundle> s_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
		// Failed downloads, not fetched again until ResetDownloadError.
		private static readonly Dictionary<string, string> s_DownloadingErrors = new Dictionary<string, string>();
		// Dependencies as read when a bundle was first loaded, so a release drops exactly what was
		// added; forgotten with the bundle.
		private static readonly Dictionary<string, string[]> s_Dependencies = new Dictionary<string, string[]>();
		private static readonly List<AssetBundleLoadOperation> s_InProgressOperations = new List<AssetBundleLoadOperation>();

		static AssetBundleManager()
		{
			AutoUnloadAssets = true;
		}

		/// <summary>
		/// True for a local file:// folder, false for a remote server.
		/// </summary>
		public static bool IsLoadingFromLocal { get; set; }

		/// <summary>
		/// Whether a bundle is unloaded once nothing references it (after DisposeWaitTime).
		/// </summary>
		public static bool AutoUnloadAssets { get; set; }

		/// <summary>
		/// Seconds an unreferenced bundle stays loaded before it is unloaded.
		/// </summary>
		public static int DisposeWaitTime
		{
			get { return s_DisposeWaitTime; }
			set { s_DisposeWaitTime = value < 0 ? 0 : value; }
		}

		/// <summary>
		/// The loaded manifest; null before Initialize or when it failed.
		/// </summary>
		public static AssetBundleManifest AssetBundleManifestObject { get { return s_AssetBundleManifest; } }

		public static void SetSourceAssetBundleURL(string url)
		{
			// Bundle names are appended to it as they are.
			if (!string.IsNullOrEmpty(url) && !url.EndsWith("/"))
				url += "/";
			s_BaseDownloadingURL = url;
		}

		/// <summary>
		/// Returns the coroutine that loads the manifest bundle, or null when there is nothing to load.
		/// </summary>
		public static IEnumerator Initialize()
		{
			var manifestName = Utility.GetPlatformName();
			if (string.IsNullOrEmpty(manifestName))
			{
				Debug.LogError("There are no asset bundles for this platform.");
				return null;
			}
			if (string.IsNullOrEmpty(s_BaseDownloadingURL))
			{
				Debug.LogError("Call AssetBundleManager.SetSourceAssetBundleURL before Initialize.");
				return null;
			}
			return LoadManifest(manifestName);
		}

		private static IEnumerator LoadManifest(string manifestName)
		{
			// A new start: downloads in flight and failures remembered from before are dropped.
			StopAllLoading();
			ResetDownloadError();
			s_AssetBundleManifest = null;
			if (s_ManifestBundle != null)
				s_ManifestBundle.Unload(true);
			s_ManifestBundle = null;

			var url = s_BaseDownloadingURL + manifestName;
			var request = UnityWebRequest.Get(url);
			s_ManifestRequest = request;
			request.SendWebRequest();
			// StopAllLoading or a later Initialize takes the request away.
			while (s_ManifestRequest == request && !request.isDone)
				yield return null;
			if (s_ManifestRequest != request) yield break;
			s_ManifestRequest = null;

			string error;
			var bundle = ReadBundle(request, out error);
			request.Dispose();
			if (bundle != null)
			{
				s_AssetBundleManifest = bundle.LoadAsset(ManifestAssetName, typeof(AssetBundleManifest)) as AssetBundleManifest;
				if (s_AssetBundleManifest != null)
					s_ManifestBundle = bundle;
				else
				{
					error = "it holds no AssetBundleManifest";
					bundle.Unload(true);
				}
			}
			if (error != null)
				Debug.LogError(string.Format("Loading manifest {0} failed: {1}", url, error));
		}

		/// <summary>
		/// Loads an asset whose bundle and dependencies are fetched first; adds one reference to them.
		/// </summary>
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			var operation = new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
			StartOperation(operation);
			return operation;
		}

		/// <summary>
		/// Loads a scene from a scene bundle, additively or alone; adds one reference to the bundle.
		/// </summary>
		public static AssetBundleLoadLevelOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			var operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
			StartOperation(operation);
			return operation;
		}

		/// <summary>
		/// Drops one reference from the bundle and from each of its dependencies.
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName)
		{
			LoadedAssetBundle loaded;
			// A bundle not referenced gives nothing back, so shared dependencies are not drained.
			if (!string.IsNullOrEmpty(assetBundleName)
				&& s_LoadedAssetBundles.TryGetValue(assetBundleName, out loaded) && loaded.m_ReferencedCount > 0)
			{
				Release(assetBundleName);
				foreach (var dependency in GetDependencies(assetBundleName))
					Release(dependency);
			}
			UnloadUnreferenced(false);
		}

		/// <summary>
		/// Unloads every unreferenced bundle now, whatever AutoUnloadAssets and DisposeWaitTime say.
		/// </summary>
		public static void DisposeImmediate()
		{
			UnloadUnreferenced(true);
		}

		/// <summary>
		/// Forgets failed downloads so the next load fetches them again.
		/// </summary>
		public static void ResetDownloadError()
		{
			s_DownloadingErrors.Clear();
		}

		/// <summary>
		/// Aborts the downloads in flight and ends every unfinished operation with an error.
		/// </summary>
		public static void StopAllLoading()
		{
			AbortRequest(ref s_ManifestRequest);
			foreach (var loaded in s_LoadedAssetBundles.Values)
				AbortRequest(ref loaded.m_Request);

			var operations = s_InProgressOperations.ToArray();
			s_InProgressOperations.Clear();
			foreach (var operation in operations)
				operation.Finish("Loading stopped.");
			UnloadUnreferenced(false);
		}

		// Moves downloads and operations on; the operations call it from MoveNext.
		internal static void UpdateOperations()
		{
			UpdateDownloads();
			for (int i = 0; i < s_InProgressOperations.Count;)
			{
				if (s_InProgressOperations[i].Update())
					i++;
				else
					s_InProgressOperations.RemoveAt(i);
			}
			UnloadUnreferenced(false);
		}

		// The bundle when it and its dependencies are all loaded; otherwise null, with the error of
		// the first one that failed or null while they are still on their way.
		internal static AssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			var bundle = GetBundle(assetBundleName, out error);
			if (error != null) return null;
			foreach (var dependency in GetDependencies(assetBundleName))
			{
				if (GetBundle(dependency, out error) == null)
				{
					if (error != null)
						error = string.Format("Dependency {0} of {1}: {2}", dependency, assetBundleName, error);
					return null;
				}
			}
			return bundle;
		}

		private static AssetBundle GetBundle(string assetBundleName, out string error)
		{
			if (s_DownloadingErrors.TryGetValue(assetBundleName, out error)) return null;
			LoadedAssetBundle loaded;
			if (s_LoadedAssetBundles.TryGetValue(assetBundleName, out loaded))
			{
				if (loaded.m_AssetBundle != null) return loaded.m_AssetBundle;
				if (loaded.m_Request != null) return null;
			}
			error = string.Format("Asset bundle {0} is not being loaded.", assetBundleName);
			return null;
		}

		private static void StartOperation(AssetBundleLoadOperation operation)
		{
			var name = operation.AssetBundleName;
			if (string.IsNullOrEmpty(name))
				operation.Fail("No asset bundle name given.");
			else if (s_AssetBundleManifest == null)
				operation.Fail(string.Format("Cannot load {0}: no AssetBundleManifest, call AssetBundleManager.Initialize first.", name));
			else
			{
				AddReference(name);
				foreach (var dependency in GetDependencies(name))
					AddReference(dependency);
				operation.m_HoldsReferences = true;
				// A bundle already loaded, or already failed, is dealt with at once.
				if (operation.Update())
					s_InProgressOperations.Add(operation);
			}
			UnloadUnreferenced(false);
		}

		// Adds a reference and starts the download of a bundle that is neither loaded, nor on its way,
		// nor remembered as failed.
		private static void AddReference(string assetBundleName)
		{
			LoadedAssetBundle loaded;
			if (!s_LoadedAssetBundles.TryGetValue(assetBundleName, out loaded))
			{
				loaded = new LoadedAssetBundle();
				s_LoadedAssetBundles.Add(assetBundleName, loaded);
			}
			loaded.m_ReferencedCount++;
			if (loaded.m_AssetBundle == null && loaded.m_Request == null && !s_DownloadingErrors.ContainsKey(assetBundleName))
			{
				loaded.m_Request = UnityWebRequest.Get(s_BaseDownloadingURL + assetBundleName);
				loaded.m_Request.SendWebRequest();
			}
		}

		private static void Release(string assetBundleName)
		{
			LoadedAssetBundle loaded;
			if (!s_LoadedAssetBundles.TryGetValue(assetBundleName, out loaded) || loaded.m_ReferencedCount <= 0) return;
			loaded.m_ReferencedCount--;
			if (loaded.m_ReferencedCount == 0)
				loaded.m_UnreferencedTime = Time.realtimeSinceStartup;
		}

		private static string[] GetDependencies(string assetBundleName)
		{
			string[] dependencies;
			if (s_Dependencies.TryGetValue(assetBundleName, out dependencies)) return dependencies;
			if (s_AssetBundleManifest == null) return s_NoDependencies;

			dependencies = s_AssetBundleManifest.GetAllDependencies(assetBundleName) ?? s_NoDependencies;
			dependencies = Array.FindAll(dependencies, d => !string.IsNullOrEmpty(d) && d != assetBundleName);
			s_Dependencies.Add(assetBundleName, dependencies);
			return dependencies;
		}

		// Turns finished downloads into loaded bundles or remembered errors.
		private static void UpdateDownloads()
		{
			foreach (var pair in s_LoadedAssetBundles)
			{
				var loaded = pair.Value;
				if (loaded.m_Request == null || !loaded.m_Request.isDone) continue;

				string error;
				loaded.m_AssetBundle = ReadBundle(loaded.m_Request, out error);
				loaded.m_Request.Dispose();
				loaded.m_Request = null;
				if (error != null)
				{
					s_DownloadingErrors[pair.Key] = error;
					Debug.LogError(string.Format("Downloading asset bundle {0} from {1} {2} failed: {3}",
						pair.Key, IsLoadingFromLocal ? "local folder" : "server", s_BaseDownloadingURL, error));
				}
			}
		}

		private static AssetBundle ReadBundle(UnityWebRequest request, out string error)
		{
			error = null;
			if (request.isError)
				error = string.IsNullOrEmpty(request.error) ? "download failed" : request.error;
			else if (request.responseCode >= 400)
				error = "HTTP " + request.responseCode;
			else
			{
				var data = request.downloadHandler.data;
				if (data == null || data.Length == 0)
					error = "empty reply";
				else
				{
					AssetBundle bundle = null;
					try
					{
						bundle = AssetBundle.LoadFromMemory(data);
					}
					catch (Exception e)
					{
						error = e.Message;
						return null;
					}
					if (bundle == null)
						error = "not an asset bundle";
					return bundle;
				}
			}
			return null;
		}

		private static void AbortRequest(ref UnityWebRequest request)
		{
			if (request == null) return;
			request.Abort();
			request.Dispose();
			request = null;
		}

		// Unloads the unreferenced bundles whose wait is over (all of them when immediate) and
		// forgets entries left with nothing loaded and nothing on its way.
		private static void UnloadUnreferenced(bool immediate)
		{
			List<string> removed = null;
			float now = Time.realtimeSinceStartup;
			foreach (var pair in s_LoadedAssetBundles)
			{
				var loaded = pair.Value;
				if (loaded.m_ReferencedCount > 0 || loaded.m_Request != null) continue;
				if (loaded.m_AssetBundle != null)
				{
					if (!immediate && (!AutoUnloadAssets || now - loaded.m_UnreferencedTime < s_DisposeWaitTime)) continue;
					loaded.m_AssetBundle.Unload(false);
					loaded.m_AssetBundle = null;
				}
				if (removed == null)
					removed = new List<string>();
				removed.Add(pair.Key);
			}
			if (removed == null) return;
			foreach (var name in removed)
			{
				s_LoadedAssetBundles.Remove(name);
				s_Dependencies.Remove(name);
			}
		}
	}
}
