// Stand-in for Unity's animation assets: AnimationClip, AnimationEvent and RuntimeAnimatorController, built as plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Calls <see cref="functionName"/> on the animated GameObject when playback passes <see cref="time"/> (seconds).</summary>
    [Serializable]
    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    /// <summary>A named clip: a length in seconds, a loop flag and its events. The stand-in lets a test or the host set every field.</summary>
    public sealed class AnimationClip : Object
    {
        private List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip() { }

        /// <summary>Seconds (settable in the stand-in).</summary>
        public float length { get; set; } = 1f;

        public float frameRate { get; set; } = 60f;

        /// <summary>Whether a state playing this clip loops (settable in the stand-in).</summary>
        public bool isLooping { get; set; }

        /// <summary>A copy of the events, sorted by time, as Unity returns them.</summary>
        public AnimationEvent[] events
        {
            get => m_Events.ToArray();
            set
            {
                m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]);
                SortEvents();
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException(nameof(evt));
            m_Events.Add(evt);
            SortEvents();
        }

        internal List<AnimationEvent> EventList => m_Events;

        private void SortEvents()
        {
            var sorted = new List<AnimationEvent>(m_Events);
            sorted.Sort((a, b) => a.time.CompareTo(b.time));
            m_Events = sorted;
        }

        internal override Object CloneAsset()
        {
            var copy = (AnimationClip)base.CloneAsset();
            copy.m_Events = new List<AnimationEvent>(m_Events);
            return copy;
        }
    }

    /// <summary>
    /// The controller an Animator plays from. Stand-in: its states are its clips, by clip name; <see cref="layers"/> names
    /// its layers; <see cref="defaultState"/> (else the first clip) plays when the Animator starts; <see cref="AddTransition"/>
    /// makes setting a parameter play a state, in place of the transitions of Unity's state machine.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] m_Clips = new AnimationClip[0];
        private string[] m_Layers = { "Base Layer" };
        private List<Transition> m_Transitions = new List<Transition>();

        internal sealed class Transition
        {
            public string parameter;
            public object value;
            public string state;
            public int layer;
        }

        public AnimationClip[] animationClips
        {
            get => (AnimationClip[])m_Clips.Clone();
            set => m_Clips = value != null ? (AnimationClip[])value.Clone() : new AnimationClip[0];
        }

        /// <summary>Stand-in: the names of the layers, base layer first.</summary>
        public string[] layers
        {
            get => (string[])m_Layers.Clone();
            set => m_Layers = value != null && value.Length > 0 ? (string[])value.Clone() : new[] { "Base Layer" };
        }

        /// <summary>Stand-in: the state played when the Animator starts; null means the first clip's.</summary>
        public string defaultState { get; set; }

        /// <summary>
        /// Stand-in: when <paramref name="parameter"/> is set to <paramref name="value"/> (a bool, int or float; ignored for
        /// triggers, which are then consumed), the Animator plays <paramref name="state"/> on <paramref name="layer"/> from its start.
        /// </summary>
        public void AddTransition(string parameter, object value, string state, int layer = 0)
            => m_Transitions.Add(new Transition { parameter = parameter, value = value, state = state, layer = layer });

        internal IList<Transition> Transitions => m_Transitions;

        internal int LayerCount => m_Layers.Length;

        internal string LayerName(int index) => m_Layers[index];

        internal AnimationClip FindClip(string stateName)
        {
            foreach (var clip in m_Clips)
                if (clip != null && clip.name == stateName) return clip;
            return null;
        }

        internal string DefaultStateName
        {
            get
            {
                if (!string.IsNullOrEmpty(defaultState)) return defaultState;
                foreach (var clip in m_Clips)
                    if (clip != null) return clip.name;
                return null;
            }
        }

        internal override Object CloneAsset()
        {
            var copy = (RuntimeAnimatorController)base.CloneAsset();
            copy.m_Transitions = new List<Transition>(m_Transitions);
            return copy;
        }
    }
}
