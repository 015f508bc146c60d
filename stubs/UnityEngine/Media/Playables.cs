// Stand-in for PlayableDirector (Unity Playables): a timeline whose time runs while playing and that stops, holds or loops at its duration.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    public enum DirectorWrapMode { Hold, Loop, None }

    public class PlayableAsset : ScriptableObject
    {
        /// <summary>
        /// A settable field, where Unity's PlayableAsset.duration is a read-only property that the
        /// asset computes.
        /// </summary>
        public double duration = 1.0;
    }

    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.None;
        public bool playOnAwake = true;
        [System.NonSerialized] public double time;
        [field: System.NonSerialized] public PlayState state { get; private set; }

        public double duration => playableAsset != null ? playableAsset.duration : 0.0;

        public void Play() { state = PlayState.Playing; }
        public void Pause() { state = PlayState.Paused; }
        public void Stop() { state = PlayState.Paused; time = 0.0; }

        protected internal override void OnEngineAwake() { if (playOnAwake) Play(); }

        protected internal override void OnEngineUpdate()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            if (time < duration) return;
            if (extrapolationMode == DirectorWrapMode.Loop && duration > 0.0) time %= duration;
            else if (extrapolationMode == DirectorWrapMode.Hold) time = duration;
            else Stop();
        }
    }
}
