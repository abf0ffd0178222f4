// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer (Unity particles): keeps its settings and play state, emits nothing visible.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { World = 1 }

    public sealed class ParticleSystem : Component
    {
        MinMaxGradient _startColor = Color.white;
        MinMaxCurve _startLifetime = 5f;
        MinMaxCurve _startSize = 1f;
        ParticleSystemSimulationSpace _simulationSpace;
        [NonSerialized] bool _playing;
        [NonSerialized] int _particleCount;

        public bool isPlaying => _playing;
        /// <summary>Particles emitted since the last Clear (nothing ages here).</summary>
        public int particleCount => _particleCount;
        public MainModule main => new MainModule(this);

        public void Play() => Play(true);
        /// <summary>
        /// Playing emits nothing here, so particleCount only grows through Emit; in Unity, playing
        /// also adds particles over time through the emission module.
        /// </summary>
        public void Play(bool withChildren) => ForEach(withChildren, p => p._playing = true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) =>
            ForEach(withChildren, p => { p._playing = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p._particleCount = 0; });
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) => ForEach(withChildren, p => p._particleCount = 0);
        public void Emit(int count) => _particleCount += count;
        /// <summary>
        /// The emit parameters are ignored and only the count is added, unlike Unity, which uses
        /// them for the emitted particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => _particleCount += count;

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
        }

        /// <summary>A view on the system's main settings; setting through it changes the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }

            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }
            public MinMaxCurve startSize { get => _system._startSize; set => _system._startSize = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _system._simulationSpace; set => _system._simulationSpace = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// The values passed are dropped, unlike Unity, which keeps them so they can be read
            /// back.
            /// </summary>
            public MinMaxCurve(float constant) { }
            public MinMaxCurve(float min, float max) { }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
