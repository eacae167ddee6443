// Stand-in for the spline library's FluffyUnderware.Curvy.Components.CurvyLineRenderer: while
// enabled, feeds the LineRenderer on its GameObject the sampled points of the spline there.
using UnityEngine;

namespace FluffyUnderware.Curvy.Components
{
    public class CurvyLineRenderer : MonoBehaviour
    {
        LineRenderer lineRenderer;
        CurvySpline spline;
        Vector3[] shownPoints;

        void Awake()
        {
            lineRenderer = GetComponent<LineRenderer>();
            spline = GetComponent<CurvySpline>();
        }

        void Update()
        {
            if (lineRenderer == null || spline == null)
                return;
            var points = spline.GetSamples();
            if (points == shownPoints)
                return;
            shownPoints = points;
            lineRenderer.positionCount = points.Length;
            for (int i = 0; i < points.Length; i++)
                lineRenderer.SetPosition(i, points[i]);
        }
    }
}
