using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Vector helpers for the board plane (x/y; z is depth).
/// </summary>
public static class VectorUtils
{
    /// <summary>
    /// The squared distance between a and b in the x/y plane.
    /// </summary>
    public static float Get2DDistanceSquared(this Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// The point at fraction t (0..1) of the way along the recorded points, interpolating between neighbours.
    /// </summary>
    public static Vector3 ListLerp(List<Vector3> points, float t)
    {
        // StyleShotsManager's slide wipe reads the ball's own slide positions, which the ball clears when its slide ends.
        if (points.Count == 0)
        {
            return Vector3.zero;
        }
        float position = Mathf.Clamp01(t) * (points.Count - 1);
        int index = Mathf.Min((int)position, points.Count - 1);
        if (index >= points.Count - 1)
        {
            return points[points.Count - 1];
        }
        return Vector3.Lerp(points[index], points[index + 1], position - index);
    }

    /// <summary>
    /// The signed angle in degrees swept around pivot when moving from one point to another;
    /// counter-clockwise is positive, as for a rotation about Vector3.forward.
    /// </summary>
    public static float GetAngleChangeDegrees(Vector2 from, Vector2 to, Vector2 pivot)
    {
        Vector2 a = from - pivot;
        Vector2 b = to - pivot;
        float cross = a.x * b.y - a.y * b.x;
        float dot = a.x * b.x + a.y * b.y;
        return Mathf.Atan2(cross, dot) * Mathf.Rad2Deg;
    }
}
