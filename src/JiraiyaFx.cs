/*
 * Three self-contained visual effects and one head-collider lookup, each effect living on its own
 * GameObject and cleaning up its materials in OnDestroy. The oil fire is placed with Init, then
 * Update fades its ground discs in and out and emits flame and smoke particles by rate until it
 * destroys itself. The hair barrier and the toad mask are started through static Begin methods
 * that keep one live instance per pawn in a dictionary and lengthen that instance instead of
 * stacking a second one. Each frame their LateUpdate re-anchors to the pawn and animates growth
 * and fade, and the mask re-queries JiraiyaHead.Find every 1.5 s to sit on the head collider.
 */
using System.Collections.Generic;
using YAPYAP;
using UnityEngine;
using Mirror;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using UnityEngine.Rendering.Universal;

namespace JujutsuWand
{
    // -------------------------------------------------------------------------
    // Burning oil patch on the ground.
    // -------------------------------------------------------------------------
    internal class JiraiyaFirePatchFx : MonoBehaviour
    {
        private Vector3 center;
        /// <summary>
        /// seconds is the burn length; t is time since the burn started and is negative during the
        /// start delay.
        /// </summary>
        private float radius, seconds, t;
        /// <summary>
        /// Fractional emission counts carried between frames, so low per-frame rates still emit
        /// over time.
        /// </summary>
        private float flameAcc, smokeAcc;
        private ParticleSystem flames, smoke;
        private Light light;
        private Material glowMat, charMat, oilMat;

        /// <summary>
        /// Materials start at alpha 0, so the patch stays invisible until Update raises the alphas.
        /// </summary>
        public void Init(Vector3 center, float radius, float seconds, float delay)
        {
            this.center = center;
            this.radius = radius;
            this.seconds = seconds;
            // A delay of 0.5 gives t = -0.5; Update returns early until t passes 0.
            t = -Mathf.Max(0f, delay);
            transform.position = center;
            glowMat = Fx.Tinted(new Color(1f, 0.45f, 0.08f, 0f));
            charMat = Fx.Tinted(new Color(0.04f, 0.03f, 0.02f, 0f));
            oilMat = Fx.Tinted(new Color(0.3f, 0.15f, 0.03f, 0f));
            // The glow disc is 2*radius wide and sits 0.01 above the 1.8*radius char disc, which
            // shows as a darker centre inside a glowing rim.
            Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.035f, new Vector3(radius * 2f, 0.004f, radius * 2f), Vector3.zero, glowMat);
            Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.025f, new Vector3(radius * 1.8f, 0.003f, radius * 1.8f), Vector3.zero, charMat);
            for (int i = 0; i < 7; i++)
            {
                // Seven oil blobs inside 75% of the radius. Their size factor is radius/3.5
                // clamped to 0.4–2, so radius 7 gives 2 and radius 1 gives 0.4.
                Vector2 p = Random.insideUnitCircle * radius * 0.75f;
                Fx.Part(transform, PrimitiveType.Sphere, new Vector3(p.x, 0.03f, p.y),
                    new Vector3(Random.Range(0.5f, 1.3f), 0.02f, Random.Range(0.4f, 1.1f)) * Mathf.Clamp(radius / 3.5f, 0.4f, 2f),
                    new Vector3(0f, Random.Range(0f, 180f), 0f), oilMat);
            }

