using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Riptide: a current carries the caster faster without tiring for a while, and scout fish
    /// show every monster nearby through walls (DagonRiptideFx does the scouting and takes the
    /// boosts off again when it ends).
    /// </summary>
    public class DagonRiptideSpell : Spell
    {
        private const float Seconds = 20f, Speed = 1.4f, ScoutRadius = 30f;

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
                // x is the caster's netId, y the seconds, z the speed multiplier, w the scout radius.
                RpcPlayEffect((SpellEffectType)Fx.DagonRiptideCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, Seconds, Speed, ScoutRadius));
            }
            catch (Exception e) { Plugin.Log.LogError("Riptide failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.DagonRiptideCode)
            {
                Pawn pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (pawn == null) return;
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                Fx.DagonRiptide(pawn, rotation.y, rotation.w);
                // Only the caster's own machine moves its body, so the boosts are applied there.
                if (pawn.isLocalPlayer)
                {
                    SpeedBoost.Apply(pawn, DagonRiptideFx.Key, rotation.z, rotation.y);
                    StaminaBoost.Apply(pawn, rotation.y, DagonRiptideFx.Key);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
