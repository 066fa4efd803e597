// Stand-in for Unity's ParticleSystem: it plays, stops and counts what it emits; its modules hold their values
// (on the system they belong to, as in Unity) and nothing is simulated or drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystem : Component
    {
        internal class Settings
        {
            public MinMaxGradient startColor = new MinMaxGradient(Color.white), colorOverLifetime = new MinMaxGradient(Color.white);
            public MinMaxCurve startSpeed = 5f, rateOverTime = 10f;
            public float duration = 5f, shapeRadius = 1f;
            public bool emissionEnabled = true;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        internal readonly Settings settings = new Settings();
        bool playing, paused;
        int count;

        public bool isPlaying => playing && !paused;
        public float time { get; set; }

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(settings);

        public bool enableEmission { get => settings.emissionEnabled; set => settings.emissionEnabled = value; }
        public Color startColor { get => settings.startColor.color; set => settings.startColor = new MinMaxGradient(value); }
        public ParticleSystemSimulationSpace simulationSpace { get => settings.simulationSpace; set => settings.simulationSpace = value; }

        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; paused = false; if (withChildren) ForChildren(p => p.Play(false)); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; paused = false; if (withChildren) ForChildren(p => p.Stop(false)); }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { paused = true; if (withChildren) ForChildren(p => p.Pause(false)); }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { count = 0; if (withChildren) ForChildren(p => p.Clear(false)); }
        public void Simulate(float t) => Simulate(t, true, true);
        /// <summary>
        /// Simulate only sets time, or adds to it when restart is false; no particles are made and
        /// withChildren is ignored, whereas Unity runs the simulation on the system and, by
        /// default, its children.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { time = restart ? t : time + t; }
        public bool IsAlive() => IsAlive(true);
        /// <summary>
        /// withChildren is ignored, and emitted particles never die here, so after any Emit this
        /// stays true until Clear; in Unity particles expire over their lifetime and child systems
        /// are counted too.
        /// </summary>
        public bool IsAlive(bool withChildren) => playing || count > 0;
        public void Emit(int count) => this.count += Math.Max(0, count);
        /// <summary>
        /// emitParams is ignored here; Unity applies its position and start color to the emitted
        /// particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => this.count += Math.Max(0, count);

        void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) action(p);
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; colorMin = colorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; color = gradient.Evaluate(0f); }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public float duration { get => s.duration; set => s.duration = value; }
        }

        public struct EmissionModule
        {
            readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rate { get => s.rateOverTime; set => s.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly Settings s;
            internal ShapeModule(Settings s) { this.s = s; }
            public float radius { get => s.shapeRadius; set => s.shapeRadius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly Settings s;
            internal ColorOverLifetimeModule(Settings s) { this.s = s; }
            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }
}
