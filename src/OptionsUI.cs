/*
 * Runs an options panel whose two button groups slide sideways to take each other's place, plus
 * sound toggles, purchase and credits buttons, and a fade-out hide. Initialize must run before the
 * other methods: it stores the button callbacks, sets the toggle labels, lays out the buttons,
 * sets the groups' Y for the orientation and builds three paused, reusable DOTween sequences.
 * Switching groups plays the shown group's scroll-in backwards, and that sequence's rewind
 * callback restarts the other group when its request flag is set. While a sequence plays, an input
 * catcher object is active to block clicks, and it is turned off on completion or rewind.
 */
using System;
using UnityEngine.UI;
using Nordarex;
using UnityEngine;
using DG.Tweening;

public class OptionsUI : UIBase
{
    [Header("Prefab references")]
    [SerializeField] private RectTransform m_buttonGroup1;
    [SerializeField] private RectTransform m_buttonGroup2;
    [SerializeField] private Text m_bgmText;
    [SerializeField] private Text m_sfxText;
    [SerializeField] private GameObject m_inputCatcher;
    [SerializeField] private Button m_removeAdsBtn;
    [SerializeField] private Button m_restorePurchaseBtn;
    [SerializeField] private Button m_creditsBtn;
    [SerializeField] private Button m_backBtn;

    private Action m_onLeaderboardsBtnClicked;
    private Action m_onAchievementsBtnClicked;
    private Action m_onRemoveAdsBtnClicked;
    private Action m_onRestorePurchaseBtnClicked;
    private Action m_onCreditsBtnClicked;

    /// <summary>
    /// Requests for the other group to scroll in once the current group's backward play reaches its
    /// start; hiding and scrolling out clear both so no group follows.
    /// </summary>
    private bool m_showButtonGroup1;
    private bool m_showButtonGroup2;
    /// <summary>
    /// Flipped as soon as a switch starts, before the animation ends, so it names the group that is
    /// shown or on its way in.
    /// </summary>
    private bool m_isButtonGroup1Shown = true;
    private Sequence m_group1ScrollInSeq;
    private Sequence m_group2ScrollInSeq;
    private Sequence m_optionsHideSeq;

    /// <summary>
    /// Portrait Y is fixed, while landscape Y is whatever group 1's anchored Y is when Initialize
    /// runs.
    /// </summary>
    private float m_portraitButtonGroupPosY = -40f;
    private float m_landscapeButtonGroupPosY;

    [Header("Animation")] 
    [SerializeField] private float m_scrollDuration = 0.8f;
    [SerializeField] private float m_fadeDuration =0.8f;
    public void Initialize(Action onLeaderboardsBtnClicked, Action onAchievementsBtnClicked, Action onRemoveAdsBtnClicked, Action onRestorePurchaseBtnClicked, Action onCreditsBtnClicked, bool isLandscape)
    {
        m_onLeaderboardsBtnClicked = onLeaderboardsBtnClicked;
        m_onAchievementsBtnClicked = onAchievementsBtnClicked;
        m_onRemoveAdsBtnClicked = onRemoveAdsBtnClicked;
        m_onRestorePurchaseBtnClicked = onRestorePurchaseBtnClicked;
        m_onCreditsBtnClicked = onCreditsBtnClicked;

        UpdateVolumeToggles();
        // The restore purchase button is always removed at startup, without animation.
        RemoveRestorePurchaseBtn(false);

        // With ads already removed, that button is hidden at once, off to X 700.
        if ((Locator.GetDataManager() as GameDataManager).GetRemovedAds())
        {
            RemoveRemoveAdsBtn(false);
        }

        InitOrientationSettings(isLandscape);
        InitUIAnimations();
        m_isInitialized = true;
    }

    public void ShowWithAnim(bool showFirstGroup = true)
    {
        // With true, group 1 is always shown; with false, whichever group was last shown comes
        // back.
        if (showFirstGroup)
        {
            m_group1ScrollInSeq.Restart();
            m_group2ScrollInSeq.Rewind();
            m_isButtonGroup1Shown = true;
        }
        else if (m_isButtonGroup1Shown)
        {
            m_group1ScrollInSeq.Restart();
            m_group2ScrollInSeq.Rewind();
        }
        else
        {
            m_group2ScrollInSeq.Restart();
            m_group1ScrollInSeq.Rewind();
        }

        Show();
    }

    public void HideWithAnim()
    {
        // Both flags are cleared so the fade-out does not chain a scroll-in.
        m_optionsHideSeq.Restart();
        m_showButtonGroup1 = false;
        m_showButtonGroup2 = false;
    }

