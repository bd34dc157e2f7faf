/*
 * Three instant-cast spells do their world work only on the server and tell clients through
 * RpcPlayEffect, packing extra numbers into the Quaternion argument, which each spell's override
 * unpacks by effect code. The cabinet spell finds a floor spot along the aim and stores it in the
 * caster's two-slot pair in the MalfoyCabinets singleton. That singleton scans players ten times a
 * second and moves anyone standing at one filled cabinet out in front of the other, calling back
 * into the spell for effects. Powder sends one cloud effect. Fiendfyre computes a sweep, starts a
 * MalfoyFiendRunner and broadcasts the begin effect.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Vanishing Cabinet. Each cast leaves a linked cabinet.</summary>
    public class MalfoyCabinetSpell : Spell
    {
        /// <summary>
        /// These codes are cast to SpellEffectType when sending and matched as ints in the
        /// override; any other code goes to the base handler.
        /// </summary>
        private const int CabinetFx = Fx.MalfoyCabinetPlaceCode;
        private const int CabinetUseFx = Fx.MalfoyCabinetUseCode;
        private const int CabinetClearFx = Fx.MalfoyCabinetClearCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is looked up only if still unset, and before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Placement happens only on the server and only with a caster; clients hear of it
            // through the effect below.
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out var from, out var dir);
                // The configured range is clamped to 2..40, so 60 becomes 40 and 1 becomes 2.
                var range = Mathf.Clamp(Cfg.MalfoyCabinetRange.Value, 2f, 40f);
                var cast = Combat.CastForTarget(
                    NetworkcasterIdentity, netIdentity, from, dir, range, 0f);
                // The probe point backs 0.6 m off the hit along the aim and rises 0.3 m, so the
                // floor search starts in front of what was hit; if FloorBelow and OnFloor yield no
                // spot, the cast is handed to Refund with the reason and stops.
                if (!Decoys.OnFloor(Combat.FloorBelow(
                    cast.Point - dir * 0.6f + Vector3.up * 0.3f,
                    casterPawn.transform, 6f), 1.5f, out var spot))
                { MalfoyShared.Refund(this, "Vanishing Cabinet",
                    "no floor to stand it on there"); return; }
                // Face out, towards the caster, so a cabinet is walked into.
                var face = DomainHelpers.Flat(
                    casterPawn.transform.position - spot);
                // When the caster stands on the spot, the flat vector is under 0.01 m and gives
                // LookRotation no direction, so the cabinet faces back along the aim instead.
                if (face.sqrMagnitude < 0.0001f)
                    face = -DomainHelpers.Flat(dir);
                // Only the yaw is kept; Go later uses it to pick the exit side.
                var yaw = Quaternion.LookRotation(face).eulerAngles.y;
                // The check runs before Place, so it compares against the cabinet that will stay
                // linked, not the slot about to be overwritten.
                if (MalfoyCabinets.TooCloseToTwin(casterPawn, spot))
                { MalfoyShared.Refund(this, "Vanishing Cabinet",
                    "too close to its twin"); return; }

                // The returned slot, 0 or 1, is sent to clients and logged as A or B.
                var which = MalfoyCabinets.Place(this, casterPawn, spot, yaw);

                // x carries the caster netId, y the slot and z the yaw; the override rounds x and
                // y back to whole numbers.
                RpcPlayEffect(
                    (YAPYAP.SpellEffectType)CabinetFx, spot,
                    new Quaternion((float)casterPawn.netId,
                        which, yaw, 0f));
                Plugin.Log.LogInfo("Vanishing Cabinet "
                    + (which == 0 ? "A" : "B") + " placed.");
            }
            catch (Exception ex)
            {
                // Failures are only logged; nothing is refunded here.
                Plugin.Log.LogError("Vanishing Cabinet failed: " + ex);
            }
        }

        /// <summary>
        /// Starts the use effect at the entry position; the exit point travels in x, y, z and the
        /// pawn id in w.
        /// </summary>
        public void SvUse(Vector3 from, Vector3 to, uint who)
        {
            RpcPlayEffect((YAPYAP.SpellEffectType)CabinetUseFx, from,
                new Quaternion(to.x, to.y, to.z, who));
        }

        /// <summary>
        /// The owner id travels in x; the position argument is just zero.
        /// </summary>
        public void SvClear(uint owner)
        {
            RpcPlayEffect((YAPYAP.SpellEffectType)CabinetClearFx,
                Vector3.zero, new Quaternion(owner, 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs wherever the RPC arrives and unpacks the Quaternion by effect code.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType,
            Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case CabinetFx:
                    Fx.MalfoyCabinet((uint)Mathf.RoundToInt(rotation.x),
                        Mathf.RoundToInt(rotation.y), position,
                        rotation.z); break;
                case CabinetUseFx:
                    // The exit point is rebuilt from x, y, z; castEvent is passed only when
                    // spellData exists.
                    Fx.MalfoyCabinetUse(
                        position,
                        new Vector3(rotation.x, rotation.y, rotation.z),
                        spellData != null
                            ? spellData.castEvent : default); break;
                case CabinetClearFx:
                    Fx.MalfoyCabinetClear((uint)Mathf.RoundToInt(rotation.x));
                    break;
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }

    /// <summary>
    /// Server brain for cabinet pairs. Each Malfoy's last two cabinets are
    /// linked, so multiple pairs can exist, one per caster.
    /// </summary>
    internal class MalfoyCabinets : MonoBehaviour
    {
        /// <summary>
        /// Per-caster state; slots are filled alternately, so the newest two casts are the linked
        /// pair. A third cast overwrites slot 0 (A), a fourth slot 1 (B).
        /// </summary>
        private class Pair
        {
            public Pawn Owner;
            public uint OwnerId;
            public MalfoyCabinetSpell Spell;
            // Which of the two the next cast fills.
            public int Next;
            /// <summary>
            /// Set marks filled slots; teleporting needs both.
            /// </summary>
            public readonly bool[] Set = new bool[2];
            public readonly Vector3[] Spot = new Vector3[2];
            public readonly float[] Yaw = new float[2];
        }

        /// <summary>
        /// Created lazily by Instance; TooCloseToTwin reads this field without creating it, so
        /// before any Place it finds nothing to compare.
        /// </summary>
        private static MalfoyCabinets instance;

        private static MalfoyCabinets Instance
        {
            get
            {
                // This branch runs only while instance is null, so ClearAll is hooked to round
                // start and end once per created object, which survives scene loads.
                if (instance == null)
                {
                    instance = new GameObject("MOD_MalfoyCabinets")
                        .AddComponent<MalfoyCabinets>();
                    DontDestroyOnLoad(instance.gameObject);
                    RoundEvents.Started += ClearAll;
                    RoundEvents.Ended += ClearAll;
                }
                return instance;
            }
        }

        /// <summary>
        /// Keyed by the owner's netId, one pair per caster.
        /// </summary>
        private readonly
            System.Collections.Generic.Dictionary<uint, Pair> pairs =
            new System.Collections.Generic.Dictionary<uint, Pair>();
        /// <summary>
        /// Pawn netId to the Time.time when that pawn may use a cabinet again.
        /// </summary>
        private readonly
            System.Collections.Generic.Dictionary<uint, float> cooldown =
            new System.Collections.Generic.Dictionary<uint, float>();
        /// <summary>
        /// Pawn netId to the owner id of the pair it last came out of.
        /// </summary>
        private readonly
            System.Collections.Generic.Dictionary<uint, uint> lockedTo =
            new System.Collections.Generic.Dictionary<uint, uint>();
        /// <summary>
        /// nextCheck limits the scan to every 0.1 s, nextOwners the owner sweep to once a second.
        /// </summary>
        private float nextCheck, nextOwners;

        /// <summary>
        /// Clamped to 0.3..3 m; a setting of 5 gives 3.
        /// </summary>
        private static float Radius
        {
            get
            {
                return Mathf.Clamp(
                    Cfg.MalfoyCabinetUseRadius.Value, 0.3f, 3f);
            }
        }

        /// <summary>
        /// Too close means under twice the use radius apart on the flat and under 2 m apart
        /// vertically, so the two trigger circles cannot overlap. With radius 1, spots 1.5 m apart
        /// are refused and 2.5 m apart pass.
        /// </summary>
        public static bool TooCloseToTwin(Pawn owner, Vector3 spot)
        {
            if (instance == null || owner == null) return false;
            if (!instance.pairs.TryGetValue(owner.netId, out var p))
                return false;
            // Next is the slot the coming Place fills, so 1 - Next is the one kept; on the second
            // cast Next is 1 and the twin is slot 0.
            var twin = 1 - p.Next;
            if (!p.Set[twin]) return false;
            var d = spot - p.Spot[twin];
            return new Vector2(d.x, d.z).magnitude < Radius * 2f
                && Mathf.Abs(d.y) < 2f;
        }

        /// <summary>
        /// The first cast by an owner creates its pair; later casts reuse it and refresh Spell, so
        /// effects go through the latest spell object.
        /// </summary>
        public static int Place(
            MalfoyCabinetSpell spell, Pawn owner, Vector3 spot, float yaw)
        {
            var list = Instance;
            if (!list.pairs.TryGetValue(owner.netId, out var p))
            {
                p = new Pair { Owner = owner, OwnerId = owner.netId };
                list.pairs[owner.netId] = p;
            }
            p.Spell = spell;
            var slot = p.Next;
            p.Set[slot] = true;
            p.Spot[slot] = spot;
            p.Yaw[slot] = yaw;
            // Flips 0 to 1 and 1 to 0.
            p.Next = 1 - slot;
            return slot;
        }

        /// <summary>
        /// Drops all pairs, cooldowns and locks between rounds without sending clear effects.
        /// </summary>
        private static void ClearAll()
        {
            if (instance == null) return;
            instance.pairs.Clear();
            instance.cooldown.Clear();
            instance.lockedTo.Clear();
        }

        private void Update()
        {
            // Off the server only the pairs are dropped; cooldowns and locks stay.
            if (!Mirror.NetworkServer.active) { pairs.Clear(); return; }
            if (pairs.Count == 0 || Time.time < nextCheck) return;
            nextCheck = Time.time + 0.1f;
            try
            {
                if (Time.time >= nextOwners)
                {
                    nextOwners = Time.time + 1f;
                    // Keys are gathered first and removed afterwards, since the dictionary cannot
                    // change while it is enumerated.
                    var gone = new System.Collections.Generic.List<uint>();
                    foreach (var p in pairs)
                        if (p.Value.Owner == null) gone.Add(p.Key);
                    foreach (var key in gone)
                    {
                        var p = pairs[key]; pairs.Remove(key);
                        // A failing clear effect is ignored so the other removals still happen.
                        try { if (p.Spell != null) p.Spell.SvClear(key); }
                        catch (Exception) { }
                    }
                }

                var r = Radius;
                foreach (var pawn in ShadowHelpers.Players())
                {
                    if (pawn == null || pawn.IsDead) continue;
                    // A pawn still inside its cooldown is skipped entirely.
                    if (cooldown.TryGetValue(pawn.netId, out var ready)
                        && Time.time < ready) continue;
                    // Left the other cabinet through? Walking back must not
                    // bounce him straight back. He is free again once he has
                    // left both of the linked cabinets.
                    if (lockedTo.TryGetValue(pawn.netId, out var lockOwner))
                    {
                        // The lock holds while the pawn is within r + 0.2 m of either cabinet of
                        // that pair, so he must step a little past the trigger circle first; if
                        // the pair is gone, lp is null and the lock is dropped.
                        pairs.TryGetValue(lockOwner, out var lp);
                        if (lp != null && (Near(pawn.transform.position,
                                lp.Spot[0], r + 0.2f)
                            || Near(pawn.transform.position,
                                lp.Spot[1], r + 0.2f)))
                            continue;
                        lockedTo.Remove(pawn.netId);
                    }
                    foreach (var p in pairs.Values)
                    {
                        // Only complete pairs teleport; the first one the pawn stands at wins, and
                        // break limits him to one trip per scan.
                        if (!p.Set[0] || !p.Set[1]) continue;
                        // Slot 0 is tested first, so it would win if both matched.
                        var from = Near(pawn.transform.position, p.Spot[0], r)
                            ? 0 : Near(pawn.transform.position, p.Spot[1], r)
                            ? 1 : -1;
                        if (from < 0) continue;
                        Go(pawn, p, from);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Vanishing Cabinet: " + ex.Message);
            }
        }

        /// <summary>
        /// Near means inside a flat circle of radius r and less than 1.6 m apart vertically. With r
        /// = 1 and offset (0.6, 1.0, 0.8), the flat distance is 1.0 and the height 1.0, so it
        /// counts as near.
        /// </summary>
        private static bool Near(Vector3 who, Vector3 cab, float r)
        {
            var d = who - cab;
            return new Vector2(d.x, d.z).sqrMagnitude <= r * r
                && Mathf.Abs(d.y) < 1.6f;
        }

        private void Go(Pawn pawn, Pair p, int from)
        {
            var to = 1 - from;
            var r = Radius;
            // In front of the cabinet he comes out of; to either side if that
            // floor is taken, so no one lands inside another cabinet.
            var spot = p.Spot[to]; var open = false;
            // Candidates lie r + 0.6 m from the exit cabinet: in front first, then the sides,
            // behind and the diagonals. Each must land on floor and stay over r + 0.3 m from both
            // cabinets. With r = 1, a candidate 1.6 m out clears the 1.3 m limit unless OnFloor
            // shifts it.
            foreach (var angle in new[] { 0f, 90f, -90f, 180f, 45f, -45f })
            {
                var d = Quaternion.Euler(0f, p.Yaw[to] + angle, 0f)
                    * Vector3.forward;
                if (!Decoys.OnFloor(
                    p.Spot[to] + d * (r + 0.6f), 1.2f, out var c)
                    || Near(c, p.Spot[0], r + 0.3f)
                    || Near(c, p.Spot[1], r + 0.3f)) continue;
                spot = c; open = true; break;
            }
            // With no open floor nothing is set, so the pawn tries again on the next scan.
            if (!open) return;

            // Cooldown (clamped to 0.5..30 s) and lock are set before the teleport, so they remain
            // even when it fails below.
            cooldown[pawn.netId] = Time.time + Mathf.Clamp(
                Cfg.MalfoyCabinetCooldown.Value, 0.5f, 30f);
            lockedTo[pawn.netId] = p.OwnerId;
            var from_pos = pawn.transform.position;
            pawn.SvTeleport(spot, false, true);
            // If the pawn did not end up within 1 m of the spot, no use effect or log follows.
            if ((pawn.transform.position - spot).sqrMagnitude > 1f) return;
            try
            {
                if (p.Spell != null) p.Spell.SvUse(from_pos, spot,
                    pawn.netId);
            }
            catch (Exception) { }
            // Reached only after the pawn is within 1 m of the exit spot; a failing use effect was
            // ignored above.
            Plugin.Log.LogInfo("Vanishing Cabinet: " + pawn.PlayerName
                + " went through.");
        }
    }

    /// <summary>Darkness Powder. A dark cloud around the caster.</summary>
    public class MalfoyPowderSpell : Spell
    {
        private const int PowderFx = Fx.MalfoyPowderCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is looked up only if still unset, and before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                // Duration is clamped to 1..60 s and radius to 2..25 m.
                var duration = Mathf.Clamp(
                    Cfg.MalfoyPowderSeconds.Value, 1f, 60f);
                var radius = Mathf.Clamp(
                    Cfg.MalfoyPowderRadius.Value, 2f, 25f);
                // The cloud is fixed at where the caster stood when casting.
                var origin = casterPawn.transform.position;
                var id = BellatrixShared.NewId();
                // x carries the caster netId, y the radius, z the duration and w the id from
                // NewId.
                RpcPlayEffect(
                    (YAPYAP.SpellEffectType)PowderFx, origin,
                    new Quaternion((float)casterPawn.netId,
                        radius, duration, (float)id));
                Plugin.Log.LogInfo("Darkness Powder: " + radius.ToString("0")
                    + "m cloud for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Darkness Powder failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType,
            Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case PowderFx:
                    // The caster Pawn is looked up only when NetworkcasterIdentity is set; w is
                    // rounded back to the id.
                    Fx.MalfoyPowder(Who.Named(rotation.x, NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null),
                        position, rotation.y,
                        rotation.z, Mathf.RoundToInt(rotation.w));
                    break;
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }

    /// <summary>Fiendfyre.</summary>
    public class MalfoyFiendSpell : Spell
    {
        private const int FiendFx = Fx.MalfoyFiendBeginCode;
        private const int FiendMoveFx = Fx.MalfoyFiendMoveCode;
        private const int FiendEndFx = Fx.MalfoyFiendEndCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out var from, out var dir);
                // Only the horizontal part of the aim is used.
                dir = DomainHelpers.Flat(dir);
                // The origin starts 1.2 m above the caster's position.
                var origin = casterPawn.transform.position + Vector3.up * 1.2f;
                // Don't start it inside the wall it is cast from.
                var clear = Combat.FreeDistance(origin, dir, 1.2f, 0.4f, casterPawn.transform);
                // The start stops 0.3 m short of the free distance, never behind the origin: free
                // 1.0 gives 0.7 m out, free 0.2 gives 0.
                var start = origin + dir * Mathf.Max(0f, clear - 0.3f);
                // The sweep range is clamped to 3..60 m, then cut by the free distance ahead.
                var sweep = Combat.FreeDistance(start, dir,
                    Mathf.Clamp(Cfg.MalfoyFiendSweepRange.Value, 3f, 60f),
                    0.6f, casterPawn.transform);
                // The head sits at least 1 m from the start even when blocked at once.
                var head = start + dir * Mathf.Max(1f, sweep);
                var id = BellatrixShared.NewId();
                var chase = Mathf.Clamp(
                    Cfg.MalfoyFiendChaseSeconds.Value, 0f, 60f);
                // Sweep time is length over speed (speed clamped to 2..60): 12 m at 6 m/s gives 2
                // s; with 5 s of chase the effect's y is 2 + 5 + 1 = 8.
                var sweepTime = Mathf.Max(1f, sweep) / Mathf.Clamp(
                    Cfg.MalfoyFiendSweepSpeed.Value, 2f, 60f);

                var go = new GameObject("MOD_MalfoyFiend");
                go.AddComponent<MalfoyFiendRunner>()
                  .Init(this, casterPawn, NetworkcasterIdentity, start, head, chase, id);
                // Who cast it rides along with the effect.
                RpcPlayEffect(
                    (YAPYAP.SpellEffectType)FiendFx, start,
                    new Quaternion((float)id, sweepTime + chase + 1f,
                        (float)casterPawn.netId, 0f));
                Plugin.Log.LogInfo("Fiendfyre: sweeping "
                    + sweep.ToString("0") + "m, then chasing for "
                    + chase.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Fiendfyre failed: " + ex);
            }
        }

        /// <summary>
        /// Move and end effects reuse the id so clients can tie them to the one FiendFx began.
        /// </summary>
        public void SvMove(int id, Vector3 head)
        {
            RpcPlayEffect((YAPYAP.SpellEffectType)FiendMoveFx, head,
                new Quaternion(id, 0f, 0f, 0f));
        }

        public void SvEnd(int id, Vector3 at)
        {
            RpcPlayEffect((YAPYAP.SpellEffectType)FiendEndFx, at,
                new Quaternion(id, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType,
            Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;
            // Every Fiendfyre effect carries its id in x.
            int id = Mathf.RoundToInt(rotation.x);
            switch (type)
            {
                case FiendFx:
                    Fx.MalfoyFiend(id, position, rotation.y,
                        spellData != null
                            ? spellData.customEvent : default);
                    break;
                case FiendMoveFx:
                    Fx.MalfoyFiendMove(id, position); break;
                case FiendEndFx:
                    Fx.MalfoyFiendEnd(id, position); break;
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }
}
