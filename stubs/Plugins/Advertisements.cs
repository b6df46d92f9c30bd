// Stand-in for the Unity Ads API (UnityEngine.Advertisements): an ad is always ready and finishes when shown.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId) => true;

		// No ad is played here: the result callback is called at once with Finished.
		public static void Show(string placementId, ShowOptions showOptions)
		{
			showOptions?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
