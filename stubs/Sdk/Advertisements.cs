// Stand-in for Unity Ads (UnityEngine.Advertisements): once initialised an ad is ready, and Show answers its
// result callback with Finished on a later frame, as a watched video would.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool s_initialized;
        public static readonly List<string> Shown = new List<string>();

        public static void Initialize(string gameId, bool testMode) { s_initialized = true; }
        public static bool IsReady(string placementId) { return s_initialized; }

        public static void Show(string placementId, ShowOptions options)
        {
            Shown.Add(placementId);
            Debug.Log("Ads: showing " + placementId);
            LeanTween.delayedCall(0.5f, () =>
            {
                if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
            });
        }
    }
}
