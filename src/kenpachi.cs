/*
 * Melee-style visuals for one character, each a component with its own timer that destroys its
 * GameObject when done. KenpachiCleaveFx draws five parallel arcs along a swing curve each frame.
 * Once the swing completes, it calls Land once, which spawns a separate crack object driven by
 * KenpachiCrackFade plus bursts and a shake. KenpachiPressureFx, KenpachiBellsFx and
 * KenpachiAuraFx follow the pawn and end on a fixed Life, an until timestamp, or the pawn's death.
 * The non-bankai aura launches a KenpachiFlungFx patch. Every component except the crack and the
 * patch also dies on round start or end and unhooks those handlers in OnDestroy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using static JujutsuWand.Fx;
using static JujutsuWand.SoulReaperDraw;

namespace JujutsuWand
{
    /// One overhead swing: layered arcs sweeping from above his head down ahead of him, then a crack where it lands.
    internal class KenpachiCleaveFx : MonoBehaviour
    {
        private const int Points = 22;
        private const float Swing = 0.16f;
        private const float Life = 0.75f;
        private Vector3 feet;
        private Vector3 dir;
        private Vector3 side;
        private float reach;
        private float width;
        private Color core;
        private Color edge;
        private float t;
        private bool landed;
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();

        public void Init(Vector3 feet, Vector3 dir, float reach, float width, bool raging)
        {
            this.feet = feet;
            this.dir = dir;
            // The horizontal perpendicular to the swing direction, used to spread the parallel
            // arcs sideways.
            side = Vector3.Cross(Vector3.up, dir).normalized;
            this.reach = reach;
            this.width = width;
            // Raging swings get a warm core and red edges; otherwise pale and gold.
            core = raging ? new Color(1f, 0.75f, 0.6f, 1f) : KenpachiPale;
            edge = raging ? KenpachiRed : KenpachiGold;
            for (int i = 0; i < 5; i++)
            {
                LineRenderer arc = NewLine(transform, "arc" + i);
                // Only the middle arc (index 2) uses LineMaterial and is drawn as the bright core.
                arc.sharedMaterial = i == 2 ? LineMaterial : SoftLine;
                arc.positionCount = Points;
                arcs.Add(arc);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        /// <summary>
        /// u runs from 0 to 1 along the swing. The angle goes from -20° (tilted back behind the
        /// head) to 110° (past horizontal, ahead and downward), around a pivot 1.5 above the feet.
        /// With reach 4, u = 1 lands about 3.57 ahead and 1.30 below the pivot, roughly 0.2 above
        /// the feet.
        /// </summary>
        private Vector3 SwingPoint(float u, float lateral)
        {
            float angle = Mathf.Lerp(-20f, 110f, u) * Mathf.Deg2Rad;
            Vector3 pivot = feet + Vector3.up * 1.5f;
            float length = Mathf.Lerp(1.4f, reach * 0.95f, u);
            return pivot + (Vector3.up * Mathf.Cos(angle) + dir * Mathf.Sin(angle)) * length + side * lateral;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            float grow = Mathf.Clamp01(t / Swing);
            // Full strength during the swing, then a linear fall to 0 at Life.
            float fade = t < Swing ? 1f : 1f - (t - Swing) / (Life - Swing);

            for (int i = 0; i < arcs.Count; i++)
            {
                // Arc indices 0 to 4 map to offsets from -0.36 × width to +0.36 × width, centred
                // on the middle arc.
                float offset = (i - 2) * width * 0.18f;
                LineRenderer arc = arcs[i];
                for (int j = 0; j < Points; j++)
                {
                    // This u only scales the sideways offset, so the arcs fan out toward the
                    // leading end.
                    float u = grow * j / (Points - 1f);
                    // The drawn band covers at most the last 0.55 of the sweep. At grow 1 it spans
                    // 0.45 to 1, so the start of the arc slides off as it lands.
                    float tail = Mathf.Max(0f, grow - 0.55f);
                    arc.SetPosition(j, SwingPoint(Mathf.Lerp(tail, grow, j / (Points - 1f)), offset * Mathf.Lerp(0.6f, 1f, u)));
                }
                bool middle = i == 2;
                SetLine(arc, middle ? core : edge, fade * (middle ? 1f : 0.55f), middle ? 0.18f : 0.5f);
            }

            // The landed flag keeps Land to a single call, on the first frame the swing is
            // complete.
            if (!landed && grow >= 1f) Land();
        }

        private void Land()
        {
            landed = true;
            // Both ends of the crack are searched for ground from half a metre up and lifted 0.04
            // to sit just above it.
            Vector3 from = Combat.GroundBelow(feet + dir * 0.8f + Vector3.up * 0.5f, null, 3f) + Vector3.up * 0.04f;
            Vector3 to = Combat.GroundBelow(feet + dir * reach + Vector3.up * 0.5f, null, 3f) + Vector3.up * 0.04f;
            GameObject holder = Holder("KenpachiCrack", from, 2.2f);
            LineRenderer crack = NewLine(holder.transform, "crack");
            // TransformZ with the transform pitched 90° about X makes the line lie flat on the
            // ground instead of turning toward the camera.
            crack.alignment = LineAlignment.TransformZ;
            crack.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // About three points per unit of reach, clamped to between 4 and 40. For example,
            // reach 4 gives 12 points.
            Vector3[] points = new Vector3[Mathf.Clamp(Mathf.RoundToInt(reach * 3f), 4, 40)];
            Jagged(points, from, to, 0.25f);
            // Heights are reset to a straight slope from from.y to to.y, replacing whatever height
            // Jagged gave each point.
            for (int i = 0; i < points.Length; i++)
                points[i].y = Mathf.Lerp(from.y, to.y, i / (points.Length - 1f));
            crack.positionCount = points.Length;
            crack.SetPositions(points);
            holder.AddComponent<KenpachiCrackFade>().Init(crack);
            Burst(to + Vector3.up * 0.3f, new Color(0.55f, 0.5f, 0.42f, 0.8f), 40, 4f, 0.35f, 0.9f, 0.5f);
            Burst(to + Vector3.up * 0.3f, edge, 20, 6f, 0.12f, 0.4f);
            Fx.Shake(to, 16f, 0.45f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// The ground crack: opens quickly, holds, then fades out.
    internal class KenpachiCrackFade : MonoBehaviour
    {
        private LineRenderer lr;
        private float t;

        public void Init(LineRenderer lr)
        {
            this.lr = lr;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The width opens from 0 to 0.12 over 0.15 s.
            float open = Mathf.Clamp01(t / 0.15f);
            // Alpha holds until 1.4 s, then falls linearly to 0 at 2.2 s. The clamp below keeps it
            // from going negative, but nothing here destroys the object.
            float fade = t < 1.4f ? 1f : 1f - (t - 1.4f) / 0.8f;
            SetLine(lr, KenpachiCrack, Mathf.Clamp01(fade) * 0.9f, 0.12f * open);
        }
    }

    /// Spiritual pressure erupting around his feet: gold flames, swirling tongues and pulsing rings.
    internal class KenpachiPressureFx : MonoBehaviour
    {
        private const float Life = 1.8f;
        private Pawn caster;
        private Vector3 feet;
        private float radius;
        private float t;
        private int pulses;
        private ParticleSystem flame;
        private readonly List<LineRenderer> tongues = new List<LineRenderer>();

        public void Init(Pawn caster, Vector3 feet, float radius)
        {
            this.caster = caster;
            this.feet = feet;
            this.radius = radius;
            flame = NewParticles(transform, "flame", 400, -0.4f);
            for (int i = 0; i < 8; i++)
            {
                LineRenderer tongue = NewLine(transform, "tongue" + i);
                tongue.sharedMaterial = SoftLine;
                tongue.positionCount = 6;
                tongues.Add(tongue);
            }
            Fx.Shake(feet, radius * 1.5f, 0.5f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            // Re-anchors to the caster each frame so the effect travels with them.
            if (caster != null) feet = caster.transform.position;
            // Full strength until 1.2 s, then a fade reaching 0 at Life (1.8 s).
            float fade = t < 1.2f ? 1f : 1f - (t - 1.2f) / 0.6f;

            // Ten flame particles per frame, only during the first 1.3 s, on a ring 0.4 to 1 out
            // from the feet.
            if (flame != null && t < 1.3f)
                for (int i = 0; i < 10; i++)
                {
                    float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    Vector3 pos = feet + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * UnityEngine.Random.Range(0.4f, 1f);
                    Emit(flame, pos, Vector3.up * UnityEngine.Random.Range(4f, 9f),
                        UnityEngine.Random.Range(0.2f, 0.45f), UnityEngine.Random.Range(0.4f, 0.8f),
                        UnityEngine.Random.value < 0.7f ? KenpachiGold : KenpachiPale);
                }

            for (int i = 0; i < tongues.Count; i++)
            {
                // Eight tongues are evenly spaced and the whole set turns at 2 rad/s.
                float a = i / (float)tongues.Count * Mathf.PI * 2f + t * 2f;
                LineRenderer tongue = tongues[i];
                // The height flickers between 1.7 and 3.3.
                float length = 2.5f + Mathf.Sin(t * 13f + i) * 0.8f;
                for (int j = 0; j < 6; j++)
                {
                    float u = j / 5f;
                    // This local radius hides the field. Each tongue narrows from 0.9 at its base
                    // to 0.25 at its tip, while the field radius is used only for the pulse rings.
                    float radius = Mathf.Lerp(0.9f, 0.25f, u);
                    float wave = Mathf.Sin(t * 20f + j * 1.3f + i) * 0.12f;
                    tongue.SetPosition(j, feet + new Vector3(Mathf.Cos(a + wave), 0f, Mathf.Sin(a + wave)) * radius
                        + Vector3.up * u * length);
                }
                SetLine(tongue, KenpachiGold, fade * 0.7f, 0.18f);
            }

            // Fires at t = 0, 0.35 and 0.7, giving three pulses, at most one per frame.
            if (pulses < 3 && t >= pulses * 0.35f)
            {
                pulses++;
                Ring(feet + Vector3.up * 0.1f, Vector3.up, 0.6f, radius, KenpachiGold, 0.22f, 0.8f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// Four bells hanging around his head, swinging, with a faint ring every second.
    internal class KenpachiBellsFx : MonoBehaviour
    {
        private readonly Transform[] bells = new Transform[4];
        private readonly LineRenderer[] cords = new LineRenderer[4];
        private Pawn pawn;
        private float until;
        private float t;
        private float nextRing;
        private Material mat;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Lifetime is an absolute Time.time deadline rather than a counted Life, checked in
            // Update.
            until = Time.time + seconds;
            mat = Mat(KenpachiGold);
            for (int i = 0; i < bells.Length; i++)
            {
                bells[i] = Piece(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.075f, Vector3.zero, mat);
                cords[i] = NewLine(transform, "cord" + i);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }

            Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
            // In the local player's own first-person view, bells and cords are hidden so they
            // don't block the camera.
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            for (int i = 0; i < bells.Length; i++)
            {
                // Four bells 90° apart, shifted 0.4 rad.
                float a = i * Mathf.PI * 0.5f + 0.4f;
                // The whole vector is scaled by 0.16, so each hook point is 0.16 out from the head
                // and only 0.0288 above it.
                Vector3 square = head + new Vector3(Mathf.Cos(a), 0.18f, Mathf.Sin(a)) * 0.16f;
                float swing = Mathf.Sin(t * 14f + i * 2f) * 0.05f;
                // Each bell hangs 0.13 below its hook and swings outward between -0.03 and 0.07.
                Vector3 pos = square + Vector3.down * 0.13f + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (0.02f + swing);
                bells[i].gameObject.SetActive(!firstPerson);
                bells[i].position = pos;
                cords[i].enabled = !firstPerson;
                cords[i].SetPosition(0, square);
                cords[i].SetPosition(1, pos);
                SetLine(cords[i], new Color(0.3f, 0.25f, 0.2f, 1f), 1f, 0.012f);
            }

            // nextRing starts at 0, so the first chime plays on the first frame and then once per
            // second.
            if (Time.time >= nextRing)
            {
                nextRing = Time.time + 1f;
                Ring(head, Vector3.up, 0.3f, 3.2f, KenpachiGold, 0.07f, 0.7f);
                Burst(head + Vector3.up * 0.1f, KenpachiPale, 6, 1.2f, 0.06f, 0.4f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null) Destroy(mat);
        }
    }

    /// Wisps rising around him; in bankai also a red ring on the ground and stray slashes.
    internal class KenpachiAuraFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private bool bankai;
        private float radius;
        private float t;
        private float nextSlash;
        private ParticleSystem wisps;
        private LineRenderer ring;

        public void Init(Pawn pawn, float seconds, bool bankai, float radius)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            this.bankai = bankai;
            this.radius = radius;
            wisps = NewParticles(transform, "wisps", 300, -0.3f);
            // A point about one unit above the pawn's position, used as the centre of the opening
            // burst.
            Vector3 c = pawn.transform.position + Vector3.up;
            if (bankai)
            {
                // The ground ring line exists only in bankai. Update returns before touching it
                // otherwise.
                ring = NewLine(transform, "ring");
                ring.sharedMaterial = SoftLine;
                ring.loop = true;
                ring.positionCount = 40;
                Ring(pawn.transform.position + Vector3.up * 0.1f, Vector3.up, 0.5f, 9f, KenpachiRed, 0.35f, 0.9f);
                Burst(c, KenpachiRed, 60, 7f, 0.25f, 0.8f, 0f, KenpachiDark);
                Fx.Shake(c, 20f, 0.6f);
            }
            else
            {
                // The eyepatch rip: gold burst plus the patch itself spinning off and falling.
                Burst(c + Vector3.up * 0.5f, KenpachiGold, 40, 5f, 0.18f, 0.7f);
                Material black = Mat(new Color(0.08f, 0.08f, 0.08f, 1f));
                // The patch is only thrown if the material was created.
                if (black != null)
                {
                    Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
                    GameObject holder = Holder("KenpachiPatch", head, 1.2f);
                    Piece(holder.transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.07f, 0.06f, 0.015f), Vector3.zero, black);
                    // Launch velocity is facing plus 1.4 up plus up to 0.4 of random jitter.
                    // KenpachiFlungFx multiplies it by 2.2, so the upward part starts near 3.1.
                    holder.AddComponent<KenpachiFlungFx>().Init(head, Bones.Facing(pawn) * 1f + Vector3.up * 1.4f
                        + UnityEngine.Random.insideUnitSphere * 0.4f, black);
                }
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            Vector3 c = pawn.transform.position;

            // Fewer wisps (one per frame instead of three) while the local player is in first
            // person.
            int count = pawn.isLocalPlayer && Bones.InFirstPerson(pawn) ? 1 : 3;
            for (int i = 0; i < count && wisps != null; i++)
            {
                Vector3 pos = c + new Vector3(UnityEngine.Random.Range(-0.45f, 0.45f), UnityEngine.Random.Range(0.1f, 1.8f),
                    UnityEngine.Random.Range(-0.45f, 0.45f));
                Color col = bankai
                    ? (UnityEngine.Random.value < 0.65f ? KenpachiRed : KenpachiDark)
                    : (UnityEngine.Random.value < 0.7f ? KenpachiGold : KenpachiPale);
                Emit(wisps, pos, Vector3.up * UnityEngine.Random.Range(1.5f, 3.5f), UnityEngine.Random.Range(0.12f, 0.3f),
                    UnityEngine.Random.Range(0.35f, 0.7f), col);
            }

            if (!bankai) return;

            // Ring alpha pulses between 0.3 and 0.8.
            float fade = 0.55f + Mathf.Sin(t * 6f) * 0.25f;
            // The ring is rebuilt each frame at the current radius so it follows the pawn.
            for (int i = 0; i < ring.positionCount; i++)
            {
                float a = i / (float)ring.positionCount * Mathf.PI * 2f;
                ring.SetPosition(i, c + Vector3.up * 0.06f + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius);
            }
            SetLine(ring, KenpachiRed, fade, 0.12f);

            // A stray slash every 0.5 s, the first on the first frame. Each lands within ±0.5 ×
            // radius sideways and -0.15 to 0.25 × radius vertically around a point one unit up.
            if (Time.time >= nextSlash)
            {
                nextSlash = Time.time + 0.5f;
                Vector3 at = c + Vector3.up * 1f + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-0.3f, 0.5f),
                    UnityEngine.Random.Range(-1f, 1f)) * radius * 0.5f;
                Slash(at, UnityEngine.Random.onUnitSphere, new Color(1f, 0.7f, 0.6f, 1f), KenpachiRed, 0.9f, 1, 2);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// The torn eyepatch tumbling away under gravity.
    internal class KenpachiFlungFx : MonoBehaviour
    {
        private Vector3 pos;
        private Vector3 vel;
        private Vector3 spin;
        private Material mat;

        public void Init(Vector3 from, Vector3 velocity, Material mat)
        {
            pos = from;
            // Integrated by hand each frame: gravity at 9.8 and a random spin of up to 900°/s per
            // axis. Nothing here stops or removes it.
            vel = velocity * 2.2f;
            spin = UnityEngine.Random.insideUnitSphere * 900f;
            this.mat = mat;
        }

        private void Update()
        {
            vel += Vector3.down * 9.8f * Time.deltaTime;
            pos += vel * Time.deltaTime;
            transform.position = pos;
            transform.Rotate(spin * Time.deltaTime);
        }

        /// <summary>
        /// Destroys the material handed over in Init, which the aura created for the patch.
        /// </summary>
        private void OnDestroy() { if (mat != null) Destroy(mat); }
    }
}
