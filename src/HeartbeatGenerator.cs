/*
 * Draws a scrolling heartbeat trace. A DOTween sequence moves m_verticalRoot up and down through
 * one beat shape, and each tween end records the root's world position as an endpoint. Update
 * keeps the newest LineRenderer point on the moving root, so the line's tip follows it. Endpoints
 * are held in a list exposed live through EndPoints and are reported through the created and
 * removed callbacks given to Initialize, which must run first because Update and TrackEndPoint
 * rely on it. InduceFlatline pauses the beat and shows a separate flatline trail; ResumeBeats
 * hides that trail, drops every endpoint and restarts the sequence from its beginning.
 */
using DG.Tweening;
using Nordarex;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeartbeatGenerator : MonoBehaviour {
    /// <summary>
    /// Receives the root's world x at each peak; it is set by each GenerateBeats call, not by
    /// Initialize.
    /// </summary>
    private Action<float> m_onBeatCyclePeakReached;
    private Action<int> m_onBeatCycleComplete;
    private Action m_onFirstSegmentCreated;
    private Action<Vector2> m_onEndPointCreated;
    private Action<Vector2> m_onEndPointRemoved;

    [Header("Object References")]
    [SerializeField] private RectTransform m_verticalRoot;
    [SerializeField] private LineRenderer m_lineRenderer;
    [SerializeField] private GameObject m_lineHead;

    [SerializeField] private RectTransform m_flatlineRoot;
    [SerializeField] private LineRenderer m_flatlineRenderer;

    private bool m_isInitialized = false;
    private bool m_isPaused = false;
    // We should not call events on scene rollback, but beats should still be generated (we need to fill up the line renderer)
    private bool m_isStartUpComplete = false;

    private Sequence m_beatSeq;

    private float m_bpm;
    private float m_amplitude;

    /// <summary>
    /// Seconds used to tween the root back to local y 0 before a new sequence is built, when it is
    /// not already there.
    /// </summary>
    private float m_beatSeqPrepFlatlineTime = 0.2f;

    private float m_vertShapeConstant = 1f;
    /// <summary>
    /// Divides the beat period into gap units: at 60 bpm one unit is 1 / 5 = 0.2 s.
    /// </summary>
    private float m_horizShapeConstant = 5f;

    private int m_beatCycleCount;
    /// <summary>
    /// Index of the line point that Update drags with the root; it grows with each endpoint until
    /// the line holds m_maxSegments points, then stays at the last index.
    /// </summary>
    private int m_curSegmentIndex;

    private List<Vector2> m_endPoints = new List<Vector2>();

    private int m_maxSegments = 10;

    /// <summary>
    /// gameConstants is not stored; only the segment cap and the endpoint callbacks are kept.
    /// </summary>
    public void Initialize(GameConstants gameConstants, int maxSegments, Action<Vector2> onEndPointCreated, Action<Vector2> onEndPointRemoved) {
        m_maxSegments = maxSegments;
        m_onEndPointCreated = onEndPointCreated;
        m_onEndPointRemoved = onEndPointRemoved;

        m_isInitialized = true;
    }

    /// <summary>
    /// Restarts the line with a single point and runs one cycle only. Update writes to
    /// m_curSegmentIndex, so this relies on that index already being 0, as ResetInstance leaves it.
    /// </summary>
    public void StartGeneration(float bpm, float amplitude, float delay, bool playBeatSFX, Action<float> onBeatCyclePeakReached, Action<int> onBeatCycleComplete) {
        m_isStartUpComplete = false;
        m_lineRenderer.positionCount = 1;
        GenerateBeats(bpm, amplitude, delay, playBeatSFX, false, onBeatCyclePeakReached, onBeatCycleComplete);
    }

    public void SetStartUpCompleted() {
        m_isStartUpComplete = true;
    }

    /// <summary>
    /// Replaces the peak and cycle callbacks before rebuilding, so later calls can switch to
    /// looping with a new bpm or amplitude.
    /// </summary>
    public void GenerateBeats(float bpm, float amplitude, float delay, bool playBeatSFX, bool continuePlaying, Action<float> onBeatCyclePeakReached, Action<int> onBeatCycleComplete) {
        m_onBeatCyclePeakReached = onBeatCyclePeakReached;
        m_onBeatCycleComplete = onBeatCycleComplete;

        GenerateBeatSequence(bpm, amplitude, delay, playBeatSFX, continuePlaying);
    }

    /// <summary>
    /// Pauses without setting m_isPaused, so Unpause does not resume it; ResumeBeats or a new
    /// GenerateBeats does.
    /// </summary>
    public void EndGeneration() {
        m_beatSeq.Pause();
    }
    /// <summary>
    /// All three flatline points start at the trail's position. Update then drags point 2 while the
    /// root tweens to this object's world y over secondsToFlatline, after which
    /// MoveFlatlineTrailRight takes over.
    /// </summary>
    public void InduceFlatline(float secondsToFlatline, float speed) {
        m_beatSeq.Pause();

        m_flatlineRoot.gameObject.SetActive(true);
        m_lineHead.SetActive(false);

        m_flatlineRenderer.positionCount = 3;
        m_flatlineRenderer.SetPosition(0, m_flatlineRenderer.transform.position);
        m_flatlineRenderer.SetPosition(1, m_flatlineRenderer.transform.position);
        m_flatlineRenderer.SetPosition(2, m_flatlineRenderer.transform.position);

        m_flatlineRoot.DOMoveY(transform.position.y, secondsToFlatline).SetEase(Ease.Linear).OnComplete(() => {
            MoveFlatlineTrailRight(speed);
        });
    }

    /// <summary>
    /// Removal is reported for every endpoint before the list is cleared. Rewind(true) returns the
    /// sequence to its start, including the initial delay.
    /// </summary>
    public void ResumeBeats(float secondsToFlatline = 0, float initialFlatlineTime = 0) {
        DisableFlatlineTrail();

        foreach (var endPoint in m_endPoints) {
            m_onEndPointRemoved(endPoint);
        }

        m_endPoints.Clear();
        m_beatSeq.Rewind(true);

        // With an initial flatline, the root first settles to local y 0, that point is recorded,
        // and the beat waits initialFlatlineTime seconds before playing; otherwise
        // secondsToFlatline is ignored.
        if (initialFlatlineTime > 0) {
            var flatlineSeq = DOTween.Sequence();
            flatlineSeq.Append(m_verticalRoot.DOLocalMoveY(0, secondsToFlatline).SetEase(Ease.Linear));
            flatlineSeq.AppendCallback(TrackEndPoint);
            flatlineSeq.AppendInterval(initialFlatlineTime);
            flatlineSeq.AppendCallback(() => {
                m_beatSeq.Play();
            });
        }
        else {
            m_beatSeq.Play();
        }
    }

    /// <summary>
    /// Scans in list order for the first endpoint at or past trimX. Example: x = 0, 10, 20, 30, 40,
    /// 50 with trimX 35 gives index 4, then 3, and the loop removes indices 1 and 0, keeping 20 and
    /// 30. If no endpoint reaches trimX, or the first one that does is at index 0 or 1, nothing is
    /// removed.
    /// </summary>
    public void TrimEndPoints(float trimX) {
        int latestDeletableIndex = -1;
        for (int i = 0; i < m_endPoints.Count; i++) {
            if (m_endPoints[i].x >= trimX) {
                latestDeletableIndex = i;
                break;
            }
        }

        // Keep at least one endpoint per segment up until the last node to the left of the deletion zone
        // This is so that we know what peaks or troughs the deleted segments had
        latestDeletableIndex -= 1;

        if (latestDeletableIndex <= 0) {
            return;
        }

        // Going from the highest index down keeps the lower indices valid while removing; each
        // removal is reported first.
        for (int i = latestDeletableIndex - 2; i >= 0; i--) {
            m_onEndPointRemoved(m_endPoints[i]);
            m_endPoints.RemoveAt(i);
        }
    }

    public void SetFirstSegmentCreatedCallback(Action onFirstSegmentCreated) {
        m_onFirstSegmentCreated = onFirstSegmentCreated;
    }

    /// <summary>
    /// Equals one gap unit, the duration of the peak-to-trough tween: 120 bpm gives 0.5 / 5 = 0.1
    /// s.
    /// </summary>
    public float GetPeakToTroughTime(float bpm) {
        var peakToPeakTime = 60F / bpm;
        var gapTimeFactor = peakToPeakTime / m_horizShapeConstant;
        return 1 * gapTimeFactor;
    }

    /// <summary>
    /// Clears endpoints without calling the removed callback and empties the line, so Update stops
    /// writing points until StartGeneration adds one. Root tweens are killed only when a sequence
    /// exists.
    /// </summary>
    public void ResetInstance() {
        if (m_beatSeq != null) {
            m_beatSeq.Kill();
            m_beatSeq = null;
            m_verticalRoot.DOKill();
        }

        m_verticalRoot.anchoredPosition = Vector2.zero;
        m_endPoints.Clear();
        m_lineRenderer.positionCount = 0;

        m_curSegmentIndex = 0;
        m_beatCycleCount = 0;
    }

    /// <summary>
    /// Repeated calls do nothing; while paused, Update also stops moving the line tip.
    /// </summary>
    public void Pause() {
        if (m_isPaused) return;

        m_isPaused = true;
        m_beatSeq.Pause();
    }

    public void Unpause() {
        if (!m_isPaused) return;

        m_isPaused = false;
        m_beatSeq.Play();
    }

    #region PROPS
    public bool IsInitialized { get { return m_isInitialized; } }
    public bool IsPaused { get { return m_isPaused; } }
    public int BeatCycleCount { get { return m_beatCycleCount; } }
    public float BPM { get { return m_bpm; } }
    public float Amplitude { get { return m_amplitude; } }
    public List<Vector2> EndPoints { get { return m_endPoints; } }
    #endregion

    private void OnBeatCyclePeakReached() {
        if (m_isStartUpComplete) {
            m_onBeatCyclePeakReached?.Invoke(m_verticalRoot.transform.position.x);
        }
    }

    /// <summary>
    /// Both the count and the callback are skipped during start-up, so the count starts with the
    /// first cycle after SetStartUpCompleted.
    /// </summary>
    private void OnBeatCycleComplete() {
        if (m_isStartUpComplete) {
            m_beatCycleCount++;
            m_onBeatCycleComplete?.Invoke(m_beatCycleCount);
        }
    }

    #region UPDATE
    /// <summary>
    /// Moves the live line point onto the root each frame so the newest segment grows with the
    /// tween; this is skipped when the line is empty. While the flatline is visible, its point 2
    /// follows the flatline trail.
    /// </summary>
    private void Update() {
        if (!m_isInitialized) return;
        if (m_isPaused) return;

        if (m_lineRenderer.positionCount > 0) {
            m_lineRenderer.SetPosition(m_curSegmentIndex, m_verticalRoot.transform.position);
        }

        if (m_flatlineRoot.gameObject.activeInHierarchy) {
            m_flatlineRenderer.SetPosition(2, m_flatlineRenderer.transform.position);
        }
    }
    #endregion

    #region SEQUENCE GENERATION
    /// <summary>
    /// Builds one beat from six linear local-y tweens totalling 6 gap units after the delay. At 60
    /// bpm and amplitude 100 the gap is 0.2 s, the heights are 0, -25, 100, -80, 0, 0 and the
    /// durations are 0.4, 0.1, 0.2, 0.2, 0.1, 0.2 s, so one cycle takes 1.2 s plus the delay.
    /// </summary>
    private void GenerateBeatSequence(float bpm, float amplitude, float delay, bool playBeatSFX, bool continuePlaying) {
        DisableFlatlineTrail();

        // A sequence always starts from local y 0: a root elsewhere eases there first and this
        // method runs again. bpm and amplitude are stored only on that second pass.
        if (!Mathf.Approximately(m_verticalRoot.transform.localPosition.y, 0f)) {
            m_verticalRoot.DOLocalMoveY(0, m_beatSeqPrepFlatlineTime).OnComplete(() => {
                GenerateBeatSequence(bpm, amplitude, delay, playBeatSFX, continuePlaying);
            });
            return;
        }

        if (m_beatSeq != null) {
            m_beatSeq.Kill();
            m_beatSeq = null;
        }

        m_beatSeq = DOTween.Sequence();

        m_bpm = bpm;
        m_amplitude = amplitude;

        float peakToPeakTime = 60F / bpm;
        float valFactor = amplitude / m_vertShapeConstant;
        float gapTimeFactor = peakToPeakTime / m_horizShapeConstant;

        // Records the starting point whenever the sequence starts playing.
        m_beatSeq.OnPlay(() => {
            TrackEndPoint();
        });

        m_beatSeq.AppendInterval(delay);
        m_beatSeq.Append(m_verticalRoot.DOLocalMoveY(0 * valFactor, 2 * gapTimeFactor).SetEase(Ease.Linear).OnComplete(() => {
            TrackEndPoint();

            // The sound plays at the end of the first flat stretch and is skipped when amplitude
            // is 0.
            if (playBeatSFX && valFactor != 0) {
                // Play heartbeat sound here
                Locator.GetSoundManager().PlayOneShot(CommonSounds.SFXID.HeartBeat, Vector3.zero);
            }
        }));
        m_beatSeq.Append(m_verticalRoot.DOLocalMoveY(-0.25f * valFactor, 0.5f * gapTimeFactor).SetEase(Ease.Linear).OnComplete(() => {
            TrackEndPoint();
        }));
        m_beatSeq.Append(m_verticalRoot.DOLocalMoveY(1 * valFactor, 1 * gapTimeFactor).SetEase(Ease.Linear).OnComplete(() => {
            TrackEndPoint();
            OnBeatCyclePeakReached();
        }));
        m_beatSeq.Append(m_verticalRoot.DOLocalMoveY(-0.8f * valFactor, 1 * gapTimeFactor).SetEase(Ease.Linear).OnComplete(() => {
            TrackEndPoint();
        }));
        m_beatSeq.Append(m_verticalRoot.DOLocalMoveY(0 * valFactor, 0.5f * gapTimeFactor).SetEase(Ease.Linear).OnComplete(() => {
            TrackEndPoint();
        }));
        m_beatSeq.Append(m_verticalRoot.DOLocalMoveY(0 * valFactor, 1 * gapTimeFactor).SetEase(Ease.Linear).OnComplete(() => {
            TrackEndPoint();
        }));
        // continuePlaying loops forever, otherwise the beat runs once; OnStepComplete fires at the
        // end of each loop.
        m_beatSeq.SetLoops(continuePlaying ? -1 : 1).OnStepComplete(OnBeatCycleComplete);
    }

    /// <summary>
    /// A position already in the list (exact Vector2 equality) is skipped. Otherwise the live point
    /// is fixed there and a new one opens at the same spot for Update to drag. At the cap, every
    /// point shifts one index left instead, dropping the oldest and leaving the last index as the
    /// live point.
    /// </summary>
    private void TrackEndPoint() {
        var endPoint = (Vector2)m_verticalRoot.transform.position;

        if (m_endPoints.Contains(endPoint)) {
            return;
        }

        m_endPoints.Add(endPoint);

        m_lineRenderer.SetPosition(m_curSegmentIndex, m_verticalRoot.transform.position);
        if (m_lineRenderer.positionCount < m_maxSegments) {
            m_curSegmentIndex++;
            m_lineRenderer.positionCount = m_lineRenderer.positionCount + 1;
            m_lineRenderer.SetPosition(m_curSegmentIndex, m_verticalRoot.transform.position);
        }
        else {
            for (int i = 1; i < m_maxSegments; i++) {
                m_lineRenderer.SetPosition(i - 1, m_lineRenderer.GetPosition(i));
            }
        }

        // Endpoints = segments + 1 :P
        if (m_onFirstSegmentCreated != null && m_endPoints.Count == 2) {
            // Fires whenever an addition makes the count exactly 2, so it fires again after
            // ResumeBeats clears the list.
            m_onFirstSegmentCreated();
        }

        m_onEndPointCreated(endPoint);
    }

    #endregion

    #region FLATLINE
    /// <summary>
    /// Fixes point 1 at the corner just reached, then slides the root right over targetX / speed
    /// seconds; for example, targetX 2500 at speed 500 takes 5 s.
    /// </summary>
    private void MoveFlatlineTrailRight(float speed) {
        m_flatlineRenderer.SetPosition(1, m_flatlineRenderer.transform.position);
        m_flatlineRenderer.SetPosition(2, m_flatlineRenderer.transform.position);

        var targetX = m_flatlineRenderer.transform.position.x + 2000;
        m_flatlineRoot.DOLocalMoveX(targetX, targetX / speed).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Kills any running flatline tween, without completing it, before hiding it so a pending
    /// OnComplete does not move it again after reset.
    /// </summary>
    private void DisableFlatlineTrail() {
        m_flatlineRenderer.positionCount = 0;
        m_flatlineRoot.DOKill();
        m_flatlineRoot.gameObject.SetActive(false);

        m_flatlineRoot.localPosition = Vector3.zero;
        // Shows the line head again after InduceFlatline hid it.
        m_lineHead.SetActive(true);
    }
    #endregion
}
