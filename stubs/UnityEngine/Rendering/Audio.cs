// Stand-in for UnityEngine.AudioSource/AudioClip and UnityEngine.Audio.AudioMixerGroup: settings held, playback position tracked in unscaled time, no sound.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = (float)lengthSamples / frequency
            };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1;
        public float maxDistance { get; set; } = 500;
        public float dopplerLevel { get; set; } = 1;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        [NonSerialized] private bool playing;
        [NonSerialized] private float startPosition;
        [NonSerialized] private float startedAt;

        /// <summary>
        /// Pitch is ignored, so the position moves one second per unscaled second, where Unity
        /// plays faster or slower with pitch.
        /// </summary>
        private float Elapsed => startPosition + Time.unscaledTime - startedAt;

        public bool isPlaying => playing && clip != null && (loop || Elapsed < clip.length);

        public float time
        {
            get
            {
                if (!isPlaying)
                {
                    return playing ? 0 : startPosition;
                }

                return loop && clip.length > 0 ? Elapsed % clip.length : Elapsed;
            }
            set
            {
                playing = isPlaying;
                startPosition = value;
                startedAt = Time.unscaledTime;
            }
        }

        public void Play()
        {
            startPosition = time;
            startedAt = Time.unscaledTime;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            startPosition = 0;
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
