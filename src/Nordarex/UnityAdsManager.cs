using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Nordarex
{
    // wrapper for Unity Ads.  this helps modularity in case we want to replace unity ads with admob

    public class UnityAdsManager
    {
        private Action m_onVideoAdFinished;
        private Action m_onVideoAdSkipped;
        private Action m_onVideoAdFailed;

        private bool m_isInitialized;
        private bool m_isShowingVideoAd;

        private string m_skippableAdPlacementID = "video";
        private string m_rewardedAdPlacementID = "rewardedVideo";

        public UnityAdsManager()
        {
        }
            
        public void Initialize()
        {
            m_isInitialized = true;
        }

        /// <summary>
        /// Returns false without calling any callback when the requested placement has no ad ready
        /// or one is already playing. Only the matching callback runs, and all three must be non-null.
        /// </summary>
        public bool ShowVideoAd(
            bool isIntrusive,
            Action onFinish,
            Action onSkipped,
            Action onFailed)
        {
            if (!IsVideoAdReady(isIntrusive))
            {
                return false;
            }

            if (m_isShowingVideoAd)
            {
                return false;
            }

            // Set before Show so that a second request during playback is refused.
            m_isShowingVideoAd = true;

            // Each show replaces the callbacks of the previous one.
            m_onVideoAdFinished = onFinish;
            m_onVideoAdSkipped = onSkipped;
            m_onVideoAdFailed = onFailed;

            var options = new ShowOptions { resultCallback = OnVideoAdPlaybackEnded };
            Advertisement.Show (isIntrusive ? m_skippableAdPlacementID : m_rewardedAdPlacementID, options);

            return true;
        }

        public bool IsVideoAdReady(bool isIntrusive = false)
        {
            return Advertisement.IsReady (isIntrusive ? m_skippableAdPlacementID : m_rewardedAdPlacementID);
        }

        // Implement a function for acting on the value of the callback.
        void OnVideoAdPlaybackEnded(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    m_onVideoAdFinished ();
                    break;

                case ShowResult.Skipped:
                    m_onVideoAdSkipped ();
                    break;

                case ShowResult.Failed:
                    m_onVideoAdFailed ();
                    break;
            }

            // Cleared only after the callback, so a callback that asks for another ad gets false.
            m_isShowingVideoAd = false;
        }

        public bool IsInitialized 
        {
            get
            {
                return m_isInitialized;
            }
        }


    }

}
