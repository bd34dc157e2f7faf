using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Mind Transmission: links every player's sight for a while, so each monster a living player
    /// can see shows through walls for everyone (the link itself is drawn by InoLinkFx).
    /// </summary>
    public class InoMindTransmissionSpell : InoSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || this.casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.InoTransmissionDuration.Value, 1f, 120f);
                this.RpcPlayEffect((SpellEffectType)Fx.InoTransmissionCode, this.casterPawn.transform.position, new Quaternion((float)this.casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Mind Transmission: linked for {0:0.#}s.", seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mind Transmission failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.InoTransmissionCode)
            {
                Fx.InoMindLink(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)), rotation.y, this.Sound(0));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
