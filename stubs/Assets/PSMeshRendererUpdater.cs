// Stand-in for the particle effect asset's PSMeshRendererUpdater: holds the mesh object, colour and
// on/off state of the effect; no particles are made, so nothing is left fading out once it is off.
using UnityEngine;

public class PSMeshRendererUpdater : MonoBehaviour
{
    public bool IsActive = true;
    public GameObject MeshObject;
    public Color Color = Color.white;

    public void UpdateMeshEffect(GameObject go)
    {
        MeshObject = go;
    }

    public void UpdateColor(Color color)
    {
        Color = color;
    }

    public bool NeedsUpdate()
    {
        return false;
    }
}
