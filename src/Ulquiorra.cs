/*
 * Draws the green visuals for a set of moves: a flying shot, a pulsing ground line, an eye over
 * another player, threads spiralling around a body, and a spear that gathers, flies and explodes
 * into a dome. Each component is added to a GameObject and set up by its Init, which has to run
 * before the first Update because Update reads the renderers, targets and timers Init fills in.
 * From then on each Update redraws everything from elapsed time and destroys its own GameObject
 * once its time runs out, its pawn is gone or its projectile arrives. Four of the five also
 * subscribe Kill to RoundEvents.Started and Ended and unsubscribe in OnDestroy, so a round change
 * removes them.
 */
using System;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A green shot that flies from the cast point to the target with a short streak behind it,
    // then plays the impact sound and bursts where it lands.
    internal class UlquiorraBalaFx : MonoBehaviour
    {
        public void Init(Vector3 from, Vector3 to, EventReference impact)
        {
            this.from = from; this.to = to; this.impact = impact;
            // Flight time is the distance divided by 60, clamped to 0.02–2 seconds: 30 units gives
            // 0.5 s and 600 units is capped at 2 s. A zero distance still gives 0.02, so Update
            // never divides by zero.
            travel = Mathf.Clamp(Vector3.Distance(from, to) / 60f, 0.02f, 2f);
            mat = Fx.Tinted(new Color(0.55f, 1f, 0.7f, 0.95f));
            shot = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.22f, 0.22f, 0.32f),
                Vector3.zero, mat).transform;
            Vector3 d = to - from;
            // LookRotation needs a non-zero direction, so a shot whose start and end coincide
            // keeps the identity rotation.
            transform.rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d.normalized) : Quaternion.identity;
            streak = OrihimeKit.Line(transform, "streak", 2, false);
            transform.position = from;
        }

        void Update()
        {
            t += Time.deltaTime;
            // a is the fraction of the path covered, from 0 to 1. It reaches exactly 1 on the
            // frame that ends the flight.
            float a = Mathf.Clamp01(t / travel);
            Vector3 pos = Vector3.Lerp(from, to, a);
            transform.position = pos;
            // The streak's tail trails the head by a fifth of the path and is clamped to the
            // start, so it grows out from the cast point during the first 20% of the flight.
            streak.SetPosition(0, Vector3.Lerp(from, to, Mathf.Max(0f, a - 0.2f)));
            streak.SetPosition(1, pos);
            Fx.SetLine(streak, Fx.UlquiorraGreen, 0.8f, 0.1f);
            // The impact sound and burst happen only once, because the GameObject is destroyed on
            // the same frame and Update does not run again.
            if (a >= 1f)
            {
                Fx.PlaySound(impact, to);
                OrihimeBurstFx.Spawn(to, 0.6f, Fx.UlquiorraPale, Fx.UlquiorraGreen, 0.3f);
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // The tinted material made in Init belongs to this effect, so it is destroyed here
            // together with it.
            if (mat != null) Destroy(mat);
        }

        private Vector3 from, to;
        private float travel, t;
        private EventReference impact;
        private Material mat;
        private Transform shot;
        private LineRenderer streak;
    }

    // A straight ground line with a slow pulse; fades in, fades out over its last two seconds and
    // dies with the round.
    internal class UlquiorraPathFx : MonoBehaviour
    {
        public void Init(Vector3 a, Vector3 b, float seconds)
        {
            line = Fx.NewLine(transform, "path");
            // Each path gets its own material, and OnDestroy destroys it through sharedMaterial.
            line.sharedMaterial = MinatoOverlay.Make(Color.white);
            line.SetPosition(0, a);
            line.SetPosition(1, b);
            life = seconds;
            until = Time.time + seconds;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// The check relies on Unity's overloaded null test, so a round event that reaches an
        /// already destroyed component does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (Time.time >= until) { Destroy(gameObject); return; }
            // The brightness is a fade-out over the last 2 seconds multiplied by a fade-in over
            // the first 0.5 seconds. With seconds = 5, both t = 0.25 and 1 s left give 0.5, and
            // the middle of the life gives 1.
            float a = Mathf.Clamp01((until - Time.time) / 2f) * Mathf.Clamp01(t / 0.5f);
            // The brightness pulses between 0.30 and 0.60 at 3 rad/s, about one cycle every 2.1 s,
            // before the fade is applied.
            Fx.SetLine(line, Fx.UlquiorraGreen, (0.45f + Mathf.Sin(t * 3f) * 0.15f) * a, 0.07f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (line != null && line.sharedMaterial != null) Destroy(line.sharedMaterial);
        }

        private LineRenderer line;
        private float until, life, t;
    }

    // A green eye drawn above another player's head, facing the camera and scaled with distance.
    // Hidden for the local player; fades out over its last moments.
    internal class UlquiorraEyeFx : MonoBehaviour
    {
        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn; until = Time.time + seconds;
            // The material must exist before the three Line calls, because Line assigns it to each
            // renderer. All three lids therefore share one material, which OnDestroy destroys.
            mat = MinatoOverlay.Make(Color.white);
            upper = Line("upper", 10, false); lower = Line("lower", 10, false);
            pupil = Line("pupil", 12, true);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        /// <summary>
        /// Creates a child line that uses the shared eye material, with a fixed point count and
        /// optional closing.
        /// </summary>
        private LineRenderer Line(string name, int n, bool loop)
        {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = mat;
            lr.positionCount = n;
            lr.loop = loop;
            return lr;
        }

        void Update()
        {
            // On the local player's own pawn the eye removes itself on its first frame, so only
            // other players ever see it.
            if (pawn == null || pawn.IsDead || Time.time >= until || pawn.isLocalPlayer)
            {
                Destroy(gameObject);
                return;
            }
            var cam = Camera.main;
            Vector3 c = pawn.transform.position + Vector3.up * 2.6f;
            Vector3 right = cam != null ? cam.transform.right : Vector3.right;
            Vector3 up = cam != null ? cam.transform.up : Vector3.up;
            // The eye scales with camera distance at 0.03 per unit, clamped to 0.25–1.5. At 20
            // units it is 0.6, and with no main camera it falls back to 0.4.
            float size = cam != null ? Mathf.Clamp(Vector3.Distance(cam.transform.position, c) * 0.03f, 0.25f, 1.5f) : 0.4f;
            for (int i = 0; i < 10; i++)
            {
                float u = (i / 9f - 0.5f) * 2f; // -1..1 along the lid
                // The parabola peaks at 0.45 of the size in the middle and drops to 0 at both
                // ends, so the upper and lower lids meet at the corners.
                float curl = (1f - u * u) * 0.45f;
                upper.SetPosition(i, c + right * u * size + up * curl * size);
                lower.SetPosition(i, c + right * u * size - up * curl * size);
            }
            OrihimeKit.Ring(pupil, c, right, up, 0.2f * size);
            // The eye fades linearly over its last 1.5 seconds. The line widths below are 0.1 and
            // 0.12 times the size.
            float fade = Mathf.Clamp01((until - Time.time) / 1.5f);
            Fx.SetLine(upper, Fx.UlquiorraGreen, fade, 0.05f * size * 2f);
            Fx.SetLine(lower, Fx.UlquiorraGreen, fade, 0.05f * size * 2f);
            Fx.SetLine(pupil, Fx.UlquiorraPale, fade, 0.06f * size * 2f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null) Destroy(mat);
        }

        private Pawn pawn;
        private float until;
        private LineRenderer upper, lower, pupil;
        private Material mat;
    }

    // Three thin threads spiralling up around a body, dimmer for the local player in first person,
    // with a few slow motes drifting up. Silent.
    internal class UlquiorraStitchFx : MonoBehaviour
    {
        /// <summary>
        /// Holds three threads of 30 points each, which Update redraws as a helix every frame.
        /// </summary>
        private readonly LineRenderer[] threads = new LineRenderer[3];

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn; until = Time.time + seconds;
            for (int i = 0; i < 3; i++) threads[i] = OrihimeKit.Line(transform, "thread" + i, 30, false);
            motes = Fx.NewParticles(transform, "motes", 150, -0.1f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            // The threads are drawn at 0.2 instead of 0.55 brightness only when the player is
            // looking out from inside this body in first person.
            bool mine = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            Vector3 p = pawn.transform.position;
            for (int ti = 0; ti < 3; ti++)
            {
                var lr = threads[ti];
                for (int i = 0; i < 30; i++)
                {
                    float u = i / 29f;
                    // Each thread winds two full turns (4π) from bottom to top and rotates at 2, 3
                    // or 4 rad/s. The threads are offset from each other by 2.1 rad so they do not
                    // overlap.
                    float a = u * Mathf.PI * 4f + t * (2f + ti) + ti * 2.1f;
                    float h = 0.2f + u * 1.6f;
                    // The radius is 0.45 with a ±0.05 ripple that runs along the thread over time,
                    // and the height goes from 0.2 to 1.8 above the pawn.
                    lr.SetPosition(i, p + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (0.45f + Mathf.Sin(u * 7f + t * 4f) * 0.05f)
                        + Vector3.up * h);
                }
                Fx.SetLine(lr, Fx.UlquiorraGreen, mine ? 0.2f : 0.55f, 0.02f);
            }
            // A 40% chance per frame means the mote rate depends on the frame rate. Each mote
            // appears at 0.2–1.8 height, scattered within 0.35, and drifts upward.
            if (UnityEngine.Random.value < 0.4f)
                Fx.Emit(motes, p + Vector3.up * UnityEngine.Random.Range(0.2f, 1.8f) + UnityEngine.Random.insideUnitSphere * 0.35f,
                    Vector3.up * 0.2f, 0.06f, 0.6f, Fx.UlquiorraPale);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }

        private Pawn pawn;
        private float until, t;
        private ParticleSystem motes;
    }

    // The Lanza: a green spear forms beside the caster during the hold, flies to the target and on
    // impact plays its sound and grows a fading dome with crackling arcs.
    internal class UlquiorraLanzaFx : MonoBehaviour
    {
        /// <summary>
        /// Runs in three phases: gathering for hold seconds, flying for travel seconds, then a
        /// 1.1-second explosion. The arcs stay hidden until the impact.
        /// </summary>
        public void Init(Pawn caster, Vector3 from, Vector3 to, float hold, float travel, float radius, EventReference impact)
        {
            this.caster = caster; this.from = from; this.to = to;
            this.hold = hold; this.travel = travel; this.radius = radius; this.impact = impact;
            shaft = OrihimeKit.Line(transform, "shaft", 2, false);
            for (int i = 0; i < bolts.Length; i++) bolts[i] = OrihimeKit.Line(transform, "bolt" + i, 8, false);
            for (int i = 0; i < arcs.Length; i++)
            {
                arcs[i] = OrihimeKit.Line(transform, "arc" + i, 8, false);
                arcs[i].enabled = false;
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (!exploded)
            {
                Vector3 dir = (to - from).normalized;
                // While gathering, the spear grows around a point 1.6 up and 0.3 to the caster's
                // right, reaching 2.4 in length at g = 1. If the caster is gone it forms at the
                // start point instead.
                if (t < hold)
                {
                    // Gathering beside the caster.
                    Vector3 back = caster != null ? caster.transform.position + Vector3.up * 1.6f + caster.transform.right * 0.3f : from;
                    float g = Mathf.Clamp01(t / hold);
                    Vector3 tip = back + dir * 1.2f * g;
                    Draw(back - dir * 1.2f * g, tip, g);
                    return;
                }
                float a = Mathf.Clamp01((t - hold) / travel);
                Vector3 mid = Vector3.Lerp(from, to, a);
                // In flight the spear is a fixed 2.4 long, and its tip sits on the interpolated
                // point.
                Draw(mid - dir * 2.4f, mid, 1f);
                // The exploded flag makes this switch run once. It hides the spear, shows the
                // arcs, and creates the dome at zero scale for the explosion phase to grow.
                if (a >= 1f)
                {
                    exploded = true;
                    boomT = 0f;
                    shaft.enabled = false;
                    foreach (var l in bolts) l.enabled = false;
                    foreach (var l in arcs) l.enabled = true;
                    Fx.PlaySound(impact, to);
                    Fx.GamePoof(to, radius * 0.5f);
                    domeMat = Fx.Tinted(new Color(0.6f, 1f, 0.7f, 0.5f));
                    dome = Fx.Part(transform, PrimitiveType.Sphere, to, Vector3.zero, Vector3.zero, domeMat).transform;
                    OrihimeBurstFx.Spawn(to, radius, Color.white, Fx.UlquiorraGreen, 1f);
                }
                return;
            }
            boomT += Time.deltaTime;
            // e goes from 0 to 1 over 1.1 seconds of explosion.
            float e = boomT / 1.1f;
            if (e >= 1f) { Destroy(gameObject); return; }
            // Ease out to the full radius while fading.
            float R = radius * (1f - (1f - e) * (1f - e));
            // The scale is doubled because R is a radius and the sphere's scale is its diameter.
            dome.localScale = Vector3.one * R * 2f;
            Fx.SetColor(domeMat, new Color(0.6f, 1f, 0.7f, 0.45f * (1f - e)));
            for (int i = 0; i < arcs.Length; i++)
            {
                // Each arc picks a new random end on the sphere of radius R every frame, so the
                // arcs flicker. Their bends are jittered by up to 0.05 R.
                Vector3 end = to + UnityEngine.Random.onUnitSphere * R;
                for (int j = 0; j < 8; j++)
                    arcs[i].SetPosition(j, Vector3.Lerp(to, end, j / 7f) + UnityEngine.Random.insideUnitSphere * 0.25f * R * 0.2f);
                Fx.SetLine(arcs[i], Fx.UlquiorraPale, 1f - e, 0.06f);
            }
        }

        /// <summary>
        /// Draws the shaft and three jittered bolts between back and tip. Their alpha is scaled by
        /// a, which is the growth fraction while gathering and 1 in flight.
        /// </summary>
        private void Draw(Vector3 back, Vector3 tip, float a)
        {
            shaft.SetPosition(0, back);
            shaft.SetPosition(1, tip);
            Fx.SetLine(shaft, Fx.UlquiorraGreen, 0.95f * a, 0.12f);
            foreach (var bolt in bolts)
            {
                for (int j = 0; j < 8; j++)
                    bolt.SetPosition(j, Vector3.Lerp(back, tip, j / 7f) + UnityEngine.Random.insideUnitSphere * 0.12f);
                Fx.SetLine(bolt, Fx.UlquiorraPale, 0.8f * a, 0.03f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (domeMat != null) Destroy(domeMat);
        }

        private Pawn caster;
        private Vector3 from, to;
        private float hold, travel, radius, t, boomT;
        private EventReference impact;
        private bool exploded;
        private LineRenderer shaft;
        private readonly LineRenderer[] bolts = new LineRenderer[3], arcs = new LineRenderer[6];
        private Transform dome;
        private Material domeMat;
    }
}
