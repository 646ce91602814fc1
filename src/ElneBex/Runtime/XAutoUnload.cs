/*
 * Ties an asset's lifetime to a GameObject: once given an asset name, destroying the object asks
 * XResourceManager to unload that asset.
 */
using UnityEngine;

namespace ElneBex.Runtime
{
	public class XAutoUnload : MonoBehaviour
	{
		private string _assetName;
		private bool _hasInitialized;
		public string AssetName
		{
			get
			{
				return _assetName;
			}
		}
		public void Initialize(string assetName)
		{
			// Only the first call sets the name; later calls log an error.
			if(!_hasInitialized)
			{
				_assetName = assetName;
				_hasInitialized = true;
			}
			else
				Debug.LogError(string.Format("XAutoDispose on {0} has been initialized.", assetName));
		}
		void OnDestroy()
		{
			if(_hasInitialized) XResourceManager.Instance.UnloadAsset(_assetName);
		}
	}
}