            flames = Fx.NewParticles(transform, "flames", 1600, -0.35f);
            var f = flames.sizeOverLifetime; f.enabled = true;
            // Flame particles shrink from full size to a quarter over their lifetime.
            f.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.25f));
            smoke = Fx.NewParticles(transform, "smoke", 300, -0.05f);
            var s = smoke.sizeOverLifetime; s.enabled = true;
            // Smoke particles grow from 0.6 to 1.6 times their start size.
            s.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            var go = new GameObject("glow");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.up * 0.9f;
            // Light range grows with the patch: radius 2 gives 2*2.5+3 = 8.
            light = Fx.AddLight(go, new Color(1f, 0.55f, 0.2f), radius * 2.5f + 3f);
        }

        private void Update()
        {
            float dt = Time.deltaTime; t += dt;
            // The char and oil alpha reaches zero at seconds+1.2, so the object outlives it by 0.1
            // s before it is destroyed.
            if (t > seconds + 1.3f) { Destroy(gameObject); return; }
            if (t < 0f) return;

            // env ramps up over the first 0.35 s and down over the last second. With seconds=5 and
            // t=4.5, env = 1*0.5 = 0.5.
            float env = Mathf.Clamp01(t / 0.35f) * Mathf.Clamp01(seconds - t);
            // char ramps in over 0.5 s and fades out 1.2 s later than env, so the scorch stays
            // after the flames stop.
            float char_ = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01(seconds + 1.2f - t);
            // Glow alpha flickers between 85% and 100% of 0.28*env.
            Fx.SetColor(glowMat, new Color(1f, 0.45f, 0.08f, 0.28f * env * (0.85f + 0.15f * Mathf.Sin(t * 13f))));
            Fx.SetColor(charMat, new Color(0.04f, 0.03f, 0.02f, 0.5f * char_));
            Fx.SetColor(oilMat, new Color(0.3f, 0.15f, 0.03f, 0.55f * char_));

            // At full env the rate is 55*radius per second. Radius 2 at 60 fps adds about 1.83 per
            // frame: the integer part is emitted and the fraction is kept, so frames alternate
            // between 1 and 2 flames.
            flameAcc += dt * 55f * radius * env;
            int n = (int)flameAcc; flameAcc -= n;
            for (int i = 0; i < n; i++)
            {
                Vector2 p = Random.insideUnitCircle * radius;
                // center01 is 1 at the middle and 0 at the rim; the 0.1 floor avoids dividing by
                // zero for a zero radius.
                float center01 = 1f - p.magnitude / Mathf.Max(0.1f, radius);
                Vector3 pos = center + new Vector3(p.x, 0.08f, p.y);
                // Flames near the centre can rise faster and start larger than those at the edge.
                Vector3 vel = Vector3.up * Random.Range(1.2f, 2.8f + 1.5f * center01) + Random.insideUnitSphere * 0.3f;
                // Colour split: 35% FireCore, 40% FireGlow, 25% FireDeep.
                float k = Random.value;
                Fx.Emit(flames, pos, vel, Random.Range(0.3f, 0.7f) * (0.7f + 0.6f * center01), Random.Range(0.35f, 0.8f),
                    k < 0.35f ? Fx.FireCore : (k < 0.75f ? Fx.FireGlow : Fx.FireDeep));
            }
            // Smoke uses the same accumulator scheme at 7*radius per second and spawns 1.2 above
            // the ground.
            smokeAcc += dt * 7f * radius * env;
            n = (int)smokeAcc; smokeAcc -= n;
            for (int i = 0; i < n; i++)
            {
                Vector2 p = Random.insideUnitCircle * radius * 0.8f;
                Fx.Emit(smoke, center + new Vector3(p.x, 1.2f, p.y), Vector3.up * Random.Range(0.6f, 1.2f) + Random.insideUnitSphere * 0.3f,
                    Random.Range(0.6f, 1.4f), Random.Range(1.2f, 2f), new Color(0.12f, 0.1f, 0.09f, 0.45f));
            }
            // Intensity wanders between 2.8 and 3.7 via Perlin noise and is scaled by env, so the
            // light dies with the flames.
            if (light != null) light.intensity = (2.8f + 0.9f * Mathf.PerlinNoise(t * 7f, 0.3f)) * env;
        }

        /// <summary>
        /// These materials were built in Init for this patch alone and are released with it.
        /// </summary>
        private void OnDestroy()
        {
            if (glowMat != null) Destroy(glowMat);
            if (charMat != null) Destroy(charMat);
            if (oilMat != null) Destroy(oilMat);
        }
    }

    // -------------------------------------------------------------------------
    // Hair barrier: a dark shell studded with white needles around the pawn.
    // -------------------------------------------------------------------------
    internal class JiraiyaJizoFx : MonoBehaviour
    {
        /// <summary>
        /// The shell centre is raised by ShellB (see the Part call in Init), so the bottom of the
        /// ellipsoid meets the pawn's feet.
        /// </summary>
        private const float ShellA = 0.62f;   // ellipsoid half-extents:
        private const float ShellB = 0.98f;   // taller than wide.
        private const int Strands = 18;

        /// <summary>
        /// One barrier per pawn. An entry is removed once its barrier starts retracting or is
        /// destroyed, so Begin only ever extends a barrier that is still up.
        /// </summary>
        private static readonly Dictionary<Pawn, JiraiyaJizoFx> Active = new Dictionary<Pawn, JiraiyaJizoFx>();
        private Pawn pawn;
        /// <summary>
        /// endAt stays -1 while the barrier is up; once set to t, retraction timing is measured
        /// from it.
        /// </summary>
        private float duration, t, endAt = -1f;
        private Transform root, shell;
        private readonly List<Transform> spikes = new List<Transform>();
        private readonly List<Vector3> spikeScales = new List<Vector3>();
        private readonly List<LineRenderer> strands = new List<LineRenderer>();
        private readonly List<Vector3> strandEnds = new List<Vector3>();
        /// <summary>
        /// Shared buffer of 10 points reused for every strand each frame.
        /// </summary>
        private readonly Vector3[] curve = new Vector3[10];
        private Material hairMat, spikeMat;
        private ParticleSystem bits;

        /// <summary>Re-activating under an intact hair barrier extends it.</summary>
        public static void Begin(Pawn pawn, float duration, float reach)
        {
            JiraiyaJizoFx prev;
            // Extends only a live, non-retracting barrier, to at least t+duration from now. With
            // prev.t=3, prev.duration=5 and duration=4, it becomes max(5, 7) = 7.
            if (Active.TryGetValue(pawn, out prev) && prev != null && prev.endAt < 0f)
            {
                prev.duration = Mathf.Max(prev.duration, prev.t + duration);
                return;
            }
            // Otherwise a new barrier replaces the entry. A retracting one keeps running on its
            // own until it destroys itself.
            JiraiyaJizoFx fx = new GameObject("MOD_NeedleJizo").AddComponent<JiraiyaJizoFx>();
            fx.Init(pawn, duration);
            Active[pawn] = fx;
        }

        private void Init(Pawn pawn, float duration)
        {
            this.pawn = pawn;
            this.duration = duration;
            hairMat = Fx.Solid(Fx.JiraiyaHair, 0.1f, false);
            JiraiyaMeshes.Shiny(hairMat, 0.35f, 0f);
            // The needles (white steel) sheathing the barrier.
            spikeMat = Fx.Solid(new Color(0.98f, 0.98f, 0.95f, 1f), 0.22f, false);
            JiraiyaMeshes.Shiny(spikeMat, 0.55f, 0f);

            root = new GameObject("jizo").transform;
            root.SetParent(transform, false);
            // The shell is created at zero scale; LateUpdate sizes it with fade.
            shell = Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, ShellB, 0f), Vector3.zero, Vector3.zero, hairMat).transform;

            // Spikes: a Fibonacci sphere, clipped at the bottom.
            float golden = Mathf.PI * (3f - Mathf.Sqrt(5f));
            // Points are spread on a unit sphere with the golden angle. y runs from about 0.991
            // down, and the y < -0.55 cut drops i ≥ 85, leaving 85 spikes.
            const int spikeCount = 110;
            for (int i = 0; i < spikeCount; i++)
            {
                float y = 1f - 2f * (i + 0.5f) / spikeCount;
                if (y < -0.55f) continue; // no spikes on the lower part
                float ring = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
                float ang = i * golden;
                Vector3 dir = new Vector3(Mathf.Cos(ang) * ring, y, Mathf.Sin(ang) * ring);
                // dir is stretched onto the ellipsoid and raised by ShellB to match the shell.
                Vector3 pos = new Vector3(dir.x * ShellA, dir.y * ShellB + ShellB, dir.z * ShellA);
                // Dividing by the half-extents gives the ellipsoid's surface normal, so spikes
                // stand perpendicular to the stretched shell rather than radially.
                Vector3 outward = new Vector3(dir.x / ShellA, dir.y / ShellB, dir.z / ShellA).normalized;
                float len = Random.Range(0.28f, 0.52f);
                float r = Random.Range(0.045f, 0.07f);
                // Each cone base is sunk 0.04 into the shell. It starts at zero scale, and its
                // final scale is stored in spikeScales for LateUpdate.
                GameObject sp = JiraiyaMeshes.ConePart(root, pos - outward * 0.04f,
                    Quaternion.FromToRotation(Vector3.up, outward),
                    Vector3.zero, spikeMat);
                spikes.Add(sp.transform);
                spikeScales.Add(new Vector3(r * 2f, len, r * 2f));
            }

            // Hair strands running from the head out to the shell.
            for (int i = 0; i < Strands; i++)
            {
                // Without a line material no strands are made at all.
                if (Fx.LineMaterial == null) break;
                LineRenderer s = Fx.NewLine(transform, "strand");
                s.positionCount = curve.Length;
                s.numCapVertices = 2;
                s.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.4f);
                strands.Add(s);
                // Strands are spaced evenly around the shell, each jittered by up to 0.3 of a
                // slot.
                float ang = (i + Random.Range(-0.3f, 0.3f)) / Strands * Mathf.PI * 2f;
                float y = Random.Range(-0.35f, 0.75f);
                float ring = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
                // Strand ends lie on the shell surface at a random height.
                strandEnds.Add(new Vector3(Mathf.Cos(ang) * ring * ShellA, y * ShellB + ShellB, Mathf.Sin(ang) * ring * ShellA));
            }

            if (Fx.LineMaterial != null)
                bits = Fx.NewParticles(transform, "bits", 200, 0.4f);
            Place();
        }

        /// <summary>
        /// Pawn height scale clamped to 0.2–3. Once the pawn is gone, the last applied root scale
        /// is reused.
        /// </summary>
        private float Scale()
        {
            if (pawn == null) return root.localScale.x;
            return Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
        }

        /// <summary>
        /// Follows the pawn's position and yaw only, so the barrier stays upright.
        /// </summary>
        private void Place()
        {
            if (pawn == null) return;
            root.position = pawn.transform.position;
            root.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);
            root.localScale = Vector3.one * Scale();
        }

        // Soft "pop" for the spikes.
        private static float BackOut(float x)
        {
            // Eases from 0 at x=0 to 1 at x=1 with an overshoot: x=0.7 gives about 1.08.
            x = Mathf.Clamp01(x);
            float c = x - 1f;
            return 1f + 2.7f * c * c * c + 1.7f * c * c;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            // Ending is triggered once: the pawn is gone, is dead, or time is up. Setting endAt
            // blocks re-entry, and removing the entry lets a later Begin start a fresh barrier.
            if (endAt < 0f && (pawn == null || pawn.IsDead || t >= duration))
            {
                endAt = t;
                JiraiyaJizoFx cur;
                if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
                // A burst of 40 hair-coloured particles marks the barrier breaking.
                for (int i = 0; i < 40; i++)
                    Fx.Emit(bits, root.position + Vector3.up * Random.Range(0.2f, 1.8f) * Scale() + Random.insideUnitSphere * 0.5f,
                        Random.insideUnitSphere * 2f, Random.Range(0.03f, 0.07f), Random.Range(0.4f, 0.8f), Fx.JiraiyaHair);
            }

            Place();

            // Strands ease out to full length over 0.55 s; the shell smoothsteps in between 0.2
            // and 0.6 s.
            float grow = Mathf.Clamp01(t / 0.55f);
            grow = 1f - (1f - grow) * (1f - grow);          // strands grow out
            float fade = Mathf.Clamp01((t - 0.2f) / 0.4f);
            fade = fade * fade * (3f - 2f * fade);          // smoothstep: shell expands
            // Spikes pop between 0.45 and 0.75 s, after the shell is mostly out.
            float pop = BackOut((t - 0.45f) / 0.3f);        // spikes pop after the shell is out
            if (t < 0.45f) pop = 0f;

            if (endAt >= 0f)
            {
                // Retraction: spikes retract first, then the shell and strands shrink away.
                float z = Mathf.Clamp01((t - endAt) / 0.5f);
                // During the 0.5 s retraction the spikes reach zero after 0.25 s. At z=0.25, pop
                // is halved while fade and grow keep 75%.
                pop *= 1f - Mathf.Clamp01(z * 2f);
                fade *= 1f - z;
                grow *= 1f - z;
                // The object is destroyed exactly 0.5 s after endAt.
                if (z >= 1f) { Destroy(gameObject); return; }
            }

            shell.localScale = new Vector3(ShellA * 2f, ShellB * 2f, ShellA * 2f) * fade;
            for (int i = 0; i < spikes.Count; i++)
            {
                Transform s = spikes[i];
                if (s == null) continue;
                // Each spike breathes ±4% in scale, with a per-index phase offset so they don't
                // pulse together.
                float shimmer = 1f + 0.04f * Mathf.Sin(t * 9f + i);
                s.localScale = spikeScales[i] * Mathf.Max(0f, pop) * shimmer;
            }

            // Strands are hidden in first person or once the pawn is gone.
            bool fp = pawn == null || Bones.InFirstPerson(pawn);
            float size = Scale();
            // Strands start 0.12*size above the head bone, or at a fixed height above the root
            // without a pawn.
            Vector3 hips = pawn != null ? Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.12f * size
                                        : root.position + Vector3.up * 1.8f * size;
            for (int i = 0; i < strands.Count; i++)
            {
                LineRenderer s = strands[i];
                if (s == null) continue;
                if (fp || grow <= 0.01f) { s.enabled = false; continue; }
                s.enabled = true;
                Vector3 end = root.TransformPoint(strandEnds[i]);
                Vector3 push = DomainHelpers.Flat(end - hips);
                // The control point of a quadratic Bézier, pushed horizontally 35% toward the
                // strand end and lifted, so strands arch up and out.
                Vector3 peak = hips + push * 0.35f * size + Vector3.up * 0.2f * size;
                for (int k = 0; k < curve.Length; k++)
                {
                    // u stops at grow rather than 1, so only the first part of the curve is drawn
                    // and the strand extends outward as it grows. At grow=0.5 the tip is the
                    // curve's midpoint.
                    float u = grow * k / (curve.Length - 1);
                    Vector3 a = Vector3.Lerp(hips, peak, u), b = Vector3.Lerp(peak, end, u);
                    curve[k] = Vector3.Lerp(a, b, u);
                }
                s.SetPositions(curve);
                // Strand alpha drops from 0.95 to 0.38 as the shell fills in.
                Fx.SetLine(s, Fx.JiraiyaHair, 0.95f * (1f - fade * 0.6f), 0.045f * size);
            }
        }

        /// <summary>
        /// Removes the entry only if it still points at this instance, so a newer barrier for the
        /// same pawn stays registered.
        /// </summary>
        private void OnDestroy()
        {
            JiraiyaJizoFx cur;
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
            if (hairMat != null) Destroy(hairMat);
            if (spikeMat != null) Destroy(spikeMat);
        }
    }

    // -------------------------------------------------------------------------
    // Toad face mask drawn on the pawn's own head.
    // -------------------------------------------------------------------------
    internal static class JiraiyaHead
    {
        // The closest enabled, non-trigger collider to a point just above the head bone,
        // within 0.32 of the pawn's scale.
        public static Collider Find(Pawn pawn)
        {
            // Any exception, or a pawn without a PuppetMaster, yields null; callers fall back to
            // the head bone.
            try
            {
                PuppetMaster pm = pawn != null && pawn.View != null ? pawn.View.PuppetMaster : null;
                if (pm == null) return null;
                float size = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
                Vector3 neckish = Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.08f * size;
                Collider best = null;
                // The search radius starts at 0.32*size and tightens to each closer hit. Distance
                // is taken from the collider's bounds centre.
                float bestDist = 0.32f * size;
                foreach (Collider col in pm.GetComponentsInChildren<Collider>())
                {
                    if (col == null || !col.enabled || col.isTrigger) continue;
                    float d = (col.bounds.center - neckish).magnitude;
                    // The comparison is strict, so on equal distances the collider found first is
                    // kept.
                    if (d >= bestDist) continue;
                    bestDist = d;
                    best = col;
                }
                return best;
            }
            catch (System.Exception) { return null; }
        }
    }

    internal class JiraiyaSageFaceFx : MonoBehaviour
    {
        /// <summary>
        /// One mask per pawn. Unlike the barrier, Begin extends any live mask, because the mask has
        /// no retraction phase.
        /// </summary>
        private static readonly Dictionary<Pawn, JiraiyaSageFaceFx> Active = new Dictionary<Pawn, JiraiyaSageFaceFx>();
        private Pawn pawn;
        private Transform face;
        private readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// until is an absolute Time.time; t is elapsed time, used only for the fade-in.
        /// </summary>
        private float until, t;
        // The head collider is looked up again every 1.5 s rather than every frame.
        private float nextMeasure;
        private Collider headCollider;

        public static void Begin(Pawn pawn, float duration)
        {
            JiraiyaSageFaceFx cur;
            if (Active.TryGetValue(pawn, out cur) && cur != null)
            {
                // Extends to the later end time; it never shortens.
                cur.until = Mathf.Max(cur.until, Time.time + duration);
                return;
            }
            JiraiyaSageFaceFx fx = new GameObject("MOD_ToadFace").AddComponent<JiraiyaSageFaceFx>();
            fx.pawn = pawn;
            fx.until = Time.time + duration;
            // Build runs before the mask is registered and leaves the face hidden until LateUpdate
            // shows it.
            fx.Build();
            Active[pawn] = fx;
        }

        /// <summary>
        /// Every material made here is tracked so OnDestroy can release it.
        /// </summary>
        private Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            mats.Add(m);
            return m;
        }

        private void Build()
        {
            Material skin = Mat(new Color(0.86f, 0.56f, 0.45f, 1f), 0.08f);
            Material line = Mat(new Color(0.46f, 0.27f, 0.16f, 1f), 0.04f);
            Material iris = Mat(new Color(0.88f, 0.34f, 0.1f, 1f), 0.3f);
            Material pupil = Mat(new Color(0.26f, 0.08f, 0.06f, 1f), 0f);

            // Face parts use local +z as forward and are sized for a head radius of 0.12, which
            // LateUpdate scales from.
            face = new GameObject("face").transform;
            face.SetParent(transform, false);
            Fx.Part(face, PrimitiveType.Sphere, new Vector3(0f, -0.005f, 0.035f), new Vector3(0.085f, 0.07f, 0.085f), Vector3.zero, skin);
            Fx.Part(face, PrimitiveType.Sphere, new Vector3(0f, -0.022f, 0.072f), new Vector3(0.06f, 0.052f, 0.05f), Vector3.zero, skin);

            // Warts across the brow and the front of the face.
            foreach (Vector3 w in new Vector3[]
            {
                new Vector3(0.03f, 0.016f, 0.062f), new Vector3(-0.026f, -0.008f, 0.07f),
                new Vector3(0.012f, -0.038f, 0.074f), new Vector3(-0.012f, 0.026f, 0.06f)
            })
            {
                Fx.Part(face, PrimitiveType.Sphere, w, Vector3.one * Random.Range(0.013f, 0.019f), Vector3.zero, line);
            }

            // Warts along the sides of the face.
            foreach (Vector3 w in new Vector3[]
            {
                new Vector3(0.075f, -0.03f, -0.005f), new Vector3(-0.072f, -0.035f, -0.006f),
                new Vector3(0.085f, 0.008f, -0.012f), new Vector3(-0.06f, -0.055f, -0.004f)
            })
            {
                Fx.Part(face, PrimitiveType.Sphere, w, Vector3.one * Random.Range(0.012f, 0.017f), Vector3.zero, line);
            }

            // Toad eyes: two tilted orange bars per side, and a dark mark below each.
            for (int i = -1; i <= 1; i += 2)
            {
                float x = i * 0.047f;
                Fx.Part(face, PrimitiveType.Cube, new Vector3(x, 0.042f, 0.008f),
                    new Vector3(0.062f, 0.014f, 0.012f), new Vector3(0f, 0f, i * -12f), iris);
                Fx.Part(face, PrimitiveType.Cube, new Vector3(i * 0.052f, 0.006f, 0.006f),
                    new Vector3(0.05f, 0.012f, 0.012f), new Vector3(0f, 0f, i * 10f), iris);
                Fx.Part(face, PrimitiveType.Cube, new Vector3(i * 0.068f, -0.058f, 0f),
                    new Vector3(0.032f, 0.007f, 0.01f), new Vector3(0f, 0f, i * 20f), pupil);
            }

            // Mouth: a wide thin slit at the bottom.
            Fx.Part(face, PrimitiveType.Cube, new Vector3(0f, -0.066f, 0.01f),
                new Vector3(0.11f, 0.008f, 0.01f), Vector3.zero, pupil);

            face.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // fp is true when the pawn is not in first person; only then is the mask shown and
            // positioned.
            bool fp = !Bones.InFirstPerson(pawn);
            if (face.gameObject.activeSelf != fp) face.gameObject.SetActive(fp);
            if (!fp) return;

            float size = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // nextMeasure starts at 0, so the first visible frame looks up the collider
            // immediately.
            if (Time.time >= nextMeasure)
            {
                nextMeasure = Time.time + 1.5f;
                headCollider = JiraiyaHead.Find(pawn);
            }
            Vector3 center;
            float radius;
            // The enabled check runs every frame because the cached collider can be up to 1.5 s
            // old.
            if (headCollider != null && headCollider.enabled)
            {
                // Centre on the head collider and take its shortest extent as the radius.
                Bounds b = headCollider.bounds;
                center = b.center;
                // The shortest bounds extent, clamped to 0.07–0.3 times size: a 0.4 extent at size
                // 1 gives 0.3.
                radius = Mathf.Clamp(Mathf.Min(b.extents.x, Mathf.Min(b.extents.y, b.extents.z)), 0.07f * size, 0.3f * size);
            }
            else
            {
                // No collider: fall back to a point just above the head bone.
                center = Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.08f * size;
                radius = 0.12f * size;
            }
            Vector3 forward = Bones.Facing(pawn);
            // Follow only half of the pawn's pitch so the mask stays mostly level.
            forward = Vector3.Slerp(DomainHelpers.Flat(forward), forward, 0.5f).normalized;
            // Fades in over 0.5 s and out over the final 0.5 s before until.
            float fade = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01((until - Time.time) / 0.5f);
            // Pushed out along forward by the radius, so the mask sits on the front of the head.
            face.position = center + forward * radius;
            face.rotation = Quaternion.LookRotation(forward, Vector3.up);
            // Scale follows the radius (0.18 gives 1.5, clamped to 0.5–2.5). The 0.01 floor keeps
            // the scale from reaching zero.
            face.localScale = Vector3.one * Mathf.Clamp(radius / 0.12f, 0.5f, 2.5f) * Mathf.Max(0.01f, fade);
        }

        private void OnDestroy()
        {
            JiraiyaSageFaceFx cur;
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this)
                Active.Remove(pawn);
            // Materials built in Build belong to this mask and go with it.
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }
}
