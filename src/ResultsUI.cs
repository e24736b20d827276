/*
 * Runs the results screen shown after each round. It fills in the score texts, chooses which
 * reveal animation plays, and decides whether an ad-continue button, a forced video ad, a rate
 * prompt or a share prompt appears. It also fades everything out when the screen is dismissed.
 * Initialize must run first: it records the layout authored in the scene as the landscape layout,
 * places widgets for the current orientation, and builds the paused, reusable DOTween sequences
 * that later calls restart or rewind. ShowWithAnim sets per-round flags that the scroll-in
 * completion handler and the video ad callbacks read later. An orientation change swaps the layout
 * and rebuilds only the scroll-in sequence, resuming it at the same elapsed time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Nordarex;
using Facebook.Unity;

/// <summary>
/// This UI class handles the results reveal screen after every round. It has two variations to fit landscape and portrait views.
/// </summary>
public class ResultsUI : UIBase
{
    /// <summary>
    /// PackageName is appended to the store URL opened by OnRateBtnClicked.
    /// </summary>
    private const string
        AppStoreID = "YOUR_APP_STORE_ID",
        PackageName = "com.JalbeTo.KeepMeAlive";

    /// <summary>
    /// The first three are set by AssignCallbacks and invoked directly by the button handlers and
    /// the rewarded-ad finish, so AssignCallbacks must run before any of those can fire.
    /// m_onResultsUIHidden is replaced on each accepted HideWithAnim call.
    /// </summary>
    private Action
        m_onTryAgainBtnClicked,
        m_onAdContinue,
        m_onReturnToMainMenuBtnClicked,
        m_onResultsUIHidden;

    /// <summary>
    /// Supplies the ad, rate and share round intervals and the daily cap on forced ads that
    /// ShowWithAnim checks.
    /// </summary>
    [SerializeField]
    private GameConstants m_gameConstants;

    [Header("Prefab references")]

    [SerializeField]
    private Image m_buttonPanel;

    [SerializeField]
    private Text m_adContinueText;

    [SerializeField]
    private Button m_adContinueBtn;

    [SerializeField]
    private Button m_returnToMainMenuBtn;

    [SerializeField]
    private Button m_tryAgainBtn;

    [SerializeField]
    private Text m_highScoreFlavorText;

    [SerializeField]
    private Image m_shareOverlay;

    [SerializeField]
    private Text m_shareText;

    [SerializeField]
    private Button m_shareBtn;

    [SerializeField]
    private Button m_noShareBtn;

    [SerializeField]
    private Text m_shareBtnText;

    [SerializeField]
    private Text m_noShareBtnText;

    [SerializeField]
    private Image m_rateGameOverlay;

    [SerializeField]
    private Text m_rateGameText;

    [SerializeField]
    private Button m_rateBtn;

    [SerializeField]
    private Button m_noRateBtn;

    [SerializeField]
    private Text m_rateBtnText;

    [SerializeField]
    private Text m_noRateBtnText;

    [SerializeField]
    private Image m_resultTextPanel;

    /// <summary>
    /// ShowWithAnim appends "S" to this text for any score other than 1, so it should end in the
    /// singular word.
    /// </summary>
    [TextArea]
    [SerializeField]
    private string m_scoreFlavorTextStr = "YOU KEPT DEATH AWAY FOR\n\n\n\n\nSECOND";

    [SerializeField]
    private Text m_scoreText;

    [SerializeField]
    private Text m_scoreFlavorText;

    [SerializeField]
    private Text m_highScoreText;

    [SerializeField]
    private Text m_doctorsNeverRestText;

    /// <summary>
    /// ShowWithAnim picks one of these according to showDoctorsNeverRest.
    /// </summary>
    private const string
        AdContinueDoctorsNeverRestString = "Watch Ad to keep me alive",
        AdContinueRegularString = "Watch Ad to keep me alive";

    [Header("Score text sizes")]

    [SerializeField]
    private int m_scoreNormalSize = 210;

    [Tooltip("Decrease in score text font size for every extra digit beyond 3 digits, i.e. 1000+ score)")]
    [SerializeField]
    private int m_scoreSizeDecreasePerDigitOver3 = 40;

    // UI hide/show animations

    private Sequence
        m_resultsScrollInSeq,
        m_doctorsNeverRestSeq,
        m_regularResultTextFadeInSeq,
        m_highScoreResultTextFadeInSeq,
        m_shareFadeOutSeq,
        m_rateGameFadeOutSeq,
        m_resultsFadeOutSeq;

    [Header("Animation")]

    [SerializeField]
    private float m_scrollDuration = 1.0f;

    [SerializeField]
    private float m_fadeDuration = 0.8f;

    [Tooltip("Time that \"Doctors Never Rest\" stays on screen before fading out into the normal results text")]
    [SerializeField]
    private float m_doctorsNeverRestWaitTime = 1.5f;

    [Tooltip("Hidden position of button panel at left edge of screen")]
    [SerializeField]
    private float m_buttonPanelHiddenPosX = -1300;

    [Tooltip("Hidden position of result text panel at bottom edge of screen")]
    [SerializeField]
    private float m_resultTextPanelHiddenPosY = -800;

    /// <summary>
    /// At most one of the two orientation flags is true, and it names the orientation the scroll-in
    /// sequence was built for. m_showIntrusiveAd is decided per round and cleared when a video ends
    /// or the ad-continue button is pressed. m_isRatingGame is set when the store page opens and
    /// consumed on the next resume.
    /// </summary>
    private bool
        m_areAnimationsInitForLandscape,
        m_areAnimationsInitForPortrait,
        m_allowAdContinue,
        m_showIntrusiveAd,
        m_isRatingGame;

    private bool m_isLandscape = true;

    /// <summary>
    /// The zero values are overwritten in InitOrientationSettings with the layout authored in the
    /// scene.
    /// </summary>
    private Vector2
        m_landscapeButtonPanelAnchorMin = Vector2.zero,
        m_landscapeButtonPanelAnchorMax = Vector2.zero;

    private float m_landscapeButtonPanelHeight;

    /// <summary>
    /// The NoAd positions apply when the ad-continue button is hidden. The other two landscape
    /// positions are captured from the scene.
    /// </summary>
    private Vector2
        m_landscapeAdContinueBtnPos = Vector2.zero,
        m_landscapeTryAgainBtnNoAdPos = new Vector2(65, -18),
        m_landscapeTryAgainBtnPos = Vector2.zero,
        m_landscapeReturnToMainMenuBtnNoAdPos = new Vector2(390, -18),
        m_landscapeReturnToMainMenuBtnPos = Vector2.zero;

    /// <summary>
    /// Portrait positions are fixed here rather than captured, because the scene is laid out for
    /// landscape.
    /// </summary>
    private Vector2
        m_portraitAdContinueBtnPos = new Vector2(0, -10),
        m_portraitTryAgainBtnNoAdPos = new Vector2(0, -100),
        m_portraitTryAgainBtnPos = new Vector2(0, -245),
        m_portraitReturnToMainMenuBtnNoAdPos = new Vector2(0, -390),
        m_portraitReturnToMainMenuBtnPos = new Vector2(0, -480);

    private Vector2
        m_landscapeShareTextPos = Vector2.zero,
        m_landscapeShareBtnPos = Vector2.zero,
        m_landscapeNoShareBtnPos = Vector2.zero;

    private Vector2
        m_portraitShareTextPos = new Vector2(0, -100),
        m_portraitShareBtnPos = new Vector2(0, -210),
        m_portraitNoShareBtnPos = new Vector2(0, -340);

    private Vector2
        m_landscapeRateGameTextPos = Vector2.zero,
        m_landscapeRateBtnPos = Vector2.zero,
        m_landscapeNoRateBtnPos = Vector2.zero;

    private Vector2
        m_portraitRateGameTextPos = new Vector2(0, -100),
        m_portraitRateBtnPos = new Vector2(0, -210),
        m_portraitNoRateBtnPos = new Vector2(0, -340);

    private Vector2
        m_landscapeResultTextPanelAnchorMin = Vector2.zero,
        m_landscapeResultTextPanelAnchorMax = Vector2.zero;

    /// <summary>
    /// Y position given to the result text panel in portrait by UpdateOrientationSettings.
    /// </summary>
    private float
        m_portraitResultTextPanelPosY = 340;

    private float
        m_landscapeResultTextPanelWidth,
        m_landscapeResultTextPanelPosX;

    /// <summary>
    /// Must be called once before ShowWithAnim or HideWithAnim, because the sequences those methods
    /// restart are created here. m_onShowUI and m_onHideUI are fields of the base class.
    /// </summary>
    public void Initialize(Action onShow, Action onHide, bool isLandscape)
    {
        m_onShowUI = onShow;
        m_onHideUI = onHide;

        m_isLandscape = isLandscape;

        // Today's local date is formatted as a string and compared for inequality, so any day
        // different from the stored one resets the daily forced-ad count.
        string todayString = DateTime.Now.Date.ToString();

        // Reset intrusive ad count if this is a new day
        if (todayString != GameData.DateLastPlayed)
        {
            GameData.DateLastPlayed = todayString;
            GameData.IntrusiveAdCountToday = 0;
            DebugUtils.Log("New day: Resetting intrusive ad count to 0");
        }

        // The scene layout must be recorded before the animations are built. The scroll-in
        // sequence's From tweens then move the panels back to wherever they were placed for the
        // current orientation.
        InitOrientationSettings(isLandscape);
        InitUIAnimations(isLandscape);

        m_isInitialized = true;
    }

    public void ShowWithAnim(int score, int prevHighScore, bool showDoctorsNeverRest, int roundsPlayedSinceAppOpen, int totalRoundsPlayed, bool allowAdContinue)
    {
        DebugUtils.Log("Round " + roundsPlayedSinceAppOpen);

        m_scoreText.text = score.ToString();
        bool isNewHighScore = score > prevHighScore;

        // Calculate score text size based on number of digits in the score
        int normalScoreSize = m_scoreNormalSize;
        // Example with the default sizes: score 12345 has 5 characters, so extraDigits is 2 and
        // the font becomes 210 - 40*2 = 130. Any score of up to three characters keeps 210.
        int extraDigits = Mathf.Max(0, score.ToString().Length - 3);
        m_scoreText.fontSize = normalScoreSize - (m_scoreSizeDecreasePerDigitOver3 * extraDigits);

        // A score of exactly 1 keeps the singular wording; 0 and every other value get "S".
        m_scoreFlavorText.text = m_scoreFlavorTextStr + (score != 1 ? "S" : string.Empty);
        m_adContinueText.text = showDoctorsNeverRest ? AdContinueDoctorsNeverRestString : AdContinueRegularString;
        m_allowAdContinue = allowAdContinue;
        // The high-score texts stay shown from an earlier record round until a record shows them.
        m_highScoreFlavorText.rectTransform.Hide();
        m_highScoreText.rectTransform.Hide();

        // The Doctors Never Rest intro plays first, then hands over to the high-score or regular
        // reveal. Without the intro, one of those two plays at once.
        if (showDoctorsNeverRest)
        {
            StartCoroutine(ShowDoctorsNeverRestResult(isNewHighScore));
        }
        else if (isNewHighScore)
        {
            ShowHighScoreResult();
        }
        else
        {
            ShowRegularResult();
        }

        // Show intrusive video ad on this UI if allowed, 
        m_showIntrusiveAd = allowAdContinue &&
                            !((GameDataManager)Locator.GetDataManager()).GetRemovedAds() &&
                            GameData.IntrusiveAdCountToday < m_gameConstants.MaxIntrusiveAdsPerDay &&
                            m_gameConstants.GameRoundsUntilShowAd > 0 &&
                            roundsPlayedSinceAppOpen % m_gameConstants.GameRoundsUntilShowAd == 0;

        // In the condition above, the GameRoundsUntilShowAd > 0 check guards the modulo. With an
        // interval of 3, rounds 3, 6, 9 since app open qualify if the daily cap and ad removal
        // allow. UpdateResultsButtons runs after m_allowAdContinue is set, so the layout matches
        // this round.
        UpdateResultsButtons();

        GameDataManager dataMgr = (GameDataManager)Locator.GetDataManager();

        // The rate prompt counts all rounds ever played, while the share prompt counts rounds
        // since app open. When both would fire in the same round, only the rate prompt shows. A
        // zero interval disables either prompt.
        if (!dataMgr.GetRatedGame() && m_gameConstants.GameRoundsUntilShowRateGameDialog > 0 && totalRoundsPlayed % m_gameConstants.GameRoundsUntilShowRateGameDialog == 0)
        {
            ShowRateGameDialog();
        }
        else if (!dataMgr.GetSharedOnFacebook() && m_gameConstants.GameRoundsUntilShowShareDialog > 0 && roundsPlayedSinceAppOpen % m_gameConstants.GameRoundsUntilShowShareDialog == 0)
        {
            ShowShareDialog();
        }
        
        m_resultsFadeOutSeq.Rewind(); // Stop fade out seq if it is still in progress, just in case
        // The sequence's OnPlay disables all buttons and its OnComplete re-enables them and checks
        // for a forced ad, so such an ad starts only after the panels finish scrolling in.
        m_resultsScrollInSeq.Restart();

        Show();
    }

    /// <summary>
    /// A call is ignored, and its callback dropped, while scroll-in, either prompt fade-out or the
    /// results fade-out is still playing. The reveal text sequences do not block it.
    /// </summary>
    public void HideWithAnim(Action onResultsUIHidden = null)
    {
        if (m_resultsScrollInSeq.IsPlaying() ||
            m_shareFadeOutSeq.IsPlaying() ||
            m_rateGameFadeOutSeq.IsPlaying() ||
            m_resultsFadeOutSeq.IsPlaying())
        {
            return;
        }

        // Invoked from the fade-out's OnComplete after Hide. A later accepted call replaces it.
        m_onResultsUIHidden = onResultsUIHidden;
        m_resultsFadeOutSeq.Restart();
    }

    public void AssignCallbacks(Action onTryAgainBtnClicked, Action onAdContinue, Action onReturnToMainMenuBtnClicked)
    {
        m_onTryAgainBtnClicked = onTryAgainBtnClicked;
        m_onAdContinue = onAdContinue;
        m_onReturnToMainMenuBtnClicked = onReturnToMainMenuBtnClicked;
    }

    public void OnTryAgainBtnClicked()
    {
        m_onTryAgainBtnClicked();
    }

    /// <summary>
    /// Clearing m_showIntrusiveAd first makes OnVideoAdFinished treat this video as a rewarded
    /// continue and call m_onAdContinue. If no video is ready, nothing happens.
    /// </summary>
    public void OnAdContinueBtnClicked()
    {
        m_showIntrusiveAd = false;

        if (IsAdAvailable)
        {
            Locator.GetAdManager().ShowVideoAd(
                isIntrusive: false,
                onFinish: OnVideoAdFinished,
                onSkipped: OnVideoAdSkipped,
                onFailed: OnVideoAdFailed);
        }
    }

    public void OnReturnToMainMenuBtnClicked()
    {
        m_onReturnToMainMenuBtnClicked();
    }

    public void OnShareBtnClicked()
    {
        string linkStr = @"https://www.facebook.example/Keep-Me-Alive/";
        // Title and description are passed empty. OnFacebookShare receives whether the share
        // succeeded.
        Locator.GetFacebookManager().ShareLink(new Uri(linkStr), string.Empty, string.Empty, onComplete: OnFacebookShare);

        DebugUtils.Log("Share on Facebook");
    }

    public void OnNoShareBtnClicked()
    {
        m_shareFadeOutSeq.Restart();
    }

    /// <summary>
    /// On failure the prompt stays up so the player can try again or dismiss it.
    /// </summary>
    private void OnFacebookShare(bool succeeded)
    {
        DebugUtils.Log("FB Share " + (succeeded ? "succeeded" : "failed"));

        if (succeeded)
        {
            GameDataManager dataMgr = (GameDataManager)Locator.GetDataManager();
            dataMgr.SetSharedOnFacebook();

            m_shareText.text = "Thanks!";
            // The thanks text is enlarged by half and both buttons are removed before the delayed
            // fade-out.
            m_shareText.fontSize = (int)(m_shareText.fontSize * 1.5f);
            m_shareBtn.gameObject.SetActive(false);
            m_noShareBtn.gameObject.SetActive(false);

            StartCoroutine(DelayedShareFadeOut());
        }
    }

    /// <summary>
    /// Leaves the thanks text on screen for one second before the prompt fades out.
    /// </summary>
    IEnumerator DelayedShareFadeOut()
    {
        yield return new WaitForSeconds(1f);

        m_shareFadeOutSeq.Restart();
    }

    public void OnRateBtnClicked()
    {
        // Opening the store page takes the app out of focus. The next resume reads this flag and
        // records the game as rated.
        m_isRatingGame = true;

        Application.OpenURL("market://details?id=" + PackageName);
    }

    public void OnNoRateBtnClicked()
    {
        m_rateGameFadeOutSeq.Restart();
    }

    /// <summary>
    /// Called by both OnApplicationFocus and OnApplicationPause, so it can run twice for one
    /// resume. The flag is cleared at the end, which makes the second call do nothing.
    /// </summary>
    private void OnGameResumeFromSuspend()
    {
        // Rating only takes effect if the player clicked the Rate button
        if (m_isRatingGame)
        {
            GameDataManager dataMgr = (GameDataManager)Locator.GetDataManager();
            dataMgr.SetRatedGame(true);

            m_rateGameText.text = "Thanks!";
            // The thanks text is enlarged by a fifth, and both buttons are removed before the
            // delayed fade-out.
            m_rateGameText.fontSize = (int)(m_rateGameText.fontSize * 1.2f);
            m_rateBtn.gameObject.SetActive(false);
            m_noRateBtn.gameObject.SetActive(false);

            StartCoroutine(DelayedRateGameFadeOut());
        }

        m_isRatingGame = false;
    }

    private IEnumerator DelayedRateGameFadeOut()
    {
        yield return new WaitForSeconds(1f);

        m_rateGameFadeOutSeq.Restart();
    }

    /// <summary>
    /// Stores the orientation first, because UpdateResultsButtons reads m_isLandscape while
    /// UpdateOrientationSettings runs.
    /// </summary>
    public void OnScreenOrientationChanged(bool isLandscape)
    {
        m_isLandscape = isLandscape;
        UpdateOrientationSettings(isLandscape);
    }

    private void OnApplicationFocus(bool isFocused)
    {
        if (isFocused)
        {
            OnGameResumeFromSuspend();
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            OnGameResumeFromSuspend();
        }
    }

    /// <summary>
    /// Rewinding the two fade-in sequences puts their From tweens back at alpha 0. This keeps the
    /// score and high-score texts invisible while the intro plays.
    /// </summary>
    private IEnumerator ShowDoctorsNeverRestResult(bool isNewHighScore)
    {
        m_regularResultTextFadeInSeq.Rewind();
        m_highScoreResultTextFadeInSeq.Rewind();

        m_doctorsNeverRestSeq.Restart();
        // With default values the intro lasts 0.8 + 1.5 + 0.8 = 3.1 seconds before the score is
        // revealed.
        yield return m_doctorsNeverRestSeq.WaitForCompletion();

        if (isNewHighScore)
        {
            ShowHighScoreResult();
        }
        else
        {
            ShowRegularResult();
        }
    }

    private void ShowRegularResult()
    {
        m_regularResultTextFadeInSeq.Restart();
    }

    private void ShowHighScoreResult()
    {
        m_highScoreResultTextFadeInSeq.Restart();
    }

    /// <summary>
    /// Every sequence is created paused with auto-kill off, so it survives completion and can be
    /// restarted or rewound each round. Each From fade runs from alpha 0 up to the alpha the
    /// graphic had when the tween was built.
    /// </summary>
    private void InitUIAnimations(bool isLandscape)
    {
        UpdateUIAnimationOrientation(isLandscape);

        m_regularResultTextFadeInSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(() =>
        {
            m_scoreFlavorText.rectTransform.Show();
        });
        m_regularResultTextFadeInSeq.Join(m_scoreFlavorText.DOFade(0, m_fadeDuration).From());
        m_regularResultTextFadeInSeq.Join(m_scoreText.DOFade(0, m_fadeDuration).From());

        m_highScoreResultTextFadeInSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(() =>
        {
            m_highScoreFlavorText.rectTransform.Show();
            m_highScoreText.rectTransform.Show();
        });
        m_highScoreResultTextFadeInSeq.Join(m_highScoreFlavorText.DOFade(0, m_fadeDuration).From());
        m_highScoreResultTextFadeInSeq.Join(m_highScoreText.DOFade(0, m_fadeDuration).From());
        // The score text fades to full alpha here because the high-score path never plays the
        // regular sequence that would otherwise reveal it.
        m_highScoreResultTextFadeInSeq.Join(m_scoreText.DOFade(1, m_fadeDuration));

        m_doctorsNeverRestSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(() =>
        {
            m_doctorsNeverRestText.rectTransform.Show();
        });
        // Append makes the intro run in order: fade in, hold for m_doctorsNeverRestWaitTime, then
        // fade out.
        m_doctorsNeverRestSeq.Append(m_doctorsNeverRestText.DOFade(0, m_fadeDuration).From());
        m_doctorsNeverRestSeq.AppendInterval(m_doctorsNeverRestWaitTime);
        m_doctorsNeverRestSeq.Append(m_doctorsNeverRestText.DOFade(0, m_fadeDuration));

        m_shareFadeOutSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(() =>
        {
            DisableInteractable();
        });
        m_shareFadeOutSeq.Append(m_shareText.DOFade(0, m_fadeDuration));
        m_shareFadeOutSeq.Join(m_shareBtn.targetGraphic.DOFade(0, m_fadeDuration));
        m_shareFadeOutSeq.Join(m_noShareBtn.targetGraphic.DOFade(0, m_fadeDuration));
        m_shareFadeOutSeq.Join(m_shareBtnText.DOFade(0, m_fadeDuration));
        m_shareFadeOutSeq.Join(m_noShareBtnText.DOFade(0, m_fadeDuration));
        // The overlay fade is appended after the joined text and button fades, so the prompt takes
        // twice m_fadeDuration, 1.6 seconds by default.
        m_shareFadeOutSeq.Append(m_shareOverlay.DOFade(0, m_fadeDuration));
        // Once faded, the prompt parts are hidden and the buttons made usable again. The next
        // ShowShareDialog rewinds the alphas.
        m_shareFadeOutSeq.OnComplete(() =>
        {
            EnableInteractable();

            m_shareOverlay.GetComponent<RectTransform>().Hide();
            m_shareText.GetComponent<RectTransform>().Hide();
            m_shareBtn.GetComponent<RectTransform>().Hide();
            m_noShareBtn.GetComponent<RectTransform>().Hide();
        });

        m_rateGameFadeOutSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(() =>
        {
            DisableInteractable();
        });
        m_rateGameFadeOutSeq.Append(m_rateGameText.DOFade(0, m_fadeDuration));
        m_rateGameFadeOutSeq.Join(m_rateBtn.targetGraphic.DOFade(0, m_fadeDuration));
        m_rateGameFadeOutSeq.Join(m_noRateBtn.targetGraphic.DOFade(0, m_fadeDuration));
        m_rateGameFadeOutSeq.Join(m_rateBtnText.DOFade(0, m_fadeDuration));
        m_rateGameFadeOutSeq.Join(m_noRateBtnText.DOFade(0, m_fadeDuration));
        m_rateGameFadeOutSeq.Append(m_rateGameOverlay.DOFade(0, m_fadeDuration));
        m_rateGameFadeOutSeq.OnComplete(() =>
        {
            EnableInteractable();

            m_rateGameOverlay.GetComponent<RectTransform>().Hide();
            m_rateGameText.GetComponent<RectTransform>().Hide();
            m_rateBtn.GetComponent<RectTransform>().Hide();
            m_noRateBtn.GetComponent<RectTransform>().Hide();
        });

        m_resultsFadeOutSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(() =>
        {
            DisableInteractable();
        });

        // The graphics under both panels are collected once, when this runs. Graphics added to the
        // panels later are not faded out.
        Graphic[] buttons = m_buttonPanel.GetComponentsInChildren<Graphic>();
        foreach (var button in buttons)
        {
            m_resultsFadeOutSeq.Join(button.DOFade(0, m_fadeDuration));
        }

        Graphic[] texts = m_resultTextPanel.GetComponentsInChildren<Graphic>();
        foreach (var text in texts)
        {
            m_resultsFadeOutSeq.Join(text.DOFade(0, m_fadeDuration));
        }

        // Hide runs before the stored callback, so the callback sees the screen already hidden.
        m_resultsFadeOutSeq.OnComplete(() =>
        {
            Hide();

            if (m_onResultsUIHidden != null)
            {
                m_onResultsUIHidden();
            }
        });
    }

    /// <summary>
    /// Returns false and changes nothing when the scroll-in sequence already matches the
    /// orientation. Otherwise it kills the old sequence and builds a new one. The caller uses the
    /// return value to decide whether to restore playback progress.
    /// </summary>
    private bool UpdateUIAnimationOrientation(bool isLandscape)
    {
        // && binds tighter than ||, so each orientation is tested against its own flag.
        if (isLandscape && m_areAnimationsInitForLandscape || !isLandscape && m_areAnimationsInitForPortrait)
        {
            return false;
        }

        m_areAnimationsInitForLandscape = isLandscape;
        m_areAnimationsInitForPortrait = !isLandscape;

        if (m_resultsScrollInSeq != null)
        {
            m_resultsScrollInSeq.Kill();
            m_resultsScrollInSeq = null;
        }

        m_resultsScrollInSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(DisableInteractable);

        if (isLandscape)
        {
            // Landscape slides the button panel in along X and the text panel along Y. Portrait
            // swaps the axes and applies the same two offsets on them.
            m_resultsScrollInSeq.Join(m_buttonPanel.rectTransform.DOLocalMoveX(m_buttonPanelHiddenPosX, m_scrollDuration).From());
            m_resultsScrollInSeq.Join(m_resultTextPanel.rectTransform.DOLocalMoveY(m_resultTextPanelHiddenPosY, m_scrollDuration).From());
        }
        else
        {
            m_resultsScrollInSeq.Join(m_buttonPanel.rectTransform.DOLocalMoveY(m_buttonPanelHiddenPosX, m_scrollDuration).From());
            m_resultsScrollInSeq.Join(m_resultTextPanel.rectTransform.DOLocalMoveX(m_resultTextPanelHiddenPosY, m_scrollDuration).From());
        }

        m_resultsScrollInSeq.OnComplete(() =>
        {
            EnableInteractable();
            CheckShowIntrusiveAd();
        });

        return true;
    }

    /// <summary>
    /// Sets all seven buttons whether or not they are currently shown.
    /// </summary>
    private void EnableInteractable()
    {
        m_adContinueBtn.interactable = true;
        m_returnToMainMenuBtn.interactable = true;
        m_tryAgainBtn.interactable = true;
        m_shareBtn.interactable = true;
        m_noShareBtn.interactable = true;
        m_rateBtn.interactable = true;
        m_noRateBtn.interactable = true;
    }

    private void DisableInteractable()
    {
        m_adContinueBtn.interactable = false;
        m_returnToMainMenuBtn.interactable = false;
        m_tryAgainBtn.interactable = false;
        m_shareBtn.interactable = false;
        m_noShareBtn.interactable = false;
        m_rateBtn.interactable = false;
        m_noRateBtn.interactable = false;
    }

    /// <summary>
    /// The forced ad plays only if this round chose one and an intrusive video is ready at the
    /// moment the scroll-in ends. Otherwise nothing happens.
    /// </summary>
    private void CheckShowIntrusiveAd()
    {
        if (m_showIntrusiveAd && Locator.GetAdManager().IsVideoAdReady(isIntrusive: true))
        {
            Locator.GetAdManager().ShowVideoAd(
                isIntrusive: true,
                onFinish: OnVideoAdFinished,
                onSkipped: OnVideoAdSkipped,
                onFailed: OnVideoAdFailed);
        }
    }

    /// <summary>
    /// m_showIntrusiveAd tells the two kinds of video apart. A finished forced ad refreshes the
    /// buttons and counts toward the daily cap. A finished rewarded ad continues the game through
    /// m_onAdContinue.
    /// </summary>
    private void OnVideoAdFinished()
    {
        if (m_showIntrusiveAd)
        {
            UpdateResultsButtons();
            m_showIntrusiveAd = false;
            GameData.IntrusiveAdCountToday++;
            DebugUtils.Log("Intrusive ad #" + GameData.IntrusiveAdCountToday);
        }
        else
        {
            m_onAdContinue();
        }
    }

    /// <summary>
    /// A skipped forced ad still counts toward the daily cap. A skipped rewarded ad gives no
    /// continue.
    /// </summary>
    private void OnVideoAdSkipped()
    {
        UpdateResultsButtons();

        if (m_showIntrusiveAd)
        {
            m_showIntrusiveAd = false;
            GameData.IntrusiveAdCountToday++;
            DebugUtils.Log("Intrusive ad #" + GameData.IntrusiveAdCountToday);
        }
    }

    /// <summary>
    /// A failed video does not count toward the daily cap. The buttons are refreshed in case no
    /// video is ready any more.
    /// </summary>
    private void OnVideoAdFailed()
    {
        UpdateResultsButtons();
        m_showIntrusiveAd = false;
    }

    /// <summary>
    /// The ad-continue button shows only when a video is ready and this round allows it. Try Again
    /// and Return to Main Menu move to the three-button or two-button positions for the current
    /// orientation.
    /// </summary>
    private void UpdateResultsButtons()
    {
        if (IsAdAvailable && m_allowAdContinue)
        {
            m_adContinueBtn.GetComponent<RectTransform>().Show();

            m_tryAgainBtn.GetComponent<RectTransform>().anchoredPosition = m_isLandscape ? m_landscapeTryAgainBtnPos : m_portraitTryAgainBtnPos;
            m_returnToMainMenuBtn.GetComponent<RectTransform>().anchoredPosition = m_isLandscape ? m_landscapeReturnToMainMenuBtnPos : m_portraitReturnToMainMenuBtnPos;
        }
        else
        {
            m_adContinueBtn.GetComponent<RectTransform>().Hide();

            m_tryAgainBtn.GetComponent<RectTransform>().anchoredPosition = m_isLandscape ? m_landscapeTryAgainBtnNoAdPos : m_portraitTryAgainBtnNoAdPos;
            m_returnToMainMenuBtn.GetComponent<RectTransform>().anchoredPosition = m_isLandscape ? m_landscapeReturnToMainMenuBtnNoAdPos : m_portraitReturnToMainMenuBtnNoAdPos;
        }
    }

    /// <summary>
    /// Checks video readiness without the isIntrusive argument that the forced ad check passes.
    /// </summary>
    private bool IsAdAvailable
    {
        get
        {
            return Locator.GetAdManager().IsVideoAdReady();
        }
    }

    /// <summary>
    /// All four prompt parts stay visible until a button press or a successful share starts the
    /// fade-out.
    /// </summary>
    private void ShowShareDialog()
    {
        // Rewind puts back the alpha that an earlier "no share" faded out.
        m_shareFadeOutSeq.Rewind();
        m_shareOverlay.GetComponent<RectTransform>().Show();
        m_shareText.GetComponent<RectTransform>().Show();
        m_shareBtn.GetComponent<RectTransform>().Show();
        m_noShareBtn.GetComponent<RectTransform>().Show();
    }

    /// <summary>
    /// Rewind restores the alphas that an earlier "no rate" fade-out lowered.
    /// </summary>
    private void ShowRateGameDialog()
    {
        m_rateGameFadeOutSeq.Rewind();
        m_rateGameOverlay.GetComponent<RectTransform>().Show();
        m_rateGameText.GetComponent<RectTransform>().Show();
        m_rateBtn.GetComponent<RectTransform>().Show();
        m_noRateBtn.GetComponent<RectTransform>().Show();
    }

    /// <summary>
    /// Whatever layout the widgets have when this runs is stored as the landscape layout. It must
    /// run while they are still in their authored positions, since running it in portrait would
    /// store portrait values as landscape ones.
    /// </summary>
    private void InitOrientationSettings(bool isLandscape)
    {
        RectTransform buttonPanelRect = m_buttonPanel.rectTransform;
        m_landscapeButtonPanelAnchorMin = buttonPanelRect.anchorMin;
        m_landscapeButtonPanelAnchorMax = buttonPanelRect.anchorMax;
        m_landscapeButtonPanelHeight = buttonPanelRect.sizeDelta.y;
        
        m_landscapeAdContinueBtnPos = m_adContinueBtn.GetComponent<RectTransform>().anchoredPosition;
        m_landscapeTryAgainBtnPos = m_tryAgainBtn.GetComponent<RectTransform>().anchoredPosition;
        m_landscapeReturnToMainMenuBtnPos = m_returnToMainMenuBtn.GetComponent<RectTransform>().anchoredPosition;

        m_landscapeShareTextPos = m_shareText.rectTransform.anchoredPosition;
        m_landscapeShareBtnPos = m_shareBtn.GetComponent<RectTransform>().anchoredPosition;
        m_landscapeNoShareBtnPos = m_noShareBtn.GetComponent<RectTransform>().anchoredPosition;

        m_landscapeRateGameTextPos = m_rateGameText.rectTransform.anchoredPosition;
        m_landscapeRateBtnPos = m_rateBtn.GetComponent<RectTransform>().anchoredPosition;
        m_landscapeNoRateBtnPos = m_noRateBtn.GetComponent<RectTransform>().anchoredPosition;

        RectTransform resultTextPanelRect = m_resultTextPanel.rectTransform;
        m_landscapeResultTextPanelAnchorMin = resultTextPanelRect.anchorMin;
        m_landscapeResultTextPanelAnchorMax = resultTextPanelRect.anchorMax;
        m_landscapeResultTextPanelWidth = resultTextPanelRect.sizeDelta.x;
        m_landscapeResultTextPanelPosX = resultTextPanelRect.anchoredPosition.x;

        UpdateOrientationSettings(isLandscape);
    }

    /// <summary>
    /// In portrait the two panels trade anchors. The button panel uses the text panel's landscape
    /// anchors and the text panel uses the button panel's. Each panel's stored landscape thickness
    /// becomes its size on the other axis. The zeroed offsets and positions stretch each panel
    /// along its anchored axis.
    /// </summary>
    private void UpdateOrientationSettings(bool isLandscape)
    {
        RectTransform buttonPanelRect = m_buttonPanel.rectTransform;
        buttonPanelRect.anchorMin = isLandscape ? m_landscapeButtonPanelAnchorMin : m_landscapeResultTextPanelAnchorMin;
        buttonPanelRect.anchorMax = isLandscape ? m_landscapeButtonPanelAnchorMax : m_landscapeResultTextPanelAnchorMax;
        buttonPanelRect.sizeDelta = new Vector2(isLandscape ? buttonPanelRect.sizeDelta.x : m_landscapeButtonPanelHeight, isLandscape ? m_landscapeButtonPanelHeight : buttonPanelRect.sizeDelta.y);
        buttonPanelRect.offsetMin = new Vector2(isLandscape ? 0 : buttonPanelRect.offsetMin.x, isLandscape ? buttonPanelRect.offsetMin.y : 0);
        buttonPanelRect.offsetMax = new Vector2(isLandscape ? 0 : buttonPanelRect.offsetMax.x, isLandscape ? buttonPanelRect.offsetMax.y : 0);
        buttonPanelRect.anchoredPosition = new Vector2(isLandscape ? buttonPanelRect.anchoredPosition.x : 0, isLandscape ? 0 : buttonPanelRect.anchoredPosition.y);

        m_adContinueBtn.GetComponent<RectTransform>().anchoredPosition = isLandscape ? m_landscapeAdContinueBtnPos : m_portraitAdContinueBtnPos;
        // Button positions depend on both orientation and ad availability, so they are set by
        // UpdateResultsButtons rather than here.
        UpdateResultsButtons();

        m_shareText.rectTransform.anchoredPosition = isLandscape ? m_landscapeShareTextPos : m_portraitShareTextPos;
        m_shareBtn.GetComponent<RectTransform>().anchoredPosition = isLandscape ? m_landscapeShareBtnPos : m_portraitShareBtnPos;
        m_noShareBtn.GetComponent<RectTransform>().anchoredPosition = isLandscape ? m_landscapeNoShareBtnPos : m_portraitNoShareBtnPos;

        m_rateGameText.rectTransform.anchoredPosition = isLandscape ? m_landscapeRateGameTextPos : m_portraitRateGameTextPos;
        m_rateBtn.GetComponent<RectTransform>().anchoredPosition = isLandscape ? m_landscapeRateBtnPos : m_portraitRateBtnPos;
        m_noRateBtn.GetComponent<RectTransform>().anchoredPosition = isLandscape ? m_landscapeNoRateBtnPos : m_portraitNoRateBtnPos;

        RectTransform resultTextPanelRect = m_resultTextPanel.rectTransform;
        resultTextPanelRect.anchorMin = isLandscape ? m_landscapeResultTextPanelAnchorMin : m_landscapeButtonPanelAnchorMin;
        resultTextPanelRect.anchorMax = isLandscape ? m_landscapeResultTextPanelAnchorMax : m_landscapeButtonPanelAnchorMax;
        // The text panel's landscape width becomes its portrait height, and its portrait Y comes
        // from m_portraitResultTextPanelPosY.
        resultTextPanelRect.sizeDelta = new Vector2(isLandscape ? m_landscapeResultTextPanelWidth : resultTextPanelRect.sizeDelta.x, isLandscape ? resultTextPanelRect.sizeDelta.y : m_landscapeResultTextPanelWidth);
        resultTextPanelRect.offsetMin = new Vector2(isLandscape ? resultTextPanelRect.offsetMin.x : 0, isLandscape ? 0 : resultTextPanelRect.offsetMin.y);
        resultTextPanelRect.offsetMax = new Vector2(isLandscape ? resultTextPanelRect.offsetMax.x : 0, isLandscape ? 0 : resultTextPanelRect.offsetMax.y);
        resultTextPanelRect.anchoredPosition = new Vector2(isLandscape ? m_landscapeResultTextPanelPosX : resultTextPanelRect.anchoredPosition.x, isLandscape ? resultTextPanelRect.anchoredPosition.y : m_portraitResultTextPanelPosY);

        // The scroll-in sequence is rebuilt for the new orientation and its progress carried over.
        // Example: rotating 0.4 seconds into a 1.0-second scroll jumps the new sequence to 0.4 and
        // keeps playing. A finished scroll is completed at once, so the panels sit in their final
        // places.
        if (m_resultsScrollInSeq != null)
        {
            bool isPlaying = m_resultsScrollInSeq.IsPlaying();
            bool isCompleted = m_resultsScrollInSeq.IsComplete();
            float elapsed = m_resultsScrollInSeq.Elapsed();

            m_resultsScrollInSeq.Pause();
            bool success = UpdateUIAnimationOrientation(isLandscape);

            if (success)
            {
                if (isPlaying)
                {
                    m_resultsScrollInSeq.Goto(elapsed, andPlay: true);
                }
                if (isCompleted)
                {
                    m_resultsScrollInSeq.Complete();
                }
            }
        }
    }
}
