/*
 * Drives the title screen. A show sequence sweeps the title image in from the left and fades in
 * the start button, scrolling in the options panel part way through. A hide sequence sweeps the
 * title out toward the right and fades the button. A looping heartbeat pulse on the start button
 * and a looping highlight sweep across the title are restarted on show and rewound when the hide
 * finishes. All tweens are built paused in Initialize, so it must run before ShowWithAnim or
 * HideWithAnim. Layout switches between landscape values cached from the prefab and fixed portrait
 * values.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using Nordarex;

public class TitleUI : UIBase
{
    [Header("Prefab references")]
    [SerializeField]
    private Image m_titleImage;
    [SerializeField]
    private Button m_startBtn;
    [SerializeField]
    private Image m_startBtnImage;
    [SerializeField]
    private Text m_startBtnText;
    [SerializeField]
    private Image m_titleHighlight;

    [Header("Animation")]
    [SerializeField]
    private float m_fadeDuration = 1.5f;
    [Tooltip("Number of beats for highlight to traverse from start to end of the title text")]
    [SerializeField]
    private float m_highlightPeriod = 2f;

    [Header("Heart beat animation")]
    [SerializeField]
    private int m_bpm = 75;
    [Tooltip("First beat per pair")]
    [SerializeField]
    private float m_s1Scale = 0.3f;
    [SerializeField]
    private float m_s1Duration = 0.5f;
    [Tooltip("Second beat per pair")]
    [SerializeField]
    private float m_s2Scale = 0.2f;
    [SerializeField]
    private float m_s2Duration = 0.55f;

    private Action m_onStartBtnClicked;
    /// <summary>
    /// Stored by HideWithAnim and invoked, if non-null, when the hide sequence completes.
    /// </summary>
    private Action m_onTitleUIHidden;

    private Sequence m_showTitleSeq;
    private Sequence m_hideTitleSeq;
    private Sequence m_startHeartbeatSeq;
    private Tween m_highlightTween;

    // Landscape settings
    private float m_landscapeTitleImageOffsetMinX;
    /// <summary>
    /// Landscape values are read from the prefab's current layout in InitOrientationSettings, not
    /// set here.
    /// </summary>
    private float m_landscapeTitleImageOffsetMaxX;
    private float m_landscapeTitleImageHeight;
    private float m_landscapeTitleImagePosY;
    private float m_landscapeStartBtnPosY;
    private Vector2 m_landscapeStartBtnSize = Vector2.zero;

    // Portrait settings
    private float m_portraitTitleImageOffsetMinX = -130;
    /// <summary>
    /// Portrait layout values are fixed in code and not serialized.
    /// </summary>
    private float m_portraitTitleImageOffsetMaxX = 150;
    private float m_portraitTitleImageHeight = 300;
    private float m_portraitTitleImagePosY = 60;
    private float m_portraitStartBtnPosY = -330;
    private Vector2 m_portraitStartBtnSize = new Vector2(120, 180);

    public void Initialize(Action onShow, 
                    Action onHide, 
                    Action scrollInOptions,
                    bool isLandscape)
    {
        // Stored in base-class fields; TitleUI itself never invokes them.
        m_onShowUI = onShow;
        m_onHideUI = onHide;

        // Setup UI settings for orientation
        InitOrientationSettings(isLandscape);
        // Setup UI animations
        InitUIAnimations(scrollInOptions);

        // Set only after orientation and animations are prepared.
        m_isInitialized = true;
    }

    public void ShowWithAnim()
    {
        // Play anim
        m_showTitleSeq.Restart();
        // Sequences are built with auto-kill off, so Restart can replay them from the beginning on
        // every show.
        m_startHeartbeatSeq.Restart();
        m_highlightTween.Restart();
        // Show UI
        Show();
    }

    public void HideWithAnim(Action onTitleUIHidden = null)
    {
        // Replaces any earlier callback; passing null means nothing extra runs when the hide
        // completes.
        m_onTitleUIHidden = onTitleUIHidden;
        // Play anim
        m_hideTitleSeq.Restart();
    }

    public void AssignCallbacks(Action onStartBtnClicked)
    {
        m_onStartBtnClicked = onStartBtnClicked;
    }

    public void OnStartBtnClicked()
    {
        // Invoked without a null check, so AssignCallbacks must run before the button can be
        // clicked.
        m_onStartBtnClicked();
    }

    public void OnScreenOrientationChanged(bool isLandscape)
    {
        UpdateOrientationSettings(isLandscape);
    }


    // Private methods

    private void InitUIAnimations(Action scrollInOptions)
    {
        // Show title sequence
        m_showTitleSeq = DOTween.Sequence().Pause().SetAutoKill(false);
        // Each play disables the button and moves the fill origin to the left so the title fills
        // left to right; the hide sequence moves it to the right.
        m_showTitleSeq.OnPlay(() =>
        {
            DisableInteractable();
            m_titleImage.fillOrigin = (int)Image.OriginHorizontal.Left;
        });
        // From() starts the fill at 0 and tweens toward the image's current fill amount.
        m_showTitleSeq.Join(m_titleImage.DOFillAmount(0, m_fadeDuration).From().SetEase(Ease.Linear));
        m_showTitleSeq.Join(m_startBtnImage.DOFade(0, m_fadeDuration).From());
        // Options begin scrolling in 0.6 of the way through the first stage rather than after the
        // whole show.
        m_showTitleSeq.InsertCallback(0.6f * m_fadeDuration, () => 
        {
            scrollInOptions();
        });
        // Appended, so the text fade starts after the joined tweens end; the full show takes twice
        // the fade duration, 3 s by default.
        m_showTitleSeq.Append(m_startBtnText.DOFade(0, m_fadeDuration).From());
        // The button becomes clickable only once the whole show has finished.
        m_showTitleSeq.OnComplete(() => { EnableInteractable(); });

        // Hide title sequence
        m_hideTitleSeq = DOTween.Sequence().Pause().SetAutoKill(false);
        m_hideTitleSeq.OnPlay(() => 
        {
            DisableInteractable();
            m_titleImage.fillOrigin = (int)Image.OriginHorizontal.Right;
        });
        m_hideTitleSeq.Join(m_titleImage.DOFillAmount(1, m_fadeDuration).From().SetEase(Ease.Linear));
        m_hideTitleSeq.Join(m_startBtnText.DOFade(0, m_fadeDuration));
        m_hideTitleSeq.Join(m_startBtnImage.DOFade(0, m_fadeDuration));
        // Loops are rewound before the callback and Hide run, so the next show restarts them from
        // their first frame.
        m_hideTitleSeq.OnComplete(() =>
        {
            m_startHeartbeatSeq.Rewind();
            m_highlightTween.Rewind();

            if (m_onTitleUIHidden != null)
                m_onTitleUIHidden();

            Hide();
        });

        // Create start button pulse animation
        m_startHeartbeatSeq = DOTween.Sequence().Pause().SetAutoKill(false).SetLoops(-1);
        // At defaults a pair lasts 0.5 + 0.55 = 1.05 s against a 0.8 s beat at 75 bpm, so the
        // pause below is 0 and each loop takes 1.05 s.
        m_startHeartbeatSeq.Join(m_startBtnImage.rectTransform.DOPunchScale(Vector3.one * m_s1Scale, m_s1Duration, 0, 0f));
        // Appended so the second punch follows the first instead of overlapping it.
        m_startHeartbeatSeq.Append(m_startBtnImage.rectTransform.DOPunchScale(Vector3.one * m_s2Scale, m_s2Duration, 0, 0f));
        // The rest of the beat follows the pair; a pair longer than a beat gets no pause, since a
        // negative one would cut the second punch short at every loop.
        m_startHeartbeatSeq.AppendInterval(Mathf.Max(0f, 60f / m_bpm - m_s1Duration - m_s2Duration));

        // Create title highlight animation
        float highlightEnd = -1f * m_titleHighlight.rectTransform.anchoredPosition.x;
        // The sweep ends at the mirror of its starting x. A highlight starting at x = -300 ends at
        // +300 and takes 1.6 s at the defaults.
        float highlightDuration = m_highlightPeriod * (60f / m_bpm);
        m_highlightTween = m_titleHighlight.rectTransform.DOLocalMoveX(highlightEnd, highlightDuration).SetEase(Ease.Linear);
        // Loops forever, restarting from the start position each cycle until rewound.
        m_highlightTween.Pause().SetAutoKill(false).SetLoops(-1);
    }

    private void EnableInteractable()
    {
        m_startBtn.interactable = true;
    }

    private void DisableInteractable()
    {
        m_startBtn.interactable = false;
    }

    /// <summary>
    /// Landscape values are taken from the current layout, so this must run while the prefab still
    /// has its landscape layout, before any portrait update.
    /// </summary>
    private void InitOrientationSettings(bool isLandscape)
    {
        // Cache landscape native setting values
        m_landscapeTitleImageOffsetMinX = m_titleImage.rectTransform.offsetMin.x;
        m_landscapeTitleImageOffsetMaxX = m_titleImage.rectTransform.offsetMax.x;
        m_landscapeTitleImageHeight = m_titleImage.rectTransform.sizeDelta.y;
        m_landscapeTitleImagePosY = m_titleImage.rectTransform.anchoredPosition.y;
        m_landscapeStartBtnPosY = m_startBtn.GetComponent<RectTransform>().anchoredPosition.y;
        m_landscapeStartBtnSize = m_startBtn.GetComponent<RectTransform>().sizeDelta;

        UpdateOrientationSettings(isLandscape);
    }

    // Assumes landscape orientation is the default state
    private void UpdateOrientationSettings(bool isLandscape)
    {
        // Adjust title image
        RectTransform titleImageRect = m_titleImage.rectTransform;
        // Only the horizontal offsets change; the vertical parts of offsetMin and offsetMax are
        // kept.
        titleImageRect.offsetMin = new Vector2(isLandscape ? m_landscapeTitleImageOffsetMinX : m_portraitTitleImageOffsetMinX, 
                                               titleImageRect.offsetMin.y);
        titleImageRect.offsetMax = new Vector2(isLandscape ? m_landscapeTitleImageOffsetMaxX : m_portraitTitleImageOffsetMaxX, 
                                               titleImageRect.offsetMax.y);
        titleImageRect.sizeDelta = new Vector2(titleImageRect.sizeDelta.x, 
                                               isLandscape ? m_landscapeTitleImageHeight : m_portraitTitleImageHeight);
        titleImageRect.anchoredPosition = new Vector2(titleImageRect.anchoredPosition.x, 
                                                      isLandscape ? m_landscapeTitleImagePosY : m_portraitTitleImagePosY);

        // Adjust start button
        RectTransform startBtnRect = m_startBtn.GetComponent<RectTransform>();
        startBtnRect.anchoredPosition = new Vector2(startBtnRect.anchoredPosition.x, 
                                                    isLandscape ? m_landscapeStartBtnPosY : m_portraitStartBtnPosY);
        // The size is replaced outright, becoming 120×180 in portrait.
        startBtnRect.sizeDelta = isLandscape ? m_landscapeStartBtnSize : m_portraitStartBtnSize;
    }
}
