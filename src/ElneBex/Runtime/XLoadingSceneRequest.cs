/*
 * Loads a scene from an asset bundle, either replacing the loaded scenes or added to them
 * depending on isAdditive, then reports success or failure through callbacks.
 */
using System;
using System.Collections;
using AssetBundles;
using UnityEngine;

namespace ElneBex.Runtime
{
	public class XLoadingSceneRequest : XLoadingRequest
	{
		public string sceneName;
		public bool isAdditive;
		public Action OnLoaded;
		public Action OnLoadFailed;

		public XLoadingSceneRequest(string assetName, string sceneName, Action OnLoaded, Action OnLoadFailed, bool isAdditive) : base(assetName, XResourceType.Scene)
		{
			this.sceneName = sceneName;
			this.OnLoaded = OnLoaded;
			this.OnLoadFailed = OnLoadFailed;
			this.isAdditive = isAdditive;
		}

		public override IEnumerator LoadingAsync()
		{
			// The bundle is named by assetName; the scene inside it keeps sceneName's casing.
			var assetLoadRequest = AssetBundleManager.LoadLevelAsync(this.assetName, this.sceneName, this.isAdditive) as AssetBundleLoadLevelOperation;
			// The cast gives null if the operation is missing or of another type, and the
			// coroutine then ends with no callback.
			if(assetLoadRequest == null) yield break;	

			yield return assetLoadRequest;

			// Success is judged only by an empty download error, not by checking the scene itself.
			if(string.IsNullOrEmpty(assetLoadRequest.DownloadingError))
			{
				if(OnLoaded != null) OnLoaded();
			}
			else if(OnLoadFailed != null)
				OnLoadFailed();
		}

		public override void Dispose()
		{
			base.Dispose();
			this.sceneName = null;
			if(OnLoaded != null) OnLoaded = null;
			if(OnLoadFailed != null) OnLoadFailed = null;
		}
	}
}
