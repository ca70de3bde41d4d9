// Stand-in for the engine's ParticleSystem (UnityEngine): plays, stops and counts emitted particles;
// nothing is simulated or drawn. A particle lives for its start lifetime.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        readonly List<float> particleDeaths = new List<float>();
        bool playing;
        float playStart;

        public MainModule main => new MainModule(this);

        // Held values of the main module.
        float duration = 5f;
        MinMaxCurve startLifetime = new MinMaxCurve(5f);

        // withChildren: the particle systems below this one play and stop with it.
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.playing = true; ps.playStart = Time.time; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false;
        }

        ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Emit(EmitParams emitParams, int count)
        {
            float life = emitParams.startLifetimeSet ? emitParams.startLifetime : startLifetime.constant;
            for (int i = 0; i < count; i++) particleDeaths.Add(Time.time + life);
        }

        // Alive while playing within its duration or while any emitted particle lives.
        public bool IsAlive()
        {
            particleDeaths.RemoveAll(t => t <= Time.time);
            return (playing && Time.time - playStart < duration + startLifetime.constant) || particleDeaths.Count > 0;
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration => system.duration;
            public MinMaxCurve startLifetime => system.startLifetime;
        }

        public struct MinMaxCurve
        {
            internal MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; }
        }

        public struct EmitParams
        {
            float m_StartLifetime;
            internal bool startLifetimeSet;

            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }

            public float startLifetime
            {
                get => m_StartLifetime;
                set { m_StartLifetime = value; startLifetimeSet = true; }
            }
        }
    }
}
