/*
 * Starts a timed water mount for the caster. On the server, the cast clamps the configured
 * duration, lift, speed and climb and sends them in one RPC from the caster's position. Each
 * client's handler finds the caster's Pawn and unpacks the lift and a flag from the w component.
 * It lifts the local caster when not already mounted or flying, then starts a
 * TobiramaWaterWallMount through MountFx.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Water Formation: Wall. The caster rides a water mount for the
    /// configured time, at the configured speed and climb.
    /// </summary>
    public class TobiramaWaterWallSpell : Spell
    {
        private const int TobiramaWallEffect = 9902;

        public override bool IsInstantCast { get { return true; } }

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
                // Effect code: 10 * round(lift*100), plus 1 for third person.
                float seconds = Mathf.Clamp(Cfg.TobiramaWallDuration.Value, 3f, 600f);
                float mount = Mathf.Clamp(Cfg.TobiramaWallLift.Value, 0f, 8f);
                casterPawn.NotifyTeleported();
                // Example: lift 2.5 with third person on gives 250 * 10 + 1 = 2501. The largest
                // lift, 8, gives 8001.
                float code = Mathf.Round(mount * 100f) * 10f + (Cfg.TobiramaWallThirdPerson.Value ? 1f : 0f);
                RpcPlayEffect((SpellEffectType)TobiramaWallEffect,
                    casterPawn.transform.position,
                    new Quaternion(seconds, Mathf.Clamp(Cfg.TobiramaWallSpeed.Value, 1f, 40f), Mathf.Clamp(Cfg.TobiramaWallClimb.Value, 0.5f, 30f), code));
                Plugin.Log.LogInfo(string.Format("Water Formation Wall for {0:0}s.", seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Water Formation Wall failed: " + e); }
        }

        // The mount and its visuals, on every client.

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == TobiramaWallEffect)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // A client that cannot resolve the caster's Pawn shows nothing.
                if (caster == null) return;
                // Unpacking 2501: 2501 % 10 = 1 sets the flag, and integer division gives 250,
                // which divided by 100 is a lift of 2.5.
                int code = Mathf.Max(0, Mathf.RoundToInt(rotation.w));
                bool robust = (code % 10) == 1;
                float mount = (code / 10) / 100f;
                // The local caster is lifted, unless already mounted or
                // in flight.
                if (caster.isLocalPlayer && MountFx.For(caster) == null && caster.GetComponent<CrackFlight>() == null)
                    TobiramaGeyserLift.Begin(caster, mount, 0.6f);
                // x, y and z carry the duration, speed and climb, in that order.
                MountFx.Begin<TobiramaWaterWallMount>(caster,
                    rotation.x, rotation.y, rotation.z, robust);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
