/*
 * Client-side mirror effects: GaucheLook builds a framed oval mirror with a sweeping glint, and
 * each MonoBehaviour here animates itself in Update until its own timer ends. Every effect
 * subscribes Kill to RoundEvents.Started and Ended and unsubscribes in OnDestroy, so a round
 * change clears anything still running. Materials made at runtime are collected in per-effect
 * lists, or a single field, and destroyed in OnDestroy. Shield, scout and ring effects end by
 * calling Fx.GaucheShards at their mirrors, and a shattered shield also fires Fx.GaucheRay. The
 * shield keeps a static table keyed by netId, so a repeat Begin for the same pawn extends the live
 * shield instead of adding another.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The shared look of every Gauchemist mirror vfx: a full length wall mirror with a
    // frame and a moving glint. Scouts, the ring and the shield all build on it.
    internal static class GaucheLook
    {
        /// <summary>
        /// Builds the mirror under a new "mirror" child and returns it. The parts are a glass oval
        /// (a sphere flattened to w by h), a slightly larger backing behind it, a 36-point looping
        /// frame, and a two-point glint line that is handed back through the out parameter and left
        /// for Glint to position. Both materials are appended to mats, and the caller must destroy
        /// them. For w=1 and h=1.8 the glass radii are 0.5 and 0.9, while the frame's half-extents
        /// are 0.53 and 0.936, just outside the glass.
        /// </summary>
        public static Transform Mirror(Transform parent, float w, float h, List<Material> mats, out LineRenderer glint)
        {
            Transform root = new GameObject("mirror").transform;
            root.SetParent(parent, false);
            Material glass = Fx.Solid(Fx.GaucheGlass, 0.9f);
            Material backing = Fx.Solid(new Color(0.35f, 0.32f, 0.4f, 1f), 0.05f);
            mats.Add(glass); mats.Add(backing);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 0, 0.01f), new Vector3(w, h, 0.03f), Vector3.zero, glass);
            // 8% wider and 6% taller than the glass, and further back, so a rim of backing shows
            // around the edge.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 0, -0.02f), new Vector3(w * 1.08f, h * 1.06f, 0.04f), Vector3.zero, backing);
            LineRenderer frame = Fx.NewLine(root, "frame");
            // Local space lets the frame follow the root's position, rotation and scale with no
            // per-frame updates.
            frame.useWorldSpace = false;
            frame.loop = true;
            frame.positionCount = 36;
            for (int i = 0; i < 36; i++)
            {
                float a = i / 36f * Mathf.PI * 2f;
                frame.SetPosition(i, new Vector3(Mathf.Cos(a) * w * 0.53f, Mathf.Sin(a) * h * 0.52f, 0.03f));
            }
            Fx.SetLine(frame, Fx.GaucheFrame, 1f, 0.04f);
            glint = Fx.NewLine(root, "glint");
            glint.useWorldSpace = false;
            glint.positionCount = 2;
            return root;
        }

        // Light glances off the glass as it turns.
        public static void Glint(LineRenderer glint, float w, float h, float k, float alpha)
        {
            if (glint == null) return;
            // k from 0 to 1 slides a diagonal streak across 90% of the width. Alpha is scaled by
            // sin(kπ), so the streak is invisible at both ends and brightest at k=0.5. For
            // example, k=0.25 gives along=-0.225w and about 71% of alpha.
            float along = Mathf.Lerp(-w * 0.45f, w * 0.45f, k);
            glint.SetPosition(0, new Vector3(along - w * 0.12f, -h * 0.3f, 0.04f));
            glint.SetPosition(1, new Vector3(along + w * 0.12f, h * 0.3f, 0.04f));
            Fx.SetLine(glint, Color.white, alpha * Mathf.Sin(k * Mathf.PI), 0.035f);
        }
    }

    // The Reverse Beam. One light thread drawn from its start to its tip after a delay,
    // throwing a burst of motes where it lands and, when it bounces, a flash ring there.
    // The thread fades over its life.
    internal class GaucheRayFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float delay, life, width;
        private bool bounce;
        private float t;
        private LineRenderer glow, core, flash;
        private ParticleSystem motes;
        private bool flashed;

        /// <summary>
        /// Stores the path and timing, then creates the glow, core, flash ring and mote emitter
        /// hidden. Update reveals and drives them once the delay has passed.
        /// </summary>
        public void Init(Vector3 from, Vector3 to, float delay, bool bounce, float life, float width)
        {
            this.from = from; this.to = to; this.delay = delay;
            this.bounce = bounce; this.life = life; this.width = width;
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            core = Fx.NewLine(transform, "core");
            flash = CharmyShared.Ring(transform, "flash");
            flash.enabled = false;
            glow.enabled = false;
            core.enabled = false;
            motes = Fx.NewParticles(transform, "motes", 100);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        /// <summary>
        /// Unity's overloaded null check makes this do nothing once the component is already
        /// destroyed.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            float el = t - delay;
            // Nothing is shown before the delay runs out. The object is removed 0.1 s after the
            // thread has fully faded.
            if (el < 0f) return;
            if (el >= life + 0.1f) { Destroy(gameObject); return; }
            glow.enabled = true;
            core.enabled = true;

            // The tip reaches the end point in 0.06 s, after which the thread only fades.
            float grow = Mathf.Clamp01(el / 0.06f);
            Vector3 tip = Vector3.Lerp(from, to, grow);
            glow.SetPosition(0, from);
            glow.SetPosition(1, tip);
            core.SetPosition(0, from);
            core.SetPosition(1, tip);
            // Fade is linear over life. With life 0.5, at 0.25 s the glow alpha is 0.425 and the
            // core alpha is 0.5. The glow is drawn three times as wide as the core.
            float fade = Mathf.Clamp01(el / life);
            Fx.SetLine(glow, Fx.GaucheBeamGlow, (1f - fade) * 0.85f, width * 3f);
            Fx.SetLine(core, Fx.GaucheBeamCore, 1f - fade, width);

            // The flashed flag keeps the burst of 10 motes, and turning on the bounce ring, to one
            // time, on the first frame the tip arrives.
            if (grow >= 1f && !flashed)
            {
                flashed = true;
                for (int i = 0; i < 10; i++)
                    Fx.Emit(motes, to, Random.insideUnitSphere * 2f,
                        Random.Range(0.05f, 0.1f), 0.4f, Random.value < 0.5f ? Fx.GaucheBeamGlow : Color.white);
                if (bounce) flash.enabled = true;
            }
            if (flash.enabled)
            {
                Vector3 fwd, up;
                CharmyShared.ViewAxes(to, out fwd, out up);
                // The flash ring widens from radius 0.2 to 0.8 as fade goes from 0 to 1, while its
                // alpha drops from 1 to 0.
                CharmyShared.SetRing(flash, to, fwd, up, 0.2f + fade * 0.6f, 0f);
                Fx.SetLine(flash, Color.white, 1f - fade, 0.06f);
            }
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    internal class GaucheShieldFx : MonoBehaviour
    {
        /// <summary>
        /// One live shield per pawn netId. Begin reads it to merge repeat calls, and Shatter reads
        /// it to find the shield to break.
        /// </summary>
        private static readonly Dictionary<uint, GaucheShieldFx> Active = new Dictionary<uint, GaucheShieldFx>();

        private Pawn pawn;
        private uint id;
        private float until, t;
        private List<Material> mats = new List<Material>();
        private Transform mirror;
        private LineRenderer glint;

        // The mirror stands in front of its owner, facing where they aim, until it runs out
        // or is shattered.
        public static void Begin(Pawn pawn, float seconds)
        {
            GaucheShieldFx old;
            // A second Begin only moves the expiry to the later of the two times and never
            // shortens it. With until=10, now=8 and seconds=1, until stays 10.
            if (Active.TryGetValue(pawn.netId, out old) && old != null)
            {
                old.until = Mathf.Max(old.until, Time.time + seconds);
                return;
            }
            var g = new GameObject("MOD_GaucheShield").AddComponent<GaucheShieldFx>();
            g.pawn = pawn;
            g.id = pawn.netId;
            g.until = Time.time + seconds;
            // The mirror is 1 by 1.8, full height for a pawn. Its materials go into mats for
            // OnDestroy.
            g.mirror = GaucheLook.Mirror(g.transform, 1f, 1.8f, g.mats, out g.glint);
            Active[g.id] = g;
            RoundEvents.Started += g.Kill;
            RoundEvents.Ended += g.Kill;
        }

        /// <summary>
        /// Does nothing for an unknown id. When hit is true it throws shards and a ray from the
        /// mirror toward the point one unit above toward. The shield is destroyed whether or not it
        /// was hit.
        /// </summary>
        public static void Shatter(uint id, bool hit, Vector3 toward)
        {
            GaucheShieldFx fx;
            if (!Active.TryGetValue(id, out fx) || fx == null) return;
            if (hit && fx.mirror != null)
            {
                Fx.GaucheShards(fx.mirror.position, 1.4f);
                Fx.GaucheRay(fx.mirror.position, toward + Vector3.up, 0f, false);
            }
            Destroy(fx.gameObject);
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // The extra 0.5 s after until leaves time for the drop factor below to shrink the
            // mirror away.
            if (pawn == null || pawn.IsDead || Time.time >= until + 0.5f)
            {
                Destroy(gameObject);
                return;
            }
            // Uses the aim direction unless it is nearly zero, otherwise the pawn's forward. If
            // the result is still degenerate, it falls back to world forward.
            Vector3 fwd = DomainHelpers.Flat(pawn.AimDirection.sqrMagnitude > 0.01f ?
                pawn.AimDirection : pawn.transform.forward).normalized;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            float s = PawnScaleFx.Of(pawn);
            // Offsets scale with the pawn scale factor s. At s=1 the mirror stands 0.9 ahead and
            // 1.05 up from the pawn's origin.
            transform.position = pawn.transform.position + fwd * 0.9f * s + Vector3.up * 1.05f * s;
            transform.rotation = Quaternion.LookRotation(fwd);
            float rise = Mathf.Clamp01(t / 0.25f);
            // rise grows from 0 to 1 over the first 0.25 s. drop stays clamped at 1 until until,
            // then falls to 0 over the next 0.5 s. At until+0.25, drop is 0.5.
            float drop = Mathf.Clamp01((until + 0.5f - Time.time) / 0.5f);
            if (mirror != null) mirror.localScale = new Vector3(rise, rise, 1f) * s * drop;
            GaucheLook.Glint(glint, 1f, 1.8f, Mathf.Repeat(t * 0.6f, 1f), 0.9f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            GaucheShieldFx cur;
            // The entry is removed only when it still refers to this instance, so another shield
            // stored under the same id stays registered.
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
            foreach (var m in mats)
                if (m != null) Destroy(m);
        }
    }

    internal class GaucheShardsFx : MonoBehaviour
    {
        private List<Shard> shards = new List<Shard>();
        private Material glass;
        private float t;

        public void Init(Vector3 at, float size)
        {
            transform.position = at;
            // Every shard shares one runtime material so they all fade together.
            glass = Fx.Tinted(new Color(Fx.GaucheGlass.r, Fx.GaucheGlass.g, Fx.GaucheGlass.b, 0.85f));
            // Shard count scales with size and is clamped to 6..30: size 0.4 gives 6, 0.9 gives
            // 13, and 1.4 gives 20.
            int n = Mathf.Clamp(Mathf.RoundToInt(size * 14f), 6, 30);
            for (int i = 0; i < n; i++)
            {
                Vector3 dir = Random.insideUnitSphere;
                Transform t = Fx.Part(transform, PrimitiveType.Cube, dir * size * 0.3f,
                    new Vector3(Random.Range(0.06f, 0.18f) * size, Random.Range(0.1f, 0.28f) * size, 0.015f),
                    Random.insideUnitSphere * 180f, glass).transform;
                shards.Add(new Shard
                {
                    T = t,
                    V = Random.insideUnitSphere * 4f * size + Vector3.up * 1.5f,
                    Spin = Random.insideUnitSphere * 720f
                });
            }
            Fx.Shake(at, 8f, 0.15f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= 1.1f) { Destroy(gameObject); return; }
            foreach (var s in shards)
            {
                if (s.T == null) continue;
                // Simple per-frame Euler step: gravity changes the velocity, then the velocity
                // moves the shard.
                s.V += Physics.gravity * Time.deltaTime;
                s.T.position += s.V * Time.deltaTime;
                s.T.Rotate(s.Spin * Time.deltaTime, Space.Self);
            }
            // Alpha falls linearly from 0.85 to 0 over the 1.1 s life, reaching 0.425 at 0.55 s.
            Fx.SetColor(glass, new Color(Fx.GaucheGlass.r, Fx.GaucheGlass.g, Fx.GaucheGlass.b, 0.85f * (1f - t / 1.1f)));
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (glass != null) Destroy(glass);
        }
        /// <summary>
        /// A class rather than a struct, so the V changes made inside the foreach in Update are
        /// kept on the stored object.
        /// </summary>
        private class Shard { public Transform T; public Vector3 V, Spin; }
    }

    internal class GaucheCloneFx : MonoBehaviour
    {
        private uint id;
        private float until, t;
        private List<LineRenderer> rings = new List<LineRenderer>();
        private ParticleSystem glints;

        /// <summary>
        /// The effect lives until seconds have passed or until the object with this network id can
        /// no longer be found.
        /// </summary>
        public void Init(uint id, float seconds)
        {
            this.id = id;
            until = Time.time + seconds;
            for (int i = 0; i < 3; i++) rings.Add(CharmyShared.Ring(transform, "ring"));
            glints = Fx.NewParticles(transform, "glints", 200);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Looked up every frame, so the rings follow the object and the effect ends once
            // CharmyShared.Identity returns null.
            NetworkIdentity o = CharmyShared.Identity(id);
            if (o == null || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 at = o.transform.position;
            Vector3 fwd, up;
            CharmyShared.Flat(out fwd, out up);
            for (int i = 0; i < rings.Count; i++)
            {
                // Each ring climbs from 0 to 2 units every 1.25 s, and the three are a third of a
                // cycle apart. At t=0 they sit at heights 0, 0.667 and 1.333.
                float rise = Mathf.Repeat(t * 0.8f + i / 3f, 1f) * 2f;
                CharmyShared.SetRing(rings[i], at + Vector3.up * rise, fwd, up, 0.45f, 0f);
                // Alpha is sin of half the climb times π, scaled by 0.8. It is 0 at the bottom and
                // top and peaks at height 1.
                Fx.SetLine(rings[i], Fx.GaucheGlass, Mathf.Sin(rise / 2f * Mathf.PI) * 0.8f, 0.04f);
            }
            // On about 40% of frames, one white glint appears somewhere between 0.2 and 1.9 units
            // up, jittered by up to 0.35.
            if (Random.value < 0.4f)
                Fx.Emit(glints, at + Vector3.up * Random.Range(0.2f, 1.9f) + Random.insideUnitSphere * 0.35f,
                    Vector3.zero, Random.Range(0.05f, 0.12f), 0.3f, Color.white);
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // Scout: a hand mirror that spins out to its spot, then rests and pulses a ring
    // every second and a half until its time runs out and it shatters.
    internal class GaucheScoutFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float fly, seconds;
        private float t;
        private List<Material> mats = new List<Material>();
        private Transform mirror;
        private LineRenderer glint, pulse;

        public void Init(Vector3 from, Vector3 to, float fly, float seconds)
        {
            this.from = from; this.to = to;
            // fly is kept at least 0.05 so that t / fly in Update never divides by zero.
            this.fly = Mathf.Max(0.05f, fly); this.seconds = seconds;
            transform.position = from;
            mirror = GaucheLook.Mirror(transform, 0.38f, 0.5f, mats, out glint);
            var handle = Fx.Solid(Fx.GaucheFrame, 0.2f);
            mats.Add(handle);
            // The handle hangs below the glass, inside the mirror, so it scales and spins with it.
            // Its material joins mats for cleanup.
            Fx.Part(mirror, PrimitiveType.Cylinder, new Vector3(0, -0.38f, 0), new Vector3(0.06f, 0.14f, 0.06f), Vector3.zero, handle);
            pulse = CharmyShared.Ring(transform, "pulse", 48);
            pulse.sharedMaterial = Fx.SoftLine;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Once the flight and the resting time have both run out, the mirror shatters at its
            // current spot.
            if (t >= fly + seconds)
            {
                Fx.GaucheShards(transform.position, 0.4f);
                Destroy(gameObject);
                return;
            }
            float k = Mathf.Clamp01(t / fly);
            // SmoothStep eases the flight at both ends. The bob is scaled by k, so it is absent at
            // launch and reaches full 0.05 amplitude on arrival.
            transform.position = Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, k)) + Vector3.up * Mathf.Sin(t * 2f) * 0.05f * k;
            // The yaw angle is t×900 degrees while flying and t×60 degrees after arrival.
            transform.rotation = Quaternion.Euler(0f, t * (k < 1f ? 900f : 60f), 0f);
            GaucheLook.Glint(glint, 0.38f, 0.5f, Mathf.Repeat(t * 0.9f, 1f), 1f);
            if (k >= 1f)
            {
                // The beat restarts every 1.5 s from arrival. The ring grows from radius 0.4 to
                // 6.4 while its alpha drops from 0.6 to 0. At 0.75 s in, the radius is 3.4 and the
                // alpha is 0.3.
                float beat = Mathf.Repeat((t - fly) / 1.5f, 1f);
                Vector3 fwd, up;
                CharmyShared.Flat(out fwd, out up);
                CharmyShared.SetRing(pulse, transform.position, fwd, up, 0.4f + beat * 6f, 0f);
                Fx.SetLine(pulse, Fx.GaucheGlass, (1f - beat) * 0.6f, 0.08f);
            }
            else pulse.enabled = false;
            if (k >= 1f && !pulse.enabled) pulse.enabled = true;
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (var m in mats)
                if (m != null) Destroy(m);
        }
    }

    internal class GaucheRevealLater : MonoBehaviour
    {
        private uint id;
        private float seconds, at;

        /// <summary>
        /// Waits for delay seconds, then makes a single SaiRevealFx.Reveal call for id lasting
        /// seconds, tinted with the glass colour at alpha 0.55. A round change before then cancels
        /// the reveal.
        /// </summary>
        public void Init(uint id, float seconds, float delay)
        {
            this.id = id;
            this.seconds = seconds;
            at = Time.time + delay;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (Time.time < at) return;
            SaiRevealFx.Reveal(id, seconds, new Color(Fx.GaucheGlass.r, Fx.GaucheGlass.g, Fx.GaucheGlass.b, 0.55f));
            Destroy(gameObject);
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // The quartz ring: mirrors stood upright in a circle around a centre, each facing
    // inward. They grow in, bob gently, and shatter when the time runs out.
    internal class GaucheMirrorRingFx : MonoBehaviour
    {
        private const float Radius = 5f;

        private List<Transform> mirrors = new List<Transform>();
        private List<LineRenderer> glints = new List<LineRenderer>();
        private List<Material> mats = new List<Material>();
        private float until, t;
        private Vector3 center;

        // Where mirror i of n stands, with the whole circle turned by yaw degrees.
        public static Vector3 MirrorAt(Vector3 center, int i, int n, float yaw)
        {
            // Spreads n mirrors evenly on a radius-5 circle, 1.6 units above the centre. With n=4
            // and yaw=0, mirror 1 sits at 90°, at centre + (0, 1.6, 5).
            float a = (yaw + i * 360f / n) * Mathf.Deg2Rad;
            return center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Radius + Vector3.up * 1.6f;
        }

        public void Init(Vector3 center, float seconds, int count, float yaw)
        {
            this.center = center;
            until = Time.time + seconds;
            for (int i = 0; i < count; i++)
            {
                Transform root = new GameObject("m" + i).transform;
                root.SetParent(transform, false);
                Vector3 at = MirrorAt(center, i, count, yaw);
                root.position = at;
                Vector3 facing = DomainHelpers.Flat(center - at);
                // Each mirror is turned to face the centre horizontally, with world forward as the
                // fallback when that direction is degenerate.
                root.rotation = Quaternion.LookRotation(facing.sqrMagnitude > 0.01f ? facing.normalized : Vector3.forward);
                LineRenderer glint;
                GaucheLook.Mirror(root, 1.1f, 1.9f, mats, out glint);
                // Mirrors start at 1% size. Update grows them in.
                root.localScale = Vector3.one * 0.01f;
                mirrors.Add(root);
                glints.Add(glint);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            float left = until - Time.time;
            // Shatters 0.4 s after the expiry time, throwing shards from every mirror that still
            // exists.
            if (left <= -0.4f)
            {
                foreach (var m in mirrors)
                    if (m != null) Fx.GaucheShards(m.position, 0.9f);
                Destroy(gameObject);
                return;
            }
            // Product of a 0.4 s grow-in and a 0.4 s shrink that starts at until. At until+0.2 the
            // scale is 0.5.
            float up = Mathf.Clamp01(t / 0.4f) * Mathf.Clamp01((left + 0.4f) / 0.4f);
            for (int i = 0; i < mirrors.Count; i++)
            {
                Transform m = mirrors[i];
                if (m == null) continue;
                m.localScale = Vector3.one * Mathf.Max(0.01f, up);
                // A small per-frame vertical nudge. Its phase is offset by the mirror index, so
                // neighbours bob out of step.
                m.position += Vector3.up * Mathf.Sin(t * 1.5f + i) * 0.002f;
                // Each glint is offset by 0.17 of a cycle per mirror, so the sweeps don't cross
                // all the mirrors in unison.
                GaucheLook.Glint(glints[i], 1.1f, 1.9f, Mathf.Repeat(t * 0.7f + i * 0.17f, 1f), 0.9f);
            }
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (var m in mats)
                if (m != null) Destroy(m);
        }
    }
}
