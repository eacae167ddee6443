using UnityEngine;

/// <summary>
/// This is attached to the Tracking Target, and runs the logic to determine when to
/// spawn tiles, and what tiles to create.
/// </summary>
public class SimulationEntity : MonoBehaviour
{
    public Transform trackingTarget; //We need reference to the tracking target so we can get its position.
    public FastNoiseUnity fastNoiseUnity; //We need reference to our terrain noise.
    private SurfaceTileManager tileManager;

    private void Awake()
    {
        // Instantiate
        tileManager = new SurfaceTileManager(200f, 100, fastNoiseUnity.fastNoise);
    }

    // Start is called before the first frame update
    private void Start()
    {
        if (trackingTarget == null)
            Debug.Log("Warning: Tracking target has not been set!");
    }

    /// <summary>
    /// Checks for tiles at every physics step, following the target's current position.
    /// </summary>
    void FixedUpdate()
    {
        // Do this if we have a tracking target
        if (trackingTarget != null)
            tileManager.CheckTilesAroundPosition(trackingTarget.position);
    }
}
