// Stand-in for Unity's ParticleSystem and its renderer, as a plain model: playing lasts the duration (or until stopped when looping), emitted particles live their lifetime.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer { }

    /// <summary>
    /// No particles are simulated while playing; only those given by Emit are counted. A system is alive while it plays,
    /// is paused, or has emitted particles left. Time advances with the scaled frame time while its object is active.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private float durationValue = 5f;
        private bool loopValue = true;
        private bool playOnAwakeValue = true;
        private float startLifetimeValue = 5f;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float playTime;
        private readonly List<float> particleAges = new List<float>();

        /// <summary>The settings the game's prefabs carry; read it into a local, set its members, as in Unity.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.durationValue; set => system.durationValue = value; }

            public bool loop { get => system.loopValue; set => system.loopValue = value; }

            public bool playOnAwake { get => system.playOnAwakeValue; set => system.playOnAwakeValue = value; }

            /// <summary>Stand-in: one constant lifetime, in seconds, for emitted particles.</summary>
            public float startLifetime { get => system.startLifetimeValue; set => system.startLifetimeValue = value; }
        }

        public MainModule main => new MainModule(this);

        public bool isPlaying => playing;

        public bool isPaused => paused;

        public int particleCount => particleAges.Count;

        #region Messages

        private void OnEnable()
        {
            if (playOnAwakeValue) PlaySelf();
        }

        private void OnDisable()
        {
            playing = false;
            paused = false;
            playTime = 0f;
            particleAges.Clear();
        }

        private void Update()
        {
            if (paused) return;
            float dt = Time.deltaTime;
            if (playing)
            {
                playTime += dt;
                if (!loopValue && playTime >= durationValue) playing = false;
            }
            for (int i = particleAges.Count - 1; i >= 0; i--)
            {
                particleAges[i] += dt;
                if (particleAges[i] >= startLifetimeValue) particleAges.RemoveAt(i);
            }
        }

        #endregion

        #region Control

        private ParticleSystem[] Systems(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) ps.PlaySelf();
        }

        private void PlaySelf()
        {
            if (!gameObject.activeInHierarchy) return;
            if (paused)
            {
                paused = false;
                playing = true;
                return;
            }
            if (playing) return;
            playing = true;
            playTime = 0f;
        }

        /// <summary>Stops playing; particles already emitted live out their lifetime, as Unity's default stop does.</summary>
        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
                ps.playTime = 0f;
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.playing && ps.particleAges.Count == 0) continue;
                ps.playing = false;
                ps.paused = true;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) ps.particleAges.Clear();
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) particleAges.Add(0f);
        }

        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
                if (ps.playing || ps.paused || ps.particleAges.Count > 0) return true;
            return false;
        }

        #endregion
    }
}
