// Stand-in for Unity Ads (UnityEngine.Advertisements), written from what src/ calls: supported, the rewarded video is ready once initialized, and showing it reports showResult.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		// Test hook: what the next videos report (Finished unless a test sets another result).
		public static ShowResult showResult = ShowResult.Finished;

		public static bool isSupported { get { return true; } }

		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
		}

		public static bool IsReady(string placementId)
		{
			return isInitialized;
		}

		// The video "plays" at once and reports showResult.
		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("Advertisement.Show " + placementId + ": " + showResult);
			if (options != null && options.resultCallback != null) options.resultCallback(showResult);
		}
	}
}
