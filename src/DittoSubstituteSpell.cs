/*
 * An instant server-side cast places a decoy on the floor up to 1.5 units ahead of the caster,
 * facing the caster's flat forward. It locks the decoy invulnerable and hands it to a
 * DittoSubstituteRunner, which runs the lure. If the decoy can't be spawned, the cast is refunded.
 * The doll's netId and duration travel in one effect RPC, which each client turns into the doll's
 * visuals in the override below.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Ditto's substitute doll: a decoy pawn is placed just in front of the caster, made
    // invulnerable, and enemies nearby are drawn to it for the configured seconds.
    public class DittoSubstituteSpell : Spell
    {
        private const int DittoSubstitute = Fx.DittoSubstituteCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Transform xform = casterPawn.transform;
                Vector3 dir = DomainHelpers.Flat(xform.forward);
                // A caster looking straight up or down flattens to near zero, so world forward is
                // used to give Normalize and LookRotation a direction.
                if (dir.sqrMagnitude < 0.0001f)
                {
                    dir = Vector3.forward;
                }
                dir.Normalize();
                // The probe runs 2 units from chest height, and 0.5 is kept back from its result
                // before clamping to 0–1.5: a free distance of 1.2 gives 0.7 and one of 2 gives
                // 1.5.
                float dist = Mathf.Clamp(Combat.FreeDistance(xform.position + Vector3.up * 0.9f,
                    dir, 2f, 0.4f, xform) - 0.5f, 0f, 1.5f);
                Vector3 spot;
                Decoys.OnFloor(xform.position + dir * dist, 2f, out spot);

                Pawn doll = Decoys.Spawn(spot, Quaternion.LookRotation(dir), NetworkcasterIdentity,
                    this, 0f);
                if (doll == null)
                {
                    VenusaurKit.Refund(this, "Substitute: the game's decoy isn't available");
                    return;
                }
                // the game's own invulnerability lock count
                try
                {
                    // Adds one invulnerability lock to the hurtbox; a doll without a hurtbox is
                    // simply not locked.
                    if (doll.Hurtbox != null)
                    {
                        doll.Hurtbox.SvIncreaseInvulnerableLocks();
                    }
                }
                catch (Exception) { }
                // The duration is clamped to 1–120 s and the lure radius to 1–50.
                float seconds = Mathf.Clamp(Cfg.DittoSubstituteSeconds.Value, 1f, 120f);
                float radius = Mathf.Clamp(Cfg.DittoSubstituteLureRadius.Value, 1f, 50f);
                GameObject timer = new GameObject("MOD_DittoSubstituteRunner");
                timer.AddComponent<DittoSubstituteRunner>().Init(doll, seconds, radius);
                // Packing: x = doll netId, y = seconds.
                RpcPlayEffect((SpellEffectType)DittoSubstitute, spot,
                    new Quaternion(doll.netId, seconds, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Substitute failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DittoSubstitute)
            {
                // This code is handled entirely here, and the base handler isn't called for it.
                DittoSubstituteFx.Show((uint)Mathf.RoundToInt(rotation.x), rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
