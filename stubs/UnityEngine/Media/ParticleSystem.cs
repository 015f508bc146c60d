// Stand-in for ParticleSystem (Unity engine): emitting state; after Stop its particles live on for `lifetime` seconds before isStopped.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        /// <summary>
        /// One lifetime for every particle of the system; Unity takes it per particle from
        /// main.startLifetime.
        /// </summary>
        public float lifetime = 5f;
        [NonSerialized] bool emitting;
        [NonSerialized] float aliveUntil = float.NegativeInfinity;

        public bool isEmitting => emitting;
        public bool isStopped => !emitting && Time.time >= aliveUntil;
        public bool isPlaying => !isStopped;

        void Each(bool withChildren, Action<ParticleSystem> action)
        {
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
            else action(this);
        }

        public void Play(bool withChildren = true) => Each(withChildren, p => p.emitting = true);
        public void Stop(bool withChildren = true) => Each(withChildren, p =>
        {
            if (p.emitting) p.aliveUntil = Time.time + p.lifetime;
            p.emitting = false;
        });
        public void Clear(bool withChildren = true) => Each(withChildren, p => p.aliveUntil = float.NegativeInfinity);

        protected internal override void OnEngineAwake() { if (playOnAwake) Play(false); }
    }
}
