using UnityEngine;

public class TurnCogs : MonoBehaviour
{
    float RotateSpeedFactor = 60f;

    // Update is called once per frame
    private void Update()
    {
        // Turns 60 degrees per second about local z. Smoothed delta damps uneven-frame jumps.
        transform.Rotate(Vector3.forward, (((float)RotateSpeedFactor)) * Time.smoothDeltaTime);
    }
}
