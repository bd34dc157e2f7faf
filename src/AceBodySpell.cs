/*
 * Gives the caster a shield for a set time, on the server only. The length comes from config,
 * clamped to 0.5–30 seconds, and the shield is added under the key "AceFlameBody". The caster's
 * netId and the seconds are then broadcast so every client's PlayAce can play the burst on that
 * pawn. Any exception is logged, not thrown.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Flame Body: shields the caster for a few seconds.
    public class AceBodySpell : AceSpell
    {
        // ToF 20504 — body burst: caster, fire seconds, unused, unused
        protected override bool PlayAce(int code, Vector3 position, Quaternion data)
        {
            // PlayAce returns false on any other code, so the code is left for other handlers.
            if (code != Fx.AceBodyCode) return false;
            Fx.AceBody(Named(data.x), data.y);
            Sound(position);
            return true;
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // A config of 0 becomes 0.5 and one of 45 becomes 30. The same clamped value
                // drives both the shield and the effect.
                float seconds = Mathf.Clamp(Cfg.AceBodySeconds.Value, 0.5f, 30);
                PlayerShield.Add(casterPawn, "AceFlameBody", seconds);
                Send(Fx.AceBodyCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0, 0));
                Plugin.Log.LogInfo("Flame Body for " + seconds.ToString("0.#") + "s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Flame Body failed: " + e); }
        }
    }
}
