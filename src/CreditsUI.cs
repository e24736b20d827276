/*
 * Shows a credits screen. A fade sequence reveals the overlay, the label and the current entry,
 * and starts a back button sliding in from the right. It then hands off to an endless loop that
 * cross-fades the position and name texts through the entries in order. Initialize must run first,
 * since it records the landscape button position and builds every tween. Hiding reverses the fade
 * and button tweens; their rewinds hide the screen and report the button scrolled out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using Nordarex;

public class CreditsUI : UIBase
{
	#region Attributes

	/// <summary>
	/// Called directly by OnBackBtnClicked, so Initialize must have set it.
	/// </summary>
	private Action m_onBackBtnClicked;

	// -- Prefab references
	[Header("Prefab references")]
	[SerializeField]
	private Image m_creditsOverlay;
	[SerializeField]
	private Text m_creditsLabelText;
	[SerializeField]
	private Text m_positionText;
	[SerializeField]
	private Text m_nameText;
	[SerializeField]
	private Button m_backBtn;
	[SerializeField]
	private RectTransform m_buttonGroup;

	[Header("Credits contents")]
	[SerializeField]
	private CreditsItem[] m_creditsContents;

	[Header("Animation")]
	[Tooltip("Time to fade in/out the credits UI")]
	[SerializeField]
	private float m_fadeDuration = 0.8f;
	[Tooltip("Time to fade in/out each credits item")]
	[SerializeField]
	private float m_itemFadeDuration = 0.5f;
	[Tooltip("Time to maintain each credits item fully shown before fading to the next item")]
	[SerializeField]
	private float m_itemShowDuration = 0.9f;
	[Tooltip("Hidden position of button group (back button) on right edge of screen")]
	[SerializeField]
	private float m_buttonGroupHiddenPosX = 300f;
	[Tooltip("Time to scroll the back button in/out")]
	[SerializeField]
	private float m_scrollDuration = 0.8f;

	private Sequence m_creditsFadeSeq;
	private Sequence m_creditsItemFadeSeq;
	private Tween m_btnGroupScrollInTween;

	/// <summary>
	/// Index of the entry on screen; wraps to 0 after the last.
	/// </summary>
	private int m_curCreditsItem = 0;

	/// <summary>
	/// Portrait Y of the button group; the landscape Y is read from the prefab layout.
	/// </summary>
	private float m_portraitButtonGroupPosY = -40f;
	private float m_landscapeButtonGroupPosY;

	#endregion

	//---------------------------------------------------------------------

	public void Initialize(Action onShow, Action onHide, Action onBackBtnClicked,
		Action onBackBtnScrolledOut, bool isLandscape)
	{
		m_onShowUI = onShow;
		m_onHideUI = onHide;
		m_onBackBtnClicked = onBackBtnClicked;

		DebugUtils.AssertIsNotNull(m_creditsContents, "No credits items to show");

		InitOrientationSettings(isLandscape);
		InitUIAnimations(onBackBtnScrolledOut);

		m_isInitialized = true;
	}

	//---------------------------------------------------------------------

	public void ShowWithAnim()
	{
		// Every showing starts from the first entry, wherever the item loop last stopped.
		SetFirstCreditsItem();
		m_creditsFadeSeq.Restart();

		Show();
	}

	//---------------------------------------------------------------------

	public void HideWithAnim()
	{
		// A hide is ignored while the fade-in or the button scroll-in is still running.
		if (m_creditsFadeSeq.IsPlaying() || m_btnGroupScrollInTween.IsPlaying())
		{
			return;
		}

		m_creditsFadeSeq.PlayBackwards();
		// Only paused; the next show rewinds it through the fade sequence's OnPlay.
		m_creditsItemFadeSeq.Pause();
		m_btnGroupScrollInTween.PlayBackwards();
	}

	//---------------------------------------------------------------------

	public void OnBackBtnClicked()
	{
		m_onBackBtnClicked();
	}

	//---------------------------------------------------------------------

	public void OnScreenOrientationChanged(bool isLandscape)
	{
		UpdateOrientationSettings(isLandscape);
	}

	//---------------------------------------------------------------------

	private void InitUIAnimations(Action onBackBtnScrolledOut)
	{
		// From() starts the group at the hidden X and moves it to its layout X. The button stays
		// disabled until the move completes, and rewinding back to hidden reports the scroll-out.
		m_btnGroupScrollInTween = m_buttonGroup.DOLocalMoveX(m_buttonGroupHiddenPosX, m_scrollDuration)
			.From()
			.SetEase(Ease.OutBack, 1f)
			.Pause()
			.SetAutoKill(false)
			.OnPlay(delegate() { m_backBtn.interactable = false; })
			.OnRewind(delegate() { onBackBtnScrolledOut(); })
			.OnComplete(delegate() { m_backBtn.interactable = true; });

		m_creditsFadeSeq = DOTween.Sequence()
			.Pause()
			.SetAutoKill(false)
			.OnPlay(delegate(){ m_creditsItemFadeSeq.Rewind(); })
			.OnRewind(delegate(){ Hide(); })
			// Fade in the credits label/overlay and back button
			.Append(m_creditsOverlay.DOFade(0f, m_fadeDuration).From())
			.AppendCallback(delegate() {
				// This callback also fires while the sequence plays backwards during a hide; the
				// check keeps it from restarting the scroll-in then.
				if (!m_creditsFadeSeq.isBackwards)
				{
					m_btnGroupScrollInTween.Restart();
				}
			})
			.Append(m_creditsLabelText.DOFade(0f, m_fadeDuration).From())
			.Join(m_positionText.DOFade(0f, m_fadeDuration).From())
			.Join(m_nameText.DOFade(0f, m_fadeDuration).From())
			.OnComplete(delegate(){ m_creditsItemFadeSeq.Restart(); });

		// Each loop holds the entry, fades both texts out, swaps to the next entry and fades them
		// in. With the defaults that is 0.9 + 0.5 + 0.5 = 1.9 seconds per entry, repeated without
		// end.
		m_creditsItemFadeSeq = DOTween.Sequence()
			.Pause()
			.SetAutoKill(false)
			.SetLoops(-1)
			// After being shown for some time, fade to the next credits item
			.AppendInterval(m_itemShowDuration)
			.Append(m_positionText.DOFade(0f, m_itemFadeDuration))
			.Join(m_nameText.DOFade(0f, m_itemFadeDuration))
			.AppendCallback(delegate() { SetNextCreditsItem(); })
			.Append(m_positionText.DOFade(1f, m_itemFadeDuration))
			.Join(m_nameText.DOFade(1f, m_itemFadeDuration));
	}

	//---------------------------------------------------------------------

	private void SetFirstCreditsItem()
	{
		m_curCreditsItem = 0;
		m_positionText.text = m_creditsContents[0].Position;
		m_nameText.text = m_creditsContents[0].Name;
	}

	//---------------------------------------------------------------------

	private void SetNextCreditsItem()
	{
		m_curCreditsItem++;
		// With 3 entries, index 2 advances to 3, which resets to 0.
		if (m_curCreditsItem >= m_creditsContents.Length)
		{
			m_curCreditsItem = 0;
		}
			
		m_positionText.text = m_creditsContents[m_curCreditsItem].Position;
		m_nameText.text = m_creditsContents[m_curCreditsItem].Name;
	}

	//---------------------------------------------------------------------

	private void InitOrientationSettings(bool isLandscape)
	{
		// The prefab's Y is taken as the landscape position, so this must run before any
		// orientation change moves it.
		m_landscapeButtonGroupPosY = m_buttonGroup.anchoredPosition.y;

		UpdateOrientationSettings(isLandscape);
	}

	//---------------------------------------------------------------------

	private void UpdateOrientationSettings(bool isLandscape)
	{
		var buttonGroupAnchoredPos = m_buttonGroup.anchoredPosition;
		m_buttonGroup.anchoredPosition = new Vector2(buttonGroupAnchoredPos.x,
			(isLandscape) ? m_landscapeButtonGroupPosY : m_portraitButtonGroupPosY);
	}

	//---------------------------------------------------------------------

	#region Falls under CreditsUI
	[Serializable]
	public struct CreditsItem
	{
		public string Position;
		[TextArea]
		public string Name;
	}
	#endregion
}
