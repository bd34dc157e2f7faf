// Stand-in for the Unity engine (see README.md): the particle system, its modules and its
// renderer. Nothing is drawn, but particles are really emitted (by rate, bursts and Emit), move
// with their velocity and gravity each frame, and die when their lifetime runs out, so
// particleCount, isPlaying and GetParticles answer as on the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemRenderSpace { View = 0, World = 1, Local = 2, Facing = 3, Velocity = 4 }
    public enum ParticleSystemSortMode { None = 0, Distance = 1, OldestInFront = 2, YoungestInFront = 3, Depth = 4 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemCullingMode { Automatic = 0, PauseAndCatchup = 1, Pause = 2, AlwaysSimulate = 3 }
    public enum ParticleSystemTrailMode { PerParticle = 0, Ribbon = 1 }
    public enum ParticleSystemTrailTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
    public enum ParticleSystemNoiseQuality { Low = 0, Medium = 1, High = 2 }
    public enum ParticleSystemAnimationMode { Grid = 0, Sprites = 1 }
    public enum ParticleSystemAnimationType { WholeSheet = 0, SingleRow = 1 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // ---------------------------------------------------------------- value helpers

        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_Multiplier, m_Min, m_Max;
            private AnimationCurve m_CurveMin, m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_Multiplier = 1f; m_Min = constant; m_Max = constant;
                m_CurveMin = null; m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_Multiplier = 1f; m_Min = min; m_Max = max;
                m_CurveMin = null; m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_Multiplier = multiplier; m_Min = 0f; m_Max = 0f;
                m_CurveMin = null; m_CurveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves;
                m_Multiplier = multiplier; m_Min = 0f; m_Max = 0f;
                m_CurveMin = min; m_CurveMax = max;
            }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_Max; set => m_Max = value; }
            public float constantMin { get => m_Min; set => m_Min = value; }
            public float constantMax { get => m_Max; set => m_Max = value; }
            public float curveMultiplier { get => m_Multiplier; set => m_Multiplier = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
            public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
            public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }

            public float Evaluate(float time) => Evaluate(time, 1f);

            /// <summary>The value at normalised time (0..1); lerpFactor picks between the two limits.</summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_Max;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_Min, m_Max, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_Multiplier;
                    default:
                        float a = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
                        float b = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return Mathf.Lerp(a, b, lerpFactor) * m_Multiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin, m_ColorMax;
            private Gradient m_GradientMin, m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = color; m_ColorMax = color;
                m_GradientMin = null; m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min; m_ColorMax = max;
                m_GradientMin = null; m_GradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_ColorMin = Color.black; m_ColorMax = Color.black;
                m_GradientMin = null; m_GradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients;
                m_ColorMin = Color.black; m_ColorMax = Color.black;
                m_GradientMin = min; m_GradientMax = max;
            }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }
            public Gradient gradientMin { get => m_GradientMin; set => m_GradientMin = value; }
            public Gradient gradientMax { get => m_GradientMax; set => m_GradientMax = value; }

            public Color Evaluate(float time) => Evaluate(time, 1f);

            /// <summary>The colour at normalised time (0..1); lerpFactor picks between the two limits
            /// (and, for RandomColor, the point on the gradient).</summary>
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient: return m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.white;
                    case ParticleSystemGradientMode.RandomColor: return m_GradientMax != null ? m_GradientMax.Evaluate(lerpFactor) : Color.white;
                    default:
                        Color a = m_GradientMin != null ? m_GradientMin.Evaluate(time) : Color.white;
                        Color b = m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.white;
                        return Color.Lerp(a, b, lerpFactor);
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
            public short minCount { get => (short)count.constantMin; set => count = new MinMaxCurve(value, maxCount); }
            public short maxCount { get => (short)count.constantMax; set => count = new MinMaxCurve(minCount, value); }

            public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, short minCount, short maxCount) : this(time, new MinMaxCurve(minCount, maxCount)) { }
            public Burst(float time, float count) : this(time, new MinMaxCurve(count)) { }

            public Burst(float time, MinMaxCurve count)
            {
                this.time = time;
                this.count = count;
                cycleCount = 1;
                repeatInterval = 0.01f;
                probability = 1f;
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            /// <summary>
            /// Only the stored velocity is returned here, unlike Unity, which adds the animated
            /// velocity from modules such as velocity over lifetime.
            /// </summary>
            public Vector3 totalVelocity => velocity;
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            /// <summary>
            /// Only x is kept here, and all three axes read back as startSize, unlike Unity, which
            /// stores a separate size per axis.
            /// </summary>
            public Vector3 startSize3D { get => new Vector3(startSize, startSize, startSize); set => startSize = value.x; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            /// <summary>
            /// Only z is kept here, and x and y read back as zero, unlike Unity, which stores all
            /// three angles.
            /// </summary>
            public Vector3 rotation3D { get => new Vector3(0f, 0f, rotation); set => rotation = value.z; }
            public float angularVelocity { get; set; }
            public uint randomSeed { get; set; }
            internal float m_Random;

            private float Age01 => startLifetime > 0f ? Mathf.Clamp01(1f - remainingLifetime / startLifetime) : 1f;

            public Color32 GetCurrentColor(ParticleSystem system)
            {
                Color c = startColor;
                // Only color over lifetime is applied here, unlike Unity, which also applies color
                // by speed.
                if (system != null && system.m_ColorOverLifetime.enabled) c *= system.m_ColorOverLifetime.color.Evaluate(Age01, m_Random);
                return c;
            }

            public float GetCurrentSize(ParticleSystem system)
            {
                float s = startSize;
                // Only size over lifetime's single curve is applied here, unlike Unity, which also
                // applies size by speed and separate axes.
                if (system != null && system.m_SizeOverLifetime.enabled) s *= system.m_SizeOverLifetime.size.Evaluate(Age01, m_Random);
                return s;
            }
        }

        public struct EmitParams
        {
            internal bool m_Position, m_Velocity, m_Size, m_Lifetime, m_Color, m_Rotation, m_AngularVelocity;
            internal Vector3 m_PositionValue, m_VelocityValue;
            internal float m_SizeValue, m_LifetimeValue, m_RotationValue, m_AngularVelocityValue;
            internal Color32 m_ColorValue;

            public Vector3 position { get => m_PositionValue; set { m_PositionValue = value; m_Position = true; } }
            public Vector3 velocity { get => m_VelocityValue; set { m_VelocityValue = value; m_Velocity = true; } }
            public float startSize { get => m_SizeValue; set { m_SizeValue = value; m_Size = true; } }
            public float startLifetime { get => m_LifetimeValue; set { m_LifetimeValue = value; m_Lifetime = true; } }
            public Color32 startColor { get => m_ColorValue; set { m_ColorValue = value; m_Color = true; } }
            public float rotation { get => m_RotationValue; set { m_RotationValue = value; m_Rotation = true; } }
            public float angularVelocity { get => m_AngularVelocityValue; set { m_AngularVelocityValue = value; m_AngularVelocity = true; } }
            public bool applyShapeToPosition { get; set; }
            public uint randomSeed { get; set; }

            public void ResetPosition() => m_Position = false;
            public void ResetVelocity() => m_Velocity = false;
            public void ResetStartSize() => m_Size = false;
            public void ResetStartLifetime() => m_Lifetime = false;
            public void ResetStartColor() => m_Color = false;
        }

        // ---------------------------------------------------------------- settings (value types, so Instantiate copies them)

        internal struct MainData
        {
            public float duration, simulationSpeed, gravityModifier;
            public bool loop, prewarm, playOnAwake, useUnscaledTime;
            public MinMaxCurve startDelay, startLifetime, startSpeed, startSize, startRotation;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public ParticleSystemStopAction stopAction;
            public ParticleSystemCullingMode cullingMode;
            public Transform customSimulationSpace;
            public int maxParticles;
        }

        internal struct EmissionData
        {
            public bool enabled;
            public MinMaxCurve rateOverTime, rateOverDistance;
            public Burst[] bursts;
        }

        internal struct ShapeData
        {
            public bool enabled;
            public ParticleSystemShapeType shapeType;
            public float radius, radiusThickness, angle, arc, length, randomDirectionAmount, sphericalDirectionAmount;
            public bool alignToDirection;
            public Vector3 position, rotation, scale;
            public Mesh mesh;
        }

        internal struct ColorData { public bool enabled; public MinMaxGradient color; public Vector2 range; }
        internal struct SizeData { public bool enabled, separateAxes; public MinMaxCurve size, x, y, z; public Vector2 range; }
        internal struct VelocityData { public bool enabled; public MinMaxCurve x, y, z, speedModifier, orbitalX, orbitalY, orbitalZ, radial; public ParticleSystemSimulationSpace space; }
        internal struct ForceData { public bool enabled, randomized; public MinMaxCurve x, y, z; public ParticleSystemSimulationSpace space; }
        internal struct LimitData { public bool enabled; public MinMaxCurve limit; public float dampen, drag; }
        internal struct RotationData { public bool enabled, separateAxes; public MinMaxCurve x, y, z; }
        internal struct NoiseData { public bool enabled, separateAxes, damping; public MinMaxCurve strength, scrollSpeed, positionAmount; public float frequency; public int octaveCount; public ParticleSystemNoiseQuality quality; }
        internal struct TrailData
        {
            public bool enabled, worldSpace, dieWithParticles, inheritParticleColor, sizeAffectsWidth;
            public ParticleSystemTrailMode mode;
            public ParticleSystemTrailTextureMode textureMode;
            public float ratio, minVertexDistance;
            public MinMaxCurve lifetime, widthOverTrail;
            public MinMaxGradient colorOverLifetime, colorOverTrail;
        }
        internal struct SheetData { public bool enabled; public ParticleSystemAnimationMode mode; public ParticleSystemAnimationType animation; public int numTilesX, numTilesY, cycleCount, rowIndex; public MinMaxCurve frameOverTime, startFrame; }

        internal MainData m_Main = new MainData
        {
            duration = 5f, simulationSpeed = 1f, loop = true, playOnAwake = true,
            startLifetime = 5f, startSpeed = 5f, startSize = 1f, startColor = Color.white,
            maxParticles = 1000,
        };
        internal EmissionData m_Emission = new EmissionData { enabled = true, rateOverTime = 10f, bursts = new Burst[0] };
        internal ShapeData m_Shape = new ShapeData { enabled = true, shapeType = ParticleSystemShapeType.Cone, radius = 1f, radiusThickness = 1f, angle = 25f, arc = 360f, length = 5f, scale = Vector3.one };
        internal ColorData m_ColorOverLifetime = new ColorData { color = Color.white };
        internal ColorData m_ColorBySpeed = new ColorData { color = Color.white, range = new Vector2(0f, 1f) };
        internal SizeData m_SizeOverLifetime = new SizeData { size = 1f, x = 1f, y = 1f, z = 1f };
        internal SizeData m_SizeBySpeed = new SizeData { size = 1f, x = 1f, y = 1f, z = 1f, range = new Vector2(0f, 1f) };
        internal VelocityData m_VelocityOverLifetime = new VelocityData { speedModifier = 1f };
        internal ForceData m_ForceOverLifetime;
        internal LimitData m_LimitVelocity = new LimitData { limit = 1f, dampen = 1f };
        internal RotationData m_RotationOverLifetime = new RotationData { z = 0.7853982f };
        internal NoiseData m_Noise = new NoiseData { strength = 1f, frequency = 0.5f, scrollSpeed = 0f, octaveCount = 1, damping = true, positionAmount = 1f, quality = ParticleSystemNoiseQuality.High };
        internal TrailData m_Trails = new TrailData { ratio = 1f, lifetime = 1f, minVertexDistance = 0.2f, worldSpace = true, dieWithParticles = true, widthOverTrail = 1f, colorOverLifetime = Color.white, colorOverTrail = Color.white, sizeAffectsWidth = true };
        internal SheetData m_Sheet = new SheetData { numTilesX = 1, numTilesY = 1, cycleCount = 1, frameOverTime = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f)) };

        // ---------------------------------------------------------------- the modules (views onto the settings above)

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public ColorBySpeedModule colorBySpeed => new ColorBySpeedModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public SizeBySpeedModule sizeBySpeed => new SizeBySpeedModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public TrailModule trails => new TrailModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }

            public float duration
            {
                get => s.m_Main.duration;
                set
                {
                    if (s.isPlaying) Debug.LogWarning("Setting the duration while system is still playing is not supported.");
                    else s.m_Main.duration = Mathf.Max(0.05f, value);
                }
            }
            public bool loop { get => s.m_Main.loop; set => s.m_Main.loop = value; }
            public bool prewarm { get => s.m_Main.prewarm; set => s.m_Main.prewarm = value; }
            public bool playOnAwake { get => s.m_Main.playOnAwake; set => s.m_Main.playOnAwake = value; }
            public bool useUnscaledTime { get => s.m_Main.useUnscaledTime; set => s.m_Main.useUnscaledTime = value; }
            public MinMaxCurve startDelay { get => s.m_Main.startDelay; set => s.m_Main.startDelay = value; }
            /// <summary>
            /// The Multiplier setters here always write the constant, so in the curve modes they
            /// change nothing that Evaluate reads, unlike Unity, where the multiplier also scales
            /// the curves.
            /// </summary>
            public float startDelayMultiplier { get => s.m_Main.startDelay.constant; set => s.m_Main.startDelay.constant = value; }
            public MinMaxCurve startLifetime { get => s.m_Main.startLifetime; set => s.m_Main.startLifetime = value; }
            public float startLifetimeMultiplier { get => s.m_Main.startLifetime.constant; set => s.m_Main.startLifetime.constant = value; }
            public MinMaxCurve startSpeed { get => s.m_Main.startSpeed; set => s.m_Main.startSpeed = value; }
            public float startSpeedMultiplier { get => s.m_Main.startSpeed.constant; set => s.m_Main.startSpeed.constant = value; }
            public MinMaxCurve startSize { get => s.m_Main.startSize; set => s.m_Main.startSize = value; }
            public float startSizeMultiplier { get => s.m_Main.startSize.constant; set => s.m_Main.startSize.constant = value; }
            public MinMaxCurve startRotation { get => s.m_Main.startRotation; set => s.m_Main.startRotation = value; }
            public MinMaxGradient startColor { get => s.m_Main.startColor; set => s.m_Main.startColor = value; }
            /// <summary>
            /// Only the constant of the curve is kept here, so curves and random ranges collapse to
            /// one value, unlike Unity, which keeps the whole MinMaxCurve.
            /// </summary>
            public MinMaxCurve gravityModifier { get => s.m_Main.gravityModifier; set => s.m_Main.gravityModifier = value.constant; }
            public float gravityModifierMultiplier { get => s.m_Main.gravityModifier; set => s.m_Main.gravityModifier = value; }
            public float simulationSpeed { get => s.m_Main.simulationSpeed; set => s.m_Main.simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.m_Main.simulationSpace; set => s.m_Main.simulationSpace = value; }
            public Transform customSimulationSpace { get => s.m_Main.customSimulationSpace; set => s.m_Main.customSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => s.m_Main.scalingMode; set => s.m_Main.scalingMode = value; }
            public ParticleSystemStopAction stopAction { get => s.m_Main.stopAction; set => s.m_Main.stopAction = value; }
            public ParticleSystemCullingMode cullingMode { get => s.m_Main.cullingMode; set => s.m_Main.cullingMode = value; }
            public int maxParticles { get => s.m_Main.maxParticles; set => s.m_Main.maxParticles = Math.Max(0, value); }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }

            public bool enabled { get => s.m_Emission.enabled; set => s.m_Emission.enabled = value; }
            public MinMaxCurve rateOverTime { get => s.m_Emission.rateOverTime; set => s.m_Emission.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => s.m_Emission.rateOverTime.constant; set => s.m_Emission.rateOverTime.constant = value; }
            public MinMaxCurve rateOverDistance { get => s.m_Emission.rateOverDistance; set => s.m_Emission.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => s.m_Emission.rateOverDistance.constant; set => s.m_Emission.rateOverDistance.constant = value; }
            public int burstCount
            {
                get => s.m_Emission.bursts.Length;
                set { var b = s.m_Emission.bursts; Array.Resize(ref b, Math.Max(0, value)); s.m_Emission.bursts = b; }
            }
            public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts != null ? bursts.Length : 0);
            public void SetBursts(Burst[] bursts, int size)
            {
                var b = new Burst[Math.Max(0, size)];
                if (bursts != null) Array.Copy(bursts, b, Math.Min(size, bursts.Length));
                s.m_Emission.bursts = b;
            }
            public int GetBursts(Burst[] bursts)
            {
                int n = Math.Min(bursts.Length, s.m_Emission.bursts.Length);
                Array.Copy(s.m_Emission.bursts, bursts, n);
                return n;
            }
            public void SetBurst(int index, Burst burst)
            {
                var b = (Burst[])s.m_Emission.bursts.Clone();
                b[index] = burst;
                s.m_Emission.bursts = b;
            }
            public Burst GetBurst(int index) => s.m_Emission.bursts[index];
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }

            public bool enabled { get => s.m_Shape.enabled; set => s.m_Shape.enabled = value; }
            public ParticleSystemShapeType shapeType { get => s.m_Shape.shapeType; set => s.m_Shape.shapeType = value; }
            public float radius { get => s.m_Shape.radius; set => s.m_Shape.radius = value; }
            public float radiusThickness { get => s.m_Shape.radiusThickness; set => s.m_Shape.radiusThickness = value; }
            public float angle { get => s.m_Shape.angle; set => s.m_Shape.angle = value; }
            public float arc { get => s.m_Shape.arc; set => s.m_Shape.arc = value; }
            public float length { get => s.m_Shape.length; set => s.m_Shape.length = value; }
            public float randomDirectionAmount { get => s.m_Shape.randomDirectionAmount; set => s.m_Shape.randomDirectionAmount = value; }
            public float sphericalDirectionAmount { get => s.m_Shape.sphericalDirectionAmount; set => s.m_Shape.sphericalDirectionAmount = value; }
            public bool alignToDirection { get => s.m_Shape.alignToDirection; set => s.m_Shape.alignToDirection = value; }
            public Vector3 position { get => s.m_Shape.position; set => s.m_Shape.position = value; }
            public Vector3 rotation { get => s.m_Shape.rotation; set => s.m_Shape.rotation = value; }
            public Vector3 scale { get => s.m_Shape.scale; set => s.m_Shape.scale = value; }
            public Mesh mesh { get => s.m_Shape.mesh; set => s.m_Shape.mesh = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_ColorOverLifetime.enabled; set => s.m_ColorOverLifetime.enabled = value; }
            public MinMaxGradient color { get => s.m_ColorOverLifetime.color; set => s.m_ColorOverLifetime.color = value; }
        }

        public struct ColorBySpeedModule
        {
            private readonly ParticleSystem s;
            internal ColorBySpeedModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_ColorBySpeed.enabled; set => s.m_ColorBySpeed.enabled = value; }
            public MinMaxGradient color { get => s.m_ColorBySpeed.color; set => s.m_ColorBySpeed.color = value; }
            public Vector2 range { get => s.m_ColorBySpeed.range; set => s.m_ColorBySpeed.range = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_SizeOverLifetime.enabled; set => s.m_SizeOverLifetime.enabled = value; }
            public bool separateAxes { get => s.m_SizeOverLifetime.separateAxes; set => s.m_SizeOverLifetime.separateAxes = value; }
            public MinMaxCurve size { get => s.m_SizeOverLifetime.size; set => s.m_SizeOverLifetime.size = value; }
            /// <summary>
            /// This writes curveMultiplier, which Constant mode ignores, unlike Unity, where in
            /// Constant mode the multiplier changes the constant.
            /// </summary>
            public float sizeMultiplier { get => s.m_SizeOverLifetime.size.curveMultiplier; set => s.m_SizeOverLifetime.size.curveMultiplier = value; }
            public MinMaxCurve x { get => s.m_SizeOverLifetime.size; set => s.m_SizeOverLifetime.size = value; }
            public MinMaxCurve y { get => s.m_SizeOverLifetime.y; set => s.m_SizeOverLifetime.y = value; }
            public MinMaxCurve z { get => s.m_SizeOverLifetime.z; set => s.m_SizeOverLifetime.z = value; }
        }

        public struct SizeBySpeedModule
        {
            private readonly ParticleSystem s;
            internal SizeBySpeedModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_SizeBySpeed.enabled; set => s.m_SizeBySpeed.enabled = value; }
            public MinMaxCurve size { get => s.m_SizeBySpeed.size; set => s.m_SizeBySpeed.size = value; }
            public Vector2 range { get => s.m_SizeBySpeed.range; set => s.m_SizeBySpeed.range = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal VelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_VelocityOverLifetime.enabled; set => s.m_VelocityOverLifetime.enabled = value; }
            public MinMaxCurve x { get => s.m_VelocityOverLifetime.x; set => s.m_VelocityOverLifetime.x = value; }
            public MinMaxCurve y { get => s.m_VelocityOverLifetime.y; set => s.m_VelocityOverLifetime.y = value; }
            public MinMaxCurve z { get => s.m_VelocityOverLifetime.z; set => s.m_VelocityOverLifetime.z = value; }
            public MinMaxCurve orbitalX { get => s.m_VelocityOverLifetime.orbitalX; set => s.m_VelocityOverLifetime.orbitalX = value; }
            public MinMaxCurve orbitalY { get => s.m_VelocityOverLifetime.orbitalY; set => s.m_VelocityOverLifetime.orbitalY = value; }
            public MinMaxCurve orbitalZ { get => s.m_VelocityOverLifetime.orbitalZ; set => s.m_VelocityOverLifetime.orbitalZ = value; }
            public MinMaxCurve radial { get => s.m_VelocityOverLifetime.radial; set => s.m_VelocityOverLifetime.radial = value; }
            public MinMaxCurve speedModifier { get => s.m_VelocityOverLifetime.speedModifier; set => s.m_VelocityOverLifetime.speedModifier = value; }
            public ParticleSystemSimulationSpace space { get => s.m_VelocityOverLifetime.space; set => s.m_VelocityOverLifetime.space = value; }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal ForceOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_ForceOverLifetime.enabled; set => s.m_ForceOverLifetime.enabled = value; }
            public MinMaxCurve x { get => s.m_ForceOverLifetime.x; set => s.m_ForceOverLifetime.x = value; }
            public MinMaxCurve y { get => s.m_ForceOverLifetime.y; set => s.m_ForceOverLifetime.y = value; }
            public MinMaxCurve z { get => s.m_ForceOverLifetime.z; set => s.m_ForceOverLifetime.z = value; }
            public ParticleSystemSimulationSpace space { get => s.m_ForceOverLifetime.space; set => s.m_ForceOverLifetime.space = value; }
            public bool randomized { get => s.m_ForceOverLifetime.randomized; set => s.m_ForceOverLifetime.randomized = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal LimitVelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_LimitVelocity.enabled; set => s.m_LimitVelocity.enabled = value; }
            public MinMaxCurve limit { get => s.m_LimitVelocity.limit; set => s.m_LimitVelocity.limit = value; }
            public float dampen { get => s.m_LimitVelocity.dampen; set => s.m_LimitVelocity.dampen = value; }
            /// <summary>
            /// Only the constant is kept here, unlike Unity, which keeps the whole curve for drag.
            /// </summary>
            public MinMaxCurve drag { get => s.m_LimitVelocity.drag; set => s.m_LimitVelocity.drag = value.constant; }
        }

        public struct RotationOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal RotationOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_RotationOverLifetime.enabled; set => s.m_RotationOverLifetime.enabled = value; }
            public bool separateAxes { get => s.m_RotationOverLifetime.separateAxes; set => s.m_RotationOverLifetime.separateAxes = value; }
            public MinMaxCurve x { get => s.m_RotationOverLifetime.x; set => s.m_RotationOverLifetime.x = value; }
            public MinMaxCurve y { get => s.m_RotationOverLifetime.y; set => s.m_RotationOverLifetime.y = value; }
            public MinMaxCurve z { get => s.m_RotationOverLifetime.z; set => s.m_RotationOverLifetime.z = value; }
        }

        public struct NoiseModule
        {
            private readonly ParticleSystem s;
            internal NoiseModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Noise.enabled; set => s.m_Noise.enabled = value; }
            public bool separateAxes { get => s.m_Noise.separateAxes; set => s.m_Noise.separateAxes = value; }
            public MinMaxCurve strength { get => s.m_Noise.strength; set => s.m_Noise.strength = value; }
            public float strengthMultiplier { get => s.m_Noise.strength.constant; set => s.m_Noise.strength.constant = value; }
            public float frequency { get => s.m_Noise.frequency; set => s.m_Noise.frequency = value; }
            public MinMaxCurve scrollSpeed { get => s.m_Noise.scrollSpeed; set => s.m_Noise.scrollSpeed = value; }
            public bool damping { get => s.m_Noise.damping; set => s.m_Noise.damping = value; }
            public int octaveCount { get => s.m_Noise.octaveCount; set => s.m_Noise.octaveCount = value; }
            public ParticleSystemNoiseQuality quality { get => s.m_Noise.quality; set => s.m_Noise.quality = value; }
            public MinMaxCurve positionAmount { get => s.m_Noise.positionAmount; set => s.m_Noise.positionAmount = value; }
        }

        public struct TrailModule
        {
            private readonly ParticleSystem s;
            internal TrailModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Trails.enabled; set => s.m_Trails.enabled = value; }
            public ParticleSystemTrailMode mode { get => s.m_Trails.mode; set => s.m_Trails.mode = value; }
            public float ratio { get => s.m_Trails.ratio; set => s.m_Trails.ratio = value; }
            public MinMaxCurve lifetime { get => s.m_Trails.lifetime; set => s.m_Trails.lifetime = value; }
            public float minVertexDistance { get => s.m_Trails.minVertexDistance; set => s.m_Trails.minVertexDistance = value; }
            public bool worldSpace { get => s.m_Trails.worldSpace; set => s.m_Trails.worldSpace = value; }
            public bool dieWithParticles { get => s.m_Trails.dieWithParticles; set => s.m_Trails.dieWithParticles = value; }
            public bool inheritParticleColor { get => s.m_Trails.inheritParticleColor; set => s.m_Trails.inheritParticleColor = value; }
            public bool sizeAffectsWidth { get => s.m_Trails.sizeAffectsWidth; set => s.m_Trails.sizeAffectsWidth = value; }
            public ParticleSystemTrailTextureMode textureMode { get => s.m_Trails.textureMode; set => s.m_Trails.textureMode = value; }
            public MinMaxCurve widthOverTrail { get => s.m_Trails.widthOverTrail; set => s.m_Trails.widthOverTrail = value; }
            public MinMaxGradient colorOverLifetime { get => s.m_Trails.colorOverLifetime; set => s.m_Trails.colorOverLifetime = value; }
            public MinMaxGradient colorOverTrail { get => s.m_Trails.colorOverTrail; set => s.m_Trails.colorOverTrail = value; }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Sheet.enabled; set => s.m_Sheet.enabled = value; }
            public ParticleSystemAnimationMode mode { get => s.m_Sheet.mode; set => s.m_Sheet.mode = value; }
            public ParticleSystemAnimationType animation { get => s.m_Sheet.animation; set => s.m_Sheet.animation = value; }
            public int numTilesX { get => s.m_Sheet.numTilesX; set => s.m_Sheet.numTilesX = value; }
            public int numTilesY { get => s.m_Sheet.numTilesY; set => s.m_Sheet.numTilesY = value; }
            public int cycleCount { get => s.m_Sheet.cycleCount; set => s.m_Sheet.cycleCount = value; }
            public int rowIndex { get => s.m_Sheet.rowIndex; set => s.m_Sheet.rowIndex = value; }
            public MinMaxCurve frameOverTime { get => s.m_Sheet.frameOverTime; set => s.m_Sheet.frameOverTime = value; }
            public MinMaxCurve startFrame { get => s.m_Sheet.startFrame; set => s.m_Sheet.startFrame = value; }
        }

        // ---------------------------------------------------------------- state and simulation

        private List<Particle> m_Particles = new List<Particle>();
        private bool m_Playing, m_Emitting, m_Paused;
        private float m_Time, m_EmitCarry;
        private int[] m_BurstsDone = new int[0];

        public bool isPlaying => m_Playing && !m_Paused;
        public bool isEmitting => m_Playing && m_Emitting && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !m_Paused && m_Particles.Count == 0;
        public int particleCount => m_Particles.Count;
        public float time { get => m_Time; set => m_Time = Mathf.Max(0f, value); }
        public float totalTime => m_Time;
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        /// <summary>
        /// Always true here, unlike Unity, which answers false when the enabled modules rule out
        /// procedural simulation.
        /// </summary>
        public bool proceduralSimulationSupported => true;

        private void Awake()
        {
            if (m_Main.playOnAwake) Play(false);
        }

        private void OnDisable() { }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                // Prewarm is ignored here, unlike Unity, which simulates a whole cycle at once
                // when a looping, prewarmed system starts.
                if (!ps.m_Playing) { ps.m_Time = 0f; ps.m_EmitCarry = 0f; ps.m_BurstsDone = new int[0]; }
                ps.m_Playing = true;
                ps.m_Emitting = true;
                ps.m_Paused = false;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Emitting = false;
                ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
            }
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Paused = true; }

        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Particles.Clear(); }

        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_Playing || ps.m_Particles.Count > 0) return true;
            return false;
        }

        /// <summary>Runs the simulation on for t seconds (from the start when restart is true).</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (restart) { ps.m_Particles.Clear(); ps.m_Time = 0f; ps.m_EmitCarry = 0f; ps.m_BurstsDone = new int[0]; }
                ps.m_Playing = true;
                ps.m_Emitting = true;
                // A fixed step of 1/30 s is used here whatever fixedTimeStep says, unlike Unity,
                // which steps by the Fixed Time setting when fixedTimeStep is true.
                const float step = 1f / 30f;
                for (float done = 0f; done < t; done += step) ps.Step(Mathf.Min(step, t - done));
                ps.m_Paused = true;
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) Spawn(null);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) Spawn(emitParams);
        }

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles != null ? particles.Length : 0, 0);
        public int GetParticles(Particle[] particles, int size) => GetParticles(particles, size, 0);

        public int GetParticles(Particle[] particles, int size, int offset)
        {
            if (particles == null) return 0;
            int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), m_Particles.Count - offset));
            for (int i = 0; i < n; i++) particles[i] = m_Particles[offset + i];
            return n;
        }

        public void SetParticles(Particle[] particles) => SetParticles(particles, particles != null ? particles.Length : 0, 0);
        public void SetParticles(Particle[] particles, int size) => SetParticles(particles, size, 0);

        /// <summary>Replaces the live particles from offset on; a particle with no remaining lifetime dies.</summary>
        public void SetParticles(Particle[] particles, int size, int offset)
        {
            var list = new List<Particle>();
            for (int i = 0; i < Math.Min(offset, m_Particles.Count); i++) list.Add(m_Particles[i]);
            for (int i = 0; particles != null && i < Math.Min(size, particles.Length); i++)
                if (particles[i].remainingLifetime > 0f) list.Add(particles[i]);
            m_Particles = list;
        }

        /// <summary>
        /// All randomness here comes from the shared Random, and randomSeed and useAutoRandomSeed
        /// are ignored, unlike Unity, where a fixed seed repeats the same effect.
        /// </summary>
        private float Random01() => Random.value;

        private void Spawn(EmitParams? p)
        {
            if (m_Particles.Count >= m_Main.maxParticles) return;
            float t = m_Main.duration > 0f ? Mathf.Repeat(m_Time, m_Main.duration) / m_Main.duration : 0f;
            bool world = m_Main.simulationSpace == ParticleSystemSimulationSpace.World;
            Transform tr = transform;
            Vector3 localPos = Vector3.zero, localDir = Vector3.forward;
            if (m_Shape.enabled && (p == null || p.Value.applyShapeToPosition || !p.Value.m_Position)) ShapePoint(out localPos, out localDir);

            Vector3 pos = localPos, dir = localDir;
            if (world && tr != null)
            {
                pos = tr.TransformPoint(localPos);
                dir = tr.TransformDirection(localDir);
            }
            var particle = new Particle
            {
                startLifetime = m_Main.startLifetime.Evaluate(t, Random01()),
                startSize = m_Main.startSize.Evaluate(t, Random01()),
                startColor = m_Main.startColor.Evaluate(t, Random01()),
                rotation = m_Main.startRotation.Evaluate(t, Random01()) * Mathf.Rad2Deg,
                randomSeed = (uint)Random.Range(0, int.MaxValue),
                m_Random = Random01(),
            };
            particle.position = pos;
            particle.velocity = dir.normalized * m_Main.startSpeed.Evaluate(t, Random01());
            if (p.HasValue)
            {
                EmitParams e = p.Value;
                if (e.m_Position) particle.position = e.applyShapeToPosition ? particle.position + e.m_PositionValue : e.m_PositionValue;
                if (e.m_Velocity) particle.velocity = e.m_VelocityValue;
                if (e.m_Size) particle.startSize = e.m_SizeValue;
                if (e.m_Lifetime) particle.startLifetime = e.m_LifetimeValue;
                if (e.m_Color) particle.startColor = e.m_ColorValue;
                if (e.m_Rotation) particle.rotation = e.m_RotationValue;
                if (e.m_AngularVelocity) particle.angularVelocity = e.m_AngularVelocityValue;
            }
            particle.remainingLifetime = particle.startLifetime;
            if (particle.startLifetime <= 0f) return;
            m_Particles.Add(particle);
        }

        /// <summary>A point and a direction on the emitter shape, in the system's own space.</summary>
        private void ShapePoint(out Vector3 point, out Vector3 direction)
        {
            float r = m_Shape.radius;
            float inner = 1f - Mathf.Clamp01(m_Shape.radiusThickness);
            float rr = r * Mathf.Lerp(inner, 1f, Random01());
            float arc = m_Shape.arc * Mathf.Deg2Rad * Random01();
            switch (m_Shape.shapeType)
            {
                case ParticleSystemShapeType.Sphere:
                    direction = Random.onUnitSphere;
                    point = direction * rr;
                    break;
                case ParticleSystemShapeType.Hemisphere:
                    direction = Random.onUnitSphere;
                    if (direction.z < 0f) direction.z = -direction.z;
                    point = direction * rr;
                    break;
                case ParticleSystemShapeType.Circle:
                // Donut falls into the circle case here, with no tube radius, unlike Unity, which
                // emits from a torus.
                case ParticleSystemShapeType.Donut:
                    direction = new Vector3(Mathf.Cos(arc), Mathf.Sin(arc), 0f);
                    point = direction * rr;
                    break;
                case ParticleSystemShapeType.Box:
                // BoxShell and BoxEdge fill the whole box here, unlike Unity, which emits only
                // from the faces or the edges.
                case ParticleSystemShapeType.BoxShell:
                case ParticleSystemShapeType.BoxEdge:
                case ParticleSystemShapeType.Rectangle:
                    point = new Vector3((Random01() - 0.5f) * m_Shape.scale.x, (Random01() - 0.5f) * m_Shape.scale.y,
                        m_Shape.shapeType == ParticleSystemShapeType.Rectangle ? 0f : (Random01() - 0.5f) * m_Shape.scale.z);
                    direction = Vector3.forward;
                    return;
                case ParticleSystemShapeType.SingleSidedEdge:
                    point = new Vector3((Random01() * 2f - 1f) * r, 0f, 0f);
                    direction = Vector3.up;
                    break;
                case ParticleSystemShapeType.Cone:
                // ConeVolume emits only from the base here and length is ignored, unlike Unity,
                // which emits from inside the cone up to length.
                case ParticleSystemShapeType.ConeVolume:
                    {
                        var onBase = new Vector3(Mathf.Cos(arc), Mathf.Sin(arc), 0f) * Mathf.Sqrt(Mathf.Lerp(inner * inner, 1f, Random01()));
                        point = onBase * r;
                        float spread = Mathf.Tan(Mathf.Clamp(m_Shape.angle, 0f, 89.9f) * Mathf.Deg2Rad);
                        direction = (Vector3.forward + onBase * spread).normalized;
                        break;
                    }
                // Mesh, renderer and sprite shapes emit here from the origin in a random
                // direction, unlike Unity, which emits from the assigned mesh or sprite.
                default:
                    point = Vector3.zero;
                    direction = Random.onUnitSphere;
                    break;
            }
            if (m_Shape.randomDirectionAmount > 0f)
                direction = Vector3.Slerp(direction, Random.onUnitSphere, Mathf.Clamp01(m_Shape.randomDirectionAmount));
            Quaternion rot = Quaternion.Euler(m_Shape.rotation);
            point = m_Shape.position + rot * Vector3.Scale(point, m_Shape.scale);
            direction = rot * direction;
        }

        private void Update()
        {
            if (m_Paused) return;
            float dt = (m_Main.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_Main.simulationSpeed;
            if (dt > 0f) Step(dt);
        }

        /// <summary>One step: emission by rate and bursts, then ageing and motion of every particle.</summary>
        private void Step(float dt)
        {
            if (m_Playing && m_Emitting)
            {
                float before = m_Time;
                m_Time += dt;
                // The delay is read again at every step with the midpoint of a random range,
                // unlike Unity, which picks one delay when playback starts.
                float delay = m_Main.startDelay.Evaluate(0f, 0.5f);
                float active = m_Time - delay;
                if (active >= 0f)
                {
                    float d = Mathf.Max(0.0001f, m_Main.duration);
                    if (!m_Main.loop && active > d)
                    {
                        m_Emitting = false;
                    }
                    else
                    {
                        float cycleT = Mathf.Repeat(active, d) / d;
                        if (m_Emission.enabled)
                        {
                            // Only rateOverTime drives emission here, and rateOverDistance is
                            // never read, unlike Unity, which also emits as the system moves.
                            m_EmitCarry += m_Emission.rateOverTime.Evaluate(cycleT, Random01()) * dt;
                            int n = Mathf.FloorToInt(m_EmitCarry);
                            m_EmitCarry -= n;
                            Emit(n);
                            EmitBursts(before - delay, active, d);
                        }
                    }
                }
            }

            if (m_Particles.Count == 0)
            {
                if (m_Playing && !m_Emitting) m_Playing = false;
                return;
            }
            // Only gravity, force over lifetime and the x, y and z of velocity over lifetime move
            // particles here. The force's space and randomized are ignored. Limit velocity,
            // rotation over lifetime, noise, trails, and orbital, radial and speedModifier
            // velocity are stored but never simulated, unlike Unity.
            Vector3 gravity = Physics.gravity * m_Main.gravityModifier;
            var next = new List<Particle>(m_Particles.Count);
            foreach (Particle p0 in m_Particles)
            {
                Particle p = p0;
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) continue;
                float age01 = p.startLifetime > 0f ? 1f - p.remainingLifetime / p.startLifetime : 1f;
                Vector3 v = p.velocity + gravity * dt;
                if (m_ForceOverLifetime.enabled)
                    v += new Vector3(m_ForceOverLifetime.x.Evaluate(age01, p.m_Random), m_ForceOverLifetime.y.Evaluate(age01, p.m_Random), m_ForceOverLifetime.z.Evaluate(age01, p.m_Random)) * dt;
                p.velocity = v;
                Vector3 extra = Vector3.zero;
                if (m_VelocityOverLifetime.enabled)
                    extra = new Vector3(m_VelocityOverLifetime.x.Evaluate(age01, p.m_Random), m_VelocityOverLifetime.y.Evaluate(age01, p.m_Random), m_VelocityOverLifetime.z.Evaluate(age01, p.m_Random));
                p.position += (v + extra) * dt;
                p.rotation += p.angularVelocity * dt;
                next.Add(p);
            }
            m_Particles = next;
            // Playback ends here with no stopAction, so Disable, Destroy and Callback never
            // happen, unlike Unity, which performs the stop action once the system has stopped and
            // its particles have died.
            if (m_Particles.Count == 0 && !m_Emitting) m_Playing = false;
        }

        private void EmitBursts(float from, float to, float duration)
        {
            Burst[] bursts = m_Emission.bursts;
            if (m_BurstsDone.Length != bursts.Length) Array.Resize(ref m_BurstsDone, bursts.Length);
            float cycleStart = Mathf.Floor(Mathf.Max(0f, from) / duration) * duration;
            float local = to - cycleStart;
            if (from >= 0f && Mathf.Floor(to / duration) > Mathf.Floor(from / duration)) Array.Clear(m_BurstsDone, 0, m_BurstsDone.Length);
            for (int i = 0; i < bursts.Length; i++)
            {
                Burst b = bursts[i];
                int cycles = b.cycleCount <= 0 ? int.MaxValue : b.cycleCount;
                while (m_BurstsDone[i] < cycles && local >= b.time + m_BurstsDone[i] * Mathf.Max(0.0001f, b.repeatInterval))
                {
                    m_BurstsDone[i]++;
                    if (Random01() <= b.probability) Emit(Mathf.RoundToInt(b.count.Evaluate(0f, Random01())));
                }
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public ParticleSystemRenderSpace alignment { get; set; } = ParticleSystemRenderSpace.View;
        public ParticleSystemSortMode sortMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float sortingFudge { get; set; }
        public Vector3 pivot { get; set; }
        public Material trailMaterial { get; set; }
        public Mesh mesh { get; set; }

        internal override bool BoxIsWorld => true;

        /// <summary>The box around the live particles (in world space).</summary>
        internal override Bounds? LocalBox()
        {
            ParticleSystem ps = gameObject != null ? gameObject.GetComponent<ParticleSystem>() : null;
            if (ps == null || ps.particleCount == 0) return null;
            var all = new ParticleSystem.Particle[ps.particleCount];
            ps.GetParticles(all);
            bool world = ps.main.simulationSpace == ParticleSystemSimulationSpace.World;
            Vector3 first = world ? all[0].position : transform.TransformPoint(all[0].position);
            var b = new Bounds(first, Vector3.zero);
            foreach (ParticleSystem.Particle p in all)
            {
                Vector3 at = world ? p.position : transform.TransformPoint(p.position);
                b.Encapsulate(new Bounds(at, Vector3.one * p.startSize));
            }
            return b;
        }
    }
}
