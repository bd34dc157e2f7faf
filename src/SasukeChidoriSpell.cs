/*
 * Fires a Chidori along the crosshair and blasts at the point it reaches after a travel delay. On
 * the server it casts from the eye, works out a start point and a travel time, and hands the blast
 * to a DelayedBlast on a new GameObject. It then sends one RPC with the start, target and travel
 * time, so clients draw a beam timed to the blast.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Chidori: a long-range ray from the crosshair. The Chidori streaks from the wand tip to
    /// that point and detonates there.
    /// </summary>
    public class SasukeChidoriSpell : Spell
    {
        /// <summary>
        /// The effect code is cast so it can pass through the base RpcPlayEffect.
        /// </summary>
        private const SpellEffectType ChidoriEffect = (SpellEffectType)Fx.SasukeChidoriCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // spellData is filled before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Targeting and damage happen only on the server.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);

                var casterId = NetworkcasterIdentity;
                Combat.TargetHit hit = Combat.CastForTarget(casterId, this.netIdentity, eye, aim,
                    Mathf.Max(3f, Cfg.SasukeChidoriRange.Value), 0.6f);
                // When nothing is found, the point is moved back 0.3 units along the aim, toward
                // the caster.
                Vector3 target = hit.Found ? hit.Point : hit.Point - aim * 0.3f;

                Vector3 tip;
                // The beam starts at the wand tip when one is found, else at the eye.
                Vector3 start = PokeAim.WandTip(this, out tip) ? tip : eye;

                // Travel time is distance divided by speed; speed is at least 1 and the time at
                // least 0.05 seconds. For example, 30 units at speed 60 takes 0.5 seconds.
                float travel = Mathf.Max(0.05f, Vector3.Distance(start, target) / Mathf.Max(1f, Cfg.SasukeChidoriSpeed.Value));
                // The blast radius is at least 0.5.
                float radius = Mathf.Max(0.5f, Cfg.SasukeChidoriRadius.Value);

                GameObject go = new GameObject("MOD_Chidori");
                DelayedBlast blast = go.AddComponent<DelayedBlast>();
                blast.Init(casterId, target, travel, radius,
                    Cfg.SasukeChidoriEnemyDamage.Value, Cfg.SasukeChidoriPlayerDamage.Value,
                    Cfg.SasukeChidoriPropDamage.Value, 16f, "Chidori");

                // x, y and z carry the start point and w the travel time; this is not a rotation.
                RpcPlayEffect(ChidoriEffect, target,
                    new Quaternion(start.x, start.y, start.z, travel));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Chidori failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ChidoriEffect)
            {
                // The server's start point goes through PokeAim.StartPoint on each client before
                // the beam is drawn. The radius is read from the client's own config, not from the
                // RPC.
                Vector3 origin = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.ChidoriBeam(origin, position, rotation.w, Cfg.SasukeChidoriRadius.Value,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
