// Stand-in for the ad service (not the real one): an ad is always ready and Show prints the
// placement and reports Finished; a test can set the readiness (of all or of single placements)
// and the next result.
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
        public static bool StandInReady = true;
        public static ShowResult StandInNextResult = ShowResult.Finished;

        public static readonly HashSet<string> StandInNotReadyPlacements = new HashSet<string>();

        public static bool IsReady(string placementId) { return StandInReady && !StandInNotReadyPlacements.Contains(placementId); }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("[ad stand-in] showing ad placement '" + placementId + "': " + StandInNextResult);
            showOptions?.resultCallback?.Invoke(StandInNextResult);
        }
    }
}
