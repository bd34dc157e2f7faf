/*
 * Binds a wood dragon around the monster under the caster's crosshair, or a player when friendly
 * fire is on, draining it and healing the caster. On the host, OnSpellActivate picks the target,
 * refuses one already held, and starts a HashiramaDragonRunner. The runner drains on a fixed tick
 * and calls SvPulse and SvEnd on the spell to broadcast effects. It cleans itself up when the
 * target falls, time runs out, the round changes or the host stops. The client override unpacks
 * each effect's quaternion, and a shared id ties the start, pulse and end effects together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BepInEx.Logging;
using Mirror;

namespace JujutsuWand
{
    internal static class HashiramaHelpers
    {
        /// The player under the crosshair, if player-on-player hits are turned on.
        public static Pawn VictimOf(Combat.TargetHit hit, Pawn caster)
        {
            if (hit.Player == null || !Cfg.FriendlyFire.Value) return null;
            Pawn pawn = hit.Player.GetComponentInParent<Pawn>();
            return pawn != null && !pawn.IsDead && pawn != caster ? pawn : null;
        }

        /// <summary>
        /// Horizontal distance ignoring height: (0,5,0) to (3,0,4) gives 5.
        /// </summary>
        public static float Flat(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        /// True if the body stands inside a wall.
        public static bool InsideWall(Vector3 feet, float radius, float height, Transform root)
        {
            // The capsule's lowest point sits 0.4 m above the feet, so the floor under them is not
            // counted. Any collider that Combat.IsPassable rejects for this root marks the body as
            // inside a wall.
            Vector3 p1 = feet + Vector3.up * (radius + 0.4f);
            Vector3 p2 = feet + Vector3.up * Mathf.Max(radius + 0.45f, height);
            foreach (Collider c in Physics.OverlapCapsule(p1, p2, radius, Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (c != null && !Combat.IsPassable(c, root)) return true;
            }
            return false;
        }
    }

    public class HashiramaWoodDragonSpell : Spell
    {
        /// <summary>
        /// Effect ids for the start, heal pulse and end of a dragon, matched in the client handler.
        /// </summary>
        private const int WoodDragonFx = 9801;
        private const int WoodDragonPulseFx = 9802;
        private const int WoodDragonEndFx = 9803;

        /// <summary>
        /// Counter for per-cast ids; it wraps back to 1 past a million.
        /// </summary>
        private static int nextId;

        public override bool IsInstantCast { get { return true; } }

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
                Vector3 eye, look;
                PokeAim.Get(casterPawn, out eye, out look);
                NetworkIdentity caster = NetworkcasterIdentity;

                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, eye, look,
                    Mathf.Clamp(Cfg.HashiramaDragonRange.Value, 3f, 100f), 1f);
                // A monster is preferred; a player is only considered when no usable monster was
                // hit.
                NpcBehaviour npc = hit.Npc != null && !hit.Npc.IsKilled && hit.Npc.netIdentity != null ? hit.Npc : null;

                Pawn victim = npc == null ? HashiramaHelpers.VictimOf(hit, casterPawn) : null;
                if (npc == null && victim == null)
                {
                    YamatoHelpers.GiveBack(this, "Wood Dragon", "no monster under the crosshair");
                    return;
                }
                uint targetId = npc != null ? npc.netId : victim.netId;
                // Only one dragon may hold a given target netId at a time.
                if (HashiramaDragonRunner.Busy(targetId))
                {
                    YamatoHelpers.GiveBack(this, "Wood Dragon", "a dragon is already coiled around that one");
                    return;
                }

                float seconds = Mathf.Clamp(Cfg.HashiramaDragonSeconds.Value, 1f, 30f);
                Vector3 feet = npc != null ? YamatoHelpers.Feet(npc) : victim.transform.position;
                // The effect is placed on the side facing the caster. If caster and target
                // overlap, it falls back to the reversed aim, then to world forward.
                Vector3 toSelf = DomainHelpers.Flat(casterPawn.transform.position - feet);
                if (toSelf.sqrMagnitude < 0.01f) toSelf = -DomainHelpers.Flat(look);
                if (toSelf.sqrMagnitude < 0.01f) toSelf = Vector3.forward;
                toSelf.Normalize();

                // The spot is 1.2 m toward the caster, dropped onto floor found within 3 m below a
                // point 1.2 m up. A floor more than 1.2 m off the target's height is ignored, and
                // the feet height is used.
                Vector3 target = feet + toSelf * 1.2f;
                Vector3 above = target + Vector3.up * 1.2f;
                Vector3 down = Combat.FloorBelow(above, casterPawn.transform, 3f);
                target = down != above && Mathf.Abs(down.y - feet.y) < 1.2f ? down : new Vector3(target.x, feet.y, target.z);

                // The id is taken before the wrap check, so it can reach 1000001 once before
                // restarting at 1.
                int id = ++nextId;
                if (nextId > 1000000) nextId = 1;
                HashiramaDragonRunner.Begin(this, caster, casterPawn, npc, victim, seconds, id);

                // The quaternion carries the target netId, 0 for a monster or 2 for a player, the
                // duration, and the id.
                RpcPlayEffect((SpellEffectType)WoodDragonFx, target,
                    new Quaternion(targetId, npc != null ? 0f : 2f, seconds, id));
                Plugin.Log.LogInfo(string.Format("Wood Dragon coiled around {0} for {1:0.#}s.",
                    npc != null ? npc.name : victim.PlayerName, seconds));
            }
            catch (Exception ex) { Plugin.Log.LogError("Wood Dragon failed: " + ex); }
        }

        /// <summary>
        /// The runner calls these to broadcast a heal pulse and the release for dragon id.
        /// </summary>
        public void SvPulse(int id, Vector3 at, int healed)
        {
            RpcPlayEffect((SpellEffectType)WoodDragonPulseFx, at,
                new Quaternion(id, healed, 0f, 0f));
        }

        public void SvEnd(int id, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)WoodDragonEndFx, at, new Quaternion(id, 0f, 0f, 0f));
        }

        /// <summary>
        /// Packed floats are rounded back to integers before use.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int fx = (int)effectType;
            Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
            if (fx == WoodDragonFx)
            {
                int id = Mathf.RoundToInt(rotation.w), targetId = Mathf.RoundToInt(rotation.x),
                    biped = Mathf.RoundToInt(rotation.y);
                Fx.HashiramaDragon(id, (uint)targetId, biped, position, rotation.z, caster,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            if (fx == WoodDragonPulseFx)
            {
                Fx.HashiramaDragonPulse(Mathf.RoundToInt(rotation.x), position, rotation.y, caster);
                return;
            }
            if (fx == WoodDragonEndFx)
            {
                Fx.HashiramaDragonEnd(Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// Coils around one person or monster on the host for a while: every half second it drains
    /// health and heals the caster by a share of it, and about once a second it tells the clients
    /// how much was healed since the last pulse.
    internal class HashiramaDragonRunner : MonoBehaviour
    {
        /// <summary>
        /// Drain interval in seconds.
        /// </summary>
        private const float Tick = 0.5f;
        /// <summary>
        /// The running dragon for each target netId, used by Busy to refuse a second dragon.
        /// </summary>
        private static readonly Dictionary<uint, HashiramaDragonRunner> ByTarget = new Dictionary<uint, HashiramaDragonRunner>();
        /// <summary>
        /// Every live runner, so EndAll can reach them at a round change.
        /// </summary>
        private static readonly List<HashiramaDragonRunner> All = new List<HashiramaDragonRunner>();
        private static bool listening;

        private HashiramaWoodDragonSpell spell;
        private NetworkIdentity casterId;
        private Pawn caster, victim;
        private NpcBehaviour npc;
        private uint targetId;
        private string key;
        private int id;
        /// <summary>
        /// dmgAcc and healAcc carry fractions between ticks so low rates still add up.
        /// </summary>
        private float until, next, nextPulse, dps, healShare, dmgAcc, healAcc;
        private int drained, healed, pulseHealed;
        /// <summary>
        /// held means this runner placed an NpcHold and must release it.
        /// </summary>
        private bool held, done;
        private Vector3 lastAt;

        public static bool Busy(uint targetId)
        {
            HashiramaDragonRunner runner;
            // A finished runner that has not yet been destroyed does not count as busy.
            return ByTarget.TryGetValue(targetId, out runner) && runner != null && !runner.done;
        }

        public static void Begin(HashiramaWoodDragonSpell spell, NetworkIdentity casterId, Pawn caster,
            NpcBehaviour npc, Pawn victim, float seconds, int id)
        {
            // Round event handlers are hooked once for all runners.
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }

            var runner = new GameObject("MOD_HashiramaDragonRunner").AddComponent<HashiramaDragonRunner>();
            runner.spell = spell;
            runner.casterId = casterId;
            runner.caster = caster;
            runner.npc = npc;
            runner.victim = victim;
            runner.id = id;
            runner.targetId = npc != null ? npc.netId : victim.netId;
            runner.key = "HashiramaDragon:" + id;
            runner.until = Time.time + seconds;
            runner.next = Time.time + Tick;
            runner.nextPulse = Time.time + 1f;
            runner.dps = Mathf.Clamp(npc != null ? Cfg.HashiramaDragonDps.Value : Cfg.HashiramaDragonPlayerDps.Value, 0f, 1000f);
            runner.healShare = Mathf.Clamp01(Cfg.HashiramaDragonHeal.Value);
            runner.lastAt = npc != null ? npc.CenterPosition : victim.transform.position + Vector3.up;

            // Whatever it is, it stays wrapped in roots while the dragon holds it.
            if (npc != null)
            {
                // Protected monsters are drained but not held; the hold lasts 0.25 s longer than
                // the dragon.
                if (!Combat.IsProtectedNpc(npc)) runner.held = NpcHold.Add(npc, runner.key, seconds + 0.25f);
            }
            else GameParts.HoldInPlace(victim, seconds);

            // Replaces any older entry for the same target.
            ByTarget[runner.targetId] = runner;
            All.Add(runner);
        }

        private static void EndAll()
        {
            // Iterates a copy because finishing runners leave All.
            foreach (HashiramaDragonRunner runner in new List<HashiramaDragonRunner>(All))
                if (runner != null) runner.Finish("the round changed");
        }

        /// The creature died, or the player who was drained died or left.
        private bool TargetGone()
        {
            if (npc != null) return npc.IsKilled || !npc.gameObject.activeInHierarchy;
            return victim == null || victim.IsDead;
        }

        private void Update()
        {
            if (done) return;
            if (!NetworkServer.active || spell == null) { Finish("the host stopped"); return; }
            try
            {
                // Order matters: a vanished target ends things first, then the last position is
                // refreshed for the end effect, then time and the tick are checked.
                if ((npc == null && victim == null) || TargetGone()) { Finish("it fell"); return; }
                lastAt = npc != null ? npc.CenterPosition : victim.transform.position + Vector3.up;
                if (Time.time >= until) { Finish("time's up"); return; }
                if (Time.time < next) return;
                // Adding to next rather than resetting from now keeps the half-second cadence.
                // After a long frame, the owed ticks drain one per frame until caught up.
                next += Tick;
                Drain();
            }
            catch (Exception ex) { Plugin.Log.LogError("Wood Dragon failed: " + ex); Finish("error"); }
        }

        private void Drain()
        {
            // Example at dps 3: each tick adds 1.5, so the first tick deals 1 and keeps 0.5, and
            // the second deals 2.
            dmgAcc += dps * Tick;
            int dmg = Mathf.FloorToInt(dmgAcc);
            if (dmg <= 0) return;
            dmgAcc -= dmg;

            if (npc != null) { npc.CollisionHitThisFrame = false; Combat.HitNpc(npc, dmg, Vector3.up, 0f, casterId); }
            else if (victim != null && victim.Hurtbox != null && Cfg.FriendlyFire.Value)
                Combat.HitPlayer(victim.Hurtbox, dmg, 0f, Vector3.up, casterId, false);
            else return;
            drained += dmg;

            if (caster != null && !caster.IsDead && healShare > 0f)
            {
                // Healing accumulates the same way: a share of 0.5 on 1 damage heals nothing yet,
                // and the next 2 damage bring the total to 1.5 and heal 1. Only what
                // SakuraHeal.Quiet reports is counted.
                healAcc += dmg * healShare;
                int give = Mathf.FloorToInt(healAcc);
                if (give > 0)
                {
                    healAcc -= give;
                    int healedNow = SakuraHeal.Quiet(caster, give);
                    healed += healedNow;
                    pulseHealed += healedNow;
                }
            }

            // The pulse is only checked after damage was dealt, so it lags while the damage per
            // tick rounds to zero.
            if (Time.time >= nextPulse)
            {
                nextPulse = Time.time + 1f;
                if (spell != null) spell.SvPulse(id, lastAt, pulseHealed);
                pulseHealed = 0;
            }
        }

        private void Finish(string why)
        {
            // Runs once; Update, EndAll and the error handler may all call it.
            if (done) return;
            done = true;

            Release();
            // Errors while sending the end effect are ignored so cleanup still finishes.
            try { if (spell != null && NetworkServer.active) spell.SvEnd(id, lastAt); } catch (Exception) { }

            Plugin.Log.LogInfo(string.Format("Wood Dragon let go ({0}) after draining {1} (healed you {2}).",
                why, drained, healed));
            Destroy(gameObject);
        }

        private void Release()
        {
            // Releases only a hold this runner placed.
            if (held && npc != null) NpcHold.Release(npc, key);
            held = false;
        }

        private void OnDestroy()
        {
            Release();
            HashiramaDragonRunner runner;
            // Removes the map entry only if it still points here, since a newer dragon on the same
            // target may have replaced it.
            if (ByTarget.TryGetValue(targetId, out runner) && runner == this) ByTarget.Remove(targetId);
            All.Remove(this);
        }
    }
}
