// Stand-in for Unity's ParticleSystem: it plays, stops and counts what it emits; its modules hold their values
// (on the system they belong to, as in Unity) and nothing is simulated or drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        internal class Settings
        {
            public MinMaxGradient startColor = new MinMaxGradient(Color.white), colorOverLifetime = new MinMaxGradient(Color.white);
            public MinMaxCurve startSpeed = 5f, startSize = 1f, startLifetime = 5f, rateOverTime = 10f;
            public float duration = 5f, shapeRadius = 1f, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true, emissionEnabled = true, colorOverLifetimeEnabled;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        internal readonly Settings settings = new Settings();
        bool playing, paused;
        int count;

        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;
        public bool isEmitting => playing && settings.emissionEnabled;
        public int particleCount => count;
        public float time { get; set; }

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(settings);

        public bool enableEmission { get => settings.emissionEnabled; set => settings.emissionEnabled = value; }
        public Color startColor { get => settings.startColor.color; set => settings.startColor = new MinMaxGradient(value); }
        public float startSize { get => settings.startSize.constant; set => settings.startSize = value; }
        public float startSpeed { get => settings.startSpeed.constant; set => settings.startSpeed = value; }
        public float startLifetime { get => settings.startLifetime.constant; set => settings.startLifetime = value; }
        public float duration => settings.duration;
        public bool loop { get => settings.loop; set => settings.loop = value; }
        public float playbackSpeed { get => settings.simulationSpeed; set => settings.simulationSpeed = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => settings.simulationSpace; set => settings.simulationSpace = value; }

        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; paused = false; if (withChildren) ForChildren(p => p.Play(false)); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; paused = false; if (withChildren) ForChildren(p => p.Stop(false)); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) Clear(withChildren); }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { paused = true; if (withChildren) ForChildren(p => p.Pause(false)); }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { count = 0; if (withChildren) ForChildren(p => p.Clear(false)); }
        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren, bool restart) { time = restart ? t : time + t; }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => playing || count > 0;
        public void Emit(int count) => this.count += Math.Max(0, count);
        public void Emit(EmitParams emitParams, int count) => this.count += Math.Max(0, count);

        void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) action(p);
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; color = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; color = gradient.Evaluate(0f); }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
            public Color Evaluate(float time) => gradient != null ? gradient.Evaluate(time) : color;
        }

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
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
            public bool enabled { get => s.colorOverLifetimeEnabled; set => s.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
