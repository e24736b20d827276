using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using System;

namespace Nordarex
{
	public abstract class UIBase : MonoBehaviour
	{
		protected Action m_onShowUI;
		protected Action m_onHideUI;
	
		[SerializeField]
		protected RectTransform m_uiRoot;
		protected bool m_isInitialized = false;

		// Saved scaleX data used to keep track of scale during show/hide.
		protected float m_normalScaleX = 1.0f;
		
		public virtual void Show()
		{
			// The callbacks run after the root has been shown or hidden.
			m_uiRoot.Show(true, m_normalScaleX);
			
			if (m_onShowUI != null)
			{
				m_onShowUI();
			}
		}

		public virtual void Hide()
		{
			// The scale x is saved before hiding so the next Show restores the same width; a root
			// that is already hidden keeps the width saved before.
			if (IsShown)
			{
				m_normalScaleX = m_uiRoot.localScale.x;
			}
			m_uiRoot.Hide();
				
			if (m_onHideUI != null)
			{
				m_onHideUI();
			}
		}
		
		/// <summary>
		/// Visibility is read from scale x, not the active flag. A value of 0 or less counts as
		/// hidden.
		/// </summary>
		public virtual bool IsShown { get { return m_uiRoot.localScale.x > 0f; } }
		public virtual bool IsInitialized { get { return m_isInitialized; } }
	}
}
