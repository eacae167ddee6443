/*
 * Holds the inputs for laying out a path on a Curvy spline: the spline, the start and target
 * positions, a radius and an amount of position variation. The constructor sets these and gives
 * pathPoints an empty list. The flags start false and StartUpDir starts null.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

public class SplineParameters
{
    public CurvySpline spline;
    public Vector3 startPosition;
    public Vector3 targetPosition;
    public float radius;
    public float varyPosition;
    public bool padStart;
    public bool longWayRound;
    public bool loop;
    public Vector3? StartUpDir;

    public List<Vector3> pathPoints;

    public SplineParameters(CurvySpline pSpline, Vector3 pStartPosition, Vector3 pTargetPosition, float pRadius, float pVaryPosition)
    {
        spline = pSpline;
        startPosition = pStartPosition;
        targetPosition = pTargetPosition;
        radius = pRadius;
        varyPosition = pVaryPosition;
        pathPoints = new List<Vector3>();
    }
}
