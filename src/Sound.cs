using UnityEngine;

/// <summary>
/// Sound class that allows audioclip and other stuff
/// Made for quick use in the inspector
/// </summary>
[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;

    public bool loop;
    public bool inGameMusic;

    [Range(0f, 1f)]
    public float volume = 1f;
    [Range(-3f, 3f)]
    public float pitch = 1f;
    /// <summary>
    /// Follows AudioSource priority, where 0 is the highest and 256 the lowest.
    /// </summary>
    [Range(0, 256)]
    public int priority = 128;

    /// <summary>
    /// Filled in at runtime and not saved with the asset.
    /// </summary>
    [HideInInspector]
    [System.NonSerialized]
    public AudioSource source;
}
