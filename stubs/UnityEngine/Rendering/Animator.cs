// Stand-in for UnityEngine.Animator (Mecanim): parameters by name or hash, and per layer the state the host or Play/CrossFade put it in.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private Dictionary<int, float> parameters = new Dictionary<int, float>();
        private Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1;

        static Animator()
        {
            EngineLoop.FrameUpdated += () =>
            {
                foreach (Animator animator in EngineLoop.Live<Animator>().Where(a => a.enabled).ToList())
                {
                    foreach (int layer in animator.layers.Keys.ToList())
                    {
                        AnimatorStateInfo info = animator.layers[layer];
                        info.normalizedTime += Time.deltaTime * animator.speed;
                        animator.layers[layer] = info;
                    }
                }
            };
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }

                return hash;
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        /// <summary>
        /// A trigger stays set until ResetTrigger, because no transitions run here to consume it as
        /// they do in Unity.
        /// </summary>
        public void SetTrigger(int id) => parameters[id] = 1;

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void ResetTrigger(int id) => parameters[id] = 0;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => parameters[id] = value ? 1 : 0;

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => GetFloat(id) != 0;

        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;

        public void SetFloat(int id, float value) => parameters[id] = value;

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public float GetFloat(int id) => parameters.TryGetValue(id, out float value) ? value : 0;

        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;

        public void SetInteger(int id, int value) => parameters[id] = value;

        public int GetInteger(string name) => (int)GetFloat(StringToHash(name));

        public void Play(string stateName, int layer = -1, float normalizedTime = 0) => SetState(layer, stateName, normalizedTime);

        /// <summary>
        /// The state switches at once and the transition duration is ignored, where Unity blends
        /// into the new state over that time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => SetState(layer, stateName);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layers.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : default;

        public void SetState(int layer, string stateName) => SetState(layer, stateName, 0);

        private void SetState(int layer, string stateName, float normalizedTime)
        {
            // A negative layer means layer 0 here, while Unity plays the first state with that
            // name found in any layer.
            layer = layer < 0 ? 0 : layer;
            layers[layer] = new AnimatorStateInfo
            {
                shortNameHash = StringToHash(stateName),
                fullPathHash = StringToHash((layer == 0 ? "Base Layer" : "Layer " + layer) + "." + stateName),
                normalizedTime = float.IsInfinity(normalizedTime) ? 0 : normalizedTime
            };
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }

        public int fullPathHash { get; internal set; }

        public float normalizedTime { get; internal set; }

        /// <summary>
        /// Fixed at 1 second here rather than the clip's length, so normalizedTime grows by
        /// deltaTime times speed.
        /// </summary>
        public float length => 1;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }

    public sealed class AnimationEvent
    {
    }
}

namespace UnityEngine.Animations
{
    public enum Axis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
