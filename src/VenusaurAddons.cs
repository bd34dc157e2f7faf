/*
 * Runs three server-side spells, Solar Beam, Sleep Powder and Leech Seed. Each OnSpellActivate
 * does its gameplay work only on the server and then sends effects through RpcPlayEffect, packing
 * its arguments into an effect code, a position and a Quaternion. Each spell's RPC override
 * unpacks those values on the receiving side and passes any other code to the base method. Delayed
 * or lasting work goes to MonoBehaviour runners on new GameObjects. These runners destroy
 * themselves when the server stops or their target is gone, and on any round start or end. Sleep
 * shares one runner for all sleeping monsters, while Solar and Leech create one runner per cast.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared bits.
    internal static class VenusaurKit
    {
        /// <summary>
        /// These codes are cast to SpellEffectType, so the RPC overrides below can pick out their
        /// own effects and pass everything else to the base handler.
        /// </summary>
        public const int SolarChargeFx = Fx.VenusaurSolarChargeCode;
        public const int SolarFireFx = Fx.VenusaurSolarFireCode;
        public const int SleepPowderFx = Fx.VenusaurSleepCode;
        public const int LeechSeedFx = Fx.VenusaurLeechCode;
        public const int SleepMarkFx = Fx.VenusaurSleepMarkCode;

        /// <summary>
        /// Gives back the charges one cast spends, with chargePerCast raised to at least 1 and the
        /// total capped at MaxCharges. For example, 2 of 3 charges with chargePerCast 0 becomes 3.
        /// Any exception is swallowed, but the log line still runs.
        /// </summary>
        public static void Refund(Spell s, string what)
        {
            try { s.SetCurrentCharges(Mathf.Min(s.MaxCharges, s.CurrentCharges + Mathf.Max(1, s.spellData.chargePerCast))); }
            catch (Exception) { }
            Plugin.Log.LogInfo($"{what}, charge returned.");
        }

        /// <summary>
        /// The caster's netId arrives as a float inside the effect Quaternion. It goes to Who.Named
        /// together with the spell's own caster Pawn, or null when there is no caster identity.
        /// </summary>
        public static Pawn CasterOf(Spell s, float id)
        {
            return Who.Named(id, s.NetworkcasterIdentity != null ? s.NetworkcasterIdentity.GetComponent<Pawn>() : null);
        }

        // Damage through OnHit with the collision flag cleared for the call, and
        // an optional push beforehand.
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, bool stun, NetworkIdentity source)
        {
            // Null or already killed monsters are skipped, so there is no push and no hit.
            if (npc == null || npc.IsKilled) return;
            npc.CollisionHitThisFrame = false;
            if (force > 0f) npc.AddForce(dir * force);
            npc.OnHit(damage, dir, stun, source);
            // The flag is set back to true afterwards, whatever it held before the call.
            npc.CollisionHitThisFrame = true;
        }
    }

    // Solar Beam: charge, then a beam all the way down the hit scan, stopping at
    // the wall it reaches. It damages what is there when it fires.
    public class VenusaurSolarSpell : Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            // spellData is filled from the store only when unset, and this happens before
            // base.Awake is called.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop here after the base call, so only the server starts the runner and
            // sends effects.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float charge = Mathf.Clamp(Cfg.VenusaurSolarChargeSeconds.Value, 0.2f, 6f);
                // The runner fires the beam once the charge time has passed. The charge effect
                // sent now packs the charge seconds in x and the caster netId in y.
                new GameObject("MOD_VenusaurSolar").AddComponent<VenusaurSolarRunner>().Init(this, casterPawn, NetworkcasterIdentity, charge);
                RpcPlayEffect((SpellEffectType)VenusaurKit.SolarChargeFx, casterPawn.transform.position, new Quaternion(charge, casterPawn.netId, 0f, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Solar Beam failed: " + ex); }
        }

        /// <summary>
        /// The end point travels as the RPC position, the start point in the Quaternion's xyz, and
        /// the beam width in w.
        /// </summary>
        internal void SvFire(Vector3 from, Vector3 to, float width)
            => RpcPlayEffect((SpellEffectType)VenusaurKit.SolarFireFx, to, new Quaternion(from.x, from.y, from.z, width));

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Only the two Solar codes are handled here, and any other code reaches the base
            // method.
            switch ((int)effectType)
            {
                case VenusaurKit.SolarChargeFx:
                    Pawn whose = VenusaurKit.CasterOf(this, rotation.y);
                    if (whose != null) Fx.VenusaurSolarCharge(whose.transform, this, rotation.x);
                    return;
                case VenusaurKit.SolarFireFx:
                    // This rebuilds the start point from xyz and passes w as the width. The
                    // spell's impact event is used when spellData is present, otherwise a default.
                    Fx.VenusaurSolarFire(new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w,
                        spellData != null ? spellData.impactEvent : default);
                    return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// A one-shot timer that waits until the charge ends, fires the beam once on the server and
    /// then destroys itself.
    /// </summary>
    internal class VenusaurSolarRunner : MonoBehaviour
    {
        private VenusaurSolarSpell spell; private Pawn caster; private NetworkIdentity casterId; private float at;
        public void Init(VenusaurSolarSpell spell, Pawn caster, NetworkIdentity casterId, float charge)
        { this.spell = spell; this.caster = caster; this.casterId = casterId; at = Time.time + charge;
            // A round start or end destroys a pending beam before it fires, and OnDestroy removes
            // these handlers.
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop; }
        /// <summary>
        /// The null check uses Unity's overloaded equality, so an already destroyed runner does
        /// nothing.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // If the caster dies or leaves during the charge, the beam is dropped without firing.
            if (!NetworkServer.active || caster == null || caster.IsDead || spell == null) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                PokeAim.Get(caster, out Vector3 o, out Vector3 d);
                float range = Mathf.Clamp(Cfg.VenusaurSolarRange.Value, 5f, 100f);
                float width = Mathf.Clamp(Cfg.VenusaurSolarWidth.Value, 0.3f, 5f);
                // The beam length is the free distance along the aim, floored at 1 m. A wall right
                // in front still gives a 1 m beam.
                float hit = Mathf.Max(1f, Combat.FreeDistance(o, d, range, 0.25f, caster.transform));
                Vector3 from = o + d * 0.6f;                                  // starts at the hands, not the eye
                Vector3 to = o + d * hit;
                int n = 0;
                // The capsule radius is half the configured width. A width of 2 sweeps a 1 m
                // radius from the hands to the end point.
                foreach (Combat.Victim v in Combat.GatherCapsule(casterId, from, to, width * 0.5f, Combat.BreakValuables))
                {
                    // Anything in the capsule behind a wall, as seen from the beam's start, is
                    // left unhurt.
                    if (Combat.BlockedByWall(from, v.Point, caster.transform, v.Root)) continue;
                    // As in VenusaurKit.Hit, the monster's collision flag is cleared before the
                    // strike.
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // The push direction is the aim tilted up by 0.15 and normalized. n counts
                    // only the victims Strike reports as hit.
                    if (Combat.Strike(v, casterId, (d + Vector3.up * 0.15f).normalized,
                        Mathf.Max(0, Cfg.VenusaurSolarEnemyDamage.Value), Mathf.Max(0, Cfg.VenusaurSolarPlayerDamage.Value),
                        Mathf.Max(0, Cfg.VenusaurSolarPropDamage.Value), Mathf.Clamp(Cfg.VenusaurSolarForce.Value, 0f, 80f))) n++;
                }
                // From the tip of the held wand when there is one close by, so the
                // beam starts in the hand and tilts with the arm; otherwise from
                // just ahead of the eye.
                Vector3 start = PokeAim.WandTip(spell, out Vector3 mapped) && (mapped - o).sqrMagnitude < 9f ? mapped : from;
                // The visual start may differ from the damage start, which is always 0.6 m ahead
                // of the eye.
                spell.SvFire(start, to, width);
                Plugin.Log.LogInfo($"Solar Beam: {hit:0.#}m, {n} hit(s).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Solar Beam fire failed: " + ex); }
            // The runner is destroyed after one attempt, whether the beam fired or threw.
            Destroy(gameObject);
        }
        private void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }

    // Sleep Powder: monsters on the ground around where it lands are held for a
    // while, with a hit tracked by delegate so a monster that is struck wakes
    // early. Players are not affected.
    public class VenusaurSleepSpell : Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 o, out Vector3 d);
                float range = Mathf.Clamp(Cfg.VenusaurSleepRange.Value, 2f, 60f);
                float radius = Mathf.Clamp(Cfg.VenusaurSleepRadius.Value, 0.5f, 12f);
                float seconds = Mathf.Clamp(Cfg.VenusaurSleepSeconds.Value, 0.5f, 60f);
                Combat.TargetHit t = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, o, d, range, 0.5f);
                // The landing point is the monster hit, or the ray's end pulled back 0.3 m toward
                // the caster. It is then dropped to the ground from 0.5 m above.
                Vector3 at = t.Npc != null ? t.Npc.transform.position : t.Point - d * 0.3f;
                at = Combat.GroundBelow(at + Vector3.up * 0.5f, casterPawn.transform, 4f);
                int n = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(at, radius))
                {
                    if (Combat.IsProtectedNpc(npc)) continue;
                    // Walls are tested from 0.8 m above the landing point to each monster's
                    // centre, so a low lip on the ground does not block.
                    if (Combat.BlockedByWall(at + Vector3.up * 0.8f, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    // Only monsters that were actually put to sleep are counted.
                    if (VenusaurSleepRunner.Sleep(this, npc, seconds)) n++;
                }
                // Once, where the powder settles, not once per monster.
                Vector3 tip = PokeAim.WandTip(this, out Vector3 mapped) ? mapped : o;
                RpcPlayEffect((SpellEffectType)VenusaurKit.SleepPowderFx, at, new Quaternion(tip.x, tip.y, tip.z, radius));
                Plugin.Log.LogInfo($"Sleep Powder: {n} monster(s) asleep.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Sleep Powder failed: " + ex); }
        }

        /// <summary>
        /// The npc netId is sent as a float in x, the seconds in y, and in z a 1 for waking or a 0
        /// for falling asleep.
        /// </summary>
        internal void SvMark(uint npcId, float seconds, bool wake)
            => RpcPlayEffect((SpellEffectType)VenusaurKit.SleepMarkFx, Vector3.zero,
                new Quaternion(npcId, seconds, wake ? 1f : 0f, 0f));

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case VenusaurKit.SleepPowderFx:
                    Fx.VenusaurSleep(PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z)), position, rotation.w);
                    return;
                case VenusaurKit.SleepMarkFx:
                    // The id is rounded back to a whole number. Any z above 0.5 counts as a wake.
                    uint targetId = (uint)Mathf.RoundToInt(rotation.x);
                    if (rotation.z > 0.5f) VenusaurSleepMarkFx.End(targetId);
                    else VenusaurSleepMarkFx.Show(targetId, rotation.y);
                    return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One shared runner tracks every sleeping monster. It ends each sleep on timeout, death or the
    /// first hit, and sends the wake mark.
    /// </summary>
    internal class VenusaurSleepRunner : MonoBehaviour
    {
        private const string Key = "VenusaurSleep";
        private static VenusaurSleepRunner instance;
        /// <summary>
        /// Woke is set by the monster's hit handler and read by Update on the next frame.
        /// </summary>
        private class Sleeper { public NpcBehaviour Npc; public float Until; public Action<int, Vector3, NetworkIdentity> OnHit; public bool Woke; }
        private readonly Dictionary<NpcBehaviour, Sleeper> sleepers = new Dictionary<NpcBehaviour, Sleeper>();
        private readonly List<NpcBehaviour> scratch = new List<NpcBehaviour>();
        private VenusaurSleepSpell spell;

        /// <summary>
        /// Returns false for a null or killed monster, or when NpcHold refuses the hold. The runner
        /// is created on first use.
        /// </summary>
        public static bool Sleep(VenusaurSleepSpell spell, NpcBehaviour npc, float seconds)
        {
            if (npc == null || npc.IsKilled) return false;
            if (instance == null)
            {
                instance = new GameObject("MOD_VenusaurSleep").AddComponent<VenusaurSleepRunner>();
                RoundEvents.Started += instance.Clear;
                RoundEvents.Ended += instance.Clear;
            }
            // The latest casting spell is kept and used to send the wake marks for every sleeper.
            instance.spell = spell;
            if (!NpcHold.Add(npc, Key, seconds)) return false;
            // A monster that is already asleep keeps its entry and handler, so it is subscribed to
            // OnHitAction only once. A recast resets Woke and restarts the timer from now.
            if (!instance.sleepers.TryGetValue(npc, out Sleeper s))
            {
                s = new Sleeper { Npc = npc };
                // The lambda captures s itself, so the handler marks the same entry that Wake
                // later unhooks.
                s.OnHit = (dmg, dir, src) => s.Woke = true;
                npc.OnHitAction += s.OnHit;
                instance.sleepers[npc] = s;
            }
            s.Woke = false; s.Until = Time.time + seconds;
            spell.SvMark(npc.netId, seconds, false);
            return true;
        }

        /// <summary>
        /// Monsters to wake are first gathered into scratch, because Wake removes entries and the
        /// dictionary cannot change while it is being enumerated.
        /// </summary>
        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            scratch.Clear();
            foreach (KeyValuePair<NpcBehaviour, Sleeper> kv in sleepers)
            {
                Sleeper s = kv.Value;
                // A destroyed monster is caught by Unity's null check on the key before IsKilled
                // is read.
                if (kv.Key == null || s.Npc.IsKilled || s.Woke || Time.time >= s.Until) scratch.Add(kv.Key);
            }
            foreach (NpcBehaviour npc in scratch) Wake(npc);
        }

        private void Wake(NpcBehaviour npc)
        {
            if (!sleepers.TryGetValue(npc, out Sleeper s)) return;
            // The entry is removed before the unhooking. Even if the release throws and the
            // exception is swallowed, the monster is no longer tracked.
            sleepers.Remove(npc);
            try
            {
                // For a destroyed monster only the entry is dropped, and no hold release or wake
                // mark is sent.
                if (npc != null)
                {
                    npc.OnHitAction -= s.OnHit;
                    NpcHold.Release(npc, Key);
                    if (spell != null) spell.SvMark(npc.netId, 0f, true);
                }
            }
            catch (Exception) { }
        }

        private void Clear()
        {
            // Keys are copied first, since Wake removes them as it goes.
            scratch.Clear(); scratch.AddRange(sleepers.Keys);
            foreach (NpcBehaviour npc in scratch) Wake(npc);
            sleepers.Clear();
        }
        /// <summary>
        /// Destroying the runner wakes every sleeper and clears the static instance, so the next
        /// Sleep call builds a new runner.
        /// </summary>
        private void OnDestroy() { Clear(); RoundEvents.Started -= Clear; RoundEvents.Ended -= Clear; if (instance == this) instance = null; }
    }

    // Leech Seed: the marked monster takes a tick every second, and the caster
    // keeps a bank of a share of that damage as health.
    public class VenusaurLeechSpell : Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 o, out Vector3 d);
                Combat.TargetHit t = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, o, d,
                    Mathf.Clamp(Cfg.VenusaurLeechRange.Value, 2f, 60f), 0.6f);
                // With no monster under the crosshair, or a protected one, nothing is seeded and
                // the charge is refunded.
                if (t.Npc == null || Combat.IsProtectedNpc(t.Npc))
                { VenusaurKit.Refund(this, "Leech Seed: no monster under the crosshair"); return; }
                float seconds = Mathf.Clamp(Cfg.VenusaurLeechSeconds.Value, 1f, 60f);
                VenusaurLeechRunner.Begin(t.Npc, casterPawn, NetworkcasterIdentity, seconds);
                Vector3 tip = PokeAim.WandTip(this, out Vector3 mapped) ? mapped : o;
                // The wand tip goes as the position, with the npc netId, caster netId and seconds
                // in x, y and z.
                RpcPlayEffect((SpellEffectType)VenusaurKit.LeechSeedFx, tip,
                    new Quaternion(t.Npc.netId, casterPawn.netId, seconds, 0f));
                Plugin.Log.LogInfo($"Leech Seed on {t.Npc.name}.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Leech Seed failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == VenusaurKit.LeechSeedFx)
            { Fx.VenusaurLeech(PokeAim.StartPoint(this, position), (uint)Mathf.RoundToInt(rotation.x), (uint)Mathf.RoundToInt(rotation.y), rotation.z); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One runner per seed. It hits its monster once a second and banks a share of each tick as
    /// healing for the caster.
    /// </summary>
    internal class VenusaurLeechRunner : MonoBehaviour
    {
        /// <summary>
        /// The seconds the seed is given to fly, which delays both the first tick and the end.
        /// </summary>
        private const float Flight = 0.3f;
        private NpcBehaviour npc; private Pawn caster; private NetworkIdentity casterId;
        private float until; private float next; private float healBank;
        public static void Begin(NpcBehaviour npc, Pawn caster, NetworkIdentity casterId, float seconds)
        {
            VenusaurLeechRunner r = new GameObject("MOD_VenusaurLeechRunner").AddComponent<VenusaurLeechRunner>();
            r.npc = npc; r.caster = caster; r.casterId = casterId;
            // With 5 seconds cast at time 0, ticks fall due at 1.3, 2.3, 3.3, 4.3 and 5.3. The
            // runner ends after 5.35, and the 0.05 margin leaves a short window for the last tick.
            r.next = Time.time + Flight + 1f; r.until = Time.time + Flight + seconds + 0.05f;
            RoundEvents.Started += r.Stop; RoundEvents.Ended += r.Stop;
        }
        private void Stop() { if (this != null) Destroy(gameObject); }
        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // next advances by exactly one second, not from the current time, so ticks do not
            // drift. After a long frame, overdue ticks run on consecutive frames.
            next += 1f;
            try
            {
                int dmg = Mathf.Max(0, Cfg.VenusaurLeechDamagePerSecond.Value);
                // The tick hits the monster with no push and no stun, pointing up and credited to
                // the caster.
                VenusaurKit.Hit(npc, dmg, Vector3.up, 0f, false, casterId);
                // The healing is a bank that pays out in whole points, so a
                // damage-per-second too small to divide still does something over
                // the bind instead of rounding to nothing.
                if (caster != null && !caster.IsDead)
                {
                    healBank += dmg * Mathf.Clamp(Cfg.VenusaurLeechHealShare.Value, 0f, 5f);
                    // With 1 damage and a share of 0.5, the bank holds 0.5 after one tick. After
                    // the second tick it holds 1.0, which pays 1 point and leaves 0. Nothing is
                    // banked while the caster is dead or missing.
                    int pay = Mathf.FloorToInt(healBank);
                    if (pay > 0) { healBank -= pay; SakuraHeal.Quiet(caster, pay); }
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("Leech Seed tick failed: " + ex); Destroy(gameObject); }
        }
        /// <summary>
        /// Unsubscribing here covers every way the runner ends: timeout, death, round events or an
        /// error.
        /// </summary>
        private void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }
}
