// Stand-in for the Unity engine (see README.md): colour gradients and animation curves, with
// Evaluate done for real (gradients blend linearly between keys, curves are cubic Hermite
// between keys using each key's tangents).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1, PerceptualBlend = 2 }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] colors =
        {
            new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f)
        };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        /// <summary>A copy of the colour keys, sorted by time.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set => colors = Sorted(value, k => k.time, new GradientColorKey(Color.white, 0f));
        }

        /// <summary>A copy of the alpha keys, sorted by time.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set => alphas = Sorted(value, k => k.time, new GradientAlphaKey(1f, 0f));
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// PerceptualBlend is treated exactly like Blend here, mixing the keys linearly in RGB,
        /// whereas Unity blends keys in that mode in a perceptual colour space.
        /// </summary>
        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            float r, g, b;
            {
                int i = Segment(colors.Length, k => colors[k].time, time, out float f);
                Color a = colors[i].color;
                Color c = colors[Math.Min(i + 1, colors.Length - 1)].color;
                if (mode == GradientMode.Fixed) f = f > 0f ? 1f : 0f;
                r = a.r + (c.r - a.r) * f;
                g = a.g + (c.g - a.g) * f;
                b = a.b + (c.b - a.b) * f;
            }
            float alpha;
            {
                int i = Segment(alphas.Length, k => alphas[k].time, time, out float f);
                float a = alphas[i].alpha;
                float c = alphas[Math.Min(i + 1, alphas.Length - 1)].alpha;
                if (mode == GradientMode.Fixed) f = f > 0f ? 1f : 0f;
                alpha = a + (c - a) * f;
            }
            return new Color(r, g, b, alpha);
        }

        // Index of the key at or before time, and how far (0..1) time lies towards the next key.
        private static int Segment(int count, Func<int, float> timeOf, float time, out float f)
        {
            f = 0f;
            if (count <= 1 || time <= timeOf(0)) return 0;
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = timeOf(i), t1 = timeOf(i + 1);
                if (time <= t1)
                {
                    f = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return count - 1;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> timeOf, T fallback)
        {
            if (keys == null || keys.Length == 0) return new[] { fallback };
            var list = new List<T>(keys);
            list.Sort((x, y) => timeOf(x).CompareTo(timeOf(y)));
            return list.ToArray();
        }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        private readonly List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list.Clear();
                if (value != null) list.AddRange(value);
                list.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => list.Count;

        public Keyframe this[int index] => list[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (Mathf.Approximately(list[i].time, key.time)) return -1;
                if (list[i].time > key.time)
                {
                    list.Insert(i, key);
                    return i;
                }
            }
            list.Add(key);
            return list.Count - 1;
        }

        public int MoveKey(int index, Keyframe key)
        {
            list.RemoveAt(index);
            return AddKey(key);
        }

        public void RemoveKey(int index) => list.RemoveAt(index);

        /// <summary>The curve's value at time: clamped outside the keys, cubic Hermite between them.</summary>
        public float Evaluate(float time)
        {
            if (list.Count == 0) return 0f;
            if (list.Count == 1) return list[0].value;
            Keyframe first = list[0], last = list[list.Count - 1];
            float span = last.time - first.time;
            if (span > 0f && (time < first.time || time > last.time))
            {
                WrapMode wrap = time < first.time ? preWrapMode : postWrapMode;
                if (wrap == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
                else if (wrap == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
            }
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            for (int i = 0; i < list.Count - 1; i++)
            {
                Keyframe a = list[i], b = list[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f;
                float h10 = t3 - 2f * t2 + t;
                float h01 = -2f * t3 + 3f * t2;
                float h11 = t3 - t2;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return last.value;
        }

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (Mathf.Approximately(timeStart, timeEnd)) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>An S-curve from (timeStart, valueStart) to (timeEnd, valueEnd), flat at both ends.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (Mathf.Approximately(timeStart, timeEnd)) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => Linear(timeStart, value, timeEnd, value);
    }
}
