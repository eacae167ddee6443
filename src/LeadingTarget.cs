using System;
using UnityEngine;

/// <summary>
/// This is the script that becomes the LeadingTarget for the Missile.cs
/// It has no intelligent targeting (such as solving a complex mathematical function to arrive at the exact point),
/// The idea of having a Leading Target instead of instantly determining where the missile will be detonated means that if the
/// explosive target changes trajectory, the missile will not be exploded in the wrong place. The missiles use lerping to update their way to the leading target.
/// </summary>
public class LeadingTarget : MonoBehaviour
{
    private float explosionRadius;
    private float explosionSpeed;
    private float explosionTime;

    public TrackableSpline Tracked;
    private int trackedGOID; //not tracked Id!

    private float extraGapDist;
    private float orbitRadius;
    private float bombSpeed;
    private float maxHitDistance;
    private float distanceWhileExploding;

    private bool IsLeadPointSet = false;
    private bool IsTooLate = false;

    private Vector3 leadPoint;
    private Vector3 previousLeadPoint;
    private Vector3 previousPosition;
    private float leadSpeed;
    private Material material;

    public void Init(float pExplosionRadius, float pExplosionSpeed)
    {
        explosionRadius = pExplosionRadius;
        explosionSpeed = pExplosionSpeed;
        // This is the time for the blast to reach its full radius. For example, radius 2 at speed
        // 4 gives 0.5 s. Speed must not be zero.
        explosionTime = explosionRadius / explosionSpeed;

        material = GetComponent<Renderer>().material;

        IsLeadPointSet = false;
        IsTooLate = false;
    }

    public void Destroy()
    {
        Tracked = null;
        // The material came from Renderer.material, which is a per-instance copy, so it is
        // destroyed here with the target.
        DestroyImmediate(material);
        material = null;
    }

    public void SetLeadingTarget(TrackableSpline pTracked, int pTrackedGOID, float pExtraGapDist, float pOrbitRadius)
    {
        Tracked = pTracked;

        trackedGOID = pTrackedGOID;
        extraGapDist = pExtraGapDist;
        orbitRadius = pOrbitRadius;
        bombSpeed = pTracked.GetSpeed();
        // The bomb keeps moving while the blast grows. maxHitDistance is the radius left after
        // that drift. For example, radius 2, speed 1 and time 0.5 leave 1.5. This can be zero or
        // negative for fast bombs.
        distanceWhileExploding = bombSpeed * explosionTime;
        maxHitDistance = explosionRadius - distanceWhileExploding;

        leadPoint = Vector3.zero;
        // Resetting previousPosition to zero makes the next Progress call snap straight to the
        // orbit point instead of smoothing.
        leadSpeed = 2f * bombSpeed;
        previousPosition = Vector3.zero;

        IsLeadPointSet = false;
        IsTooLate = false;
    }

    public void OnDestroy()
    {
        Tracked = null;
    }

    public bool IsTracking()
    {
        return Tracked != null && Tracked.IsTracking();
    }

    public bool HasLeadPointSet()
    {
        return IsLeadPointSet;
    }

    public bool HasMissedBoat()
    {
        return IsTooLate;
    }

    public bool CheckTracked(int GOID)
    {
        return trackedGOID == GOID;
    }

    public Vector3 GetLeadPoint()
    {
        return leadPoint;
    }

