/*
 * Wraps a Curvy SplineController and a tracked Transform to answer progress queries: points ahead
 * on the spline, distances, times and ratios travelled, and the transform's position and axes. The
 * queries read the stored references directly, so after CleanUp stops the controller and nulls
 * both, any query throws.
 */
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy;
using UnityEngine;

public class TrackableSpline
{
    public SplineController SplineController { get; set; }
    private Transform TrackedTransform;

    public TrackableSpline(SplineController splineController, Transform tracked)
    {
        SplineController = splineController;
        TrackedTransform = tracked;
    }

    public void CleanUp()
    {
        if (SplineController != null)
        {
            SplineController.Stop();
        }
        SplineController = null;
        TrackedTransform = null;
    }

    public bool IsTracking() { return SplineController.PlayState == CurvyController.CurvyControllerState.Playing; }
    public bool IsLooping() { return SplineController.Clamping == CurvyClamping.Loop; }

    public Vector3 GetInterpolatedPositionByDistance(float dist)
    {
        var spl = SplineController.Spline;
        // The distance becomes a TF delta added to the current relative position; past 1.0 it
        // wraps once on a looping spline, otherwise it clamps to the end (looping: 0.9 + 0.2 gives
        // 0.1).
        var dif = spl.DistanceToTF(dist, CurvyClamping.Loop); //fetch the relative position we're about to travel to
        var nextTF = SplineController.RelativePosition + dif; //calculate the relative position that would be fine to travel to
        if(nextTF > 1.0f)
        {
            if(IsLooping())
            {
                nextTF -= 1.0f;
            }
            else
            {
                nextTF = 1.0f;
            }
        }
        return spl.Interpolate(nextTF);
    }

    public Vector3 GetInterpolatedPositionByTime(float time)
    {
        var spl = SplineController.Spline;
        // Time is added to the relative position as a raw TF amount, not scaled by speed; Repeat
        // wraps any overshoot, so 0.8 + 1.5 = 2.3 becomes 0.3.
        var nextTF = SplineController.RelativePosition + time; //calculate the relative position that would be fine to travel to
        if (nextTF > 1.0f)
        {
            if (IsLooping())
            {
                nextTF = Mathf.Repeat(nextTF, 1.0f);
            }
            else
            {
                nextTF = 1.0f;
            }
        }
        return spl.Interpolate(nextTF);
    }

    public Vector3 GetLastPoint() { return SplineController.Spline.LastVisibleControlPoint.transform.position; }

    public Vector3 GetNearestSplinePoint(Vector3 point)
    {
        Vector3 result;
        // Only the nearest world point written to result is kept; the returned TF is discarded.
        SplineController.Spline.GetNearestPointTF(point, out result);
        return result;
    }

    public float GetSpeed() { return SplineController.Speed; }

    public float GetTotalDistance() { return SplineController.Spline.Length; }

    /// <summary>
    /// A speed of zero gives an infinite or NaN float here, not an exception.
    /// </summary>
    public float GetTotalTime() { return GetTotalDistance() / GetSpeed(); }

    public float GetTravelledDistance() { return SplineController.AbsolutePosition; }

    public float GetRemainingDistance() { return GetTotalDistance() - GetTravelledDistance(); }

    /// <summary>
    /// Rounds to the nearest whole unit, so 12.6 remaining becomes 13.
    /// </summary>
    public int GetRoughRemainingDistance() { return Mathf.RoundToInt(GetRemainingDistance()); }

    public float GetRemainingTime() { return GetRemainingDistance() / GetSpeed(); }

    public float GetTravelledRatio() { return SplineController.RelativePosition; }

    public Vector3 Location() { return TrackedTransform.position; }

    /// <summary>
    /// Direction from the world origin to the tracked object, not its facing.
    /// </summary>
    public Vector3 UnitLocation() { return TrackedTransform.position.normalized; }

    public Vector3 Forward() { return TrackedTransform.forward; }

    public Vector3 Right() { return TrackedTransform.right; }

}
