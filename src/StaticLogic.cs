using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FluffyUnderware.Curvy;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// All static functions and constant definitions
/// </summary>
public static class StaticLogic
{
    public static readonly string INPUT_Cancel = "Cancel";
    public static readonly string INPUT_Submit = "Submit";
    public static readonly string INPUT_Fire = "Fire";
    public static readonly string INPUT_AutoSelectClosest = "Select Closest Threat";
    public static readonly string INPUT_AutoCycleThreats = "Cycle Threats";
    public static readonly string INPUT_ManualSelect = "Manual Select";
    public static readonly string INPUT_FastSpin = "Fast Spin";
    public static readonly string INPUT_Menu = "InGame UI";
    public static readonly string INPUT_CycleTechTools = "Cycle Tech Tools";
    public static readonly string INPUT_ActivateTechTool = "Activate Tech Tool";
    public static readonly string INPUT_SpinHorizontal = "Spin Horizontal";
    public static readonly string INPUT_SpinVertical = "Spin Vertical";
    public static readonly string INPUT_TargetHorizontal = "Target Horizontal";
    public static readonly string INPUT_TargetVertical = "Target Vertical";
    private static readonly float PlanetCamRotateSpeedFactor = 100.0f;
    private static readonly float TargetRotateSpeedFactor = 300.0f;
    public const int Star_Rating_Percent_1 = 50;
    public const int Star_Rating_Percent_2 = 80;
    public const int Star_Rating_Percent_3 = 100;

    /// <summary>
    /// 50% chance of returning true
    /// </summary>
    /// <returns>0.0f-0.5f is FALSE, 0.5f-1.0f is TRUE</returns>
    public static bool Is5050()
    {
        return Random.Range(0f, 1f) > 0.5f;
    }

    /// <summary>
    /// Project a point onto an orbit of a given radius
    /// </summary>
    /// <param name="point">a point of arbitrary radius and position</param>
    /// <param name="radius">radius of desired orbit</param>
    /// <returns></returns>
    public static Vector3 GetPointOnOrbit(Vector3 point, float radius)
    {
        // A zero vector normalises to zero, so a point at the origin gives the origin and not a
        // point on the orbit.
        var ret = point.normalized * radius;
        return ret;
    }

    /// <summary>
    /// Calculate a fight target position based on the location of the launching ship and its attacking missile
    /// </summary>
    /// <param name="ship">launching ship</param>
    /// <param name="proj">projectile</param>
    /// /// <param name="distBetween">distance between the two</param>
    /// <param name="orbitRadius">desired orbit radius of target position</param>
    /// <param name="planetRadius">planet sphere collider radius</param>
    /// <param name="missileTargetRadius">radius of missile target</param>
    /// <returns>the position of the fight target</returns>
    public static Vector3 GetFightTarget(Ship ship, Projectile proj, float distBetween, float orbitRadius,
        float planetRadius, float missileTargetRadius)
    {
        var shipPos = ship.Trackable.Location();
        // The missile's position is first lifted onto the fight orbit so the direction from the
        // ship is taken at orbit height.
        var rocketPos = GetPointOnOrbit(proj.Trackable.Location(), orbitRadius + planetRadius);
        // Random fraction in [0.5, 1] of the separation, so fights happen somewhere between
        // halfway and the full distance towards the missile.
        var fightRange = Random.Range(0.5f, 1.0f);
        // Never closer than the missile target radius, however near the two objects are. Example:
        // distBetween 10, fraction 0.6, radius 8 gives 8.
        var minFightRange = Math.Max(missileTargetRadius, fightRange * distBetween);
        var target = rocketPos - shipPos;
        var translatedTarget = shipPos + target.normalized * minFightRange;
        // The point found along the straight line is pushed back onto the orbit sphere, so the
        // result always lies at orbitRadius + planetRadius from the origin.
        var fightTarget = GetPointOnOrbit(translatedTarget, orbitRadius + planetRadius);
        return fightTarget;
    }

