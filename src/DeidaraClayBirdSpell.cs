/*
 * Sends the clay bird flight to all clients as one effect RPC once the server activates the spell.
 * The server clamps duration, speed and climb from the config and encodes the third-person choice
 * as 1 or 0 in the quaternion's w. Each client finds the caster pawn and starts a
 * DeidaraClayBirdMount through MountFx with those values.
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
    /// A clay bird gathers up and carries the caster through the air for a while.
    /// Duration, speed, climb and the third-person view come from the config.
    /// </summary>
    public class DeidaraClayBirdSpell : Spell
    {
        private const int BirdFx = Fx.DeidaraClayBirdCode;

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
                // Duration is held between 3 and 600 seconds, so a config of 0 gives a 3-second
                // flight.
                float duration = Mathf.Clamp(Cfg.ClayBirdDuration.Value, 3f, 600f);
                casterPawn.NotifyTeleported();
                RpcPlayEffect((SpellEffectType)BirdFx,
                    casterPawn.transform.position,
                    new Quaternion(duration,
                        Mathf.Clamp(Cfg.ClayBirdSpeed.Value, 1f, 40f),
                        Mathf.Clamp(Cfg.ClayBirdClimb.Value, 0.5f, 30f),
                        Cfg.ClayBirdThirdPerson.Value ? 1f : 0f));
                Plugin.Log.LogInfo($"Clay Bird for {duration:0}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Clay Bird failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == BirdFx)
            {
                Pawn caster = NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // A client that cannot find the caster pawn starts no mount.
                if (caster != null)
                    MountFx.Begin<DeidaraClayBirdMount>(caster,
                        rotation.x, rotation.y, rotation.z, rotation.w > 0.5f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
