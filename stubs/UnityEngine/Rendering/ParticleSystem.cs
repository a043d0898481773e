// Stand-in for UnityEngine.ParticleSystem: play/stop/pause state and particle lifetimes on the system's own clock, modules writing through to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private MinMaxCurve startSpeed = 5;
        /// <summary>
        /// Defaults to 1 second here, while a new Unity particle system starts with a lifetime of
        /// 5.
        /// </summary>
        private MinMaxCurve startLifetime = 1;
        private float duration = 5;
        private bool looping = true;
        private bool playOnAwake = true;
        private float rateOverTimeMultiplier = 10;

        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float clock;
        [NonSerialized] private float playStart;
        [NonSerialized] private float lastBirth = float.NegativeInfinity;
        [NonSerialized] private List<(Vector3 position, float death)> emitted = new List<(Vector3, float)>();

        static ParticleSystem()
        {
            EngineLoop.FrameUpdated += () =>
            {
                foreach (ParticleSystem system in EngineLoop.Live<ParticleSystem>().Where(s => !s.paused).ToList())
                {
                    system.clock += Time.deltaTime;
                    if (system.isEmitting)
                    {
                        system.lastBirth = system.clock;
                    }
                }
            };
        }

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => !paused && IsAlive(false) && playing;

        private bool HasParticles => clock < lastBirth + startLifetime.constantMax;

        public bool isEmitting => playing && !paused && (looping || clock - playStart < duration);

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                if (!s.playing || !s.paused && !s.isEmitting)
                {
                    s.playing = true;
                    s.playStart = s.clock;
                }

                s.paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                if (s.isEmitting)
                {
                    s.lastBirth = s.clock;
                }

                s.playing = false;
                s.paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.paused = true;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.lastBirth = float.NegativeInfinity;
                s.emitted.Clear();
            }
        }

        public bool IsAlive(bool withChildren = true) =>
            Systems(withChildren).Any(s => s.gameObject.activeInHierarchy && (s.isEmitting || s.HasParticles));

        public void Emit(int count) => Emit(new EmitParams(), count);

        public void Emit(EmitParams emitParams, int count)
        {
            if (count > 0)
            {
                lastBirth = clock;
            }

            // Every particle lives exactly constantMax seconds, while Unity picks each lifetime
            // between constantMin and constantMax when they differ.
            float death = clock + startLifetime.constantMax;
            for (int i = 0; i < count; i++)
            {
                // Without EmitParams a particle sits at the default zero position here, while
                // Unity places it by the shape module.
                emitted.Add((emitParams.position, death));
            }
        }

        // Only particles made by Emit are kept one by one; continuous emission just keeps the system alive.
        public int particleCount => GetParticles(new Particle[emitted.Count]);

        public int GetParticles(Particle[] particles)
        {
            emitted.RemoveAll(p => p.death <= clock);
            int count = Math.Min(particles.Length, emitted.Count);
            for (int i = 0; i < count; i++)
            {
                // Positions stay where the particles were emitted, and startSpeed moves nothing,
                // while Unity's particles travel with their velocity.
                particles[i] = new Particle { position = emitted[i].position, remainingLifetime = emitted[i].death - clock };
            }

            return count;
        }

        private void Awake()
        {
            // A system paused before it woke (e.g. by a parent's script) stays paused.
            if (playOnAwake && !paused)
            {
                Play(false);
            }
        }

        public struct MinMaxCurve
        {
            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set => constantMin = constantMax = value;
            }

            public MinMaxCurve(float constant)
            {
                constantMin = constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startSpeed
            {
                get => system.startSpeed;
                set => system.startSpeed = value;
            }

            public MinMaxCurve startLifetime
            {
                get => system.startLifetime;
                set => system.startLifetime = value;
            }

            public float duration
            {
                get => system.duration;
                set => system.duration = value;
            }

            public bool loop
            {
                get => system.looping;
                set => system.looping = value;
            }

            public bool playOnAwake
            {
                get => system.playOnAwake;
                set => system.playOnAwake = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float rateOverTimeMultiplier
            {
                get => system.rateOverTimeMultiplier;
                set => system.rateOverTimeMultiplier = value;
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }
    }
}
