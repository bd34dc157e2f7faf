/*
 * Builds Mayuri's effects by hand from primitives, lines and particles, each as a MayuriAnim
 * subclass. Each Init (or the static Begin for the puddle) builds its pieces and then calls Begin
 * with a duration; after that the base class drives Tick with a progress value k and the frame
 * time dt. Tick returns false when the thing it follows is gone. The doll and the puddle keep
 * static registries so later calls can reach the live instance by id or by pawn. Their OnDestroy
 * removes an entry only while it still points to itself.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Mayuri's visuals, all by hand like the rest.

    // A swipe: an arc of gold that sweeps across in front of him, leaving a band of green behind it.
    internal class MayuriSlashFx : MayuriAnim
    {
        private Vector3 at;
        private Vector3 dir;
        private float range;
        private float angle;
        private LineRenderer arc;
        private LineRenderer inner;
        private ParticleSystem drops;

        public void Init(Vector3 at, Vector3 dir, float range, float angle)
        {
            this.at = at;
            // A zero direction would leave the arc with no facing, so it falls back to world
            // forward.
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.range = range;
            this.angle = angle;
            arc = Line("arc", 24);
            inner = Line("inner", 24);
            drops = Particles("drops", 120, 0.9f);
            Begin(0.45f);
        }

        protected override bool Tick(float k, float dt)
        {
            // The front edge sweeps across in the first part, then the whole arc fades.
            float sweep = Mathf.Clamp01(k * 2.5f);
            // i is the point count of the arc, and the inner line is built with the same count, so
            // one index serves both lines.
            for (int i = arc.positionCount, n = 0; n < i; n++)
            {
                // This value is the point's place along the arc, from 0 to 1. It sets both the
                // point's angle and its slant, where the height shifts ±0.15 across the arc.
                float colors = (float)n / (float)(i - 1);
                // Each point lies between -angle and the current front edge. With angle 60 and k
                // 0.2, sweep is 0.5, so the edge is at 0°. Point 12 of 24 then sits at about -60 +
                // 0.52·60 ≈ -29°.
                Vector3 toward = Quaternion.AngleAxis(Mathf.Lerp(-angle, Mathf.Lerp(-angle, angle, sweep), colors), Vector3.up) * dir;
                arc.SetPosition(n, at + toward * range * 0.95f + Vector3.up * (colors - 0.5f) * 0.3f);
                inner.SetPosition(n, at + toward * range * 0.75f + Vector3.up * (colors - 0.5f) * 0.3f);
            }
            Fx.SetLine(arc, Fx.MayuriGold, 1f - k, 0.14f);
            Fx.SetLine(inner, Fx.MayuriToxic, (1f - k) * 0.7f, 0.06f);

            // Drops only fly while the front edge is still moving (k below 0.4). Only about four
            // frames in five emit one.
            if (k < 0.4f && UnityEngine.Random.value < 0.8f)
            {
                Vector3 toward = Quaternion.AngleAxis(UnityEngine.Random.Range(-angle, angle), Vector3.up) * dir;
                Fx.Emit(drops, at + toward * range * 0.8f, toward * 2f + Vector3.up, UnityEngine.Random.Range(0.05f, 0.1f), 0.6f, Fx.MayuriToxic);
            }
            return true;
        }
    }

    // A toxin tag on someone: a green ring at their feet and rising bubbles, until it wears off.
    internal class MayuriParalyzedFx : MayuriAnim
    {
        private uint npcId;
        private LineRenderer ring;
        private ParticleSystem bubbles;

        public void Init(uint npcId, float seconds)
        {
            this.npcId = npcId;
            ring = Line("ring", 28);
            bubbles = Particles("bubbles", 120, -0.25f);
            // The tag time is kept between 0.5 and 60 seconds.
            Begin(Mathf.Clamp(seconds, 0.5f, 60f));
        }

        protected override bool Tick(float k, float dt)
        {
            NpcBehaviour npc = MayuriKit.NpcById(npcId);
            // Returning false as soon as the NPC is missing or killed keeps the ring from being
            // drawn at a stale place.
            if (npc == null || npc.IsKilled) return false;
            Vector3 center = npc.transform.position + UnityEngine.Vector3.up * 0.08f;
            // It swells and sinks slowly.
            float size = 0.7f + Mathf.Sin(t * 4f) * 0.1f;
            // The ring radius moves between 0.6 and 0.8.
            MayuriAnim.Ring(ring, center, UnityEngine.Vector3.right, UnityEngine.Vector3.forward, size);
            // It stays up until the tag does, then fades over a beat at the end.
            Fx.SetLine(ring, Fx.MayuriToxic, 0.6f * Mathf.Clamp01((life - t) / 0.5f), 0.06f);
            // A bubble now and then, not one every tick.
            if (UnityEngine.Random.value < dt * 18f)
            {
                Fx.Emit(bubbles, npc.CenterPosition + UnityEngine.Random.insideUnitSphere * 0.5f, UnityEngine.Vector3.up * 0.4f, UnityEngine.Random.Range(0.06f, 0.14f), 1f, Fx.MayuriToxic);
            }
            return true;
        }
    }

    // Mayuri's doll: a little figure with a lit fuse that waddles after its goal.
    internal class MayuriDollFx : MayuriAnim
    {
        private int id;
        private Vector3 goal;
        private Transform doll;
        private Transform fuseTip;
        private ParticleSystem sparks;
        /// <summary>
        /// This maps each id to its live doll, so MoveTo and Remove can reach the doll that Init
        /// registered.
        /// </summary>
        private static readonly Dictionary<int, MayuriDollFx> Running = new Dictionary<int, MayuriDollFx>();

        public static void MoveTo(int id, Vector3 at)
        {
            MayuriDollFx fx;
            if (Running.TryGetValue(id, out fx) && fx != null) fx.goal = at;
        }

        public static void Remove(int id)
        {
            MayuriDollFx fx;
            // This only destroys the doll. Its OnDestroy drops the registry entry once the object
            // actually goes.
            if (Running.TryGetValue(id, out fx) && fx != null) Destroy(fx.gameObject);
        }

        public void Init(int id, Vector3 at, float life, float yaw)
        {
            this.id = id;
            goal = at;
            base.transform.position = at;
            // The doll is registered before anything else is built, so MoveTo calls work from the
            // first frame.
            Running[id] = this;

            Material bare = Mat(new Color(0.85f, 0.78f, 0.62f, 1f));
            Material smock = Mat(new Color(0.45f, 0.65f, 0.3f, 1f));
            Material dark = Mat(new Color(0.08f, 0.06f, 0.05f, 1f));
            Material wood = Mat(new Color(0.3f, 0.22f, 0.15f, 1f));

            doll = new GameObject("doll").transform;
            doll.SetParent(base.transform, false);
            doll.rotation = Quaternion.Euler(0f, yaw, 0f);

            // Body, head and eyes.
            Fx.Part(doll, PrimitiveType.Capsule, new Vector3(0f, 0.25f, 0f), new Vector3(0.28f, 0.2f, 0.24f), Vector3.zero, smock);
            Fx.Part(doll, PrimitiveType.Sphere, new Vector3(0f, 0.58f, 0f), Vector3.one * 0.34f, Vector3.zero, bare);
            Fx.Part(doll, PrimitiveType.Sphere, new Vector3(0.07f, 0.62f, 0.15f), Vector3.one * 0.06f, Vector3.zero, dark);
            Fx.Part(doll, PrimitiveType.Sphere, new Vector3(-0.07f, 0.62f, 0.15f), Vector3.one * 0.06f, Vector3.zero, dark);
            // A mouth, and the fuse on its head.
            Fx.Part(doll, PrimitiveType.Cube, new Vector3(0f, 0.52f, 0.165f), new Vector3(0.12f, 0.012f, 0.01f), Vector3.zero, dark);
            Fx.Part(doll, PrimitiveType.Cylinder, new Vector3(0f, 0.82f, 0f), new Vector3(0.025f, 0.08f, 0.025f), new Vector3(0f, 0f, 15f), wood);
            fuseTip = new GameObject("tip").transform;
            fuseTip.SetParent(doll, false);
            fuseTip.localPosition = new Vector3(-0.03f, 0.9f, 0f);

            sparks = Particles("sparks", 100, 0.4f);
            // The doll's lifetime is kept between 1 and 60 seconds.
            Begin(Mathf.Clamp(life, 1f, 60f));
        }

        protected override bool Tick(float k, float dt)
        {
            Vector3 from = base.transform.position;
            Vector3 toGoal = goal - from;
            Vector3 face = MayuriKit.Flat(toGoal);
            // The speed scales with the gap but never drops below 2. A goal 3 m away gives 18 m/s,
            // so the doll catches up fast and then eases in.
            base.transform.position = Vector3.MoveTowards(from, goal, Mathf.Max(2f, toGoal.magnitude * 6f) * dt);
            // It turns towards where it is going, and waddles as it does it.
            if (face.sqrMagnitude > 0.0004f)
            {
                doll.rotation = Quaternion.Slerp(doll.rotation, Quaternion.LookRotation(face.normalized), dt * 10f);
            }
            // Hops follow the absolute sine, so the doll stays above its base and bobs at most
            // 0.06. The roll of ±10° takes the same phase, and the yaw set just above is kept.
            float step = t * 12f;
            doll.localPosition = Vector3.up * Mathf.Abs(Mathf.Sin(step)) * 0.06f;
            doll.localRotation = Quaternion.Euler(0f, doll.localRotation.eulerAngles.y, Mathf.Sin(step) * 10f);
            // The fuse sparks about 30 times a second, half gold and half white.
            if (UnityEngine.Random.value < dt * 30f)
            {
                Fx.Emit(sparks, fuseTip.position, UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up, UnityEngine.Random.Range(0.03f, 0.07f), 0.3f, UnityEngine.Random.value < 0.5f ? Fx.MayuriGold : Color.white);
            }
            return true;
        }

        protected override void OnDestroy()
        {
            MayuriDollFx current;
            // A newer doll may have taken this id by now. Removing the entry only when it is still
            // this doll keeps the newer one registered.
            if (Running.TryGetValue(id, out current) && current == this) Running.Remove(id);
            base.OnDestroy();
        }
    }

    // Boom: a flash, a ring, smoke, and bits thrown outwards.
    internal class MayuriBoomFx : MayuriAnim
    {
        private Vector3 at;
        private float radius;
        private LineRenderer ring;
        private ParticleSystem smoke;

        public void Init(Vector3 at, float radius)
        {
            // Lifted a little off the ground.
            this.at = at + UnityEngine.Vector3.up * 0.3f;
            this.radius = radius;
            ring = Line("ring", 40);
            smoke = Particles("smoke", 160, -0.05f);
            ParticleSystem bits = Particles("bits", 60, 1.2f);
            for (int i = 0; i < 50; i++)
            {
                // Each puff is sent outward at a speed between 0.5 and 1.6 × radius, so larger
                // blasts spread their smoke farther.
                Fx.Emit(smoke, this.at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.5f, radius * 1.6f), UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.Range(0.6f, 1.2f), new Color(0.5f, 0.8f, 0.3f, 0.45f));
            }
            for (int i = 0; i < 30; i++)
            {
                Fx.Emit(bits, this.at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3f, 8f) + Vector3.up * 2f, UnityEngine.Random.Range(0.05f, 0.1f), 1f, new Color(0.9f, 0.85f, 0.75f, 1f));
            }
            Fx.GamePoof(this.at, radius * 0.6f);
            // The shake reaches three times the blast radius.
            Fx.Shake(this.at, radius * 3f, 0.4f);
            Begin(0.6f);
        }

        protected override bool Tick(float k, float dt)
        {
            // Because of the square root, the ring grows fast at first and slows later. At k 0.25
            // it is already half the radius.
            Ring(ring, at, UnityEngine.Vector3.right, UnityEngine.Vector3.forward, radius * Mathf.Sqrt(k));
            Fx.SetLine(ring, Fx.MayuriGold, 1f - k, 0.2f);
            return true;
        }
    }

    // A soup puddle on the floor under the pawn, there for as long as it lasts.
    internal class MayuriPuddleFx : MayuriAnim
    {
        /// <summary>
        /// This maps each pawn to its one puddle.
        /// </summary>
        private static readonly Dictionary<Pawn, MayuriPuddleFx> Active = new Dictionary<Pawn, MayuriPuddleFx>();

        private Pawn pawn;
        private Transform pool;
        private Material wet;
        private ParticleSystem bubbles;

        public static void Begin(Pawn pawn, float seconds)
        {
            // Any old puddle on this pawn is destroyed first. Its OnDestroy runs later and sees
            // that the entry now points to the new puddle, so it leaves that entry alone.
            End(pawn);
            MayuriPuddleFx fx = new GameObject("MOD_MayuriPuddle").AddComponent<MayuriPuddleFx>();
            fx.pawn = pawn;
            fx.wet = fx.Mat(new Color(0.35f, 0.8f, 0.25f, 0.75f));
            Material shine = fx.Mat(new Color(0.85f, 1f, 0.7f, 0.5f));
            fx.pool = new GameObject("pool").transform;
            fx.pool.SetParent(fx.transform, false);
            Fx.Part(fx.pool, PrimitiveType.Sphere, Vector3.zero, new Vector3(1.1f, 0.06f, 0.9f), Vector3.zero, fx.wet);
            Fx.Part(fx.pool, PrimitiveType.Sphere, new Vector3(0.15f, 0.025f, 0.1f), new Vector3(0.35f, 0.03f, 0.2f), Vector3.zero, shine);
            fx.bubbles = fx.Particles("bubbles", 80, -0.2f);
            Active[pawn] = fx;
            // This calls the inherited instance Begin, not this static one. The extra half second
            // lets the puddle outlast the effect it shows.
            fx.Begin(seconds + 0.5f);
        }

        public static void End(Pawn pawn)
        {
            MayuriPuddleFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null) Destroy(fx.gameObject);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;
            // The floor is looked up from 0.3 above the pawn's feet, and the pool sits 0.03 above
            // it.
            Vector3 ground = Combat.FloorBelow(pawn.transform.position + Vector3.up * 0.3f, pawn.transform, 2f);
            pool.position = ground + Vector3.up * 0.03f;
            // It spreads out over a quarter second, then ripples gently while it is there.
            float spread = Mathf.Clamp01(t * 4f);
            float rip = 1f + Mathf.Sin(t * 7f) * 0.06f;
            // The ripple stretches one axis and shrinks the other by the same factor. For example,
            // rip 1.06 gives x 1.06 and z 0.943, so the area stays about the same.
            pool.localScale = new Vector3(spread * rip, 1f, spread / rip);
            // Only the pawn's yaw is copied, so the pool stays flat on the floor.
            pool.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);
            if (UnityEngine.Random.value < dt * 10f)
            {
                Fx.Emit(bubbles, pool.position + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0.05f, UnityEngine.Random.Range(-0.3f, 0.3f)), Vector3.up * 0.3f, UnityEngine.Random.Range(0.05f, 0.1f), 0.5f, Fx.MayuriToxic);
            }
            return true;
        }

        protected override void OnDestroy()
        {
            MayuriPuddleFx current;
            // As with the doll, the entry is only removed while it still belongs to this puddle.
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this) Active.Remove(pawn);
            base.OnDestroy();
        }
    }
}
