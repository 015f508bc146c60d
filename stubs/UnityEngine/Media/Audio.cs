// Stand-in for AudioSource, AudioClip and the AudioMixer types (Unity engine): playback as state timed by Time.time, mixer values and snapshots.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples, channels = 1, frequency = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f, pitch = 1f, spatialBlend;
        public bool loop, mute, playOnAwake = true;
        [NonSerialized] public AudioClip lastOneShot;
        [NonSerialized] public float lastOneShotVolume;
        [NonSerialized] public int oneShotCount;
        [NonSerialized] bool playing;
        [NonSerialized] float start, pausedAt = -1f, oneShotEnd = float.NegativeInfinity;

        float Rate => Math.Abs(pitch);
        float Elapsed => (Time.time - start) * Rate;

        public bool isPlaying => (playing && clip != null && (loop || Elapsed < clip.length)) || Time.time < oneShotEnd;

        public float time
        {
            get => pausedAt >= 0f ? pausedAt : playing && clip != null && clip.length > 0f ? Elapsed % clip.length : 0f;
            set { if (pausedAt >= 0f) pausedAt = value; else start = Time.time - value / Rate; }
        }

        public void Play() { playing = true; pausedAt = -1f; start = Time.time; }
        public void Stop() { playing = false; pausedAt = -1f; oneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (playing) { pausedAt = time; playing = false; } }
        public void UnPause() { if (pausedAt >= 0f) { start = Time.time - pausedAt / Rate; pausedAt = -1f; playing = true; } }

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
        public List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        public AudioMixerSnapshot currentSnapshot;

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => values.Remove(name);
        public AudioMixerSnapshot FindSnapshot(string name) => snapshots.Find(s => s.name == name);
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;
        public float lastTransitionTime;

        public AudioMixerSnapshot() { }
        public AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
            mixer?.snapshots.Add(this);
        }

        public void TransitionTo(float timeToReach)
        {
            lastTransitionTime = timeToReach;
            if (audioMixer != null) audioMixer.currentSnapshot = this;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
