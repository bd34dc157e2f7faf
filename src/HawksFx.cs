using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Red feather-blade visuals: single blades, swarms, wings, scatters,
    // markers and storms, each drawn from line-rendered feathers.
    internal static class HawksFx
    {
        /// <summary>
        /// Built once on first use and shared by every vane. The width runs 0.05 at the tail, 0.7
        /// at 18%, full at 55% and 0 at the tip, so each blade ends in a point.
        /// </summary>
        static AnimationCurve leaf;
        public static AnimationCurve Leaf
        {
            get
            {
                if (leaf == null)
                    leaf = new AnimationCurve(new Keyframe(0f, 0.05f), new Keyframe(0.18f, 0.7f), new Keyframe(0.55f, 1f), new Keyframe(1f, 0f));
                return leaf;
            }
        }

        public static readonly Color Red = new Color(0.95f, 0.12f, 0.10f, 1f);
        public static readonly Color Deep = new Color(0.55f, 0.03f, 0.05f, 1f);
        public static readonly Color Light = new Color(1f, 0.55f, 0.45f, 1f);

        // A red blade with a dark spine, posed from tail to tip.
        public class Feather
        {
            public LineRenderer Vane, Spine;

            public Feather(Transform parent)
            {
                Vane = GokuKitFx.Line(parent, "vane", 2);
                Vane.widthCurve = Leaf;
                Vane.numCapVertices = 0;
                Spine = GokuKitFx.Line(parent, "spine", 2);
                Spine.numCapVertices = 0;
            }

            public void Pose(Vector3 tail, Vector3 tip, float width, float alpha, Color color)
            {
                Vane.SetPosition(0, tail);
                Vane.SetPosition(1, tip);
                // The spine starts 15% of the blade's length behind the tail and stops at 85%, so
                // the tip is vane only. With the tail at z=0 and the tip at z=1, the spine runs
                // from -0.15 to 0.85.
                Spine.SetPosition(0, tail - (tip - tail) * 0.15f);
                Spine.SetPosition(1, Vector3.Lerp(tail, tip, 0.85f));
                Fx.SetLine(Vane, color, alpha, width);
                // The spine is drawn at 12% of the vane's width.
                Fx.SetLine(Spine, Deep, alpha, width * 0.12f);
            }
        }

        // One blade: waits out the delay, then flies point-first from one
        // point to the other and fades where it lands.
        public static void Blade(Vector3 from, Vector3 to, float delay)
        {
            // Every entry point here returns without creating anything when the line material is
            // missing.
            if (Fx.LineMaterial == null)
                return;
            var go = new GameObject("MOD_HawksBlade");
            var blade = go.AddComponent<HawksBladeFx>();
            blade.Init(from, to, delay);
        }

        // Many small blades flung from one point to swirl about one NPC,
        // found by its network id.
        public static void Swarm(Vector3 from, uint npcId, float seconds)
        {
            if (Fx.LineMaterial == null)
                return;
            var go = new GameObject("MOD_HawksSwarm");
            var swarm = go.AddComponent<HawksSwarmFx>();
            swarm.Init(from, npcId, seconds);
        }

        // Large red wings on a pawn's upper body, beating slowly; gone when
        // the time runs out or the pawn dies.
        public static void Wings(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_HawksWings").AddComponent<HawksWingsFx>().Init(pawn, seconds);
        }

        // Blades flung out in a ring from a center, flying away and thinning
        // as they go.
        public static void Scatter(Vector3 center, float radius)
        {
            if (Fx.LineMaterial == null)
                return;
            new GameObject("MOD_HawksScatter").AddComponent<HawksScatterFx>().Init(center, radius);
        }

        // A red blade turning above an NPC, shown after the delay for the
        // given seconds or until the NPC is killed.
        public static void Marker(uint npcId, float seconds, float delay)
        {
            if (Fx.LineMaterial == null)
                return;
            var npc = GokuKit.NpcById(npcId);
            if (npc == null)
                return;
            new GameObject("MOD_HawksMark").AddComponent<HawksMarkFx>().Init(npc, seconds, delay);
        }

        // A storm of blades circling a pawn (or a fixed point); it fades with
        // the time and ends when the pawn dies.
        public static void Storm(Pawn pawn, Vector3 at, float seconds, float radius)
        {
            if (Fx.LineMaterial == null)
                return;
            new GameObject("MOD_HawksStorm").AddComponent<HawksStormFx>().Init(pawn, at, seconds, radius);
        }
    }

    internal class HawksBladeFx : MonoBehaviour
    {
        const float Length = 0.55f;

        HawksFx.Feather f;
        Vector3 from, to;
        float delay, travel, t;

        public void Init(Vector3 from, Vector3 to, float delay)
        {
            this.from = from;
            this.to = to;
            // Flight runs at 45 units per second, clamped to 0.05–1 s. A 9-unit throw takes 0.2 s,
            // and anything past 45 units still lands in 1 s.
            this.delay = Mathf.Clamp(delay, 0f, 2f);
            travel = Mathf.Clamp(Vector3.Distance(from, to) / 45f, 0.05f, 1f);
            f = new HawksFx.Feather(transform);
            // The blade stays invisible, with zero width and alpha, until the delay passes.
            f.Pose(from, from, 0f, 0f, HawksFx.Red);
            // This covers the delay, the flight and the 1 s fade, plus 0.2 s of margin.
            Destroy(gameObject, this.delay + travel + 1.2f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float life = t - delay;
            if (life < 0f)
                return;

            Vector3 dir = to - from;
            // A zero-length flight would normalize to garbage, so it points forward instead.
            dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;

            float k = Mathf.Clamp01(life / travel);
            Vector3 tip = Vector3.Lerp(from, to, k);
            // The blade is fully visible in flight, then fades linearly over 1 s after landing.
            float fade = k < 1f ? 1f : Mathf.Clamp01(1f - (life - travel) / 1f);

            // Bladelike: leads with its point, a short trail aft.
            f.Pose(tip - dir * Length, tip, 0.11f, fade, HawksFx.Red);
        }
    }

    // A flock of small blades darting about the target in a semi-random, chaotic
    // swarm: each flung in from the start point and converging on one victim.
    internal class HawksSwarmFx : MonoBehaviour
    {
        const int Count = 9;

        readonly List<HawksFx.Feather> feathers = new List<HawksFx.Feather>();
        readonly List<float> phase = new List<float>();
        Vector3 from;
        NpcBehaviour npc;
        float life, t;

        public void Init(Vector3 from, uint npcId, float seconds)
        {
            this.from = from;
            npc = GokuKit.NpcById(npcId);
            // The swarm's lifetime is clamped to 0.2–5 s, plus a 0.8 s tail.
            life = Mathf.Clamp(seconds, 0.2f, 5f) + 0.8f;
            for (int i = 0; i < Count; i++)
            {
                feathers.Add(new HawksFx.Feather(transform));
                phase.Add(Random.Range(0f, Mathf.PI * 2f));
            }
            Destroy(gameObject, life + 0.1f);
        }

        void Update()
        {
            t += Time.deltaTime;
            // If the NPC is missing or destroyed, the blades swirl about the start point.
            Vector3 c = npc != null ? npc.CenterPosition : from;
            // The blades close in from the start point over the first 0.3 s, then stay locked on.
            float lock_ = Mathf.Clamp01(t / 0.3f);
            // Fades out over the last 0.5 s of life.
            float fade = Mathf.Clamp01((life - t) / 0.5f);

            for (int i = 0; i < feathers.Count; i++)
            {
                // Fly toward the victim, but scatter and tumble a little on the way.
                float s = phase[i] + t * 9f + i;
                Vector3 jitter = new Vector3(Mathf.Cos(s), Mathf.Sin(s * 1.7f) * 0.6f, Mathf.Sin(s)) * 1.1f;
                Vector3 tip = Vector3.Lerp(from, c + jitter, lock_);
                // This is the tangent of the swirl circle, so each blade points along its own
                // motion.
                Vector3 along = new Vector3(-Mathf.Sin(s), 0.2f, Mathf.Cos(s)).normalized;
                feathers[i].Pose(tip - along * 0.45f, tip, 0.1f, fade, i % 3 == 0 ? HawksFx.Light : HawksFx.Red);
            }
        }
    }

    // Great red wings on a pawn's upper body while the time lasts, sweeping
    // slowly. Hidden for the local player while in first person.
    internal class HawksWingsFx : MonoBehaviour
    {
        const int PerWing = 9;

        Pawn pawn;
        readonly List<HawksFx.Feather> left = new List<HawksFx.Feather>(), right = new List<HawksFx.Feather>();
        float until, t;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The lifetime is clamped to 0.5–600 s. The wings linger 0.4 s past it to fade.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 600f);
            for (int i = 0; i < PerWing; i++)
            {
                left.Add(new HawksFx.Feather(transform));
                right.Add(new HawksFx.Feather(transform));
            }
            // Unsubscribed in OnDestroy so the static events don't keep calling a dead effect.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            // Unity's null check is false once the component is destroyed, so Kill is a no-op on a
            // dead effect.
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            bool done = pawn == null || pawn.IsDead || Time.time >= until + 0.4f;
            if (done)
            {
                Destroy(gameObject);
                return;
            }
            // In first person the wings stay alive but drawn at zero alpha.
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // Not for the local player in first person; eased at both ends.
            float fade = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((until + 0.4f - Time.time) / 0.4f)
                * (firstPerson ? 0f : 1f);

            Vector3 root = Bones.Position(pawn, HumanBodyBones.UpperChest);
            Vector3 fwd = DomainHelpers.Flat(pawn.transform.forward).normalized;
            // Up crossed with forward gives the pawn's right, which is the right wing's outward
            // direction.
            Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
            // The shoulders sit 0.22 behind the upper chest, so the wings grow from the back.
            Vector3 shoulders = root - fwd * 0.22f;
            // A ±22° swing at 3.2 rad/s gives one beat about every 2 s.
            float flap = Mathf.Sin(t * 3.2f) * 22f, // the slow beat, in degrees
                wingLength = 1.25f;
            Pose(right, shoulders, side, fwd, flap, wingLength, fade);
            Pose(left, shoulders, -side, fwd, flap, wingLength, fade);
        }

        // Lays the feathers out along the wing, each hanging down and back;
        // the flap tilts the whole wing about the forward axis.
        void Pose(List<HawksFx.Feather> wing, Vector3 root, Vector3 outward, Vector3 fwd, float flap, float length, float alpha)
        {
            Vector3 axis = Vector3.Cross(Vector3.up, fwd);
            // The flap's sign is flipped for the left wing, so both wings tilt mirror-wise and
            // their tips rise and fall together.
            Vector3 wingFwd = Quaternion.AngleAxis(flap * Mathf.Sign(Vector3.Dot(outward, axis)), fwd)
                * (outward * 0.95f + Vector3.up * 0.35f).normalized;
            for (int i = 0; i < wing.Count; i++)
            {
                // Runs from 1/9 up to 1, so no feather sits right at the root.
                float along = (i + 1f) / wing.Count;
                // With length 1.25 the feathers' tails run from about 0.29 to 1.4 along the wing.
                Vector3 tail = root + wingFwd * (0.15f + along * length);
                // Feathers further out hang more steeply down.
                Vector3 hangs = (-fwd * 0.4f + Vector3.down * (0.75f + along * 0.5f) + wingFwd * 0.15f).normalized;
                // Feathers are 0.55 long at the root, longest near the middle (sin peaks at along
                // ≈ 0.59), and about 0.78 at the tip.
                float vane = Mathf.Lerp(0.55f, 1.05f, Mathf.Sin(along * Mathf.PI * 0.85f));
                wing[i].Pose(tail, tail + hangs * vane, 0.17f, alpha,
                    i % 2 == 0 ? HawksFx.Red : new Color(0.8f, 0.07f, 0.08f, 1f));
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // Feather blades flung out from a center in every direction, flying away
    // and thinning as they go.
    internal class HawksScatterFx : MonoBehaviour
    {
        const int Count = 28;
        const float Life = 1.4f;

        readonly List<HawksFx.Feather> feathers = new List<HawksFx.Feather>();
        readonly List<Vector3> dirs = new List<Vector3>();
        Vector3 c;
        float reach, t;

        public void Init(Vector3 center, float radius)
        {
            c = center;
            // The reach is clamped to 3–40 regardless of the radius passed in.
            reach = Mathf.Clamp(radius, 3f, 40f);
            for (int i = 0; i < Count; i++)
            {
                // Evenly around the compass, with a little chaos to each flight.
                float yaw = (float)i / Count * Mathf.PI * 2f + Random.Range(-0.1f, 0.1f);
                // The vertical range -0.15..0.25 biases the blades slightly upward.
                dirs.Add(new Vector3(Mathf.Cos(yaw), Random.Range(-0.15f, 0.25f), Mathf.Sin(yaw)).normalized);
                feathers.Add(new HawksFx.Feather(transform));
            }
            Destroy(gameObject, Life + 0.1f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float fly = Mathf.Clamp01(t / Life);
            // Ease-out: halfway through, the blades are already at 75% of their reach.
            float reachNow = 1f - (1f - fly) * (1f - fly); // fast at first, slowing away
            // At half time the fade is 0.75, and it reaches zero exactly at the end.
            float fade = 1f - fly * fly;

            for (int i = 0; i < feathers.Count; i++)
            {
                Vector3 tip = c + dirs[i] * reach * reachNow;
                feathers[i].Pose(tip - dirs[i] * 0.5f, tip, 0.1f, fade, HawksFx.Red);
            }
        }
    }

    // A red blade above a marked NPC, turning about the vertical. Shown after
    // the delay, until the time runs out or the NPC is killed.
    internal class HawksMarkFx : MonoBehaviour
    {
        HawksFx.Feather f;
        NpcBehaviour npc;
        float until, delay, t;

        public void Init(NpcBehaviour npc, float seconds, float delay)
        {
            this.npc = npc;
            this.delay = delay;
            // The deadline includes the delay, so the visible time is the clamped 0.5–120 s.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f) + delay;
            f = new HawksFx.Feather(transform);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // Checked before the delay, so a killed NPC ends the marker even while it is still
            // hidden.
            if (npc == null || npc.IsKilled || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (t < delay)
                return; // not shown yet

            // Turns about the vertical axis, bobbing a little.
            Vector3 c = npc.CenterPosition + Vector3.up * 1.6f + Vector3.up * Mathf.Sin(t * 2f) * 0.1f;
            // The axis spins at 1.5 rad/s and is tilted down, so the 0.5-long blade centred on c
            // points its tip downward at the NPC.
            Vector3 normal = new Vector3(Mathf.Cos(t * 1.5f), -0.6f, Mathf.Sin(t * 1.5f)).normalized;
            // Fades in over 0.3 s once shown and out over the last 1 s.
            float fade = Mathf.Clamp01((t - delay) / 0.3f) * Mathf.Clamp01(until - Time.time);
            f.Pose(c - normal * 0.25f, c + normal * 0.25f, 0.13f, fade, HawksFx.Red);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // A storm of feather blades circling a pawn (or a fixed point when there
    // is none) as a spiral cloud. It fades with the time and ends when the
    // pawn is dead.
    internal class HawksStormFx : MonoBehaviour
    {
        readonly List<HawksFx.Feather> feathers = new List<HawksFx.Feather>();
        /// <summary>
        /// Reach is stored as a fraction of the radius, 0.25–1. Height is 0.1–3 above the center.
        /// </summary>
        readonly List<Vector3> seeds = new List<Vector3>(); // (angle, reach, height)
        Pawn pawn;
        Vector3 at;
        float until, radius, t;

        public void Init(Pawn pawn, Vector3 at, float seconds, float radius)
        {
            this.pawn = pawn;
            this.at = at;
            this.radius = Mathf.Clamp(radius, 1f, 25f);
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 30f);
            // Six blades per unit of radius, clamped to 20–70. A radius of 5 gives 30, and 12 or
            // more gives 70.
            int count = Mathf.Clamp(Mathf.RoundToInt(this.radius * 6f), 20, 70);
            for (int i = 0; i < count; i++)
            {
                feathers.Add(new HawksFx.Feather(transform));
                seeds.Add(new Vector3(Random.Range(0f, Mathf.PI * 2f), Random.Range(0.25f, 1f), Random.Range(0.1f, 3f)));
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The storm runs 0.5 s past its time so the fade can finish.
            bool gone = Time.time >= until + 0.5f;
            // A null or destroyed pawn does not end the storm. It keeps circling the fixed point
            // instead.
            if (gone || (pawn != null && pawn.IsDead))
            {
                Destroy(gameObject);
                return;
            }
            // Follows the pawn while it lives.
            Vector3 c = pawn != null ? pawn.transform.position : at;
            float fade = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((until + 0.5f - Time.time) / 0.5f);

            for (int i = 0; i < feathers.Count; i++)
            {
                Vector3 s = seeds[i];
                float reach = radius * s.y;
                // Angular speed is 5/(0.4·reach), so every blade with reach ≥ 1.25 moves at about
                // 12.5 units/s. Reach 2.5 gives 5 rad/s, and reach 10 gives 1.25 rad/s.
                float ang = s.x + t * (5f / Mathf.Max(0.5f, reach * 0.4f)); // inner blades sweep faster
                // Each blade bobs ±0.3 vertically, offset by its index.
                Vector3 tip = c + new Vector3(Mathf.Cos(ang) * reach, s.z + Mathf.Sin(t * 2f + i) * 0.3f, Mathf.Sin(ang) * reach);
                // This is the tangent of the circle, so each blade leads with its point.
                Vector3 along = new Vector3(-Mathf.Sin(ang), 0.1f, Mathf.Cos(ang)).normalized;
                feathers[i].Pose(tip - along * 0.5f, tip, 0.1f, fade, i % 4 == 0 ? HawksFx.Light : HawksFx.Red);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
