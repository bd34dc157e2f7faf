/*
 * Spawns wooden puppets around a point for a set time; each drops in on a thread, walks to and
 * strikes the nearest enemy from a periodic scan, then rises and hides. Init clamps its inputs,
 * creates materials that it keeps so OnDestroy can destroy them, places each puppet using floor
 * and clearance probes, and builds each one hidden. Update rescans enemies every 0.5 s into a
 * shared list, then runs Step for each puppet; Step handles the drop, the leave and the pose,
 * calling Move, which calls Think on its own timer to pick targets. A static list of running
 * instances and a one-time subscription to round start and end let StopAll destroy every live
 * instance.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand;

/// <summary>
/// The wooden puppets dropping in on their wires, going for the monsters around the drop spot,
/// and going back up when the jutsu ends.
///
/// Everything is scaled off <see cref="SasoriPuppetsFx.Puppet.Size"/>.
/// </summary>
internal class SasoriPuppetsFx : MonoBehaviour
{
    // how long a puppet takes to land
    private const float DropTime = 0.35f;

    /// <summary>
    /// All the per-puppet times (DropAt, LeaveAt, NextThink, AttackAt and so on) are on the
    /// component's own clock t, not Time.time.
    /// </summary>
    private class Puppet
    {
        public Transform Root, Body, Head, ArmL, ArmR, LegL, LegR, Blade;
        public LineRenderer Thread;

        public Vector3 Pos;
        public float Yaw;
        /// <summary>
        /// FloorY is the ground height under the puppet; AnchorY is the height the thread hangs
        /// from, and the drop starts and the leave ends just below it.
        /// </summary>
        public float FloorY, AnchorY;
        /// <summary>
        /// Anchor is where the top of the thread sits horizontally; Step drifts it toward the
        /// puppet so the thread trails behind.
        /// </summary>
        public Vector3 Anchor;
        public float DropAt;
        public float Size;
        public float Phase;
        public float Speed;
        /// <summary>
        /// Starting at -10 keeps the 0.3 s strike pose off until a first real attack.
        /// </summary>
        public float AttackAt = -10f;

        public NpcBehaviour Target;
        public Vector3 Goal;
        public float NextThink;
        public float NextFloor;
        public float NextLook;
        public bool Blocked;
        public float NextAttack;
        public Vector3 AttackDir;
        /// <summary>
        /// Each puppet stands on its own spot of a circle around its target, so several on one
        /// enemy spread out.
        /// </summary>
        public float RingAngle, RingDist;
        public float LeaveAt;
        /// <summary>
        /// Active turns on once DropAt passes; a Gone puppet is skipped for good.
        /// </summary>
        public bool Active, Gone;

        // how much it's walking right now, so the legs and arm swing and the body turns over as it goes
        public float MoveK;
    }

    private readonly List<Puppet> puppets = new();
    /// <summary>
    /// Cleared and refilled by every scan in Update, and read by Think.
    /// </summary>
    private readonly List<NpcBehaviour> monsters = new();
    private readonly List<Material> mats = new();
    // the puppets still up, if the round ends while the jutsu is still going
    private static readonly List<SasoriPuppetsFx> Running = new();
    /// <summary>
    /// Keeps the static round-event subscription to a single one, however many instances are made.
    /// </summary>
    private static bool listening;
    private YAPYAP.Pawn caster;
    private Vector3 center;
    private float seconds, radius;
    /// <summary>
    /// nextScan runs on t, but nextSound runs on Time.time and is shared by all puppets of this
    /// instance.
    /// </summary>
    private float t, nextScan, nextSound;
    /// <summary>
    /// Makes the leaving puffs happen once.
    /// </summary>
    private bool poofed;

    private EventReference impact;
    private ParticleSystem chips;

    /// <param name="count">how many puppets go in</param>
    public void Init(YAPYAP.Pawn caster, Vector3 center, float seconds, float radius, int count,
                     EventReference impact)
    {
        if (!listening)
        {
            listening = true;
            RoundEvents.Started += StopAll;
            RoundEvents.Ended += StopAll;
        }
        Running.Add(this);

        this.caster = caster;
        this.center = center;
        // Inputs are clamped: seconds to 1..120, radius to 1..40, count to 1..150.
        this.seconds = Mathf.Clamp(seconds, 1f, 120f);
        this.radius = Mathf.Clamp(radius, 1f, 40f);
        this.impact = impact;
        count = Mathf.Clamp(count, 1, 150);

        // Four body materials, cycled by index so neighbouring puppets differ in colour.
        var bodyMats = new[] { Keep(SasoriLook.Wood(SasoriLook.WoodLight, 1.5f)),
                               Keep(SasoriLook.Wood(SasoriLook.WoodMid,   1.5f)),
                               Keep(SasoriLook.Wood(SasoriLook.Lacquer,   1.5f)),
                               Keep(SasoriLook.Wood(SasoriLook.WoodDark,  1.5f)) };
        var limbMat = Keep(SasoriLook.Wood(SasoriLook.WoodMid,  1f));
        var headMat = Keep(SasoriLook.Wood(SasoriLook.WoodPale, 1f));
        var iron = Keep(SasoriLook.MetalMat(SasoriLook.IronLight, 0.7f));

        chips = Fx.NewParticles(transform, "chips", 300, 0.9f);

        // Where they go in: kept back from the walls, checked from a little above the floor, and
        // hung from a wire up to the ceiling or the first thing above them.
        var here = center + Vector3.up; // a little above the floor
        // rise lifts the start of the floor probe above each spot, and drop + rise (6.5) is the
        // distance handed to it.
        const float rise = 1.5f, drop = 5f;

        for (int i = 0; i < count; i++)
        {
            // where it comes down, by the drop spot, not over top of it
            var off = Random.insideUnitCircle * this.radius * 0.92f;
            var flat = new Vector3(off.x, 0f, off.y);

            float dist = flat.magnitude;
            // Points almost on the centre skip the wall check, since dividing by dist would blow
            // up. If a wall is closer than dist + 0.4, the point is pulled back to 0.45 short of
            // it, never below zero: dist 5 and toWall 3 give an offset of 2.55.
            if (dist > 0.05f)
            {
                float toWall = SasoriLook.Clear(here, flat / dist, dist + 0.4f, null);
                if (toWall < dist + 0.4f) flat = flat / dist * Mathf.Max(0f, toWall - 0.45f);
            }

            var spot  = center + flat;
            // where it stands, and the height of the wire (or the first thing it'd hit dropping in)
            float fy = SasoriLook.FloorY(spot + Vector3.up * rise, drop + rise, null);
            // height is the clear distance straight up from 0.5 above the floor, at most 9, so
            // AnchorY lands just under whatever is overhead; with nothing hit it is fy + 9.35.
            float height = SasoriLook.Clear(new Vector3(spot.x, fy + 0.5f, spot.z), Vector3.up, 9f, null);

            var p = new Puppet
            {
                Pos = new Vector3(spot.x, fy, spot.z),
                FloorY = fy,
                AnchorY = fy + 0.5f + height - 0.15f,
                Anchor = spot,
                DropAt = Random.Range(0f, 0.9f),
                Size = Random.Range(0.75f, 0.95f),
                Phase = Random.Range(0f, 10f),
                Speed = Random.Range(3.2f, 4.8f),
                Yaw = Random.Range(0f, 360f),
                RingAngle = Random.Range(0f, Mathf.PI * 2f),
                RingDist = Random.Range(0.75f, 1.3f),
                NextThink = Random.Range(0.9f, 1.5f),
                // they don't all come down at once
                LeaveAt = this.seconds + Random.Range(0f, 0.5f),
            };
            // The goal starts at the puppet's own spot, so it stands still until its first Think.
            p.Goal = p.Pos;

            // About half get a blade in the right hand.
            Build(p, bodyMats[i % bodyMats.Length], limbMat, headMat, iron, Random.value < 0.5f);
            puppets.Add(p);
        }
    }

    /// <summary>
    /// Records each created material so OnDestroy can destroy it.
    /// </summary>
    private Material Keep(Material m) { mats.Add(m); return m; }

    /// <summary>
    /// Blocky wooden puppet: a box for a body, rods for the limbs, a small wooden head with no
    /// eyes, and on some of them a blade in the right hand. It starts hidden until it drops.
    /// </summary>
    private void Build(Puppet p, Material bodyMat, Material limbMat, Material headMat, Material iron, bool blade)
    {
        p.Root = new GameObject("puppet").transform;
        p.Root.SetParent(transform, false);
        float s = p.Size;

        // proportioned like a wooden marionette: near the floor, a handful of blocks
        p.Body = Fx.Part(p.Root, PrimitiveType.Cube, new Vector3(0f, 0.62f, 0f) * s,
                         new Vector3(0.26f, 0.34f, 0.14f) * s, Vector3.zero, bodyMat).transform;

        p.Head = Fx.Part(p.Root, PrimitiveType.Sphere, new Vector3(0f, 0.92f, 0f) * s,
                         Vector3.one * 0.2f * s, Vector3.zero, headMat).transform;

        // The limbs start as small placeholders; SasoriLook.Limb sets their position and size
        // every frame in Step.
        p.ArmL = Fx.Part(p.Root, PrimitiveType.Cylinder, Vector3.zero, Vector3.one * 0.05f, Vector3.zero, limbMat).transform;
        p.ArmR = Fx.Part(p.Root, PrimitiveType.Cylinder, Vector3.zero, Vector3.one * 0.05f, Vector3.zero, limbMat).transform;
        p.LegL = Fx.Part(p.Root, PrimitiveType.Cylinder, Vector3.zero, Vector3.one * 0.05f, Vector3.zero, limbMat).transform;
        p.LegR = Fx.Part(p.Root, PrimitiveType.Cylinder, Vector3.zero, Vector3.one * 0.05f, Vector3.zero, limbMat).transform;

        if (blade)
            p.Blade = Fx.Part(p.Root, PrimitiveType.Cube, Vector3.zero,
                              new Vector3(0.025f, 0.3f, 0.07f) * s, Vector3.zero, iron).transform;

        // The thread is not under Root, so hiding Root doesn't hide it; it is enabled and disabled
        // separately.
        p.Thread = Fx.NewLine(transform, "thread");
        p.Thread.numCapVertices = 0;
        // Starts at zero alpha; Step fades it in.
        Fx.SetLine(p.Thread, SasoriLook.Thread, 0f, 0.008f);

        p.Root.gameObject.SetActive(false);
        p.Thread.enabled = false;
    }

    /// <summary>The round started or ended: put the puppets away.</summary>
    private static void StopAll()
    {
        // Works on a copy, since the list is cleared right after and each instance's OnDestroy
        // removes itself from it too.
        foreach (var p in Running.ToArray())
            if (p != null) Destroy(p.gameObject);
        Running.Clear();
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;

        if (t >= nextScan)
        {
            // Scans every 0.5 s, 1.5 m past the radius so enemies just outside are still chased;
            // an exception leaves the list empty or partly filled.
            nextScan = t + 0.5f;
            monsters.Clear();
            try
            {
                foreach (var m in Combat.FindEnemies(center, radius + 1.5f))
                    if (m != null && !m.IsKilled) monsters.Add(m);
            }
            catch (Exception) { }
        }

        // them going back: a little puff while they're going
        if (!poofed && t >= seconds)
        {
            poofed = true;
            // At most 4 puffs, each active puppet having a 20% chance, and counted only when
            // GamePoof returns true.
            int n = 0;
            foreach (var p in puppets)
            {
                if (n >= 4) break;
                if (!p.Gone && p.Active && p.Root != null && Random.value <= 0.2f
                    && Fx.GamePoof(p.Root.position + Vector3.up * 0.5f, 0.5f)) n++;
            }
        }

        bool any = false;
        foreach (var p in puppets)
        {
            if (p.Gone) continue;
            any = true;
            // A puppet that throws is hidden and marked Gone, so one failure neither stops the
            // others nor repeats every frame.
            try { Step(p, dt); }
            catch (Exception) { p.Gone = true; if (p.Root) p.Root.gameObject.SetActive(false); if (p.Thread) p.Thread.enabled = false; }
        }

        // done once they're all back up, or a little after the time's up in any case
        if (!any || t > seconds + 3f) Destroy(gameObject);
    }

    private void Step(Puppet p, float dt)
    {
        // Stays hidden and still until its DropAt time.
        if (!p.Active)
        {
            if (t < p.DropAt) return;
            p.Active = true;
            p.Root.gameObject.SetActive(true);
            p.Thread.enabled = true;
        }

        float s = p.Size;
        float sinceDrop = t - p.DropAt;
        float sinceLeave = t - p.LeaveAt;
        float floor = p.FloorY;

        // Falls from 0.6 below the anchor to the floor over 0.35 s, eased by k squared so it
        // speeds up like a fall; halfway through, at 0.175 s, it has covered only a quarter of the
        // way. A 0.25 s bounce of up to 0.12 follows.
        if (sinceDrop < DropTime)
        {
            float k = sinceDrop / DropTime;
            floor = Mathf.Lerp(p.AnchorY - 0.6f, p.FloorY, k * k);
        }
        else if (sinceDrop < DropTime + 0.25f)
        {
            floor = p.FloorY + Mathf.Sin((sinceDrop - DropTime) / 0.25f * Mathf.PI) * 0.12f;
        }

        // Leaving overrides any drop: it rises to 0.2 below the anchor over 0.45 s, then is hidden
        // and marked Gone.
        if (sinceLeave >= 0f)
        {
            float k = Mathf.Clamp01(sinceLeave / 0.45f);
            floor = Mathf.Lerp(p.FloorY, p.AnchorY - 0.2f, k * k);
            if (k >= 1f)
            {
                p.Gone = true;
                if (p.Root) p.Root.gameObject.SetActive(false);
                if (p.Thread) p.Thread.enabled = false;
                return;
            }
        }

        // Walks only after 0.55 s from the drop and before leaving; otherwise its walk amount
        // eases down to 0 at 4 per second.
        if (sinceDrop >= 0.55f && sinceLeave < 0f) Move(p, dt);
        else p.MoveK = Mathf.MoveTowards(p.MoveK, 0f, dt * 4f);

        // Legs and arms moving with the walking, the body leaning into it and into a strike.
        p.Phase += dt * (5f + 6f * p.MoveK);
        float bob = Mathf.Abs(Mathf.Sin(p.Phase)) * 0.08f * s * p.MoveK;

        float ak = t - p.AttackAt;
        Vector3 lean = Vector3.zero;
        float strike = 0f;
        // The strike lasts 0.3 s; sin rises from 0 to 1 at 0.15 s and back, leaning up to 0.45
        // along the attack direction.
        if (ak >= 0f && ak < 0.3f)
        {
            float k = Mathf.Sin(ak / 0.3f * Mathf.PI);
            lean = p.AttackDir * 0.45f * k;
            strike = k;
        }

        p.Root.position = new Vector3(p.Pos.x, floor + bob, p.Pos.z) + lean;
        p.Root.rotation = Quaternion.Euler(0f, p.Yaw, 0f);

        float swing = Mathf.Sin(p.Phase * 1.7f) * 0.05f;
        float gait  = Mathf.Sin(p.Phase) * 0.14f * p.MoveK;

        if (p.Body != null)
            p.Body.localRotation = Quaternion.Euler(8f * p.MoveK + 20f * strike,
                                                    0f, Mathf.Sin(p.Phase * 0.9f) * 6f);

        // two legs walking in opposite time
        var hipL = new Vector3(-0.07f, 0.44f, 0f) * s;
        var hipR = new Vector3( 0.07f, 0.44f, 0f) * s;
        SasoriLook.Limb(p.LegL, hipL, new Vector3(-0.08f, 0.02f,  gait) * s, 0.05f * s);
        SasoriLook.Limb(p.LegR, hipR, new Vector3( 0.08f, 0.02f, -gait) * s, 0.05f * s);

        var shL = new Vector3(-0.17f, 0.76f, 0f) * s;
        var shR = new Vector3( 0.17f, 0.76f, 0f) * s;
        var handL = new Vector3(-0.22f, 0.44f + swing, 0.06f - gait) * s;
        // The right hand blends toward a raised, forward pose; scaling by 1.6 makes the blend
        // complete once strike reaches 0.625.
        var handR = Vector3.Lerp(new Vector3(0.22f, 0.44f - swing, 0.06f + gait) * s,
                                 new Vector3(0.12f, 0.98f - 0.5f * strike, 0.20f + 0.35f * strike) * s,
                                 Mathf.Clamp01(strike * 1.6f));
        SasoriLook.Limb(p.ArmL, shL, handL, 0.045f * s);
        SasoriLook.Limb(p.ArmR, shR, handR, 0.045f * s);

        if (p.Blade != null)
        {
            // The blade extends from the hand along the shoulder-to-hand direction.
            var h = (handR - shR).normalized;
            p.Blade.localPosition = handR + h * 0.14f * s;
            p.Blade.localRotation = Quaternion.FromToRotation(Vector3.up, h);
        }
        // a wooden puppet's head moves with its body, not its own bounce
        if (p.Head != null) p.Head.localPosition = new Vector3(0f, 0.92f, 0f) * s + Vector3.forward * 0.05f * strike * s;

        // Easing the anchor toward the puppet makes the thread slant behind it while it walks.
        p.Anchor = Vector3.Lerp(p.Anchor, p.Root.position, dt * 2.5f);

        if (p.Thread != null && p.Head != null)
        {
            // The thread fades in over the first 0.2 s after the drop and out over the 0.45 s of
            // the leave.
            float seen = Mathf.Clamp01(sinceDrop / 0.2f) * (sinceLeave >= 0f ? 1f - Mathf.Clamp01(sinceLeave / 0.45f) : 1f);
            p.Thread.SetPosition(0, new Vector3(p.Anchor.x, p.AnchorY, p.Anchor.z));
            p.Thread.SetPosition(1, p.Head.position + Vector3.up * 0.1f * s);
            Fx.SetLine(p.Thread, SasoriLook.Thread, 0.45f * seen, 0.008f);
        }
    }

    private void Move(Puppet p, float dt)
    {
        // Re-thinks every 0.6 to 1.2 s.
        if (t >= p.NextThink) { p.NextThink = t + Random.Range(0.6f, 1.2f); Think(p); }

        if (p.Target != null && !p.Target.IsKilled)
        {
            var tp = p.Target.transform.position;
            // The goal is this puppet's point on the circle around the target.
            p.Goal = tp + new Vector3(Mathf.Cos(p.RingAngle), 0f, Mathf.Sin(p.RingAngle)) * p.RingDist;

            var to = DomainHelpers.Flat(p.Target.CenterPosition - p.Root.position);
            // Strikes when within RingDist + 0.6 horizontally and the 0.7 to 1.1 s cooldown has
            // passed.
            if (to.magnitude < p.RingDist + 0.6f && t >= p.NextAttack)
            {
                p.NextAttack = t + Random.Range(0.7f, 1.1f);
                p.AttackAt = t;
                p.AttackDir = to.sqrMagnitude > 0.0001f ? to.normalized : Vector3.forward;

                var hit = p.Target.CenterPosition - p.AttackDir * 0.3f;
                for (int i = 0; i < 3; i++)
                    Fx.Emit(chips, hit + Random.insideUnitSphere * 0.2f,
                            Random.insideUnitSphere * 2f + Vector3.up,
                            Random.Range(0.04f, 0.08f), Random.Range(0.3f, 0.5f),
                            Color.Lerp(SasoriLook.WoodLight, SasoriLook.WoodPale, Random.value));
                // One sound every 0.5 s at most for the whole group, so many strikes don't stack.
                if (Time.time >= nextSound)
                {
                    nextSound = Time.time + 0.5f;
                    Fx.PlayQuiet(impact, hit, 0.12f);
                }
            }
        }

        var toGoal = DomainHelpers.Flat(p.Goal - p.Pos);
        float dist = toGoal.magnitude;

        // Looks 0.6 ahead from 0.5 up every 0.25 s and counts as blocked under 0.55 clear; Blocked
        // holds until the next look or Think.
        if (t >= p.NextLook && dist > 0.1f)
        {
            p.NextLook = t + 0.25f;
            p.Blocked = SasoriLook.Clear(p.Pos + Vector3.up * 0.5f, toGoal / dist, 0.6f, null) < 0.55f;
        }

        // The legs want to walk only above 0.15 from the goal, while the body still creeps in down
        // to 0.05.
        float go = (dist > 0.15f && !p.Blocked) ? 1f : 0f;
        p.MoveK = Mathf.MoveTowards(p.MoveK, go, dt * 5f);

        if (dist > 0.05f && !p.Blocked)
        {
            // it moves in lurches, quicker and slower with its step
            float pace = DropTime + 0.65f * Mathf.Abs(Mathf.Sin(p.Phase * 1.3f));
            float step = Mathf.Min(dist, p.Speed * pace * dt);
            p.Pos += toGoal / dist * step;

            // Atan2(x, z) gives a yaw of 0 along +Z; it turns at most 420 degrees per second.
            float want = Mathf.Atan2(toGoal.x, toGoal.z) * Mathf.Rad2Deg;
            p.Yaw = Mathf.MoveTowardsAngle(p.Yaw, want, 420f * dt);
        }
        else if (p.Target != null)
        {
            var dir = DomainHelpers.Flat(p.Target.CenterPosition - p.Pos);
            if (dir.sqrMagnitude > 0.0001f)
            {
                float want = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                p.Yaw = Mathf.MoveTowardsAngle(p.Yaw, want, 420f * dt);
            }
        }

        // Re-probes the floor every 0.4 s and takes only changes under 1.2, so a probe reaching a
        // far level doesn't snap it.
        if (t >= p.NextFloor)
        {
            p.NextFloor = t + 0.4f;
            float f = SasoriLook.FloorY(p.Pos + Vector3.up * 1.2f, 3f, null);
            if (Mathf.Abs(f - p.FloorY) < 1.2f) p.FloorY = f;
        }
    }

    private void Think(Puppet p)
    {
        // Picks the nearest live enemy by squared distance.
        NpcBehaviour pick = null;
        float best = float.MaxValue;
        foreach (var m in monsters)
        {
            if (m == null || m.IsKilled) continue;
            float d = (m.transform.position - p.Pos).sqrMagnitude;
            if (d < best) { best = d; pick = m; }
        }

        p.Target = pick;
        // Cleared so a new goal gets tried until the next look.
        p.Blocked = false;
        if (pick != null)
        {
            // A 30% chance of a new spot on the circle keeps them shuffling around the target.
            if (Random.value < 0.3f) p.RingAngle = Random.Range(0f, Mathf.PI * 2f);
        }
        else
        {
            // With no target it wanders to a point within 80% of the radius around the centre.
            var off = Random.insideUnitCircle * radius * 0.8f;
            p.Goal = center + new Vector3(off.x, 0f, off.y);
        }
    }

    private void OnDestroy()
    {
        // Drops this instance from the running list and destroys the materials made in Init.
        Running.Remove(this);
        foreach (var m in mats)
            if (m != null) Destroy(m);
    }
}
