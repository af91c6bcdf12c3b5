// Stand-in for UnityEngine.Advertisements (Unity Ads, an ad service): no ad network; a shown video is
// printed "[ads] ..." and its result comes back on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string appId, bool testMode = false)
        {
            isInitialized = true;
            StandIn.Print("ads", "initialized " + appId + (testMode ? " (test mode)" : string.Empty));
        }

        /// <summary>
        /// A null placement means the default one; every placement is ready once initialized.
        /// </summary>
        public static bool IsReady(string placementId = null)
        {
            return isInitialized;
        }

        public static void Show(string placementId = null, ShowOptions options = null)
        {
            string zone = placementId ?? "default";
            ShowResult result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
            StandIn.Print("ads", isInitialized ? "video shown: " + zone : "video not ready: " + zone);
            if (options != null && options.resultCallback != null)
            {
                PluginLoop.Later(() => options.resultCallback(result));
            }
        }
    }
}
