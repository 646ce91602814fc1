/*
 * Loads a TextAsset named by assetName from the bundle of the same name and passes its text to
 * OnLoaded, or calls OnLoadFailed if no asset comes back.
 */
using System;
using System.Collections;
using AssetBundles;
using UnityEngine;

namespace ElneBex.Runtime
{
	public class XLoadingTextRequest : XLoadingRequest
	{
		public Action<string> OnLoaded;
		public Action OnLoadFailed;

		public XLoadingTextRequest(string assetName, Action<string> OnLoaded, Action OnLoadFailed) : base(assetName, XResourceType.Text)
		{
			this.OnLoaded = OnLoaded;
			this.OnLoadFailed = OnLoadFailed;
		}

		public override IEnumerator LoadingAsync()
		{
			var assetLoadRequest = AssetBundleManager.LoadAssetAsync(this.assetName, this.assetName, typeof (TextAsset));
			// A null operation ends the coroutine without calling either callback.
			if(assetLoadRequest == null) yield break;	
			yield return assetLoadRequest;
			var asset = assetLoadRequest.GetAsset<TextAsset>();
			if(asset != null)
			{
				if(OnLoaded != null) OnLoaded(asset.text);
			}
			else if(OnLoadFailed != null)
				OnLoadFailed();
		}

		public override void Dispose()
		{
			// Clears the callbacks so a disposed request holds no references to the callers.
			base.Dispose();
			if(OnLoaded != null) OnLoaded = null;
			if(OnLoadFailed != null) OnLoadFailed = null;
		}
	}
}
