using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// CROW CLONE - Itachi's transformation: the player is hidden and becomes a
    /// crow until they say the spell again, die, time runs out or the round ends.
    /// Everything that ends it shows the player again.
    /// </summary>
    public class ItachiCrowSpell : Spell
    {
        /// <summary>
        /// Both the re-press that turns back and a new cast right after turning back must wait this
        /// many seconds, so a double press can't end a fresh crow or start a new one at once.
        /// </summary>
        private const float MinCrowSeconds = 1.5f;

        /// <summary>
        /// Effect ids sent through RpcPlayEffect as a SpellEffectType; they must not clash with
        /// other spells' ids, since the override below claims them by value.
        /// </summary>
        private const int CrowBeginEffect = Fx.ItachiCrowCode;
        private const int CrowEndEffect = Fx.ItachiCrowEndCode;

        // instant cast: one press transforms you
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Spell data has to be set before base.Awake runs, which reads it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// Falls back to the helper lookup when casterPawn has not been set yet on this instance.
        /// </summary>
        private Pawn Caster => casterPawn != null ? casterPawn : ItachiHelpers.CasterPawn(this);

        // no new crow while one's going (or too soon after turning back)
        public override bool CanCast()
        {
            try
            {
                Pawn caster = Caster;
                // While a crow is up, casting is allowed without the base checks once the crow is
                // old enough, so the re-press can reach OnSpellActivate and turn back.
                if (NetworkServer.active && caster != null && ItachiCrowRunner.IsCrow(caster))
                    return !isCasting && isInitialized && NetworkcasterIdentity != null
                        && ItachiCrowRunner.Age(caster) >= MinCrowSeconds;
                if (NetworkServer.active && Time.time - turnedBackAt < MinCrowSeconds)
                    return false;
            }
            catch (Exception) { }
            // Any exception in the checks above falls through to the base rules.
            return base.CanCast();
        }

        // while turning back we present as already casting
        public override void SetCastData()
        {
            // Marks the spell as casting without running the base cast data, so a turn-back isn't
            // set up as a normal cast.
            if (cancelling) { NetworkisCasting = true; return; }
            base.SetCastData();
        }

        // turning back isn't using the wand: the regeneration state saved at the
        // re-press is put back once the engine's deactivate has run
        private bool cancelling;
        /// <summary>
        /// Set only on a re-press and cleared in OnSpellDeactivate, so only a turn-back ever
        /// restores the saved charges.
        /// </summary>
        private bool restoreRegen;
        private double savedRegenStart;
        private int savedRegenCharges;

        public override void OnSpellActivate()
        {
            Pawn caster = Caster;
            bool again = NetworkServer.active && caster != null && ItachiCrowRunner.IsCrow(caster);
            restoreRegen = false;
            if (again)
            {
                // Saved before base.OnSpellActivate so the turn-back doesn't spend a charge once
                // the deactivate path restores these.
                savedRegenStart = regenerationStartTime;
                savedRegenCharges = chargesAtRegenStart;
                restoreRegen = true;
            }
            cancelling = again;
            // The finally clears cancelling even if the base throws, or SetCastData would keep
            // taking the early return.
            try { base.OnSpellActivate(); }
            finally { cancelling = false; }
            // Clients stop here; only the server runs the crow.
            if (!NetworkServer.active) return;

            if (again)
            {
                // before MinCrowSeconds this is a stray press: ignore it
                if (ItachiCrowRunner.Age(caster) >= MinCrowSeconds)
                {
                    // saying it again cancels, for free
                    ItachiCrowRunner.End(caster, "said again");
                    // Starts the post-turn-back wait checked in CanCast.
                    turnedBackAt = Time.time;
                }
                return;
            }
            // Unlike the turn-back path, a new crow needs casterPawn itself, not the helper
            // fallback.
            if (casterPawn == null) return;

            try
            {
                // Config values are clamped so a bad setting can't give a zero-length or runaway
                // crow, e.g. a duration of 2 becomes 5 seconds.
                float duration = Mathf.Clamp(Cfg.ItachiCrowDuration.Value, 5f, 1800f);
                float speed = Mathf.Clamp(Cfg.ItachiCrowSpeed.Value, 1f, 40f);
                float climb = Mathf.Clamp(Cfg.ItachiCrowClimb.Value, 1f, 30f);
                float size = Mathf.Clamp(Cfg.ItachiCrowSize.Value, 0.15f, 1f);
                ItachiCrowRunner.Begin(this, casterPawn, duration, speed, climb, size);
                Plugin.Log.LogInfo($"Crow Clone for up to {duration:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Crow Clone failed: " + e); }
        }

        // after the engine's deactivate, put the saved regeneration state back
        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            if (!restoreRegen) return;
            restoreRegen = false;
            if (!NetworkServer.active) return;
            try
            {
                // Written through the Network properties so the restored values reach clients.
                NetworkregenerationStartTime = savedRegenStart;
                NetworkchargesAtRegenStart = savedRegenCharges;
            }
            catch (Exception) { }
        }

        // when YOU turned back (the re-press path)
        private float turnedBackAt = -10f;

        #region network plumbing
        // duration, speed, climb and size ride in the rotation payload
        public void SvCrow(Pawn pawn, float duration, float speed, float climb, float size)
        {
            // All four tuning values are packed into the quaternion's x, y, z and w and read back
            // in the same order on each client.
            RpcPlayEffect((SpellEffectType)CrowBeginEffect, pawn.transform.position,
                new Quaternion(duration, speed, climb, size));
        }

        public void SvCrowEnd(Pawn pawn)
        {
            // The pawn netId goes in x as a float, so clients round it back to a uint.
            RpcPlayEffect((SpellEffectType)CrowEndEffect, pawn.transform.position,
                new Quaternion(pawn.netId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int ty = (int)effectType;
            if (ty == CrowBeginEffect)
            {
                Pawn p = ItachiHelpers.CasterPawn(this);
                if (p != null) Fx.ItachiCrowBegin(p, rotation.x, rotation.y, rotation.z, rotation.w);
                return;
            }
            if (ty == CrowEndEffect)
            {
                // Falls back to the caster when the id doesn't resolve on this client.
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (p == null) p = ItachiHelpers.CasterPawn(this);
                if (p != null) Fx.ItachiCrowEnd(p);
                return;
            }
            // Any other effect id goes to the normal spell effects.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
        #endregion
    }
}
