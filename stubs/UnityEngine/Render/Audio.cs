// Stand-in for UnityEngine's AudioClip and AudioSource: no sound is made; a source keeps its
// settings and counts as playing from Play until Stop, or until a clip that does not loop has run
// its length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip()
        {
        }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        float startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        // The playback position in seconds of the clip.
        public float time
        {
            get
            {
                if (!playing)
                {
                    return startTime;
                }
                float position = startTime + Mathf.Max(0f, Time.time - startedAt) * pitch;
                return loop && clip != null && clip.length > 0f ? position % clip.length : position;
            }
            set
            {
                startTime = value;
                startedAt = Time.time;
            }
        }

        public bool isPlaying
        {
            get
            {
                return playing && (loop || clip == null || time < clip.length);
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        // Starts from the position set in time, after delay seconds.
        public void PlayDelayed(float delay)
        {
            playing = true;
            startedAt = Time.time + delay;
        }

        public void Stop()
        {
            playing = false;
            startTime = 0f;
        }
    }
}
