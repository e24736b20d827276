/*
 * Runs one round of an ECG-tracing game in which two heartbeat generators draw an upper and a
 * lower line that scroll sideways, with a gap between them that the player's trail passes through.
 * Initialize wires the generators, trail handler and input handler together, and Update does
 * nothing until it has run. Each round goes through OnPrepareNewGameRound, which resets
 * everything, then OnStartGameRound, which builds and plays a DOTween start-up sequence.
 * OnEndGameRound and OnContinueGameRound freeze and resume a round. After start-up, every
 * completed beat cycle of the lower line picks the next gap's position, size and BPM, scaled by
 * how many gates the trail has passed.
 */
using DG.Tweening;
using Nordarex;
using static Nordarex.Main;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The trail handler receives both generators' EndPoints collections, so the generators must be
    /// initialized first. Orientation setup runs last because it reads the camera's current layout.
    /// </summary>
    public void Initialize(GameConstants gameConstants, Action<int> onScoreChange)
    {
        m_gameConstants = gameConstants;
        m_onScoreChange = onScoreChange;
        // Both generators share the same end-point callbacks and segment limit.
        m_upperHBGenerator.Initialize(gameConstants, m_maxECGSegments, OnEndPointCreated, OnEndPointRemoved);
        m_lowerHBGenerator.Initialize(gameConstants, m_maxECGSegments, OnEndPointCreated, OnEndPointRemoved);
        m_playerTrailHandler.Initialize(gameConstants, OnPlayerTrailHitECG, m_upperHBGenerator.EndPoints, m_lowerHBGenerator.EndPoints);
        m_inputHandler.Initialize(m_playerTrailHandler.OnTap, m_gameConstants.IsTapRegisteredOnRelease);
        // Only the upper generator's first segment triggers the trail's UpdateMove.
        m_upperHBGenerator.SetFirstSegmentCreatedCallback(m_playerTrailHandler.UpdateMove);

        m_cameraInitPosX = m_gameCamera.transform.position.x;
        m_horizontalRootInitPos = m_horizontalECGRoot.position;
        m_startUpTime = gameConstants.TutorialStartUpTime;
        // The vertical distance between the two lines' anchors, which turns normalized gate
        // heights (0 to 1) into amplitudes. For example, anchors at y = 200 and y = -200 give 400.
        m_distBetweenECGLevels = (m_upperHBGenerator.GetComponent<RectTransform>().anchoredPosition.y - m_lowerHBGenerator.GetComponent<RectTransform>().anchoredPosition.y);

        Locator.GetMain().ScreenOrientationChanged += OnScreenOrientationChanged;
        bool isLandscape = Locator.GetMain().IsLandscape;
        // The camera's current size and offsets are stored as the landscape values, so the camera
        // must be in its landscape layout when this runs.
        InitOrientationSettings(isLandscape);

        m_isInitialized = true;
    }

    /// <summary>
    /// Undoes everything a round changes: it clears the generators and trail, rewinds the start-up
    /// sequence, detaches the camera from the scrolling root and restores its x, kills the
    /// scrolling tween and restores the root's position, and returns difficulty to its starting
    /// ranges.
    /// </summary>
    public void ResetInstance()
    {
        m_upperHBGenerator.ResetInstance();
        m_lowerHBGenerator.ResetInstance();
        m_playerTrailHandler.ResetInstance();
        m_inputHandler.DisableInput();
        m_startUpSequence.Rewind();
        // Update reparents the camera onto the scrolling root during play, so it is moved back
        // here before its x is restored.
        m_gameCamera.transform.SetParent(m_root);
        m_gameCamera.transform.SetPosX(m_cameraInitPosX);
        m_horizontalECGRoot.DOKill();
        m_horizontalECGRoot.position = m_horizontalRootInitPos;
        UpdateDifficultyParams(0);

        m_gatePositions.Clear();
        m_isGameRunning = false;
        m_gameTimer = 0f;
        m_gatesPassed = 0;
    }

    public bool IsInitialized { get { return m_isInitialized; } }

    public void OnPrepareNewGameRound()
    {
        ResetInstance();
    }

    /// <summary>
    /// The sequence is rebuilt each round so it picks up m_startUpTime, which changes once the
    /// tutorial finishes.
    /// </summary>
    public void OnStartGameRound()
    {
        m_isGameRunning = true;
        InitStartUpSequence();
        m_startUpSequence.Restart();
    }

    /// <summary>
    /// The start-up sequence is paused rather than killed, so a continue can resume it. Both lines
    /// then go to a flatline over 0.1 at the horizontal speed.
    /// </summary>
    public void OnEndGameRound()
    {
        m_isGameRunning = false;
        if (m_startUpSequence.IsPlaying())
        {
            m_startUpSequence.Pause();
        }
        Locator.GetSoundManager().PlayOneShot(Nordarex.CommonSounds.SFXID.GameOver);
        m_upperHBGenerator.EndGeneration();
        m_lowerHBGenerator.EndGeneration();
        m_playerTrailHandler.EndGeneration();
        m_inputHandler.DisableInput();
        // Pauses the endless scrolling tween started by GenerateECGLines; OnContinueGameRound
        // resumes it with DOPlay.
        m_horizontalECGRoot.DOPause();
        m_upperHBGenerator.InduceFlatline(0.1f, m_gameConstants.HorizontalSpeed);
        m_lowerHBGenerator.InduceFlatline(0.1f, m_gameConstants.HorizontalSpeed);
    }

    /// <summary>
    /// A start-up sequence is resumed only if it hadn't finished. The lines return to beating after
    /// m_continueFlatlineTime of flatline, reached over m_secondsToFlatline.
    /// </summary>
    public void OnContinueGameRound()
    {
        m_isGameRunning = true;
        if (!m_startUpSequence.IsComplete())
        {
            m_startUpSequence.Play();
        }
        m_upperHBGenerator.ResumeBeats(m_secondsToFlatline, m_continueFlatlineTime);
        m_lowerHBGenerator.ResumeBeats(m_secondsToFlatline, m_continueFlatlineTime);
        m_playerTrailHandler.ContinueAt(0f);
        m_inputHandler.EnableInput();
        m_horizontalECGRoot.DOPlay();
    }

    /// <summary>
    /// Called at the end of the start-up sequence; the first real beat cycle uses 0 gates, which
    /// also randomizes the starting gate height.
    /// </summary>
    private void OnStartUpSequenceComplete()
    {
        m_upperHBGenerator.SetStartUpCompleted();
        m_lowerHBGenerator.SetStartUpCompleted();
        SetUpNextBeatCycles(0);
    }

    /// <summary>
    /// The lower generator reports each beat peak's x here, and each peak is queued as a gate for
    /// CheckPlayerTrailGateProgress.
    /// </summary>
    public void OnBeatCyclePeakReached(float peakPosX)
    {
        m_gatePositions.Enqueue(peakPosX);
    }

    /// <summary>
    /// Drops end points up to the trail's current x, then chains the next cycle using the gates
    /// passed so far, so difficulty rises as the round goes on.
    /// </summary>
    public void OnBeatCycleComplete(int beatCycleCount)
    {
        float trailMaxPosX = m_playerTrailHandler.CurTrailPos.x;
        m_upperHBGenerator.TrimEndPoints(trailMaxPosX);
        m_lowerHBGenerator.TrimEndPoints(trailMaxPosX);
        SetUpNextBeatCycles(m_gatesPassed);
    }

    /// <summary>
    /// The cast throws InvalidCastException if the current scene master isn't a GameSceneMaster.
    /// </summary>
    public void OnPlayerTrailHitECG(Vector2 hitPoint)
    {
        GameSceneMaster gsm = (GameSceneMaster)Locator.GetSceneMaster();
        gsm.OnPlayerTrailHitECG(hitPoint);
    }

    public void OnEndPointCreated(Vector2 endPointPos)
    {

    }

    public void OnEndPointRemoved(Vector2 endPointPos)
    {

    }

    /// <summary>
    /// Only sequences built afterwards use the regular time; a sequence that is already running
    /// keeps the tutorial time.
    /// </summary>
    public void OnTutorialFinished()
    {
        m_startUpTime = m_gameConstants.RegularStartUpTime;
    }

    public void OnScreenOrientationChanged(object sender, ScreenOrientationChangedEventArgs e)
    {
        bool isLandscape = e.IsLandscape;
        UpdateOrientationSettings(isLandscape);
    }

    /// <summary>
    /// The timer advances only while a round runs and is reset only by ResetInstance, so it keeps
    /// its value across an end and a continue.
    /// </summary>
    private void Update()
    {
        if (!m_isInitialized)
        {
            return;
        }

        if (m_isGameRunning)
        {
            m_gameTimer += Time.deltaTime;

            CheckPlayerTrailGateProgress();

            // Once TimeBeforeCameraFollowsECG has passed, the camera is attached to the scrolling
            // root so it moves with the lines.
            if (m_gameCamera.transform.parent != m_horizontalECGRoot
                && m_gameTimer > m_gameConstants.TimeBeforeCameraFollowsECG)
            {
                m_gameCamera.transform.SetParent(m_horizontalECGRoot);
            }
        }
    }

    /// <summary>
    /// Any previous sequence is killed first. SetAutoKill(false) keeps the sequence alive after it
    /// completes, so Rewind, IsComplete and Restart stay valid on it. It is created paused and is
    /// started by Restart in OnStartGameRound.
    /// </summary>
    private void InitStartUpSequence()
    {
        if (m_startUpSequence != null)
        {
            m_startUpSequence.Kill(false);
            m_startUpSequence = null;
        }

        m_startUpSequence = DOTween.Sequence()
            .Pause()
            .SetAutoKill(false);

        // Initialize generators
        m_startUpSequence.AppendCallback(delegate ()
        {
            m_playerTrailHandler.StartGeneration(m_gameConstants.HorizontalSpeed, m_gameConstants.PlayerTrailVerticalSpeed);
            GenerateECGLines();
            m_upperHBGenerator.StartGeneration(m_gameConstants.StartUpBPM, 0f, 0f, true, null, null);
            m_lowerHBGenerator.StartGeneration(m_gameConstants.StartUpBPM, 0f, 0f, false, null, null);
        });

        // Initial flat line before starting generation
        m_startUpSequence.AppendInterval(m_gameConstants.InitialFlatlineTime);
        m_startUpSequence.AppendCallback(delegate ()
        {
            m_inputHandler.EnableInput();
        });

        // If start up time is enabled
        if (m_startUpTime > 0f)
        {
            // Allow player to practice tracing
            m_startUpSequence.AppendCallback(delegate ()
            {
                m_upperHBGenerator.GenerateBeats(m_gameConstants.StartUpBPM, m_gameConstants.StartUpAmplitude, 0f, true, true, null, null);
                m_lowerHBGenerator.GenerateBeats(m_gameConstants.StartUpBPM, m_gameConstants.StartUpAmplitude, 0f, false, true, null, null);
            });
            m_startUpSequence.AppendInterval(m_startUpTime);
        }

        // At the end of this startup sequence...
        m_startUpSequence.AppendCallback(OnStartUpSequenceComplete);
    }

    /// <summary>
    /// Moves the root 10000 units to the right of where it is, at HorizontalSpeed units per second
    /// with a linear ease, and on completion starts itself again, so scrolling never stops. At
    /// speed 5, each leg lasts 2000 seconds.
    /// </summary>
    private void GenerateECGLines()
    {
        m_horizontalECGRoot.DOLocalMoveX(10000f, m_gameConstants.HorizontalSpeed)
            .SetSpeedBased(true)
            .SetRelative(true)
            .SetEase(Ease.Linear)
            .OnComplete(GenerateECGLines);
    }

    /// <summary>
    /// The new gate centre moves from the previous one by a random step toward the side with more
    /// room, and a tie goes down. For example, previous 0.8 and step 0.3 give high = clamp(1.1) =
    /// 1.0 and low = 0.5; 0.2 is not greater than 0.3, so the centre becomes 0.5. A gate size of
    /// 0.2 then spans 0.4 to 0.6, and the gate is shifted as a whole, keeping its size, to fit the
    /// area range.
    /// </summary>
    private void SetUpNextBeatCycles(int gatesPassed)
    {
        UpdateDifficultyParams(gatesPassed);

        if (gatesPassed == 0)
        {
            // The first cycle starts from 0.4 or 0.6 with equal odds.
            m_prevGatePosY = UnityEngine.Random.value > 0.5f ? 0.4f : 0.6f;
        }

        float yRange = UnityEngine.Random.Range(m_gateDeltaPosYRange.x, m_gateDeltaPosYRange.y);
        float highPos = Mathf.Clamp(m_prevGatePosY + yRange, 0f, 1f);
        float lowPos = Mathf.Clamp(m_prevGatePosY - yRange, 0f, 1f);
        float gatePosY = (highPos - m_prevGatePosY) > (m_prevGatePosY - lowPos) ? highPos : lowPos;
        float gateSize = UnityEngine.Random.Range(m_gateSizeRange.x, m_gateSizeRange.y);
        float gateHighPos = gatePosY + (gateSize * 0.5f);
        float gateLowPos = gatePosY - (gateSize * 0.5f);

        if (gateHighPos > m_gateAreaYRange.y)
        {
            float diff = gateHighPos - m_gateAreaYRange.y;
            gateHighPos -= diff;
            gateLowPos -= diff;
        }
        // If the gate is larger than the area, this second shift wins, so the lower bound of the
        // area is kept.
        if (gateLowPos < m_gateAreaYRange.x)
        {
            float diff = m_gateAreaYRange.x - gateLowPos;
            gateHighPos += diff;
            gateLowPos += diff;
        }

        // y = 0f is the default position for top ECG line. Its trough, the gate's top, dips 0.8 of
        // its amplitude (see GenerateBeatSequence), so the amplitude is the depth divided by 0.8.
        float ecgUpperPos = (1f - gateHighPos) * m_distBetweenECGLevels / 0.8f;
        // Example: with a distance of 400 and a gate from 0.4 to 0.6, the upper amplitude is 0.4 ×
        // 400 / 0.8 = 200 and the lower one is 0.4 × 400 = 160.
        float ecgLowerPos = gateLowPos * m_distBetweenECGLevels;
        float bpm = UnityEngine.Random.Range(m_bpmRange.x, m_bpmRange.y);
        float gateTimeOffset = m_upperHBGenerator.GetPeakToTroughTime(bpm);
        // The lower line's beats are shifted in time by the upper line's peak-to-trough time,
        // scaled by a random factor. With 0.3 s and a fraction of 0.2, the shift falls between
        // 0.24 s and 0.36 s.
        gateTimeOffset *= 1f + UnityEngine.Random.Range(-1f, 1f) * m_gameConstants.MaxTimeOffsetFractionDiff;

        m_upperHBGenerator.GenerateBeats(bpm, ecgUpperPos, 0f, true, false, null, null);
        // Only the lower generator gets the peak and cycle-complete callbacks, so the lower line
        // drives gate queuing and the chaining of the next cycle.
        m_lowerHBGenerator.GenerateBeats(bpm, ecgLowerPos, gateTimeOffset, false, false, OnBeatCyclePeakReached, OnBeatCycleComplete);

        m_prevGatePosY = gatePosY; // Update prev gate positions
    }

    /// <summary>
    /// The progress fraction is gates passed divided by GatesToReachMaxDifficulty; for example, 10
    /// of 40 gives 0.25. Vector2.Lerp clamps it to 0 to 1, so past that count the ranges stay at
    /// their ending values.
    /// </summary>
    private void UpdateDifficultyParams(int gatesPassed)
    {
        float diffPercent = (float)gatesPassed / m_gameConstants.GatesToReachMaxDifficulty;
        m_gateAreaYRange = Vector2.Lerp(m_gameConstants.StartingGateAreaYRange, m_gameConstants.EndingGateAreaYRange, diffPercent);
        m_gateDeltaPosYRange = Vector2.Lerp(m_gameConstants.StartingGateDeltaPosYRange, m_gameConstants.EndingGateDeltaPosYRange, diffPercent);
        m_gateSizeRange = Vector2.Lerp(m_gameConstants.StartingGateSizeRange, m_gameConstants.EndingGateSizeRange, diffPercent);
        m_bpmRange = Vector2.Lerp(m_gameConstants.StartingBPMRange, m_gameConstants.EndingBPMRange, diffPercent);
    }

    /// <summary>
    /// At most one gate is counted per frame, and each gate adds m_nextGateScore through the score
    /// callback.
    /// </summary>
    private void CheckPlayerTrailGateProgress()
    {
        if(m_gatePositions.Count == 0)
        {
            return;
        }

        float curGatePos = m_gatePositions.Peek();
        if(m_playerTrailHandler.CurTrailPos.x > curGatePos)
        {
            ++m_gatesPassed;
            m_onScoreChange(m_nextGateScore);
            m_gatePositions.Dequeue();
        }
    }

    private void InitOrientationSettings(bool isLandscape)
    {
        m_landscapeGameCameraSize = m_gameCamera.orthographicSize;
        m_landscapeGameCameraTop = m_gameCamera.GetComponent<RectTransform>().offsetMax.y;
        m_landscapeGameCameraBottom = m_gameCamera.GetComponent<RectTransform>().offsetMin.y;

        UpdateOrientationSettings(isLandscape);
    }

    /// <summary>
    /// Only the vertical offsets change; the x parts of offsetMax and offsetMin are kept. The
    /// portrait values come from fixed fields.
    /// </summary>
    private void UpdateOrientationSettings(bool isLandscape)
    {
        m_gameCamera.orthographicSize = isLandscape ? m_landscapeGameCameraSize : m_portraitGameCameraSize;
        RectTransform rectTransform = m_gameCamera.GetComponent<RectTransform>();
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, isLandscape ? m_landscapeGameCameraTop : m_portraitGameCameraTop);
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, isLandscape ? m_landscapeGameCameraBottom : m_portraitGameCameraBottom);
    }

    [Tooltip("Time it takes to transition to a flatline")]
    [SerializeField] private float m_secondsToFlatline = 0.5f;
    [Tooltip("Flatline duration after continue game")]
    [SerializeField] private float m_continueFlatlineTime = 1f;
    [Tooltip("Number of segments in line renderer to display")]
    [SerializeField] private int m_maxECGSegments = 20;

    [Header("Object References")]
    [SerializeField] private HeartbeatGenerator m_upperHBGenerator;
    [SerializeField] private HeartbeatGenerator m_lowerHBGenerator;
    [SerializeField] private RectTransform m_root;
    [SerializeField] private RectTransform m_horizontalECGRoot;
    [SerializeField] private InputHandler m_inputHandler;
    [SerializeField] private PlayerTrailHandler m_playerTrailHandler;
    [SerializeField] private Camera m_gameCamera;
    [SerializeField] private GameObject m_endPointMarker;

    private Action<int> m_onScoreChange;
    private bool m_isInitialized = false;
    private bool m_isGameRunning = false;
    private GameConstants m_gameConstants;
    private Vector3 m_horizontalRootInitPos = Vector3.zero;
    private float m_cameraInitPosX = 0f;
    private float m_gameTimer = 0f;
    private float m_startUpTime = 0f;
    private float m_distBetweenECGLevels = 0f;
    private Sequence m_startUpSequence;
    /// <summary>
    /// Normalized gate centre height, from 0 at the lower line's level to 1 at the upper line's
    /// level.
    /// </summary>
    private float m_prevGatePosY = 0.5f;
    /// <summary>
    /// Peak x positions of gates the trail hasn't passed yet, front first.
    /// </summary>
    private Queue<float> m_gatePositions = new Queue<float>();
    private int m_gatesPassed = 0;
    private int m_nextGateScore = 1;
    private Vector2 m_gateAreaYRange = Vector2.zero;
    private Vector2 m_gateDeltaPosYRange = Vector2.zero;
    private Vector2 m_gateSizeRange = Vector2.zero;
    private Vector2 m_bpmRange = Vector2.zero;

    // Orientation settings
    private float m_landscapeGameCameraSize;
    private float m_landscapeGameCameraTop = 0f;
    private float m_landscapeGameCameraBottom = 0f;
    private float m_portraitGameCameraSize = 15f;
    private float m_portraitGameCameraTop = -150f;
    private float m_portraitGameCameraBottom = 0f;
}
