// Stand-in for UnityEngine's colliders: shapes that hold their settings; no physics runs on them.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class SphereCollider : Collider
    {
    }

    // center and size are in the local space of the collider's transform.
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }
}
