/*
 * Runs the in-game HUD: a fade sequence for the score and pause button, an optional gray backdrop
 * fade whose rewind hides the screen, and a one-shot two-part tutorial that cross-fades two texts
 * behind a fader image. Initialize builds the tweens and records the prefab layout as the
 * landscape layout. AssignCallbacks must be called before the pause button is pressed or the
 * tutorial finishes. Once the tutorial completes, its sequence is dropped, so later tutorial calls
 * do nothing and HasPlayedTutorial reports true. Orientation changes swap the gray fade's
 * horizontal offsets and the tutorial's anchors, pivot and position.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using Nordarex;

public class InGameUI : UIBase
{
	#region Attributes

	private Action m_onPauseBtnClicked;
	private Action m_onTutorialFinished;

	// -- Prefab references
	[Header("Prefab references")]
	[SerializeField]
	private Text m_scoreText;
	[SerializeField]
	private Button m_pauseBtn;
	[SerializeField]
	private Image m_grayFadeImage;
	[SerializeField]
	private RectTransform m_tutorialRT;
	[SerializeField]
	private Text m_tutorialText1;
	[SerializeField]
	private Text m_tutorialText2;
	[SerializeField]
	private Image m_tutorialFaderImage;

	[Header("Animation")]
	[SerializeField]
	private float m_fadeDuration = 0.8f;

	[Header("Tutorial")]
	[Tooltip("Fade in/out duration of tutorial text")]
	[SerializeField]
	private float m_tutorialFadeTime = 1f;
	[Tooltip("Duration that tutorial text is kept shown")]
	[SerializeField]
	private float m_tutorialShowTime = 2f;

	private Sequence m_hudFadeSeq;
	private Tween m_grayFadeTween;

	private Sequence m_tutorialSeq;

	/// <summary>
	/// Portrait horizontal offsets of the gray fade image; the landscape values come from the
	/// prefab in InitOrientationSettings.
	/// </summary>
	private float m_portraitGrayFadeImageLeft = -150f;
	private float m_portraitGrayFadeImageRight = 150f;
	private float m_landscapeGrayFadeImageLeft;
	private float m_landscapeGrayFadeImageRight;

	/// <summary>
	/// Portrait layout anchors the tutorial at bottom center, 120 units up; the landscape fields
	/// are overwritten by InitOrientationSettings before use.
	/// </summary>
	private Vector2 m_portraitTutorialAnchorMin = new Vector2(0.5f, 0f);
	private Vector2 m_portraitTutorialAnchorMax = new Vector2(0.5f, 0f);
	private Vector2 m_portraitTutorialPivot = new Vector2(0.5f, 0f);
	private Vector2 m_portraitTutorialPos = new Vector2(0f, 120f);
	private Vector2 m_landscapeTutorialAnchorMin = Vector2.zero;
	private Vector2 m_landscapeTutorialAnchorMax = Vector2.zero;
	private Vector2 m_landscapeTutorialPivot = Vector2.zero;
	private Vector2 m_landscapeTutorialPos = Vector2.zero;

	#endregion

	//---------------------------------------------------------------------

	public void Initialize(bool isLandscape)
	{
		InitOrientationSettings(isLandscape);
		InitUIAnimations();

		m_isInitialized = true;
	}

	//---------------------------------------------------------------------

	public void ShowWithAnim(bool includeGrayFade = true)
	{
		// Restart replays the fade from transparent; its OnPlay disables the pause button until
		// the fade completes.
		m_hudFadeSeq.Restart();
		if (includeGrayFade)
		{
			m_grayFadeTween.Restart();
		}

		Show();
	}

	//---------------------------------------------------------------------

	/// <summary>
	/// The reverse of ShowWithAnim. Only the gray fade's rewind hides the screen.
	/// </summary>
	public void HideWithAnim(bool includeGrayFade = false)
	{
		// With the default false, the gray backdrop stays up while the score and button fade back
		// to transparent.
		m_hudFadeSeq.PlayBackwards();
		if (includeGrayFade)
		{
			m_grayFadeTween.PlayBackwards();
		}
	}

	//---------------------------------------------------------------------

	public void SetScore(int score)
	{
		m_scoreText.text = score.ToString();
	}

	//---------------------------------------------------------------------

	public void PlayTutorial()
	{
		// The null check covers a tutorial that has already completed, since its OnComplete clears
		// the field.
		if (m_tutorialSeq != null)
		{
			m_tutorialSeq.Restart();
		}
	}

	//---------------------------------------------------------------------

	public void PauseTutorial()
	{
		if (m_tutorialSeq != null)
		{
			m_tutorialSeq.Pause();
		}
	}

	//---------------------------------------------------------------------

	public void ResumeTutorial()
	{
		if (m_tutorialSeq != null)
		{
			m_tutorialSeq.Play();
		}
	}

	//---------------------------------------------------------------------

	public bool HasPlayedTutorial()
	{
		// True once the tutorial's OnComplete has cleared the sequence.
		return (m_tutorialSeq == null);
	}

	//---------------------------------------------------------------------

	public void AssignCallbacks(Action onPauseBtnClicked, Action onTutorialFinished)
	{
		m_onPauseBtnClicked = onPauseBtnClicked;
		m_onTutorialFinished = onTutorialFinished;
	}

	//---------------------------------------------------------------------

	public void OnPauseBtnClicked()
	{
		m_onPauseBtnClicked();
	}

	//---------------------------------------------------------------------

	public void OnScreenOrientationChanged(bool isLandscape)
	{
		UpdateOrientationSettings(isLandscape);
	}

	//---------------------------------------------------------------------

	private void InitUIAnimations()
	{
		// Join on an empty sequence places both fades at time zero, so score and button fade
		// together.
		m_hudFadeSeq = DOTween.Sequence()
			.Pause()
			.SetAutoKill(false)
			.OnPlay(DisableInteractable)
			.Join(m_scoreText.DOFade(0f, m_fadeDuration).From())
			.Join(m_pauseBtn.targetGraphic.DOFade(0f, m_fadeDuration).From())
			.OnComplete(EnableInteractable);

		// Reversed only by HideWithAnim(true); reaching its start calls Hide.
		m_grayFadeTween = m_grayFadeImage.DOFade(0f, m_fadeDuration)
			.From()
			.Pause()
			.SetAutoKill(false)
			.OnRewind(delegate() { Hide(); });

		// The fader image is an overlay: alpha 1 covers the text, lower alpha reveals it. Part one
		// is revealed by fading from 1 down to the image's own starting alpha, covered again at 1,
		// and part two is revealed by fading to 0. No SetAutoKill(false) here, so the sequence is
		// not kept after completing, and OnComplete nulls the field.
		m_tutorialSeq = DOTween.Sequence()
			.Pause()
			.OnPlay(delegate(){ m_tutorialRT.Show(true); })
			// Fade-in to first part of tutorial
			.Append(m_tutorialFaderImage.DOFade(1f, m_tutorialFadeTime).From())
			.AppendInterval(m_tutorialShowTime)
			// Fade-out tutorial
			.Append(m_tutorialFaderImage.DOFade(1f, m_tutorialFadeTime))
			.AppendCallback(delegate()
			{
				// Switch to second part of tutorial
				m_tutorialText1.rectTransform.Hide();
				m_tutorialText2.rectTransform.Show(true);
			})
			// Fade-in to second part of tutorial
			.Append(m_tutorialFaderImage.DOFade(0f, m_tutorialFadeTime))
			.AppendInterval(m_tutorialShowTime)
			// Fade-out then
			.Append(m_tutorialFaderImage.DOFade(1f, m_tutorialFadeTime))
			.OnRewind(delegate()
			{
				// Restores part one as the visible text whenever the sequence rewinds, including
				// the rewind done by Restart, so a replay begins at the first text.
				m_tutorialText1.rectTransform.Show(true);
				m_tutorialText2.rectTransform.Hide();
			})
			.OnComplete(delegate()
			{
				m_tutorialRT.Hide();
				// Clearing the field marks the tutorial as played and turns PlayTutorial,
				// PauseTutorial and ResumeTutorial into no-ops.
				m_tutorialSeq = null;
				// Must have been provided by AssignCallbacks.
				m_onTutorialFinished();
			});
	}

	//---------------------------------------------------------------------

	private void EnableInteractable()
	{
		m_pauseBtn.interactable = true;
	}

	//---------------------------------------------------------------------

	private void DisableInteractable()
	{
		m_pauseBtn.interactable = false;
	}

	//---------------------------------------------------------------------

	private void InitOrientationSettings(bool isLandscape)
	{
		// Remember original landscape position/dimension so that we can restore it later
		m_landscapeGrayFadeImageLeft = m_grayFadeImage.rectTransform.offsetMin.x;
		m_landscapeGrayFadeImageRight = m_grayFadeImage.rectTransform.offsetMax.x;
		m_landscapeTutorialAnchorMin = m_tutorialRT.anchorMin;
		m_landscapeTutorialAnchorMax = m_tutorialRT.anchorMax;
		m_landscapeTutorialPivot = m_tutorialRT.pivot;
		m_landscapeTutorialPos = m_tutorialRT.anchoredPosition;

		UpdateOrientationSettings(isLandscape);
	}

	//---------------------------------------------------------------------

	private void UpdateOrientationSettings(bool isLandscape)
	{
		// Gray fade down
		var grayFadeRect = m_grayFadeImage.rectTransform;
		// Only the horizontal offsets change; the vertical offsets are kept.
		grayFadeRect.offsetMin = new Vector2((isLandscape) ? m_landscapeGrayFadeImageLeft :
			m_portraitGrayFadeImageLeft, grayFadeRect.offsetMin.y);
		grayFadeRect.offsetMax = new Vector2((isLandscape) ? m_landscapeGrayFadeImageRight :
			m_portraitGrayFadeImageRight, grayFadeRect.offsetMax.y);
		// Tutorial
		m_tutorialRT.anchorMin = (isLandscape) ? m_landscapeTutorialAnchorMin :
			m_portraitTutorialAnchorMin;
		m_tutorialRT.anchorMax = (isLandscape) ? m_landscapeTutorialAnchorMax :
			m_portraitTutorialAnchorMax;
		m_tutorialRT.pivot = (isLandscape) ? m_landscapeTutorialPivot : m_portraitTutorialPivot;
		m_tutorialRT.anchoredPosition = (isLandscape) ? m_landscapeTutorialPos :
			m_portraitTutorialPos;
	}

	//---------------------------------------------------------------------
}
