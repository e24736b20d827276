/*
 * Steers the player's trail root either right or diagonally up and down, and stops it on the ECG
 * lines given as upper and lower endpoint lists. Those lists are held by reference and re-read on
 * every check. Each Update while generating, CheckMoveTarget casts a line from the current
 * position along the move direction. On a hit ahead, the root is lerped to that point at the
 * current speed and OnECGHit reports it; otherwise the root moves freely. Initialize must run
 * first, since it stores the lists and the scale that GetSpeed uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerTrailHandler : MonoBehaviour {
    private Action<Vector2> m_onPlayerTrailHitECG;

    [Header("Object References")]
    [SerializeField] private RectTransform m_verticalRoot;
    [SerializeField] private TrailRenderer m_trail;

    private bool m_isInitialized = false;

    private GameConstants m_gameConstants;

    private MoveDir m_moveDir;
    private Vector2 m_diagonalMoveVec = Vector2.zero;

    private float m_horizontalSpeed;
    private float m_diagonalSpeed;

    /// <summary>
    /// Anchored position captured in Initialize and restored by ResetInstance.
    /// </summary>
    private Vector2 m_initRootPos = Vector2.zero;

    private bool m_isGenerating = false;
    private bool m_isMovingToECG = false;

    private List<Vector2> m_upperEndPoints;
    private List<Vector2> m_lowerEndPoints;

    #region INIT
    public void Initialize(GameConstants gameConstants, Action<Vector2> onPlayerTrailHitECG, List<Vector2> upperEndPoints, List<Vector2> lowerEndPoints) {
        m_gameConstants = gameConstants;
        m_onPlayerTrailHitECG = onPlayerTrailHitECG;

        m_upperEndPoints = upperEndPoints;
        m_lowerEndPoints = lowerEndPoints;

        m_initRootPos = m_verticalRoot.anchoredPosition;

        float localWidth = m_verticalRoot.rect.width;
        float worldWidth = m_verticalRoot.TransformPoint(m_verticalRoot.rect.max).x - m_verticalRoot.TransformPoint(m_verticalRoot.rect.min).x;
        // Scale from local to world units: a rect 400 units wide spanning 4 world units gives
        // 0.01.
        m_localToWorldFactor = worldWidth / localWidth;

        m_isInitialized = true;
    }
    #endregion INIT

    #region COMMANDS
    public void StartGeneration(float horizontalSpeed, float verticalSpeed) {
        SetTrailSpeed(horizontalSpeed, verticalSpeed);

        m_trail.enabled = true;
        // Old trail fades after TrailFadeTime; EndGeneration sets the time to infinity so the
        // drawn trail stays.
        m_trail.time = m_gameConstants.TrailFadeTime;

        m_isGenerating = true;
        CheckMoveTarget(MoveDir.Right);
    }

    public void EndGeneration() {
        m_isGenerating = false;
        m_trail.time = Single.PositiveInfinity;
    }

    /// <summary>
    /// The vertical speed only shapes the diagonal: speeds 3 and 4 give a diagonal speed of 5 and a
    /// direction of (0.6, 0.8).
    /// </summary>
    public void SetTrailSpeed(float horizontalSpeed, float verticalSpeed) {
        m_horizontalSpeed = horizontalSpeed;
        var velocity = new Vector2(horizontalSpeed, verticalSpeed);
        m_diagonalSpeed = velocity.magnitude;
        m_diagonalMoveVec = velocity.normalized;
    }

    /// <summary>
    /// Switches only from Right; direction changes while moving diagonally come from OnTap.
    /// </summary>
    public void StartMoveUp() {
        if (m_moveDir == MoveDir.Right) {
            CheckMoveTarget(MoveDir.Up);
        }
    }

    public void UpdateMove() {
        CheckMoveTarget(m_moveDir);
    }

    /// <summary>
    /// Clearing m_isMovingToECG drops any locked target, so the check for moving right runs fresh
    /// from the new y.
    /// </summary>
    public void ContinueAt(float newPosY) {
        m_verticalRoot.anchoredPosition = new Vector2(m_verticalRoot.anchoredPosition.x, newPosY);

        m_trail.time = m_gameConstants.TrailFadeTime;
        m_isGenerating = true;
        m_isMovingToECG = false;

        CheckMoveTarget(MoveDir.Right);
    }

    /// <summary>
    /// Returns world units per second: the diagonal speed while moving up or down, otherwise the
    /// horizontal speed, times m_localToWorldFactor.
    /// </summary>
    public float GetSpeed() {
        float speed = m_horizontalSpeed;
        if (m_moveDir == MoveDir.Up || m_moveDir == MoveDir.Down) {
            speed = m_diagonalSpeed;
        }

        return speed * m_localToWorldFactor;
    }

    /// <summary>
    /// Down mirrors the diagonal's y, so (0.6, 0.8) becomes (0.6, -0.8).
    /// </summary>
    public Vector2 GetMoveVector() {
        Vector2 moveVec = Vector2.right;
        if (m_moveDir == MoveDir.Up || m_moveDir == MoveDir.Down) {
            moveVec = m_diagonalMoveVec;
            if (m_moveDir == MoveDir.Down) {
                moveVec.y *= -1;
            }
        }

        return moveVec;
    }

    public void ResetInstance() {
        m_trail.Clear();
        m_trail.enabled = false;

        m_verticalRoot.anchoredPosition = m_initRootPos;

        m_lerpStartPoint = Vector3.zero;
        m_ecgTargetPoint = Vector3.zero;
        m_lerpTimer = 0;
        m_totalTravelTime = 0;
        m_moveDir = MoveDir.Right;

        m_isMovingToECG = false;
        m_isGenerating = false;
    }
    #endregion COMMANDS

    #region PROPS
    public bool IsInitialized { get { return m_isInitialized; } }
    public Vector2 CurTrailPos { get { return m_verticalRoot.transform.position; } }
    #endregion PROPS

    #region INPUT HANDLING
    /// <summary>
    /// Right turns Up, and later taps alternate Up and Down; a tap never turns the direction back
    /// to Right. Clearing m_isMovingToECG forces CheckMoveTarget to look for a new target.
    /// </summary>
    public void OnTap() {
        if (!m_isGenerating) {
            return;
        }

        var newMoveDir = m_moveDir;
        switch (m_moveDir) {
            case MoveDir.Right:
                newMoveDir = MoveDir.Up;
                break;

            case MoveDir.Up:
                newMoveDir = MoveDir.Down;
                break;

            case MoveDir.Down:
                newMoveDir = MoveDir.Up;
                break;
        }

        m_isMovingToECG = false;
        CheckMoveTarget(newMoveDir);
    }

    public void OnECGHit(Vector2 hitPoint) {
        m_onPlayerTrailHitECG(hitPoint);
    }
    #endregion INPUT HANDLING

    #region MOVEMENT & COLLISION CHECK
    private void Update() {
        if (!m_isInitialized) return;

        UpdateTrailMovement();
    }

    /// <summary>
    /// While already heading for a hit in the same direction, the locked target is kept so the lerp
    /// is not restarted every frame. Otherwise the nearest hit ahead becomes the target, with
    /// travel time equal to distance over GetSpeed; for example, 2 world units at 4 per second
    /// takes 0.5 s.
    /// </summary>
    private void CheckMoveTarget(MoveDir newMoveDir) {
        if (m_moveDir == newMoveDir && m_isMovingToECG) {
            return;
        }

        m_moveDir = newMoveDir;

        var hitPoint = Vector2.zero;
        if (CheckNearestECGCollision(out hitPoint)) {
            m_ecgTargetPoint = CurTrailPos;
            m_ecgTargetPoint.x = hitPoint.x;
            m_ecgTargetPoint.y = hitPoint.y;
            m_lerpTimer = 0;

            m_lerpStartPoint = CurTrailPos;
            m_totalTravelTime = Vector3.Distance(m_lerpStartPoint, m_ecgTargetPoint) / GetSpeed();
            m_isMovingToECG = true;
        }
        else {
            m_isMovingToECG = false;
        }
    }

    // The trail movement code checks if we should move towards the ECG before movement
    private void UpdateTrailMovement() {
        if (!m_isGenerating) {
            return;
        }

        CheckMoveTarget(m_moveDir);

        // Vector3.Lerp clamps progress at 1, so the root rests on the target and OnECGHit runs on
        // every frame from arrival until generation stops or the target changes.
        if (m_isMovingToECG) {
            m_lerpTimer += Time.deltaTime;
            var progress = m_lerpTimer / m_totalTravelTime;
            m_verticalRoot.transform.position = Vector3.Lerp(m_lerpStartPoint, m_ecgTargetPoint, progress);

            if (progress >= 1f) {
                OnECGHit(m_ecgTargetPoint);
            }
            return;
        }

        // No hit ahead, so the root moves along the move vector at world speed for this frame.
        m_verticalRoot.Translate(GetMoveVector() * GetSpeed() * Time.deltaTime);
    }

    private enum MoveDir { Right, Up, Down }

    // We need to calculate that the player trail hits an electrocardiogram endpoint within the interval of two Update()'s 
    // NOTE: "player trail" here means invisible x component of the trail renderer--the position of the parent gameobject within verticalOrigin
    // Thus, if we just checked if the trail renderer passed any of the ECG endpoints in this one frame we could potentially miss the hit event if performance is bad
    #region RAYCAST DRAWING

    private float m_localToWorldFactor;
    private float m_lerpTimer;
    private float m_totalTravelTime;
    private Vector3 m_lerpStartPoint = Vector3.zero;
    private Vector3 m_ecgTargetPoint = Vector3.zero;

    /// <summary>
    /// When both lines are hit, the hit with the smaller x wins.
    /// </summary>
    private bool CheckNearestECGCollision(out Vector2 hitPoint) {
        var upperHit = Vector2.zero;
        var isUpperCollision = CheckECGLineCollision(m_upperEndPoints, out upperHit);

        var lowerHit = Vector2.zero;
        var isLowerCollision = CheckECGLineCollision(m_lowerEndPoints, out lowerHit);

        if (isUpperCollision && isLowerCollision) {
            hitPoint = upperHit.x < lowerHit.x ? upperHit : lowerHit;
            return true;
        }

        if (isUpperCollision) {
            hitPoint = upperHit;
            return true;
        }

        if (isLowerCollision) {
            hitPoint = lowerHit;
            return true;
        }

        hitPoint = Vector2.zero;
        return false;
    }

    /// <summary>
    /// Returns the first segment, in list order, whose intersection passes the checks below.
    /// </summary>
    private bool CheckECGLineCollision(List<Vector2> ecgEndPoints, out Vector2 hitPoint) {
        // We draw a line between origin and a second position in front of the player.
        var origin = CurTrailPos;
        var forward = CurTrailPos + GetMoveVector();

        // For all line segments, check if there is an intersection between our line and that segment
        for (int i = 1; i < ecgEndPoints.Count; i++) {
            var start = ecgEndPoints[i - 1];
            var end = ecgEndPoints[i];

            var collisionPoint = Vector2.zero;
            if (CheckLineIntersection(origin, forward, start, end, out collisionPoint)) {
                // Only accept the hit if it lies within this segment's x range
                // And lastly: only hit electrocardiogram in front of us
                if (collisionPoint.x > origin.x && collisionPoint.x >= start.x && collisionPoint.x <= end.x) {
                    hitPoint = collisionPoint;
                    return true;
                }
            }
        }

        hitPoint = Vector2.zero;
        return false;
    }
    #endregion RAYCAST DRAWING
    #endregion MOVEMENT & COLLISION CHECK
}
