/*
 * Runs two server-side beasts that repeatedly strike the nearest reachable victim around a pawn,
 * plus two spells: one that plays threads after a loot transmute and one that holds, kills and
 * then heals from the nearest monster. Spells start the runners. KakuzuBeastsRunner.Begin keeps
 * one runner per pawn in a static map and extends it on recast, while KakuzuHeartRunner is created
 * per cast and tracked in a static list. Each runner destroys itself once the server stops, and
 * static EndAll destroys every tracked runner. Effects go out through RpcPlayEffect with a custom
 * effect number and extra values packed into the Quaternion, which each client's override unpacks
 * for Fx.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// P1 of Kakuzu's Training Grounds: the FIRE beast blasts an area around its target, the WIND
    /// beast strikes and pushes what stands at its target. The runner lives for the spell's
    /// duration and is destroyed with it.
    /// </summary>
    internal class KakuzuBeastsRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per pawn. Begin reuses an entry that is still live, and OnDestroy removes
        /// only an entry that points at itself, so a newer runner for the same pawn keeps its slot.
        /// </summary>
        private static readonly Dictionary<Pawn, KakuzuBeastsRunner> Active = new Dictionary<Pawn, KakuzuBeastsRunner>();
        private KakuzuBeastsSpell spell;
        private Pawn pawn;
        private NetworkIdentity caster;
        /// <summary>
        /// until is the Time.time at which the runner ends; nextFire and nextWind are the Time.time
        /// of each beast's next volley.
        /// </summary>
        private float until;
        private float nextFire;
        private float nextWind;
        /// <summary>
        /// These counters feed only the summary log in OnDestroy; hits is raised from the delayed
        /// strike callbacks.
        /// </summary>
        private int fires;
        private int winds;
        private int hits;
        private bool ended;

        /// <summary>
        /// Returns the seconds the effect will still run. On a recast the later end time wins: with
        /// 5 s left and duration 8, until moves to now + 8 and 8 is returned; with 10 s left it
        /// stays and 10 is returned. The live runner's caster and volley timers are kept.
        /// </summary>
        public static float Begin(KakuzuBeastsSpell spell, Pawn pawn, NetworkIdentity caster, float duration)
        {
            KakuzuRound.Ensure();
            if (Active.TryGetValue(pawn, out KakuzuBeastsRunner existing) && existing != null && !existing.ended)
            {
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                existing.spell = spell;
                return existing.until - Time.time;
            }
            // A fresh runner: its first fire volley is due 0.9 s and its first wind volley 1.85 s
            // after the cast, so the two beasts are staggered.
            KakuzuBeastsRunner runner = new GameObject("MOD_KakuzuBeasts").AddComponent<KakuzuBeastsRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.caster = caster;
            runner.until = Time.time + duration;
            // The first volleys are held back a moment after the cast.
            runner.nextFire = Time.time + 0.75f + 0.15f;
            runner.nextWind = Time.time + 0.75f + 1.1f;
            Active[pawn] = runner;
            return duration;
        }

        public static void EndAll()
        {
            // Works over a snapshot of the values, then clears the map at once, so the OnDestroy
            // calls that follow find no entry of their own to remove.
            foreach (KakuzuBeastsRunner runner in new List<KakuzuBeastsRunner>(Active.Values))
                if (runner != null) Destroy(runner.gameObject);
            Active.Clear();
        }

        private void Update()
        {
            // Work happens only on the server; the runner ends when its pawn is gone or dead or
            // its time is up.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            { Destroy(gameObject); return; }
            try
            {
                // One reach, clamped to 2–40 m, is shared by both beasts' target search.
                float range = Mathf.Clamp(Cfg.KakuzuBeastsRange.Value, 2f, 40f);
                if (Time.time >= nextFire)
                {
                    // The next due time counts from now, not from the missed due time, so a slow
                    // frame never fires catch-up volleys. It is set before the volley, so a volley
                    // that finds no target still waits a full interval of 0.3–30 s.
                    nextFire = Time.time
                        + Mathf.Clamp(Cfg.KakuzuBeastsFireInterval.Value, 0.3f, 30f);
                    Fire(range);
                }
                if (Time.time >= nextWind)
                {
                    nextWind = Time.time
                        + Mathf.Clamp(Cfg.KakuzuBeastsWindInterval.Value, 0.3f, 30f);
                    Wind(range);
                }
            }
            catch (Exception e)
            {
                // Any failure ends the whole runner rather than retrying every frame.
                Plugin.Log.LogError("Mask Beasts failed: " + e);
                Destroy(gameObject);
            }
        }

        /// <summary>Picks a victim for the beast's next volley: the nearest NPC in reach that is not
        /// player controlled and has a clear sightline, else the nearest breakable prop (with a clear
        /// line to its center). False when nothing in reach can be hurt.</summary>
        private bool PickTarget(Vector3 from, float range, out Vector3 point)
        {
            // point is preset so the out value is defined when nothing is found.
            point = from;
            Transform self = pawn.transform;
            NpcBehaviour best = null;
            float bestDist = float.MaxValue;
            // Squared distances keep the same order as distances. The wall test runs only for a
            // monster closer than the best so far, so it is skipped for farther candidates.
            foreach (NpcBehaviour npc in Combat.FindEnemies(from, range))
            {
                if (Combat.IsPlayerControlled(npc)) continue;
                float dist = (npc.CenterPosition - from).sqrMagnitude;
                if (dist >= bestDist) continue;
                if (Combat.BlockedByWall(from, npc.CenterPosition, self, npc.transform)) continue;
                best = npc; bestDist = dist;
            }
            if (best != null)
            {
                point = best.CenterPosition;
                return true;
            }
            // Props are the fallback: only the single nearest breakable is tried, aimed at its
            // bounds center, and a wall in the way gives no target at all.
            NetworkPhysicsPropDestroy prop = Combat.NearestBreakable(from, range, false);
            if (prop == null) return false;
            Vector3 propCenter = Transmute.BoundsOf(prop.gameObject).center;
            if (Combat.BlockedByWall(from, propCenter, self, prop.transform)) return false;
            point = propCenter;
            return true;
        }

        private void Fire(float range)
        {
            // Each beast shoots from its own slot around the pawn (0 for fire, 1 for wind), and
            // distances and sightlines are measured from there.
            Vector3 from = KakuzuBeastSlots.Slot(pawn, 0);
            if (!PickTarget(from, range, out Vector3 point)) return;
            // The volley travels visibly; damage lands a beat of flight later, at the same spot.
            float flight = Mathf.Clamp(Vector3.Distance(from, point) / 16f, 0.15f, 1.2f);
            float radius = Mathf.Clamp(Cfg.KakuzuBeastsFireRadius.Value, 0.3f, 8f);
            // Negative configured damage is treated as zero.
            int npcDamage = Mathf.Max(0, Cfg.KakuzuBeastsFireEnemyDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.KakuzuBeastsFirePropDamage.Value);
            // Values are copied into locals so the delayed blast uses what held at launch.
            NetworkIdentity who = caster;
            KakuzuLater.Run(flight, () =>
            {
                hits += Combat.BlastArea(who, point, radius, npcDamage, 0, propDamage, 8f, 0.35f);
            });
            fires++;
            // Clients are told the spot, flight time and radius so the visible volley matches the
            // delayed blast.
            if (spell != null) spell.SvFire(pawn, point, flight, radius);
        }

        private void Wind(float range)
        {
            Vector3 from = KakuzuBeastSlots.Slot(pawn, 1);
            if (!PickTarget(from, range, out Vector3 point)) return;
            // Wind flies at 28 m/s within 0.08–0.6 s, so a 14 m shot lands after 0.5 s.
            float flight = Mathf.Clamp(Vector3.Distance(from, point) / 28f, 0.08f, 0.6f);
            int npcDamage = Mathf.Max(0, Cfg.KakuzuBeastsWindEnemyDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.KakuzuBeastsWindPropDamage.Value);
            float force = Mathf.Clamp(Cfg.KakuzuBeastsWindForce.Value, 0f, 200f);
            // The push runs horizontally from the slot to the point. When the point is straight
            // above or below, the pawn's facing is used instead. Adding 0.35 up and renormalizing
            // lifts the push about 19° above the ground.
            Vector3 dir = DomainHelpers.Flat(point - from);
            if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(pawn.transform.forward);
            dir = (dir.normalized + Vector3.up * 0.35f).normalized;
            NetworkIdentity who = caster;
            KakuzuLater.Run(flight, () =>
            {
                // A strike on everything at the point; players are never pushed.
                foreach (Combat.Victim victim in Combat.GatherSphere(who, point, 1.8f, Combat.BreakValuables))
                {
                    if (victim.Player != null) continue;
                    // Only strikes that report a hit are counted.
                    if (Combat.Strike(victim, who, dir, npcDamage, 0, propDamage, force)) hits++;
                }
            });
            winds++;
            if (spell != null) spell.SvWind(pawn, point, flight);
        }

        private void OnDestroy()
        {
            // Marks the runner as finished so Begin will not extend one that is already being
            // destroyed.
            ended = true;
            if (pawn != null && Active.TryGetValue(pawn, out KakuzuBeastsRunner cur) && cur == this)
                Active.Remove(pawn);
            // Clients are told the beasts are gone only while the server runs; a failure there is
            // swallowed so the summary still logs.
            try { if (NetworkServer.active && spell != null && pawn != null) spell.SvEnd(pawn); }
            catch (Exception) { }
            Plugin.Log.LogInfo($"Mask Beasts gone: {fires} fire blast(s), {winds} wind blast(s), {hits} hit(s).");
        }
    }

    /// <summary>
    /// Kakuzu's "Greed": the loot transmute of TransDuplicateSpell. When the transmute used a
    /// charge (or charges are infinite), threads play at the point the aim hits.
    /// </summary>
    public class KakuzuGreedSpell : TransDuplicateSpell
    {
        /// <summary>
        /// The charge count is read before the base transmute, so afterwards the code can tell
        /// whether a charge was spent.
        /// </summary>
        public override void OnSpellActivate()
        {
            int chargesBefore = currentCharges;
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Only when the transmute ran: infinite charges, or a charge it consumed.
                if (!HasInfiniteCharges && currentCharges >= chargesBefore) return;
                PokeAim.Get(casterPawn, out Vector3 fromPoint, out Vector3 aimForward);
                // The aim cast reaches at least 3 m, and the threads play where it hits.
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                    fromPoint, aimForward, Mathf.Max(3f, Cfg.DuplicateRange.Value), 0.6f);
                RpcPlayEffect((SpellEffectType)10608, hit.Point, Quaternion.identity);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Greed threads: " + e.Message); }
        }

        /// <summary>
        /// Runs on each client. The custom effect number draws threads from the caster's pawn, and
        /// every other effect falls through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == 10608)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Fx.KakuzuGreedThreads(pawn, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// P2 of Kakuzu's Training Grounds: Steal the Heart. The nearest unprotected monster in reach
    /// with a clear line is held, then killed, and the caster is healed. Without a target the
    /// charge is returned.
    /// </summary>
    public class KakuzuHeartSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Fills in spell data from the store when none was assigned, before the base Awake
            // runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float reach = Mathf.Clamp(Cfg.KakuzuHeartReach.Value, 1f, 40f);
                // The search starts from the caster's chest, not the camera aim.
                Vector3 origin = KakuzuBeastSlots.Chest(casterPawn);
                NpcBehaviour best = null;
                float bestDist = float.MaxValue;
                // Only monsters with a network identity qualify, since their netId is sent to
                // clients with the effect.
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, reach))
                {
                    if (npc.netIdentity == null) continue;
                    if (Combat.IsProtectedNpc(npc)) continue;
                    float dist = (npc.CenterPosition - origin).sqrMagnitude;
                    if (dist >= bestDist) continue;
                    if (Combat.BlockedByWall(origin, npc.CenterPosition,
                            casterPawn.transform, npc.transform)) continue;
                    best = npc; bestDist = dist;
                }
                if (best == null)
                {
                    // The refund gives back at least one charge, capped at MaxCharges.
                    SetCurrentCharges(Mathf.Min(MaxCharges,
                        currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Heart Steal: no monster within reach, charge returned.");
                    return;
                }
                new GameObject("MOD_KakuzuHeart").AddComponent<KakuzuHeartRunner>().Init(
                    best, casterPawn, NetworkcasterIdentity, Mathf.Max(0, Cfg.KakuzuHeartHeal.Value));
                // The Quaternion carries data, not a rotation: x holds the monster's netId, y the
                // kill time (0.75 s) and z the heal time (1.2 s).
                RpcPlayEffect((SpellEffectType)10609, best.CenterPosition,
                    new Quaternion(best.netId, 0.75f, KakuzuHeartRunner.HealAt, 0f));
                Plugin.Log.LogInfo("Heart Steal on " + best.name + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Heart Steal failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == 10609)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // The netId was sent as a float and is rounded back to an integer.
                uint npcNetId = (uint)Mathf.RoundToInt(rotation.x);
                // Packed snapshot: where the monster was, and when the kill lands / the heart is paid.
                Fx.KakuzuHeartSteal(pawn, npcNetId, position, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    spellData != null ? spellData.customEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One Heart Steal's server payload: the monster is held, at 0.75 s it is killed, at 1.2 s
    /// the caster is healed.
    /// </summary>
    internal class KakuzuHeartRunner : MonoBehaviour
    {
        public const float KillAt = 0.75f;
        public const float HealAt = 1.2f;
        /// <summary>
        /// Tracked so EndAll can destroy every pending heart steal.
        /// </summary>
        private static readonly List<KakuzuHeartRunner> All = new List<KakuzuHeartRunner>();
        private NpcBehaviour npc;
        private Pawn caster;
        private NetworkIdentity casterId;
        private int heal;
        /// <summary>
        /// Seconds since Init, summed from frame times.
        /// </summary>
        private float t;
        private bool killed;
        private bool held;
        private string key;

        public void Init(NpcBehaviour npc, Pawn caster, NetworkIdentity casterId, int heal)
        {
            KakuzuRound.Ensure();
            this.npc = npc; this.caster = caster; this.casterId = casterId; this.heal = heal;
            // The instance ID makes the hold key unique per runner, so releasing this hold leaves
            // other holds on the same monster alone.
            key = "KakuzuHeart" + GetInstanceID();
            All.Add(this);
            // A zero-damage hit credited to the caster comes first, with any failure ignored. The
            // 1.7 s hold outlasts the 1.2 s heal, and held records whether it was placed so
            // OnDestroy releases only a hold that exists.
            try { npc.OnHit(0, Vector3.zero, true, casterId); } catch (Exception) { }
            held = NpcHold.Add(npc, key, 1.7f);
        }

        public static void EndAll()
        {
            foreach (KakuzuHeartRunner runner in All.ToArray())
                if (runner != null) Destroy(runner.gameObject);
            All.Clear();
        }

        private void Update()
        {
            // Stops as soon as this process is no longer the server.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                // The kill is tried once. It is skipped if the monster is gone, already dead or
                // protected by then.
                if (!killed && t >= KillAt)
                {
                    killed = true;
                    if (npc != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
                        npc.SvKill(true, casterId);
                }
                // The heal is reported as the real health change, so a heal cut short by max
                // health logs what was actually gained; the runner then ends.
                if (t >= HealAt)
                {
                    int healed = 0;
                    if (caster != null && !caster.IsDead && caster.Hurtbox != null && heal > 0)
                    {
                        int before = caster.Hurtbox.Health;
                        caster.Hurtbox.SvApplyHeal(heal);
                        healed = caster.Hurtbox.Health - before;
                    }
                    Plugin.Log.LogInfo("Heart Steal: took "
                        + (npc != null ? npc.name : "a monster") + "'s heart, healed " + healed + ".");
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Heart Steal failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // Releases only this runner's hold, and only if Init placed one.
            if (held && npc != null) NpcHold.Release(npc, key);
        }
    }
}
