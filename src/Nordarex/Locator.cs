/*
 * Keeps one static reference per service type so code anywhere can reach shared services without
 * passing them around. Each Provide method overwrites its slot and each Get method returns
 * whatever was last provided, or null before any Provide call for that slot. SceneUIHandler reads
 * Main, the social manager and the data manager through it, so those must be provided before its
 * handlers run.
 */
using Main = Nordarex.Main;

namespace Nordarex
{
    public static class Locator
    {
        /// <summary>
        /// Set to null explicitly; the other fields are also null by default until their Provide
        /// call.
        /// </summary>
        private static Main s_main = null;
        private static SceneMasterBase s_sceneMaster;
        private static UIManagerBase s_uiManager;
        private static SoundManager s_soundManager;
        private static SoundPlayerBase s_soundPlayer;
        private static DataManagerBase s_dataManager;
        private static UnityAdsManager s_adManager;
        private static FacebookManager s_facebookManager;
        private static SocialManager s_socialManager;


        // Public methods

        public static void Initialize()
        {

        }


        // Getters

        public static Main GetMain()
        {
            return s_main;
        }

        /// <summary>
        /// Each getter hands back the stored reference without checking it, so callers receive null
        /// if the matching Provide method has not run yet.
        /// </summary>
        public static SceneMasterBase GetSceneMaster()
        {
            return s_sceneMaster;
        }

        public static UIManagerBase GetUIManager()
        {
            return s_uiManager;
        }

        public static SoundManager GetSoundManager()
        {
            return s_soundManager;
        }

        public static SoundPlayerBase GetSoundPlayer()
        {
            return s_soundPlayer;
        }

        public static DataManagerBase GetDataManager()
        {
            return s_dataManager;
        }

        public static UnityAdsManager GetAdManager()
        {
            return s_adManager;
        }

        public static FacebookManager GetFacebookManager()
        {
            return s_facebookManager;
        }

        public static SocialManager GetSocialManager()
        {
            return s_socialManager;
        }


        // Store/provide objects

        public static void ProvideMain(Main main)
        {
            // Nothing guards against repeat calls; a second ProvideMain replaces the first
            // reference. Holders of the old reference keep it.
            s_main = main;
        }

        public static void ProvideSceneMaster(SceneMasterBase sceneMaster)
        {
            s_sceneMaster = sceneMaster;
        }

        public static void ProvideUIManager(UIManagerBase uiManager)
        {
            s_uiManager = uiManager;
        }

        public static void ProvideSoundManager(SoundManager soundManager)
        {
            s_soundManager = soundManager;
        }

        public static void ProvideSoundPlayer(SoundPlayerBase soundPlayer)
        {
            s_soundPlayer = soundPlayer;
        }

        public static void ProvideDataManager(DataManagerBase dataManager)
        {
            s_dataManager = dataManager;
        }

        public static void ProvideAdManager(UnityAdsManager adManager)
        {
            s_adManager = adManager;
        }

        public static void ProvideFacebookManager(FacebookManager facebookManager)
        {
            s_facebookManager = facebookManager;
        }

        public static void ProvideSocialManager(SocialManager socialManager)
        {
            s_socialManager = socialManager;
        }
    }
}
