using UnityEngine;

/// <summary>
/// A scenery asteroid of a cluster; its scale is taken as its radius.
/// </summary>
public class Asteroid
{
    public GameObject PrefabClone;
    public float Radius;

    public Asteroid(GameObject prefabClone, float radius)
    {
        PrefabClone = prefabClone;
        Radius = radius;
    }
}
