using UnityEngine;

public partial class PlayerTrailHandler {
    /// <summary>
    /// Intersection of the line through origin and forward with the line through start and end.
    /// False when the two lines are parallel.
    /// </summary>
    private bool CheckLineIntersection(Vector2 origin, Vector2 forward, Vector2 start, Vector2 end, out Vector2 hitPoint) {
        var dir = forward - origin;
        var segment = end - start;
        float denominator = dir.x * segment.y - dir.y * segment.x;

        if (Mathf.Approximately(denominator, 0f)) {
            hitPoint = Vector2.zero;
            return false;
        }

        var toStart = start - origin;
        float t = (toStart.x * segment.y - toStart.y * segment.x) / denominator;
        hitPoint = origin + dir * t;
        return true;
    }
}
