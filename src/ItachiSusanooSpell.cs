using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// SUSANOO - Itachi's divine armour: while it's up it takes the hits meant
    /// for you, you can't be killed, and a share of each blow goes back to whoever
    /// dealt it.
    /// </summary>
    public class ItachiSusanooSpell : Spell
    {
        /// <summary>
        /// Effect ids claimed by this spell's RpcPlayEffect override; they must stay distinct from
        /// the other spells'.
        /// </summary>
        private const int SusanooBeginEffect = Fx.ItachiSusanooCode;
        private const int SusanooEndEffect = Fx.ItachiSusanooEndCode;
        private const int SusanooBlockEffect = Fx.ItachiSusanooBlockCode;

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
                float duration = Mathf.Clamp(Cfg.ItachiSusanooDuration.Value, 1f, 600f);
                // Begin runs before the effect, so if it throws, no begin visuals are sent.
                ItachiSusanooRunner.Begin(this, casterPawn, duration);
                // the wind-up starts on every client through the normal effect rpc
                RpcPlayEffect((SpellEffectType)SusanooBeginEffect, casterPawn.transform.position,
                    new Quaternion(duration, Mathf.Clamp(Cfg.ItachiSusanooSize.Value, 0.3f, 3f), 0f, 0f));
                Plugin.Log.LogInfo($"Susanoo for {duration:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Susanoo failed: " + e); }
        }

        #region network plumbing
        public void SvEnd(Pawn pawn)
        {
            RpcPlayEffect((SpellEffectType)SusanooEndEffect, pawn.transform.position,
                new Quaternion(pawn.netId, 0f, 0f, 0f));
        }

        // a hit was stopped: everyone flashes
        public void SvBlocked(Pawn pawn, uint attackerId)
        {
            // The attacker id in y is 0 when nothing was sent back.
            RpcPlayEffect((SpellEffectType)SusanooBlockEffect, pawn.transform.position,
                new Quaternion(pawn.netId, attackerId, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int ty = (int)effectType;
            if (ty == SusanooBeginEffect)
            {
                Pawn p = ItachiHelpers.CasterPawn(this);
                // The custom and impact sounds come from spellData, which may be missing on a
                // client.
                if (p != null) Fx.ItachiSusanoo(p, rotation.x, rotation.y, spellData != null ? spellData.customEvent : default);
                return;
            }
            if (ty == SusanooEndEffect)
            {
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (p != null) Fx.ItachiSusanooEnd(p);
                return;
            }
            if (ty == SusanooBlockEffect)
            {
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                // Rounds y back to a uint; 0 means there was no strike-back target.
                if (p != null) Fx.ItachiSusanooBlock(p, (uint)Mathf.RoundToInt(rotation.y),
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
        #endregion
    }

    #region the watch
    /// <summary>
    /// One per guarded pawn: holds the can't-die lock only while the armour is up,
    /// flashes on hits and sends a share of each blow back.
    /// </summary>
    internal class ItachiSusanooRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, ItachiSusanooRunner> Active = new Dictionary<Pawn, ItachiSusanooRunner>();
        private static bool hooked;
        /// <summary>
        /// Logs only the first strike-back failure so every hit doesn't flood the log.
        /// </summary>
        private static bool warned;

        // the source the game's hitbox handler recorded for the current hit (the
        // backup attacker), and whether a strike-back of ours is under way
        internal static Transform PendingSource;
        /// <summary>
        /// True during our own HitNpc or HitPlayer call, so a reflected hit that reaches another
        /// guarded pawn isn't counted or reflected again.
        /// </summary>
        internal static bool Reflecting;

        private ItachiSusanooSpell spell;
        private Pawn pawn;
        private PawnHurtbox hurtbox;
        private float start;
        private float until;
        private bool locked;
        private bool ended;
        private float nextFlash;          // rpc spam guard: at most one flash per 0.12s
        private int blocked;
        private int sentBack;

        public static void Begin(ItachiSusanooSpell spell, Pawn pawn, float duration)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // one armour at a time per pawn: a second cast resets it
            ItachiSusanooRunner old;
            // A recast only extends the time; it doesn't add a second can't-die lock.
            if (Active.TryGetValue(pawn, out old) && old != null && !old.ended)
            {
                // The new end time is counted from now, not added to what is left.
                old.until = Time.time + duration;
                old.spell = spell;
                return;
            }
            ItachiSusanooRunner r = new GameObject("MOD_ItachiSusanoo").AddComponent<ItachiSusanooRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.hurtbox = pawn.Hurtbox;
            r.start = Time.time;
            r.until = Time.time + duration;
            Active[pawn] = r;

            // the can't-die lock
            try
            {
                // The lock is taken only below 250, and locked records whether it was ours to give
                // back; if not, Unlock does nothing.
                if (r.hurtbox != null && r.hurtbox.DeathInvulnerableLocks < 250)
                { r.hurtbox.DeathInvulnerableLocks++; r.locked = true; }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Susanoo: couldn't add the can't-die lock: " + e.Message); }
        }

        // is this pawn's armour up right now (hooks ask this on every hit)
        public static bool Guards(Pawn pawn)
        {
            ItachiSusanooRunner r;
            return pawn != null && Active.TryGetValue(pawn, out r) && r != null && !r.ended
                && Time.time < r.until;
        }

        // the armour stopped a hit: send a share back, flash everyone, count for the log
        public static void Blocked(Pawn pawn, int damage, uint ownerNetId)
        {
            ItachiSusanooRunner r;
            // With no runner, nothing is counted or sent back.
            if (!Active.TryGetValue(pawn, out r) || r == null) return;
            r.blocked += damage;

            // KICK-BACK: find the blow's doer from the forwarded ownerNetId, with the
            // hitbox source the game's handler recorded as the backup, and hand back
            // a share of what was dealt (monsters get Combat.HitNpc, people get
            // Combat.HitPlayer)
            NpcBehaviour npc = null;
            Pawn other = null;
            Mirror.NetworkIdentity doerId;
            // The forwarded net id takes precedence, and a monster is preferred over a pawn on the
            // same object.
            if (ownerNetId != 0 && NetworkServer.spawned.TryGetValue(ownerNetId, out doerId) && doerId != null)
            {
                npc = doerId.GetComponent<NpcBehaviour>();
                if (npc == null) other = doerId.GetComponent<Pawn>();
            }
            if (npc == null && other == null && PendingSource != null)
            {
                npc = PendingSource.GetComponentInParent<NpcBehaviour>();
                if (npc == null) other = PendingSource.GetComponentInParent<Pawn>();
            }
            // Never strikes back at the guarded pawn itself.
            if (other == pawn) other = null;
            // The reflect setting is a percentage of 0–1000, so with 40 damage at 150%, 60 goes
            // back; a result of 0 skips the strike-back.
            int back = Mathf.RoundToInt(damage * Mathf.Clamp(Cfg.ItachiSusanooReflect.Value, 0f, 1000f) / 100f);
            uint backId = 0;
            if (back > 0)
            {
                Reflecting = true;
                try
                {
                    if (npc != null && !npc.IsKilled && npc.netIdentity != null)
                    {
                        Vector3 dir = DomainHelpers.Flat(npc.CenterPosition
                            - (pawn.transform.position + Vector3.up * 1.2f * Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f)));
                        dir = dir.normalized + Vector3.up * 0.25f;  // thrown back, not flattened
                        Vector3 away = dir.normalized;
                        // Cleared so this frame's earlier collision doesn't swallow the hit.
                        npc.CollisionHitThisFrame = false;
                        Combat.HitNpc(npc, back, away, 6f, pawn.netIdentity);
                        r.sentBack += back;
                        backId = npc.netId;
                    }
                    else if (other != null && !other.IsDead && other.Hurtbox != null && Cfg.FriendlyFire.Value)
                    {
                        Vector3 dir = DomainHelpers.Flat(other.transform.position
                            - (pawn.transform.position + Vector3.up * 1.2f * Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f)));
                        dir = dir.normalized + Vector3.up * 0.25f;
                        Vector3 away = dir.normalized;
                        Combat.HitPlayer(other.Hurtbox, back, 4f, away, pawn.netIdentity, true);
                        r.sentBack += back;
                        backId = other.netId;
                    }
                }
                catch (System.Exception e)
                {
                    if (!warned) Plugin.Log.LogWarning("Susanoo: couldn't send a blow back: " + e.Message);
                    warned = true;
                }
                finally { Reflecting = false; }
            }

            // the flash throttle exists for rage-clicking attackers: only flashes are skipped
            if (Time.time < r.nextFlash && backId == 0) return;
            r.nextFlash = Time.time + 0.12f;
            try { if (r.spell != null) r.spell.SvBlocked(pawn, backId); } catch (System.Exception) { }
        }

        // round change: every armour ends
        private static void EndAll()
        {
            if (!NetworkServer.active) return;
            foreach (ItachiSusanooRunner r in new List<ItachiSusanooRunner>(Active.Values))
                if (r != null) r.Stop("round change", true);
        }

        private void Update()
        {
            if (ended) return;
            if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }
            if (pawn == null || pawn.IsDead) { Stop("you fell", true); return; }
            // A natural timeout sends no end effect to clients.
            if (Time.time >= until) Stop("time's up", false);     // natural: quiet
        }

        // idempotent; the lock must always be given back
        private void Stop(string why, bool tellEveryone)
        {
            if (ended) return;
            ended = true;
            // Unlock runs before the rpc, which can throw, so the lock is always given back.
            Unlock();
            try { if (tellEveryone && spell != null && pawn != null) spell.SvEnd(pawn); }
            catch (System.Exception) { }
            Plugin.Log.LogInfo($"Susanoo over ({why}) after {Time.time - start:0}s: blocked {blocked} damage, sent {sentBack} back.");
            Destroy(gameObject);
        }

        private void Unlock()
        {
            if (!locked) return;
            locked = false;
            // Never decrements below zero, even if something else cleared the locks.
            try { if (hurtbox != null && hurtbox.DeathInvulnerableLocks > 0) hurtbox.DeathInvulnerableLocks--; }
            catch (System.Exception) { }
        }

        private void OnDestroy()
        {
            // Unlocks even when destroyed without Stop; Unlock only runs once because locked is
            // cleared.
            ended = true;
            Unlock();
            ItachiSusanooRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
        }
    }
    #endregion

    #region the guards
    /// <summary>The game's hitbox handler records who hit us; Blocked uses it as the
    /// backup attacker.</summary>
    [HarmonyPatch(typeof(PawnHurtbox), "OnHitboxHit")]
    internal static class ItachiSusanooHitboxPatch
    {
        /// <summary>
        /// Prefix and Finalizer bracket the original, so PendingSource is cleared even if the
        /// handler throws.
        /// </summary>
        static void Prefix(HitboxBase.HitInfo hitInfo) { ItachiSusanooRunner.PendingSource = hitInfo.sourceTransform; }
        static Exception Finalizer(Exception __exception) { ItachiSusanooRunner.PendingSource = null; return __exception; }
    }

    /// <summary>The armour takes the hit: only the configured share of the damage
    /// lands - no force, no ragdoll, no status.</summary>
    [HarmonyPatch(typeof(PawnHurtbox), "OnHit")]
    internal static class ItachiSusanooHitPatch
    {
        private static bool warned;

        static void Prefix(PawnHurtbox __instance, ref int damage, ref float impactForce, ref StatusSO status, ref bool forceRagdoll, uint ownerNetId, bool __runOriginal)
        {
            try
            {
                // Skipped when another prefix has cancelled the original, off the server, or when
                // there is no damage.
                if (!__runOriginal || !NetworkServer.active || damage <= 0 || __instance == null) return;
                Pawn p = __instance.pawn;
                // When the pawn is already invulnerable, the hit goes through unchanged and isn't
                // counted.
                if (p == null || p.IsDead || __instance.IsInvulnerable || !ItachiSusanooRunner.Guards(p)) return;
                // a strike-back of ours doesn't count as a new block
                if (!ItachiSusanooRunner.Reflecting) ItachiSusanooRunner.Blocked(p, damage, ownerNetId);
                // The damage-taken setting is a percentage of 0–100, so with 40 damage at 25%, 10
                // lands.
                damage = Mathf.Max(0, Mathf.RoundToInt(damage * Mathf.Clamp(Cfg.ItachiSusanooDamageTaken.Value, 0f, 100f) / 100f));
                impactForce = 0f;
                status = null;
                forceRagdoll = false;
            }
            catch (System.Exception e)
            {
                if (!warned) Plugin.Log.LogWarning("Susanoo: couldn't block a hit: " + e.Message);
                warned = true;
            }
        }
    }

    /// <summary>While the armour is up a kill is refused, unless everyone is being
    /// killed.</summary>
    [HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
    internal static class ItachiSusanooKillPatch
    {
        /// <summary>
        /// Runs early so other prefixes see the kill already refused.
        /// </summary>
        [HarmonyPriority(Priority.VeryHigh)]
        static bool Prefix(PawnHurtbox __instance)
        {
            try
            {
                // A kill-everyone pass always goes through, even through armour.
                if (PlayerShieldKillPatch.KillingEveryone) return true;
                if (!NetworkServer.active || __instance == null) return true;
                // Any exception allows the kill.
                return !ItachiSusanooRunner.Guards(__instance.pawn);
            }
            catch (Exception) { return true; }
        }
    }
    #endregion
}
