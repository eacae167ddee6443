using UnityEngine;

public class LookAtSunCam : MonoBehaviour
{
    public Camera SunCamera;

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // SunCamera must be assigned in the inspector; the lookup runs every frame with no null
        // check.
        this.transform.LookAt(SunCamera.transform.position);
    }
}
