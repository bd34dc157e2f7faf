/*
 * GrayFx holds ice color constants and static entry points; each entry point creates a fresh
 * GameObject and adds an effect component whose Init sets it up. The lance, floor and shield
 * components extend JinwooKitFx: Init sets the inherited life, builds primitives and lines, and
 * calls Hook, and each Tick override compares the inherited t against life or its own timings.
 * GrayShieldFx keeps a static dictionary of one flower per pawn, so Begin, Blocked and End can
 * find the live flower, and its OnDestroy removes the entry only while it still points at itself.
 * The lance plays its impact burst and sound from OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Ice effects, visual only: GrayFx (static entry points), then the effect components.
    internal static class GrayFx
    {
        public static readonly Color Ice = new Color(0.62f, 0.86f, 1f, 1f);
        public static readonly Color Frost = new Color(0.94f, 0.98f, 1f, 1f);
        public static readonly Color DarkIce = new Color(0.08f, 0.12f, 0.24f, 1f);
        public static readonly Color DarkGlow = new Color(0.3f, 0.45f, 0.9f, 1f);

        // the ice lance: a cold crystal and a pale streak flying to the impact
        public static void Lance(Vector3 from, Vector3 to, float travel, bool dark,
            FMODUnity.EventReference impact)
        {
            // Nothing is created when Fx.LineMaterial is null; Floor and Devil check it too, and
            // Devil also skips a null pawn.
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_GrayLance").AddComponent<GrayLanceFx>().Init(from, to, travel, dark, impact);
        }

        // the frost floor, expanding from the cast and holding
        public static void Floor(Vector3 center, float radius, float seconds, bool dark)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_GrayFloor").AddComponent<GrayFloorFx>().Init(center, radius, seconds, dark);
        }

        // the ice bridge along the ground
        public static void Bridge(Vector3 start, Vector3 dir, float reach, float width, float seconds,
            Transform casterRoot)
        {
            // Unlike the other entry points, Bridge has no early-out check.
            new GameObject("MOD_GrayBridge").AddComponent<GrayBridgeFx>().Init(start, dir, reach, width,
                seconds, casterRoot);
        }

        // the Devil's Skin effect on the pawn while it's up
        public static void Devil(YAPYAP.Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_GrayDevil").AddComponent<GrayDevilFx>().Init(pawn, seconds);
        }
    }

    // cold crystal + pale trail from the wielder to the impact, then the ice burst
    internal class GrayLanceFx : JinwooKitFx
    {
        private Vector3 from, to;
        private float travel;
        private bool dark;
        private FMODUnity.EventReference impact;
        private Transform crystal;
        private LineRenderer trail;
        private bool landed;

        public void Init(Vector3 from, Vector3 to, float travel, bool dark, FMODUnity.EventReference impact)
        {
            this.from = from; this.to = to;
            this.travel = Mathf.Max(0.05f, travel);
            this.dark = dark; this.impact = impact;
            // The life runs 0.05 seconds past travel so the crystal reaches u = 1 before the
            // object ends; travel 0.4 gives a life of 0.45.
            life = this.travel + 0.05f;
            transform.position = from;
            Vector3 d = to - from;
            // A zero-length flight keeps the identity rotation instead of calling LookRotation
            // with a zero vector.
            transform.rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d.normalized) : Quaternion.identity;
            crystal = new GameObject("crystal").transform;
            crystal.SetParent(transform, false);
            Material iceM = Mat(dark ? new Color(GrayFx.DarkIce.r, GrayFx.DarkIce.g, GrayFx.DarkIce.b, 0.85f)
                : new Color(GrayFx.Ice.r, GrayFx.Ice.g, GrayFx.Ice.b, 0.85f));
            Material frostM = Mat(new Color(GrayFx.Frost.r, GrayFx.Frost.g, GrayFx.Frost.b, 0.9f));
            // The crystal is a long shaft behind, a short tip ahead and a knob at the rear, each
            // turned 45 degrees about the flight axis.
            Part(crystal, PrimitiveType.Cube, new Vector3(0f, 0f, -0.25f), new Vector3(0.09f, 0.09f, 1f),
                new Vector3(0f, 0f, 45f), iceM);
            Part(crystal, PrimitiveType.Cube, new Vector3(0f, 0f, 0.32f), new Vector3(0.06f, 0.06f, 0.3f),
                new Vector3(0f, 0f, 45f), frostM);
            Part(crystal, PrimitiveType.Cube, new Vector3(0f, 0f, -0.7f), new Vector3(0.14f, 0.14f, 0.14f),
                new Vector3(45f, 0f, 45f), iceM);
            trail = Line("trail", 2, false);
            Hook();
        }

        protected override void Tick(float k)
        {
            float u = Mathf.Clamp01(t / travel);
            Vector3 p = Vector3.Lerp(from, to, u);
            transform.position = p;
            // The crystal spins 540 degrees per second around its flight axis.
            crystal.localRotation = Quaternion.Euler(0f, 0f, t * 540f);
            // The trail runs from the point 60 percent of the way from the start to the crystal,
            // so it lengthens as the lance flies.
            trail.SetPosition(0, Vector3.Lerp(from, p, 0.6f));
            trail.SetPosition(1, p);
            Fx.SetLine(trail, dark ? GrayFx.DarkGlow : GrayFx.Frost, 0.5f, 0.05f);
        }

        protected override void OnDestroy()
        {
            // The burst and sound play at the target from OnDestroy, so they also fire at `to` if
            // the lance is destroyed before arriving.
            if (!landed)
            {
                landed = true;
                JinwooKitBurstFx.Play(to, 0.7f, dark ? GrayFx.DarkGlow : GrayFx.Ice,
                    GrayFx.Frost, 12, false);
                Fx.PlaySound(impact, to);
            }
            // The base OnDestroy must still run after the impact.
            base.OnDestroy();
        }
    }

    // a frost sheet expanding from the cast + a rim ring, holding for `seconds`, cracking off
    internal class GrayFloorFx : JinwooKitFx
    {
        private Vector3 center;
        private float radius;
        private bool dark;
        private Transform sheet;
        private Material sheetMat;
        private List<LineRenderer> cracks = new List<LineRenderer>();
        private List<Vector3[]> crackPts = new List<Vector3[]>();
        private LineRenderer rim;
        private ParticleSystem glints;
        private float nextGlint;

        public void Init(Vector3 center, float radius, float seconds, bool dark)
        {
            // The lifted center is used by the sheet, rim, cracks and glints alike.
            this.center = center + Vector3.up * 0.03f;
            this.radius = radius;
            this.dark = dark;
            life = seconds;
            transform.position = this.center;
            Color c = dark ? GrayFx.DarkIce : GrayFx.Ice;
            sheetMat = Mat(new Color(c.r, c.g, c.b, 0.45f));
            sheet = Part(transform, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.1f, 0.01f, 0.1f),
                Vector3.zero, sheetMat);
            rim = Line("rim", 48, true);
            // Nine cracks are spread evenly, 40 degrees apart, each with up to 0.2 radians of
            // jitter.
            for (int i = 0; i < 9; i++)
            {
                LineRenderer l = Line("crack" + i, 6, false);
                cracks.Add(l);
                float off = i / 9f * Mathf.PI * 2f + Random.Range(-0.2f, 0.2f);
                // jagged polyline from center out
                Vector3[] pts = new Vector3[6];
                for (int k = 0; k < 6; k++)
                {
                    // Point k lies at radius * k / 5, so pts[5] is on the rim. Dividing the
                    // angular jitter by the distance keeps the sideways wobble near 0.25 units:
                    // with radius 5, point 5 gets at most 0.05 radians.
                    float ang = off + (k == 0 ? 0f : Random.Range(-0.25f, 0.25f)) / Mathf.Max(0.5f, radius * k / 5f);
                    pts[k] = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * (radius * k / 5f);
                }
                crackPts.Add(pts);
            }
            glints = Fx.NewParticles(transform, "glints", 80, -0.05f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The sheet grows over the first 0.4 seconds and fades over the final 0.8 seconds of
            // life.
            float grow = Mathf.Clamp01(t / 0.4f);
            float fade = Mathf.Clamp01((life - t) / 0.8f);
            // Ease-out radius: at t 0.2, grow is 0.5 and r is 0.75 of the radius.
            float r = radius * (1f - (1f - grow) * (1f - grow));
            sheet.localScale = new Vector3(r * 2f, 0.01f, r * 2f);
            Color ic = dark ? GrayFx.DarkIce : GrayFx.Ice;
            Fx.SetColor(sheetMat, new Color(ic.r, ic.g, ic.b, 0.45f * fade));
            JinwooKitFx.Ring(rim, center, Vector3.right, Vector3.forward, r, 0f);
            Fx.SetLine(rim, dark ? GrayFx.DarkGlow : GrayFx.Frost, 0.8f * fade, 0.06f);
            for (int i = 0; i < cracks.Count; i++)
            {
                LineRenderer l = cracks[i];
                Vector3[] pts = crackPts[i];
                // Cracks scale linearly with grow rather than eased, so they trail the sheet's
                // edge while it expands.
                for (int p = 0; p < pts.Length; p++) l.SetPosition(p, center + pts[p] * grow + Vector3.up * 0.01f);
                Fx.SetLine(l, GrayFx.Frost, 0.55f * fade, 0.025f);
            }
            // Glints spawn every 0.08 seconds while fade stays above 0.2, so they stop in the last
            // 0.16 seconds.
            if (glints != null && Time.time >= nextGlint && fade > 0.2f)
            {
                nextGlint = Time.time + 0.08f;
                Vector2 c2 = Random.insideUnitCircle * r;
                Fx.Emit(glints, center + new Vector3(c2.x, 0.05f, c2.y), Vector3.up * 0.3f,
                    Random.Range(0.04f, 0.09f), 0.6f, GrayFx.Frost);
            }
        }
    }

    // an eight-petal flower held out front of the caster: eight petals around a center,
    // slow-spinning, plus an aura ring - all as real geometry.
    // One flower per pawn at a time.
    internal class GrayShieldFx : JinwooKitFx
    {
        private YAPYAP.Pawn pawn;
        private Transform flower;
        private LineRenderer halo;
        private List<Material> petals = new List<Material>();
        private bool dark;
        private float flash;
        /// <summary>
        /// Tracks the live flower per pawn; entries are replaced by Begin and removed in OnDestroy.
        /// </summary>
        private static readonly Dictionary<YAPYAP.Pawn, GrayShieldFx> Active =
            new Dictionary<YAPYAP.Pawn, GrayShieldFx>();

        public static void Begin(YAPYAP.Pawn pawn, float seconds, bool dark)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            GrayShieldFx prev;
            // Any earlier flower for this pawn is destroyed so only one shows.
            if (Active.TryGetValue(pawn, out prev) && prev != null) Destroy(prev.gameObject);
            GrayShieldFx f = new GameObject("MOD_GrayShield").AddComponent<GrayShieldFx>();
            // The new flower is registered right away; the old one's OnDestroy sees it is no
            // longer the entry and leaves the new one in place.
            Active[pawn] = f;
            f.Init(pawn, seconds, dark);
        }

        // the shield blocked a hit (or broke): a bright burst at the flower + a flash
        public static void Blocked(YAPYAP.Pawn pawn, Vector3 at, bool broke)
        {
            // The burst plays even when no flower is found; a break is larger, at scale 1.4 with
            // 30 pieces.
            JinwooKitBurstFx.Play(at, broke ? 1.4f : 0.7f, GrayFx.Ice, GrayFx.Frost, broke ? 30 : 10, false);
            GrayShieldFx f;
            if (pawn != null && Active.TryGetValue(pawn, out f) && f != null)
            {
                f.flash = 1f;
                // On a break the flower is removed immediately after the flash.
                if (broke) Destroy(f.gameObject);
            }
        }

        public static void End(YAPYAP.Pawn pawn)
        {
            GrayShieldFx f;
            if (pawn != null && Active.TryGetValue(pawn, out f) && f != null)
            {
                JinwooKitBurstFx.Play(f.flower.position, 0.8f, GrayFx.Ice, GrayFx.Frost, 12, false);
                Destroy(f.gameObject);
            }
        }

        private void Init(YAPYAP.Pawn pawn, float seconds, bool dark)
        {
            this.pawn = pawn;
            this.dark = dark;
            // The extra 0.5 seconds is the fade window that Tick uses at the end.
            life = seconds + 0.5f;
            flower = new GameObject("flower").transform;
            flower.SetParent(transform, false);
            Color ic = dark ? GrayFx.DarkIce : GrayFx.Ice;
            for (int i = 0; i < 8; i++)
            {
                Material m = Mat(new Color(ic.r, ic.g, ic.b, 0.6f));
                petals.Add(m);
                Transform p = new GameObject("petal" + i).transform;
                p.SetParent(flower, false);
                p.localRotation = Quaternion.Euler(0f, 0f, i * 45f);
                Part(p, PrimitiveType.Sphere, new Vector3(0f, 0.42f, 0f), new Vector3(0.36f, 0.62f, 0.05f),
                    Vector3.zero, m);
            }
            Material center = Mat(new Color(GrayFx.Frost.r, GrayFx.Frost.g, GrayFx.Frost.b, 0.85f));
            // The center material goes last; Tick's loop stops before it, so only the petals take
            // the flash and fade colors.
            petals.Add(center);
            Part(flower, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.3f, 0.3f, 0.1f),
                Vector3.zero, center);
            halo = Line("halo", 40, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // The flower faces the pawn's flattened forward, falling back to world forward when
            // that is near zero.
            Vector3 f = JinwooKit.Flat(pawn.transform.forward);
            if (f.sqrMagnitude < 0.0001f) f = Vector3.forward;
            f.Normalize();
            float grow = Mathf.Clamp01(t / 0.3f);
            // The flower floats 0.95 ahead of the pawn and 1.1 up, and it pops in over 0.3
            // seconds.
            transform.position = pawn.transform.position + f * 0.95f + Vector3.up * 1.1f;
            transform.rotation = Quaternion.LookRotation(f);
            flower.localScale = Vector3.one * grow;
            flower.localRotation = Quaternion.Euler(0f, 0f, t * 20f);
            // A flash decays at 4 per second, going from 1 to 0 in 0.25 seconds.
            flash = Mathf.Max(0f, flash - Time.deltaTime * 4f);
            Color ic = Color.Lerp(dark ? GrayFx.DarkIce : GrayFx.Ice, GrayFx.Frost, flash);
            // The fade starts once t passes the requested seconds, because life was extended by
            // 0.5.
            float fade = Mathf.Clamp01((life - t) / 0.5f);
            for (int i = 0; i < petals.Count - 1; i++)
                Fx.SetColor(petals[i], new Color(ic.r, ic.g, ic.b, 0.6f * fade));
            JinwooKitFx.Ring(halo, transform.position, transform.right, transform.up, 0.95f * grow, t);
            Fx.SetLine(halo, dark ? GrayFx.DarkGlow : GrayFx.Frost, 0.5f * fade + flash * 0.5f, 0.04f);
        }

        protected override void OnDestroy()
        {
            // The entry is removed only if it is still this flower, so a replacement registered by
            // Begin survives.
            if (pawn != null && Active.TryGetValue(pawn, out GrayShieldFx me) && me == this)
                Active.Remove(pawn);
            base.OnDestroy();
        }
    }

}
