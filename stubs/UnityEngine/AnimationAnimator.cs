// Stand-in for Unity's Animator: plays its controller's clips by state name, advances them with time, sends their events, keeps its parameters.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal string m_LayerName;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal bool m_Loop;

        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        /// <summary>
        /// Fixed at 1 in this stub, whatever the Animator's speed; in Unity it reports the state's
        /// playback speed.
        /// </summary>
        public float speed => 1f;
        public bool loop => m_Loop;
        public int shortNameHash => m_Name == null ? 0 : Animator.StringToHash(m_Name);
        public int fullPathHash => m_Name == null ? 0 : Animator.StringToHash(m_LayerName + "." + m_Name);

        /// <summary>The state's name, alone or after its layer's ("Base Layer.Idle").</summary>
        public bool IsName(string name) => m_Name != null && (name == m_Name || name == m_LayerName + "." + m_Name);
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip => m_Clip;
        public float weight => m_Weight;
    }

    /// <summary>
    /// Each layer plays one state: the controller's clip of that name. Playback advances in the frame's animation pass by
    /// the scaled delta time × <see cref="speed"/>; a looping clip wraps, any other holds its end while its normalized
    /// time keeps growing past 1, as Unity's does. When playback passes an event's time the event's function is sent to
    /// the MonoBehaviours of the Animator's GameObject. A state with no clip (or an Animator with no controller) lasts 1 s,
    /// does not loop and has no events. The Animator starts its controller's default state when enabled and forgets its
    /// state and parameters when disabled, as Unity does by default.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private RuntimeAnimatorController m_Controller;
        private float m_Speed = 1f;
        private AnimatorCullingMode m_CullingMode;
        [NonSerialized] private List<LayerState> layers = new List<LayerState>();
        [NonSerialized] private Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] private int playVersion;

        private sealed class LayerState
        {
            public string name;
            public AnimationClip clip;
            public float time;
            public float length;
            public bool loop;
            public bool fresh;
        }

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
#pragma warning restore CA2255
        {
            Engine.AnimationHooks.Add(AdvanceAll);
        }

        private static void AdvanceAll()
        {
            foreach (var c in Engine.LiveComponents())
                if (c is Animator animator && animator.isActiveAndEnabled) animator.Advance(Time.deltaTime * animator.m_Speed);
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                layers.Clear();
                playVersion++;
                if (isActiveAndEnabled) PlayDefault();
            }
        }

        public float speed { get => m_Speed; set => m_Speed = value; }

        /// <summary>
        /// Only stored in this stub, which animates every enabled Animator each frame; Unity skips
        /// or reduces work for offscreen renderers under CullUpdateTransforms and CullCompletely.
        /// </summary>
        public AnimatorCullingMode cullingMode { get => m_CullingMode; set => m_CullingMode = value; }

        public int layerCount => m_Controller != null ? m_Controller.LayerCount : 0;

        public string GetLayerName(int layerIndex) => m_Controller != null && layerIndex >= 0 && layerIndex < layerCount ? m_Controller.LayerName(layerIndex) : null;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        #region Playing

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);

        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        /// <summary>
        /// Plays the state on the layer (-1: the base layer) from <paramref name="normalizedTime"/>; left out, a state
        /// already playing goes on and another starts from its beginning.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (stateName == null) return;
            if (layer < 0) layer = 0;
            while (layers.Count <= layer) layers.Add(null);
            var current = layers[layer];
            if (float.IsNegativeInfinity(normalizedTime) && current != null && current.name == stateName) return;
            float start = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;

            string shortName = stateName;
            AnimationClip clip = m_Controller?.FindClip(stateName);
            int dot = stateName.LastIndexOf('.');
            if (clip == null && dot >= 0)
            {
                shortName = stateName.Substring(dot + 1);
                clip = m_Controller?.FindClip(shortName);
            }
            if (clip != null) shortName = clip.name;
            float length = clip != null ? clip.length : 1f;
            layers[layer] = new LayerState
            {
                name = shortName,
                clip = clip,
                length = length,
                loop = clip != null && clip.isLooping,
                time = start * length,
                fresh = true,
            };
            playVersion++;
        }

        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);

        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (m_Controller != null)
            {
                int layerIndex = Math.Max(0, layer);
                string layerName = layerIndex < layerCount ? GetLayerName(layerIndex) : "Base Layer";
                foreach (var clip in m_Controller.animationClips)
                {
                    if (clip == null) continue;
                    if (StringToHash(clip.name) == stateNameHash || StringToHash(layerName + "." + clip.name) == stateNameHash)
                    {
                        Play(clip.name, layer, normalizedTime);
                        return;
                    }
                }
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        private void PlayDefault()
        {
            string state = m_Controller?.DefaultStateName;
            if (state != null) Play(state, 0, 0f);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = layerIndex >= 0 && layerIndex < layers.Count ? layers[layerIndex] : null;
            if (s == null) return new AnimatorStateInfo();
            string layerName = GetLayerName(layerIndex) ?? (layerIndex == 0 ? "Base Layer" : "");
            return new AnimatorStateInfo
            {
                m_Name = s.name,
                m_LayerName = layerName,
                m_Length = s.length,
                m_Loop = s.loop,
                m_NormalizedTime = s.length > 0f ? s.time / s.length : 1f,
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var s = layerIndex >= 0 && layerIndex < layers.Count ? layers[layerIndex] : null;
            if (s == null || s.clip == null) return new AnimatorClipInfo[0];
            // The weight is always 1 because this stub never blends; in Unity the clips of a
            // transition or blend tree share the weight.
            return new[] { new AnimatorClipInfo { m_Clip = s.clip, m_Weight = 1f } };
        }

        /// <summary>Advances playback by <paramref name="deltaTime"/> × speed now, sending the events passed.</summary>
        public void Update(float deltaTime) => Advance(deltaTime * m_Speed);

        #endregion

        #region Parameters

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            ApplyTransitions(name, true, true);
        }

        public void ResetTrigger(string name) { parameters[name] = false; }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            ApplyTransitions(name, value, false);
        }

        /// <summary>
        /// Unity accepts only parameters defined in the controller and warns about unknown names.
        /// This stub creates any parameter on set and returns false or 0 for unknown ones without
        /// warning.
        /// </summary>
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void SetFloat(string name, float value)
        {
            parameters[name] = value;
            ApplyTransitions(name, value, false);
        }

        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
            ApplyTransitions(name, value, false);
        }

        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;

        /// <summary>The controller's stand-in transitions on this parameter: a trigger restarts its state and is consumed.</summary>
        private void ApplyTransitions(string name, object value, bool trigger)
        {
            // In this stub transitions switch at once inside the setter, with no blend or exit
            // time; Unity evaluates them in its animation update and can blend over the
            // transition's duration.
            if (m_Controller == null) return;
            foreach (var t in m_Controller.Transitions)
            {
                if (t.parameter != name) continue;
                if (trigger)
                {
                    parameters[name] = false;
                    Play(t.state, t.layer, 0f);
                    return;
                }
                if (Equals(t.value, value))
                {
                    Play(t.state, t.layer);
                    return;
                }
            }
        }

        #endregion

        #region Messages and playback

        private void OnEnable()
        {
            bool playing = false;
            foreach (var s in layers) playing |= s != null;
            if (!playing) PlayDefault();
        }

        private void OnDisable()
        {
            layers.Clear();
            parameters.Clear();
            playVersion++;
        }

        private void Advance(float dt)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                var s = layers[i];
                if (s == null || dt <= 0f) continue;
                float from = s.time, to = from + dt;
                bool fresh = s.fresh;
                s.time = to;
                s.fresh = false;
                if (s.clip == null || s.clip.EventList.Count == 0) continue;
                if (!SendEventsBetween(s, from, to, fresh) && !isActiveAndEnabled) return;
            }
        }

        /// <summary>Sends the events of the state's clip whose times fall in (from, to] ([from, to] for a fresh start), wrapping looping clips. False if the Animator stopped or replayed meanwhile.</summary>
        private bool SendEventsBetween(LayerState s, float from, float to, bool fresh)
        {
            int version = playVersion;
            float len = s.clip.length;
            if (!s.loop || len <= 0f)
                return SendEvents(s, from, to, fresh, version);
            float cycleStart = Mathf.Floor(from / len) * len;
            bool first = true;
            for (int cycles = 0; cycles < 1000 && (first || cycleStart < to); cycles++)
            {
                float localFrom = first ? from - cycleStart : 0f;
                float localTo = Mathf.Min(to - cycleStart, len);
                if (!SendEvents(s, localFrom, localTo, (first && fresh) || localFrom <= 0f, version)) return false;
                cycleStart += len;
                first = false;
            }
            return true;
        }

        private bool SendEvents(LayerState s, float from, float to, bool inclusiveStart, int version)
        {
            foreach (var evt in s.clip.EventList.ToArray())
            {
                bool passed = (inclusiveStart ? evt.time >= from : evt.time > from) && evt.time <= to;
                if (!passed) continue;
                SendEvent(evt, s.clip);
                if (version != playVersion || !isActiveAndEnabled) return false;
            }
            return true;
        }

        /// <summary>As Unity: to every MonoBehaviour with a method of that name, with the parameter its type asks for.</summary>
        private void SendEvent(AnimationEvent evt, AnimationClip clip)
        {
            bool received = false;
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
            {
                if (mb.isDestroyed) continue;
                MethodInfo method = Engine.FindMessage(mb.GetType(), evt.functionName, 1);
                if (method == null) continue;
                var ps = method.GetParameters();
                if (ps.Length == 0)
                {
                    received |= Engine.SendMessage(mb, evt.functionName, null, false);
                    continue;
                }
                Type type = ps[0].ParameterType;
                object arg;
                if (type == typeof(string)) arg = evt.stringParameter;
                else if (type == typeof(float)) arg = evt.floatParameter;
                else if (type == typeof(int)) arg = evt.intParameter;
                else if (type == typeof(AnimationEvent)) arg = evt;
                else if (typeof(Object).IsAssignableFrom(type)) arg = type.IsInstanceOfType(evt.objectReferenceParameter) ? evt.objectReferenceParameter : null;
                else continue;
                received |= Engine.SendMessage(mb, evt.functionName, arg, true);
            }
            if (!received)
                Debug.LogError("AnimationEvent '" + evt.functionName + "' on animation '" + clip.name + "' has no receiver! Are you missing a component?");
        }

        #endregion
    }
}
