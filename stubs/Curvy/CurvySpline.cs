// Stand-in for Curvy's CurvySpline (1.x): an open Catmull-Rom spline through controlPoints (set by the host; local to
// this transform, results in world space). TF runs 0..1 over the segments, as in Curvy; distances are world lengths.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
    // In Curvy these are the spline's child segment objects; here the host lists them.
    public List<Vector3> controlPoints = new List<Vector3>();

    private const int SamplesPerSegment = 20;

    private float[] _sampleDistances;   // world length from the start to sample i (at TF i / (samples - 1))

    public void RefreshImmediately()
    {
        int segments = Math.Max(controlPoints.Count - 1, 1);
        int samples = segments * SamplesPerSegment + 1;
        _sampleDistances = new float[samples];
        Vector3 previous = Interpolate(0f);
        for (int i = 1; i < samples; i++)
        {
            Vector3 point = Interpolate((float)i / (samples - 1));
            _sampleDistances[i] = _sampleDistances[i - 1] + (point - previous).magnitude;
            previous = point;
        }
    }

    public Vector3 Interpolate(float tf)
    {
        int count = controlPoints.Count;
        if (count == 0)
        {
            return transform.position;
        }
        if (count == 1)
        {
            return transform.TransformPoint(controlPoints[0]);
        }
        int segments = count - 1;
        float f = Mathf.Clamp01(tf) * segments;
        int i = Math.Min((int)f, segments - 1);
        float t = f - i;
        Vector3 p0 = controlPoints[Math.Max(i - 1, 0)];
        Vector3 p1 = controlPoints[i];
        Vector3 p2 = controlPoints[i + 1];
        Vector3 p3 = controlPoints[Math.Min(i + 2, count - 1)];
        Vector3 local = 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t)
            + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
        return transform.TransformPoint(local);
    }

    public Vector3 InterpolateByDistance(float distance)
    {
        return Interpolate(DistanceToTF(distance));
    }

    public float DistanceToTF(float distance)
    {
        if (_sampleDistances == null)
        {
            RefreshImmediately();
        }
        int last = _sampleDistances.Length - 1;
        if (distance <= 0f || _sampleDistances[last] <= 0f)
        {
            return 0f;
        }
        if (distance >= _sampleDistances[last])
        {
            return 1f;
        }
        int index = Array.BinarySearch(_sampleDistances, distance);
        if (index >= 0)
        {
            return (float)index / last;
        }
        int upper = ~index;
        int lower = upper - 1;
        float part = (distance - _sampleDistances[lower]) / (_sampleDistances[upper] - _sampleDistances[lower]);
        return (lower + part) / last;
    }

    // The spline's normal in the board (x/y) plane: the tangent turned a quarter to the left.
    public Vector3 GetOrientationUpFast(float tf)
    {
        const float step = 0.001f;
        Vector3 tangent = Interpolate(Math.Min(tf + step, 1f)) - Interpolate(Math.Max(tf - step, 0f));
        Vector3 up = new Vector3(-tangent.y, tangent.x, 0f);
        return up.magnitude > 0f ? up.normalized : new Vector3(0f, 1f, 0f);
    }
}
