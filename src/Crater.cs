using UnityEngine;

public class Crater {
    // A cheap circle collider to test if a person inside a pod has entered the crater
    public float Radius;
    public Vector2 CentrePoint;
    public float MergeTimeCutoff;
    Rect aabb;   // If the pons is not even in the AABB of the circle, we do not bother Doing the expensive Circle testing
            
    public Crater(Vector2 centrePoint, float radius, float mergeTimeCutoff) {
        this.CentrePoint = centrePoint;
        this.Radius = radius;
        this.MergeTimeCutoff = mergeTimeCutoff;
        // The box spans twice the radius on each axis, so radius 3 at (10,4) gives a rect from
        // (7,1) sized 6 by 6.
        aabb = new Rect(centrePoint.x-radius, centrePoint.y-radius, radius*2, radius*2);
    }
            
    /// <summary>
    /// Only the cheap bounding-box test; a point inside the rect corners can still lie outside the
    /// circle.
    /// </summary>
    public bool RectContains(Vector2 point) {
        return aabb.Contains(point);
    }
}
