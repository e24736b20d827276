/*
 * Coordinates the scene's UI panels, creating and wiring each one in Initialize, which must run
 * before any other method because it reads Main from Locator and builds every panel. Game-flow
 * calls such as OnStartGameRound, OnEndGameRound and OnContinueOrTryAgain hide and show panels,
 * chaining the next panel on the previous one's hide callback. Panels push and pop a screen stack
 * through the callbacks given at init, and Update reads its top to route the Escape key. Options
 * buttons go to the social manager or the in-app purchase manager, whose results return through
 * private callbacks. Orientation changes resize the canvas scaler and are relayed to each panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Main = Nordarex.Main;
using System;
using System.Collections.Generic;

namespace Nordarex
{
    public class SceneUIHandler : MonoBehaviour
    {
        /// <summary>
        /// None is never pushed; ActiveUIScreen reports it only when the stack is empty.
        /// </summary>
        public enum UIScreens
        {
            None = 0,
            Title,
            Credits,
            Results,
        }


        [SerializeField]
        private CanvasScaler m_uiCanvasScaler;
        [Header("UI references")]
        [SerializeField]
        private TitleUI m_titleUI;
        [SerializeField]
        private OptionsUI m_optionsUI;
        [SerializeField]
        private CreditsUI m_creditsUI;
        [SerializeField]
        private InGameUI m_inGameUI;
        [SerializeField]
        private ResultsUI m_resultsUI;
        [SerializeField]
        private TouchUI m_touchUI;


        // Properties
        public UIScreens ActiveUIScreen { get { return m_uiScreensStack.Count > 0 ? m_uiScreensStack.Peek() : UIScreens.None; } }
        /// <summary>
        /// True only after Initialize has run to its end.
        /// </summary>
        public bool IsInitialized { get { return m_isInitialized; } }


        private bool m_isInitialized = false;

        /// <summary>
        /// Set by AssignResultsUIHiddenToTitleCallback. It is invoked without a null check once the
        /// results UI finishes hiding to the title, so it must be assigned before the
        /// return-to-menu path runs.
        /// </summary>
        private Action m_onResultsUIHiddenToTitle;

        /// <summary>
        /// Ordered record of open screens. Its top is the active screen, and each screen appears at
        /// most once because PushToUIScreenStack skips duplicates.
        /// </summary>
        private Stack<UIScreens> m_uiScreensStack = new Stack<UIScreens>();

        /// <summary>
        /// Default landscape reference resolution; the serialized landscape width and height start
        /// from these two values.
        /// </summary>
        private const float CANVAS_SCALER_BUILD_WIDTH = 1280;
        private const float CANVAS_SCALER_BUILD_HEIGHT = 800;
        [Tooltip("Width of canvas scaler in landscape (default) mode")]
        [SerializeField]
        private float m_canvasScalerLandscapeWidth = CANVAS_SCALER_BUILD_WIDTH;
        [Tooltip("Height of canvas scaler in landscape (default) mode")]
        [SerializeField]
        private float m_canvasScalerLandscapeHeight = CANVAS_SCALER_BUILD_HEIGHT;
        /// <summary>
        /// Constructed with the handler but only set up in Initialize, so purchase buttons depend
        /// on Initialize having run.
        /// </summary>
        private UnityIAPManager m_iapManager = new UnityIAPManager();


        // Public methods

        public void Initialize()
        {
            // Main must already be provided to Locator, or this read and the event subscription
            // below throw.
            bool isLandscape = Locator.GetMain().IsLandscape;
            // Init UI elements
            m_titleUI.Initialize(() => { PushToUIScreenStack(SceneUIHandler.UIScreens.Title); },
                                 () => { PopUIScreenStack(); },
                                 ScrollInOptions,
                                 isLandscape);
            // Options panel buttons route to this handler's public click methods, which reach the
            // social manager and the purchase manager.
            m_optionsUI.Initialize(OnLeaderboardsBtnClicked,
                                   OnAchievementsBtnClicked,
                                   OnRemoveAdsBtnClicked,
                                   OnRestorePurchaseBtnClicked,
                                   OnCreditsBtnClicked,
                                   isLandscape);
            // The fourth callback re-shows the options panel with false, while the title panel's
            // scroll-in uses true.
            m_creditsUI.Initialize(() => { PushToUIScreenStack(SceneUIHandler.UIScreens.Credits); },
                                   () => { PopUIScreenStack(); },
                                   OnCreditsBackBtnClicked,
                                   () => { m_optionsUI.ShowWithAnim(false); },
                                   isLandscape);
            m_inGameUI.Initialize(isLandscape);
            m_resultsUI.Initialize(() => { PushToUIScreenStack(SceneUIHandler.UIScreens.Results); },
                                   () => { PopUIScreenStack(); },
                                   isLandscape);
            m_touchUI.Initialize();
            // Prepare and init IAPManager
            m_iapManager.Initialize(OnIAPInitialized,
                                    OnIAPInitializeFailed,
                                    OnPurchaseCompleted,
                                    OnPurchaseFailed);

            // Later orientation changes reach OnScreenOrientationChanged through this event.
            Locator.GetMain().ScreenOrientationChanged += OnScreenOrientationChanged;
            // Run after every panel is initialized, so the canvas scaler matches the starting
            // orientation before anything is shown.
            InitOrientationSettings(isLandscape);

            m_isInitialized = true;
        }

        public void PushToUIScreenStack(UIScreens uiScreen)
        {
            // A screen already anywhere in the stack is not pushed again. Pushing Title, Credits,
            // then Title leaves [Title, Credits] with Credits on top.
            if (!m_uiScreensStack.Contains(uiScreen))
                m_uiScreensStack.Push(uiScreen);
        }

        public void PopUIScreenStack()
        {
            // Popping an empty stack does nothing instead of throwing InvalidOperationException.
            if (m_uiScreensStack.Count > 0)
                m_uiScreensStack.Pop();
        }

        public void SetHUDScore(int score)
        {
            m_inGameUI.SetScore(score);
        }

        public void AssignResultsUIHiddenToTitleCallback(Action onResultsUIHiddenToTitle)
        {
            m_onResultsUIHiddenToTitle = onResultsUIHiddenToTitle;
        }

        public void AssignTitleCallbacks(Action onStartBtnClicked)
        {
            m_titleUI.AssignCallbacks(onStartBtnClicked);
        }

        public void AssignInGameCallbacks(Action onPauseBtnClicked, Action onTutorialFinished)
        {
            m_inGameUI.AssignCallbacks(onPauseBtnClicked, onTutorialFinished);
        }

        public void AssignResultsCallbacks(Action onTryAgainBtnClicked, Action onAdContinue, Action onReturnToMainMenuBtnClicked)
        {
            m_resultsUI.AssignCallbacks(onTryAgainBtnClicked, onAdContinue, onReturnToMainMenuBtnClicked);
        }

        public void OnStartScene()
        {
            m_titleUI.ShowWithAnim();
        }

        public void OnPrepareNewGameRound()
        {
            // Resets the HUD to zero before a round starts.
            m_inGameUI.SetScore(0);
        }

        public void OnStartGameRound()
        {
            // Hide options UI if visible
            if (m_optionsUI.IsShown)
            {
                // Options close independently of the title; they do not wait for each other's
                // animation.
                m_optionsUI.HideWithAnim();
            }
            // Hide UI elements accordingly
            if (m_titleUI.IsShown)
                m_titleUI.HideWithAnim(() =>
                {
                    // Show in-game UI
                    m_inGameUI.ShowWithAnim(true);
                });
            // If tutorial has not been shown, show it
            if (!m_inGameUI.HasPlayedTutorial())
                m_inGameUI.PlayTutorial();
        }

        /// <summary>
        /// Pauses an unfinished tutorial, hides the in-game HUD and passes every argument unchanged
        /// to the results panel.
        /// </summary>
        public void OnEndGameRound(int finalScore, 
                                   int prevHighScore, 
                                   bool showDoctorsNeverRest, 
                                   int roundsPlayedSinceAppOpen, 
                                   int totalRoundsPlayed, 
                                   bool allowAdContinue)
        {
            // Pause tutorial if it was showing during this round
            if (!m_inGameUI.HasPlayedTutorial())
                m_inGameUI.PauseTutorial();
            // Hide in-game UI
            m_inGameUI.HideWithAnim();
            // Show results UI
            m_resultsUI.ShowWithAnim(finalScore, prevHighScore, showDoctorsNeverRest, roundsPlayedSinceAppOpen, totalRoundsPlayed, allowAdContinue);
        }

        /// <summary>
        /// In-game UI reappears only after the results hide finishes, but the tutorial resume below
        /// runs at once without waiting for that animation.
        /// </summary>
        public void OnContinueOrTryAgain()
        {
            // Hide results UI
            m_resultsUI.HideWithAnim(() =>
            {
                // Show in-game UI
                m_inGameUI.ShowWithAnim();
            });
            // Resume tutorial if it was paused during this round
            if (!m_inGameUI.HasPlayedTutorial())
                m_inGameUI.ResumeTutorial();
        }

        public void OnReturnToMainMenu()
        {
            // Title is shown only once the results panel's hide completes, through
            // OnResultsUIHiddenToTitle.
            m_inGameUI.HideWithAnim(true);
            m_resultsUI.HideWithAnim(OnResultsUIHiddenToTitle);
        }

        public void OnLeaderboardsBtnClicked()
        {
            // An unauthenticated click only starts authentication. The leaderboard opens on a
            // later click made once IsAuthenticated is true.
            if (!Locator.GetSocialManager().IsAuthenticated)
            {
                Locator.GetSocialManager().Authenticate();
            }
            else
            {
                Locator.GetSocialManager().ShowLeaderboardUI(SocialData.Leaderboard.top_score, UnityEngine.SocialPlatforms.TimeScope.AllTime);
            }
        }

        public void OnAchievementsBtnClicked()
        {
            // Same two-step pattern as the leaderboard button: authenticate first, show
            // achievements on a later click.
            if (!Locator.GetSocialManager().IsAuthenticated)
            {
                Locator.GetSocialManager().Authenticate();
            }
            else
            {
                Locator.GetSocialManager().ShowAchievementsUI();
            }
        }

        public void OnRemoveAdsBtnClicked()
        {
            // The outcome comes back through OnPurchaseCompleted or OnPurchaseFailed, registered
            // with the manager in Initialize.
            m_iapManager.BuyProduct(UnityIAPManager.RemoveAdsProductID);
        }

        public void OnRestorePurchaseBtnClicked()
        {
            // OnRestorePurchasesFinished receives the result and updates the options panel only on
            // success.
            m_iapManager.RestorePurchases(OnRestorePurchasesFinished);
        }

        public void OnCreditsBtnClicked()
        {
            // Options content scrolls out first; backing out of credits re-shows it through the
            // callback given to the credits panel.
            m_optionsUI.ScrollOutCurrentGroup();
            m_creditsUI.ShowWithAnim();
        }


        // Private methods

        private void OnCreditsBackBtnClicked()
        {
            m_creditsUI.HideWithAnim();
        }

        private void OnResultsUIHiddenToTitle()
        {
            m_titleUI.ShowWithAnim();
            // Title show has already started when the external callback runs.
            m_onResultsUIHiddenToTitle();
        }

        private void ScrollInOptions()
        {
            m_optionsUI.ShowWithAnim(true);
        }

        /// <summary>
        /// The canvas scaler is updated before the panels so they relayout against the new
        /// reference resolution.
        /// </summary>
        public void OnScreenOrientationChanged(object sender, Main.ScreenOrientationChangedEventArgs e)
        {
            bool isLandscape = e.IsLandscape;

            // Update settings for UI
            UpdateOrientationSettings(isLandscape);
            m_titleUI.OnScreenOrientationChanged(isLandscape);
            m_optionsUI.OnScreenOrientationChanged(isLandscape);
            m_creditsUI.OnScreenOrientationChanged(isLandscape);
            m_inGameUI.OnScreenOrientationChanged(isLandscape);
            m_resultsUI.OnScreenOrientationChanged(isLandscape);
        }

        private void Update()
        {
            // Escape acts on the top of the screen stack: Title quits, Credits goes back, Results
            // returns to the menu, and None does nothing.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                switch (ActiveUIScreen)
                {
                    case UIScreens.Title:
                        Application.Quit();
                        break;
                    case UIScreens.Credits:
                        OnCreditsBackBtnClicked();
                        break;
                    case UIScreens.Results:
                        OnReturnToMainMenu();
                        break;
                    default:
                        break;
                }
            }

            // Update tap effect UI
            UpdateTapEffect();
        }

        private void OnPurchaseCompleted(string itemID)
        {
            // Cast with as, so the result is null if the data manager is not a GameDataManager; it
            // is only used in the remove-ads case.
            GameDataManager gameDataManager = Locator.GetDataManager() as GameDataManager;

            // Only the remove-ads product changes state; any other ID is ignored.
            switch (itemID)
            {
                case UnityIAPManager.RemoveAdsProductID:
                    m_optionsUI.RemoveRemoveAdsBtn();
                    gameDataManager.SetRemovedAds();
                    break;
                default:
                    break;
            }
        }

        private void OnPurchaseFailed(string itemID, string failureReason)
        {

        }

        private void OnIAPInitialized()
        {

        }

        private void OnIAPInitializeFailed(string failureReason)
        {

        }

        private void OnRestorePurchasesFinished(bool success)
        {
            // A failed restore leaves the button and the saved data unchanged.
            if (success)
            {
                m_optionsUI.RemoveRestorePurchaseBtn();
                (Locator.GetDataManager() as GameDataManager).SetRestoredPurchases();
            }
        }

        private void UpdateTapEffect()
        {
            // One effect per finger on the frame it touches down; held or moving touches add
            // nothing.
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; ++i)
                {
                    var touch = Input.GetTouch(i);

                    if (touch.phase == TouchPhase.Began)
                    {
                        Vector2 pos = touch.position;
                        // Screen pixels become 0–1 fractions. A touch at (640, 400) on a 1280×800
                        // screen gives (0.5, 0.5), which TouchUI maps into its own canvas rect.
                        Vector2 normalizedPos = new Vector2(pos.x / Screen.width, pos.y / Screen.height);
                        m_touchUI.OnTouch(normalizedPos);
                    }
                }
            }
        }

        private void InitOrientationSettings(bool isLandscape)
        {
            // Sets the landscape resolution first; the update call then swaps the axes when
            // starting in portrait.
            m_uiCanvasScaler.referenceResolution = new Vector2(m_canvasScalerLandscapeWidth, m_canvasScalerLandscapeHeight);

            UpdateOrientationSettings(isLandscape);
        }

        private void UpdateOrientationSettings(bool isLandscape)
        {
            // Portrait swaps width and height, so the default 1280×800 becomes 800×1280.
            m_uiCanvasScaler.referenceResolution = new Vector2(isLandscape ? m_canvasScalerLandscapeWidth : m_canvasScalerLandscapeHeight, 
                                                               isLandscape ? m_canvasScalerLandscapeHeight : m_canvasScalerLandscapeWidth);
        }
    }
}
