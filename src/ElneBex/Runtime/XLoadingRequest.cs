using System.Collections;
using System.Runtime.CompilerServices;

namespace ElneBex.Runtime
{
	public class XLoadingRequest
	{
		public string assetName;
		public XResourceType type;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public XLoadingRequest(string assetName, XResourceType type)
		{
			this.assetName = assetName;
			this.type = type;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual IEnumerator LoadingAsync()
		{
			// Base request completes after one frame without loading anything.
			yield return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Dispose()
		{
			// Disposal clears the name; the request cannot be reused afterwards.
			this.assetName = null;
		}
	}
}
