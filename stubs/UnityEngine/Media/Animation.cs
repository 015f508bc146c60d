// Stand-in for the legacy Animation component, AnimationState and AnimationClip (Unity engine): named states whose time runs at their speed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
    }

    [Serializable]
    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f, time;
        public WrapMode wrapMode;
        public bool enabled;
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name] => Find(name);

        AnimationState Find(string n)
        {
            if (clip != null && !states.Exists(s => s.name == clip.name)) AddClip(clip, clip.name);
            return states.Find(s => s.name == n);
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
        }

        public bool isPlaying => states.Exists(s => s.enabled);
        public bool IsPlaying(string name) => Find(name)?.enabled == true;
        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            AnimationState st = Find(animation);
            if (st == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (var s in states) if (s != st) { s.enabled = false; s.time = 0f; }
            if (!st.enabled && (st.speed >= 0f ? st.time >= st.length : st.time <= 0f)) st.time = st.speed >= 0f ? 0f : st.length;
            st.enabled = true;
            return true;
        }

        public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = Find(name); if (s != null) { s.enabled = false; s.time = 0f; } }

        protected internal override void OnEngineUpdate()
        {
            foreach (var s in states)
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                float len = s.length;
                if (s.speed >= 0f ? s.time < len : s.time > 0f) continue;
                // PingPong here flips the sign of the state's speed so that time runs back, which
                // leaves speed visibly changed. Unity keeps speed as set and maps the time
                // instead.
                if (s.wrapMode == WrapMode.Loop) s.time = len > 0f ? (s.time % len + len) % len : 0f;
                else if (s.wrapMode == WrapMode.PingPong) { s.speed = -s.speed; s.time = Math.Clamp(s.time, 0f, len); }
                else if (s.wrapMode == WrapMode.ClampForever) s.time = Math.Clamp(s.time, 0f, len);
                else { s.enabled = false; s.time = 0f; }
            }
        }
    }
}
