// Stand-in for the Math3d helper: whether a world point lies inside a BoxCollider's oriented box.
using UnityEngine;

public static class Math3d
{
    public static bool PointInOABB(Vector3 point, BoxCollider box)
    {
        // Into the box's own space, where its extents are axis-aligned.
        var local = box.transform.InverseTransformPoint(point) - box.center;
        var half = box.size * 0.5f;
        return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
    }
}
