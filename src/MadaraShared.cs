/*
 * Runs Perfect Susanoo: MadaraSusanooSpell starts one MadaraSusanooRunner per pawn on the server,
 * and casting again while one is active stops it instead. The runner registers a PlayerHits filter
 * that scales down every hit on its pawn and strikes part of the original damage back at the NPC
 * that sent it, or at the player when friendly fire is on. It also adds one death-invulnerability
 * lock to the hurtbox. Two Harmony prefixes call Guards to strip knockback, status and ragdoll
 * from guarded hits and to skip SvDoKill. The runner ends on timeout, death, round change or
 * dismissal, and reports start, blocks and end to clients through RPC codes the spell handles.
 */
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class MadaraHelpers
    {
        public static void Refund(Spell spell, string what, string why)
        {
            // Adds back chargePerCast, at least 1 and 1 when spellData is missing, capped at
            // MaxCharges; at 2 of 3 charges with chargePerCast 2 the result is 3.
            try { spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.currentCharges + Mathf.Max(1, spell.spellData != null ? spell.spellData.chargePerCast : 1))); }
            catch (Exception) { }
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }
    }

    public class MadaraSusanooSpell : Spell
    {
        /// <summary>
        /// Save is called before base.OnSpellActivate, Keep only when the cast was a dismiss, and
        /// Restore on deactivation; that order is what lets a dismiss be handled differently from a
        /// real cast.
        /// </summary>
        readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        // While Susanoo is out this is a dismiss instead of a cast.
        public override bool CanCast()
        {
            // While a runner exists for the caster, base.CanCast is bypassed, and only casting
            // state, cooldown and initialization gate the dismiss.
            if (NetworkServer.active && NetworkcasterIdentity != null)
            {
                Pawn p = NetworkcasterIdentity.GetComponent<Pawn>();
                if (MadaraSusanooRunner.For(p) != null)
                    return !isCasting && !base.IsOnCooldown && base.isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                MadaraSusanooRunner already = MadaraSusanooRunner.For(casterPawn);
                if (already != null)
                {
                    already.Stop("dismissed", true);
                    free.Keep(this);
                    return;
                }
                float t = Mathf.Clamp(Cfg.MadaraSusanooDuration.Value, 2f, 600f);
                casterPawn.NotifyTeleported();
                MadaraSusanooRunner.Begin(this, casterPawn, t);
                // Slots are x caster netId, y duration, z fly speed and w climb, all clamped here
                // so clients use the server's values.
                RpcPlayEffect((SpellEffectType)Fx.MadaraSusanooCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, t,
                        Mathf.Clamp(Cfg.MadaraSusanooFlySpeed.Value, 1f, 40f),
                        Mathf.Clamp(Cfg.MadaraSusanooClimb.Value, 0.5f, 30f)));
                Plugin.Log.LogInfo($"Perfect Susanoo for {t:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Perfect Susanoo failed: " + e); }
        }

        // Called by the runner when Susanoo ends.
        public void SvEnd(uint pawnId, Vector3 at) =>
            RpcPlayEffect((SpellEffectType)Fx.MadaraSusanooEndCode, at, new Quaternion(pawnId, 0f, 0f, 0f));

        public void SvBlocked(Pawn pawn, uint attackerId) =>
            RpcPlayEffect((SpellEffectType)Fx.MadaraSusanooBlockCode, pawn.transform.position,
                new Quaternion(pawn.netId, attackerId, 0f, 0f));

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.MadaraSusanooCode)
            {
                // The caster identity's pawn is handed to Who.Named as the second argument, and
                // nothing plays if the result is null.
                Pawn pawn = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (pawn == null) return;
                Fx.MadaraSusanoo(pawn, rotation.y, rotation.z, rotation.w,
                    spellData == null ? default : spellData.customEvent);
                return;
            }
            if (t == Fx.MadaraSusanooEndCode)
            {
                Fx.MadaraSusanooEnd(Who.Named(rotation.x, null));
                return;
            }
            if (t == Fx.MadaraSusanooBlockCode)
            {
                Pawn pawn = Who.Named(rotation.x, null);
                // The attacker netId is rounded back from the float; it is 0 when nothing was
                // struck back.
                uint attacker = (uint)Mathf.RoundToInt(rotation.y);
                Fx.MadaraSusanooBlock(pawn, attacker, spellData == null ? default : spellData.impactEvent);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// The effect of Perfect Susanoo, living on the server. It catches every hit aimed at its
    /// caster while it is out, throws part of it back at whatever sent it, and can be put
    /// away with the button again.
    /// </summary>
    class MadaraSusanooRunner : MonoBehaviour
    {
        /// <summary>
        /// Holds one entry per pawn. OnDestroy removes an entry only if it still points at that
        /// runner, so a newer runner for the same pawn keeps its entry.
        /// </summary>
        static readonly Dictionary<Pawn, MadaraSusanooRunner> Active = new Dictionary<Pawn, MadaraSusanooRunner>();
        static bool hooked;
        // Set while our own blow goes out, so it is not caught and sent back again.
        static bool reflecting;
        /// <summary>
        /// Only ever increases, so every filter key is distinct; the third Susanoo started overall,
        /// on pawn 7, gets MadaraSusanoo#7#3.
        /// </summary>
        static int serial;

        MadaraSusanooSpell spell;
        Pawn pawn;
        uint pawnId;
        PawnHurtbox hurtbox;
        string key;
        float start;
        float until;
        bool locked;
        bool ended;
        float nextFlash;
        int blocked;
        int sentBack;

        public static MadaraSusanooRunner For(Pawn pawn)
        {
            if (pawn == null) return null;
            MadaraSusanooRunner r;
            if (!Active.TryGetValue(pawn, out r) || r == null || r.ended) return null;
            return r;
        }

        /// <summary>
        /// True only while a runner that has not ended exists and its time has not run out, so a
        /// runner past until that Update has not yet stopped no longer guards.
        /// </summary>
        public static bool Guards(Pawn pawn)
        {
            MadaraSusanooRunner r = For(pawn);
            return r != null && Time.time < r.until;
        }

        public static void Begin(MadaraSusanooSpell spell, Pawn pawn, float duration)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            MadaraSusanooRunner r = new GameObject("MOD_MadaraSusanoo").AddComponent<MadaraSusanooRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.hurtbox = pawn.Hurtbox;
            r.start = Time.time;
            // Adds one second past the configured duration, so 10 configured seconds guard until
            // start + 11.
            r.until = Time.time + 1f + duration;
            r.key = "MadaraSusanoo#" + pawn.netId + "#" + (++serial);
            Active[pawn] = r;
            try
            {
                // The 250 cap and the locked flag mean Cleanup removes exactly the one lock this
                // runner added, or none if it added none.
                if (r.hurtbox != null && r.hurtbox.DeathInvulnerableLocks < 250)
                {
                    r.hurtbox.DeathInvulnerableLocks++;
                    r.locked = true;
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Perfect Susanoo: couldn't add the can't-die lock: " + e.Message); }
            MadaraSusanooRunner me = r;
            PlayerHits.AddFilter(r.key, 100, h => me.Filter(h));
        }

        void Filter(PlayerHits.Hit h)
        {
            if (ended || h == null || h.Pawn != pawn || h.Damage <= 0) return;
            int taken = h.Damage;
            // DamageTaken is a percentage from 0 to 100. At 25, a 40-damage hit becomes 10; at 0,
            // every hit drops to 0 and is marked blocked. blocked sums the damage before
            // reduction.
            h.Damage = Mathf.Max(0, Mathf.RoundToInt(taken * Mathf.Clamp(Cfg.MadaraSusanooDamageTaken.Value, 0f, 100f) / 100f));
            h.ImpactForce = 0f;
            // A hit with nothing left to deal counts as blocked.
            if (h.Damage <= 0) h.Blocked = true;
            blocked += taken;

            if (reflecting) return;
            uint attacker = 0u;
            // Reflect is also a percentage, up to 1000, taken from the damage before reduction; at
            // 150, a 40-damage hit sends 60 back.
            int back = Mathf.RoundToInt(taken * Mathf.Clamp(Cfg.MadaraSusanooReflect.Value, 0f, 1000f) / 100f);
            if (back > 0)
            {
                reflecting = true;
                // Passive is raised while the blow is out and lowered in finally, like reflecting,
                // so an exception cannot leave either one raised.
                ZetsuMimicryRunner.Passive++;
                try
                {
                    Vector3 centre = pawn.transform.position + Vector3.up * 1.5f;
                    NpcBehaviour npc = h.AttackerNpc;
                    Pawn thrower = h.AttackerPawn;
                    // NPC attackers come first. A living player attacker is struck only when
                    // friendly fire is on and it is not the guarded pawn itself.
                    if (npc != null && !npc.IsKilled && npc.netIdentity != null)
                    {
                        Vector3 away = DomainHelpers.Flat(npc.CenterPosition - centre);
                        // The direction is flattened, normalized, given a quarter-unit lift and
                        // normalized again, so the blow pushes outward and slightly upward.
                        away = away.normalized + Vector3.up * 0.25f;
                        Vector3 normal = away.normalized;
                        npc.CollisionHitThisFrame = false;
                        Combat.HitNpc(npc, back, normal, 6f, pawn.netIdentity);
                        sentBack += back;
                        attacker = npc.netId;
                    }
                    else if (thrower != null && thrower != pawn && !thrower.IsDead && thrower.Hurtbox != null && Cfg.FriendlyFire.Value)
                    {
                        Vector3 away = DomainHelpers.Flat(thrower.transform.position - centre);
                        away = away.normalized + Vector3.up * 0.25f;
                        Vector3 normal = away.normalized;
                        Combat.HitPlayer(thrower.Hurtbox, back, 4f, normal, pawn.netIdentity, true);
                        sentBack += back;
                        attacker = thrower.netId;
                    }
                }
                catch (Exception e) { Plugin.Log.LogWarning("Perfect Susanoo: couldn't send a blow back: " + e.Message); }
                finally
                {
                    reflecting = false;
                    ZetsuMimicryRunner.Passive--;
                }
            }

            // Block flashes are throttled to one per 0.12 s, but a hit that was struck back always
            // sends its RPC.
            if (Time.time < nextFlash && attacker == 0u) return;
            nextFlash = Time.time + 0.12f;
            try { if (spell != null) spell.SvBlocked(pawn, attacker); } catch (Exception) { }
        }

        static void EndAll()
        {
            if (!NetworkServer.active) return;
            // Iterates over a copy because runners leave Active from OnDestroy.
            foreach (MadaraSusanooRunner r in new List<MadaraSusanooRunner>(Active.Values))
                if (r != null) r.Stop("round change", true);
        }

        void Update()
        {
            if (ended) return;
            // A runner that finds itself without an active server is destroyed without Stop, so no
            // end RPC or log line goes out; OnDestroy still releases the filter and the lock.
            if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }
            if (pawn == null || pawn.IsDead) { Stop("you fell", true); return; }
            // A natural timeout sends no end RPC, unlike death, dismissal and round change.
            if (Time.time >= until) Stop("time's up", false);
        }

        public void Stop(string why, bool tellEveryone)
        {
            if (ended) return;
            // Setting ended first makes any later Filter or Stop call a no-op. Cleanup runs again
            // from OnDestroy, and the locked flag keeps the lock from being removed twice.
            ended = true;
            Cleanup();
            try
            {
                if (tellEveryone && spell != null)
                    spell.SvEnd(pawnId, pawn != null ? pawn.transform.position : Vector3.zero);
            }
            catch (Exception) { }
            Plugin.Log.LogInfo($"Perfect Susanoo over ({why}) after {Time.time - start:0}s: blocked {blocked} damage, sent {sentBack} back.");
            Destroy(gameObject);
        }

        void Cleanup()
        {
            PlayerHits.RemoveFilter(key);
            if (!locked) return;
            locked = false;
            try
            {
                if (hurtbox != null && hurtbox.DeathInvulnerableLocks > 0) hurtbox.DeathInvulnerableLocks--;
            }
            catch (Exception) { }
        }

        void OnDestroy()
        {
            ended = true;
            Cleanup();
            MadaraSusanooRunner cur;
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
        }
    }

    /// <summary>
    /// A hit on a player Susanoo guards loses its knockback, its status and its ragdoll.
    /// </summary>
    [HarmonyPatch(typeof(PawnHurtbox), "OnHit")]
    static class MadaraSusanooHitPatch
    {
        static void Prefix(PawnHurtbox __instance, int damage, ref float impactForce, ref StatusSO status,
            ref bool forceRagdoll, bool __runOriginal)
        {
            try
            {
                // Returns early when another prefix has cancelled the original, on clients, and
                // for negative damage; hits of zero damage are still stripped.
                if (!__runOriginal || !NetworkServer.active || damage < 0 || __instance == null) return;
                if (!MadaraSusanooRunner.Guards(__instance.pawn)) return;
                impactForce = 0f;
                status = null;
                forceRagdoll = false;
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// While Susanoo guards a player, nothing kills them.
    /// </summary>
    [HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
    static class MadaraSusanooKillPatch
    {
        [HarmonyPriority(Priority.VeryHigh)]
        static bool Prefix(PawnHurtbox __instance)
        {
            try
            {
                // KillingEveryone takes precedence and lets the kill through even for a guarded
                // pawn. Returning false skips SvDoKill.
                if (PlayerShieldKillPatch.KillingEveryone) return true;
                if (!NetworkServer.active || __instance == null) return true;
                return !MadaraSusanooRunner.Guards(__instance.pawn);
            }
            catch (Exception) { return true; }
        }
    }
}
