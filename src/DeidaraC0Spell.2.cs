/*
 * Starts a server-side C0 charge through DeidaraC0Runner and has every client draw it through the
 * spell's effect RPC. OnSpellActivate clamps three config timings and asks the runner to begin. If
 * the runner refuses, it refunds the charge; otherwise it sends the charge, hidden and radius
 * values packed into the quaternion. The RPC override reads those back on each client and finds
 * the caster pawn from NetworkcasterIdentity. SvCancel sends a second effect code that plays the
 * cancel visual.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// C0. A charge builds up around the caster, goes out of sight, and then goes off
    /// in one wide blast. Only one can be gathering at a time; casting again while one
    /// is going gives the charge back.
    /// </summary>
    public class DeidaraC0Spell : Spell
    {
        private const int ChargeFx = Fx.DeidaraC0Code;
        private const int CancelFx = Fx.DeidaraC0CancelCode;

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
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                // Out-of-range config values are pinned to the bounds, so a charge of 0.1 s
                // becomes 0.3 s and a radius of 100 becomes 80.
                float charge = Mathf.Clamp(Cfg.C0ChargeSeconds.Value, 0.3f, 10f);
                float hidden = Mathf.Clamp(Cfg.C0HiddenSeconds.Value, 0.2f, 10f);
                float radius = Mathf.Clamp(Cfg.C0BlastRadius.Value, 3f, 80f);

                // When Begin returns false, the refund adds at least one charge and never goes
                // past MaxCharges: with MaxCharges 3, two current charges and chargePerCast 2, the
                // result is min(3, 4) = 3.
                if (!DeidaraC0Runner.Begin(this, casterPawn, NetworkcasterIdentity, charge, hidden, radius))
                {
                    // Already gathering somewhere. The charge comes straight back.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("C0: already going off, charge returned.");
                    return;
                }

                // The quaternion only carries three floats and is not a rotation; the ChargeFx
                // case reads them back from x, y and z.
                RpcPlayEffect((SpellEffectType)ChargeFx,
                    casterPawn.transform.position,
                    new Quaternion(charge, hidden, radius, 0f));
                Plugin.Log.LogInfo($"C0 in {charge:0.#}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("C0 failed: " + e);
            }
        }

        public void SvCancel()
        {
            RpcPlayEffect((SpellEffectType)CancelFx,
                NetworkcasterIdentity != null ? NetworkcasterIdentity.transform.position : Vector3.zero,
                Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case ChargeFx:
                {
                    Pawn caster = NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    // The impact sound prefers GameParts.ExplosionSfx, falls back to the spell
                    // data's impactEvent, and is the default reference when neither is available.
                    EventReference impact = GameParts.ExplosionSfx.IsNull
                        ? (spellData != null ? spellData.impactEvent : default)
                        : GameParts.ExplosionSfx;
                    if (caster != null)
                        Fx.DeidaraC0(caster, rotation.x, rotation.y, rotation.z, impact);
                    break;
                }
                case CancelFx:
                {
                    Pawn caster = NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    if (caster != null)
                        Fx.DeidaraC0Cancel(caster);
                    break;
                }
                // Other effect codes go to the base handler so the spell's standard effects still
                // play.
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    break;
            }
        }
    }
}
