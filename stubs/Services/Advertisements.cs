// Stand-in for the ad service (not the real one): an ad is always ready and Show prints the
// placement and reports Finished; a test can set the readiness and the next result.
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
        public static bool StandInReady = true;
        public static ShowResult StandInNextResult = ShowResult.Finished;

        public static bool IsReady(string placementId) { return StandInReady; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("[ad stand-in] showing ad placement '" + placementId + "': " + StandInNextResult);
            showOptions?.resultCallback?.Invoke(StandInNextResult);
        }
    }
}
