/*
 * Seven timed visual effects for one wand's spells, each a VenusaurTimedFx subclass. An Init call
 * stores endpoints or targets, clamps its inputs, sets life and builds the effect's lines and
 * particle systems. The overridden Tick then redraws them from the elapsed time t and the progress
 * value k it is handed. The charge, the sleep mark and the leech vines re-resolve their anchor
 * every tick and call Kill once it is gone. The sleep mark alone is created through a static Show
 * that keeps one instance per NPC id in a shared table.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---- SOLAR CHARGE (on cast): photons spiral toward the wand tip while a growing
    // halo circles it. ----
    internal class VenusaurSolarChargeFx : VenusaurTimedFx
    {
        /// <summary>
        /// The transform the effect follows; once it is destroyed, Tick kills the effect.
        /// </summary>
        private Transform caster;
        private Spell spell;
        private ParticleSystem motes;
        private LineRenderer halo;
        private LineRenderer halo2;

        public void Init(Transform caster, Spell spell, float seconds)
        {
            this.caster = caster;
            this.spell = spell;
            // Duration is held between 0.2 and 6 seconds whatever cast time is passed in.
            life = Mathf.Clamp(seconds, 0.2f, 6f);
            motes = Fx.NewParticles(transform, "motes", 200);
            // Both halos get 33 points from the base Line helper, and Ring fills them each tick.
            halo = Line("halo", 33);
            halo2 = Line("halo2", 33);
            // Placed once here so the effect starts at the tip before the first Tick runs.
            Place();
        }

        private void Place()
        {
            if (caster == null)
            {
                return;
            }
            // Uses the wand tip when PokeAim finds one, otherwise a point 1.3 up and 0.5 in front
            // of the caster.
            transform.position = PokeAim.WandTip(spell, out Vector3 tip)
                ? tip
                : caster.position + Vector3.up * 1.3f + caster.forward * 0.5f;
        }

        protected override void Tick(float k)
        {
            if (caster == null)
            {
                Kill();
                return;
            }
            Place();
            Vector3 tip = transform.position;

            // Four motes per tick start 1.5 to 3 units out in a random direction. Velocity
            // -off/rise closes that offset in rise seconds, the same value handed to Emit after
            // the size. For example, an offset of 2 with rise 0.5 moves at 4 units per second.
            for (int i = 0; i < 4; i++)
            {
                Vector3 off = Random.onUnitSphere * Random.Range(1.5f, 3f);
                float rise = Random.Range(0.35f, 0.6f);
                Fx.Emit(motes, tip + off, -off / rise, Random.Range(0.05f, 0.11f), rise,
                    Random.value < 0.5f ? Fx.VenusaurSun : Fx.VenusaurSunEdge);
            }

            // A ring of light around the tip, facing the camera.
            Camera cam = Camera.main;
            // Basis facing the camera: toCam is the view direction, and right and up span the
            // plane the rings are drawn in. With no main camera the rings face world forward.
            Vector3 toCam = cam != null ? (tip - cam.transform.position).normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(toCam, Vector3.up).normalized;
            // When the view is straight up or down the cross product with up vanishes, so world
            // right stands in to keep the basis defined.
            if (right.sqrMagnitude < 1e-4f)
            {
                right = Vector3.right;
            }
            Vector3 up = Vector3.Cross(toCam, right).normalized;
            // The outer radius grows from 0.05 to 0.35 with k, which Lerp clamps to 0..1. At k =
            // 0.5 it is 0.2, and the inner ring is 0.55 of it.
            float r = Mathf.Lerp(0.05f, 0.35f, k);
            // The two rings get opposite-signed phases of different speeds from t, so they turn
            // against each other.
            Ring(halo, tip, right, up, r, 0.08f, t * 9f);
            Ring(halo2, tip, right, up, r * 0.55f, 0.15f, -t * 13f);
            // Envelope shapes the alpha from k, and both line widths thicken as k rises.
            Fx.SetLine(halo, Fx.VenusaurSunEdge, Envelope(k, 0.2f, 0.05f), 0.06f + k * 0.08f);
            Fx.SetLine(halo2, Fx.VenusaurSun, Envelope(k, 0.2f, 0.05f), 0.12f + k * 0.15f);
        }
    }

    // ---- SOLAR BEAM (on fire): a white rod to the target, a gold sheath around it,
    // a helix climbing the shaft, sparks raining off the hit. ----
    internal class VenusaurSolarBeamFx : VenusaurTimedFx
    {
        private LineRenderer core;
        private LineRenderer sheath;
        private LineRenderer spiral;
        private ParticleSystem sparks;
        private Vector3 from;
        private Vector3 to;
        private float width;

        public void Init(Vector3 from, Vector3 to, float width)
        {
            this.from = from;
            this.to = to;
            // Width is clamped to 0.3..5 and scales the core, the sheath, the helix radius and the
            // helix thickness.
            this.width = Mathf.Clamp(width, 0.3f, 5f);
            // A fixed 0.75 second flash, regardless of distance.
            life = 0.75f;
            core = Line("core", 2);
            sheath = Line("sheath", 2);
            spiral = Line("spiral", 64);
            sparks = Fx.NewParticles(transform, "sparks", 220, 0.2f);
            // Core and sheath are straight two-point lines set once; Tick only changes their
            // colour and width.
            core.SetPosition(0, from);
            core.SetPosition(1, to);
            sheath.SetPosition(0, from);
            sheath.SetPosition(1, to);

            // Sixty sparks are scattered at random points along the shaft and forty burst harder
            // from the hit point, all in the one frame of Init.
            for (int i = 0; i < 60; i++)
            {
                Vector3 p = Vector3.Lerp(from, to, Random.value);
                Fx.Emit(sparks, p, Random.onUnitSphere * Random.Range(1f, 4f),
                    Random.Range(0.06f, 0.14f), Random.Range(0.3f, 0.7f), Fx.VenusaurSun);
            }
            for (int i = 0; i < 40; i++)
            {
                Fx.Emit(sparks, to, Random.onUnitSphere * Random.Range(2f, 7f),
                    Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.6f), Fx.VenusaurSunEdge);
            }
            Fx.Shake(to, 18f, 0.25f);
        }

        protected override void Tick(float k)
        {
            // fade falls off quadratically with k and stays high early: k = 0.5 gives 0.75.
            float fade = 1f - k * k;
            // The core thins toward half its starting width factor, while the sheath widens by up
            // to 40%.
            Fx.SetLine(core, Color.white, fade, width * 0.45f * (1f - k * 0.5f));
            Fx.SetLine(sheath, Fx.VenusaurSun, fade * 0.7f, width * (1f + k * 0.4f));

            // Helix around the shaft, spinning toward the target.
            Vector3 along = to - from;
            float dist = along.magnitude;
            // A near-zero beam length would divide by zero, so world forward stands in as the
            // axis.
            Vector3 axis = dist > 0.001f ? along / dist : Vector3.forward;
            Vector3 side = Vector3.Cross(axis, Vector3.up);
            // A vertical beam makes the cross product with up vanish; crossing with world right
            // then gives a usable perpendicular.
            if (side.sqrMagnitude < 1e-4f)
            {
                side = Vector3.Cross(axis, Vector3.right);
            }
            side.Normalize();
            // side and t2 are unit vectors at right angles to the axis and to each other; the
            // helix circles in their plane.
            Vector3 t2 = Vector3.Cross(axis, side);
            int n = spiral.positionCount;
            for (int i = 0; i < n; i++)
            {
                float g = i / (float)(n - 1);
                // The angle rises 1.6 radians per unit of length, so a 10 unit beam winds 16
                // radians, about 2.5 turns. Subtracting t*25 shifts the phase each frame so the
                // coils appear to travel.
                float a = g * dist * 1.6f - t * 25f;
                // Each point sits at fraction g along the beam, offset on a circle of radius
                // width*0.55.
                spiral.SetPosition(i, from + along * g + (side * Mathf.Cos(a) + t2 * Mathf.Sin(a)) * width * 0.55f);
            }
            Fx.SetLine(spiral, Fx.VenusaurSunEdge, fade * 0.8f, width * 0.12f);
        }
    }

    // ---- SPORE (during Sleeping Gas): a puff flies to the point, then the cloud forms. ----
    internal class VenusaurSporeFx : VenusaurTimedFx
    {
        private ParticleSystem spores;
        private Vector3 from;
        private Vector3 at;
        private float radius;
        /// <summary>
        /// Seconds the puff spends in flight; the same value also flattens the cloud below.
        /// </summary>
        private const float Flight = 0.45f;

        public void Init(Vector3 from, Vector3 at, float radius)
        {
            this.from = from;
            this.at = at;
            // The cloud radius is kept within 0.5..12.
            this.radius = Mathf.Clamp(radius, 0.5f, 12f);
            life = 3.2f;
            spores = Fx.NewParticles(transform, "spores", 600, -0.02f);
        }

        protected override void Tick(float k)
        {
            // In flight the puff arcs from from to at, lifted by sin(g·π)·1.2, which peaks at 1.2
            // mid-way. It sheds four spores per tick and returns before any cloud is made.
            if (t < Flight)
            {
                float g = t / Flight;
                Vector3 p = Vector3.Lerp(from, at, g) + Vector3.up * Mathf.Sin(g * Mathf.PI) * 1.2f;
                for (int i = 0; i < 4; i++)
                {
                    Fx.Emit(spores, p + Random.insideUnitSphere * 0.15f,
                        Random.insideUnitSphere * 0.3f, Random.Range(0.08f, 0.16f), 0.6f, Fx.VenusaurSpore);
                }
                return;
            }
            // A dome of lilac spores drifting up and over.
            if (t < 2.05f)
            {
                // t is already past Flight here. From t 0.45 to 0.6 each tick emits 40 spores to
                // form the cloud quickly, then 6 per tick keep it fed until t reaches 2.05. After
                // that nothing more is emitted.
                int n = t < 0.6f ? 40 : 6;
                for (int i = 0; i < n; i++)
                {
                    Vector3 off = Random.insideUnitSphere * radius;
                    // Mirroring y to the positive side and scaling it by 0.45 makes a low dome:
                    // with radius 4 the cloud reaches at most 1.8 above its base.
                    off.y = Mathf.Abs(off.y) * Flight;
                    // About a quarter of the spores are a pale lilac-white instead of the spore
                    // colour.
                    Color c = Random.value < 0.75f ? Fx.VenusaurSpore : new Color(0.95f, 0.88f, 1f);
                    Fx.Emit(spores, at + off + Vector3.up * 0.3f,
                        Random.insideUnitSphere * 0.25f + Vector3.up * 0.1f,
                        Random.Range(0.12f, 0.35f), Random.Range(1.2f, 2f), c);
                }
            }
        }
    }

    // ---- The Zzz over a slept NPC. ----
    internal class VenusaurSleepMarkFx : VenusaurTimedFx
    {
        /// <summary>
        /// One live mark per NPC id: Show replaces an entry, while End and OnDestroy remove it.
        /// </summary>
        private static readonly Dictionary<uint, VenusaurSleepMarkFx> Active =
            new Dictionary<uint, VenusaurSleepMarkFx>();

        public static void Show(uint npcId, float seconds)
        {
            // Without a line material no mark is built and nothing is recorded.
            if (Fx.LineMaterial == null)
            {
                return;
            }
            // Any earlier mark on the same NPC is destroyed first, so repeated sleeps restart the
            // mark rather than stack it.
            End(npcId);
            VenusaurSleepMarkFx fx = new GameObject("MOD_VenusaurZzz").AddComponent<VenusaurSleepMarkFx>();
            fx.Init(npcId, seconds);
            Active[npcId] = fx;
        }

        public static void End(uint npcId)
        {
            // The entry is removed even when its object is already gone.
            if (Active.TryGetValue(npcId, out VenusaurSleepMarkFx fx) && fx != null)
            {
                Destroy(fx.gameObject);
            }
            Active.Remove(npcId);
        }

        private uint npcId;
        private NpcBehaviour npc;
        private readonly LineRenderer[] zs = new LineRenderer[3];

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unity destroys the old mark only later in the frame, after Show has stored its
            // replacement. Checking fx == this keeps that late OnDestroy from removing the new
            // entry.
            if (Active.TryGetValue(npcId, out VenusaurSleepMarkFx fx) && fx == this)
            {
                Active.Remove(npcId);
            }
        }

        private void Init(uint npcId, float seconds)
        {
            this.npcId = npcId;
            npc = NpcOf(npcId);
            // Shown for 0.5 to 60 seconds.
            life = Mathf.Clamp(seconds, 0.5f, 60f);
            for (int i = 0; i < zs.Length; i++)
            {
                zs[i] = Line("z" + i, 4);
            }
        }

        protected override void Tick(float k)
        {
            if (npc == null || npc.IsKilled)
            {
                Kill();
                return;
            }
            Vector3 head = npc.CenterPosition + Vector3.up * 1.2f;
            Camera cam = Camera.main;
            Vector3 right = cam != null ? cam.transform.right : Vector3.right;
            for (int i = 0; i < zs.Length; i++)
            {
                // Each of the three letters loops its rise u from 0 to 1 every 1/0.45 ≈ 2.2
                // seconds. The loops are offset by a third of a cycle, so the letters are spread
                // low, middle and high.
                float u = Mathf.Repeat(t * 0.45f + i / 3f, 1f);
                // Letters grow from 0.12 to 0.30 in half-size as they rise 1.1 units, and sway up
                // to 0.25 along camera right.
                float s = 0.12f + u * 0.18f;
                Vector3 center = head + Vector3.up * u * 1.1f + right
                    * Mathf.Sin(u * 6f + i) * 0.25f;
                // The four points, top-left, top-right, bottom-left and bottom-right in that
                // order, trace a Z in the camera's right/up plane.
                zs[i].SetPosition(0, center + (-right + Vector3.up) * s);
                zs[i].SetPosition(1, center + (right + Vector3.up) * s);
                zs[i].SetPosition(2, center + (-right - Vector3.up) * s);
                zs[i].SetPosition(3, center + (right - Vector3.up) * s);
                // sin(u·π) fades each letter in at the bottom of its loop and out at the top,
                // multiplied by the overall envelope.
                Fx.SetLine(zs[i], Fx.VenusaurSpore, Mathf.Sin(u * Mathf.PI) * Envelope(k, 0.02f, 0.05f), 0.035f);
            }
        }
    }

    // ---- LEECH SEED (during Sleeping Gas over a slept NPC): a seed flies in, then vines
    // climb the victim while its life drifts to the caster. ----
    internal class VenusaurLeechFx : VenusaurTimedFx
    {
        private Vector3 from;
        private NpcBehaviour npc;
        private Pawn caster;
        private LineRenderer seed;
        private readonly LineRenderer[] vines = new LineRenderer[4];
        private ParticleSystem motes;
        /// <summary>
        /// Seed flight time. It is added on top of the clamped duration, so the vines keep the full
        /// requested time.
        /// </summary>
        private const float Flight = 0.3f;

        public void Init(Vector3 from, uint npcId, uint casterId, float seconds)
        {
            this.from = from;
            npc = NpcOf(npcId);
            // A caster that cannot be found only stops the returning motes; the vines still play.
            caster = PawnOf(casterId);
            life = Mathf.Clamp(seconds, 0.5f, 60f) + Flight;
            seed = Line("seed", 2);
            for (int i = 0; i < vines.Length; i++)
            {
                vines[i] = Line("vine" + i, 24);
            }
            motes = Fx.NewParticles(transform, "motes", 300);
        }

        protected override void Tick(float k)
        {
            // Losing or killing the victim ends the effect, even mid-flight.
            if (npc == null || npc.IsKilled)
            {
                Kill();
                return;
            }
            Vector3 at = npc.CenterPosition;
            if (t < Flight)
            {
                // During flight the seed is a 0.25 long dash moving toward the victim's current
                // centre, pointing along the original throw direction.
                Vector3 p = Vector3.Lerp(from, at, t / Flight);
                seed.SetPosition(0, p);
                seed.SetPosition(1, p + (at - from).normalized * 0.25f);
                Fx.SetLine(seed, Fx.VenusaurLeaf, 1f, 0.12f);
                return;
            }
            // After landing, the seed is hidden with zero alpha and zero width rather than
            // destroyed.
            Fx.SetLine(seed, Fx.VenusaurLeaf, 0f, 0f);

            // Vines climb, each spiralling around the body at its own phase.
            float grow = Mathf.Clamp01((t - Flight) / 0.5f);
            float vigour = Envelope(k, 0.01f, 0.08f);
            float span = 1.6f;
            for (int v = 0; v < vines.Length; v++)
            {
                LineRenderer vine = vines[v];
                int n = vine.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // g is the point's fraction times grow, so early on all 24 points crowd into
                    // the lower part of the vine.
                    float g = i / (float)(n - 1) * grow;
                    // There are 9 radians of twist over the full height, a quarter-turn phase per
                    // vine so the four sit evenly around the body, and a slow t*0.6 rotation.
                    float a = g * 9f + v * Mathf.PI * 0.5f + t * 0.6f;
                    // The radius wobbles between 0.45 and 0.65 around the NPC's transform
                    // position, and the vine climbs up to span = 1.6 above it.
                    float rad = 0.55f + 0.1f * Mathf.Sin(g * 13f + v);
                    vine.SetPosition(i, npc.transform.position
                        + new Vector3(Mathf.Cos(a) * rad, g * span, Mathf.Sin(a) * rad));
                }
                Fx.SetLine(vine, v % 2 == 0 ? Fx.VenusaurLeaf : Fx.VenusaurDeepLeaf, vigour, 0.05f);
            }

            // The life drifting back.
            if (caster != null && !caster.IsDead && Random.value < 0.6f)
            {
                Vector3 home = caster.transform.position + Vector3.up * 1.1f;
                // Lifetime is the distance over 8, clamped to 0.2..2.5, and velocity is the gap
                // over that lifetime, so the mote spans the gap as it expires. For example, a
                // distance of 4 gives 0.5 seconds at 8 units per second.
                float life2 = Mathf.Clamp(Vector3.Distance(at, home) / 8f, 0.2f, 2.5f);
                Fx.Emit(motes, at + Random.insideUnitSphere * 0.4f,
                    (home - at) / life2, Random.Range(0.06f, 0.12f), life2, Fx.HealColor);
            }
        }
    }

    // ---- VINE WHIP (on fire): the lash extends from the caster's hand to the target,
    // holds while the caster is pulled along it, or reels its tip back. ----
    internal class VenusaurVineFx : VenusaurTimedFx
    {
        private Vector3 from;
        private Vector3 to;
        private Pawn caster;
        private bool pullSelf;
        private float travel;
        private LineRenderer vine;
        private LineRenderer leaves;
        /// <summary>
        /// Seconds for the lash to extend to full length.
        /// </summary>
        private const float Lash = 0.18f;

        public void Init(Vector3 from, Vector3 to, uint casterId, bool pullSelf, float travel)
        {
            this.from = from;
            this.to = to;
            this.pullSelf = pullSelf;
            // travel, clamped to 0.1..4, is how long the lash holds or reels. life adds the lash
            // time and a 0.25 second retraction.
            this.travel = Mathf.Clamp(travel, 0.1f, 4f);
            caster = PawnOf(casterId);
            life = Lash + this.travel + 0.25f;
            vine = Line("vine", 20);
            leaves = Line("leaves", 20);
        }

        protected override void Tick(float k)
        {
            // The hand follows the live caster each tick; without a caster the stored start point
            // is used.
            Vector3 hand = caster != null
                ? caster.transform.position + Vector3.up * 1.2f + caster.transform.forward * 0.3f
                : from;
            Vector3 end = to;
            float extent;
            // extent is the fraction of the line drawn: it rises 0 to 1 during the lash, stays 1
            // while holding, then falls back to 0 over the final 0.25 seconds.
            if (t < Lash)
            {
                extent = t / Lash;
            }
            else if (t < Lash + travel)
            {
                extent = 1f;
            }
            else
            {
                extent = 1f - Mathf.Clamp01((t - Lash - travel) / 0.25f);
            }
            // In reel mode the tip moves from the target back to the hand over travel, so the line
            // is already short when retraction starts.
            if (!pullSelf && t >= Lash)
            {
                // Reel: the tip retracts toward the caster; the caster's position holds.
                end = Vector3.Lerp(to, hand, Mathf.Clamp01((t - Lash) / travel));
            }
            Vector3 straight = end - hand;
            Vector3 side = Vector3.Cross(straight.normalized, Vector3.up);
            // For a vertical lash, world right replaces the vanished perpendicular.
            if (side.sqrMagnitude < 1e-4f)
            {
                side = Vector3.right;
            }
            int n = vine.positionCount;
            // Wave amplitude starts at 0.35 and shrinks to zero as the lash extends, then a slight
            // 0.05 ripple remains.
            float wave = t < Lash ? 0.35f * (1f - extent) : 0.05f;
            for (int i = 0; i < n; i++)
            {
                float g = i / (float)(n - 1) * extent;
                // Points get a sideways ripple of one and a half sine periods moving with t*20,
                // plus a downward sag that peaks mid-line.
                Vector3 p = hand + straight * g
                    + side.normalized * Mathf.Sin(g * Mathf.PI * 3f + t * 20f) * wave
                    + Vector3.down * Mathf.Sin(g * Mathf.PI) * wave;
                vine.SetPosition(i, p);
                // The leaf line follows the vine with a small alternating sideways offset, giving
                // it a jagged fringe.
                leaves.SetPosition(i, p + side.normalized * 0.06f * Mathf.Sin(i * 2.1f));
            }
            Fx.SetLine(vine, Fx.VenusaurDeepLeaf, 1f, 0.07f);
            Fx.SetLine(leaves, Fx.VenusaurLeaf, 0.8f, 0.1f);
        }
    }

    // ---- PETRIFY FRENZY (on fire): real roots erupt along the line, one after another,
    // rise, hold, sink back under the ground. ----
    internal class VenusaurFrenzyFx : VenusaurTimedFx
    {
        /// <summary>
        /// One spawned root: its transform, its start time and its target height.
        /// </summary>
        private class Root
        {
            public Transform T;
            public float At;
            public float Height;
        }

        /// <summary>
        /// Seconds over which the roots start one after another along the line; sinking takes the
        /// same span.
        /// </summary>
        private const float Spread = 0.6f;
        private readonly List<Root> roots = new List<Root>();
        private ParticleSystem dirt;
        private float hold;

        public void Init(Vector3 from, Vector3 to, float width, float hold)
        {
            this.hold = Mathf.Clamp(hold, 0.5f, 30f);
            // life covers the staggered start, the hold, and 0.8 seconds in which the 0.6 second
            // sink finishes.
            life = Spread + this.hold + 0.8f;
            dirt = Fx.NewParticles(transform, "dirt", 400, 1f);
            Material mat = Mat(Fx.VenusaurRoot);
            Material leaf = Mat(Fx.VenusaurDeepLeaf);

            Vector3 along = to - from;
            float len = along.magnitude;
            Vector3 dir = len > 0.01f ? along / len : Vector3.forward;
            // side is horizontal and perpendicular to the line; roots scatter up to width/2 to
            // either side.
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            // About one root per 0.9 units, at least 3 and at most 40. A 9 unit line gives 10
            // roots at fractions 0.05 to 0.95, starting at 0.03 to 0.57 seconds.
            int n = Mathf.Clamp(Mathf.RoundToInt(len / 0.9f), 3, 40);
            for (int i = 0; i < n; i++)
            {
                float g = (i + 0.5f) / n;
                Vector3 p = from + dir * len * g + side * Random.Range(-width * 0.5f, width * 0.5f);
                Transform root = new GameObject("root").transform;
                root.SetParent(transform, false);
                // Each root is dropped to the ground found below a point 0.8 above its spot, with
                // range 3 passed to GroundBelow.
                root.position = Combat.GroundBelow(p + Vector3.up * 0.8f, null, 3f);
                root.rotation = Quaternion.Euler(Random.Range(-18f, 18f),
                    Random.Range(0f, 360f), Random.Range(-18f, 18f));
                float height = Random.Range(1.2f, 2.4f);
                // A thick cylinder spire with a crook, a knob at the top and a leafy mound at its foot.
                Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.5f, 0f),
                    new Vector3(0.38f, 0.5f, 0.38f), Vector3.zero, mat);
                Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0.08f, 1.25f, 0f),
                    new Vector3(0.22f, 0.35f, 0.22f), new Vector3(0f, 0f, -14f), mat);
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.18f, 1.62f, 0f),
                    new Vector3(0.16f, 0.2f, 0.16f), Vector3.zero, mat);
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.08f, 0f),
                    new Vector3(0.7f, 0.18f, 0.7f), Vector3.zero, leaf);
                // Roots start flattened to 1% height and are scaled up by Tick.
                root.localScale = new Vector3(1f, 0.01f, 1f);
                roots.Add(new Root
                {
                    T = root,
                    At = Spread * g,
                    Height = height
                });
            }
        }

        protected override void Tick(float k)
        {
            foreach (Root root in roots)
            {
                if (root.T == null)
                {
                    continue;
                }
                // local is the time since this root's start; before that, rise stays 0.
                float local = t - root.At;
                float rise = Mathf.Clamp01(local / 0.18f);
                // All roots sink together, from Spread+hold over Spread seconds.
                float down = Mathf.Clamp01((t - (Spread + hold)) / Spread);
                // Height is rise × (1 − down), floored at 0.01 so the scale never reaches zero,
                // times 62% of the root's height. A 2 unit root peaks at a scale of 1.24.
                float height = Mathf.Max(0.01f, rise * (1f - down)) * root.Height * 0.62f;
                root.T.localScale = new Vector3(1f, height, 1f);
                // A window of 1.5 frame times after the start catches the first frame past it,
                // bursting dirt and a small shake as the root breaks ground.
                if (local >= 0f && local < Time.deltaTime * 1.5f)
                {
                    for (int i = 0; i < 12; i++)
                    {
                        Fx.Emit(dirt, root.T.position + Vector3.up * 0.1f,
                            Random.insideUnitSphere * 2f + Vector3.up * 3f,
                            Random.Range(0.08f, 0.18f), 0.8f, Fx.DirtColor);
                    }
                    Fx.Shake(root.T.position, 10f, 0.05f);
                }
            }
        }
    }
}
