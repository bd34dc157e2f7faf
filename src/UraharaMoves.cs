/*
 * Draws the crimson visuals for three moves: a spinning crescent projectile, a net thrown into a
 * dome, and a gate with a glowing veil. The crescent and net are set up by Init, redraw themselves
 * from elapsed time in Update and destroy their GameObjects when done. Gates are created and
 * changed only through the static Place, Link and Clear, which share a dictionary keyed by caster
 * and id. All three subscribe Kill to the round start and end events and unsubscribe in OnDestroy.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A spinning crimson crescent flying straight to the target; on arrival it plays the impact sound
    // and bursts with a ring, a flash sphere and a camera shake.
    internal class UraharaCrescentFx : MonoBehaviour
    {
        private const int Points = 15;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            this.from = from; this.to = to; this.travel = travel; this.radius = radius; this.impact = impact;
            Vector3 d = to - from;
            // If the start and end coincide, the crescent falls back to flying along world forward
            // so the frame below stays defined.
            dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
            // axisA and axisB form a frame perpendicular to the flight direction. When the
            // direction is vertical the cross product with up is zero, so world right is used
            // instead.
            axisA = Vector3.Cross(dir, Vector3.up).normalized;
            if (axisA.sqrMagnitude < 0.0001f) axisA = Vector3.right;
            axisB = Vector3.Cross(dir, axisA).normalized;
            // A random starting roll of ±40° keeps consecutive crescents from looking identical.
            roll = UnityEngine.Random.Range(-40f, 40f);
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.positionCount = Points;
            core = Fx.NewLine(transform, "core");
            core.positionCount = Points;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / travel);
            Vector3 center = Vector3.Lerp(from, to, a);
            // The crescent spins at 140°/s around the flight direction, and u and v span its plane
            // at the current angle.
            float spin = (roll + t * 140f) * Mathf.Deg2Rad;
            Vector3 u = axisA * Mathf.Cos(spin) + axisB * Mathf.Sin(spin);
            Vector3 v = Vector3.Cross(dir, u);
            // The half-size grows from 0.4 to 0.9 over the first 0.15 seconds.
            float half = Mathf.Lerp(0.4f, 0.9f, Mathf.Clamp01(t / 0.15f));
            for (int i = 0; i < Points; i++)
            {
                float q = i / (float)(Points - 1);
                float ang = Mathf.Lerp(-80f, 80f, q) * Mathf.Deg2Rad;
                // The forward term bows the tips backward. At the middle (ang = 0) a point sits
                // 0.24 × half ahead of the centre, while at ±80° it sits about 0.26 × half behind.
                Vector3 pt = center + (u * Mathf.Sin(ang) + v * 0.15f * Mathf.Cos(ang * 2f)) * half
                    + dir * (Mathf.Cos(ang) - 0.6f) * half * 0.6f;
                core.SetPosition(i, pt);
                glow.SetPosition(i, pt);
            }
            // The width curve goes from zero at the first point to full width at the midpoint and
            // stays at full width after that, so only one tip of the core tapers.
            core.widthCurve = AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f);
            Fx.SetLine(core, Fx.UraharaHot, 1f, 0.12f);
            Fx.SetLine(glow, Fx.UraharaCrimson, 0.8f, 0.45f);
            // On arrival the sound, burst, ring, flash sphere and shake fire once, because the
            // GameObject is destroyed in the same frame.
            if (a >= 1f)
            {
                Fx.PlaySound(impact, to);
                SoulReaperDraw.Burst(to, Fx.UraharaCrimson, 50, 6f, 0.15f, 0.55f, 0f, Fx.UraharaHot);
                SoulReaperDraw.Ring(to, Vector3.up, 0.3f, radius * 1.2f, Fx.UraharaCrimson, 0.18f, 0.45f);
                SoulReaperDraw.Shape(PrimitiveType.Sphere, to, Quaternion.identity, Vector3.one * 0.3f, Vector3.one * radius * 2f,
                    new Color(1f, 0.3f, 0.35f, 0.5f), 0.3f, 0.1f);
                SoulReaperDraw.Shake(to, 14f, 0.3f);
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }

        private Vector3 from, to, dir, axisA, axisB;
        private float travel, radius, t, roll;
        private EventReference impact;
        private LineRenderer core, glow;
    }

    // A crimson net thrown in an arc from the caster that opens into a dome over the target area,
    // wobbles for the given seconds and then fades out. Silent.
    internal class UraharaNetFx : MonoBehaviour
    {
        /// <summary>
        /// The throw takes 0.3 s. The dome has 10 ribs of 12 points each and 3 horizontal rings.
        /// </summary>
        private const float Fling = 0.3f;
        private const int Ribs = 10;
        private const int Rings = 3;
        private const int Seg = 12;

        public void Init(Vector3 from, Vector3 center, float radius, float seconds)
        {
            this.from = from; this.center = center; this.radius = radius; this.seconds = seconds;
            for (int i = 0; i < Ribs; i++)
            {
                var r = Fx.NewLine(transform, "rib" + i);
                r.positionCount = Seg;
                ribs.Add(r);
            }
            for (int k = 0; k < Rings; k++)
            {
                var r = Fx.NewLine(transform, "ring" + k);
                r.loop = true;
                r.positionCount = 20;
                rings.Add(r);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        // Point on a dome over c of horizontal radius r and height h at angle ang, height fraction u.
        private Vector3 Dome(Vector3 c, float r, float h, float ang, float u)
        {
            // A height fraction of u = 0 gives the top of the dome, at zero radius and full
            // height. u = 1 gives the rim, at full radius and ground level.
            float rr = r * Mathf.Sin(u * Mathf.PI * 0.5f);
            float hh = h * Mathf.Cos(u * Mathf.PI * 0.5f);
            return c + new Vector3(Mathf.Cos(ang) * rr, hh, Mathf.Sin(ang) * rr);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The total life is the throw, plus seconds of holding, plus a 0.4-second fade.
            if (t >= Fling + seconds + 0.4f) { Destroy(gameObject); return; }
            float e = Mathf.Clamp01(t / Fling);
            // The centre follows a hop that peaks 1.2 above the straight line halfway through the
            // throw.
            Vector3 c = Vector3.Lerp(from, center, e) + Vector3.up * Mathf.Sin(e * Mathf.PI) * 1.2f; // thrown arc
            // The radius grows quadratically from 0.2 to the full radius. The height is capped at
            // 1.8, so radius 3 gives a height of 1.35 and radius 5 gives 1.8.
            float R = Mathf.Lerp(0.2f, radius, e * e);
            float H = Mathf.Lerp(0.2f, Mathf.Min(1.8f, radius * 0.45f), e);
            // Alpha stays at 1 until the hold ends, then falls linearly to 0 over 0.4 s.
            float alpha = t < Fling + seconds ? 1f : 1f - (t - Fling - seconds) / 0.4f;
            // The wobble swings brightness between 0.5 and 0.9 at 5 rad/s.
            float wob = 0.7f + Mathf.Sin(t * 5f) * 0.2f;
            for (int i = 0; i < Ribs; i++)
            {
                float ang = i / (float)Ribs * Mathf.PI * 2f;
                for (int j = 0; j < Seg; j++) ribs[i].SetPosition(j, Dome(c, R, H, ang, j / (float)(Seg - 1)));
                Fx.SetLine(ribs[i], Fx.UraharaCrimson, alpha * wob, 0.05f);
            }
            for (int k = 0; k < Rings; k++)
            {
                // The rings sit at height fractions 1/3.5, 2/3.5 and 3/3.5 (about 0.29, 0.57 and
                // 0.86), so none lies on the top or the rim.
                float u = (k + 1f) / (Rings + 0.5f);
                for (int j = 0; j < rings[k].positionCount; j++)
                    rings[k].SetPosition(j, Dome(c, R, H, j / (float)rings[k].positionCount * Mathf.PI * 2f, u));
                Fx.SetLine(rings[k], Fx.UraharaHot, alpha * wob * 0.8f, 0.035f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }

        private Vector3 from, center;
        private float radius, seconds, t;
        private readonly List<LineRenderer> ribs = new List<LineRenderer>();
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
    }

    // A wooden gate with a glowing veil; one per caster and id (placing again replaces it). Linking
    // makes the veil pulse and swirl and keeps the gate up for the link's duration.
    internal class UraharaGateFx : MonoBehaviour
    {
        /// <summary>
        /// Maps "caster:id" to a live gate. Entries can point at destroyed gates, which is why
        /// lookups also check for null.
        /// </summary>
        private static readonly Dictionary<string, UraharaGateFx> Active = new Dictionary<string, UraharaGateFx>();

        public static void Place(uint caster, int id, Vector3 at, float yaw, float seconds)
        {
            string key = caster + ":" + id;
            // Destroy is deferred, so the old gate's OnDestroy runs after the new gate has been
            // stored under the same key.
            if (Active.TryGetValue(key, out var old) && old != null) Destroy(old.gameObject);
            var g = new GameObject("MOD_UraharaGate").AddComponent<UraharaGateFx>();
            g.key = key;
            g.caster = caster;
            g.Init(at, yaw, seconds);
            Active[key] = g;
        }

        public static void Link(uint caster, float seconds)
        {
            foreach (var g in Active.Values)
                if (g != null && g.caster == caster)
                {
                    g.linked = true;
                    // Links every gate of this caster at once. A gate lives until one second past
                    // the later of its current end time and the link's end time.
                    g.until = Mathf.Max(g.until, Time.time + seconds + 1f);
                }
        }

        public static void Clear(uint caster, int id)
        {
            if (Active.TryGetValue(caster + ":" + id, out var g) && g != null)
            {
                // A burst is shown only when Fx.LineMaterial is set, matching the condition under
                // which Init builds the gate's visuals.
                if (Fx.LineMaterial != null)
                    SoulReaperDraw.Burst(g.transform.position + Vector3.up * 1.2f, Fx.UraharaGateGlow, 25, 2f, 0.1f, 0.6f);
                Destroy(g.gameObject);
            }
        }

        private void Init(Vector3 at, float yaw, float seconds)
        {
            transform.position = at;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            // The gate lives one second longer than requested.
            until = Time.time + seconds + 1f;
            // Without Fx.LineMaterial the gate builds no visuals and no swirl, but it still keeps
            // its timer and dictionary entry.
            if (Fx.LineMaterial != null)
            {
                // The wood material is handed to OwnedMaterials.Own, while the veil material is
                // destroyed here in OnDestroy.
                woodMat = OwnedMaterials.Own(this, Fx.Solid(Fx.UraharaWood, 0.05f, false));
                veilMat = SoulReaperDraw.Mat(new Color(Fx.UraharaGateGlow.r, Fx.UraharaGateGlow.g, Fx.UraharaGateGlow.b, 0.15f));
                if (woodMat != null)
                {
                    SoulReaperDraw.Piece(transform, PrimitiveType.Cylinder, new Vector3(-0.75f, 1.2f, 0f), new Vector3(0.12f, 1.2f, 0.12f), Vector3.zero, woodMat);
                    SoulReaperDraw.Piece(transform, PrimitiveType.Cylinder, new Vector3(0.75f, 1.2f, 0f), new Vector3(0.12f, 1.2f, 0.12f), Vector3.zero, woodMat);
                    SoulReaperDraw.Piece(transform, PrimitiveType.Cube, new Vector3(0f, 2.45f, 0f), new Vector3(1.9f, 0.12f, 0.16f), Vector3.zero, woodMat);
                    SoulReaperDraw.Piece(transform, PrimitiveType.Cube, new Vector3(0f, 2.15f, 0f), new Vector3(1.5f, 0.07f, 0.1f), Vector3.zero, woodMat);
                }
                SoulReaperDraw.Piece(transform, PrimitiveType.Cube, new Vector3(0f, 1.05f, 0f), new Vector3(1.38f, 2.05f, 0.02f), Vector3.zero, veilMat);
                swirl = Fx.NewParticles(transform, "swirl", 120, -0.05f);
                SoulReaperDraw.Burst(at + Vector3.up * 1.2f, Fx.UraharaGateGlow, 20, 2f, 0.1f, 0.5f);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (Time.time >= until) { Destroy(gameObject); return; }
            // The veil alpha is 0.12 while idle. When linked it pulses between 0.23 and 0.47 at 4
            // rad/s.
            float veil = linked ? 0.35f + Mathf.Sin(t * 4f) * 0.12f : 0.12f;
            if (veilMat != null)
                Fx.SetColor(veilMat, new Color(Fx.UraharaGateGlow.r, Fx.UraharaGateGlow.g, Fx.UraharaGateGlow.b, veil));
            // While linked there is a 50% chance per frame to emit a mote. Motes are placed on an
            // ellipse 0.55 wide and 0.85 tall in the gate's local plane, centred 1.05 up, and
            // drift through the gate at up to 0.3.
            if (linked && swirl != null && UnityEngine.Random.value < 0.5f)
            {
                float a = t * 4f + UnityEngine.Random.value * 6.28f;
                Vector3 lp = new Vector3(Mathf.Cos(a) * 0.55f, 1.05f + Mathf.Sin(a) * 0.85f, 0f);
                Fx.Emit(swirl, transform.TransformPoint(lp), transform.forward * UnityEngine.Random.Range(-0.3f, 0.3f),
                    UnityEngine.Random.Range(0.05f, 0.1f), 0.8f, Fx.UraharaGateGlow);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The entry is removed only if it still points to this gate, so replacing a gate does
            // not drop the new gate's entry.
            if (key != null && Active.TryGetValue(key, out var cur) && cur == this) Active.Remove(key);
            if (veilMat != null) Destroy(veilMat);
        }

        private string key;
        private uint caster;
        private float until, t;
        private bool linked;
        private Material veilMat, woodMat;
        private ParticleSystem swirl;
    }
}
