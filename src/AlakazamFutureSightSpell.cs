/*
 * Picks a spot and schedules a delayed blast there on the server, then tells clients where it will
 * land. The spot is the enemy under the crosshair if there is one; otherwise it is the floor found
 * below the point the aim ray reached. A DelayedBlast object holds the damage settings and fires
 * after the delay. The effect call carries the delay and radius so the client marker can match
 * them.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// FUTURE SIGHT — marks the enemy under the crosshair, or the floor
    /// below the aimed point, and after a delay a blast there strikes
    /// enemies, players and props within the radius.
    /// </summary>
    public class AlakazamFutureSightSpell : Spell
    {
        private const SpellEffectType AlakazamFutureChannel = (SpellEffectType)Fx.AlakazamFutureCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Loads spell data from SpellDataStore when none is assigned, before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // All gameplay runs only on the server with a caster present; clients only get the
            // effect call.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye; Vector3 aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                float aimRange = Mathf.Clamp(Cfg.AlakazamFutureRange.Value, 3f, 80f);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                    eye, aim, aimRange, 0.3f);
                // For the floor case, the point is pulled back 0.3 along the aim and raised 0.2
                // before searching down up to 6 units. This keeps the search from starting inside
                // the surface that was hit.
                Vector3 at = hit.Npc != null
                    ? hit.Npc.transform.position
                    : Combat.FloorBelow(hit.Point - aim * 0.3f + Vector3.up * 0.2f,
                        casterPawn.transform, 6f);
                float delay = Mathf.Clamp(Cfg.AlakazamFutureDelay.Value, 0.3f, 15f);
                float radius = Mathf.Clamp(Cfg.AlakazamFutureRadius.Value, 1f, 12f);
                GameObject go = new GameObject("MOD_AlakazamFuture");
                DelayedBlast d = go.AddComponent<DelayedBlast>();
                d.Init(NetworkcasterIdentity, at + Vector3.up * 0.8f, delay, radius,
                    Mathf.Max(0, Cfg.AlakazamFutureEnemyDamage.Value),
                    Mathf.Max(0, Cfg.AlakazamFuturePlayerDamage.Value),
                    Mathf.Max(0, Cfg.AlakazamFuturePropDamage.Value), 12f, "Future Sight");
                // Sent at the ground spot, while the blast itself is centered 0.8 units higher.
                RpcPlayEffect(AlakazamFutureChannel, at,
                    new Quaternion(delay, radius, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Future Sight failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The delay and radius travel in x and y. Other effect types fall through to the base
            // handler.
            if (effectType == AlakazamFutureChannel)
                Fx.AlakazamFutureSight(position, rotation.x, rotation.y,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
