// Stand-in for the spline library's FluffyUnderware.Curvy.CurvySpline, CurvySplineSegment and
// CurvyClamping: a Catmull-Rom curve through the control points (child GameObjects), with TF
// running 0..1 in proportion to the distance along the curve. Positions are world positions.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum CurvyClamping
    {
        Clamp,
        Loop,
        PingPong
    }

    /// <summary>
    /// A control point of a spline.
    /// </summary>
    public class CurvySplineSegment : MonoBehaviour
    {
    }

    public class CurvySpline : MonoBehaviour
    {
        const int SamplesPerSegment = 16;

        // Built by Build() from the child control points; replaced, never changed in place.
        Vector3[] points = new Vector3[0];
        Vector3[] ups = new Vector3[0];
        Vector3[] samples = new Vector3[0];
        float[] sampleDistances = new float[0];
        CurvySplineSegment[] controlPoints = new CurvySplineSegment[0];
        bool dirty = true;

        public bool IsInitialized { get; private set; }

        void Awake()
        {
            dirty = true;
            IsInitialized = true;
        }

        public float Length
        {
            get
            {
                Build();
                return sampleDistances.Length == 0 ? 0f : sampleDistances[sampleDistances.Length - 1];
            }
        }

        public CurvySplineSegment LastVisibleControlPoint
        {
            get
            {
                Build();
                return controlPoints.Length == 0 ? null : controlPoints[controlPoints.Length - 1];
            }
        }

        /// <summary>
        /// Removes all control points.
        /// </summary>
        public void Clear()
        {
            foreach (var cp in GetControlPoints())
            {
                cp.transform.SetParent(null);
                Destroy(cp.gameObject);
            }
            dirty = true;
        }

        /// <summary>
        /// Adds control points at the end, at the given world positions.
        /// </summary>
        public CurvySplineSegment[] Add(params Vector3[] controlPointPositions)
        {
            var result = new CurvySplineSegment[controlPointPositions.Length];
            int first = GetControlPoints().Count;
            for (int i = 0; i < controlPointPositions.Length; i++)
            {
                var go = new GameObject("CP" + (first + i).ToString("D4"));
                go.transform.SetParent(transform);
                go.transform.position = controlPointPositions[i];
                result[i] = go.AddComponent<CurvySplineSegment>();
            }
            dirty = true;
            return result;
        }

        public void Refresh()
        {
            dirty = true;
            Build();
        }

        public float DistanceToTF(float distance, CurvyClamping clamping)
        {
            float length = Length;
            if (length <= 0f)
                return 0f;
            return ClampTF(distance / length, clamping);
        }

        public Vector3 Interpolate(float tf)
        {
            Build();
            if (points.Length == 0)
                return Vector3.zero;
            int seg;
            float t;
            Locate(tf, out seg, out t);
            return Evaluate(seg, t);
        }

        /// <summary>
        /// Returns the TF of the point of the curve nearest to point, handing that point out.
        /// </summary>
        public float GetNearestPointTF(Vector3 point, out Vector3 nearestPoint)
        {
            Build();
            if (samples.Length < 2)
            {
                nearestPoint = points.Length == 0 ? Vector3.zero : points[0];
                return 0f;
            }
            float bestSqr = float.MaxValue;
            float bestDistance = 0f;
            for (int i = 0; i < samples.Length - 1; i++)
            {
                var a = samples[i];
                var ab = samples[i + 1] - a;
                float abSqr = ab.sqrMagnitude;
                float f = abSqr > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / abSqr) : 0f;
                float sqr = (a + ab * f - point).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    bestDistance = Mathf.Lerp(sampleDistances[i], sampleDistances[i + 1], f);
                }
            }
            float length = Length;
            float tf = length > 0f ? bestDistance / length : 0f;
            nearestPoint = Interpolate(tf);
            return tf;
        }

        internal static float ClampTF(float tf, CurvyClamping clamping)
        {
            switch (clamping)
            {
                case CurvyClamping.Loop: return Mathf.Repeat(tf, 1f);
                case CurvyClamping.PingPong: return 1f - Mathf.Abs(Mathf.Repeat(tf, 2f) - 1f);
                default: return Mathf.Clamp01(tf);
            }
        }

        /// <summary>
        /// Direction of travel at tf (not normalized).
        /// </summary>
        internal Vector3 GetTangent(float tf)
        {
            Build();
            if (points.Length < 2)
                return Vector3.zero;
            int seg;
            float t;
            Locate(tf, out seg, out t);
            Vector3 p0, p1, p2, p3;
            GetSegmentPoints(seg, out p0, out p1, out p2, out p3);
            float t2 = t * t;
            return 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t + 3f * (-p0 + 3f * p1 - 3f * p2 + p3) * t2);
        }

        /// <summary>
        /// Up direction at tf, blended between the control points' own up directions.
        /// </summary>
        internal Vector3 GetUp(float tf)
        {
            Build();
            if (ups.Length == 0)
                return Vector3.up;
            int seg;
            float t;
            Locate(tf, out seg, out t);
            if (ups.Length == 1)
                return ups[0];
            return Vector3.Lerp(ups[seg], ups[seg + 1], t).normalized;
        }

        internal Vector3[] GetSamples()
        {
            Build();
            return samples;
        }

        List<CurvySplineSegment> GetControlPoints()
        {
            var list = new List<CurvySplineSegment>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var cp = transform.GetChild(i).GetComponent<CurvySplineSegment>();
                if (cp != null)
                    list.Add(cp);
            }
            return list;
        }

        void Build()
        {
            if (!dirty)
                return;
            dirty = false;
            controlPoints = GetControlPoints().ToArray();
            int n = controlPoints.Length;
            points = new Vector3[n];
            ups = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                points[i] = controlPoints[i].transform.position;
                ups[i] = controlPoints[i].transform.up;
            }
            if (n < 2)
            {
                samples = points;
                sampleDistances = n == 0 ? new float[0] : new float[1];
                return;
            }
            int count = (n - 1) * SamplesPerSegment + 1;
            var newSamples = new Vector3[count];
            var newDistances = new float[count];
            newSamples[0] = points[0];
            for (int j = 1; j < count; j++)
            {
                int seg = Mathf.Min((j - 1) / SamplesPerSegment, n - 2);
                float t = (float)(j - seg * SamplesPerSegment) / SamplesPerSegment;
                newSamples[j] = Evaluate(seg, t);
                newDistances[j] = newDistances[j - 1] + Vector3.Distance(newSamples[j - 1], newSamples[j]);
            }
            samples = newSamples;
            sampleDistances = newDistances;
        }

        /// <summary>
        /// Finds the segment and its local parameter for tf, so that tf follows the distance.
        /// </summary>
        void Locate(float tf, out int seg, out float t)
        {
            seg = 0;
            t = 0f;
            if (points.Length < 2)
                return;
            float length = sampleDistances[sampleDistances.Length - 1];
            // TF is turned into distance as a plain share of the length, so equal TF steps cover
            // equal distances. In the Curvy library, TF is not linear in distance, so the same TF
            // can give a different point there when control points are unevenly spaced.
            float distance = Mathf.Clamp01(tf) * length;
            int lo = 0;
            int hi = sampleDistances.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (sampleDistances[mid] <= distance)
                    lo = mid;
                else
                    hi = mid;
            }
            float span = sampleDistances[hi] - sampleDistances[lo];
            float f = span > 0f ? (distance - sampleDistances[lo]) / span : 0f;
            float u = (lo + f) / SamplesPerSegment;
            seg = Mathf.Min((int)u, points.Length - 2);
            t = u - seg;
        }

        void GetSegmentPoints(int seg, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            p1 = points[seg];
            p2 = points[seg + 1];
            // The ends are extended by mirroring, so the curve starts and ends at the end points.
            p0 = seg > 0 ? points[seg - 1] : 2f * p1 - p2;
            p3 = seg + 2 < points.Length ? points[seg + 2] : 2f * p2 - p1;
        }

        Vector3 Evaluate(int seg, float t)
        {
            if (points.Length == 1)
                return points[0];
            Vector3 p0, p1, p2, p3;
            GetSegmentPoints(seg, out p0, out p1, out p2, out p3);
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }
    }
}
