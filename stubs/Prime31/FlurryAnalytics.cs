// Stands in for Prime31's FlurryAnalytics plugin. Plain stand-in: each call prints a line instead of reporting.
using System;

namespace Prime31
{
    /// <summary>Analytics events; printed to the console.</summary>
    public static class FlurryAnalytics
    {
        public static void startSession(string apiKey, bool enableCrashReporting)
        {
            Console.WriteLine("[Flurry] session " + apiKey);
        }

        public static void logEvent(string eventName)
        {
            Console.WriteLine("[Flurry] event " + eventName);
        }
    }
}
