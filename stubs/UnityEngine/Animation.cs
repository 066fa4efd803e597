// Stand-in for Unity's animation: an Animator holds its parameters and the state last played, whose normalized
// time runs on through the frame loop (each state one second long); nothing is animated. AnimationCurve evaluates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float time;
        public int shortNameHash => hash;
        public float normalizedTime => time;
        public float length => 1f;
        public bool IsName(string name) => Animator.StringToHash(name) == hash || Animator.StringToHash("Base Layer." + name) == hash;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly Dictionary<int, string> parameterNames = new Dictionary<int, string>();
        readonly Dictionary<int, (int hash, float time)> layers = new Dictionary<int, (int, float)>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public int layerCount => Math.Max(1, layers.Keys.DefaultIfEmpty(0).Max() + 1);
        public int parameterCount => parameterNames.Count;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// SetTrigger stores a bool here, so triggers are reported as Bool; Unity reports Trigger.
        /// </summary>
        public AnimatorControllerParameter[] GetParameters() => parameterNames.Select(kv => new AnimatorControllerParameter
        {
            name = kv.Value,
            type = values[kv.Key] is float ? AnimatorControllerParameterType.Float : values[kv.Key] is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Bool
        }).ToArray();
        public AnimatorControllerParameter GetParameter(int index) => GetParameters()[index];

        /// <summary>
        /// Any name becomes a parameter here; Unity warns and ignores a name the controller does
        /// not define.
        /// </summary>
        void Set(string name, object value) { int h = StringToHash(name); parameterNames[h] = name; values[h] = value; }
        T Get<T>(int hash) => values.TryGetValue(hash, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => Set(name, value);
        public void SetBool(int id, bool value) => values[id] = value;
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(name, value);
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetInteger(string name, int value) => Set(name, value);
        public void SetInteger(int id, int value) => values[id] = value;
        public void SetTrigger(string name) => Set(name, true);
        public void SetTrigger(int id) => values[id] = true;
        public void ResetTrigger(string name) => Set(name, false);

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime) =>
            layers[Math.Max(0, layer)] = (stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);

        /// <summary>
        /// True for any state once a controller is set; Unity checks that the state exists.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => runtimeAnimatorController != null;
        /// <summary>
        /// Always false here; Unity reports transitions in progress.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public void Update(float deltaTime) => Advance(deltaTime);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layers.TryGetValue(layerIndex, out var s) ? new AnimatorStateInfo { hash = s.hash, time = s.time } : default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            layers.ContainsKey(layerIndex) ? new[] { new AnimatorClipInfo { clip = new AnimationClip(), weight = 1f } } : new AnimatorClipInfo[0];

        /// <summary>
        /// Always null here; Unity returns the matching behaviour on the current state.
        /// </summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;

        // one frame: the states played run on in normalized time
        internal void Advance(float dt)
        {
            foreach (var layer in layers.Keys.ToList())
            {
                var s = layers[layer];
                layers[layer] = (s.hash, s.time + dt * speed);
            }
        }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        public System.Collections.IEnumerator GetEnumerator() { yield break; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve() { keys = new Keyframe[0]; }

        // cubic Hermite between the keys around time; clamped outside them
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * m1;
        }
    }
}
