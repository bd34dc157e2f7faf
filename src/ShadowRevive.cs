/*
 * Revives a fallen player after a delay. On the server, OnSpellActivate picks a target with
 * FindFallen and refunds the charge when there is none. Otherwise it starts a ReviveRunner timer
 * and broadcasts the ritual effect. ReviveRunner lives on its own GameObject and waits out the
 * ritual seconds. It then revives the target if still dead, applies the configured health and
 * calls SvRevived so clients play the revived effect. The RPC override unpacks netIds and
 * durations from the quaternion.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Aimed at a fallen player, after a short ritual they're standing again. No fallen
    // player in reach: the charge comes back.
    public class ShadowReviveSpell : Spell
    {
        private const SpellEffectType RitualEffect = (SpellEffectType)8303;
        private const SpellEffectType RevivedEffect = (SpellEffectType)8304;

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
                Pawn target = FindFallen();
                if (target == null)
                {
                    // Refund gives back at least one charge, never above MaxCharges.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Revive: no fallen player under the crosshair or nearby, charge returned.");
                    return;
                }

                // Clamped to 0..10 seconds; 0 makes the runner revive on its first Update.
                float ritual = Mathf.Clamp(Cfg.ReviveRitualSeconds.Value, 0f, 10f);
                // The runner and the ritual effect receive the same clamped duration, so the
                // visual and the actual revive line up.
                ReviveRunner.Begin(this, target, ritual);

                RpcPlayEffect(RitualEffect, ShadowHelpers.BodyOf(target),
                    new UnityEngine.Quaternion(target.netId, ritual, 0, 0));
                Plugin.Log.LogInfo("Revive: bringing " + target.PlayerName + " back.");
            }
            catch (Exception e) { Plugin.Log.LogError("Revive failed: " + e); }
        }

        // The crosshair first, then the nearest fallen player near the caster.
        private Pawn FindFallen()
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            // The reach is the larger of the game's revive reach and the configured range.
            float longest = Mathf.Max(GameParts.ReviveReach, Cfg.ReviveRange.Value);
            // The returned free distance bounds the sphere cast below, with the caster's transform
            // passed in.
            float dist = Combat.FreeDistance(origin, dir, longest, 0.05f, casterPawn.transform);
            Pawn best = null;
            float bestD = float.MaxValue;
            // Trigger colliders are included, and the sphere radius is at least 0.5 m; among the
            // dead pawns hit, other than the caster and followers, the one closest along the cast
            // wins.
            foreach (RaycastHit hit in Physics.SphereCastAll(origin, Mathf.Max(0.5f, GameParts.ReviveAssist),
                dir, dist, GameParts.ReviveLayers, QueryTriggerInteraction.Collide))
            {
                Pawn p = hit.collider != null ? hit.collider.GetComponentInParent<Pawn>() : null;
                if (p == null || !p.IsDead || p == casterPawn) continue;
                if (p.GetComponent<PawnAIFollower>() != null) continue; // minions don't revive
                if (hit.distance < bestD) { bestD = hit.distance; best = p; }
            }
            if (best != null) return best;

            // Fallback when the cast finds nothing: the nearest dead player by squared distance to
            // the caster. bestD starts at the squared radius, so with radius 4 only players closer
            // than 4 m (16) qualify.
            float rad = Mathf.Max(1f, Cfg.ReviveNearbyRadius.Value);
            bestD = rad * rad;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!p.IsDead || p == casterPawn) continue;
                float d = (ShadowHelpers.BodyOf(p) - casterPawn.transform.position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }

        public void SvRevived(Pawn target)
        {
            RpcPlayEffect(RevivedEffect, target.transform.position,
                new UnityEngine.Quaternion(target.netId, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, UnityEngine.Quaternion rotation)
        {
            if (effectType == RitualEffect)
            {
                Fx.ReviveRitual((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                return;
            }
            if (effectType == RevivedEffect)
            {
                Fx.Revived((uint)Mathf.RoundToInt(rotation.x), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The ritual ran down: revive the target if still fallen, and say so.
    internal class ReviveRunner : MonoBehaviour
    {
        /// <summary>
        /// Set once by Begin; the runner keeps no other state.
        /// </summary>
        private ShadowReviveSpell spell;
        private Pawn target;
        /// <summary>
        /// Absolute Time.time at which the revive fires.
        /// </summary>
        private float at;

        public static void Begin(ShadowReviveSpell spell, Pawn target, float ritual)
        {
            GameObject go = new GameObject("MOD_ReviveRunner");
            ReviveRunner r = go.AddComponent<ReviveRunner>();
            r.spell = spell;
            r.target = target;
            r.at = Time.time + ritual;
        }

        private void Update()
        {
            // Leaving the server or losing the target ends the runner without a revive.
            if (!NetworkServer.active || target == null) { Destroy(gameObject); return; }
            if (Time.time < at) return;

            try
            {
                // They might have been revived some other way in the meantime.
                if (target.IsDead && target.Hurtbox != null)
                {
                    target.Hurtbox.SvDoRevive();
                    // ReviveHealth; 0 keeps the game's own revive health.
                    int revived = Cfg.ReviveHealth.Value;
                    // Health is only lowered below max: with MaxHealth 100 a setting of 40 sets
                    // 40, while 150 is ignored.
                    if (revived > 0 && revived < target.Hurtbox.MaxHealth) target.Hurtbox.SvSetHealth(revived);
                    if (spell != null) spell.SvRevived(target);
                    Plugin.Log.LogInfo("Revive: " + target.PlayerName + " is back with " + target.Hurtbox.Health + " health.");
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Revive failed: " + e); }
            // Destroyed after a single attempt, whether it revived, found the target already
            // standing, or threw.
            Destroy(gameObject);
        }
    }
}
