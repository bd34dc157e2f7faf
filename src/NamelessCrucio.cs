/*
 * Runs a channelled hold on a monster. The spell, on the server, picks a monster along the
 * crosshair and starts a NamelessCrucioRunner on its own GameObject. Each frame the runner checks
 * its break conditions, keeps the caster held in place and strikes the monster at a configured
 * interval. Runners are kept per caster in a static dictionary, so when the same caster casts
 * again the spell finds the live runner and ends it instead of starting a second one. The start
 * and the end are each sent as one effect RPC with a Quaternion of ids and duration, and castId
 * ties the end message to the visuals that the start created.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Unforgivable Curse I: Crucio ===============================================
    //
    // The wand at one monster under the crosshair: it is struck at intervals for
    // a while, the caster held in place the whole time, until time runs out, the
    // monster gets away or out of sight, or the spell is cast again to let go.
    public class NamelessCrucioSpell : Spell
    {
        private const int CrucioEffect = Fx.NamelessCrucioCode;
        private const int CrucioEndEffect = Fx.NamelessCrucioEndCode;

        /// <summary>
        /// free.Save is called at activation, free.Restore after deactivation, and free.Keep on the
        /// let-go path.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // Save is called before the base activation and before the server check, so it runs on
            // every machine that activates the spell.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // For returns only a runner that exists and has not ended, so a finished hold does
                // not turn a new cast into a let-go.
                NamelessCrucioRunner existing = NamelessCrucioRunner.For(casterPawn);
                if (existing != null)
                {
                    existing.End("you let go");   // casting again ends the hold
                    free.Keep(this);              // and it is not a recast
                    return;
                }

                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 aim);
                float range = Mathf.Clamp(Cfg.NamelessCrucioRange.Value, 3f, 80f);
                NpcBehaviour npc = Combat.CastForMonster(this.NetworkcasterIdentity, this.netIdentity, origin, aim, range, 0.8f).Npc;
                // A missing, dead, un-networked or protected monster refunds the cast instead of
                // starting a hold. The monster's netId is needed for the RPC below.
                if (npc == null || npc.IsKilled || npc.netIdentity == null || Combat.IsProtectedNpc(npc))
                {
                    NamelessShared.Refund(this, "Crucio", "no monster under the crosshair");
                    return;
                }

                // For example, a configured 45 becomes 30 seconds and a configured 0.1 becomes
                // 0.5.
                float seconds = Mathf.Clamp(Cfg.NamelessCrucioSeconds.Value, 0.5f, 30f);
                int castId = NamelessShared.NextId();
                NamelessCrucioRunner.Begin(this, casterPawn, npc, seconds, range, castId);
                // The payload is the caster's netId, the monster's netId, the duration and castId,
                // all as floats. The client handler reads them back in that order.
                RpcPlayEffect((SpellEffectType)CrucioEffect, npc.CenterPosition, new Quaternion(
                    casterPawn.netId, npc.netId, seconds, castId));
                Plugin.Log.LogInfo($"Crucio on {npc.name} for up to {seconds:0.#}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Crucio failed: " + e);
            }
        }

        public void SvEnd(int castId)
        {
            // Only x is read on receipt, as the castId that matches the start visuals; the
            // position is ignored.
            RpcPlayEffect((SpellEffectType)CrucioEndEffect, Vector3.zero, new Quaternion(castId, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CrucioEffect)
            {
                // rotation.x holds the caster's netId as sent by OnSpellActivate.
                Pawn caster = Who.Named(rotation.x, null);
                // y is rounded back to the monster's netId and w to the castId, while z stays the
                // duration in seconds.
                Fx.NamelessCrucio(caster, (uint)Mathf.RoundToInt(rotation.y), rotation.z, Mathf.RoundToInt(rotation.w),
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            if ((int)effectType == CrucioEndEffect)
            {
                Fx.NamelessCrucioEnd(Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ===== the hold: the caster held still, the strikes, and letting go =====

    internal class NamelessCrucioRunner : MonoBehaviour
    {
        /// <summary>
        /// Begin overwrites a caster's entry. OnDestroy removes the entry only when it still points
        /// at that runner, so destroying an older runner cannot unregister a newer one.
        /// </summary>
        private static readonly Dictionary<Pawn, NamelessCrucioRunner> Active = new Dictionary<Pawn, NamelessCrucioRunner>();

        private NamelessCrucioSpell spell;
        private Pawn caster;
        private NpcBehaviour npc;
        /// <summary>
        /// until is an absolute Time.time at which the hold ends.
        /// </summary>
        private float until;
        private float range;
        /// <summary>
        /// -1 means the line of sight is currently clear; any other value is the time the wall
        /// first blocked it.
        /// </summary>
        private float blockedSince = -1f;
        private float nextHit;
        /// <summary>
        /// nextHold starts at 0, so the first Update holds the caster at once.
        /// </summary>
        private float nextHold;
        private int castId;
        private int hits;
        private bool ended;

        public static NamelessCrucioRunner For(Pawn p)
        {
            // An ended runner counts as absent even before its Destroy takes effect and OnDestroy
            // removes it from Active.
            return p != null && Active.TryGetValue(p, out var r) && r != null && !r.ended ? r : null;
        }

        public static void Begin(NamelessCrucioSpell spell, Pawn caster, NpcBehaviour npc, float seconds, float range, int castId)
        {
            // The runner lives on its own GameObject, not on the wand, so it is ended and
            // destroyed on its own.
            NamelessCrucioRunner r = new GameObject("MOD_NamelessCrucio").AddComponent<NamelessCrucioRunner>();
            r.spell = spell;
            r.caster = caster;
            r.npc = npc;
            r.until = Time.time + seconds;
            r.range = range;
            r.castId = castId;
            // The first strike lands 0.15 seconds after the start; after that, strikes come at the
            // configured interval.
            r.nextHit = Time.time + 0.15f;
            Active[caster] = r;
            // Both a round start and a round end end the hold. OnDestroy unsubscribes these
            // handlers.
            RoundEvents.Started += r.OnRound;
            RoundEvents.Ended += r.OnRound;
        }

        private void OnRound()
        {
            // Unity's overloaded null check makes a destroyed runner that is still subscribed do
            // nothing.
            if (this != null)
            {
                End("the round changed");
            }
        }

        private void Update()
        {
            if (ended)
            {
                return;
            }
            // If the server stops or the spell object is destroyed, the hold ends.
            if (!NetworkServer.active || spell == null)
            {
                End("the wand is gone");
                return;
            }
            try
            {
                if (caster == null || caster.IsDead)
                {
                    End("you fell");
                    return;
                }
                // Grabbed or ragdolled: the hold breaks.
                if (caster.GrabbedByNpcLocks > 0 || caster.Blackboard != null && caster.Blackboard.IsRagdollMode)
                {
                    End("you were knocked down");
                    return;
                }
                if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy)
                {
                    End("the monster is gone");
                    return;
                }
                if (Time.time >= this.until)
                {
                    End("time's up");
                    return;
                }
                Vector3 eye = caster.transform.position + Vector3.up * 1.4f;
                // The leash is 1.5 times the cast range, measured from a point 1.4 above the
                // caster's feet. With a range of 20, the monster can drift to 30 before the hold
                // breaks.
                if ((npc.CenterPosition - eye).magnitude > this.range * 1.5f)
                {
                    End("it got away");
                    return;
                }
                // A wall in the way for more than a second ends the spell.
                if (Combat.BlockedByWall(eye, this.npc.CenterPosition, caster.transform, npc.transform))
                {
                    // Example: a wall first blocks at t=10 and blockedSince is set. If it is still
                    // blocked at 11.2, then 1.2 > 1 ends the hold. Any clear frame resets the
                    // timer to -1.
                    if (blockedSince < 0f)
                    {
                        blockedSince = Time.time;
                    }
                    else if (Time.time - blockedSince > 1f)
                    {
                        End("it went out of sight");
                        return;
                    }
                }
                else
                {
                    blockedSince = -1f;
                }
                // The caster stays put while channelling.
                if (Time.time >= nextHold)
                {
                    // A 0.6 second hold renewed every 0.4 seconds gives a 0.2 second overlap
                    // between renewals.
                    nextHold = Time.time + 0.4f;
                    GameParts.HoldInPlace(caster, 0.6f);
                }
                if (Time.time >= nextHit)
                {
                    // The interval is read from config again at each strike and clamped to 0.1
                    // through 5 seconds.
                    nextHit = Time.time + Mathf.Clamp(Cfg.NamelessCrucioInterval.Value, 0.1f, 5f);
                    Vector3 away = npc.CenterPosition - eye;
                    // The push is kept horizontal. When the monster is directly above or below,
                    // the flattened vector is near zero and Vector3.forward is used.
                    away.y = 0f;
                    NamelessShared.Hit(npc, Cfg.NamelessCrucioDamage.Value, away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.forward, 0.6f, caster.netIdentity);
                    hits++;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Crucio failed: " + e);
                // Any exception ends the hold rather than retrying every frame.
                End("error");
            }
        }

        public void End(string why)
        {
            // End can be reached from Update, the round events, a recast and OnDestroy; the ended
            // flag makes it run only once.
            if (ended)
            {
                return;
            }
            ended = true;
            try
            {
                if (spell != null && NetworkServer.active)
                {
                    // Exceptions here are swallowed so the log line and Destroy still run.
                    spell.SvEnd(castId);
                }
            }
            catch (Exception) { }
            Plugin.Log.LogInfo($"Crucio over ({why}), {hits} hit(s).");
            // Destroy leads to OnDestroy, which unsubscribes the round events and removes the
            // Active entry.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= OnRound;
            RoundEvents.Ended -= OnRound;
            // This covers a destruction that did not go through End, so the end RPC and the log
            // still happen.
            if (!ended)
            {
                End("cleanup");
            }
            if (caster != null && Active.TryGetValue(caster, out var r) && r == this)
            {
                Active.Remove(caster);
            }
        }

    }
}
