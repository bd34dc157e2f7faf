/*
 * Three Minato spells reuse their Naruto counterparts. Raijin and Reaper add nothing, while
 * Rasengan overrides only the client-side drawing to pass Fx.MinatoLightness.
 */
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class MinatoRaijinSpell : NarutoRaijinSpell
    {
    }

    // Same Rasengan, drawn with the outfit's lightness.
    public class MinatoRasenganSpell : NarutoRasenganSpell
    {
        /// <summary>
        /// Incoming effect types are compared against Fx.RasenganCode to choose the recolored
        /// drawing.
        /// </summary>
        const int RasenganEffect = Fx.RasenganCode;

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == RasenganEffect)
            {
                // The quaternion is unpacked with the start point in x, y, z and the power in w.
                Vector3 start = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 end = position;
                float power = rotation.w;
                // The radius is read from each client's own config, not sent in the RPC.
                float radius = Cfg.RasenganRadius.Value;
                EventReference impact = spellData != null ? spellData.impactEvent : default;

                Fx.Rasengan(start, end, power, radius, impact, Fx.MinatoLightness);
                return;
            }
            // Any other effect code falls through to the Naruto Rasengan handling.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class MinatoReaperSpell : NarutoReaperSpell
    {
    }
}