    /// <summary>
    /// Unlike a switch, this plays the current group out without queuing the other, since both
    /// flags are cleared first.
    /// </summary>
    public void ScrollOutCurrentGroup()
    {
        m_showButtonGroup1 = false;
        m_showButtonGroup2 = false;

        if (m_isButtonGroup1Shown)
            m_group1ScrollInSeq.PlayBackwards();
        else
            m_group2ScrollInSeq.PlayBackwards();
    }

    public void RemoveRemoveAdsBtn(bool animate = true)
    {
        // Returns early if the button is already inactive, so repeat calls do nothing.
        if (!m_removeAdsBtn.gameObject.activeSelf)
            return;
        
        if (animate)
        {
            // Slides the button to local X 700 over 0.6 seconds and deactivates it only when the
            // slide ends.
            m_removeAdsBtn.GetComponent<RectTransform>().DOLocalMoveX(700f, .6f).SetEase(Ease.OutCirc)
                 .OnComplete(() =>
                {
                    m_removeAdsBtn.gameObject.SetActive(false);
                });
        }
        else
        {
            m_removeAdsBtn.gameObject.SetActive(false);
            m_removeAdsBtn.transform.SetLocalPosX(700f);
        }
    }

    public void RemoveRestorePurchaseBtn(bool animate = true)
    {
        //always remove restore purchase btn
        if (animate)
        {
            // Unlike the remove-ads method, there is no check for an already inactive button.
            m_restorePurchaseBtn.GetComponent<RectTransform>().DOLocalMoveX(700f, .6f).SetEase(Ease.OutCirc)
                .OnComplete(() =>
                {
                    m_restorePurchaseBtn.gameObject.SetActive(false);
                    // Only X was animated, so the restore button's Y is unchanged here; credits
                    // moves up into its slot and back into the credits slot, closing the gap.
                    m_backBtn.GetComponent<RectTransform>().DOLocalMoveY(m_creditsBtn.transform.localPosition.y, 0.3f);
                    m_creditsBtn.GetComponent<RectTransform>().DOLocalMoveY(m_restorePurchaseBtn.transform.localPosition.y, 0.3f);
                });
        }
        else
        {
            m_restorePurchaseBtn.gameObject.SetActive(false);
            m_restorePurchaseBtn.transform.SetLocalPosX(700f);
            // Back must read credits' Y before credits moves, e.g. restore -100, credits -200,
            // back -300 becomes credits -100, back -200.
            m_backBtn.transform.SetLocalPosY(m_creditsBtn.transform.localPosition.y);
            m_creditsBtn.transform.SetLocalPosY(m_restorePurchaseBtn.transform.localPosition.y);
        }
    }

    /// <summary>
    /// Same switch as ToggleButtonGroup: the shown group plays backwards and its rewind callback
    /// brings in the other group.
    /// </summary>
    public void OnOptionsBtnClicked()
    {
        if (m_isButtonGroup1Shown)
        {
            m_showButtonGroup2 = true;
            m_group1ScrollInSeq.PlayBackwards();
        }
        else
        {
            m_showButtonGroup1 = true;
            m_group2ScrollInSeq.PlayBackwards();
        }

        m_isButtonGroup1Shown = !m_isButtonGroup1Shown;
    }

    public void OnBGMBtnClicked()
    {
        var soundMgr = Locator.GetSoundManager();

        bool isMuted = soundMgr.AreBGMMuted();
        // The label comes from the state before the change, so a muted BGM is unmuted and reads
        // ON.
        soundMgr.SetBGMVolume(isMuted ? SoundManager.NormalVolume : SoundManager.MutedVolume);
        m_bgmText.text = "BGM: " +  (isMuted ? "ON" : "OFF");
    }

    public void OnSFXBtnClicked()
    {
        var soundMgr = Locator.GetSoundManager();

        bool isMuted = soundMgr.AreSFXMuted();
        soundMgr.SetSFXVolume(isMuted ? SoundManager.NormalVolume : SoundManager.MutedVolume);
        m_sfxText.text = "SFX: " +  (isMuted ? "ON" : "OFF");
    }

    public void OnLeaderboardsBtnClicked()
    {
        m_onLeaderboardsBtnClicked();
    }

    public void OnAchievementsBtnClicked()
    {
        m_onAchievementsBtnClicked();
    }

    public void OnRemoveAdsBtnClicked()
    {
        m_onRemoveAdsBtnClicked();
    }

    public void OnRestorePurchaseBtnClicked()
    {
        m_onRestorePurchaseBtnClicked();
    }

    public void OnCreditsBtnClicked()
    {
        m_onCreditsBtnClicked();
    }

    public void OnBackBtnClicked()
    {
        // Back toggles groups just as the options button does.
        ToggleButtonGroup();
    }