    /// <summary>
    /// Called every Update() while the game is in progress.
    /// Deals with situations where the bomb is not exploded (easy calcs), but also decides the position of the LeadingTarget to give to the Missile which is crashing toward it!
    /// </summary>
    public void Progress(float deltaTime, GroundTarget SelectedSilo, float missileSpeed)
    {
        // determine whereabouts to detonate the bomb (that is controlled by this script)
        // so that the missile which is targetted on the ground can get close enough to the bomb to make the collision

        // also called when SelectedSilo==null as player has shot the only missile targeted. Player has got some time to set a new missile, but the bomb still carries on attacking!
        // also called when bomb restarts growing because the bomb has been diverted!
        var TargetPosition = Tracked.Location();
        // A zero previous position marks the first call after setup. Without a silo there is
        // nothing to lead from, so the target just sits above the bomb.
        if (SelectedSilo == null || SelectedSilo.IsDestroyed || previousPosition == Vector3.zero)
        {
            leadPoint = StaticLogic.GetPointOnOrbit(TargetPosition, orbitRadius);
            transform.position = leadPoint;

            previousPosition = leadPoint;
            previousLeadPoint = leadPoint;

            return;
        }

        Vector3 missileTargetPos;

        // The step size is the hit distance as a fraction of the path length. If maxHitDistance is
        // zero or negative, the bomb is too fast to be hit and no search is made.
        float searchMarginProgress = this.maxHitDistance / Tracked.GetTotalDistance();//starting from the UnitLocation, go further towards the Spline control point
        const float searchWaitProgress = 0f; //but we can start from the beginning of the spline

        float growingTime = searchWaitProgress;
        bool lastPointSetFound = false;//holds whether the process has found it's first efffective bomb explosion

        while (growingTime <= 1f && searchMarginProgress > 0f)
        {
            // The coarse pass finds the first sampled time at which the bomb, after the missile's
            // flight time, lies within the blast radius.
            if (calcDistanceMissileTarget2bombDestination(SelectedSilo, missileSpeed, growingTime, out missileTargetPos) <= this.explosionRadius)
            {
                lastPointSetFound = true;
                leadPoint = missileTargetPos;
                break;
            }

            growingTime += searchMarginProgress;
        }

        if (lastPointSetFound)
        {
            lastPointSetFound = false;

            Vector3 lastPointSetFrom = Vector3.zero;
            Vector3 lastPointSetTo = Vector3.zero;

            // Steps back one coarse step and halves the step, then scans for the run of samples
            // within the tighter hit distance.
            growingTime -= searchMarginProgress;
            searchMarginProgress *= 0.5f;

            while (growingTime <= 1f)
            {
                if (calcDistanceMissileTarget2bombDestination(SelectedSilo, missileSpeed, growingTime, out missileTargetPos) <= this.maxHitDistance)
                {
                    lastPointSetTo = missileTargetPos;
                    // Vector3.zero is used as the "unset" marker, so a real hit exactly at the
                    // origin would not be recorded.
                    if (lastPointSetFrom == Vector3.zero)
                    {
                        lastPointSetFrom = missileTargetPos;
                    }
                }
                else
                {
                    if (lastPointSetFrom != Vector3.zero)
                    {
                        lastPointSetFound = true;
                        break;
                    }
                }

                growingTime += searchMarginProgress;
            }

            if (lastPointSetFound)
            {
                // The lead point aims at the middle of the hit window, then is pushed ahead along
                // the bomb's heading by the gap plus half the blast drift.
                var progressPoint = (lastPointSetFrom + lastPointSetTo) * 0.5f;

                leadPoint = StaticLogic.GetPointOnOrbit(progressPoint, orbitRadius);
                leadPoint += Tracked.Forward() * (extraGapDist + distanceWhileExploding * 0.5f);
                IsLeadPointSet = true;
            }
        }
        // This also covers the case where the coarse pass hit but the fine pass never left its
        // window before the end of the path.
        if (!lastPointSetFound)
        {
            //Late boat has sailed!
            IsTooLate = true;//sets up the code that the previous leading target didn't work to shoot another GT when the next one appears (happens in 2nd wave)

            //have the silo shoot the bomb before it destroys it, so the silo shoulds direclty the missile to the detonate of the bomb in launch point.
            leadPoint = StaticLogic.GetPointOnOrbit(Tracked.GetLastPoint(), orbitRadius);
        }

        // The position lags toward the new lead point at twice the bomb speed instead of jumping,
        // so a changed trajectory moves the target smoothly.
        transform.position = SmoothApproach(previousPosition, previousLeadPoint, leadPoint, leadSpeed * deltaTime);

        previousPosition = transform.position;
        previousLeadPoint = leadPoint;
    }

    /// <summary>
    /// To speed up the leading target moving speed (closer to 'fully accurate') for a second missile that is placed on top of the first when the bomb is moving through the first missile.
    /// This is a Path class function for a missile moving through the atmosphere of a planet (spline) to arriving at a point on its orbit.
    /// Because the distance traveled by the missile to arrive at the final destination point (arrival on the path at some point) can only be calculated using a second missile at that moment.
    /// </summary>
    private float calcDistanceMissileTarget2bombDestination(GroundTarget SelectedSilo, float missileSpeed, float growingTime, out Vector3 missileTargetPos)
    {
        missileTargetPos = Tracked.GetInterpolatedPositionByTime(growingTime);
        var bombDestination = CalcBombDestination(SelectedSilo, missileSpeed, missileTargetPos);
        return Vector3.Distance(missileTargetPos, bombDestination);
    }

    private Vector3 CalcBombDestination(GroundTarget SelectedSilo, float missileSpeed, Vector3 missileTargetPos)
    {
        // The missile's flight time, taken as a fraction of the bomb's total time, gives the
        // progress the bomb will have reached when the missile arrives.
        float missileTravelTime = StaticLogic.SphericalDistance(SelectedSilo.UnitLocation, missileTargetPos, orbitRadius) / missileSpeed;
        var bombTotalTime = Tracked.GetTotalTime();
        var liveBombProgress = missileTravelTime / bombTotalTime;
        return Tracked.GetInterpolatedPositionByTime(liveBombProgress);
    }

    /// <summary>
    /// Apply the forward forcee for the leading target...with a lag!
    /// </summary>
    private Vector3 SmoothApproach(Vector3 pastPosition, Vector3 pastTargetPosition, Vector3 targetPosition, float t)
    {
        // Guards against dividing by zero when deltaTime is zero.
        if (t == 0)
        {
            return pastPosition;
        }

        var velocity = (targetPosition - pastTargetPosition) / t;
        var presentPosition = pastPosition - pastTargetPosition + velocity;

        // The offset from the moving target decays by e^-t each call. For example, t = 1 keeps
        // about 37% of the lag.
        return targetPosition - velocity + presentPosition * Mathf.Exp(-t);
    }

    public void SetMaterialColour(Color colour)
    {
        material.color = colour;
    }
}
