/*
 * Builds three screen and world effects that run on their own Update clocks and destroy themselves
 * when done. SukunaGreyFx is a single instance that adds a global URP Volume with a
 * ColorAdjustments override, and a repeat Play restarts its timer instead of stacking.
 * SukunaCutsFx lays out pairs of line renderers, a cut and a glow, along a line or around a ring,
 * each with its own delay, and then opens and closes them. SukunaSweepFx draws up to four slightly
 * tilted rings that grow outward, each starting a little after the one before, and fade once open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The world in grey: a volume over the whole screen that strips the color and raises
    /// the contrast. Full strength for a moment, then fading away.
    /// </summary>
    internal class SukunaGreyFx : MonoBehaviour
    {
        /// <summary>
        /// Holds the grey effect that is running, if any, so that Play can extend it.
        /// </summary>
        private static SukunaGreyFx current;
        private Volume volume;
        private VolumeProfile profile;
        private float hold, t;

        public static void Play(float seconds)
        {
            // Durations of 0.01 s or less are ignored.
            if (seconds <= 0.01f) return;
            if (current)
            {
                // a second casting extends the one already running
                current.t = 0f;
                // The timer restarts and the longer hold wins. This extension is not capped at the
                // 5 s that a first call gets.
                current.hold = Mathf.Max(current.hold, seconds);
                return;
            }
            GameObject go = new GameObject("MOD_SukunaGrey");
            // The new object takes the layer of the game's post-process volume. If anything there
            // throws, it keeps the default layer.
            try { if (CameraManager.Instance && CameraManager.Instance.postProcessVolume) go.layer = CameraManager.Instance.postProcessVolume.gameObject.layer; } catch (System.Exception) { }
            current = go.AddComponent<SukunaGreyFx>();
            current.Init(Mathf.Min(seconds, 5f));
        }

        private void Init(float seconds)
        {
            hold = seconds;
            try
            {
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                profile.hideFlags = HideFlags.HideAndDontSave;
                ColorAdjustments ca = profile.Add<ColorAdjustments>(true);
                ca.saturation.Override(-100f);
                ca.contrast.Override(30f);
                volume = gameObject.AddComponent<Volume>();
                volume.isGlobal = true;
                volume.priority = 498f;
                volume.sharedProfile = profile;
                volume.weight = 1f;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Sukuna Wand: couldn't grey the view: " + e.Message);
                // If setup throws, the object destroys itself. Update tests volume first, so a
                // missing volume causes no error.
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The weight stays at 1 for the hold and then falls linearly to 0 over 0.35 s. For
            // example, with hold 2 and t 2.175, the weight is 0.5.
            if (volume) volume.weight = t < hold ? 1f : 1f - Mathf.Clamp01((t - hold) / 0.35f);
            if (t > hold + 0.35f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (current == this) current = null;
            // the profile and its overrides are not destroyed along with the volume
            if (profile)
            {
                // Each override component is destroyed before the profile that holds it.
                foreach (VolumeComponent c in profile.components) if (c) Destroy(c);
                Destroy(profile);
            }
        }
    }

    /// <summary>
    /// World Cutting Slash: thin cuts that tear open one after another, linger for a
    /// moment and close again.
    /// </summary>
    internal class SukunaCutsFx : MonoBehaviour
    {
        private class Cut { public LineRenderer Line, Glow; public float Delay, Width; }

        private const float Life = 1.3f;       // how long a cut stays open
        private readonly List<Cut> cuts = new List<Cut>();
        private float t;

        /// <summary>A slash across the casting: from one side to the other.</summary>
        public void InitLine(Vector3 from, Vector3 to)
        {
            Vector3 along = to - from;
            float length = along.magnitude;
            if (length < 0.1f) { Destroy(gameObject); return; }
            Vector3 dir = along / length;
            // There is about one cut per 4 units of length, from 3 to 14 cuts. For example, a
            // 20-unit slash gives 5.
            int n = Mathf.Clamp(Mathf.RoundToInt(length / 4f), 3, 14);
            for (int i = 0; i < n; i++)
            {
                // Each cut lands at a random spot in the middle of its own 1/n slice. Its delay of
                // at × 0.12 opens the cuts in order from start to end within 0.12 s.
                float at = (i + Random.Range(0.2f, 0.8f)) / n;
                Vector3 p = from + along * at;
                // each sliver lands a little off course and at its own angle
                Vector3 axis = Quaternion.AngleAxis(Random.Range(-70f, 70f), dir) * Vector3.Cross(dir, Vector3.up).normalized;
                if (axis.sqrMagnitude < 0.01f) axis = Vector3.right;
                float half = Random.Range(0.35f, 0.75f);
                Add(p - axis * half, p + axis * half, at * 0.12f, Random.Range(0.025f, 0.045f));
            }
        }

        /// <summary>The cuts falling over a ring.</summary>
        public void InitRing(Vector3 center, float radius)
        {
            // The cut count is radius × 2.2, kept between 8 and 26. For example, a radius of 5
            // gives 11.
            int n = Mathf.Clamp(Mathf.RoundToInt(radius * 2.2f), 8, 26);
            for (int i = 0; i < n; i++)
            {
                // The angles are spaced evenly with a random shift of up to 0.6 of a slot. Cuts
                // land between 45% and 100% of the radius, at varied heights.
                float a = (i + Random.value * 0.6f) / n * Mathf.PI * 2f;
                Vector3 outward = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 p = center + outward * radius * Random.Range(0.45f, 1f) + Vector3.up * Random.Range(-0.6f, 0.9f);
                // Each cut runs along the ring's tangent, with a random vertical tilt.
                Vector3 dir = (Vector3.Cross(Vector3.up, outward) + Vector3.up * Random.Range(-0.5f, 0.5f)).normalized;
                float half = Random.Range(0.3f, 0.65f);
                Add(p - dir * half, p + dir * half, Random.Range(0f, 0.08f), Random.Range(0.03f, 0.05f));
            }
        }

        /// <summary>
        /// Each cut is a thin line over a soft glow line. Both start at zero width, so nothing
        /// shows until Update reaches the cut's delay.
        /// </summary>
        private void Add(Vector3 a, Vector3 b, float delay, float width)
        {
            LineRenderer glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.SetPosition(0, a); glow.SetPosition(1, b);
            LineRenderer cut = Fx.NewLine(transform, "cut");
            cut.SetPosition(0, a); cut.SetPosition(1, b);
            Fx.SetLine(cut, Fx.SukunaCut, 0f, 0f);    // invisible until it strikes
            Fx.SetLine(glow, Fx.SukunaRed, 0f, 0f);
            cuts.Add(new Cut { Line = cut, Glow = glow, Delay = delay, Width = width });
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The largest delay is 0.12 s, and 0.12 + 1.3 = 1.42, so every cut has closed before
            // the 1.5 s teardown.
            if (t > 1.5f) { Destroy(gameObject); return; }
            foreach (Cut c in cuts)
            {
                float age = (t - c.Delay) / Life;
                if (age < 0f) continue;                       // still waiting its turn
                // opens almost at once, stays open for about half its life,
                // then closes smoothly
                float bite = Mathf.Clamp01(age / 0.06f);
                // The cut opens fully by age 0.06 (about 0.08 s), stays full until age 0.55, and
                // reaches zero at age 1.0.
                float seamless = 1f - Mathf.Clamp01((age - 0.55f) / 0.45f);
                float width = c.Width * bite * seamless;
                Fx.SetLine(c.Line, Fx.SukunaCut, seamless, width);
                // The glow is four times as wide as the cut, at 55% alpha.
                Fx.SetLine(c.Glow, Fx.SukunaRed, 0.55f * seamless, width * 4f);
            }
        }
    }

    /// <summary>
    /// Rings that spread out over the ground from a center, each slightly tilted, and
    /// fade once they are fully open.
    /// </summary>
    internal class SukunaSweepFx : MonoBehaviour
    {
        private Vector3 center;
        private float radius, time, t;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private readonly List<float> tilt = new List<float>();

        public void Init(Vector3 center, float radius, float time, int count)
        {
            this.center = center;
            this.radius = Mathf.Max(0.5f, radius);
            this.time = Mathf.Max(0.05f, time);
            // There are 1 to 4 rings, each with its own random tilt of up to ±8°.
            for (int i = 0; i < Mathf.Clamp(count, 1, 4); i++)
            {
                LineRenderer l = Fx.NewLine(transform, "ring" + i);
                l.sharedMaterial = Fx.SoftLine;
                l.loop = true; l.positionCount = 64;
                rings.Add(l);
                tilt.Add(Random.Range(-8f, 8f));
            }
            // Step runs once straight away, so the rings have positions before the first Update.
            Step();
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t > time + 0.25f) { Destroy(gameObject); return; }
            Step();
        }

        private void Step()
        {
            for (int i = 0; i < rings.Count; i++)
            {
                // Each ring starts 0.06 s after the one before it and reaches full size after time
                // seconds.
                float g = Mathf.Clamp01((t - i * 0.06f) / time);
                // The ease-out means the ring is at 0.75 of the radius when g = 0.5.
                float grow = radius * (1f - (1f - g) * (1f - g));          // the ground yawning open
                Quaternion tip = Quaternion.Euler(tilt[i], 0f, tilt[i] * 0.5f);
                LineRenderer l = rings[i];
                for (int s = 0; s < 64; s++)
                {
                    float a = s / 64f * Mathf.PI * 2f;
                    l.SetPosition(s, center + tip * new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Mathf.Max(0.05f, grow));
                }
                // A ring stays invisible until it starts. It then fades from 1.0 to 0.4 as it
                // opens, and after time it drops to 0 over 0.25 s. Its width shrinks from 0.2 to
                // 0.08, and only the first ring uses the cut color.
                float alpha = g <= 0f ? 0f : (1f - Mathf.Clamp01((t - time) / 0.25f)) * (0.4f + 0.6f * (1f - g));
                Fx.SetLine(l, i == 0 ? Fx.SukunaCut : Fx.SukunaRed, alpha, 0.08f + 0.12f * (1f - g));
            }
        }
    }
}
