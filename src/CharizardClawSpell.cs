/*
 * Runs a three-slash melee attack in front of the caster. On activation the server clamps the
 * reach, starts a CharizardClawRunner and sends an RPC whose quaternion packs the caster's netId,
 * the reach and the flat aim's x and z. Clients use these to draw the claw. Each slash reads the
 * aim again and strikes everything in a sphere ahead of the caster, with no record of earlier
 * hits, so one victim can be struck by each of the three slashes.
 */
using System;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using DomainHelpers = JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    public class CharizardDragonClawSpell : Spell
    {
        internal const int DragonClawFx = Fx.CharizardClawCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Reach is kept between 1 and 8, and both the hit sphere and the visual scale from
                // it.
                float reach = Mathf.Clamp(Cfg.CharizardClawReach.Value, 1f, 8f);
                CharizardClawRunner.Begin(casterPawn, NetworkcasterIdentity, reach);

                PokeAim.Get(casterPawn, out _, out Vector3 dir);
                Vector3 f = DomainHelpers.Flat(dir);
                // Aiming straight up or down flattens to almost zero, so the body's forward is
                // used instead; only its x and z are sent.
                if (f.sqrMagnitude < 0.0001f) f = casterPawn.transform.forward;
                // The netId travels as a float in x, next to reach in y and the direction in z and
                // w.
                RpcPlayEffect((SpellEffectType)DragonClawFx, casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, reach, f.x, f.z));
            }
            catch (Exception ex) { Plugin.Log.LogError("Dragon Claw failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DragonClawFx)
            {
                // Resolves the caster from the id in x, passing the caster identity's Pawn as the
                // fallback.
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // Rebuilds the horizontal aim from z and w with y set to zero.
                Vector3 dir = new Vector3(rotation.z, 0f, rotation.w);
                Fx.CharizardClaw(caster, position, rotation.y, dir, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Three slashes, 0.16 s apart, across the caster's front.
    internal class CharizardClawRunner : MonoBehaviour
    {
        private Pawn caster;
        private NetworkIdentity casterId;
        private float reach;
        private float t;
        /// <summary>
        /// Number of slashes already made; also sets the time gate for the next one.
        /// </summary>
        private int done;

        public static void Begin(Pawn caster, NetworkIdentity casterId, float reach)
        {
            CharizardClawRunner r = new GameObject("MOD_CharizardClaw").AddComponent<CharizardClawRunner>();
            r.caster = caster; r.casterId = casterId; r.reach = reach;
        }

        private void Update()
        {
            // The runner ends once three slashes are done, or earlier if the caster dies or is
            // gone.
            if (!NetworkServer.active || caster == null || caster.IsDead || done >= 3)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            // The gate compares t with done * 0.16, so slashes land on the first frame and then
            // once t reaches 0.16 and 0.32; the runner is destroyed on the next frame after that.
            if (t < done * 0.16f) return;
            done++;

            try
            {
                PokeAim.Get(caster, out _, out Vector3 dir);
                Vector3 f = DomainHelpers.Flat(dir);
                if (f.sqrMagnitude < 0.0001f) f = DomainHelpers.Flat(caster.transform.forward);
                f.Normalize();
                // With reach 4, the sphere center sits 2.2 ahead at chest height with a 2.4
                // radius, covering about 0.2 behind to 4.6 in front along the aim.
                Vector3 from = caster.transform.position + Vector3.up * 1.1f + f * (reach * 0.55f);
                float sweep = reach * 0.6f;
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, from, sweep, Combat.BreakValuables))
                {
                    // The wall test runs from one unit above the caster's feet to each victim;
                    // victims without a Root skip it.
                    if (v.Root != null && Combat.BlockedByWall(caster.transform.position + Vector3.up, v.Point, caster.transform, v.Root))
                        continue;
                    // The core rejects a second hit in one frame.
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Adds a slight upward tilt to the knock, and damage values below zero are
                    // raised to zero.
                    Combat.Strike(v, casterId, (f + Vector3.up * 0.2f).normalized,
                                  Mathf.Max(0, Cfg.CharizardClawEnemyDamage.Value),
                                  Mathf.Max(0, Cfg.CharizardClawPlayerDamage.Value),
                                  Mathf.Max(0, Cfg.CharizardClawPropDamage.Value),
                                  Mathf.Clamp(Cfg.CharizardClawForce.Value, 0f, 40f));
                }
            }
            catch (Exception ex)
            {
                // A failed slash is only logged, and the runner goes on to the remaining slashes.
                Plugin.Log.LogError("Dragon Claw slash failed: " + ex);
            }
        }
    }
}
