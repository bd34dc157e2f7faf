/*
 * Casts an instant transformation on the caster. The server starts the GrayDevil state for a
 * configured duration and then broadcasts the caster's net id and the duration in one effect RPC.
 * Clients use those values to find the caster and play the transformation visuals and sound.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Ice Devil Slayer transformation.</summary>
    public class GrayDevilSpell : Spell
    {
        private const int DevilCode = Fx.GrayDevilCode;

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
                float seconds = Mathf.Clamp(Cfg.GrayDevilSeconds.Value, 2f, 120f);
                // The server-side state starts before the RPC, so it exists even if a client fails
                // to find the caster.
                GrayDevil.Begin(casterPawn, seconds);
                // X carries the caster's netId as a float and y carries the clamped seconds; z and
                // w are unused.
                RpcPlayEffect((SpellEffectType)DevilCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Ice Devil Slayer for {0:0}s.", seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Ice Devil Slayer failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DevilCode)
            {
                // Resolves the caster from the float id. If none is found, the visuals are
                // skipped, but the sound still plays at the sent position.
                Pawn caster = JinwooKit.CasterOf(this, rotation.x);
                if (caster != null) GrayFx.Devil(caster, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
