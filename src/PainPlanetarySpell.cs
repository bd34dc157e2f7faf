/*
 * Casting puts one orb per caster on the server and refunds the charge when the caster already has
 * an orb or the room is too low. PainPlanetaryRunner keeps the orb's timeline in its running time
 * t. Before ThrowSeconds it only rises. Until the gather time ends it scans every 0.15 s for
 * monsters and loose bodies. It then anchors, and once End is reached it crumbles. Caught items
 * are moved to slots on a spinning sphere in both Update and FixedUpdate. Clients learn of the
 * gather, anchor and crumble phases through RpcPlayEffect, with its four floats packed into a
 * Quaternion. The static Active, CaughtNpcs and CaughtBodies are shared by every runner and are
 * emptied whenever a round starts or ends.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>Planetary Devastation (living wand): a ball of rubble hanging
    /// over your head that drags every living thing into it, holds them and
    /// lets every object it took go, until it breaks up on its own.</summary>
    public class PainPlanetarySpell : Spell
    {
        /// <summary>
        /// These are the three codes the RPC override compares against; any other effect type falls
        /// through to the base handler.
        /// </summary>
        private const int GatherEffect = Fx.PainPlanetaryCode;
        private const int AnchorEffect = Fx.PainPlanetaryAnchorCode;
        private const int CrumbleEffect = Fx.PainPlanetaryCrumbleCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore only while it is still null, and this
            // happens before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server with a known caster goes on; clients only ever see the effects sent
            // below.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                if (PainPlanetaryRunner.Running(casterPawn))
                {
                    // do not let a second cast eat a charge for nothing, and do not put
                    // a second ball on the same person
                    SetCurrentCharges(Mathf.Min(MaxCharges,
                        currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Planetary Devastation: your last orb is still going, charge returned.");
                    return;
                }

                var runner = PainPlanetaryRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                // Begin returns null only when the ball's top cannot sit at least 1.9 m above the
                // caster's feet.
                if (runner == null)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges,
                        currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogWarning("Planetary Devastation: no room for the orb here, charge returned.");
                    return;
                }
                // The Quaternion carries four plain floats: x height, y ball radius, z gather
                // seconds, w hold seconds, read back in the same order by the override below.
                RpcPlayEffect((SpellEffectType)GatherEffect, casterPawn.transform.position,
                    new Quaternion(runner.Height, runner.BallRadius, runner.GatherSeconds, runner.HoldSeconds));
                Plugin.Log.LogInfo($"Planetary Devastation: orb {runner.Height:0.#}m above you, ball {runner.BallRadius:0.#}m, gathering for {runner.GatherSeconds:0.#}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Planetary Devastation failed: " + e); }
        }

        /// <summary>Server -> clients: the ball has settled, here is where it will stay.</summary>
        public void SvAnchor(Pawn who, Vector3 center, float radius, float hold)
        {
            // Packs x radius, y hold seconds and z the caster's netId as a float, with 0 when
            // there is no caster.
            RpcPlayEffect((SpellEffectType)AnchorEffect, center,
                new Quaternion(radius, hold, who != null ? (float)who.netId : 0f, 0f));
        }

        /// <summary>Server -> clients: the ball can no longer hold the rubble, it
        /// breaks up on the spot.</summary>
        public void SvCrumble(Pawn who, Vector3 center, float radius)
        {
            RpcPlayEffect((SpellEffectType)CrumbleEffect, center,
                new Quaternion(radius, who != null ? (float)who.netId : 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs on each receiving client and sends each of the three orb codes to PainPlanetFx,
        /// unpacking the fields in the order they were packed.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var type = (int)effectType;
            // The gather effect needs this caster and is skipped without it, while anchor and
            // crumble pass it to Who.Named together with the packed netId.
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (type == GatherEffect)
            {
                if (caster != null) PainPlanetFx.Begin(caster, rotation.x, rotation.y, rotation.z, rotation.w);
                return;
            }
            if (type == AnchorEffect)
            {
                PainPlanetFx.Anchor(Who.Named(rotation.z, caster), position, rotation.x, rotation.y);
                return;
            }
            if (type == CrumbleEffect)
            {
                PainPlanetFx.Crumble(Who.Named(rotation.y, caster), position, rotation.x,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>The server side of one orb: it rises above the caster, sucks in
    /// everything it can reach, spins the catches on its surface for a few
    /// seconds and then tells everyone it crumbles.</summary>
    internal class PainPlanetaryRunner : MonoBehaviour
    {
        /// <summary>
        /// Height is the offset from the caster's feet to the ball centre chosen in Begin; these
        /// four values are what clients receive in the gather effect.
        /// </summary>
        public float Height { get; private set; }
        public float BallRadius { get; private set; }
        public float GatherSeconds { get; private set; }
        public float HoldSeconds { get; private set; }

        private PainPlanetarySpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private readonly List<Item> items = new List<Item>();
        private string key;
        /// <summary>
        /// t is the seconds since Begin, summed from Update frames, and every phase boundary is
        /// compared against it.
        /// </summary>
        private float t;
        private float nextScan;
        /// <summary>
        /// spin is the ball's yaw in degrees, growing by SpinDegrees each second and applied to
        /// every slot at once.
        /// </summary>
        private float spin;
        private bool anchored;
        private bool crumbling;
        private float crumbleAt;
        private Vector3 center;
        private Vector3 velocity;
        /// <summary>
        /// radius is the scan radius from config (1 to 40 m), separate from BallRadius, which sizes
        /// the visible ball.
        /// </summary>
        private float radius;
        private int maxMonsters;
        private int maxObjects;
        private int releaseDamage;
        private int caughtMonsters;
        private int caughtObjects;

        // every orb is kept per caster and all of them are dropped when a round
        // starts or ends, so nothing stays held after the round
        private static bool hooked;
        /// <summary>
        /// Active maps each caster to their runner. The two caught sets span all runners, so two
        /// orbs never claim the same monster or body.
        /// </summary>
        private static readonly Dictionary<Pawn, PainPlanetaryRunner> Active
            = new Dictionary<Pawn, PainPlanetaryRunner>();
        private static readonly HashSet<NpcBehaviour> CaughtNpcs = new HashSet<NpcBehaviour>();
        private static readonly HashSet<Rigidbody> CaughtBodies = new HashSet<Rigidbody>();

        private class Item
        {
            public bool IsNpc;
            public NpcBehaviour Npc;
            public Rigidbody Body;
            public bool WasKinematic;
            public Vector3 From;
            public Vector3 Caught;      // where it was caught
            public Vector3 Slot;        // direction on the ball before the spin
            /// <summary>
            /// Depth multiplies BallRadius, so objects sit just outside the surface and monsters
            /// well inside it.
            /// </summary>
            public float Depth;         // 1.02 = an object, 0.62 = a monster
            public float CaughtAt;
            public Vector3 DropTo;
        }

        /// <summary>
        /// ThrowSeconds is the rise before any scan, and SpinDegrees is the spin in degrees per
        /// second.
        /// </summary>
        public const float ThrowSeconds = 0.6f;
        public const float SpinDegrees = 24f;
        /// <summary>
        /// GrabSeconds is how long a catch takes to reach its slot; DropSeconds is how long
        /// monsters take to fall after the crumble.
        /// </summary>
        private const float GrabSeconds = 0.6f;
        private const float DropSeconds = 0.38f;

        public static bool Running(Pawn pawn)
        {
            // The null check on r also catches a runner that has been destroyed but is still in
            // the map, since Unity objects compare equal to null after destruction.
            return pawn != null && Active.TryGetValue(pawn, out var r) && r != null;
        }

        public static bool IsCaught(NpcBehaviour npc)
        {
            return npc != null && CaughtNpcs.Contains(npc);
        }

        /// <summary>Put a living thing somewhere in the rubble, moving its body
        /// the same way (walk state can snap it back onto what it thinks is the
        /// floor).</summary>
        public static void Place(NpcBehaviour npc, Vector3 p)
        {
            if (npc == null) return;
            npc.transform.position = p;
            var rb = npc.Rigidbody;
            if (rb == null) return;
            rb.position = p;
            // Velocities are cleared only on a non-kinematic body; the position is set either way.
            if (!rb.isKinematic) { rb.linearVelocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
        }

        public static PainPlanetaryRunner Begin(PainPlanetarySpell spell, Pawn caster, NetworkIdentity casterId)
        {
            // The round hooks are added once and stay on the static events for every later orb.
            if (!hooked) { hooked = true; RoundEvents.Started += ReleaseAll; RoundEvents.Ended += ReleaseAll; }
            var cr = caster.transform;
            // Scale is clamped to 0.2 to 3, so very small or very large casters still get sane
            // heights.
            var sc = Mathf.Clamp(cr.lossyScale.y, 0.2f, 3f);
            var feet = cr.position;

            // how high we can go without poking through a ceiling
            var headroom = Combat.HeadroomAbove(feet + Vector3.up * 1.6f * sc, cr, 12f);
            // Example: with feet at y 0, scale 1 and headroom 12, the ceiling is 0 + 1.6 + 12 =
            // 13.6.
            var ceiling = feet.y + 1.6f * sc + headroom;
            // Configured height is clamped to 2.2 to 10 m and scaled by Max(1, scale*0.8), so
            // scale 2 gives ×1.6 and anything up to 1.25 gives ×1.
            var wantedHeight = Mathf.Clamp(Cfg.PainPlanetaryHeight.Value, 2.2f, 10f)
                * Mathf.Max(1f, sc * 0.8f);
            // The top stays 0.9 m under the ceiling: a ceiling at 13.6 with a wanted 5 gives topY
            // 5, but a ceiling at 2.7 gives at most 1.8, which the next check refuses.
            var topY = Mathf.Min(feet.y + wantedHeight, ceiling - 0.9f);
            if (topY < feet.y + 1.9f) return null;

            // the ball is AS BIG AS THE ROOM ALLOWS: it shrinks to the space under
            // the ceiling and above the floor instead of refusing when that space is small
            var radius = Mathf.Clamp(
                Mathf.Min(ceiling - topY - 0.15f, topY - feet.y - 0.7f, 2.8f),
                0.8f, 2.8f);

            var r = new GameObject("MOD_PainPlanetary").AddComponent<PainPlanetaryRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.key = "PainPlanet" + r.GetInstanceID();
            // Radius example: topY 5 and ceiling 13.6 give Min(8.45, 4.3, 2.8) = 2.8; a ceiling at
            // 3.5 gives topY 2.6 and Min(0.75, 1.9, 2.8) = 0.75, raised to the 0.8 floor.
            r.Height = topY - feet.y;
            r.BallRadius = radius;
            r.GatherSeconds = Mathf.Clamp(Cfg.PainPlanetaryGatherSeconds.Value, 0.5f, 30f);
            r.HoldSeconds = Mathf.Clamp(Cfg.PainPlanetaryHoldSeconds.Value, 0.5f, 60f);
            r.radius = Mathf.Clamp(Cfg.PainPlanetaryRadius.Value, 1f, 40f);
            // A cap of 0 turns off catching for that kind entirely.
            r.maxMonsters = Mathf.Clamp(Cfg.PainPlanetaryMaxMonsters.Value, 0, 40);
            r.maxObjects = Mathf.Clamp(Cfg.PainPlanetaryMaxObjects.Value, 0, 80);
            r.releaseDamage = Mathf.Max(0, Cfg.PainPlanetaryReleaseDamage.Value);
            r.center = feet + Vector3.up * r.Height;
            // Any previous entry for this caster is overwritten; OnSpellActivate checks Running
            // before calling Begin.
            Active[caster] = r;
            return r;
        }

        /// <summary>
        /// Total lifetime, for example 0.6 + 5 + 8 = 13.6 s with 5 s of gather and 8 s of hold.
        /// </summary>
        private float End => ThrowSeconds + GatherSeconds + HoldSeconds;

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            var dt = Time.deltaTime;
            t += dt;
            try
            {
                // Once crumbling, only the fall of the monsters runs, even if the caster is gone.
                if (crumbling) { UpdateDrop(); return; }
                if (caster == null || caster.IsDead) { Crumble("the caster fell or left"); return; }
                spin += SpinDegrees * dt;

                if (!anchored)
                {
                    // glides up over the caster's head; never through a wall on the way
                    var wanted = caster.transform.position + Vector3.up * Height;
                    // SmoothDamp uses a smoothing time of 0.35 s and a top speed of 12 m/s, and
                    // SweepTo then trims the step at walls.
                    var next = Vector3.SmoothDamp(center, wanted, ref velocity, 0.35f, 12f, dt);
                    center = SweepTo(center, next);

                    // Scans run every 0.15 s, only between ThrowSeconds and anchoring.
                    if (t >= ThrowSeconds && Time.time >= nextScan)
                    {
                        nextScan = Time.time + 0.15f;
                        Scan();
                    }
                    if (t >= ThrowSeconds + GatherSeconds)
                    {
                        // Anchoring happens once; from then on the centre no longer follows the
                        // caster and clients are told its final place.
                        anchored = true;
                        if (spell != null) spell.SvAnchor(caster, center, BallRadius, HoldSeconds);
                    }
                }
                // Carrying in both Update and FixedUpdate keeps held bodies in their slots on
                // render frames and on physics steps alike.
                CarryItems();
                // The crumble is timed from End whether or not the ball has anchored.
                if (t >= End) Crumble("time's up");
            }
            catch (Exception e) { Plugin.Log.LogError("Planetary Devastation failed: " + e); if (crumbling) Destroy(gameObject); else Crumble("error"); }
        }

        private void FixedUpdate()
        {
            // Nothing is carried once crumbling, because Crumble has already handed the bodies
            // back to physics.
            if (crumbling || !NetworkServer.active) return;
            try { CarryItems(); } catch (Exception) { }
        }

        private void Scan()
        {
            // Scanning stops early once both caps are reached.
            if (caughtMonsters >= maxMonsters && caughtObjects >= maxObjects) return;
            // scan the space between the ball and the floor under it, so what lies
            // on the ground below the orb is grabbed too
            var floor = Combat.FloorBelow(center, caster != null ? caster.transform : null, Height + 2f);
            // The scan centre lies 40% of the way from the floor to the ball: a floor at y 0 and a
            // centre at y 5 put it at y 2.
            var under = Vector3.Lerp(floor, center, 0.4f);
            foreach (var v in Combat.GatherSphere(casterId, under, radius, true))
            {
                if (v.Npc != null)
                {
                    var npc = v.Npc;
                    // A monster is skipped if it is past the cap, dead, already caught by any orb,
                    // or protected.
                    if (caughtMonsters >= maxMonsters || npc.IsKilled || CaughtNpcs.Contains(npc)
                        || Combat.IsProtectedNpc(npc)) continue;
                    var root = caster != null ? caster.transform : null;
                    // A target is skipped only when both the line from the ball and the line from
                    // 1.2 m above the floor are blocked.
                    if (Combat.BlockedByWall(center, npc.CenterPosition, root, npc.transform)
                        && Combat.BlockedByWall(floor + Vector3.up * 1.2f, npc.CenterPosition, root, npc.transform)) continue;
                    // The hold covers the rest of the orb's life plus 3 s; if NpcHold refuses, the
                    // monster is left alone.
                    if (!NpcHold.Add(npc, key, End - t + 3f)) continue;
                    CaughtNpcs.Add(npc);
                    items.Add(new Item { IsNpc = true, Npc = npc, From = npc.transform.position,
                        Caught = npc.transform.position, Slot = PickSlot(), Depth = 0.62f, CaughtAt = Time.time });
                    caughtMonsters++;
                }
                else if (v.Player == null && caughtObjects < maxObjects)
                {
                    var body = PainHelpers.MovableBody(v);
                    if (body == null || CaughtBodies.Contains(body)) continue;
                    if (Combat.BlockedByWall(center, body.worldCenterOfMass,
                            caster != null ? caster.transform : null, body.transform)
                        && Combat.BlockedByWall(floor + Vector3.up * 1.2f, body.worldCenterOfMass,
                            caster != null ? caster.transform : null, body.transform)) continue;
                    CaughtBodies.Add(body);
                    var item = new Item { Body = body, WasKinematic = body.isKinematic, From = body.position,
                        Slot = PickSlot(), Depth = 1.02f, CaughtAt = Time.time };
                    // The original kinematic flag is saved before the body is stilled and made
                    // kinematic, so that it can be restored later.
                    body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero;
                    body.isKinematic = true;
                    items.Add(item);
                    caughtObjects++;
                }
            }
        }

        // ---- moving the ball against walls ----

        // the move never puts the ball through a wall: straight up in a basement
        // the SmoothDamp would otherwise push it into the ceiling and
        // squeeze everything caught inside that rock
        private Vector3 SweepTo(Vector3 from, Vector3 to)
        {
            var delta = to - from;
            var dist = delta.magnitude;
            // A near-zero move needs no sweep.
            if (dist < 0.0001f) return to;
            var dir = delta / dist;
            var root = caster != null ? caster.transform : null;
            // the sweep uses ~65% of its radius and stops a little short of the hit
            var first = Blocked(from, dir, dist, Mathf.Clamp(BallRadius * 0.65f, 0.35f, 1.8f), root, out var first0);
            // A sphere already touching a wall only reports a zero distance, so the thinner cast
            // finds the real obstacle ahead.
            if (first0)
            {
                // already overlapping a wall: also sweep a thin slice, so what lies
                // ahead still stops it
                var slice = Blocked(from, dir, dist, 0.25f, root, out var slice0);
                first = Mathf.Min(first, slice);
            }
            // When nothing is hit before the full distance, the move goes through unchanged.
            if (first >= dist) return to;
            // Zeroing the SmoothDamp velocity stops it from building up against the wall; the ball
            // halts 0.05 m short of the hit.
            velocity = Vector3.zero;
            return from + dir * Mathf.Max(0f, first - 0.05f);
        }

        // nearest thing the sphere does not pass through moving, on that line
        private static float Blocked(Vector3 from, Vector3 dir, float len, float r,
            Transform root, out bool overlapping)
        {
            overlapping = false;
            var first = len;
            // The cast checks every layer and ignores triggers; Unity gives distance 0 for
            // colliders the sphere already overlaps at the start.
            foreach (var h in Physics.SphereCastAll(from, r, dir, len, -1, QueryTriggerInteraction.Ignore))
            {
                if (h.collider == null || Combat.IsPassable(h.collider, root)) continue;
                var rb = h.collider.attachedRigidbody;
                // Rubble held by any orb never blocks the ball.
                if (rb != null && CaughtBodies.Contains(rb)) continue;
                if (h.distance <= 0f) overlapping = true;
                else if (h.distance < first) first = h.distance;
            }
            return first;
        }

        private Vector3 DropSpot(Item it, Transform root)
        {
            // The monster first drops to the floor under where it was grabbed, then to the floor
            // under the ball, each accepted only when Decoys.OnFloor finds a tile within 1.5 m of
            // height; otherwise it returns to its catch point.
            var floor = Combat.FloorBelow(it.From, root, Height + 6f);
            if (Decoys.OnFloor(floor, 2.5f, out var tile) && Mathf.Abs(tile.y - floor.y) < 1.5f) return tile;
            var below = Combat.FloorBelow(center, root, Height + 6f);
            if (Decoys.OnFloor(below, 2.5f, out tile) && Mathf.Abs(tile.y - below.y) < 1.5f) return tile;
            return it.Caught;
        }

        private static Vector3 PickSlot()
        {
            var d = Random.onUnitSphere;
            // fold the lowest directions up, so few catches hang under the ball
            if (d.y < -0.35f) d.y = -d.y * 0.5f;
            return d.normalized;
        }

        private Vector3 SlotPosition(Item it)
        {
            // With BallRadius 2, objects sit 2.04 m from the centre and monsters 1.24 m, all
            // turned by the shared spin.
            return center + Quaternion.Euler(0f, spin, 0f) * it.Slot * (BallRadius * it.Depth);
        }

        private void CarryItems()
        {
            // The loop runs backwards so that RemoveAt does not skip entries.
            for (var i = items.Count - 1; i >= 0; i--)
            {
                var it = items[i];
                if (it.IsNpc)
                {
                    // A dead or destroyed monster leaves the ball; RemoveWhere also sweeps away
                    // null entries that other runners left behind.
                    if (it.Npc == null || it.Npc.IsKilled) { CaughtNpcs.RemoveWhere(n => n == null || n == it.Npc); if (it.Npc != null) NpcHold.Release(it.Npc, key); items.RemoveAt(i); continue; }
                }
                else if (it.Body == null) { items.RemoveAt(i); continue; }

                // Smoothstep pull: 0.15 s after the catch k is 0.25 and the grip is 0.156, while
                // at 0.3 s both are 0.5.
                var k = Mathf.Clamp01((Time.time - it.CaughtAt) / GrabSeconds);
                var grip = k * k * (3f - 2f * k);
                var p = Vector3.Lerp(it.From, SlotPosition(it), grip);
                if (it.Npc != null) Place(it.Npc, p);
                else
                {
                    it.Body.position = p;
                    it.Body.transform.position = p;
                    // Kinematic is set again in case something else switched it off while the body
                    // was held.
                    if (!it.Body.isKinematic) it.Body.isKinematic = true;
                }
            }
        }

        // ---- crumbling ----

        private void Crumble(string why)
        {
            // Crumble runs only once, whether it was started by time, by the caster's death or by
            // an error.
            if (crumbling) return;
            crumbling = true;
            crumbleAt = Time.time;
            // A failed message to clients is ignored, so bodies and monsters are still let go.
            try { if (spell != null) spell.SvCrumble(caster, center, BallRadius); } catch (Exception) { }
            foreach (var it in items)
            {
                // Monsters stay held and fall from their current slot in UpdateDrop; bodies are
                // freed right away.
                if (it.Npc != null) { it.From = it.Npc.transform.position; it.DropTo = DropSpot(it, caster != null ? caster.transform : null); }
                else if (it.Body != null)
                {
                    CaughtBodies.Remove(it.Body);
                    it.Body.isKinematic = it.WasKinematic;
                    // Only bodies that were not kinematic before are thrown outward at 1.5 to 3.5
                    // m/s, plus 1.5 m/s upward; the Body is then cleared, so OnDestroy leaves it
                    // alone.
                    if (!it.Body.isKinematic)
                    {
                        var dir = it.Body.position - center;
                        it.Body.linearVelocity = (dir.sqrMagnitude > 0.01f ? dir.normalized : Random.onUnitSphere)
                            * Random.Range(1.5f, 3.5f) + Vector3.up * 1.5f;
                        it.Body.angularVelocity = Random.insideUnitSphere * 4f;
                    }
                    it.Body = null;
                }
            }
            Plugin.Log.LogInfo($"Planetary Devastation: the ball crumbled ({why}) after trapping {caughtMonsters} monster(s) and {caughtObjects} object(s).");
        }

        private void UpdateDrop()
        {
            // The k² ease makes the fall speed up: halfway through the drop time a monster has
            // covered a quarter of the way.
            var k = Mathf.Clamp01((Time.time - crumbleAt) / DropSeconds);
            foreach (var it in items)
            {
                if (it.Npc != null && !it.Npc.IsKilled)
                    Place(it.Npc, Vector3.Lerp(it.From, it.DropTo, k * k));
            }
            // Holds and damage wait until the fall is complete.
            if (k < 1f) return;
            foreach (var it in items)
            {
                if (it.Npc == null) continue;
                CaughtNpcs.Remove(it.Npc);
                NpcHold.Release(it.Npc, key);
                if (!it.Npc.IsKilled && releaseDamage > 0)
                {
                    // The hit points flat away from the ball and slightly upward, with forward as
                    // the direction when the monster sits right under the centre.
                    var away = DomainHelpers.Flat(it.Npc.transform.position - center);
                    if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
                    Combat.HitNpc(it.Npc, releaseDamage, (away + Vector3.up * 0.4f).normalized, 2f, casterId);
                }
            }
            // Items are cleared first, so OnDestroy has nothing left to release except by key.
            items.Clear();
            Destroy(gameObject);
        }

        private static void ReleaseAll()
        {
            // The list is copied before the runners are destroyed; Unity runs their OnDestroy
            // later in the frame, so each runner's removals find the sets already empty, while its
            // NpcHold releases still happen.
            foreach (var r in new List<PainPlanetaryRunner>(Active.Values)) if (r != null) Destroy(r.gameObject);
            Active.Clear();
            CaughtNpcs.Clear();
            CaughtBodies.Clear();
        }

        private void OnDestroy()
        {
            // The entry is removed only if it still points to this runner, so a newer orb for the
            // same caster keeps its place.
            if (caster != null && Active.TryGetValue(caster, out var r) && r == this) Active.Remove(caster);
            foreach (var it in items)
            {
                if (it.Npc != null) { CaughtNpcs.Remove(it.Npc); NpcHold.Release(it.Npc, key); }
                // Bodies still held here, because no crumble happened, get their original
                // kinematic flag back.
                if (it.Body != null) { CaughtBodies.Remove(it.Body); try { it.Body.isKinematic = it.WasKinematic; } catch (Exception) { } }
            }
            // On the server, ReleaseKey clears any hold left under this orb's key.
            if (NetworkServer.active) NpcHold.ReleaseKey(key);
            items.Clear();
        }
    }
}
