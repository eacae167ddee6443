using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the scene's sounds by name. Each sound gets its own AudioSource on this object.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public List<Sound> sounds;

    // Names of the notification sounds for the left (Instructor) and right (Manny) speakers
    public const string NotifyLeft = "NotifyLeft";
    public const string NotifyRight = "NotifyRight";

    /// <summary>
    /// Music is only started while this is on.
    /// </summary>
    public bool MusicOn = true;

    private Sound currentMusic;

    void Awake()
    {
        foreach (Sound s in sounds)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.loop = s.loop;
            s.source.volume = s.volume;
            s.source.pitch = s.pitch;
            s.source.priority = s.priority;
            s.source.playOnAwake = false;
            // 2D sound, heard the same wherever the camera is
            s.source.spatialBlend = 0f;
        }
    }

    Sound GetSound(string name)
    {
        Sound sound = sounds.FirstOrDefault(s => s.name == name);
        if (sound == null)
        {
            Debug.LogWarning("Sound not found: " + name);
        }
        return sound;
    }

    public void Play2DAudio(string name)
    {
        Sound sound = GetSound(name);
        if (sound != null)
        {
            sound.source.Play();
        }
    }

    public string GetNotifySoundname(bool leftSide)
    {
        return leftSide ? NotifyLeft : NotifyRight;
    }

    public bool MusicCanPlay()
    {
        return MusicOn;
    }

    /// <summary>
    /// Stops the song playing and starts this one at startPosition seconds into it, after delay
    /// seconds, at the given pitch.
    /// </summary>
    public void PlayMusic(string name, float startPosition, float delay, float pitch)
    {
        if (currentMusic != null)
        {
            currentMusic.source.Stop();
        }
        currentMusic = GetSound(name);
        if (currentMusic != null)
        {
            currentMusic.source.pitch = pitch;
            currentMusic.source.time = startPosition;
            currentMusic.source.PlayDelayed(delay);
        }
    }

    /// <summary>
    /// The names of the songs that can play during a level, in list order.
    /// </summary>
    public List<string> GetInGameSongNames()
    {
        return sounds.Where(s => s.inGameMusic).Select(s => s.name).ToList();
    }
}
