/*
 * Shows a brief fading image wherever a finger touches down. Images come from a pool created in
 * Initialize, and each pooled object gets its own fade-in/fade-out sequence when the pool creates
 * it, stored by GameObject. OnTouch spawns an image, places it in the canvas rect and restarts its
 * sequence; when the sequence completes it despawns its own image. SetEnabled(false) makes OnTouch
 * ignore taps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using Nordarex;

public class TouchUI : UIBase
{
    [SerializeField]
    private Image m_touchImage;

    [SerializeField]
    private float m_fadeInDuration = 0.05f;
    [SerializeField]
    private float m_fadeOutDuration = 0.2f;

    private bool m_isEnabled;

    private Nordarex.GOPool m_touchEffectPool;
    /// <summary>
    /// One reusable sequence per pooled object, looked up by the spawned GameObject in OnTouch.
    /// </summary>
    private Dictionary<GameObject, Sequence> m_touchAnimDict = new Dictionary<GameObject, Sequence>();


    // Public methods

    public void Initialize()
    {
        InitAnimPool();
        SetEnabled();
        m_isInitialized = true;
    }

    public void SetEnabled(bool enabled = true)
    {
        m_isEnabled = enabled;
    }

    public void OnTouch(Vector2 viewportPos)
    {
        // Disabled touches skip spawning entirely, so no pooled object is used.
        if (!m_isEnabled) return;

        // Get a touch effect
        var touchEffect = m_touchEffectPool.Spawn();

        // Get position in terms of RectTransform canvas dimensions
        Vector2 pos = Vector2.zero;
        // Maps fractions onto the root rect. With rect min x = -640 and width 1280, a viewport x
        // of 0.5 gives 0, the centre.
        pos.x = m_uiRoot.rect.min.x + viewportPos.x * m_uiRoot.rect.width;
        pos.y = m_uiRoot.rect.min.y + viewportPos.y * m_uiRoot.rect.height;
        RectTransform rectTransform = touchEffect.GetComponent<RectTransform>();
        // The sequence lookup that follows needs the spawned object to be one the pool created
        // through OnTouchEffectCreate.
        rectTransform.anchoredPosition = pos;

        // Play anim
        m_touchAnimDict[touchEffect].Restart();
    }


    // Private methods

    private void OnTouchEffectCreate(Nordarex.PooledGO pooledTouchEffect)
    {
        // Init sequence
        Sequence touchSeq = DOTween.Sequence().Pause().SetAutoKill(false);
        Image touchImage = pooledTouchEffect.GetComponent<Image>();
        // The image is stored as the sequence target so the completion callback can find which
        // pooled object to despawn.
        touchSeq.SetTarget(touchImage);
        // Fades in from transparent, then the next step fades back to transparent.
        touchSeq.Append(touchImage.DOFade(0, m_fadeInDuration).From());
        touchSeq.Append(touchImage.DOFade(0, m_fadeOutDuration));
        // Add callback
        touchSeq.OnComplete(() => 
        {
            // Despawn
            Image target = (Image)touchSeq.target;
            Nordarex.PooledGO pooledGO = target.GetComponent<Nordarex.PooledGO>();
            pooledGO.Despawn();
        });
        // Add to dict
        m_touchAnimDict.Add(pooledTouchEffect.gameObject, touchSeq);
    }

    void OnTouchEffectReset(Nordarex.PooledGO pooledTouchEffect)
    {

    }

    // The effects' sequences are not auto-killed, so they go with this UI.
    private void OnDestroy()
    {
        foreach (Sequence touchSeq in m_touchAnimDict.Values)
        {
            touchSeq.Kill();
        }
    }

    void InitAnimPool()
    {
        m_touchEffectPool = m_uiRoot.gameObject.AddComponentNoDupe<Nordarex.GOPool>();
        m_touchEffectPool.Initialize(m_touchImage.gameObject, 10, 20, 
            OnTouchEffectCreate, OnTouchEffectReset, "TouchEffect");
    }
}
