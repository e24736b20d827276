/*
 * Awake registers this object with Locator. Start then builds the data, sound, UI, ad, Facebook
 * and social managers in that order, handing each to Locator, and finally finds the scene's
 * SceneMasterBase and calls Load and StartScene on it. Before the save data is loaded, it is
 * checked for a first run and for an older bundle version. Each frame, Update compares the screen
 * shape with the last one seen. Once Start has set the scene master, the pause and quit handlers
 * save through the data manager and notify it.
 */
using UnityEngine;

using System;

namespace Nordarex
{
    /// <summary>
    /// The class the engine starts. It creates and provides the managers, loads and starts the
    /// scene, reports orientation changes, and saves when the app is paused or quits.
    /// </summary>
    public class Main : MonoBehaviour
    {
        public class ScreenOrientationChangedEventArgs : EventArgs
        {
            public bool IsLandscape { get; private set; }

            public ScreenOrientationChangedEventArgs(bool isLandscape)
            {
                IsLandscape = isLandscape;
            }
        }

        public event EventHandler<ScreenOrientationChangedEventArgs> ScreenOrientationChanged;
        public event EventHandler FirstRun;
        public event EventHandler GameUpdated;

        /// <summary>
        /// A square screen counts as landscape: at 1080 by 1080 the width equals the height, so
        /// this is true.
        /// </summary>
        public bool IsLandscape { get { return Screen.width >= Screen.height; } }

        /// <summary>
        /// The orientation seen last; it is set in Start, so Update raises ScreenOrientationChanged
        /// only for a change after that.
        /// </summary>
        private bool m_wasLandscape;
        private GameDataManager m_dataManager;
        private SceneMasterBase m_sceneMaster;


        // Unity methods

        private void Awake()
        {
            Locator.Initialize();
            Locator.ProvideMain(this);
        }

        private void Start()
        {
            m_wasLandscape = IsLandscape;

            // Save data: a first run resets it, an older stored version means the game was updated
            m_dataManager = new GameDataManager();
            Locator.ProvideDataManager(m_dataManager);
            m_dataManager.Initialize();
            // FirstRun and GameUpdated are raised inside Start, so a handler has to be attached
            // before this point, for example in another object's Awake, or it misses them.
            if (m_dataManager.GetFirstRun())
            {
                RaiseEvent(FirstRun);
                m_dataManager.SetFirstRun();
            }
            // With a stored version of 3 and a build version of 4 the game counts as updated; an
            // equal or higher stored version raises nothing.
            if (m_dataManager.GetBundleVersion() < BuildInfo.BundleVersion)
            {
                RaiseEvent(GameUpdated);
            }
            m_dataManager.Load();

            // Sound: the saved volumes are applied once the mixer is loaded
            SoundManager soundManager = new GameObject("SoundManager").AddComponent<SoundManager>();
            Locator.ProvideSoundManager(soundManager);
            // A failed initialization is only logged; LateInitialize still runs.
            if (!soundManager.Initialize())
            {
                DebugUtils.LogError("SoundManager failed to initialize");
            }
            soundManager.LateInitialize();

            UIManager uiManager = new UIManager();
            Locator.ProvideUIManager(uiManager);
            uiManager.Initialize(true);

            UnityAdsManager adManager = new UnityAdsManager();
            Locator.ProvideAdManager(adManager);
            adManager.Initialize();

            FacebookManager facebookManager = new FacebookManager();
            Locator.ProvideFacebookManager(facebookManager);
            facebookManager.Initialize();

            Locator.ProvideSocialManager(new SocialManager());

            // Load and start the scene
            m_sceneMaster = FindObjectOfType<SceneMasterBase>();
            DebugUtils.AssertIsNotNull(m_sceneMaster, "No SceneMasterBase found in the scene");
            Locator.ProvideSceneMaster(m_sceneMaster);
            m_sceneMaster.Load();
            m_sceneMaster.StartScene();
        }

        private void Update()
        {
            // Raised in the frame the orientation changes
            bool isLandscape = IsLandscape;
            if (isLandscape != m_wasLandscape)
            {
                m_wasLandscape = isLandscape;
                if (ScreenOrientationChanged != null)
                {
                    ScreenOrientationChanged(this, new ScreenOrientationChangedEventArgs(isLandscape));
                }
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            // m_sceneMaster is assigned near the end of Start, so a pause or quit before that
            // saves nothing.
            if (m_sceneMaster == null)
            {
                return;
            }

            if (isPaused)
            {
                m_dataManager.Save();
                m_sceneMaster.NotifyPause();
            }
            else
            {
                m_sceneMaster.NotifyUnpause();
            }
        }

        private void OnApplicationQuit()
        {
            if (m_sceneMaster == null)
            {
                return;
            }

            m_dataManager.Save();
            m_sceneMaster.NotifyQuit();
        }

        private void RaiseEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
