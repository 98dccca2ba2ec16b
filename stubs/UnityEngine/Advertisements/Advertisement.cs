// Stands in for Unity Ads (UnityEngine.Advertisements).
// Plain stand-in: an ad is always ready, and showing one reports Finished at once without showing anything.
using System;

namespace UnityEngine.Advertisements
{
    /// <summary>Unity Ads entry points.</summary>
    public static class Advertisement
    {
        public static bool isSupported => true;

        public static void Initialize(string gameId, bool testMode)
        {
        }

        public static bool IsReady()
        {
            return true;
        }

        /// <summary>Reports ShowResult.Finished to options.resultCallback at once.</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement: ad shown (stand-in, nothing displayed)");
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }

    /// <summary>Options of one ad showing.</summary>
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    /// <summary>How an ad showing ended.</summary>
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }
}
