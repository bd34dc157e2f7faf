/*
 * Server-side dig that hides and shields the caster through one GarchompDigRunner per pawn; a
 * second cast while that runner exists pops it instead of starting a new dig. The spell records
 * its FreeRecast state before every activation, marks it to keep on the pop path, and restores it
 * on deactivation. The runner ends on its timer or on the pawn's death, and on destruction undoes
 * the hide and shield and sends a pop effect. Clients get both effects through the shared RPC: the
 * dig effect hides and speeds up the local player, and the pop effect undoes that.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // Garchomp's Dig: the caster goes underground, hidden and shielded from hits, and moves
    // faster for the duration. Casting again ends it early at no cost; ending it, early or on
    // its own, pops him up with a blast that strikes everything nearby.
    public class GarchompDigSpell : Spell
    {
        /// <summary>
        /// Both codes are cast to SpellEffectType so they travel through the base RpcPlayEffect and
        /// are told apart in the override below.
        /// </summary>
        const SpellEffectType DigEffect = (SpellEffectType)Fx.GarchompDigCode;
        const SpellEffectType PopEffect = (SpellEffectType)Fx.GarchompDigPopCode;

        public override bool IsInstantCast => true;
        /// <summary>
        /// Holds this spell's saved recast state between Save, Keep and Restore.
        /// </summary>
        readonly FreeRecast free = new FreeRecast();

        protected override void Awake()
        {
            // Filled from SpellDataStore only when unset, and before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override bool CanCast()
        {
            // On the server, when the caster already has a live runner, only the casting, cooldown
            // and initialized checks apply, so the ending recast skips whatever else base.CanCast
            // checks.
            if (NetworkServer.active && NetworkcasterIdentity != null)
            {
                Pawn fast = NetworkcasterIdentity.GetComponent<Pawn>();
                if (fast != null && GarchompDigRunner.For(fast) != null)
                    return !isCasting && !IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // Captured before base activation runs, so the state can later be kept or restored.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                GarchompDigRunner existing = GarchompDigRunner.For(casterPawn);
                // A live runner means this cast ends the dig rather than starting another.
                if (existing != null)
                {
                    existing.Pop(); // the move itself
                    free.Keep(this);
                    return;
                }
                // For example, a configured 90 becomes 60 and 0.2 becomes 0.5.
                float seconds = Mathf.Clamp(Cfg.GarchompDigSeconds.Value, 0.5f, 60f);
                GarchompDigRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
                // The quaternion only carries numbers: x is the caster's netId as a float, y the
                // seconds and z the speed factor clamped to 1–3.
                RpcPlayEffect(DigEffect,
                    casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.GarchompDigSpeed.Value, 1f, 3f), 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Dig failed: " + e); }
        }

        /// <summary>
        /// Called by the runner; x carries the netId (0 when the pawn is gone) and y the blast
        /// radius for the visual.
        /// </summary>
        internal void SvPop(Pawn pawn, Vector3 at, float radius)
        {
            RpcPlayEffect(PopEffect, at,
                new Quaternion(pawn != null ? pawn.netId : 0, radius, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == (int)DigEffect)
            {
                // x = netId, y = seconds the hole lasts, z = speed boost multiplier.
                Pawn digger = VenusaurKit.CasterOf(this, rotation.x);
                // If this client cannot resolve the caster, no effect is played at all.
                if (digger == null) return;
                if (digger.isLocalPlayer)
                {
                    // The local hide outlasts the dig by one second (5 s dig, 6 s hide); the pop
                    // effect removes it earlier.
                    LocalHide.Add(digger, GarchompDigRunner.Key, rotation.y + 1f);
                    SpeedBoost.Apply(digger, GarchompDigRunner.Key, rotation.z, rotation.y);
                }
                Fx.GarchompDig(digger, rotation.y);
                // When GamePoof reports false, a small pop of radius 1 is played at the caster
                // instead.
                if (!Fx.GamePoof(digger.transform.position + Vector3.up * 0.3f, 0.6f))
                    Fx.GarchompDigPop(null, digger.transform.position, 1f);
            }
            else if (t == (int)PopEffect)
            {
                // The netId is recovered by rounding the float sent in x.
                Pawn popper = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (popper != null && popper.isLocalPlayer)
                {
                    LocalHide.Remove(popper, GarchompDigRunner.Key);
                    SpeedBoost.Remove(popper, GarchompDigRunner.Key);
                }
                Fx.GarchompDigPop(popper, position, rotation.y);
                // Falls back to a default EventReference when spellData is missing.
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // One dig per caster, runs on the server only.
    internal class GarchompDigRunner : MonoBehaviour
    {
        /// <summary>
        /// Server-side map from pawn to its live runner; Begin overwrites any earlier entry for the
        /// same pawn.
        /// </summary>
        static readonly Dictionary<Pawn, GarchompDigRunner> Active = new Dictionary<Pawn, GarchompDigRunner>();
        public const string Key = "GarchompDig";

        GarchompDigSpell spell;
        Pawn pawn;
        NetworkIdentity casterId;
        float until;
        bool popped;

        public static GarchompDigRunner For(Pawn pawn)
        {
            // The r != null test uses Unity's check, so a destroyed runner still in the map counts
            // as none.
            return pawn != null && Active.TryGetValue(pawn, out GarchompDigRunner r) && r != null ? r : null;
        }

        public static void Begin(GarchompDigSpell spell, Pawn pawn, NetworkIdentity casterId, float seconds)
        {
            GarchompDigRunner r = new GameObject("MOD_GarchompDig").AddComponent<GarchompDigRunner>();
            r.spell = spell; r.pawn = pawn; r.casterId = casterId;
            r.until = Time.time + seconds;
            Active[pawn] = r;
            PlayerHide.Hide(pawn, Key);
            // Shield key matches the hide key, so OnDestroy can remove both with Key.
            PlayerShield.Add(pawn, Key, 0f); // what's underground can't be hit
            RoundEvents.Started += r.Quiet;
            RoundEvents.Ended += r.Quiet;
        }

        /// <summary>
        /// Sets popped, so OnDestroy sends the fallback pop only if the pawn is dead; the this !=
        /// null test covers an event arriving after destruction.
        /// </summary>
        void Quiet()
        {
            popped = true;
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        public void Pop()
        {
            // Guarded by popped, so the blast runs at most once per runner.
            if (popped) return;
            popped = true;
            try
            {
                // A dead pawn gets no blast, but the runner is still destroyed below.
                if (pawn != null && !pawn.IsDead)
                {
                    Vector3 c = pawn.transform.position;
                    float radius = Mathf.Clamp(Cfg.GarchompDigPopRadius.Value, 0.5f, 12f);
                    Vector3 origin = c + Vector3.up * 0.6f;
                    int hits = 0;
                    foreach (Combat.Victim v in Combat.GatherSphere(casterId, origin, radius, Combat.BreakValuables))
                    {
                        if (Combat.BlockedByWall(origin, v.Point, pawn.transform, v.Root)) continue;
                        Vector3 flat = DomainHelpers.Flat(v.Point - c);
                        // Half of the horizontal direction plus straight up, normalized: flat
                        // (1,0,0) gives (0.5,1,0), about (0.45,0.89,0); with no horizontal offset,
                        // forward is used.
                        Vector3 push = ((flat.sqrMagnitude > 0.01f ? flat.normalized : Vector3.forward) * 0.5f
                                        + Vector3.up).normalized;
                        if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        if (Combat.Strike(v, casterId, push, Mathf.Max(0, Cfg.GarchompDigEnemyDamage.Value),
                                Mathf.Max(0, Cfg.GarchompDigPlayerDamage.Value),
                                Mathf.Max(0, Cfg.GarchompDigPropDamage.Value), 14f))
                            hits++;
                    }
                    // Sent with the ground point c, not the raised origin.
                    if (spell != null) spell.SvPop(pawn, c, radius);
                    Plugin.Log.LogInfo(string.Format("Dig: popped up, {0} hit(s).", hits));
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Dig pop failed: " + e); }
            // Runs even when the blast threw, so the runner never lingers.
            UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Death ends the dig through Quiet rather than Pop, so there is no blast.
            if (pawn.IsDead) { Quiet(); return; }
            if (Time.time >= until) Pop();
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Quiet;
            RoundEvents.Ended -= Quiet;
            // Removes the entry only if it still points at this runner, so a newer runner for the
            // same pawn stays registered.
            if (pawn != null && Active.TryGetValue(pawn, out GarchompDigRunner cur) && cur == this)
                Active.Remove(pawn);
            if (pawn != null)
            {
                PlayerHide.Show(pawn, Key);
                PlayerShield.Remove(pawn, Key);
                // Sends a 0.5-radius pop when the runner is destroyed without popped set, or when
                // the pawn is dead.
                if (!popped || pawn.IsDead)
                {
                    // round ended / killed while underground: still come back up so nobody is left
                    // permanently invisible
                    try { if (spell != null && NetworkServer.active) spell.SvPop(pawn, pawn.transform.position, 0.5f); }
                    catch (Exception) { }
                }
            }
        }
    }
}
