/*
 * The server schedules a clamped number of delayed swings. Each swing gathers targets in a sphere
 * around a point 1 m above the caster and strikes those no wall shields, pushing them outward and
 * slightly upward. A single SpinEffect RPC is sent at cast time with the caster's netId, the swing
 * count and the radius. Clients use it to play the spin visual and the cast sound.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Blade Spin - a few swings around the caster that strike everything close
    // by that no wall shields.
    public class ErenSpinSpell : Spell
    {
        internal const SpellEffectType SpinEffect = (SpellEffectType)Fx.ErenSpinCode;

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
                // Between 1 and 6 swings, with a radius of 1–8.
                int swings = Mathf.Clamp(Cfg.ErenSpinHits.Value, 1, 6);
                float radius = Mathf.Clamp(Cfg.ErenSpinRadius.Value, 1f, 8f);
                var my = casterPawn;
                var caster = NetworkcasterIdentity;
                // The first swing comes out with the blade, the rest a fraction
                // of a second after the last.
                for (int i = 0; i < swings; i++)
                {
                    // With three swings they land at 0.12, 0.34 and 0.56 s.
                    JinwooKit.After(0.12f + i * 0.22f, delegate
                    {
                        // The caster may die or vanish before a later swing.
                        if (my == null || my.IsDead) return;
                        Vector3 center = my.transform.position + Vector3.up;
                        foreach (var v in Combat.GatherSphere(caster, center, radius, Combat.BreakValuables))
                        {
                            if (Combat.BlockedByWall(center, v.Point, my.transform, v.Root)) continue;
                            Vector3 dir = JinwooKit.Flat(v.Point - center);
                            // A target exactly at the centre has no horizontal direction, so the
                            // caster's facing is used.
                            if (dir.sqrMagnitude < 0.0001f) dir = my.transform.forward;
                            // The push is the flat direction plus 0.2 upward, renormalized. Each
                            // damage value is floored at 0.
                            Combat.Strike(v, caster, (dir.normalized + Vector3.up * 0.2f).normalized,
                                Mathf.Max(0, Cfg.ErenSpinEnemyDamage.Value),
                                Mathf.Max(0, Cfg.ErenSpinPlayerDamage.Value),
                                Mathf.Max(0, Cfg.ErenSpinPropDamage.Value), 8f);
                            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        }
                    });
                }
                // Sent once at cast time, not once per swing, so clients schedule the whole spin
                // from it.
                RpcPlayEffect(SpinEffect, my.transform.position,
                    new Quaternion(my.netId, swings, radius, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Blade Spin failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SpinEffect)
            {
                var pawn = JinwooKit.CasterOf(this, rotation.x);
                // The swing count travels as a float and is rounded back to an int here.
                if (pawn != null) ErenFx.Spin(pawn, Mathf.RoundToInt(rotation.y), rotation.z);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(global::FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
