// Stand-in for AudioSource, AudioClip and the AudioMixer types (Unity engine): playback as state timed by Time.time, mixer values and snapshots.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples, frequency = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The channels and stream arguments are dropped in this stub. Unity keeps channels on the
        /// clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        [NonSerialized] public AudioClip lastOneShot;
        [NonSerialized] public float lastOneShotVolume;
        [NonSerialized] public int oneShotCount;
        [NonSerialized] bool playing;
        [NonSerialized] float start, oneShotEnd = float.NegativeInfinity;

        float Rate => Math.Abs(pitch);
        float Elapsed => (Time.time - start) * Rate;

        public bool isPlaying => (playing && clip != null && (loop || Elapsed < clip.length)) || Time.time < oneShotEnd;

        public void Play() { playing = true; start = Time.time; }
        public void Stop() { playing = false; oneShotEnd = float.NegativeInfinity; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastOneShot = clip;
            lastOneShotVolume = volumeScale;
            oneShotCount++;
            if (clip != null) oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length / Rate);
        }

        protected internal override void OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
        protected internal override void OnEngineDisable() { Stop(); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixerSnapshot currentSnapshot;

        /// <summary>
        /// This stub accepts any name and always returns true. Unity returns false for a parameter
        /// the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;

        public AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        /// <summary>
        /// The snapshot becomes current instantly and timeToReach is ignored. Unity blends towards
        /// it over that many seconds.
        /// </summary>
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null) audioMixer.currentSnapshot = this;
        }
    }
}
