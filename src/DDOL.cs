using UnityEngine;

/// <summary>
/// Sits on the root object of the preload scene and keeps it alive across scene loads.
/// </summary>
public class DDOL : MonoBehaviour
{
    // Build index 0 is the splash scene, 1 the preload scene
    public const int SceneBuildIndex_preload = 1;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
