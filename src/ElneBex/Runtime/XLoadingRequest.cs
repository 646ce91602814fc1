/*
 * Base request holding an asset name and type; subclasses override LoadingAsync to run as a
 * coroutine and Dispose to drop references.
 */
using System.Collections;

namespace ElneBex.Runtime
{
	public class XLoadingRequest
	{
		public string assetName;
		public XResourceType type;

		public XLoadingRequest(string assetName, XResourceType type)
		{
			this.assetName = assetName;
			this.type = type;
		}

		public virtual IEnumerator LoadingAsync()
		{
			yield return 0;
		}

		public virtual void Dispose()
		{
			this.assetName = null;
		}
	}
}
