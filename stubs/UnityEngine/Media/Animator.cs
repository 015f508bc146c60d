// Stand-in for Animator, AnimatorStateInfo and StateMachineBehaviour (Unity engine): parameters by name, the state Play set and its time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime, length, speed;
        public bool IsName(string n) => n == name || n == "Base Layer." + name;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        public float stateLength = 1f;
        // Called on every state change (Unity attaches them per state; here they watch all states).
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        [NonSerialized] Dictionary<string, float> values = new Dictionary<string, float>();
        [NonSerialized] string state = "";
        [NonSerialized] float stateTime;

        float Get(string n) => values.TryGetValue(n, out float v) ? v : 0f;
        public float GetFloat(string name) => Get(name);
        public bool GetBool(string name) => Get(name) != 0f;
        public int GetInteger(string name) => (int)Get(name);
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) =>
            values[name] = dampTime <= 0f ? value : value + (Get(name) - value) * MathF.Exp(-deltaTime / dampTime);
        public void SetBool(string name, bool value) => values[name] = value ? 1f : 0f;
        public void SetInteger(string name, int value) => values[name] = value;
        /// <summary>
        /// A trigger here is just a true bool and stays set until changed. Unity resets a trigger
        /// once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);

        /// <summary>
        /// The state switches and the behaviours are called at once, inside Play. Unity applies
        /// Play on its next update, so the old state still shows until then.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            bool keep = float.IsNegativeInfinity(normalizedTime);
            if (keep && stateName == state) return;
            if (state != "") foreach (var b in behaviours.ToArray()) b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
            state = stateName;
            stateTime = keep ? 0f : normalizedTime * stateLength;
            foreach (var b in behaviours.ToArray()) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            name = state, length = stateLength, speed = speed, normalizedTime = stateLength > 0f ? stateTime / stateLength : 0f
        };

        protected internal override void OnEngineUpdate() { stateTime += Time.deltaTime * speed; }
    }
}
