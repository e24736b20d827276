/*
 * Turns pointer events on this EventTrigger into one tap callback, fired on press or on release
 * depending on the flag given to Initialize; input stays off until EnableInput is called after
 * Initialize.
 */
using System;
using UnityEngine.EventSystems;

public class InputHandler : EventTrigger {
    private Action m_onTap;

    private bool m_isInitialized = false;
    private bool m_isEnabled = false;

    private bool m_isTapOnRelease;

    #region INIT
    public void Initialize(Action onTap, bool isTapRegisteredOnRelease) {
        m_onTap = onTap;

        m_isTapOnRelease = isTapRegisteredOnRelease;

        // Re-initializing always leaves input disabled.
        m_isEnabled = false;

        m_isInitialized = true;
    }
    #endregion INIT

    #region COMMANDS
    /// <summary>
    /// Ignored before Initialize, so input cannot be switched on before the tap mode is set.
    /// </summary>
    public void EnableInput() {
        if (!m_isInitialized) return;

        m_isEnabled = true;
    }

    public void DisableInput() {
        m_isEnabled = false;
    }

    public void ResetInstance() {

    }
    #endregion COMMANDS

    #region PROPS
    public bool IsEnabled { get { return m_isEnabled; } }
    public bool IsInitialized { get { return m_isInitialized; } }
    #endregion PROPS

    #region INPUT HANDLERS
    public override void OnPointerUp(PointerEventData eventData) {
        if (!m_isEnabled) {
            return;
        }

        if (m_onTap != null && m_isTapOnRelease) {
            m_onTap();
        }
    }

    public override void OnPointerDown(PointerEventData data) {
        if (!m_isEnabled) {
            return;
        }

        if (m_onTap != null && !m_isTapOnRelease) {
            m_onTap();
        }
    }
    #endregion INPUT HANDLERS
}