    public void OnScreenOrientationChanged(bool isLandscape)
    {
        UpdateOrientationSettings(isLandscape);
    }

    private void InitUIAnimations()
    {
        float pos1X = m_buttonGroup1.anchoredPosition.x;
        float pos2X = m_buttonGroup2.anchoredPosition.x;

        // Auto-kill is off so the sequences can be restarted, rewound and reversed many times.
        m_group1ScrollInSeq = DOTween.Sequence().Pause().SetAutoKill(false)
            .OnPlay(OnAnimPlay).OnComplete(OnAnimComplete);
        // From() makes group 1 start at group 2's X and end at its own X, so backward play returns
        // it to group 2's X.
        m_group1ScrollInSeq.Append(m_buttonGroup1.DOLocalMoveX(pos2X, m_scrollDuration).From().SetEase(Ease.OutCirc));
        m_group1ScrollInSeq.OnRewind(() =>
        {
            EnableInteractable();
            if(m_showButtonGroup2)
                m_group2ScrollInSeq.Restart();
        });
        
        m_group2ScrollInSeq = DOTween.Sequence().Pause().SetAutoKill(false)
            .OnPlay(OnAnimPlay).OnComplete(OnAnimComplete);
        // Without From(), group 2 moves from its own X to group 1's, so backward play sends it
        // back out.
        m_group2ScrollInSeq.Append(m_buttonGroup2.DOLocalMoveX(pos1X, m_scrollDuration).SetEase(Ease.OutCirc));
        m_group2ScrollInSeq.OnRewind(() =>
        {
            EnableInteractable();
            if (m_showButtonGroup1)
                m_group1ScrollInSeq.Restart();
        });
        
        // The hide sequence blocks input while fading and then calls Hide, but does not rewind
        // itself.
        m_optionsHideSeq = DOTween.Sequence().Pause().SetAutoKill(false).OnPlay(DisableInteractable).OnComplete(Hide);

        // Fades are joined, not appended, so every graphic of both groups fades in parallel over
        // m_fadeDuration.
        foreach (var graphic in m_buttonGroup1.GetComponentsInChildren<Graphic>())
        {           
            m_optionsHideSeq.Join(graphic.DOFade(0f,m_fadeDuration));
        }

        foreach (var graphic in m_buttonGroup2.GetComponentsInChildren<Graphic>())
        {
            m_optionsHideSeq.Join(graphic.DOFade(0f,m_fadeDuration));
        }
    }

    private void ToggleButtonGroup()
    {
        if (m_isButtonGroup1Shown)
        {
            m_showButtonGroup2 = true;
            m_group1ScrollInSeq.PlayBackwards();
        }
        else
        {
            m_showButtonGroup1 = true;
            m_group2ScrollInSeq.PlayBackwards();
        }

        m_isButtonGroup1Shown = !m_isButtonGroup1Shown;
    }

    void OnAnimPlay()
    {
        DisableInteractable();
        // Rewinding the hide sequence gives graphics faded by an earlier hide their alpha back
        // before a group scrolls in.
        m_optionsHideSeq.Rewind();
    }

    void OnAnimComplete()
    {
        EnableInteractable();
    }

    void EnableInteractable()
    {
        m_inputCatcher.SetActive(false);
    }

    void DisableInteractable()
    {
        m_inputCatcher.SetActive(true);
    }

    void UpdateVolumeToggles()
    {
        var soundMgr = Locator.GetSoundManager();

        // Labels show ON when not muted, matching the labels set by the toggle handlers.
        m_bgmText.text = "BGM: " +  (soundMgr.AreBGMMuted()? "OFF" : "ON");
            
        m_sfxText.text = "SFX: " + (soundMgr.AreSFXMuted() ? "OFF" : "ON");
    }

    private void InitOrientationSettings(bool isLandscape)
    {
        // Group 1's current Y is taken as the landscape position, so this must run before any
        // orientation change moves it.
        m_landscapeButtonGroupPosY = m_buttonGroup1.anchoredPosition.y;
        UpdateOrientationSettings(isLandscape);
    }

    private void UpdateOrientationSettings(bool isLandscape)
    {
        // Only Y changes; X is kept so the scroll positions the sequences use stay valid.
        m_buttonGroup1.anchoredPosition = new Vector2(m_buttonGroup1.anchoredPosition.x, isLandscape ? m_landscapeButtonGroupPosY : m_portraitButtonGroupPosY);
        m_buttonGroup2.anchoredPosition = new Vector2(m_buttonGroup2.anchoredPosition.x, isLandscape ? m_landscapeButtonGroupPosY : m_portraitButtonGroupPosY);
    }
}
