/*
 * Loads a prefab from an asset bundle, instantiates it and hands the instance to OnLoaded. The
 * instance gets an XAutoUnload tagged with the asset name, so destroying it releases the asset.
 */
using System;
using System.Collections;
using AssetBundles;
using UnityEngine;

namespace ElneBex.Runtime
{
	public class XLoadingPrefabRequest : XLoadingRequest
	{
		public Action<GameObject> OnLoaded;
		public Action OnLoadFailed;
		public XLoadingPrefabRequest(string assetName, Action<GameObject> OnLoaded, Action OnLoadFailed = null) : base(assetName, XResourceType.Prefab)
		{
			this.OnLoaded = OnLoaded;
			this.OnLoadFailed = OnLoadFailed;
		}

		public override IEnumerator LoadingAsync()
		{
			// The bundle name and the asset name are both assetName.
			var assetLoadRequest = AssetBundleManager.LoadAssetAsync(this.assetName, this.assetName, typeof (GameObject));
			// A null operation ends the coroutine without calling either callback.
			if(assetLoadRequest == null) yield break;	
			yield return assetLoadRequest;
			var asset = assetLoadRequest.GetAsset<GameObject>();
			if(asset != null)
			{
				var go = GameObject.Instantiate(asset);
				var goName = go.name;
				// Strips the suffix Unity adds to instantiated copies, so "Hero(Clone)" becomes
				// "Hero".
				go.name = goName.Remove(goName.LastIndexOf("(Clone)"));
				var autoUnload = go.AddComponent<XAutoUnload>();
				autoUnload.Initialize(this.assetName);
				if(OnLoaded != null) OnLoaded(go);
			}
			else if(OnLoadFailed != null)
				OnLoadFailed();
		}

		public override void Dispose()
		{
			base.Dispose();
			if(OnLoaded != null) OnLoaded = null;
			if(OnLoadFailed != null) OnLoadFailed = null;
		}
	}
}