    /// <summary>
    /// Show an explosion prefab at a given position with a velocity direction
    /// </summary>
    /// <param name="prefab">prefab gameobject to instantiate and which normally contains VFX</param>
    /// <param name="pos">position of emission</param>
    /// <param name="dir">direction of emission - needed if the explosion is a line object</param>
    public static void ShowExplosion(GameObject prefab, Vector3 pos, Vector3 dir, float deathTime = 8f)
    {
        // The prefab's up axis is turned to face dir; the object is destroyed after deathTime
        // seconds whether or not its effects are done.
        var exp = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.FromToRotation(Vector3.up, dir));
        UnityEngine.Object.Destroy(exp, deathTime);
    }

    /// <summary>
    /// Find the projectile in the list by its projectile ID
    /// </summary>
    /// <param name="id">id of bomb</param>
    /// <param name="projectiles">list of projectiles</param>
    /// <returns>projectile reference</returns>
    public static Projectile GetProjectileFromMissileId(int id, List<Projectile> projectiles)
    {
        foreach (var proj in projectiles)
            if (proj.ID() == id)
                return proj;
        return null;
    }

    /// <summary>
    /// Find the ground target in the list by its silo ID
    /// </summary>
    /// <param name="id">id of silo</param>
    /// <param name="groundTargets">list of ground targets</param>
    /// <returns>ground target reference</returns>
    public static GroundTarget GetGTFromSiloId(int id, List<GroundTarget> groundTargets)
    {
        foreach (var gt in groundTargets)
            if (gt.SiloClone.GetInstanceID() == id)
                return gt;
        return null;
    }

    /// <summary>
    /// Find the ship in the list by its ship ID
    /// </summary>
    /// <param name="id">id of ship</param>
    /// <param name="ships">list of ships</param>
    /// <returns>ship reference</returns>
    public static Ship GetShipFromShipId(int id, List<Ship> ships)
    {
        foreach (var ship in ships)
            if (ship.ID() == id)
                return ship;
        return null;
    }

    public static void drawPath(List<Vector3> pathPoints)
    {
        foreach (var pointPos in pathPoints)
        {
            var cubeGO = GameObject.CreatePrimitive(PrimitiveType.Cube) as GameObject;
            cubeGO.transform.position = pointPos;
        }
    }

    public static List<GroundTarget> CalcSurvivingGTs(List<GroundTarget> groundTargets, ref int destroyedCount,
        ref int destroyedCityCount, ref int destroyedTechCount, ref int destroyedSiloCount, ref int launchedPods,
        ref int destroyedPods)
    {
        var survivingGTs = new List<GroundTarget>();
        foreach (var gt in groundTargets)
        {
            launchedPods += gt.LaunchedPods;
            destroyedPods += gt.DestroyedPods;
            if (gt.IsDestroyed)
            {
                destroyedCount++;
                if (gt.IsCity)
                    destroyedCityCount++;
                else if (gt.IsTech)
                    destroyedTechCount++;
                else
                    destroyedSiloCount++;
            }
            else
                survivingGTs.Add(gt);
        }

        return survivingGTs;
    }

    public static int GetTotalFFLayers(List<GroundTarget> survivingGTs)
    {
        var totalFFLayers = 0;
        foreach (var gt in survivingGTs) totalFFLayers += gt.GetCurrentShieldLayers();
        return totalFFLayers;
    }

    public static int GetTotalBombs(List<Ship> ships, List<Projectile> projectiles, int futureReSupplyBombsPerShip)
    {
        var totalBombs = 0;
        foreach (var ship in ships)
        {
            if (ship.IsVisible() && !ship.IsDestroyed)
                totalBombs += ship.Ammo + futureReSupplyBombsPerShip;
        }
        var missiles = projectiles.Where(p => !p.IsDestroyed && !p.IsMissile).ToList();
        totalBombs += missiles.Count;
        return totalBombs;
    }

    /// <summary>
    /// Coroutine to set a recalculated curvy spline asynchronously from calculations of a list of path points
    /// </summary>
    /// <param name="splineParams">SplineParameters holding path points and reference to the curvy spline asset</param>
    /// <returns>null for the coroutine</returns>
    public static IEnumerator SetSpline(SplineParameters splineParams)
    {
        // The list is reused and refilled on each call, so it must not be read while this
        // coroutine is still running.
        splineParams.pathPoints.Clear();
        splineParams.pathPoints.Add(splineParams.startPosition);
        // A loop goes out along one side of the sphere and back along the other, so the second leg
        // flips longWayRound.
        if (splineParams.loop)
        {
            GenSplinePathPoints(splineParams.pathPoints, splineParams.startPosition, splineParams.targetPosition,
                splineParams.radius, splineParams.varyPosition, splineParams.longWayRound, splineParams.padStart);
            GenSplinePathPoints(splineParams.pathPoints, splineParams.targetPosition, splineParams.startPosition,
                splineParams.radius, splineParams.varyPosition, !splineParams.longWayRound, splineParams.padStart);
        }
        else if (splineParams.startPosition != splineParams.targetPosition)
            GenSplinePathPoints(splineParams.pathPoints, splineParams.startPosition, splineParams.targetPosition,
                splineParams.radius,
                splineParams.varyPosition, splineParams.longWayRound, splineParams.padStart);

        // The spline cannot take new points until Curvy has initialised it, so the coroutine waits
        // one frame at a time.
        while (!splineParams.spline.IsInitialized)
            yield return null;

        splineParams.spline.Clear();
        var newSegments = splineParams.spline.Add(splineParams.pathPoints.ToArray());
        var aVec = new Vector3();
        // Each control point faces the next one; the last point keeps the previous direction
        // because aVec is not updated for it.
        for (var i = 0; i < newSegments.Length; i++)
        {
            var seg = newSegments[i];
            if (i < newSegments.Length - 1) aVec = newSegments[i + 1].transform.position - seg.transform.position;
            var normPos = seg.transform.position.normalized;
            // An optional up direction replaces the radial up on the first point only, so the path
            // can leave in line with its launcher.
            if (splineParams.StartUpDir.HasValue && i == 0) normPos = splineParams.StartUpDir.Value;
            var newRot = Quaternion.LookRotation(aVec.normalized, normPos);
            seg.transform.rotation = newRot;
        }

        splineParams.spline.Refresh();
    }

    /// <summary>
    /// Calculate the angle between the 2 positions (in degrees) and multiply by planet radius
    /// to give a spherical surface distance
    /// </summary>
    /// <param name="position1">a position on a spherical surface</param>
    /// <param name="position2">another position on a spherical surface</param>
    /// <param name="radius">radius of the spherical surface</param>
    /// <returns>great circle distance between the positions on the spherical surface</returns>
    public static float SphericalDistance(Vector3 position1, Vector3 position2, float radius)
    {
        var sphereDotProduct = Vector3.Dot(position1.normalized, position2.normalized);
        // Rounding can push the dot product of two unit vectors just beyond ±1, and Acos would
        // then return NaN.
        if (sphereDotProduct > 1f)
            sphereDotProduct = 1f;
        else if (sphereDotProduct < -1f)
            sphereDotProduct = -1f;
        // Acos gives radians, so multiplying by the radius gives the arc length. Example: 90°
        // apart on radius 10 gives about 15.71.
        var result = (float)(Mathf.Acos(sphereDotProduct) * radius);
        return result;
    }

    /// <summary>
    /// Caclulate the first order intercept with the exoatmospheric kill vehicle.
    /// Starts off with a triangle solution then calculates the first order intercept position
    /// using a quadratic solution using relative velocity of the shooter and the target
    /// http://en.wikipedia.org/wiki/Solution_of_triangles
    /// </summary>
    /// <param name="shooterPosition">shooter position</param>
    /// <param name="shooterVelocity">shooter velocity</param>
    /// <param name="shotSpeed">shot speed</param>
    /// <param name="targetPosition">target position</param>
    /// <param name="targetVelocity">target velocity</param>
    /// <returns></returns>
    public static Vector3 FirstOrderIntercept(Vector3 shooterPosition, Vector3 shooterVelocity, float shotSpeed,
        Vector3 targetPosition, Vector3 targetVelocity)
    {
        var targetRelativePosition = targetPosition - shooterPosition;
        var targetRelativeVelocity = targetVelocity - shooterVelocity;
        // Times returned by the interceptor are seconds after now; zero stands both for "no
        // relative motion" and "no intercept found", so the caller then aims at the target's
        // current position.
        var t = FirstOrderInterceptTime(shotSpeed, targetRelativePosition, targetRelativeVelocity);
        // The intercept point is extrapolated with the relative velocity, not the target's own
        // velocity, so it is measured in the shooter's moving frame.
        var fitPos = targetPosition + t * targetRelativeVelocity;
        return fitPos;
    }

    public static float FirstOrderInterceptTime(float shotSpeed, Vector3 targetRelativePosition,
        Vector3 targetRelativeVelocity)
    {
        var velocitySquared = targetRelativeVelocity.sqrMagnitude;
        // With no relative motion the target stays where it is, and returning zero avoids dividing
        // by a near-zero quadratic coefficient below.
        if (velocitySquared < 0.001f)
            return 0f;

        // Quadratic coefficient of |P + V t|² = (s t)²; when the relative speed equals the shot
        // speed it vanishes and the equation becomes linear.
        var a = velocitySquared - shotSpeed * shotSpeed;

        //handle similar velocities
        if (Mathf.Abs(a) < 0.001f)
        {
            // Linear case: 2(V·P) t + |P|² = 0. If V·P is zero this divides by zero and gives
            // infinity or NaN; Max keeps a negative result at zero.
            var t = -targetRelativePosition.sqrMagnitude /
                    (2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition));
            return Mathf.Max(t, 0f); //don't shoot back in time
        }

        var b = 2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition);
        var c = targetRelativePosition.sqrMagnitude;
        // Worked example: P = (10,0,0), V = (0,1,0), s = 2 gives a = -3, b = 0, c = 100,
        // determinant 1200, roots about ±5.77, so t ≈ 5.77.
        var determinant = b * b - 4f * a * c;

        if (determinant > 0f)
        {
            //determinant > 0; two intercept paths (most common)
            var t1 = (-b + Mathf.Sqrt(determinant)) / (2f * a);
            var t2 = (-b - Mathf.Sqrt(determinant)) / (2f * a);
            if (t1 > 0f)
            {
                if (t2 > 0f)
                    return Mathf.Min(t1, t2); //both are positive
                return t1; //only t1 is positive
            }

            // Reached when t1 is not positive; a negative t2 would mean firing into the past, so
            // it is clamped to zero.
            return Mathf.Max(t2, 0f); //don't shoot back in time
        }

        // No real root means the shot can never catch the target; zero makes the caller aim at its
        // present position.
        if (determinant < 0f)
            //determinant < 0; no intercept path
            return 0f;

        //determinant = 0; one intercept path, pretty much never happens
        return Mathf.Max(-b / (2f * a), 0f); //don't shoot back in time
    }

    private static void GenSplinePathPoints(List<Vector3> pathPoints, Vector3 startPos, Vector3 targetPos, float radius,
        float varyPosition, bool longWayRound, bool padStart)
    {
        // Vector3.Angle is unsigned and lies in [0, 180], so the short way round never exceeds
        // half a circle.
        var normalisedAngle = Vector3.Angle(startPos, targetPos);
        var signedNormalisedAngle = 1f;
        if (longWayRound)
        {
            var complementaryAngle = 360 - normalisedAngle;
            // The Slerp parameter is scaled as a negative multiple so that SlerpUnclamped
            // extrapolates backwards round the far side. Example: 90° gives 270° and a factor of
            // -3.
            signedNormalisedAngle = -complementaryAngle / normalisedAngle;
            normalisedAngle = complementaryAngle;
        }

        var incAngle = 45.0f; // increments in degrees to estimate arc path NB max inc 90
        // One step per 45° plus one. Example: 270° gives 7 points, and the interpolation divides
        // the arc by 8.
        var project = (int)Math.Round(normalisedAngle / incAngle) + 1;
        for (var i = 1; i <= project; i++)
        {
            var pos = (signedNormalisedAngle / (project + 1)) * i;
            var point = Vector3.SlerpUnclamped(startPos, targetPos, pos);
            var projectedPoint = GetPointOnOrbit(point, radius);
            if (varyPosition > 0)
            {
                var vRandom = Random.onUnitSphere;
                projectedPoint += vRandom * varyPosition;
            }

            // The midpoint between start and first arc point gives the spline a gentle first
            // segment; this is only checked on the first step.
            if (i == 1 & padStart)
            {
                var padPoint = new Vector3();
                padPoint.x = startPos.x + (projectedPoint.x - startPos.x) / 2;
                padPoint.y = startPos.y + (projectedPoint.y - startPos.y) / 2;
                padPoint.z = startPos.z + (projectedPoint.z - startPos.z) / 2;
                pathPoints.Add(padPoint);
            }

            pathPoints.Add(projectedPoint);
        }

        // The target is added exactly, without orbit projection or jitter, so the path always ends
        // on it.
        pathPoints.Add(targetPos);
    }

    public static Vector3 LimitedPoint(Vector3 sourcePoint, Vector3 destinationPoint,
        float targetToSiloSeperationDistanceLimit)
    {
        var direction = destinationPoint - sourcePoint;
        direction.Normalize();
        return sourcePoint + direction * targetToSiloSeperationDistanceLimit;
    }

    public static float GetLimitedDistance(Vector3 vec1, Vector3 vec2, float limit)
    {
        return Math.Min(Vector3.Distance(vec1, vec2), limit);
    }

    public static GroundTarget FindDirectGTOnPath(List<GroundTarget> gts, Vector3 enemyDir, Vector3 enemyPos, bool closestGT)
    {
        var directGTs = new List<GroundTarget>();
        foreach (var gt in gts)
        {
            var angle = Vector3.Angle(enemyDir, gt.SiloClone.transform.position.normalized);
            // Sites on the half of the globe that the enemy direction points at are kept; exactly
            // 90° is excluded.
            if (angle < 90) directGTs.Add(gt); // NB ignore path perpendicular to target
        }

        if (directGTs.Any())
            return FindBestGroundTarget(directGTs, enemyPos, closestGT);
        return null;
    }

    public static GroundTarget FindBestGroundTarget(List<GroundTarget> gts, Vector3 target, bool closest)
    {
        // An empty list is rejected here, so callers must check first, as FindDirectGTOnPath does.
        if (gts.Count == 0) throw new ArgumentException("gts");
        if (gts.Count == 1)
            return gts[0];

        var bestDistance = float.NegativeInfinity;
        GroundTarget bestGT = null;
        foreach (var gt in gts)
        {
            var dist = Vector3.Distance(target, gt.SiloClone.transform.position);
            // The first element seeds the best distance, so on ties the earliest one in the list
            // wins.
            if (bestDistance == float.NegativeInfinity || (closest && dist < bestDistance) ||
                (!closest && dist > bestDistance))
            {
                bestDistance = dist;
                bestGT = gt;
            }
        }

        return bestGT;
    }

    public static Ship FindBestShip(List<Ship> ships, Vector3 target, bool closest)
    {
        if (ships.Count == 0) throw new ArgumentException("ships");
        if (ships.Count == 1)
            return ships[0];

        var bestDistance = float.NegativeInfinity;
        Ship bestShip = null;
        foreach (var ship in ships)
        {
            var dist = Vector3.Distance(target, ship.Trackable.Location());
            // The first element seeds the best distance, so on ties the earliest ship in the list
            // wins.
            if (bestDistance == float.NegativeInfinity || (closest && dist < bestDistance) ||
                (!closest && dist > bestDistance))
            {
                bestDistance = dist;
                bestShip = ship;
            }
        }

        return bestShip;
    }

    /// <summary>
    /// False as soon as any ship is within minShipAngle degrees of the candidate direction; an
    /// empty list gives true.
    /// </summary>
    public static bool CheckSafeShipLocation(Vector3 unitPos, List<Ship> ships, float minShipAngle)
    {
        foreach (var ship in ships)
            if (Vector3.Angle(unitPos, ship.Trackable.UnitLocation()) < minShipAngle)
                return false;
        return true;
    }

    public static bool CheckSafeGroundTargetLocation(Vector3 unitPos, List<GroundTarget> groundTargets,
        float minGTAngle)
    {
        foreach (var gt in groundTargets)
            if (Vector3.Angle(unitPos, gt.UnitLocation) < minGTAngle)
                return false;
        return true;
    }

    public static Vector3 RotateVectorAroundAxis(Vector3 v, float angleDegs, Vector3 axis)
    {
        return Quaternion.AngleAxis(angleDegs, axis) * v;
    }

    public static bool IsAxisHeld(Player player, string inputName)
    {
        var result = player.GetAxis(inputName) > 0.5f;
        return result;
    }

    /// <summary>
    /// Selection of threats can be turned on/off based on mode setting in the level.<para/>
    /// The button used for switching between target selection is also passed in - it can be RT1/L1 for an XBox controller.<para/>
    /// The trigger-was boolean is so that that there is a nice single click action when repeatedly squeezing L1/RT1 button/>
    /// </summary>
    /// <param name="actionName">the button used for switching between target selection is also passed in - it can be RT1/L1 for an XBox controller</param>
    /// <param name="triggerWas">the trigger-was boolean is so that that there is a nice single click action when repeatedly squeezing L1/RT1 button</param>
    /// <returns>returns true if active</returns>
    public static bool PollInputSelectThreats(Player player, string actionName, ref bool triggerWas)
    {
        if (player.GetButtonDown(actionName))
        {
            return true;
        }

        // An analogue trigger counts only on the frame it crosses halfway, when its active time is
        // still zero, so holding it does not repeat. The triggerWas argument is not used.
        if (player.GetAxisRaw(actionName) > 0.5f && player.GetAxisRawTimeActive(actionName) == 0d)
        {
            return true;
        }

        return false;
    }

    public static float GetAxisRelative(Player player, string actionName, float absoluteToRelMult,
        float unscaledDeltaTime, float damper = 0.95f)
    {
        var joyAxis = player.GetAxis(actionName);
        // Absolute axes such as sticks are scaled by frame time and speed; relative axes such as
        // mouse deltas are already per frame and only damped.
        if (player.GetAxisCoordinateMode(actionName) == AxisCoordinateMode.Absolute)
            joyAxis *= unscaledDeltaTime * absoluteToRelMult;
        else
            joyAxis *= damper;
        return joyAxis;
    }

    public static Vector3 UpdateInputs(Player player, float unscaledDeltaTime, float planetRadius, Camera currentCamera,
        Vector3 targetQuadPos, GameObject TargetRotaterParent, GameObject PlanetCamRotaterParent, bool targetPushPlanet,
        bool processTargetInput, ref Vector3? focusingOnDir)
    {
        var targetRotateVertical = 0.0f;
        var targetRotateHorizontal = 0.0f;
        if (processTargetInput)
        {
            targetRotateVertical =
                GetAxisRelative(player, INPUT_TargetVertical, TargetRotateSpeedFactor, unscaledDeltaTime, 0.5f);
            targetRotateHorizontal =
                GetAxisRelative(player, INPUT_TargetHorizontal, TargetRotateSpeedFactor, unscaledDeltaTime, 0.5f);
        }

        // Holding fast spin multiplies the planet rotation speed by 2.5.
        var planetCamRotateSpeed = (player.GetButton(INPUT_FastSpin))
            ? PlanetCamRotateSpeedFactor * 2.5f
            : PlanetCamRotateSpeedFactor;
        var planetRotateVertical = GetAxisRelative(player, INPUT_SpinVertical, planetCamRotateSpeed, unscaledDeltaTime);
        var planetRotateHorizontal =
            GetAxisRelative(player, INPUT_SpinHorizontal, planetCamRotateSpeed, unscaledDeltaTime);

        if (targetRotateVertical != 0.0f || targetRotateHorizontal != 0.0f)
        {
            TargetRotaterParent.transform.Rotate(targetRotateVertical, 0.0f, 0.0f, Space.Self);
            TargetRotaterParent.transform.Rotate(0.0f, targetRotateHorizontal, 0.0f, Space.Self);
        }

        var planetRadiusMult = 1.0f;
        var planetRadiusPlus1 = planetRadiusMult * planetRadius;
        // Plane that concents the main quad, is perpendicular to the camera direction
        var inverseCamDir = -(currentCamera.transform.forward.normalized);
        var planePos = PlanetCamRotaterParent.transform.position + inverseCamDir * planetRadiusMult * planetRadius;
        var viewPlane = new Plane(inverseCamDir, planePos);
        var camForwardWithoutOffset = (currentCamera.transform.forward.normalized);
        var cameraForward = camForwardWithoutOffset;

        // Changes the position of Target circle to the closest position on the edge of globe
        // When cursor position is not on the globe
        var uiForward = TargetRotaterParent.transform.forward.normalized;
        // This is a dangerous transition !
        if (Vector3.Angle(cameraForward, uiForward) > 90)
        {
            var newPoint = viewPlane.ClosestPointOnPlane(targetQuadPos) - planePos;
            var newPosition = planePos + newPoint.normalized * planetRadiusPlus1;
            TargetRotaterParent.transform.LookAt(-newPosition, currentCamera.transform.up);
        }
        else
        {
            var ray = new Ray(TargetRotaterParent.transform.position, -TargetRotaterParent.transform.forward);

            float rayDistance;
            if (viewPlane.Raycast(ray, out rayDistance))
            {
                var newPoint = ray.GetPoint(rayDistance);
                // A cursor beyond the visible disc is pulled back to the rim; when
                // targetPushPlanet is set the leftover input turns the planet at 40% strength.
                if (Vector3.Distance(newPoint, planePos) > planetRadiusPlus1)
                {
                    var newPoint1 = newPoint - planePos;
                    var newPosition = planePos + newPoint1.normalized * planetRadiusPlus1;
                    TargetRotaterParent.transform.LookAt(-newPosition, currentCamera.transform.up);
                    if (targetPushPlanet)
                    {
                        planetRotateVertical += targetRotateVertical * 0.4f;
                        planetRotateHorizontal -= targetRotateHorizontal * 0.4f;
                    }
                }
            }
        }

        var localRotation = Vector3.Dot(TargetRotaterParent.transform.right, currentCamera.transform.up);
        // Counter-rolls the cursor so its right axis stays level with the camera's up, which
        // removes accumulated twist.
        TargetRotaterParent.transform.Rotate(0, 0, -localRotation * 60f, Space.Self);
        var spin = Vector3.zero;
        if (planetRotateVertical != 0.0f || planetRotateHorizontal != 0.0f)
        {
            // Any manual spin cancels an automatic focus on a direction.
            focusingOnDir = null;
            spin.x = planetRotateVertical;
            spin.y = -planetRotateHorizontal;
            PlanetCamRotaterParent.transform.Rotate(spin);
        }

        return spin;
    }

    /// <summary>
    /// Called from lowest to highest priority; a name that is already set is kept, so the first
    /// device with a binding wins.
    /// </summary>
    public static string GetPriorityElementName(string joyPos, string joyNeg, string elementName)
    {
        if (elementName == string.Empty)
        {
            if (joyPos != string.Empty)
            {
                if (joyNeg == string.Empty)
                    elementName = joyPos;
                else
                    elementName = joyPos + " / " + joyNeg;
            }
        }

        return elementName;
    }

    public static void GetMappedInputs(InputAction action, ref string keyPos, ref string keyNeg,
        ActionElementMap aem)
    {
        if (action.type == InputActionType.Button)
        {
            if (keyPos == string.Empty)
                keyPos = aem.elementIdentifierName;
        }
        else // Axis
        {
            // Each pole keeps only the first binding found for it, and later bindings for the same
            // pole are ignored.
            if (aem.axisContribution == Pole.Positive && keyPos == string.Empty)
                keyPos = aem.elementIdentifierName;
            else if (aem.axisContribution == Pole.Negative && keyNeg == string.Empty)
                keyNeg = aem.elementIdentifierName;
        }
    }

    public static InputData ProcessInputCode(Player player, Narration narration, Match match)
    {
        if (match.Success)
        {
            var iCode = match.Value;
            var action = ReInput.mapping.GetAction(iCode);
            if (action == null)
            {
                Debug.LogError(iCode + " is not a valid input code.");
                return null;
            }

            // Get all the element maps with the specified input action and add them to the list
            List<ActionElementMap> maps = new List<ActionElementMap>();
            player.controllers.maps.GetElementMapsWithAction(iCode, true, maps);

            string keyBoardPos = string.Empty;
            string keyBoardNeg = string.Empty;
            string mousePos = string.Empty;
            string mouseNeg = string.Empty;
            string gamePadPos = string.Empty;
            string gamePadNeg = string.Empty;
            string elementName = string.Empty;

            foreach (var aem in maps)
            {
                if (aem.controllerMap.controllerType == ControllerType.Keyboard)
                {
                    GetMappedInputs(action, ref keyBoardPos, ref keyBoardNeg, aem);
                }
                else if (aem.controllerMap.controllerType == ControllerType.Mouse)
                {
                    GetMappedInputs(action, ref mousePos, ref mouseNeg, aem);
                }
                else
                {
                    GetMappedInputs(action, ref gamePadPos, ref gamePadNeg, aem);
                }
            }

            // Find correct name for device with highest priority
            elementName = string.Empty;
            // Order gives gamepad names priority over mouse, and mouse over keyboard.
            elementName = GetPriorityElementName(gamePadPos, gamePadNeg, elementName);
            elementName = GetPriorityElementName(mousePos, mouseNeg, elementName);
            elementName = GetPriorityElementName(keyBoardPos, keyBoardNeg, elementName);

            // Fills the {code} placeholder in the tutorial text; with no binding it is replaced by
            // an empty string.
            narration.Text = narration.Text.Replace("{" + iCode + "}", elementName);
            // Return InputData
            return new InputData { inputCode = iCode, descriptiveName = action.descriptiveName, elementName = elementName };
        }

        return null;
    }
    
    public static void SetCompletionStars(LevelCompletion levelCompletion, out double SurvivingPopPercentageRounded,
        out bool star1, out bool star2, out bool star3)
    {
        // A PopulationStart of zero gives NaN or infinity here, and NaN earns no stars.
        var percent = (double)(levelCompletion.PopulationStart - levelCompletion.HumanCasualties) /
                      levelCompletion.PopulationStart * 100.0;
        // Prevents a near-total survival from rounding up to 100 and earning the third star.
        if (percent != 100 && percent > 99.99) percent = 99.99;
        SurvivingPopPercentageRounded = Math.Round(percent, 2, MidpointRounding.ToEven);
        star1 = false;
        star2 = false;
        star3 = false;
        // Thresholds are cumulative, so three stars also means the first two are set.
        if (SurvivingPopPercentageRounded >= Star_Rating_Percent_1)
            star1 = true;
        if (SurvivingPopPercentageRounded >= Star_Rating_Percent_2)
            star2 = true;
        if (SurvivingPopPercentageRounded >= Star_Rating_Percent_3)
            star3 = true;
    }
}
